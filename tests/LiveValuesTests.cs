/*
 * Drives the viewer against a local test server through Harness and checks what live point values
 * do on screen. Plant sets a server point to a fixed value. Viewer loads the scene, starts the
 * server, plants any start values, connects the viewer and waits until its DynamicServerSource is
 * subscribed and has refreshed. Most checks poll with Harness.Until on shared variables,
 * materials, screen text or IMGUI lines drawn into GUIFrame.Drawn. The RuleSimulation tests need
 * no server: they load their own scene and move the plant with number keys.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Live values, alarms, labels, derived properties, rings, property flow, plant rules and the superpipe.</summary>
public class LiveValuesTests
{
    /// <summary>Sets a server point to a constant, as the plant would move it.</summary>
    static void Plant(string code, string value)
    {
        // The point's rule is replaced by one whose value list holds only this value. Harness.Site
        // must already exist, so this runs only after Harness.StartServer.
        Harness.Site.Data.FindPoint(code).Rule = new Server.Rule { Values = new[] { value } };
    }

    /// <summary>The main viewer, connected to a fresh server and built around the site; values the server starts with first.</summary>
    static DynamicServerSource Viewer(params string[] startValues)
    {
        Harness.Load();
        var host = Harness.StartServer();
        // startValues is read as code/value pairs, and i + 1 < Length drops an unpaired last
        // element: with three arguments only the first pair is planted.
        for (int i = 0; i + 1 < startValues.Length; i += 2) Plant(startValues[i], startValues[i + 1]);
        Harness.Frames(1);
        // The address is host, then the site path, then the asset id after '|', here asset 1.
        Harness.Do("send VEWebComms SetServerAndAsset " + host + "/s/works|1");
        var dss = Harness.Find("Core").GetComponent<DynamicServerSource>();
        // Waits up to 60 seconds for the first subscribed refresh, so later polls start from
        // values that have really arrived.
        Assert.True(Harness.Until(() => dss.Subscribed && dss.RefreshCount > 0, 60), "no live values");
        return dss;
    }

    static string Value(string obj, string name)
    {
        // Gives null, not an exception, when the object has no SharedVariable of that name.
        var sv = Harness.Find(obj).GetComponents<SharedVariable>().FirstOrDefault(s => s.Name == name);
        return sv == null ? null : sv.Value;
    }

    /// <summary>
    /// sharedMaterial is read so that a shader swapped on the object's material is seen here.
    /// </summary>
    static Material Mat(string obj) { return Harness.Find(obj).GetComponent<Renderer>().sharedMaterial; }

    [Fact]
    public void LiveValuesReachTheirPropertiesAndTheResponsesBoundToThem()
    {
        // Three points start at 40, 1450 and 0, giving a level of 40% for the first screen check.
        Viewer("2:2:measurement", "40", "3:5:measurement", "1450", "5:6:measurement", "0");
        Assert.True(Harness.Until(() => Player.ScreenView().Contains("\"Level 40.00%\"")), Player.ScreenView());
        Assert.NotEqual("Custom/Tinted", Mat("Pump P-101").shader.name);
        Plant("2:2:measurement", "80"); Plant("3:5:measurement", "0"); Plant("5:6:measurement", "100");
        bool eased = false;
        // eased latches true once any poll sees a value strictly between 40 and 80, so reaching
        // exactly 80 alone cannot pass the test that follows.
        Assert.True(Harness.Until(() => { float v = float.Parse(Value("Feed Tank T-101", "Level")); eased |= v > 40 && v < 80; return v == 80; }, 20));
        Assert.True(eased, "the level jumped");
        Assert.True(Harness.Until(() => Player.ScreenView().Contains("\"Level 80.00%\"")));
        // P-101 stopped: its tint turns on; V-201 fully open: turned 90 degrees.
        Assert.True(Harness.Until(() => Mat("Pump P-101").shader.name == "Custom/Tinted"));
        Assert.Equal(Color.red, Mat("Pump P-101").GetColor("_Tint"));
        // With this overload xunit compares the angle to one decimal place.
        Assert.Equal(90, Harness.Find("Valve V-201").transform.localEulerAngles.y, 1);
    }

    [Fact]
    public void LiveValuesGoOnAfterTheServerForgetsTheSubscription()
    {
        var dss = Viewer("2:2:measurement", "40");
        var port = Harness.Site.DataPort;
        // The subscription id is private, so it is read by reflection to compare before and after.
        var id = typeof(DynamicServerSource).GetField("Subscription", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        var old = (string)id.GetValue(dss);
        // Drops the subscription on the server's data port behind the viewer's back.
        new System.Net.WebClient().DownloadString("http://127.0.0.1:" + port + "/unsubscribe?id=" + old);
        Plant("2:2:measurement", "55");
        // The new value can only arrive if the viewer has subscribed again, which the changed id
        // then confirms.
        Assert.True(Harness.Until(() => Value("Feed Tank T-101", "Level") == "55", 30));
        Assert.NotEqual(old, id.GetValue(dss));
        // A server that is gone shows as an error, and the next try waits.
        Harness.Site.Stop();
        // Allows up to 10 seconds for the stopped server to show as the Error status.
        Assert.True(Harness.Until(() => dss.Stat == DynamicServerSource.Status.Error, 10));
    }

    [Fact]
    public void AServerAlertRaisesAnAlarmThatTheListTheMarkerAndTheObjectShow()
    {
        Viewer("8:3:measurement", "7", "2:2:measurement", "40", "3:7:status", "1", "6:1:measurement", "60");
        const string name = "HighPressure on Pressure Transmitter PT-401";
        // The failure message prints the whole screen view so a missing row can be diagnosed.
        Assert.True(Harness.Until(() => Player.ScreenView().Contains("text Canvas/Alarms/List/AlarmButton(Clone)/Text \"" + name + "\""), 20), Player.ScreenView());
        var alarms = Harness.Find("Core").GetComponent<AlarmManager>().CurrentAlarms;
        Assert.Equal(new[] { name }, alarms.Select(a => a.Name));
        // Two frames make sure GUIFrame.Drawn holds a complete IMGUI pass with the alarm icon.
        Harness.Frames(2);
        Assert.Contains(GUIFrame.Drawn, l => l.StartsWith("Texture") && l.Contains("\"AlarmIcon\""));
        Assert.Equal("Custom/Alarm", Mat("Pressure Transmitter PT-401").shader.name);
        var tone = Camera.main.GetComponent<AudioSource>();
        Assert.True(tone.isPlaying);
        Assert.Equal("Warning", tone.clip.name);
        // Hovering the marker names the alarm; its row in the list flies the camera there.
        var icon = GUIFrame.Drawn.First(l => l.Contains("\"AlarmIcon\"")).Split(' ')[1].Split(',').Select(float.Parse).ToArray();
        // IMGUI y runs down from the top while the mouse command takes y from the bottom, hence
        // Screen.height − y; the +10 moves into the icon. An icon at 100,50 on a 720-high screen
        // gives mouse 110 658... the offsets put it at 110, 660.
        Harness.Do(string.Format("mouse {0} {1}", icon[0] + 10, Screen.height - icon[1] - 10));
        Harness.Frames(1);
        Assert.Contains(GUIFrame.Drawn, l => l.StartsWith("Box") && l.Contains(name));
        var pt = Harness.Find("Pressure Transmitter PT-401").transform;
        Harness.Do("press Canvas/Alarms/List/AlarmButton(Clone)");
        // Flying counts as done once the camera is within 15 units of the transmitter.
        Assert.True(Harness.Until(() => (Camera.main.transform.position - pt.position).magnitude < 15));
    }

    [Fact]
    public void FlowVariablesSpreadAlongTheProcessFlowAndDeriveTheUnmeteredBranch()
    {
        Viewer("3:4:measurement", "42.5", "9:4:measurement", "50");
        // The header's flow is copied up to E-301 and V-201; P-102, unmetered, reads V-201's flow less P-101's.
        Assert.True(Harness.Until(() => Value("Valve V-201", "Flow") == "50" && Value("Pump P-102", "Flow") == "7.5"));
        Assert.Equal("50", Value("Heat Exchanger E-301", "Flow"));
        Assert.Contains("Virtual Meter", Harness.Find("Pump P-102").GetComponent<Tagged>().Tags);
        Plant("9:4:measurement", "45");
        // With the upstream flow at 45 the derived flow becomes 45 − 42.5 = 2.5.
        Assert.True(Harness.Until(() => Value("Pump P-102", "Flow") == "2.5", 20));
        // An unreadable upstream value makes the derived one unreadable too.
        Plant("9:4:measurement", "^");
        Assert.True(Harness.Until(() => Value("Pump P-102", "Flow") == "^", 20));
    }

    static void RuleSimulation()
    {
        Harness.Load("RuleSimulation");
        // Five frames let the scene's rules settle into their starting state before any key is
        // pressed.
        Harness.Frames(5);
    }

    /// <summary>
    /// float.Parse throws if the temperature is not numeric, which fails the polling test outright.
    /// </summary>
    static float Temperature() { return float.Parse(Value("Hot Blast Main", "Temperature")); }
    static bool Shows(string text) { return Player.ScreenView().Contains(text); }

    [Fact]
    public void PlantRulesDriveThePlantFromTheNumberKeys()
    {
        RuleSimulation();
        Assert.Contains("textmesh Furnace/Status \"Cold blast\"", Player.ScreenView());
        Harness.Do("key Alpha1");
        // Checked without waiting: the key sets the valve state in the same step.
        Assert.Equal("1", Value("Stove 1 Hot Blast Valve", "Valve State"));
        Assert.True(Harness.Until(() => Temperature() > 1000));
        Assert.True(Shows("textmesh Furnace/Status \"On blast\""));
        // Stove 1, now on blast, has cooled below 1350 while stove 2 still holds 1350.
        Assert.True(float.Parse(Value("Stove 1", "Dome Temperature")) < 1350);
        Assert.Equal("1350", Value("Stove 2", "Dome Temperature"));
        // The furnace's blast temperature has to come within 1 degree of the main's.
        Assert.True(Harness.Until(() => Mathf.Abs(float.Parse(Value("Furnace", "Blast Temperature")) - Temperature()) < 1));
        Harness.Do("key Alpha0");
        Assert.True(Harness.Until(() => Temperature() < 500));
        Assert.True(Shows("textmesh Furnace/Status \"Cold blast\""));
        Harness.Do("key Alpha9");
        Harness.Do("key Alpha1");
        // After Alpha9, pressing Alpha1 no longer heats the main, and its temperature falls below
        // 30.
        Assert.True(Harness.Until(() => Temperature() < 30));
    }

    [Fact]
    public void AlarmsRiseAndClearWithTheValues()
    {
        RuleSimulation();
        // At the start the cold plant shows both alarms together.
        Assert.True(Shows("AlarmButton(Clone)/Text \"Hot blast below 900 °C\"") && Shows("AlarmButton(Clone)/Text \"Furnace on cold blast\""));
        Assert.Equal("Custom/Alarm", Mat("Hot Blast Main").shader.name);
        Assert.True(Harness.Find("Furnace").GetComponent<Animation>().IsPlaying("Alarm"));
        Assert.Equal("Alarm", Camera.main.GetComponent<AudioSource>().clip.name);
        Harness.Do("key Alpha1");
        var alarms = Harness.Find("Core").GetComponent<AlarmManager>().CurrentAlarms;
        Assert.True(Harness.Until(() => alarms.Count == 0));
        // Two frames redraw the list and the IMGUI icons after the last alarm clears.
        Harness.Frames(2);
        Assert.False(Shows("AlarmButton(Clone)"));
        Assert.DoesNotContain(GUIFrame.Drawn, l => l.Contains("AlarmIcon"));
        Assert.Equal("Standard", Mat("Hot Blast Main").shader.name);
        Assert.False(Harness.Find("Furnace").GetComponent<Animation>().IsPlaying("Alarm"));
    }

    [Fact]
    public void AnOverlayLabelShowsBesideItsObjectAndFadesOut()
    {
        RuleSimulation();
        Assert.DoesNotContain(GUIFrame.Drawn, l => l.Contains("Stove 2 on blast"));
        Harness.Do("key Alpha2");
        // Sixty frames let the label appear and stay drawn at full opacity.
        Harness.Frames(60);
        var at = Camera.main.WorldToScreenPoint(Harness.Find("Stove 2").transform.position);
        var label = GUIFrame.Drawn.Single(l => l.StartsWith("Label") && l.Contains("\"Stove 2 on blast\""));
        // The expected prefix is the stove's screen point with y flipped for IMGUI and rounded to
        // whole pixels.
        Assert.StartsWith(string.Format("Label {0:0},{1:0},", at.x, Screen.height - at.y), label);
        Assert.DoesNotContain("alpha", label);
        Harness.Do("key Alpha2");
        // Twenty-five frames into the fade the label is half transparent; after thirty more it is
        // no longer drawn.
        Harness.Frames(25);
        Assert.Contains(GUIFrame.Drawn, l => l.Contains("\"Stove 2 on blast\"") && l.Contains("alpha=0.5"));
        Harness.Frames(30);
        Assert.DoesNotContain(GUIFrame.Drawn, l => l.Contains("Stove 2 on blast"));
    }

    [Fact]
    public void DerivedPropertiesFollowTheirConditions()
    {
        RuleSimulation();
        Harness.Do("key Alpha1");
        Assert.True(Harness.Until(() => Shows("\"Blast Permitted\"")));
        Assert.True(Shows("\"Any stove on blast: Yes\"") && Shows("\"All stoves on blast: No\"") && Shows("\"Record: \""));
        Harness.Do("key Alpha2");
        Harness.Do("key Alpha3");
        Harness.Frames(2);
        Assert.True(Shows("\"All stoves on blast: Yes\"") && Shows("\"Record: Stove 3 blew\""));
        Harness.Do("key Alpha3");
        Harness.Frames(2);
        // Once stove 3 comes off blast, Record still keeps its last entry.
        Assert.True(Shows("\"All stoves on blast: No\"") && Shows("\"Record: Stove 3 blew\""));
        Harness.Do("key Alpha0");
        Harness.Frames(2);
        Assert.True(Shows("\"Record: Cleared\"") && Shows("\"Blast Blocked\""));
    }

    /// <summary>
    /// FindObjectsOfType returns only active objects, so hidden rings are not counted.
    /// </summary>
    static GameObject[] Rings(string name) { return Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).Where(g => g.name == name).ToArray(); }
    /// <summary>
    /// Single throws unless exactly one ring has that name; a ring with no texture reads as
    /// Color.clear.
    /// </summary>
    static Color Ring(string name) { var t = Rings(name).Single().GetComponent<Renderer>().sharedMaterial.GetTexture("_MainTex") as Texture2D; return t == null ? Color.clear : t.GetPixel(0, 0); }

    [Fact]
    public void StatusRingsShowTheSitesStatesInTheServersColoursAndTheirToggleHidesThemOverRebuildsAndRestarts()
    {
        Viewer("5:8:status", "1");
        // The valve's ring takes the open colour from the server; the placed pumps and the motor have theirs, the unplaced spare none.
        Assert.True(Harness.Until(() => Rings("Open").Length == 1 && Ring("Open") == new Color32(0x30, 0x80, 0xFF, 255), 20));
        // The ring sits at the valve's x, to two decimal places.
        Assert.Equal(Harness.Find("Valve V-201").transform.position.x, Rings("Open")[0].transform.position.x, 2);
        Assert.Equal(3, Rings("Running").Length);
        Plant("5:8:status", "0");
        Assert.True(Harness.Until(() => Rings("Open").Length == 1 && Ring("Open") == new Color32(0xC0, 0x30, 0x30, 255), 20));
        // A status, also where a part is bound to its own asset, switches with no state between.
        bool eased = false;
        // The target is the opposite of the current state, so a change always takes place.
        string to = Value("Pump P-102", "Running") == "1" ? "0" : "1";
        Plant("4:7:status", to);
        // eased latches if either the pump or its motor part ever shows a value other than 0 or 1.
        Assert.True(Harness.Until(() => { var v = new[] { Value("Pump P-102", "Running"), Value("Pump P-102/Motor", "Running") }; eased |= v.Any(x => x != "0" && x != "1"); return v.All(x => x == to); }, 20));
        Assert.False(eased);
        Harness.Do("press Canvas/Vision/Rings");
        Harness.Frames(1);
        Assert.Empty(Rings("Open"));
        Assert.True(Shows("text Canvas/Vision/Rings/Text \"Rings Off\""));
        // Rebuilt around the valve from the asset browser, the new rings stay off.
        Harness.Do("press \"Canvas/Browse Assets\"");
        Assert.True(Harness.Until(() => Object.FindObjectsOfType<UnityEngine.UI.Text>().Any(t => t.text == "Valve V-201")));
        // The text's parent is the button that is pressed.
        UnityEngine.EventSystems.ExecuteEvents.Press(Object.FindObjectsOfType<UnityEngine.UI.Text>().First(t => t.text == "Valve V-201").transform.parent.gameObject, null);
        Assert.True(Harness.Until(() => !Harness.Find("Builder").GetComponent<OptimisedEnvBuild>().IsLoading && Harness.Find("Feed Tank T-101") == null && Harness.Find("Valve V-201") != null, 30));
        Harness.Frames(2);
        Assert.Empty(Rings("Open"));
        // So after a restart on the same server, until the button turns them on.
        Harness.Load(keepPrefs: true);
        Harness.Frames(1);
        Harness.Do("send VEWebComms SetServerAndAsset 127.0.0.1:" + Harness.Site.WebPort + "/s/works|5");
        Assert.True(Harness.Until(() => Harness.Find("Valve V-201") != null && !Harness.Find("Builder").GetComponent<OptimisedEnvBuild>().IsLoading, 30));
        Harness.Frames(2);
        Assert.Empty(Rings("Open"));
        Assert.True(Shows("text Canvas/Vision/Rings/Text \"Rings Off\""));
        Harness.Do("press Canvas/Vision/Rings");
        // The toggle acts at once, so no frames are needed before counting.
        Assert.Single(Rings("Open"));
    }

    [Fact]
    public void TheSuperpipeShowsFlowTotalsAndRoutes()
    {
        RuleSimulation();
        Harness.Do("key Alpha1");
        Harness.Do("key Alpha2");
        Assert.True(Harness.Until(() => Shows("textmesh Bustle Pipe/PipeIndicator(Clone)/Value \"3000 Nm³/h\"")));
        var mesh = Harness.Find("Blast Pipe").GetComponent<MeshFilter>().sharedMesh;
        // Section values as the colour ramp reads them: each open stove's branch half the total, the closed one none.
        var levels = mesh.uv.Select(uv => (float)System.Math.Round(uv.y, 2)).Distinct().OrderBy(y => y).ToArray();
        Assert.Equal(new[] { 0f, 0.5f, 1f }, levels);
        int whole = mesh.vertexCount;
        Harness.Do("press \"Canvas/Routes/Stove 1\"");
        Harness.Frames(2);
        Assert.True(Shows("PipeIndicator(Clone)/Value \"1500 Nm³/h\""));
        // The single-stove route draws fewer sections, so its mesh has fewer vertices than the
        // whole pipe.
        Assert.True(Harness.Find("Blast Pipe").GetComponent<MeshFilter>().sharedMesh.vertexCount < whole);
        Harness.Do("press Canvas/Routes/All");
        Harness.Frames(2);
        Assert.True(Shows("PipeIndicator(Clone)/Value \"3000 Nm³/h\""));
        Assert.Equal(whole, Harness.Find("Blast Pipe").GetComponent<MeshFilter>().sharedMesh.vertexCount);
        // A manual scale keeps its range, in which each section shows its largest flow.
        var pipe = Harness.Find("Blast Pipe").GetComponent<Superpipe>();
        pipe.ValueScaleMode = Superpipe.VarScaleMode.manual;
        pipe.MinimumValue = 1000;
        pipe.MaximumValue = 4000;
        pipe.PresMode = Superpipe.PresentationMode.maximum;
        Harness.Frames(2);
        levels = pipe.GetComponent<MeshFilter>().sharedMesh.uv.Select(uv => (float)System.Math.Round(uv.y, 2)).Distinct().OrderBy(y => y).ToArray();
        // In the fixed range 1000 to 4000 a level is (flow − 1000) / 3000: a flow of 0 gives −0.33
        // and 1500 gives 0.17.
        Assert.Equal(new[] { -0.33f, 0f, 0.17f }, levels);
    }
}
