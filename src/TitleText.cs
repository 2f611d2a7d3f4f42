/*
 * Plays a pop-up title: Show restarts it, and Update then moves through three phases driven by
 * flags. The title grows toward 1.5x scale, settles back to 1.4x, waits half a second in a
 * coroutine, then fades its CanvasGroup out and collapses to zero scale. The flags hand control
 * from one phase to the next, and the two SmoothDamp velocities are reset on each Show.
 */
using UnityEngine;

public class TitleText : MonoBehaviour
{
    bool isShowing = false;
    [SerializeField]
    CanvasGroup cg;
    [SerializeField]
    float smoothTimeOpen = 0.33f, smoothTimeClose = 0.33f;
    Vector3 velocity = Vector3.zero;
    float fVelocity;
    bool hasToOpen, hasToOpenResize, hasToClose;

    void Update(){
        if(hasToOpen){
            transform.localScale = Vector3.SmoothDamp(transform.localScale, Vector3.one * 1.5f, ref velocity, smoothTimeOpen);
            if(transform.localScale.x > 1.49f){
                hasToOpen = false;
                hasToOpenResize = true;
            }
        }

        if(hasToOpenResize){
            // The shrink reuses the velocity left from the grow phase, with half the smooth time,
            // so it bounces back quickly toward 1.4.
            transform.localScale = Vector3.SmoothDamp(transform.localScale, Vector3.one * 1.4f, ref velocity, smoothTimeOpen/2);
            if(transform.localScale.x < 1.41f){
                hasToOpenResize = false;
                StartCoroutine(CloseAfter(0.5f));
            }
        }

        if(hasToClose){
            cg.alpha = Mathf.SmoothDamp(cg.alpha, 0f, ref fVelocity, smoothTimeClose);
            if(cg.alpha < 0.01f){
                hasToClose = false;
                // Snaps alpha to 0 and scale to zero once the fade is under 0.01, so the next Show
                // starts from an empty state.
                cg.alpha = 0;
                transform.localScale = Vector3.zero;
                isShowing = false;
            }
        }
    }

    private System.Collections.IEnumerator CloseAfter(float value) {
        yield return new WaitForSeconds(value);
        hasToClose = true;
    }

    public void Show(){
        // Calling Show again mid-animation cancels a pending close and starts again from zero
        // scale, so the title replays instead of stacking phases.
        if(isShowing){
            StopAllCoroutines();
            hasToOpenResize = false;
            hasToClose = false;
            transform.localScale = Vector3.zero;
        }

        fVelocity = 0;
        velocity = Vector3.zero;
        cg.alpha = 1;
        isShowing = true;
        hasToOpen = true;
    }
}
