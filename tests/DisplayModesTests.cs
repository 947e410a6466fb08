using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>Display (vision) modes: picking one, colouring by value, the range bar, differential and box modes,
/// alternates, heat maps, stretched assets, trails and the colour helpers.</summary>
public class DisplayModesTests
{
    const string Modes = "Menu/Display Mode/Modes/Content";
    static DisplayModeBase Dmb { get { return DataCore.GetCore().GetComponent<DisplayModeBase>(); } }

    /// <summary>Sets a server point to a constant, as the plant would move it.</summary>
    static void Plant(string code, string value) { Harness.Site.Data.FindPoint(code + ":measurement").Rule = new Server.Rule { Values = new[] { value } }; }

    static string Value(string obj, string name)
    {
        var sv = Harness.Find(obj).GetComponents<SharedVariable>().FirstOrDefault(s => s.Name == name);
        return sv == null ? null : sv.Value;
    }

    /// <summary>The main viewer on a fresh server; the temperatures of the tank, the motor and the exchanger and the hoist's
    /// position held at the values given.</summary>
    static string Viewer(string tank = "20", string motor = "60", string exchanger = "40", string hoist = "90")
    {
        Harness.Load();
        var host = Harness.StartServer();
        Plant("2:1", tank); Plant("6:1", motor); Plant("7:1", exchanger); Plant("10:6", hoist);
        Harness.Frames(2);
        Harness.Do("send VEWebComms SetServerAndAsset " + host + "/s/works|1");
        var built = Harness.Find("Builder").GetComponent<OptimisedEnvBuild>().PropertiesPresent;
        Assert.True(Harness.Until(() => built.Count > 0 && Value("Feed Tank T-101", "Temperature") == tank
            && Value("Motor M-101", "Temperature") == motor && Value("Heat Exchanger E-301", "Temperature") == exchanger
            && Value("Hoist H-501", "Position") == hoist, 30), "no live values");
        // Closer in than the site overview, where the assets are too small to be drawn but as boxes.
        Harness.Do("scroll 7");
        return host;
    }

    static Material Mat(string obj) { return Harness.Find(obj).GetComponent<Renderer>().sharedMaterial; }
    static float Level(string obj) { return Mat(obj).GetFloat("_Level"); }

    /// <summary>A float property of the tank's, the exchanger's and the motor's materials, to two places.</summary>
    static float[] Of(string property)
    {
        return new[] { "Feed Tank T-101", "Heat Exchanger E-301", "Motor M-101" }.Select(o => Mathf.Round(Mat(o).GetFloat(property) * 100) / 100).ToArray();
    }

    /// <summary>The rows built from a list's template (active copies), and the one whose text reads text.</summary>
    static GameObject[] Copies(string list)
    {
        var p = Harness.Find(list).transform;
        return Enumerable.Range(0, p.childCount).Select(i => p.GetChild(i).gameObject).Where(g => g.activeSelf && g.name.EndsWith("(Clone)")).ToArray();
    }
    static string[] Rows(string list) { return Copies(list).Select(g => g.GetComponentInChildren<Text>().text).ToArray(); }
    static GameObject Row(string list, string text) { return Copies(list).First(g => g.GetComponentInChildren<Text>().text == text); }

    static void Press(GameObject go) { Assert.True(ExecuteEvents.Press(go, null)); Harness.Frames(1); }

    static string OpenPanel() { return Harness.Do("press \"Menu/Display Mode Button\""); }

    /// <summary>Picks a mode from the vision-mode panel of the side menu and waits out the flare.</summary>
    static void Pick(string mode)
    {
        OpenPanel();
        Press(Row(Modes, mode));
        Harness.Frames(60);
    }

    /// <summary>Runs a tour script of the server, as the host page asks the play menu to.</summary>
    static void Tour(string host, string name) { Harness.Do("send Menu/Playback RunWebScript http://" + host + "/media/scripts/" + name + ".xml"); }

    /// <summary>Runs an action of the selected asset's quick view.</summary>
    static void Action(string name) { Press(Harness.Find("QuickView(Clone)/Actions/ScrollRegion").GetComponentsInChildren<Text>().First(t => t.text == name).gameObject); }

    /// <summary>The drawn IMGUI control of the kind whose line holds part, as a screen rect (y down).</summary>
    static Rect Drawn(string kind, string part)
    {
        var line = GUIFrame.Drawn.FirstOrDefault(l => l.StartsWith(kind + " ") && l.Contains(part));
        Assert.True(line != null, part + " not drawn in\n" + string.Join("\n", GUIFrame.Drawn));
        var n = line.Split(' ')[1].Split(',').Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
        return new Rect(n[0], n[1], n[2], n[3]);
    }

    /// <summary>The range text of the mode's bar.</summary>
    static string Range { get { var l = GUIFrame.Drawn.FirstOrDefault(d => d.EndsWith("style=ViewDetail")); return l == null ? null : l.Split('"')[1]; } }

    static bool IsDrawn(string part) { return GUIFrame.Drawn.Any(l => l.Contains(part)); }

    /// <summary>Clicks at a point of a drawn control (fractions of its width and height).</summary>
    static void Click(Rect r, float fx = 0.5f, float fy = 0.5f, int button = 0)
    {
        Harness.Do(string.Format(CultureInfo.InvariantCulture, "click {0} {1} {2}", r.x + r.width * fx, Screen.height - (r.y + r.height * fy), button));
        Harness.Do("mouse 0 300");
    }

    [Fact]
    public void ModesArePickedFromThePanelThePopupTheBarAndLeftWithEscape()
    {
        Viewer();
        Assert.Equal("", OpenPanel());
        // One button a present mode, a sub-mode group under its group's name; Humidity is measured by no asset.
        Assert.Equal(new[] { "Flow", "Level", "Position", "Pressure", "Speed", "Temperature", "Vibration" }, Rows(Modes));
        Press(Row(Modes, "Temperature"));
        Assert.Equal("Temperature", Dmb.ModeName);
        Assert.False(Harness.Find("Menu/Display Mode").GetComponent<Animator>().GetBool("In"));
        Harness.Frames(60);
        Assert.True(IsDrawn("Label 10,690,1270,30 \"Temperature\" style=ViewName"));

        // The current mode's button is yellow; a group with two present sub-types asks which one.
        OpenPanel();
        Assert.Equal(new Color(0.8f, 0.8f, 0, 1), Row(Modes, "Temperature").GetComponent<Image>().color);
        Press(Row(Modes, "Vibration"));
        Assert.Equal("Select A Sub-Type", Harness.Find("Popup Menu/Panel/Heading").GetComponent<Text>().text);
        Assert.Equal(new[] { "All", "Inboard", "Outboard", "Cancel" }, Rows("Popup Menu/Panel/Scroll/Content"));
        Press(Row("Popup Menu/Panel/Scroll/Content", "Outboard"));
        Assert.Equal("Vibration - Outboard", Dmb.ModeName);
        Assert.Equal("Outboard", Dmb.SubModeName);
        Harness.Frames(60);
        Assert.True(IsDrawn("\"Vibration - Outboard\" style=ViewName"));

        // The bar's vision-mode menu lists every mode.
        Click(Drawn("Button", "style=ViewModes"));
        Harness.Frames(60);
        Click(Drawn("Button", "\"Pressure\""));
        Assert.Equal("Pressure", Dmb.ModeName);
        Harness.Frames(60);
        Assert.True(IsDrawn("\"Pressure\" style=ViewName"));

        // The panel's fixed Overview button shows every mode at once, each value as a share of its own range, also when
        // the button names the sub-mode None as group buttons do.
        OpenPanel();
        Harness.Find(Modes + "/Overview").GetComponent<UIVMButton>().VMMode = "None";
        Harness.Do("press \"" + Modes + "/Overview\"");
        Harness.Frames(60);
        Assert.True(IsDrawn("\"Overview\" style=ViewName"));
        Assert.False(IsDrawn("\"Flare\""));
        Assert.EndsWith("%", Range);
        Assert.Equal("Custom/Variable", Mat("Hoist H-501").shader.name);

        Harness.Do("key Escape");
        Harness.Frames(60);
        Assert.Equal("", Dmb.ModeName);
        Assert.False(IsDrawn("style=ViewName"));
        Assert.Equal("Custom/Asset", Mat("Heat Exchanger E-301").shader.name);
    }

    [Fact]
    public void AModeGreysTheOthersAndColoursEachMeasuredAssetByItsValueWithinTheRange()
    {
        Viewer();
        OpenPanel();
        Press(Row(Modes, "Temperature"));
        Harness.Frames(5);
        // The flare covers the change: it fades in, the scene is rebuilt at its peak, and it fades out.
        Assert.Contains(GUIFrame.Drawn, l => l.StartsWith("Texture 0,0,1280,720 \"Flare\" alpha="));
        Assert.Equal("Custom/Asset", Mat("Heat Exchanger E-301").shader.name);
        Harness.Frames(60);
        Assert.False(IsDrawn("\"Flare\""));
        Assert.StartsWith("Other", Mat("Pump P-102").name);
        var mode = Dmb.DisplayModes.First(m => m.Name == "Temperature");
        foreach (var o in new[] { "Feed Tank T-101", "Motor M-101", "Heat Exchanger E-301" })
        {
            Assert.Equal("Custom/Variable", Mat(o).shader.name);
            Assert.Same(mode.ScaleImage, Mat(o).GetTexture("_Response"));
        }
        Assert.Equal(new[] { 0, 0.5f, 1 }, Of("_Level"));
        Assert.Equal("20°C - 60°C", Range);
        var bar = Drawn("Texture", "uv=0,0,1,1");
        Assert.Equal(new Rect(10, 697, bar.width, 16), bar);
    }

    [Fact]
    public void TheRangeIsSetOnTheBarResetLockedClippedAndByTourSteps()
    {
        var host = Viewer();
        Pick("Temperature");
        var bar = Drawn("Texture", "uv=0,0,1,1");
        Click(bar, 0.25f);
        Click(bar, 0.75f, 0.5f, 1);
        Harness.Frames(30);
        Assert.Equal("30°C - 50°C", Range);
        Assert.Equal(new[] { -0.5f, 0.5f, 1.5f }, Of("_Level").Select(f => Mathf.Round(f * 10) / 10));
        Click(Drawn("Button", "style=ResetButton"));
        Harness.Frames(30);
        Assert.Equal("20°C - 60°C", Range);

        // Tour steps lock the range to given values (here 25..59), to the current one, and let it float again.
        Tour(host, "lockrange");
        Assert.True(Harness.Until(() => Range == "25°C - 59°C"), Range);
        Assert.True(IsDrawn("style=LockButtonActive"));
        Harness.Frames(30);
        Assert.Equal(15 / 34f, Level("Heat Exchanger E-301"), 3);
        // Clipping washes out the values beyond the range.
        Click(Drawn("Button", "style=ClipButton"));
        Harness.Frames(3);
        Assert.True(IsDrawn("style=ClipButtonActive"));
        Assert.Equal("Custom/Variable Clip", Mat("Motor M-101").shader.name);
        Assert.Equal(new[] { 0.74f, 0, 0.15f }, Of("_Saturation"));
        Click(Drawn("Button", "style=ClipButtonActive"));
        Harness.Frames(3);
        Assert.Equal("Custom/Variable", Mat("Motor M-101").shader.name);
        Tour(host, "unlockrange");
        Assert.True(Harness.Until(() => Range == "20°C - 60°C"), Range);
        Assert.True(IsDrawn("style=LockButton"));

        // The lock button locks the current range, then the mode's own range, then unlocks.
        Click(Drawn("Button", "style=LockButton"));
        Harness.Frames(3);
        Assert.True(IsDrawn("style=LockButtonActive"));
        Click(Drawn("Button", "style=LockButtonActive"));
        Harness.Frames(30);
        Assert.Equal("0°C - 120°C", Range);
        Assert.Equal(0.5f, Level("Motor M-101"), 2);
        Click(Drawn("Button", "style=LockButtonActive"));
        Harness.Frames(30);
        Assert.Equal("20°C - 60°C", Range);
        Tour(host, "lockcurrentrange");
        Assert.True(Harness.Until(() => IsDrawn("style=LockButtonActive")));
    }

    [Fact]
    public void ARangeAcrossZeroTurnsDifferentialAboutZero()
    {
        Viewer("-20");
        Pick("Temperature");
        Assert.Equal("-60°C - 60°C", Range);
        Assert.Equal("Differential Scale", Mat("Motor M-101").GetTexture("_Response").name);
        Assert.True(IsDrawn("\"Differential Scale\" uv=0,0,1,1"));
        Assert.Equal(new[] { 0.33f, 0.83f, 1 }, Of("_Level"));
        // Back above zero: the normal scale again.
        Plant("2:1", "20");
        Assert.True(Harness.Until(() => Range == "20°C - 60°C", 30), Range);
        Harness.Frames(2);
        Assert.Same(Dmb.DisplayModes.First(m => m.Name == "Temperature").ScaleImage, Mat("Motor M-101").GetTexture("_Response"));
        Assert.True(Harness.Until(() => Mathf.Abs(Level("Heat Exchanger E-301") - 0.5f) < 0.01f), "level " + Level("Heat Exchanger E-301"));
    }

    [Fact]
    public void FarAwayAssetsBecomeBoxesSlicedByVariable()
    {
        Viewer();
        OpenPanel();
        Press(Row(Modes, "Vibration"));
        Press(Row("Popup Menu/Panel/Scroll/Content", "All"));
        Harness.Frames(60);
        var pump = Harness.Find("Pump P-102");
        // Both sub-types colour the pump: the one further along the scale shows.
        Assert.Equal(1, Level("Pump P-102"), 2);
        Assert.Null(pump.transform.Find("Voxel0"));
        for (int i = 0; i < 40 && pump.transform.Find("Voxel0") == null; i++) { Harness.Do("scroll -1"); Harness.Frames(5); }
        Harness.Frames(60);
        var boxes = new[] { pump.transform.Find("Voxel0"), pump.transform.Find("Voxel1") };
        Assert.DoesNotContain(null, boxes);
        Assert.False(pump.GetComponent<Renderer>().enabled);
        Assert.Equal(new[] { 0f, 1f }, boxes.Select(b => Mathf.Round(b.GetComponent<Renderer>().sharedMaterial.GetFloat("_Level") * 100) / 100).OrderBy(f => f));
        for (int i = 0; i < 40 && pump.transform.Find("Voxel0") != null; i++) { Harness.Do("scroll 1"); Harness.Frames(5); }
        Harness.Frames(5);
        Assert.Null(pump.transform.Find("Voxel0"));
        Assert.True(pump.GetComponent<Renderer>().enabled);
    }

    [Fact]
    public void AModeSwapsInObjectAlternatesAndDrawsItsFlowAlongTheLinks()
    {
        Viewer();
        Pick("Temperature");
        // The valve turns translucent in the temperature mode (a behaviour from the server), and back when it is left.
        var valve = Mat("Valve V-201");
        Assert.Equal("Custom/Translucent", valve.shader.name);
        Assert.Equal(1, valve.GetFloat("_Flare"));
        Assert.Equal(new Color(0.3f, 0.6f, 1, 0.35f), valve.GetColor("_Paint"));
        Assert.True(Harness.Find("Core").GetComponent<AOEEngine>().enabled);
        Harness.Do("key Escape");
        Harness.Frames(60);
        Assert.Equal("Custom/Asset", Mat("Valve V-201").shader.name);
        Assert.False(Harness.Find("Core").GetComponent<AOEEngine>().enabled);

        // Flow passes along the process links: each link is drawn in the mode's colours; the others keep their own look.
        Pick("Flow");
        Assert.Equal("Custom/Asset", Mat("Motor M-101").shader.name);
        var links = Object.FindObjectsOfType<Renderer>().Where(r => r.name == "Process Flow Link").ToArray();
        Assert.NotEmpty(links);
        var flow = Dmb.DisplayModes.First(m => m.Name == "Flow");
        Assert.All(links, l => Assert.Same(flow.ScaleImage, l.sharedMaterial.GetTexture("_Response")));
        // (Links do not widen the range, which eases after the live flows: a link may stand a little beyond it.)
        Assert.All(links, l => Assert.InRange(l.sharedMaterial.GetFloat("_Level"), -0.05f, 1.05f));
        Harness.Do("key Escape");
        Harness.Frames(60);
        Assert.DoesNotContain(Object.FindObjectsOfType<Renderer>(), r => r.name == "Process Flow Link");
    }

    [Fact]
    public void StretchedAssetsRunThroughTheirPointsAndMovingAssetsLeaveTrails()
    {
        Viewer();
        // The product header is stretched from its place through the points the server gives, capped at both ends.
        var header = Harness.Find("Product Header");
        Assert.Equal("Product Header Stretch", header.GetComponent<MeshFilter>().sharedMesh.name);
        var b = header.GetComponent<Renderer>().bounds;
        Assert.True(Mathf.Abs(b.min.x - 13) < 0.5f && Mathf.Abs(b.max.x - 22) < 0.5f && Mathf.Abs(b.max.z - 12) < 0.5f, b.ToString());
        Assert.Equal(new Vector3(22, 0.5f, 12), header.transform.Find("Front").position);
        Assert.Equal(new Vector3(13, 0.5f, 8), header.transform.Find("Back").position);
        Assert.Equal("Generated Collision Mesh", header.GetComponent<MeshCollider>().sharedMesh.name);

        // Trails: the hoist's quick view offers them; the hoist then draws where it has been.
        var hoist = Harness.Find("Hoist H-501");
        Assert.True(Harness.Until(() => { var p = hoist.transform.position; Harness.Frames(5); return p == hoist.transform.position; }));
        var at = Camera.main.WorldToScreenPoint(hoist.GetComponent<Renderer>().bounds.center);
        Harness.Do(string.Format(CultureInfo.InvariantCulture, "click {0} {1}", at.x, at.y));
        Harness.Frames(1);
        Harness.Do("press \"QuickView(Clone)/Actions Button\"");
        Action("Show Trails");
        Assert.True(hoist.GetComponent<Trailer>().enabled);
        var from = hoist.transform.position;
        Harness.Frames(30);
        Plant("10:6", "10");
        Assert.True(Harness.Until(() => Value("Hoist H-501", "Position") == "10", 30));
        Harness.Frames(30);
        var trail = Object.FindObjectsOfType<MeshFilter>().FirstOrDefault(f => f.sharedMesh != null && f.sharedMesh.name == "Hoist H-501 Trail");
        Assert.NotNull(trail);
        Assert.Equal(new Color(0, 0.6f, 1, 0.5f), trail.GetComponent<Renderer>().sharedMaterial.GetColor("_TintColor"));
        // Later samples redraw the trail with the same material.
        var material = trail.GetComponent<Renderer>().sharedMaterial;
        Plant("10:6", "20");
        Assert.True(Harness.Until(() => Value("Hoist H-501", "Position") == "20", 30));
        Harness.Frames(30);
        Assert.Same(material, trail.GetComponent<Renderer>().sharedMaterial);
        var bounds = trail.sharedMesh.bounds;
        bounds.Expand(1);
        Assert.True(bounds.Contains(from) && bounds.Contains(hoist.transform.position) && Vector3.Distance(from, hoist.transform.position) > 5, bounds + " from " + from + " to " + hoist.transform.position);
        // The same action hides them again.
        Action("Show Trails");
        Assert.False(hoist.GetComponent<Trailer>().enabled);
        Assert.True(trail == null);
    }

    /// <summary>The stand-alone vision-modes hall.</summary>
    static void Hall() { Harness.Load("VisionModes"); Harness.Frames(2); }

    [Fact]
    public void HotkeysToggleModesInWhichRegionsHideAndAreasOfEffectShow()
    {
        Hall();
        Harness.Do("key T");
        Harness.Frames(60);
        Assert.Equal("Temperature", Dmb.ModeName);
        Assert.Equal("10°C - 70°C", Range);
        // Temperature is marked for areas of effect: tank A shows its area, in its own colours.
        var area = Harness.Find("AreaOfEffect Tank A");
        Assert.Equal(new Vector3(6, 6, 6), area.transform.localScale);
        Assert.Same(Mat("Tank A"), area.GetComponent<Renderer>().sharedMaterial);
        // The bar's menu lists the halls of the coloured assets: one is hidden and shown again, then hidden.
        Click(Drawn("Button", "style=ViewModes"));
        Harness.Frames(60);
        Click(Drawn("Button", "\"North Hall\""));
        Assert.False(Harness.Find("North Hall").activeSelf);
        // Its tank's area goes with it; the floor's heat map then holds the high point, and the range keeps its units.
        Harness.Frames(2);
        Assert.Null(Harness.Find("AreaOfEffect Tank A"));
        Assert.Equal("10°C - 70°C", Range);
        Click(Drawn("Button", "\"North Hall\""));
        Assert.True(Harness.Find("North Hall").activeSelf);
        Harness.Frames(2);
        Assert.NotNull(Harness.Find("AreaOfEffect Tank A"));
        Click(Drawn("Button", "\"North Hall\""));
        Assert.False(Harness.Find("North Hall").activeSelf);
        // The key again leaves the mode: the hall comes back, the area goes, the tank has its own look.
        Harness.Do("key T");
        Harness.Frames(60);
        Assert.Equal("None", Dmb.ModeName);
        Assert.True(Harness.Find("North Hall").activeSelf);
        Assert.Null(Harness.Find("AreaOfEffect Tank A"));
        Assert.Equal("Standard", Mat("Tank A").shader.name);

        // A mode of states tints each valve with its state's colour and lists the states.
        Harness.Do("key V");
        Harness.Frames(60);
        Assert.Equal(Color.green, Mat("Steam Valve").GetColor("_Tint"));
        var legend = Harness.Find("Legend");
        Assert.True(legend.activeSelf);
        Assert.Equal(new[] { "Closed", "Open" }, legend.GetComponentsInChildren<Text>().Select(t => t.text));
        Assert.Equal(Color.red, legend.transform.Find("Closed").GetComponent<Image>().color);
        Harness.Do("key Escape");
        Harness.Frames(60);
        Assert.False(legend.activeSelf);
        Assert.Equal("Standard", Mat("Steam Valve").shader.name);
    }

    [Fact]
    public void HeatMapsBlendTheirLayersIntoTheModesScale()
    {
        Hall();
        Harness.Do("key T");
        Harness.Frames(60);
        Assert.Equal("Heat Map (Instance)", Mat("Floor").name);
        var floor = Harness.Find("Floor").GetComponent<MeshFilter>().sharedMesh;
        // The first row of the floor: under tank A (30), ambient (10) twice, under tank B (70) twice; the scale runs 10..70.
        System.Func<float[]> row = () => floor.colors.Take(5).Select(c => Mathf.Round(c.r * 100) / 100).ToArray();
        Assert.Equal(new[] { 0.33f, 0, 0, 1, 1 }, row());
        // A new value of tank A reaches its layer.
        InteractionSystem.SetValue("Tank A.Temperature", "40");
        Harness.Frames(5);
        Assert.Equal(new[] { 0.5f, 0, 0, 1, 1 }, row());
        // The older heat map puts its own range (ambient 0 .. 40) in the second UVs.
        var wall = Harness.Find("Wall").GetComponent<MeshFilter>().sharedMesh;
        Assert.Equal(new[] { 0.5f, 0, 0, 1, 1 }, wall.uv2.Take(5).Select(u => Mathf.Round(u.x * 100) / 100));
        Harness.Do("key T");
        Harness.Frames(60);
        Assert.Equal("Concrete", Mat("Floor").name);
    }

    [Fact]
    public void TexturesSlideColoursAreSetAndPickedAndTheCutawayIsCapped()
    {
        Hall();
        System.Func<string, Vector2> offset = o => Mat(o).GetTextureOffset("_MainTex");
        Vector2 belt = offset("Conveyor"), smoke = offset("Stack");
        Harness.Frames(10);
        Assert.Equal(-10 * Time.deltaTime, offset("Conveyor").x - belt.x, 3);
        Assert.Equal(-5 * Time.deltaTime, offset("Stack").y - smoke.y, 3);
        Assert.Equal(new Color(1, 0.5f, 0, 1), Mat("Beacon").color);

        // The flow mode runs the pipe's texture at its flow (5), the mode's slide speed (0.5) and the pipe's own scale (2).
        Harness.Do("key F");
        Harness.Frames(60);
        var pipe = Harness.Find("Steam Pipe").GetComponent<Renderer>();
        float x = offset("Steam Pipe").x;
        Harness.Frames(1);
        Assert.Equal(5 * 0.5f * 2 / pipe.bounds.extents.magnitude * Time.deltaTime, offset("Steam Pipe").x - x, 4);

        // The cutaway keeps what lies beyond its slice point (1.1 x SliceX of the unit mesh's width past its side, so
        // 0.05 for 0.5) and closes the cut with a cap facing -x; a new SliceX moves the cut.
        var cutaway = Harness.Find("Cutaway");
        foreach (float slice in new[] { 0.5f, 0.25f })
        {
            cutaway.GetComponent<AOESlicer>().SliceX = slice;
            Harness.Frames(1);
            float at = 1.1f * slice - 0.5f;
            var cut = cutaway.GetComponent<MeshFilter>().sharedMesh;
            Assert.Equal("Sliced Mesh", cut.name);
            Assert.Equal(at, cut.bounds.min.x, 3);
            var v = cut.vertices; var t = cut.triangles;
            var cap = Enumerable.Range(0, t.Length / 3).Where(i => Enumerable.Range(0, 3).All(k => Mathf.Abs(v[t[3 * i + k]].x - at) < 1e-4f)).ToArray();
            Assert.NotEmpty(cap);
            Assert.All(cap, i => Assert.True(Vector3.Cross(v[t[3 * i + 1]] - v[t[3 * i]], v[t[3 * i + 2]] - v[t[3 * i]]).x < 0));
        }

        // The colour picker: a slider or a hex code changes the colour, the swatch and the sample follow.
        Assert.Equal("", Harness.Do("press Colour/Blue 0.5"));
        Assert.Equal(new Color(1, 1, 0.5f, 1), Harness.Find("Colour/Swatch").GetComponent<Image>().color);
        Assert.Equal(new Color(1, 1, 0.5f, 1), Mat("Sample").color);
        Assert.Equal("FFFF80FF", Harness.Find("Colour/Hex").GetComponent<InputField>().text);
        Harness.Do("press Colour/Hex");
        Harness.Do("type #00FF00\\n");
        Assert.Equal(Color.green, Mat("Sample").color);
        Assert.Equal(0, Harness.Find("Colour/Blue").GetComponent<Slider>().value);
    }
}
