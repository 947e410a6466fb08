// Scene part: collaboration (the server on this machine, its panel on both cameras), the keypad asset editor with its
// panel and the connection editor; and the scenes of the appearance editor, the model tweak page, the local model
// preview, the model sample and the AR marker card (with a stand-in for the AR device, also the discovery variant).
using System.Collections.Generic;
using System.Net.NetworkInformation;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static Material CoMat(string name, string shader, Color c) { return new Material(Shader.Find(shader)) { name = name, color = c }; }

    static InputField CoField(string name, GameObject parent, float x, float y)
    {
        var f = (InputField)Add(UI(name, parent, "Image"), "InputField");
        f.textComponent = Text(f.gameObject, "Text", "");
        Place(f.gameObject, x, y, 60, 25);
        return f;
    }

    static partial void Collaboration(Viewer v)
    {
        // The collaboration server runs on this machine (README's port); the panel is on both cameras.
        Add(v.Core, "ARCCCollaboration", "Address", "127.0.0.1");
        Add(v.Core, "ShowLocation");
        var skin = Skin("Collaboration", "ARCCButton", "ARCCShare", "RequestLabel");
        Add(v.Camera, "ARCCServerUI", "ARCCStyle", skin);
        var head = Player.Find("Player/Head");
        if (head != null) Add(head, "ARCCServerUI", "ARCCStyle", skin);
        Editor(v);
    }

    /// <summary>The keypad editor (EditorMode), its panel (EditPanel) with tooltips and fields, and the connection editor.</summary>
    static void Editor(Viewer v)
    {
        var builder = Player.Find("Builder");
        var optimised = builder != null ? builder.GetComponent<OptimisedEnvBuild>() : null;
        // Off until VEWebComms has the connection: back from the editors the viewer connects at once, before it is complete.
        if (optimised != null) optimised.enabled = false;
        var editor = Obj("Asset Editor", null);
        var em = (EditorMode)Add(editor, "EditorMode");
        var ce = (Behaviour)Add(editor, "ConnectionEditor");
        ce.enabled = false;

        var panelObj = UI("Edit Panel", v.Canvas, "Image");
        Place(panelObj, 0, -300, 760, 90);
        var panel = (EditPanel)Add(panelObj, "EditPanel", "EditController", em, "Builder", optimised);
        var tip = UI("Tooltip", panelObj, "Image");
        Place(tip, 0, 60, 400, 25);
        Text(tip, "Text", "");
        tip.SetActive(false);
        panel.TTControl = tip;
        var buttons = new Dictionary<string, GameObject>();
        float x = -340;
        foreach (var b in new[] {
            new[] { "Move", "StartMoving", "Move the asset with the keypad" }, new[] { "Rotate", "StartRotating", "Turn the asset (Ctrl: 45 degree steps)" },
            new[] { "Scale", "StartScaling", "Resize the asset" }, new[] { "Link", "StartLinking", "Draw the path to a related asset" },
            new[] { "Copy", "StartCopying", "Copy placement and behaviours from another asset" }, new[] { "Relocate", "StartRelocating", "Click where the asset should go" },
            new[] { "Appearance", "StartChangeAppearance", "Change the model, skin and colour" }, new[] { "Animate", "StartAnimating", "Tweak the model" },
            new[] { "Revert", "StopEditing", "Undo the changes and stop editing" }, new[] { "Save", "SaveEditing", "Save the changes and stop editing" } })
        {
            var go = Button(b[0], panelObj, panel, b[1]);
            Place(go, x, 0, 70, 30);
            x += 75;
            Add(go, "EditorButton", "EditorPanel", panel, "ToolTipText", b[2]);
            buttons[b[0]] = go;
        }
        // Typed position and size; Y and Z are swapped as the site has Z up.
        var translate = UI("Position", panelObj);
        Place(translate, 0, -40, 300, 30);
        var scale = UI("Size", panelObj);
        Place(scale, 0, -40, 300, 30);
        var tf = new InputField[3];
        var sf = new InputField[3];
        for (int i = 0; i < 3; i++)
        {
            tf[i] = CoField("XYZ".Substring(i, 1), translate, -80 + 80 * i, 0);
            tf[i].onEndEdit.AddListener(s => em.SyncTranslateText());
            sf[i] = CoField("XYZ".Substring(i, 1), scale, -80 + 80 * i, 0);
            sf[i].onEndEdit.AddListener(s => em.SyncScaleText());
        }
        translate.SetActive(false);
        scale.SetActive(false);
        panelObj.SetActive(false);

        // The gizmo that shows the keypad's axes at the asset.
        var adjuster = Obj("Asset Adjuster", null);
        Obj("Plane", adjuster, "MeshFilter", "MeshRenderer").GetComponent<MeshRenderer>().sharedMaterial = CoMat("Adjuster", "Particles/Additive", new Color(1, 1, 0, 0.3f));
        adjuster.SetActive(false);
        roots.Remove(adjuster);
        Set(em, "EditInterface", panelObj, "UserInterface", v.Camera.GetComponent<VEMouseUI>(), "Builder", optimised,
            "MoveButton", buttons["Move"], "ScaleButton", buttons["Scale"], "RotButton", buttons["Rotate"], "LinkButton", buttons["Link"],
            "CopyButton", buttons["Copy"], "RelocButton", buttons["Relocate"], "AssetAdjuster", adjuster, "EditorPanelTranslate", translate,
            "EditorPanelScale", scale, "TranslatePanelX", tf[0], "TranslatePanelY", tf[1], "TranslatePanelZ", tf[2],
            "ScalePanelX", sf[0], "ScalePanelY", sf[1], "ScalePanelZ", sf[2], "ControlDisplay", Player.Find("Keypad Help"));

        // The connection editor: the control at the drawing end, the widgets of a copied path and the line materials.
        var control = Obj("Line Edit Control", editor, "MeshFilter", "MeshRenderer");
        control.GetComponent<MeshRenderer>().sharedMaterial = CoMat("Line Control", "Particles/Additive", Color.cyan);
        control.SetActive(false);
        var widget = Obj("Point Widget", editor);
        foreach (var h in new[] { "Right", "Upwards", "Forwards" }) Obj(h, Obj("Handle " + h, widget), "BoxCollider");
        widget.SetActive(false);
        var cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
        Set(ce, "ColliderMask", (LayerMask)(-1), "EditorMask", (LayerMask)(-1), "WidgetMask", (LayerMask)(-1), "LineEditPrefab", control,
            "PointEditWidget", widget, "PointEditMesh", cube.GetComponent<MeshFilter>().sharedMesh, "PointEditMaterial", CoMat("Point", "Standard", Color.white),
            "NewLineMaterial", CoMat("New Line", "Custom/Relationship", Color.yellow), "FinalLineMaterial", CoMat("Line", "Custom/Relationship", Color.green),
            "OtherRelationshipMaterial", CoMat("Other Line", "Custom/Relationship", Color.grey));
        Object.DestroyImmediate(cube);
    }

    static Component CoCamera(string name, Vector3 at, Vector3 lookAt)
    {
        var cam = Obj(name, Obj("Camera Pivot", null), "Camera", "AudioListener");
        cam.tag = "MainCamera";
        cam.transform.position = at;
        cam.transform.LookAt(lookAt);
        return cam.GetComponent<Camera>();
    }

    static GameObject CoCanvas()
    {
        var canvas = UI("Canvas", null, "Canvas", "CanvasScaler", "GraphicRaycaster");
        ((RectTransform)canvas.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
        Obj("EventSystem", null, "EventSystem");
        return canvas;
    }

    /// <summary>A dropdown with its caption; a choice calls method on target.</summary>
    static Dropdown CoDrop(string name, GameObject parent, Component target, string method, float y)
    {
        var d = (Dropdown)Add(UI(name, parent, "Image"), "Dropdown");
        d.captionText = Text(d.gameObject, "Label", "");
        Place(d.gameObject, -500, y, 200, 30);
        var m = target.GetType().GetMethod(method);
        d.onValueChanged.AddListener(i => m.Invoke(target, null));
        return d;
    }

    /// <summary>A colour editor: red, green, blue and alpha sliders and a hex field.</summary>
    static ColorPicker CoPicker(GameObject parent, float x, float y)
    {
        var go = UI("Colour Editor", parent, "Image");
        Place(go, x, y, 220, 160);
        var s = new Slider[4];
        for (int i = 0; i < 4; i++)
        {
            s[i] = (Slider)Add(UI("RGBA".Substring(i, 1), go), "Slider");
            Place(s[i].gameObject, 0, 60 - 30 * i, 200, 20);
        }
        var hex = CoField("Hex", go, 0, -60);
        return (ColorPicker)Add(go, "ColorPicker", "Red", s[0], "Green", s[1], "Blue", s[2], "Alpha", s[3], "Hex", hex);
    }

    /// <summary>The appearance editor: category, type, style, model and skin from the catalogue, the colour, a preview and save.</summary>
    static void SceneModelAppearance()
    {
        CoCamera("Main Camera", new Vector3(0, 4, -16), Vector3.zero);
        var container = Obj("Container", Obj("Base", null));
        var placeholder = GameObject.CreatePrimitive(PrimitiveType.Cube);
        placeholder.name = "Placeholder";
        placeholder.transform.SetParent(container.transform.parent, false);
        placeholder.SetActive(false);
        var canvas = CoCanvas();
        var ae = (AppearanceEditor)Add(Obj("Appearance Editor", null), "AppearanceEditor");
        var colour = UI("ColourButton", canvas, "Image", "Button");
        Place(colour, -500, -120, 200, 30);
        Text(colour, "Text", "Colour");
        var picker = CoPicker(canvas, -500, -260);
        picker.onValueChanged.AddListener(c => ae.ColourUpdated());
        picker.gameObject.SetActive(false);
        Wire(colour.GetComponent<Button>().onClick, ae, "ToggleColourEditor");
        Place(Button("Save", canvas, ae, "SaveChanges"), -550, -320, 90, 30);
        Place(Button("Cancel", canvas, ae, "Close"), -450, -320, 90, 30);
        Set(ae, "AssetMaterial", CoMat("Asset", "Custom/Asset", Color.white), "Base", container.transform.parent, "Placeholder", placeholder, "Container", container,
            "ColourButton", colour, "ColourEditor", picker.gameObject,
            "CategoryDrop", CoDrop("Category", canvas, ae, "CategoryChosen", 300), "TypeDrop", CoDrop("Type", canvas, ae, "TypeChosen", 260),
            "StyleDrop", CoDrop("Style", canvas, ae, "StyleChosen", 220), "ModelDrop", CoDrop("Model", canvas, ae, "ModelChosen", 180),
            "SkinDrop", CoDrop("Skin", canvas, ae, "SkinChosen", 140));
    }

    /// <summary>The model tweak page: the host page names the server and asset (Tweak.LoadAsset); a click on the model reports the point.</summary>
    static void SceneModelTweak()
    {
        CoCamera("Main Camera", new Vector3(0, 0, -20), Vector3.zero);
        var clicker = (ModelTweakClicker)Add(Obj("Model Tweak", null), "ModelTweakClicker", "Base", Obj("Base", null).transform,
            "AssetMaterial", CoMat("Asset", "Custom/Asset", Color.white));
        Add(Obj("Tweak", null), "TweakWebComms", "Clicker", clicker);
        // The side panels: one open at a time.
        var canvas = CoCanvas();
        var list = UI("Panels", canvas);
        Place(list, 500, 0, 260, 600);
        var host = (ExpansionHost)Add(list, "ExpansionHost", "Clicker", clicker);
        float y = 250;
        foreach (var n in new[] { "Model", "Points" })
        {
            var p = UI(n, list, "Image", "LayoutElement");
            Place(p, 0, y, 260, 40);
            var toggle = UI("Toggle", p, "Image", "Button");
            Place(toggle, 110, 0, 30, 30);
            Text(p, "Title", n);
            var content = UI("Content", p, "Image");
            Place(content, 0, -120, 260, 200);
            content.SetActive(false);
            Wire(toggle.GetComponent<Button>().onClick, Add(p, "Expandable", "Host", host, "ExpandToFit", content.transform, "ToggleButton", toggle), "Toggle");
            y -= 60;
        }
    }

    /// <summary>The local model preview: a model and its skins picked from this machine's files, painted with the colour editor.</summary>
    static void SceneModelPreview()
    {
        CoCamera("Main Camera", new Vector3(0, 0, -20), Vector3.zero);
        var canvas = CoCanvas();
        var picker = CoPicker(canvas, -500, 200);
        var td = Add(Obj("Model Preview", null), "ModelPreviewTD", "AssetMaterial", CoMat("Asset", "Custom/Asset", Color.white), "CP", picker);
        float y = 0;
        foreach (var b in new[] { new[] { "Load Model", "LoadModel" }, new[] { "Load Diffuse", "LoadDiffuse" }, new[] { "Load Surface", "LoadSurface" }, new[] { "Reload Textures", "ReloadTextures" } })
        {
            Place(Button(b[0], canvas, td, b[1]), -500, y, 200, 30);
            y -= 40;
        }
    }

    /// <summary>The model sample: Sample.obj (or .fbx text) from the working folder, shown 10 units across.</summary>
    static void SceneModelSample()
    {
        CoCamera("Main Camera", new Vector3(0, 0, -20), Vector3.zero);
        Add(Obj("Model", null), "ModelConfig", "AssetMaterial", CoMat("Asset", "Custom/Asset", Color.white), "ModelName", "Sample.obj");
    }

    /// <summary>Stand-in for the AR device: it reports the printed markers it sees (send ARCamera Seen 12) and loses.</summary>
    class ARDevice : MonoBehaviour
    {
        void Seen(string tag) { UnifiedMarkerTracking.MarkerActive(Marker(tag), int.Parse(tag)); }
        void Lost(string tag) { UnifiedMarkerTracking.MarkerInactive(Marker(tag), int.Parse(tag)); }
        static GameObject Marker(string tag) { return Player.Find("Marker " + tag); }
    }

    /// <summary>The AR marker card: the device sees a tag, the card shows the asset and its live measurements from the web server.</summary>
    static void SceneAR()
    {
        var core = Obj("Core", null, "DataCore", "Escapable");
        core.tag = "GameController";
        // The web server the collaboration server announces, set here to the one given with --server (its port in the URL).
        Add(core, "ARCCCollaboration", "Address", Discovery ? "" : "127.0.0.1", "WebServerURL", Discovery ? "" : Server);
        Add(core, "UnifiedMarkerTracking", "ServerName", Server, "ContentPrefab", Prefab("Prefabs/MarkerCard", typeof(GameObject)),
            "LoadingPrefab", Prefab("Prefabs/MarkerLoading", typeof(GameObject)), "ImagePrefab", Prefab("Prefabs/MarkerImage", typeof(GameObject)));
        var cam = Obj("ARCamera", null, "Camera", "AudioListener");
        cam.tag = "MainCamera";
        cam.AddComponent<ARDevice>();
        Add(cam, "ARCCServerUI", "ARCCStyle", Skin("Collaboration", "ARCCButton", "ARCCShare", "RequestLabel"));
        for (int t = 11; t <= 13; t++)
        {
            var m = Obj("Marker " + t, null);
            m.transform.position = new Vector3(3 * (t - 12), 0, 6);
            m.transform.rotation = Quaternion.Euler(-90, 0, 0);
        }
    }

    /// <summary>The AR scene finding its servers by broadcast: only where this machine has no network but loopback (a test's private namespace).</summary>
    static void SceneARDiscovery()
    {
        Discovery = true;
        foreach (var n in NetworkInterface.GetAllNetworkInterfaces())
            if (n.NetworkInterfaceType != NetworkInterfaceType.Loopback) Discovery = false;
        if (!Discovery) Debug.LogError("Discovery only runs without a network (a private network namespace)");
        SceneAR();
        // The viewer's own connection looks for its server the same way.
        Add(Player.Find("Core"), "ARDIServer");
    }

    static GameObject CoText(string name, GameObject parent, float y)
    {
        var go = Obj(name, parent, "TextMesh", "MeshRenderer");
        go.transform.localPosition = new Vector3(0, 0, -y);
        go.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("GUI/Text Shader")) { name = "Font Material" };
        return go;
    }

    /// <summary>The card over a marker: tag, name, description, one measurement row (value, name) and the isolation state.</summary>
    static GameObject PrefabMarkerCard()
    {
        var card = Obj("MarkerCard", null);
        CoText("Tag", card, 0);
        CoText("Name", card, 0.5f);
        CoText("Description", card, 1);
        var measure = Obj("Measure", card);
        measure.transform.localPosition = new Vector3(0, 0, -1.5f);
        CoText("Value", measure, 0).transform.localPosition = new Vector3(1, 0, 0);
        CoText("Name", measure, 0);
        CoText("Isolation", Obj("IsoStatus", card), 3);
        return card;
    }

    static GameObject PrefabMarkerLoading()
    {
        var go = CoText("MarkerLoading", null, 0);
        go.GetComponent<TextMesh>().text = "Loading...";
        return go;
    }

    static GameObject PrefabMarkerImage()
    {
        var go = Obj("MarkerImage", null);
        Obj("Photo", go, "MeshFilter", "MeshRenderer").GetComponent<MeshRenderer>().sharedMaterial = CoMat("Photo", "Unlit/Texture", Color.white);
        return go;
    }
}
