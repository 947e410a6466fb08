// Engine stand-in: UnityEngine.Events (UnityEvent with runtime listeners) and UnityEngine.EventSystems (selection, pointer enter
// and exit, handlers, EventTrigger, ExecuteEvents.Press for the player).
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    // Instantiate copies the listeners, pointing those on objects inside the copy to their copies, as Unity does with
    // persistent (scene-wired) listeners; the player wires scene buttons with AddListener.
    [Serializable]
    public abstract class UnityEventBase
    {
        internal List<Delegate> calls = new List<Delegate>();
        internal List<Delegate> Calls => calls ?? (calls = new List<Delegate>());
        protected void Add(Delegate d) { if (d != null) Calls.Add(d); }
        protected void Remove(Delegate d) { Calls.Remove(d); }
        public void RemoveAllListeners() { Calls.Clear(); }
        internal Delegate[] Snapshot() { return Calls.ToArray(); }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }
        public void RemoveListener(UnityAction call) { Remove(call); }
        public void Invoke() { foreach (UnityAction a in Snapshot()) a(); }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { Add(call); }
        public void RemoveListener(UnityAction<T0> call) { Remove(call); }
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in Snapshot()) a(arg0); }
    }

    [Serializable]
    public abstract class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) { Add(call); }
        public void RemoveListener(UnityAction<T0, T1, T2> call) { Remove(call); }
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) { foreach (UnityAction<T0, T1, T2> a in Snapshot()) a(arg0, arg1, arg2); }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

    public class BaseEventData
    {
        readonly EventSystem m_EventSystem;
        public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }
        public GameObject selectedObject => m_EventSystem != null ? m_EventSystem.currentSelectedGameObject : null;
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position;
        public InputButton button;
        public GameObject pointerPress;
    }

    public class UIBehaviour : MonoBehaviour
    {
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        public virtual bool IsActive() { return isActiveAndEnabled; }
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> s_Systems = new List<EventSystem>();
        GameObject m_Selected;
        bool m_Selecting;

        public static EventSystem current
        {
            get { s_Systems.RemoveAll(e => e == null); return s_Systems.Count > 0 ? s_Systems[0] : null; }
            set { s_Systems.Remove(value); if (value != null) s_Systems.Insert(0, value); }
        }
        public GameObject currentSelectedGameObject => m_Selected != null ? m_Selected : null;
        public bool alreadySelecting => m_Selecting;

        protected override void OnEnable() { s_Systems.Remove(this); s_Systems.Add(this); }
        protected override void OnDisable() { s_Systems.Remove(this); }

        // As the input module does each frame: the pointer is over the topmost UI graphic under the mouse (the last in
        // hierarchy order; overlay canvases, so screen and world points coincide) and its parents. Those it leaves get
        // OnPointerExit, those it enters OnPointerEnter.
        List<GameObject> m_Hovered = new List<GameObject>();
        void Update()
        {
            var data = new PointerEventData(this) { position = Input.mousePosition };
            Transform top = null;
            foreach (var g in Object.FindObjectsOfType<Graphic>())
            {
                var rt = g.transform as RectTransform;
                Vector2 p;
                if (g.enabled && rt != null && RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, data.position, null, out p) && rt.rect.Contains(p)
                    && (top == null || string.CompareOrdinal(Order(rt), Order(top)) > 0)) top = rt;
            }
            var over = new List<GameObject>();
            for (var t = top; t != null; t = t.parent) over.Add(t.gameObject);
            foreach (var go in m_Hovered) if (!over.Contains(go)) ExecuteEvents.Execute<IPointerExitHandler>(go, data, (h, d) => h.OnPointerExit((PointerEventData)d));
            foreach (var go in over) if (!m_Hovered.Contains(go)) ExecuteEvents.Execute<IPointerEnterHandler>(go, data, (h, d) => h.OnPointerEnter((PointerEventData)d));
            m_Hovered = over;
        }
        static string Order(Transform t) { return t.parent == null ? "" : Order(t.parent) + (char)(t.GetSiblingIndex() + 1); }

        public void SetSelectedGameObject(GameObject selected) { SetSelectedGameObject(selected, new BaseEventData(this)); }
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_Selecting) { Debug.LogError("Attempting to select " + selected + "while already selecting an object."); return; }
            if (selected == m_Selected) return;
            m_Selecting = true;
            try
            {
                if (pointer == null) pointer = new BaseEventData(this);
                ExecuteEvents.Execute<IDeselectHandler>(m_Selected, pointer, (h, d) => h.OnDeselect(d));
                m_Selected = selected;
                ExecuteEvents.Execute<ISelectHandler>(m_Selected, pointer, (h, d) => h.OnSelect(d));
            }
            finally { m_Selecting = false; }
        }
    }

    /// <summary>
    /// Only pointer enter and exit exist here; Unity's EventTriggerType also lists click, press,
    /// drag, drop, scroll, select and more, and its EventTrigger answers all of them.
    /// </summary>
    public enum EventTriggerType { PointerEnter = 0, PointerExit = 1 }

    // The scene's pointer events: each entry calls its listeners when the pointer enters or leaves the object.
    public class EventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [Serializable] public class TriggerEvent : UnityEvent<BaseEventData> { }
        [Serializable] public class Entry { public EventTriggerType eventID; public TriggerEvent callback = new TriggerEvent(); }
        public List<Entry> triggers = new List<Entry>();
        void Execute(EventTriggerType id, BaseEventData data) { foreach (var e in triggers) if (e.eventID == id) e.callback.Invoke(data); }
        public virtual void OnPointerEnter(PointerEventData eventData) { Execute(EventTriggerType.PointerEnter, eventData); }
        public virtual void OnPointerExit(PointerEventData eventData) { Execute(EventTriggerType.PointerExit, eventData); }
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (target == null || !target.activeInHierarchy) return false;
            var found = new List<T>();
            foreach (Component c in target.GetComponents<Component>())
                if (c is T h && (!(c is Behaviour b) || b.isActiveAndEnabled)) found.Add(h);
            // As in Unity, a handler that throws is logged and the others still run.
            foreach (T h in found) { try { functor(h, eventData); } catch (Exception e) { Debug.LogException(e); } }
            return found.Count > 0;
        }

        public static EventFunction<IPointerClickHandler> pointerClickHandler => (h, d) => h.OnPointerClick((PointerEventData)d);

        // Not Unity: the player's `press OBJECT [OPTION]`. A Dropdown picks OPTION (its text or index), a Slider takes OPTION as
        // its value, an InputField gets selected and focused; else the object's pointer click handlers run (a Button's onClick).
        // Only active, interactable objects take it; false when nothing did.
        public static bool Press(GameObject target, string option)
        {
            if (target == null || !target.activeInHierarchy) return false;
            var es = EventSystem.current;
            var sel = target.GetComponent<Selectable>();
            if (sel != null && !sel.IsInteractable()) return false;
            var dd = target.GetComponent<Dropdown>();
            if (dd != null)
            {
                int i = dd.options.FindIndex(o => o.text == option);
                if (i < 0 && !int.TryParse(option, out i)) return false;
                if (i < 0 || i >= dd.options.Count) return false;
                dd.value = i;
                return true;
            }
            var slider = target.GetComponent<Slider>();
            if (slider != null)
            {
                float f;
                if (!float.TryParse(option, NumberStyles.Float, CultureInfo.InvariantCulture, out f)) return false;
                slider.value = f;
                return true;
            }
            var input = target.GetComponent<InputField>();
            if (input != null)
            {
                if (es != null) es.SetSelectedGameObject(target); else input.Select();
                input.ActivateInputField();
                return true;
            }
            var data = new PointerEventData(es) { button = PointerEventData.InputButton.Left, pointerPress = target, position = Input.mousePosition };
            if (sel != null && es != null && sel.navigation.mode != Navigation.Mode.None) es.SetSelectedGameObject(target, data);
            return Execute(target, data, pointerClickHandler);
        }
    }
}
