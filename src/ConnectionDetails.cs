using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The connection panel ServerStatus opens while not connected: it shows each step of the
/// connection, asks for a login when the server wants one, opens the site list when the server
/// offers several sites, and closes itself once connected.
/// </summary>
public class ConnectionDetails : UITransition {

	public Text Status;
	public GameObject Login;
	public InputField Username;
	public InputField Password;
	public UITransition ServerList;
	public SiteBrowser Sites;

	ARDIServer Srv;
	bool SitesShown = false;

	void Update () {
		if (Srv == null) Srv = DataCore.GetCore().GetComponent<ARDIServer>();
		ARDIServer.ConnectionStatus C = Srv.Connection;
		Status.text = Describe(C);
		Login.SetActive(C == ARDIServer.ConnectionStatus.authrequired);
		// The site list opens once each time the server asks for a site.
		if (C != ARDIServer.ConnectionStatus.selecting) SitesShown = false;
		else if (!SitesShown && IsOpen) {
			SitesShown = true;
			Sites.OpenUI();
			OverrideUI(Sites);
		}
		if (C == ARDIServer.ConnectionStatus.connected && IsOpen) CloseUI();
		// Update is overridden here, so the base transition update must be called explicitly.
		UIUpdate();
	}

	string Describe (ARDIServer.ConnectionStatus C) {
		switch (C) {
		case ARDIServer.ConnectionStatus.searching: return "Searching for a server...";
		case ARDIServer.ConnectionStatus.connecting: return "Connecting to " + Srv.WebServerURL + "...";
		case ARDIServer.ConnectionStatus.selecting: return "Choose a site";
		case ARDIServer.ConnectionStatus.authenticating: return "Logging in as " + Srv.Username + "...";
		case ARDIServer.ConnectionStatus.failed: return "Unable to connect to " + Srv.WebServerURL;
		case ARDIServer.ConnectionStatus.authrequired:
			// A failed login leaves the name that was tried.
			if (Srv.Username != string.Empty) return "Login failed for " + Srv.Username;
			return "This server needs a login";
		case ARDIServer.ConnectionStatus.badversion: return "This server's version is not supported";
		case ARDIServer.ConnectionStatus.connected: return "Connected to " + Srv.WebServerURL;
		}
		return "Not connected";
	}

	/// <summary>
	/// Logs in to the server just asked by connecting again with the credentials in front.
	/// </summary>
	public void LogIn () {
		Srv.Connect(Username.text + ":" + Password.text + "@" + Srv.WebServerURL);
		Password.text = string.Empty;
	}

	public void OpenServerList () {
		ServerList.OpenUI();
		OverrideUI(ServerList);
	}

	public void CloseDetails () {
		CloseUI();
	}
}
