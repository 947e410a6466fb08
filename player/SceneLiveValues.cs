// Scene part: live values, alarms and display layers of the main viewer, and the stand-alone rule simulation scene
// (three hot blast stoves, their valves, the hot blast main with its alarms, labels, derived properties and
// the superpipe that carries the stoves' blast).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static partial void LiveValues(Viewer v)
    {
        Add(v.Core, "ARDIServer", "Passive", true);
        Add(v.Core, "DynamicServerSource", "AnimateIncoming", true);
        foreach (var c in new[] { "ARDIHistoryPlayback", "InteractionSystem", "RelationshipDetails", "PropertyFlowManager" }) Add(v.Core, c);
        LvAlarms(v.Core, v.Canvas);
        // LvVision is what adds PropertyDisplay to the core, so it has to run before the Analogues
        // list is set below, which reads that component back with GetComponent.
        LvVision(v.Core, v.Canvas, PropertyDisplay.VisionOption.indicators, PropertyDisplay.VisionOption.decorations, PropertyDisplay.VisionOption.rings);
        // Flow is a rate: where it splits, the branch without a meter gets a derived reading.
        Set(v.Core.GetComponent<PropertyDisplay>(), "Analogues", new List<PropertyDisplay.Analogue> { new PropertyDisplay.Analogue { Name = "Flow", Style = PropertyDisplay.Analogue.AStyle.flow } });
    }

    /// <summary>The alarm manager with its tones and icons, the markers over alarming objects, the overlay labels and the alarm list panel.</summary>
    static void LvAlarms(GameObject core, GameObject canvas)
    {
        var images = new List<AlarmManager.AlarmImage>();
        // One AlarmImage per tag, each with a blank 20 by 20 texture named after its tag, so the
        // four tags map to four distinct textures.
        foreach (var tag in new[] { "Critical", "Important", "Minor", "Connection" }) images.Add(new AlarmManager.AlarmImage { Tag = tag, Tex = LvTex(tag) });
        // Each clip from LvClip holds 44100 samples at 44100 Hz on one channel, so it lasts one
        // second; no sample data is written into it.
        Add(core, "AlarmManager", "AlarmClip", LvClip("Alarm"), "WarnClip", LvClip("Warning"), "NoticeClip", LvClip("Notice"), "Images", images.ToArray());
        Add(core, "AlarmPointDisplay", "Icon", LvTex("AlarmIcon"));
        var skin = ScriptableObject.CreateInstance<GUISkin>();
        // The skin holds only these three named custom styles, all with default settings.
        skin.customStyles = new[] { new GUIStyle { name = "ActionButton" }, new GUIStyle { name = "AlarmBackground" }, new GUIStyle { name = "AlarmName" } };
        Add(core, "AlertOverlayCamera", "Skin", skin);
        var panel = UI("Alarms", canvas);
        panel.transform.localPosition = new Vector3(-500, 300, 0);
        var list = UI("List", panel);
        // The row is the template handed to AlarmUI as AlarmButton; its click goes to the
        // UIAlarmButton on the same object.
        var row = UI("AlarmButton", list, "Image", "Button", "UIAlarmButton");
        Text(row, "Text", "");
        Wire(row.GetComponent<Button>().onClick, row.GetComponent<UIAlarmButton>(), "Activate");
        Add(panel, "AlarmUI", "AlarmList", list, "AlarmButton", row);
    }

    /// <summary>PropertyDisplay and one toggle button a display layer ("Rings On").</summary>
    static void LvVision(GameObject core, GameObject canvas, params PropertyDisplay.VisionOption[] options)
    {
        var panel = UI("Vision", canvas);
        panel.transform.localPosition = new Vector3(500, 300, 0);
        var pd = Add(core, "PropertyDisplay");
        int i = 0;
        foreach (var vo in options)
        {
            // Capitalises the first letter of the enum name: rings gives "Rings", and the button
            // then reads "Rings On".
            var name = char.ToUpper(vo.ToString()[0]) + vo.ToString().Substring(1);
            var b = UI(name, panel, "Image", "Button", "UIToggleVision");
            // The post-increment stacks the buttons downward: the first sits at y 0, the second at
            // -40, the third at -80.
            b.transform.localPosition = new Vector3(0, -40 * i++, 0);
            Text(b, "Text", name + " On");
            Set(b.GetComponent<UIToggleVision>(), "VO", vo);
            Wire(b.GetComponent<Button>().onClick, b.GetComponent<UIToggleVision>(), "Toggle");
            // Only the rings option is also handed to PropertyDisplay, as its RingToggle; the
            // other options get buttons alone.
            if (vo == PropertyDisplay.VisionOption.rings) Set(pd, "RingToggle", b.GetComponent<UIToggleVision>());
        }
    }

    static AudioClip LvClip(string name) { return AudioClip.Create(name, 44100, 1, 44100, false); }
    static Texture2D LvTex(string name) { return new Texture2D(20, 20) { name = name }; }
    static Material LvMat(string name, string shader, string prop, Color c)
    {
        // The colour is set through the named shader property, so each caller passes the property
        // its shader uses, such as _Color, _TintColor or _Tint.
        var m = new Material(Shader.Find(shader)) { name = name };
        m.SetColor(prop, c);
        return m;
    }

    /// <summary>An object with a box mesh of the given size and a material, at pos under parent.</summary>
    static GameObject LvBox(string name, GameObject parent, Vector3 pos, Vector3 size, Material mat, params string[] components)
    {
        var go = Obj(name, parent, "MeshFilter", "MeshRenderer");
        // A temporary cube primitive supplies the built-in cube mesh; it is destroyed at once, so
        // only the shared mesh is kept and the box gets no collider.
        var p = GameObject.CreatePrimitive(PrimitiveType.Cube);
        go.GetComponent<MeshFilter>().sharedMesh = p.GetComponent<MeshFilter>().sharedMesh;
        Object.DestroyImmediate(p);
        go.GetComponent<MeshRenderer>().sharedMaterial = mat;
        go.transform.localPosition = pos;
        // The cube mesh is one unit on each side, so the scale is the box's size in its parent's
        // space: 3, 8, 3 makes a stove 8 units tall.
        go.transform.localScale = size;
        // Any extra component names are added to the box after the mesh is set up, the way a pipe
        // leaf gets its SuperpipeLink.
        foreach (var c in components) Add(go, c);
        return go;
    }

    static SharedVariable LvVar(GameObject go, string name, string value, string format)
    {
        // AddComponent adds a new SharedVariable on each call, so one object can hold several, as
        // each stove holds two.
        var sv = go.AddComponent<SharedVariable>();
        sv.Name = name; sv.Value = value; sv.Format = format;
        return sv;
    }

    /// <summary>A text beside the object that shows a property, bound the way DynamicText binds it.</summary>
    static void LvLabel(GameObject go, string property, string label, float y)
    {
        var t = Obj(property, go, "TextMesh");
        t.transform.localPosition = new Vector3(0, y, 0);
        var tu = (TextUpdateResponse)Add(t, "TextUpdateResponse", "Label", label, "TM", t.GetComponent<TextMesh>());
        Add(t, "BindingResponse", "IncomingProperty", "../" + property, "ComponentProperty", "Text", "Comp", tu, "Formatted", true);
    }

    static GameObject PrefabRingBase()
    {
        // The ring is a flat box, 1 by 0.05 by 1, drawn with an additive particle shader tinted
        // white.
        return LvBox("RingBase", null, Vector3.zero, new Vector3(1, 0.05f, 1), LvMat("Ring", "Particles/Additive", "_TintColor", Color.white));
    }

    static GameObject PrefabPipeIndicator()
    {
        var ind = Obj("PipeIndicator", null);
        // The name text sits half a unit above the value text.
        Obj("Name", ind, "TextMesh", "MeshRenderer").transform.localPosition = new Vector3(0, 1.5f, 0);
        Obj("Value", ind, "TextMesh", "MeshRenderer").transform.localPosition = new Vector3(0, 1, 0);
        return ind;
    }

    /// <summary>Rule simulation: keys 1-3 open and close the stoves' hot blast valves, 9 and 0 set the cold air mix.</summary>
    static void SceneRuleSimulation()
    {
        var core = Obj("Core", null, "DataCore", "InteractionSystem");
        core.tag = "GameController";
        Add(core, "ARDIServer", "Passive", true);
        var cam = Obj("Main Camera", null, "Camera", "AudioListener");
        cam.tag = "MainCamera";
        cam.transform.position = new Vector3(0, 4, -30);
        var canvas = UI("Canvas", null, "Canvas", "CanvasScaler", "GraphicRaycaster");
        ((RectTransform)canvas.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
        Obj("EventSystem", null, "EventSystem");
        LvAlarms(core, canvas);
        Obj("Plant Rules", null, "PlantRuleSimulation");

        var steel = LvMat("Steel", "Standard", "_Color", Color.grey);
        var bustle = LvBox("Bustle Pipe", null, new Vector3(7, 1, 0), Vector3.one, steel);
        // The main is a child of the bustle pipe at local x -9, so with the bustle at (7, 1, 0)
        // and unit scale it lands at (-2, 1, 0).
        var pipeMain = LvBox("Pipe Main", bustle, new Vector3(-9, 0, 0), Vector3.one, steel);
        var stovePipes = new List<PipeElement>();
        for (int n = 1; n <= 3; n++)
        {
            // Spreads the three stoves along z: stove 1 at 5, stove 2 at 0, stove 3 at -5; each
            // valve shares its stove's z, four units nearer the main.
            var z = 10 - 5 * n;
            var stove = LvBox("Stove " + n, null, new Vector3(-10, 4, z), new Vector3(3, 8, 3), steel);
            LvVar(stove, "Dome Temperature", "1350", "{0:f0} °C");
            LvVar(stove, "Blast Flow", "0", "{0:f0} Nm³/h");
            LvLabel(stove, "Dome Temperature", "Dome ", 0.7f);
            var valve = LvBox("Stove " + n + " Hot Blast Valve", null, new Vector3(-6, 1, z), Vector3.one, LvMat("Valve", "Custom/Tinted", "_Tint", Color.white));
            // Each valve starts at "0"; the format lists the text to show for each state value.
            LvVar(valve, "Valve State", "0", "|0=Closed|1=Open");
            Add(valve, "ChangeColourResponse", "Property", "Valve State");
            // The overlay label beside the stove follows its valve: Active while open, fading out when closed.
            var alert = Add(stove, "Alerter", "Name", "Stove " + n + " on blast");
            // The binding path is the valve's name plus its property, e.g. "Stove 2 Hot Blast
            // Valve.Valve State", fed into the Alerter's State.
            Add(stove, "BindingResponse", "IncomingProperty", valve.name + ".Valve State", "ComponentProperty", "State", "Comp", alert);
            // Under the main at local (-4, 0, z), the leaf lands at world (-6, 1, z), the same
            // point as its stove's valve.
            var leaf = LvBox("Pipe Stove " + n, pipeMain, new Vector3(-4, 0, z), Vector3.one, steel, "SuperpipeLink");
            Set(leaf.GetComponent<SuperpipeLink>(), "Property", "Stove " + n + ".Blast Flow");
            // Leaves are added in stove order, so stovePipes[n - 1] is stove n's branch, as the
            // route buttons below rely on.
            stovePipes.Add(new PipeElement { Element = leaf });
        }
        var mix = Obj("Positioner", null);
        mix.transform.position = new Vector3(0, 1, -8);
        // The mix starts at "20", which matches the permissive option below; setting it to "80" is
        // the reset of the blast record latch.
        LvVar(mix, "Cold Air Mix", "20", "{0:f0} %");
        LvLabel(mix, "Cold Air Mix", "Cold air ", 1);

        var main = LvBox("Hot Blast Main", null, new Vector3(0, 2, 0), new Vector3(8, 1, 1), LvMat("Main", "Standard", "_Color", Color.grey));
        LvVar(main, "Temperature", "20", "{0:f0} °C");
        LvLabel(main, "Temperature", "Hot blast ", 1);
        // Permit has no SharedVariable of its own; its value comes from the PermissiveResponse
        // below, which writes "Permitted" or "Blocked" to it.
        LvLabel(main, "Permit", "Blast ", 2);
        // The main starts at 20, far under the 900 limit of this low alarm.
        Add(main, "LevelAlarmResponse", "Property", "Temperature", "Comparison", LevelAlarmResponse.ComparisonFunction.Low, "PointA", 900f,
            "AlarmName", "Hot blast below 900 °C", "AlarmShader", Shader.Find("Custom/Alarm"), "AlarmAnimation", new AnimationClip { name = "Alarm", wrapMode = WrapMode.Loop });
        // Furnace.Status starts empty, so at start it does not match the "On blast" option.
        Add(main, "PermissiveResponse", "PropertyToSet", "Permit", "TrueValue", "Permitted", "FalseValue", "Blocked", "Properties", new[] {
            new PermissiveResponseOption { Property = "Furnace.Status", Value = "On blast" }, new PermissiveResponseOption { Property = "Positioner.Cold Air Mix", Value = "20" } });

        var furnace = LvBox("Furnace", null, new Vector3(10, 5, 0), new Vector3(4, 10, 4), LvMat("Furnace", "Standard", "_Color", Color.grey));
        LvVar(furnace, "Blast Temperature", "20", "{0:f0} °C");
        // Status starts empty; the critical alarm below is keyed to the value "Cold blast".
        LvVar(furnace, "Status", "", "{0}");
        LvLabel(furnace, "Status", "", 0.6f);
        LvLabel(furnace, "Stove On Blast", "Any stove on blast: ", 0.7f);
        LvLabel(furnace, "All Stoves On Blast", "All stoves on blast: ", 0.8f);
        LvVar(furnace, "Blast Record", "", "{0}");
        LvLabel(furnace, "Blast Record", "Record: ", 0.9f);
        Add(furnace, "AlarmResponse", "Property", "Status", "AlarmValue", "Cold blast", "AlarmName", "Furnace on cold blast", "Priority", AlarmDetail.AlarmPriority.Critical,
            "AlarmShader", Shader.Find("Custom/Alarm"), "AlarmAnimation", new AnimationClip { name = "Alarm", wrapMode = WrapMode.Loop });
        // The stove numbers from which both condition lists are built, one condition per stove.
        var stoveOpen = new[] { 1, 2, 3 };
        // The or expression gives "Yes" as soon as any valve state reads "1".
        Add(furnace, "BasicLogic", "VariableName", "Stove On Blast", "ValueIfTrue", "Yes", "ValueIfFalse", "No", "Comparison", BasicLogic.Expression.or,
            "Conditions", System.Array.ConvertAll(stoveOpen, n => new BasicCondition { Variable = "Stove " + n + " Hot Blast Valve.Valve State", Value = "1" }));
        // Built from the same three conditions as Stove On Blast, written to its own property, All
        // Stoves On Blast.
        Add(furnace, "CalculatedSharedProperty", "VariableName", "All Stoves On Blast", "ValueIfTrue", "Yes", "ValueIfFalse", "No",
            "Conditions", System.Array.ConvertAll(stoveOpen, n => new BasicCondition { Variable = "Stove " + n + " Hot Blast Valve.Valve State", Value = "1" }));
        // A latch: stove 3 going on blast is recorded until the cold air mix is set to 80.
        Add(furnace, "SetResetResponse", "VariableName", "Furnace.Blast Record", "SetValue", "Stove 3 blew", "ResetValue", "Cleared",
            "OnSetVariable", "Stove 3 Hot Blast Valve.Valve State", "OnSetValue", "1", "OnResetVariable", "Positioner.Cold Air Mix", "OnResetValue", "80");

        // The superpipe from the stoves to the furnace: each stove's branch carries its blast flow, the main their total.
        var pipe = Obj("Blast Pipe", null, "MeshFilter", "MeshRenderer");
        pipe.GetComponent<MeshRenderer>().sharedMaterial = LvMat("Flow", "Custom/Superpipe", "_Color", Color.white);
        // The pipe tree matches the transform tree built above: the bustle pipe at the root, the
        // main under it, the three stove branches under the main.
        Add(pipe, "Superpipe", "BaseElement", new PipeElement { Element = bustle, Children = new[] { new PipeElement { Element = pipeMain, Children = stovePipes.ToArray() } } },
            "Indicator", Resources.Load("Prefabs/PipeIndicator", typeof(GameObject)), "TotalFormat", "{0:f0} Nm³/h");
        var routes = UI("Routes", canvas);
        routes.transform.localPosition = new Vector3(500, 0, 0);
        // One route button per stove, in stove order.
        for (int n = 1; n <= 3; n++)
        {
            var b = UI("Stove " + n, routes, "Image", "Button");
            Text(b, "Text", "Route from stove " + n);
            // The leaf is looked up here, as each button is wired, so every button gets its own
            // stove's branch.
            Wire(b.GetComponent<Button>().onClick, pipe.GetComponent<Superpipe>(), "ShowRouteTo", stovePipes[n - 1].Element);
        }
        // A last button that shows every route at once.
        Button("All", routes, pipe.GetComponent<Superpipe>(), "ShowAll");
    }
}
