// The Level scene: the board (GridControllerV2 with MatchControllerV2, DragControllerV2 and
// GoalSystem pointing at each other), the tile, piece, goal, coin and text prefabs, the moves and
// time panels, the boosters, the vase, the tutorial, the end panels and the pause panel, each field
// wired as the scene's inspector holds it. Swipe, Tap and Print are the player's board commands.
//
// Cells: row r, column c is piecesGrid[r, c] and levelGrid[r, c] - the grid's x is the row and its
// y the column. GetWorldPosition puts a smaller x higher, so row 0 is the top row on screen and
// column 0 the left one.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class LevelScene
{
    // Layer-0 subtypes as SpawnBackGroundTiles numbers them, then layers 1 and 2.
    static readonly string[] TileSpecials = { "Box", "Stone", "Cake", "Spreader", "Pot" };
    static readonly string[] BackSpecials = { "Slime", "Carpet" };
    static readonly string[] ForeSpecials = { "Cage" };
    // Goal icons: obstacle goals are indexed by the level data's background code, others by kind.
    static readonly string[] Obstacles = { "plain", "hole", "slime", "cage", "box", "cake", "stone", "pot", "carpet", "spreader" };
    static readonly string[] Kinds = { "colour", "obstacle", "dropper", "moves", "kind4" };
    static readonly string[] Boosters = { "bomb", "hammer", "saw", "slingshot", "spectrum", "wand" };

    public static void Build()
    {
        B.Transition();
        var ui = B.Obj("Canvas").transform;
        var click = B.Clip("click");

        // Top bar: level, moves or time, goals, coins.
        var coins = B.Coins(ui).GetComponent<ReloadValues>();
        var levelText = Located(B.Text("LevelLabel", ui));
        var movesLabel = Located(B.Text("MovesLabel", ui));
        var movesPanel = Off(B.Obj("MovesPanel", ui));
        var movesLeft = B.Text("MovesLeft", movesPanel.transform);
        var timePanel = Off(B.Obj("TimePanel", ui));
        var timer = B.Add<LevelTimer>("Timer", timePanel.transform);
        timer.gameObject.tag = "LevelTimer";
        var goalsParent = B.Obj("GoalsGrid", ui, typeof(GridLayoutGroup)).transform;

        // Prefabs.
        var tilePrefab = TilePrefab();
        var jewelPrefab = JewelPrefab();
        var textPrefab = Engine.Prefab("TextOnScreen");
        textPrefab.AddComponent<CanvasGroup>();
        textPrefab.AddComponent<Animator>();
        textPrefab.AddComponent<TextOnScreen>().Set("cg", textPrefab.GetComponent<CanvasGroup>()).Set("anim", textPrefab.GetComponent<Animator>());
        Located(B.Text("Message", textPrefab.transform));
        var goalPrefab = Engine.Prefab("Goal");
        goalPrefab.AddComponent<GoalData>().Set("bgImage", goalPrefab.AddComponent<Image>())
            .Set("image", B.Add<Image>("Icon", goalPrefab.transform)).Set("indexText", B.Text("GoalCount", goalPrefab.transform))
            .Set("checkObject", Off(B.Obj("Check", goalPrefab.transform, typeof(Image)))).Set("bgSprites", Named("goalBg", "goalBgBlink"))
            .Set("spritesJewels", B.Sprites("colour", 8)).Set("spritesType", Named(Kinds)).Set("spritesTypeOthers", Named(Obstacles));

        // The board with its tiles and pieces; the vase below it.
        var board = B.Obj("Board");
        var gc = board.AddComponent<GridControllerV2>();
        var mc = board.AddComponent<MatchControllerV2>().Set("GCv2", gc).Set("matchClip", B.Clip("match"));
        board.AddComponent<DragControllerV2>().Set("GCv2", gc);
        var gs = board.AddComponent<GoalSystem>();
        var tiles = B.Obj("Tiles", board.transform).transform;
        var jewels = B.Obj("Jewels", board.transform).transform;
        var vase = Off(B.Obj("Shuffler", ui, typeof(Animator)));
        var shuffler = vase.AddComponent<Shuffler>().Set("animator", vase.GetComponent<Animator>());
        shuffler.shufflerBottomTarget = B.Obj("VaseBottom", vase.transform).transform;
        var textTop = B.Obj("TextTop", ui).transform;
        var textBottom = B.Obj("TextBottom", ui).transform;

        // Boosters: three buttons under one parent, a shared description and a popping title.
        var boardBg = B.Add<Image>("BoardBg", ui);
        var powers = B.Obj("Powers", ui).transform;
        var desc = Located(B.Text("BoosterDesc", ui));
        var title = Located(B.Text("BoosterTitle", ui));
        var titleCg = title.gameObject.AddComponent<CanvasGroup>();
        titleCg.alpha = 0f;
        title.transform.localScale = Vector3.zero;
        title.gameObject.AddComponent<TitleText>().Set("cg", titleCg);
        var icons = B.BoosterSprites();
        var bgs = new PowerObject.BgSprts { idle = B.Sprite("boosterIdle"), idlePlus = B.Sprite("boosterIdlePlus"),
            choosen = B.Sprite("boosterChosen"), choosenPlus = B.Sprite("boosterChosenPlus") };
        for (int i = 0; i < 3; i++)
        {
            var b = B.Button("Power" + i, powers);
            var p = b.gameObject.AddComponent<PowerInGameV2>().Set("sprites", icons).Set("bgSprts", bgs).Set("selectedPowersParent", powers)
                .Set("GCv2", gc).Set("bgImage", b.GetComponent<Image>()).Set("image", B.Add<Image>("Icon", b.transform))
                .Set("powerText", desc).Set("powerTtileText", title).Set("mapBgImage", boardBg).Set("buttonClick", click);
            b.OnClick(p, "Select");
        }

        // The character.
        var person = B.Add<SkeletonAnimation>("Character", ui);

        // Panels over the top bar, boosters and Pause button: tutorial, more moves, win and lose.
        var pauseButton = B.Button("Pause", ui);
        var tutorial = Panel("Tutorial", ui);
        tutorial.AddComponent<TutorialPanel>().Set("cg", tutorial.GetComponent<CanvasGroup>())
            .Set("descText", Located(B.Text("TutorialText", tutorial.transform))).Set("itemImage", B.Add<Image>("TutorialImage", tutorial.transform));
        B.Button("TutorialClose", tutorial.transform).OnClick(tutorial.GetComponent<TutorialPanel>(), "ClosePanel");

        var coinPrefab = Engine.Prefab("Coin");
        coinPrefab.AddComponent<Image>();
        coinPrefab.AddComponent<CoinObject>();
        var panelGoal = Engine.Prefab("PanelGoal");
        panelGoal.AddComponent<GoalDataInPanel>().Set("bgImage", panelGoal.AddComponent<Image>())
            .Set("image", B.Add<Image>("Icon", panelGoal.transform)).Set("pointImage", B.Add<Image>("Point", panelGoal.transform))
            .Set("indexPointBgs", Named("met", "notMet")).Set("bgSprites", Named("goalMet", "goalNotMet"))
            .Set("spritesJewels", B.Sprites("colour", 8)).Set("spritesType", Named(Kinds)).Set("spritesTypeOthers", Named(Obstacles));
        FinalPanel Final(string name)
        {
            var go = Panel(name, ui);
            var fp = go.AddComponent<FinalPanel>().Set("levelText", Located(B.Text(name + "Level", go.transform)))
                .Set("coinsText", B.Text(name + "Coins", go.transform)).Set("coinsToptext", coins).Set("coinPrefab", coinPrefab).Set("coinValue", 5)
                .Set("goals", new FinalPanel.Goals { goalPrefab = panelGoal, goalsParent = B.Obj(name + "Goals", go.transform).transform });
            B.Button(name + "ToMainMenu", go.transform).OnClick(fp, "ToMainMenu");
            return fp;
        }
        var win = Final("Win");
        var lose = Final("Lose");

        var more = Panel("MoreMoves", ui);
        var mm = more.AddComponent<MoreMovesPanel>().Set("coinsText", B.Text("MovesPrice", more.transform)).Set("losePanel", lose.gameObject).Set("GCv2", gc);
        B.Button("BuyMoves", more.transform).OnClick(mm, "BuyMoves");
        B.Button("ClosePanel", more.transform).OnClick(mm, "ClosePanel");
        B.Button("ToMainMenu", more.transform).OnClick(mm, "ToMainMenu");

        // Pause: the button the back key finds by its tag, and its panel.
        var pause = Off(B.Cover(B.Obj("PausePanel", ui, typeof(CanvasGroup))));
        var window = B.Obj("PauseWindow", pause.transform, typeof(CanvasGroup));
        var settings = pause.AddComponent<SettingsPanel>().Set("background", pause.GetComponent<CanvasGroup>())
            .Set("panel", window.GetComponent<CanvasGroup>()).Set("transitionClips", B.Clips("panel", 3));
        settings.smoothTime = 0.33f; // as the menu's settings panel
        var resume = B.Button("Resume", window.transform).OnClick(settings, "Close");
        resume.onClick.AddPersistentListener(timer, "set_Paused", false);
        B.SceneButton("Home", window.transform, "MainMenu");
        pauseButton.gameObject.tag = "PauseButton";
        pauseButton.OnClick(pauseButton.gameObject.AddComponent<OpenPanel>().Set("panel", settings), "Open");
        pauseButton.onClick.AddPersistentListener(timer, "set_Paused", true); // stops the time as the back key does; Resume sets it back

        timer.Set("moveTimeText", B.Text("TimeLabel", timer.transform)).Set("timerText", B.Text("TimeLeft", timer.transform))
            .Set("fill", B.Add<Image>("TimeFill", timer.transform)).Set("gs", gs)
            .Set("colorsForFill", new[] { new Color(0.3f, 0.8f, 0.3f), new Color(1f, 0.8f, 0.2f), new Color(0.9f, 0.2f, 0.2f) });
        gs.Set("goalsParent", goalsParent).Set("goalPrefab", goalPrefab).Set("GCv2", gc).Set("movesText", movesLeft).Set("levelTimer", timer)
            .Set("loseScreen", lose.gameObject).Set("winScreen", win.gameObject).Set("moreMovesScreen", more).Set("finalPanelClips", B.Clips("final", 2));
        gc.Set("MCv2", mc).Set("GS", gs).Set("shuffler", shuffler).Set("movesText", movesLabel.GetComponent<GetLocation>())
            .Set("levelText", levelText.GetComponent<GetLocation>()).Set("movesPanel", movesPanel).Set("timePanel", timePanel).Set("tutorial", tutorial)
            .Set("backgroundTilesParent", tiles).Set("jewelParent", jewels).Set("textOnScreenTopParent", textTop).Set("textOnScreenBottomParent", textBottom)
            .Set("backGroundTilePrefab", tilePrefab).Set("jewelPrefab", jewelPrefab).Set("textOnScreenPrefab", textPrefab).Set("powers", powers)
            .Set("personAnimation", person).Set("animationIdle", Anims("idle", 3)).Set("animationWow", Anims("wow", 2))
            .Set("inGameMusic", B.Clip("inGame")).Set("gameStartSound", B.Clip("gameStart")).Set("comboClips", B.Clips("combo", 4))
            .Set("swapClips", B.Clips("swap", 2)).Set("shuffleClip", B.Clip("shuffle")).Set("spectrumHitClip", B.Clip("spectrumHit"))
            // Move times are per unit (PieceControllerV2.Move): the code's defaults a tile of tileSize 128.
            .Set("fillTime", 0.05f / 128f).Set("shuffleMoveTime", 0.4f / 128f);
        gc.mijTime = 0.05f / 128f;
    }

    static GameObject TilePrefab()
    {
        var tile = Engine.Prefab("Tile");
        var t = tile.transform;
        tile.AddComponent<SpriteRenderer>();
        tile.AddComponent<SpriteMask>();
        var col = tile.AddComponent<BoxCollider2D>();
        col.enabled = false; // on only while the tile holds an obstacle (IsSpecialTile)
        var info = tile.AddComponent<TileInfoV2>().Set("col", col)
            .Set("bg", B.Add<SpriteRenderer>("bg", t)).Set("bg1", B.Sprite("bg1")).Set("bg2", B.Sprite("bg2"))
            .Set("indicator", B.Add<Animator>("indicator", t)).Set("destroyIndicator", B.Add<Animator>("destroyIndicator", t))
            .Set("destroyIndicatorBombHV", B.Add<Animator>("destroyIndicatorBombHV", t))
            .Set("fallPart1", B.Obj("fallPart1", t, typeof(SpriteRenderer), typeof(Animator)))
            .Set("fallPart2", B.Obj("fallPart2", t, typeof(SpriteRenderer), typeof(Animator)))
            .Set("arrow", Off(B.Obj("arrow", t, typeof(SpriteRenderer))));
        foreach (var side in new[] { "LT", "RT", "LB", "RB", "HL", "VL" })
            info.Set(side, Enumerable.Range(0, 4).Select(i => Off(B.Obj(side + i, t, typeof(SpriteRenderer)))).ToArray());
        TileInfoV2.SpecialTile[] Specials(string[] names) => names.Select(n => new TileInfoV2.SpecialTile
        {
            name = n, specialRenderer = Off(B.Obj(n, t, typeof(SpriteRenderer))).GetComponent<SpriteRenderer>(),
            specialFull = B.Sprite(n + "Full"), specialHalf = B.Sprite(n + "Half"), specialeLast = B.Sprite(n + "Last"),
            parts = B.Sprites(n + "_parts", 2), partsEnd = B.Sprites(n + "_partsEnd", 2), clip = B.Clip(n),
        }).ToArray();
        info.Set("tileSpecialObjects", Specials(TileSpecials)).Set("backgroundSpecialObjects", Specials(BackSpecials))
            .Set("foregroundSpecialObjects", Specials(ForeSpecials));
        return tile;
    }

    static GameObject JewelPrefab()
    {
        var jewel = Engine.Prefab("Jewel");
        var bombs = Enumerable.Range(0, 8).Select(i => new PieceControllerV2.JewelTypeSprites
            { bombA = B.Sprite("bombA" + i), bombH = B.Sprite("bombH" + i), bombV = B.Sprite("bombV" + i) }).ToArray();
        jewel.AddComponent<BoxCollider2D>();
        jewel.AddComponent<PieceControllerV2>().Set("sprt", jewel.AddComponent<SpriteRenderer>()).Set("animator", jewel.AddComponent<Animator>())
            .Set("jewelMainSprites", B.Sprites("jewel", 8)).Set("jewelBombSprites", bombs).Set("jewelSpecialSprites", Named("colourBomb", "dropper"))
            .Set("destroyClip", B.Clip("destroy")).Set("createBombClip", B.Clip("createBomb"));
        return jewel;
    }

    /// <summary>An inactive fading panel: its CanvasGroup starts at alpha 0.</summary>
    static GameObject Panel(string name, Transform parent)
    {
        var go = Off(B.Cover(B.Obj(name, parent, typeof(CanvasGroup))));
        go.GetComponent<CanvasGroup>().alpha = 0f;
        return go;
    }

    static GameObject Off(GameObject go)
    {
        go.SetActive(false);
        return go;
    }

    static TMP_Text Located(TMP_Text t)
    {
        t.gameObject.AddComponent<GetLocation>();
        return t;
    }

    static Sprite[] Named(params string[] names) => names.Select(B.Sprite).ToArray();
    static AnimationReferenceAsset[] Anims(string name, int n) => Enumerable.Range(0, n).Select(i => new AnimationReferenceAsset(name + i)).ToArray();

    // ---- the player's board commands ----

    static readonly Dictionary<string, Vector3> Directions = new Dictionary<string, Vector3>
        { ["up"] = new Vector3(0f, 150f, 0f), ["down"] = new Vector3(0f, -150f, 0f), ["left"] = new Vector3(-150f, 0f, 0f), ["right"] = new Vector3(150f, 0f, 0f) };

    /// <summary>The Level's grid when (r, c) is a cell of it, else an error line and null.</summary>
    static GridControllerV2 Grid(int r, int c, TextWriter o)
    {
        var gc = Engine.SceneName == "Level" ? All<GridControllerV2>().FirstOrDefault() : null;
        if (gc == null || gc.piecesGrid == null) o.WriteLine("error: no board");
        else if (r < 0 || c < 0 || r >= gc.piecesGrid.GetLength(0) || c >= gc.piecesGrid.GetLength(1)) o.WriteLine("error: no cell " + r + " " + c);
        else return gc;
        return null;
    }

    /// <summary>Mouse down on the piece at (r, c), then mouse up 150 px away in the direction.</summary>
    public static void Swipe(int r, int c, string dir, TextWriter o)
    {
        var gc = Grid(r, c, o);
        if (gc == null) return;
        if (Directions.TryGetValue(dir, out var move)) Press(gc.piecesGrid[r, c], move, o);
        else o.WriteLine("error: no direction " + dir);
    }

    /// <summary>Taps the tile when its collider is on (it holds an obstacle), else the piece.</summary>
    public static void Tap(int r, int c, TextWriter o)
    {
        var gc = Grid(r, c, o);
        if (gc != null) Press(gc.levelGrid[r, c].GetComponent<BoxCollider2D>().enabled ? gc.levelGrid[r, c] : (Component)gc.piecesGrid[r, c], Vector3.zero, o);
    }

    // The target's OnMouseDown, then the press and the release DragControllerV2 reads in pixels: the
    // stand-in screen is 1080x1920 with the world origin at its centre, a unit a pixel.
    static void Press(Component target, Vector3 move, TextWriter o)
    {
        if (target == null) { o.WriteLine("error: nothing there"); return; }
        var at = new Vector3(Screen.width / 2f + target.transform.position.x, Screen.height / 2f + target.transform.position.y, 0f);
        target.SendMessage("OnMouseDown");
        Input.SetMouse(true, at);
        Engine.Frame();
        Input.SetMouse(false, at + move);
        Engine.Frame();
    }

    /// <summary>The board, a line a row (row 0 at the top): each cell the piece (colour 1-7 with H, V or A
    /// for a line or area bomb, CB colour bomb, D dropper, . none, * hinted) and the tile's obstacles
    /// with their states (+box2); # a hole, +exit a dropper exit. Then goals, moves or time, the pieces still
    /// moving, boosters.</summary>
    public static void Print(TextWriter o)
    {
        var gc = All<GridControllerV2>().FirstOrDefault();
        if (gc == null || gc.piecesGrid == null) return;
        int rows = gc.piecesGrid.GetLength(0), cols = gc.piecesGrid.GetLength(1);
        var cells = new string[rows, cols];
        int width = 1;
        for (int r = 0; r < rows; r++)
            for (int c = 0; c < cols; c++)
                width = System.Math.Max(width, (cells[r, c] = Cell(gc, r, c)).Length);
        o.WriteLine("board (row 0 at the top):");
        for (int r = 0; r < rows; r++)
            o.WriteLine(r.ToString().PadLeft(3) + ": " + string.Join(" ", Enumerable.Range(0, cols).Select(c => cells[r, c].PadRight(width))).TrimEnd());
        var goals = gc.GS.goalsParent.Cast<Transform>().Select(t => t.GetComponent<GoalData>()).Where(g => g != null)
            .Select(g => GoalName(g.Type) + " " + (g.Index > 0 ? g.Index.ToString() : "done"));
        o.WriteLine("goals: " + string.Join(", ", goals));
        var sd = GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>();
        o.WriteLine(sd.playingTimeAttack ? "time left: " + gc.GS.Moves + " s" : "moves left: " + gc.GS.Moves);
        if (gc.GetNumberOfMovingJewels() > 0) o.WriteLine("moving: " + gc.GetNumberOfMovingJewels() + " pieces"); // still on their way to the cells shown
        var boosters = ((Transform)B.Get(gc, "powers")).Cast<Transform>().Where(t => t.gameObject.activeInHierarchy).Select(t => t.GetComponent<PowerInGameV2>())
            .Select(p => p.name + " " + Boosters[p.type] + " x" + p.index + (gc.selectedPower == p ? " selected" : "") + ((bool)B.Get(p, "used") ? " used" : ""));
        if (boosters.Any()) o.WriteLine("boosters: " + string.Join(", ", boosters));
        var vase = (Shuffler)B.Get(gc, "shuffler");
        if (vase.gameObject.activeInHierarchy) o.WriteLine("vase: " + vase.state.ToString().ToLowerInvariant());
        foreach (var fp in All<FinalPanel>().Where(f => Player.Visible(f.gameObject)))
        {
            var parent = ((FinalPanel.Goals)B.Get(fp, "goals")).goalsParent;
            var shown = parent.Cast<Transform>().Select(t => t.GetComponent<GoalDataInPanel>()).Where(g => g != null && g.gameObject.activeInHierarchy)
                .Select(g => ((Image)B.Get(g, "image")).sprite.name + " " + (((Image)B.Get(g, "pointImage")).sprite.name == "met" ? "met" : "not met"));
            if (shown.Any()) o.WriteLine(fp.name + " goals: " + string.Join(", ", shown));
        }
    }

    static string Cell(GridControllerV2 gc, int r, int c)
    {
        var p = gc.piecesGrid[r, c];
        string s = p == null ? (gc.levelData.playableTiles[r, c] == 0 ? "#" : ".")
            : p.type == PieceControllerV2.Type.ColorBomb ? "CB"
            : p.type == PieceControllerV2.Type.Dropper ? "D"
            : (int)p.color + (p.IsJewelABomb() ? "AHV".Substring((int)p.type - 1, 1) : "");
        if (p != null && ((Animator)B.Get(p, "animator")).GetCurrentAnimatorStateInfo(0).IsName("ShowJewel")) s += "*";
        var tile = gc.levelGrid[r, c];
        foreach (var layer in new[] { "tileSpecialObjects", "backgroundSpecialObjects", "foregroundSpecialObjects" })
            foreach (var sp in (TileInfoV2.SpecialTile[])B.Get(tile, layer))
                if (sp.IsSpecial) s += "+" + sp.name.ToLowerInvariant() + (sp.name == "Pot" || sp.name == "Carpet" ? "" : sp.State.ToString());
        if (tile.IsTheLowestTile) s += "+exit";
        return s;
    }

    static IEnumerable<T> All<T>() where T : Component => Engine.Objects.Select(g => g.GetComponent<T>()).Where(x => x != null);

    static string GoalName(int[] type) => type[0] == 0 ? "colour" + type[1] : type[0] == 1 || type[0] == 5 ? Obstacles[type[1]] : Kinds[type[0]];
}
