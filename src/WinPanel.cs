/*
 * Shows and awards the prize picked by the wheel, then returns to the main menu. SetItem passes
 * the type and amount to SaveData.AddPowerByType at once and starts Open, which after 0.2 seconds
 * starts the fade and plays the win clip. Update fades the panel in while growing the background
 * toward 1.4 scale, and once visible schedules CloseAfter to open MainMenu through
 * SceneTransition.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class WinPanel : MonoBehaviour
{
    Vector3 velocity = Vector3.zero;
    [SerializeField] private Image image;
    [SerializeField] private TMP_Text index;
    [SerializeField] private CanvasGroup cg;
    [SerializeField] private Transform bg;
    [SerializeField] private float smoothTime = 1f;
    [SerializeField] private AudioClip clipToPlay;
    private float fVelocity;
    private bool hasToOpen;
    private bool hasToScale;
    
    /// <summary>
    /// Resetting alpha on activation makes the fade start from invisible; RevealPrize activates the
    /// panel just before SetItem.
    /// </summary>
    private void OnEnable() => cg.alpha = 0f;
    
    private void Update() {
        if(hasToOpen){
            hasToScale = true;
            cg.alpha = Mathf.SmoothDamp(cg.alpha, 1f, ref fVelocity, smoothTime);
            // SmoothDamp only nears 1, so a threshold ends the fade.
            if(cg.alpha > .99f){
                hasToOpen = false;
                hasToScale = true;
                StartCoroutine(CloseAfter(.75f));
            }
        }
        
        if(hasToScale)
            bg.localScale = Vector3.SmoothDamp(bg.localScale, new Vector3(1.4f,1.4f,1f), ref velocity, 1.5f + 2f * smoothTime);
    }
    
    IEnumerator Open() {
        yield return new WaitForSeconds(.2f);
        hasToOpen = true;
        AudioSource buttonClickSource = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();
        buttonClickSource.PlayOneShot(clipToPlay, buttonClickSource.volume);
    }
    
    public void SetItem(WheelObject winObj){
        image.sprite = winObj.ObjectSprite;
        index.text  = winObj.Index.ToString()+"x";
        GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().AddPowerByType(winObj.Type,winObj.Index);
        StartCoroutine(Open());
    }
    
    public IEnumerator CloseAfter(float time){
        yield return new WaitForSeconds(time);
        GameObject.FindGameObjectWithTag("Transition").GetComponent<SceneTransition>().SetSceneToOpen("MainMenu", false);
    }
}
