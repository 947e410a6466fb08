/*
 * Drives the viewer scene through a test harness and checks how it connects. The tests add servers
 * from the server browser, choose a site, log in, and reconnect from stored preferences or a scene
 * hand-over. They also check the recent-server list, a live readout, and Escape as undo. Helpers
 * read panel state from Animator flags and Text components, press controls through Harness
 * commands, and poll the status line. Several steps rely on PlayerPrefs surviving
 * Harness.Load(keepPrefs: true) between runs.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class ConnectionTests
{
    static string Say(string path) { return Harness.Find(path).GetComponent<Text>().text; }
    static string Status { get { return Say("ConnectionDetails/Status"); } }
    static ARDIServer Srv { get { return DataCore.GetCore().GetComponent<ARDIServer>(); } }

    /// <summary>A panel is in view when its animator slides it in and nothing has pushed it out.</summary>
    static bool Shown(string panel)
    {
        var a = Harness.Find(panel).GetComponent<Animator>();
        // A panel that slid in and was then pushed out has both flags set, so it counts as hidden.
        return a.GetBool("In") && !a.GetBool("Out");
    }

    /// <summary>
    /// The field is pressed first so that the following type command goes into it.
    /// </summary>
    static void Type(string field, string text) { Harness.Do("press " + field); Harness.Do("type " + text); }

    /// <summary>
    /// Any non-empty reply from the harness fails the test right at the press, instead of at a
    /// later assertion.
    /// </summary>
    static void Press(string path) { Assert.Equal("", Harness.Do("press " + path)); }

    /// <summary>The rows of a list panel, by their text.</summary>
    static List<string> Rows(string list, string template)
    {
        var l = Harness.Find(list).transform;
        // Only active children named after the template plus "(Clone)" count, so the template
        // itself and hidden copies are skipped; each row's label is its first child.
        return Enumerable.Range(0, l.childCount).Select(i => l.GetChild(i).gameObject)
            .Where(g => g.activeSelf && g.name == template + "(Clone)").Select(g => g.transform.GetChild(0).GetComponent<Text>().text).ToList();
    }

    /// <summary>Presses the row showing text, or the delete button beside it.</summary>
    static void PressRow(string list, string template, string text, bool delete = false)
    {
        var l = Harness.Find(list).transform;
        // First throws when no row shows the text. The delete button is taken to be the sibling
        // just after its row, so this relies on that child order.
        var i = Enumerable.Range(0, l.childCount).First(n => l.GetChild(n).name == template + "(Clone)" && l.GetChild(n).GetChild(0).GetComponent<Text>().text == text);
        Assert.True(ExecuteEvents.Press(l.GetChild(delete ? i + 1 : i).gameObject, null));
        // One frame lets the press take effect before the caller asserts.
        Harness.Frames(1);
    }

    /// <summary>Types an address (and a login) into the new server panel, opened from the recent servers, and connects.</summary>
    static void AddServer(string url, string user = null, string password = null)
    {
        // While not connected, the browser opens from the connection details; once connected, it
        // opens from the status bar's Servers button.
        if (!Shown("ServerBrowser")) Press(Shown("ConnectionDetails") ? "ConnectionDetails/Servers" : "ServerStatus/Body/Servers");
        Assert.True(Shown("ServerBrowser"));
        Press("ServerBrowser/Add");
        Assert.True(Shown("ServerCreator"));
        Type("ServerCreator/URL", url);
        if (user != null) { Type("ServerCreator/Username", user); Type("ServerCreator/Password", password); }
        Press("ServerCreator/Connect");
        // The creator closes on Connect before the outcome is known; the caller waits for the
        // status.
        Assert.False(Shown("ServerCreator"));
    }

    static bool Until(string status, HashSet<string> seen = null)
    {
        // Every status seen while polling is recorded. This lets a short-lived message such as
        // "Logging in as viewer..." be checked after a later status has replaced it.
        return Harness.Until(() => { if (seen != null) seen.Add(Status); return Status == status; }, 20);
    }

    [Fact]
    public void TypedServerOffersItsSitesAndAsksForALoginUntilTheRightOneIsGiven()
    {
        var host = Harness.StartServer();
        Harness.Load();
        Harness.Frames(3);
        Assert.True(Shown("ConnectionDetails"));
        Assert.False(Harness.Find("ServerStatus/Body").activeSelf);
        Assert.Equal("Not connected", Status);

        AddServer(host);
        Press("ServerBrowser/Close");
        // Closing the browser uncovers the site choice offered by a server address that names no
        // site.
        Assert.True(Until("Choose a site"));
        Harness.Frames(2);
        Assert.True(Shown("SiteBrowser"));
        // Sites are listed in the server's order, not alphabetically.
        Assert.Equal(new[] { "Sample Works", "Plant 2" }, Rows("SiteBrowser/Scroll/List", "SiteButton"));

        PressRow("SiteBrowser/Scroll/List", "SiteButton", "Plant 2");
        Assert.False(Shown("SiteBrowser"));
        // A site that needs a login leaves the server unconnected and shows the login fields.
        Assert.True(Until("This server needs a login"));
        Assert.True(Harness.Find("ConnectionDetails/Login").activeSelf);

        Type("ConnectionDetails/Login/Username", "viewer");
        Type("ConnectionDetails/Login/Password", "wrong");
        Press("ConnectionDetails/Login/LogIn");
        var seen = new HashSet<string>();
        Assert.True(Until("Login failed for viewer", seen));
        Assert.Contains("Logging in as viewer...", seen);
        Assert.False(Srv.Connected);

        Type("ConnectionDetails/Login/Password", "viewer");
        Assert.Equal("******", Say("ConnectionDetails/Login/Password/Text"));
        Press("ConnectionDetails/Login/LogIn");
        Assert.True(Until("Connected to " + host + "/s/plant2"));
        // Properties and persistent names arrive after the status changes, so they are polled for
        // too.
        Assert.True(Harness.Until(() => Srv.ARDIProperties.Count > 0 && Srv.UserPersistent.Contains("Boiler House")));
        Assert.Contains(Srv.ARDIProperties, p => p.Name == "Temperature");
        Harness.Frames(2);
        Assert.False(Shown("ConnectionDetails"));
        Assert.True(Harness.Find("ServerStatus/Body").activeSelf);
        Assert.True(Harness.Find("ServerStatus/Body/Servers").GetComponent<Animator>().GetBool("Connected"));
    }

    [Fact]
    public void StartConnectsToTheHandedOverServerElseTheStoredOne()
    {
        var host = Harness.StartServer();
        Harness.Load();
        Harness.Frames(3);
        // A URL that already names the site, plus the builder login, skips both the site list and
        // the login prompt.
        AddServer(host + "/s/plant2", "builder", "builder");
        Assert.True(Until("Connected to " + host + "/s/plant2"));
        // The builder account gets editor rights; the viewer account above is only checked for
        // connecting.
        Assert.True(Srv.IsEditor);

        // The next run connects by itself to the stored server; the login is not stored, so it is asked for again.
        Assert.Equal(host + "/s/plant2", PlayerPrefs.GetString("ServerName"));
        Harness.Load(keepPrefs: true);
        // The site is reconnected from the stored name, but without a stored login it stops at the
        // prompt again.
        Assert.True(Until("This server needs a login"));
        Assert.False(Srv.LoggedIn);

        // A scene that hands over through InterScene wins over the stored server.
        var handOver = InterScene.Get();
        handOver.ServerURL = host + "/s/works";
        // Reloading scene 0 makes the start code read the hand-over object.
        Application.LoadLevel(0);
        Harness.Frames(1);
        Assert.True(Until("Connected to " + host + "/s/works"));
        // The works site needs no login, so it connects with LoggedIn still false.
        Assert.False(Srv.LoggedIn);

        // With no stored server, the host page's saved server name is taken.
        Harness.Load();
        PlayerPrefs.SetString("VEServerName", host + "/s/works");
        Assert.True(Until("Connected to " + host + "/s/works"));
    }

    [Fact]
    public void VerifiedServersAreKeptNewestFirstAcrossRunsAndCanBeOpenedOrDeleted()
    {
        var host = Harness.StartServer();
        Harness.Load();
        Harness.Frames(3);
        AddServer(host + "/s/works");
        Press("ServerBrowser/Close");
        Assert.True(Until("Connected to " + host + "/s/works"));
        AddServer(host + "/s/plant2");
        // This server still counts as answering even though it needs a login, so it is kept in the
        // list below.
        Assert.True(Until("This server needs a login"));

        // A server that does not answer is not kept.
        AddServer("127.0.0.1:" + Harness.FreePort());
        Assert.True(Until("Unable to connect to 127.0.0.1"));

        Harness.Load(keepPrefs: true);
        Assert.True(Until("This server needs a login"));
        Press("ConnectionDetails/Servers");
        // Newest first: plant2 was added after works; the unreachable address is absent.
        Assert.Equal(new[] { host + "/s/plant2", host + "/s/works" }, Rows("ServerBrowser/Scroll/List", "ServerButton"));
        // Passing delete: true presses the delete button beside the plant2 row instead of the row
        // itself.
        PressRow("ServerBrowser/Scroll/List", "ServerButton", host + "/s/plant2", delete: true);
        Assert.Equal(new[] { host + "/s/works" }, Rows("ServerBrowser/Scroll/List", "ServerButton"));
        PressRow("ServerBrowser/Scroll/List", "ServerButton", host + "/s/works");
        Assert.False(Shown("ServerBrowser"));
        Assert.True(Until("Connected to " + host + "/s/works"));

        Harness.Load(keepPrefs: true);
        // The deletion and the last pick persist: the run reconnects to works, and only works
        // remains listed.
        Assert.True(Until("Connected to " + host + "/s/works"));
        Harness.Frames(2);
        Press("ServerStatus/Body/Servers");
        Assert.Equal(new[] { host + "/s/works" }, Rows("ServerBrowser/Scroll/List", "ServerButton"));
    }

    [Fact]
    public void ReadoutShowsThePolledValueWithItsUnitsAndRefreshes()
    {
        Scenes.Server = Harness.StartServer() + "/s/works";
        Harness.Load("Readout");
        System.Func<string> shown = () => Harness.Find("Readout").GetComponent<TextMesh>().text;
        // The readout shows nothing with units until the first polled value arrives.
        Assert.True(Harness.Until(() => shown().EndsWith(" bar")));
        var first = shown();
        Assert.Matches(@"^\d+(\.\d+)? bar$", first);
        // The harness's screen dump lists text meshes with their quoted text, so the readout must
        // appear there too.
        Assert.Contains("textmesh Readout \"" + first + "\"", Harness.Do("screen"));
        // The value is polled again, so the text changes within 30.
        Assert.True(Harness.Until(() => shown() != first, 30));
    }

    [Fact]
    public void EscapeUndoesTheNewestActionFirstAndQuitsWhenNothingIsLeft()
    {
        Harness.Load();
        Harness.Frames(1);
        var cam = Camera.main.transform;
        var home = cam.position;
        Drop("Tank", new Vector3(10, 0, 0));
        var atTank = cam.position;
        // Each drop places the camera at the target plus (0, 1.5, 5); for example, (10, 0, 0)
        // gives (10, 1.5, 5).
        Assert.Equal(new Vector3(10, 1.5f, 5), atTank);
        Drop("Pump", new Vector3(0, 0, 30));
        Assert.Equal(new Vector3(0, 1.5f, 35), cam.position);

        Harness.Do("key Escape");
        Assert.Equal(atTank, cam.position);
        // Ten frames separate the presses so each Escape is handled on its own.
        Harness.Frames(10);
        Harness.Do("key Escape");
        Assert.Equal(home, cam.position);
        Assert.False(Engine.QuitRequested);
        Harness.Frames(10);
        Harness.Do("key Escape");
        // Once both drops are undone, the third Escape has nothing left and asks to quit.
        Assert.True(Engine.QuitRequested);
    }

    /// <summary>Drops the camera onto a new object, as the relationship walker does.</summary>
    static void Drop(string name, Vector3 at)
    {
        var target = Scenes.Obj(name, null);
        target.transform.position = at;
        // The drop object carries a DropCamera component whose Target is the new object; one frame
        // lets it move the camera.
        Scenes.Add(Scenes.Obj("Drop " + name, null), "DropCamera", "Target", target);
        Harness.Frames(1);
    }
}
