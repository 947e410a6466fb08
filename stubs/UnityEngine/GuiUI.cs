// Engine stand-in: UnityEngine.UI components. They keep state and raise their events; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public static class RectTransformUtility
    {
        // With no camera (an overlay canvas) world and screen points coincide.
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) { return cam == null ? (Vector2)worldPoint : (Vector2)cam.WorldToScreenPoint(worldPoint); }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            Vector3 world = new Vector3(screenPoint.x, screenPoint.y, rect.position.z);
            if (cam != null)
            {
                Ray ray = cam.ScreenPointToRay(screenPoint);
                float enter;
                if (!new Plane(rect.rotation * Vector3.back, rect.position).Raycast(ray, out enter)) return false;
                world = ray.GetPoint(enter);
            }
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] protected Color m_Color = Color.white;
        public virtual Color color { get { return m_Color; } set { m_Color = value; } }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        [SerializeField] protected string m_Text = "";
        public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
        public Font font;
        public int fontSize = 14;
        public TextAnchor alignment;
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture;
        public Rect uvRect = new Rect(0, 0, 1, 1);
    }

    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, disabledColor;
        public float colorMultiplier, fadeDuration;
        public static ColorBlock defaultColorBlock => new ColorBlock { normalColor = new Color32(255, 255, 255, 255), highlightedColor = new Color32(245, 245, 245, 255), pressedColor = new Color32(200, 200, 200, 255), disabledColor = new Color32(200, 200, 200, 128), colorMultiplier = 1, fadeDuration = 0.1f };
    }

    public struct Navigation
    {
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        public Mode mode;
        public Selectable selectOnUp, selectOnDown, selectOnLeft, selectOnRight;
        public static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };
    }

    public class Selectable : UIBehaviour, ISelectHandler, IDeselectHandler
    {
        [SerializeField] protected bool m_Interactable = true;
        public Navigation navigation = Navigation.defaultNavigation;
        public ColorBlock colors = ColorBlock.defaultColorBlock;
        public virtual bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
        /// <summary>
        /// Only this component's own flag and active state count here; Unity also checks the
        /// interactable flag of parent CanvasGroups.
        /// </summary>
        public virtual bool IsInteractable() { return m_Interactable && isActiveAndEnabled; }

        public virtual void Select()
        {
            var es = EventSystem.current;
            if (es != null && !es.alreadySelecting) es.SetSelectedGameObject(gameObject);
        }
        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }

        // Explicit navigation names the next one; otherwise the nearest active, interactable Selectable below this one.
        public Selectable FindSelectableOnDown()
        {
            // Candidates are ranked by plain distance between transform positions, whereas Unity
            // scores them by direction and measures from the edges of their rects.
            if (navigation.mode == Navigation.Mode.Explicit) return navigation.selectOnDown;
            if (navigation.mode == Navigation.Mode.None || navigation.mode == Navigation.Mode.Horizontal) return null;
            Vector3 here = transform.position;
            return Object.FindObjectsOfType<Selectable>().Where(s => s != this && s.IsInteractable() && s.navigation.mode != Navigation.Mode.None && s.transform.position.y < here.y)
                .OrderBy(s => (s.transform.position - here).sqrMagnitude).FirstOrDefault();
        }
    }

    /// <summary>
    /// Unity's Button also implements ISubmitHandler, so the Submit input presses it; this one
    /// reacts only to pointer clicks.
    /// </summary>
    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable()) onClick.Invoke(); }
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        [SerializeField] protected float m_MinValue, m_MaxValue = 1, m_Value;
        [SerializeField] protected bool m_WholeNumbers;
        public SliderEvent onValueChanged = new SliderEvent();
        public float minValue { get { return m_MinValue; } set { m_MinValue = value; Set(m_Value); } }
        public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; Set(m_Value); } }
        public bool wholeNumbers { get { return m_WholeNumbers; } set { m_WholeNumbers = value; Set(m_Value); } }
        public virtual float value { get { return m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; } set { Set(value); } }
        protected virtual void Set(float input, bool sendCallback = true)
        {
            float v = Mathf.Clamp(input, Mathf.Min(m_MinValue, m_MaxValue), Mathf.Max(m_MinValue, m_MaxValue));
            if (m_WholeNumbers) v = Mathf.Round(v);
            if (m_Value == v) return;
            m_Value = v;
            if (sendCallback) onValueChanged.Invoke(v);
        }
    }

    public class Scrollbar : Selectable
    {
        [Serializable] public class ScrollEvent : UnityEvent<float> { }
        [SerializeField] protected float m_Value;
        public ScrollEvent onValueChanged = new ScrollEvent();
        public float value { get { return m_Value; } set { float v = Mathf.Clamp01(value); if (v == m_Value) return; m_Value = v; onValueChanged.Invoke(v); } }
    }

    // verticalNormalizedPosition 1 shows the top of the content, 0 the bottom; the content is moved to match.
    public class ScrollRect : UIBehaviour
    {
        /// <summary>
        /// The content moves only through verticalNormalizedPosition: there is no wheel, drag,
        /// inertia or horizontal scrolling, all of which Unity's ScrollRect provides.
        /// </summary>
        public RectTransform content, viewport;
        float Hidden => content == null ? 0 : Mathf.Max(0, content.rect.height - ((viewport != null ? viewport : transform as RectTransform)?.rect.height ?? 0));
        public float verticalNormalizedPosition
        {
            get { float h = Hidden; return h <= 0 ? 1 : Mathf.Clamp01(1 - content.anchoredPosition.y / h); }
            set
            {
                if (content == null) return;
                content.anchoredPosition = new Vector2(content.anchoredPosition.x, Hidden * (1 - Mathf.Clamp01(value)));
            }
        }
    }

    // While focused (ActivateInputField, selection, or a click) it takes Input.inputString each frame: "\b" deletes,
    // Enter ends the edit (onEndEdit) unless multi-line, Escape ends it restoring the text from before.
    // Focusing selects all the text, as onFocusSelectAll does: the first key typed replaces it.
    public class InputField : Selectable, IPointerClickHandler
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        static InputField s_Focused;

        [SerializeField] protected string m_Text = "";
        public Text textComponent;
        public Graphic placeholder;
        public ContentType contentType;
        public LineType lineType;
        public int characterLimit;
        public SubmitEvent onEndEdit = new SubmitEvent();
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        [EngineState] string m_Original;
        [EngineState] int m_Caret;
        [EngineState] bool m_AllSelected;

        public bool isFocused => s_Focused == this;
        public bool multiLine => lineType != LineType.SingleLine;
        int caretPosition => Mathf.Clamp(m_Caret, 0, m_Text.Length);
        public string text
        {
            get { return m_Text; }
            set
            {
                string v = value ?? "";
                if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
                if (!multiLine) v = v.Replace("\n", "").Replace("\r", "");
                if (v == m_Text) return;
                m_Text = v; m_Caret = v.Length;
                Shown();
                onValueChanged.Invoke(v);
            }
        }

        void Shown()
        {
            if (textComponent != null) textComponent.text = contentType == ContentType.Password || contentType == ContentType.Pin ? new string('*', m_Text.Length) : m_Text;
            if (placeholder != null) placeholder.enabled = m_Text.Length == 0;
        }

        protected override void Start() { Shown(); }

        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable() || isFocused) return;
            if (s_Focused != null) s_Focused.DeactivateInputField();
            s_Focused = this; m_Original = m_Text; m_Caret = m_Text.Length; m_AllSelected = true;
        }
        public void DeactivateInputField()
        {
            if (!isFocused) return;
            s_Focused = null;
            onEndEdit.Invoke(m_Text);
        }
        public override void OnSelect(BaseEventData eventData) { ActivateInputField(); }
        public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); }
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) ActivateInputField(); }
        protected override void OnDisable() { if (isFocused) s_Focused = null; }

        protected virtual void LateUpdate()
        {
            if (!isFocused) return;
            if (!IsActive() || !IsInteractable()) { s_Focused = null; return; }
            if (Input.GetKeyDown(KeyCode.Escape)) { text = m_Original; DeactivateInputField(); return; }
            // Arrow keys, Home and End are not read, so the caret moves only as characters are
            // inserted or deleted, unlike Unity's InputField.
            foreach (char ch in GUIFrame.Typed())
            {
                if (m_AllSelected && ch != '\n' && ch != '\r') { m_AllSelected = false; text = ""; if (ch == '\b') continue; }
                if (ch == '\b') { int c = caretPosition; if (c > 0) { text = m_Text.Remove(c - 1, 1); m_Caret = c - 1; } continue; }
                if ((ch == '\n' || ch == '\r') && lineType != LineType.MultiLineNewline) { DeactivateInputField(); return; }
                if (characterLimit > 0 && m_Text.Length >= characterLimit) continue;
                if (!Accepts(ch)) continue;
                int at = caretPosition;
                text = m_Text.Insert(at, ch.ToString());
                m_Caret = at + 1;
            }
        }

        bool Accepts(char ch)
        {
            // Only these four content types filter characters; Name, EmailAddress and the rest
            // accept every character here, while Unity also validates names and email addresses.
            switch (contentType)
            {
                case ContentType.IntegerNumber: return char.IsDigit(ch) || (ch == '-' && caretPosition == 0 && !m_Text.Contains("-"));
                case ContentType.DecimalNumber: return char.IsDigit(ch) || (ch == '-' && caretPosition == 0 && !m_Text.Contains("-")) || (ch == '.' && !m_Text.Contains("."));
                case ContentType.Pin: return char.IsDigit(ch);
                case ContentType.Alphanumeric: return char.IsLetterOrDigit(ch);
                default: return true;
            }
        }
    }

    /// <summary>
    /// Clicking does not open an option list, as it does in Unity's Dropdown; a choice is made only
    /// by setting value.
    /// </summary>
    public class Dropdown : Selectable
    {
        [Serializable] public class OptionData
        {
            public string text;
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
        }
        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        public Text captionText;
        public List<OptionData> options = new List<OptionData>();
        public DropdownEvent onValueChanged = new DropdownEvent();
        [SerializeField] protected int m_Value;

        public int value
        {
            get { return m_Value; }
            set
            {
                if (value == m_Value || options.Count == 0) return;
                m_Value = Mathf.Clamp(value, 0, options.Count - 1);
                RefreshShownValue();
                onValueChanged.Invoke(m_Value);
            }
        }

        public void RefreshShownValue()
        {
            OptionData d = m_Value >= 0 && m_Value < options.Count ? options[m_Value] : null;
            if (captionText != null) captionText.text = d != null && d.text != null ? d.text : "";
        }
        public void AddOptions(List<string> options) { this.options.AddRange(options.Select(o => new OptionData(o))); RefreshShownValue(); }
        public void ClearOptions() { options.Clear(); m_Value = 0; RefreshShownValue(); }
    }

    public class LayoutElement : UIBehaviour
    {
        public float minWidth = -1, minHeight = -1, preferredWidth = -1, preferredHeight = -1;
    }
}
