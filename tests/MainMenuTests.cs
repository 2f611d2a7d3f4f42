// The MainMenu scene through the player: its jobs (start, map, choosing a level, settings, back key),
// then the rules they rest on (save file, map numbering, level locking, power picker, rank prize,
// volumes and languages).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test builds its own Session; Menu and Restart reuse one save folder, so a later session
/// reads the file an earlier one wrote.
/// </summary>
public class MainMenuTests
{
    /// <summary>
    /// Seed 1, then five seconds so the start's loading is over before anything is read or pressed.
    /// </summary>
    static Session Menu(string folder = null) { var s = new Session(1, folder); s.Do("wait 5"); return s; }
    static SaveData Data(Session s) => s.Find<SaveData>();
    /// <summary>
    /// Every "Level: n" line in screen order; Substring(7) skips "Level: ", so "Level: 17" gives
    /// 17.
    /// </summary>
    static int[] Shown(Session s) => s.Screen().Split('\n').Where(l => l.StartsWith("Level: ")).Select(l => int.Parse(l.Substring(7))).ToArray();
    /// <summary>
    /// A level counts as open only when its line directly follows a "[LevelButton]" line: the
    /// Replace joins the two into "open n" and Substring(5) reads n, so levels shown without a
    /// button are left out.
    /// </summary>
    static int[] Open(Session s) => s.Screen().Replace("[LevelButton]\nLevel: ", "open ").Split('\n').Where(l => l.StartsWith("open ")).Select(l => int.Parse(l.Substring(5))).ToArray();
    /// <summary>
    /// Inclusive at both ends: Range(1, 11) gives the eleven numbers 1 to 11.
    /// </summary>
    static int[] Range(int from, int to) => Enumerable.Range(from, to - from + 1).ToArray();
    /// <summary>
    /// The twenty levels of one map block as the screen lists them, top row first, each row
    /// ascending: Screen20(20) gives 17..20, 13..16, 9..12, 5..8, 1..4.
    /// </summary>
    static int[] Screen20(int top) => Enumerable.Range(0, 5).SelectMany(t => Range(top - 4 * t - 3, top - 4 * t)).ToArray();
    /// <summary>
    /// Quitting first lets the new session load what the old one saved.
    /// </summary>
    static Session Restart(Session s) { Player.Quit(); return Menu(s.SaveFolder); }

    // ---- jobs ----

    [Fact]
    public void Start_LoadsInTheSystemLanguageAndOpensTheMapAtLevelOne()
    {
        var culture = CultureInfo.CurrentUICulture;
        // The start reads the UI culture for its language; the finally puts the old culture back
        // so later tests are not run in German.
        CultureInfo.CurrentUICulture = new CultureInfo("de-DE");
        try
        {
            var s = new Session();
            // Before the five-second wait the loading percent is still on screen.
            Assert.Contains("Percent: 30%", s.Screen());
            s.Do("wait 5");
            string screen = s.Screen();
            Assert.DoesNotContain("Percent", screen);
            Assert.Contains("MissionsText: Missionen", screen);
            Assert.Contains("music: menuMusic", screen);
            Assert.Contains("Coins: 100\nPrizeCoins: 75\nRankNow: 1\nRankNext: 2\nXP: 0/100", screen);
            Assert.Equal(new[] { 1 }, Open(s));
            Assert.Equal(Screen20(20), Shown(s));
            Assert.Empty(Engine.Errors);
        }
        finally { CultureInfo.CurrentUICulture = culture; }
    }

    [Fact]
    public void Map_ScrollsTheBridgeSendsToMissionsAndTheDevButtonsPay()
    {
        var s = Menu();
        s.Do("scroll up", "wait 0.5");
        // One scroll up brings level 21 in at the top and drops the lowest row: Take(16) keeps
        // 17..20 down to 5..8.
        Assert.Equal(new[] { 21 }.Concat(Screen20(20).Take(16)), Shown(s));
        Assert.DoesNotContain(s.Find<TouchDetector>().GetComponentsInChildren<UnityEngine.UI.Image>(), i => !i.raycastTarget);  // taps reach the map once it settles
        // AddCoins adds 30 (100 to 130) and UnlockLevels moves the last unlocked level from 1 to
        // 11.
        s.Do("press AddCoins", "press UnlockLevels");
        Assert.Contains("Coins: 130", s.Screen());
        Assert.Equal(11, Data(s).GetLastUnlockedLevel());
        s.Do("press BridgeButton", "wait 3");
        Assert.Equal("Missions", Engine.SceneName);
        s.Do("press Back", "wait 3");
        // Sorted because the map lists levels by row, not in order.
        Assert.Equal(Range(1, 11), Open(s).OrderBy(n => n));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ChooseLevel_ShowsItsGoalsThenPlaySavesAndOpensTheLevel()
    {
        var s = Menu();
        // On a fresh save level 2 is locked and has no button, so Do returns the error instead of
        // pressing.
        Assert.Contains("error: no button 2", s.Do("press 2"));
        s.Do("press 1", "wait 1");
        Assert.Contains("LevelTitle: Level 1\nGoalsTitle: Goals\nGoalCount: 12\n[Play]", s.Screen());
        s.Do("press LevelClose", "wait 2", "press 1", "wait 1");                 // one refresh loop however often it is chosen
        // Engine's private static coroutine list is read by reflection; closing and choosing level
        // 1 again must still leave one routine owned by a MapInfo.
        var routines = (System.Collections.IList)typeof(Engine).GetField("coroutines", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
        Assert.Equal(1, routines.Cast<object>().Count(c => B.Get(c, "owner") is MapInfo));
        s.Do("press Slot1", "press Bomb", "press PowersClose", "wait 2", "press Play", "wait 3");
        Assert.Equal("Level", Engine.SceneName);
        // Play writes SaveData.json into the session's own folder.
        string save = Path.Combine(s.SaveFolder, "SaveData.json");
        Assert.True(File.Exists(save));
        Assert.Equal(1, Data(s).GetChoosenLevel());
        Assert.True(Data(s).GetPower(0).inUseInLevel);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void Settings_SlidersAndLanguageButtonsChangeTheGame_TheMutesRestoreTheVolumes()
    {
        var s = Menu();
        var music = GameObject.FindGameObjectWithTag("Music").GetComponent<AudioSource>();
        var sounds = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();
        s.Do("press Menu", "wait 1", "press Settings", "wait 2", "slide MusicSlider 0.4", "slide SoundSlider 0", "press NextLang", "wait 1");
        string screen = s.Screen();
        Assert.Contains("SettingsTitle: Einstellungen", screen);
        Assert.Contains("MissionsText: Missionen", screen);
        Assert.Contains("MusicSlider = 0.40", screen);
        // The sound slider at 0 takes the sounds source to 0 as well.
        Assert.Equal((0.4f, 0.2f, 0f), (Data(s).GetMusic().volume, music.volume, sounds.volume));   // stored whole, played at half
        s.Do("press PrevLang", "press PrevLang");
        Assert.Contains("SettingsTitle: Настройки", s.Screen());                                  // the languages wrap round
        s.Do("press NextLang", "press SettingsClose", "wait 2", "press Audio", "wait 1", "press MusicMute");
        Assert.Equal(0, Data(s).GetLanguage());
        // The mute stores volume 0 and sets mutedByButton; pressing it again brings back 0.4
        // stored and 0.2 played.
        Assert.Equal((0f, true, 0f), (Data(s).GetMusic().volume, Data(s).GetMusic().mutedByButton, music.volume));
        s.Do("press MusicMute", "press Settings", "wait 2");
        Assert.Equal((0.4f, 0.2f), (Data(s).GetMusic().volume, music.volume));
        Assert.Contains("MusicSlider = 0.40\nSoundLabel: Sound\nSoundSlider = 0.00", s.Screen());
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void BackKey_SavesAndSendsTheAppToTheBackground()
    {
        var s = Menu();
        // Console output is caught while back is pressed to see the moveTaskToBack call; the
        // finally restores it even if Do throws.
        var console = Console.Out;
        var o = new StringWriter();
        Console.SetOut(o);
        try { s.Do("back"); }
        finally { Console.SetOut(console); }
        Assert.Contains("moveTaskToBack", o.ToString());
        Assert.True(File.Exists(Path.Combine(s.SaveFolder, "SaveData.json")));
    }

    // ---- the rules ----

    [Fact]
    public void SaveFile_BringsBackCoinsLevelsAndSettings_AndAnInconsistentOneStartsFresh()
    {
        var s = Menu();
        // Last success 10 agrees with the 11 levels UnlockLevels opens, so the saved file counts
        // as consistent.
        Data(s).lastSuccesLevel = 10;
        s.Do("press AddCoins", "press UnlockLevels", "press Menu", "wait 1", "press Settings", "wait 2", "slide SoundSlider 0.3", "press PrevLang");
        s = Restart(s);
        Assert.Equal(130, Data(s).coins.Value);
        Assert.Equal(11, Data(s).GetLastUnlockedLevel());
        Assert.Equal(0.3f, Data(s).GetSound().volume, 3);
        // One PrevLang from language 0, which this session also starts on in the settings test,
        // gives 6.
        Assert.Equal(6, Data(s).GetLanguage());
        Assert.Contains("MissionsText: Задания", s.Screen());

        // Last success 0 with 11 levels unlocked disagrees, so the next start drops the file: 100
        // coins and only level 1.
        Data(s).lastSuccesLevel = 0;
        s = Restart(s);
        Assert.Equal(100, Data(s).coins.Value);
        Assert.Equal(1, Data(s).GetLastUnlockedLevel());
        Assert.Equal(new[] { 1 }, Open(s));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void Map_NumbersTheTilesItSpawnsAndDropsInBlocksOfTwenty()
    {
        var s = Menu();
        // Scrolling down from the first block leaves it in place, however often it is tried.
        s.Do("scroll up", "scroll up", "scroll down", "scroll down");
        Assert.Equal(Screen20(20), Shown(s));
        s.Do("scroll down");
        Assert.Equal(Screen20(20), Shown(s));

        // A chosen level past the first bridge opens the map at its block; below it the river comes back.
        Data(s).lastSuccesLevel = 20;
        // Two UnlockLevels from level 1 give 21; choosing 21 saves it, so the restart opens the
        // map at its block.
        s.Do("press UnlockLevels", "press UnlockLevels", "scroll up", "press 21", "wait 1");
        s = Restart(s);
        Assert.Equal(new[] { 21 }, Shown(s));
        Assert.Contains("BridgeRank: 3", s.Screen());
        s.Do("scroll down", "scroll down");
        // Two scrolls down bring the top row of the block below, 17 to 20, back under 21.
        Assert.Equal(new[] { 21, 17, 18, 19, 20 }, Shown(s));
        Assert.Contains("BridgeRank: 2", s.Screen());
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void Levels_OpenOneByOne_BossesShowTheirArt_AndTheBridgeNeedsRankAndTheLastLevel()
    {
        var s = Menu();
        Data(s).lastSuccesLevel = 20;
        s.Do("press UnlockLevels");
        Data(s).UnlockNextLevelByLevel(13);
        Data(s).UnlockNextLevelByLevel(12);
        Assert.Equal(12, Data(s).GetLastUnlockedLevel());
        s.Do("press UnlockLevels");
        // A level past the last unlocked one unlocks nothing: with 22 unlocked, 23 leaves 22.
        Data(s).UnlockNextLevelByLevel(23);
        Assert.Equal(22, Data(s).GetLastUnlockedLevel());
        // Last unlocked set to 20 and 100 XP added (the 0/100 shown on start) so the prize raises
        // the rank the bridge asks for.
        B.Set(Data(s), "lastUnlockedLevel", 20);
        Data(s).AddXP(100);
        s.Do("press Prize");
        s = Restart(s);
        // Sprite names keyed by level number across every map block on screen.
        var sprites = s.Find<MapSpawner>().mapsOnScreen.SelectMany(m => m.levelsInMap).ToDictionary(l => l.LevelNum, l => l.buttonImage.sprite.name);
        Assert.Equal(("levelOpen", "levelSmallBoss", "levelBigBoss", "levelBigBoss"), (sprites[4], sprites[5], sprites[10], sprites[20]));
        s.Do("scroll up", "press BridgeButton");
        Assert.Equal(new[] { 21 }, Open(s).Where(n => n > 20));
        Assert.DoesNotContain("[BridgeButton]", s.Screen());
        // Opening the first bridge makes 41 the next one to unlock.
        Assert.Equal(41, Data(s).nextBridgeToUnlock);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void PowerPicker_MovesOwnedBoostersIntoTheChosenSlotAndBack()
    {
        var s = Menu();
        s.Do("press 1", "wait 1", "press Slot1", "wait 1", "press Bomb", "press Slot2", "press Hammer", "press Saw");
        // The type of each PowerObject named Slot..., in child order; -1 is an empty slot.
        int[] Slots() => s.Find<PowerPanel>().GetComponentsInChildren<PowerObject>().Where(p => p.name.StartsWith("Slot")).Select(p => p.type).ToArray();
        // Bomb went to the first slot as type 0 and Hammer to the second as type 2; Saw leaves the
        // third empty.
        Assert.Equal(new[] { 0, 2, -1 }, Slots());
        Assert.Contains("HammerCount: 3\n[Saw]\n[Slingshot]", s.Screen());
        // Pressing a booster that is already in a slot takes it back out.
        s.Do("press Bomb");
        Assert.Equal(new[] { -1, 2, -1 }, Slots());
        s.Do("press PowersClose", "wait 2", "press Play");
        // Only the hammer is marked for the level, at position 1, the second slot.
        Assert.Equal((false, true, 1), (Data(s).GetPower(0).inUseInLevel, Data(s).GetPower(2).inUseInLevel, Data(s).GetPower(2).pos));
        Assert.Empty(Engine.Errors);
    }
}
