// Stand-in for UnityEngine.Input (no Unity on this machine): keys, buttons, axes and the mouse are set
// by the host (or a test) between frames; Down/Up are the edges seen at the start of each frame. Axis
// and button names map to keys in the input settings file shipped with the game (Resources/InputManager.json).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadEnter = 271,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2,
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public TouchPhase phase { get; set; }
        public Vector2 position { get; set; }
    }

    public class Input
    {
        private static readonly HashSet<KeyCode> s_wanted = new HashSet<KeyCode>();
        private static HashSet<KeyCode> s_held = new HashSet<KeyCode>();
        private static HashSet<KeyCode> s_previous = new HashSet<KeyCode>();
        private static Dictionary<string, (KeyCode[] negative, KeyCode[] positive)> s_axes;

        /// <summary>Stand-in only: holds or releases a key from the next frame on.</summary>
        public static void SetKey(KeyCode key, bool down)
        {
            if (down)
            {
                s_wanted.Add(key);
            }
            else
            {
                s_wanted.Remove(key);
            }
        }

        /// <summary>Stand-in only: moves the pointer (screen pixels, origin bottom-left).</summary>
        public static void SetMousePosition(Vector2 position) { mousePosition = position; }

        internal static void BeginFrame()
        {
            s_previous = s_held;
            s_held = new HashSet<KeyCode>(s_wanted);
        }

        internal static void Reset()
        {
            s_wanted.Clear();
            s_held.Clear();
            s_previous.Clear();
            mousePosition = Vector3.zero;
        }

        private static Dictionary<string, (KeyCode[] negative, KeyCode[] positive)> Axes
        {
            get
            {
                if (s_axes == null)
                {
                    s_axes = new Dictionary<string, (KeyCode[], KeyCode[])>();
                    string path = Path.Combine(AppContext.BaseDirectory, "Resources", "InputManager.json");
                    foreach (JObject axis in JObject.Parse(File.ReadAllText(path))["axes"])
                    {
                        KeyCode[] Keys(string side) => (axis[side] ?? new JArray()).Select(k => (KeyCode)Enum.Parse(typeof(KeyCode), (string)k)).ToArray();
                        s_axes[(string)axis["name"]] = (Keys("negative"), Keys("positive"));
                    }
                }
                return s_axes;
            }
        }

        private static KeyCode[] ButtonKeys(string name)
        {
            if (!Axes.TryGetValue(name, out var axis))
            {
                throw new ArgumentException("Input Button " + name + " is not setup.");
            }
            return axis.negative.Concat(axis.positive).ToArray();
        }

        public static bool GetKey(KeyCode key) { return s_held.Contains(key); }

        public static bool GetKeyDown(KeyCode key) { return s_held.Contains(key) && !s_previous.Contains(key); }

        public static bool GetKeyUp(KeyCode key) { return !s_held.Contains(key) && s_previous.Contains(key); }

        public static bool GetButton(string buttonName) { return ButtonKeys(buttonName).Any(GetKey); }

        public static bool GetButtonDown(string buttonName) { return ButtonKeys(buttonName).Any(GetKeyDown); }

        public static bool GetButtonUp(string buttonName) { return ButtonKeys(buttonName).Any(GetKeyUp) && !GetButton(buttonName); }

        /// <summary>-1, 0 or 1 from the axis keys (no smoothing).</summary>
        public static float GetAxis(string axisName)
        {
            if (!Axes.TryGetValue(axisName, out var axis))
            {
                throw new ArgumentException("Input Axis " + axisName + " is not setup.");
            }
            return (axis.positive.Any(GetKey) ? 1f : 0f) - (axis.negative.Any(GetKey) ? 1f : 0f);
        }

        public static float GetAxisRaw(string axisName) { return GetAxis(axisName); }

        public static bool anyKey { get { return s_held.Count > 0; } }

        public static bool anyKeyDown { get { return s_held.Any(k => !s_previous.Contains(k)); } }

        public static Vector3 mousePosition { get; private set; }

        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }

        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }

        public static int touchCount { get { return 0; } }

        public static Touch[] touches { get { return new Touch[0]; } }
    }
}
