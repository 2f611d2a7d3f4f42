/*
 * Shows the player's level, XP progress, the coin prize for finishing the level, and a house
 * picture that is built up in stages as XP grows. All values come from the tier data of the
 * SaveData component on the object tagged "Data". SetNewHouse chooses a house and works out the XP
 * percentage at which each of its sprites appears. RefreshValues redraws the panel at Start and
 * after each level-up. NewLevel hands out the prize as flying coin objects, advances the level,
 * and then redraws the panel without choosing a new house.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Level : MonoBehaviour
{
    [SerializeField]
    private TMPro.TMP_Text[] levelText = new TMPro.TMP_Text[2];

    [SerializeField]
    private TMPro.TMP_Text xpText;

    [SerializeField]
    private Image xpImage;

    /// <summary>
    /// Only used in the prize formula in RefreshValues. Together with avgCoins, it turns the XP
    /// needed for a level into a coin amount.
    /// </summary>
    [SerializeField]
    private float avgXP = 17.5f;

    [SerializeField]
    private TMPro.TMP_Text coinsText;

    [SerializeField]
    private Button coinsButton;

    [SerializeField]
    private float avgCoins = 60f;

    [SerializeField]
    private GameObject coinPrefab;

    /// <summary>
    /// The amount each spawned coin object carries. NewLevel splits the prize into pieces of this
    /// size.
    /// </summary>
    [SerializeField]
    private int coinValue;

    [SerializeField]
    private Image house;

    [SerializeField]
    private Houses[] houses;

    /// <summary>
    /// A value of -1 means no house has been chosen yet.
    /// </summary>
    [SerializeField]
    private int currentHouseIndex = -1;

    /// <summary>
    /// For each house sprite, the percentage of required XP at which that sprite is shown. It is
    /// rebuilt by SetNewHouse.
    /// </summary>
    [SerializeField]
    private List<float> checkpoints = new List<float>();

    [Serializable]
    public struct Houses
    {
        public Sprite[] houseParts;
    }

    [SerializeField]
    private int prize;

    private void Start()
    {
        RefreshValues();
    }

    public void RefreshValues(bool isStart = true)
    {
        SaveData.TierSystem tierSystem = GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().GetTierSystem();

        // A saved index of -1 makes a random house get picked. Otherwise the saved house is set up
        // again only on the first call (isStart). Later refreshes reuse the checkpoints already
        // built.
        currentHouseIndex = tierSystem.currentHouseIndex;

        if (currentHouseIndex == -1)
            SetNewHouse();
        else if(isStart)
        {
            SetNewHouse(currentHouseIndex);
        }

        levelText[0].text = tierSystem.currentLevel.ToString();
        levelText[1].text = (tierSystem.currentLevel + 1).ToString();

        // The displayed XP is capped at the requirement. For example, 45 XP of 40 shows as
        // "40/40".
        if (tierSystem.currentXP >= tierSystem.requiredXP)
            xpText.text = tierSystem.requiredXP.ToString() + "/" + tierSystem.requiredXP.ToString();
        else
            xpText.text = tierSystem.currentXP.ToString() + "/" + tierSystem.requiredXP.ToString();

        // Example: 30 XP of 40 gives 0.75. Unity clamps fillAmount to the 0 to 1 range, so
        // overflow XP still shows a full bar.
        xpImage.fillAmount = (float)tierSystem.currentXP / (float)tierSystem.requiredXP;

        // Example: reqXPForCalculations 315 with the defaults gives 315 / 17.5 = 18, then 18 × 60
        // = 1080, then 1080 / 4.5 = 240 coins.
        int coins = Mathf.RoundToInt((tierSystem.reqXPForCalculations / (float)avgXP) * avgCoins / 4.5f);
        // Integer division rounds down to a multiple of 5. For example, 243 becomes 240.
        coins = Mathf.RoundToInt(coins / 5 * 5);
        prize = coins;
        coinsText.text = coins.ToString();

        // Picks the highest stage whose checkpoint, a percentage of the required XP, the current
        // XP has reached.
        for (int i = checkpoints.Count - 1; i >= 0; i--)
        {
            if(tierSystem.currentXP * 100f / tierSystem.requiredXP >= checkpoints[i])
            {
                house.sprite = houses[currentHouseIndex].houseParts[i];
                break;
            }
        }

        // At full XP the prize button becomes usable. The last sprite, the finished house, is
        // forced even if the checkpoint loop picked an earlier one.
        if(tierSystem.currentXP >= tierSystem.requiredXP)
        {
            coinsButton.interactable = true;
            house.sprite = houses[currentHouseIndex].houseParts[houses[currentHouseIndex].houseParts.Length-1];
        }
        else
            coinsButton.interactable = false;
    }

    public void NewLevel()
    {
        // Example: a prize of 240 with coinValue 50 gives 4 coins of 50. The remaining 40 becomes
        // one extra coin.
        int coins = Mathf.FloorToInt((float)prize / (float)coinValue);

        for (int i = 0; i < coins; i++)
        {
            GameObject instantiatedCoin = Instantiate(coinPrefab, Vector3.zero, Quaternion.identity, transform);
            instantiatedCoin.transform.position = coinsText.transform.position;
            // Each coin starts 0.05 s after the previous one, beginning at 0.3 s. The extra coin
            // takes the next slot after the full coins.
            instantiatedCoin.GetComponent<CoinObject>().SetCoin(coinValue, 0.3f + 0.05f * i, 0.35f);
        }

        int extraCoins = prize - (coins * coinValue);

        if(extraCoins > 0)
        {
            GameObject instantiatedCoin = Instantiate(coinPrefab, Vector3.zero, Quaternion.identity, transform);
            instantiatedCoin.transform.position = coinsText.transform.position;
            instantiatedCoin.GetComponent<CoinObject>().SetCoin(extraCoins, 0.3f + 0.05f * coins, 0.35f);
        }

        // The prize was read before the level advances. RefreshValues(false) then computes the
        // next level's prize and keeps the current house.
        GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().SetNextLevel();
        RefreshValues(false);
    }

    public void SetNewHouse(int pos = -1)
    {
        checkpoints = new List<float>();

        if(pos == -1)
            currentHouseIndex = UnityEngine.Random.Range(0, houses.Length);
        else
            currentHouseIndex = pos;

        for (int i = 0; i < houses[currentHouseIndex].houseParts.Length; i++)
        {
            // The -1 applies to 100 / count, which uses integer division. With 4 parts this gives
            // 24 × i, so the checkpoints are 0, 24, 48 and 72. With 3 parts they are 0, 32 and 64.
            // There must be at least one part, or the next line indexes -1.
            checkpoints.Add((100 / houses[currentHouseIndex].houseParts.Length - 1) * i);
        }

        // Lowers the last checkpoint by one. With 4 parts, 72 becomes 71.
        checkpoints[checkpoints.Count - 1] = checkpoints[checkpoints.Count - 1] - 1;

        SaveData.TierSystem tierSystem = GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().GetTierSystem();

        // Picks the highest stage reached, as RefreshValues does.
        for (int i = checkpoints.Count - 1; i >= 0; i--)
        {
            if (tierSystem.currentXP * 100f / tierSystem.requiredXP >= checkpoints[i])
            {
                house.sprite = houses[currentHouseIndex].houseParts[i];
                break;
            }
        }

        // Writes the chosen index into the object returned by GetTierSystem.
        tierSystem.currentHouseIndex = currentHouseIndex;
    }
}
