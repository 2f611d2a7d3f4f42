// The Level scene's jobs, each played from the menu as a person would: press a level, Play, then
// swipes, taps and the panels' buttons, read back through `screen`.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class LevelTests
{
    [Fact]
    public void Play_AMatchClearsRefillsAndCostsAMove_ANonMatchSwapsBack_TheHintShows()
    {
        var s = Lv.Open(1);
        var g = s.Find<GridControllerV2>();
        var before = Lv.Colours(g);
        var (r, c, dir) = Lv.Swap(g, false);
        s.Do($"swipe {r} {c} {dir}", "wait 1");
        Assert.Equal(before, Lv.Colours(g));
        Assert.Contains("moves left: 20", s.Screen());
        s.Do($"swipe {r} {c} {dir}", "tap 0 0", "wait 1");                // a tap while it swaps back
        Assert.Equal(before, Lv.Colours(g));

        (r, c, dir) = Lv.Swap(g, true);
        s.Do($"swipe {r} {c} {dir}");
        Lv.Settle(s);
        string screen = s.Do("wait 8", "screen");
        Assert.Contains("moves left: 19", screen);
        Assert.DoesNotContain(" . ", Lv.Board(screen));
        Assert.NotEqual(before, Lv.Colours(g));
        Assert.Contains("*", Lv.Board(screen));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void Obstacles_AMatchTakesALayerOffTheSlimeUnderItAndTheBoxesBesideIt_ADropperLeavesAtTheExit()
    {
        var s = Lv.Open(5);
        var g = s.Find<GridControllerV2>();
        Lv.Paint(g, 0, "3 4 5 3 4 5 3", "4 D 3 4 5 D 4", "5 3 4 5 3 4 5", "3 4 5 3 4 5 3", "2 3 1 4 2 3 4",
                       "1 1 2 3 4 2 3", "3 4 3 2 3 4 2", "# 2 4 D 2 3 #", "# # 2 2 3 # #");
        string screen = s.Do("swipe 4 2 down", "wait 1", "screen");    // 1 1 1 on slime 2 and slime 1
        Assert.EndsWith("+slime1", Lv.Cell(screen, 5, 0));
        Assert.DoesNotContain("slime", Lv.Cell(screen, 5, 1));
        Assert.Contains("goals: dropper 3, slime 5", screen);
        Lv.Settle(s);
        screen = s.Do("swipe 7 4 down", "wait 1", "screen");           // 2 2 2 between two boxes, under the dropper
        Assert.Equal((".+box1+exit", ".+box1+exit"), (Lv.Cell(screen, 8, 1), Lv.Cell(screen, 8, 5)));
        Lv.Settle(s);
        Assert.Contains("goals: dropper 2,", s.Screen());
        Assert.True(s.Find<SaveData>().dropperMissionUnlocked);      // droppers on the board open the catch missions
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void Boosters_PickedOnTheMapTheyAreUsedOnPiecesAndSpent_TheCountIsSaved()
    {
        var s = Lv.Open(1, boosters: new[] { "Bomb", "Hammer", "Wand" });
        var g = s.Find<GridControllerV2>();
        var before = Lv.Colours(g);
        var (r, c, dir) = Lv.Swap(g, false);
        s.Do("press Power2", $"swipe {r} {c} {dir}");             // wand: a swap that lines up nothing stays
        Lv.Settle(s);
        var (r2, c2) = dir == "right" ? (r, c + 1) : (r + 1, c);
        Assert.Equal((before[r2, c2], before[r, c]), (Lv.Colours(g)[r, c], Lv.Colours(g)[r2, c2]));
        var pieces = Lv.Pieces(g);
        s.Do("press Power1", "tap 6 6", "wait 0.3");              // hammer: that piece alone
        Assert.Single(Lv.Gone(g, pieces));
        Lv.Settle(s);
        pieces = Lv.Pieces(g);
        var colour = pieces[0, 0].color;
        s.Do("press Power0", "tap 0 0", "wait 0.3");              // bomb: every piece of that colour
        Assert.Equal(Lv.Cells(g).Where(p => pieces[p.r, p.c].color == colour).ToHashSet(), Lv.Gone(g, pieces));
        Lv.Settle(s);
        Assert.Contains("boosters: Power0 bomb x2 used, Power1 hammer x2 used, Power2 wand x2 used", s.Screen());
        Assert.DoesNotContain("[Power", s.Screen());
        Player.Quit();
        var again = new Session(1, s.SaveFolder);
        var sd = again.Find<SaveData>();
        Assert.Equal(new[] { 2, 2, 3, 3, 3, 2 }, Enumerable.Range(0, 6).Select(t => sd.GetPower(t).index));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void End_GoalsMet_TheWinPanelPaysItsCoinsUnlocksTheNextLevelAndRecordsMissions()
    {
        var missions = new[] { (Mission.TypeOfMission.Clear, Mission.SubTypeOfMission.Level), (Mission.TypeOfMission.Collect, Mission.SubTypeOfMission.RED) };
        var s = Lv.Open(1, setup: d => { foreach (var (t, st) in missions) d.SetMission(new Mission.MissionStruct { type = t, subType = st, target = 50, isEnabled = true }); },
            boosters: new[] { "Bomb" });
        var g = s.Find<GridControllerV2>();
        Lv.Paint(g, 0, "1 2 3 4 1 2 3", "2 3 4 1 2 3 4", "3 4 1 2 3 4 1", "4 1 2 3 4 1 2", "1 2 3 4 1 2 3", "2 3 4 1 2 3 4", "3 4 1 2 3 4 1");
        var sd = s.Find<SaveData>();
        s.Do("press Power0", "tap 0 0");                          // the 12 colour-1 pieces the goal asks for
        Lv.Settle(s);
        string screen = s.Do("wait 3", "screen");
        Assert.Contains("goals: colour1 done", screen);
        Assert.Contains("WinCoins: +25", screen);
        Assert.Contains("Coins: 125", screen);
        Assert.Equal(2, sd.GetLastUnlockedLevel());
        var progress = ((List<Mission.MissionStruct>)B.Get(sd, "missions")).Select(m => m.targetState).ToArray();
        Assert.Equal(1, progress[0]);
        Assert.True(progress[1] >= 12);
        s.Do("press WinToMainMenu", "wait 3");
        Assert.Equal("MainMenu", Engine.SceneName);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void End_MovesOut_MoreMovesAreOfferedOnceForCoins_ThenTheLosePanelShowsTheGoalsUnmet()
    {
        var s = Lv.Open(1, setup: sd => sd.coins.Value = 1000);
        var g = s.Find<GridControllerV2>();
        g.GS.Moves = 1;
        Lv.MatchAndSettle(s, g);
        string screen = s.Screen();
        Assert.Contains("MovesPrice: 450", screen);
        Assert.Contains("[BuyMoves]", screen);
        screen = s.Do("press BuyMoves", "press BuyMoves", "wait 2", "screen");   // the second tap, as it fades, pays nothing
        Assert.Contains("Coins: 550", screen);
        Assert.Contains("moves left: 5", screen);

        s = Lv.Open(1, setup: sd => sd.coins.Value = 1000);
        g = s.Find<GridControllerV2>();
        g.GS.Moves = 1;
        Lv.MatchAndSettle(s, g);
        screen = s.Do("press ClosePanel", "wait 3", "screen");
        Assert.Contains("Lose goals: colour1 not met", screen);
        Assert.Contains("LoseCoins: +4", screen);
        Assert.Equal(1, s.Find<SaveData>().LoseStreak);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void TimeAttack_FromTheMenuTheLevelRunsOnATimerThatEndsItAtZero_WithADoubledReward()
    {
        var s = Lv.TimeAttack();
        string screen = s.Screen();
        Assert.Contains("MovesLabel: Time", screen);
        Assert.Contains("TimeLeft: 01:19", screen);
        Assert.DoesNotContain("MovesLeft", screen);
        s.Do("wait 110");
        screen = s.Screen();
        Assert.Contains("TimeLeft: 00:00", screen);
        Assert.Contains("LoseLevel: Time Attack", screen);
        Assert.Contains("LoseCoins: +8", screen);   // 25 doubled, times 0.15 on a loss
        Assert.DoesNotContain("BuyMoves", screen);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void Pause_BackOpensThePausePanelAndStopsTheTimer_ResumeGoesOn_HomeReturnsToTheMap()
    {
        var s = Lv.TimeAttack();
        string screen = s.Do("back", "wait 5", "screen");
        Assert.Contains("[Resume]", screen);
        Assert.Contains("TimeLeft: 01:19", screen);
        screen = s.Do("press Resume", "wait 5", "screen");
        Assert.DoesNotContain("[Resume]", screen);
        Assert.Contains("TimeLeft: 01:14", screen);
        s.Do("back", "wait 2", "press Home", "wait 3");
        Assert.Equal("MainMenu", Engine.SceneName);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void Tutorial_ShowsOnTheLastUnlockedLevelOnly()
    {
        var s = new Session(1);
        string screen = s.Do("wait 5", "press 1", "wait 1", "press Play", "wait 4", "screen");
        Assert.Contains("TutorialText: Swap two", screen);
        s = new Session(1);
        s.Do("wait 5");
        s.Find<SaveData>().UnlockNextLevel();
        Engine.LoadScene("MainMenu");
        screen = s.Do("wait 2", "press 1", "wait 1", "press Play", "wait 4", "screen");
        Assert.Equal("Level", Engine.SceneName);
        Assert.DoesNotContain("Tutorial", screen);
        Assert.Empty(Engine.Errors);
    }
}

/// <summary>Reaching a level from the menu, reading and setting its board.</summary>
static class Lv
{
    /// <summary>A fresh game on level n with the boosters picked on the map, tutorial closed. Past
    /// level 1 the map's UnlockLevels (ten levels) is pressed; with that or a setup of the save, the map is shown anew.</summary>
    public static Session Open(int n, int seed = 1, Action<SaveData> setup = null, string[] boosters = null)
    {
        var s = new Session(seed);
        s.Do("wait 5");
        if (n > 1 || setup != null)
        {
            for (int i = 1; i < n; i += 10) s.Do("press UnlockLevels");
            setup?.Invoke(s.Find<SaveData>());
            Engine.LoadScene("MainMenu");
            s.Do("wait 2");
        }
        s.Do($"press {n}", "wait 1");
        for (int i = 0; i < (boosters ?? new string[0]).Length; i++) s.Do($"press Slot{i + 1}", "wait 1", $"press {boosters[i]}", "wait 1");
        if (boosters != null) s.Do("press PowersClose", "wait 2");
        s.Do("press Play", "wait 4", "press TutorialClose", "wait 1");
        Assert.Equal("Level", Engine.SceneName);
        return s;
    }

    /// <summary>Time attack from the menu's button, unlocked as winning level 5 unlocks it.</summary>
    public static Session TimeAttack()
    {
        var s = new Session(1);
        s.Do("wait 5");
        var sd = s.Find<SaveData>();
        for (int i = 0; i < 5; i++) sd.UnlockNextLevel();
        sd.ChoosenLevel = 1;
        Engine.LoadScene("MainMenu");
        s.Do("wait 2", "press TimeAttack", "wait 1", "press Play", "wait 3");
        Assert.Equal("Level", Engine.SceneName);
        return s;
    }

    /// <summary>Runs frames until the board has been idle (nothing moving, no turn being worked out) for a second.</summary>
    public static void Settle(Session s, float max = 900f)
    {
        var g = s.Find<GridControllerV2>();
        for (float t = 0f, idle = 0f; t < max && idle < 1f && g != null; t += Engine.Step)
        {
            Engine.Frame();
            bool busy = g.GetNumberOfMovingJewels() > 0 || g.shuffling || (bool)B.Get(g, "calculating") || (bool)B.Get(g, "calculatingDrop")
                || B.Get(g, "lookForMatch") != null || B.Get(g, "isAnyMatch") != null;
            idle = busy ? 0f : idle + Engine.Step;
        }
    }

    /// <summary>Swipes the first match there is and lets the turn run out, with its end panel if any.</summary>
    public static void MatchAndSettle(Session s, GridControllerV2 g)
    {
        var (r, c, dir) = Swap(g, true);
        s.Do($"swipe {r} {c} {dir}");
        Settle(s);
        s.Do("wait 3");
    }

    public static int[,] Colours(GridControllerV2 g)
    {
        var b = new int[g.piecesGrid.GetLength(0), g.piecesGrid.GetLength(1)];
        foreach (var (r, c) in Cells(g)) b[r, c] = g.piecesGrid[r, c] == null ? 0 : (int)g.piecesGrid[r, c].color;
        return b;
    }

    public static PieceControllerV2[,] Pieces(GridControllerV2 g) => (PieceControllerV2[,])g.piecesGrid.Clone();

    /// <summary>The cells whose pieces (as taken before) have been destroyed since.</summary>
    public static HashSet<(int, int)> Gone(GridControllerV2 g, PieceControllerV2[,] before) =>
        new HashSet<(int, int)>(Cells(g).Where(p => !(before[p.r, p.c] is null) && before[p.r, p.c] == null));

    public static (int r, int c)[] Cells(GridControllerV2 g) =>
        Enumerable.Range(0, g.piecesGrid.GetLength(0)).SelectMany(r => Enumerable.Range(0, g.piecesGrid.GetLength(1)).Select(c => (r, c))).ToArray();

    /// <summary>Sets the pieces of the rows from row `top` on, in Print's tokens: a colour digit with H, V or A
    /// for a bomb, CB a colour bomb, D a dropper; # leaves the cell as it is.</summary>
    public static void Paint(GridControllerV2 g, int top, params string[] rows)
    {
        for (int i = 0; i < rows.Length; i++)
        {
            var cells = rows[i].Split(' ', StringSplitOptions.RemoveEmptyEntries);
            for (int c = 0; c < cells.Length; c++)
            {
                var p = g.piecesGrid[top + i, c];
                string t = cells[c];
                if (t == "#" || p == null) continue;
                if (t == "CB") p.SetJewel(p.position, 0, 4);
                else if (t == "D") p.SetJewel(p.position, 21, 0);
                else p.SetJewel(p.position, t[0] - '0', t.Length == 1 ? 0 : "AHV".IndexOf(t[1]) + 1);
            }
        }
    }

    /// <summary>The first swipe (right or down) between two playable pieces that lines up three, or
    /// lines up nothing, as the game's own isMatch3Board reads the board.</summary>
    public static (int r, int c, string dir) Swap(GridControllerV2 g, bool match)
    {
        var mc = g.GetComponent<MatchControllerV2>();
        var b = Colours(g);
        foreach (var (r, c) in Cells(g))
            foreach (var (r2, c2, dir) in new[] { (r, c + 1, "right"), (r + 1, c, "down") })
            {
                if (r2 >= b.GetLength(0) || c2 >= b.GetLength(1) || b[r, c] == 0 || b[r2, c2] == 0 || b[r, c] == b[r2, c2]
                    || !g.levelGrid[r, c].IsPlayable || !g.levelGrid[r2, c2].IsPlayable) continue;
                (b[r, c], b[r2, c2]) = (b[r2, c2], b[r, c]);
                bool lines = mc.isMatch3Board(b).Length > 0;
                (b[r, c], b[r2, c2]) = (b[r2, c2], b[r, c]);
                if (lines == match) return (r, c, dir);
            }
        throw new InvalidOperationException("no such swap");
    }

    /// <summary>The token Print shows for a cell.</summary>
    public static string Cell(string screen, int r, int c) =>
        screen.Split('\n').First(l => l.StartsWith(r.ToString().PadLeft(3) + ": ")).Substring(5).Split(' ', StringSplitOptions.RemoveEmptyEntries)[c];

    /// <summary>The board lines of a screen.</summary>
    public static string Board(string screen) =>
        string.Join("\n", screen.Split('\n').SkipWhile(l => !l.StartsWith("board")).Skip(1).TakeWhile(l => l.StartsWith(" "))) + " ";
}
