/*
 * Connects a Unity client to a server over HTTP and keeps the connection details for the rest of
 * the program. Start picks a target from the InterScene object, the stored "ServerName" preference
 * or the inspector's WebServerURL, and otherwise starts a UDP discovery thread unless Passive is
 * set. ConnectNamedServer splits the address into credentials, host, port and path, and then the
 * ConnectToServer coroutine fetches /api/connect, reads service ports, sub-sites and settings from
 * the XML reply, and may post credentials to /api/auth. WebServerURL, WebPortNumber and m_AuthCode
 * are rewritten at each stage, so ConnectNamedServer must run before ConnectToServer. Once
 * connected, ConnectionComplete loads the property and relationship configuration and the user's
 * persistent data, and Sign adds the auth code to later API URLs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;

using UnityEngine;

public class ARDIServer : MonoBehaviour
{
    // This enum summarises the connection status as shown in the UI
 
    public enum ConnectionStatus
    {
        /// <summary>
        /// m_ConStatus starts here; ConnectToServer moves it to connecting, then to failed,
        /// selecting, authenticating, authrequired or connected.
        /// </summary>
        disconnected,
        searching,
        connecting,
        selecting,
        authenticating,
        failed,
        authrequired,
        badversion,
        connected
    };

    // This class holds a subsite definition that may be reported
    // on connection to the server

    public class Subsite
    {
        /// <summary>
        /// Filled from each child of the connect reply's sites element: URL from its url attribute
        /// and Name from its inner text.
        /// </summary>
        public string URL;
        public string Name;

        public Subsite(string U, string N)
        {
            URL = U;
            Name = N;
        }
    }

    // Login details
    public Animator ButtonAnimator;

    public string Username;
    public string Password;

    /// <summary>
    /// Both flags are reset to false after each successful auth reply and then set from its level
    /// element: builder gives editing only, and admin gives editing and admin.
    /// </summary>
    private bool m_CanEdit = false;
    private bool m_Admin = false;

    public bool IsEditor { get { return m_CanEdit; } }
    public bool IsAdmin { get { return m_Admin; } }

    // Asset that holds the basic environment

    public int EnvironmentAsset { get { return 5; } }

    [HideInInspector]
    public string ServerName;

    /// <summary>
    /// A value of 80 makes WebURL and HostName leave the port out. ConnectToServer sets it back to
    /// 80 once the real port has been folded into WebServerURL.
    /// </summary>
    [HideInInspector]
    public int WebPortNumber = 80;

    /// <summary>
    /// CollabHost, MumbleHost and SubscriptionHost stay empty unless the matching service element
    /// in the connect reply has a host attribute. Only SubscriptionHost is cleared again by
    /// ConnectNamedServer.
    /// </summary>
    [HideInInspector]
    public string CollabHost = String.Empty;

    [HideInInspector]
    public int CollabPort = 8895;

    [HideInInspector]
    public string MumbleHost = String.Empty;

    [HideInInspector]
    public int MumblePort = 6632;

    /// <summary>
    /// Cleared by ConnectNamedServer, then set from the data service's host attribute or derived
    /// from WebServerURL once the connection is verified.
    /// </summary>
    [HideInInspector]
    public string SubscriptionHost = String.Empty;

    [HideInInspector]
    public int SubscriptionPortNumber = 8079;
    
    // Server Monitoring (largely discreted
    Thread MonitorThread;

    // Connection Status

    private ConnectionStatus m_ConStatus = ConnectionStatus.disconnected;

    public ConnectionStatus Connection
    {
        get
        {
            return m_ConStatus;
        }
    }

    // Front-End Seettings
    public bool Passive = false;

    // Settings Recieved
    [HideInInspector]
    public Dictionary<string, string> Settings = new Dictionary<string, string>();
    
    // Connection Info

    public string WebServerURL = String.Empty;
    /// <summary>
    /// m_Connected can be true while m_Authenticated is false: a server that does not require auth
    /// lets a guest in without a valid login.
    /// </summary>
    private bool m_Connected = false;
    private bool m_Authenticated = false;
    public bool Connected { get { return m_Connected; } }
    public bool LoggedIn { get { return m_Authenticated; } }
    public bool ConnectionRequired = true;
    [HideInInspector]
    public List<Subsite> SubSites;

    // User Interface

    private bool ShowUI = false;
    public Texture2D StatusBackground;
    public Texture2D StatusForeground;
    public Texture2D StatusWaiting;
    public Texture2D StatusUpdates;
    private float UpdateRot;
    private float WaitingRot;
    private DynamicServerSource DSS;
    private bool AddServerMode = false;
    private bool ShowAddServerPage = false;
    private bool Quiet = false;
    private int ConnectionProcess = -1;

    // Authentication

    private string m_AuthCode = String.Empty;
    public string AuthCode { get { return m_AuthCode; } }

    /// <summary>
    /// Example: WebServerURL "srv" and port 8080 give "srv:8080". After a verified connection
    /// WebServerURL already holds "srv:8080" and the port is 80, so it is returned unchanged.
    /// </summary>
    public string WebURL {
        get {
            if (WebPortNumber == 80)
                return WebServerURL;
            return WebServerURL + ":" + WebPortNumber;
        }
    }

    /// <summary>
    /// Builds exactly the same string as WebURL.
    /// </summary>
    public string HostName
    {
        get
        {
            if (WebPortNumber == 80)
                return WebServerURL;
            return WebServerURL + ":" + WebPortNumber;
        }
    }

    /// <summary>
    /// Falls back to WebServerURL when empty, so the value can then include a port and a path.
    /// </summary>
    public string SubscriptionHostName
    {
        get
        {
            if (SubscriptionHost == String.Empty)
                return WebServerURL;
            return SubscriptionHost;
        }
        set
        {
            SubscriptionHost = value;
        }
    }

    // Handle generic API fetches like this

    public delegate void DataCallback(string Content);

    /// <summary>
    /// The result arrives later through CB, from a coroutine run on this component.
    /// </summary>
    public void CallAPI(string URL, DataCallback CB)
    {
        StartCoroutine(FetchAPI(URL, CB));
    }

    /// <summary>
    /// CB receives null on any request error and the response body otherwise, so callbacks must
    /// handle null.
    /// </summary>
    IEnumerator FetchAPI(string URL, DataCallback CB)
    {
        string UR = Sign("http://" + WebURL + "/api/" + URL);

        Debug.LogWarning("Requesting API Function - " + URL);
        WWW www = new WWW(UR);
        yield return www;

        if (!String.IsNullOrEmpty(www.error))
        {
            Debug.LogError("API Request on " + URL + " Failed - " + www.error);
            CB(null);
        }
        else
        {
            CB(www.text);
        }
    }

    // Connect to any authorisation persistent data...

    private string m_Persistent = String.Empty;

    /// <summary>
    /// m_Persistent keeps its previous value (empty until the first success) when the request
    /// fails.
    /// </summary>
    IEnumerator GetPersistentData()
    {
        // This URL has no '?', so Sign adds the code as "?apicode=" after "&camera=true".
        string UR = Sign("http://" + WebURL + "/api/getuserpersistent&camera=true");

        Debug.LogWarning("Requesting Persistent Data- http://" + WebURL + "/api/getuserpersistent&camera=true");
        WWW www = new WWW(UR);
        yield return www;

        if (String.IsNullOrEmpty(www.error))
        {
            m_Persistent = www.text;
        }
        else
        {
            Debug.LogError("Failed TO Get Persistent Data: " + www.error);

        }
    }

    /// <summary>
    /// Empty until GetPersistentData has succeeded at least once.
    /// </summary>
    public string UserPersistent {
        get {
            return m_Persistent;
        }
    }

    // Local Host Storage
    private string[] RecentAddresses;
    
    /// <summary>
    /// Sources are tried in order: InterScene details, then the stored server name, then the
    /// inspector URL, and each of these returns after Connect. Only when all three are empty, and
    /// Passive is off, does the discovery thread start.
    /// </summary>
    void Start()
    {
        // Get the Stored Addresses...
    
        string Ct = PlayerPrefs.GetString("ServerNameCount", "0");
        // The count is stored as a string, and int.Parse throws if the stored value is not an
        // integer.
        int Ctx = int.Parse(Ct);

        // A zero count leaves RecentAddresses null; AddToServerList checks for null, but
        // RemoveServer reads its Length directly.
        if (Ctx == 0)
        {
            RecentAddresses = null;
        }
        else
        {
            RecentAddresses = new string[Ctx];
        }

        for (int i = 0; i < Ctx; i++)
        {
            RecentAddresses[i] = PlayerPrefs.GetString("AddressList" + i, String.Empty);
        }

        // Manual Defaults
        // We've been preset the ARDI server we 
        // need to connect to by the InterScene bus

        InterScene IS = InterScene.Get();

        // The InterScene credentials are folded into user:pass@host form so that
        // ConnectNamedServer can split them out again; ConnectNamedServer also clears
        // IS.ServerURL. m_AuthCode is taken from AuthKey before connecting, so Sign uses it
        // straight away.
        if (IS.ServerURL.Trim() != String.Empty)
        {
            Debug.Log("Inter-Scene ARDI Server Details Specified - '" + IS.ServerURL + "'");

            // Take the username and password from the InterScene object
            Username = IS.Username;
            Password = IS.Password;
            m_AuthCode = IS.AuthKey;

            string ServerAddress = IS.ServerURL;

            // This runs only when both are non-empty. Otherwise the bare host is passed on, and
            // ConnectNamedServer resets Username and Password to empty, so a lone username or
            // password is dropped.
            if (Username != String.Empty && Password != String.Empty)
            {
                ServerAddress = Username + ":" + Password + "@" + IS.ServerURL;
            }

            ConnectNamedServer(ServerAddress);

            Connect();

            return;    
        }

        // Stored Server

        string ServerName = PlayerPrefs.GetString("ServerName");

        if (ServerName != null && ServerName != String.Empty)
        {
            // Only the part after the last '@' is logged, so stored credentials do not appear in
            // the log.
            Debug.LogWarning("Connecting to ARDI Server: " + ServerName.Substring(ServerName.LastIndexOf('@') + 1));

            // We seem to have already selected a server...
            ConnectNamedServer(ServerName);

            // Go get connected...
            Connect();

            return;
        }
        else
        {
            Debug.Log("Hmmm...no stored preferences. We've got to try something simpler!");
        }

        if (WebServerURL != String.Empty)
        {
            Debug.Log("Got a URL here that I might be able to play with...");
            ConnectNamedServer(WebServerURL);

            Connect();

            return;
        }

        // The discovery thread fills WebServerURL and WebPortNumber but does not call Connect
        // itself.
        if (!Passive)
        {
            MonitorThread = new Thread(ClientThread);
            MonitorThread.Start();
        }
    }

    /// <summary>
    /// Resets the web and subscription addresses and shows the UI. It does not stop a running
    /// ConnectionCR or change m_Connected or m_ConStatus.
    /// </summary>
    public void Close()
    {
        WebPortNumber = 80;
        WebServerURL = String.Empty;
        SubscriptionPortNumber = 8079;

        ShowUI = true;
    }

    /// <summary>
    /// Runs once on a background thread and writes WebPortNumber and WebServerURL, which the main
    /// thread reads. A reported web port of 0 leaves WebServerURL empty, and any exception while
    /// reading the details is swallowed.
    /// </summary>
    private void ClientThread()
    {
        if (WebServerURL == String.Empty)
        {
            ARDI.AutoDiscoveryClient AC = new ARDI.AutoDiscoveryClient();
            AC.ServerName = "ARDI";     // Remember this is the UDP based highly experimental thick client behaviour.

            ARDI.AutoDiscoveryClient.ServerDetails D = AC.GetRunningServer();

            if (D != null)
            {
                try
                {
                    WebPortNumber = D.WebServerPort;

                    if (WebPortNumber != 0)
                    {
                        WebServerURL = D.Endpoint.Address.ToString();

                        ShowMessage("Connecting To " + WebServerURL);
                    }
                }
                catch
                {

                }
            }
        }
    }

    private float MessageTimer = -1;
    private string Message = String.Empty;

    private void ShowMessage(string Msg)
    {
    }

    /// <summary>
    /// x must be a valid index and RecentAddresses must be non-null; otherwise the copy loop
    /// overruns NewRecent. Example: three entries with x = 1 keep entries 0 and 2 and save a count
    /// of "2". The highest old AddressList key stays stored but lies outside the new count.
    /// </summary>
    private void RemoveServer(int x)
    {
        string[] NewRecent = new string[RecentAddresses.Length - 1];
        int n = 0;

        for (int i = 0; i < RecentAddresses.Length; i++)
        {
            if (i == x)
                continue;
            NewRecent[n] = RecentAddresses[i];
            n++;
        }

        RecentAddresses = NewRecent;

        Debug.Log("Removed Server - There Are Now " + RecentAddresses.Length);

        // Save this list

        PlayerPrefs.SetString("ServerNameCount", RecentAddresses.Length.ToString());

        for (int i = 0; i < RecentAddresses.Length; i++)
        {
            PlayerPrefs.SetString("AddressList" + i, RecentAddresses[i]);
        }
    }

    private string TmpServerName = "dataserver.example";
    private string TmpUsername = String.Empty;
    private string TmpPassword = String.Empty;
    /// <summary>
    /// The trimmed address as given, credentials included. ConnectToServer later saves only the
    /// part after its last '@'.
    /// </summary>
    private string FullServerName = String.Empty;

    /// <summary>
    /// Example: "u:p@srv:8080/s/a/" gives Username "u", Password "p", Bits {"srv", "8080/s/a/"},
    /// Rest "/s/a/", WebPortNumber 8080, WebServerURL "srv/s/a/" and CompleteURL "srv:8080/s/a/".
    /// </summary>
    private void ConnectNamedServer(string S)
    {
        // Make sure the interscene object knows we've gone part way towards connecting
        InterScene IS = InterScene.Get();
        IS.ServerURL = String.Empty;

        // New Connection Required - Clear Subscription Host

        SubscriptionHost = String.Empty;

        // Lost our connection...

        m_Connected = false;

        if (ButtonAnimator != null)
        {
            ButtonAnimator.SetBool("Connected", false);
            ButtonAnimator.SetBool("WantSubscription", false);
            ButtonAnimator.SetBool("Subscribed", false);
        }
        // Break server apart and get the port number
        FullServerName = S.Trim();
        // Cleared first, so any address without '@' connects with no credentials.
        Username = String.Empty;
        Password = String.Empty;

        // The last '@' is used, so a password that contains '@' stays whole. The first ':' of the
        // credentials is used, so a password may contain ':' but a username may not.
        int SymbolPosition = S.LastIndexOf('@');

        if (SymbolPosition > -1)
        {
            string Credentials = S.Substring(0, SymbolPosition);
            S = S.Substring(SymbolPosition + 1);

            SymbolPosition = Credentials.IndexOf(":");

            // Credentials without a ':' set neither field and are dropped.
            if (SymbolPosition != -1)
            {
                Password = Credentials.Substring(SymbolPosition + 1);
                Username = Credentials.Substring(0, SymbolPosition);
            }
        }

        // Only Bits[0] and Bits[1] are read, so anything after a second ':' is ignored.
        string[] Bits = S.Split(':');

        // With no port, the host keeps any path, for example "srv/s/a", and the port is 80.
        if (Bits.Length == 1)
        {
            WebServerURL = Bits[0];
            WebPortNumber = 80;

            ShowMessage("Connecting To " + WebServerURL);

            Debug.Log("Connecting To: " + WebServerURL);

            ShowUI = false;
        }
        else
        {
            WebServerURL = Bits[0];

            string Rest = String.Empty;

            // The path is split off before parsing so that "8080/s/a" parses as 8080.
            int SlashIndex = Bits[1].IndexOf('/');

            if (SlashIndex != -1)
            {
                Rest = Bits[1].Substring(SlashIndex);
                Bits[1] = Bits[1].Substring(0, SlashIndex);
            }

            // A port that is not a number falls back to 80 instead of failing.
            try
            {
                WebPortNumber = int.Parse(Bits[1]);
            }
            catch
            {
                WebPortNumber = 80;
            }

            ShowMessage("Connecting To " + WebServerURL + ":" + WebPortNumber + Rest);

            Debug.Log("Connecting To: " + WebServerURL + ":" + WebPortNumber + Rest);

            ShowUI = false;
            // The path is put back after the host while the port is kept apart; ConnectToServer
            // puts the port back between them.
            WebServerURL += Rest;
        }

        // The address without credentials but with port and path; this is what AddToServerList
        // saves on success.
        CompleteURL = S;
    }

    string CompleteURL;

    /// <summary>
    /// Keeps at most 10 addresses, newest first. A duplicate leaves the order unchanged, but the
    /// whole list is still written back to PlayerPrefs.
    /// </summary>
    private void AddToServerList(string S)
    {
        // DISABLE THIS ENTIRELY IF WE'RE RUNNING IN SCENE DEPENDENCY MODE ETC
        if (Quiet == true)
            return;

        // Re-read the stored list, which ServerBrowser may have changed since Start
        int Stored = int.Parse(PlayerPrefs.GetString("ServerNameCount", "0"));
        RecentAddresses = Stored == 0 ? null : new string[Stored];
        for (int i = 0; i < Stored; i++) RecentAddresses[i] = PlayerPrefs.GetString("AddressList" + i, String.Empty);

        // Check if we already have this server in our list

        bool E = false;

        if (RecentAddresses != null)
        {
            foreach (string X in RecentAddresses)
            {
                // The match is an exact string comparison, so "srv" and "srv:80" are kept as
                // separate entries.
                if (S == X)
                {
                    Debug.Log("This server is already in the list!");
                    E = true;
                }
            }
        }

        if (!E)
        {
            if (RecentAddresses == null)
            {
                RecentAddresses = new string[1];
                RecentAddresses[0] = S;
            }
            else if (RecentAddresses.Length == 10)
            {
                // Do a shift down...
                for (int i = RecentAddresses.Length - 2; i >= 0; i--)
                {
                    // The loop runs from the second-to-last slot downwards, so each entry moves
                    // one place later before it is overwritten. The entry in slot 9 is dropped and
                    // S takes slot 0.
                    RecentAddresses[i + 1] = RecentAddresses[i];
                }

                RecentAddresses[0] = S;
            }
            else
            {
                // Do a size up, then a shift down...
                string[] NewList = new string[RecentAddresses.Length + 1];

                // Example: three entries become four, with the old ones in slots 1 to 3 and S in
                // slot 0.
                for (int i = 0; i < RecentAddresses.Length; i++)
                {
                    NewList[i + 1] = RecentAddresses[i];
                }

                NewList[0] = S;
                RecentAddresses = NewList;
            }
        }

        Debug.Log("Saving Server Address to List: " + RecentAddresses.Length);

        // Save this list

        PlayerPrefs.SetString("ServerNameCount", RecentAddresses.Length.ToString());

        for (int i = 0; i < RecentAddresses.Length; i++)
        {
            PlayerPrefs.SetString("AddressList" + i, RecentAddresses[i]);
        }
    }

    /// <summary>
    /// Connect and ConnectSite stop the coroutine held here before starting a new one, so at most
    /// one attempt started through them writes the shared fields at a time.
    /// </summary>
    Coroutine ConnectionCR = null;

    /// <summary>
    /// Verifies the server through /api/connect, then either waits for a site choice, stops at
    /// authrequired, authenticates, or connects as a guest. m_Connected is not changed when the
    /// request or the XML parsing fails.
    /// </summary>
    IEnumerator ConnectToServer()
    {
        // Returns true if we have connected properly
        m_ConStatus = ConnectionStatus.connecting;

        // Works on local copies because WebServerURL and WebPortNumber are overwritten further
        // down.
        string ServerName = WebServerURL;
        int Port = WebPortNumber;

        Debug.Log("Raw Server Name : " + ServerName);

        // Remove if our server name contains the path

        int SlashPosition = ServerName.IndexOf('/');

        // Example: WebServerURL "srv/s/a/" with port 8080 gives Host "srv" and URL "/s/a/",
        // trimmed to "/s/a", so ServerName becomes "srv:8080/s/a".
        if (SlashPosition > -1)
        {
            Debug.Log("Removing Components...");

            string Host = ServerName.Substring(0, SlashPosition);
            string URL = ServerName.Substring(SlashPosition);

            // Remove the trailing / if it exists...
            if (URL[URL.Length - 1] == '/')
            {
                URL = URL.Substring(0, URL.Length - 1);
            }

            ServerName = Host + ":" + Port + URL;

            Debug.Log("Final Result: " + ServerName);
        }
        else
        {
            // The port is always appended here, even when it is 80: "srv" becomes "srv:80".
            ServerName = ServerName + ":" + Port.ToString();
        }

        Debug.Log("Confirming Settings With http://" + ServerName + "/api/connect");

        WWW www = new WWW("http://" + ServerName + "/api/connect");

        yield return www;

        if (!String.IsNullOrEmpty(www.error))
        {
            Debug.LogError("Connection Failed Accessing http://" + ServerName + "/api/connect - " + www.error);
            m_ConStatus = ConnectionStatus.failed;

            if (ButtonAnimator != null)
            {
                ButtonAnimator.SetBool("Connected", false);
            }

            yield break;
        }
        else
        {
            // Attempt to make the connection then...
            bool Failed = false;
            bool AuthRequired = false;

            // A malformed reply, a missing attribute, a port that is not a number or a duplicate
            // setting name throws, and the catch below marks the connection failed.
            try
            {
                Debug.Log("Response: Connection Response Recieved");

                // Reset all the settings (before we replace them...)
                Settings.Clear();

                XmlDocument D = new XmlDocument();
                // With no resolver, external DTDs and entities in the reply are not fetched.
                D.XmlResolver = null;
                D.LoadXml(www.text);

                // Get the friendly name...
                string FriendlyName = String.Empty;

                XmlNodeList nm = D.GetElementsByTagName("name");

                if (nm.Count > 0)
                {
                    FriendlyName = nm[0].InnerText;
                }

                // Work out if the authorisation is required...

                nm = D.GetElementsByTagName("authrequired");

                // Any authrequired text other than exactly "no", including empty text, counts as
                // required.
                if (nm.Count > 0 && nm[0].InnerText != "no")
                {
                    AuthRequired = true;
                }

                // Get the list of sites...

                nm = D.GetElementsByTagName("sites");

                // SubSites is replaced only when a sites element exists; otherwise the list from
                // an earlier connection stays. Each child needs a url attribute, or the lookup
                // throws and the connection fails.
                if (nm.Count > 0)
                {
                    SubSites = new List<Subsite>();

                    foreach (XmlNode N in nm[0])
                    {
                        SubSites.Add(new Subsite(N.Attributes["url"].Value, N.InnerText));
                    }

                    Debug.Log("Site List Loaded");
                }


                // Grab the Ports from the XML

                XmlNodeList nl = D.GetElementsByTagName("service");

                // From here WebServerURL holds host:port/path, for example "srv:8080/s/a".
                WebServerURL = ServerName;
                WebPortNumber = Port;

                // Services are matched by their name attribute and unknown names are ignored. A
                // known service without a numeric port attribute throws and fails the connection.
                foreach (XmlNode N in nl)
                {
                    if (N.Attributes["name"].Value == "web")
                    {
                        WebPortNumber = int.Parse(N.Attributes["port"].Value);
                    }

                    if (N.Attributes["name"].Value == "data")
                    {
                        SubscriptionPortNumber = int.Parse(N.Attributes["port"].Value);

                        // The host attribute is optional. Without it SubscriptionHost stays empty
                        // and is derived from WebServerURL below.
                        XmlAttribute HP = (XmlAttribute) N.Attributes.GetNamedItem("host");

                        if (HP != null)
                        {
                            SubscriptionHost = HP.Value;
                        }
                    }

                    if (N.Attributes["name"].Value == "mumble")
                    {
                        // ConnectNamedServer does not clear MumbleHost, so a reply without a host
                        // attribute keeps the previous value.
                        MumblePort = int.Parse(N.Attributes["port"].Value);

                        XmlAttribute HP = (XmlAttribute)N.Attributes.GetNamedItem("host");

                        if (HP != null)
                        {
                            MumbleHost = HP.Value;
                        }
                    }

                    
                    if (N.Attributes["name"].Value == "collab")
                    {
                        CollabPort = int.Parse(N.Attributes["port"].Value);

                        XmlAttribute HP = (XmlAttribute)N.Attributes.GetNamedItem("host");

                        if (HP != null)
                        {
                            CollabHost = HP.Value;
                        }

                        // A collaboration client that has an address reaches the collaboration server that this server names.
                        ARCCCollaboration CC = GetComponent<ARCCCollaboration>();
                        if (CC != null && CC.Address != String.Empty) { CC.Port = CollabPort; if (CollabHost != String.Empty) CC.Address = CollabHost; }
                    }
                }

                // WebServerURL now carries the port, so WebURL must not append it again
                WebPortNumber = 80;
                
                // Settings was cleared above, so it holds only this reply's settings. A repeated
                // name makes Dictionary.Add throw and fails the connection.
                nl = D.GetElementsByTagName("setting");

                foreach (XmlNode N in nl)
                {
                    Settings.Add(N.Attributes["name"].Value, N.InnerText);
                }

                ShowMessage("Connected To " + WebServerURL + ":" + WebPortNumber);
            }
            catch (Exception ex)
            {
                Debug.LogError("Connection Failed Due To Exception - " + ex.Message);
                m_ConStatus = ConnectionStatus.failed;
                Failed = true;
            }

            if (!Failed)
            {
                Debug.Log("ARDI Server '" + ServerName + "' Verified");

                TmpServerName = WebServerURL + ":" + WebPortNumber;

                // WOOT.  Great success...
                // Add this to the list of servers...

                AddToServerList(CompleteURL);

                // Check if we're needing to select a site...
                bool SiteNeeded = false;
                // A site choice is needed only when there is more than one sub-site and the URL
                // does not already contain "/s/". For example, "srv:8080/s/a" goes straight on.
                if (SubSites != null && SubSites.Count > 1 && WebServerURL.IndexOf("/s/") == -1)
                {
                    SiteNeeded = true;
                }

                // Quiet is set by ConnectSite, so connecting to a sub-site does not replace the
                // stored server name; AddToServerList also returns early then.
                if (!Quiet)
                {
                    // The login is not kept: the stored server asks for it again.
                    PlayerPrefs.SetString("ServerName", FullServerName.Substring(FullServerName.LastIndexOf('@') + 1));
                }

                if (!SiteNeeded)
                {
                    // Set before authentication; the branches below replace it with authenticating
                    // and then the final status.
                    m_ConStatus = ConnectionStatus.connected;
                    // The rings setting is kept under this server's key, known only now.
                    if (GetComponent<PropertyDisplay>() != null) GetComponent<PropertyDisplay>().Init();

                    // Check if we need to ascertain the subscription host

                    try {

                        // Cuts at the first ':' or '/', whichever comes first. "srv:8080/s/a" has
                        // ':' at 3 and '/' at 8, so the result is "srv"; "srv/s/a" has no ':', so
                        // it is cut at the '/' to give "srv".
                        if (SubscriptionHost == String.Empty)
                        {
                            SubscriptionHost = WebServerURL;

                            Debug.Log("Initial Host Name: " + WebServerURL);

                            int COL = SubscriptionHost.IndexOf(':');
                            int SLH = SubscriptionHost.IndexOf('/');

                            if (COL == -1 || (SLH != -1 && SLH < COL))
                            {
                                COL = SLH;
                            }

                            if (COL >= 0)
                            {
                                SubscriptionHost = SubscriptionHost.Substring(0, COL);
                            }

                            Debug.Log("Simplified Subscription Host Name: " + SubscriptionHost);
                        }
                        else
                        {
                            Debug.Log("Subscription Host Name: " + SubscriptionHost);
                        }
                    }
                    catch
                    {
                        Debug.LogError("WTF?");
                    }

                    // Go for Authentication if required...

                    if (Username != String.Empty)
                    {
                        // The form goes to WebURL, which now equals WebServerURL because the port
                        // was reset to 80.
                        Debug.Log("Authenticating With Credentials " + Username + " @ http://" + ServerName + "/api/auth");

                        WWWForm Frm = new WWWForm();
                        Frm.AddField("username", Username);
                        Frm.AddField("password", Password);

                        www = new WWW("http://" + WebURL + "/api/auth", Frm);
                        m_ConStatus = ConnectionStatus.authenticating;

                        yield return www;

                        // On a transport error the client still gets in as a guest when the server
                        // does not require auth.
                        if (!String.IsNullOrEmpty(www.error))
                        {
                            // Failed to connect...
                            Debug.LogError("Authentication Query Failed - " + www.error);

                            // Are we allowed to connect without showing login?

                            if (!AuthRequired)
                            {
                                // We can actually go all the way in...
                                m_Connected = true;

                                if (ButtonAnimator != null)
                                {
                                    ButtonAnimator.SetBool("Connected", true);
                                }
                            }

                            // We're no longer logged in
                            m_Authenticated = false;
                        } else
                        {
                            // We need to interpret the response
                            Debug.Log("Authentication Response Received");

                            // Do an XML thing on it...
                            XmlDocument D = new XmlDocument();
                            D.XmlResolver = null;
                            // LoadXml here is not inside a try block, so a malformed auth reply
                            // throws out of the coroutine and leaves the status at authenticating.
                            D.LoadXml(www.text);

                            XmlNodeList Lst = D.GetElementsByTagName("error");

                            // An error element means the login was refused. The guest rule is the
                            // same as for a transport error.
                            if (Lst.Count > 0)
                            {
                                // Login Failed...
                                Debug.LogError("Authentication Failed");

                                if (!AuthRequired)
                                {
                                    // We can actually go all the way in...
                                    m_Connected = true;

                                    if (ButtonAnimator != null)
                                    {
                                        ButtonAnimator.SetBool("Connected", true);
                                    }
                                }

                                // We're no longer logged in
                                m_Authenticated = false;
                            }
                            else
                            {
                                // Authentication code good - check it out...
                                Lst = D.GetElementsByTagName("authcode");

                                // m_AuthCode is set before ConnectionComplete so that the
                                // follow-up requests can use it. A reply with neither error nor
                                // authcode leaves m_Connected false, which ends in authrequired.
                                if (Lst.Count > 0)
                                {
                                    m_Connected = true;
                                    
                                    if (ButtonAnimator != null)
                                    {
                                        ButtonAnimator.SetBool("Connected", true);
                                    }

                                    m_Authenticated = true;
                                    m_AuthCode = Lst[0].InnerText;

                                    ConnectionComplete();
                                }

                                // Any level other than builder or admin, or a missing level, gives
                                // neither right.
                                m_CanEdit = false;
                                m_Admin = false;

                                // Check if we're administrator-level...
                                Lst = D.GetElementsByTagName("level");

                                // Check We're an admin...
                                if (Lst.Count > 0)
                                {
                                    if (Lst[0].InnerText == "builder")
                                    {
                                        m_CanEdit = true;
                                        m_Admin = false;
                                    }

                                    if (Lst[0].InnerText == "admin")
                                    {
                                        m_CanEdit = true;
                                        m_Admin = true;
                                    }
                                }
                            }
                        }

                        // A refused login asks for the login again; a guest goes on without one
                        m_ConStatus = m_Connected ? ConnectionStatus.connected : ConnectionStatus.authrequired;
                        // The authenticated path has already called ConnectionComplete, so this
                        // guard limits the second call to guests.
                        if (m_Connected && !m_Authenticated) ConnectionComplete();
                    }
                    else if (AuthRequired)
                    {
                        // There are no credentials to try, so m_Connected stays false until a
                        // login is supplied.
                        m_ConStatus = ConnectionStatus.authrequired;
                    }
                    else
                    {
                        // No need for site...it's cool...  Get connected...

                        Debug.Log("Authorisation Not Required - Connection Successful!");
                        m_Connected = true;

                        if (ButtonAnimator != null)
                        {
                            ButtonAnimator.SetBool("Connected", true);
                        }

                        ConnectionComplete();
                    }
                }
                else
                {
                    // The button shows connected while m_Connected stays false. Connecting through
                    // ConnectSite with a chosen sub-site URL is what moves things on.
                    m_ConStatus = ConnectionStatus.selecting;
                    Debug.Log("User needs to select a site before continuing...");

                    if (ButtonAnimator != null)
                    {
                        ButtonAnimator.SetBool("Connected", true);
                    }
                }
            }
        }
    }

    /// <summary>
    ///  ANYTHING THAT REQUIRES THE AUTH CODE GOES IN HERE
    /// </summary>

    private void ConnectionComplete()
    {
        // Both requests run at the same time and build their URLs from WebURL.
        StartCoroutine(RequestSystemConfig());
        StartCoroutine(GetPersistentData());
    }

    public string Sign(string URL)
    {
        if (m_AuthCode != null && m_AuthCode != String.Empty)
        {
            // Actually sign the packet...
            int QPos = URL.IndexOf('?');
            
            if (QPos == -1)
            {
                URL = URL + "?apicode=" + m_AuthCode;
            }
            else
            {
                URL = URL + "&apicode=" + m_AuthCode;
            }
        }

        return URL;
    }

    public bool ConnectionChanged = false;

    /// <summary>
    /// Compares the raw argument with WebServerURL, which after a connection holds host:port/path.
    /// The default "" therefore sets ConnectionChanged whenever WebServerURL is non-empty, and
    /// nothing here sets it back to false.
    /// </summary>
    public void Reconnect(string Server = "")
    {
        if (Server != WebServerURL)
        {
            ConnectionChanged = true;
        }

        Connect(Server);
    }

    /// <summary>
    /// An empty Server reuses the current WebServerURL and WebPortNumber without parsing them
    /// again. Quiet is cleared, so a successful connect saves the address.
    /// </summary>
    public void Connect(string Server = "")
    {
        Quiet = false;

        Server = Server.Trim();

        // Break server apart and get the port number

        if (Server != String.Empty)
        {
            ConnectNamedServer(Server);
        }

        // Stops an earlier attempt so that only one coroutine writes the connection fields.
        if (ConnectionCR != null)
        {
            StopCoroutine(ConnectionCR);
        }

        ConnectionCR = null;

        ConnectionCR = StartCoroutine(ConnectToServer());
    }

    /// <summary>
    /// Unlike Connect, the argument is not trimmed, and Quiet stays true until Connect runs again.
    /// While it is true, a verified server is neither added to the recent list nor saved as the
    /// stored server.
    /// </summary>
    public void ConnectSite(string Server = "")
    {
        Quiet = true;

        if (Server != String.Empty)
        {
            ConnectNamedServer(Server);
        }

        if (ConnectionCR != null)
        {
            StopCoroutine(ConnectionCR);
        }

        ConnectionCR = null;
        
        ConnectionCR = StartCoroutine(ConnectToServer());
    }

    void OnDestroy()
    {
        if (MonitorThread != null)
        {
            MonitorThread.Abort();
        }
    }

    IEnumerator RequestSystemConfig()
    {
        // Send the request to connect...
        WWW www = new WWW("http://" + WebURL + "/api/getconfiguration");

        yield return www;

        LoadSystemConfig(www.text);

        Debug.Log("System Configuration Successfully Loaded.");
        yield break;
    }

    /// <summary>
    /// Energy and AreaOfEffect are true whenever their attribute is present, whatever its value.
    /// </summary>
    public class Prop
    {
        public string Name;
        public int ID;
        public string Type;
        public bool AreaOfEffect;
        public bool Energy;
    }

    public List<Prop> ARDIProperties = new List<Prop>();

    /// <summary>
    /// Colour stays white unless the relationship element has a colour attribute.
    /// </summary>
    public class Rel
    {
        public string Name;
        public int ID;
        public string Upstream;
        public string Downstream;
        public Color Colour = Color.white;

        
    }

    public List<Rel> ARDIRelationships = new List<Rel>();

    /// <summary>
    /// Returns the first entry whose name or decimal ID equals S, so "12" finds ID 12 unless an
    /// earlier entry is named "12". Returns null when nothing matches.
    /// </summary>
    public Rel GetRelationshipFromName(string S)
    {
        foreach (Rel R in ARDIRelationships)
        {
            if (R.Name == S)
                return R;

            if (R.ID.ToString() == S)
                return R;
        }

        return null;
    }

    /// <summary>
    /// Uses the same name-or-ID matching and null result as GetRelationshipFromName.
    /// </summary>
    public Prop GetPropertyFromName(string S)
    {
        foreach (Prop R in ARDIProperties)
        {
            if (R.Name == S)
                return R;

            if (R.ID.ToString() == S)
                return R;
        }

        return null;
    }

    /// <summary>
    /// Both lists are cleared first. An exception partway through keeps the entries added before
    /// it, and a failure among the properties means no relationships are loaded.
    /// </summary>
    private void LoadSystemConfig(string S)
    {
        Debug.Log(S);
        ARDIProperties.Clear();
        ARDIRelationships.Clear();
        XmlDocument D = new XmlDocument();
        D.XmlResolver = null;

        try
        {
            D.LoadXml(S);

            XmlNodeList lst = D.GetElementsByTagName("property");

            foreach (XmlNode xn in lst)
            {                
                Prop P = new Prop();                
                P.Name = xn.Attributes["name"].Value;
                P.Type = xn.Attributes["type"].Value;
                P.ID = int.Parse(xn.Attributes["id"].Value);

                // Only the attribute's presence is checked, so energy="no" still sets Energy to
                // true.
                XmlNode T = xn.Attributes.GetNamedItem("energy");

                if (T != null)
                {
                    P.Energy = true;
                }

                T = xn.Attributes.GetNamedItem("aoe");

                if (T != null)
                {
                    P.AreaOfEffect = true;
                }

                ARDIProperties.Add(P);
            }

            lst = D.GetElementsByTagName("relationship");

            foreach (XmlNode xn in lst)
            {                
                Rel R = new Rel();
                R.ID = int.Parse(xn.Attributes["id"].Value);
                R.Name = xn.Attributes["name"].Value;
                R.Upstream = xn.Attributes["upname"].Value;
                R.Downstream = xn.Attributes["downname"].Value;

                XmlNode T = xn.Attributes.GetNamedItem("colour");

                if (T != null)
                {
                    R.Colour = HexToRGB(T.Value);
                }

                ARDIRelationships.Add(R);
            }
        }
        catch (Exception ex)
        {
            Debug.Log("Exception - " + ex.Message + " / " + ex.StackTrace);
        }
    }

    /// <summary>
    /// val must be between 0 and 15; any other value throws IndexOutOfRangeException.
    /// </summary>
    string GetHex(int val)
    {
        string HexDigits = "0123456789ABCDEF";
        return "" + HexDigits[val];
    }

    /// <summary>
    /// Accepts either case; any character that is not a hex digit maps to 0 instead of failing.
    /// </summary>
    int HexToInt(char hex)
    {
        switch (hex)
        {
            case '0':
                return 0;
            case '1':
                return 1;
            case '2':
                return 2;
            case '3':
                return 3;
            case '4':
                return 4;
            case '5':
                return 5;
            case '6':
                return 6;
            case '7':
                return 7;
            case '8':
                return 8;
            case '9':
                return 9;
            case 'A':
                return 10;
            case 'a':
                return 10;
            case 'B':
                return 11;
            case 'b':
                return 11;
            case 'C':
                return 12;
            case 'c':
                return 12;
            case 'D':
                return 13;
            case 'd':
                return 13;
            case 'E':
                return 14;
            case 'e':
                return 14;
            case 'F':
                return 15;
            case 'f':
                return 15;
            default:
                return 0;
        }
    }

    /// <summary>
    /// Example: "#FF8000" gives R = (15 + 15*16)/255 = 1, G = (0 + 8*16)/255 ≈ 0.502 and B = 0.
    /// Only the first six digits are read and alpha is always 1. Fewer than six digits, or "#" on
    /// its own, throws IndexOutOfRangeException, which LoadSystemConfig catches.
    /// </summary>
    Color HexToRGB(string color)
    {
        if (color == String.Empty)
        {
            color = "FFFFFF";
        }

        if (color[0] == '#')
        {
            color = color.Substring(1);
        }

        float R = (HexToInt(color[1]) + HexToInt(color[0]) * 16.0f) / 255.0f;
        float G = (HexToInt(color[3]) + HexToInt(color[2]) * 16.0f) / 255.0f;
        float B = (HexToInt(color[5]) + HexToInt(color[4]) * 16.0f) / 255.0f;

        return new Color { r = R, g = G, b = B, a = 1.0f };
    }
}
