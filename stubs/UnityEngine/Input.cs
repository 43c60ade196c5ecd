// Stand-in for the Unity engine's input, time, screen, cursor and texture classes. Input, Time,
// Screen and Application read the state that HostStubs.Engine drives frame by frame.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Members are numbered from zero in order here, so a KeyCode cast to or from an int differs
    /// from Unity, where Backspace is 8, Return is 13 and A is 97.
    /// </summary>
    public enum KeyCode
    {
        None,
        Backspace,
        Tab,
        Return,
        Escape,
        Space,
        Alpha0,
        Alpha1,
        Alpha2,
        Alpha3,
        Alpha4,
        Alpha5,
        Alpha6,
        Alpha7,
        Alpha8,
        Alpha9,
        BackQuote,
        A,
        B,
        C,
        D,
        E,
        F,
        G,
        H,
        I,
        J,
        K,
        L,
        M,
        N,
        O,
        P,
        Q,
        R,
        S,
        T,
        U,
        V,
        W,
        X,
        Y,
        Z,
        Delete,
        UpArrow,
        DownArrow,
        RightArrow,
        LeftArrow,
        Insert,
        Home,
        End,
        PageUp,
        PageDown,
        F1,
        F2,
        F3,
        F4,
        F5,
        F6,
        F7,
        F8,
        F9,
        F10,
        F11,
        F12,
        RightShift,
        LeftShift,
        RightControl,
        LeftControl,
        RightAlt,
        LeftAlt,
        RightCommand,
        LeftCommand,
        Mouse0,
        Mouse1,
        Mouse2
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> Down = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        internal static readonly HashSet<int> MouseDown = new HashSet<int>();
        internal static Vector3 MousePosition;
        internal static Vector2 MouseDelta;

        public static bool GetKeyDown(KeyCode key) => Down.Contains(key);
        public static bool GetKey(KeyCode key) => Held.Contains(key) || Down.Contains(key);
        public static bool GetMouseButtonDown(int button) => MouseDown.Contains(button);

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
                // An axis name that is not set up reads zero here, whereas Unity throws an
                // ArgumentException.
                default:
                    return 0f;
            }
        }
    }

    public static class Time
    {
        /// <summary>
        /// There is no timeScale here, so time equals unscaledTime and deltaTime equals
        /// unscaledDeltaTime, whereas Unity scales time and deltaTime.
        /// </summary>
        internal static float Now;
        internal static float Step = 0.1f;

        public static float time => Now;
        public static float unscaledTime => Now;
        public static float deltaTime => Step;
        public static float unscaledDeltaTime => Step;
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
        Locked
    }

    public enum CursorMode
    {
        Auto
    }

    public static class Cursor
    {
        /// <summary>
        /// The cursor starts locked and hidden here, and Reset restores that state; in Unity it
        /// starts unlocked and visible.
        /// </summary>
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
        RGBA32
    }

    public enum FilterMode
    {
        Point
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

        /// <summary>
        /// Uploads to the graphics card in the engine; nothing is drawn here, so it has no effect.
        /// </summary>
        public void Apply()
        {
        }
    }
}
