/*
 * Slides the shuffler up to a fixed local position when enabled, then plays its open animation.
 * CloseShuffler plays the close animation and can also slide the shuffler down and deactivate it.
 * The open and close flags record the requested animations, and FixedUpdate commits them to state
 * only once the current clip on layer 0 has passed normalizedTime 1.
 */
using UnityEngine;

public class Shuffler : MonoBehaviour {
    public enum State {
        OPEN, CLOSED
    }

    public State state = State.CLOSED;

    [SerializeField] private Animator animator;

    private Vector2 bottomTarget = new Vector2(0, -1800);
    private Vector2 topTarget = new Vector2(0, -760);

    [SerializeField] private Vector3 currentTarget = Vector3.zero;
    private float time = 0.1f;
    private Vector3 velocity = Vector3.zero;
    public Transform shufflerBottomTarget;
    
    private bool moveToTarget;
    [SerializeField] private bool open;
    [SerializeField] private bool close;


    private void OnEnable() {
        currentTarget = new Vector3(topTarget.x, topTarget.y, transform.localPosition.z);
        velocity = Vector3.zero;
        moveToTarget = true;
    }

    private void FixedUpdate() {
        if(animator.GetCurrentAnimatorStateInfo(0).normalizedTime > 1) {
            if(state == State.CLOSED && open) {
                state = State.OPEN;
                open = false;
            } else if(state == State.OPEN && close) {
                state = State.CLOSED;
                // Returning to Idle means the Close clip is no longer the current state.
                animator.Play("Idle");
                close = false;
                open = false;
            }
        }

        if(moveToTarget) {
            transform.localPosition = Vector3.SmoothDamp(transform.localPosition, currentTarget, ref velocity, time);

            // Arrival is judged on x and y within 0.01; z keeps the value it had when the target
            // was set.
            if(transform.localPosition.x > currentTarget.x - 0.01f && transform.localPosition.x < currentTarget.x + 0.01f
                && transform.localPosition.y > currentTarget.y - 0.01f && transform.localPosition.y < currentTarget.y + 0.01f) {
                // A top target opens the shuffler. Any other target is the bottom one, reached
                // only through CloseShuffler(true), and hides the object.
                if(topTarget.y == currentTarget.y) {
                    OpenShuffler();
                    moveToTarget = false;
                } else {
                    moveToTarget = false;
                    gameObject.SetActive(false);
                }
            }
        }
    }

    public void OpenShuffler() {
        animator.Play("Open");
        open = true;
    }

    public void Shuffle() {
        animator.Play("Shuffle");
    }

    public void CloseShuffler(bool setUnActiveAfterClose = false) {
        animator.Play("Close");
        close = true;

        if(setUnActiveAfterClose) {
            currentTarget = new Vector3(bottomTarget.x, bottomTarget.y, transform.localPosition.z);
            moveToTarget = true;
        }
    }
}
