/*
 * Downloads an environment model and one asset model from the web server once the server name is
 * known, builds both from OBJ text, and hands the asset to DynamicObjectPlacement so the user can
 * place it. Update starts both requests, and the asset waits for the environment because it is
 * parented to it. OnGUI shows a progress box until the environment has loaded.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EnvOnlyBuild : MonoBehaviour
{
    GameObject Environment;
    public Material DrawnIn;
    public Material Asset;

    public LayerMask CollisionLayer;
    public int CollisionLayerNumber;

    public int ObjectCollisionLayer;

    string ServerName;
    bool Complete;

    int InitialTotal;

    void Start()
    {
        // Levels and InitialTotal start equal, so the progress bar starts empty.
        InitialTotal = Levels = 1;
    }

    /// <summary>
    /// The asset is parented to Environment, so a reply that comes first waits for the
    /// environment.
    /// </summary>
    IEnumerator RequestObjectModel(object[] para)
    {
        string ID = (string)para[0];

        Debug.Log("Requesting http://" + ServerName + "/api/getobjmodel.php?id=" + ID);

        WWW www = new WWW("http://" + ServerName + "/api/getobjmodel.php?id=" + ID);

        yield return www;
        while (Environment == null)
            yield return null;

        LoadObject(www.text);
    }

    IEnumerator RequestEnvironmentModel(object[] para)
    {
        int ID = (int)para[0];

        WWW www = new WWW("http://" + ServerName + "/api/getenvmodel.php?id=" + ID);

        yield return www;


        LoadEnvironment(www.text);
    }

    void LoadEnvironment( string S)
    {
        Debug.Log("Loading Environment from OBJ Model File...");

        Debug.Log(S);
        
        Environment = OBJCreator.CreateFromText(S, "Environment",false);
        Environment.GetComponent<Renderer>().material = DrawnIn;
        
        // Shifts the model by -10 on x and +10 on z, then turns it -90 degrees about x.
        Environment.transform.position -= new Vector3(10, 0, -10);
        
        Environment.transform.rotation = Quaternion.Euler(new Vector3(-90, 0, 0));

        // A MeshCollider built from the same mesh, on CollisionLayerNumber, lets raycasts hit the
        // environment.
        MeshCollider MC = Environment.AddComponent<MeshCollider>();

        MC.sharedMesh = Environment.GetComponent<MeshFilter>().sharedMesh;

        Environment.layer = CollisionLayerNumber;

        Complete = true;
    }

    void LoadObject(string S)
    {
        Debug.Log("Loading Object from OBJ Model File...");

        Debug.Log(S);

        GameObject O = OBJCreator.CreateFromText(S, "AssetInfo", false);
        O.GetComponent<Renderer>().material = Asset;
        
        Vector3 Offset = new Vector3(0,0,0);

        // The asset sits at the environment's origin, but its world rotation is reset, so it does
        // not take on the environment's -90-degree turn.
        O.transform.parent = Environment.transform;

        O.transform.localPosition = Offset;
        O.transform.rotation = Quaternion.Euler(new Vector3(0, 0, 0));
        
        O.AddComponent<BoxCollider>();
        // Identity id 1, which DynamicObjectPlacement sends as the id when saving.
        O.AddComponent<Identity>().ARDIID = 1;

        O.layer = ObjectCollisionLayer;

        DynamicObjectPlacement DOP = gameObject.GetComponent<DynamicObjectPlacement>();

        DOP.StartPositioning(O);
    }

    int Levels = 1;

    void OnGUI()
    {
        if (!Complete)
        {
            if (Levels == 0)
            {
                GUI.Box(new Rect(20, Screen.height / 2 - 30, Screen.width - 40, 60), "Downloading Details");
            }
            else
            {
                // Progress is the share of levels already loaded.
                float Amount = 1 - ((float)Levels / InitialTotal);

                // Example: InitialTotal 4 and Levels 3 give a bar a quarter of the box wide.
                GUI.Box(new Rect(20, Screen.height / 2 - 30, (Screen.width - 40) * Amount, 60), string.Empty);

                GUI.Box(new Rect(20, Screen.height / 2 - 30, Screen.width - 40, 60), "Fetching Assets...");
            }
        }
    }

    bool Initialised;


    void Update()
    {
        if (!Initialised)
        {
            ARCCCollaboration ARC = DataCore.GetCore().GetComponent<ARCCCollaboration>();

            if (ARC == null)
                return;

            ServerName = ARC.WebServerURL;

            // Polls every frame until ARCCCollaboration exists and has a non-empty URL.
            if (ServerName != string.Empty)
            {
                Debug.Log("Using " + ServerName);
                Debug.Log("Initialised!");

                Initialised = true;

                object[] para = new object[1];

                // Both coroutines share para. The environment request reads para[0] as an int
                // before its first yield, and that part runs inside StartCoroutine, so overwriting
                // it with the string afterwards does not affect it. Swapping these two steps would
                // make the int cast fail.
                para[0] = 1;
                StartCoroutine(RequestEnvironmentModel(para));


                para[0] = "1";
                StartCoroutine(RequestObjectModel(para));

                Debug.Log("Fetching!");
            }
        }
    }
}
