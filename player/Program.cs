// The start: plays the part of Unity's player and of a scene. Builds the named scene in code (Scenes.cs), runs the
// frame loop of the engine stand-in, and reads one line of standard input a frame as the user's devices.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Reads --scene and --server from the arguments, builds the named scene, then runs a loop that
/// steps the engine about every 15 ms. A background thread feeds console lines into a shared queue
/// and adds "eof" when input ends. The loop takes at most one line per pass, unless a "wait"
/// deadline is still ahead, and prints what Execute returns. Execute dispatches on the first word
/// to input calls, object presses, messages, or the text views. Find resolves a path by walking up
/// from every Transform, and ScreenView and SceneView print what is shown or the hierarchy.
/// </summary>
public static class Player
{
    /// <summary>
    /// Shared between the reader thread, which adds lines, and the main loop, which takes them;
    /// BlockingCollection makes that safe across the two threads.
    /// </summary>
    static readonly BlockingCollection<string> lines = new BlockingCollection<string>();
    /// <summary>
    /// A real-time deadline set by "wait". It starts at 0, so lines are taken from the first pass
    /// on.
    /// </summary>
    static float waitUntil;

    public static int Main(string[] args)
    {
        string scene = null;
        // The loop stops one short of the end so args[i + 1] always exists; a trailing "--scene"
        // with no value is ignored and scene stays null, and a repeated flag keeps its last value.
        for (int i = 0; i < args.Length - 1; i++) { if (args[i] == "--scene") scene = args[i + 1]; if (args[i] == "--server") Scenes.Server = args[i + 1]; }
        Engine.UseRealTime = true;
        Start(scene);
        // A blocked ReadLine cannot stall frames, and as a background thread the reader does not
        // keep the process alive. After "eof" the loop keeps stepping until a quit.
        new Thread(() => { string l; while ((l = Console.ReadLine()) != null) lines.Add(l); lines.Add("eof"); }) { IsBackground = true }.Start();
        while (!Engine.QuitRequested)
        {
            string line = null;
            // TryTake does not block: an empty queue leaves line null and the frame still steps.
            if (Time.realtimeSinceStartup >= waitUntil) lines.TryTake(out line);
            if (line != null && line != "eof") Console.Write(Execute(line));
            Engine.Step();
            Thread.Sleep(15);
        }
        return 0;
    }

    /// <summary>Builds the scene and hands the engine the loader that builds the others.</summary>
    public static void Start(string scene)
    {
        Application.levelNames = Scenes.Index;
        Resources.Provider = Scenes.Prefab;
        Engine.SceneLoader = Scenes.Build;
        Scenes.Build(scene);
    }

    /// <summary>Runs one input line; returns what it prints.</summary>
    public static string Execute(string line)
    {
        // A count of 2 keeps the remainder whole, e.g. "type hello world" gives p[0] "type" and
        // rest "hello world". An empty line yields p[0] "" and lands in default.
        var p = line.Trim().Split(new[] { ' ' }, 2);
        string rest = p.Length > 1 ? p[1] : "";
        var a = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        switch (p[0])
        {
            case "key": Input.Press(Key(rest)); break;
            case "hold": Input.Hold(Key(rest)); break;
            case "release": Input.Release(Key(rest)); break;
            case "mouse": Input.SetMouse(F(a[0]), F(a[1])); break;
            case "click": Input.Click(F(a[0]), F(a[1]), a.Length > 2 ? int.Parse(a[2]) : 0); break;
            case "scroll": Input.Scroll(F(a[0])); break;
            // A line cannot hold a real newline, so a typed backslash-n stands for one.
            case "type": Input.Type(rest.Replace("\\n", "\n")); break;
            case "press":
                {
                    var go = Find(Next(ref rest));
                    // Next leaves the rest of the line in rest: "press OK" passes null, and "press
                    // List Row 2" passes "Row 2".
                    if (go == null || !ExecuteEvents.Press(go, rest == "" ? null : rest)) return "nothing to press: " + line + "\n";
                    break;
                }
            case "send":
                {
                    var go = Find(Next(ref rest));
                    var method = Next(ref rest);
                    if (go == null) return "no object: " + line + "\n";
                    // The remainder goes as one string argument, e.g. "send ARCamera Seen 12"
                    // calls Seen("12").
                    if (rest != "") go.SendMessage(method, rest); else go.SendMessage(method);
                    break;
                }
            case "wait": waitUntil = Time.realtimeSinceStartup + F(rest); break;
            case "quit": Application.Quit(); break;
            case "screen": return ScreenView();
            case "scene": return SceneView(rest.Trim('"'));
            default: return "unknown input: " + line + "\n";
        }
        return "";
    }

    /// <summary>The next word of rest, or the next "quoted words" (object paths may hold spaces).</summary>
    static string Next(ref string rest)
    {
        rest = rest.TrimStart();
        // A quoted path ends at its closing quote. For "\"A B/C\" Open 1", end is 6, word is "A
        // B/C" and rest becomes "Open 1". Without a closing quote the word runs to the end.
        int end = rest.StartsWith("\"") ? rest.IndexOf('"', 1) : rest.IndexOf(' ');
        if (end < 0) end = rest.Length;
        var word = rest.Substring(rest.StartsWith("\"") ? 1 : 0, end - (rest.StartsWith("\"") ? 1 : 0));
        rest = end < rest.Length ? rest.Substring(end + 1).TrimStart() : "";
        return word;
    }

    /// <summary>
    /// The invariant culture makes "0.5" parse the same under any system locale.
    /// </summary>
    static float F(string s) { return float.Parse(s, System.Globalization.CultureInfo.InvariantCulture); }
    /// <summary>
    /// Case-insensitive, so "space" gives KeyCode.Space; an unknown name throws.
    /// </summary>
    static KeyCode Key(string k) { return (KeyCode)Enum.Parse(typeof(KeyCode), k, true); }

    /// <summary>An object by path ("Canvas/Panel/Button") or by name, active or not; "PATH[N]" the Nth of that path (rows copied
    /// from one template share a name).</summary>
    public static GameObject Find(string path)
    {
        int n = 1, b = path.EndsWith("]") ? path.LastIndexOf('[') : -1;
        // "Row[2]" gives n 2 and path "Row". A bracket that does not hold a number leaves the path
        // as is and n at 1.
        if (b > 0 && int.TryParse(path.Substring(b + 1, path.Length - b - 2), out n)) path = path.Substring(0, b); else n = 1;
        var names = path.Split('/');
        foreach (var t in Resources.FindObjectsOfTypeAll<Transform>())
        {
            var x = t; int i = names.Length - 1;
            // Matches the path from its last segment upward, so "Panel/Button" matches a Button
            // under Panel at any depth, not only from a root.
            while (i >= 0 && x != null && x.name == names[i]) { x = x.parent; i--; }
            // n counts matches in the order FindObjectsOfTypeAll returns them, so "[2]" is the
            // second match in that order.
            if (i < 0 && --n == 0) return t.gameObject;
        }
        return null;
    }

    public static string ScreenView()
    {
        var sb = new StringBuilder();
        foreach (var c in GUIFrame.Drawn) sb.AppendLine(c);
        foreach (var t in UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Text>())
            if (t.enabled && !string.IsNullOrEmpty(t.text)) sb.AppendLine("text " + Path(t.transform) + " \"" + t.text + "\"");
        foreach (var t in UnityEngine.Object.FindObjectsOfType<TextMesh>()) sb.AppendLine("textmesh " + Path(t.transform) + " \"" + t.text + "\"");
        return sb.ToString();
    }

    public static string SceneView(string path)
    {
        var sb = new StringBuilder();
        // An unknown path prints the whole hierarchy rather than nothing.
        var start = string.IsNullOrEmpty(path) ? null : Find(path);
        if (start != null) Tree(start.transform, 0, sb);
        else foreach (var t in Resources.FindObjectsOfTypeAll<Transform>()) if (t.parent == null) Tree(t, 0, sb);
        return sb.ToString();
    }

    static void Tree(Transform t, int depth, StringBuilder sb)
    {
        // Each line is two spaces per depth, the name, "(inactive)" when activeSelf is false and
        // the world position, then one bracket for each material and one for an Animator.
        sb.Append(' ', depth * 2).Append(t.name).Append(t.gameObject.activeSelf ? "" : " (inactive)").Append(' ').Append(t.position);
        var r = t.GetComponent<Renderer>();
        if (r != null && r.sharedMaterials != null)
            foreach (var m in r.sharedMaterials) if (m != null) sb.Append(r.enabled ? " [" : " [disabled ").Append(m.Describe()).Append(']');
        var an = t.GetComponent<Animator>();
        if (an != null) sb.Append(" [").Append(an.Describe()).Append(']');
        sb.AppendLine();
        for (int i = 0; i < t.childCount; i++) Tree(t.GetChild(i), depth + 1, sb);
    }

    /// <summary>
    /// Builds "Canvas/Panel/Text" root first, the form Find accepts.
    /// </summary>
    static string Path(Transform t) { return t.parent == null ? t.name : Path(t.parent) + "/" + t.name; }
}
