/*
 * Slides the power panel from its start position up to 400 units while fading the level panel out
 * and the background in, and reverses both on close. The exit, info and powers groups copy the
 * background's alpha each frame. OpenPanel and ClosePanel only set the flag Update acts on, and
 * each clears the other.
 */
using UnityEngine;
using UnityEngine.UI;

public class PowerPanel : MonoBehaviour {
    [SerializeField]
    Transform selectedPowersParent;
    [SerializeField]
    Transform panel;

    [SerializeField]
    float smoothTime = 0.33f;

    Vector3 startPos = Vector3.zero;
    Vector3 endPos = new Vector3(0, 400f, 0);

    Vector3 velocity = Vector3.zero;

    [SerializeField]
    CanvasGroup levelPanel;
    [SerializeField]
    CanvasGroup bg;
    [SerializeField]
    CanvasGroup exitButton;
    [SerializeField]
    CanvasGroup infoButton;
    [SerializeField]
    CanvasGroup powers;

    [SerializeField]
    AudioClip[] transitionClips;

    float velocityLevelPanel;
    float velocityPanel;

    bool open;
    bool close;

    void Update() {
        if (open) {
            // The finish check runs before this frame's damping step; when it passes, the level
            // panel's alpha is set straight to 0.
            if (bg.alpha > 0.99f) {
                levelPanel.alpha = 0;
                open = false;
            }

            panel.localPosition = Vector3.SmoothDamp(panel.localPosition, endPos, ref velocity, smoothTime);
            levelPanel.alpha = Mathf.SmoothDamp(levelPanel.alpha, 0, ref velocityLevelPanel, smoothTime);
            bg.alpha = Mathf.SmoothDamp(bg.alpha, 1, ref velocityPanel, smoothTime);

            exitButton.alpha = bg.alpha;
            infoButton.alpha = bg.alpha;
            powers.alpha = bg.alpha;
        }

        if (close) {
            // Once faded out, the background and buttons are deactivated; OpenPanel activates them
            // again.
            if (bg.alpha < 0.01f) {
                close = false;
                bg.gameObject.SetActive(false);
                exitButton.gameObject.SetActive(false);
                infoButton.gameObject.SetActive(false);
                powers.gameObject.SetActive(false);
            }

            panel.localPosition = Vector3.SmoothDamp(panel.localPosition, startPos, ref velocity, smoothTime);
            levelPanel.alpha = Mathf.SmoothDamp(levelPanel.alpha, 1, ref velocityLevelPanel, smoothTime);
            bg.alpha = Mathf.SmoothDamp(bg.alpha, 0, ref velocityPanel, smoothTime);

            exitButton.alpha = bg.alpha;
            infoButton.alpha = bg.alpha;
            powers.alpha = bg.alpha;
        }

        // This inspector toggle logs the panel position once.
        if (dbgPos) {
            dbgPos = false;
            Debug.Log(panel.localPosition);
        }
    }

    public void OpenPanel() {
        // Opening is ignored while the panel is already nearly fully shown.
        if (bg.alpha >= 0.95f)
            return;

        // The alpha velocities restart from 0, so a reversed fade does not carry over the previous
        // speed.
        velocityLevelPanel = 0;
        velocityPanel = 0;

        bg.gameObject.SetActive(true);
        exitButton.gameObject.SetActive(true);
        infoButton.gameObject.SetActive(true);
        powers.gameObject.SetActive(true);

        var sounds = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();
        sounds.PlayOneShot(transitionClips[UnityEngine.Random.Range(0, 2)], sounds.volume);

        open = true;
        close = false;
    }

    [SerializeField]
    bool dbgPos;

    public void ClosePanel() {

        // Every slot is deselected before the panel closes.
        foreach (Transform selectedPower in selectedPowersParent) {
            selectedPower.gameObject.GetComponent<PowerObject>().Selected = false;
        }

        var sounds = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();
        // Clip 2 plays on close, while OpenPanel picks clip 0 or 1.
        sounds.PlayOneShot(transitionClips[2], sounds.volume);

        velocityLevelPanel = 0;
        velocityPanel = 0;

        close = true;
        open = false;
    }

}
