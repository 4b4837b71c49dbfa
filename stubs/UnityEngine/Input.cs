// Stand-in for the Unity engine: Input and Screen. The host gives each frame's keys and mouse and
// sets the screen size; the stand-in's device has no touch screen. Not Unity's code.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        A = 97,
        E = 101,
        W = 119,
    }

    public enum TouchPhase
    {
        Began = 0,
    }

    public struct Touch
    {
        public TouchPhase phase { get; }
        public Vector2 position { get; }
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        internal static bool mouseHeld;
        internal static bool mouseDown;

        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
        public static bool GetMouseButtonDown(int button) { return button == 0 && mouseDown; }
        public static bool GetMouseButton(int button) { return button == 0 && mouseHeld; }
        public static Vector3 mousePosition { get; internal set; }
        public static Touch[] touches { get { return new Touch[0]; } }
    }

    public static class Screen
    {
        public static int width { get; internal set; } = 854;
        public static int height { get; internal set; } = 480;
    }
}
