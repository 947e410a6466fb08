// The scenes that Unity would load from its scene files, built in code: objects, components and inspector values
// that the scripts look up. A component whose class is not in the build yet is left out (see README).
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static partial class Scenes
{
    static readonly Assembly Scripts = Assembly.Load("Assembly-CSharp");

    /// <summary>Scene names by build index, as Application.LoadLevel(int) uses them.</summary>
    public static readonly string[] Index = { "Main", "ModelAppearance", "ModelTweak" };

    public static void Build(string name)
    {
        int i;
        if (int.TryParse(name, out i)) name = Index[i];
        switch ((name ?? "Main").ToLowerInvariant())
        {
            case "main": MainViewer(); break;
            default: Debug.LogError("No scene named " + name); break;
        }
    }

    /// <summary>A new object, under parent when given, with the named components.</summary>
    public static GameObject Obj(string name, GameObject parent, params string[] components)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent.transform, false);
        foreach (var c in components) Add(go, c);
        return go;
    }

    /// <summary>Adds the script named; null when that class is not in the build.</summary>
    public static Component Add(GameObject go, string type)
    {
        var t = Scripts.GetType(type) ?? typeof(GameObject).Assembly.GetType("UnityEngine." + type) ?? typeof(GameObject).Assembly.GetType("UnityEngine.UI." + type);
        return t == null ? null : go.AddComponent(t);
    }

    /// <summary>Sets an inspector value (field or property) of a component, when both are there.</summary>
    public static void Set(object target, string member, object value)
    {
        if (target == null) return;
        var t = target.GetType();
        var f = t.GetField(member, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
        if (f != null) { f.SetValue(target, value); return; }
        var p = t.GetProperty(member, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
        if (p != null) p.SetValue(target, value, null);
    }

    static void MainViewer()
    {
        var core = Obj("Core", null);
        core.tag = "GameController";
        var rig = Obj("Camera Rig", null);
        var cam = Obj("Main Camera", rig, "Camera");
        cam.tag = "MainCamera";
        cam.transform.localPosition = new Vector3(0, 0, -20);
    }
}
