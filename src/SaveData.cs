/*
 * Keeps the player's saved progress and writes it to a JSON file under
 * Application.persistentDataPath. The progress covers coins, level unlocks, missions, tier XP,
 * powers, shop and chest stock, timed offers, audio and language. OnEnable calls ReadFile, which
 * either builds a fresh state or parses the file and hands it to LoadData; both paths start the
 * AddSecond coroutine, which ticks the wheel, chest, shop and time-attack countdowns once a
 * second. Saving goes through WriteFile, which has GetData copy the live fields into the reused
 * GameData struct before serializing it; it runs on Escape, on app pause and on quit. Many methods
 * find scene objects by tag and push values into them, so they need those tagged objects present
 * in the open scene.
 */
using System;
using System.IO;
using System.Collections;
using Unity.Notifications.Android;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using System.Collections.Generic;

public class SaveData : MonoBehaviour
{
#region VARIABLES
    [Header("Coins")]
    public Coins coins;
    [Header("Level")]
    [SerializeField] private int choosenLevel = 0;
    /// <summary>
    /// Used in LoadData's consistency check and in UnlockNextLevel's bridge condition.
    /// </summary>
    public int lastSuccesLevel = 0;
    /// <summary>
    /// Level number that blocks UnlockNextLevelByLevel; LoadData defaults it to 21 when the save
    /// holds 0, and each bridge unlock moves it on by 20.
    /// </summary>
    public int nextBridgeToUnlock = 0;
    
    [Header("Settings")]
    [SerializeField] private int language = 0;
    
    [Header("Shop")]
    [SerializeField] private ShopState shopState;
    /// <summary>
    /// One entry per block of ten levels, picked by lastUnlockedLevel in
    /// GetAvgCoinsValueForCurrnetMaxLevel.
    /// </summary>
    [SerializeField] private float[] avgCoins;

    [Header("Missions")]
    [SerializeField] private List<Mission.MissionStruct> missions;
    [SerializeField] private TierSystem tierSystem;
    /// <summary>
    /// Whole days since DateTime.MinValue, compared with today's count in IsAnyMissionComplete; a
    /// fresh save sets it to 0.
    /// </summary>
    public int dailyMissionDay = 0;
    public bool dropperMissionUnlocked = false;
    public bool boxMissionUnlocked = false;
    public bool stoneMissionUnlocked = false;
    public bool cakeMissionUnlocked = false;
    public bool spreaderMissionUnlocked = false;
    public bool potMissionUnlocked = false;
    public bool slimeMissionUnlocked = false;
    public bool carpetMissionUnlocked = false;
    public bool cageMissionUnlocked = false;

    [Header("Audio")]
    [SerializeField] private Audio sound;
    [SerializeField] private Audio music;

    [Header("Others")]
    [SerializeField] private Power[] powers;
    [SerializeField] private List<ShopChest.Chest> chests;
    [SerializeField] private List<ShopItem.Item> items;
    [SerializeField] private TimeOfSpecialOffers wheel;
    [SerializeField] private TimeOfSpecialOffers shop;
    [SerializeField] private TimeOfSpecialOffers chest;
    [SerializeField] private TimeOfSpecialOffers timeAttack;
    [SerializeField] private int loseStreak = 0;
    public Tutorial[] tutorials;
    public bool playingTimeAttack = false;
    /// <summary>
    /// These buttons are not saved; they stay null until the Set*Button methods register them,
    /// which is why every use is null-guarded.
    /// </summary>
    private GameObject shopButton;
    private GameObject chestButton;
    private GameObject timeAttackButton;

    /// <summary>
    /// Reused buffer that GetData fills right before each WriteFile serializes it.
    /// </summary>
    private GameData gameData;
    /// <summary>
    /// Becomes true only at the end of LoadData or in ReadFile's fresh-save branch.
    /// </summary>
    public bool loaded = false;

    [Header("DEV")]
    [SerializeField] private bool unlockShop = false;
    [SerializeField] private bool unlockChest = false;
    [SerializeField] private bool unlockTimeAttack = false;

    public int ChoosenLevel 
    {
        get { return choosenLevel; }
        // Every assignment rebuilds coins.currentLevelPrize for the new level.
        set { choosenLevel = value; CalculateCoinsForCurrentLevel(); }
    }

    public int LoseStreak 
    {
        get { return loseStreak; }
        set { loseStreak = value;
            // Reaching 20 resets the streak and opens one offer; Random.Range(0, 2) on ints
            // returns 0 or 1, so chest and shop each get half the chance.
            if(loseStreak >= 20)
            {
                loseStreak = 0;
                if(UnityEngine.Random.Range(0, 2) == 0)
                    StartCountChestTime();

                else
                    StartCountShopTime();
            }
        }
    }

    /// <summary>
    /// -1 means no time-attack level has been picked yet; GetLevelNumberForTimeAttack fills it
    /// lazily.
    /// </summary>
    public int timeAttacklevel = -1;
#endregion VARIABLES
#region BASE FUNCTIONS
    private void OnEnable()
    {
        // vSync is turned off so that targetFrameRate takes effect.
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = 144;
        // Passing true undoes the character shift that WriteFile(true) applies when saving.
        ReadFile(true);
    }

    private void Update()
    {
        // Escape always saves; when no pause button was found to open, the app is also sent to the
        // background.
        if(Input.GetKey(KeyCode.Escape))
        {
            bool paused = SetPause();
            WriteFile(true);
            if(paused == false)
            {
                // Reads the current Android activity from UnityPlayer through JNI and asks it to
                // move its task behind others.
                AndroidJavaObject activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
                activity.Call<bool>("moveTaskToBack", true);
            }
            return;
        }
    }
#endregion BASE FUNCTIONS
#region PAUSE
    public bool SetPause()
    {
        // Returns true only when a PauseButton-tagged object exists; its panel is then opened and
        // a LevelTimer, if present, is paused.
        GameObject gameObject = GameObject.FindGameObjectWithTag("PauseButton");
        if(gameObject != null)
        {
            gameObject.GetComponent<OpenPanel>().Open();
            gameObject = GameObject.FindGameObjectWithTag("LevelTimer");
            if(gameObject != null)
            {
                gameObject.GetComponent<LevelTimer>().Paused = true;
            }
            return true;
        }
        return false;
    }
#endregion PAUSE
#region LANGUAGE
    public void SetLanguage(int lang)
    {
        language = lang;
    }
    public int GetLanguage() { return language; }
#endregion LANGUAGE
#region LEVEL PRIZE
    /// <summary>
    /// Block i covers levels 10i to 10i+9; for example, lastUnlockedLevel 23 returns avgCoins[2],
    /// and levels past the last block return 0.
    /// </summary>
    public float GetAvgCoinsValueForCurrnetMaxLevel()
    {
        for(int i = 0; i < avgCoins.Length; i++)
        {
            if(lastUnlockedLevel >= i * 10 && lastUnlockedLevel < i * 10 + 10)
            {
                return avgCoins[i];
            }
        }
        return 0f;
    }

    /// <summary>
    /// Replays levels 1 through choosenLevel, rebuilding the ten-slot valuesToCalculate table as it
    /// goes. With the defaults, levels 1 to 4 give 25, 27, 29, 31 and level 5 gives 35. Levels 6 to
    /// 9 give 27, 29, 31, 33 and level 10 gives 39. Level 11 gives 25 + RoundToInt(0.825) = 26.
    /// choosenLevel 0 runs no loop and leaves the prize unchanged.
    /// </summary>
    public void CalculateCoinsForCurrentLevel()
    {
        for(int i = 1; i <= choosenLevel; i++)
        {
            int coinValue = 0;
            if(i <= 5)
            {
                if(i == 5)
                {
                    // Level 5 adds the small-boss increment to level 4's value, held in slot 3.
                    coinValue = coins.valuesToCalculate[i - 2] + coins.smallBossLevelIncrement;
                    coins.valuesToCalculate[i - 1] = coinValue;
                }
                else if(i - 1 == 0)
                {
                    // Level 1 starts the chain from mainValueOnVictory.
                    coinValue = coins.mainValueOnVictory;
                    coins.valuesToCalculate[i - 1] = coinValue;
                }
        
                else
                {
                    coinValue = coins.valuesToCalculate[(i - 1) - 1] + coins.normalLevelIncrement;
                    coins.valuesToCalculate[i - 1] = coinValue;
                }
            }
            else if(i <= 10)
            {
                if(i == 10)
                {
                    coinValue = coins.valuesToCalculate[(i - 1) - 1] + coins.bigBossLevelIncrement;
                    coins.valuesToCalculate[i - 1] = coinValue;
                }
                else
                {
                    // Levels 6 to 9 build on level i-5 (slot i-6), so level 6 reads level 1's 25
                    // and becomes 27.
                    coinValue = coins.valuesToCalculate[(i - 5) - 1] + coins.normalLevelIncrement;
                    coins.valuesToCalculate[i - 1] = coinValue;
                }
            }
            else
            {
                int levelToCalculate = i;
            
                // Maps any level above 10 to a slot from 1 to 10; for example 27 goes to 17 and
                // then 7, and 20 goes to 10.
                do
                {
                    levelToCalculate -= 10;
                }while(levelToCalculate > 10);
                
                // Each later block of ten grows the slot by the multiplier with rounding, so
                // values compound block after block.
                coinValue = coins.valuesToCalculate[levelToCalculate - 1] + Mathf.RoundToInt(coins.valuesToCalculate[levelToCalculate - 1] * coins.mainValueMultiplierOnVictory);
                
                coins.valuesToCalculate[levelToCalculate - 1] = coinValue;

            }

            // Only the value computed for choosenLevel is kept as the prize.
            if(i == choosenLevel)
            {
                coins.currentLevelPrize = coinValue;
            }
        }
    }
#endregion LEVEL PRIZE
#region SHOP STATE
    /// <summary>
    /// The int is cast without a range check; 0 is Shop and 1 is Treasures.
    /// </summary>
    public void SetShopState(int num = 0)
    {
        shopState = (ShopState)num;
    }
    public int GetShopState()
    {
        return (int)shopState;
    }
#endregion SHOP STATE
#region POWERS
    /// <summary>
    /// Returns the first power with the given type, or null when none matches.
    /// </summary>
    public Power GetPower(int type)
    {
        foreach (var item in powers)
        {
            if(item.type == type)
            {
                return item;
            }
        }
        return null;
    }
    
    public List<Power> GetPowersInLevel()
    {
        List<Power> powersInLevel = new List<Power>();
        foreach(var item in powers)
        {
            if(item.inUseInLevel == true) powersInLevel.Add(item);
        }
        return powersInLevel;
    }
    
    /// <summary>
    /// Passing -1 for pos or index leaves that field unchanged; every power with the type is
    /// updated.
    /// </summary>
    public void SetPower(int type, bool inUseInLevel, int pos = -1, int index = -1)
    {
        foreach (var item in powers)
        {
            if(item.type == type)
            {
                if(index != -1) item.index = index;
                if(pos != -1) item.pos = pos;
                item.inUseInLevel = inUseInLevel;
            }
        }
    }
    
    /// <summary>
    /// Clears each power's level slot, then marks it used at the pos of a child PowerObject with
    /// the same type; the last matching child wins, and every child must carry a PowerObject.
    /// </summary>
    public void SetPower(Transform powersParent)
    {
        foreach(var item in powers)
        {
            item.inUseInLevel = false;
            item.pos = -1;
            foreach(Transform child in powersParent)
            {
                PowerObject po = child.gameObject.GetComponent<PowerObject>();
                if(po.type == item.type)
                {
                    item.pos = po.pos;
                    item.inUseInLevel = true;
                }
            }
        }
    }
    
    /// <summary>
    /// Adds index to the power's count; -1 is ignored, and adding 0 takes the power out of level
    /// use.
    /// </summary>
    public void AddPowerByType(int type, int index)
    {
        foreach(var item in powers)
        {
            if(item.type == type && index != -1)
            {
                item.index += index;
                if(index == 0) item.inUseInLevel = false;
            }
        }
    }

    /// <summary>
    /// Subtracts from the count; only an exact result of 0 takes the power out of level use.
    /// </summary>
    public void MinusPowerByType(int type, int index)
    {
        foreach(var item in powers)
        {
            if(item.type == type)
            {
                item.index = item.index - index;
                if(item.index == 0) item.inUseInLevel = false;
            }
        }
    }

    /// <summary>
    /// index acts as the amount changed by AddPowerByType and MinusPowerByType; pos is -1 when no
    /// level slot is set.
    /// </summary>
    [System.Serializable]
    public class Power
    {
        public string name;
        public int type;
        public int index;

        public int pos;

        public bool inUseInLevel;
    }
#endregion POWERS
#region COINS
    [System.Serializable]
    public class Coins
    {
        /// <summary>
        /// Private but serialized, so JsonUtility still saves it inside GameData.
        /// </summary>
        [SerializeField] private int value;
        public int currentLevelPrize;

        /// <summary>
        /// The setter writes the new amount into every TMP_Text tagged Coins in the scene.
        /// </summary>
        public int Value { 
            get 
            { return value; }
            set
            {
                this.value = value;
                GameObject[] coins = GameObject.FindGameObjectsWithTag("Coins");
                foreach(var item in coins)
                {
                    item.GetComponent<TMP_Text>().text = this.value.ToString();
                }
            } 
        } 
        public int mainValueOnVictory = 25;
        public int normalLevelIncrement = 2;
        public int smallBossLevelIncrement = 4;
        public int bigBossLevelIncrement = 6;
        public float mainValueMultiplierOnVictory = 0.033f;
        public float mainValueReducerOnLose = 0.15f;
        /// <summary>
        /// One slot per level position within a block of ten, rewritten in place on each prize
        /// calculation.
        /// </summary>
        public int[] valuesToCalculate = new int[10];
    }
#endregion COINS
#region MISSIONS
    /// <summary>
    /// The list is created on first use; -1 or an index past the end appends, and any other index
    /// replaces that entry.
    /// </summary>
    public void SetMission(Mission.MissionStruct mission, int index = -1)
    {
        if(missions == null)
        {
            missions = new List<Mission.MissionStruct>();
        }

        if(index == -1 || index >= missions.Count)
        {
            missions.Add(mission);
        }
        else
        {
            missions[index] = mission;
        }
    }

    /// <summary>
    /// Pairs each child of the Missions object with the stored mission at the same position;
    /// positions with no stored mission ask Missions to create one, which happens for positions 0
    /// to 3 only.
    /// </summary>
    public void LoadMissions()
    {
        Transform missionsParent = GameObject.FindGameObjectWithTag("Missions").transform;
        int i = 0;
        foreach(Transform item in missionsParent)
        {
            if(missions == null || i >= missions.Count)
            {
                if(i == 0)
                    missionsParent.gameObject.GetComponent<Missions>().CreateMission(0);
                if(i == 1)
                    missionsParent.gameObject.GetComponent<Missions>().CreateMission(1);
                if(i == 2)
                    missionsParent.gameObject.GetComponent<Missions>().CreateMission(2);
                if(i == 3)
                    missionsParent.gameObject.GetComponent<Missions>().CreateMission(3);
            }
            else
            {
                item.gameObject.GetComponent<Mission>().SetMission(missions[i]);
            }

            i++;
        }
    }

    /// <summary>
    /// Rebuilds the list, adding toAdd to matching missions and capping progress at the target; for
    /// example, target 10, progress 8 and toAdd 5 store 10. Other missions pass through unchanged.
    /// </summary>
    public void SetMissionTarget(int type, int subType, int toAdd)
    {
        List<Mission.MissionStruct> newMissions = new List<Mission.MissionStruct>();
        foreach(Mission.MissionStruct item in missions)
        {
            if((int)item.type == type && (int)item.subType == subType) 
            {
                Mission.MissionStruct m = item;
                m.targetState += toAdd;
                if(m.targetState > item.target) m.targetState = item.target;
                newMissions.Add(m);
            }
            else newMissions.Add(item);
        }
        missions = newMissions;
    }

    /// <summary>
    /// A non-daily mission counts once targetState reaches target; the first hit returns true.
    /// </summary>
    public bool IsAnyMissionComplete()
    {
        foreach(Mission.MissionStruct item in missions)
        {
            // A Daily mission counts as complete whenever the stored day differs from today's day
            // number, regardless of its progress.
            if(item.target <= item.targetState && item.type != Mission.TypeOfMission.Daily) return true;
            else if(item.type == Mission.TypeOfMission.Daily)
            {
                // The day count uses local time, matching dailyMissionDay's whole days since
                // DateTime.MinValue.
                if(dailyMissionDay != (DateTime.Now - DateTime.MinValue).Days)
                {
                    return true;
                }
            }
        }
        return false;
    }
#endregion MISSIONS
#region TIER SYSTEM
    [System.Serializable]
    public class TierSystem
    {
        /// <summary>
        /// requiredXP is the threshold rounded to a multiple of 5; reqXPForCalculations keeps the
        /// integer before that rounding.
        /// </summary>
        public int startValueRequiredXp;
        public float multiplier;
        public int currentLevel;
        public int currentXP;
        public int requiredXP;
        public int reqXPForCalculations;
        public int currentHouseIndex;
    }
#endregion TIER SYSTEM
#region SHOP CHEST BUY
    /// <summary>
    /// chest.pos selects the slot; -1 or a pos past the end appends instead.
    /// </summary>
    public void SetChest(ShopChest.Chest chest)
    {
        if(chests == null) 
        {
            chests = new List<ShopChest.Chest>();
        }

        if(chest.pos == -1 || chest.pos >= chests.Count)
        {
            chests.Add(chest);
        }
        else
        {
            chests[chest.pos] = chest;
        }
    }

    /// <summary>
    /// Returns false for an empty list.
    /// </summary>
    public bool IsAtLeastOneChestEnabled()
    {
        foreach(var item in chests)
        {
            if(item.isEnabled == true) return true;
        }
        return false;
    }

    /// <summary>
    /// Applies stored chests to the children of Chests in order; children beyond the stored count
    /// are left unset.
    /// </summary>
    public void LoadChests()
    {
        Transform chestsParent = GameObject.FindGameObjectWithTag("Chests").transform;
        int i = 0;
        foreach(Transform item in chestsParent)
        {
            if(chests != null && i < chests.Count)
            {
                ShopChest.Chest c = chests[i];
                // Clears hasMoney on the value sent to ShopChest when the price exceeds current
                // coins; this method never sets it back to true.
                if(c.value > coins.Value)
                    c.hasMoney = false;

                item.gameObject.GetComponent<ShopChest>().SetChest(c);
                i++;
            }
        }
    }

    public List<ShopChest.Chest> GetChests()
    { return chests; }
#endregion SHOP CHEST BUY
#region SHOP ITEM BUY
    /// <summary>
    /// Same slot rule as SetChest, keyed by item.pos.
    /// </summary>
    public void SetItem(ShopItem.Item item)
    {
        if(items == null) 
        {
            items = new List<ShopItem.Item>();
        }

        if(item.pos == -1 || item.pos >= items.Count)
        {
            items.Add(item);
        }
        else
        {
            items[item.pos] = item;
        }
    }

    public bool IsAtLeastOneItemEnabled()
    {
        foreach(var item in items)
        {
            if(item.isEnabled == true) return true;
        }
        return false;
    }

    /// <summary>
    /// Mirrors LoadChests for shop items under the Items-tagged parent.
    /// </summary>
    public void LoadItems()
    {
        Transform chestsParent = GameObject.FindGameObjectWithTag("Items").transform;
        int i = 0;
        foreach(Transform item in chestsParent)
        {
            if(items != null && i < items.Count)
            {
                ShopItem.Item it = items[i];
                if(it.value > coins.Value)
                    it.hasMoney = false;

                item.gameObject.GetComponent<ShopItem>().SetItem(it);
                i++;
            }
        }
    }

    public List<ShopItem.Item> GetItems()
    { return items; }
#endregion SHOP ITEM BUY
#region TIER FEATURES
    /// <summary>
    /// Level 1 uses the start value. Higher levels multiply the unrounded value by multiplier once
    /// per level above 1, then keep the rounded integer and its nearest multiple of 5. With start
    /// 100 and multiplier 1.23, level 2 gives 123 and 125, and level 3 gives 151 and 150. Levels
    /// below 1 leave both fields unchanged.
    /// </summary>
    private void CalculateRequiredXP()
    {
        if(tierSystem.currentLevel == 1)
        {
            tierSystem.requiredXP = tierSystem.startValueRequiredXp;
            tierSystem.reqXPForCalculations = tierSystem.requiredXP;
            return;
        }
        float preValue = tierSystem.startValueRequiredXp;
        int rounded = 0;
        for(int i = 2; i <= tierSystem.currentLevel; i++)
        {
            preValue *= tierSystem.multiplier;
            rounded = Mathf.RoundToInt(preValue);
            tierSystem.reqXPForCalculations = rounded;
            int rounded5 = (Mathf.RoundToInt(rounded / 5f)) * 5;
            tierSystem.requiredXP = rounded5;
        }
    }

    public TierSystem GetTierSystem(){ return tierSystem; }
    /// <summary>
    /// Only adds XP and refreshes the display; leveling up happens separately in SetNextLevel.
    /// </summary>
    public void AddXP(int xp)
    {
        tierSystem.currentXP += xp;
        RefreshTierData(false);
    }
    public void SetNextLevel()
    {
        // The level is raised first, but the XP is reduced by requiredXP while it still holds the
        // old level's requirement; the recompute comes after.
        tierSystem.currentLevel++;
        tierSystem.currentXP -= tierSystem.requiredXP;
        CalculateRequiredXP();
        RefreshTierData(true);
    }

    /// <summary>
    /// Does nothing when no Level-tagged object is in the scene; a level-up also asks Level to
    /// switch house.
    /// </summary>
    private void RefreshTierData(bool changeHouse = false)
    {
        GameObject ld = GameObject.FindGameObjectWithTag("Level");
        if(ld != null) 
        {
            if(changeHouse) ld.GetComponent<Level>().SetNewHouse();
            ld.GetComponent<Level>().RefreshValues(true);
        }
    }
#endregion TIER FEATURES
#region TIME LEFT TO SHOP AND CHEST
    /// <summary>
    /// Registers the button and hides it while the offer is locked; the StartCount and Lock methods
    /// toggle it later.
    /// </summary>
    public void SetShopButton(GameObject button)
    {
        shopButton = button;
        if(!shop.isUnlocked)
            shopButton.SetActive(false);
    }
    public void SetChestButton(GameObject button)
    {
        chestButton = button;
        if(!chest.isUnlocked)
            chestButton.SetActive(false);
    }
    public void SetTimeAttackButton(GameObject button)
    {
        timeAttackButton = button;
        if(!timeAttack.isUnlocked)
            timeAttackButton.SetActive(false);
    }
    /*
        WHEEL
    */
    public void StartCountWheelTime()
    {
        // Unix seconds come from UtcNow minus the epoch; 28799 seconds is one second short of 8
        // hours.
        wheel.currentUnixTime = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
        wheel.endUnixTime = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds + 28799;
        wheel.isUnlocked = true;

        // The channel is registered on every call, and the notification is sent on the same
        // channel id.
        AndroidNotificationChannel channel = new AndroidNotificationChannel()
        {
            Id = "jewelHalloweenSaga",
            Name = "Default Channel",
            Importance = Importance.Default,
            Description = "Generic notifications",
        };
        AndroidNotificationCenter.RegisterNotificationChannel(channel);

        AndroidNotification notificationWheel = new AndroidNotification();
        // Title and text come from the Localisation-tagged Location component by key.
        notificationWheel.Title = GameObject.FindGameObjectWithTag("Localisation").GetComponent<Location>().GetStringWithID("NotificationTitleKey");
        notificationWheel.Text = GameObject.FindGameObjectWithTag("Localisation").GetComponent<Location>().GetStringWithID("NotificationKey");
        notificationWheel.LargeIcon = "icon_0";
        // FireTime is local time 8 hours 2 minutes ahead, which lands just after the wheel
        // countdown ends.
        notificationWheel.FireTime = DateTime.Now.AddHours(8).AddMinutes(2);

        AndroidNotificationCenter.SendNotification(notificationWheel, "jewelHalloweenSaga");
    }
    public TimeOfSpecialOffers GetWheel()
    {
        return wheel;
    }
    /*
        CHEST
    */
    public void StartCountChestTime(long current = 0, long end = 0)
    {
        // With zero arguments a fresh 900-second offer starts and the stored chests are cleared;
        // otherwise the saved times are restored as given.
        if(current == 0 || end == 0)
        {
            chests.Clear();
            chest.currentUnixTime = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
            chest.endUnixTime = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds + 900;
        }
        else
        {
            chest.currentUnixTime = current;
            chest.endUnixTime = end;
        }

        // On restore, current is now and end is the saved end, so an offer that expired while
        // closed is locked here.
        if(chest.currentUnixTime >= chest.endUnixTime) LockChest();
        else  
        {
            chest.isUnlocked = true;
            if(chestButton != null)
                chestButton.SetActive(true);
        }

        GameObject time = GameObject.FindGameObjectWithTag("Time");
        if(time != null) 
        {
            // Reload(false) marks the display as the chest one; the shop counterpart passes true.
            int timeLeft = (int)(chest.endUnixTime - chest.currentUnixTime);
            time.GetComponent<Timer>().PrintTimeAndFill(timeLeft);
            time.GetComponent<Timer>().Reload(false);
        }
    }
    public TimeOfSpecialOffers GetChest()
    {
        return chest;
    }
    public void LockChest()
    { 
        chest.isUnlocked = false;
        if(chestButton != null)
            chestButton.SetActive(false);
    }
    /*
        SHOP
    */
    public void StartCountShopTime(long current = 0, long end = 0)
    {
        if(current == 0 || end == 0)
        {
            // A fresh shop offer clears the stored items so new stock can be set.
            items.Clear();
            shop.currentUnixTime = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
            shop.endUnixTime = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds + 900;
        }
        else
        {
            shop.currentUnixTime = current;
            shop.endUnixTime = end;
        }

        if(shop.currentUnixTime >= shop.endUnixTime) LockShop();
        else
        {
            shop.isUnlocked = true;
            if(shopButton != null)
                shopButton.SetActive(true);
        }

        GameObject time = GameObject.FindGameObjectWithTag("Time");
        if(time != null) 
        {
            int timeLeft = (int)(shop.endUnixTime - shop.currentUnixTime);
            time.GetComponent<Timer>().PrintTimeAndFill(timeLeft);
            time.GetComponent<Timer>().Reload(true);
        }
    }
    public TimeOfSpecialOffers GetShop()
    {
        return shop;
    }
    public void LockShop()
    {
        shop.isUnlocked = false;
        if(shopButton != null)
            shopButton.SetActive(false);
    }
    /*
        TIME ATTACK
    */
    public TimeOfSpecialOffers GetTimeAttack()
    {
        return timeAttack;
    }

    public void LockTimeAttack()
    {
        timeAttack.isUnlocked = false;
        if(timeAttackButton != null)
            timeAttackButton.SetActive(false);
    }

    /// <summary>
    /// Works like the chest and shop starters, but also resets the chosen level so a fresh offer
    /// picks a new one; it does not touch the Time display.
    /// </summary>
    public void StartCountTimeAttackTime(long current = 0, long end = 0)
    {
        if(current == 0 || end == 0)
        {
            timeAttacklevel = -1;
            timeAttack.currentUnixTime = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
            timeAttack.endUnixTime = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds + 900;
        }
        else
        {
            timeAttack.currentUnixTime = current;
            timeAttack.endUnixTime = end;
        }

        if(timeAttack.currentUnixTime >= timeAttack.endUnixTime) 
        {
            LockTimeAttack();
            timeAttacklevel = -1;
        }
        else
        {
            timeAttack.isUnlocked = true;
            if(timeAttackButton != null)
                timeAttackButton.SetActive(true);
        }
    }

    public int GetLevelNumberForTimeAttack()
    {
        if(timeAttacklevel == -1)
        {
            // Integer Random.Range excludes the maximum, so this picks from 1 to
            // lastUnlockedLevel-1; when lastUnlockedLevel is 1 it returns 1.
            timeAttacklevel = UnityEngine.Random.Range(1, lastUnlockedLevel);
        }
        return timeAttacklevel;
    }

    /*
        ADD SECOND
    */
    private IEnumerator AddSecond()
    {
        // Each unlocked timer advances its currentUnixTime by one per tick instead of rereading
        // the clock.
        if(wheel.isUnlocked)
        {
            wheel.currentUnixTime++;
            GameObject sg = GameObject.FindGameObjectWithTag("WheelTime");
            if(sg != null)
            {
                int timeLeft = (int)(wheel.endUnixTime - wheel.currentUnixTime);

                sg.GetComponent<Spin>().PrintTime(timeLeft);
            }
            if(wheel.currentUnixTime >= wheel.endUnixTime)
            {
                wheel.isUnlocked = false;
            }
        }

        if(chest.isUnlocked)
        {
            chest.currentUnixTime++;
            if(chestButton != null)
            {
                int timeLeft = (int)(chest.endUnixTime - chest.currentUnixTime);
                chestButton.GetComponent<Timer>().PrintTime(timeLeft);
            }
            
            GameObject time = GameObject.FindGameObjectWithTag("Time");
            if(time != null && shopState == ShopState.Treasures)
            {
                int timeLeft = (int)(chest.endUnixTime - chest.currentUnixTime);
                time.GetComponent<Timer>().PrintTimeAndFill(timeLeft);
            }
            
            // The chest offer ends when time runs out or when a non-empty chest list has none
            // enabled. It is then locked and cleared, and if the treasure screen is open (a
            // Respawn-tagged object exists) the main menu is requested.
            if(chest.currentUnixTime >= chest.endUnixTime || (!IsAtLeastOneChestEnabled() && chests.Count != 0))
            {
                LockChest();
                chests.Clear();
                if(GameObject.FindGameObjectWithTag("Respawn") != null && shopState == ShopState.Treasures)
                {
                    GameObject.FindGameObjectWithTag("Transition").GetComponent<SceneTransition>().SetSceneToOpen("MainMenu");
                }
            }
        }

        if(shop.isUnlocked)
        {
            shop.currentUnixTime++;
            if(shopButton != null)
            {
                int timeLeft = (int)(shop.endUnixTime - shop.currentUnixTime);
                shopButton.GetComponent<Timer>().PrintTime(timeLeft);
            }
            
            GameObject time = GameObject.FindGameObjectWithTag("Time");
            if(time != null && shopState == ShopState.Shop)
            {
                int timeLeft = (int)(shop.endUnixTime - shop.currentUnixTime);
                time.GetComponent<Timer>().PrintTimeAndFill(timeLeft);
                // Tells the shared Time display that it is showing the shop countdown.
                time.GetComponent<Timer>().isShop = true;
            }
            
            // Same end rule as the chest offer, applied to shop items.
            if(shop.currentUnixTime >= shop.endUnixTime || (!IsAtLeastOneItemEnabled() && items.Count != 0))
            {
                LockShop();
                items.Clear();
                if(GameObject.FindGameObjectWithTag("Respawn") != null && shopState == ShopState.Shop)
                {
                    GameObject.FindGameObjectWithTag("Transition").GetComponent<SceneTransition>().SetSceneToOpen("MainMenu");
                }
            }
        }

        if(timeAttack.isUnlocked)
        {
            timeAttack.currentUnixTime++;
            if(timeAttackButton != null)
            {
                int timeLeft = (int)(timeAttack.endUnixTime - timeAttack.currentUnixTime);
                timeAttackButton.GetComponent<Timer>().PrintTime(timeLeft);
            }
            
            if(timeAttack.currentUnixTime >= timeAttack.endUnixTime)
            {
                LockTimeAttack();
            }
        }

        // DEBUG
        if(unlockChest)
        {
            unlockChest = false;
            StartCountChestTime();
        }
        if(unlockShop)
        {
            unlockShop = false;
            StartCountShopTime();
        }
        if(unlockTimeAttack)
        {
            unlockTimeAttack = false;
            StartCountTimeAttackTime();
        }

        yield return new WaitForSeconds(1);
        // The next second runs as a new coroutine and this one ends, so nothing nests.
        StartCoroutine(AddSecond());
    }

    /// <summary>
    /// Refreshes the Time display for whichever unlocked offer matches shopState, without advancing
    /// any clock.
    /// </summary>
    public void ReloadShopOrChest()
    {
        if(chest.isUnlocked)
        {
            if(shopState == ShopState.Treasures)
            {
                GameObject time = GameObject.FindGameObjectWithTag("Time");
                if(time != null)
                {
                    int timeLeft = (int)(chest.endUnixTime - chest.currentUnixTime);
                    time.GetComponent<Timer>().PrintTimeAndFill(timeLeft);
                }
            }
        }
        
        if(shop.isUnlocked)
        {
            if(shopState == ShopState.Shop)
            {
                GameObject time = GameObject.FindGameObjectWithTag("Time");
                if(time != null)
                {
                    int timeLeft = (int)(shop.endUnixTime - shop.currentUnixTime);
                    time.GetComponent<Timer>().PrintTimeAndFill(timeLeft);
                    time.GetComponent<Timer>().isShop = true;
                }
            }
        }
    }
#endregion TIME LEFT TO SHOP AND CHEST
#region UNLOCK LEVELS
    /// <summary>
    /// Starts at 1, so level 1 is always playable.
    /// </summary>
    [SerializeField] private int lastUnlockedLevel = 1;
    public bool IsUnlockedLevel(int levelNum)
    {
        if(levelNum <= lastUnlockedLevel) return true;
        else return false;
    }

    /// <summary>
    /// -1 unlocks one more level and may open an offer, and -2 jumps ten levels without offers.
    /// With bridge true, the jump to levelNumber happens only when the player stands right before
    /// the bridge (for example, bridge 21 with unlocked and success both 20). nextBridgeToUnlock
    /// still advances by 20 even when that condition fails.
    /// </summary>
    public void UnlockNextLevel(int levelNumber = -1, bool bridge = false)
    {
        if(levelNumber == -1)
        {
            lastUnlockedLevel++;
            OpenShopOrChestIfCan();
        }
        else if(levelNumber == -2)
        {
            lastUnlockedLevel += 10;
        }
        else if(bridge)
        {
            if(lastUnlockedLevel + 1 == nextBridgeToUnlock && lastSuccesLevel == nextBridgeToUnlock - 1)
            {
                lastUnlockedLevel = levelNumber;
            }
            nextBridgeToUnlock += 20;
        }
    }

    public void UnlockNextLevelByLevel(int levelNumber)
    {
        // Only the level right after lastUnlockedLevel, and below the bridge, unlocks; for
        // example, bridge 21 with unlocked 20 blocks level 21.
        if(levelNumber < nextBridgeToUnlock && levelNumber - 1 == lastUnlockedLevel)
        {
            lastUnlockedLevel = lastUnlockedLevel + 1;
            OpenShopOrChestIfCan();
            choosenLevel = lastUnlockedLevel;
        }
    }

    public int GetLastUnlockedLevel()
    {
        return lastUnlockedLevel;
    }

    public int GetChoosenLevel()
    {
        return choosenLevel;
    }

    /// <summary>
    /// Checked in order: levels ending in 8 open a chest offer, levels 4, 9, 14 and so on open a
    /// shop offer, and level 6 alone opens time attack. The first two sets never overlap.
    /// </summary>
    private void OpenShopOrChestIfCan()
    {
        if((lastUnlockedLevel + 2) % 10 == 0)
        {
            StartCountChestTime();
        }
        else if((lastUnlockedLevel + 1) % 5 == 0)
        {
            StartCountShopTime();
        }
        else if(lastUnlockedLevel == 6 || lastUnlockedLevel - 6 == 0)
        {
            StartCountTimeAttackTime();
        }
    }

#endregion UNLOCK LEVELS
#region AUDIO
    /// <summary>
    /// Audio is a struct, so GetMusic and GetSound return copies; changes must go through the
    /// setters.
    /// </summary>
    [System.Serializable]
    public struct Audio
    {
        public bool mutedByButton;
        public float volume;
        public float lastVolume;
    }

    public Audio GetMusic()
    {
        return music;
    }
    public void SetMusicVolume(float value)
    {
        music.volume = value;
        // The AudioSource plays at half the stored volume; a Music-tagged object must exist.
        GameObject.FindGameObjectWithTag("Music").GetComponent<AudioSource>().volume = music.volume * 0.5f;
    }
    public void SetMusicLastVolume()
    {
        music.lastVolume = music.volume;
    }
    public void SetMusicMutedByButton(bool value)
    {
        music.mutedByButton = value;
    }

    public Audio GetSound()
    {
        return sound;
    }
    public void SetSoundVolume(float value)
    {
        sound.volume = value;
        // Also halved, and it needs a Sounds-tagged object.
        GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>().volume = sound.volume * 0.5f;
    }
    public void SetSoundLastVolume()
    {
        sound.lastVolume = sound.volume;
    }
    public void SetSoundMutedByButton(bool value)
    {
        sound.mutedByButton = value;
    }
#endregion AUDIO
#region SAVING/LOADING FUNCTIONS
    #region GAME CLOSING/PAUSE
    private void OnApplicationQuit()
    {
        SetPause();
        WriteFile(true);
    }
    /// <summary>
    /// Saves only when the app goes to the background, not when it resumes.
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
        if(pauseStatus)
        {
            SetPause();
            WriteFile(true);
        }
    }
    #endregion GAME CLOSING/PAUSE
    #region READ/WRITE/LOAD/GET
    private void ReadFile(bool decrypt = false, bool newSave = false)
    {
        // A missing file or a newSave request builds defaults. Offer end times are set one second
        // in the past, so all three begin expired; then the tick starts.
        if(!(File.Exists(Application.persistentDataPath + "/SaveData.json")) | newSave)
        {
            loaded = true;
            tierSystem.currentHouseIndex = -1;
            dailyMissionDay = 0;
            CalculateRequiredXP();
            GameObject.FindGameObjectWithTag("Localisation").GetComponent<Location>().SetLanguageBySystem();
            shop.endUnixTime = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds - 1;
            chest.endUnixTime = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds - 1;
            timeAttack.endUnixTime = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds - 1;
            StartCoroutine(AddSecond());
        }
        else
        {
            string data = File.ReadAllText(Application.persistentDataPath + "/SaveData.json");
            string unEncryptedData = "";
            if(decrypt)
            {
                foreach (char letter in data)
                {
                    // Subtracts 33 from each character code, reversing the shift WriteFile
                    // applies.
                    unEncryptedData += ((char)((int)letter - 33)).ToString();
                }
            }
            else
                unEncryptedData = data;
            LoadData(JsonUtility.FromJson<GameData>(unEncryptedData));
        }
    }
    private void LoadData(GameData gd)
    {
        // A save that shows more than one level unlocked past the last success is dropped for a
        // new save; for example, unlocked 7 with success 5 resets, while unlocked 6 with success 5
        // loads.
        if(gd.lastUnlockedLevel - 1 > gd.lastSuccesLevel)
        {
            ReadFile(false, true);
            return;
        }

        coins = gd.coins;
        // Assigning Value to itself runs the setter, which pushes the loaded amount to the Coins
        // labels.
        coins.Value = coins.Value;
        choosenLevel = gd.choosenLevel;
        lastUnlockedLevel = gd.lastUnlockedLevel;
        lastSuccesLevel = gd.lastSuccesLevel;
        if(gd.nextBridgeToUnlock != 0)
            nextBridgeToUnlock = gd.nextBridgeToUnlock;
        else
            nextBridgeToUnlock = 21;

        language = gd.language;
        GameObject.FindGameObjectWithTag("Localisation").GetComponent<Location>().SetLanguage(language);
        
        missions = new List<Mission.MissionStruct>(gd.missions);
        // Only level, XP and house come from the save; start value and multiplier keep their
        // Inspector values before the requirement is recomputed.
        tierSystem.currentLevel = gd.tierSystem.currentLevel; 
        tierSystem.currentXP = gd.tierSystem.currentXP; 
        tierSystem.currentHouseIndex = gd.tierSystem.currentHouseIndex;
        CalculateRequiredXP();

        powers = gd.powers;
        chests = new List<ShopChest.Chest>(gd.chests);
        items = new List<ShopItem.Item>(gd.items);

        // The wheel keeps its saved unlock flag; AddSecond locks it on the first tick once now has
        // passed the saved end.
        wheel.currentUnixTime = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
        wheel.endUnixTime = gd.wheel.endUnixTime;
        wheel.isUnlocked = gd.wheel.isUnlocked;
        
        shop.currentUnixTime = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
        shop.endUnixTime = gd.shop.endUnixTime;
        // Non-zero arguments make the starters restore the saved end rather than begin a fresh
        // offer.
        StartCountShopTime(shop.currentUnixTime, shop.endUnixTime);

        chest.currentUnixTime = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
        chest.endUnixTime = gd.chest.endUnixTime;
        StartCountChestTime(chest.currentUnixTime, chest.endUnixTime);

        timeAttack.currentUnixTime = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
        timeAttack.endUnixTime = gd.timeAttack.endUnixTime;
        StartCountTimeAttackTime(timeAttack.currentUnixTime, timeAttack.endUnixTime);

        sound = gd.sound;
        SetSoundVolume(sound.volume);
        music = gd.music;
        SetMusicVolume(music.volume);

        timeAttacklevel = gd.timeAttacklevel;

        dailyMissionDay = gd.dailyMissionDay;
        dropperMissionUnlocked = gd.dropperMissionUnlocked;
        boxMissionUnlocked = gd.boxMissionUnlocked;
        stoneMissionUnlocked = gd.stoneMissionUnlocked;
        cakeMissionUnlocked = gd.cakeMissionUnlocked;
        spreaderMissionUnlocked = gd.spreaderMissionUnlocked;
        potMissionUnlocked = gd.potMissionUnlocked;
        slimeMissionUnlocked = gd.slimeMissionUnlocked;
        carpetMissionUnlocked = gd.carpetMissionUnlocked;
        cageMissionUnlocked = gd.cageMissionUnlocked;

        loseStreak = gd.loseStreak;

        // The tick starts only after all timers are restored, and loaded is set last.
        StartCoroutine(AddSecond());
        loaded = true;
    }
    /// <summary>
    /// Coins, tierSystem and powers are reference types, so gameData points at the live objects
    /// rather than snapshots. Of the offers, only the wheel's unlock flag is written.
    /// </summary>
    private void GetData()
    {
        gameData.coins = coins;
        gameData.choosenLevel = choosenLevel;
        gameData.lastUnlockedLevel = lastUnlockedLevel;
        gameData.lastSuccesLevel = lastSuccesLevel;
        gameData.nextBridgeToUnlock = nextBridgeToUnlock;
        gameData.language = language;
        gameData.missions = missions.ToArray();
        gameData.tierSystem = tierSystem;
        gameData.powers = powers;
        gameData.chests = chests.ToArray();
        gameData.items = items.ToArray();
        gameData.wheel.currentUnixTime = wheel.currentUnixTime;
        gameData.wheel.endUnixTime = wheel.endUnixTime;
        gameData.wheel.isUnlocked = wheel.isUnlocked;
        gameData.shop.currentUnixTime = shop.currentUnixTime;
        gameData.shop.endUnixTime = shop.endUnixTime;
        gameData.chest.currentUnixTime = chest.currentUnixTime;
        gameData.chest.endUnixTime = chest.endUnixTime;
        gameData.timeAttack.currentUnixTime = timeAttack.currentUnixTime;
        gameData.timeAttack.endUnixTime = timeAttack.endUnixTime;
        gameData.sound = sound;
        gameData.music = music;
        gameData.timeAttacklevel = timeAttacklevel;

        gameData.dailyMissionDay = dailyMissionDay;
        gameData.dropperMissionUnlocked = dropperMissionUnlocked;
        gameData.boxMissionUnlocked = boxMissionUnlocked;
        gameData.stoneMissionUnlocked = stoneMissionUnlocked;
        gameData.cakeMissionUnlocked = cakeMissionUnlocked;
        gameData.spreaderMissionUnlocked = spreaderMissionUnlocked;
        gameData.potMissionUnlocked = potMissionUnlocked;
        gameData.slimeMissionUnlocked = slimeMissionUnlocked;
        gameData.carpetMissionUnlocked = carpetMissionUnlocked;
        gameData.cageMissionUnlocked = cageMissionUnlocked;

        gameData.loseStreak = loseStreak;
    }
    public void WriteFile(bool encrypt = false)
    {
        GetData();
        string data = JsonUtility.ToJson(gameData);
        string encrytedData = "";
        if(encrypt)
        {
            foreach (char letter in data)
            {
                // Adds 33 to each character code; for example, '{' (123) is written as code 156.
                encrytedData += ((char)((int)letter + 33)).ToString();
            }
        }
        else
            encrytedData = data;
        // The old file is deleted first, so the append leaves only the new text in it.
        File.Delete(Application.persistentDataPath + "/SaveData.json");
        File.AppendAllText(Application.persistentDataPath + "/SaveData.json", encrytedData);
    }
    /// <summary>
    /// Mirrors the fields that GetData and LoadData copy; JsonUtility serializes these public
    /// fields.
    /// </summary>
    [Serializable]
    public struct GameData
    {
        public Coins coins;
        
        public int choosenLevel;
        public int lastUnlockedLevel;
        public int lastSuccesLevel;
        public int nextBridgeToUnlock;

        public int language;
        
        public Mission.MissionStruct[] missions;
        public TierSystem tierSystem;

        public Power[] powers;
        public ShopChest.Chest[] chests;
        public ShopItem.Item[] items;
        public TimeOfSpecialOffers wheel;
        public TimeOfSpecialOffers shop;
        public TimeOfSpecialOffers chest;
        public TimeOfSpecialOffers timeAttack;
        public Audio sound;
        public Audio music;

        public int timeAttacklevel;

        public int dailyMissionDay;
        public bool dropperMissionUnlocked;
        public bool boxMissionUnlocked;
        public bool stoneMissionUnlocked;
        public bool cakeMissionUnlocked;
        public bool spreaderMissionUnlocked;
        public bool potMissionUnlocked;
        public bool slimeMissionUnlocked;
        public bool carpetMissionUnlocked;
        public bool cageMissionUnlocked;

        public int loseStreak;
    }
#endregion READ/WRITE/LOAD/GET
#endregion SAVING/LOADING FUNCTIONS

    /// <summary>
    /// Shop is 0 and Treasures is 1, matching the ints used by SetShopState and GetShopState.
    /// </summary>
    public enum ShopState
    {
        Shop, Treasures
    }
    [Serializable]
    public struct TimeOfSpecialOffers
    {
        public long currentUnixTime;
        public long endUnixTime;
        public bool isUnlocked;
    }
    [Serializable]
    public class Tutorial
    {
        public int level;
        public string key;
        public Sprite sprite;
    }
}
