/*
 * Animates a pop-out menu of two buttons from this object's local position. RollUp and RollDown
 * only set flags and offsets. Update then eases buttons[0] and buttons[1] toward their targets
 * each frame with SmoothDamp, the second with double smoothTime so it lags, and clears the flag
 * once buttons[1] is within 0.1 of its end. Vertical rolls spread the buttons 140 and 280 units up
 * and fade an optional background, while side rolls spread them 130 and 260 units right.
 */
using UnityEngine;

public class RollingButtons : MonoBehaviour
{
    /// <summary>
    /// When set, every enable opens the menu vertically.
    /// </summary>
    [SerializeField] private bool onEnable = false;
    [SerializeField] private CanvasGroup background;

    /// <summary>
    /// Only the first two entries move, and any others are just shown and hidden with them. Update
    /// indexes buttons[1], so the array needs at least two entries.
    /// </summary>
    [SerializeField] private GameObject[] buttons;
    [SerializeField] private float smoothTime = 1f;

    private bool rollUp;
    private bool rollDown;
    private bool rollToSide;

    /// <summary>
    /// Spacing between button positions: 140 for vertical rolls and 130 for side rolls, set by
    /// RollUp and RollDown.
    /// </summary>
    private float diff;

    /// <summary>
    /// Each button and the background alpha keep their own SmoothDamp velocity across frames.
    /// </summary>
    private Vector3 velocity = Vector3.zero;
    private Vector3 velocity2 = Vector3.zero;
    private float fVelocity = 0f;

    [SerializeField] private bool debug = false;
    /// <summary>
    /// Becomes true on the first Update of a roll-up and false on the first Update of a roll-down,
    /// not when the motion ends.
    /// </summary>
    private bool isOpened = false;
    private void OnEnable()
    {
        if (onEnable)
            RollUp(false);
    }

    // Update is called once per frame
    void Update()
    {

        if (debug)
            Debug.Log(this);
        if (rollUp)
        {
            isOpened = true;
            foreach (GameObject g in buttons)
                g.SetActive(true);
            if (rollToSide)
            {
                // Targets are built from this object's localPosition, so the offsets line up when
                // the buttons share its parent.
                buttons[0].transform.localPosition = Vector3.SmoothDamp(buttons[0].transform.localPosition, new Vector3(transform.localPosition.x + diff, transform.localPosition.y, transform.localPosition.z), ref velocity, smoothTime);
                buttons[1].transform.localPosition = Vector3.SmoothDamp(buttons[1].transform.localPosition, new Vector3(transform.localPosition.x + diff * 2, transform.localPosition.y, transform.localPosition.z), ref velocity2, smoothTime * 2);
                // SmoothDamp only nears its target, so the roll stops at a 0.1 margin. With this
                // object at x 0 and diff 130, that happens once buttons[1].x passes 259.9.
                if (buttons[1].transform.localPosition.x > transform.localPosition.x + diff * 2 - 0.1f)
                {
                    rollUp = false;
                }
            } else
            {
                // The background fades in over half of smoothTime but out over double, so it
                // appears faster than it leaves.
                if(background != null)
                    background.alpha = Mathf.SmoothDamp(background.alpha, 1, ref fVelocity, smoothTime/2);
                buttons[0].transform.localPosition = Vector3.SmoothDamp(buttons[0].transform.localPosition, new Vector3(transform.localPosition.x, transform.localPosition.y + diff, transform.localPosition.z), ref velocity, smoothTime);
                buttons[1].transform.localPosition = Vector3.SmoothDamp(buttons[1].transform.localPosition, new Vector3(transform.localPosition.x, transform.localPosition.y + diff * 2, transform.localPosition.z), ref velocity2, smoothTime * 2);
                if (buttons[1].transform.localPosition.y > transform.localPosition.y + diff * 2 - 0.1f)
                {
                    rollUp = false;
                }
            }
        }
        else if (rollDown)
        {
            isOpened = false;
            if (rollToSide)
            {
                buttons[0].transform.localPosition = Vector3.SmoothDamp(buttons[0].transform.localPosition, transform.localPosition, ref velocity, smoothTime);
                buttons[1].transform.localPosition = Vector3.SmoothDamp(buttons[1].transform.localPosition, transform.localPosition, ref velocity2, smoothTime * 2);
                if (buttons[1].transform.localPosition.x < transform.localPosition.x + 0.1f)
                {
                    rollDown = false;
                    foreach (GameObject g in buttons)
                        g.SetActive(false);
                }
            } else
            {
                // A vertical close also rolls the menu of buttons[0] down sideways when that menu
                // is open, so buttons[0] must carry its own RollingButtons.
                if (buttons[0].GetComponent<RollingButtons>().IsOpened())
                    buttons[0].GetComponent<RollingButtons>().RollDown(true);
                if(background != null)
                    background.alpha = Mathf.SmoothDamp(background.alpha, 0, ref fVelocity, smoothTime * 2);
                buttons[0].transform.localPosition = Vector3.SmoothDamp(buttons[0].transform.localPosition, transform.localPosition, ref velocity, smoothTime);
                buttons[1].transform.localPosition = Vector3.SmoothDamp(buttons[1].transform.localPosition, transform.localPosition, ref velocity2, smoothTime * 2);
                // The background, its parent and all buttons are hidden only once the motion ends,
                // and RollUp reactivates them.
                if (buttons[1].transform.localPosition.y < transform.localPosition.y + 0.1f)
                {
                    rollDown = false;
                    if(background != null)
                    {
                        background.gameObject.SetActive(false);
                        background.transform.parent.gameObject.SetActive(false);
                    }
                    foreach (GameObject g in buttons)
                        g.SetActive(false);
                }
            }
        }
    }

    public void RollUp(bool side)
    {
        rollToSide = side;
        if (rollToSide)
        {
            diff = 130;
        } else
        {
            diff = 140;
        }
        // Opening always starts from this object's position, even if a roll-down was still under
        // way.
        foreach (GameObject g in buttons)
            g.transform.localPosition = transform.localPosition;
        if(background != null)
        {
            // RollDown hid the background's parent too, so it is shown again first.
            background.transform.parent.gameObject.SetActive(true);
            background.gameObject.SetActive(true);
        }
        rollUp = true;
        rollDown = false;
    }

    public void RollDown(bool side)
    {
        rollToSide = side;
        if (rollToSide)
        {
            diff = 130;
        } else
        {
            diff = 140;
        }
        rollUp = false;
        rollDown = true;
    }

    public void ToggleRoll(bool side)
    {
        // Buttons stay active until a roll-down finishes, so toggling during one calls RollDown
        // again instead of reopening.
        if (buttons[0].activeInHierarchy)
            RollDown(side);
        else
            RollUp(side);
    }

    public bool IsOpened()
    {
        return isOpened;
    }

    public void ToMainMenu()
    {
        GameObject.FindGameObjectWithTag("Transition").GetComponent<SceneTransition>().SetSceneToOpen("MainMenu", false);
    }

    public override string ToString()
    {
        return $"rollUp: {rollUp}, rollDown: {rollDown}, diff: {diff}";
    }
}
