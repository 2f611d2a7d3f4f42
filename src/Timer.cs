/*
 * Shows the countdown for a timed shop offer or chest, using the end and current Unix times held
 * by SaveData. isButton separates a button on another screen, which registers itself with
 * SaveData, from the offer screen itself. When the offer is locked or its time runs out, the offer
 * screen is locked and the game returns to MainMenu. PrintTime draws a short "mm:ss" label and
 * hides its object once the time reaches zero.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Timer : MonoBehaviour
{
    [SerializeField]
    private TMP_Text text;

    [SerializeField]
    protected bool isButton;

    [SerializeField]
    private Slider slider;

    [SerializeField]
    private OpenScene os;

    private SaveData sd;
    public bool isShop;

    private void OnEnable()
    {
        if (!isButton)
        {
            sd = GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>();
            // Only the offer screen asks SaveData to reload the shop or chest when it is enabled.
            sd.ReloadShopOrChest();
        }
    }

    public void Reload(bool isShop)
    {
        this.isShop = isShop;

        if (sd == null)
            sd = GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>();

        if (isShop)
        {
            if (isButton)
                sd.SetShopButton(gameObject);

            if (sd.GetShop().isUnlocked)
            {
                // The remaining time in seconds is the end Unix time minus the current Unix time.
                PrintTimeAndFill((int)(sd.GetShop().endUnixTime - sd.GetShop().currentUnixTime));
            }
            else if(!isButton)
            {
                sd.LockShop();
                os.OpenSceneByName("MainMenu");
            }
        }
        else
        {
            if (isButton)
                sd.SetChestButton(gameObject);

            if (sd.GetChest().isUnlocked)
            {
                PrintTimeAndFill((int)(sd.GetChest().endUnixTime - sd.GetChest().currentUnixTime));
            }
            else if (!isButton)
            {
                sd.LockChest();
                os.OpenSceneByName("MainMenu");
            }
        }
    }

    /// <summary>
    /// Example: 125 s shows "02:05". Only the minutes and seconds parts are used, so 3725 s also
    /// shows "02:05".
    /// </summary>
    public void PrintTime(int time)
    {
        if (time <= 0)
        {
            gameObject.SetActive(false);
            return;
        }

        string m = "";
        int i = TimeSpan.FromSeconds(time).Minutes;

        if (i < 10)
        {
            m = m + "0" + i.ToString();
        }
        else
        {
            m = m + i.ToString();
        }

        i = TimeSpan.FromSeconds(time).Seconds;

        if (i < 10)
        {
            m = m + ":0" + i.ToString();
        }
        else
        {
            m = m + ":" + i.ToString();
        }

        text.text = m;
    }

    public void PrintTimeAndFill(int time)
    {
        // Once the time is up, the screen is left and the matching offer is locked, based on the
        // isShop value passed to the last Reload.
        if (time <= 0)
        {
            os.OpenSceneByName("MainMenu");

            if (sd == null)
                sd = GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>();

            if (isShop)
                sd.LockShop();
            else
                sd.LockChest();

            return;
        }

        // This equals time / 810. For example, 405 s gives 0.5, and 810 s or more gives 1 or
        // above.
        slider.value = (float)time / 900 * 100 / 90;

        string m = "";
        int i = TimeSpan.FromSeconds(time).Minutes;
        // Minutes are not padded, so 65 s shows "1m 05s".
        m = m + i.ToString() + "m ";

        i = TimeSpan.FromSeconds(time).Seconds;

        if (i < 10)
        {
            m = m + "0" + i.ToString() + "s";
        }
        else
        {
            m = m + i.ToString() + "s";
        }

        text.gameObject.GetComponent<GetLocation>().SetAndAddText("SpecialOfferForKey", m);
    }
}
