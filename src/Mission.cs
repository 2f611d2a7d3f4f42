/*
 * Runs one mission card. The card holds a MissionStruct and shows its progress, its coin and XP
 * rewards, and a localized title through GetLocation. The int overload of SetMission fills the
 * card with a freshly generated mission and stores it in SaveData at a slot. The struct overload
 * redraws the card from mission data that already exists. TakeReward spawns flying coin and XP
 * objects, records the day for daily missions, and starts a fade-out. When Update finishes the
 * fade-out, it asks the Missions parent to create a replacement mission at this card's sibling
 * index, then fades the card back in.
 */
using UnityEngine;
using UnityEngine.UI;

public class Mission : MonoBehaviour
{
    /// <summary>
    /// Supplies the mission icons by index and creates replacement missions.
    /// </summary>
    [SerializeField]
    private Missions missionsParent;

    /// <summary>
    /// The int overload of SetMission switches on these numeric values: Collect = 1, Clear = 2,
    /// Daily = 3, Catch = 4 and Destroy = 5.
    /// </summary>
    [System.Serializable]
    public enum TypeOfMission
    {
        NONE, Collect, Clear, Daily, Catch, Destroy
    }

    /// <summary>
    /// RED through PURPLE are 1 to 7, and Box through Cage are 11 to 18. These numbers index
    /// jewelIds, the sprite lookup, and the int switch.
    /// </summary>
    [System.Serializable]
    public enum SubTypeOfMission
    {
        NONE, RED, ORANGE, WHITE, YELLOW, GREEN, BLUE, PURPLE, Level, Login, Dropper, Box, Stone, Cake, Spreader, Pot, Slime, Carpet, Cage
    }

    [System.Serializable]
    public struct MissionStruct
    {
        public TypeOfMission type;
        public SubTypeOfMission subType;
        /// <summary>
        /// target is the goal count and targetState is the progress made so far. The reward button
        /// unlocks once targetState reaches target.
        /// </summary>
        public int target;
        public int targetState;
        public int coinsReward;
        public int xpReward;
        public bool isEnabled;
    }

    [SerializeField]
    private MissionStruct mission;

    [SerializeField]
    private TMPro.TMP_Text coinsText;

    [SerializeField]
    private TMPro.TMP_Text xpText;

    [SerializeField]
    private TMPro.TMP_Text missionName;

    [SerializeField]
    private TMPro.TMP_Text targetText;

    [SerializeField]
    private Image targetImage;

    [SerializeField]
    private Image missionImage;

    [SerializeField]
    private Button rewardButton;

    [SerializeField]
    private CanvasGroup cg;

    /// <summary>
    /// Indexed by the numeric subType, so index 0 lines up with NONE. It is only read for Collect
    /// missions, to get the localized name of the colour.
    /// </summary>
    [SerializeField]
    private string[] jewelIds;

    /// <summary>
    /// Fade flags that Update acts on. hasToClose leads into hasToOpen once the card is invisible.
    /// </summary>
    private bool hasToOpen;
    private bool hasToClose;

    private float smoothTime = 0.25f;
    /// <summary>
    /// The two fades use separate velocity states for SmoothDamp, so one fade's momentum does not
    /// carry into the other.
    /// </summary>
    private float velocityOpen;
    private float velocityClose;

    [SerializeField]
    private GameObject coinPrefab;

    [SerializeField]
    private GameObject xpPrefab;

    [SerializeField]
    private int coinValue;

    [SerializeField]
    private int xpValue;

    /// <summary>
    /// MissionStruct is a struct, so the caller receives a copy.
    /// </summary>
    public MissionStruct GetMissionData()
    {
        return mission;
    }

    private void Update()
    {
        if(hasToOpen)
        {
            cg.alpha = Mathf.SmoothDamp(cg.alpha, 1, ref velocityOpen, smoothTime);

            // SmoothDamp only approaches its target, so the alpha snaps to 1 once it is within
            // 0.01 and the fade then stops.
            if (cg.alpha > 0.99f)
            {
                hasToOpen = false;
                cg.alpha = 1f;
            }
        }

        if (hasToClose)
        {
            cg.alpha = Mathf.SmoothDamp(cg.alpha, 0, ref velocityClose, smoothTime);

            if (cg.alpha < 0.01f)
            {
                hasToClose = false;
                cg.alpha = 0f;
                // The new mission is put in while the card is fully transparent, and only then
                // does it fade back in.
                SpawnNewMission();
                hasToOpen = true;
            }
        }
    }

    public void SetMission(int type, int subType, Sprite missionImage, int target, int targetState, int coins, int xp, int pos)
    {
        mission.type = (TypeOfMission)type;
        mission.subType = (SubTypeOfMission)subType;
        this.missionImage.sprite = missionImage;
        mission.target = target;
        // The value stored is the raw progress. The clamp below only changes what is displayed.
        // For example, 12 of 10 is stored as 12 and shown as "10/10".
        mission.targetState = targetState;

        if(targetState >= target)
        {
            targetState = target;
            rewardButton.interactable = true;
        }
        else
        {
            rewardButton.interactable = false;
        }

        targetText.text = targetState.ToString() + "/" + target.ToString();
        targetImage.fillAmount = (float)targetState / (float)target;

        mission.coinsReward = coins;
        coinsText.text = coins.ToString();

        mission.xpReward = xp;
        xpText.text = xp.ToString();

        mission.isEnabled = true;

        // Switches on the raw type number, so 1 means Collect. Type 0 (NONE), or a Destroy subtype
        // outside 11 to 18, leaves the title text as it was.
        switch (type)
        {
            case 1:
                // Looks up the colour word for the jewel and passes it with the target count into
                // the Collect title.
                string colorString = missionName.gameObject.GetComponent<GetLocation>().GetTranslate(jewelIds[(int)mission.subType]);
                missionName.gameObject.GetComponent<GetLocation>().SetText("MissionCollectKey", target.ToString(), colorString);
                break;
            case 2:
                missionName.gameObject.GetComponent<GetLocation>().SetText("MissionCLearLvlKey", target.ToString(), "");
                break;
            case 3:
                missionName.gameObject.GetComponent<GetLocation>().SetText("MissionDailyLogKey", "", "");
                break;
            case 4:
                missionName.gameObject.GetComponent<GetLocation>().SetText("MissionDropperKey", target.ToString(), "");
                break;
            case 5:
                switch (subType)
                {
                    case 11:
                        missionName.gameObject.GetComponent<GetLocation>().SetText("MissionBoxKey", target.ToString(), "");
                        break;
                    case 12:
                        missionName.gameObject.GetComponent<GetLocation>().SetText("MissionClearStonesKey", target.ToString(), "");
                        break;
                    case 13:
                        missionName.gameObject.GetComponent<GetLocation>().SetText("MissionPieKey", target.ToString(), "");
                        break;
                    case 14:
                        missionName.gameObject.GetComponent<GetLocation>().SetText("MissionSpreaderKey", target.ToString(), "");
                        break;
                    case 15:
                        missionName.gameObject.GetComponent<GetLocation>().SetText("MissionMailKey", target.ToString(), "");
                        break;
                    case 16:
                        missionName.gameObject.GetComponent<GetLocation>().SetText("MissionBlocksKey", target.ToString(), "");
                        break;
                    case 17:
                        missionName.gameObject.GetComponent<GetLocation>().SetText("MissionCarpetKey", target.ToString(), "");
                        break;
                    case 18:
                        missionName.gameObject.GetComponent<GetLocation>().SetText("MissionLocksKey", target.ToString(), "");
                        break;
                }
                break;
        }

        // Only this overload writes to SaveData, into slot pos.
        GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().SetMission(mission, pos);
    }

    /// <summary>
    /// Redraws the card from existing mission data and does not save it.
    /// </summary>
    public void SetMission(MissionStruct mission)
    {
        this.mission = mission;
        // The sprite list starts at subType 1. For example, RED (1) uses sprite 0.
        missionImage.sprite = missionsParent.GetSpriteByIndex((int)mission.subType - 1);

        // From here on, mission refers to the parameter. The struct was already copied into the
        // field, so the clamp and the isEnabled change below affect only this call's display
        // values.
        if (mission.targetState >= mission.target)
        {
            mission.targetState = mission.target;
            rewardButton.interactable = true;
        }
        else
        {
            rewardButton.interactable = false;
        }

        targetText.text = mission.targetState.ToString() + "/" + mission.target.ToString();
        targetImage.fillAmount = (float)mission.targetState / (float)mission.target;

        coinsText.text = mission.coinsReward.ToString();
        xpText.text = mission.xpReward.ToString();

        mission.isEnabled = true;

        switch (mission.type)
        {
            case TypeOfMission.Collect:
                string colorString = missionName.gameObject.GetComponent<GetLocation>().GetTranslate(jewelIds[(int)mission.subType]);
                missionName.gameObject.GetComponent<GetLocation>().SetText("MissionCollectKey", mission.target.ToString(), colorString);
                break;
            case TypeOfMission.Clear:
                missionName.gameObject.GetComponent<GetLocation>().SetText("MissionCLearLvlKey", mission.target.ToString(), "");
                break;
            case TypeOfMission.Daily:
                missionName.gameObject.GetComponent<GetLocation>().SetText("MissionDailyLogKey", "", "");
                break;
            case TypeOfMission.Catch:
                missionName.gameObject.GetComponent<GetLocation>().SetText("MissionDropperKey", mission.target.ToString(), "");
                break;
            case TypeOfMission.Destroy:
                switch (mission.subType)
                {
                    case SubTypeOfMission.Box:
                        missionName.gameObject.GetComponent<GetLocation>().SetText("MissionBoxKey", mission.target.ToString(), "");
                        break;
                    case SubTypeOfMission.Stone:
                        missionName.gameObject.GetComponent<GetLocation>().SetText("MissionClearStonesKey", mission.target.ToString(), "");
                        break;
                    case SubTypeOfMission.Cake:
                        missionName.gameObject.GetComponent<GetLocation>().SetText("MissionPieKey", mission.target.ToString(), "");
                        break;
                    case SubTypeOfMission.Spreader:
                        missionName.gameObject.GetComponent<GetLocation>().SetText("MissionSpreaderKey", mission.target.ToString(), "");
                        break;
                    case SubTypeOfMission.Pot:
                        missionName.gameObject.GetComponent<GetLocation>().SetText("MissionMailKey", mission.target.ToString(), "");
                        break;
                    case SubTypeOfMission.Slime:
                        missionName.gameObject.GetComponent<GetLocation>().SetText("MissionBlocksKey", mission.target.ToString(), "");
                        break;
                    case SubTypeOfMission.Carpet:
                        missionName.gameObject.GetComponent<GetLocation>().SetText("MissionCarpetKey", mission.target.ToString(), "");
                        break;
                    case SubTypeOfMission.Cage:
                        missionName.gameObject.GetComponent<GetLocation>().SetText("MissionLocksKey", mission.target.ToString(), "");
                        break;
                }
                break;
        }
    }

    /// <summary>
    /// The button is disabled first, so that further taps during the fade cannot spawn the reward
    /// again.
    /// </summary>
    public void TakeReward()
    {
        rewardButton.interactable = false;
        AddReward();

        if (mission.type == TypeOfMission.Daily)
            GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().dailyMissionDay = (System.DateTime.Now - System.DateTime.MinValue).Days;

        // Starts the fade-out, which ends with a replacement mission being created.
        hasToClose = true;
    }

    public void AddXP()
    {
        // Adds this mission's XP reward through SaveData. It is not triggered anywhere in this
        // file.
        GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().AddXP(mission.xpReward);
    }

    private void AddReward()
    {
        // Spawn Coins
        int coins = Mathf.FloorToInt((float)mission.coinsReward / (float)coinValue);

        for (int i = 0; i < coins; i++)
        {
            GameObject instantiatedCoin = Instantiate(coinPrefab, Vector3.zero, Quaternion.identity, transform);
            instantiatedCoin.transform.position = coinsText.transform.position;
            instantiatedCoin.GetComponent<CoinObject>().SetCoin(coinValue, 0.15f + 0.03f * i, 0.35f);
        }

        int extraCoins = mission.coinsReward - (coins * coinValue);

        if (extraCoins > 0)
        {
            GameObject instantiatedCoin = Instantiate(coinPrefab, Vector3.zero, Quaternion.identity, transform);
            instantiatedCoin.transform.position = coinsText.transform.position;
            instantiatedCoin.GetComponent<CoinObject>().SetCoin(extraCoins, 0.15f + 0.03f * coins, 0.35f);
        }

        // Spawn XP
        coins = Mathf.FloorToInt((float)mission.xpReward / (float)xpValue);

        for (int i = 0; i < coins; i++)
        {
            GameObject instantiatedXP = Instantiate(xpPrefab, Vector3.zero, Quaternion.identity, transform);
            instantiatedXP.transform.position = xpText.transform.position;
            instantiatedXP.GetComponent<XPObject>().SetXP(xpValue, 0.15f + 0.03f * i);
        }

        extraCoins = mission.xpReward - (coins * xpValue);

        if (extraCoins > 0)
        {
            GameObject instantiatedXP = Instantiate(xpPrefab, Vector3.zero, Quaternion.identity, transform);
            instantiatedXP.transform.position = xpText.transform.position;
            instantiatedXP.GetComponent<XPObject>().SetXP(extraCoins, 0.15f + 0.03f * coins);
        }
    }

    private void SpawnNewMission()
    {
        // The card's position among its siblings tells the parent which mission slot to fill
        // again.
        missionsParent.gameObject.GetComponent<Missions>().CreateMission(transform.GetSiblingIndex());
    }
}
