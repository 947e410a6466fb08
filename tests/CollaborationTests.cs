/*
 * End-to-end tests that drive the Unity player through Harness commands and check what it draws.
 * They cover the collaboration line protocol, with a second user simulated over raw TCP by Peer;
 * sharing, rooms and screen casting; AR marker cards and discovery by broadcast; the builder's
 * keypad editing, copying, relocating and linking; the appearance and tweak pages; local model
 * preview; and the alarm ticker. Start or Build has to run before the other helpers, because it
 * loads the scene and points ARCCCollaboration or the builder at a fresh server. Click finds IMGUI
 * controls in GUIFrame.Drawn, the text record of last frame's drawing, and turns their rectangles
 * into input coordinates. Harness.Until polls a condition while frames run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CollaborationTests
{
    /// <summary>A second user of the collaboration server, speaking its line protocol.</summary>
    class Peer : IDisposable
    {
        /// <summary>
        /// The socket to the collaboration server; Dispose closes it, which also ends the reader
        /// thread's ReadLine.
        /// </summary>
        readonly TcpClient c;
        /// <summary>
        /// Writer for outgoing protocol lines; Send writes each string as one line.
        /// </summary>
        readonly StreamWriter w;
        /// <summary>
        /// Every line received so far, in arrival order, filled by the reader thread and read by
        /// Wait; both sides lock the list itself.
        /// </summary>
        readonly List<string> lines = new List<string>();
        public Peer(int port, string name)
        {
            c = new TcpClient("127.0.0.1", port);
            // AutoFlush sends each Send at once without an explicit Flush, and NewLine "\n" ends
            // every line with a single LF on any platform.
            w = new StreamWriter(c.GetStream()) { AutoFlush = true, NewLine = "\n" };
            var r = new StreamReader(c.GetStream());
            // Reads until the stream ends; the exception raised when Dispose closes the socket is
            // swallowed so the thread just stops, and IsBackground keeps a blocked reader from
            // holding the process open.
            new System.Threading.Thread(() => { try { string l; while ((l = r.ReadLine()) != null) lock (lines) lines.Add(l); } catch (Exception) { } }) { IsBackground = true }.Start();
            // Logging in is the first line the peer sends, so every later Send comes from a known
            // user.
            Send("LGIN|" + name);
        }
        public void Send(string line) { w.WriteLine(line); }
        /// <summary>The last line received that starts so, waiting for one.</summary>
        public string Wait(string start) { string l = null; Harness.Until(() => { lock (lines) l = lines.LastOrDefault(x => x.StartsWith(start)); return l != null; }); return l; }
        public void Dispose() { c.Close(); }
    }

    /// <summary>
    /// Looked up on every use rather than cached, so after a Harness.Load it reaches the component
    /// of the newly loaded core.
    /// </summary>
    static ARCCCollaboration Arcc { get { return DataCore.GetCore().GetComponent<ARCCCollaboration>(); } }
    static string Screen() { return Player.ScreenView(); }
    static bool Shows(string part) { return Screen().Contains(part); }
    /// <summary>
    /// Runs the harness commands one after another, ignoring what each returns.
    /// </summary>
    static void Do(params string[] lines) { foreach (var l in lines) Harness.Do(l); }
    /// <summary>
    /// The harness returns an empty string for a press that worked, so anything else fails the test
    /// with that text.
    /// </summary>
    static void Press(string path) { Assert.Equal("", Harness.Do("press \"" + path + "\"")); }
    /// <summary>
    /// Waits frames - 1 frames between the hold and the release commands; Hold("Keypad6", 50) lets
    /// 49 frames pass in between.
    /// </summary>
    static void Hold(string key, int frames) { Harness.Do("hold " + key); Harness.Frames(frames - 1); Harness.Do("release " + key); }

    /// <summary>The scene with the collaboration server on a free port; a returning user is logged in at once.</summary>
    static int Start(string user = null, string scene = null)
    {
        // Port 0 lets the server take any free port, and the port it actually bound is what Start
        // returns, so tests can run side by side.
        int port = Collab.Program.Start(new[] { "--port", "0" });
        Harness.Load(scene);
        // The saved name is written before the port is set, so the first connection already logs
        // in as a returning user instead of showing the login prompt.
        if (user != null) PlayerPrefs.SetString("ARCCUsername", user);
        // Setting the port after the scene loads is what points this scene's client at the server
        // just started.
        Arcc.Port = port;
        // With a user, being connected is not enough: a positive UserID shows the login has been
        // answered.
        Assert.True(Harness.Until(() => Arcc.Connected && (user == null || Arcc.UserID > 0)));
        // One more frame so GUIFrame.Drawn holds a frame drawn after the login.
        Harness.Frames(1);
        return port;
    }

    /// <summary>Clicks the centre of the IMGUI control drawn last frame whose line starts with kind and holds the text.</summary>
    static void Click(string text, string kind = "Button")
    {
        // An empty text matches any control of that kind, so Click("", "TextField") takes the
        // first text field drawn.
        var line = GUIFrame.Drawn.FirstOrDefault(l => l.StartsWith(kind + " ") && l.Contains(text));
        Assert.True(line != null, text + " not drawn:\n" + Screen());
        // The second space-separated field is the control's rectangle as x,y,width,height, parsed
        // with the current culture's float rules.
        var r = line.Split(' ')[1].Split(',').Select(float.Parse).ToArray();
        // IMGUI measures y from the top and input from the bottom, so y is flipped around the
        // rectangle's centre: a rectangle 100,20,80,30 on a 600-pixel screen is clicked at 140,
        // 565.
        Harness.Do("click " + (r[0] + r[2] / 2) + " " + (UnityEngine.Screen.height - r[1] - r[3] / 2));
        // One frame for the click to be handled and the next state to be drawn.
        Harness.Frames(1);
    }

    static void ClickOn(GameObject go)
    {
        // Clicks the screen point of the object's pivot, which must be in view for the click to
        // reach it.
        var p = Camera.main.WorldToScreenPoint(go.transform.position);
        Harness.Do("click " + p.x + " " + p.y);
        Harness.Frames(1);
    }

    static GameObject Asset(string name, int id, Vector3 pos)
    {
        var go = Harness.Asset(name, id, pos);
        // Indexed for search, as the builder does after a build.
        SearchIndex.Refresh();
        return go;
    }

    static void AddRoom(string name)
    {
        // Opens the room dialog, focuses its first text field, and enters the name; the dialog is
        // done once the client reports being in that room.
        Click("Add Room");
        Click("", "TextField");
        Do("type " + name, "key Return");
        Assert.True(Harness.Until(() => Shows("\"In Room: " + name + "\"")));
    }

    [Fact]
    public void UsersLogInByNameCreateRoomsAndJoinThem()
    {
        // No user is given, so the client starts at the login prompt.
        int port = Start();
        Click("style=ARCCButton");
        Click("", "TextField");
        Do("type alice", "key Return");
        Assert.True(Harness.Until(() => Arcc.Users.Any(u => u.Name == "alice")));
        // The name typed at the prompt is saved under the same key Start uses for returning users.
        Assert.Equal("alice", PlayerPrefs.GetString("ARCCUsername"));
        using (var bob = new Peer(port, "bob"))
        {
            // A room created by another user appears in this client's list.
            bob.Send("RMCT|Night Shift");
            Assert.True(Harness.Until(() => Shows("\"Night Shift\"")));
            AddRoom("Ops");
            // The room list bob receives carries the count and then every room name, here bob's
            // room before the one created through the dialog.
            Assert.Equal("ROOM|2|Night Shift|Ops", bob.Wait("ROOM|2"));
            // Another user joining shows among the members.
            bob.Send("RMJO|Ops");
            // Drawn compares the whole quoted text, so only a button labelled exactly bob counts.
            Assert.True(Harness.Until(() => Drawn("Button", "bob")), Screen());
        }
        // Reloaded with the saved preferences kept, the new scene's client must be pointed at the
        // same server again before it can log in by the saved name.
        Harness.Load(keepPrefs: true);
        Arcc.Port = port;
        Assert.True(Harness.Until(() => Arcc.Users.Any(u => u.Name == "alice")), "the saved name logs in again");
    }

    [Fact]
    public void TheViewerJoinsTheCollaborationServerThatItsAssetServerNames()
    {
        var host = Harness.StartServer();
        // The collaboration server takes the port the asset site is configured with, which is how
        // the viewer can find it from the asset server alone.
        int port = Collab.Program.Start(new[] { "--port", Harness.Site.CollabPort.ToString() });
        Harness.Load();
        Harness.Frames(1);
        // Named by host name (--server localhost:PORT), the asset server names the collaboration host the same way.
        Harness.Do("send Core Connect " + host.Replace("127.0.0.1", "localhost") + "/s/works");
        // Connection, port and host name are all checked, with a longer wait of 20.
        Assert.True(Harness.Until(() => Arcc.Connected && Arcc.Port == port && Arcc.Address == "localhost", 20));
    }

    /// <summary>
    /// Null while no shared location has been accepted, which is how the tests see a rejection.
    /// </summary>
    static GameObject Marker { get { return Harness.Find("SharedLocation"); } }

    /// <summary>Waits for the request prompt of the line the peer sends.</summary>
    static void Request(Peer from, string line, string prompt)
    {
        // The peer's line arrives as a prompt that must be on screen before the test answers it.
        from.Send(line);
        Assert.True(Harness.Until(() => Shows("\"" + prompt + "\"")), Screen());
    }

    [Fact]
    public void SharesGoToTheChosenUserAndArriveAsRequestsToAcceptRejectOrAlwaysAccept()
    {
        // Logged in as alice at once, so the share menu can list users.
        int port = Start("alice");
        // Asset ids 3 and 5 are the ones the selection shares below name by asset name.
        var pump = Asset("Pump P-101", 3, Vector3.zero);
        var valve = Asset("Valve V-201", 5, new Vector3(4, 0, 0));
        using (var bob = new Peer(port, "bob"))
        {
            // Both alice and bob must be known before the share list can offer bob.
            Assert.True(Harness.Until(() => Arcc.Users.Count == 2));
            ClickOn(pump);
            Click("style=label");
            // The orbiting camera's place is no location to share.
            Assert.False(Shows("Share Your Location"));
            Click("Share Your Selected Object");
            // The share list names other users only, never the user sharing.
            Assert.True(Shows("\"Share With...\"") && !Shows("\"alice\""));
            Click("\"bob\"");
            // bob receives the share with alice in the second field and the selected asset's name
            // as payload.
            Assert.Equal("SHARE|alice|OBJSELECT|Pump P-101", bob.Wait("SHARE|"));

            Request(bob, "SHARE|alice|LOCATION|1,2,3", "bob Would Like To Share Their Location");
            Click("Reject");
            // A rejected location never places the marker.
            Assert.Null(Marker);
            Request(bob, "SHARE|alice|LOCATION|1,2,3", "bob Would Like To Share Their Location");
            Click("Accept");
            Assert.Equal(new Vector3(1, 2, 3), Marker.transform.position);
            Request(bob, "SHARE|alice|OBJSELECT|Valve V-201", "bob Would Like To Share Their Selected Object");
            // Always applies this share at once, selecting the named asset, and marks bob for the
            // rule checked below.
            Click("Always");
            Assert.Equal(valve, Camera.main.GetComponent<VEMouseUI>().GetSelection());
            // From now on bob's shares apply without asking.
            bob.Send("SHARE|alice|LOCATION|4,5,6");
            Assert.True(Harness.Until(() => Marker.transform.position == new Vector3(4, 5, 6)));
            Assert.False(Shows("Would Like"));
        }
    }

    [Fact]
    public void RemoteScriptsRunPinsAreSharedAndRoomInvitationsReachThoseOutside()
    {
        int port = Start("alice");
        // A shared variable on the pump gives the remote script something to pin, named
        // Asset.Variable in the script.
        var speed = Asset("Pump P-101", 3, Vector3.zero).AddComponent<SharedVariable>();
        speed.Name = "Speed"; speed.Value = "1450";
        using (var bob = new Peer(port, "bob"))
        {
            Assert.True(Harness.Until(() => Arcc.Users.Count == 2));
            // Opens the collaboration panel, where rooms are added.
            Click("style=ARCCButton");
            AddRoom("Ops");
            Click("style=label");
            // bob is outside the room when invited, so the invitation reaches a user who is not a
            // member.
            Click("Invite To Room");
            Assert.Equal("SHARE|alice|JOINROOM|Ops", bob.Wait("SHARE|alice|JOINROOM"));
            bob.Send("RMJO|Ops");

            // A remote script runs here as soon as it arrives: it pins the variable and shows a
            // comment text that the test then waits for.
            bob.Send("SCRP|<pinproperty Target=\"Pump P-101.Speed\"/><comment text=\"Speed pinned\"/><pause time=\"5\"/>");
            Assert.True(Harness.Until(() => Shows("\"Speed pinned\"")), Screen());
            // The pin set holds exactly the pinned variable and nothing else.
            Assert.Equal(new[] { speed }, DataCore.GetCore().GetComponent<PinSet>().Pins);
            // In a room a share goes to the room.
            Click("style=label");
            Click("Share Pins");
            // bob receives the pins share because he is a member of the room, not because he was
            // picked from a list.
            Assert.Equal("SHARE|alice|PINS|Pump P-101.Speed", bob.Wait("SHARE|alice|PINS"));

            bob.Send("RMCT|Night Shift");
            // Accepting bob's invitation moves alice from Ops into bob's new room.
            Request(bob, "SHARE|alice|JOINROOM|Night Shift", "bob Would Like To Share Their Join Their Room");
            Click("Accept");
            Assert.True(Harness.Until(() => Shows("\"In Room: Night Shift\"")), Screen());
        }
    }

    /// <summary>
    /// The first screen line for a text mesh under marker 11 whose path or text holds the part;
    /// null when none is drawn.
    /// </summary>
    static string Card(string part) { return Screen().Split('\n').FirstOrDefault(l => l.StartsWith("textmesh Marker 11/") && l.Contains(part)); }

    [Fact]
    public void AMarkerSeenShowsItsAssetsCardWithLiveMeasurementsUntilEscape()
    {
        // The AR scene loads its cards from this asset server.
        Scenes.Server = Harness.StartServer();
        Harness.Load("AR");
        Harness.Frames(2);
        // Simulates the AR camera seeing marker 11; a loading text shows until the reply builds
        // the card.
        Harness.Do("send ARCamera Seen 11");
        Assert.EndsWith("\"Loading...\"", Card("MarkerLoading"));
        Assert.True(Harness.Until(() => Card("MarkerCard(Clone)/Name") != null), Screen());
        Assert.EndsWith("\"Feed Tank T-101\"", Card("MarkerCard(Clone)/Name"));
        Assert.EndsWith("\"T-101\"", Card("MarkerCard(Clone)/Tag"));
        Assert.EndsWith("/Measure/Name \"Level\"", Card("/Measure/Name"));
        Assert.Matches("/Measure/Value \"[0-9.]+%\"$", Card("/Measure/Value"));
        Assert.True(Shows("/Measure #2/Name \"Temperature\""));
        // A seen marker is also recorded as the latest scan in the search UI.
        Assert.Equal("Feed Tank T-101", SearchUI.Scans.Last().Name);
        // Refreshed every ten seconds: a new card from a new reply.
        var card = Harness.Find("Marker 11/MarkerCard(Clone)");
        // After 480 frames the first card is still there, and the refresh that replaces it is
        // waited for next.
        Harness.Frames(480);
        Assert.True(card != null);
        Assert.True(Harness.Until(() => card == null && Card("MarkerCard(Clone)/Name") != null));
        // A refresh that fails keeps the card, and the one after it replaces the card again.
        int failed = 0;
        // Counts the log lines of failed loads; the handler stays attached for the rest of the
        // run.
        Application.logMessageReceived += (m, st, ty) => { if (m.Contains("Marker Details Not Loaded")) failed++; };
        var level = Harness.Site.Data.FindPoint("2:2:measurement");
        var rule = level.Rule;
        // Clearing the Level point's rule makes the next refresh fail, as the failure count then
        // shows; the rule is put back right after.
        level.Rule = null;
        card = Harness.Find("Marker 11/MarkerCard(Clone)");
        Assert.True(Harness.Until(() => failed > 0, 30));
        level.Rule = rule;
        // The card from before the failure is still there, and only a later successful refresh
        // destroys it.
        Assert.True(card != null);
        Assert.True(Harness.Until(() => card == null && Card("MarkerCard(Clone)/Name") != null, 30));
        Do("key Escape");
        // Escape leaves the marker with no card or loading children.
        Assert.Equal(0, Harness.Find("Marker 11").transform.childCount);
    }

    [Fact]
    public void TheARCamerasScreenIsSharedAndBroadcastAndAnotherScreenIsWatched()
    {
        // The AR scene logged in as alice; here the camera is the device's, so a screen can be
        // cast.
        int port = Start("alice", "AR");
        using (var bob = new Peer(port, "bob"))
        {
            Assert.True(Harness.Until(() => Arcc.Users.Count == 2));
            Click("style=label");
            // Not offered here either, though the camera in this scene is the device's.
            Assert.False(Shows("Share Your Location"));
            Click("Share Your Screen");
            Click("\"bob\"");
            // A screen share names the user whose screen is cast.
            Assert.Equal("SHARE|alice|STARTCAST|alice", bob.Wait("SHARE|"));
            // Watched, the camera's place goes out (at most every half second) as the device moves it.
            bob.Send("SUB|alice");
            Assert.Equal("CAST|LOCATION|0,0,0", bob.Wait("CAST|LOCATION|"));
            Camera.main.transform.position = new Vector3(1, 2, 3);
            // Waiting for a line starting CAST|LOCATION|1 skips the older 0,0,0 line, which would
            // otherwise match first.
            Assert.Equal("CAST|LOCATION|1,2,3", bob.Wait("CAST|LOCATION|1"));

            Request(bob, "SHARE|alice|STARTCAST|bob", "bob Would Like To Share Their Screen");
            Click("Accept");
            // Accepting bob's cast subscribes alice to it, which bob sees as a SUBC line.
            Assert.Equal("SUBC|1", bob.Wait("SUBC|"));
            Request(bob, "CAST|LOCATION|1,0,2", "! Would Like To Share Their Location");
            // Always lets the following locations of the cast move the marker without asking.
            Click("Always");
            Assert.Equal(new Vector3(1, 0, 2), Marker.transform.position);
            bob.Send("CAST|LOCATION|2,0,2");
            Assert.True(Harness.Until(() => Marker.transform.position == new Vector3(2, 0, 2)));
        }
    }

    static int Sh(string script, out string output)
    {
        // The script goes inside a double-quoted sh -c argument, so its own double quotes are
        // escaped; running in the test binaries' folder lets relative names such as Server.exe
        // resolve.
        var p = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("sh", "-c \"" + script.Replace("\"", "\\\"") + "\"")
        { RedirectStandardOutput = true, UseShellExecute = false, WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory });
        // Standard output is read to its end before waiting, since a child blocked on a full pipe
        // would otherwise never exit.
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
        // Collab.exe writes its log into this temporary file, which is read after the namespace's
        // commands finish and then deleted.
        string log = Path.GetTempFileName();
        Sh("unshare -n sh -c 'ip link set lo up && ip route add default dev lo src 127.0.0.1 && "
            + "{ mono Server.exe --web 18080 --data 18079 > /dev/null & S=$!; mono Collab.exe --port 0 --discovery 19250 --web 18080 --data 18079 > " + log + " & C=$!; "
            + "sleep 1; printf \"wait 4\\nsend ARCamera Seen 12\\nwait 2\\nscreen\\nquit\\n\" | timeout 60 mono Player.exe --scene ARDiscovery; kill $S $C; }'", out output);
        var collab = File.ReadAllText(log);
        File.Delete(log);
        Assert.Contains("Discovery request for SiteSight: ACK|", collab);
        // The reply to the ARDI request carries the data port and then the web port the
        // collaboration server was given.
        Assert.Contains("Discovery request for ARDI: ACK|18079|18080", collab);
        Assert.Contains("Connected To Discovered Collaboration Server!", output);
        // The card comes from the web server the collaboration server announced.
        Assert.Contains("textmesh Marker 12/MarkerCard(Clone)/Name \"Pump P-101\"", output);
        // Finding the server by broadcast must not leave the player showing its search message.
        Assert.DoesNotContain("Searching For Server", output);
    }

    static Server.Site Works { get { return Harness.Site.Data.FindSite("works"); } }
    static GameObject Built(string name) { return Harness.Find("Dynamic Object Base/" + name); }
    /// <summary>
    /// Positions within 0.05 units count as equal, with both vectors in the failure message.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual) { Assert.True((expected - actual).magnitude < 0.05f, expected + " != " + actual); }

    /// <summary>
    /// The main viewer connected (with the login) to the works site of a fresh server or of host, built; optionally
    /// without the assets' saved views, whose list lies under the connection editor's.
    /// </summary>
    static string Build(string login, bool views = true, string host = null)
    {
        // With no host a fresh asset server is started; passing one back rebuilds against the same
        // data.
        host = host ?? Harness.StartServer();
        // Cameras are cleared in the site data before the viewer loads, so the built scene never
        // receives them.
        if (!views) foreach (var a in Works.Assets) a.Cameras.Clear();
        Harness.Load();
        Harness.Frames(1);
        // The login goes before the host as user:password@; an empty login puts nothing there.
        Harness.Do("send Core Connect " + login + host + "/s/works");
        var builder = Harness.Find("Builder").GetComponent<OptimisedEnvBuild>();
        // Built once the last-listed asset exists and the builder has stopped loading, waiting up
        // to 30.
        Assert.True(Harness.Until(() => Built("Pump P-102") != null && !builder.IsLoading, 30), Screen());
        // A few extra frames so later clicks see the scene drawn and placed.
        Harness.Frames(5);
        return host;
    }

    /// <summary>Selects the asset with a click and starts editing it.</summary>
    static GameObject Edit(string asset)
    {
        var go = Built(asset);
        ClickOn(go);
        // Keypad divide starts editing the selected asset, for builders only as OnlyBuildersEdit
        // shows.
        Do("key KeypadDivide");
        return go;
    }

    /// <summary>
    /// Null while the tooltip is hidden, so a check against text also proves the tip shows.
    /// </summary>
    static string Tip { get { var t = Harness.Find("Edit Panel/Tooltip"); return t.activeInHierarchy ? t.GetComponentInChildren<Text>().text : null; } }

    [Fact]
    public void BuildersMoveTurnAndResizeTheSelectedAssetWithTheKeypadAndSaveOrRevert()
    {
        Build("builder:builder@");
        var pump = Edit("Pump P-101");
        var panel = Harness.Find("Canvas/Edit Panel");
        Assert.True(panel.activeInHierarchy && Harness.Find("Keypad Help").activeInHierarchy);
        // The Move mode's button is tinted half-transparent yellow, marking it as the active mode
        // after Edit.
        Assert.Equal(new Color(1, 1, 0, 0.5f), Harness.Find("Edit Panel/Move").GetComponent<Button>().colors.normalColor);
        Hold("Keypad6", 50);
        Near(new Vector3(-4, 0, 8), pump.transform.position);
        // The X field shows the position's x with float.ToString, the same text the assertion
        // builds.
        Assert.Equal(pump.transform.position.x.ToString(), Harness.Find("Edit Panel/Position/X/Text").GetComponent<Text>().text);

        Press("Canvas/Edit Panel/Rotate");
        Assert.Equal("Turn the asset (Ctrl: 45 degree steps)", Tip);
        Do("hold LeftControl", "key Keypad4", "release LeftControl");
        // One Ctrl step turns by 45 degrees; eulerAngles reports 0 to 360, so the expected angle
        // is 315.
        Assert.Equal(315f, pump.transform.eulerAngles.y, 2);
        Press("Canvas/Edit Panel/Scale");
        Assert.Equal("Resize the asset", Tip);
        Hold("KeypadPlus", 20);
        var size = pump.transform.localScale;
        // Resizing scales all three axes equally, and holding plus makes the asset larger.
        Assert.True(size.x > 1 && size.x == size.y && size.y == size.z, size.ToString());

        Do("key KeypadEnter");
        var saved = Works.Find(3);
        // The saved x starts at -5, so a change there shows the save has reached the site data.
        Assert.True(Harness.Until(() => saved.Pos[0] != -5));
        // Saved positions put world x first, world z second and height third: the pump at (-4, 0,
        // 8) is saved as -4, 8, 0.
        Assert.Equal(new[] { -4.0, 8, 0 }, saved.Pos.Select(v => Math.Round(v, 4)));
        Assert.Equal(size.x, saved.Scale[0], 5);
        // Rotations are saved as four numbers, and after the turn they differ from 0, 0, 0, 1.
        Assert.NotEqual(new[] { 0, 0, 0, 1.0 }, saved.Rot);
        // Changes after a save go back to it on Revert, which ends editing.
        Press("Canvas/Edit Panel/Move");
        Hold("Keypad8", 20);
        // Keypad 8 moves along z, here away from the saved 8.
        Assert.True(pump.transform.position.z < 7.8f);
        Press("Canvas/Edit Panel/Revert");
        Near(new Vector3(-4, 0, 8), pump.transform.position);
        // Revert also closes the edit panel.
        Assert.False(panel.activeInHierarchy);

        // The hoist moves by its path's offset; picking the pump puts that offset back and moves the pump instead.
        var path = Built("Hoist H-501").GetComponent<DynamicPath>();
        var offset = path.Offset;
        Edit("Hoist H-501");
        Hold("Keypad6", 20);
        Assert.NotEqual(offset, path.Offset);
        SearchAndPick("P-101", "Pump P-101");
        Assert.Equal(offset, path.Offset);
        Hold("Keypad6", 20);
        // Now the pump moves instead, past the -4 it was left at.
        Assert.True(pump.transform.position.x > -3.9f, pump.transform.position.ToString());
    }

    [Fact]
    public void OnlyBuildersEdit()
    {
        Build("viewer:viewer@");
        Edit("Pump P-101");
        Assert.False(Harness.Find("Canvas/Edit Panel").activeInHierarchy);
    }

    /// <summary>Searches in the side menu's search panel and presses the result showing name.</summary>
    static void SearchAndPick(string query, string name)
    {
        Press("Canvas/Menu/Search Button");
        Press("Canvas/Menu/Search/SearchField");
        Do("type " + query);
        UISearchButton row = null;
        // FindObjectsOfTypeAll also returns inactive objects, so only rows active in the hierarchy
        // and showing exactly the name are taken.
        Assert.True(Harness.Until(() => (row = Resources.FindObjectsOfTypeAll<UISearchButton>().FirstOrDefault(b => b.gameObject.activeInHierarchy
            && b.GetComponentsInChildren<Text>().Any(t => t.text == name))) != null), Screen());
        // The press event is sent straight to the row's object rather than by a mouse click.
        Assert.True(UnityEngine.EventSystems.ExecuteEvents.Press(row.gameObject, null));
        Harness.Frames(1);
    }

    [Fact]
    public void CopyTakesPlacementAndBehavioursFromAnotherAssetAndRelocateMovesTheAssetWhereClicked()
    {
        Build("builder:builder@");
        var pump = Built("Pump P-101");
        // The pump's new placement, set directly, is what Copy should take over.
        pump.transform.position = new Vector3(-4.8f, 0, 8);
        pump.transform.rotation = Quaternion.Euler(0, 90, 0);
        var motor = Edit("Motor M-101");
        // Copy waits for another asset to be picked, here through the search panel.
        Press("Canvas/Edit Panel/Copy");
        SearchAndPick("P-101", "Pump P-101");
        // Close on x (within 2.5% of the camera's distance) it lines up; far on z it stays.
        Near(new Vector3(-4.8f, 0, 11), motor.transform.position);
        // The copied rotation is the pump's 90 degrees about y.
        Assert.Equal(90f, motor.transform.eulerAngles.y, 2);
        // The motor stays selected after copying, though the pump was picked.
        Assert.Equal(motor, Camera.main.GetComponent<VEMouseUI>().GetSelection());
        // Behaviours copied from the pump are saved on the motor, asset 6.
        Assert.True(Harness.Until(() => Works.Find(6).Behaviours.Any(b => b.GetAttribute("type") == "DynamicTint")));

        Harness.Frames(150);
        Press("Canvas/Edit Panel/Relocate");
        // Moving the mouse first lets the relocate prompt be drawn before the click.
        Do("mouse 640 150");
        Harness.Frames(2);
        Assert.True(Shows("\"Click where asset 6 should go - Escape cancels\""));
        Do("click 640 150");
        // The spot on the ground under the click (taken after it: the click lifts the orbit camera 2 units above the ground).
        var ray = Camera.main.ScreenPointToRay(new Vector3(640, 150, 0));
        float enter;
        // Casts the click's ray onto the ground plane at height 0 to find the expected spot.
        Assert.True(new Plane(Vector3.up, Vector3.zero).Raycast(ray, out enter));
        var spot = ray.GetPoint(enter);
        Assert.True(Harness.Until(() => Works.Find(6).Pos[0] != -5), Screen());
        Near(spot, motor.transform.position);
        var pos = Works.Find(6).Pos;
        // The saved x and z match the spot within 0.051 and the saved height stays 0.
        Assert.True(Math.Abs(pos[0] - spot.x) < 0.051 && Math.Abs(pos[1] - spot.z) < 0.051 && pos[2] == 0, string.Join(",", pos));
    }

    /// <summary>
    /// Single requires exactly one saved relation from one asset to the other; each link reads as
    /// anchor@position, read under a lock on the site data.
    /// </summary>
    static string[] Chain(int from, int to) { lock (Harness.Site.Data) return Works.Relations.Single(r => r.From == from && r.To == to).Chain.Select(l => l.Anchor + "@" + l.Pos).ToArray(); }

    [Fact]
    public void AConnectionIsDrawnBetweenRelatedAssetsSavedAndShownAfterARebuild()
    {
        // Built without saved views, so the views list does not cover the connection editor's.
        var host = Build("builder:builder@", false);
        Edit("Feed Tank T-101");
        Press("Canvas/Edit Panel/Link");
        Harness.Frames(1);
        Click("\"Pump P-102\"");
        // The others fade while the two are connected.
        Assert.True(Harness.Until(() => Math.Abs(Built("Valve V-201").GetComponent<Renderer>().sharedMaterial.color.a - 0.4f) < 0.01f));
        // Switches the editor to picking points by click.
        Click("\"Click\"");
        // The pump's motor (a part of its model) is a point to end on.
        Click("\"Motor\"");
        Harness.Frames(110);
        // A point 0.3 units above the valve, on screen, becomes the path's middle point.
        var valve = Camera.main.WorldToScreenPoint(Built("Valve V-201").transform.position + Vector3.up * 0.3f);
        Do("mouse " + valve.x + " " + valve.y, "click " + valve.x + " " + valve.y);
        Harness.Frames(2);
        // Saved the same way where the decimal separator is a comma (clicked at whole pixels, which read the same there).
        var r = GUIFrame.Drawn.First(l => l.StartsWith("Button ") && l.Contains("\"Auto-Complete\"")).Split(' ')[1].Split(',').Select(float.Parse).ToArray();
        var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
        // Under de-DE the decimal separator is a comma; the culture is put back in finally even if
        // the wait fails.
        System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        try
        {
            // Whole pixels are clicked so the command reads the same under a comma culture.
            Harness.Do("click " + (int)(r[0] + 10) + " " + (int)(UnityEngine.Screen.height - r[1] - 10));
            // A saved chain has three links: start, middle and end.
            Assert.True(Harness.Until(() => Chain(2, 4).Length == 3));
        }
        finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
        var chain = Chain(2, 4);
        // Both ends sit at their assets' origins, the tank being asset 2 and the pump asset 4.
        Assert.Equal("2@0,0,0", chain[0]);
        Assert.Equal("4@0,0,0", chain[2]);
        // Substring(2) drops the anchor and @, which covers single-digit anchors such as this one.
        var mid = OptimisedEnvBuild.StrToVector(chain[1].Substring(2));
        Assert.True((mid - Built("Valve V-201").transform.position).magnitude < 1.5f, chain[1]);
        // No drawing of the path is left on the tank after saving.
        Assert.Null(Harness.Find("Feed Tank T-101/Feed Tank T-101 Link"));

        // Cancelled, a path is neither saved nor left behind (this time it ends on the point the first one left).
        Press("Canvas/Edit Panel/Link");
        Harness.Frames(1);
        Click("\"Pump P-102\"");
        Click("\"Click\"");
        Click("\"Motor\"");
        Harness.Frames(110);
        Do("click " + valve.x + " " + valve.y);
        Harness.Frames(2);
        Click("\"Cancel\"");
        Harness.Frames(5);
        Assert.Equal(chain, Chain(2, 4));
        Assert.Null(Harness.Find("Feed Tank T-101/Feed Tank T-101 Link"));

        // Rebuilt from the same host with no login, the saved middle point comes back in the path
        // drawn.
        Build("", false, host);
        var path = DataCore.GetCore().GetComponent<RelationshipPathCollection>().GetPath(Built("Feed Tank T-101"), Built("Pump P-102"), 1);
        Assert.Equal(3, path.Length);
        Near(mid, path[1]);
    }

    static Dropdown Drop(string name) { return Harness.Find("Canvas/" + name).GetComponent<Dropdown>(); }
    /// <summary>
    /// The text of the dropdown's chosen option.
    /// </summary>
    static string Shown(string name) { var d = Drop(name); return d.options[d.value].text; }
    static bool Offers(string drop, string option) { return Drop(drop).options.Any(o => o.text == option); }

    [Fact]
    public void TheAppearanceEditorChangesModelSkinAndColourFromTheCatalogueAndSavesThem()
    {
        Build("builder:builder@");
        Edit("Pump P-101");
        Press("Canvas/Edit Panel/Appearance");
        // The asset's saved choice comes first, previewed.
        Assert.True(Harness.Until(() => Drop("Skin").options.Count > 0 && Harness.Find("Base/Container").transform.childCount == 1), Screen());
        // Every dropdown starts on the asset's saved choice, from category down to skin.
        Assert.Equal(new[] { "Rotating", "Pump", "Centrifugal", "End Suction Pump", "Safety Yellow" }, new[] { "Category", "Type", "Style", "Model", "Skin" }.Select(Shown));
        // Each choice fills the next dropdown, which is waited for before picking from it.
        Do("press Canvas/Category Valves");
        Assert.True(Harness.Until(() => Offers("Type", "Valve")));
        Do("press Canvas/Type Valve");
        Assert.True(Harness.Until(() => Offers("Style", "Gate")));
        Do("press Canvas/Style Gate");
        Assert.True(Harness.Until(() => Offers("Model", "Gate Valve DN100")));
        Do("press Canvas/Model Gate Valve DN100");
        Assert.True(Harness.Until(() => Offers("Skin", "Painted Steel")));
        Do("press Canvas/Skin Safety Yellow");
        var model = Harness.Find("Base/Container").transform.GetChild(0).GetComponent<Renderer>();
        // Both the diffuse and surfacing textures of the chosen skin must load.
        Assert.True(Harness.Until(() => model.material.GetTexture("_MainTex") != null && model.material.GetTexture("_Surfacing") != null));
        // Scaled to fit, the model stands centred on its container.
        var all = model.bounds;
        // Bounds of every child renderer are added, so the whole model's centre is checked.
        foreach (var part in model.GetComponentsInChildren<Renderer>()) all.Encapsulate(part.bounds);
        Near(model.transform.parent.position, all.center);
        // A hex colour typed in the colour editor paints both the model and the colour button.
        Do("press Canvas/ColourButton", "press \"Canvas/Colour Editor/Hex\"", "type 00FF00", "key Return");
        Assert.Equal(Color.green, model.material.GetColor("_Paint"));
        Assert.Equal(Color.green, Harness.Find("Canvas/ColourButton").GetComponent<Image>().color);
        // Saved, the viewer opens again with the asset in its new appearance.
        Do("press Canvas/Save");
        // Saving rebuilds the scene, so the pump is waited for again.
        Assert.True(Harness.Until(() => Built("Pump P-101") != null), Screen());
        var pump = Works.Find(3);
        // The chosen model and skin are saved as 3 and 3, with the colour as hex text.
        Assert.Equal(new object[] { 3, 3, "00FF00" }, new object[] { pump.Model, pump.Skin, pump.Colour });
        Assert.True(Harness.Until(() => Built("Pump P-101").GetComponent<Renderer>().sharedMaterial.GetColor("_Colour") == Color.green));
    }

    [Fact]
    public void TheTweakPageShowsTheAssetsModelAndReportsWhereItIsClicked()
    {
        var host = Build("builder:builder@");
        Edit("Pump P-101");
        var log = new System.Text.StringBuilder();
        // Collects every log line from here on; the page's external calls show up there.
        Application.logMessageReceived += (t, st, ty) => log.AppendLine(t);
        Press("Canvas/Edit Panel/Animate");
        // The model has loaded once the ModelLoaded call is logged.
        Assert.True(Harness.Until(() => log.ToString().Contains("ExternalCall: ModelLoaded()")), log.ToString());
        var model = Harness.Find("Base").transform.GetChild(0).GetComponent<Renderer>();
        Assert.Equal(new Color32(0xE8, 0xC0, 0x20, 255), (Color32)model.material.GetColor("_Paint"));
        Assert.NotNull(model.material.GetTexture("_MainTex"));
        // The model is shown 10 units across in x, compared to one decimal.
        Assert.Equal(10f, OptimisedEnvBuild.GetRendererBoundsFor(model.gameObject).size.x, 1);
        var at = Camera.main.WorldToScreenPoint(model.bounds.center);
        // A click on the model's centre marks the point and reports it for asset 3.
        Do("click " + at.x + " " + at.y);
        Assert.NotNull(Harness.Find("Clicked Point"));
        Assert.Contains("ExternalCall: PointClicked(3, ", log.ToString());
        // One side panel open at a time.
        Press("Canvas/Panels/Model/Toggle");
        Assert.True(Harness.Find("Panels/Model/Content").activeSelf);
        // The open Model panel is 240 high.
        Assert.Equal(240, ((RectTransform)Harness.Find("Panels/Model").transform).sizeDelta.y);
        Press("Canvas/Panels/Points/Toggle");
        // Opening Points closes Model.
        Assert.False(Harness.Find("Panels/Model/Content").activeSelf);
        Assert.True(Harness.Find("Panels/Points/Content").activeSelf);
        // The page asks for another asset.
        Do("send Tweak LoadAsset " + host + "/s/works|5|");
        Assert.True(Harness.Until(() => log.ToString().Contains("Loaded model 3 of asset 5")));
        // Loading another asset clears the clicked point and replaces the model, leaving one.
        Assert.Null(Harness.Find("Clicked Point"));
        Assert.Equal(1, Harness.Find("Base").transform.childCount);
    }

    /// <summary>
    /// An OBJ box spanning 0 to 2 in x, 0 to 1 in y and 0 to 4 in z, with six triangles on three of
    /// its faces; scaled so its longest side is 10, z is multiplied by 2.5.
    /// </summary>
    const string Box = "v 0 0 0\nv 2 0 0\nv 2 1 0\nv 0 1 0\nv 0 0 4\nv 2 0 4\nv 2 1 4\nv 0 1 4\nf 1 2 3\nf 1 3 4\nf 5 6 7\nf 5 7 8\nf 1 2 6\nf 1 6 5\n";

    [Fact]
    public void ModelFilesOfThisMachineArePickedPreviewedSkinnedAndPainted()
    {
        // A unique folder per run, so files from other runs never show in the picker.
        var dir = Path.Combine(Path.GetTempPath(), "models-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(dir, "Models"));
        File.WriteAllText(Path.Combine(dir, "Models", "tank.obj"), Box);
        // A text file and an image sit beside the model to show the model picker lists only
        // models.
        File.WriteAllText(Path.Combine(dir, "Models", "notes.txt"), "not a model");
        File.WriteAllBytes(Path.Combine(dir, "Models", "skin.png"), Server.Media.Png(4, 4, (x, y) => 0xFF0000FF));
        File.WriteAllText(Path.Combine(dir, "Sample.obj"), Box);
        var cwd = Directory.GetCurrentDirectory();
        // The picker opens at the current directory and the sample scene reads Sample.obj from it;
        // finally restores the directory and deletes the folder even on failure.
        Directory.SetCurrentDirectory(dir);
        try
        {
            Harness.Load("ModelPreview");
            Harness.Frames(2);
            Assert.True(Shows("\"" + dir + "\""));
            Click("\"Models\"");
            Assert.False(Shows("notes.txt") || Shows("skin.png"));
            Click("\"tank.obj\"");
            var model = Harness.Find("Model Preview").transform.GetChild(0).GetComponent<Renderer>();
            // A freshly picked model is painted green.
            Assert.Equal(Color.green, model.material.GetColor("_Paint"));
            Assert.Equal(10f, model.bounds.size.z, 3);
            // The 2 by 1 by 4 box is scaled to 10 long and centred on the origin.
            Assert.Equal(Vector3.zero, model.bounds.center);
            Do("press \"Canvas/Colour Editor/Hex\"", "type FF0000", "key Return");
            Harness.Frames(1);
            Assert.Equal(Color.red, model.material.GetColor("_Paint"));
            // Another model takes the place of the first.
            Press("Canvas/Load Model");
            Click("\"Models\"");
            Click("\"tank.obj\"");
            Harness.Frames(1);
            // Loading again replaces the model, leaving one child.
            Assert.Equal(1, Harness.Find("Model Preview").transform.childCount);
            // The renderer is found again, since the one held before belongs to the replaced
            // model.
            model = Harness.Find("Model Preview").transform.GetChild(0).GetComponent<Renderer>();
            Press("Canvas/Load Diffuse");
            Click("\"Models\"");
            Click("\"skin.png\"");
            // The 4 pixel wide image becomes the model's diffuse texture.
            Assert.Equal(4, model.material.GetTexture("_MainTex").width);
            Press("Canvas/Load Surface");
            Click("\"Cancel\"");
            // A cancelled surface pick leaves no surfacing texture and closes the dialog.
            Assert.Null(model.material.GetTexture("_Surfacing"));
            Assert.False(Shows("Cancel"));

            // The sample scene shows Sample.obj of the folder it runs in, 10 units across.
            Harness.Load("ModelSample");
            Harness.Frames(2);
            var sample = Harness.Find("Model").transform.GetChild(0).GetComponent<Renderer>();
            // The sample model is scaled and centred the same way as in the preview.
            Assert.Equal(10f, sample.bounds.size.z, 3);
            Assert.Equal(Vector3.zero, sample.bounds.center);
        }
        finally { Directory.SetCurrentDirectory(cwd); Directory.Delete(dir, true); }
    }

    /// <summary>
    /// Unlike Click, the quoted text must match exactly.
    /// </summary>
    static bool Drawn(string kind, string text) { return GUIFrame.Drawn.Any(l => l.StartsWith(kind + " ") && l.Contains("\"" + text + "\"")); }
    static bool Ticker(string alarm) { return Drawn("Label", alarm); }

    [Fact]
    public void TheAlarmTickerCyclesThroughTheAlarmsAndTheBarsPanelsTakeTurns()
    {
        Harness.Load();
        Harness.Frames(2);
        // Before any alarm the ticker shows its empty text.
        Assert.True(Ticker("No Active Alarms"));
        foreach (var name in new[] { "HighLevel on Feed Tank T-101", "Trip on Pump P-101" })
            AlarmManager.Alarm(new AlarmDetail { Name = name, State = AlarmDetail.AlarmState.Alarm });
        Assert.True(Harness.Until(() => Ticker("HighLevel on Feed Tank T-101")));
        // The frame the first alarm appeared, to time how long it stays.
        int shown = Time.frameCount;
        Assert.True(Harness.Until(() => Ticker("Trip on Pump P-101")));
        // Elapsed frames times last frame's deltaTime must be about five seconds, which holds only
        // while frames take equal time.
        Assert.InRange((Time.frameCount - shown) * Time.deltaTime, 4.5f, 5.1f);
        // After the last alarm the ticker starts again from the first.
        Assert.True(Harness.Until(() => Ticker("HighLevel on Feed Tank T-101")));

        // Another panel waits until the open one has closed; the same button again only closes.
        Click("style=Movies");
        Harness.Frames(60);
        Assert.True(Shows("\"Site Tour\""));
        // Alarms is asked for while Site Tour is open, so it must wait for that panel to close.
        Click("style=Alarms");
        Harness.Frames(30);
        Assert.True(Shows("\"Site Tour\""));
        Harness.Frames(90);
        // Site Tour has closed, and the alarms panel opened in its place.
        Assert.False(Shows("\"Site Tour\""));
        Assert.True(Drawn("Button", "Trip on Pump P-101"));
        // Pressing Alarms again while it is open only closes it.
        Click("style=Alarms");
        Harness.Frames(60);
        Assert.False(Drawn("Button", "Trip on Pump P-101"));
    }
}
