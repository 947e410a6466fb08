// Engine stand-in (CORE): Input fed by the player or tests (keys, mouse, scroll, typed text), KeyCode, Touch, Cursor.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32, Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36,
        Ampersand = 38, Quote = 39, LeftParen = 40, RightParen = 41, Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9, Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62,
        Question = 63, At = 64, LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9, KeypadPeriod = 266, KeypadDivide = 267,
        KeypadMultiply = 268, KeypadMinus = 269, KeypadPlus = 270, KeypadEnter = 271, KeypadEquals = 272, UpArrow = 273, DownArrow = 274, RightArrow = 275,
        LeftArrow = 276, Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281, F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        Numlock = 300, CapsLock = 301, ScrollLock = 302, RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        RightCommand = 309, RightApple = 309, LeftCommand = 310, LeftApple = 310, LeftWindows = 311, RightWindows = 312, AltGr = 313, Help = 315, Print = 316,
        SysReq = 317, Break = 318, Menu = 319, Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
    }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public struct Touch { public int fingerId; public Vector2 position, deltaPosition; public float deltaTime; public int tapCount; public TouchPhase phase; }
    public enum CursorLockMode { None, Locked, Confined }
    public static class Cursor { public static bool visible = true; public static CursorLockMode lockState; }

    public static class Input
    {
        static readonly object gate = new object();
        static List<Action> queue = new List<Action>();
        static HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>(), releaseNext = new HashSet<KeyCode>();
        static Vector3 mouse, lastMouse;
        static float scroll;

        public static Vector3 mousePosition { get { return mouse; } }
        public static Vector2 mouseScrollDelta { get { return new Vector2(0, scroll); } }
        public static string inputString { get; private set; } = "";
        public static bool anyKey { get { return held.Count > 0; } }
        public static bool anyKeyDown { get { return down.Count > 0; } }
        /// <summary>
        /// Always true here, whatever is attached, whereas Unity reports whether a mouse device is
        /// detected.
        /// </summary>
        public static bool mousePresent { get { return true; } }
        /// <summary>
        /// No touches are ever reported here, so touchCount stays 0 and touches is empty, unlike
        /// Unity on touch devices.
        /// </summary>
        public static int touchCount { get { return 0; } }
        public static Touch[] touches { get { return new Touch[0]; } }
        public static Touch GetTouch(int index) { throw new ArgumentException("Index out of bounds."); }
        public static bool multiTouchEnabled, simulateMouseWithTouches = true;
        public static Vector3 acceleration { get { return Vector3.zero; } }

        // Feeding: the effect lands on the next Engine.Step.
        static void Feed(Action a) { lock (gate) queue.Add(a); }
        public static void Press(KeyCode k) { Feed(() => { held.Add(k); down.Add(k); releaseNext.Add(k); }); }
        public static void Hold(KeyCode k) { Feed(() => { if (held.Add(k)) down.Add(k); }); }
        public static void Release(KeyCode k) { Feed(() => { if (held.Remove(k)) up.Add(k); }); }
        public static void SetMouse(float x, float y) { Feed(() => mouse = new Vector3(x, y, 0)); }
        // A click lands where the pointer already rests: no mouse movement in the click's frame.
        public static void Click(float x, float y, int button) { Feed(() => mouse = lastMouse = new Vector3(x, y, 0)); Press(KeyCode.Mouse0 + button); }
        public static void Scroll(float d) { Feed(() => scroll += d); }
        public static void Type(string text) { Feed(() => inputString += text); }

        internal static void BeginFrame()
        {
            foreach (var k in releaseNext) if (held.Remove(k)) up.Add(k);
            releaseNext.Clear();
            List<Action> q; lock (gate) { q = queue; queue = new List<Action>(); }
            foreach (var a in q) a();
        }
        internal static void EndFrame() { down.Clear(); up.Clear(); inputString = ""; scroll = 0; lastMouse = mouse; }
        internal static void ResetAll() { lock (gate) queue.Clear(); held.Clear(); down.Clear(); up.Clear(); releaseNext.Clear(); inputString = ""; scroll = 0; mouse = lastMouse = Vector3.zero; }

        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
        public static bool GetKey(string name) { return held.Contains(Key(name)); }
        public static bool GetKeyDown(string name) { return down.Contains(Key(name)); }
        public static bool GetKeyUp(string name) { return up.Contains(Key(name)); }
        public static bool GetMouseButton(int button) { return held.Contains(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return down.Contains(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return up.Contains(KeyCode.Mouse0 + button); }

        // Unity's key names: "a", "1", "escape", "left shift", "up", "[4]", "f1", "mouse 0" ...
        static readonly Dictionary<string, KeyCode> names = new Dictionary<string, KeyCode>
        {
            { "escape", KeyCode.Escape }, { "space", KeyCode.Space }, { "return", KeyCode.Return }, { "enter", KeyCode.KeypadEnter }, { "tab", KeyCode.Tab },
            { "backspace", KeyCode.Backspace }, { "delete", KeyCode.Delete }, { "insert", KeyCode.Insert }, { "home", KeyCode.Home }, { "end", KeyCode.End },
            { "page up", KeyCode.PageUp }, { "page down", KeyCode.PageDown }, { "up", KeyCode.UpArrow }, { "down", KeyCode.DownArrow },
            { "left", KeyCode.LeftArrow }, { "right", KeyCode.RightArrow }, { "left shift", KeyCode.LeftShift }, { "right shift", KeyCode.RightShift },
            { "left ctrl", KeyCode.LeftControl }, { "right ctrl", KeyCode.RightControl }, { "left alt", KeyCode.LeftAlt }, { "right alt", KeyCode.RightAlt },
            { "left cmd", KeyCode.LeftCommand }, { "right cmd", KeyCode.RightCommand }, { "[+]", KeyCode.KeypadPlus }, { "[-]", KeyCode.KeypadMinus },
            { "[*]", KeyCode.KeypadMultiply }, { "[/]", KeyCode.KeypadDivide }, { "[.]", KeyCode.KeypadPeriod }, { "-", KeyCode.Minus }, { "=", KeyCode.Equals },
            { "[", KeyCode.LeftBracket }, { "]", KeyCode.RightBracket }, { ",", KeyCode.Comma }, { ".", KeyCode.Period }, { "/", KeyCode.Slash },
        };
        static KeyCode Key(string name)
        {
            name = name.ToLowerInvariant();
            if (names.TryGetValue(name, out var k)) return k;
            if (name.Length == 1 && name[0] >= 'a' && name[0] <= 'z') return KeyCode.A + (name[0] - 'a');
            if (name.Length == 1 && char.IsDigit(name[0])) return KeyCode.Alpha0 + (name[0] - '0');
            if (name.Length == 3 && name[0] == '[' && char.IsDigit(name[1])) return KeyCode.Keypad0 + (name[1] - '0');
            if (name.StartsWith("f") && int.TryParse(name.Substring(1), out var f) && f >= 1 && f <= 12) return KeyCode.F1 + (f - 1);
            if (name.StartsWith("mouse ") && int.TryParse(name.Substring(6), out var b)) return KeyCode.Mouse0 + b;
            throw new ArgumentException("Input Key named: " + name + " is unknown");
        }

        static bool Any(params KeyCode[] keys) { return keys.Any(held.Contains); }
        static bool AnyDown(params KeyCode[] keys) { return keys.Any(down.Contains); }
        /// <summary>
        /// This returns the raw value, so key axes jump straight between -1, 0 and 1, whereas
        /// Unity's GetAxis smooths keyboard axes toward the target over several frames.
        /// </summary>
        public static float GetAxis(string axisName) { return GetAxisRaw(axisName); }
        public static float GetAxisRaw(string axisName)
        {
            // Only these five axis names exist, with their keys fixed in code, whereas Unity reads
            // axes from the project's Input Manager settings, where joystick input also feeds
            // them.
            switch (axisName)
            {
                case "Horizontal": return (Any(KeyCode.D, KeyCode.RightArrow) ? 1 : 0) - (Any(KeyCode.A, KeyCode.LeftArrow) ? 1 : 0);
                case "Vertical": return (Any(KeyCode.W, KeyCode.UpArrow) ? 1 : 0) - (Any(KeyCode.S, KeyCode.DownArrow) ? 1 : 0);
                case "Mouse X": return (mouse.x - lastMouse.x) * 0.1f;
                case "Mouse Y": return (mouse.y - lastMouse.y) * 0.1f;
                case "Mouse ScrollWheel": return scroll;
            }
            throw new ArgumentException("Input Axis " + axisName + " is not setup.");
        }
        /// <summary>
        /// Button names are fixed here too, with keyboard and mouse only, whereas Unity takes them
        /// from the Input Manager, whose defaults add joystick buttons.
        /// </summary>
        static KeyCode[] Button(string name)
        {
            switch (name)
            {
                case "Fire1": return new[] { KeyCode.Mouse0, KeyCode.LeftControl };
                case "Fire2": return new[] { KeyCode.Mouse1, KeyCode.LeftAlt };
                case "Fire3": return new[] { KeyCode.Mouse2, KeyCode.LeftShift };
                case "Jump": return new[] { KeyCode.Space };
                case "Submit": return new[] { KeyCode.Return, KeyCode.KeypadEnter, KeyCode.Space };
                case "Cancel": return new[] { KeyCode.Escape };
            }
            throw new ArgumentException("Input Button " + name + " is not setup.");
        }
        public static bool GetButton(string buttonName) { return Any(Button(buttonName)); }
        public static bool GetButtonDown(string buttonName) { return AnyDown(Button(buttonName)); }
        public static bool GetButtonUp(string buttonName) { return Button(buttonName).Any(up.Contains); }
    }
}
