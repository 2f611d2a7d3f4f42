/*
 * Runs a level countdown: StartingSeconds sets the total, then after one second a coroutine lowers
 * Seconds once per second while unpaused and above zero, copying it into gs.Moves. Each Seconds
 * write refreshes the mm:ss text, the fill ratio and the color stage that Update blends toward.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class LevelTimer : MonoBehaviour
{
    [Header("References")]
    [SerializeField] TMP_Text moveTimeText;
    [SerializeField] TMP_Text timerText;
    [SerializeField] Image fill;
    [SerializeField] GoalSystem gs;
    [SerializeField] Color[] colorsForFill;
    private int index;

    [Header("Timer Info")]
    [SerializeField] int startingSeconds;
    [SerializeField] int seconds;
    [SerializeField] bool paused;
    [SerializeField] float speed = 0.5f;

    private void Update()
    {
        if(fill.color != colorsForFill[index])
        {
            // A per-frame fraction eases the color toward its target over several frames.
            float t = speed * Time.deltaTime;
            fill.color = Color.Lerp(fill.color, colorsForFill[index], t);
        }
    }

    public void StartingSeconds(int seconds)
    {
        moveTimeText.text = "Time";
        startingSeconds = seconds;
        Seconds = seconds;
        fill.color = colorsForFill[0];
        StartCoroutine(StartCounting());
    }

    private IEnumerator StartCounting()
    {
        yield return new WaitForSeconds(1f);
        yield return AddSecond();
    }

    private IEnumerator AddSecond()
    {
        // Pausing skips only the decrement; the wait below still runs, so counting resumes on the
        // next tick.
        if (!Paused && Seconds > 0)
        {
            Seconds--;
            gs.Moves = Seconds;
        }
        yield return new WaitForSeconds(1f);
        // Each call chains another after its wait, so this loop has no end of its own.
        yield return AddSecond();
    }

    public int Seconds
    {
        get { return seconds; }
        set
        {
            seconds = value;
            // Integer division gives whole minutes, so 125 shows "02:05".
            timerText.text = Mathf.Floor(seconds / 60).ToString("00") + ":" + (seconds % 60).ToString("00");
            fill.fillAmount = (float) seconds / startingSeconds;

            // Stages only move forward: with 60 starting seconds, 40 left gives 0.667 and stage 1,
            // and 14 left gives 0.233 and stage 2.
            if(fill.fillAmount < 0.67f && index == 0)
            {
                index = 1;
            }
            if (fill.fillAmount < 0.25f && index == 1)
            {
                index = 2;
            }
        }
    }

    public bool Paused
    {
        get { return paused; }
        set { paused = value; }
    }
}
