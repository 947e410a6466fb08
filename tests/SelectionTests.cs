using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class SelectionTests
{
    const string QV = "QuickView(Clone)";
    static string host;

    static void Until(Func<bool> condition, double seconds = 10) { Assert.True(Harness.Until(condition, seconds)); }
    static DynamicEnvBuild Builder { get { return Harness.Find("Builder").GetComponent<DynamicEnvBuild>(); } }
    static GameObject Built(string name) { return Harness.Find("Dynamic Object Base/" + name); }
    static VEMouseUI Mouse { get { return Camera.main.GetComponent<VEMouseUI>(); } }
    static NewUIMode Panel { get { return UnityEngine.Object.FindObjectOfType<NewUIMode>(); } }
    static string F(float f) { return f.ToString(CultureInfo.InvariantCulture); }

    /// <summary>The viewer on the works site, built around asset; configure changes the site's data first.</summary>
    static void Open(string asset = "1", Action<Server.Site> configure = null, string scene = null)
    {
        Harness.Load(scene);
        host = Harness.StartServer();
        if (configure != null) configure(Harness.Site.Data.FindSite("works"));
        Harness.Frames(1);
        Harness.Do("send VEWebComms SetServerAndAsset " + host + "/s/works|" + asset);
        Until(() => Built(scene == null ? "Pressure Transmitter PT-401" : "Pump P-101") != null && !Builder.IsLoading, 30);
        // The camera eases onto the site over 2 s.
        Harness.Frames(150);
    }

    static void Behave(Server.Site site, int asset, string xml)
    {
        var d = new XmlDocument();
        d.LoadXml(xml);
        site.Find(asset).Behaviours.Add(d.DocumentElement);
    }

    /// <summary>Moves the mouse onto the object and clicks it: an asset gets selected.</summary>
    static void ClickOn(GameObject go)
    {
        Click(go);
        Assert.True(Mouse.GetSelection() == go, go.name + " not selected but " + Mouse.GetSelection());
    }

    /// <summary>Zooms out (the mouse wheel) until the object is in view.</summary>
    static void ZoomOutTo(GameObject go)
    {
        for (int i = 0; i < 50; i++)
        {
            var p = Camera.main.WorldToScreenPoint(go.GetComponent<Collider>().bounds.center);
            if (p.z > 0 && p.x > 60 && p.y > 60 && p.x < Screen.width - 60 && p.y < Screen.height - 60) return;
            Harness.Do("scroll -1");
            Harness.Frames(5);
        }
        Assert.True(false, go.name + " stays out of view");
    }

    static void Click(GameObject go)
    {
        var p = Camera.main.WorldToScreenPoint(go.GetComponent<Collider>().bounds.center);
        Harness.Do("mouse " + F(p.x) + " " + F(p.y));
        Harness.Do("click " + F(p.x) + " " + F(p.y));
        Harness.Frames(2);
    }

    /// <summary>The active UI text reading text, under the named object when given.</summary>
    static Text Showing(string text, string under = null, bool button = false)
    {
        return UnityEngine.Object.FindObjectsOfType<Text>().FirstOrDefault(t => t.text == text && (under == null || t.GetComponentsInParent<Transform>().Any(p => p.name == under))
            && (!button || t.GetComponentInParent<Button>() != null));
    }

    static Text Shown(string text, string under = null, bool button = false)
    {
        var t = Showing(text, under, button);
        Assert.True(t != null, "no \"" + text + "\" on screen:\n" + Player.ScreenView());
        return t;
    }

    /// <summary>Presses the button that shows text, as `press` does.</summary>
    static void PressText(string text, string under = null)
    {
        var t = Shown(text, under, true);
        Assert.True(ExecuteEvents.Press(t.GetComponentInParent<Button>().gameObject, null));
        Harness.Frames(1);
    }

    static void Press(string path) { Assert.Equal("", Harness.Do("press " + path)); }

    /// <summary>What the player prints (links opened, log lines) while the action runs.</summary>
    internal static string Printed(Action a)
    {
        var old = Console.Out;
        var w = new StringWriter();
        Console.SetOut(w);
        try { a(); } finally { Console.SetOut(old); }
        return w.ToString();
    }

    static bool Hidden(string name) { var go = Built(name); return !go.activeInHierarchy || !go.GetComponent<Renderer>().enabled; }
    static float Alpha(string name) { return Built(name).GetComponent<Renderer>().material.GetColor("_Color").a; }
    static bool IsOpen(string panel) { return Harness.Find(panel).GetComponent<UITransition>().IsOpen; }

    [Fact]
    public void ClickingAnAssetOpensItsQuickViewAndCloseDeselects()
    {
        Open("1", s => Behave(s, 2, "<behaviour type=\"ShowGrid\" cx=\"-20\" cy=\"-15\" xax=\"20\" xay=\"-15\" yax=\"-20\" yay=\"15\"/>"));
        var tank = Built("Feed Tank T-101");
        ClickOn(tank);
        Assert.Equal(tank, Panel.Ident.gameObject);
        // Values: the live level with its trend link and pin button, the temperature, and the grid's virtual position.
        var level = Shown("Level", QV);
        var value = level.transform.parent.Find("PointValue").GetComponent<Text>();
        Assert.EndsWith("%", value.text);
        Assert.Equal("http://" + host + "/s/works/chart/trend/live/2/2", level.GetComponent<URLButton>().URL);
        Shown("Temperature", QV);
        Shown("Grid X", QV);
        string first = value.text;
        Until(() => value.text != first, 20);
        Assert.Contains("OpenURL: http://" + host + "/s/works/chart/trend/live/2/2", Printed(() => PressText("Level", QV)));
        // Actions, tags and relationships.
        PressText("Actions", QV);
        foreach (var row in new[] { "Focus", "Show Dashboard", "Show Related Objects", "Show Only 'Storage' Assets", "Process Flow Assets" })
            Shown(row, "Actions");
        Assert.Contains("OpenURL: http://" + host + "/s/works/dashboard/2", Printed(() => PressText("Dashboard", QV)));
        // Relationships starts the walker and the panel stays, offering to close it; Values closes it.
        PressText("Relationships", QV);
        Until(() => Harness.Find("Canvas/Relationship List").activeSelf);
        Shown("Close Relationship Walker", QV);
        PressText("Values", QV);
        Until(() => !Harness.Find("Canvas/Relationship List").activeSelf);
        PressText("Close", QV);
        Harness.Frames(1);
        Assert.Null(Panel);
        Assert.False(Mouse.HasSelection);
    }

    /// <summary>Whether the camera's pivot has come to the object.</summary>
    static bool Framed(GameObject go) { return (Camera.main.transform.parent.position - go.GetComponent<Renderer>().bounds.center).magnitude < 0.5f; }

    /// <summary>Clicks the asset and opens the Actions tab of its panel.</summary>
    static void Actions(string asset)
    {
        ClickOn(Built(asset));
        PressText("Actions", QV);
    }

    [Fact]
    public void AnAssetsActionsRunFromItsPanel()
    {
        Open();
        Actions("Pump P-101");
        Assert.Contains("OpenURL: http://" + host + "/s/works/assets/ddashboard.php?id=3", Printed(() => PressText("Show Dashboard", "Actions")));
        // Isolation points: upstream along the process flow the valve isolates the pump.
        PressText("Show Isolation Points", "Actions");
        Harness.Frames(2);
        Assert.Contains("Process Flow Isolation Point", Player.ScreenView());
        Harness.Do("key Escape");
        Assert.Empty(Built("Valve V-201").GetComponents<Alerter>());
        // The hoist's trails switch on and off from the one row.
        Actions("Hoist H-501");
        var trail = Built("Hoist H-501").GetComponent<Trailer>();
        PressText("Show Trails", "Actions");
        Assert.True(trail.enabled);
        PressText("Show Trails", "Actions");
        Assert.False(trail.enabled);
        // Focus frames the asset.
        PressText("Focus", "Actions");
        Until(() => Framed(trail.gameObject));
        // Look Inside, which the site gives the hoist, whose model carries its drum: the shell fades and the drum shows.
        ClickOn(trail.gameObject);
        PressText("Look Inside", "Values");
        Until(() => Alpha("Hoist H-501") < 0.3f);
        Assert.True(trail.transform.Find("Drum").GetComponent<Renderer>().enabled);
        Harness.Do("key Escape");
        Until(() => Alpha("Hoist H-501") == 1);
    }

    [Fact]
    public void TheRelationshipWalkerShowsWhatIsRelatedAndEscapeRestores()
    {
        Open();
        Actions("Pump P-101");
        PressText("Show Related Objects", "Actions");
        var vis = DataCore.GetCore().GetComponent<RelationshipVis>();
        Until(() => Hidden("Heat Exchanger E-301"));
        Assert.False(Hidden("Feed Tank T-101") || Hidden("Motor M-101") || Hidden("Valve V-201") || Hidden("Pump P-101"));
        Assert.Equal(3, vis.Links.Count);
        Assert.All(vis.Links, l => Assert.NotEmpty(l.GetComponent<MeshFilter>().sharedMesh.vertices));
        // The list replaces the side menu; the overlay labels each related asset.
        Assert.False(Harness.Find("Canvas/Menu").activeSelf);
        Assert.Equal(new Color(1, 0.8f, 0, 1), Shown("Motor M-101 - Powers", "Relationship List").color);
        Assert.Equal(3, GUIFrame.Drawn.Count(l => l.Contains("style=NumberPoint")));
        // Refocus on the valve from the list: its own relations come in, the tank goes.
        PressText("Valve V-201 - Fed From", "Relationship List");
        Until(() => !Hidden("Heat Exchanger E-301") && !Hidden("Pressure Transmitter PT-401") && Hidden("Feed Tank T-101"), 20);
        Assert.Equal(Built("Valve V-201"), Mouse.GetSelection());
        Harness.Do("key Escape");
        Until(() => !Hidden("Feed Tank T-101") && !Hidden("Hoist H-501"));
        Assert.True(Harness.Find("Canvas/Menu").activeSelf);
        Assert.False(Harness.Find("Canvas/Relationship List").activeSelf);
        Assert.Empty(vis.Links);
    }

    [Fact]
    public void TheLayoutFollowsTheRelationshipPickedOnItsRing()
    {
        Open("3", null, "DynamicViewer");
        Harness.Frames(2);
        Assert.False(Hidden("Feed Tank T-101"));
        Assert.True(Hidden("Motor M-101"));
        var ring = Harness.Find("Centerpiece/Electrical Supply/Name");
        ZoomOutTo(ring);
        Click(ring);
        Until(() => !Hidden("Motor M-101") && Hidden("Feed Tank T-101"), 10);
        Assert.Equal(new Vector3(-6, 0, 0), Built("Motor M-101").transform.position);
        Harness.Frames(60);
        Assert.Contains("Label 20,670,1240,50 \"Electrical Supply\"", GUIFrame.Drawn);
        // Back along the process flow from the ring: the tank fades back in, the motor goes.
        var flow = Harness.Find("Centerpiece/Process Flow/Name");
        Assert.Equal("Process Flow", flow.GetComponent<TextMesh>().text);
        ZoomOutTo(flow);
        Click(flow);
        Until(() => !Hidden("Feed Tank T-101") && Hidden("Motor M-101"), 10);
        // The Focus action lays the assets out around the chosen one: the tank has no other relationship to offer.
        ClickOn(Built("Feed Tank T-101"));
        PressText("Actions", QV);
        PressText("Focus", "Actions");
        Until(() => GUIFrame.Drawn.Contains("Label 20,660,1240,30 \"Feed Tank T-101\"") && Harness.Find("Centerpiece/Electrical Supply") == null);
    }

    static string[] Visible() { return Builder.Created.Where(o => !Hidden(o.G.name)).Select(o => o.G.name).OrderBy(n => n).ToArray(); }

    static void VisibleAre(params string[] names) { Assert.True(Harness.Until(() => Visible().SequenceEqual(names)), string.Join(", ", Visible())); }

    [Fact]
    public void FiltersShowOnlyTaggedOrRelatedAssets()
    {
        Open();
        Actions("Pump P-101");
        PressText("Show Only 'Rotating' Assets", "Actions");
        VisibleAre("Motor M-101", "Pump P-101", "Pump P-102");
        Shown("Tagged 'Rotating'", "Filters");
        // A second filter narrows the first: rotating and along the pump's process flow.
        PressText("Process Flow Assets", "Actions");
        VisibleAre("Pump P-101");
        Shown("Process Flow of Pump P-101", "Filters");
        // Removing the tag filter from its row leaves the process flow up and down the line.
        PressText("Tagged 'Rotating'", "Filters");
        VisibleAre("Feed Tank T-101", "Heat Exchanger E-301", "Product Header", "Pump P-101", "Valve V-201");
        Assert.Null(Showing("Tagged 'Rotating'", "Filters"));
        // Escape takes the last filter away: everything is back and the panel goes.
        Harness.Do("key Escape");
        Until(() => Visible().Length == Builder.Created.Count);
        Assert.False(Harness.Find("Canvas/Filters").activeSelf);
        // A tour's filter may look only down or only up the line.
        Run("<showonlyrelated asset=\"5\" rel=\"Process Flow\" dir=\"down\"/>");
        VisibleAre("Heat Exchanger E-301", "Product Header", "Valve V-201");
        PressText("Process Flow of Valve V-201", "Filters");
        Run("<showonlyrelated asset=\"5\" rel=\"Process Flow\" dir=\"up\"/>");
        VisibleAre("Feed Tank T-101", "Pump P-101", "Pump P-102", "Valve V-201");
        // A loop in the process flow (the header feeding the tank again) is walked once: nothing on it leads to the transmitter.
        PressText("Process Flow of Valve V-201", "Filters");
        GameObject header = Built("Product Header"), tank = Built("Feed Tank T-101");
        foreach (var r in new[] { header.AddComponent<RelatedTo>(), tank.AddComponent<RelatedTo>() })
        { r.Relationship = "Process Flow"; r.Forwards = r.gameObject == tank; r.Target = r.gameObject == tank ? header : tank; }
        Run("<showonlyrelated asset=\"8\" rel=\"Process Flow\" dir=\"both\"/>");
        VisibleAre("Pressure Transmitter PT-401");
    }

    static int scripts;

    /// <summary>Runs tour steps the way a host page starts a tour script: the server serves it, the viewer fetches and runs it.</summary>
    static void Run(string steps)
    {
        var d = new XmlDocument();
        d.LoadXml("<script>" + steps + "</script>");
        var name = "steps" + ++scripts;
        Harness.Site.Data.FindSite("works").Scripts[name] = d.DocumentElement;
        Harness.Do("send \"Main Camera\" RunWebScript http://" + host + "/s/works/media/scripts/" + name + ".xml");
    }

    static string Shader(string name) { return Built(name).GetComponent<Renderer>().material.shader.name; }

    [Fact]
    public void TourStepsFadeHideAndTagAssets()
    {
        Open("1", s => s.Find(6).Tags.Add("Exciter"));
        var shader = Shader("Heat Exchanger E-301");
        Run("<fade target=\"Heat Exchanger E-301\" amount=\"0.1\"/>");
        Until(() => Alpha("Heat Exchanger E-301") == 0.1f);
        Assert.Equal("Legacy Shaders/Transparent/Diffuse", Shader("Heat Exchanger E-301"));
        Run("<unfade target=\"Heat Exchanger E-301\"/>");
        Until(() => Shader("Heat Exchanger E-301") == shader);
        // By tag: the rotating machines fade away and come back.
        Run("<fadetag tag=\"Rotating\"/>");
        Until(() => Hidden("Pump P-102") && Hidden("Motor M-101"));
        Assert.False(Hidden("Valve V-201"));
        Run("<unfadetag tag=\"Rotating\"/>");
        Until(() => !Hidden("Pump P-102") && Alpha("Motor M-101") == 1);
        // Everything but one asset, everything untagged, and back.
        Run("<hideeverythingbut target=\"Valve V-201\" amount=\"0.05\"/>");
        Until(() => Alpha("Heat Exchanger E-301") == 0.05f && Alpha("Feed Tank T-101") == 0.05f);
        Assert.Equal(1, Alpha("Valve V-201"));
        Run("<unhideeverything/>");
        Until(() => Shader("Heat Exchanger E-301") == shader && Alpha("Feed Tank T-101") == 1);
        Run("<hideuntagged tag=\"Storage\" amount=\"0.2\"/>");
        Until(() => Alpha("Valve V-201") == 0.2f);
        Assert.Equal(1, Alpha("Feed Tank T-101"));
        Run("<unhideeverything/>");
        Until(() => Alpha("Valve V-201") == 1);
        // Tagged assets highlighted, and a typed command fading the exciters until it is cancelled.
        Run("<tag tag=\"Storage\" mode=\"highlight\"/>");
        Until(() => Built("Feed Tank T-101").GetComponent<Renderer>().material.GetColor("_Color") == new Color(1, 0.8f, 0, 1));
        Harness.Do("key Escape");
        Assert.Equal(Color.white, Built("Feed Tank T-101").GetComponent<Renderer>().material.GetColor("_Color"));
        Run("<handletextcommand cmd=\"hide all exciters\"/>");
        Until(() => Alpha("Motor M-101") < 0.2f);
        Run("<handletextcommand cmd=\"show all exciters\"/>");
        Until(() => Alpha("Motor M-101") == 1);
        // "cancel" escapes the tour it runs in: the step after it never runs.
        Run("<handletextcommand cmd=\"cancel\"/><fade target=\"Heat Exchanger E-301\" amount=\"0.1\"/>");
        Harness.Frames(100);
        Assert.Equal(1, Alpha("Heat Exchanger E-301"));
    }

    /// <summary>Opens the search panel from the side menu and types the text.</summary>
    static void Search(string text)
    {
        if (!IsOpen("Canvas/Menu/Search")) Press("\"Canvas/Menu/Search Button\"");
        Assert.True(IsOpen("Canvas/Menu/Search"));
        Harness.Do("type " + text);
    }

    [Fact]
    public void SearchFramesWhatItFindsOrOffersToPlaceIt()
    {
        Open();
        Search("pump");
        Until(() => Showing("Spare Pump P-103", "Search") != null);
        Assert.Equal(3, UnityEngine.Object.FindObjectsOfType<UISearchButton>().Length);
        Shown("Pump P-101", "Search");
        PressText("Pump P-102", "Search");
        var pump = Built("Pump P-102");
        Assert.Equal(pump, Mouse.GetSelection());
        Assert.Equal(pump, Panel.Ident.gameObject);
        Assert.False(IsOpen("Canvas/Menu/Search"));
        Until(() => Framed(pump));
        // The pump's motor part stands for Motor M-101 (its values open on a click), but the search finds the motor itself.
        Search("M-101");
        Until(() => Showing("Motor M-101", "Search", true) != null);
        PressText("Motor M-101", "Search");
        Assert.Equal(Built("Motor M-101"), Mouse.GetSelection());
        // Around the valve only its neighbours are built; the others are offered placement or a model.
        Open("5");
        // Not placed at all: yes starts placing it.
        Search("P-103");
        Until(() => Showing("Spare Pump P-103", "Search") != null);
        PressText("Spare Pump P-103", "Search");
        Until(() => Showing("Would you like to set the location or 3D model for this now?") != null);
        Press("\"Canvas/Popup Confirm/Panel/Commit\"");
        var place = Camera.main.GetComponent<AssetPlacementUI>();
        Assert.True(place.enabled && place.ARDIID == 11 && place.ChangeModelWhenDone);
        Harness.Frames(1);
        Assert.Contains(GUIFrame.Drawn, l => l.Contains("Click where asset 11 should go"));
        Harness.Do("key Escape");
        Assert.False(place.enabled);
        // Placed but not in this view: yes opens the appearance editor on it.
        Press("\"Canvas/Menu/Search/SearchField\"");
        Search("T-101");
        Until(() => Showing("Feed Tank T-101", "Search", true) != null);
        PressText("Feed Tank T-101", "Search");
        Until(() => Showing("Would you like to set the 3D Model for this now?") != null);
        Press("\"Canvas/Popup Confirm/Panel/Commit\"");
        Until(() => Application.loadedLevelName == "ModelAppearance");
        Assert.Equal(2, InterScene.Get().FocusAsset);
        Assert.False(place.enabled);
    }


    /// <summary>Clicks the centre of the IMGUI button drawn with a text starting with text.</summary>
    static void ClickDrawn(string text)
    {
        var line = GUIFrame.Drawn.FirstOrDefault(l => l.StartsWith("Button ") && l.Contains(" \"" + text));
        Assert.True(line != null, string.Join("\n", GUIFrame.Drawn));
        var r = line.Split(' ')[1].Split(',').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
        Harness.Do("click " + F(r[0] + r[2] / 2) + " " + F(Screen.height - r[1] - r[3] / 2));
        Harness.Frames(1);
    }

    static bool Pinned(string name) { return GUIFrame.Drawn.Any(l => l.Contains("\"" + name)); }

    [Fact]
    public void ValuesPinFromThePanelThePinListAndTourSteps()
    {
        Open("1", s => Behave(s, 7, "<behaviour type=\"PinProperty\" property=\"7:Temperature\"/>"));
        // The configured pin is in the Pins panel, which opened for it.
        Assert.True(IsOpen("Canvas/Menu/Pins"));
        Assert.Equal("Heat Exchanger E-301", Shown("Temperature", "Pins").transform.parent.Find("Location").GetComponent<Text>().text);
        // Pin the tank's level from its panel: a live row; pressing its name unpins it.
        ClickOn(Built("Feed Tank T-101"));
        ExecuteEvents.Press(Shown("Level", QV).transform.parent.Find("PointValue").gameObject, null);
        Harness.Frames(1);
        var value = Shown("Level", "Pins").transform.parent.Find("Value").GetComponent<Text>();
        string first = value.text;
        Assert.EndsWith("%", first);
        Until(() => value.text != first, 20);
        PressText("Level", "Pins");
        Assert.Null(Showing("Level", "Pins"));
        // The location link frames the pinned asset.
        PressText("Heat Exchanger E-301", "Pins");
        var exchanger = Built("Heat Exchanger E-301");
        Until(() => Framed(exchanger));
        // A PinThis button subscribes a reading of its own into the pin list; its x removes it.
        Press("\"Canvas/Menu/Pin List/Pin Tank Level\"");
        var reading = Shown("Feed Tank T-101 Level", "Pin List").transform.parent;
        // It shows the level at once, and follows it.
        var level = reading.Find("Value").GetComponent<Text>();
        string shown = level.text;
        Assert.EndsWith(" %", shown);
        Until(() => level.text != shown, 20);
        ExecuteEvents.Press(reading.Find("InfoButton").gameObject, null);
        Harness.Frames(1);
        Assert.Null(Showing("Feed Tank T-101 Level", "Pin List"));
        // Tour steps pin into the pin set that PinUI draws; a click on one unpins it.
        Run("<pinproperty target=\"Feed Tank T-101.Level\"/><pinproperty target=\"Motor M-101.Temperature\"/><pinproperty target=\"Valve V-201.Position\"/>");
        Until(() => Pinned("Feed Tank T-101 Level - ") && Pinned("Valve V-201 Position - "));
        ClickDrawn("Valve V-201 Position");
        Assert.False(Pinned("Valve V-201 Position - "));
        Run("<unpinproperty target=\"Level\"/>");
        Until(() => !Pinned("Feed Tank T-101 Level - "));
        Assert.True(Pinned("Motor M-101 Temperature - "));
        Run("<pinclear/>");
        Until(() => !Pinned("Motor M-101 Temperature - "));
    }

    static Color Tint(string button) { return Harness.Find("Canvas/Menu/" + button).GetComponent<Image>().color; }

    [Fact]
    public void TheSideMenuShowsOnePanelAtATime()
    {
        Harness.Load();
        Harness.Frames(2);
        Press("\"Canvas/Menu/Search Button\"");
        Assert.True(IsOpen("Canvas/Menu/Search"));
        Assert.True(Harness.Find("Canvas/Menu/Search").GetComponent<Animator>().GetBool("In"));
        Assert.Equal(new Color(1, 1, 1, 0.5f), Tint("Search Button"));
        Press("\"Canvas/Menu/Pins Button\"");
        Assert.True(IsOpen("Canvas/Menu/Pins"));
        Assert.False(IsOpen("Canvas/Menu/Search"));
        Assert.False(Harness.Find("Canvas/Menu/Search").GetComponent<Animator>().GetBool("In"));
        Assert.Equal(new Color(0.4f, 0.4f, 0.4f, 0.5f), Tint("Search Button"));
        Press("\"Canvas/Menu/Pins Button\"");
        Assert.False(IsOpen("Canvas/Menu/Pins"));
    }

    static void PressLevel(string level, string button)
    {
        Assert.True(ExecuteEvents.Press(UnityEngine.Object.FindObjectsOfType<LevelUIButton>().First(b => b.LevelName == level && b.name == button + "(Clone)").gameObject, null));
        Harness.Frames(1);
    }

    static GameObject Level(string name) { return Harness.Find("Building/" + name); }
    /// <summary>Whether the level rests in place (or hidden: 20 below, faded out).</summary>
    static bool At(string name, float y, bool hidden)
    {
        return Level(name).transform.localPosition.y == y - (hidden ? 20 : 0) && Level(name).GetComponent<Renderer>().material.GetColor("_Color").a == (hidden ? 0 : 1);
    }

    [Fact]
    public void LevelsAreSoloedAndHiddenFromTheLevelPanel()
    {
        Harness.Load("Levels");
        Harness.Frames(2);
        Assert.Equal(new[] { "All Levels", "First Floor", "Ground Floor", "Second Floor" }, UnityEngine.Object.FindObjectsOfType<LevelUIButton>().Where(b => b.name == "Solo(Clone)").Select(b => b.GetComponentInChildren<Text>().text).OrderBy(t => t));
        // Solo the first floor: the others slide down out of the way and fade.
        PressLevel("First Floor", "Solo");
        Until(() => At("Ground Floor", 0, true) && At("Second Floor", 8, true) && At("First Floor", 4, false));
        Assert.Equal(">", UnityEngine.Object.FindObjectsOfType<LevelUIButton>().First(b => b.LevelName == "Ground Floor" && b.name == "Mute(Clone)").GetComponentInChildren<Text>().text);
        // Show the ground floor again, then hide the first: hiding the last one shown brings every level back.
        PressLevel("Ground Floor", "Mute");
        Until(() => At("Ground Floor", 0, false));
        PressLevel("Ground Floor", "Mute");
        PressLevel("First Floor", "Mute");
        Until(() => At("Ground Floor", 0, false) && At("First Floor", 4, false) && At("Second Floor", 8, false));
        // All levels away and back.
        PressLevel("*", "Solo");
        Until(() => At("Ground Floor", 0, true) && At("First Floor", 4, true) && At("Second Floor", 8, true));
        PressLevel("*", "Solo");
        Until(() => At("Ground Floor", 0, false) && At("Second Floor", 8, false));
    }

    [Fact]
    public void TheMouseSelectsOnClicksNotDragsAndMovesTheWalker()
    {
        Open();
        var pump = Built("Pump P-101");
        var p = Camera.main.WorldToScreenPoint(pump.GetComponent<Collider>().bounds.center);
        // A drag turns the camera and selects nothing.
        Harness.Do("mouse " + F(p.x) + " " + F(p.y));
        Harness.Do("hold Mouse0");
        Harness.Do("mouse " + F(p.x + 40) + " " + F(p.y));
        Harness.Do("release Mouse0");
        Harness.Frames(2);
        Assert.False(Mouse.HasSelection);
        // A click on nothing lets go of the selection.
        ClickOn(pump);
        Harness.Do("mouse 5 5");
        Harness.Do("click 5 5");
        Harness.Frames(2);
        Assert.False(Mouse.HasSelection);
        Assert.Null(Panel);
        // In the walker a click on a related asset moves the walker there instead of opening a panel.
        Actions("Pump P-101");
        PressText("Show Related Objects", "Actions");
        Until(() => Hidden("Pump P-102"));
        ClickOn(Built("Feed Tank T-101"));
        Assert.Null(Panel);
        Until(() => !Hidden("Pump P-102") && Hidden("Valve V-201"), 20);
        Shown("Pump P-102 - Fed From", "Relationship List");
    }
}
