/*
 * Shows server-supplied asset details on tracked AR markers and on a "fake scan" panel attached to
 * the camera, and polls the server to keep those details current. MarkerActive and Fake each store
 * a target transform, an ID and a query key ("artag" or "asset") in shared fields, then start
 * RequestIdentity. RequestIdentity downloads XML, replaces the target's children with a filled-in
 * ContentPrefab and sets RefreshTimer for the next poll. Update rebuilds ServerName from the
 * collaboration component and calls RequestRefresh once the timer passes. The static entry points
 * use UMT, which is only set in Start, so they need Start to have run first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Xml;
using System.Net.Sockets;
using NCalc;

public class UnifiedMarkerTracking : MonoBehaviour, EscapableAction
{
    ARCCCollaboration Collab;

    /// <summary>
    /// Describes one registered marker; instances are collected in Markers through Register.
    /// </summary>
    public class MarkerInfo
    {
        public int ID;
        public string Name;
        public string Desc;
        public GameObject Target;
        public GameObject Marker;
    }

    /// <summary>
    /// Register appends to this list without checking for duplicate IDs.
    /// </summary>
    public static List<MarkerInfo> Markers = new List<MarkerInfo>();
    public static UnifiedMarkerTracking UMT = null;

    /// <summary>
    /// Pairs a marker ID with the scene object whose children hold that marker's loading or content
    /// display.
    /// </summary>
    public class TrackMarker
    {
        public int ID;
        public GameObject Point;

        public TrackMarker(int id, GameObject point)
        {
            ID = id;
            Point = point;
        }
    }

    /// <summary>
    /// Counts open displays: MarkerActive and Fake raise it, while MarkerInactive and Escaped lower
    /// it.
    /// </summary>
    public int CurrentlyTracking = 0;
    public GameObject ContentPrefab;
    public GameObject LoadingPrefab;
    public GameObject ImagePrefab;
    public GameObject SecondaryCamera;
    public int TotalTrackers = 5;
    public float ARToModelSize = 750f;

    /// <summary>
    /// Holds one entry per tracked GameObject, compared by reference, so MarkerActive ignores
    /// repeat activations of the same object.
    /// </summary>
    List<TrackMarker> ActiveTracks = new List<TrackMarker>();

    /// <summary>
    /// RefreshTransform and RefreshID identify the most recent request, and RequestRefresh reuses
    /// them when the refresh timer fires.
    /// </summary>
    Transform RefreshTransform;
    int RefreshID;

    GameObject FakeScanRoot = null;
    GameObject FakeScanImage = null;

    /// <summary>
    /// Set by StringSplitter to the line count of its last result; callers must read it right after
    /// that call.
    /// </summary>
    int Splits = 1;

    /// <summary>
    /// A value of -1 means no refresh is pending; any other value is the Time.time after which
    /// Update requests new data.
    /// </summary>
    float RefreshTimer = -1;
    public string ServerName = "10.0.0.12";
    /// <summary>
    /// Used as the query parameter name in getall.php requests: "artag" for markers and "asset" for
    /// fake scans.
    /// </summary>
    string RefreshMethod = "artag";


    bool Initialised = false;

    [HideInInspector]
    public static float Multiplier = 1f;

    //Called when Back is pressed - used for closing the scanned object
    public void Escaped()
    {
        // Removing the escapable first means a second Back press does not reach this handler
        // again.
        Escapable.RemoveEscapable(this);
		CurrentlyTracking--;
        // Closes the card of the marker shown last; a fake scan's root is not a tracked marker.
        MarkerInactive(RefreshTransform != null ? RefreshTransform.gameObject : null, RefreshID);
        RefreshTimer = -1;
        Destroy(FakeScanRoot);
        Destroy(FakeScanImage);

        FakeScanRoot = null;
        FakeScanImage = null;
    }

    //Called when a target is activated
    public static void MarkerActive(GameObject G, int ID)
    {
        // Scans by object reference so that an object that is already tracked does not get a
        // second loading display or request.
        bool Found = false;
        foreach (TrackMarker TM in UMT.ActiveTracks)
        {
            if (TM.Point == G)
            {
                Found = true;
                break;
            }
        }

        if (Found) return;

        UMT.CurrentlyTracking++;

        UMT.ActiveTracks.Add(new TrackMarker(ID, G));

        // The loading prefab is a placeholder child; RequestIdentity destroys it when the real
        // content arrives.
        GameObject GD = Instantiate(UMT.LoadingPrefab);
        GD.transform.parent = G.transform;
        GD.transform.localPosition = new Vector3(0f, 0f, 0f);
        GD.transform.localRotation = Quaternion.identity;
        GD.transform.localScale = new Vector3(1f, 1f, 1f); ;
        GD.SetActiveRecursively(true);

        UMT.RefreshMethod = "artag";
        UMT.StartCoroutine(UMT.RequestIdentity(new object[] { G.transform, ID }));

        UMT.RefreshTransform = G.transform;
        UMT.RefreshID = ID;
        Escapable.AddEscapable(UMT, false);
    }

    public void RequestRefresh()
    {
        // The request uses whatever RefreshMethod is current, so Fake and MarkerActive set that
        // field before they call this.
        UMT.StartCoroutine(UMT.RequestIdentity(new object[] { RefreshTransform, RefreshID }));
    }

    void OnGUI()
    {
		// Shows a banner while the collaboration component has found no server URL yet.
		if(Collab != null && Collab.WebServerURL == string.Empty) {
			GUI.skin.box.alignment = TextAnchor.MiddleCenter;
			GUI.Box(new Rect(10, Screen.height / 2 - 30, Screen.width - 20, 60), "Searching For Server...");
		}
    }

    /// <summary>
    /// Inserts at most one line break, at the first space found from index Threshold-5 onward. For
    /// example, with Threshold 20 and the first suitable space at index 18, that space becomes "\n"
    /// and Splits is 2. Strings at or under the threshold are returned trimmed with Splits 1.
    /// </summary>
    string StringSplitter(string S, int Threshold = 30)
    {
        Splits = 1;
        int BaseThreshold = Threshold;
        S = S.Trim();
        if (S.Length > Threshold)
        {
            for (int x = Threshold - 5; x < S.Length; x++)
            {
                if (S[x] == ' ')
                {
                    Threshold += BaseThreshold;
                    S = S.Substring(0, x) + "\n" + S.Substring(x + 1, S.Length - (x+1));
                    Splits++;
                    break;
                }
            }
        }

        return S;
    }

    /// <summary>
    /// Returns the text of the first direct child whose name matches, or an empty string if none
    /// matches, so callers can test for an empty value.
    /// </summary>
    string GetChild(XmlNode Nd, string Match)
    {
        foreach (XmlNode N in Nd)
        {
            if (N.Name == Match)
                return N.InnerText;
        }
        return string.Empty;
    }

    public static void FakeScan(int AssetID, Texture Tex)
    {
        UMT.Fake(AssetID, Tex);
    }

    //Loads the thumbnail image of a specified asset
    public IEnumerator LoadPhoto(int AssetID)
    {
        // Requests the asset's thumbnail. The coroutine yields before it touches FakeScanImage,
        // which lets Fake start it before the image object exists.
        WWW www = new WWW("http://" + UMT.ServerName + "/media/thumb.php?asset=" + AssetID);
        yield return www;

        Texture FakeTex = www.texture;

        // A failed download leaves the image's existing texture in place.
        if (FakeTex != null) FakeScanImage.transform.GetChild(0).gameObject.GetComponent<Renderer>().material.SetTexture("_MainTex", FakeTex);
    }
    /// <summary>
    /// Builds the fake scan once and reuses it on later calls, placing it on the ray through the
    /// screen point (width/4, 3/4 height), 8.5 units in front of the main camera. Both objects are
    /// camera children, so they follow the view.
    /// </summary>
    public void Fake(int AssetID, Texture Tex)
    {
        CurrentlyTracking++;

        Debug.Log("Attempting Fake Scan on " + AssetID);

        if (FakeScanRoot == null)
        {
            FakeScanRoot = new GameObject();
            FakeScanRoot.name = "False Scan";
            FakeScanRoot.transform.parent = Camera.main.transform;
        }

        // When no texture is given, the thumbnail is fetched asynchronously; otherwise the given
        // texture is applied only when the image object is first created.
        if (Tex == null)
            StartCoroutine(LoadPhoto(AssetID));

        if (FakeScanImage == null)
        {
            FakeScanImage = Instantiate(ImagePrefab);
            FakeScanImage.name = "False Scan Indicator";
            FakeScanImage.transform.parent = Camera.main.transform;
            FakeScanImage.SetActive(true);

            if(Tex != null) FakeScanImage.transform.GetChild(0).gameObject.GetComponent<Renderer>().material.SetTexture("_MainTex", Tex);
        }

        Escapable.AddEscapable(this, true);
        Ray R = Camera.main.ScreenPointToRay(new Vector3(Screen.width / 4, Screen.height - (Screen.height / 4), 0));
        Vector3 FS = R.origin + R.direction * 8.5f;
        FakeScanRoot.transform.position = FS;
        FakeScanRoot.transform.localRotation = Quaternion.Euler(new Vector3(-90f, 0f, 0f));
        FakeScanImage.transform.position = FS;
        FakeScanImage.transform.localScale = new Vector3(0.1f,0.1f,0.1f);

        // Switches the query key to "asset" and points the refresh target at the fake root, so the
        // content prefab is built there.
        RefreshMethod = "asset";
        RefreshID = AssetID;
        RefreshTransform = FakeScanRoot.transform;
        RefreshTimer = -1;
        RequestRefresh();
    }

    //Request asset information
    private IEnumerator RequestIdentity(object[] para)
    {
        // para holds the target Transform at index 0 and the ID at index 1, because StartCoroutine
        // is given one object array.
        int ID = (int)para[1];
        WWW www = new WWW("http://" + ServerName + "/api/getall.php?" + RefreshMethod + "=" + ID);
        yield return www;

        // A failed request keeps the content shown and is tried again after the usual 10 s.
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.LogError("Marker Details Not Loaded: " + www.error);
            RefreshTimer = Time.time + 10f;
            yield break;
        }

        XmlDocument Doc = new XmlDocument();
        // With no resolver, the parser does not fetch any DTD or external entity that the response
        // refers to.
        Doc.XmlResolver = null;
        Doc.LoadXml(www.text);

        Transform pr = (Transform)para[0];
        float Nudge = 0;

        // Destroy is deferred to the end of the frame, so the child count stays the same during
        // this loop and every old child, whether loading or previous content, is reached.
        for (int x = 0; x < pr.GetChildCount();x++)
            Destroy(pr.GetChild(x).gameObject);

        GameObject GO = Instantiate(ContentPrefab);
        GO.transform.parent = pr;
        GO.transform.localPosition = new Vector3(0f, 0f, 0f);
        GO.transform.localRotation = Quaternion.identity;
        GO.transform.localScale = new Vector3(1f, 1f, 1f);
        GO.SetActiveRecursively(true);

        //Tag Info
        GameObject GN = GetObjectByName(GO, "Tag");
        if(GN != null)
        {
            TextMesh T = GN.GetComponent<TextMesh>();
            XmlNodeList L = Doc.GetElementsByTagName("EquipmentTag");
            // If the element is missing, L[0] is null and the exception is swallowed, so the
            // prefab's default text stays.
            try
            {
                T.text = L[0].InnerText;
            }
            catch { }
        }

        //Asset Name and Description
        string ObjectName = string.Empty;
        int ObjectID = 0;

		GN = GetObjectByName(GO, "Name");
        if (GN != null)
        {
            TextMesh T = GN.GetComponent<TextMesh>();
            XmlNodeList L = Doc.GetElementsByTagName("name");
            try
            {
                T.text = StringSplitter(L[0].InnerText, 20);
                ObjectName = L[0].InnerText;
            }
            catch { }

            L = Doc.GetElementsByTagName("id");
            try
            {
                // A missing or non-numeric id leaves ObjectID at 0.
                ObjectID = int.Parse(L[0].InnerText);
            }
            catch { }

            // Each extra line of the name pushes the blocks below it down by 0.5 on local z.
            Nudge = (Splits - 1) * 0.5f;

            // Only registered when the prefab has a Name object.
            RecentScans.RegisterScan(ObjectName, ObjectID);
        }

        XmlNodeList Base = Doc.GetElementsByTagName("properties");
        int Measurements = 0;
        // Counts the properties whose type attribute is MEASUREMENT; the count decides whether a
        // description or measurements are shown.
        foreach (XmlNode N in Base[0].ChildNodes)
        {
            if (N.Attributes == null)
                continue;

            XmlNode A = N.Attributes.GetNamedItem("type");
            if (A != null)
                if (A.Value == "MEASUREMENT")
                    Measurements++;
        }

        if (Measurements == 0)
        {
            GN = GetObjectByName(GO, "Description");
            if (GN != null)
            {
                TextMesh T = GN.GetComponent<TextMesh>();
                XmlNodeList L = Doc.GetElementsByTagName("description");
                T.text = StringSplitter(L[0].InnerText, 40);
                T.gameObject.transform.localPosition += new Vector3(0f, 0f, -Nudge);

                // A wrapped description adds 0.25 to the offset for the content below it.
                Nudge += (Splits - 1) * 0.25f;

                GN = GetObjectByName(GO, "Measure");
                if (GN != null)
                    Destroy(GN);
            }
        }
        else
        {
            GN = GetObjectByName(GO, "Description");
            GN.GetComponent<Renderer>().enabled = false;
            // Hiding the description pulls the measurements up. For example, a two-line name gives
            // a Nudge of 0.5, and this step lowers it to 0.3.
            Nudge -= 0.2f;
        }

        //Measurements
        float UpdateTime = 10f;
        int TotalMeasurements = 0;
        Vector3 OriginalPoint = Vector3.zero;
        foreach (XmlNode N in Base[0].ChildNodes)
        {
            if (N.Attributes == null)
                continue;

            XmlNode A = N.Attributes.GetNamedItem("type");
            if (A != null)
            {
                if (A.Value == "MEASUREMENT")
                {
                    GN = GetObjectByName(GO, "Measure");

                    // The first measurement reuses the prefab's Measure object and records its
                    // position. Each later one is a clone placed at that position, so the growing
                    // Nudge alone spaces them: with a start of 0.3, they sit at -0.3, -1.3, -2.3
                    // on z.
                    if(TotalMeasurements >= 1)
                    {
                        //Clone If More Than 1
                        GameObject GN2 = Instantiate(GN);
                        GN2.name = "Measure #" + (TotalMeasurements + 1);
                        GN2.transform.parent = GN.transform.parent;
                        GN2.transform.localPosition = OriginalPoint;
                        GN2.transform.rotation = GN.transform.rotation;
                        GN2.transform.localScale = GN.transform.localScale;
                        GN = GN2;
                    } else
                    {
                        OriginalPoint = GN.transform.localPosition;
                    }

					GN.transform.localPosition += new Vector3(0f, 0f, -Nudge);

                    // Child 1 shows the property's name attribute and child 0 shows its value.
                    TextMesh T = GN.transform.GetChild(1).GetComponent<TextMesh>();
                    T.text = N.Attributes["name"].Value;

                    T = GN.transform.GetChild(0).GetComponent<TextMesh>();
                    string Val = GetChild(N, "measurement");

                    // A value of "^" is shown as ERROR; any other value is shown with its units
                    // appended.
                    if (Val == "^")
                        T.text = "ERROR";
                    else
                        T.text = Val + GetChild(N, "units");

                    if (Val.Length > 0)
                    {
                        // A value starting with '#' lowers the refresh interval from 10 s to 2 s.
                        if (Val[0] == '#')
                        {
                            //Real-Time - Need fast refresh
                            UpdateTime = 2f;
                        }
                    }


                    Nudge += 1;

                    TotalMeasurements++;
                }
            }
        }

        //Isolation State
        string IsoState = string.Empty;
        Base = Doc.GetElementsByTagName("isolation");
        if(Base.Count > 0)
        {
            // If more than one status element is present, the last one wins.
            foreach (XmlNode N in Base[0].ChildNodes)
                if (N.Name == "status")
                    IsoState = N.InnerText;
        }

        // With no isolation status, the IsoStatus object is removed from the content.
        if (IsoState == string.Empty)
        {
            GN = GetObjectByName(GO, "IsoStatus");
            if (GN != null)
                Destroy(GN);
        }
        else
        {
            GN = GetObjectByName(GO, "Isolation");
            TextMesh TM = GN.GetComponent<TextMesh>();
            TM.text = IsoState;
        }

        //Secondaries
        MarkerDetail Det = GO.GetComponent<MarkerDetail>();
        if (Det == null)
            Det = GO.AddComponent<MarkerDetail>();
        Det.XmlProperties = Doc;
        Det.AssetID = ObjectID;

        Base = Doc.GetElementsByTagName("secondaries");
        // Secondaries count as available only when the element exists and has at least one child.
        if (Base.Count > 0 && Base[0].ChildNodes.Count > 0)
            Det.SecondariesAvailable = true;

        if (UpdateTime != 0)
            RefreshTimer = Time.time + UpdateTime;
        else
            RefreshTimer = -1;
    }

    //Get an object by its name
    static GameObject GetObjectByName(GameObject Base, string Name)
    {
        // Checks the direct children first, then searches each child's subtree depth-first, so a
        // matching direct child wins over deeper matches.
        for (int x = 0; x < Base.transform.GetChildCount(); x++)
        {
            GameObject G = Base.transform.GetChild(x).gameObject;
            if (G.name == Name)
                return G;
        }

        for (int x = 0; x < Base.transform.GetChildCount(); x++)
        {
            GameObject G = Base.transform.GetChild(x).gameObject;
            GameObject R = GetObjectByName(G, Name);
            if (R != null)
                return R;
        }

        return null;
    }

    //Used to register markers
    public static void Register(MarkerInfo I)
    {
        Markers.Add(I);
        Debug.Log("Marker " + I.Name + " Registered for ID# " + I.ID);
    }

    //Used to mark a target as no longer being tracked
    public static void MarkerInactive(GameObject G, int ID)
    {
        // Stops polling before the lookup, so any pending refresh is cancelled even when G is not
        // tracked.
        UMT.RefreshTimer = -1;

        try
        {
            bool Found = false;
            foreach (TrackMarker TM in UMT.ActiveTracks)
            {
                if(TM.Point == G)
                {
                    UMT.CurrentlyTracking--;
                    G.transform.GetChild(0).gameObject.SetActiveRecursively(false);
                    // Removes the first child, which is the loading or content object built for
                    // this marker.
                    Destroy(G.transform.GetChild(0).gameObject);
                    UMT.ActiveTracks.Remove(TM);
                    // Returning right after Remove keeps the foreach from continuing over a
                    // changed list. Any exception, such as a null G or a missing child, is
                    // swallowed.
                    return;
                }
            }
        }
        catch { }
    }

    // Use this for initialization
    void Start()
    {
        UMT = this;
        // Scale factor from AR units to model units; the default 750 gives about 0.00133.
        Multiplier = 1f / ARToModelSize;

        Collab = DataCore.GetCore().GetComponent<ARCCCollaboration>();
    }
    // Update is called once per frame
    void Update()
	{
		// Rebuilds ServerName every frame: port 80 or 0 leaves out the suffix, and any other port,
		// such as 8080, gives "host:8080".
		if(Collab != null) if(Collab.WebServerURL != string.Empty) {
			if(Collab.WebPortNumber == 80 || Collab.WebPortNumber == 0)
				ServerName = Collab.WebServerURL;
			else
				ServerName = Collab.WebServerURL + ":" + Collab.WebPortNumber;
		}

        if (!Initialised)
        {
            Initialised = true;
        }

        // Resets the timer before requesting, so each request is sent once; RequestIdentity then
        // sets the next time.
        if (RefreshTimer != -1)
        {
            if (Time.time > RefreshTimer)
            {
                RefreshTimer = -1;
                RequestRefresh();
            }
        }
    }
}
