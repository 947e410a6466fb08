/*
 * Runs the player's scenes against a local test server and checks what they build. Start launches
 * a server, points Scenes.Server at its "works" site, loads a scene and records every log message.
 * Open adds an optional callback that edits the server's site data, lets one frame pass, and then
 * sends the SetServerAndAsset message that starts a build. Most tests then wait for the builder to
 * stop loading and inspect objects under "Dynamic Object Base". Any site changes have to be made
 * before the build message is sent. Every test shares the static host field, and each one starts
 * its own server.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using UnityEngine;
using Xunit;

public class EnvironmentTests
{
    /// <summary>
    /// Address of the most recent test server. Start reassigns it, and so do the two tests that
    /// start a server directly, so each test gets its own.
    /// </summary>
    static string host;

    /// <summary>Builds the scene and starts a server; returns the log that fills as the player runs.</summary>
    static StringBuilder Start(string scene)
    {
        var log = new StringBuilder();
        host = Harness.StartServer();
        // Assigned before Harness.Load so the address is already set when the scene comes up.
        Scenes.Server = host + "/s/works";
        Harness.Load(scene);
        // Only the message text is kept, one line per message. Tests search it for ExternalCall
        // lines and behaviour errors.
        Application.logMessageReceived += (t, s, ty) => log.AppendLine(t);
        return log;
    }

    /// <summary>The main viewer (or scene) whose host page names the server and the asset to build around.</summary>
    static StringBuilder Open(string scene, string asset, Action<Server.Site> configure = null)
    {
        var log = Start(scene);
        // The site is edited before the first frame and before the build message, so the build
        // sees the changed assets, models and behaviours.
        if (configure != null) configure(Harness.Site.Data.FindSite("works"));
        // One frame lets the loaded scene start before the message reaches it.
        Harness.Frames(1);
        // The payload is the site URL and the asset id joined by '|', for example
        // "<host>/s/works|1".
        Harness.Do("send VEWebComms SetServerAndAsset " + host + "/s/works|" + asset);
        return log;
    }

    /// <summary>
    /// Looked up on every call rather than cached, because each test loads a fresh scene with its
    /// own builder.
    /// </summary>
    static OptimisedEnvBuild Builder { get { return Harness.Find("Builder").GetComponent<OptimisedEnvBuild>(); } }
    /// <summary>
    /// Nested names such as "Motor M-101/Fan" reach a child part. Tests assert null on the result
    /// when an asset should not have been built.
    /// </summary>
    static GameObject Built(string name) { return Harness.Find("Dynamic Object Base/" + name); }
    /// <summary>
    /// sharedMaterial reads the renderer's material without making a per-object copy.
    /// </summary>
    static Material Mat(GameObject go) { return go.GetComponent<Renderer>().sharedMaterial; }
    /// <summary>
    /// Vectors count as equal when they are less than 0.01 apart; the failure message shows both
    /// vectors.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual) { Assert.True((expected - actual).magnitude < 0.01f, expected + " != " + actual); }

    /// <summary>
    /// Parses the XML and appends its root element to the behaviour list of the asset with that
    /// numeric id. Malformed XML throws here, inside the configure callback, before any build
    /// starts.
    /// </summary>
    static void Behave(Server.Site site, int asset, string xml)
    {
        var d = new XmlDocument();
        d.LoadXml(xml);
        site.Find(asset).Behaviours.Add(d.DocumentElement);
    }

    [Fact]
    public void ViewerBuildsAroundTheAssetThePageNames()
    {
        var log = Open(null, "1");
        // The download progress text must appear first; only then is the end of loading awaited.
        Assert.True(Harness.Until(() => Player.ScreenView().Contains("Downloading Objects (")));
        Assert.True(Harness.Until(() => !Builder.IsLoading, 30));
        var tank = Built("Feed Tank T-101");
        // The tags, the diffuse texture and the trigger property can arrive after the object
        // exists, so the test waits for all three together.
        Assert.True(Harness.Until(() => tank.GetComponent<Tagged>() != null && Mat(tank).GetTexture("_Diffuse") != null
            && tank.GetComponents<SharedProperty>().Any(p => p.Name == "HighLevel_Trigger")));
        var pump = Built("Pump P-101");
        Near(new Vector3(-12, 0, 6), tank.transform.position);
        Assert.Equal(new Color(0.2f, 0.4f, 0.8f, 1), Mat(tank).GetColor("_Colour"));
        Assert.Contains("Storage", tank.GetComponent<Tagged>().Tags);
        Assert.Equal("{0:f1}%", tank.GetComponents<SharedVariable>().Single(p => p.Name == "Level").Format);
        Assert.Contains(pump.GetComponents<RelatedTo>(), r => r.Target == tank && r.Relationship == "Process Flow");
        // A path from the tank to the pump must hold at least two entries.
        Assert.True(DataCore.GetCore().GetComponent<RelationshipPathCollection>().GetPath(tank, pump, 1).Length >= 2);
        Assert.NotNull(Built("Hoist H-501").GetComponent<DynamicPath>());
        Assert.NotNull(Built("Valve V-201").GetComponent<IsolationPoint>());
        Assert.Contains("\"Tank Top\"", Player.ScreenView());
        // The progress text must be gone once the build is finished.
        Assert.DoesNotContain("Downloading", Player.ScreenView());
        Assert.Contains("ExternalCall: VEReady()", log.ToString());
    }

    [Fact]
    public void AssetBrowserRebuildsAroundTheChosenAsset()
    {
        Open(null, "1");
        Assert.True(Harness.Until(() => !Builder.IsLoading, 30));
        // Opens the asset browser from the canvas button, then waits for the valve's row to be
        // listed.
        Harness.Do("press \"Canvas/Browse Assets\"");
        Assert.True(Harness.Until(() => Row("Valve V-201") != null));
        // The press is sent straight to the row with null event data; it does not go through a
        // screen click.
        UnityEngine.EventSystems.ExecuteEvents.Press(Row("Valve V-201"), null);
        // Both conditions are needed: the builder may report it is not loading before the new
        // build has started. On failure the scene view is printed.
        Assert.True(Harness.Until(() => !Builder.IsLoading && Built("Pressure Transmitter PT-401") != null, 30), Player.SceneView(""));
        // Choosing the valve replaces the whole environment: the old focus is gone and the valve
        // now sits at the origin.
        Assert.Null(Built("Feed Tank T-101"));
        Near(Vector3.zero, Built("Valve V-201").transform.position);
        Near(new Vector3(2, 1, 1), Built("Pressure Transmitter PT-401").transform.position);
    }

    static GameObject Row(string name)
    {
        // Matches a UI Text by its exact string and returns the row that holds it. The result is
        // null when no such text exists yet, so Until can keep polling.
        var t = UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Text>().FirstOrDefault(x => x.text == name);
        return t == null ? null : t.transform.parent.gameObject;
    }

    [Fact]
    public void OlderBuilderLaysTheRelatedAssetsOutAroundTheFocus()
    {
        var log = Open("DynamicViewer", "3");
        // This scene uses the DynamicEnvBuild builder, not the OptimisedEnvBuild that the Builder
        // property expects.
        var b = Harness.Find("Builder").GetComponent<DynamicEnvBuild>();
        Assert.True(Harness.Until(() => !b.IsLoading, 30));
        Harness.Frames(2);
        // The focus sits at the origin and its related assets sit at x = −6 and x = +6.
        Near(Vector3.zero, Built("Pump P-101").transform.position);
        Near(new Vector3(-6, 0, 0), Built("Feed Tank T-101").transform.position);
        Near(new Vector3(6, 0, 0), Built("Valve V-201").transform.position);
        // The motor starts hidden under the starting layout.
        Assert.False(Built("Motor M-101").GetComponent<Renderer>().enabled);
        // Hidden with its parts: the fan (bound to the motor) is neither drawn nor clicked.
        Assert.False(Built("Motor M-101/Fan").GetComponent<Renderer>().enabled || Built("Motor M-101/Fan").GetComponent<Collider>().enabled);
        Assert.Contains("Centerpiece/Electrical Supply/Name \"Electrical Supply\"", Player.ScreenView());
        // A click on a pointer's label lays the assets out along its relationship; its pointer fades as the ring turns.
        // Zoomed out a little first: a press lifts the orbit camera to 2 above the ground, which from close by turns the label away.
        Harness.Do("scroll -5");
        // The label's world position is projected to screen coordinates. The mouse is moved there
        // before clicking, so the pointer hovers over the label first.
        var p = Camera.main.WorldToScreenPoint(Harness.Find("Centerpiece/Electrical Supply/Name").transform.position);
        Harness.Do("mouse " + p.x + " " + p.y);
        Harness.Do("click " + p.x + " " + p.y);
        // Waits for the clicked pointer's tint alpha to reach zero, which is the fade that goes
        // with the relayout.
        Assert.True(Harness.Until(() => Harness.Find("Centerpiece/Electrical Supply").GetComponent<Renderer>().material.GetColor("_TintColor").a <= 0));
        // After the relayout the motor is drawn and a Process Flow pointer exists.
        Assert.True(Built("Motor M-101").GetComponent<Renderer>().enabled && Harness.Find("Centerpiece/Process Flow/Name") != null);
        Assert.True(Built("Motor M-101/Fan").GetComponent<Renderer>().enabled && Built("Motor M-101/Fan").GetComponent<Collider>().enabled);
        // Nothing thrown during the click or the relayout may show up in the log.
        Assert.DoesNotContain("Exception", log.ToString());
    }

    [Fact]
    public void OlderBuilderFinishesWhenTheServerGoesAwayMidBuild()
    {
        Open("DynamicViewer", "3");
        var b = Harness.Find("Builder").GetComponent<DynamicEnvBuild>();
        // The server is stopped only once downloading has visibly begun, so it goes away partway
        // through the build.
        Assert.True(Harness.Until(() => Player.ScreenView().Contains("Downloading Objects (")));
        Harness.Site.Stop();
        // The builder must still leave its loading state within 20, even though its requests can
        // no longer be answered. On failure the screen view is printed.
        Assert.True(Harness.Until(() => !b.IsLoading, 20), Player.ScreenView());
    }

    /// <summary>The pump's motor (an OBJ group) and the motor's fan (an FBX part) both stand for Motor M-101.</summary>
    [Theory]
    [InlineData(null, "3", "Pump P-101/Motor")]
    [InlineData(null, "6", "Motor M-101/Fan")]
    [InlineData("DynamicViewer", "3", "Pump P-101/Motor")]
    [InlineData("DynamicViewer", "6", "Motor M-101/Fan")]
    public void AModelPartBoundToAnAssetShowsItsNameAndLiveValues(string scene, string asset, string part)
    {
        // A null scene loads the default scene, and the builder there is also fetched as a
        // DynamicEnvBuild.
        Open(scene, asset);
        var b = Harness.Find("Builder").GetComponent<DynamicEnvBuild>();
        Assert.True(Harness.Until(() => !b.IsLoading, 30));
        Harness.Frames(150);
        // Zoomed out a little first, as a press lifts the orbit camera to 2 above the ground.
        Harness.Do("scroll -5");
        // Aims at the centre of the part's collider bounds, which is the point the click ray has
        // to hit.
        var at = Camera.main.WorldToScreenPoint(Built(part).GetComponent<Collider>().bounds.center);
        // Invariant culture keeps '.' as the decimal separator whatever the machine's locale, so
        // the harness can read the coordinates.
        Harness.Do(string.Format(System.Globalization.CultureInfo.InvariantCulture, "mouse {0} {1}", at.x, at.y));
        Harness.Do(string.Format(System.Globalization.CultureInfo.InvariantCulture, "click {0} {1}", at.x, at.y));
        Harness.Frames(2);
        var panel = UnityEngine.Object.FindObjectOfType<NewUIMode>();
        // The panel identifies the clicked part itself, yet the name it reports is that of the
        // bound asset, Motor M-101.
        Assert.Same(Built(part), panel.Ident.gameObject);
        Assert.Equal("Motor M-101", panel.Ident.Name);
        // Changing the server's value for point "6:1:measurement" must reach the panel live, shown
        // with a °C unit.
        Harness.Site.Data.FindPoint("6:1:measurement").Rule = new Server.Rule { Values = new[] { "55.5" } };
        Assert.True(Harness.Until(() => Player.ScreenView().Contains("PointValue \"55.5°C\"")), Player.ScreenView());
    }

    /// <summary>An FBX model whose child comes first, or whose parent is too large to keep, still builds.</summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void AnFbxModelBuildsWithItsChildFirstOrItsParentTooLarge(bool large)
    {
        Open(null, "6", site =>
        {
            var model = Harness.Site.Data.FindModel(8);
            string text = model.Text;
            // Finds where the MotorBase block starts, where the Fan block starts, and where the
            // Connections section begins in the model text.
            int at = text.IndexOf("\tModel: \"Model::MotorBase\""), fan = text.IndexOf("\tModel: \"Model::Fan\""), end = text.IndexOf("}\nConnections");
            // When large, the first vertex of the list is replaced by 64001 zero vertices, which
            // is 192003 numbers. Otherwise the Fan block is moved ahead of the MotorBase block, so
            // the child comes before its parent.
            if (large) model.Text = text.Replace("Vertices: -0.5,-0.35,0,", "Vertices: " + string.Concat(Enumerable.Repeat("0,0,0,", 64001)));
            else model.Text = text.Substring(0, at) + text.Substring(fan, end - fan) + text.Substring(at, fan - at) + text.Substring(end);
        });
        Assert.True(Harness.Until(() => !Builder.IsLoading, 30));
        // In the large case only the asset object is required; otherwise MotorBase must appear as
        // its child.
        Assert.NotNull(Built(large ? "Motor M-101" : "Motor M-101/MotorBase"));
    }

    [Fact]
    public void ConfiguredBehavioursShowOnTheirAssets()
    {
        Open(null, "1", site =>
        {
            // Clears every asset's behaviours, so only the ones added below take effect.
            site.Assets.ForEach(a => a.Behaviours.Clear());
            Behave(site, 2, "<behaviour type='DynamicText' text='[Level]' label='Level: '/>");
            Behave(site, 2, "<behaviour type='ShowSequenceMarkers' Relationship='Process Flow' Asset='9' Frequency='2'/>");
            Behave(site, 3, "<behaviour type='DynamicSpin' speed='90' axis='0,1,0'/>");
            Behave(site, 4, "<behaviour type='DynamicTint' coloura='#FF0000' colourb='0,0,1,1'/>");
            Behave(site, 4, "<behaviour type='DynamicPivot' amount='30' axis='0,0,1' absolute='1'/>");
            Behave(site, 5, "<behaviour type='DynamicPivot' amount='30' axis='0,0,1' EnabledValue='[Open]'/>");
            // Gives asset 6 model 8, so the looping animation has the fan part to turn.
            site.Find(6).Model = 8;
            Behave(site, 6, "<behaviour type='DynamicAnimateLoop' speed='100' maxspeed='1'/>");
            Behave(site, 7, "<behaviour type='DynamicVibrate' amount='5' speed='50'/>");
            Behave(site, 7, "<behaviour type='DynamicStretch' axis='1,0,0' point1='0,0,0' point2='0,4,0'/>");
            Behave(site, 8, "<behaviour type='FollowAsset' Asset='7' Offset='0,3,0'/>");
            Behave(site, 9, "<behaviour type='DynamicVisibility'/>");
            Behave(site, 9, "<behaviour type='FollowARelationship' StartingAsset='9' Relationship='Process Flow'/>");
            Behave(site, 10, "<behaviour type='DynamicTrace' colour='1,0,0,1'/>");
            Behave(site, 10, "<behaviour type='DynamicLightup' colour='1,0.5,0,1'/>");
            Behave(site, 11, "<behaviour type='DynamicParent' asset='2' offset='2,0,0'/>");
        });
        Assert.True(Harness.Until(() => !Builder.IsLoading, 30));
        GameObject spinner = Built("Pump P-101"), fan = Built("Motor M-101").transform.Find("Fan").gameObject;
        float turned = spinner.transform.eulerAngles.y;
        Quaternion fanAt = fan.transform.localRotation;
        Harness.Frames(10);
        // DeltaAngle copes with wrapping past 360. At 90 degrees per second, 10 frames of 1/60 s
        // turn 15 degrees; the upper bound of 21 allows for slower frames.
        Assert.InRange(Mathf.DeltaAngle(turned, spinner.transform.eulerAngles.y), 15, 21);
        Assert.NotEqual(fanAt, fan.transform.localRotation);
        var screen = Player.ScreenView();
        // The label text is followed by the level, formatted with the variable's "{0:f1}%" format
        // seen in the first test.
        Assert.Matches("textmesh .*Feed Tank T-101/Decorative Text \"Level: [0-9.]+%\"", screen);
        Assert.Contains("Pump P-101/AssetPointer(Clone)/Number \"", screen);
        // The first tint colour, "#FF0000", gives pure red.
        Assert.Equal(new Color(1, 0, 0, 1), Mat(Built("Pump P-102")).GetColor("_Tint"));
        // 330 is −30 read back through Unity's 0–360 euler angles, while the gated pivot on the
        // valve reads +30.
        Near(new Vector3(0, 0, 330), Built("Pump P-102").transform.localEulerAngles);
        Near(new Vector3(0, 0, 30), Built("Valve V-201").transform.localEulerAngles);
        Assert.NotEqual(Quaternion.identity, Built("Heat Exchanger E-301").transform.localRotation);
        Assert.NotNull(Built("Heat Exchanger E-301").transform.Find("Front"));
        // FollowAsset keeps the transmitter 3 above the exchanger, matching the Offset '0,3,0'.
        Near(Built("Heat Exchanger E-301").transform.position + new Vector3(0, 3, 0), Built("Pressure Transmitter PT-401").transform.position);
        Assert.False(Built("Product Header").GetComponent<Renderer>().enabled);
        // The header is hidden by DynamicVisibility, yet it still carries a path of at least four
        // points laid along Process Flow.
        Assert.True(Built("Product Header").GetComponent<DynamicPath>().Points.Count >= 4);
        Assert.Contains(Built("Hoist H-501").GetComponents<ToggleEffects>(), t => t.Name == "Show Trails");
        Assert.Equal(new Color(1, 0.5f, 0, 1), Mat(Built("Hoist H-501")).color);
        // DynamicParent puts the spare pump at the tank's (−12, 0, 6) plus the offset (2, 0, 0),
        // which gives (−10, 0, 6).
        Near(new Vector3(-10, 0, 6), Built("Spare Pump P-103").transform.position);
    }

    [Fact]
    public void FloorPlanEditorBuildsTheSiteForThePage()
    {
        // The site data is edited directly after Start, because no Open call is made here; the
        // Editor's message below starts the build.
        var log = Start("FloorPlan");
        // An asset with no model, a model the server does not have, or a location that does not parse keeps its placeholder,
        // and the assets after it are built.
        Harness.Site.Data.FindSite("works").Find(4).Model = 0;
        Harness.Site.Data.FindSite("works").Find(5).Model = 99;
        // The x value of 1e300 gives a location that cannot be turned into a usable position.
        Harness.Site.Data.FindSite("works").Find(7).Pos = new[] { 7, 1e300, 0 };
        Harness.Frames(1);
        Harness.Do("send Editor SetServerName " + host + "/s/works");
        var b = Harness.Find("Floor Plan").GetComponent<FullEnvBuild>();
        Assert.True(Harness.Until(() => !b.IsLoading, 30));
        var floor = Harness.Find("Floor 1");
        Assert.NotNull(floor.GetComponent<MeshCollider>());
        // The same object is checked in local and world space, so the floor's own transform is
        // tested as well.
        Near(new Vector3(-12, 6, 0), floor.transform.Find("Feed Tank T-101").localPosition);
        Near(new Vector3(-22, 0, 4), floor.transform.Find("Feed Tank T-101").position);
        // The valve's model 99 is not on the server, so it keeps its placeholder, which has no
        // Identity.
        Assert.Null(floor.transform.Find("Valve V-201").GetComponent<Identity>());
        // The motor's fan is bound to the motor: its speed follows the server's data service.
        var speed = floor.transform.Find("Motor M-101/Fan").GetComponents<SharedVariable>().Single(v => v.Name == "Speed");
        Harness.Site.Data.FindPoint("6:5:measurement").Rule = new Server.Rule { Values = new[] { "1234" } };
        // Waits for the new server value to reach the fan's Speed variable; on failure its last
        // value is printed.
        Assert.True(Harness.Until(() => speed.Value == "1234", 20), speed.Value);
        // LoadedVE must already be logged when loading ends, while VEReady may come later and is
        // waited for.
        Assert.Contains("ExternalCall: LoadedVE()", log.ToString());
        Assert.True(Harness.Until(() => log.ToString().Contains("ExternalCall: VEReady()")));
        var panel = Harness.Find("Reference Grid/Panel");
        Assert.Equal(new Vector3(1000, 1, 1000), panel.transform.localScale);
        Near(new Vector3(0, 0, 180), panel.transform.localEulerAngles);
        var cam = Camera.main.transform;
        Harness.Do("send Editor ShowAssetID 3");
        var pump = floor.transform.Find("Pump P-101").GetComponent<Renderer>().bounds.center;
        // ShowAssetID must move the camera rig onto the pump's centre and turn the camera to face
        // it within one degree.
        Assert.True(Harness.Until(() => (cam.parent.position - pump).magnitude < 0.1f && Vector3.Angle(cam.forward, pump - cam.position) < 1, 10));
    }

    [Fact]
    public void PlacementToolPlacesScalesAndTurnsTheAssetInThreeClicks()
    {
        var log = Start("Placement");
        Harness.Frames(1);
        Assert.Contains("Fetching Assets...", Player.ScreenView());
        // No position or size on screen may read as infinity before the assets arrive.
        Assert.DoesNotContain("Infinity", Player.ScreenView());
        Assert.True(Harness.Until(() => Harness.Find("Environment/AssetInfo") != null));
        Harness.Do("mouse 640 360");
        // The first click, at screen centre, places the asset at (−10, 0, 10).
        Harness.Do("click 640 360");
        var asset = Harness.Find("Environment/AssetInfo").transform;
        Near(new Vector3(-10, 0, 10), asset.position);
        Harness.Do("mouse 660 360");
        // The second click, 20 pixels to the right, sets the scale to between 1.3 and 1.5.
        Harness.Do("click 660 360");
        Assert.InRange(asset.localScale.x, 1.3f, 1.5f);
        // The third click turns the asset and saves it; the save is confirmed by the log line.
        Harness.Do("click 640 380");
        Assert.True(Harness.Until(() => log.ToString().Contains("Saved Item Position")));
        var saved = Harness.Site.Data.FindSite("works").Find(1);
        // The stored position is zero to four decimals, even though the object sits at (−10, 0,
        // 10) in the scene.
        Assert.Equal(new[] { 0.0, 0, 0 }, saved.Pos.Select(v => Math.Round(v, 4)));
        Assert.Equal(asset.localScale.x, saved.Scale[0], 5);
    }

    [Fact]
    public void ModelViewerShowsTheModelSkinAndPaintThePageAsksFor()
    {
        var log = Start("ModelViewer");
        Harness.Frames(1);
        Harness.Do("send WebComms SetServerName " + host + "/s/works");
        Harness.Do("send WebComms ChangeModel 8");
        Assert.True(Harness.Until(() => Harness.Find("Model Base/MotorBase/Fan") != null));
        var parts = Harness.Find("Model Base/MotorBase").GetComponentsInChildren<Renderer>();
        var size = parts[0].bounds.size;
        // The largest dimension of the first part must equal 10 to two decimal places.
        Assert.Equal(10, Mathf.Max(size.x, size.y, size.z), 2);
        Assert.False(Harness.Find("Placeholder").activeSelf);
        Harness.Do("send WebComms ChangeSkin 3");
        Harness.Do("send WebComms ChangeColour #2222EE");
        Assert.True(Harness.Until(() => parts.All(r => r.sharedMaterial.GetTexture("_MainTex") != null && r.sharedMaterial.GetTexture("_Surfacing") != null)));
        // "#2222EE" becomes 34, 34 and 238 out of 255, with alpha 1.
        Assert.All(parts, r => Assert.Equal(new Color(34 / 255f, 34 / 255f, 238 / 255f, 1), r.sharedMaterial.GetColor("_Paint")));
        Harness.Do("send WebComms ChangeModel 7");
        Assert.True(Harness.Until(() => Harness.Find("Model Base/AssetInfo") != null));
        // Switching to model 7 removes the previous model's parts.
        Assert.Null(Harness.Find("Model Base/MotorBase"));
        Assert.Contains("ExternalCall: ModelLoaded()", log.ToString());
        // A model asked for before the last one arrived is not shown beside it.
        Harness.Do("send WebComms ChangeModel 8");
        // Model 7 is requested right after model 8, before 8 has had time to arrive.
        Harness.Do("send WebComms ChangeModel 7");
        Assert.True(Harness.Until(() => Harness.Find("Model Base/AssetInfo") != null));
        // Frames and real time both pass, so a late answer for model 8 would have arrived. Only
        // one child may remain.
        Harness.Frames(60); System.Threading.Thread.Sleep(500); Harness.Frames(60);
        Assert.Equal(1, Harness.Find("Model Base").transform.childCount);
    }

    [Fact]
    public void SiteGridShowsAndGivesEachAssetItsGridCoordinates()
    {
        Open(null, "1", site =>
        {
            Behave(site, 2, "<behaviour type='ShowGrid' cx='-20' cy='-15' xax='20' xay='-15' yax='-20' yay='15' lineevery='5' units=' m' xaxisname='East' yaxisname='North'/>");
            // Moves asset 8 to (3, 9, 6), whose grid coordinates are read back below.
            site.Find(8).Pos = new[] { 3.0, 9, 6 };
        });
        Assert.True(Harness.Until(() => !Builder.IsLoading, 30));
        Harness.Frames(1);
        var grid = Harness.Find("Camera Rig/Grid");
        Assert.True(grid.activeSelf);
        Assert.Equal(14, grid.layer);
        Assert.Equal(16 * 4, grid.GetComponent<MeshFilter>().sharedMesh.vertexCount);
        var at = DataCore.GetCore().GetComponent<IVirtualProperty>().GetVProperty(Built("Pressure Transmitter PT-401"), 8);
        // Each coordinate carries the axis name from the behaviour and the ' m' units.
        Assert.Equal(new[] { "East=23.0 m", "North=24.0 m" }, at.Select(p => p.Name + "=" + p.Value));
    }

    [Fact]
    public void HostPageSetsTheAssetThenShowsAnAssetAndItsRelationships()
    {
        var log = Start(null);
        Harness.Frames(1);
        // The main asset is set before the server name, and the build around asset 5 still
        // follows.
        Harness.Do("send VEWebComms SetMainAsset 5");
        Harness.Do("send VEWebComms SetServerName " + host + "/s/works");
        Assert.True(Harness.Until(() => log.ToString().Contains("ExternalCall: VEReady()"), 30));
        Assert.Equal(5, Builder.AroundAsset);
        // The feed tank is not built around asset 5, while the pump is.
        Assert.Null(Built("Feed Tank T-101"));
        var pump = Built("Pump P-101");
        var cam = Camera.main.transform;
        Harness.Do("send VEWebComms ShowAssetID 3");
        Assert.True(Harness.Until(() => Vector3.Distance(cam.parent.position, pump.GetComponent<Renderer>().bounds.center) < 0.1f, 10));
        Harness.Do("send VEWebComms ShowAssetRelationships 3");
        // ShowAssetRelationships sets the pump as the target of the relationship details, and the
        // related valve then appears on screen.
        Assert.Same(pump, DataCore.GetCore().GetComponent<RelationshipDetails>().Target);
        Assert.Contains("Valve V-201", Player.ScreenView());
    }

    [Fact]
    public void PlayerBuildsFromItsCommandLineAndRunsTheStartScript()
    {
        host = Harness.StartServer();
        // Runs the built player under mono with command-line options for the server, the asset and
        // a start script on the same server.
        var info = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Player.exe") + "\" --server " + host + "/s/works --asset 1 --script http://" + host + "/s/works/media/scripts/intro.xml")
        { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
        // A fresh temporary file holds the player's preferences, so no saved settings from another
        // run are used.
        info.EnvironmentVariables["PLAYERPREFS_FILE"] = Path.GetTempFileName();
        var output = new StringBuilder();
        using (var p = Process.Start(info))
        {
            // Output arrives on another thread, so reads and writes of the buffer share one lock.
            p.OutputDataReceived += (o, e) => { lock (output) output.AppendLine(e.Data); };
            p.BeginOutputReadLine();
            Func<string> text = () => { lock (output) return output.ToString(); };
            // Every 500 ms the loop asks for the screen until the script's "Feed tank" text shows
            // up or 40 seconds pass.
            for (var end = DateTime.Now.AddSeconds(40); DateTime.Now < end && !text().Contains("\"Feed tank\""); System.Threading.Thread.Sleep(500))
                p.StandardInput.WriteLine("screen");
            p.StandardInput.WriteLine("quit");
            // Asks the player to quit, then kills it if it has not exited after 10 seconds.
            if (!p.WaitForExit(10000)) p.Kill();
            Assert.Contains("Building Environment Around Asset 1", text());
            Assert.Contains("ExternalCall: VEReady()", text());
            Assert.Contains("\"Feed tank\"", text());
        }
    }

    [Fact]
    public void BehaviourSettingsGateTheirEffectAndBadOnesFailAlone()
    {
        var log = Open(null, "5", site =>
        {
            site.Assets.ForEach(a => a.Behaviours.Clear());
            // An unknown behaviour type and a FollowAsset aimed at missing asset 999 must each log
            // an error without stopping the rest.
            Behave(site, 5, "<behaviour type='NoSuchBehaviour'/>");
            Behave(site, 5, "<behaviour type='FollowAsset' Asset='999'/>");
            // The valve is open (1): hidden only when not open; tinted only when neither 0 nor 1.
            Behave(site, 5, "<behaviour type='DynamicVisibility' EnabledValue='[!Open]'/>");
            Behave(site, 5, "<behaviour type='DynamicTint' EnabledValue='[!Open|0|1]'/>");
            // The key is spelled "SPEED" in upper case and is still read, giving a speed of 45.
            Behave(site, 3, "<behaviour type='DynamicSpin' SPEED='45'/>");
        });
        Assert.True(Harness.Until(() => !Builder.IsLoading, 30));
        Harness.Frames(5);
        var valve = Built("Valve V-201");
        Assert.True(valve.GetComponent<Renderer>().enabled);
        // The tint is gated off because the valve's value is 1, so the shader stays
        // "Custom/Asset".
        Assert.Equal("Custom/Asset", Mat(valve).shader.name);
        Assert.Contains("Unknown Behaviour NoSuchBehaviour On Valve V-201", log.ToString());
        Assert.Contains("Behaviour FollowAsset On Valve V-201 Failed", log.ToString());
        Assert.Equal(45, Built("Pump P-101").GetComponent<scriptedspin>().speed);
    }

    [Fact]
    public void PlacementSavedByTheEditorComesBackOnTheNextBuild()
    {
        host = Harness.StartServer();
        // Saves a location for asset 7 through the server's setlocation API before the player
        // loads.
        using (var web = new System.Net.WebClient())
            web.UploadValues("http://" + host + "/s/works/api/setlocation", new System.Collections.Specialized.NameValueCollection
                { { "id", "7" }, { "position", "9, 10, 0.5" }, { "rotation", "0, 90, 0" }, { "scale", "2, 2, 2" }, { "offsets", "" } });
        // Loads the default scene, because no scene name is passed.
        Harness.Load();
        Harness.Frames(1);
        Harness.Do("send VEWebComms SetServerAndAsset " + host + "/s/works|7");
        Assert.True(Harness.Until(() => !Builder.IsLoading, 30));
        var exchanger = Built("Heat Exchanger E-301").transform;
        // Asset 7 is the focus. It is checked at (0, 0.5, 0), turned 90 degrees about y, and
        // scaled to 2.
        Near(new Vector3(0, 0.5f, 0), exchanger.position);
        Near(new Vector3(0, 90, 0), exchanger.eulerAngles);
        Near(new Vector3(2, 2, 2), exchanger.localScale);
        // The product header is built at (4, 0.5, −2).
        Near(new Vector3(4, 0.5f, -2), Built("Product Header").transform.position);
    }
}
