/*
 * Keeps this object across scene loads, destroying it when more than one Data-tagged object
 * exists.
 */
using UnityEngine;
public class DontDestroy : MonoBehaviour
{
    private void Awake()
    {
        if (GameObject.FindGameObjectsWithTag("Data").Length > 1)
        {
            Destroy(gameObject);
        }
        DontDestroyOnLoad(gameObject);
    }
}
