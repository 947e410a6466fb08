// Engine stand-in (CORE): GameObject, Component, Behaviour, MonoBehaviour, ScriptableObject: the object model and messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [EngineState] internal List<Component> components = new List<Component>();
        [EngineState] internal bool activeSelf0 = true, keepOnLoad;
        [EngineState] Transform tr;
        string tagName = "Untagged";
        public int layer;
        public bool isStatic;

        internal GameObject(string name, Type transformType, bool bare)
        {
            this.name = name;
            tr = (Transform)Activator.CreateInstance(transformType ?? typeof(Transform), true);
            tr.Attach(this);
            Engine.objects.Add(this);
        }
        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, null, true) { }
        public GameObject(string name, params Type[] components) : this(name, null, true) { foreach (var t in components) AddComponent(t); }

        public GameObject gameObject { get { return this; } }
        public Transform transform { get { return tr; } }
        /// <summary>
        /// Any string is accepted here, and null becomes "Untagged", whereas Unity throws when the
        /// tag is not defined in the project.
        /// </summary>
        public string tag { get { return tagName; } set { tagName = value ?? "Untagged"; } }
        public bool CompareTag(string tag) { return tagName == tag; }
        public bool activeSelf { get { return activeSelf0; } }
        public bool activeInHierarchy { get { return activeSelf0 && (tr.parentT == null || tr.parentT.gameObject.activeInHierarchy); } }
        public bool active { get { return activeInHierarchy; } set { SetActive(value); } }
        public void SetActive(bool value) { if (activeSelf0 == value || destroyed) return; activeSelf0 = value; RefreshTree(); }
        public void SetActiveRecursively(bool state) { activeSelf0 = state; foreach (Transform c in tr) c.gameObject.SetActiveRecursively(state); RefreshTree(); }

        // Sends Awake/OnEnable/OnDisable to the behaviours of this object and its children after a change of activity.
        internal void RefreshTree()
        {
            if (destroyed) return;
            foreach (var c in components.ToArray()) c.EngineRefresh();
            foreach (var ch in tr.children.ToArray()) ch.gameObject.RefreshTree();
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(tr is RectTransform)) tr = tr.ReplaceWith(new RectTransform());
                return tr;
            }
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (t != null && GetComponent(t) == null) AddComponent(t);
            var c = (Component)Activator.CreateInstance(type, true);
            c.Attach(this);
            c.EngineRefresh();
            return c;
        }

        public T GetComponent<T>() { foreach (var c in components) if (c is T t && !c.destroyed) return t; return default(T); }
        public Component GetComponent(Type type) { return components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed); }
        public Component GetComponent(string type) { return components.FirstOrDefault(c => (c.GetType().Name == type || c.GetType().FullName == type) && !c.destroyed); }
        public T[] GetComponents<T>() { return components.Where(c => !c.destroyed).OfType<T>().ToArray(); }
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }
        public Component[] GetComponents(Type type) { return components.Where(c => type.IsInstanceOfType(c) && !c.destroyed).ToArray(); }

        internal IEnumerable<Component> Below(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            foreach (var c in components.ToArray()) if (!c.destroyed) yield return c;
            foreach (var ch in tr.children.ToArray()) foreach (var c in ch.gameObject.Below(includeInactive)) yield return c;
        }
        internal IEnumerable<Component> Above()
        {
            for (var t = tr; t != null; t = t.parentT)
                if (t.gameObject.activeInHierarchy) foreach (var c in t.gameObject.components) if (!c.destroyed) yield return c;
        }
        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return Below(includeInactive).OfType<T>().FirstOrDefault(); }
        public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }
        public Component GetComponentInChildren(Type type, bool includeInactive) { return Below(includeInactive).FirstOrDefault(type.IsInstanceOfType); }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return Below(includeInactive).OfType<T>().ToArray(); }
        public void GetComponentsInChildren<T>(List<T> results) { GetComponentsInChildren(false, results); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public Component[] GetComponentsInChildren(Type type) { return GetComponentsInChildren(type, false); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive) { return Below(includeInactive).Where(type.IsInstanceOfType).ToArray(); }
        public T GetComponentInParent<T>() { return Above().OfType<T>().FirstOrDefault(); }
        public Component GetComponentInParent(Type type) { return Above().FirstOrDefault(type.IsInstanceOfType); }
        public T[] GetComponentsInParent<T>() { return GetComponentsInParent<T>(false); }
        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            var r = new List<T>();
            for (var t = tr; t != null; t = t.parentT) if (includeInactive || t.gameObject.activeInHierarchy) r.AddRange(t.gameObject.GetComponents<T>());
            return r.ToArray();
        }
        public Component[] GetComponentsInParent(Type type, bool includeInactive = false) { return GetComponentsInParent<Component>(includeInactive).Where(type.IsInstanceOfType).ToArray(); }

        // Messages: every MonoBehaviour of an active object that has the method (any access level) receives it.
        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { Deliver(new[] { this }, methodName, value, options); }
        public void SendMessageUpwards(string methodName) { SendMessageUpwards(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessageUpwards(string methodName, object value) { SendMessageUpwards(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessageUpwards(string methodName, SendMessageOptions options) { SendMessageUpwards(methodName, null, options); }
        public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
        {
            var l = new List<GameObject>(); for (var t = tr; t != null; t = t.parentT) l.Add(t.gameObject);
            Deliver(l, methodName, value, options);
        }
        public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void BroadcastMessage(string methodName, object value) { BroadcastMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }
        public void BroadcastMessage(string methodName, object value, SendMessageOptions options)
        {
            Deliver(Below(false).Select(c => c.gameObject).Distinct(), methodName, value, options);
        }
        void Deliver(IEnumerable<GameObject> gos, string methodName, object value, SendMessageOptions options)
        {
            bool got = false;
            foreach (var go in gos.ToArray())
                if (go.activeInHierarchy)
                    foreach (var mb in go.components.OfType<MonoBehaviour>().ToArray())
                        if (!mb.destroyed && Engine.Call(mb, methodName, value, true)) got = true;
            if (!got && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public static GameObject Find(string name)
        {
            if (name == null) return null;
            var path = name.Trim('/').Split('/');
            foreach (var go in Engine.objects.ToArray())
            {
                if (go.destroyed || go.name != path[path.Length - 1] || !go.activeInHierarchy) continue;
                var t = go.tr; int i = path.Length - 1;
                while (i > 0 && t.parentT != null && t.parentT.name == path[i - 1]) { t = t.parentT; i--; }
                if (i == 0 && (!name.StartsWith("/") || t.parentT == null)) return go;
            }
            return null;
        }
        // A unit shape with a mesh (a box's corners and faces, or a flat square for Plane and Quad), a renderer and Unity's collider for it.
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            bool flat = type == PrimitiveType.Plane || type == PrimitiveType.Quad, tall = type == PrimitiveType.Capsule || type == PrimitiveType.Cylinder;
            var e = type == PrimitiveType.Plane ? new Vector3(5, 0, 5) : type == PrimitiveType.Quad ? new Vector3(0.5f, 0.5f, 0) : new Vector3(0.5f, tall ? 1 : 0.5f, 0.5f);
            var mesh = new Mesh { name = type.ToString() };
            if (flat)
            {
                mesh.vertices = type == PrimitiveType.Plane ? new[] { new Vector3(-5, 0, -5), new Vector3(5, 0, -5), new Vector3(-5, 0, 5), new Vector3(5, 0, 5) }
                    : new[] { new Vector3(-0.5f, -0.5f, 0), new Vector3(0.5f, -0.5f, 0), new Vector3(-0.5f, 0.5f, 0), new Vector3(0.5f, 0.5f, 0) };
                mesh.triangles = new[] { 0, 2, 3, 0, 3, 1 };
            }
            else
            {
                // The corners of a box with half-extents e are built for every shape that is not
                // flat, so spheres, capsules and cylinders get box meshes here. A capsule or
                // cylinder is a 1 by 2 by 1 box, unlike Unity, which builds rounded meshes for
                // these.
                mesh.vertices = Enumerable.Range(0, 8).Select(i => new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)).ToArray();
                mesh.triangles = new[] { 0, 2, 3, 0, 3, 1, 4, 5, 7, 4, 7, 6, 0, 4, 6, 0, 6, 2, 1, 3, 7, 1, 7, 5, 0, 1, 5, 0, 5, 4, 2, 6, 7, 2, 7, 3 };
            }
            mesh.RecalculateBounds(); mesh.RecalculateNormals();
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = "Default-Material" };
            if (type == PrimitiveType.Cube) go.AddComponent<BoxCollider>();
            else if (type == PrimitiveType.Sphere) go.AddComponent<SphereCollider>();
            else if (tall) go.AddComponent<CapsuleCollider>();
            else go.AddComponent<MeshCollider>().sharedMesh = mesh;
            return go;
        }
        public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
        public static GameObject FindGameObjectWithTag(string tag) { return FindGameObjectsWithTag(tag).FirstOrDefault(); }
        /// <summary>
        /// A tag that is not defined gives an empty array in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) { return Engine.objects.Where(g => !g.destroyed && g.tagName == tag && g.activeInHierarchy).ToArray(); }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            foreach (var ch in tr.children.ToArray()) ch.gameObject.DestroyNow();
            for (int i = components.Count - 1; i > 0; i--) components[i].DestroyNow();
            tr.SetParentRaw(null);
            tr.destroyed = destroyed = true;
            Engine.objects.Remove(this);
        }
    }

    public class Component : Object
    {
        [EngineState] internal GameObject gameObjectRef;
        internal void Attach(GameObject go) { gameObjectRef = go; go.components.Add(this); if (this is MonoBehaviour mb) Engine.behaviours.Add(mb); }
        internal virtual void EngineRefresh() { }
        internal override void DestroyNow()
        {
            if (destroyed) return;
            if (this is Transform) { gameObjectRef.DestroyNow(); return; }
            destroyed = true;
            gameObjectRef?.components.Remove(this);
        }

        public GameObject gameObject { get { return gameObjectRef; } }
        public Transform transform { get { return gameObjectRef?.transform; } }
        public override string name { get { return gameObjectRef != null ? gameObjectRef.name : base.name; } set { if (gameObjectRef != null) gameObjectRef.name = value; else base.name = value; } }
        public string tag { get { return gameObjectRef.tag; } set { gameObjectRef.tag = value; } }
        public bool CompareTag(string tag) { return gameObjectRef.CompareTag(tag); }

        public T GetComponent<T>() { return gameObjectRef.GetComponent<T>(); }
        public Component GetComponent(Type type) { return gameObjectRef.GetComponent(type); }
        public Component GetComponent(string type) { return gameObjectRef.GetComponent(type); }
        public T[] GetComponents<T>() { return gameObjectRef.GetComponents<T>(); }
        public void GetComponents<T>(List<T> results) { gameObjectRef.GetComponents(results); }
        public Component[] GetComponents(Type type) { return gameObjectRef.GetComponents(type); }
        public T GetComponentInChildren<T>() { return gameObjectRef.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return gameObjectRef.GetComponentInChildren<T>(includeInactive); }
        public Component GetComponentInChildren(Type type) { return gameObjectRef.GetComponentInChildren(type); }
        public Component GetComponentInChildren(Type type, bool includeInactive) { return gameObjectRef.GetComponentInChildren(type, includeInactive); }
        public T[] GetComponentsInChildren<T>() { return gameObjectRef.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObjectRef.GetComponentsInChildren<T>(includeInactive); }
        public void GetComponentsInChildren<T>(List<T> results) { gameObjectRef.GetComponentsInChildren(results); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { gameObjectRef.GetComponentsInChildren(includeInactive, results); }
        public Component[] GetComponentsInChildren(Type type) { return gameObjectRef.GetComponentsInChildren(type); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive) { return gameObjectRef.GetComponentsInChildren(type, includeInactive); }
        public T GetComponentInParent<T>() { return gameObjectRef.GetComponentInParent<T>(); }
        public Component GetComponentInParent(Type type) { return gameObjectRef.GetComponentInParent(type); }
        public T[] GetComponentsInParent<T>() { return gameObjectRef.GetComponentsInParent<T>(); }
        public T[] GetComponentsInParent<T>(bool includeInactive) { return gameObjectRef.GetComponentsInParent<T>(includeInactive); }
        public Component[] GetComponentsInParent(Type type, bool includeInactive = false) { return gameObjectRef.GetComponentsInParent(type, includeInactive); }

        public void SendMessage(string methodName) { gameObjectRef.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { gameObjectRef.SendMessage(methodName, value); }
        public void SendMessage(string methodName, SendMessageOptions options) { gameObjectRef.SendMessage(methodName, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { gameObjectRef.SendMessage(methodName, value, options); }
        public void SendMessageUpwards(string methodName) { gameObjectRef.SendMessageUpwards(methodName); }
        public void SendMessageUpwards(string methodName, object value) { gameObjectRef.SendMessageUpwards(methodName, value); }
        public void SendMessageUpwards(string methodName, SendMessageOptions options) { gameObjectRef.SendMessageUpwards(methodName, options); }
        public void SendMessageUpwards(string methodName, object value, SendMessageOptions options) { gameObjectRef.SendMessageUpwards(methodName, value, options); }
        public void BroadcastMessage(string methodName) { gameObjectRef.BroadcastMessage(methodName); }
        public void BroadcastMessage(string methodName, object value) { gameObjectRef.BroadcastMessage(methodName, value); }
        public void BroadcastMessage(string methodName, SendMessageOptions options) { gameObjectRef.BroadcastMessage(methodName, options); }
        public void BroadcastMessage(string methodName, object value, SendMessageOptions options) { gameObjectRef.BroadcastMessage(methodName, value, options); }
    }

    public class Behaviour : Component
    {
        bool enabledField = true;
        public bool enabled { get { return enabledField; } set { if (enabledField == value) return; enabledField = value; EngineRefresh(); } }
        public bool isActiveAndEnabled { get { return enabledField && gameObjectRef != null && gameObjectRef.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        [EngineState] internal bool awoken, live, started;
        public bool useGUILayout = true;

        // Awake once the object is first active; OnEnable/OnDisable whenever "enabled and active" changes.
        internal override void EngineRefresh()
        {
            if (destroyed || gameObjectRef == null) return;
            bool act = gameObjectRef.activeInHierarchy;
            if (act && !awoken) { awoken = true; Engine.Call(this, "Awake", null, false); if (destroyed) return; act = gameObjectRef.activeInHierarchy; }
            bool should = act && enabled;
            if (should && !live) { live = true; Engine.Call(this, "OnEnable", null, false); }
            else if (!should && live) { live = false; Engine.Call(this, "OnDisable", null, false); }
            if (!act) Engine.StopCoroutines(this, null);
        }
        internal override void DestroyNow()
        {
            if (destroyed) return;
            if (live) { live = false; Engine.Call(this, "OnDisable", null, false); }
            if (awoken) Engine.Call(this, "OnDestroy", null, false);
            Engine.StopCoroutines(this, null);
            Engine.CancelInvokes(this, null);
            Engine.behaviours.Remove(this);
            base.DestroyNow();
        }

        public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine, null); }
        public Coroutine StartCoroutine_Auto(IEnumerator routine) { return StartCoroutine(routine); }
        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = Engine.FindMethod(GetType(), methodName, true);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            var e = m.Invoke(this, m.GetParameters().Length == 1 ? new[] { value } : null) as IEnumerator;
            return e == null ? null : Engine.StartCoroutine(this, e, methodName);
        }
        public void StopCoroutine(IEnumerator routine) { if (routine != null) Engine.StopCoroutines(this, routine); }
        public void StopCoroutine(Coroutine routine) { if (routine != null) Engine.StopCoroutines(this, routine); }
        public void StopCoroutine(string methodName) { if (methodName != null) Engine.StopCoroutines(this, methodName); }
        public void StopAllCoroutines() { Engine.StopCoroutines(this, null); }

        public void Invoke(string methodName, float time) { Engine.AddInvoke(this, methodName, time, -1f); }
        public void InvokeRepeating(string methodName, float time, float repeatRate) { Engine.AddInvoke(this, methodName, time, repeatRate); }
        public void CancelInvoke() { Engine.CancelInvokes(this, null); }
        public void CancelInvoke(string methodName) { Engine.CancelInvokes(this, methodName); }
        public bool IsInvoking() { return Engine.IsInvoking(this, null); }
        public bool IsInvoking(string methodName) { return Engine.IsInvoking(this, methodName); }

        public static void print(object message) { Debug.Log(message); }
    }

    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type)
        {
            var o = (ScriptableObject)Activator.CreateInstance(type, true);
            // Only Awake is called in this stub, unlike Unity, whose CreateInstance also calls
            // OnEnable.
            var m = Engine.FindMethod(type, "Awake", false); m?.Invoke(o, null);
            return o;
        }
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
    }
}
