/*
 * Fades a purchase panel in on enable, prices extra moves from the saved coin total, and fades the
 * panel out after a purchase or a plain close. BuyMoves and ClosePanel only raise flags. Update
 * drives both fades and, once the panel is transparent, grants the moves through GCv2 if they were
 * bought, then deactivates the object.
 */
using UnityEngine;
using TMPro;

public class MoreMovesPanel : MonoBehaviour {
    private float velocity;
    private bool hasToOpen;
    private bool hasToClose;
    private CanvasGroup cg;
    [SerializeField] private TMP_Text coinsText;
    [SerializeField] private float smoothTime = 0.1f;

    [SerializeField] private GameObject losePanel;
    [SerializeField] private GridControllerV2 GCv2;
    private bool closeAndPlay;
    private int price;

    private void OnEnable() {
        hasToOpen = true;
        closeAndPlay = false;
        cg = GetComponent<CanvasGroup>();
        SaveData.Coins coins = GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().coins;
        coins.Value = coins.Value;

        // The price is 45% of the current coins, rounded, then cut down to a multiple of five by
        // integer division: 40 coins gives 18, then 15.
        price = Mathf.RoundToInt(GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().coins.Value * 0.45f);
        price = Mathf.RoundToInt((price / 5) * 5);
        coinsText.text = price.ToString();
    }

    private void Update() {
        if (hasToOpen) {
            cg.alpha = Mathf.SmoothDamp(cg.alpha, 1, ref velocity, smoothTime);
            if (cg.alpha > 0.99f) {
                hasToOpen = false;
            }
        } else if (hasToClose) {
            if (closeAndPlay) {
                cg.alpha = Mathf.SmoothDamp(cg.alpha, 0, ref velocity, smoothTime);
            } else {
                GCv2.GS.SetScreen(false, false, false);
                cg.alpha = Mathf.SmoothDamp(cg.alpha, 0, ref velocity, smoothTime / 2);
            }

            if (cg.alpha < 0.01f) {
                hasToClose = false;
                if (closeAndPlay) {
                    GCv2.GS.AddMoves();
                    GCv2.ShowSuprisedAnim();
                }
                gameObject.SetActive(false);
            }
        }
    }

    public void ToMainMenu() {
        GameObject.FindGameObjectWithTag("Transition").GetComponent<SceneTransition>().SetSceneToOpen("MainMenu", false);
    }

    

    public void BuyMoves() {
        // closeAndPlay, reset in OnEnable, blocks a second charge while the panel fades out.
        if (closeAndPlay) return;
        GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().coins.Value -= price;

        hasToClose = true;
        closeAndPlay = true;
    }

    public void ClosePanel() {
        hasToClose = true;
    }
}
