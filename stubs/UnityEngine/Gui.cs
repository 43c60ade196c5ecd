// Stand-in for the Unity engine's immediate-mode GUI (GUI, GUILayout, GUIStyle, GUISkin, Event)
// and the GL line calls. Nothing is rasterised and GUILayout does no layout: each control is
// recorded, in the order drawn, for HostStubs.Engine to list, and a click or typed text that the
// driver queued is handed to the matching control as the engine's event handling would.
using System;
using System.Collections.Generic;
using System.Globalization;
using HostStubs;

namespace UnityEngine
{
    public enum EventType
    {
        MouseDown,
        KeyDown,
        Repaint,
        Used
    }

    public class Event
    {
        public static Event current { get; internal set; }

        public EventType type { get; set; }
        public KeyCode keyCode { get; set; }

        public void Use() => type = EventType.Used;
    }

    public enum FontStyle
    {
        Bold
    }

    public enum TextAnchor
    {
        MiddleLeft,
        MiddleCenter
    }

    public enum ScaleMode
    {
        StretchToFill
    }

    public class GUIStyleState
    {
        public Texture2D background { get; set; }
        public Color textColor { get; set; }

        internal GUIStyleState Copy() => new GUIStyleState { background = background, textColor = textColor };
    }

    public class GUIStyle
    {
        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            normal = other.normal.Copy();
            hover = other.hover.Copy();
            active = other.active.Copy();
            focused = other.focused.Copy();
            padding = other.padding;
            border = other.border;
            margin = other.margin;
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            alignment = other.alignment;
            wordWrap = other.wordWrap;
        }

        public static GUIStyle none { get; } = new GUIStyle();

        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyleState hover { get; set; } = new GUIStyleState();
        public GUIStyleState active { get; set; } = new GUIStyleState();
        public GUIStyleState focused { get; set; } = new GUIStyleState();
        public RectOffset padding { get; set; } = new RectOffset();
        public RectOffset border { get; set; } = new RectOffset();
        public RectOffset margin { get; set; } = new RectOffset();
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
    }

    public class GUISkin
    {
        public GUIStyle window { get; } = new GUIStyle();
        public GUIStyle box { get; } = new GUIStyle();
        public GUIStyle label { get; } = new GUIStyle();
        public GUIStyle button { get; } = new GUIStyle();
        public GUIStyle textField { get; } = new GUIStyle();
        public GUIStyle verticalScrollbar { get; } = new GUIStyle();
    }

    public class GUIContent
    {
        public GUIContent()
        {
        }

        public static GUIContent none { get; } = new GUIContent();

        public string text { get; set; } = string.Empty;
    }

    public sealed class GUILayoutOption
    {
        internal GUILayoutOption()
        {
        }
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        public static GUISkin skin { get; internal set; } = new GUISkin();
        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;

        /// <summary>
        /// Returns the given rect unchanged, whereas Unity's GUI.Window returns the window's
        /// position after any dragging during the call.
        /// </summary>
        public static Rect Window(int id, Rect clientRect, WindowFunction func, GUIContent content, GUIStyle style)
        {
            GuiRecorder.Record("window", content?.text ?? string.Empty, clientRect);
            func(id);
            return clientRect;
        }

        /// <summary>
        /// Empty here, so a window never moves; in Unity this lets the user drag the window by a
        /// mouse drag inside the given rect.
        /// </summary>
        public static void DragWindow(Rect position)
        {
        }

        public static void SetNextControlName(string name) => GuiRecorder.NextControlName = name;

        public static void Label(Rect position, string text) => GuiRecorder.Label(text, position);

        public static void Box(Rect position, string text) => GuiRecorder.Record("box", text, position);

        public static void Box(Rect position, string text, GUIStyle style) => GuiRecorder.Record("box", text, position);

        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) => GuiRecorder.Record("texture", image?.name ?? string.Empty, position);
    }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float width) => new GUILayoutOption();
        public static GUILayoutOption Height(float height) => new GUILayoutOption();
        public static GUILayoutOption MinWidth(float width) => new GUILayoutOption();
        public static GUILayoutOption ExpandWidth(bool expand) => new GUILayoutOption();

        public static void BeginVertical(params GUILayoutOption[] options)
        {
        }

        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options)
        {
        }

        public static void EndVertical()
        {
        }

        public static void BeginHorizontal(params GUILayoutOption[] options)
        {
        }

        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options)
        {
        }

        public static void EndHorizontal()
        {
        }

        /// <summary>
        /// Hands back the position it was given, whereas Unity returns the position after the user
        /// scrolls. A scroll view therefore never moves in this stub.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar)
        {
            return scrollPosition;
        }

        public static void EndScrollView()
        {
        }

        public static void Space(float pixels)
        {
        }

        public static void FlexibleSpace()
        {
        }

        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => GuiRecorder.Label(text, null);
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) => GuiRecorder.Button(text, null);
        public static string TextField(string text, GUIStyle style, params GUILayoutOption[] options) => GuiRecorder.TextField(text);

        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options)
        {
            string typed = GuiRecorder.Field("slider", value.ToString("0.00", CultureInfo.InvariantCulture));
            if (typed != null && float.TryParse(typed, NumberStyles.Float, CultureInfo.InvariantCulture, out float slid))
            {
                return Mathf.Clamp(slid, leftValue, rightValue);
            }
            return value;
        }
    }

    public class Shader : Object
    {
        private Shader(string shaderName)
        {
            name = shaderName;
        }

        /// <summary>
        /// The engine's built-in shaders are always there; each name is looked up once.
        /// </summary>
        public static Shader Find(string name)
        {
            foreach (Shader loaded in Resources.FindObjectsOfTypeAll<Shader>())
            {
                if (loaded.name == name)
                {
                    return loaded;
                }
            }
            // An unknown name still yields a new shader here, whereas Unity's Shader.Find returns
            // null for a name it cannot find.
            return new Shader(name);
        }
    }

    public class Material : Object
    {
        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader?.name ?? string.Empty;
        }

        public Shader shader { get; set; }

        /// <summary>
        /// The pass index is ignored and any non-null shader gives true. Unity returns false when
        /// the pass cannot be activated.
        /// </summary>
        public bool SetPass(int pass) => shader != null;
    }

    /// <summary>
    /// Immediate-mode lines. Only LINES is drawn: each pair of vertices between Begin and End is
    /// recorded as a "line" control, turned from pixel coordinates (bottom-left origin) into GUI
    /// coordinates (top-left origin).
    /// </summary>
    public static class GL
    {
        public const int LINES = 1;

        private static readonly List<Vector3> Vertices = new List<Vector3>();
        private static int _mode;

        /// <summary>
        /// The matrix calls do nothing here, so vertices are taken exactly as given. In Unity they
        /// save, restore or replace the current transformation matrix.
        /// </summary>
        public static void PushMatrix()
        {
        }

        public static void PopMatrix()
        {
        }

        public static void LoadPixelMatrix()
        {
        }

        public static void Begin(int mode)
        {
            _mode = mode;
            Vertices.Clear();
        }

        /// <summary>
        /// The colour is ignored, so recorded lines carry no colour. In Unity, GL.Color sets the
        /// colour of the vertices that follow.
        /// </summary>
        public static void Color(Color c)
        {
        }

        public static void Vertex3(float x, float y, float z) => Vertices.Add(new Vector3(x, y, z));

        public static void End()
        {
            if (_mode == LINES)
            {
                for (int index = 0; index + 1 < Vertices.Count; index += 2)
                {
                    Vector3 from = Vertices[index];
                    Vector3 to = Vertices[index + 1];
                    float fromY = Screen.height - from.y;
                    float toY = Screen.height - to.y;
                    GuiRecorder.Record("line", string.Empty, new Rect(from.x, fromY, to.x - from.x, toY - fromY));
                }
            }
            Vertices.Clear();
        }
    }

    /// <summary>
    /// Collects what one GUI pass draws and hands queued input to the matching control.
    /// </summary>
    internal static class GuiRecorder
    {
        internal static readonly List<DrawnControl> Drawn = new List<DrawnControl>();
        internal static string NextControlName;

        internal static string ClickText;
        internal static int ClickIndex;
        internal static bool? ClickResult;
        private static int _clickSeen;

        internal static string TypeAfter;
        internal static string TypeText;
        internal static bool? TypeResult;
        private static bool _typeArmed;

        internal static void BeginPass()
        {
            Drawn.Clear();
            NextControlName = null;
            _clickSeen = 0;
            _typeArmed = false;
        }

        internal static DrawnControl Record(string kind, string text, Rect? rect)
        {
            DrawnControl control = new DrawnControl(kind, text ?? string.Empty, GUI.enabled, rect);
            NextControlName = null;
            Drawn.Add(control);
            return control;
        }

        internal static void Label(string text, Rect? rect)
        {
            Record("label", text, rect);
            if (TypeAfter != null && (text ?? string.Empty).StartsWith(TypeAfter, StringComparison.Ordinal))
            {
                _typeArmed = true;
            }
        }

        internal static bool Button(string text, Rect? rect)
        {
            Record("button", text, rect);
            if (ClickText == null || !(text ?? string.Empty).StartsWith(ClickText, StringComparison.Ordinal))
            {
                return false;
            }
            if (_clickSeen++ != ClickIndex)
            {
                return false;
            }
            ClickText = null;
            // A disabled control takes no input.
            ClickResult = GUI.enabled;
            return GUI.enabled;
        }

        internal static string TextField(string text) => Field("field", text) ?? text;

        /// <summary>
        /// Returns the queued text when this field is the one it was meant for, else null.
        /// </summary>
        internal static string Field(string kind, string text)
        {
            string controlName = NextControlName;
            Record(kind, text, null);
            if (TypeAfter == null || !(_typeArmed || controlName == TypeAfter) || !GUI.enabled)
            {
                return null;
            }
            string typed = TypeText;
            TypeAfter = null;
            TypeText = null;
            TypeResult = true;
            return typed;
        }
    }
}
