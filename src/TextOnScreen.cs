/*
 * Shows a short-lived text popup. It picks animation variant 0 or 1, starts rising 100 units after
 * 0.75 seconds, and after 1 second removes its Animator and fades out, destroying itself once
 * alpha falls below 0.01.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class TextOnScreen : MonoBehaviour {
    private float fVelocity;
    private Vector3 velocity = Vector3.zero;
    [SerializeField] private float smoothTimeAlpha = 0.33f;
    [SerializeField] private float smoothTimePos = 0.33f;
    private Vector3 endPos;
    private bool hasToClose = false;
    private bool hasToMove = false;

    [SerializeField] private CanvasGroup cg;
    [SerializeField] private Animator anim;

    private void OnEnable() {
        anim.SetInteger("number", Random.Range(0, 2));
        StartCoroutine(CloseAfter(1));
        StartCoroutine(MoveAfter(0.75f));
        // The rise is measured from the world position at enable and keeps easing toward that
        // point until the object is destroyed.
        endPos = new Vector3(transform.position.x, transform.position.y + 100, transform.position.z);
    }

    private void Update() {
        if(hasToMove) {
            transform.position = Vector3.SmoothDamp(transform.position, endPos, ref velocity, smoothTimePos);
        }
        if (hasToClose) {
            cg.alpha = Mathf.SmoothDamp(cg.alpha, 0, ref fVelocity, smoothTimeAlpha);
            if(cg.alpha < 0.01f) {
                Destroy(gameObject);
            }
        }
    }

    IEnumerator CloseAfter(float value) {
        yield return new WaitForSeconds(value);
        hasToClose = true;
        // Destroying the Animator stops it from driving the object while the fade runs.
        Destroy(anim);
    }

    IEnumerator MoveAfter(float value) {
        yield return new WaitForSeconds(value);
        hasToMove = true;
    }
}
