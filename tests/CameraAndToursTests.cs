using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CameraAndToursTests
{
    // A site asset as the environment builder leaves it: named, with an Identity, a renderer and a collider.
    static GameObject Asset(string name, int id, Vector3 pos)
    {
        var go = GameObject.CreatePrimitive(PrimitiveType.Cube);
        go.name = name;
        go.transform.position = pos;
        var i = go.AddComponent<Identity>();
        i.Name = name; i.ARDIID = id; i.Searchable = true;
        return go;
    }

    static Transform Pivot { get { return Harness.Find("Camera Pivot").transform; } }
    static Transform Cam { get { return Camera.main.transform; } }
    static string Screen() { return Player.ScreenView(); }
    static string Text(string path) { return Harness.Find(path).GetComponent<Text>().text; }

    /// <summary>Clicks the centre of the IMGUI button drawn last frame whose line holds the text.</summary>
    static void ClickDrawn(string part, int index = 0)
    {
        var line = GUIFrame.Drawn.Where(l => l.StartsWith("Button") && l.Contains(part)).ElementAt(index);
        var r = line.Split(' ')[1].Split(',').Select(float.Parse).ToArray();
        Harness.Do("click " + (r[0] + r[2] / 2) + " " + (UnityEngine.Screen.height - r[1] - r[3] / 2));
    }

    static ARDIServer Server { get { return Harness.Find("Core").GetComponent<ARDIServer>(); } }

    static string Connect(string login = "")
    {
        var server = Harness.StartServer();
        Harness.Frames(1);
        Harness.Do("send Core Connect " + login + server + "/s/works");
        Assert.True(Harness.Until(() => Server.Connected, 20));
        return server;
    }

    /// <summary>Presses a saved-camera row (its choose or delete button) by the camera's name.</summary>
    static void PressCamera(string name, bool delete = false)
    {
        var row = Resources.FindObjectsOfTypeAll<PerspectiveCamera>().First(p => p.gameObject.activeInHierarchy && p.Detail.Name == name && p.name.Contains(delete ? "Delete" : "Choose"));
        Assert.True(UnityEngine.EventSystems.ExecuteEvents.Press(row.gameObject, null));
        Harness.Frames(1);
    }

    static string[] CameraRows()
    {
        return Resources.FindObjectsOfTypeAll<PerspectiveCamera>().Where(p => p.gameObject.activeInHierarchy && p.name.Contains("Choose")).Select(p => p.transform.GetChild(0).GetComponent<Text>().text).ToArray();
    }

    /// <summary>Presses the active button whose label (a Text child) reads label.</summary>
    static void PressLabel(string label)
    {
        var b = Resources.FindObjectsOfTypeAll<Button>().First(x => x.gameObject.activeInHierarchy && x.GetComponentsInChildren<Text>().Any(t => t.text == label));
        Assert.True(UnityEngine.EventSystems.ExecuteEvents.Press(b.gameObject, null));
        Harness.Frames(1);
    }

    /// <summary>Clicks (left button) where the object shows on screen.</summary>
    static void ClickOn(GameObject go)
    {
        var p = Camera.main.WorldToScreenPoint(go.transform.position);
        Harness.Do("click " + p.x + " " + p.y);
        Harness.Frames(1);
    }

    static GameObject Floor()
    {
        var f = GameObject.CreatePrimitive(PrimitiveType.Cube);
        f.name = "Floor";
        f.layer = 8;
        f.transform.position = new Vector3(0, -0.1f, 0);
        f.transform.localScale = new Vector3(100, 0.2f, 100);
        return f;
    }

    /// <summary>Raises an alarm on the asset (as live values do) and picks it in the alarm bar's list.</summary>
    static void PickAlarm(GameObject origin, string name)
    {
        if (!DataCore.GetCore().GetComponent<AlarmManager>().CurrentAlarms.Any(a => a.Name == name))
            AlarmManager.Alarm(new AlarmDetail { Name = name, Origin = origin, State = AlarmDetail.AlarmState.Alarm });
        Harness.Frames(1);
        ClickDrawn("style=Alarms");
        Harness.Frames(60);
        ClickDrawn("\"" + name + "\"");
    }

    [Fact]
    public void OrbitZoomDragAndFlightAndTheRememberedMovementMode()
    {
        Harness.Load();
        Harness.Frames(2);
        Harness.Do("scroll 1");
        Assert.Equal(-18f, Cam.localPosition.z, 2);

        // A drag in open space orbits; one that starts on the alarm bar (blocked out) does not.
        Harness.Do("mouse 600 300");
        Harness.Do("hold Mouse0");
        Harness.Do("mouse 700 300");
        Harness.Do("release Mouse0");
        Assert.Equal(20f, Pivot.eulerAngles.y, 1);
        Harness.Do("mouse 600 710");
        Harness.Do("hold Mouse0");
        Harness.Do("mouse 700 710");
        Harness.Do("release Mouse0");
        Assert.Equal(20f, Pivot.eulerAngles.y, 1);

        // W flies: the pivot moves onto the camera and then along the view; the reticle shows.
        var before = Cam.position;
        Harness.Do("hold W");
        Harness.Frames(10);
        Harness.Do("release W");
        Assert.Equal(Vector3.zero, Cam.localPosition);
        Assert.True(Vector3.Dot(Cam.position - before, Cam.forward) > 1f);
        Assert.Equal(0.45f, Harness.Find("Flight Reticle").GetComponent<Image>().color.a, 2);

        // The mode button cycles Flight, Slow Flight, Orbit; the choice is kept per server and read back.
        var server = Connect();
        Harness.Do("press \"Canvas/Menu/Camera Button\"");
        Assert.Equal("Flight", Text("Canvas/Menu/Camera/Movement Mode/Text"));
        Harness.Do("press \"Canvas/Menu/Camera/Movement Mode\"");
        Harness.Do("press \"Canvas/Menu/Camera/Movement Mode\"");
        Assert.Equal("Orbit", Text("Canvas/Menu/Camera/Movement Mode/Text"));
        Assert.Equal(0, PlayerPrefs.GetInt(server.Replace(".", "") + "/s/worksMovementMode", -1));
    }

    [Fact]
    public void SavedViewpointsAreListedSavedSwitchedToAndDeletedWithTheServer()
    {
        Harness.Load();
        var server = Connect("viewer:viewer@");
        Assert.True(Harness.Until(() => Server.UserPersistent != ""));
        Harness.Do("press \"Canvas/Menu/Camera Button\"");
        Assert.Equal(new[] { "Overview", "Pumps" }, CameraRows());

        // Save: the name comes from the text popup; the list grows and the server keeps it for the user.
        Pivot.position = new Vector3(3, 4, 5);
        Harness.Do("press \"Canvas/Menu/Camera/Cameras/Save\"");
        Assert.Contains("\"Choose A Name\"", Screen());
        Harness.Do("type Tank View");
        Harness.Do("press \"Popup Text/Panel/Commit\"");
        Assert.Equal(new[] { "Overview", "Pumps", "Tank View" }, CameraRows());
        Assert.Equal(3, PlayerPrefs.GetInt(server.Replace(".", "") + "/s/worksCamCount"));
        Assert.True(Harness.Until(() => Harness.Site.Data.Sites[0].Cameras["viewer"].Any(c => c.Name == "Tank View" && c.Position == "3,4,5")));

        // Switch: the rig eases over two seconds to the saved pose and distance.
        PressCamera("Overview");
        Harness.Frames(110);
        Assert.Equal(new Vector3(0, 18, -28), Pivot.position);
        Assert.Equal(32f, Pivot.eulerAngles.x, 1);
        Assert.Equal(-30f, Cam.localPosition.z, 1);

        // Delete asks first; only a confirmed delete removes the row and the server copy.
        PressCamera("Tank View", true);
        Assert.Contains("'Tank View' camera?", Screen());
        Harness.Do("press \"Popup Confirm/Panel/Commit\"");
        Assert.Equal(new[] { "Overview", "Pumps" }, CameraRows());
        Assert.True(Harness.Until(() => !Harness.Site.Data.Sites[0].Cameras["viewer"].Any(c => c.Name == "Tank View")));
    }

    [Fact]
    public void FollowingAnAssetAndPresetViewAngles()
    {
        Harness.Load();
        var pump = Asset("Pump P-101", 3, new Vector3(4, 1, 0));
        Harness.Frames(2);
        Harness.Do("press \"Canvas/Menu/Camera Button\"");
        ClickOn(pump);
        Assert.Same(pump, Camera.main.GetComponent<VEMouseUI>().GetSelection());

        // LOCK follows the selected asset: the halo shows and the rig moves with it.
        Harness.Do("press Canvas/Menu/Camera/Views/Lock");
        Assert.Equal("Following Asset", Text("Canvas/Menu/Camera/Views/Lock/Text"));
        Assert.True(Harness.Find("Locked Halo").activeSelf);
        var at = Pivot.position;
        pump.transform.position += new Vector3(0, 0, 3);
        Harness.Frames(1);
        Assert.Equal(at + new Vector3(0, 0, 3), Pivot.position);

        // A direction from the popup frames the selection from that side.
        Harness.Do("press \"Canvas/Menu/Camera/Views/Point At Selected\"");
        Assert.Contains("\"Choose A Direction\"", Screen());
        PressLabel("Above / Top");
        Harness.Frames(110);
        Assert.Equal(pump.transform.position.x, Cam.position.x, 1);
        Assert.True(Cam.position.y > pump.transform.position.y + 1);
        Assert.Equal(90f, Cam.eulerAngles.x, 1);
        Assert.True(Harness.Find("Locked Halo").activeSelf);

        // Target and angle on one button run the step as an inline script, which takes the camera and ends the follow.
        Pivot.rotation = Quaternion.Euler(10, 30, 0);
        Harness.Do("press \"Canvas/Menu/Camera/Views/Top View\"");
        Harness.Frames(110);
        Assert.Equal(90f, Cam.eulerAngles.x, 1);
        Assert.False(Harness.Find("Locked Halo").activeSelf);
    }

    [Fact]
    public void AnAlarmFliesIntoFirstPersonWhereTheUserWalksAndEscapeReturns()
    {
        Harness.Load();
        Floor();
        var pump = Asset("Pump P-101", 3, new Vector3(4, 1, 0));
        Harness.Frames(2);
        var orbitCam = Camera.main;
        PickAlarm(pump, "High Level");
        Harness.Frames(120);
        var player = Harness.Find("Player");
        Assert.True(player.activeInHierarchy);
        Assert.Equal("Head", Camera.main.name);
        Assert.IsType<CameraAndMovement>(ControlSystem.GetActiveControlMethod());

        // Walking: the player lands on the floor and moves ahead; the head bobs and the steps sound.
        var start = player.transform.position;
        Harness.Do("hold W");
        Harness.Frames(100);
        Harness.Do("release W");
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
        Floor();
        var pump = Asset("Pump P-101", 3, new Vector3(4, 1, 0));
        Harness.Frames(2);
        PickAlarm(pump, "High Level");
        Harness.Frames(120);
        var player = Harness.Find("Player").transform;
        System.Func<float> away = () => new Vector2(player.position.x - 4, player.position.z).magnitude;

        // Line: a route to the ground by the asset, ringed at its end, gone once the walker arrives.
        Harness.Do("hold S"); Harness.Frames(100); Harness.Do("release S");
        PickAlarm(pump, "High Level");
        ClickDrawn("style=ChoiceButton", 0);
        var route = Harness.Find("Navigation/Route");
        Assert.Equal("Route", route.GetComponent<LineRenderer>().sharedMaterial.name);
        Assert.NotNull(Harness.Find("Navigation/Route/Terminator"));
        Harness.Do("hold W");
        Assert.True(Harness.Until(() => route == null), "arrival");
        Harness.Do("release W");
        Assert.True(away() < 2.6f, "near");

        // Walk: the viewer is carried along the route, with control locked, to stop short of the asset.
        Harness.Do("hold S"); Harness.Frames(100); Harness.Do("release S");
        PickAlarm(pump, "High Level");
        ClickDrawn("style=ChoiceButton", 1);
        Assert.True(ControlSystem.isLocked, "locked");
        Assert.True(Harness.Until(() => !ControlSystem.isLocked), "walked");
        Assert.InRange(away(), 1.5f, 2.5f);

        // Teleport: at once beside the asset, looking at it.
        Harness.Do("hold S"); Harness.Frames(100); Harness.Do("release S");
        PickAlarm(pump, "High Level");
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

        // A click on the valve runs its action: the player is walked to it and turned, then the clip plays.
        ClickOn(valve);
        Assert.True(ControlSystem.InControl);
        var player = Harness.Find("Player");
        var sound = player.GetComponent<AudioSource>();
        Assert.True(Harness.Until(() => player.GetComponent<Animation>().IsPlaying("Operate")));
        Assert.Equal(3f, player.transform.position.x, 1);
        Assert.Equal(90f, player.transform.eulerAngles.y, 0);
        Assert.True(Harness.Until(() => sound.isPlaying && sound.clip.name == "Valve Squeak"));

        // At the end of the clip the valve is open: the objective is met, the checklist goes, control returns.
        Assert.True(Harness.Until(() => !ControlSystem.InControl));
        Assert.Equal("1", valve.GetComponent<SharedVariable>().Value);
        Assert.DoesNotContain("Open Valve V-1", Screen());
        Assert.Equal("Standard", valve.GetComponent<Renderer>().material.shader.name);
    }

    [Fact]
    public void TheFireDrillGuidesToTheNearestExitWithSirenAndSignsUntilArrival()
    {
        Harness.Load("Training");
        Harness.Frames(2);
        Harness.Do("press \"Canvas/Fire Drill\"");
        Harness.Frames(1);
        var route = Harness.Find("Navigation/Route");
        var points = route.GetComponent<LineRenderer>().points;
        Assert.Equal(new Vector3(-20, 0.2f, -25), points[points.Length - 1]);
        Assert.True(Harness.Find("Exit Signs").activeSelf);
        var siren = Camera.main.GetComponents<AudioSource>().First(a => a.clip != null && a.clip.name == "Evacuation Siren");
        Assert.True(siren.isPlaying && siren.loop);

        // Signs face the walker and fade in as it nears them.
        var sign = Harness.Find("Sign Exit South").transform;
        Harness.Frames(1);
        Assert.True(Vector3.Angle(sign.forward, Cam.position - sign.position) < 1f);

        Camera.main.transform.parent.position = new Vector3(-19, 0, -24);
        Harness.Frames(3);
        Assert.True(route == null);
        Assert.False(Harness.Find("Exit Signs").activeSelf);
        Assert.False(siren.isPlaying);
    }
}
