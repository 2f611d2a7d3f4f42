/*
 * Eases the object's position and local scale toward targets with SmoothDamp. OnValidate sets
 * endPosition five units from startPosition in the chosen Direction. SetStartValues resets the
 * SmoothDamp velocities, puts the object back at its start and randomizes the smoothing times and
 * the scale target. Update then moves and scales the object each frame, gated separately by
 * hasToOpen and hasToScale.
 */
using UnityEngine;

public class EffectNearChest : MonoBehaviour
{
    [SerializeField]
    private Vector3 startPosition = Vector3.zero;
    [SerializeField]
    private Vector3 startScale = Vector3.one;
    [SerializeField]
    private Vector3 endPosition = Vector3.zero;
    [SerializeField]
    private Vector3 endScale = Vector3.one;
    /// <summary>
    /// SmoothDamp keeps these velocities between frames through ref. SetStartValues zeroes them so
    /// that a restart does not carry over speed from the previous run.
    /// </summary>
    private Vector3 velocityPos = Vector3.zero;
    private Vector3 velocityScale = Vector3.zero;
    private Vector3 baseEndScale = Vector3.zero;

    [SerializeField]
    private float smoothTimePos = 10.0f;
    [SerializeField]
    private float smoothTimeScale = 10.0f;

    [SerializeField]
    private bool hasToOpen = false;
    [SerializeField]
    private bool hasToScale = false;

    [System.Serializable]
    public enum Direction
    {
        Right,
        Left,
        Up,
        Down
    };
    [SerializeField]
    private Direction direction;

    public void SetStartValues()
    {
        velocityPos = Vector3.zero;
        velocityScale = Vector3.zero;
        
        if(hasToOpen)
        {
            // A zero startPosition means unset, so the current position becomes the start.
            // Otherwise the object snaps back to the stored start before it moves again.
            if (startPosition == Vector3.zero)
                startPosition = transform.position;
            else
                transform.position = startPosition;
            smoothTimePos = Random.Range(3.0f, 7.0f);
        }

        if(hasToScale)
        {
            // The first call keeps the inspector's endScale, and every call multiplies that one,
            // so the target is 3 or 0.5 times it however often this runs.
            if (baseEndScale == Vector3.zero)
                baseEndScale = endScale;
            endScale = baseEndScale * (Random.Range(0, 2) == 0 ? 3.0f : 0.5f);
            // Scale restarts from startScale on every call, so growing to 3 times or shrinking to
            // 0.5 times always begins at the same size.
            transform.localScale = startScale;
            smoothTimeScale = Random.Range(8.0f, 10.0f);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (hasToOpen)
            transform.position = Vector3.SmoothDamp(transform.position, endPosition, ref velocityPos, smoothTimePos);

        if (hasToScale)
            transform.localScale = Vector3.SmoothDamp(transform.localScale, endScale, ref velocityScale, smoothTimeScale);
    }

    private void OnValidate()
    {
        // Unity calls OnValidate in the editor when inspector values change, which keeps
        // endPosition in step with startPosition and direction. For example, start (1, 2, 0) with
        // Left gives (-4, 2, 0).
        if (startPosition == Vector3.zero)
            startPosition = transform.position;

        switch(direction)
        {
            case Direction.Right:
                endPosition = new Vector3(startPosition.x + 5, startPosition.y, startPosition.z);
                break;
            case Direction.Left:
                endPosition = new Vector3(startPosition.x - 5, startPosition.y, startPosition.z);
                break;
            case Direction.Up:
                endPosition = new Vector3(startPosition.x, startPosition.y + 5, startPosition.z);
                break;
            case Direction.Down:
                endPosition = new Vector3(startPosition.x, startPosition.y - 5, startPosition.z);
                break;
        }
    }
}
