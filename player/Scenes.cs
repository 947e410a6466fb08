// The scenes that Unity would load from its scene files, built in code: objects, components and inspector values
// that the scripts look up. A component whose class is not in the build yet is left out (see README). As in a loaded
// scene, every object gets its inspector values before its first Awake: roots are built inactive and woken at the end.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class Scenes
{
    static readonly Assembly Scripts = Assembly.Load("Assembly-CSharp");
    static List<GameObject> roots;

    /// <summary>Scene names by build index, as Application.LoadLevel(int) uses them.</summary>
    public static readonly string[] Index = { "Main", "ModelAppearance", "ModelTweak" };

    /// <summary>Prefabs that the scripts load with Resources.Load("Prefabs/NAME"): a method Prefab&lt;NAME&gt;() in a Scene*.cs file builds each.</summary>
    public static UnityEngine.Object Prefab(string path, Type type)
    {
        if (!path.StartsWith("Prefabs/") || !type.IsAssignableFrom(typeof(GameObject))) return null;
        var m = typeof(Scenes).GetMethod("Prefab" + path.Substring(8).Replace(" ", ""), BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static, null, Type.EmptyTypes, null);
        if (m == null) return null;
        var saved = roots; roots = new List<GameObject>();
        var go = (GameObject)m.Invoke(null, null);
        roots = saved;
        go.name = path.Substring(8);
        return Engine.MakeAsset(go);
    }

    /// <summary>Whether the scene's clients may look for their servers by UDP broadcast (a test in a private network namespace sets it).</summary>
    public static bool Discovery;

    /// <summary>The asset server given with --server (HOST:PORT[/s/SITE]), which the scenes that name it use: this machine's 8080 when none is.</summary>
    public static string Server = "127.0.0.1:8080";

    public static void Build(string name)
    {
        int i;
        if (int.TryParse(name, out i) && i >= 0 && i < Index.Length) name = Index[i];
        roots = new List<GameObject>();
        switch ((name ?? "Main").ToLowerInvariant())
        {
            case "main": MainViewer(); break;
            default:
                // Other scenes: a method named Scene<Name> in one of the Scene*.cs files.
                var m = typeof(Scenes).GetMethod("Scene" + name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static, null, Type.EmptyTypes, null);
                if (m != null) m.Invoke(null, null); else Debug.LogError("No scene named " + name);
                break;
        }
        var built = roots;
        roots = null;
        // No discovery broadcast leaves the machine: only a test inside its own network namespace turns it on.
        foreach (var r in built)
        {
            foreach (var c in r.GetComponentsInChildren(Scripts.GetType("ARDIServer"), true)) Set(c, "Passive", !Discovery);
            foreach (var c in r.GetComponentsInChildren(Scripts.GetType("ARCCCollaboration"), true)) Set(c, "DisableAutoscan", !Discovery);
        }
        foreach (var r in built) r.SetActive(true);
    }

    /// <summary>A new object, under parent when given, with the named components. Roots wake when the scene is built.</summary>
    public static GameObject Obj(string name, GameObject parent, params string[] components)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent.transform, false);
        else if (roots != null) { go.SetActive(false); roots.Add(go); }
        foreach (var c in components) Add(go, c);
        return go;
    }

    /// <summary>A UI object (with a RectTransform) under parent.</summary>
    public static GameObject UI(string name, GameObject parent, params string[] components)
    {
        var go = Obj(name, parent);
        go.AddComponent<RectTransform>();
        foreach (var c in components) Add(go, c);
        return go;
    }

    /// <summary>A button with a text child; its click calls method on target (with arg), as a scene's persistent listener does.</summary>
    public static GameObject Button(string name, GameObject parent, Component target, string method, string label = null, object arg = null)
    {
        var go = UI(name, parent, "Image", "Button");
        Text(go, "Text", label ?? name);
        Wire(go.GetComponent<Button>().onClick, target, method, arg);
        return go;
    }

    /// <summary>Lays a UI object out at (x, y) in its parent, w by h.</summary>
    public static GameObject Place(GameObject go, float x, float y, float w = 100, float h = 25)
    {
        var rt = (RectTransform)go.transform;
        rt.anchoredPosition = new Vector2(x, y);
        rt.sizeDelta = new Vector2(w, h);
        return go;
    }

    /// <summary>A skin holding plain custom styles of the names that the scripts look up.</summary>
    public static GUISkin Skin(string name, params string[] styles)
    {
        var s = ScriptableObject.CreateInstance<GUISkin>();
        s.name = name;
        var list = new List<GUIStyle>();
        foreach (var n in styles) list.Add(new GUIStyle { name = n });
        s.customStyles = list.ToArray();
        return s;
    }

    public static Text Text(GameObject parent, string name, string text)
    {
        var t = UI(name, parent).AddComponent<Text>();
        t.text = text;
        return t;
    }

    /// <summary>Adds a listener that calls the named method of target (when both are in the build).</summary>
    public static void Wire(UnityEvent e, Component target, string method, object arg = null)
    {
        if (target == null) return;
        var m = target.GetType().GetMethod(method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
        if (m == null) { Debug.LogError("No method " + method + " on " + target.GetType().Name); return; }
        if (m.GetParameters().Length == 0) e.AddListener((UnityAction)Delegate.CreateDelegate(typeof(UnityAction), target, m));
        else e.AddListener(new Call { Target = target, Method = m, Arg = arg }.Run);
    }

    /// <summary>A listener with an argument, as a scene stores it: Instantiate copies it and points it at the copy's component.</summary>
    [Serializable]
    class Call { public Component Target; public MethodInfo Method; public object Arg; public void Run() { Method.Invoke(Target, new[] { Arg }); } }

    /// <summary>Adds the script named; null when that class is not in the build.</summary>
    public static Component Add(GameObject go, string type)
    {
        var t = Scripts.GetType(type) ?? typeof(GameObject).Assembly.GetType("UnityEngine." + type) ?? typeof(GameObject).Assembly.GetType("UnityEngine.UI." + type)
            ?? typeof(GameObject).Assembly.GetType("UnityEngine.EventSystems." + type);
        if (t == null) return null;
        return go.GetComponent(t) ?? go.AddComponent(t);
    }

    /// <summary>Sets inspector values (field or property) of a component, when it is there: Set(c, "A", 1, "B", x).</summary>
    public static Component Set(Component target, params object[] pairs)
    {
        if (target == null) return null;
        var t = target.GetType();
        for (int i = 0; i + 1 < pairs.Length; i += 2)
        {
            var member = (string)pairs[i]; var value = pairs[i + 1];
            var f = t.GetField(member, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (f != null) { f.SetValue(target, value is Component && f.FieldType == typeof(GameObject) ? ((Component)value).gameObject : value); continue; }
            var p = t.GetProperty(member, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (p != null) p.SetValue(target, value, null);
            else Debug.LogError("No member " + member + " on " + t.Name);
        }
        return target;
    }

    /// <summary>Adds the named script and sets its inspector values.</summary>
    public static Component Add(GameObject go, string type, params object[] pairs) { return Set(Add(go, type), pairs); }

    /// <summary>The objects of the main viewer that every part of it hangs its components on.</summary>
    public class Viewer { public GameObject Core, Rig, Pivot, Camera, Canvas; }

    // Each part of the main viewer adds its objects and components in its own file (Scene<Part>.cs).
    static partial void Connection(Viewer v);
    static partial void LiveValues(Viewer v);
    static partial void Environment(Viewer v);
    static partial void DisplayModes(Viewer v);
    static partial void Selection(Viewer v);
    static partial void CameraAndTours(Viewer v);
    static partial void History(Viewer v);
    static partial void Collaboration(Viewer v);

    static void MainViewer()
    {
        var v = new Viewer();
        v.Core = Obj("Core", null, "DataCore");
        v.Core.tag = "GameController";
        v.Rig = Obj("Camera Rig", null);
        v.Pivot = Obj("Camera Pivot", v.Rig);
        v.Camera = Obj("Main Camera", v.Pivot, "Camera", "AudioListener");
        v.Camera.tag = "MainCamera";
        v.Camera.transform.localPosition = new Vector3(0, 0, -20);
        v.Canvas = UI("Canvas", null, "Canvas", "CanvasScaler", "GraphicRaycaster");
        // An overlay canvas covers the screen, its centre at the screen's.
        Place(v.Canvas, Screen.width / 2f, Screen.height / 2f, Screen.width, Screen.height);
        Obj("EventSystem", null, "EventSystem");
        // Selection and DisplayModes hang their panels on the side menu that CameraAndTours makes.
        Connection(v); LiveValues(v); Environment(v); CameraAndTours(v); Selection(v); DisplayModes(v); History(v); Collaboration(v);
    }
}
