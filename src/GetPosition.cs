/*
 * Inspector helper: ticking getPos logs this transform's world position, then unticks itself.
 */
using UnityEngine;

public class GetPosition : MonoBehaviour
{
    public bool getPos;

    void OnValidate()
    {
        if(getPos)
        {
            getPos = false;
            Debug.Log(transform.position);
        }
    }
}
