// Stand-in for the Unity engine's input, time, screen, cursor and texture classes. Input, Time,
// Screen and Application read the state that HostStubs.Engine drives frame by frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48,
        Alpha1 = 49,
        Alpha2 = 50,
        Alpha3 = 51,
        Alpha4 = 52,
        Alpha5 = 53,
        Alpha6 = 54,
        Alpha7 = 55,
        Alpha8 = 56,
        Alpha9 = 57,
        BackQuote = 96,
        A = 97,
        B = 98,
        C = 99,
        D = 100,
        E = 101,
        F = 102,
        G = 103,
        H = 104,
        I = 105,
        J = 106,
        K = 107,
        L = 108,
        M = 109,
        N = 110,
        O = 111,
        P = 112,
        Q = 113,
        R = 114,
        S = 115,
        T = 116,
        U = 117,
        V = 118,
        W = 119,
        X = 120,
        Y = 121,
        Z = 122,
        Delete = 127,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        Insert = 277,
        Home = 278,
        End = 279,
        PageUp = 280,
        PageDown = 281,
        F1 = 282,
        F2 = 283,
        F3 = 284,
        F4 = 285,
        F5 = 286,
        F6 = 287,
        F7 = 288,
        F8 = 289,
        F9 = 290,
        F10 = 291,
        F11 = 292,
        F12 = 293,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        RightAlt = 307,
        LeftAlt = 308,
        RightCommand = 309,
        LeftCommand = 310,
        Mouse0 = 323,
        Mouse1 = 324,
        Mouse2 = 325
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> Down = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        internal static readonly HashSet<int> MouseDown = new HashSet<int>();
        internal static readonly HashSet<int> MouseHeld = new HashSet<int>();
        internal static Vector3 MousePosition;
        internal static Vector2 MouseDelta;

        public static bool GetKeyDown(KeyCode key) => Down.Contains(key);
        public static bool GetKey(KeyCode key) => Held.Contains(key) || Down.Contains(key);
        public static bool GetMouseButtonDown(int button) => MouseDown.Contains(button);
        public static bool GetMouseButton(int button) => MouseHeld.Contains(button) || MouseDown.Contains(button);

        /// <summary>
        /// Bottom-left origin, in pixels.
        /// </summary>
        public static Vector3 mousePosition => MousePosition;

        /// <summary>
        /// "Mouse X" and "Mouse Y" give this frame's mouse movement scaled by 0.1, as the engine's
        /// default axes do; other axes read zero.
        /// </summary>
        public static float GetAxis(string axisName)
        {
            switch (axisName)
            {
                case "Mouse X":
                    return MouseDelta.x * 0.1f;
                case "Mouse Y":
                    return MouseDelta.y * 0.1f;
                default:
                    return 0f;
            }
        }
    }

    public static class Time
    {
        internal static float Now;
        internal static float Step = 0.1f;
        internal static int Frames;

        public static float time => Now;
        public static float unscaledTime => Now;
        public static float deltaTime => Step;
        public static float unscaledDeltaTime => Step;
        public static int frameCount => Frames;
    }

    public static class Screen
    {
        internal static int Width = 1920;
        internal static int Height = 1080;

        public static int width => Width;
        public static int height => Height;
    }

    public static class Application
    {
        internal static bool Focused = true;

        public static bool isFocused => Focused;
    }

    public enum CursorLockMode
    {
        None,
        Locked,
        Confined
    }

    public enum CursorMode
    {
        Auto,
        ForceSoftware
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; } = CursorLockMode.Locked;
        public static bool visible { get; set; }

        /// <summary>
        /// The texture set last, or null for the system cursor.
        /// </summary>
        public static Texture2D Current { get; private set; }

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) => Current = texture;

        internal static void Reset()
        {
            lockState = CursorLockMode.Locked;
            visible = false;
            Current = null;
        }
    }

    public enum TextureFormat
    {
        RGBA32 = 4
    }

    public enum FilterMode
    {
        Point,
        Bilinear,
        Trilinear
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; }
    }

    public class Texture2D : Texture
    {
        private readonly Color[] _pixels;

        public Texture2D(int width, int height, TextureFormat textureFormat = TextureFormat.RGBA32, bool mipChain = true)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color color) => _pixels[y * width + x] = color;

        public Color GetPixel(int x, int y) => _pixels[y * width + x];

        /// <summary>
        /// Uploads to the graphics card in the engine; nothing is drawn here, so it has no effect.
        /// </summary>
        public void Apply()
        {
        }
    }
}
