/*
 * Gates environment building on a server connection and reports progress to the hosting page.
 * Start disables both builders, reads --asset, --server and --script from the command line, and
 * takes the server from the argument or from the saved "VEServerName" preference. It sets
 * RequestServerName when neither gives one. SetServerName and SetServerAndAsset pass the address
 * to ARDIServer.Connect, but only while its WebServerURL is still empty. Update enables a builder
 * once connected and calls the page's VEReady when loading ends, while the ShowAsset methods look
 * up assets by numeric ID through SearchIndex.
 */
using System;
using UnityEngine;

public class VEWebComms : MonoBehaviour
{
    public OptimisedEnvBuild         Builder;
    public DynamicEnvBuild           DynBuilder;

    public int      DefaultAsset = -1;
    public string   DefaultURL = "localhost";
        
    public string   AutoStartScript = null;

    private string ServerName = string.Empty;
    private string TmpServer = string.Empty;

    private bool Loading;
    /// <summary>
    /// Set when a builder is enabled and cleared on the next frame, which Update then skips
    /// entirely.
    /// </summary>
    private bool JustLoading;
    /// <summary>
    /// Stays true from the moment a builder is enabled until a builder reports IsLoading false, so
    /// VEReady is sent once per enabling.
    /// </summary>
    private bool WasLoading;
    private bool RequestServerName;
    private ARDIServer AS;
    private bool MainAssetSet;
    private bool Loaded;

    public void Start()
    {
        Debug.Log("Starting Web Comms Module");
        this.AS = DataCore.GetCore().GetComponent<ARDIServer>();

        if (this.Builder != null)
        {
            // Builders start disabled, and Update enables one only after the connection is up.
            this.Builder.enabled = false;
        }

        if (this.DynBuilder != null)
        {
            this.DynBuilder.enabled = false;
        }

        Debug.Log("This is not the true web player - ask for the server!");

        string[] SystemArgs = System.Environment.GetCommandLineArgs();

        string Server = null;

        // Each flag takes the following argument as its value, e.g. "--server host:8080 --asset
        // 42". A flag in last place indexes past the array and the empty catch drops it, as it
        // does a non-numeric --asset value.
        for (int i = 0; i < SystemArgs.Length; i++)
        {
            if (SystemArgs[i] == "--asset")
            {
                try
                {
                    SetMainAsset(SystemArgs[i + 1]);
                }
                catch
                {
                }
            }

            if (SystemArgs[i] == "--server")
            {
                try
                {
                    Server = SystemArgs[i + 1];
                }
                catch
                {
                }
            }


            if (SystemArgs[i] == "--script")
            {
                try
                {
                    AutoStartScript = SystemArgs[i+1];
                }
                catch
                {
                }
            }
        }


        if (AutoStartScript != null)
            (Builder != null ? Builder : DynBuilder).AutoScript = AutoStartScript;

        if (Server != null)
            SetServerName(Server);

        this.AS.ConnectionRequired = true;
        this.AS.Passive = false;

        TmpServer = string.Empty;

        try
        {
            // The saved preference is read only when no --server argument was given. PlayerPrefs
            // returns an empty string for a missing key, which sends Start into the
            // RequestServerName branch.
            if (Server == null)
            {
                TmpServer = PlayerPrefs.GetString("VEServerName");
            }
        }
        catch
        {
        }

        if (TmpServer != string.Empty )
        {
            SetServerName(TmpServer);
        }
        else
        {
            this.RequestServerName = true;
            this.AS.Passive = false;

        }
    }

    public void SetServerName( string S )
    {
        this.ServerName = S;
        Debug.Log("Setting Server Name To " + S);

        string[] Tokens = S.Split(':');
        string Server = Tokens[0];
        int Port = 80;

        if (Tokens.Length > 1)
        {
            Port = int.Parse(Tokens[1].Split('/')[0]);
        }

        // The whole string, port and path included, goes to Connect, and only while the ARDIServer
        // has no WebServerURL. Later calls just update ServerName.
        if (AS.WebServerURL == string.Empty)
        {
            AS.Connect(S);
        }
    }

    public void SetServerAndAsset( string S )
    {
        string Asset = DefaultAsset.ToString();
        // Input has the form "server|asset": "host:8080|42" gives ServerName "host:8080" and asset
        // "42". Without a '|', the asset falls back to DefaultAsset, which is "-1" unless changed.
        string[] Tokens = S.Split('|');

        this.ServerName = Tokens[0];

        Debug.Log("Setting Server Name To " + S);
        if ( Tokens.Length > 1 )
        {
            Asset = Tokens[1];
        }

        S = Tokens[0];

        Tokens = S.Split(':');
        string Server = Tokens[0];
        int Port = 80;


        if (Tokens.Length > 1)
        {
            Port = int.Parse(Tokens[1].Split('/')[0]);
        }

        if (AS.WebServerURL == string.Empty)
        {
            AS.Connect(S);
        }

        this.SetMainAsset(Asset);
    }

    public void SetMainAsset( string S )
    {
        if (this.Builder != null)
        {
            // int.Parse throws on a non-numeric S before MainAssetSet is set. When both builders
            // are assigned, both receive the same asset.
            this.Builder.AroundAsset = int.Parse(S);
        }

        if (this.DynBuilder != null)
        {
            this.DynBuilder.AroundAsset = int.Parse(S);
        }

        this.MainAssetSet = true;

        Debug.LogWarning("Building Environment Around Asset " + S);
    }

    private void NavigateTo( GameObject G )
    {
        Identity I = G.GetComponent<Identity>();

        // The target is the Identity name prefixed with '*', so G must carry an Identity
        // component.
        string XMLCamNav = "<script><scriptperspective target=\"*" + I.Name + "\" angle=\"auto\"/></script>";
        
        Debug.Log("Running " + XMLCamNav);

        ScriptSystem SS = ScriptSystem.RunScript(XMLCamNav);

        SS.CameraReturn = ScriptSystem.CameraOnFinish.leave;
        SS.DebugMode = true;

    }

    public void ShowAssetID(string ID)
    {
        SearchIndex SI = DataCore.GetCore().GetComponent<SearchIndex>();

        SearchIndex.SearchResult[] Results = SI.SearchForID(int.Parse(ID));

        MapUI UI = Camera.main.GetComponent<MapUI>();

        // Only the first match is used. An ID with no match does nothing, and a non-numeric ID
        // throws in int.Parse.
        if (Results.Length > 0)
        {
            NavigateTo(Results[0].GO);
        }
    }

    public void ShowAssetRelationships(string ID)
    {
        SearchIndex SI = DataCore.GetCore().GetComponent<SearchIndex>();

        // Unlike ShowAssetID, this creates a SearchIndex on the core object and reloads it when
        // none exists.
        if (SI == null)
        {
            SI = DataCore.GetCore().AddComponent<SearchIndex>();
            SI.Reload();
        }

        SearchIndex.SearchResult[] Results = SI.SearchForID(int.Parse(ID));

        MapUI UI = Camera.main.GetComponent<MapUI>();

        if (Results.Length > 0)
        {
            RelationshipDetails RD = DataCore.GetCore().GetComponent<RelationshipDetails>();
            RD.Target = Results[0].GO;
            RD.LoadDetail();
        }
    }

    private void Update()
    {
        // The frame right after a builder is enabled is skipped whole, so the builder runs a frame
        // of its own before its IsLoading is read.
        if(JustLoading == true)
        {
            JustLoading = false;
            return;
        }

        if(WasLoading == true)
        {
            bool Flag = false;

            // Either assigned builder reporting IsLoading false counts as finished. VEReady then
            // goes to the hosting page through Application.ExternalCall.
            if ((this.Builder != null && !this.Builder.IsLoading) ||
                (this.DynBuilder != null && !this.DynBuilder.IsLoading))
            {
                Flag = true;
            }

            if(Flag == true)
            {
                WasLoading = false;
                Loading = false;
                Application.ExternalCall("VEReady");
            }
        }

        if(AS.Connected == true)
        {
            // Outside the web player the connection alone is enough; in the web player an asset
            // must also have been set through SetMainAsset.
            if((Application.isWebPlayer == false) || (MainAssetSet == true))
            {
                // Builder is preferred, and DynBuilder is used only when Builder is unassigned. If
                // a builder is enabled on frame N, frame N+1 is skipped and IsLoading is polled
                // from frame N+2 on.
                if (this.Builder != null)
                {
                    if (this.Builder.enabled == false)
                    {
                        this.Builder.gameObject.SetActive(true);
                        this.Builder.enabled = true;
                        JustLoading = true;
                        Loading = true;
                        WasLoading = true;
                    }
                }
                else
                {
                    if (this.DynBuilder.enabled == false)
                    {
                        Debug.Log("Enabling Builder!");
                        this.DynBuilder.gameObject.SetActive(true);
                        this.DynBuilder.enabled = true;
                        JustLoading = true;
                        Loading = true;
                        WasLoading = true;
                    }

                }
            }

        }
    }
}
