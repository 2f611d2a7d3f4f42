// The Missions, Shop and Wheel scenes through the player: their jobs (missions, rank, shop boosters,
// chests, wheel), then the rules they rest on (mission choice and progress, prices, chest prize
// choice, wheel sector).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class MissionsShopWheelTests
{
    /// <summary>
    /// Starts on seed 1 unless told otherwise and waits five seconds, so the presses that follow
    /// land on the main menu.
    /// </summary>
    static Session Menu(int seed = 1) { var s = new Session(seed); s.Do("wait 5"); return s; }
    /// <summary>
    /// Looks SaveData up again on each call rather than keeping it, so callers get the live object
    /// even after a scene change or a new session.
    /// </summary>
    static SaveData Data(Session s) => s.Find<SaveData>();
    /// <summary>
    /// Sums the index of all six booster types (0 to 5); a prize of n boosters of any one kind
    /// raises the sum by exactly n.
    /// </summary>
    static int Powers(Session s) => Enumerable.Range(0, 6).Sum(t => Data(s).GetPower(t).index);
    /// <summary>
    /// Reads the point's Animator field and reports whether its game object is active; the tests
    /// use that as the menu's notice marker.
    /// </summary>
    static bool Marker(Component point) => ((Animator)B.Get(point, "point")).gameObject.activeSelf;

    // Completes every mission shown, as played levels would, and reopens the scene to show it.
    static void CompleteAll(Session s)
    {
        // Passes each mission's own type, subType and target to SetMissionTarget, so every shown
        // slot reaches its goal.
        foreach (var m in s.Find<Missions>().GetComponentsInChildren<Mission>())
            Data(s).SetMissionTarget((int)m.GetMissionData().type, (int)m.GetMissionData().subType, m.GetMissionData().target);
        // Going back and opening Missions again makes the scene rebuild its slots from the save.
        s.Do("press Back", "wait 3", "press Missions", "wait 3");
    }

    // Unlocks levels up to the given one, as won levels do, opening the offers on the way.
    static void UnlockTo(Session s, int level)
    {
        // Sets lastSuccesLevel to the current last level before each UnlockNextLevel, so each step
        // counts as a won level; if the level is already reached, nothing happens.
        while (Data(s).GetLastUnlockedLevel() < level) { Data(s).lastSuccesLevel = Data(s).GetLastUnlockedLevel(); Data(s).UnlockNextLevel(); }
    }

    // ---- jobs ----

    [Fact]
    public void Missions_ShowTheDailyFirst_AndAClaimedRewardPaysAndRenewsTheSlot()
    {
        var s = Menu();
        s.Do("press Missions", "wait 3");
        string screen = s.Screen();
        // Slot 0 is already complete with a reward button at first opening, while slot 2 at 0/30
        // has none.
        Assert.Contains("Mission0Name: Log in today\n[Reward0]\nMission0Coins: 50\nMission0XP: 10\nMission0Progress: 1/1", screen);
        Assert.Contains("Mission2Name: Collect 30 white jewels\nMission2Coins: 45\nMission2XP: 15\nMission2Progress: 0/30", screen);
        Assert.DoesNotContain("[Reward2]", screen);
        // Adds 12 to the type 1, kind 3 mission, which the white-jewel slot then shows as 12/30.
        Data(s).SetMissionTarget(1, 3, 12);
        s.Do("press Back", "wait 3");
        // The marker shows while a reward waits; once the daily reward is claimed and slot 2 is
        // unfinished, it is hidden.
        Assert.True(Marker(s.Find<MissionPoint>()));
        s.Do("press Missions", "wait 3");
        Assert.Contains("Mission2Progress: 12/30", s.Screen());
        s.Do("press Reward0", "wait 0.3");
        // The coin total counts up: at 0.3 seconds it still reads 100, and two seconds later it
        // reads 150, that is 100 plus the 50 reward.
        Assert.Contains("Coins: 100\n", s.Screen());
        s.Do("wait 2");
        screen = s.Screen();
        Assert.Contains("Coins: 150\n", screen);
        Assert.Contains("XP: 10/100", screen);
        Assert.DoesNotContain("Log in today", screen);
        // dailyMissionDay holds the local date as whole days since DateTime.MinValue.
        Assert.Equal((DateTime.Now - DateTime.MinValue).Days, Data(s).dailyMissionDay);
        s.Do("press Back", "wait 3");
        Assert.False(Marker(s.Find<MissionPoint>()));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void Rank_MissionXpFillsTheBar_AndThePrizeStartsTheNextRankWithItsHouse()
    {
        var s = Menu();
        s.Do("press Missions", "wait 3");
        // At most five rounds; each completes every shown mission and claims all four rewards, and
        // the loop stops once XP reaches 100.
        for (int i = 0; i < 5 && Data(s).GetTierSystem().currentXP < 100; i++)
        {
            CompleteAll(s);
            s.Do("press Reward0", "press Reward1", "press Reward2", "press Reward3", "wait 2");
        }
        // XP may pass 100 here, so the surplus is kept to check what carries into the next rank.
        int coins = Data(s).coins.Value, xp = Data(s).GetTierSystem().currentXP;
        // The bar shows 100/100 even when more XP was earned.
        Assert.Contains("[Prize]\nPrizeCoins: 75\nRankNow: 1\nRankNext: 2\nXP: 100/100", s.Screen());
        s.Do("press Prize", "wait 2");
        Assert.Contains($"Coins: {coins + 75}\nPrizeCoins: 110\nRankNow: 2\nRankNext: 3\nXP: {xp - 100}/150", s.Screen());
        var level = s.Find<Level>();
        string House() => ((UnityEngine.UI.Image)B.Get(level, "house")).sprite.name;
        // Example: a surplus of 30 is 20% of 150; it meets the thresholds 0 and 19, the count is
        // 2, and the part is 1, giving a sprite such as "manor1".
        int part = new[] { 0, 19, 38, 57, 75 }.Count(c => (xp - 100) * 100f / 150 >= c) - 1;   // the parts come at shares of the rank's XP
        Assert.Equal(new[] { "cottage", "manor" }[Data(s).GetTierSystem().currentHouseIndex] + part, House());
        Data(s).AddXP(157 - xp);                                                                  // 57 of 150: 38%, the third part
        Assert.EndsWith("2", House());
        // 57 plus 150 fills the 150 bar, so the press moves on to the third rank.
        Data(s).AddXP(150);
        s.Do("press Prize");
        Assert.Equal(225, Data(s).GetTierSystem().requiredXP);                                   // each rank asks 1.5 times more
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ShopBoosters_OpenAtLevelFour_BuyingTakesThePriceAndGivesTheBooster_AllBoughtClosesTheShop()
    {
        var s = Menu();
        // Below level four the menu has no shop button.
        Assert.DoesNotContain("[ShopOffer]", s.Screen());
        UnlockTo(s, 4);
        // Coins stand at 160 before buying, as the check after the purchase shows.
        s.Do("press AddCoins", "press AddCoins", "press ShopOffer", "wait 3");
        Assert.Equal("Shop", Engine.SceneName);
        string screen = s.Screen();
        // The offer timer has run three seconds and reads fourteen minutes and fifty-some seconds.
        Assert.Contains("TimerText: Special offer for 14m 5", screen);
        var items = s.Find<OpenningItemPanel>().GetComponentsInChildren<ShopItem>().Select(i => i.item).ToArray();
        // The three offers are of three different booster types.
        Assert.Equal(3, items.Select(i => i.type).Distinct().Count());
        Assert.Contains($"Item0Name: {new[] { "Bomb", "Hammer", "Saw", "Slingshot", "Spectrum", "Magic Wand" }[items[0].type]}\n[BuyItem0]\nItem0Price: {items[0].value}", screen);
        int before = Data(s).GetPower(items[0].type).index;
        s.Do("press BuyItem0", "press BuyItem0", "wait 0.5", "press BuyItem0", "wait 0.5");   // the reward panel takes the later taps
        // Only the first tap buys: one price leaves the coins and one booster is added.
        Assert.Equal(160 - items[0].value, Data(s).coins.Value);
        Assert.Equal(before + 1, Data(s).GetPower(items[0].type).index);
        Assert.Contains("WinCount: 1x", s.Screen());
        s.Do("wait 3");
        Assert.DoesNotContain("Item0Name", s.Screen());
        // Once the last two items are bought, the shop returns to MainMenu by itself and locks.
        s.Do("wait 5", "press BuyItem1", "wait 9", "press BuyItem2", "wait 5");
        Assert.Equal("MainMenu", Engine.SceneName);
        Assert.False(Data(s).GetShop().isUnlocked);
        Assert.DoesNotContain("[ShopOffer]", s.Screen());
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void Chests_OpenAtLevelEight_OpeningOneTakesItsPriceAndGivesOneBoosterKindAsManyAsThePriceBuys()
    {
        var s = Menu();
        UnlockTo(s, 8);
        // After four AddCoins presses the coins stand at 220; 200 are spent on the chest and 20
        // are left.
        s.Do("press AddCoins", "press AddCoins", "press AddCoins", "press AddCoins", "press ChestOffer", "wait 3");
        string screen = s.Screen();
        Assert.Contains("[BuyChest0]\nChest0Price: 200", screen);
        Assert.Contains("Chest4Price: 310", screen);
        // Only the first chest has a buy button.
        Assert.DoesNotContain("[BuyChest1]", screen);
        var before = Enumerable.Range(0, 6).Select(t => Data(s).GetPower(t).index).ToArray();
        s.Do("press BuyChest0", "wait 0.5", "press Back", "wait 2.5");    // the opening takes the tap
        Assert.Equal(20, Data(s).coins.Value);
        Assert.True(Player.Visible(GameObject.Find("OpenChestImage")));
        s.Do("wait 9");
        var won = Enumerable.Range(0, 6).Select(t => Data(s).GetPower(t).index - before[t]).ToArray();
        // Takes the first booster type whose count changed.
        int kind = Array.FindIndex(won, n => n != 0);
        // One kind, as many as 200 coins buy at the worth 35, 25, 30, 30, 50, 40 (31 average coins).
        Assert.Equal(new[] { 6, 8, 7, 7, 4, 5 }[kind], won[kind]);
        // Each count is 200 divided by that kind's worth, rounded: 200/35 = 5.7 gives 6, 200/30 =
        // 6.7 gives 7, and 200/50 gives 4.
        Assert.Equal(1, won.Count(n => n != 0));
        Assert.Contains($"WinCount: {won[kind]}x", s.Screen());
        Assert.DoesNotContain("Chest0Price", s.Screen());
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void Wheel_SpinsBrakesAndStops_PaysThePrizeUnderThePointer_AndWaitsEightHours()
    {
        var s = Menu();
        // At the start a free spin waits, so the wheel marker shows.
        Assert.True(Marker(s.Find<WheelPoint>()));
        var console = Console.Out;
        var printed = new StringWriter();
        // Console output is caught to find the line the game prints, and it is put back in the
        // finally block.
        Console.SetOut(printed);
        try
        {
            s.Do("press Wheel", "wait 3");
            Assert.Contains("SpinText: Spin!\n", s.Screen());
            int before = Powers(s);
            s.Do("press Spin", "wait 1");
            var wheel = s.Find<Wheel>();
            // Negative angular velocity in Unity 2D turns clockwise; a second after the spin it is
            // still faster than 300 degrees a second.
            Assert.True(wheel.GetComponent<Rigidbody2D>().angularVelocity < -300f);
            // While the wheel turns there is no exit button.
            Assert.DoesNotContain("[Exit]", s.Screen());
            // Polls for at most 30 seconds (60 waits of 0.5 s) until the prize panel shows.
            for (int i = 0; i < 60 && !s.Screen().Contains("WinCount"); i++) s.Do("wait 0.5");
            Assert.Equal(0f, wheel.GetComponent<Rigidbody2D>().angularVelocity);
            // The prize laid under the pointer: its direction from the wheel's centre is the pointer's.
            var pointer = s.Find<Pointer>().transform.position - wheel.transform.position;
            // Gives the pointer's angle in degrees, counter-clockwise from the +x axis.
            double at = Math.Atan2(pointer.y, pointer.x) * 180 / Math.PI;
            // A prize's direction is its z rotation plus 90; the difference is folded into -180 to
            // 180. Example: pointer at 90 and rotation 10 give 10, which is inside half of a
            // 45-degree sector. Single requires exactly one match.
            var under = wheel.GetComponentsInChildren<WheelObject>().Single(p => Math.Abs(((90 + p.transform.rotation.eulerAngles.z - at) % 360 + 540) % 360 - 180) < 22.5);
            Assert.Contains($"WinCount: {under.Index}x", s.Screen());
            Assert.Equal(under.ObjectSprite, GameObject.Find("WinImage").GetComponent<UnityEngine.UI.Image>().sprite);
            // The prize's Index is both the count shown and the rise in the booster sum.
            Assert.Equal(before + under.Index, Powers(s));
            s.Do("wait 5");
        }
        finally { Console.SetOut(console); }
        Assert.Contains("Free spin!", printed.ToString());
        Assert.Equal("MainMenu", Engine.SceneName);
        Assert.False(Marker(s.Find<WheelPoint>()));
        s.Do("wait 2", "press Wheel", "wait 3");
        // About ten seconds after the spin, the next free spin is 7h 59m away, out of eight hours.
        Assert.Contains("SpinTimerText: 7h 59m ", s.Screen());
        Assert.DoesNotContain("[Spin]", s.Screen());
        Assert.Empty(Engine.Errors);
    }

    // ---- rules ----

    [Fact]
    public void MissionChoice_KeepsEachKindInOneSlot_AndDrawsOnlyUnlockedKinds()
    {
        var s = Menu();
        s.Do("press Missions", "wait 3");
        var missions = s.Find<Missions>();
        var slots = missions.GetComponentsInChildren<Mission>();
        // One set for rounds 0 to 39 and one for rounds 40 to 79, after boxMissionUnlocked is set.
        var drawn = new[] { new HashSet<int>(), new HashSet<int>() };
        for (int i = 0; i < 80; i++)
        {
            if (i == 40) Data(s).boxMissionUnlocked = true;
            // 1 + i % 3 cycles through slots 1, 2 and 3, so slot 0, the daily kind 9, is never
            // redrawn.
            missions.CreateMission(1 + i % 3);
            var kinds = slots.Select(m => (int)m.GetMissionData().subType).ToArray();
            Assert.Equal(4, kinds.Distinct().Count());
            // The save's missions list holds the same kinds, in slot order.
            Assert.Equal(kinds, ((List<Mission.MissionStruct>)B.Get(Data(s), "missions")).Select(m => (int)m.subType));
            // Records the kind just drawn into the renewed slot.
            drawn[i / 40].Add(kinds[1 + i % 3]);
        }
        Assert.Equal(9, (int)slots[0].GetMissionData().subType);
        Assert.Equal(Enumerable.Range(1, 8), drawn[0].OrderBy(k => k));
        // Kind 11 is drawn only after boxMissionUnlocked is set, and kinds 9 and 10 are never
        // drawn.
        Assert.Equal(Enumerable.Range(1, 8).Append(11), drawn[1].OrderBy(k => k));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void MissionProgress_AddsToItsOwnKind_StopsAtTheTarget_AndIsKeptInTheSave_NamedInItsLanguage()
    {
        var s = Menu();
        // NextLang changes the language, which shows as German after the restart.
        s.Do("press Missions", "wait 3", "press Back", "wait 3", "press Menu", "wait 1", "press Settings", "wait 2", "press NextLang");
        Data(s).SetMissionTarget(1, 3, 12);
        // 12 plus 25 would make 37, but the progress stops at the target of 30.
        Data(s).SetMissionTarget(1, 3, 25);
        Data(s).SetMissionTarget(2, 8, 1);
        Data(s).SetMissionTarget(5, 11, 4);
        // Quitting and starting again with the same folder and seed makes the mission progress and
        // the language come back from the save.
        Player.Quit();
        s = new Session(1, s.SaveFolder);
        s.Do("wait 5", "press Missions", "wait 3");
        string screen = s.Screen();
        Assert.Contains("Mission1Name: Schließe 3 Level ab\nMission1Coins: 100\nMission1XP: 35\nMission1Progress: 1/3", screen);
        Assert.Contains("Mission2Name: Sammle 30 weiße Juwelen\n[Reward2]\nMission2Coins: 45\nMission2XP: 15\nMission2Progress: 30/30", screen);
        // Progress goes only to its own kind, so this slot stays at zero.
        Assert.Contains("Mission3Progress: 0/20", screen);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void Prices_BoostersFollowTheAverageCoinsOfTheLevelsTen_ChestsAShareOfTheCoinsFrom200()
    {
        var s = Menu();
        // Gives each offered item's price minus the worth of its type; all zeros means the prices
        // match the table exactly.
        int[] Over(params int[] worth) => s.Find<OpenningItemPanel>().GetComponentsInChildren<ShopItem>().Select(i => i.item.value - worth[i.item.type]).ToArray();
        UnlockTo(s, 4);
        s.Do("press ShopOffer", "wait 3");
        Assert.Equal(new[] { 0, 0, 0 }, Over(35, 25, 30, 30, 50, 45));
        s.Do("press Back", "wait 3");
        UnlockTo(s, 24);
        s.Do("press ShopOffer", "wait 3");
        // At level 24 four worths have risen by 5: types 0, 2, 3 and 4.
        Assert.Equal(new[] { 0, 0, 0 }, Over(40, 25, 35, 35, 55, 45));
        s.Do("press Back", "wait 3");
        Data(s).coins.Value = 1000;
        s.Do("press ChestOffer", "wait 3");
        Assert.Equal(new[] { 200, 200, 300, 450, 600 }, s.Find<Shop>().GetComponentsInChildren<ShopChest>().Select(c => c.chest.value));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void Offers_OpenAtTheirLevelsOrAfterTwentyLosses_AndTheShopClosesWhenItsTimeRunsOut()
    {
        var s = Menu();
        var shop = new List<int>();
        var chest = new List<int>();
        for (int level = 2; level <= 20; level++)
        {
            // Locking both offers before each step makes isUnlocked show only what that step
            // opened.
            Data(s).LockShop();
            Data(s).LockChest();
            UnlockTo(s, level);
            if (Data(s).GetShop().isUnlocked) shop.Add(level);
            if (Data(s).GetChest().isUnlocked) chest.Add(level);
        }
        // The shop opens at 4 and every five levels after, and the chests at 8 and 18.
        Assert.Equal(new[] { 4, 9, 14, 19 }, shop);
        Assert.Equal(new[] { 8, 18 }, chest);
        Data(s).LockShop();
        Data(s).LockChest();
        for (int i = 0; i < 19; i++) Data(s).LoseStreak++;
        Assert.False(Data(s).GetShop().isUnlocked || Data(s).GetChest().isUnlocked);
        Data(s).LoseStreak++;
        // On the twentieth loss exactly one of the two offers opens (XOR), and the streak then
        // returns to zero.
        Assert.True(Data(s).GetShop().isUnlocked ^ Data(s).GetChest().isUnlocked);
        Assert.Equal(0, Data(s).LoseStreak);
        long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        // The shop ends five seconds from now, so after the three-second wait its timer shows 0m
        // and a few seconds.
        Data(s).StartCountShopTime(now, now + 5);
        s.Do("press ShopOffer", "wait 3");
        Assert.Contains("TimerText: Special offer for 0m 0", s.Screen());
        s.Do("wait 5");
        // When its time runs out, the shop goes back to the menu and locks.
        Assert.Equal("MainMenu", Engine.SceneName);
        Assert.False(Data(s).GetShop().isUnlocked);
        Assert.Empty(Engine.Errors);
    }
}
