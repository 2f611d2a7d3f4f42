// The rules the Level jobs rest on, on boards set up cell by cell (Lv.Paint) in the scene the
// player builds: match shapes and their specials, special pairings, cascades, refill, the vase,
// obstacle layers and the end decisions.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class LevelRulesTests
{
    // A 7x7 board with no line and no possible move, and none of the goal's colour 1: colour 2 + (row + column) % 4.
    static readonly string[] Calm = Enumerable.Range(0, 7).Select(r => string.Join(" ", Enumerable.Range(0, 7).Select(c => 2 + (r + c) % 4))).ToArray();
    // An 8-column board of five colours with no line: colour 1 + (row + column) % 5.
    static readonly string[] Five = Enumerable.Range(0, 8).Select(r => string.Join(" ", Enumerable.Range(0, 8).Select(c => 1 + (r + c) % 5))).ToArray();

    /// <summary>On level 1 anew, paints the calm board, then the given cells ("r c token"), swipes, and
    /// returns the session and the cells whose pieces the turn destroys, before anything falls.</summary>
    static (Session s, HashSet<(int, int)> gone) Swipe(string swipe, params string[] cells)
    {
        var s = Lv.Open(1);
        var g = s.Find<GridControllerV2>();
        // The board settles before painting, so the painting starts from a board at rest.
        Lv.Settle(s);
        Lv.Paint(g, 0, Calm);
        foreach (var cell in cells)
        {
            var w = cell.Split(' ');
            // The cell "5 2 6" becomes Paint(g, 5, "# # 6"): columns 0 and 1 take "#" and column 2
            // takes 6.
            Lv.Paint(g, int.Parse(w[0]), string.Join(" ", Enumerable.Repeat("#", int.Parse(w[1])).Append(w[2])));
        }
        // The painted board must have no line yet, so everything destroyed comes from the swipe.
        Assert.Empty(g.GetComponent<MatchControllerV2>().isMatch3Board(Lv.Colours(g)));
        var pieces = Lv.Pieces(g);
        s.Do("swipe " + swipe);
        // Runs up to 120 frames and stops at the first frame where any piece is gone. If nothing
        // is gone by then, the returned set is empty.
        for (int i = 0; i < 120 && Lv.Gone(g, pieces).Count == 0; i++) Engine.Frame();
        return (s, Lv.Gone(g, pieces));
    }

    static string At(Session s, int r, int c) => Lv.Cell(s.Screen(), r, c);

    static HashSet<(int, int)> Set(IEnumerable<(int, int)> cells) => new HashSet<(int, int)>(cells);
    static IEnumerable<(int, int)> Row(int r) => Enumerable.Range(0, 7).Select(c => (r, c));
    static IEnumerable<(int, int)> Col(int c) => Enumerable.Range(0, 7).Select(r => (r, c));

    [Fact]
    public void Shapes_ThreeClear_FourInARowOrColumnMakeALineBomb_FiveAColourBomb_AnLAnAreaBomb()
    {
        // Swiping the 6 at (5,2) down gives 6 6 6 in row 6. The set lists (5,2), not (6,2),
        // because Gone keys each piece by the cell it held before the swipe.
        Assert.Equal(Set(new[] { (6, 0), (6, 1), (5, 2) }), Swipe("5 2 down", "6 0 6", "6 1 6", "5 2 6").gone);
        // A horizontal four gives an H bomb and, on the next line, a vertical four gives a V bomb.
        // Each lands where the swiped piece arrived, at (6,2) and (5,2).
        Assert.Equal("6H", At(Swipe("5 2 down", "6 0 6", "6 1 6", "6 3 6", "5 2 6").s, 6, 2));
        Assert.Equal("6V", At(Swipe("5 1 right", "3 2 6", "4 2 6", "6 2 6", "5 1 6").s, 5, 2));
        Assert.Equal("CB", At(Swipe("5 2 down", "6 0 6", "6 1 6", "6 3 6", "6 4 6", "5 2 6").s, 6, 2));
        // Row 6 columns 0 to 2 and column 2 rows 4 to 6 share the corner (6,2), where the area
        // bomb appears.
        Assert.Equal("6A", At(Swipe("6 3 left", "6 0 6", "6 1 6", "4 2 6", "5 2 6", "6 3 6").s, 6, 2));
        // The goal starts at 12. The three colour-1 pieces bring it to 9, even though the bomb's
        // row clear reaches the same cells again.
        Assert.Contains("goals: colour1 9", Swipe("5 2 down", "6 0 1", "6 1 1H", "5 2 1").s.Screen());   // the line bomb's row takes its match: three pieces count once
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void Pairings_ColourBombTakesAColour_TwoColourBombsAll_LinesCross_LineAndAreaThreeLines_TwoAreasABigSquare()
    {
        // On the calm board, (r + c) % 4 == 1 is colour 3. For example (6,3) gives 2 + 9 % 4 = 3,
        // the piece the bomb swaps with.
        var threes = Enumerable.Range(0, 49).Select(i => (i / 7, i % 7)).Where(p => (p.Item1 + p.Item2) % 4 == 1);
        Assert.Equal(Set(threes.Append((6, 2))), Swipe("6 2 right", "6 2 CB").gone);           // the bomb and every colour 3
        Assert.Equal(49, Swipe("3 3 right", "3 3 CB", "3 4 CB").gone.Count);
        Assert.Equal(Set(Row(6).Concat(Col(2))), Swipe("6 2 right", "6 2 2H", "6 3 3V").gone);
        Assert.Equal(Set(Row(2).Concat(Row(3)).Concat(Row(4))), Swipe("3 2 right", "3 2 2H", "3 3 3A").gone);
        // Two area bombs clear rows 1 to 5 across columns 0 to 5, which is 30 cells.
        Assert.Equal(Set(Row(1).Concat(Row(2)).Concat(Row(3)).Concat(Row(4)).Concat(Row(5)).Where(p => p.Item2 <= 5)), Swipe("3 2 right", "3 2 2A", "3 3 3A").gone);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void Cascades_EachFurtherMatchRaisesTheCombo_TheSecondCascadeShowsGreat()
    {
        // 6 6 6 down column 0; the 7 above lands beside 7 7; their fall then stacks 1 1 1.
        var (s, _) = Swipe("6 1 left", "0 0 1", "1 0 7", "2 0 1", "3 0 1", "4 1 7", "4 2 7", "4 0 6", "5 0 6", "6 1 6");
        string shown = "";
        // Only the latest screen is kept, so "Great!" must be showing at one of the up to 240
        // half-second polls.
        for (int i = 0; i < 240 && !shown.Contains("Message: Great!"); i++) shown = s.Do("wait 0.5", "screen");
        Assert.Contains("Message: Great!", shown);

        // Two line bombs in the 1 1 1 1 down column 3 clear rows 2 and 5; column 0 falls into a line
        // of five, whose centre takes one of its two slime layers.
        s = Lv.Open(5);
        Lv.Paint(s.Find<GridControllerV2>(), 0, "2 3 4 5 1 2 3", "2 4 5 5 2 3 4", "3 5 1 1H 3 4 5", "2 1 2 3 1 5 1", "2 2 3 1 5 1 2", "4 3 4 1H 1 2 3", "2 4 5 2 3 3 4");
        s.Do("swipe 3 4 left");
        string centre = "";
        // Polls every 0.05 until (4,0) starts with CB. One of the cell's two slime layers must
        // remain.
        for (int i = 0; i < 200 && !centre.StartsWith("CB"); i++) centre = Lv.Cell(s.Do("wait 0.05", "screen"), 4, 0);
        Assert.Equal("CB+slime1", centre);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void Refill_ThePiecesAboveFallInOrder_NewOnesComeFromTheSpawnRow_HolesStayEmpty()
    {
        var s = Lv.Open(2);
        var g = s.Find<GridControllerV2>();
        Lv.Paint(g, 0, Calm.Append("# # 2 3 4 # #").ToArray());
        var old = Lv.Pieces(g);
        // Swiping the 6 at (5,1) left completes 6 6 6 in column 0, rows 3 to 5.
        Lv.Paint(g, 3, "6"); Lv.Paint(g, 4, "6"); Lv.Paint(g, 5, "# 6");
        string screen = s.Do("swipe 5 1 left", "wait 1", "screen");
        // The three pieces above keep their order and each drops three rows.
        Assert.Equal(new[] { old[0, 0], old[1, 0], old[2, 0] }, new[] { g.piecesGrid[3, 0], g.piecesGrid[4, 0], g.piecesGrid[5, 0] });
        // The new top piece is none of the pieces on the board before the swipe, so it came from
        // the spawn row.
        Assert.DoesNotContain(g.piecesGrid[0, 0], old.Cast<PieceControllerV2>());
        // The cell under the cleared three still reads "#" after the refill; nothing falls into
        // it.
        Assert.Equal("#", Lv.Cell(screen, 6, 0));
        Lv.Settle(s);
        // Once settled, the piece from (0,0) must sit within 0.01 of cell (3,0)'s world position,
        // which means its fall finished there.
        Assert.True(Vector3.Distance(g.GetWorldPosition(new Vector2Int(3, 0)), old[0, 0].transform.localPosition) < 0.01f);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void Vase_WhenNoMoveIsLeftItShufflesThePiecesIntoABoardWithAMove()
    {
        var s = Lv.Open(1, boosters: new[] { "Wand" });
        var g = s.Find<GridControllerV2>();
        Lv.Paint(g, 0, Calm);
        var pieces = Lv.Pieces(g).Cast<PieceControllerV2>().ToHashSet();
        s.Do("press Power0", "swipe 0 0 right");                                   // the wand's swap leaves no move
        string screen = "";
        // Screens are appended, so the "No more moves!" message still counts if it has gone before
        // the vase shows.
        for (int i = 0; i < 100 && !screen.Contains("vase:"); i++) screen += s.Do("wait 0.1", "screen");
        Assert.Contains("Message: No more moves!", screen);
        Assert.Contains("vase:", screen);
        for (int i = 0; i < 60000 && g.shuffling; i++) Engine.Frame();
        // The same piece objects remain, in a new order: the shuffle neither creates nor destroys
        // pieces.
        Assert.Equal(pieces, g.piecesGrid.Cast<PieceControllerV2>().ToHashSet());
        var mc = g.GetComponent<MatchControllerV2>();
        // Either a move exists (isAnyMatch is non-null) or the shuffle already formed a line.
        Assert.True(mc.isAnyMatch(g.piecesGrid) != null || mc.isMatch3Board(Lv.Colours(g)).Length > 0);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void TileLayer_StoneTakesOnlyBlasts_SpreaderGrowsAfterEachQuietTurn_PotCountsEveryHit()
    {
        var s = Lv.Open(10);
        var g = s.Find<GridControllerV2>();
        // Five row 5 puts 2 at (5,1). Swapping it with the 4 at (6,1) gives 2 2 2 at row 6 columns
        // 0 to 2, just above the stones at (7,0) and (7,2).
        Lv.Paint(g, 0, Five.Take(6).Append("2 4 2 5 1 2 3 4").Append("# 5 # 2 3 # 5 #").ToArray());
        string screen = s.Do("swipe 5 1 down", "wait 1", "screen");                   // 2 2 2 beside two stones
        Assert.Equal((".+stone1", ".+stone1"), (Lv.Cell(screen, 7, 0), Lv.Cell(screen, 7, 2)));
        Lv.Settle(s);
        // Swiping 1H from (7,4) to (7,3) lines it up with the 1s at (5,3) and (6,3). The bomb's
        // row 7 then takes the stones.
        Lv.Paint(g, 0, Five.Take(5).Append("1 2 3 1 5 1 2 3").Append("2 3 4 1 1 2 3 4").Append("# 5 # 2 1H # 5 #").ToArray());
        screen = s.Do("swipe 7 4 left", "wait 1", "screen");                          // 1 1 1H down column 3: the bomb crosses row 7
        Assert.Contains("goals: stone done", screen);

        s = Lv.Open(10);
        g = s.Find<GridControllerV2>();
        Lv.Paint(g, 0, Five.Take(7).ToArray());
        // Five.Take(7) leaves row 7 as the level has it. With the swipe, column 7 reads 1, 1H, 1
        // in rows 3 to 5.
        Lv.Paint(g, 4, "# # # # # # # 1H");
        Lv.Paint(g, 5, "# # # # # # 1");
        s.Do("swipe 5 6 right", "wait 1");                                          // the bomb's row crosses two cages and no stone
        // The counter at index 1 must stay 0 after the bomb's row.
        Assert.Equal(0, g.GS.normalDestroyedTiles[1]);

        s = Lv.Open(12);
        Assert.Contains("goals: spreader 2", s.Screen());
        // Lv.Swap picks the swipe played here. After that turn settles, the spreader count must go
        // from 2 to 3.
        var (r, c, dir) = Lv.Swap(s.Find<GridControllerV2>(), true);
        s.Do($"swipe {r} {c} {dir}");
        Lv.Settle(s);
        Assert.Contains("goals: spreader 3", s.Screen());

        s = Lv.Open(11);
        g = s.Find<GridControllerV2>();
        // Swapping (5,0) and (6,0) makes 1 1 1 in row 5, columns 0 to 2, above the pot at (6,1).
        Lv.Paint(g, 0, Calm.Take(4).Concat(new[] { "1 3 4 5 1 3 4", "2 1 1 2 3 4 5", "1 # 4 # 2 # 3" }).ToArray());
        screen = s.Do("swipe 5 0 down", "wait 1", "screen");                          // 1 1 1 in row 5 over the left pot
        Assert.Contains("goals: pot 11", screen);
        // The hit pot is still there after counting down to 11.
        Assert.Equal(".+pot", Lv.Cell(screen, 6, 1));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void UpperLayers_ACageTakesTheHitForItsPiece_CarpetSpreadsOverAMatchThatTouchesIt()
    {
        var s = Lv.Open(10);
        var g = s.Find<GridControllerV2>();
        // Swiping the 1 at (3,1) down gives 1 1 1 in row 4, and the caged piece at (4,2) is the
        // third.
        Lv.Paint(g, 0, Five.Take(3).Concat(new[] { "4 1 5 2 3 4 5 1", "1 2 1 3 4 5 1 2", Five[5], Five[6], "# 4 # 1 2 # 4 #" }).ToArray());
        var caged = g.piecesGrid[4, 2];
        string screen = s.Do("swipe 3 1 down", "wait 1", "screen");                   // 1 1 1 with the caged piece
        Assert.Equal("1", Lv.Cell(screen, 4, 2));
        // The caged piece is the same object and still in place, so only its cage took the hit.
        Assert.True(caged != null && g.piecesGrid[4, 2] == caged);

        s = Lv.Open(9);
        g = s.Find<GridControllerV2>();
        // Swiping the 1 at (1,2) down makes 1 1 1 in row 2, columns 0 to 2.
        Lv.Paint(g, 0, "1 2 3 4 1 2", "2 3 1 1 2 3", "1 1 4 2 3 4", "4 1 2 3 4 1", "1 2 3 4 1 2", "2 3 4 1 2 3");
        screen = s.Do("swipe 1 2 down", "wait 1", "screen");                          // 1 1 1 on row 2, one of them on carpet
        Assert.EndsWith("+carpet", Lv.Cell(screen, 2, 0));
        Assert.EndsWith("+carpet", Lv.Cell(screen, 2, 1));
        Assert.Contains("goals: carpet 30", screen);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void Boosters_SawTakesEveryLayerOffAnObstacle_SlingshotClearsTheRow_SpectrumMakesAColourBomb()
    {
        var s = Lv.Open(5, boosters: new[] { "Saw", "Slingshot", "Spectrum" });
        var g = s.Find<GridControllerV2>();
        // Power0 is the first booster listed, here the saw. One tap must remove both box layers at
        // (7,0).
        string screen = s.Do("press Power0", "tap 7 0", "wait 1", "screen");          // the box of two layers
        Assert.DoesNotContain("box", Lv.Cell(screen, 7, 0));
        Lv.Settle(s);
        var pieces = Lv.Pieces(g);
        var d = Lv.Cells(g).First(p => pieces[p.r, p.c].IsJewelADropper());
        s.Do("press Power1", $"tap {d.r} {d.c}", "wait 0.3");                          // a tapped dropper stays, as the row's others do
        // The slingshot (Power1) clears the dropper's row except for every dropper in it.
        Assert.Equal(Set(Row(d.r).Where(p => !pieces[p.Item1, p.Item2].IsJewelADropper())), Lv.Gone(g, pieces));
        Lv.Settle(s);
        // Spectrum (Power2) is tapped on the first column of row 0 whose piece type is None.
        int c = Enumerable.Range(0, 7).First(i => g.piecesGrid[0, i].type == PieceControllerV2.Type.None);
        screen = s.Do("press Power2", $"tap 0 {c}", "wait 1", "screen");
        Assert.Equal("CB", Lv.Cell(screen, 0, c));

        s = Lv.Open(1, boosters: new[] { "Slingshot" });
        Lv.Paint(s.Find<GridControllerV2>(), 0, Calm);
        Lv.Paint(s.Find<GridControllerV2>(), 3, "1 # 1");
        // Row 3 gets 1s at (3,0) and (3,2). Slingshot at (3,0) takes both, so 12 becomes 10.
        Assert.Contains("goals: colour1 10", s.Do("press Power0", "tap 3 0", "wait 1", "screen"));  // the tapped piece counts with its row
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void End_GoalsMetWithNoMoveLeftWin_NoMoveLeftWithoutCoinsForMoreLosesAtOnce()
    {
        var s = Lv.Open(1, boosters: new[] { "Bomb" });
        var g = s.Find<GridControllerV2>();
        // Turning every 5 into 1 gives 12 cells with (r + c) % 4 == 3: 4 on the diagonal r + c =
        // 3, 6 on r + c = 7 and 2 on r + c = 11.
        Lv.Paint(g, 0, Calm.Select(r => r.Replace('5', '1')).ToArray());        // the goal's 12 pieces of colour 1
        // With Moves at 0, the bomb booster is the only action. The win screen must follow once
        // the goal is met.
        g.GS.Moves = 0;
        s.Do("press Power0", "tap 0 3");
        Lv.Settle(s);
        Assert.Contains("[WinToMainMenu]", s.Do("wait 3", "screen"));

        s = Lv.Open(1);
        g = s.Find<GridControllerV2>();
        g.GS.Moves = 1;
        Lv.MatchAndSettle(s, g);
        string screen = s.Screen();
        Assert.Contains("[LoseToMainMenu]", screen);
        // With one move spent and the goal unmet, the lose screen shows with no offer to buy more
        // moves.
        Assert.DoesNotContain("BuyMoves", screen);
        Assert.Empty(Engine.Errors);
    }

    /// <summary>
    /// The turn runs on Task.Run inside an async test, so xUnit's 60 s Timeout can fail the test if
    /// the turn never returns.
    /// </summary>
    [Fact(Timeout = 60000)]
    public async System.Threading.Tasks.Task Boosters_SawOnAPotHitsItOnce_AsThePotNeverClears()
    {
        var s = Lv.Open(11, boosters: new[] { "Saw" });
        var g = s.Find<GridControllerV2>();
        // Scans levelGrid row by row for the first cell where IsSpecialByName(0, "Pot") holds.
        var pot = Enumerable.Range(0, g.levelGrid.Length).Select(i => (r: i / g.levelGrid.GetLength(1), c: i % g.levelGrid.GetLength(1)))
            .First(p => g.levelGrid[p.r, p.c].IsSpecialByName(0, "Pot"));
        int Pots(string screen) => int.Parse(System.Text.RegularExpressions.Regex.Match(screen, @"goals: pot (\d+)").Groups[1].Value);
        int before = Pots(s.Screen());
        string after = await System.Threading.Tasks.Task.Run(() => s.Do("press Power0", $"tap {pot.r} {pot.c}", "wait 1", "screen"));
        // One saw use must lower the pot count by exactly 1.
        Assert.Equal(before - 1, Pots(after));
        Assert.Empty(Engine.Errors);
    }
}
