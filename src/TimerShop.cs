using UnityEngine;

/// <summary>
/// A shop countdown label that registers itself as a button and shows the remaining time, or hides
/// itself when the shop is locked.
/// </summary>
public class TimerShop : Timer
{
    private void Awake()
    {
        SaveData sd = GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>();

        if (isButton)
            sd.SetShopButton(gameObject);

        if (sd.GetShop().isUnlocked)
        {
            PrintTime((int)(sd.GetShop().endUnixTime - sd.GetShop().currentUnixTime));
        }
        else
        {
            gameObject.SetActive(false);
        }
    }
}
