using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CameraAndToursTests
{
    static GameObject Asset(string name, int id, Vector3 pos) { return Harness.Asset(name, id, pos); }

    static GameObject[] Site()
    {
        var s = new[] { Asset("Feed Tank T-101", 2, new Vector3(-12, 1, 0)), Asset("Pump P-101", 3, new Vector3(-5, 1, 0)), Asset("Pump P-102", 4, new Vector3(-5, 1, 4)) };
        s[1].AddComponent<Tagged>().Tags = s[2].AddComponent<Tagged>().Tags = new[] { "Pumps" };
        SearchIndex.Refresh();
        return s;
    }

    static void Wait(Func<bool> condition, string what = null) { Assert.True(Harness.Until(condition), what); }
    static void Press(string path) { Harness.Do("press \"" + path + "\""); }
    static void Hold(string key, int frames) { Harness.Do("hold " + key); Harness.Frames(frames); Harness.Do("release " + key); }
    static Transform Pivot { get { return Harness.Find("Camera Pivot").transform; } }
    static Transform Cam { get { return Camera.main.transform; } }
    static string Screen() { return Player.ScreenView(); }
    static string Text(string path) { return Harness.Find(path).GetComponent<Text>().text; }
    static float Facing(GameObject go) { return Vector3.Angle(Cam.forward, go.transform.position - Cam.position); }
    static float Alpha(GameObject go) { return go.GetComponent<Renderer>().material.color.a; }
    static ARDIServer Server { get { return Harness.Find("Core").GetComponent<ARDIServer>(); } }

    static string Connect(string login = "", string server = null)
    {
        server = server ?? Harness.StartServer();
        Harness.Frames(1);
        Harness.Do("send Core Connect " + login + server + "/s/works");
        Assert.True(Harness.Until(() => Server.Connected, 20));
        return server;
    }

    /// <summary>Clicks the centre of an IMGUI button drawn in the last frame.</summary>
    static void ClickDrawn(string part, int index = 0)
    {
        var r = GUIFrame.Drawn.Where(l => l.StartsWith("Button") && l.Contains(part)).ElementAt(index).Split(' ')[1].Split(',').Select(float.Parse).ToArray();
        Harness.Do("click " + (r[0] + r[2] / 2) + " " + (UnityEngine.Screen.height - r[1] - r[3] / 2));
    }

    static void ClickOn(GameObject go)
    {
        var p = Camera.main.WorldToScreenPoint(go.transform.position);
        Harness.Do("click " + p.x + " " + p.y);
        Harness.Frames(1);
    }

    static void PressButton(Func<Button, bool> which)
    {
        var b = Resources.FindObjectsOfTypeAll<Button>().First(x => x.gameObject.activeInHierarchy && which(x));
        Assert.True(UnityEngine.EventSystems.ExecuteEvents.Press(b.gameObject, null));
        Harness.Frames(1);
    }

    static void PressLabel(string label) { PressButton(b => b.GetComponentsInChildren<Text>().Any(t => t.text == label)); }

    static void PressCamera(string name, string row = "Choose")
    {
        PressButton(b => b.name.Contains(row) && b.GetComponent<PerspectiveCamera>().Detail.Name == name);
    }

    /// <summary>The labels of the listed copies of a row template.</summary>
    static string[] Rows(string row)
    {
        return Resources.FindObjectsOfTypeAll<Text>().Where(t => t.gameObject.activeInHierarchy && t.transform.parent.name == row + "(Clone)" && t.name != "Icon").Select(t => t.text).ToArray();
    }

    /// <summary>Raises an alarm on the asset (as live values do) and picks it in the alarm bar's list.</summary>
    static void PickAlarm(GameObject origin)
    {
        if (DataCore.GetCore().GetComponent<AlarmManager>().CurrentAlarms.Count == 0)
            AlarmManager.Alarm(new AlarmDetail { Name = "High Level", Origin = origin, State = AlarmDetail.AlarmState.Alarm });
        Harness.Frames(1);
        ClickDrawn("style=Alarms");
        Harness.Frames(60);
        ClickDrawn("\"High Level\"");
    }

    [Fact]
    public void OrbitZoomDragAndFlightAndTheRememberedMovementMode()
    {
        Harness.Load();
        Harness.Frames(2);
        Harness.Do("scroll 1");
        Assert.Equal(-18f, Cam.localPosition.z, 2);

        // A drag in open space orbits; one that starts on the alarm bar (blocked out) does not.
        foreach (var y in new[] { 300, 710 })
            foreach (var line in new[] { "mouse 600 " + y, "hold Mouse0", "mouse 700 " + y, "release Mouse0" }) Harness.Do(line);
        Assert.Equal(20f, Pivot.eulerAngles.y, 1);

        // W flies: the pivot moves onto the camera, then along the view; the reticle shows.
        var before = Cam.position;
        Hold("W", 10);
        Assert.Equal(Vector3.zero, Cam.localPosition);
        Assert.True(Vector3.Dot(Cam.position - before, Cam.forward) > 1f);
        Assert.Equal(0.45f, Harness.Find("Flight Reticle").GetComponent<Image>().color.a, 2);

        // The mode button cycles Flight, Slow Flight, Orbit; the choice is kept per server and read back.
        var server = Connect();
        Press("Canvas/Menu/Camera Button");
        Assert.Equal("Flight", Text("Canvas/Menu/Camera/Movement Mode/Text"));
        Press("Canvas/Menu/Camera/Movement Mode");
        Press("Canvas/Menu/Camera/Movement Mode");
        Assert.Equal(0, PlayerPrefs.GetInt(server.Replace(".", "") + "/s/worksMovementMode", -1));
        Harness.Load(null, true);
        Connect("", server);
        Press("Canvas/Menu/Camera Button");
        Assert.Equal("Orbit", Text("Canvas/Menu/Camera/Movement Mode/Text"));
        Assert.False(Pivot.GetComponent<OrbitalCamera>().AutoFlight);
    }

    [Fact]
    public void SavedViewpointsAreListedSavedSwitchedToAndDeletedWithTheServer()
    {
        Harness.Load();
        var server = Connect("viewer:viewer@");
        Wait(() => Server.UserPersistent != "");
        Press("Canvas/Menu/Camera Button");
        Assert.Equal(new[] { "Overview", "Pumps" }, Rows("Camera Choose"));
        Func<string, bool> stored = n => Harness.Site.Data.Sites[0].Cameras.ContainsKey("viewer") && Harness.Site.Data.Sites[0].Cameras["viewer"].Any(c => c.Name == n);

        // Save: named through the text popup; the list grows, PlayerPrefs and the server keep it.
        Pivot.position = new Vector3(3, 4, 5);
        Press("Canvas/Menu/Camera/Cameras/Save");
        Assert.Contains("\"Choose A Name\"", Screen());
        Harness.Do("type Tank View");
        Press("Popup Text/Panel/Commit");
        Assert.Equal(new[] { "Overview", "Pumps", "Tank View" }, Rows("Camera Choose"));
        Assert.Equal(3, PlayerPrefs.GetInt(server.Replace(".", "") + "/s/worksCamCount"));
        Wait(() => stored("Tank View") && Harness.Site.Data.Sites[0].Cameras["viewer"][2].Position == "3,4,5");

        // Switch: the rig eases over two seconds to the saved pose and distance.
        PressCamera("Overview");
        Harness.Frames(110);
        Assert.Equal(new Vector3(0, 18, -28), Pivot.position);
        Assert.Equal(32f, Pivot.eulerAngles.x, 1);
        Assert.Equal(-30f, Cam.localPosition.z, 1);

        // Delete asks first: No keeps the row, Yes removes it here and on the server.
        PressCamera("Tank View", "Delete");
        Assert.Contains("'Tank View' camera?", Screen());
        Press("Popup Confirm/Panel/Cancel");
        Assert.Equal(3, Rows("Camera Choose").Length);
        PressCamera("Tank View", "Delete");
        Press("Popup Confirm/Panel/Commit");
        Assert.Equal(new[] { "Overview", "Pumps" }, Rows("Camera Choose"));
        Wait(() => !stored("Tank View"));
    }

    [Fact]
    public void FollowingAnAssetAndPresetViewAngles()
    {
        Harness.Load();
        var pump = Asset("Pump P-101", 3, new Vector3(4, 1, 0));
        Harness.Frames(2);
        Press("Canvas/Menu/Camera Button");
        ClickOn(pump);
        Assert.Same(pump, Camera.main.GetComponent<VEMouseUI>().GetSelection());

        // LOCK follows the selected asset: the halo shows and the rig moves with it.
        Press("Canvas/Menu/Camera/Views/Lock");
        Assert.Equal("Following Asset", Text("Canvas/Menu/Camera/Views/Lock/Text"));
        var halo = Harness.Find("Locked Halo");
        Assert.True(halo.activeSelf);
        var at = Pivot.position;
        pump.transform.position += new Vector3(0, 0, 3);
        Harness.Frames(1);
        Assert.Equal(at + new Vector3(0, 0, 3), Pivot.position);

        // The direction popup: Cancel changes nothing; a direction frames the selection from that side.
        var pose = Cam.position;
        Press("Canvas/Menu/Camera/Views/Point At Selected");
        Assert.Contains("\"Choose A Direction\"", Screen());
        PressLabel("Cancel");
        Harness.Frames(110);
        Assert.Equal(pose, Cam.position);
        Press("Canvas/Menu/Camera/Views/Point At Selected");
        PressLabel("Above / Top");
        Harness.Frames(110);
        Assert.Equal(pump.transform.position.x, Cam.position.x, 1);
        Assert.True(Cam.position.y > pump.transform.position.y + 1);
        Assert.Equal(90f, Cam.eulerAngles.x, 1);
        Assert.True(halo.activeSelf);

        // Target and angle on one button run the step as an inline script, which takes the camera and ends the follow.
        Pivot.rotation = Quaternion.Euler(10, 30, 0);
        Press("Canvas/Menu/Camera/Views/Top View");
        Harness.Frames(110);
        Assert.Equal(90f, Cam.eulerAngles.x, 1);
        Assert.False(halo.activeSelf);
    }

    [Fact]
    public void AnAlarmFliesIntoFirstPersonWhereTheUserWalksAndEscapeReturns()
    {
        Harness.Load();
        var pump = Asset("Pump P-101", 3, new Vector3(4, 1, 0));
        Harness.Frames(2);
        var orbitCam = Camera.main;
        PickAlarm(pump);
        Harness.Frames(120);
        var player = Harness.Find("Player");
        Assert.Equal("Head", Camera.main.name);
        Assert.IsType<CameraAndMovement>(ControlSystem.GetActiveControlMethod());

        // Walking: the player lands on the floor and moves ahead; the head bobs and the steps sound.
        var start = player.transform.position;
        Hold("W", 100);
        Assert.Equal(0f, player.transform.position.y, 1);
        Assert.True((player.transform.position - start).magnitude > 3f);
        Assert.Equal("Footsteps", player.GetComponent<AudioSource>().clip.name);
        Assert.NotEqual(1.6f, Camera.main.transform.localPosition.y);

        Harness.Do("key Escape");
        Assert.Same(orbitCam, Camera.main);
        Assert.False(player.activeInHierarchy);
        Harness.Frames(110);
        Assert.IsType<OrbitalCamera>(ControlSystem.GetActiveControlMethod());
    }

    [Fact]
    public void AlarmGuidanceDrawsAWalksAndTeleportsToTheAsset()
    {
        Harness.Load();
        var pump = Asset("Pump P-101", 3, new Vector3(4, 1, 0));
        Harness.Frames(2);
        PickAlarm(pump);
        Harness.Frames(120);
        var player = Harness.Find("Player").transform;
        Func<float> away = () => new Vector2(player.position.x - 4, player.position.z).magnitude;

        // Line: a route on the ground to the asset, ringed at its end, gone once the walker arrives.
        Hold("S", 100);
        PickAlarm(pump);
        ClickDrawn("style=ChoiceButton", 0);
        var route = Harness.Find("Navigation/Route");
        Assert.Equal("Route", route.GetComponent<LineRenderer>().sharedMaterial.name);
        Assert.Equal(new Vector3(4, 0.2f, 0), route.GetComponent<LineRenderer>().points.Last());
        Assert.NotNull(Harness.Find("Navigation/Route/Terminator"));
        Harness.Do("hold W");
        Wait(() => route == null);
        Harness.Do("release W");
        Assert.True(away() < 2.6f);

        // Walk: the viewer is carried along the route, with control locked, to stop short of the asset.
        Hold("S", 100);
        PickAlarm(pump);
        ClickDrawn("style=ChoiceButton", 1);
        Assert.True(ControlSystem.isLocked);
        Wait(() => !ControlSystem.isLocked);
        Assert.InRange(away(), 1.5f, 2.5f);

        // Teleport: at once beside the asset, facing it.
        Hold("S", 100);
        PickAlarm(pump);
        ClickDrawn("style=ChoiceButton", 2);
        Assert.InRange(away(), 0.9f, 1.1f);
        var to = pump.transform.position - Cam.position;
        Assert.True(Vector2.Angle(new Vector2(Cam.forward.x, Cam.forward.z), new Vector2(to.x, to.z)) < 2f);
    }

    [Fact]
    public void OperatingTheValveWalksAnimatesSoundsAndMeetsTheObjective()
    {
        Harness.Load("Training");
        Harness.Frames(2);
        var valve = Harness.Find("Valve V-1");
        Assert.Contains("\"Open Valve V-1\" style=Incomplete", Screen());
        Assert.Equal("Custom/Objective", valve.GetComponent<Renderer>().material.shader.name);

        // A click on the valve runs its action: the player is walked there and turned, then the clip plays and sounds.
        ClickOn(valve);
        Assert.True(ControlSystem.InControl);
        var player = Harness.Find("Player");
        var sound = player.GetComponent<AudioSource>();
        Wait(() => player.GetComponent<Animation>().IsPlaying("Operate"));
        Assert.Equal(3f, player.transform.position.x, 1);
        Assert.Equal(90f, player.transform.eulerAngles.y, 0);
        Wait(() => sound.isPlaying && sound.clip.name == "Valve Squeak");

        // At the end of the clip the valve is open: the objective is met, the checklist goes, control returns.
        Wait(() => !ControlSystem.InControl);
        Assert.Equal("1", valve.GetComponent<SharedVariable>().Value);
        Assert.DoesNotContain("Open Valve V-1", Screen());
        Assert.Equal("Standard", valve.GetComponent<Renderer>().material.shader.name);
    }

    [Fact]
    public void TheFireDrillGuidesToTheNearestExitWithSirenAndSignsUntilArrival()
    {
        Harness.Load("Training");
        Harness.Frames(2);
        // The button runs its script and opens no link.
        Assert.DoesNotContain("OpenURL", SelectionTests.Printed(() => Press("Canvas/Fire Drill")));
        Harness.Frames(1);
        var route = Harness.Find("Navigation/Route");
        Assert.Equal(new Vector3(-20, 0.2f, -25), route.GetComponent<LineRenderer>().points.Last());
        Assert.True(Harness.Find("Exit Signs").activeSelf);
        var siren = Camera.main.GetComponents<AudioSource>().First(a => a.clip != null && a.clip.name == "Evacuation Siren");
        Assert.True(siren.isPlaying && siren.loop);

        Camera.main.transform.parent.position = new Vector3(-19, 0, -24);
        Harness.Frames(3);
        Assert.True(route == null);
        Assert.False(Harness.Find("Exit Signs").activeSelf);
        Assert.False(siren.isPlaying);
    }

    [Fact]
    public void APointOfInterestFromThePlayMenuHoldsTheViewUntilEscape()
    {
        Harness.Load();
        Harness.Frames(2);
        var home = Cam.position;
        Press("Canvas/Menu/Play Button");
        PressLabel("Site Overview");
        Assert.Equal(new Vector3(0, 40, -40), Cam.position);
        Assert.Equal(45f, Cam.eulerAngles.x, 1);
        Assert.False(Pivot.GetComponent<OrbitalCamera>().enabled);
        Harness.Do("key Escape");
        Assert.Equal(home, Cam.position);
        Assert.True(Pivot.GetComponent<OrbitalCamera>().enabled);
    }

    [Fact]
    public void ATourFromThePlayMenuRunsItsStepsInOrderThenRestoresTheCamera()
    {
        Harness.Load();
        var site = Site();
        Harness.Frames(2);
        var home = Cam.position;
        Press("Canvas/Menu/Play Button");
        PressLabel("Site Tour");
        Harness.Frames(1);
        Assert.True(ControlSystem.isLocked);
        Assert.Contains("\"The feed tank and its pumps\"", Screen());

        // The caption holds while its child steps run in turn (frame the tank, then turn to the pump), then goes.
        Wait(() => Facing(site[0]) < 1f);
        Wait(() => Facing(site[1]) < 1f);
        Assert.Contains("\"The feed tank and its pumps\"", Screen());
        Wait(() => !Screen().Contains("The feed tank"));

        // Then the pumps are highlighted and all but P-101 faded, until everything is shown again.
        Assert.NotNull(site[2].GetComponent<TagVis>());
        Wait(() => Alpha(site[0]) < 0.5f);
        Assert.Equal(1f, Alpha(site[1]));
        // The tour holds on its last caption until Escape (the first one takes back the pumps' highlight).
        Wait(() => Screen().Contains("\"End of the tour\""));
        Harness.Frames(300);
        Assert.True(ControlSystem.isLocked);
        Assert.Contains("\"End of the tour\"", Screen());
        Harness.Do("key Escape");
        Harness.Frames(10);
        Harness.Do("key Escape");
        Assert.False(ControlSystem.isLocked);
        Assert.True(home == Cam.position);
        Assert.Equal(1f, Alpha(site[0]));

        // From the alarm bar's playlist: Escape stops the tour at once and the camera is put back.
        ClickDrawn("style=Movies");
        Harness.Frames(60);
        ClickDrawn("\"Site Tour\"");
        Harness.Frames(30);
        Assert.True(ControlSystem.isLocked);
        Harness.Do("key Escape");
        Assert.False(ControlSystem.isLocked);
        Assert.True(home == Cam.position);
        Assert.DoesNotContain("The feed tank", Screen());
    }

    static URLButton Link(string url, GameObject origin = null)
    {
        var link = Scenes.UI("Link", Harness.Find("Canvas"), "URLButton").GetComponent<URLButton>();
        link.URL = url;
        link.Origin = origin;
        Scenes.Button("Open", link.gameObject, link, "OpenURL");
        return link;
    }

    [Fact]
    public void LinkFocusAndDownloadedToursRunInlineScripts()
    {
        Scenes.Server = Harness.StartServer();
        Harness.Load();
        var site = Site();
        Harness.Frames(2);
        var home = Cam.rotation;

        // A "%" link runs its steps as a script: the caption lasts the script, then the camera is restored.
        Link("%<comment text='Look at the tank'/><cameralookat target='Feed Tank T-101' timing='1'/>");
        Press("Canvas/Link/Open");
        Harness.Frames(1);
        Assert.Contains("\"Look at the tank\"", Screen());
        Wait(() => Facing(site[0]) < 1f);
        Wait(() => !ControlSystem.isLocked);
        Assert.DoesNotContain("Look at the tank", Screen());
        Assert.Equal(home, Cam.rotation);

        // A playlist script on the server is fetched and run, and leaves the camera where it ends.
        Press("Canvas/Menu/Play Button");
        PressLabel("Introduction");
        Wait(() => Screen().Contains("\"Feed tank\""));
        Wait(() => Facing(site[0]) < 1f);
        Wait(() => !ControlSystem.isLocked);
        Assert.True(Facing(site[1]) < 1f);

        // In the dynamic layout a focus action frames its asset and leaves the camera there.
        Harness.Load("DynamicViewer");
        site = Site();
        site[1].AddComponent<FocusOnDynamic>().Name = "Focus";
        Harness.Frames(2);
        Link("#Focus", site[1]);
        Press("Canvas/Link/Open");
        Wait(() => !ControlSystem.isLocked && Facing(site[1]) < 1f);
        Harness.Frames(5);
        Assert.True(Facing(site[1]) < 1f);
    }

    [Fact]
    public void ThePlayMenuListsEventsAndTimeRangesAndPlaysMovies()
    {
        Harness.Load();
        Connect();
        Press("Canvas/Menu/Play Button");
        Assert.Equal(new[] { "Site Tour", "Introduction", "Site Overview", "Plant Intro Movie", "Dashboard" }, Rows("Item"));

        // Events come from the server, narrowed by the search text; one opens the action popup.
        Press("Canvas/Menu/Playback/Event Button");
        Wait(() => Rows("Item").Contains("Exchanger cleaning") && Rows("Item").Contains("Pump P-101 trip"));
        Press("Canvas/Menu/Playback/Search");
        Harness.Do("type trip");
        Wait(() => Rows("Item").SequenceEqual(new[] { "Pump P-101 trip" }));
        PressLabel("Pump P-101 trip");
        Assert.Contains("\"Select Action\"", Screen());
        Assert.Contains("\"Compare To...\"", Screen());

        Press("Canvas/Menu/Playback/Time Button");
        Assert.Equal(new[] { "Last 15 Minutes", "Last 30 Minutes", "Last Hour", "Last 12 Hours" }, Rows("Item").Take(4));
        Assert.Contains("Yesterday", Rows("Item"));
        Press("Canvas/Menu/Playback/Event Button");
        Wait(() => Rows("Item").SequenceEqual(new[] { "Pump P-101 trip" }));

        // A movie covers the screen while it plays, at a fixed frame rate, and goes when it ends.
        Press("Canvas/Menu/Playback/Media Button");
        PressLabel("Plant Intro Movie");
        Harness.Frames(2);
        Assert.Contains("Texture 0,0,1280,720 \"\"", Screen());
        Assert.Equal(30, Time.captureFramerate);
        Wait(() => Camera.main.GetComponent<MoviePlayer>() == null);
        Assert.Equal(0, Time.captureFramerate);
        Assert.DoesNotContain("Texture 0,0,1280,720 \"\"", Screen());
    }

    [Fact]
    public void TheBriefingPlaysItsClipsInTurnOverlappingTheirEnds()
    {
        Harness.Load("Training");
        Harness.Frames(2);
        Press("Canvas/Briefing");
        var a = Harness.Find("Briefing").GetComponent<AudioSequencePlayer>();
        Assert.Equal("Briefing 1", a.SourceA.clip.name);
        Wait(() => a.SourceB.isPlaying);
        Assert.True(a.SourceA.isPlaying);
        Assert.Equal("Briefing 2", a.SourceB.clip.name);
        Wait(() => a.SourceA.clip.name == "Briefing 3" && a.SourceA.isPlaying);
        Wait(() => !a.SourceA.isPlaying && !a.SourceB.isPlaying);
    }

    [Fact]
    public void KeypadHelpCyclesItsHintsAndKeyIRunsTheWalkthroughUntilEscape()
    {
        Harness.Load();
        Harness.Frames(2);
        Harness.Find("Keypad Help").SetActive(true);
        Harness.Frames(30);
        Assert.Equal("Forward / Back", Text("Keypad Help/Hint"));
        Func<string, float> lit = k => Harness.Find("Keypad Help/" + k).GetComponent<Image>().color.a;
        Assert.Equal(1f, lit("82"), 2);
        Wait(() => Text("Keypad Help/Hint") == "Move Left / Right");
        Harness.Frames(30);
        Assert.Equal(1f, lit("46"), 2);
        Assert.Equal(0.2f, lit("82"), 2);

        var rules = Harness.Find("Plant Rules");
        Harness.Do("key I");
        Harness.Frames(2);
        Assert.True(ControlSystem.isLocked);
        Assert.False(rules.activeSelf);
        Assert.Contains("\"The hot blast stoves heat the air blown into the furnace\"", Screen());
        Harness.Do("key Escape");
        Assert.False(ControlSystem.isLocked);
        Assert.True(rules.activeSelf);
        Assert.DoesNotContain("hot blast stoves", Screen());

        // Left to run, the walkthrough holds on its last caption until Escape.
        Harness.Do("key I");
        Wait(() => Screen().Contains("Escape ends this walkthrough"));
        Harness.Frames(300);
        Assert.True(ControlSystem.isLocked);
        Assert.Contains("Escape ends this walkthrough", Screen());
        Harness.Do("key Escape");
        Assert.False(ControlSystem.isLocked);
        Assert.True(rules.activeSelf);

        // The walkthrough ends looking down on the site; a drag then orbits on from there, still looking down.
        foreach (var line in new[] { "mouse 600 300", "hold Mouse0", "mouse 600 350", "release Mouse0" }) Harness.Do(line);
        Assert.True(Cam.forward.y < -0.9f, Cam.forward.ToString());
    }

    [Fact]
    public void TourStepsMoveShowFadeEmitSmoothSetAndTourAlongSearchHits()
    {
        Harness.Load();
        var site = Site();
        var arrow = Scenes.Obj("Arrow", new GameObject("Markers"));
        arrow.SetActive(false);
        var sparks = new GameObject("Sparks").AddComponent<ParticleSystem>();
        sparks.loop = false; sparks.duration = sparks.startLifetime = 0.5f;
        var speed = new GameObject("Mixer").AddComponent<SharedVariable>();
        speed.Name = "Speed"; speed.Value = "0";
        var gauge = new GameObject("Gauge");
        var crate = new GameObject("Crate");
        foreach (var r in new[] { site[0].AddComponent<RelatedTo>(), site[2].AddComponent<RelatedTo>() })
        { r.Relationship = "Process Flow"; r.Forwards = true; r.Target = r.gameObject == site[0] ? site[2] : site[0]; }
        Harness.Frames(2);
        ScriptSystem.RunScript("<script><moveobject target='Crate' to='Feed Tank T-101' offset='0,2,0' timing='0.5'/>"
            + "<lookat target='Feed Tank T-101' obj='Pump P-101' timing='0.5'/><activate target='Markers/Arrow'/>"
            + "<pointer target='Pump P-101' obj='Markers/Arrow' offset='0,3,0'/><fade target='Pump P-102' amount='0.2'/>"
            + "<setvalue target='Gauge' property='name' value='Gauge Set'/><emit target='Sparks'/><setsmooth property='Mixer.Speed' amount='50' rate='100'/>"
            + "<pause time='1'/><evacuate/><scripttourlinear target='Pump' timing='0.2' distance='5'/>"
            + "<scripttourrelationship target='Feed Tank T-101' relationship='Process Flow' timing='0.2' distance='5'/></script>");
        Wait(() => crate.transform.position == new Vector3(-12, 3, 0), "moveobject");
        Wait(() => Vector3.Angle(site[1].transform.forward, Vector3.left) < 1f, "lookat");
        Wait(() => arrow.activeSelf && arrow.transform.position == new Vector3(-5, 4, 0), "pointer");
        Wait(() => sparks.isPlaying, "emit");
        Assert.Equal("Gauge Set", gauge.name);
        Wait(() => speed.Value == "50", "setsmooth");
        Assert.Equal(0.2f, Alpha(site[2]), 2);
        Wait(() => DataCore.GetCore().GetComponent<AlarmManager>().CurrentAlarms.Any(a => a.Name == "Unable To Find Route To Exit"), "evacuate");
        Wait(() => Facing(site[1]) < 1f, "tour");
        // The relationship tour keeps the camera's offset from the first asset at each related one.
        Wait(() => (Pivot.position - new Vector3(7, 0, -16)).magnitude < 0.05f, "relationship tour");
        Wait(() => !ControlSystem.isLocked, "end");
        Assert.Equal("Gauge", gauge.name);
    }

    [Fact]
    public void TourStepsFadeByTagPinPulseFilterAndCancel()
    {
        Harness.Load();
        var site = Site();
        var speed = new GameObject("Mixer").AddComponent<SharedVariable>();
        speed.Name = "Speed"; speed.Value = "0";
        Harness.Frames(2);
        ScriptSystem.RunScript("<script><fadetag tag='Pumps'/><pause time='1.2'/><unfadetag tag='Pumps'/><hideuntagged tag='Pumps' amount='0.3'/>"
            + "<pause time='1.2'/><unhideeverything/><pinproperty target='Mixer.Speed'/><pause time='0.5'/><unpinproperty target='Speed'/>"
            + "<alphapulse target='Feed Tank T-101' speed='1'/><pause time='0.5'/><showonlytagged tag='Pumps'/><pause time='1.2'/></script>");
        Wait(() => !site[1].GetComponent<Renderer>().enabled && Alpha(site[0]) == 1f, "fadetag");
        Wait(() => Alpha(site[0]) < 0.35f && Alpha(site[1]) == 1f, "hideuntagged");
        Wait(() => Screen().Contains("Mixer Speed - 0"), "pinned");
        Wait(() => !Screen().Contains("Mixer Speed - 0"), "unpinned");
        Wait(() => Alpha(site[0]) > 0.3f && Alpha(site[0]) < 0.7f, "pulse");
        Wait(() => !ControlSystem.isLocked, "end");
        Wait(() => !site[0].GetComponent<Renderer>().enabled && site[1].GetComponent<Renderer>().enabled, "filtered");
        Harness.Do("key Escape");
        Wait(() => site[0].GetComponent<Renderer>().enabled && Alpha(site[0]) == 1f, "unfiltered");

        // A cancel command escapes the running script itself.
        ScriptSystem.RunScript("<script><comment text='Bye'/><handletextcommand cmd='cancel'/><pause time='5'/></script>");
        Harness.Frames(3);
        Assert.False(ControlSystem.isLocked);
        Assert.DoesNotContain("Bye", Screen());
        // A script whose root has another name ends after its last step too.
        ScriptSystem.RunScript("<tour><comment text='Touring'/><pause time='0.5'/></tour>");
        Wait(() => Screen().Contains("Touring"), "tour comment");
        Wait(() => !Screen().Contains("Touring"), "tour end");
        // A resource script may begin with an XML declaration, and its leaveall option keeps what its steps set.
        var gauge = new GameObject("Gauge");
        var file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "leaveall-" + Guid.NewGuid().ToString("N"));
        System.IO.File.WriteAllText(file + ".xml", "<?xml version='1.0'?><script><option name='leaveall'/><setvalue target='Gauge' property='name' value='Gauge Set'/></script>");
        ScriptSystem.RunScript(file, "", null, null);
        Wait(() => gauge.name == "Gauge Set", "resource script");
        Harness.Do("key Escape");
        Harness.Frames(2);
        Assert.False(ControlSystem.isLocked);
        Assert.Equal("Gauge Set", gauge.name);
    }

    [Fact]
    public void DecorationsFaceTheCameraFadeWithDistanceTiltAndPointForwards()
    {
        Harness.Load("Training");
        Harness.Frames(2);
        Assert.Equal(Cam.position + Cam.forward, Harness.Find("Head/Torch").transform.position);
        var label = Harness.Find("Valve V-1/Label").transform;
        Assert.True(Vector3.Angle(label.forward, Cam.position - label.position) < 1f);

        // Exit signs (shown by the drill) face the walker, fade in as it nears them and vanish beyond their range.
        Press("Canvas/Fire Drill");
        var sign = Harness.Find("Sign Exit North").GetComponent<Renderer>();
        Func<float, float> at = z => { Camera.main.transform.parent.position = new Vector3(0, 0, z); Harness.Frames(1); return sign.material.GetColor("_LineColor").a; };
        var near = at(-5);
        Assert.Equal(1f - (Vector3.Distance(sign.transform.position, Cam.position) - 10f) / 30f, near, 2);
        Assert.True(Vector3.Angle(sign.transform.forward, Cam.position - sign.transform.position) < 1f);
        Assert.Equal(1f, at(25));
        at(-40);
        Assert.False(sign.enabled);

        // The camera panel tilts toward the mouse.
        Harness.Load();
        Harness.Do("mouse 1280 360");
        Harness.Frames(60);
        Assert.InRange(Mathf.DeltaAngle(0, Harness.Find("Canvas/Menu/Camera").transform.localEulerAngles.y), 4.5f, 5f);
    }
}
