// The start: does the Unity player's part. It registers a builder for each scene, loads MainMenu,
// runs the frames and turns typed commands into a person's taps and swipes (see README).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Player
{
    /// <summary>Forgets any earlier run, registers the scenes and loads MainMenu.</summary>
    public static void Start(int? seed = null)
    {
        Engine.Reset();
        if (seed.HasValue) UnityEngine.Random.InitState(seed.Value);
        Engine.RegisterScene("MainMenu", MainMenuScene.Build);
        Engine.RegisterScene("Level", LevelScene.Build);
        Engine.RegisterScene("Missions", MissionsScene.Build);
        Engine.RegisterScene("Shop", ShopScene.Build);
        Engine.RegisterScene("Wheel", WheelScene.Build);
        Engine.LoadScene("MainMenu");
        Engine.Frame();
    }

    public static void Main(string[] args)
    {
        int? seed = null;
        int i = Array.IndexOf(args, "--seed");
        if (i >= 0 && i + 1 < args.Length) seed = int.Parse(args[i + 1], CultureInfo.InvariantCulture);
        Start(seed);
        string line;
        while ((line = Console.ReadLine()) != null)
            if (!Execute(line, Console.Out)) return;
        Quit();
    }

    public static void Quit() => Engine.Broadcast("OnApplicationQuit");

    /// <summary>Runs one command line; false after quit.</summary>
    public static bool Execute(string line, TextWriter o)
    {
        string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0) return true;
        try
        {
            switch (w[0])
            {
                case "wait": Engine.Run(float.Parse(w[1], CultureInfo.InvariantCulture)); break;
                case "press": Press(string.Join(" ", w.Skip(1)), o); break;
                case "slide": Slide(w[1], float.Parse(w[2], CultureInfo.InvariantCulture), o); break;
                case "swipe": LevelScene.Swipe(int.Parse(w[1]), int.Parse(w[2]), w[3], o); break;
                case "tap": LevelScene.Tap(int.Parse(w[1]), int.Parse(w[2]), o); break;
                case "scroll": MainMenuScene.Scroll(w[1], o); break;
                case "back":
                    Input.SetKey(KeyCode.Escape, true);
                    Engine.Frame();
                    Input.SetKey(KeyCode.Escape, false);
                    break;
                case "screen": Screen(o); break;
                case "quit": Quit(); return false;
                default: o.WriteLine("error: unknown command " + w[0]); break;
            }
        }
        catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException)
        {
            o.WriteLine("error: bad arguments for " + w[0]);
        }
        catch (Exception e)
        {
            Engine.Errors.Add(e.ToString());
            o.WriteLine("error: " + e.GetType().Name + ": " + e.Message);
        }
        return true;
    }

    /// <summary>Active in hierarchy with no CanvasGroup above it at alpha 0.</summary>
    public static bool Visible(GameObject go)
    {
        if (!go.activeInHierarchy) return false;
        for (Transform t = go.transform; t != null; t = t.parent)
        {
            var cg = t.GetComponent<CanvasGroup>();
            if (cg != null && cg.alpha <= 0f) return false;
        }
        return true;
    }

    /// <summary>A button a person can tap: visible, enabled, interactable, under no CanvasGroup that blocks it,
    /// not behind the scene's fader and drawn over every full-screen panel that is up.</summary>
    public static bool Pressable(Button b)
    {
        if (b == null || !b.isActiveAndEnabled || !b.interactable || !Visible(b.gameObject)) return false;
        // The scene's fader covers the screen and takes the taps while it blocks raycasts.
        var fader = GameObject.FindGameObjectWithTag("Transition")?.GetComponent<CanvasGroup>();
        if (fader != null && fader.blocksRaycasts) return false;
        if (!Raycast(b.gameObject, true)) return false;
        // Drawn in hierarchy order: a panel that comes later covers the button.
        var drawn = Drawn().ToList();
        return drawn.FindLastIndex(Covers) < drawn.IndexOf(b.gameObject);
    }

    static bool Raycast(GameObject g, bool interactable)
    {
        for (Transform t = g.transform; t != null; t = t.parent)
        {
            var cg = t.GetComponent<CanvasGroup>();
            if (cg != null && (interactable && !cg.interactable || !cg.blocksRaycasts)) return false;
        }
        return true;
    }

    // A full-screen panel takes the taps while it is active, whatever its alpha, as its image does on a device.
    static bool Covers(GameObject g)
    {
        var panel = g.GetComponent<FullScreen>();
        return panel != null && (panel.whileDrawn ? Visible(g) : g.activeInHierarchy) && Raycast(g, false);
    }

    static IEnumerable<GameObject> Drawn() => Engine.Objects.Where(g => g.transform.parent == null).SelectMany(Tree);
    static IEnumerable<GameObject> Shown() => Drawn().Where(Visible);
    static IEnumerable<GameObject> Tree(GameObject g) => new[] { g }.Concat(g.transform.Cast<Transform>().SelectMany(t => Tree(t.gameObject)));

    static void Press(string name, TextWriter o)
    {
        var buttons = Shown().Select(g => g.GetComponent<Button>()).Where(Pressable).ToList();
        var b = buttons.FirstOrDefault(x => x.name == name)
             ?? buttons.FirstOrDefault(x => x.GetComponentsInChildren<TMP_Text>().Any(t => t.text == name));
        if (b == null) { o.WriteLine("error: no button " + name); return; }
        b.Press();
        Engine.Frame();
    }

    static void Slide(string name, float value, TextWriter o)
    {
        var s = Shown().Select(g => g.GetComponent<Slider>()).FirstOrDefault(x => x != null && x.name == name && x.interactable);
        if (s == null) { o.WriteLine("error: no slider " + name); return; }
        s.value = value;
        Engine.Frame();
    }

    static void Screen(TextWriter o)
    {
        o.WriteLine("scene: " + Engine.SceneName);
        foreach (var g in Shown())
        {
            var t = g.GetComponent<TMP_Text>();
            if (t != null && t.enabled && t.text != "") o.WriteLine(g.name + ": " + t.text);
            var b = g.GetComponent<Button>();
            if (Pressable(b)) o.WriteLine("[" + g.name + "]");
            var s = g.GetComponent<Slider>();
            if (s != null) o.WriteLine(g.name + " = " + s.value.ToString("0.00", CultureInfo.InvariantCulture));
        }
        var music = GameObject.FindGameObjectWithTag("Data")?.transform.Find("Music")?.GetComponent<AudioSource>();
        if (music != null && music.isPlaying && music.clip != null) o.WriteLine("music: " + music.clip.name);
        if (Engine.SceneName == "Level") LevelScene.Print(o);
    }
}

/// <summary>Marks a scene's full-screen panel (its image covers the screen): see Player.Pressable.
/// whileDrawn: one that stays active at alpha 0 when closed covers only while drawn.</summary>
public class FullScreen : MonoBehaviour
{
    public bool whileDrawn;
}
