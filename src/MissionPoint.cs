/*
 * Shows the animated marker only when SaveData reports a completed mission, then plays its Idle
 * animation.
 */
using UnityEngine;

public class MissionPoint : MonoBehaviour {
    [SerializeField]
    Animator point;

    void Start() {
        point.gameObject.SetActive(GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().IsAnyMissionComplete());
        if (point.gameObject.activeInHierarchy) {
            point.Play("Idle");
        }
    }
}
