/*
 * Controls the spin button, its glow and the cooldown text for the wheel. Start reads the wheel
 * record from the SaveData tagged "Data": with isUnlocked set it disables spinning and shows the
 * remaining seconds, otherwise PrintTime(0) shows the prompt. SpinWheel starts the Wheel and
 * clears showTime, after which PrintTime only blanks the prompt text.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Spin : MonoBehaviour
{
    [SerializeField] private Wheel wheel;
    [SerializeField] private bool showTime = true;
    [Header("References")]
    [SerializeField] private TMP_Text text;
    [SerializeField] private Button button;
    [SerializeField] private GameObject glow;
    [SerializeField] private Pointer pointer;
    [SerializeField] private GameObject timer;
    [SerializeField] private TMP_Text timerText;
    [SerializeField] private AudioClip buttonClick;
    private SaveData sd;

    private void Start()
    {
        sd = GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>();
        if (sd.GetWheel().isUnlocked)
        {
            text.text = "";
            timer.SetActive(true);
            PrintTime((int)(sd.GetWheel().endUnixTime - sd.GetWheel().currentUnixTime));
            button.interactable = false;
            glow.SetActive(false);
        }
        else
        {
            PrintTime(0);
        }
    }

    public void SpinWheel()
    {
        if (buttonClick != null)
        {
            AudioSource buttonClickSource = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();
            buttonClickSource.PlayOneShot(buttonClick, buttonClickSource.volume);
        }
        // Switches on the pointer's trigger collider so the tick sound can play while the wheel
        // turns.
        pointer.EnableSound();

        wheel.SpinWheel();
        showTime = false;
        text.text = "";
        PrintTime((int)(sd.GetWheel().endUnixTime - sd.GetWheel().currentUnixTime));
        button.interactable = false;
        glow.SetActive(false);
    }

    public void PrintTime(int time)
    {
        if (showTime == false)
        {
            text.text = "";
            return;
        }
        if (time <= 0)
        {
            // Zero or negative time means the cooldown is over, so the "SpinKey" text from
            // GetLocation returns and the button, glow and timer switch back.
            text.gameObject.GetComponent<GetLocation>().SetTextByID("SpinKey");
            button.interactable = true;
            glow.SetActive(true);
            timer.SetActive(false);
        }
        else
        {
            string tm = "";
            // TimeSpan.Hours leaves out whole days, so 3725 seconds prints "1h 02m 05s" and 90000
            // seconds prints "1h 00m 00s".
            tm += TimeSpan.FromSeconds(time).Hours.ToString("0") + "h ";
            tm += TimeSpan.FromSeconds(time).Minutes.ToString("00") + "m ";
            tm += TimeSpan.FromSeconds(time).Seconds.ToString("00") + "s";
            timerText.text = tm;
        }
    }
}
