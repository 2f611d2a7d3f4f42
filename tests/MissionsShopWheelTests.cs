// The Missions, Shop and Wheel scenes through the player: their jobs (missions, rank, shop boosters,
// chests, wheel), then the rules they rest on (mission choice and progress, prices, chest prize
// choice, wheel sector).
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class MissionsShopWheelTests
{
    static Session Menu(int seed = 1) { var s = new Session(seed); s.Do("wait 5"); return s; }
    static SaveData Data(Session s) => s.Find<SaveData>();
    static int Powers(Session s) => Enumerable.Range(0, 6).Sum(t => Data(s).GetPower(t).index);
    static bool Marker(Component point) => ((Animator)B.Get(point, "point")).gameObject.activeSelf;

    // Completes every mission shown, as played levels would, and reopens the scene to show it.
    static void CompleteAll(Session s)
    {
        foreach (var m in s.Find<Missions>().GetComponentsInChildren<Mission>())
            Data(s).SetMissionTarget((int)m.GetMissionData().type, (int)m.GetMissionData().subType, m.GetMissionData().target);
        s.Do("press Back", "wait 2", "press Missions", "wait 2");
    }

    // Unlocks levels up to the given one, as won levels do, opening the offers on the way.
    static void UnlockTo(Session s, int level)
    {
        while (Data(s).GetLastUnlockedLevel() < level) { Data(s).lastSuccesLevel = Data(s).GetLastUnlockedLevel(); Data(s).UnlockNextLevel(); }
    }

    // ---- jobs ----

    [Fact]
    public void Missions_ShowTheDailyFirst_AndAClaimedRewardPaysAndRenewsTheSlot()
    {
        var s = Menu();
        s.Do("press Missions", "wait 2");
        string screen = s.Screen();
        Assert.Contains("Mission0Name: Log in today\n[Reward0]\nMission0Coins: 50\nMission0XP: 10\nMission0Progress: 1/1", screen);
        Assert.Contains("Mission2Name: Collect 30 white jewels\nMission2Coins: 45\nMission2XP: 15\nMission2Progress: 0/30", screen);
        Assert.DoesNotContain("[Reward2]", screen);
        Data(s).SetMissionTarget(1, 3, 12);
        s.Do("press Back", "wait 2");
        Assert.True(Marker(s.Find<MissionPoint>()));
        s.Do("press Missions", "wait 2");
        Assert.Contains("Mission2Progress: 12/30", s.Screen());
        s.Do("press Reward0", "wait 0.3");
        Assert.Contains("Coins: 100\n", s.Screen());
        s.Do("wait 2");
        screen = s.Screen();
        Assert.Contains("Coins: 150\n", screen);
        Assert.Contains("XP: 10/100", screen);
        Assert.DoesNotContain("Log in today", screen);
        Assert.Equal(DateTime.Now.Day, Data(s).dailyMissionDay);
        s.Do("press Back", "wait 2");
        Assert.False(Marker(s.Find<MissionPoint>()));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void Rank_MissionXpFillsTheBar_AndThePrizeStartsTheNextRankWithItsHouse()
    {
        var s = Menu();
        s.Do("press Missions", "wait 2");
        while (Data(s).GetTierSystem().currentXP < 100)
        {
            CompleteAll(s);
            s.Do("press Reward0", "press Reward1", "press Reward2", "press Reward3", "wait 2");
        }
        int coins = Data(s).coins.Value, xp = Data(s).GetTierSystem().currentXP;
        Assert.Contains("PrizeCoins: 75\nRankNow: 1\nRankNext: 2\nXP: 100/100\n[Prize]", s.Screen());
        s.Do("press Prize", "wait 2");
        Assert.Contains($"Coins: {coins + 75}\nPrizeCoins: 110\nRankNow: 2\nRankNext: 3\nXP: {xp - 100}/150", s.Screen());
        var level = s.Find<Level>();
        string house = ((UnityEngine.UI.Image)B.Get(level, "house")).sprite.name;
        Assert.Equal(new[] { "cottage0", "manor0" }[Data(s).GetTierSystem().currentHouseIndex], house);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ShopBoosters_OpenAtLevelFour_BuyingTakesThePriceAndGivesTheBooster_AllBoughtClosesTheShop()
    {
        var s = Menu();
        Assert.DoesNotContain("[ShopOffer]", s.Screen());
        UnlockTo(s, 4);
        s.Do("press AddCoins", "press AddCoins", "press ShopOffer", "wait 2");
        Assert.Equal("Shop", Engine.SceneName);
        string screen = s.Screen();
        Assert.Contains("TimerText: Special offer for 14m 5", screen);
        var items = s.Find<OpenningItemPanel>().GetComponentsInChildren<ShopItem>().Select(i => i.item).ToArray();
        Assert.Equal(3, items.Select(i => i.type).Distinct().Count());
        Assert.Contains($"Item0Name: {new[] { "Bomb", "Hammer", "Saw", "Slingshot", "Spectrum", "Magic Wand" }[items[0].type]}\n[BuyItem0]\nItem0Price: {items[0].value}", screen);
        int before = Data(s).GetPower(items[0].type).index;
        s.Do("press BuyItem0", "wait 1");
        Assert.Equal(160 - items[0].value, Data(s).coins.Value);
        Assert.Equal(before + 1, Data(s).GetPower(items[0].type).index);
        Assert.Contains("WinCount: 1x", s.Screen());
        s.Do("wait 3");
        Assert.DoesNotContain("Item0Name", s.Screen());
        s.Do("press BuyItem1", "press BuyItem2", "wait 5");
        Assert.Equal("MainMenu", Engine.SceneName);
        Assert.False(Data(s).GetShop().isUnlocked);
        Assert.DoesNotContain("[ShopOffer]", s.Screen());
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void Chests_OpenAtLevelEight_OpeningOneTakesItsPriceAndGivesABoosterPrize()
    {
        var s = Menu();
        UnlockTo(s, 8);
        s.Do("press AddCoins", "press AddCoins", "press AddCoins", "press AddCoins", "press ChestOffer", "wait 2");
        string screen = s.Screen();
        Assert.Contains("[BuyChest0]\nChest0Price: 200", screen);
        Assert.Contains("Chest4Price: 310", screen);
        Assert.DoesNotContain("[BuyChest1]", screen);
        int before = Powers(s);
        s.Do("press BuyChest0", "wait 3");
        Assert.Equal(20, Data(s).coins.Value);
        Assert.Contains("OpenChestImage", string.Join(",", Engine.Objects.Where(Player.Visible).Select(g => g.name)));
        s.Do("wait 5");
        int won = Powers(s) - before;
        Assert.InRange(won, 4, 8);
        Assert.Contains($"WinCount: {won}x", s.Screen());
        s.Do("wait 5");
        Assert.Equal("MainMenu", Engine.SceneName);
        Assert.False(Data(s).GetChest().isUnlocked);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void Wheel_SpinsBrakesAndStops_PaysThePrizeUnderThePointer_AndWaitsEightHours()
    {
        var s = Menu();
        Assert.True(Marker(s.Find<WheelPoint>()));
        var console = Console.Out;
        var printed = new StringWriter();
        Console.SetOut(printed);
        try
        {
            s.Do("press Wheel", "wait 2");
            Assert.Contains("SpinText: Spin!\n", s.Screen());
            int before = Powers(s);
            s.Do("press Spin", "wait 1");
            var wheel = s.Find<Wheel>();
            Assert.True(wheel.GetComponent<Rigidbody2D>().angularVelocity < -300f);
            Assert.DoesNotContain("[Exit]", s.Screen());
            for (int i = 0; i < 60 && !s.Screen().Contains("WinCount"); i++) s.Do("wait 0.5");
            Assert.Equal(0f, wheel.GetComponent<Rigidbody2D>().angularVelocity);
            var prize = ((WheelObject[])B.Get(wheel, "winObjects"))[(int)wheel.transform.rotation.eulerAngles.z / 45];
            Assert.Equal(before + prize.Index, Powers(s));
            Assert.Contains($"WinCount: {prize.Index}x", s.Screen());
            s.Do("wait 5");
        }
        finally { Console.SetOut(console); }
        Assert.Contains("Free spin!", printed.ToString());
        Assert.Equal("MainMenu", Engine.SceneName);
        Assert.False(Marker(s.Find<WheelPoint>()));
        s.Do("press Wheel", "wait 2");
        Assert.Contains("SpinTimerText: 7h 59m 5", s.Screen());
        Assert.DoesNotContain("[Spin]", s.Screen());
        Assert.Empty(Engine.Errors);
    }
}
