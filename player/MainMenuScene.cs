// The MainMenu scene: the persistent root (Data), the loading screen, the map of levels with its
// river and bridge, the level panel with the power picker, the rank bar, the settings menu, the
// offers and the scene buttons, each wired as the scene wires it.
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class MainMenuScene
{
    static readonly string[] Boosters = { "Bomb", "Hammer", "Saw", "Slingshot", "Spectrum", "Wand" };

    public static void Build()
    {
        DataRoot();
        var canvas = B.Obj("MainMenu").transform;
        var top = B.Obj("TopBar", canvas, typeof(SafeArea)).transform;
        B.Coins(top);
        RankBar(top);
        var spawner = Map(canvas);
        Offers(canvas);
        Menu(canvas);
        spawner.Set("levelPanel", LevelPanel(canvas));
        Loading(canvas);
        B.Transition(canvas);
    }

    /// <summary>The persistent root tagged Data with the values the scene holds; DontDestroy drops a second copy.</summary>
    public static GameObject DataRoot()
    {
        var root = B.Obj("Data");
        root.tag = "Data";
        var full = new SaveData.Audio { volume = 1f, lastVolume = 1f };
        root.AddComponent<SaveData>()
            .Set("coins", new SaveData.Coins().Set("value", 100))
            .Set("nextBridgeToUnlock", 21)
            .Set("avgCoins", new[] { 31f, 32f, 33f })
            .Set("tierSystem", new SaveData.TierSystem { startValueRequiredXp = 100, multiplier = 1.5f, currentLevel = 1 })
            .Set("sound", full).Set("music", full)
            .Set("powers", Boosters.Select((n, i) => new SaveData.Power { name = n, type = i, index = 3, pos = -1 }).ToArray())
            // A tutorial on the level where each thing first comes in data/levels.json.
            .Set("tutorials", new[] { "Match", "Special", "Slime", "Box", "Dropper", "Boosters", "Cage", "Cake", "Carpet", "Stone", "Pot", "Spreader" }
                .Select((k, i) => new SaveData.Tutorial { level = i + 1, key = "Tutorial" + k + "Key", sprite = B.Sprite("tutorial" + k) }).ToArray());
        root.AddComponent<LevelDataJson>().Set("levelDataAsset", B.Data("levels.json"));
        root.AddComponent<DontDestroy>();
        var music = Source("Music", root.transform);
        music.loop = true;
        music.gameObject.AddComponent<Audio>().Set("audioSource", music);
        Source("Sounds", root.transform);
        B.Add<Location>("Localisation", root.transform).Set("locales", B.Data("locales.json")).gameObject.tag = "Localisation";
        return root;
    }

    /// <summary>The rank bar (tag Level): rank numbers, XP, the house built in stages, the prize paid in coins.</summary>
    public static Level RankBar(Transform parent)
    {
        var go = B.Obj("Rank", parent);
        go.tag = "Level";
        var prize = B.Button("Prize", go.transform);
        var coin = Engine.Prefab("Coin");
        coin.AddComponent<Image>();
        coin.AddComponent<CoinObject>();
        var level = go.AddComponent<Level>()
            .Set("levelText", new[] { B.Text("RankNow", go.transform), B.Text("RankNext", go.transform) })
            .Set("xpText", B.Text("XP", go.transform))
            .Set("xpImage", Img("XPFill", go.transform))
            .Set("coinsText", B.Text("PrizeCoins", prize.transform))
            .Set("coinsButton", prize)
            .Set("coinPrefab", coin)
            .Set("coinValue", 5)
            .Set("house", Img("House", go.transform))
            .Set("houses", new[] { "cottage", "manor" }.Select(h => new Level.Houses { houseParts = B.Sprites(h, 5) }).ToArray());
        prize.OnClick(level, "NewLevel");
        return level;
    }

    /// <summary>The player's `scroll up|down`: drag the map to its top or bottom, let go, then the edge trigger.</summary>
    public static void Scroll(string dir, TextWriter o)
    {
        var spawner = GameObject.FindGameObjectWithTag("MapSystem")?.GetComponent<MapSpawner>();
        if (spawner == null || (dir != "up" && dir != "down")) { o.WriteLine("error: " + (spawner == null ? "no map to scroll" : "scroll up or down")); return; }
        var view = (ScrollRect)B.Get(spawner, "scrollRect");
        var drag = view.GetComponent<OnDragEvent>();
        drag.OnBeginDrag(new PointerEventData());
        view.verticalNormalizedPosition = 0.5f;
        view.verticalNormalizedPosition = dir == "up" ? 1f : 0f;
        drag.OnEndDrag(new PointerEventData());
        spawner.gameObject.SendMessage("OnTriggerStay2D", GameObject.Find("MapEdge").GetComponent<BoxCollider2D>());
        Engine.Frame();
    }

    // Six tiles on screen, top first: the river, then five tiles of four levels (20 levels a screen,
    // which the spawner's numbering counts on), prefabs cycling 3, 1, 2 upward.
    static MapSpawner Map(Transform canvas)
    {
        var view = B.Obj("Map", canvas);
        var scroll = view.AddComponent<ScrollRect>();
        scroll.verticalNormalizedPosition = 0f; // opens at the bottom, level 1
        var content = B.Obj("MapContent", view.transform, typeof(RectTransform), typeof(VerticalLayoutGroup));
        scroll.content = (RectTransform)content.transform;
        scroll.content.sizeDelta = new Vector2(1080f, 6 * 1030f);
        var touch = content.AddComponent<TouchDetector>().Set("sr", scroll);
        var prefabs = new[] { Tile("Map1"), Tile("Map2"), Tile("Map3"), River() };
        var tiles = new[] { 3, 1, 0, 2, 1, 0 }.Select(i =>
        {
            var tile = Object.Instantiate(prefabs[i], content.transform);
            tile.name = prefabs[i].name;
            return tile.GetComponent<MapInfo>();
        }).ToList();
        var system = B.Obj("MapSystem", view.transform, typeof(BoxCollider2D));
        system.tag = "MapSystem";
        var spawner = system.AddComponent<MapSpawner>().Set("scrollRect", scroll);
        spawner.mapsOnScreen = tiles;
        spawner.mapPrefabs = prefabs;
        spawner.mapParent = content.transform;
        B.Obj("MapEdge", view.transform, typeof(BoxCollider2D));
        scroll.onValueChanged.AddPersistentListener(spawner, "GetScrollVector");
        scroll.onValueChanged.AddPersistentListener(touch, "Print");
        var drag = view.AddComponent<OnDragEvent>();
        foreach (var (id, method) in new[] { (EventTriggerType.BeginDrag, "BeginDrag"), (EventTriggerType.EndDrag, "EndDrag") })
        {
            var entry = new EventTrigger.Entry { eventID = id };
            entry.callback.AddPersistentListener(spawner, method);
            drag.triggers.Add(entry);
        }
        B.Button("AddCoins", canvas).OnClick(spawner, "AddCoins");
        B.Button("UnlockLevels", canvas).OnClick(spawner, "UnlockLevels");
        return spawner;
    }

    static GameObject Tile(string name)
    {
        var root = Engine.Prefab(name);
        var map = root.AddComponent<MapInfo>().Set("buttonClick", B.Clip("click"));
        map.choosenLevelsprt = B.Sprite("levelChosen"); map.choosenLevelGlow = B.Sprite("levelChosenGlow");
        map.unlockedLevel = B.Sprite("levelOpen"); map.unlockedLevelGlow = B.Sprite("levelOpenGlow");
        map.sBossLevel = B.Sprite("levelSmallBoss"); map.sBossLevelGlow = B.Sprite("levelSmallBossGlow");
        map.bBossLevel = B.Sprite("levelBigBoss"); map.bBossLevelGlow = B.Sprite("levelBigBossGlow");
        map.levelsInMap = Enumerable.Range(0, 4).Select(i =>
        {
            var b = B.Button("LevelButton", root.transform);
            b.GetComponent<Image>().sprite = B.Sprite("levelLocked");
            b.OnClick(map, "GetLevelNumber", b);
            object level = new MapInfo.Level { levelBtn = b, buttonImage = b.GetComponent<Image>(), glowImage = Img("Glow", b.transform) };
            return (MapInfo.Level)level.Set("levelNumText", B.Text("Level", b.transform)).Set("refToInst", map);
        }).ToArray();
        return root;
    }

    static GameObject River()
    {
        var root = Engine.Prefab("MapRiver");
        root.AddComponent<MapInfo>().isRiver = true;
        var bridge = B.Obj("Bridge", root.transform, typeof(Image), typeof(Animator)).GetComponent<Animator>();
        var button = B.Button("BridgeButton", root.transform);
        // The rank sign sits beside the button, not as its label, so `press 2` finds level 2.
        var river = root.AddComponent<RiverLogic>()
            .Set("bridgeAnimator", bridge).Set("button", button)
            .Set("buttonText", B.Text("BridgeRank", root.transform))
            .Set("buttonSprites", B.Sprites("bridgeSign", 2));
        button.OnClick(river, "UnlockBridge");
        return root;
    }

    // The level panel: title, goals, Play, Close; the power picker (three slots to fill, six owned
    // boosters, its close and info buttons) and the boosters' info panel.
    static LevelPanel LevelPanel(Transform canvas)
    {
        var go = B.Obj("LevelPanel", canvas);
        var shade = Group("LevelShade", go.transform, 0f);
        B.Cover(shade.gameObject);
        var window = Group("LevelWindow", go.transform, 1f);
        var content = Group("LevelContent", window.transform, 1f);
        var title = B.Text("LevelTitle", content.transform);
        title.gameObject.AddComponent<GetLocation>();
        Loc("GoalsTitle", content.transform, "GoalsKey");
        var goals = B.Obj("Goals", content.transform).transform;
        var play = B.Button("Play", content.transform);
        Loc("PlayText", play.transform, "PlayKey");
        var close = B.Button("LevelClose", content.transform);
        Loc("LevelCloseText", close.transform, "CloseKey");

        var picker = B.Obj("PowerPicker", window.transform);
        var bg = Group("PowersShade", picker.transform, 0f);
        B.Cover(bg.gameObject);
        var exit = Group("PowersClose", picker.transform, 0f);
        var info = Group("PowersInfo", picker.transform, 0f);
        var owned = Group("OwnedPowers", picker.transform, 0f);
        var slots = B.Obj("SelectedPowers", picker.transform).transform;
        Loc("BoostersTitle", slots.parent, "BoostersKey");
        var powerPanel = picker.AddComponent<PowerPanel>()
            .Set("selectedPowersParent", slots).Set("panel", slots)
            .Set("levelPanel", content).Set("bg", bg).Set("exitButton", exit).Set("infoButton", info).Set("powers", owned)
            .Set("transitionClips", B.Clips("panel", 3));
        for (int i = 0; i < 3; i++)
            Power("Slot" + (i + 1), slots, -1, false, slots, owned.transform).GetComponent<Button>().OnClick(powerPanel, "OpenPanel");
        for (int i = 0; i < Boosters.Length; i++) Power(Boosters[i], owned.transform, i, true, slots, owned.transform);
        exit.gameObject.AddComponent<Image>();
        exit.gameObject.AddComponent<Button>().OnClick(powerPanel, "ClosePanel");
        info.gameObject.AddComponent<Image>();
        var infoButton = info.gameObject.AddComponent<Button>();
        foreach (var g in new Component[] { bg, exit, info, owned }) g.gameObject.SetActive(false);

        var goal = Engine.Prefab("Goal");
        var check = B.Obj("Check", goal.transform, typeof(Image));
        check.SetActive(false);
        goal.AddComponent<GoalData>()
            .Set("image", Img("GoalIcon", goal.transform)).Set("indexText", B.Text("GoalCount", goal.transform))
            .Set("spritesJewels", B.Sprites("jewel", 8)).Set("spritesType", B.Sprites("goalType", 5)).Set("spritesTypeOthers", B.Sprites("obstacle", 10))
            .Set("checkObject", check).Set("bgImage", goal.AddComponent<Image>()).Set("bgSprites", B.Sprites("goalBg", 2));

        var panel = go.AddComponent<LevelPanel>()
            .Set("background", shade).Set("panel", window).Set("transitionClips", B.Clips("panel", 3))
            .Set("levelText", title).Set("goalPrefab", goal).Set("goalsParent", goals).Set("powersPanel", slots)
            .Set("powersInfoPanel", InfoPanel(canvas)).Set("buttonClick", B.Clip("click"));
        panel.smoothTime = 0.33f;
        play.OnClick(panel, "SavePowers").OnClick(panel, "Play");
        close.OnClick(panel, "Close");
        infoButton.OnClick(panel, "OpenInfo");
        go.SetActive(false);
        return panel;
    }

    static PowerObject Power(string name, Transform parent, int type, bool owned, Transform slots, Transform ownedParent)
    {
        var b = B.Button(name, parent);
        var icon = Img(name + "Icon", b.transform);
        var badge = Img(name + "Badge", b.transform);
        var power = b.gameObject.AddComponent<PowerObject>()
            .Set("sprites", B.BoosterSprites())
            .Set("bgSprts", new PowerObject.BgSprts { idle = B.Sprite("powerIdle"), idlePlus = B.Sprite("powerIdlePlus"), choosen = B.Sprite("powerChosen"), choosenPlus = B.Sprite("powerChosenPlus") })
            .Set("selectedPowersParent", slots).Set("canBeChoosenPowersParent", ownedParent)
            .Set("bgImage", b.GetComponent<Image>()).Set("image", icon)
            .Set("indexSprts", B.Sprites("powerBadge", 2)).Set("indexImage", badge)
            .Set("indexText", B.Text(name + "Count", badge.transform))
            .Set("buttonClick", B.Clip("click")).Set("canBeChoose", owned);
        power.type = type;
        b.OnClick(power, "ToggleSelect");
        return power;
    }

    static InfoPanel InfoPanel(Transform canvas)
    {
        var go = B.Obj("BoostersInfo", canvas);
        var shade = Group("BoostersInfoShade", go.transform, 0f);
        B.Cover(shade.gameObject);
        var window = Group("BoostersInfoWindow", go.transform, 0f);
        foreach (var n in Boosters.Select(n => n == "Slingshot" ? "Sling" : n))
        {
            Loc(n + "Title", window.transform, "Boost" + n + "TitleKey");
            Loc(n + "Desc", window.transform, "Boost" + n + "DescKey");
        }
        var info = go.AddComponent<InfoPanel>().Set("background", shade).Set("panel", window).Set("transitionClips", B.Clips("panel", 3));
        info.smoothTime = 0.33f;
        var close = B.Button("BoostersInfoClose", window.transform).OnClick(info, "Close");
        Loc("BoostersInfoCloseText", close.transform, "CloseKey");
        go.SetActive(false);
        return info;
    }

    // The timed offers (shown while SaveData has them unlocked), the scene buttons with their markers.
    static void Offers(Transform canvas)
    {
        var offers = B.Obj("Offers", canvas).transform;
        Offer<TimerShop>("ShopOffer", offers, "ShopKey", 0);
        Offer<TimerChest>("ChestOffer", offers, "TreasuresKey", 1);
        var attack = B.Button("TimeAttack", offers);
        Loc("TimeAttackText", attack.transform, "TimeAttackKey");
        var timer = attack.gameObject.AddComponent<TimerTimeAttack>()
            .Set("isButton", true).Set("text", B.Text("TimeAttackTime", attack.transform)).Set("buttonClick", B.Clip("click"));
        attack.OnClick(timer, "OpenTimeAttack");
        var missions = B.SceneButton("Missions", offers, "Missions");
        Loc("MissionsText", missions.transform, "MissionsKey");
        missions.gameObject.AddComponent<MissionPoint>().Set("point", B.Text("MissionDot", missions.transform, "!").gameObject.AddComponent<Animator>());
        var wheel = B.SceneButton("Wheel", offers, "Wheel");
        Loc("WheelText", wheel.transform, "WheelKey");
        wheel.gameObject.AddComponent<WheelPoint>().Set("point", B.Text("WheelDot", wheel.transform, "!").gameObject.AddComponent<Animator>());
    }

    static void Offer<T>(string name, Transform parent, string label, int shopType) where T : Timer
    {
        var b = B.Button(name, parent);
        Loc(name + "Text", b.transform, label);
        var open = b.gameObject.AddComponent<OpenScene>().Set("buttonClick", B.Clip("click"));
        b.gameObject.AddComponent<T>().Set("isButton", true).Set("text", B.Text(name + "Time", b.transform)).Set("os", open);
        b.OnClick(open, "ChangeShopType", shopType).OnClick(open, "OpenSceneByName", "Shop");
    }

    // The menu button rolls up two buttons: Audio, whose own roll shows the music and sound mutes,
    // and Settings, which opens the settings panel (volumes, languages).
    static void Menu(Transform canvas)
    {
        var bar = B.Obj("BottomBar", canvas).transform;
        var holder = B.Obj("MenuHolder", bar);
        var shade = Group("MenuShade", holder.transform, 0f);
        shade.gameObject.SetActive(false);
        var menu = B.Button("Menu", bar);
        var audio = B.Button("Audio", bar);
        var musicMute = B.Button("MusicMute", audio.transform);
        Loc("MusicMuteText", musicMute.transform, "MusicKey");
        var soundMute = B.Button("SoundMute", audio.transform);
        Loc("SoundMuteText", soundMute.transform, "SoundKey");
        var open = B.Button("Settings", bar);
        Loc("SettingsText", open.transform, "SettingsKey");

        var roll = menu.gameObject.AddComponent<RollingButtons>().Set("background", shade).Set("buttons", new[] { audio.gameObject, open.gameObject }).Set("smoothTime", 0.25f);
        menu.onClick.AddPersistentListener(holder, "SetActive", true);
        menu.onClick.AddPersistentListener(roll, "ToggleRoll", false);
        var audioRoll = audio.gameObject.AddComponent<RollingButtons>().Set("buttons", new[] { musicMute.gameObject, soundMute.gameObject }).Set("smoothTime", 0.25f);
        audio.onClick.AddPersistentListener(audioRoll, "ToggleRoll", true);

        var go = B.Obj("SettingsPanel", canvas);
        var background = Group("SettingsShade", go.transform, 1f);
        B.Cover(background.gameObject, true); // left active at alpha 0 after its Start, which applies the saved language
        var window = Group("SettingsWindow", go.transform, 1f);
        var title = Loc("SettingsTitle", window.transform, "SettingsKey", false);
        Loc("MusicLabel", window.transform, "MusicKey");
        var musicSlider = B.Slider("MusicSlider", window.transform);
        Loc("SoundLabel", window.transform, "SoundKey");
        var soundSlider = B.Slider("SoundSlider", window.transform);
        var language = Loc("LanguageLabel", window.transform, "LanguageKey", false);
        var prev = B.Button("PrevLang", window.transform);
        var flag = Img("Flag", window.transform);
        var next = B.Button("NextLang", window.transform);
        var close = B.Button("SettingsClose", window.transform);
        Loc("SettingsCloseText", close.transform, "CloseKey");
        var settings = go.AddComponent<SettingsPanel>()
            .Set("background", background).Set("panel", window).Set("transitionClips", B.Clips("panel", 3))
            .Set("soundSlider", soundSlider).Set("musicSlider", musicSlider)
            .Set("soundOn", B.Sprite("soundOn")).Set("soundOff", B.Sprite("soundOff")).Set("musicOn", B.Sprite("musicOn")).Set("musicOff", B.Sprite("musicOff"))
            .Set("soundImage", soundMute.GetComponent<Image>()).Set("musicImage", musicMute.GetComponent<Image>())
            .Set("lang", new SettingsPanel.Language { langImage = B.Sprites("flag", 7) }).Set("langImage", flag)
            .Set("gl", title.GetComponent<GetLocation>()).Set("gl2", language.GetComponent<GetLocation>());
        settings.smoothTime = 0.33f;
        musicSlider.onValueChanged.AddPersistentListener(settings, "OnMusicSchange");
        soundSlider.onValueChanged.AddPersistentListener(settings, "OnSoundSchange");
        musicMute.OnClick(settings, "ToggleMusic");
        soundMute.OnClick(settings, "ToggleSound");
        prev.OnClick(settings, "PrevLang");
        next.OnClick(settings, "NextLang");
        close.OnClick(settings, "Close");
        open.OnClick(open.gameObject.AddComponent<OpenPanel>().Set("panel", settings), "Open");
        foreach (var b in new[] { audio, open, musicMute, soundMute }) b.gameObject.SetActive(false);
    }

    static void Loading(Transform canvas)
    {
        var go = B.Cover(B.Obj("Loading", canvas, typeof(CanvasGroup)));
        Loc("LoadingText", go.transform, "LoadingKey");
        go.AddComponent<Loading>()
            .Set("cg", go.GetComponent<CanvasGroup>()).Set("percentageText", B.Text("Percent", go.transform))
            .Set("slider", B.Slider("LoadingBar", go.transform, 0f))
            .Set("menuMusic", B.Clip("menuMusic")).Set("transitionClip", B.Clip("transition"));
    }

    static AudioSource Source(string name, Transform parent)
    {
        var source = B.Add<AudioSource>(name, parent);
        source.gameObject.tag = name;
        source.volume = 0.5f;
        return source;
    }

    static Image Img(string name, Transform parent) => B.Add<Image>(name, parent);

    static CanvasGroup Group(string name, Transform parent, float alpha)
    {
        var g = B.Add<CanvasGroup>(name, parent);
        g.alpha = alpha;
        return g;
    }

    /// <summary>A translated text (GetLocation with its id), tagged TextToChange so a language change reloads it.</summary>
    static TMP_Text Loc(string name, Transform parent, string id, bool retag = true)
    {
        var t = B.Text(name, parent);
        t.gameObject.AddComponent<GetLocation>().Set("id", id);
        if (retag) t.gameObject.tag = "TextToChange";
        return t;
    }
}
