using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Turns off raycasts on list items while the scroll view moves fast, and turns them back on after
/// scrolling settles, so that a swipe does not also press an item.
/// </summary>
public class TouchDetector : MonoBehaviour
{
    private Touch currentTouch;

    IEnumerator enumerator;
    IEnumerator enumerator2;
    [SerializeField]
    private ScrollRect sr;

    private void Update()
    {
        // Above 50 units per second of vertical velocity with a finger down, a block is started
        // every frame, each replacing the last tracked handle.
        if (Input.touchCount > 0 && (sr.velocity.y > 50 || sr.velocity.y < -50))
        {
            enumerator2 = SetBlockRayCastTrue();
            StartCoroutine(enumerator2);
        }    
    }

    /// <summary>
    /// Scroll value callback; any movement restarts the 0.2 second delay before items take
    /// raycasts again.
    /// </summary>
    public void Print(Vector2 value)
    {
        if(enumerator != null)
        {
            StopCoroutine(enumerator);
        }

        Debug.Log(sr.velocity);
        enumerator = SetBlockRayCastFalse();
        StartCoroutine(enumerator);
    }

    private IEnumerator SetBlockRayCastFalse()
    {
        yield return new WaitForSeconds(0.2f);

        // Stops only the last started block; earlier ones still running may switch raycasts back
        // off.
        if (enumerator2 != null)
        {
            StopCoroutine(enumerator2);
        }

        foreach (Transform child in transform)
        {
            // Each child is expected to have at least one child; GetChild(0) throws on an empty
            // one.
            Image image = child.GetChild(0).GetComponent<Image>();
            if (image != null)
            {
                image.raycastTarget = true;
                Debug.Log("Changed raycast target to true");
            }
        }
    }

    private IEnumerator SetBlockRayCastTrue()
    {
        yield return new WaitForSeconds(0.02f);

        foreach (Transform child in transform)
        {
            Image image = child.GetChild(0).GetComponent<Image>();
            if (image != null)
            {
                image.raycastTarget = false;
                Debug.Log("Changed raycast target to false");
            }
        }
    }
}
