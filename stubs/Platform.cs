// Stand-in for Unity's platform services (Application, Screen, QualitySettings, Input, Debug):
// a fixed 1080x1920 screen, input set by the player, logs to stdout. Not Unity's code; written
// from the game's calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public enum SystemLanguage { English, French, German, Italian, Portuguese, Russian, Spanish, Ukrainian, Unknown }

    public static class Application
    {
        // The save folder: $GAME_DATA_PATH if set, else ~/.match3-game; created when asked for.
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".match3-game");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static SystemLanguage systemLanguage
        {
            get
            {
                // Only eight languages are recognised, from the current UI culture; any other,
                // such as Japanese, gives Unknown here, where Unity reports it by its own
                // SystemLanguage value.
                switch (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
                {
                    case "en": return SystemLanguage.English;
                    case "fr": return SystemLanguage.French;
                    case "de": return SystemLanguage.German;
                    case "it": return SystemLanguage.Italian;
                    case "pt": return SystemLanguage.Portuguese;
                    case "ru": return SystemLanguage.Russian;
                    case "es": return SystemLanguage.Spanish;
                    case "uk": return SystemLanguage.Ukrainian;
                    default: return SystemLanguage.Unknown;
                }
            }
        }

        public static int targetFrameRate { get; set; } = -1;
    }

    public static class Screen
    {
        public static int width => 1080;
        public static int height => 1920;
        public static Rect safeArea => new Rect(0f, 0f, width, height);
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }

    public enum KeyCode { None = 0, Escape = 27 }

    public struct Touch
    {
        public Vector2 position;
    }

    // Input as the player sets it; "down" and "up" hold only for the frame of the change.
    public static class Input
    {
        static bool mouseHeld, mouseDown, mouseUp;
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; private set; }
        /// <summary>
        /// Always 0 in this stub, so no touch code ever runs; Unity counts the fingers on a touch
        /// screen.
        /// </summary>
        public static int touchCount => 0;

        /// <summary>
        /// Only button 0 ever reports a press or release here, while Unity also reports buttons 1
        /// and 2.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && mouseDown;
        public static bool GetMouseButtonUp(int button) => button == 0 && mouseUp;
        public static bool GetKey(KeyCode key) => held.Contains(key);

        // The stand-in's own setters, for the player.
        public static void SetMouse(bool pressed, Vector3 position)
        {
            mousePosition = position;
            if (pressed && !mouseHeld) mouseDown = true;
            if (!pressed && mouseHeld) mouseUp = true;
            mouseHeld = pressed;
        }

        public static void SetKey(KeyCode key, bool isHeld)
        {
            if (isHeld) held.Add(key);
            else held.Remove(key);
        }

        internal static void EndFrame()
        {
            mouseDown = mouseUp = false;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(Text(message));
        public static void LogError(object message) => Console.WriteLine("Error: " + Text(message));
        static string Text(object message) => message == null ? "Null" : message.ToString();
    }
}
