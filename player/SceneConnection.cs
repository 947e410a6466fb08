// Scene part: the server connection on the core, the escape stack and the connection panels (status, connection
// details with the login, recent servers, new server, sites); and the wall readout scene (WebPollUpdate).
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static partial void Connection(Viewer v)
    {
        var srv = Add(v.Core, "ARDIServer", "Passive", true);
        Add(v.Core, "Escapable", "OnLastEscape", Escapable.EscapeOptions.exitapplication);

        var details = Panel("ConnectionDetails", v.Canvas);
        var browser = Panel("ServerBrowser", v.Canvas);
        var creator = Panel("ServerCreator", v.Canvas);
        var sites = Panel("SiteBrowser", v.Canvas);
        var status = Panel("ServerStatus", v.Canvas);

        // The status button shows the connection state through its animator; it opens the recent servers.
        var servers = Button("Servers", UI("Body", status.gameObject), status, "OpenServerList");
        Set(srv, "ButtonAnimator", Add(servers, "Animator"));
        Set(status, "OpenByDefault", true, "ServerList", browser, "ConDetails", details, "Button", servers);

        var login = UI("Login", details.gameObject);
        Set(details, "Status", Text(details.gameObject, "Status", ""), "Login", login, "Username", Field("Username", login),
            "Password", Field("Password", login, true), "ServerList", browser, "Sites", sites);
        Button("LogIn", login, details, "LogIn", "Log in");
        Button("Servers", details.gameObject, details, "OpenServerList");

        var list = UI("List", UI("Scroll", browser.gameObject, "ScrollRect"));
        var del = Row("DeleteButton", list, "UIServerButton", browser, "DeleteServer", "X");
        del.transform.localPosition = new Vector3(180, 0, 0);
        Set(browser, "AddServerUI", creator, "StatusUI", details, "ServerList", list,
            "ServerButton", Row("ServerButton", list, "UIServerButton", browser, "OpenServer", ""), "DeleteButton", del);
        Button("Add", browser.gameObject, browser, "AddServer");
        Button("Close", browser.gameObject, browser, "CloseBrowser");

        Set(creator, "URL", Field("URL", creator.gameObject).textComponent, "Username", Field("Username", creator.gameObject).textComponent,
            "Password", Field("Password", creator.gameObject, true));
        Button("Connect", creator.gameObject, creator, "Connect");
        Button("Cancel", creator.gameObject, creator, "CloseCreator");

        var siteList = UI("List", UI("Scroll", sites.gameObject, "ScrollRect"));
        Set(sites, "StatusUI", details, "ServerList", siteList, "ServerButton", Row("SiteButton", siteList, "UISiteButton", sites, "OpenServer", ""));
        Button("Close", sites.gameObject, sites, "CloseBrowser");
    }

    /// <summary>A sliding panel under the canvas: its script and the animator that UITransition drives.</summary>
    static Component Panel(string type, GameObject canvas) { return Add(UI(type, canvas, "Animator"), type); }

    /// <summary>A text input whose child Text shows what was typed (stars for a password).</summary>
    static InputField Field(string name, GameObject parent, bool password = false)
    {
        var f = (InputField)Add(UI(name, parent, "Image"), "InputField");
        f.textComponent = Text(f.gameObject, "Text", "");
        if (password) f.contentType = InputField.ContentType.Password;
        return f;
    }

    /// <summary>A list row template: a button (text child first) whose script points back at its list panel.</summary>
    static GameObject Row(string name, GameObject list, string script, Component panel, string method, string label)
    {
        var go = UI(name, list, "Image", "Button");
        Text(go, "Text", label);
        Wire(go.GetComponent<Button>().onClick, Add(go, script, "Brw", panel), method);
        return go;
    }

    /// <summary>A wall readout of one live value, polled from the asset server on this machine (the port and site of --server).</summary>
    static void SceneReadout()
    {
        Add(Obj("Readout", null, "TextMesh"), "WebPollUpdate", "URL", Server.Substring(Server.Split(':', '/')[0].Length) + "/api/getvalue?asset=8&property=3", "RefreshTime", 5);
    }
}
