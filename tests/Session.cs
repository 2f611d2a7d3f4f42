// Runs the player as a person would: a fresh save folder, the given seed, commands typed one a line.
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class Session
{
    public readonly string SaveFolder;

    /// <summary>Starts the game with an empty save folder (or the given one).</summary>
    public Session(int seed = 1, string saveFolder = null)
    {
        SaveFolder = saveFolder ?? Path.Combine(Path.GetTempPath(), "match3-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(SaveFolder);
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", SaveFolder);
        Player.Start(seed);
    }

    /// <summary>Runs the commands and returns what they printed.</summary>
    public string Do(params string[] commands)
    {
        var o = new StringWriter();
        foreach (var c in commands) Player.Execute(c, o);
        return o.ToString();
    }

    public string Screen() => Do("screen");

    /// <summary>The first live object's component of that type.</summary>
    public T Find<T>() where T : Component
    {
        foreach (var g in Engine.Objects)
        {
            var c = g.GetComponent<T>();
            if (c != null) return c;
        }
        return null;
    }
}
