// Scene part: the 3D environment built from the server (builder, site grid, web-page entry points),
// and the scenes of the older viewer builder, the floor-plan editor, the placement tool and the single-model viewer.
using System.Text;
using UnityEngine;

public static partial class Scenes
{
    static Material EnvMat(string name, string shader, Color colour)
    {
        var m = new Material(Shader.Find(shader)) { name = name };
        m.color = colour;
        return m;
    }

    static Texture2D EnvTex(string name, Color colour)
    {
        var t = new Texture2D(2, 2) { name = name };
        t.SetPixels(new[] { colour, colour, colour, colour });
        t.Apply();
        return t;
    }

    /// <summary>The core managers that the builders fetch.</summary>
    static void EnvCore(GameObject core)
    {
        Add(core, "ARDIServer", "Passive", true);
        Add(core, "DynamicServerSource");
        Add(core, "ARDIHistoryPlayback");
        var dmb = (DisplayModeBase)Add(core, "DisplayModeBase");
        if (dmb.DefaultVariableMaterial == null) dmb.DefaultVariableMaterial = EnvMat("Variable", "Custom/Variable", Color.white);
        foreach (var c in new[] { "RelationshipDetails", "InteractionSystem", "SearchIndex", "PropertyFlowManager" }) Add(core, c);
    }

    /// <summary>The settings a builder's inspector holds in the scene.</summary>
    static Component EnvBuilder(GameObject go, string type)
    {
        return Add(go, type, "Asset", EnvMat("Asset", "Custom/Asset", Color.white), "DrawnIn", EnvMat("DrawnIn", "Custom/DrawnIn", Color.grey),
            "LayerNumber", 9, "EnvironmentLayerNumber", 8, "Black", EnvTex("Black", Color.black), "White", EnvTex("White", Color.white),
            "DefaultAlarmShader", Shader.Find("Custom/Alarm"));
    }

    /// <summary>A camera rig like the viewer's: the pivot at the point looked at, turned by angles, the camera distance back.</summary>
    static GameObject EnvCamera(Vector3 at, Vector3 angles, float distance)
    {
        var pivot = Obj("Camera Pivot", Obj("Camera Rig", null));
        pivot.transform.position = at;
        pivot.transform.eulerAngles = angles;
        var cam = Obj("Main Camera", pivot, "Camera", "AudioListener");
        cam.tag = "MainCamera";
        cam.transform.localPosition = new Vector3(0, 0, -distance);
        return cam;
    }

    /// <summary>The viewer builds around one asset once ARDIServer is connected: VEWebComms enables the builder.</summary>
    static partial void Environment(Viewer v)
    {
        EnvCore(v.Core);
        Add(v.Camera, "MapUI");
        Add(v.Camera, "DisplayUI");
        // The site grid that ShowGrid configures hangs under the camera rig, hidden until used.
        var grid = Obj("Grid", v.Rig, "MeshFilter", "MeshRenderer", "GridCreator");
        grid.GetComponent<MeshRenderer>().sharedMaterial = EnvMat("Grid", "Custom/Grid", new Color(1, 1, 1, 0.5f));
        grid.SetActive(false);
        Add(Obj("VEWebComms", null), "VEWebComms", "Builder", EnvBuilder(Obj("Builder", null), "OptimisedEnvBuild"));
    }

    /// <summary>The main viewer with the older builder: VEWebComms has no OptimisedEnvBuild and falls back to DynamicEnvBuild.</summary>
    static void SceneDynamicViewer()
    {
        MainViewer();
        var builder = Player.Find("Builder");
        var web = Player.Find("VEWebComms").GetComponent<VEWebComms>();
        Object.DestroyImmediate(web.Builder);
        web.Builder = null;
        web.DynBuilder = (DynamicEnvBuild)EnvBuilder(builder, "DynamicEnvBuild");
        // The ring over the focused asset: a circle and the pointer template with its "Name" label.
        var centre = Obj("Centerpiece", null, "AngleAlpha");
        var ring = EnvMat("Ring", "Particles/Additive", Color.white);
        ring.SetColor("_TintColor", Color.green);
        Obj("Circle", centre, "MeshFilter", "MeshRenderer").GetComponent<MeshRenderer>().sharedMaterial = ring;
        var pointer = Obj("Pointer", centre, "MeshFilter", "MeshRenderer");
        pointer.GetComponent<MeshRenderer>().sharedMaterial = ring;
        // The label is what the user clicks to lay the assets out along that relationship.
        Obj("Name", pointer, "TextMesh", "MeshRenderer", "BoxCollider").transform.localPosition = new Vector3(0, 3, -4);
        var core = Player.Find("Core");
        Add(core, "RelationshipVis");
        Add(core, "FaderSystem");
        Add(core, "DynamicLayoutManager", "Objects", web.DynBuilder, "Centerpiece", centre);
    }

    /// <summary>The floor-plan editor page: EditorWebComms starts the full site build once the page names the server.</summary>
    static void SceneFloorPlan()
    {
        var core = Obj("Core", null, "DataCore");
        core.tag = "GameController";
        // The display modes of the site and the escape stack they join, set up as in the viewer.
        Add(core, "Escapable");
        DmBase(core, UI("Canvas", null, "Canvas"), 9);
        EnvCore(core);
        Add(core, "ARCCCollaboration", "DisableAutoscan", true, "Address", "");
        var cam = EnvCamera(new Vector3(-10, 0, 5), new Vector3(60, 0, 0), 40);
        Add(cam, "EditorTwo");
        var builder = EnvBuilder(Obj("Floor Plan", null), "FullEnvBuild");
        Add(Obj("Editor", null), "EditorWebComms", "Builder", builder);
        // The reference grid of the editor: a panel that faces the camera's main axis.
        var panel = Obj("Panel", Obj("Reference Grid", null, "ConnectorGrid"), "MeshFilter", "MeshRenderer");
        panel.GetComponent<MeshRenderer>().sharedMaterial = EnvMat("GridLines", "Custom/GridLines", Color.white);
        Set(panel.transform.parent.GetComponent<ConnectorGrid>(), "Panel", panel);
        // Models that come as bundles (any type but plain text) are FBX text here; a bundle brings its parts' material.
        AssetBundle.Loader = b =>
        {
            var model = FBXCreator.CreateFromText(Encoding.UTF8.GetString(b), false);
            foreach (var r in model.GetComponentsInChildren<Renderer>()) r.sharedMaterial = ((FullEnvBuild)builder).Asset;
            return Engine.MakeAsset(model);
        };
    }

    /// <summary>
    /// The placement tool: the site and one asset; three clicks place, scale and turn it. The web server is the one the
    /// collaboration server announces (here the one given with --server).
    /// </summary>
    static void ScenePlacement()
    {
        var core = Obj("Core", null, "DataCore");
        core.tag = "GameController";
        Add(core, "ARCCCollaboration", "DisableAutoscan", true, "Address", "", "WebServerURL", Server);
        EnvCamera(new Vector3(-10, 0, 10), new Vector3(90, 0, 0), 30);
        var editorCams = Obj("Editor Cameras", null);
        for (int i = 0; i < 4; i++) ((Camera)Add(Obj("View " + i, editorCams), "Camera")).rect = new Rect(0, 0, 0, 0);
        var go = Obj("Placement", null);
        Add(go, "EnvOnlyBuild", "DrawnIn", EnvMat("DrawnIn", "Custom/DrawnIn", Color.grey), "Asset", EnvMat("Asset", "Custom/Asset", Color.white),
            "CollisionLayerNumber", 8, "ObjectCollisionLayer", 10);
        Add(go, "DynamicObjectPlacement", "CollideWith", (LayerMask)(1 << 8), "AdjustWith", (LayerMask)(1 << 9), "EditorCameraParent", editorCams,
            "ObjectMaterial", EnvMat("Placing", "Custom/Placing", Color.cyan), "AdjustmentScale", EnvMat("Scale", "Custom/Adjust", Color.yellow),
            "AdjustmentRotation", EnvMat("Rotate", "Custom/Adjust", Color.magenta));
    }

    /// <summary>The single-model viewer of the model catalogue page: the page names the server, the model, skin and paint.</summary>
    static void SceneModelViewer()
    {
        EnvCamera(Vector3.zero, Vector3.zero, 20);
        var modelBase = Obj("Model Base", null);
        var placeholder = Obj("Placeholder", null, "MeshFilter", "MeshRenderer");
        Add(Obj("WebComms", null), "WebComms", "AssetMaterial", EnvMat("Asset", "Custom/Asset", Color.white), "Base", modelBase.transform,
            "Placeholder", placeholder);
    }

    /// <summary>The label DynamicText hangs over an asset.</summary>
    static GameObject PrefabTextDecoration()
    {
        var go = Obj("TextDecoration", null, "TextMesh", "MeshRenderer");
        // A text's renderer draws with its font's material.
        go.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("GUI/Text Shader")) { name = "Font Material" };
        return go;
    }

    /// <summary>The numbered marker ShowSequenceMarkers puts on each asset of a sequence.</summary>
    static GameObject PrefabAssetPointer()
    {
        var go = Obj("AssetPointer", null, "MeshFilter", "MeshRenderer");
        var cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
        go.GetComponent<MeshFilter>().sharedMesh = cube.GetComponent<MeshFilter>().sharedMesh;
        Object.DestroyImmediate(cube);
        var m = EnvMat("Pointer", "Custom/Pointer", Color.white);
        m.SetColor("_TintColor", Color.white);
        go.GetComponent<MeshRenderer>().sharedMaterial = m;
        Obj("Number", go, "TextMesh", "MeshRenderer");
        return go;
    }
}
