/*
 * Reassigns SaveData's coin Value to itself on enable or on call, so any logic in its setter runs
 * again with the unchanged amount.
 */
using UnityEngine;

public class ReloadValues : MonoBehaviour
{
    private void OnEnable()
    {
        Reload();
    }

    public void Reload()
    {
        SaveData.Coins coins = GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().coins;
        coins.Value = coins.Value;
    }
}
