// Scene part: display (vision) modes of the main viewer (the mode base's materials, scales, bar skin, legend and
// area-of-effect renderer, the vision-mode panel of the side menu); and the stand-alone vision-modes hall (modes on
// hotkeys, regions, areas of effect, heat-map floor and wall, texture slides, a cutaway, the colour picker).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>A horizontal gradient through the colours, low on the left.</summary>
    static Texture2D DmScale(string name, params Color[] stops)
    {
        var t = new Texture2D(64, 1) { name = name, wrapMode = TextureWrapMode.Clamp };
        for (int x = 0; x < 64; x++)
        {
            // f maps the 64 pixels onto the stop intervals, so pixel x lies between stops i and
            // i+1. With three stops, x=32 gives f of about 1.016: i=1, a blend 0.016 of the way
            // from the second colour toward the third.
            float f = x / 63f * (stops.Length - 1);
            // Clamping keeps the last pixel (f equal to stops.Length-1) on the final pair with
            // weight 1, rather than reading one stop past the end.
            int i = Mathf.Min((int)f, stops.Length - 2);
            t.SetPixel(x, 0, Color.Lerp(stops[i], stops[i + 1], f - i));
        }
        // SetPixel changes only reach the texture once Apply uploads them.
        t.Apply();
        return t;
    }

    static Material DmMat(string name, string shader, Color colour) { return new Material(Shader.Find(shader)) { name = name, color = colour }; }

    /// <summary>The mode base's inspector values: materials, scales, the bar skin, the legend and the area-of-effect renderer.</summary>
    static DisplayModeBase DmBase(GameObject core, GameObject canvas, int assetLayer)
    {
        // The zero-based scale runs blue, green, red; the differential scale has white at its
        // midpoint, so values near the middle of the range show white.
        var scale = DmScale("Scale", Color.blue, Color.green, Color.red);
        var diff = DmScale("Differential Scale", Color.blue, Color.white, Color.red);
        // Clipping swaps to a shader that washes out values beyond the range (_Saturation).
        var clip = Shader.Find("Custom/Variable Clip");
        // The Contains check means repeated DmBase calls register "_Saturation" only once.
        if (!clip.properties.Contains("_Saturation")) clip.properties.Add("_Saturation");
        var variable = DmMat("Variable", "Custom/Variable", Color.white);
        // The variable material starts at level 0 and reads its colours from the zero-based scale.
        variable.SetFloat("_Level", 0);
        variable.SetTexture("_Response", scale);
        var discrete = DmMat("Discrete", "Custom/Discrete", Color.white);
        discrete.SetColor("_Tint", Color.white);
        var legend = UI("Legend", canvas, "Image");
        Place(legend, 560, 200, 140, 200);
        // The row stays inactive and serves as the legend's Template; the legend itself starts
        // hidden.
        var row = UI("Template", legend, "Image");
        Text(row, "Text", "");
        row.SetActive(false);
        Add(legend, "DisplayModeLegend", "Template", row);
        legend.SetActive(false);
        // The area-of-effect renderer is handed to the mode base disabled.
        var aoe = (Behaviour)Add(core, "AOEEngine");
        aoe.enabled = false;
        // Scenes without a Builder object skip handing the scales to the builder.
        var builder = Player.Find("Builder");
        if (builder != null) Set(builder.GetComponent<OptimisedEnvBuild>(), "ScaleZeroBased", scale, "ScaleDifferential", diff);
        // DisplayModes starts empty; SceneVisionModes fills it afterwards. With assetLayer 9,
        // OnlyVoxelAssetsOn is the mask 1<<9, which is 512.
        return (DisplayModeBase)Add(core, "DisplayModeBase", "DefaultVariableMaterial", variable, "DefaultDiscreteMaterial", discrete,
            "DefaultVariableFlowMaterial", DmMat("Variable Flow", "Custom/Variable", Color.white), "OtherMaterial", DmMat("Other", "Custom/Faded", Color.grey),
            "DefaultScale", scale, "DefaultDiffScale", diff, "Black", DmScale("Black", Color.black, Color.black), "RangeStart", DmScale("Range Start", Color.white, Color.white),
            "FlareTexture", DmScale("Flare", Color.white, Color.white), "ClipShaders", new List<ClipShaderSub> { new ClipShaderSub { Conventional = Shader.Find("Custom/Variable"), Clip = clip } },
            "Skin", Skin("Modes", "ViewName", "ViewDetail", "ResetButton", "LockButton", "LockButtonActive", "ClipButton", "ClipButtonActive"),
            "DisplayModes", new DisplayModeInfo[0], "Legend", legend.GetComponent<DisplayModeLegend>(), "AOERenderer", aoe, "OnlyVoxelAssetsOn", (LayerMask)(1 << assetLayer), "ShowMax", true);
    }

    static partial void DisplayModes(Viewer v)
    {
        // Layer 9 here matches the layer DmAsset puts assets on.
        DmBase(v.Core, v.Canvas, 9);
        // The vision-mode panel of the side menu: a list of mode buttons (template and the fixed Overview) and a style segment.
        var menu = v.Canvas.transform.Find("Menu").GetComponent<ToggleSet>();
        var panel = UI("Display Mode", menu.gameObject, "Animator");
        Place(panel, 160, 0, 240, 400);
        var vm = (VisionModeUI)Add(panel, "VisionModeUI");
        // Both tabs call ChangeMode, one with "modes" and one with "buttons"; their Images become
        // ModeButton and ButtonButton below.
        var modesTab = Button("Modes Tab", panel, vm, "ChangeMode", "Modes", "modes");
        var buttonsTab = Button("Buttons Tab", panel, vm, "ChangeMode", "Buttons", "buttons");
        var list = UI("Modes", panel, "ScrollRect");
        var content = UI("Content", list);
        // The inactive template goes to VisionModeUI as VMButton. Its y of -35 sits one 30-high
        // row plus a 5 gap under the Overview button.
        var template = UI("VMButton", content, "Image", "Button");
        Place(template, 0, -35, 200, 30);
        Text(template, "Text", "");
        Wire(template.GetComponent<Button>().onClick, Add(template, "UIVMButton", "VMUI", vm), "Activate");
        template.SetActive(false);
        var overview = UI("Overview", content, "Image", "Button");
        Place(overview, 0, 0, 200, 30);
        Text(overview, "Text", "Overview");
        // Only the fixed Overview button gets a VMName here; the template's UIVMButton has none.
        Wire(overview.GetComponent<Button>().onClick, Add(overview, "UIVMButton", "VMUI", vm, "VMName", "Overview"), "Activate");
        var buttons = UI("Buttons", panel);
        buttons.SetActive(false);
        // A missing Builder or Popup Menu is passed on as null rather than failing here.
        var builder = Player.Find("Builder");
        var popup = v.Canvas.transform.Find("Popup Menu");
        Set(vm, "VMButton", template, "StyleSegment", UI("Style", panel), "ModeList", list, "ButtonList", buttons,
            "ModeButton", modesTab.GetComponent<Image>(), "ButtonButton", buttonsTab.GetComponent<Image>(),
            "Builder", builder != null ? builder.GetComponent<OptimisedEnvBuild>() : null, "PopupUI", popup != null ? popup.GetComponent<PopupListMenu>() : null);
        // The panel joins the side menu's ToggleSet through MenuPanel.
        MenuPanel(menu, "Display Mode", vm, -205);
    }

    /// <summary>A flat grid of n x n cells, size wide, in x and z, with UVs over it.</summary>
    static Mesh DmGrid(string name, int n, float size)
    {
        // The grid has (n+1)² vertices. For n=4 that is 25 vertices, 16 cells, 32 triangles and 96
        // indices. UVs run from 0 to 1 over the whole grid.
        var v = new List<Vector3>(); var uv = new List<Vector2>(); var t = new List<int>();
        for (int z = 0; z <= n; z++)
            for (int x = 0; x <= n; x++) { v.Add(new Vector3((x / (float)n - 0.5f) * size, 0, (z / (float)n - 0.5f) * size)); uv.Add(new Vector2(x / (float)n, z / (float)n)); }
        for (int z = 0; z < n; z++)
            for (int x = 0; x < n; x++) { int i = z * (n + 1) + x; t.AddRange(new[] { i, i + n + 1, i + 1, i + 1, i + n + 1, i + n + 2 }); }
        var m = new Mesh { name = name, vertices = v.ToArray(), uv = uv.ToArray() };
        // Triangles are set after vertices and UVs, because Unity checks indices against the
        // vertex count when they are assigned.
        m.triangles = t.ToArray();
        return m;
    }

    /// <summary>A heat-map layer: its mask is red in one column of four (readable, clamped at the edges).</summary>
    static HeatMapLayer DmLayer(string name, int column, float value)
    {
        // In the 4x4 mask, only pixel column `column` is red; Clamp keeps edge samples from
        // wrapping to the opposite side.
        var t = new Texture2D(4, 4) { name = name + " Mask", wrapMode = TextureWrapMode.Clamp };
        for (int x = 0; x < 4; x++) for (int y = 0; y < 4; y++) t.SetPixel(x, y, x == column ? Color.red : Color.black);
        return new HeatMapLayer { Name = name, Tex = t, Value = value };
    }

    static GameObject DmAsset(string name, GameObject parent, Vector3 at, string property, string value, string format)
    {
        // Each asset is a grey 2x3x2 box, tagged Visualisation and put on layer 9, the layer in
        // the mode base's OnlyVoxelAssetsOn mask.
        var go = LvBox(name, parent, at, new Vector3(2, 3, 2), DmMat(name, "Standard", Color.grey));
        go.tag = "Visualisation";
        go.layer = 9;
        LvVar(go, property, value, format);
        return go;
    }

    /// <summary>The vision-modes hall: T, F and V pick the temperature, flow and valve-state modes; two halls are regions.</summary>
    static void SceneVisionModes()
    {
        // The GameController tag marks this object as the scene's core.
        var core = Obj("Core", null, "DataCore", "InteractionSystem", "PropertyFlowManager", "FaderSystem", "ControlSystem", "AlarmManager", "Escapable");
        core.tag = "GameController";
        // Only Temperature is declared an area-of-effect property; Tank A's ARDIAOEData below uses
        // it.
        Add(core, "ARDIServer", "Passive", true, "ARDIProperties", new List<ARDIServer.Prop> { new ARDIServer.Prop { Name = "Temperature", AreaOfEffect = true } });
        Add(core, "RelationshipDetails", "Relationships", new RelDetail[0]);
        Add(core, "RelationshipVis");
        var canvas = UI("Canvas", null, "Canvas", "CanvasScaler", "GraphicRaycaster");
        ((RectTransform)canvas.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
        Obj("EventSystem", null, "EventSystem");
        // The orbit camera looks down on the hall from the south.
        var pivot = Obj("Camera Pivot", null);
        // The pivot pitches down 35 degrees and the camera sits 24 units back along its local -z,
        // so it views the origin from the south and above.
        pivot.transform.rotation = Quaternion.Euler(35, 0, 0);
        var cam = Obj("Main Camera", pivot, "Camera", "AudioListener");
        cam.tag = "MainCamera";
        cam.transform.localPosition = new Vector3(0, 0, -24);
        Add(pivot, "OrbitalCamera", "Movement", OrbitalCamera.OrbitMovement.Fixed, "FlightReticle", UI("Flight Reticle", canvas, "Image").GetComponent<Image>());
        Add(cam, "AugmentedUI", "Skin", Skin("Bar", "Alarms", "Movies", "ViewModes"), "Playlist", new AugmentedUI.PlayListItem[0]);
        var dmb = DmBase(core, canvas, 9);
        // Valve State colours by lookup instead of a scale: 0 is Closed in red, 1 is Open in
        // green. The steam valve's value of 1 therefore shows green.
        var states = new ColourLookup();
        states.Entries.Add(new ColourLookup.Entry { Value = 0, Label = "Closed", Colour = Color.red });
        states.Entries.Add(new ColourLookup.Entry { Value = 1, Label = "Open", Colour = Color.green });
        // This replaces the empty mode list from DmBase. Flow slides its texture along x at half
        // speed and does not replace the other assets' look; Valve State draws no overlay.
        Set(dmb, "DisplayModes", new[] {
            new DisplayModeInfo { Name = "Temperature", Title = "Temperature", Hotkey = KeyCode.T, ScaleImage = dmb.DefaultScale, DifferentialScaleImage = dmb.DefaultDiffScale },
            new DisplayModeInfo { Name = "Flow", Title = "Steam Flow", Hotkey = KeyCode.F, ScaleImage = dmb.DefaultScale, Slide = DisplayModeInfo.TextureSlide.xaxis, SlideScale = 0.5f, ReplaceOthers = false },
            new DisplayModeInfo { Name = "Valve State", Title = "Valves", Hotkey = KeyCode.V, ColourLookup = states, Overlay = DisplayModeInfo.OverlayMode.none } });

        // Two halls the user may hide while a mode runs; the tanks' warmth reaches out around them.
        var north = Obj("North Hall", null);
        // The region name is what the user picks to hide this hall.
        Add(north, "DisplayRegion", "Name", "North Hall");
        var tankA = DmAsset("Tank A", north, new Vector3(-6, 1.5f, 4), "Temperature", "30", "{0}°C");
        // Tank A's warmth reaches 3 units around it; Tank B has no area-of-effect data.
        Add(tankA, "ARDIAOEData", "Radius", 3f);
        DmAsset("Tank B", north, new Vector3(6, 1.5f, 4), "Temperature", "70", "{0}°C");
        var south = Obj("South Hall", null);
        Add(south, "DisplayRegion", "Name", "South Hall");
        DmAsset("Reactor", south, new Vector3(0, 1.5f, -4), "Temperature", "50", "{0}°C");
        DmAsset("Steam Valve", south, new Vector3(-6, 1.5f, -4), "Valve State", "1", "|0=Closed|1=Open");
        var pipe = DmAsset("Steam Pipe", south, new Vector3(6, 0.5f, -4), "Flow", "5", "{0} t/h");
        // The pipe's slide is scaled by 2 on top of the Flow mode's SlideScale of 0.5.
        Add(pipe, "SlideScaling", "Scale", 2f);

        // The floor shows the heat spread between the tanks (layers bound to their temperatures), the wall an older map.
        var floor = Obj("Floor", null, "MeshFilter", "MeshRenderer");
        floor.tag = "Visualisation";
        // The floor grid is 20 wide in 4x4 cells, centred on the origin.
        floor.GetComponent<MeshFilter>().sharedMesh = DmGrid("Floor Grid", 4, 20);
        floor.GetComponent<MeshRenderer>().sharedMaterial = DmMat("Concrete", "Standard", Color.grey);
        // The mask's column 0 covers UV x from 0 to 0.25, the floor's west quarter from x=-10 to
        // -5, where Tank A stands at -6. Column 3 is the east quarter, under Tank B. Both layers
        // start at 0, and 10 is the ambient value.
        var map = (HeatMapColours)Add(floor, "HeatMapColours", "Points", new[] { DmLayer("Tank A", 0, 0), DmLayer("Tank B", 3, 0) }, "Ambient", 10f, "Format", "{0}°C");
        Add(floor, "HeatMapPropertyBinding", "Map", map, "Bindings", new List<HeatMapBinding> {
            new HeatMapBinding { HeatMapName = "Tank A", PropertyName = "Tank A.Temperature" }, new HeatMapBinding { HeatMapName = "Tank B", PropertyName = "Tank B.Temperature" } });
        // In Temperature mode, the floor swaps to the heat-map material.
        Add(floor, "DisplayMode", "Name", "Temperature", "Mat", DmMat("Heat Map", "Custom/Vertex Response", Color.white));
        var wall = Obj("Wall", null, "MeshFilter", "MeshRenderer");
        // The wall grid is 10 wide, raised to y=5 at the hall's north edge and turned -90 degrees
        // about x.
        wall.transform.position = new Vector3(0, 5, 10);
        wall.transform.rotation = Quaternion.Euler(-90, 0, 0);
        wall.GetComponent<MeshFilter>().sharedMesh = DmGrid("Wall Grid", 4, 10);
        wall.GetComponent<MeshRenderer>().sharedMaterial = DmMat("Wall Map", "Custom/UV2 Response", Color.white);
        // The wall's layers keep fixed values of 20 and 40, since no binding drives them.
        Add(wall, "HeatMap", "Points", new[] { DmLayer("Boiler", 0, 20), DmLayer("Stack", 3, 40) }, "Ambient", 0f);

        // Moving textures, a beacon's colour, a cutaway vessel and the colour picker with its swatch and sample.
        Add(LvBox("Conveyor", null, new Vector3(0, 0.2f, 8), new Vector3(8, 0.2f, 1), DmMat("Belt", "Standard", Color.grey)), "XTextureSlide");
        Add(LvBox("Stack", null, new Vector3(9, 4, 8), new Vector3(1, 8, 1), DmMat("Smoke", "Standard", Color.grey)), "YTextureSlide", "Speed", 0.5f);
        // The beacon is colourised orange (1, 0.5, 0).
        Add(LvBox("Beacon", null, new Vector3(-9, 4, 8), Vector3.one, DmMat("Lamp", "Standard", Color.white)), "Colourise", "Colour", new Color(1, 0.5f, 0, 1));
        Add(LvBox("Cutaway", null, new Vector3(-9, 1, -8), new Vector3(2, 2, 2), DmMat("Vessel", "Standard", Color.grey)), "AOESlicer");
        var panel = UI("Colour", canvas, "Image");
        Place(panel, 500, -200, 200, 200);
        var picker = (ColorPicker)Add(panel, "ColorPicker");
        // Each channel slider is set on the picker's field of the same name: Red, Green, Blue and
        // Alpha.
        foreach (var c in new[] { "Red", "Green", "Blue", "Alpha" }) Set(picker, c, Add(UI(c, panel), "Slider"));
        Set(picker, "Hex", Field("Hex", panel));
        Add(UI("Swatch", panel, "Image"), "ColorImage", "picker", picker);
        var sample = LvBox("Sample", null, new Vector3(9, 1, -8), Vector3.one, DmMat("Paint", "Standard", Color.white));
        // The sample box's renderer is handed to the tester alongside the same picker that the
        // swatch shows.
        Add(sample, "ColorPickerTester", "renderer", sample.GetComponent<Renderer>(), "picker", picker);
    }
}
