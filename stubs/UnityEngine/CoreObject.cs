// Engine stand-in (CORE): Object with Unity's null semantics, Destroy, Instantiate (deep hierarchy copy), Find, attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }
    public enum Space { World, Self }

    public class Object
    {
        static int lastId;
        [EngineState] internal int id = System.Threading.Interlocked.Increment(ref lastId);
        [EngineState] internal bool destroyed;
        string objName = "";
        public HideFlags hideFlags;

        public virtual string name { get { return objName; } set { objName = value ?? ""; } }
        public int GetInstanceID() { return id; }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }
        public override bool Equals(object o) { return o is Object ? this == (Object)o : o == null && this == null; }
        public override int GetHashCode() { return id; }

        static bool Dead(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
        public static implicit operator bool(Object o) { return !Dead(o); }
        public static bool operator ==(Object a, Object b) { bool an = Dead(a), bn = Dead(b); return an || bn ? an && bn : ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) { return !(a == b); }

        // Destruction: deferred to the end of the frame (Engine.Step), immediate for DestroyImmediate.
        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t) { if (!Dead(obj)) Engine.ScheduleDestroy(obj, Time.time + t); }
        public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }
        /// <summary>
        /// allowDestroyingAssets is ignored here, whereas Unity refuses to destroy assets unless it
        /// is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { if (!Dead(obj)) obj.DestroyNow(); }
        public static void DestroyObject(Object obj) { Destroy(obj); }
        public static void DestroyObject(Object obj, float t) { Destroy(obj, t); }
        internal virtual void DestroyNow() { destroyed = true; }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.keepOnLoad = true;
        }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
        public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
        public static Object[] FindObjectsOfType(Type type)
        {
            var r = new List<Object>();
            foreach (var go in Engine.objects.ToArray())
                if (!go.destroyed && go.activeInHierarchy)
                {
                    if (type.IsInstanceOfType(go)) r.Add(go);
                    foreach (var c in go.components) if (!c.destroyed && type.IsInstanceOfType(c)) r.Add(c);
                }
            // An array of the type asked for, as Unity makes it, so callers may cast it (GameObject[]).
            var a = (Object[])Array.CreateInstance(type, r.Count);
            r.CopyTo(a);
            return a;
        }

        // Instantiate: GameObjects and Components copy their whole hierarchy (every field but [NonSerialized] ones); other objects (assets) are cloned shallowly.
        public static Object Instantiate(Object original) { return Clone(original, null, false, null); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Clone(original, null, false, t => { t.position = position; t.rotation = rotation; }); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return Clone(original, parent, true, t => { t.position = position; t.rotation = rotation; }); }
        public static Object Instantiate(Object original, Transform parent) { return Clone(original, parent, false, null); }
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return Clone(original, parent, instantiateInWorldSpace, null); }
        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Instantiate((Object)original, position, rotation); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Instantiate((Object)original, position, rotation, parent); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Instantiate((Object)original, parent, worldPositionStays); }

        // A shallow copy with a fresh identity; asset types with inner collections may override.
        internal virtual Object CloneAsset() { var o = (Object)MemberwiseClone(); o.id = System.Threading.Interlocked.Increment(ref lastId); o.destroyed = false; return o; }

        static Object Clone(Object original, Transform parent, bool worldStays, Action<Transform> place)
        {
            if (Dead(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null) { var a = original.CloneAsset(); a.name = original.name + "(Clone)"; return a; }
            var map = new Dictionary<object, object>(RefEq.I);
            var copy = CopyTree(srcGo, map);
            foreach (var kv in map.ToArray()) if (kv.Key is Component) CopyFields(kv.Key, kv.Value, map);
            copy.name = srcGo.name + "(Clone)";
            if (parent != null) copy.transform.Reparent(parent, worldStays);
            place?.Invoke(copy.transform);
            copy.RefreshTree();
            return (Object)map[original];
        }

        static GameObject CopyTree(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name, src.transform.GetType(), true);
            go.activeSelf0 = src.activeSelf0; go.tag = src.tag; go.layer = src.layer; go.isStatic = src.isStatic;
            map[src] = go;
            foreach (var c in src.components)
            {
                if (c.destroyed) continue;
                // Copies are made without running constructors or field initializers, so a
                // [NonSerialized] field keeps its type's default value rather than its
                // initializer's; Unity runs the constructor of each new component.
                Component n = c is Transform ? go.transform : (Component)FormatterServices.GetUninitializedObject(c.GetType());
                map[c] = n;
                if (!(c is Transform)) { n.id = System.Threading.Interlocked.Increment(ref lastId); n.Attach(go); }
            }
            foreach (Transform ch in src.transform.children.ToArray()) CopyTree(ch.gameObject, map).transform.SetParentRaw(go.transform);
            return go;
        }

        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        /// <summary>
        /// Private fields are gathered whether or not they carry [SerializeField], so they are
        /// copied as well, whereas Unity's Instantiate copies only serialized fields and leaves the
        /// rest as the constructor sets them.
        /// </summary>
        static FieldInfo[] CopiedFields(Type t)
        {
            lock (fieldCache)
            {
                if (fieldCache.TryGetValue(t, out var f)) return f;
                var list = new List<FieldInfo>();
                for (var b = t; b != null && b != typeof(object); b = b.BaseType)
                    foreach (var fi in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!fi.IsDefined(typeof(EngineStateAttribute), false) && !fi.IsNotSerialized && !fi.IsLiteral) list.Add(fi);
                return fieldCache[t] = list.ToArray();
            }
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            foreach (var f in CopiedFields(src.GetType())) f.SetValue(dst, CopyValue(f.GetValue(src), map));
        }

        // References into the copied hierarchy are remapped; arrays, lists and the project's [Serializable] classes are copied.
        static object CopyValue(object v, Dictionary<object, object> map)
        {
            if (v == null || v is string || v.GetType().IsValueType) return v;
            if (map.TryGetValue(v, out var m)) return m;
            if (v is Object) return v;
            var t = v.GetType();
            if (v is Delegate d)
            {
                // A listener held by a copied component or by a [Serializable] call object (a stored call with its argument) follows the copy.
                var parts = d.GetInvocationList().Select(p => { var c = p.Target == null ? null : CopyValue(p.Target, map); return c != p.Target ? Delegate.CreateDelegate(t, c, p.Method) : p; });
                return Delegate.Combine(parts.ToArray());
            }
            if (t.IsArray)
            {
                var a = (Array)v; var r = Array.CreateInstance(t.GetElementType(), a.Length); map[v] = r;
                for (int i = 0; i < a.Length; i++) r.SetValue(CopyValue(a.GetValue(i), map), i);
                return r;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var r = (IList)Activator.CreateInstance(t); map[v] = r;
                foreach (var e in (IList)v) r.Add(CopyValue(e, map));
                return r;
            }
            if (t.IsSerializable && t.Assembly != typeof(object).Assembly && t.Assembly != typeof(Uri).Assembly)
            {
                var r = FormatterServices.GetUninitializedObject(t); map[v] = r;
                CopyFields(v, r, map);
                return r;
            }
            // Any other reference, such as a Dictionary or HashSet, ends up shared between the
            // original and the copy; Unity does not serialize such fields, so its copy gets a
            // value of its own from the constructor instead.
            return v;
        }

        internal sealed class RefEq : IEqualityComparer<object>
        {
            public static readonly RefEq I = new RefEq();
            public new bool Equals(object a, object b) { return ReferenceEquals(a, b); }
            public int GetHashCode(object o) { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(o); }
        }
    }

    // Marks the engine's own bookkeeping fields, which Instantiate does not copy.
    [AttributeUsage(AttributeTargets.Field)] internal sealed class EngineStateAttribute : Attribute { }

    public sealed class HideInInspector : Attribute { }
    public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type t) { m_Type0 = t; }
        public RequireComponent(Type t, Type t1) { m_Type0 = t; m_Type1 = t1; }
        public RequireComponent(Type t, Type t1, Type t2) { m_Type0 = t; m_Type1 = t1; m_Type2 = t2; }
    }
    public abstract class PropertyAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : PropertyAttribute { public float min, max; public RangeAttribute(float min, float max) { this.min = min; this.max = max; } }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : PropertyAttribute { public string header; public HeaderAttribute(string header) { this.header = header; } }
    [AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : PropertyAttribute { public string tooltip; public TooltipAttribute(string tooltip) { this.tooltip = tooltip; } }
    /// <summary>
    /// The line counts are dropped here; Unity's TextAreaAttribute keeps them in its minLines and
    /// maxLines fields, and its MultilineAttribute and SpaceAttribute likewise keep lines and
    /// height.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)] public class TextAreaAttribute : PropertyAttribute { public TextAreaAttribute() { } public TextAreaAttribute(int minLines, int maxLines) { } }
    [AttributeUsage(AttributeTargets.Field)] public class MultilineAttribute : PropertyAttribute { public MultilineAttribute() { } public MultilineAttribute(int lines) { } }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class SpaceAttribute : PropertyAttribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } public AddComponentMenu(string menuName, int order) { } }
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)] public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
}
