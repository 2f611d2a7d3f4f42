/*
 * Base for panels that open and close. Open and Close only set the protected hasToOpen and
 * hasToClose flags, which exclude each other, and play a transition sound.
 */
using UnityEngine;
using UnityEngine.UI;

public class Panel : MonoBehaviour {
    [SerializeField]
    protected CanvasGroup background;

    [SerializeField]
    protected CanvasGroup panel;

    protected float fVelocity;

    public float smoothTime = 1f;

    protected bool hasToOpen;

    protected bool hasToClose;

    [SerializeField]
    protected AudioClip[] transitionClips;

    public void Open() {
        hasToOpen = true;

        hasToClose = false;

        var sounds = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();
        // Opening picks clip 0 or 1 at random, because the int Range excludes 2; closing uses clip
        // 2, so three clips are needed.
        sounds.PlayOneShot(transitionClips[UnityEngine.Random.Range(0, 2)], sounds.volume);
    }

    public void Close() {
        hasToOpen = false;

        hasToClose = true;

        var sounds = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();
        sounds.PlayOneShot(transitionClips[2], sounds.volume);
    }

}
