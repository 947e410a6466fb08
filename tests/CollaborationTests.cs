using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

public class CollaborationTests
{
    /// <summary>A second user of the collaboration server, speaking its line protocol.</summary>
    class Peer : IDisposable
    {
        readonly TcpClient c;
        readonly StreamWriter w;
        public readonly List<string> Lines = new List<string>();
        public Peer(int port, string name)
        {
            c = new TcpClient("127.0.0.1", port);
            w = new StreamWriter(c.GetStream()) { AutoFlush = true, NewLine = "\n" };
            var r = new StreamReader(c.GetStream());
            new System.Threading.Thread(() => { try { string l; while ((l = r.ReadLine()) != null) lock (Lines) Lines.Add(l); } catch (Exception) { } }) { IsBackground = true }.Start();
            Send("LGIN|" + name);
        }
        public void Send(string line) { w.WriteLine(line); }
        public bool Got(string line) { lock (Lines) return Lines.Contains(line); }
        public string Wait(string start) { string l = null; Harness.Until(() => { lock (Lines) l = Lines.LastOrDefault(x => x.StartsWith(start)); return l != null; }); return l; }
        public void Dispose() { c.Close(); }
    }

    static ARCCCollaboration Arcc { get { return DataCore.GetCore().GetComponent<ARCCCollaboration>(); } }
    static string Screen() { return Player.ScreenView(); }

    /// <summary>The scene with the collaboration server on a free port; a returning user is logged in at once.</summary>
    static int Start(string user = null, string scene = null)
    {
        int port = Collab.Program.Start(new[] { "--port", "0" });
        Harness.Load(scene);
        if (user != null) PlayerPrefs.SetString("ARCCUsername", user);
        Arcc.Port = port;
        Assert.True(Harness.Until(() => Arcc.Connected && (user == null || Arcc.UserID > 0)));
        Harness.Frames(1);
        return port;
    }

    /// <summary>Clicks the centre of the IMGUI control drawn last frame whose line starts with kind and holds the text.</summary>
    static void Click(string text, string kind = "Button")
    {
        var line = GUIFrame.Drawn.FirstOrDefault(l => l.StartsWith(kind + " ") && l.Contains(text));
        Assert.True(line != null, text + " not drawn:\n" + Screen());
        var r = line.Split(' ')[1].Split(',').Select(float.Parse).ToArray();
        Harness.Do("click " + (r[0] + r[2] / 2) + " " + (UnityEngine.Screen.height - r[1] - r[3] / 2));
        Harness.Frames(1);
    }

    static GameObject Asset(string name, int id, Vector3 pos)
    {
        var go = GameObject.CreatePrimitive(PrimitiveType.Cube);
        go.name = name;
        go.transform.position = pos;
        var i = go.AddComponent<Identity>();
        i.Name = name; i.ARDIID = id; i.Searchable = true;
        // Indexed for search, as the builder does after a build.
        SearchIndex.Refresh();
        return go;
    }

    [Fact]
    public void UsersLogInByNameCreateRoomsAndJoinThem()
    {
        int port = Start();
        Assert.Contains("style=ARCCButton", Screen());
        Click("style=ARCCButton");
        Click("", "TextField");
        Harness.Do("type alice");
        Harness.Do("key Return");
        Assert.True(Harness.Until(() => Arcc.Users.Any(u => u.Name == "alice")));
        Assert.Equal("alice", PlayerPrefs.GetString("ARCCUsername"));
        using (var bob = new Peer(port, "bob"))
        {
            bob.Send("RMCT|Night Shift");
            Assert.True(Harness.Until(() => Screen().Contains("\"Night Shift\"")));
            Click("Add Room");
            Click("", "TextField");
            Harness.Do("type Ops");
            Harness.Do("key Return");
            Assert.True(Harness.Until(() => Screen().Contains("\"In Room: Ops\"")));
            Assert.Contains("ROOM|2|Night Shift|Ops", bob.Wait("ROOM|2"));
            // Another user joining shows among the members.
            bob.Send("RMJO|Ops");
            Assert.True(Harness.Until(() => Screen().Contains("\"In Room: Ops\"") && Screen().Contains("Button 10,650,200,20 \"bob\"")), Screen());
        }
        Harness.Load(keepPrefs: true);
        Arcc.Port = port;
        Assert.True(Harness.Until(() => Arcc.Users.Any(u => u.Name == "alice")), "the saved name logs in again");
    }

    static void ClickOn(GameObject go)
    {
        var p = Camera.main.WorldToScreenPoint(go.transform.position);
        Harness.Do("click " + p.x + " " + p.y);
        Harness.Frames(1);
    }

    static GameObject Marker { get { return Harness.Find("SharedLocation"); } }

    /// <summary>Waits for the request prompt of the line the peer sends.</summary>
    static void Request(Peer from, string line, string prompt)
    {
        from.Send(line);
        Assert.True(Harness.Until(() => Screen().Contains(prompt)), Screen());
    }

    [Fact]
    public void SharesGoToTheChosenUserAndArriveAsRequestsToAcceptRejectOrAlwaysAccept()
    {
        int port = Start("alice");
        var pump = Asset("Pump P-101", 3, Vector3.zero);
        var valve = Asset("Valve V-201", 5, new Vector3(4, 0, 0));
        using (var bob = new Peer(port, "bob"))
        {
            Assert.True(Harness.Until(() => Arcc.Users.Count == 2));
            ClickOn(pump);
            Click("style=label");
            // The orbiting camera's place is no location to share.
            Assert.DoesNotContain("Share Your Location", Screen());
            Click("Share Your Selected Object");
            Assert.Contains("\"Share With...\"", Screen());
            Assert.DoesNotContain("\"alice\"", Screen());
            Click("\"bob\"");
            Assert.Equal("SHARE|alice|OBJSELECT|Pump P-101", bob.Wait("SHARE|"));

            Request(bob, "SHARE|alice|LOCATION|1,2,3", "\"bob Would Like To Share Their Location\"");
            Click("Reject");
            Assert.Null(Marker);
            Request(bob, "SHARE|alice|LOCATION|1,2,3", "\"bob Would Like To Share Their Location\"");
            Click("Accept");
            Assert.Equal(new Vector3(1, 2, 3), Marker.transform.position);
            Request(bob, "SHARE|alice|OBJSELECT|Valve V-201", "\"bob Would Like To Share Their Selected Object\"");
            Click("Always");
            Assert.Equal(valve, Camera.main.GetComponent<VEMouseUI>().GetSelection());
            // From now on bob's shares apply without asking.
            bob.Send("SHARE|alice|LOCATION|4,5,6");
            Assert.True(Harness.Until(() => Marker.transform.position == new Vector3(4, 5, 6)));
            Assert.DoesNotContain("Would Like", Screen());
        }
    }

    [Fact]
    public void RemoteScriptsRunPinsAreSharedAndRoomInvitationsReachThoseOutside()
    {
        int port = Start("alice");
        var pump = Asset("Pump P-101", 3, Vector3.zero);
        var speed = pump.AddComponent<SharedVariable>();
        speed.Name = "Speed"; speed.Value = "1450";
        using (var bob = new Peer(port, "bob"))
        {
            Assert.True(Harness.Until(() => Arcc.Users.Count == 2));
            Click("style=ARCCButton");
            Click("Add Room");
            Click("", "TextField");
            Harness.Do("type Ops");
            Harness.Do("key Return");
            Assert.True(Harness.Until(() => Screen().Contains("\"In Room: Ops\"")));
            Click("style=label");
            Click("Invite To Room");
            Assert.Equal("SHARE|alice|JOINROOM|Ops", bob.Wait("SHARE|alice|JOINROOM"));
            bob.Send("RMJO|Ops");

            bob.Send("SCRP|<pinproperty Target=\"Pump P-101.Speed\"/><comment text=\"Speed pinned\"/><pause time=\"5\"/>");
            Assert.True(Harness.Until(() => Screen().Contains("\"Speed pinned\"")), Screen());
            Assert.Equal(new[] { speed }, DataCore.GetCore().GetComponent<PinSet>().Pins);
            // In a room a share goes to the room.
            Click("style=label");
            Click("Share Pins");
            Assert.Equal("SHARE|alice|PINS|Pump P-101.Speed", bob.Wait("SHARE|alice|PINS"));

            bob.Send("RMCT|Night Shift");
            Request(bob, "SHARE|alice|JOINROOM|Night Shift", "\"bob Would Like To Share Their Join Their Room\"");
            Click("Accept");
            Assert.True(Harness.Until(() => Screen().Contains("\"In Room: Night Shift\"")), Screen());
        }
    }

    static string Card(string part) { return Screen().Split('\n').FirstOrDefault(l => l.StartsWith("textmesh Marker 11/") && l.Contains(part)); }

    [Fact]
    public void AMarkerSeenShowsItsAssetsCardWithLiveMeasurementsUntilEscape()
    {
        Harness.StartServer();
        Harness.Load("AR");
        Arcc.WebPortNumber = Harness.Site.WebPort;
        Harness.Frames(2);
        Harness.Do("send ARCamera Seen 11");
        Assert.Contains("\"Loading...\"", Card("MarkerLoading"));
        Assert.True(Harness.Until(() => Card("MarkerCard(Clone)/Name") != null), Screen());
        Assert.EndsWith("\"Feed Tank T-101\"", Card("MarkerCard(Clone)/Name"));
        Assert.EndsWith("\"T-101\"", Card("MarkerCard(Clone)/Tag"));
        Assert.EndsWith("/Measure/Name \"Level\"", Card("/Measure/Name"));
        Assert.Matches("/Measure/Value \"[0-9.]+%\"$", Card("/Measure/Value"));
        Assert.Contains("/Measure #2/Name \"Temperature\"", Screen());
        Assert.Equal("Feed Tank T-101", SearchUI.Scans.Last().Name);
        // Refreshed every ten seconds: a new card from a new reply.
        var card = Harness.Find("Marker 11/MarkerCard(Clone)");
        Harness.Frames(480);
        Assert.True(card != null);
        Assert.True(Harness.Until(() => card == null && Card("MarkerCard(Clone)/Name") != null));
        Harness.Do("key Escape");
        Harness.Frames(1);
        Assert.Equal(0, Harness.Find("Marker 11").transform.childCount);
        Assert.Null(Card(""));
    }

    [Fact]
    public void TheARCamerasScreenIsSharedAndBroadcastAndAnotherScreenIsWatched()
    {
        int port = Start("alice", "AR");
        using (var bob = new Peer(port, "bob"))
        {
            Assert.True(Harness.Until(() => Arcc.Users.Count == 2));
            Click("style=label");
            Assert.DoesNotContain("Share Your Location", Screen());
            Click("Share Your Screen");
            Click("\"bob\"");
            Assert.Equal("SHARE|alice|STARTCAST|alice", bob.Wait("SHARE|"));
            // Watched, the camera's place goes out (at most every half second) as the device moves it.
            bob.Send("SUB|alice");
            Assert.Equal("CAST|LOCATION|0,0,0", bob.Wait("CAST|LOCATION|"));
            Camera.main.transform.position = new Vector3(1, 2, 3);
            Assert.Equal("CAST|LOCATION|1,2,3", bob.Wait("CAST|LOCATION|1"));

            Request(bob, "SHARE|alice|STARTCAST|bob", "\"bob Would Like To Share Their Screen\"");
            Click("Accept");
            Assert.Equal("SUBC|1", bob.Wait("SUBC|"));
            Request(bob, "CAST|LOCATION|1,0,2", "\"! Would Like To Share Their Location\"");
            Click("Always");
            Assert.Equal(new Vector3(1, 0, 2), Marker.transform.position);
            bob.Send("CAST|LOCATION|2,0,2");
            Assert.True(Harness.Until(() => Marker.transform.position == new Vector3(2, 0, 2)));
        }
    }

    static int Sh(string script, out string output)
    {
        var p = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("sh", "-c \"" + script.Replace("\"", "\\\"") + "\"")
        { RedirectStandardOutput = true, UseShellExecute = false, WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory });
        output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        return p.ExitCode;
    }

    [Fact]
    public void WithNoAddressTheClientsFindTheirServersByBroadcastInsideAPrivateNetwork()
    {
        string output;
        // The broadcast only ever goes out inside a network namespace of its own (root with unshare; elsewhere nothing runs).
        if (Sh("unshare -n true", out output) != 0) return;
        string log = Path.GetTempFileName();
        Sh("unshare -n sh -c 'ip link set lo up && ip route add default dev lo src 127.0.0.1 && "
            + "{ mono Server.exe --web 18080 --data 18079 > /dev/null & S=$!; mono Collab.exe --port 0 --discovery 19250 --web 18080 --data 18079 > " + log + " & C=$!; "
            + "sleep 1; printf \"wait 4\\nsend ARCamera Seen 12\\nwait 2\\nscreen\\nquit\\n\" | timeout 60 mono Player.exe --scene ARDiscovery; kill $S $C; }'", out output);
        var collab = File.ReadAllText(log);
        Assert.Contains("Discovery request for SiteSight: ACK|", collab);
        Assert.Contains("Discovery request for ARDI: ACK|18079|18080", collab);
        Assert.Contains("Connected To Discovered Collaboration Server!", output);
        // The card comes from the web server the collaboration server announced.
        Assert.Contains("textmesh Marker 12/MarkerCard(Clone)/Name \"Pump P-101\"", output);
        Assert.DoesNotContain("Searching For Server", output);
    }

    static Server.Site Works { get { return Harness.Site.Data.FindSite("works"); } }
    static GameObject Built(string name) { return Harness.Find("Dynamic Object Base/" + name); }

    /// <summary>The main viewer connected (with the login) to a fresh server's works site, built (without the assets' saved views, whose list would lie under the editor's).</summary>
    static string Build(string login, bool views = true, string host = null)
    {
        host = host ?? Harness.StartServer();
        if (!views) foreach (var a in Works.Assets) a.Cameras.Clear();
        Harness.Load();
        Harness.Frames(1);
        Harness.Do("send Core Connect " + login + host + "/s/works");
        var builder = Harness.Find("Builder").GetComponent<OptimisedEnvBuild>();
        Assert.True(Harness.Until(() => Built("Pump P-102") != null && !builder.IsLoading, 30), Screen());
        Harness.Frames(5);
        return host;
    }

    static void Near(Vector3 expected, Vector3 actual) { Assert.True((expected - actual).magnitude < 0.05f, expected + " != " + actual); }
    static string Tip { get { var t = Harness.Find("Edit Panel/Tooltip"); return t.activeInHierarchy ? t.GetComponentInChildren<UnityEngine.UI.Text>().text : null; } }

    [Fact]
    public void BuildersMoveTurnAndResizeTheSelectedAssetWithTheKeypadAndSaveOrRevert()
    {
        Build("builder:builder@");
        var pump = Built("Pump P-101");
        ClickOn(pump);
        Harness.Do("key KeypadDivide");
        var panel = Harness.Find("Canvas/Edit Panel");
        Assert.True(panel.activeInHierarchy);
        Assert.Equal(new Color(1, 1, 0, 0.5f), Harness.Find("Edit Panel/Move").GetComponent<UnityEngine.UI.Button>().colors.normalColor);
        Assert.True(Harness.Find("Keypad Help").activeInHierarchy);
        var at = pump.transform.position;
        Harness.Do("hold Keypad6");
        Harness.Frames(49);
        Harness.Do("release Keypad6");
        Near(at + Vector3.right, pump.transform.position);
        Assert.Equal(pump.transform.position.x.ToString(), Harness.Find("Edit Panel/Position/X/Text").GetComponent<UnityEngine.UI.Text>().text);

        Assert.Equal("", Harness.Do("press \"Canvas/Edit Panel/Rotate\""));
        Assert.Equal("Turn the asset (Ctrl: 45 degree steps)", Tip);
        Harness.Do("hold LeftControl");
        Harness.Do("key Keypad4");
        Harness.Do("release LeftControl");
        Assert.Equal(315f, pump.transform.eulerAngles.y, 2);
        Harness.Do("press \"Canvas/Edit Panel/Scale\"");
        Assert.Equal("Resize the asset", Tip);
        Harness.Do("hold KeypadPlus");
        Harness.Frames(20);
        Harness.Do("release KeypadPlus");
        var size = pump.transform.localScale;
        Assert.True(size.x > 1 && size.x == size.y && size.y == size.z, size.ToString());

        Harness.Do("key KeypadEnter");
        var saved = Works.Find(3);
        Assert.True(Harness.Until(() => saved.Pos[0] != -5), "saved");
        Assert.Equal(new[] { -4.0, 8, 0 }, saved.Pos);
        Assert.Equal(Math.Round(size.x, 1), saved.Scale[0]);
        Assert.NotEqual(new[] { 0, 0, 0, 1.0 }, saved.Rot);
        // Changes after a save go back to it on Revert, which ends editing.
        Harness.Do("press \"Canvas/Edit Panel/Move\"");
        Harness.Do("hold Keypad8");
        Harness.Frames(20);
        Harness.Do("release Keypad8");
        Assert.True(pump.transform.position.z < 7.8f, pump.transform.position.ToString());
        Harness.Do("press \"Canvas/Edit Panel/Revert\"");
        Near(new Vector3(-4, 0, 8), pump.transform.position);
        Assert.False(panel.activeInHierarchy);
    }

    /// <summary>Searches in the side menu's search panel and presses the result showing name.</summary>
    static void SearchAndPick(string query, string name)
    {
        Harness.Do("press \"Canvas/Menu/Search Button\"");
        Harness.Do("press \"Canvas/Menu/Search/SearchField\"");
        Harness.Do("type " + query);
        UISearchButton row = null;
        Assert.True(Harness.Until(() => (row = Resources.FindObjectsOfTypeAll<UISearchButton>().FirstOrDefault(b => b.gameObject.activeInHierarchy
            && b.GetComponentsInChildren<UnityEngine.UI.Text>().Any(t => t.text == name))) != null), Screen());
        Assert.True(UnityEngine.EventSystems.ExecuteEvents.Press(row.gameObject, null));
        Harness.Frames(1);
    }

    [Fact]
    public void CopyTakesPlacementAndBehavioursFromAnotherAssetAndRelocateMovesTheAssetWhereClicked()
    {
        Build("builder:builder@");
        var pump = Built("Pump P-101");
        var spare = Built("Pump P-102");
        // Turned, and held still (its spin follows the live speed).
        foreach (var spin in spare.GetComponentsInChildren<scriptedspin>()) spin.enabled = false;
        spare.transform.rotation = Quaternion.Euler(0, 90, 0);
        ClickOn(pump);
        Harness.Do("key KeypadDivide");
        Harness.Do("press \"Canvas/Edit Panel/Copy\"");
        SearchAndPick("P-102", "Pump P-102");
        // Close on x (within 2.5% of the camera's distance) it lines up; far on z it stays.
        Assert.Equal(-5f, pump.transform.position.x, 2);
        Assert.Equal(8f, pump.transform.position.z, 2);
        Assert.Equal(90f, pump.transform.eulerAngles.y, 2);
        Assert.Equal(pump, Camera.main.GetComponent<VEMouseUI>().GetSelection());
        Assert.True(Harness.Until(() => Works.Find(3).Behaviours.Any(b => b.GetAttribute("type") == "DynamicSpin")));
        Assert.NotNull(Works.Find(3).Binding);

        Harness.Frames(150);
        Harness.Do("press \"Canvas/Edit Panel/Relocate\"");
        // A spot on the ground below the middle of the view (no collider there: the asset keeps its height).
        var ray = Camera.main.ScreenPointToRay(new Vector3(640, 200, 0));
        float enter;
        Assert.True(new Plane(Vector3.up, Vector3.zero).Raycast(ray, out enter));
        var spot = ray.GetPoint(enter);
        Harness.Do("mouse 640 200");
        Harness.Frames(2);
        Assert.Contains("\"Click where asset 3 should go - Escape cancels\"", Screen());
        Harness.Do("click 640 200");
        Assert.True(Harness.Until(() => Works.Find(3).Pos[0] != -5), Screen());
        Near(spot, pump.transform.position);
        Assert.Equal(0, Works.Find(3).Pos[2]);
        Assert.InRange(Works.Find(3).Pos[0] - spot.x, -0.051, 0.051);
        Assert.InRange(Works.Find(3).Pos[1] - spot.z, -0.051, 0.051);
    }

    static string[] Chain(int from, int to) { lock (Harness.Site.Data) return Works.Relations.Single(r => r.From == from && r.To == to).Chain.Select(l => l.Anchor + "@" + l.Pos).ToArray(); }

    [Fact]
    public void AConnectionIsDrawnBetweenRelatedAssetsSavedAndShownAfterARebuild()
    {
        var host = Build("builder:builder@", false);
        var tank = Built("Feed Tank T-101");
        ClickOn(tank);
        Harness.Do("key KeypadDivide");
        Harness.Do("press \"Canvas/Edit Panel/Link\"");
        Harness.Frames(1);
        Click("\"Pump P-102\"");
        // The others fade while the two are connected.
        Assert.True(Harness.Until(() => Math.Abs(Built("Valve V-201").GetComponent<Renderer>().sharedMaterial.color.a - 0.4f) < 0.01f));
        Click("\"Click\"");
        Click("\"Center\"");
        Harness.Frames(110);
        var valve = Camera.main.WorldToScreenPoint(Built("Valve V-201").transform.position + Vector3.up * 0.3f);
        Harness.Do("mouse " + valve.x + " " + valve.y);
        Harness.Do("click " + valve.x + " " + valve.y);
        Harness.Frames(2);
        Click("\"Auto-Complete\"");
        Assert.True(Harness.Until(() => Chain(2, 4).Length == 3));
        var chain = Chain(2, 4);
        Assert.Equal("2@0,0,0", chain[0]);
        Assert.Equal("4@0,0,0", chain[2]);
        var mid = OptimisedEnvBuild.StrToVector(chain[1].Substring(2));
        Assert.True((mid - Built("Valve V-201").transform.position).magnitude < 1.5f, chain[1]);
        Assert.Null(Harness.Find("Feed Tank T-101/Feed Tank T-101 Link"));

        // Cancelled, a path is neither saved nor left behind (this time it ends on the point the first one left).
        Harness.Do("press \"Canvas/Edit Panel/Link\"");
        Harness.Frames(1);
        Click("\"Pump P-102\"");
        Click("\"Click\"");
        Click("\"Feed Tank T-101 Link\"");
        Harness.Frames(110);
        Harness.Do("click " + valve.x + " " + valve.y);
        Harness.Frames(2);
        Click("\"Cancel\"");
        Harness.Frames(5);
        Assert.Equal(chain, Chain(2, 4));
        Assert.Null(Harness.Find("Feed Tank T-101/Feed Tank T-101 Link"));

        Build("", false, host);
        var path = DataCore.GetCore().GetComponent<RelationshipPathCollection>().GetPath(Built("Feed Tank T-101"), Built("Pump P-102"), 1);
        Assert.Equal(3, path.Length);
        Assert.True((path[1] - mid).magnitude < 0.01f, path[1] + " " + mid);
    }

    [Fact]
    public void OnlyBuildersEdit()
    {
        Build("viewer:viewer@");
        ClickOn(Built("Pump P-101"));
        Harness.Do("key KeypadDivide");
        Assert.False(Harness.Find("Canvas/Edit Panel").activeInHierarchy);
    }

    static UnityEngine.UI.Dropdown Drop(string name) { return Harness.Find("Canvas/" + name).GetComponent<UnityEngine.UI.Dropdown>(); }
    static string Shown(string name) { var d = Drop(name); return d.options[d.value].text; }

    [Fact]
    public void TheAppearanceEditorChangesModelSkinAndColourFromTheCatalogueAndSavesThem()
    {
        Build("builder:builder@");
        ClickOn(Built("Pump P-101"));
        Harness.Do("key KeypadDivide");
        Harness.Do("press \"Canvas/Edit Panel/Appearance\"");
        Assert.NotNull(Harness.Find("Appearance Editor"));
        // The asset's saved choice comes first, previewed.
        Assert.True(Harness.Until(() => Drop("Skin").options.Count > 0 && Harness.Find("Base/Container").transform.childCount == 1), Screen() + Player.SceneView("Base"));
        Assert.Equal(new[] { "Rotating", "Pump", "Centrifugal", "End Suction Pump", "Safety Yellow" }, new[] { "Category", "Type", "Style", "Model", "Skin" }.Select(Shown));
        var log = Screen() + Player.SceneView("Base");
        Assert.Equal("", Harness.Do("press Canvas/Category Valves"));
        Assert.True(Harness.Until(() => Drop("Type").options.Any(o => o.text == "Valve")), "step 1 " + Screen() + string.Join(",", Drop("Type").options.Select(o => o.text)));
        Harness.Do("press Canvas/Type Valve");
        Assert.True(Harness.Until(() => Drop("Style").options.Any(o => o.text == "Gate")), "step 2 " + Screen());
        Harness.Do("press Canvas/Style Gate");
        Assert.True(Harness.Until(() => Drop("Model").options.Any(o => o.text == "Gate Valve DN100")), "step 3 " + Screen());
        Assert.Equal("", Harness.Do("press Canvas/Model Gate Valve DN100"));
        Assert.True(Harness.Until(() => Drop("Skin").options.Any(o => o.text == "Painted Steel")), "step 4 " + Screen());
        Harness.Do("press Canvas/Skin Safety Yellow");
        var model = Harness.Find("Base/Container").transform.GetChild(0).GetComponent<Renderer>();
        Assert.True(Harness.Until(() => model.material.GetTexture("_MainTex") != null && model.material.GetTexture("_Surfacing") != null), "step 5");
        Harness.Do("press Canvas/ColourButton");
        Harness.Do("press \"Canvas/Colour Editor/Hex\"");
        Harness.Do("type 00FF00");
        Harness.Do("key Return");
        Assert.Equal(Color.green, model.material.GetColor("_Paint"));
        Assert.Equal(Color.green, Harness.Find("Canvas/ColourButton").GetComponent<UnityEngine.UI.Image>().color);
        // Saved, the viewer opens again with the asset in its new appearance.
        Harness.Do("press Canvas/Save");
        Assert.True(Harness.Until(() => Built("Pump P-101") != null), "step 6 " + Screen());
        var pump = Works.Find(3);
        Assert.Equal(new object[] { 3, 3, "00FF00" }, new object[] { pump.Model, pump.Skin, pump.Colour });
        Assert.True(Harness.Until(() => Built("Pump P-101").GetComponent<Renderer>().sharedMaterial.GetColor("_Colour") == Color.green), "step 7 " + Player.SceneView("Dynamic Object Base"));
    }

    static System.Text.StringBuilder Log()
    {
        var log = new System.Text.StringBuilder();
        Application.logMessageReceived += (t, st, ty) => log.AppendLine(t);
        return log;
    }

    [Fact]
    public void TheTweakPageShowsTheAssetsModelAndReportsWhereItIsClicked()
    {
        var host = Build("builder:builder@");
        ClickOn(Built("Pump P-101"));
        Harness.Do("key KeypadDivide");
        var log = Log();
        Harness.Do("press \"Canvas/Edit Panel/Animate\"");
        Assert.True(Harness.Until(() => log.ToString().Contains("ExternalCall: ModelLoaded()")), log.ToString());
        var model = Harness.Find("Base").transform.GetChild(0).GetComponent<Renderer>();
        Assert.Equal(new Color32(0xE8, 0xC0, 0x20, 255), (Color32)model.material.GetColor("_Paint"));
        Assert.NotNull(model.material.GetTexture("_MainTex"));
        Assert.True(model.bounds.size.x > 9.9f && model.bounds.size.x < 10.1f, model.bounds.ToString());
        var at = Camera.main.WorldToScreenPoint(model.bounds.center);
        Harness.Do("click " + at.x + " " + at.y);
        Assert.NotNull(Harness.Find("Clicked Point"));
        Assert.Contains("ExternalCall: PointClicked(3, ", log.ToString());
        // One side panel open at a time.
        Harness.Do("press Canvas/Panels/Model/Toggle");
        Assert.True(Harness.Find("Panels/Model/Content").activeSelf);
        Assert.Equal(240, ((RectTransform)Harness.Find("Panels/Model").transform).sizeDelta.y);
        Harness.Do("press Canvas/Panels/Points/Toggle");
        Assert.False(Harness.Find("Panels/Model/Content").activeSelf);
        Assert.True(Harness.Find("Panels/Points/Content").activeSelf);
        // The page asks for another asset.
        Harness.Do("send Tweak LoadAsset " + host + "/s/works|5|");
        Assert.True(Harness.Until(() => log.ToString().Contains("Loaded model 3 of asset 5")));
        Assert.Null(Harness.Find("Clicked Point"));
        Assert.Equal(1, Harness.Find("Base").transform.childCount);
    }
}
