/*
 * A chest countdown label that registers itself as a button and shows the remaining time, or hides
 * itself when the chest is locked.
 */
using UnityEngine;

public class TimerChest : Timer
{
    void Awake()
    {
        SaveData sd = GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>();

        if (isButton)
            sd.SetChestButton(gameObject);

        if (sd.GetChest().isUnlocked)
        {
            PrintTime((int)(sd.GetChest().endUnixTime - sd.GetChest().currentUnixTime));
        }
        else
        {
            gameObject.SetActive(false);
        }
    }
}
