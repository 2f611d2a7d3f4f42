/*
 * Shows the pointer animation, playing Idle, only while the saved wheel is not marked isUnlocked.
 */
using UnityEngine;

public class WheelPoint : MonoBehaviour
{
    [SerializeField] private Animator point;
    private void Start() {
        point.gameObject.SetActive(!GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().GetWheel().isUnlocked);
        if(point.gameObject.activeInHierarchy)
            point.Play("Idle");
    }
}
