// Part of the plain Unity engine stand-in for this project's host: Time, Input, Screen,
// Application, SystemInfo, Debug and their enums, all fed by EngineHost.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        static double timeValue;
        public static float timeScale { get; set; } = 1f;
        public static float deltaTime { get; private set; }
        public static float time { get { return (float)timeValue; } }
        public static int frameCount { get; private set; }

        internal static void Advance(float frame)
        {
            frameCount++;
            deltaTime = frame * timeScale;
            timeValue += deltaTime;
        }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
    }

    // The desktop player: a mouse and keys, no touches.
    public static class Input
    {
        static bool down, up;
        internal static void BeginFrame(bool mouseDown, bool mouseUp) { down = mouseDown; up = mouseUp; }

        public static Vector3 mousePosition { get { return EngineHost.mousePosition; } }
        /// <summary>
        /// Only button 0 is tracked; any other button always reads as up, unlike Unity, which
        /// reports every mouse button.
        /// </summary>
        public static bool GetMouseButton(int button) { return button == 0 && EngineHost.mouseHeld; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && down; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && up; }
        public static bool GetKeyDown(KeyCode key) { return EngineHost.keysDown.Contains(key); }
        public static int touchCount { get { return 0; } }
        public static Touch[] touches { get { return new Touch[0]; } }
    }

    /// <summary>
    /// Fixed portrait size and density, whatever the window or display.
    /// </summary>
    public static class Screen
    {
        public static int width { get { return 1080; } }
        public static int height { get { return 1920; } }
        public static float dpi { get { return 420f; } }
    }

    public enum RuntimePlatform
    {
        IPhonePlayer = 8,
        Android = 11, LinuxPlayer = 13
    }

    public enum SystemLanguage
    {
        Arabic, Chinese,
        English, French, German,
        Japanese, Korean, Portuguese,
        Russian, Spanish,
        ChineseSimplified, ChineseTraditional
    }

    public static class Application
    {
        /// <summary>
        /// Fixed values whatever the machine: the platform is always LinuxPlayer and the language
        /// always English.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
        public static string version { get { return "1.24.5"; } }
        public static void Quit() { EngineHost.QuitRequested = true; }
    }

    public static class SystemInfo
    {
        public static string deviceModel { get { return "Desktop"; } }
    }

    public static class QualitySettings
    {
        /// <summary>
        /// Changes nothing.
        /// </summary>
        public static void SetQualityLevel(int index) { }
    }

    public static class Debug
    {
        static void Write(string prefix, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            // Line breaks become a literal \n, so each message stays on one console line.
            Console.WriteLine(prefix + text.Replace("\r", "").Replace("\n", "\\n"));
        }
        public static void Log(object message) { Write("[log] ", message); }
        public static void LogWarning(object message) { Write("[warn] ", message); }
        public static void LogError(object message) { Write("[error] ", message); }
        public static void LogException(Exception exception) { EngineHost.LogException(exception); }
    }
}
