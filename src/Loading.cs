/*
 * Loading screen shown until LevelDataJson.loaded is set. On the first run, Start shows it at 29%
 * and Load steps the bar to 100 with short random waits. ClosePanelAfter then sets the close flag,
 * and Update fades the canvas group out, marks the data loaded and deactivates the screen. Later
 * runs skip straight to the music.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class Loading : MonoBehaviour
{
    [SerializeField]
    private CanvasGroup cg;

    [SerializeField]
    private TMP_Text percentageText;
    [SerializeField]
    private Slider slider;

    [SerializeField]
    private AudioClip menuMusic, transitionClip;

    [SerializeField]
    private float smoothTime = 0.33f;


    private float velocityClose;
    private bool hasToClose;

    private int percntge;
    /// <summary>
    /// Write-only: sets the slider on a 0 to 1 scale and updates the label, so 45 shows 0.45 and
    /// "45%".
    /// </summary>
    public int Percntge {
        set 
        {
            percntge = value;
            this.slider.value = percntge/100f;
            this.percentageText.text = percntge.ToString()+"%";
        } 
    }


    // Start is called before the first frame update
    void Start()
    {
        // The flag is set at the end of the fade, so a scene reopened after a finished load skips
        // the bar.
        if(GameObject.FindGameObjectWithTag("Data").GetComponent<LevelDataJson>().loaded == true)
        {
            PlayMusic();
            AudioSource s = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();
            s.PlayOneShot(transitionClip, s.volume);
            this.gameObject.SetActive(false);
        }
        else
        {
            this.Percntge = 29;
            this.cg.alpha = 1f;
            StartCoroutine(Load());
        }
    }

    // Update is called once per frame
    void Update()
    {
        if(hasToClose == true)
        {
            this.cg.alpha = Mathf.SmoothDamp(this.cg.alpha, 0f, ref this.velocityClose, this.smoothTime);

            if(this.cg.alpha < 0.01f)
            {
                hasToClose = false;
                this.cg.alpha = 0;
                // Stops the invisible canvas from catching clicks.
                this.cg.blocksRaycasts = false;
                GameObject.FindGameObjectWithTag("Data").GetComponent<LevelDataJson>().loaded = true;
                this.gameObject.SetActive(false);
            }
        }
    }

    public IEnumerator ClosePanelAfter(float time)
    {
        yield return new WaitForSeconds(time);
        hasToClose = true;
    }

    public IEnumerator Load()
    {

        // Progress here comes only from timed waits: 30 to 90 quickly, a pause, then 90 to 100
        // more slowly.
        for (int i = 30; i < 91; i++)
        {
            Percntge = i;
            yield return new WaitForSeconds(Random.Range(0.002f,0.025f));
        }

        yield return new WaitForSeconds(Random.Range(0.3f,0.6f));

        for (int i = 90; i < 101; i++)
        {
            Percntge = i;
            yield return new WaitForSeconds(Random.Range(0.025f,0.1f));
        }

        // The second loop ends on 100, so this branch is always taken.
        if(percntge >= 100)
        {
            this.Percntge = 100;
            StartCoroutine(ClosePanelAfter(0.5f));
            PlayMusic();
        }
    }


    private void PlayMusic()
    {
        GameObject.FindGameObjectWithTag("Music").GetComponent<Audio>().PlayInLoop(menuMusic);
    }
}
