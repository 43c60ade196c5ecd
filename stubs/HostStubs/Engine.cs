// The driving surface of the engine stand-in, shared by the example and the tests: it does what
// the engine's player loop and the user's hands do. Each call that feeds input runs the frame
// that input belongs to. A frame advances time by a fixed step, runs Start (once), Update and
// LateUpdate on every active and enabled behaviour, then one OnGUI pass whose Event.current
// carries the key or mouse button pressed in that frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace HostStubs
{
    /// <summary>
    /// One control drawn in the last GUI pass. Layout controls carry no rect; "line" controls
    /// carry their start point as x, y and their run as width, height.
    /// </summary>
    public sealed class DrawnControl
    {
        internal DrawnControl(string kind, string text, bool enabled, Rect? rect)
        {
            Kind = kind;
            Text = text;
            Enabled = enabled;
            Rect = rect;
        }

        public string Kind { get; }
        public string Text { get; }
        public bool Enabled { get; }
        public Rect? Rect { get; }

        public override string ToString()
        {
            string text = Text.Replace("\n", " / ");
            return Kind + (Enabled ? string.Empty : " (disabled)") + ": " + text + (Rect.HasValue && Kind != "window" ? " @ " + Rect.Value : string.Empty);
        }
    }

    public static class Engine
    {
        private static readonly List<DrawnControl> LastDrawn = new List<DrawnControl>();
        private static Vector3 _lastMouse;

        /// <summary>
        /// What the last GUI pass drew, in order.
        /// </summary>
        public static IReadOnlyList<DrawnControl> Drawn => LastDrawn;

        /// <summary>
        /// Raised at the end of every frame, after the GUI pass; Reset drops its handlers.
        /// </summary>
        public static event Action FrameEnded;

        public static void RunFrames(int count)
        {
            for (int index = 0; index < count; index++)
            {
                RunFrame();
            }
        }

        public static void RunFrame()
        {
            UnityEngine.Time.Now += UnityEngine.Time.Step;
            Input.MouseDelta = new Vector2(Input.MousePosition.x - _lastMouse.x, Input.MousePosition.y - _lastMouse.y);
            _lastMouse = Input.MousePosition;

            List<MonoBehaviour> behaviours = Object.Live.OfType<MonoBehaviour>().Where(b => b.isActiveAndEnabled).ToList();
            foreach (MonoBehaviour behaviour in behaviours.Where(b => !b.Started))
            {
                behaviour.Started = true;
                Send(behaviour, "Start");
            }
            foreach (MonoBehaviour behaviour in behaviours)
            {
                Send(behaviour, "Update");
            }
            foreach (MonoBehaviour behaviour in behaviours)
            {
                Send(behaviour, "LateUpdate");
            }

            GuiRecorder.BeginPass();
            Event.current = new Event
            {
                type = Input.Down.Count > 0 ? EventType.KeyDown : Input.MouseDown.Count > 0 ? EventType.MouseDown : EventType.Repaint,
                keyCode = Input.Down.FirstOrDefault()
            };
            foreach (MonoBehaviour behaviour in behaviours)
            {
                Send(behaviour, "OnGUI");
            }
            if (GuiRecorder.ClickText != null)
            {
                GuiRecorder.ClickText = null;
                GuiRecorder.ClickResult = false;
            }
            if (GuiRecorder.TypeAfter != null)
            {
                GuiRecorder.TypeAfter = null;
                GuiRecorder.TypeResult = false;
            }
            LastDrawn.Clear();
            LastDrawn.AddRange(GuiRecorder.Drawn);

            Input.Down.Clear();
            Input.MouseDown.Clear();
            FrameEnded?.Invoke();
        }

        private static void Send(MonoBehaviour behaviour, string message)
        {
            if (behaviour && behaviour.isActiveAndEnabled)
            {
                behaviour.SendMessageIfDefined(message);
            }
        }

        /// <summary>
        /// The key goes down in the next frame, which is run.
        /// </summary>
        public static void PressKey(KeyCode key)
        {
            Input.Down.Add(key);
            RunFrame();
        }

        /// <summary>
        /// Goes down in the first of the frames run and stays held through the last.
        /// </summary>
        public static void HoldKey(KeyCode key, int frames)
        {
            Input.Down.Add(key);
            Input.Held.Add(key);
            RunFrames(frames);
            Input.Held.Remove(key);
        }

        /// <summary>
        /// Moves the mouse to a point in GUI coordinates (top-left origin) over one frame.
        /// </summary>
        public static void MoveMouse(float x, float y)
        {
            Input.MousePosition = new Vector3(x, Screen.Height - y, 0f);
            RunFrame();
        }

        /// <summary>
        /// Presses a mouse button at a point in GUI coordinates, in the frame that is run.
        /// </summary>
        public static void ClickMouse(int button, float x, float y)
        {
            Input.MousePosition = new Vector3(x, Screen.Height - y, 0f);
            Input.MouseDown.Add(button);
            RunFrame();
        }

        /// <summary>
        /// Clicks, in the next GUI pass, the index-th button whose text starts with the given
        /// text. False when no such button was drawn or it was disabled.
        /// </summary>
        public static bool Click(string text, int index = 0)
        {
            GuiRecorder.ClickText = text;
            GuiRecorder.ClickIndex = index;
            GuiRecorder.ClickResult = null;
            RunFrame();
            return GuiRecorder.ClickResult == true;
        }

        /// <summary>
        /// Types the text, in the next GUI pass, into the first field (or slider) drawn after a
        /// label starting with the given text, or into the field given that control name.
        /// </summary>
        public static bool Type(string after, string text)
        {
            GuiRecorder.TypeAfter = after;
            GuiRecorder.TypeText = text;
            GuiRecorder.TypeResult = null;
            RunFrame();
            return GuiRecorder.TypeResult == true;
        }

        /// <summary>
        /// Drops every object, asset, input, clock and GUI setting, and every stand-in's static
        /// state: singleton fields are cleared, and each stand-in type with a static ResetStatics
        /// method has it called.
        /// </summary>
        public static void Reset()
        {
            foreach (Object live in Object.Live.ToList())
            {
                live.Destroyed = true;
            }
            Object.ResetAll();
            Resources.Clear();
            Input.Down.Clear();
            Input.Held.Clear();
            Input.MouseDown.Clear();
            Input.MousePosition = Vector3.zero;
            Input.MouseDelta = Vector2.zero;
            _lastMouse = Vector3.zero;
            UnityEngine.Time.Now = 0f;
            Screen.Width = 1920;
            Screen.Height = 1080;
            Application.Focused = true;
            Cursor.Reset();
            GUI.enabled = true;
            GUI.color = Color.white;
            GUI.backgroundColor = Color.white;
            GUI.contentColor = Color.white;
            GuiRecorder.BeginPass();
            GuiRecorder.ClickText = null;
            GuiRecorder.TypeAfter = null;
            LastDrawn.Clear();
            Event.current = null;
            SceneManager.Reset();
            FrameEnded = null;
            foreach (System.Type type in typeof(Engine).Assembly.GetTypes())
            {
                if (type.IsGenericTypeDefinition)
                {
                    continue;
                }
                foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (typeof(Object).IsAssignableFrom(field.FieldType) && !field.IsInitOnly && !field.IsLiteral)
                    {
                        field.SetValue(null, null);
                    }
                }
                type.GetMethod("ResetStatics", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null)?.Invoke(null, null);
            }
        }
    }
}
