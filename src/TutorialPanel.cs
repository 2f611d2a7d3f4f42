/*
 * Shows a tutorial card when the chosen level has an entry in SaveData's tutorial list and that
 * level is also the last unlocked one. OpenPanel fills the text through GetLocation and the
 * sprite, and then Update fades the CanvasGroup in. ClosePanel fades it out and deactivates the
 * object. If nothing matches, OpenPanel deactivates the panel at once.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class TutorialPanel : MonoBehaviour
{
    private float velocity;
    [SerializeField]
    private float smoothTime = 0.1f;
    private bool hasToOpen, hasToClose;
    [SerializeField]
    CanvasGroup cg;

    [SerializeField]
    TMP_Text descText;

    [SerializeField]
    Image itemImage;

    void Update(){
        
        // The fade-in takes priority: a ClosePanel call made during the fade-in waits until alpha
        // passes 0.99 before the fade-out starts.
        if(hasToOpen){
            cg.alpha = Mathf.SmoothDamp(cg.alpha, 1, ref velocity, smoothTime);
            if(cg.alpha > 0.99f){
                hasToOpen = false;
            }
        }else if(hasToClose){
            cg.alpha = Mathf.SmoothDamp(cg.alpha, 0, ref velocity, smoothTime);
            if(cg.alpha < 0.01f){
                hasToClose = false;
                // Deactivating the object also stops Update, so the panel stays hidden until
                // something activates it again.
                this.gameObject.SetActive(false);
            }
        }
    }

    public void OpenPanel(){

        var level = GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().GetChoosenLevel();

        var tuts = GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().tutorials;

        for (int i = 0; i < tuts.Length; i++)
        {
            // Only the first tutorial matching the level is used. A match on a level that is not
            // the last unlocked one, such as a replayed level, stops the search without opening.
            if(tuts[i].level == level){
                if(level != GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().GetLastUnlockedLevel()){
                    break;
                }

                hasToOpen = true;
                descText.GetComponent<GetLocation>().SetTextByID(tuts[i].key);
                itemImage.sprite = tuts[i].sprite;
                break;
            }
        }
        
        if(!hasToOpen)
            gameObject.SetActive(false);
    }

    public void ClosePanel(){
        hasToClose = true;
    }
}
