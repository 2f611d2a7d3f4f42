/*
 * Turns a mouse press and release into a swipe direction code for the grid controller, measured
 * between the two positions in screen pixels.
 */
using UnityEngine;
public class DragControllerV2 : MonoBehaviour
{
    [SerializeField] GridControllerV2 GCv2;
    Vector2 startPos;
    Vector2 endPos;
    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            startPos = Input.mousePosition;
        }
        if (Input.GetMouseButtonUp(0))
        {
            endPos = Input.mousePosition;
            FindOutDirection(new Vector2(startPos.x - endPos.x, startPos.y - endPos.y));
        }
    }
    /// <summary>
    /// diff is start minus end, so a rightward or upward drag is negative. The longer axis wins and
    /// needs over 100 pixels: e.g. 150 right, 20 up gives (-150, -20) and code 3; shorter drags
    /// give 0.
    /// </summary>
    void FindOutDirection(Vector2 diff)
    {
        var xAbs = diff.x > 0 ? diff.x : diff.x * -1;
        var yAbs = diff.y > 0 ? diff.y : diff.y * -1;
        if (xAbs > yAbs)
        {
            if (diff.x < -100)
            {
                GCv2.SetDragDirection(3);
            }
            else if (diff.x > 100)
            {
                GCv2.SetDragDirection(4);
            }
            else
            {
                GCv2.SetDragDirection(0);
            }
        }
        else
        {
            if (diff.y < -100)
            {
                GCv2.SetDragDirection(1);
            }
            else if (diff.y > 100)
            {
                GCv2.SetDragDirection(2);
            }
            else
            {
                GCv2.SetDragDirection(0);
            }
        }

    }
}
