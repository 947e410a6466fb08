/*
 * Keeps a line-based TCP connection to a collaboration server on a background thread and turns the
 * pipe-delimited messages it receives into state changes on the main thread. ClientThread first
 * tries Address and Port if Address is set, then optionally a server found by autodiscovery, and
 * appends every line it reads to Incoming under a lock. Update drains those lines each frame and
 * passes them to Execute. Execute refreshes the user, room and member lists, queues scripts,
 * records share requests and the subscriber count, and forwards matching messages to the Sharable
 * modules. Outgoing commands are written through Wrtr, which is only set once a connection has
 * been made.
 */
using UnityEngine;
using System.Net.Sockets;
using System;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using System.Net;

public class ARCCCollaboration : MonoBehaviour {

    /// <summary>
    /// One entry of the user list rebuilt from each USER message.
    /// </summary>
    public class UserDetail
    {
        public string Name;
        public int ID;
    }

    /// <summary>
    /// Passed to the autodiscovery client as the server name to look for.
    /// </summary>
    public string ServerName = "SiteSight";
    /// <summary>
    /// Tried first on every pass of the connection loop; an empty string skips straight to
    /// autodiscovery.
    /// </summary>
    public string Address;
    public int Port = 5225;
    /// <summary>
    /// Written by the network thread and read by other code through Connected.
    /// </summary>
    private bool m_Connected = false;
    public bool Connected { get { return m_Connected; } }

    /// <summary>
    /// A SHARE or CAST message kept in ShareRequests for other code to read; From is "!" for a
    /// CAST.
    /// </summary>
    public class ShareRequest
    {
        public string From = string.Empty;
        public string Action = string.Empty;
        public string Params = string.Empty;
    }

    [HideInInspector]
    public string WebServerURL = string.Empty;
    [HideInInspector]
    public int WebPortNumber;
    [HideInInspector]
    public string RoomName = string.Empty;
    /// <summary>
    /// Set by a UID message; stays -1 until one arrives or when its value does not parse.
    /// </summary>
    [HideInInspector]
    public int UserID = -1;
    [HideInInspector]
    public string Username;
    TcpClient Client;
    /// <summary>
    /// When true, the loop only retries Address and never looks for a server by autodiscovery.
    /// </summary>
    public bool DisableAutoscan = false;

    Thread MonitorThread;
    /// <summary>
    /// Shared writer for all outgoing commands; the network thread replaces it on each new
    /// connection, so commands go to whichever connection is current.
    /// </summary>
    TextWriter Wrtr;

    [HideInInspector]
    public List<Sharable> Modules = new List<Sharable>();
    [HideInInspector]
    public List<ShareRequest> ShareRequests = new List<ShareRequest>();
    /// <summary>
    /// Filled by Execute and emptied by Update, both on the main thread.
    /// </summary>
    List<ActionDesc> ActionQueue = new List<ActionDesc>();
    // Lines read by the network thread, run by Update on the main thread.
    List<string> Incoming = new List<string>();

    [HideInInspector]
    public List<string> Rooms = new List<string>();
    [HideInInspector]
    public List<UserDetail> Users = new List<UserDetail>();
    [HideInInspector]
    public List<string> RoomMembers = new List<string>();
    [HideInInspector]
    public List<string> AllowedUsers = new List<string>();

    /// <summary>
    /// Latest count from SUBC; Update compares it with OldSubscribers so the remote-control mode is
    /// set only when the count changes.
    /// </summary>
    int Subscribers = 0;
    int OldSubscribers = 0;

	// Use this for initialization
	void Start ()
    {
        // Restores the saved name so the HDSK handshake can log in again without user input.
        Username = UnityEngine.PlayerPrefs.GetString("ARCCUsername", string.Empty);

		// Lines the thread reads wait in Incoming until Update runs, and Update runs only after
		// Start returns, so every module is initialised before any message reaches it.
		MonitorThread = new Thread(new ThreadStart(ClientThread));
		MonitorThread.Start();
        
        Modules.Add(new SharablePins());
        Modules.Add(new SharableLocation());
        Modules.Add(new SharableSelectedObject());
        Modules.Add(new SharableSelectedObjectAR());
        Modules.Add(new SharableViewpoint());
        Modules.Add(new SharableRoom());

        foreach (Sharable S in Modules)
            S.Initialise();
	}

    private class ActionDesc
    {
        public enum ActionType
        {
            Script, Property
        }

        public ActionType Action;
        public string ParamA;
        public string ParamB;
    }
	
    // Update is called once per frame
    void Update()
	{
        string[] Lines;
        // Copying and clearing under the lock lets the network thread keep appending while these
        // lines run; a line that throws is logged and the rest still run.
        lock (Incoming) { Lines = Incoming.ToArray(); Incoming.Clear(); }
        foreach (string L in Lines)
        {
            try { Execute(L); }
            catch (Exception E) { Debug.Log("Bad Collaboration Message: " + L + " " + E.Message); }
        }

        // Only Script entries are acted on; queued scripts start with camera control off and leave
        // the camera where it is when they finish.
        foreach (ActionDesc A in ActionQueue)
        {
            if(A.Action == ActionDesc.ActionType.Script)
            {
                Debug.Log("Launching Script: " + A.ParamA);
                ScriptSystem SS = ScriptSystem.RunScript(A.ParamA);
                SS.CameraControl = false;
                SS.CameraReturn = ScriptSystem.CameraOnFinish.leave;
            }
        }
        ActionQueue.Clear();

        // Example: after SUBC|3 with an old count of 0 the mode becomes Broadcasting, and a later
        // SUBC|0 sets it back to None.
        if(Subscribers != OldSubscribers)
        {
            OldSubscribers = Subscribers;

            ARCRemoteControl RC = DataCore.GetCore().GetComponent<ARCRemoteControl>();
            if(RC == null)
            {
                // OldSubscribers is already updated, so without a remote control the mode is not
                // tried again until the count changes once more.
                return;
            }

            if(Subscribers > 0)
            {
                RC.Mode = ARCRemoteControl.ControlMode.Broadcasting;
            } else {
                RC.Mode = ARCRemoteControl.ControlMode.None;
            }
        }
	}

    public void Always(string User)
    {
        AllowedUsers.Add(User);
    }

    public void RoomCreate(string Name)
    {
        // Each command is one line of a four-letter code, a pipe and the argument; Flush sends it
        // at once instead of leaving it buffered.
        Wrtr.WriteLine("RMCT|" + Name);
		Wrtr.Flush();
    }

    public void Login(string Name)
    {
        Wrtr.WriteLine("LGIN|" + Name);
		Wrtr.Flush();
        // Kept so that the next HDSK handshake, after a reconnect, logs in with this name.
        Username = Name;
    }

    public void RoomJoin(string Name)
    {
        Wrtr.WriteLine("RMJO|" + Name);
		Wrtr.Flush();
    }

    public void SendScript(string Script)
    {
        Wrtr.WriteLine("SCRP|" + Script);
		Wrtr.Flush();
    }

    public void SendText(string txt)
    {
        // Sends the line as given, with no command code added.
        Wrtr.WriteLine(txt);
		Wrtr.Flush();
    }

    void OnDestroy()
    {
        //Quitting
        if(MonitorThread != null)
            MonitorThread.Abort();

        // Closing the client also closes the stream the network thread was reading from.
        if (Client != null)
			if (Client.Connected)
				Client.Close ();
    }

    void AddScriptAction(string Script)
    {
        ActionDesc AD = new ActionDesc();
        AD.Action = ActionDesc.ActionType.Script;
        AD.ParamA = Script;

        ActionQueue.Add(AD);
    }

	//Monitor Thread Function
	void ClientThread()
	{
		//retry
		while (true)
        {
            // Each pass tries the configured address, then autodiscovery, then waits a second
            // before starting over.
            if (Address != string.Empty)
            {
                try
                {
                    Client = new TcpClient();
                    Client.Connect(Address, Port);

                    try
                    {
                        Debug.Log("Connected To Collaboration Server!");
                        m_Connected = true;

                        Stream str = Client.GetStream();

                        TextReader rdr = new StreamReader(str);
                        Wrtr = new StreamWriter(str);

                        string Current;

                        // ReadLine blocks until a line arrives and returns null when the server
                        // closes the stream, which ends this connection and lets the loop move on.
                        while ((Current = rdr.ReadLine()) != null)
                            lock (Incoming) Incoming.Add(Current);
                        m_Connected = false;
                        Client.Close();
                    }
                    catch (Exception D)
                    {
                        Debug.Log(D.Message + " " + D.StackTrace);
                        m_Connected = false;
                    }
                }
                catch (Exception)
                {
                }
            }

            //Autodiscovery
            if (!DisableAutoscan)
            {
                Debug.Log("Beginning Scan...");
                ARCC.AutoDiscoveryClient.ServerDetails details = null;

                try
                {
                    ARCC.AutoDiscoveryClient detector = new ARCC.AutoDiscoveryClient();
                    detector.ServerName = ServerName;

                    // Returns null when no server answered, which skips the connection attempt
                    // below.
                    details = detector.GetRunningServer();
                }
                catch (Exception E)
                {
                    Debug.Log("Auto-detect broadcast failed: " + E.Message);
                }

                if (details == null)
                    Debug.Log("No Servers Repiled To Auto-Detect Broadcast");
                else
                    Debug.Log("Got a server! What's the problem?");

                if (details != null)
                    WebServerURL = details.Endpoint.Address.ToString();

                if (details != null)
                {
                    try
                    {
                        Client = new TcpClient();
                        Client.Connect(details.Endpoint);

                        try
                        {
                            WebPortNumber = details.WebServerPort;
                            // A zero web port leaves the host already taken from the endpoint
                            // above.
                            if (WebPortNumber != 0)
                                WebServerURL = details.Endpoint.Address.ToString();

                            Debug.Log("Connected To Discovered Collaboration Server!");
                            m_Connected = true;

                            Stream str = Client.GetStream();

                            TextReader rdr = new StreamReader(str);
                            Wrtr = new StreamWriter(str);

                            string Current;
 
                            while ((Current = rdr.ReadLine()) != null)
                                lock (Incoming) Incoming.Add(Current);
                            m_Connected = false;
                            Client.Close();
                        }
                        catch (Exception D)
                        {
                            Debug.Log(D.Message + " " + D.StackTrace);
                            m_Connected = false;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

            }
            // Paces reconnection, which would otherwise spin when the server is down.
            Thread.Sleep(1000);
        }
    }

    /// <summary>
    /// Splits on '|' and matches the first field against each code in turn; the checks are separate
    /// ifs, so a code handled here is still offered to the modules at the end. A field that is
    /// missing or does not parse throws out to Update, which logs the line.
    /// </summary>
    public void Execute(string Ln)
    {
        string[] Splt = Ln.Split('|');
        Debug.Log("Incoming Collaboration Message: " + Ln);

        if (Splt[0] == "HDSK")
        {
            // Example: "HDSK|srv|2" logs server srv at version 2.
            Debug.Log("Logged Into " + Splt[1] + " version " + Splt[2]);
            Wrtr.Flush();

            if(Username != string.Empty)
                Login(Username);
        }

        //Login Details
        if (Splt[0] == "UID")
        {
            try
            {
                UserID = int.Parse(Splt[1]);
            }
            catch
            {

            }
        }

        //Refresh User List
        if(Splt[0] == "USER")
        {
            Debug.Log("Got New User List");

            Users.Clear();
            // Fields from index 2 are ID and name pairs; "USER|2|5|a|7|b" gives users 5 a and 7 b.
            // An odd number of trailing fields throws after the earlier pairs were added.
            for(int x = 2; x < Splt.Length;x+=2)
            {
                UserDetail UD = new UserDetail();
                UD.ID = int.Parse(Splt[x]);
                UD.Name = Splt[x+1];
                Users.Add(UD);
            }

            Debug.Log(Ln);
        }

        //Refresh Room List
        if (Splt[0] == "ROOM")
        {
            Debug.Log("Got New Room List");

            Rooms.Clear();
            // The field at index 1 is skipped; every field after it is one room name.
            for (int x = 2; x < Splt.Length; x++)
            {
                Rooms.Add(Splt[x]);
            }

            Debug.Log(Ln);
        }

        //Refresh Room Member List
        if (Splt[0] == "RMBR")
        {
            Debug.Log("Got New Room Member List");

            RoomMembers.Clear();
            for (int x = 2; x < Splt.Length; x++)
            {
                RoomMembers.Add(Splt[x]);
            }

            Debug.Log(Ln);
        }

        //Name of new room
        if (Splt[0] == "RMNM")
        {
            Debug.Log("Room Change!");

            // Only the second field is read; anything after it is ignored.
            RoomName = Splt[1];

            Debug.Log(Ln);
        }

        //Process Script from remote connection
        if (Splt[0] == "SCRP")
        {
            Debug.Log("Incoming Script Request");

            Debug.Log(Ln);

            // Substring(5) drops "SCRP|" but keeps any later pipes, so the script text arrives
            // whole.
            AddScriptAction("<script>" + Ln.Substring(5) + "</script>");
        }

        //Process Sharing Request
        if (Splt[0] == "SHARE")
        {
            ShareRequest SR = new ShareRequest();
            SR.From = Splt[1];
            SR.Action = Splt[2];
            // Re-joining keeps pipes inside the parameters; "SHARE|a|pin|1|2" gives From a, Action
            // pin, Params "1|2".
            if (Splt.Length >= 4)
                SR.Params = string.Join("|", Splt, 3, Splt.Length - 3);

            ShareRequests.Add(SR);
        }

        //Process Broadcast
        if(Splt[0] == "CAST")
        {
            ShareRequest SR = new ShareRequest();
            SR.From = "!";
            SR.Action = Splt[1];
            // Same as SHARE but without a sender field, so parameters start one field earlier.
            if (Splt.Length >= 3)
                SR.Params = string.Join("|", Splt, 2, Splt.Length - 2);

            ShareRequests.Add(SR);
        }

        //Number of subscribers
        if(Splt[0] == "SUBC")
        {
            Subscribers = int.Parse(Splt[1]);
        }

        foreach (Sharable S in Modules)
        {
            // The module gets everything after the code, so "CODE|x|y" passes "x|y"; a module that
            // throws is logged and the remaining modules still run.
            if (S.GetShareCode() == Splt[0])
            {
                Debug.Log("Executing Sharing Function: " + S.GetShareCode());

                try
                {
                    S.IncomingShare(string.Join("|", Splt, 1, Splt.Length - 1));
                }
                catch (Exception E)
                {
                    Debug.Log("Share Failed: " + E.Message);
                }
            }

        }
    }
}
