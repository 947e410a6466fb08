// Engine stand-in: IMGUI (GUI, GUILayout, GUIStyle, GUISkin, GUIContent, Event). Draws nothing: clicks hit-test rects, focused fields take typed text, GUIFrame records each control.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8, Ignore = 11, Used = 12 }

    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
        public int fontSize;
    }

    public class GUIContent
    {
        public string text = "";
        public Texture image;
        public GUIContent() { }
        public GUIContent(string text) { this.text = text ?? ""; }
        public GUIContent(string text, Texture image) { this.text = text ?? ""; this.image = image; }
    }

    [Serializable]
    public class GUIStyleState
    {
        public Texture2D background;
        public Color textColor = Color.black;
    }

    // Text size estimate: a character is 0.6 * fontSize wide, a line Ceil(1.2 * fontSize) high (fontSize 0 means 12).
    [Serializable]
    public class GUIStyle
    {
        public string name = "";
        public GUIStyleState normal = new GUIStyleState();
        public RectOffset padding = new RectOffset(), margin = new RectOffset(), border = new RectOffset();
        public Font font;
        public int fontSize;
        public TextAnchor alignment;
        public bool wordWrap, richText = true;
        public float fixedWidth, fixedHeight;

        float Size => fontSize > 0 ? fontSize : font != null && font.fontSize > 0 ? font.fontSize : 12;
        float CharWidth => 0.6f * Size;
        public float lineHeight => Mathf.Ceil(1.2f * Size);
        string Plain(string t) => richText ? System.Text.RegularExpressions.Regex.Replace(t ?? "", "</?(b|i|size|color)(=[^>]*)?>", "") : t ?? "";

        public Vector2 CalcSize(GUIContent content)
        {
            string[] lines = Plain(content.text).Split('\n');
            float w = lines.Max(l => l.Length) * CharWidth, h = lines.Length * lineHeight;
            if (content.image != null) { w += content.image.width; h = Mathf.Max(h, content.image.height); }
            return new Vector2(fixedWidth > 0 ? fixedWidth : w + padding.horizontal, fixedHeight > 0 ? fixedHeight : h + padding.vertical);
        }

        public float CalcHeight(GUIContent content, float width)
        {
            if (fixedHeight > 0) return fixedHeight;
            if (!wordWrap) return CalcSize(content).y;
            int perLine = Mathf.Max(1, (int)((width - padding.horizontal) / CharWidth)), count = 0;
            foreach (string line in Plain(content.text).Split('\n'))
            {
                int used = -1; count++;
                foreach (string word in line.Split(' '))
                {
                    if (used >= 0 && used + 1 + word.Length > perLine) { count++; used = -1; }
                    used += 1 + word.Length;
                    while (used > perLine) { count++; used -= perLine; }
                }
            }
            return count * lineHeight + padding.vertical;
        }

        public override string ToString() => name;
    }

    public class GUISkin : ScriptableObject
    {
        public Font font;
        public GUIStyle box = new GUIStyle { name = "box", alignment = TextAnchor.UpperCenter, wordWrap = true, padding = new RectOffset(4, 4, 4, 4) };
        public GUIStyle button = new GUIStyle { name = "button", alignment = TextAnchor.MiddleCenter, padding = new RectOffset(6, 6, 3, 3) };
        public GUIStyle label = new GUIStyle { name = "label", wordWrap = true, padding = new RectOffset(3, 3, 3, 3) };
        public GUIStyle textField = new GUIStyle { name = "textfield", padding = new RectOffset(3, 3, 3, 3) };
        /// <summary>
        /// Besides customStyles, only these four built-in styles exist, so FindStyle finds no
        /// toggle, window, textArea, slider or scrollbar style, all of which Unity's skin carries.
        /// </summary>
        public GUIStyle[] customStyles = new GUIStyle[0];

        IEnumerable<GUIStyle> All() => new[] { box, button, label, textField }.Concat(customStyles ?? new GUIStyle[0]).Where(s => s != null);
        public GUIStyle FindStyle(string styleName) => All().FirstOrDefault(s => string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase));
        // Unity warns and hands back an error style; here the missing style is added as a plain one so the caller can draw with it.
        public GUIStyle GetStyle(string styleName)
        {
            var s = FindStyle(styleName);
            if (s != null) return s;
            Debug.LogWarning("Unable to find style '" + styleName + "' in skin '" + name + "'");
            s = new GUIStyle { name = styleName };
            customStyles = (customStyles ?? new GUIStyle[0]).Concat(new[] { s }).ToArray();
            return s;
        }
    }

    public class Event
    {
        public static Event current;
        public EventType type = EventType.Repaint;
        public Vector2 mousePosition, delta;
        public int button;
        public KeyCode keyCode;
        public void Use() { type = EventType.Used; }
        public override string ToString() => "Event:" + type;
    }

    // hotControl: the control a left click took, until the button goes up (scripts' Update sees it in the release frame).
    public static class GUIUtility { public static int keyboardControl, hotControl; }

    public static class GUI
    {
        static GUISkin s_Skin, s_Default;
        public static Matrix4x4 matrix = Matrix4x4.identity;
        public static Color color = Color.white, backgroundColor = Color.white, contentColor = Color.white;
        public static bool enabled = true, changed;
        public static int depth;
        static Vector2 offset;
        static Rect? clip;
        static readonly Stack<KeyValuePair<Vector2, Rect?>> s_Groups = new Stack<KeyValuePair<Vector2, Rect?>>();
        internal static int s_LastId;
        static string s_NextName, s_PendingFocus;
        static readonly Dictionary<string, int> s_Names = new Dictionary<string, int>();

        public static GUISkin skin
        {
            get { if (s_Skin != null) return s_Skin; if (s_Default == null) { s_Default = ScriptableObject.CreateInstance<GUISkin>(); s_Default.name = "GameSkin"; } return s_Default; }
            set { s_Skin = value; }
        }

        internal static void ResetState()
        {
            s_Skin = null; matrix = Matrix4x4.identity; color = backgroundColor = contentColor = Color.white;
            enabled = true; changed = false; depth = 0; offset = Vector2.zero; clip = null; s_Groups.Clear();
        }
        internal static void ResetFrame() { ResetState(); s_LastId = 0; s_Names.Clear(); s_NextName = null; }

        internal static Vector2 MouseGUI() { Vector3 m = Input.mousePosition; return new Vector2(m.x, Screen.height - m.y); }

        // A rect in the current group, as it lands on the screen (GUI points) after the group offset and GUI.matrix.
        internal static Rect ToScreen(Rect r)
        {
            Vector3 a = matrix.MultiplyPoint3x4(new Vector3(r.xMin + offset.x, r.yMin + offset.y, 0)), b = matrix.MultiplyPoint3x4(new Vector3(r.xMax + offset.x, r.yMax + offset.y, 0));
            Vector3 c = matrix.MultiplyPoint3x4(new Vector3(r.xMin + offset.x, r.yMax + offset.y, 0)), d = matrix.MultiplyPoint3x4(new Vector3(r.xMax + offset.x, r.yMin + offset.y, 0));
            return Rect.MinMaxRect(Mathf.Min(a.x, b.x, c.x, d.x), Mathf.Min(a.y, b.y, c.y, d.y), Mathf.Max(a.x, b.x, c.x, d.x), Mathf.Max(a.y, b.y, c.y, d.y));
        }

        static int NextId()
        {
            int id = ++s_LastId;
            if (s_NextName != null) { s_Names[s_NextName] = id; if (s_PendingFocus == s_NextName) { GUIUtility.keyboardControl = id; s_PendingFocus = null; } s_NextName = null; }
            return id;
        }

        // The first control drawn under this frame's left click takes it and uses the event.
        static bool Clicked(Rect screen)
        {
            var e = Event.current;
            // A button here reports its click on the press itself, while Unity's GUI.Button takes
            // the hot control on the press and returns true only when the button is released
            // inside the rect.
            if (e == null || e.type != EventType.MouseDown || e.button != 0 || !enabled) return false;
            Vector2 p = MouseGUI();
            if (!screen.Contains(p) || (clip.HasValue && !clip.Value.Contains(p))) return false;
            e.Use(); changed = true;
            GUIUtility.hotControl = s_LastId;
            return true;
        }

        static void Record(string kind, Rect screen, string text, GUIStyle style, GUIStyle standard, string extra = null)
        {
            if (clip.HasValue && !clip.Value.Overlaps(screen)) return;
            string line = string.Format(CultureInfo.InvariantCulture, "{0} {1:0},{2:0},{3:0},{4:0} \"{5}\"", kind, screen.x, screen.y, screen.width, screen.height, (text ?? "").Replace("\n", "\\n"));
            if (style != null && style != standard && !string.IsNullOrEmpty(style.name)) line += " style=" + style.name;
            if (style != null && style.normal.background != null) line += " bg=" + style.normal.background.name;
            if (color.a < 1f) line += string.Format(CultureInfo.InvariantCulture, " alpha={0:0.##}", color.a);
            if (!enabled) line += " disabled";
            if (extra != null) line += " " + extra;
            GUIFrame.Add(line);
        }
        static string Text(GUIContent c) => c == null ? "" : c.text.Length == 0 && c.image != null ? c.image.name : c.text;

        public static void Label(Rect position, string text) { Label(position, new GUIContent(text), skin.label); }
        public static void Label(Rect position, string text, GUIStyle style) { Label(position, new GUIContent(text), style); }
        public static void Label(Rect position, GUIContent content, GUIStyle style) { NextId(); Record("Label", ToScreen(position), Text(content), style, skin.label); }

        public static void Box(Rect position, string text) { Box(position, new GUIContent(text), skin.box); }
        public static void Box(Rect position, string text, GUIStyle style) { Box(position, new GUIContent(text), style); }
        public static void Box(Rect position, GUIContent content, GUIStyle style) { NextId(); Record("Box", ToScreen(position), Text(content), style, skin.box); }

        public static bool Button(Rect position, string text) { return Button(position, new GUIContent(text), skin.button); }
        public static bool Button(Rect position, string text, GUIStyle style) { return Button(position, new GUIContent(text), style); }
        public static bool Button(Rect position, GUIContent content, GUIStyle style)
        {
            NextId();
            Rect s = ToScreen(position);
            Record("Button", s, Text(content), style, skin.button);
            return Clicked(s);
        }

        public static void DrawTexture(Rect position, Texture image) { Record("Texture", ToScreen(position), image != null ? image.name : "", null, null); }
        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords)
        {
            Record("Texture", ToScreen(position), image != null ? image.name : "", null, null, string.Format(CultureInfo.InvariantCulture, "uv={0:0.##},{1:0.##},{2:0.##},{3:0.##}", texCoords.x, texCoords.y, texCoords.width, texCoords.height));
        }

        // A click in the field focuses it; the focused field takes Input.inputString ("\b" deletes, new lines are dropped).
        public static string TextField(Rect position, string text) { return TextField(position, text, -1, skin.textField); }
        public static string TextField(Rect position, string text, int maxLength, GUIStyle style)
        {
            int id = NextId();
            Rect s = ToScreen(position);
            if (Clicked(s)) { GUIUtility.keyboardControl = id; GUIFrame.focusTaken = true; }
            text = text ?? "";
            if (GUIUtility.keyboardControl == id && enabled)
            {
                string before = text;
                // There is no caret or selection here: typed characters are always appended and
                // "\b" always removes the last one, whereas Unity's TextField edits at the cursor
                // and handles arrow keys, selection and the clipboard.
                foreach (char ch in GUIFrame.Typed())
                    if (ch == '\b') { if (text.Length > 0) text = text.Substring(0, text.Length - 1); }
                    else if (ch != '\n' && ch != '\r' && (maxLength < 0 || text.Length < maxLength)) text += ch;
                if (text != before) changed = true;
            }
            Record("TextField", s, text, style, skin.textField, GUIUtility.keyboardControl == id ? "focused" : null);
            return text;
        }

        public static void SetNextControlName(string name) { s_NextName = name; }
        public static void FocusControl(string name)
        {
            int id;
            if (name != null && s_Names.TryGetValue(name, out id)) GUIUtility.keyboardControl = id;
            else if (string.IsNullOrEmpty(name)) GUIUtility.keyboardControl = 0;
            else s_PendingFocus = name;
        }

        /// <summary>
        /// Groups clip only for the scroll view here; unlike Unity, scripts have no GUI.BeginGroup
        /// or GUI.EndGroup to call.
        /// </summary>
        static void BeginGroup(Rect position)
        {
            Rect s = ToScreen(position);
            s_Groups.Push(new KeyValuePair<Vector2, Rect?>(offset, clip));
            clip = clip.HasValue ? Rect.MinMaxRect(Mathf.Max(s.xMin, clip.Value.xMin), Mathf.Max(s.yMin, clip.Value.yMin), Mathf.Min(s.xMax, clip.Value.xMax), Mathf.Min(s.yMax, clip.Value.yMax)) : s;
            offset += position.position;
        }
        static void EndGroup() { if (s_Groups.Count > 0) { var g = s_Groups.Pop(); offset = g.Key; clip = g.Value; } }

        // The wheel scrolls a view under the mouse by 20 points a step, within the hidden part of viewRect.
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect)
        {
            NextId();
            Rect s = ToScreen(position);
            var e = Event.current;
            if (e != null && e.type == EventType.ScrollWheel && enabled && s.Contains(MouseGUI()) && (!clip.HasValue || clip.Value.Contains(MouseGUI())))
            {
                // Only vertical wheel scrolling exists: no scrollbars are drawn or dragged, and
                // scrollPosition.x is returned as given, unlike Unity's scroll view.
                scrollPosition.y = Mathf.Clamp(scrollPosition.y + e.delta.y * 20f, 0, Mathf.Max(0, viewRect.height - position.height));
                e.Use();
            }
            Record("ScrollView", s, "", null, null, string.Format(CultureInfo.InvariantCulture, "scroll={0:0},{1:0} view={2:0}x{3:0}", scrollPosition.x, scrollPosition.y, viewRect.width, viewRect.height));
            BeginGroup(position);
            offset += viewRect.position - scrollPosition;
            return scrollPosition;
        }
        public static void EndScrollView() { EndGroup(); }
    }

    public sealed class GUILayoutOption { }

    // A plain sequential layout: controls stack downwards from the top left of the screen, one below the other.
    public static class GUILayout
    {
        internal static float cursorY;

        /// <summary>
        /// The options are ignored, unlike Unity, where they set a control's width, height or
        /// stretching; each control here simply gets the size CalcSize gives its content.
        /// </summary>
        static Rect Next(GUIContent content, GUIStyle style, GUILayoutOption[] options)
        {
            Vector2 size = style.CalcSize(content);
            var r = new Rect(style.margin.left, cursorY + style.margin.top, size.x, size.y);
            cursorY = r.yMax + style.margin.bottom;
            return r;
        }

        public static void Label(GUIContent content, params GUILayoutOption[] options) { Label(content, GUI.skin.label, options); }
        public static void Label(GUIContent content, GUIStyle style, params GUILayoutOption[] options) { GUI.Label(Next(content, style, options), content, style); }
        public static bool Button(GUIContent content, params GUILayoutOption[] options) { return Button(content, GUI.skin.button, options); }
        public static bool Button(GUIContent content, GUIStyle style, params GUILayoutOption[] options) { return GUI.Button(Next(content, style, options), content, style); }
    }

    // The frame's IMGUI pass, called by Engine.Step around the OnGUI calls. Drawn: one line per control of the last finished frame,
    // `KIND x,y,w,h "text"` (screen pixels, origin top left, after GUI.matrix) then style=, bg=, alpha=, disabled, focused, uv=, scroll= as they apply.
    public static class GUIFrame
    {
        public static List<string> Drawn = new List<string>();
        static List<string> s_Current = new List<string>();
        internal static bool focusTaken;
        static KeyCode[] s_Keys;
        static GUIFrame() { Engine.Resetting += Reset; }

        internal static void Add(string line) { s_Current.Add(line); }
        // The frame's typed text, with Backspace and Return key presses as "\b" and "\n" when the text lacks them.
        internal static string Typed()
        {
            string t = Input.inputString;
            if (Input.GetKeyDown(KeyCode.Backspace) && t.IndexOf('\b') < 0) t += "\b";
            if ((Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)) && t.IndexOf('\n') < 0) t += "\n";
            return t;
        }

        public static void Begin()
        {
            s_Current = new List<string>();
            focusTaken = false;
            GUI.ResetFrame();
            GUILayout.cursorY = 0;
            Event.current = FrameEvent();
        }

        // Per OnGUI call, as Unity does: skin, matrix, colours, enabled and the layout start over.
        public static void BeginOnGUI() { GUI.ResetState(); GUILayout.cursorY = 0; }

        public static void End()
        {
            if (Input.GetMouseButtonDown(0) && !focusTaken) GUIUtility.keyboardControl = 0;
            if (Input.GetMouseButtonUp(0)) GUIUtility.hotControl = 0;
            Drawn = s_Current;
        }

        // On Engine.Reset: no focus, no skin, nothing drawn.
        static void Reset() { GUIUtility.keyboardControl = GUIUtility.hotControl = 0; GUI.ResetFrame(); Drawn = new List<string>(); s_Current = new List<string>(); Event.current = null; }

        // This frame's input as one event: a mouse press or release, else a key press, else the wheel, else a repaint.
        static Event FrameEvent()
        {
            // Unity calls OnGUI several times a frame, with a Layout and a Repaint pass plus one
            // call per input event; here a single event stands for the whole frame, so a mouse
            // press hides any key press or wheel movement in the same frame.
            var e = new Event { mousePosition = GUI.MouseGUI() };
            for (int b = 0; b < 3; b++)
            {
                if (Input.GetMouseButtonDown(b)) { e.type = EventType.MouseDown; e.button = b; return e; }
                if (Input.GetMouseButtonUp(b)) { e.type = EventType.MouseUp; e.button = b; return e; }
            }
            if (s_Keys == null) s_Keys = ((KeyCode[])Enum.GetValues(typeof(KeyCode))).Where(k => k != KeyCode.None && k < KeyCode.Mouse0).Distinct().ToArray();
            foreach (var k in s_Keys)
                if (Input.GetKeyDown(k)) { e.type = EventType.KeyDown; e.keyCode = k; return e; }
            float wheel = Input.mouseScrollDelta.y;
            if (wheel != 0) { e.type = EventType.ScrollWheel; e.delta = new Vector2(0, -wheel); }
            return e;
        }
    }
}
