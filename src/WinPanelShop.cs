/*
 * Shows and awards a shop reward given as sprite, type and amount, fading it in, holding it and
 * fading it out. SetItem passes the type and amount to SaveData.AddPowerByType and starts Open;
 * Update fades in while scaling the background, then hides openChest and schedules CloseAfter,
 * which starts the fade-out. After fading out, the scale resets and SetAnimationAfter plays the
 * skeleton's wow animation and deactivates the panel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
public class WinPanelShop : MonoBehaviour
{
    Vector3 velocity = Vector3.zero;
    [SerializeField] private Image image;
    [SerializeField] private TMP_Text index;
    [SerializeField] private CanvasGroup cg;
    [SerializeField] private Transform bg;
    [SerializeField] private float smoothTime = 1f;
    [SerializeField] private GameObject openChest;
    [SerializeField] private Skeleton skeleton;
    private float fVelocity;
    private bool hasToOpen,hasToClose,hasToScale;
    
    private void OnEnable() => cg.alpha = 0f;
    
    private void Update() {
        if(hasToOpen){
            hasToScale = true;
            cg.alpha = Mathf.SmoothDamp(cg.alpha, 1f, ref fVelocity, smoothTime);
            if(cg.alpha > .99f){
                hasToOpen = false;
                openChest.SetActive(false);
                StartCoroutine(CloseAfter(1f));
            }
        }
        if(hasToClose){
            cg.alpha = Mathf.SmoothDamp(cg.alpha, 0f, ref fVelocity, smoothTime);
            if(cg.alpha < .01f){
                hasToClose = false;
                // Alpha and scale are snapped to their start values so the next reward fades and
                // grows from the beginning.
                cg.alpha = 0f;
                hasToScale = false;
                bg.localScale = Vector3.one;
                StartCoroutine(SetAnimationAfter(.2f));
            }
        }
        
        if(hasToScale)
            bg.localScale = Vector3.SmoothDamp(bg.localScale, new Vector3(1.4f,1.4f,1f), ref velocity, 1.5f + 2f * smoothTime);
    }
    
    IEnumerator Open() {
        yield return new WaitForSeconds(.2f);
        hasToOpen = true;
        // Clearing hasToClose cancels any fade-out still running when a new item opens.
        hasToClose = false;
    }
    
    public void SetItem(Sprite sprite,int type,int index){
        image.sprite = sprite;
        this.index.text  = index.ToString()+"x";
        GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().AddPowerByType(type,index);
        StartCoroutine(Open());
    }
    
    public IEnumerator CloseAfter(float time){
        yield return new WaitForSeconds(time);
        hasToClose = true;
    }
    
    public IEnumerator SetAnimationAfter(float time){
        yield return new WaitForSeconds(time);
        skeleton.ShowWowAnimation();
        gameObject.SetActive(false);
    }
}
