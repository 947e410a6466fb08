using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Text;
using System.Xml;

/*
 * UI that allows users to choose default and locked Camera Angle controls
 * 
 */
public class PerspectiveUI : UITransition {
    public GameObject ScrollRegion; // Scroll region containing buttons
    public PopupListMenu PopupUI; // Popup Defaults Menu
    public PopupTextEntry PopupText; // Popup With Text Entry option
    public PopupConfirm PopupConf;
    public Button SelectedObject; // This button will be used to point / lock camera onto an asset object
    public Button LockButton; // This button will be used to lock/unlock the camera to the asset
    public Button SaveCamButton; // This button saves the current camera 
    public GameObject CameraPivot; // This object is the parent for the camera so we can lock views and move to assets simply
    GameObject Locked; // If we have a locked parent for camera, this is it (Position / rotation will be taken into account)
    Transform OriginalCameraParent; // At the start, this stores the original parent for camera

    public GameObject CameraChooseButton; // This is a template button for when we have the final list of camera names
    public GameObject CameraDelButton; // This is a button template for choosing if we want to delete or not
    List<GameObject> DynamicCameraButtons = new List<GameObject>(); // list of all camera buttons
    Vector2 OriginalSize = Vector2.zero;

    public Vector3 LastLockPosition; // Last locked scene object position
    public Quaternion LastLockRotation; // last locked scene 
    bool ListLoaded; // Has the list loaded
    bool UsedPersistent; // Have we used the persistent data to load the camera list?
    public GameObject LockedHalo; // Shows a faint blue marker when we are locking to a ARDI asset
    public Text MovementModeText; // Text box showing current movement mode

    // Gets Camera Details
    OrbitalCamera OC; // Orbit camera details

    VEMouseUI UI; // Mouse UI holding the current selection

    /* 
     * 
     *     Animation Interpolation & Control
     * 
     */
    Vector2 AnimDistance;
    Vector3 AnimFromPosition;
    Vector3 AnimToPosition;
    Quaternion AnimFromRotation;
    Quaternion AnimToRotation;
    private float AnimTiming = -1; // Negative = Not animating
    CameraDetails CameraToRemove;

    public class CameraDetails
    {
        public string Name; // Name of the camera
        public Vector3 Position; // Offset from Camera.Main
        public Quaternion Direction; // Rotation  from Camera.Main
        public int LockedTo;        // ARDI Asset ID
        public bool Fixed;          // Cannot be deleted
        public float Distance = 10f; // How far away is camera?
    }
    List<CameraDetails> Cameras = new List<CameraDetails>(); // Cameras for this project

    public string Alpha = "Point";
    public string Beta = string.Empty;

    /* 
     *  Part Of New Code
     */
    void UpdateRemoteCameraList()
    {
        // Runs only until one non-empty server value has been read; if the user value is still
        // empty, the method tries again on the next call and only rebuilds the button list.
        if (!UsedPersistent)
        {
            ARDIServer Core = DataCore.GetCore().GetComponent<ARDIServer>(); // Data on assets / users etc
            string PersistentCams = Core.UserPersistent;
            if (PersistentCams != string.Empty)
            {
                // Set before parsing, so a malformed value is never parsed twice and the caller
                // treats the remote list as loaded even when parsing fails.
                UsedPersistent = true;
                // Load in the cameras from the server
                try
                {
                    XmlDocument Doc = new XmlDocument();
                    Doc.LoadXml(PersistentCams);
                    XmlNodeList CamNodes = Doc.GetElementsByTagName("camera");
                    foreach (XmlNode CN in CamNodes)
                    {
                        // Each camera node is parsed on its own, so a node with a missing
                        // attribute or a bad number is skipped without losing the others.
                        try
                        {
                            CameraDetails N = new CameraDetails();
                            N.Name = CN.Attributes["name"].Value;
                            N.LockedTo = int.Parse(CN.Attributes["parent"].Value);
                            // Put this in as a negative value cause it is what the camera system gives it...
                            N.Distance = -float.Parse(CN.Attributes["distance"].Value);
                            string[] Sps = CN.Attributes["position"].Value.Split(',');
                            N.Position = new Vector3(float.Parse(Sps[0]), float.Parse(Sps[1]), float.Parse(Sps[2]));
                            Sps = CN.Attributes["rotation"].Value.Split(',');
                            N.Direction = Quaternion.Euler(float.Parse(Sps[0]), float.Parse(Sps[1]), float.Parse(Sps[2]));
                            // Replace mode lets a server camera overwrite a local one with the
                            // same name, so the server copy wins.
                            AddCamera(N, true);
                        }
                        catch
                        {
                        }
                    }
                }
                catch
                {
                    Debug.LogError("Unable To Process Persistent User Data");
                }
            }
            // Rebuilt even when nothing new was parsed, so buttons match whatever the local list
            // holds.
            RefreshCameraList(); //If we have any left, they need to be in the list
        }
    }

    /* 
     *  End Of New Code
     */

    protected override void UIIn()
    {
        // The local list loads first so that server cameras with matching names replace the local
        // entries.
        LoadCameraList();
        UpdateRemoteCameraList();
        base.UIIn();
    }

    /*
     * 
     * Lock camera to Ardi asset - we need an object to lock on to - assume script code prevents locking when not permitted
     * 
     */
    public void LockCameraToAsset(GameObject Ast) // Ast = Ardi Asset
    {
        Locked = Ast;
        Identity OrigIdent = Ast.GetComponent<Identity>();
        // A secondary part is swapped for the nearest non-secondary ancestor holding an Identity;
        // if none exists, the originally passed object stays locked.
        if (OrigIdent.Secondary)
        {
            // Find parent asset
            for (Transform T = Ast.transform; T != null; T = T.parent)
            {
                OrigIdent = T.gameObject.GetComponent<Identity>();
                if (OrigIdent != null)
                {
                    if (!OrigIdent.Secondary)
                    {
                        break; // This is the root object
                    }
                }
            }
            if (OrigIdent != null)
            {
                if (!OrigIdent.Secondary)
                {
                    Locked = OrigIdent.gameObject;
                }
            }
        }

        // Because this is not possible when first loading / no scene
        Text LockText = LockButton.gameObject.transform.GetChild(0).gameObject.GetComponent<Text>();
        LockText.text = "Following Asset";
        LockButton.interactable = true;
        // The starting position is stored so that Update can move the pivot by the asset's motion
        // from now on.
        LastLockPosition = Locked.transform.position;
        LastLockRotation = Locked.transform.rotation;
        this.LockedHalo.SetActive(true);
        // The halo is placed at the clicked object and not at the root asset, and it is sized from
        // that object's renderer.
        this.LockedHalo.transform.position = Ast.transform.position;
        this.LockedHalo.transform.rotation = Quaternion.identity;
        MeshRenderer MR = Ast.GetComponent<MeshRenderer>();
        if (MR)
        {
            // Diameter is the bounds half-diagonal plus a 0.2 margin; for extents (1,1,1) that
            // gives about 1.93.
            float Dia = MR.bounds.extents.magnitude + 0.2f;
            LockedHalo.transform.localScale = new Vector3(Dia, 1f, Dia);
        }
        else
        {
            LockedHalo.transform.localScale = Vector3.one;
        }
        LockedHalo.GetComponent<Animator>().SetBool("Active", true);
    }

    public void ToggleMovementMode()
    {
        // The value stored is 0 for Orbit, 1 for Flight and 2 for Slow Flight, and LoadCameraList
        // reads the same codes. Unknown label text saves 1 without changing the camera.
        int SaveVal = 1;

        // Toggle Control Urgency
        switch (MovementModeText.text)
        {
            // slower this time
            case "Flight":
                // Slow Flight halves the speed and the next step doubles it back, so the
                // three-step cycle always returns to the starting speed.
                OC.FlightSpeed *= 0.5f;
                MovementModeText.text = "Slow Flight";
                SaveVal = 2; // Save Slow Flight
                break;
            case "Slow Flight":
                OC.FlightSpeed *= 2f; // Back to normal
                OC.AutoFlight = false;
                MovementModeText.text = "Orbit";
                SaveVal = 0; // Save Orbit for Now
                break;
            case "Orbit":
                OC.AutoFlight = true;
                MovementModeText.text = "Flight";
                SaveVal = 1; // Save Flight
                break;
        }
        string SaveURL = DataCore.GetCore().GetComponent<ARDIServer>().WebURL; // Key name for camera list
        SaveURL = SaveURL.Replace(".", string.Empty);
        SaveURL = SaveURL.Replace("http://", string.Empty);
        SaveURL = SaveURL.Replace("https://", string.Empty);
        PlayerPrefs.SetInt(SaveURL + "MovementMode", SaveVal);
        PlayerPrefs.Save();
    }

    /*
     * When we earlier run a camera script to lock within certain bounds, when we run another script, we unlock from asset, may another script lock us back
     */
    public void UnlockCameraFromAsset()
    {
        Locked = null;
        // Putting the pivot back under its original parent undoes any reparenting done while it
        // was locked.
        CameraPivot.transform.parent = OriginalCameraParent;
        // Because this is not possible when first loading / no scene
        Text LockText = LockButton.gameObject.transform.GetChild(0).gameObject.GetComponent<Text>();
        LockText.text = "Not Following";
        CameraPivot.transform.localScale = Vector3.one;
        LockedHalo.GetComponent<Animator>().SetBool("Active", false);

    }

    public void SaveCamera()
    {
        PopupText.gameObject.SetActive(true);
        PopupText.PopupAt(0, 0, PopupTextEntry.AppearOnSide.right, SaveCamButton.gameObject, "Choose A Name", "Enter New Camera Name");
        PopupText.TextHandler = NewCameraName;
    }

    public void Set(string A, string B, GameObject Gx)
    {
        // Lock or Unlock
        if (A == "LOCK")
        {
            // Unlock
            if (Locked != null)
            {
                // Lock or Unlock...
                UnlockCameraFromAsset();
                Text LockText = LockButton.gameObject.transform.GetChild(0).gameObject.GetComponent<Text>();
                LockText.text = "Not Following";

            }
            else
            {
                // Lock
                if (UI != null)
                {
                    LockCameraToAsset(UI.GetSelection());
                }
                Text LockText = LockButton.gameObject.transform.GetChild(0).gameObject.GetComponent<Text>();
                LockText.text = "Following Asset";
                LockButton.interactable = true;
            }
        }
        else
        {
            // Do we have a second button
            if (B == string.Empty)
            {
                Alpha = A; // Point for coordinate position
                for (int i = 0, icount = ScrollRegion.transform.childCount; i < icount; i++)
                {
                    GameObject O = ScrollRegion.transform.GetChild(i).gameObject;
                    UIPerspective PSP = O.GetComponent<UIPerspective>();
                    if (PSP == null)
                    {
                        continue; // Not a UI item - maybe a video player etc
                    }
                }

                PopupUI.gameObject.SetActive(true);
                PopupUI.Items = new List<string>();
                // Each entry is "label#code"; the part after # is the angle code passed to the
                // handler.
                PopupUI.Items.Add("Automatic#auto");
                PopupUI.Items.Add("Above / Top#above");
                PopupUI.Items.Add("Back#rear");
                PopupUI.Items.Add("Bottom#under");
                PopupUI.Items.Add("Front#front");
                PopupUI.Items.Add("Left#left");
                PopupUI.Items.Add("Right#right");


                Vector2 Pos = RectTransformUtility.WorldToScreenPoint(Camera.main, Gx.transform.position);
                Debug.Log("Placing Popup Menu @ " + Pos);
                PopupUI.PopupAt(0, 0, PopupListMenu.AppearOnSide.right, Gx, "Choose A Direction");

                // Declare Function...
                PopupUI.ClickHandler = HandleMe;
            }
            else
            {
                // Target & angle specified - easy
                Alpha = A;
                Beta = B;
                Debug.Log("Applying Camera Script");
                string SL = "<script>";

                // Both target and angle are lower-cased for the script.
                SL += "<scriptperspective target=\"" + Alpha.ToLower() + "\" angle=\"" + Beta.ToLower() + "\"/>";
                SL += "</script>";
                Debug.Log("Running " + SL);
                ScriptSystem SS = ScriptSystem.RunScript(SL);
                SS.CameraReturn = ScriptSystem.CameraOnFinish.leave; // No need for smart camera movement
                SS.DebugMode = true;
            }
        }
    }


    /*
     * Add camera to list of present cameras
     */
    public void AddCamera(CameraDetails Det, bool Replace = false)
    {
        // Matching is by exact, case-sensitive name. Without Replace the first camera with a name
        // is kept and later ones are ignored.
        int i = 0;
        foreach (CameraDetails D in Cameras)
        {
            if (D.Name == Det.Name)
            {
                if (Replace)
                {
                    Cameras[i] = Det;
                    return;
                }
                else
                {
                    // already there
                    return;
                }
            }
            i++;
        }
        Cameras.Add(Det);
    }

    // Refresh List Of Cameras
    // We call this whenever a new persistent camera value is found
    public void RefreshList()
    {
        RefreshCameraList();
    }



    // Returns true only if a default camera is found
    public bool ActivateDefaultCamera()
    {
        ARDIServer Core = DataCore.GetCore().GetComponent<ARDIServer>();
        LoadCameraList();
        UpdateRemoteCameraList();
        // A default camera is looked for only after a server list has been read, or when nobody is
        // logged in and only the local list applies.
        if (UsedPersistent || Core.Username == string.Empty)
        {
            foreach (CameraDetails C in Cameras)
            {
                // The "default" name match ignores case here, unlike AddCamera and GetCameraNamed.
                if (C.Name.ToLower() == "default")
                {
                    ActivateCamera(C, true);
                    return true;
                }
            }
            Debug.Log("No Default Camera Found");
            return false;
        }
        Debug.LogError("Cameras Not Loaded Yet");
        return false;
    }


    // Event handler from popup menu
    public void HandleMe(int i, string code)
    {
        if (code != "!CANCEL!")
        {
            // unlock
            UnlockCameraFromAsset();

            // Use selected object if app
            bool UseSelectedObject = true;
            // These target names cover no single object, so nothing is locked.
            switch (Alpha.ToLower())
            {
                case "all":
                case "everything":
                case "point":
                    UseSelectedObject = false; // No selected object
                    break;
            }

            GameObject G = UI.GetSelection();
            if (G != null && UseSelectedObject)
            {
                LockCameraToAsset(G);
            }

            Debug.Log("Applying Camera Script");
            scriptperspective.Standalone(Alpha, code);
        }
        // Shows Camera no matter what - if user clicks blank, camera reverts to no change
        transform.parent.gameObject.GetComponent<ToggleSet>().ToggleTo("Camera");
    }

    void Start()
    {
        OC = Camera.main.transform.parent.gameObject.GetComponent<OrbitalCamera>(); // Orbit camera details
        // store the original parent
        OriginalCameraParent = CameraPivot.transform.parent;
    }

    // Delete confirmation
    public void DeleteCamera(CameraDetails D, GameObject G)
    {
        PopupConf.PopupAt(-50f, -30f, PopupConfirm.AppearOnSide.right, G, "Are you sure you want to delete the '" + D.Name + "' camera?");
        CameraToRemove = D;
        PopupConf.ClickHandler = DeleteConfirmed;
    }

    void DeleteConfirmed(PopupConfirm.Result Res)
    {
        if (Res == PopupConfirm.Result.yes)
        {
            // Removal happens by reference to the camera held since the confirmation popup opened.
            Cameras.Remove(CameraToRemove);
            SaveCameraDetails();
        }
    }

    public CameraDetails GetCameraNamed(string S)
    {
        foreach (CameraDetails C in Cameras)
        {
            if (C.Name == S)
            {
                return C;
            }
        }

        return null;
    }


    /*
     *  Sets and jumps to stored camera position
     */
    public void ActivateCamera(CameraDetails D, bool Instant = false)
    {
        // AnimTiming stores the start time of the move. Subtracting one second for an instant jump
        // puts the animation halfway, so it is faster but still not a single-frame jump.
        AnimTiming = Time.time;
        if (Instant)
        {
            AnimTiming--; // Appears to jump viewpoint
        }
        AnimFromPosition = CameraPivot.transform.position;
        AnimFromRotation = CameraPivot.transform.rotation;
        AnimToPosition = D.Position;
        AnimToRotation = D.Direction;
        // It's negative...
        if (D.Distance > 0)
        {
            D.Distance = -D.Distance;
        }
        AnimDistance = new Vector2(Camera.main.transform.localPosition.z, D.Distance);
        if (Locked != null)
        {
            // Any existing lock is dropped before the camera's own lock target is applied.
            UnlockCameraFromAsset(); // if some are locked, the default may need to be locked
        }
        // An ID of 0 or below means a free camera. Only a non-secondary Identity with the matching
        // ID can be locked to.
        if (D.LockedTo > 0)
        {
            // Lock Camera To The Correct Asset
            GameObject LockedAsset = null;
            Identity[] Objs = FindObjectsOfType<Identity>();
            foreach (Identity T in Objs)
            {
                if (T.ARDIID == D.LockedTo && T.Secondary == false)
                {
                    LockedAsset = T.gameObject;
                    break;
                }
            }
            if (LockedAsset == null)
            {
                Debug.LogError("Unable to located specified asset");
            }
            else
            {
                LockCameraToAsset(LockedAsset);
            }
        }


    }

    /* 
     * Add new camera
     */
    private void NewCameraName(string S)
    {
        // Logged as an error, so it shows up in error-only logs even though it is not a failure.
        Debug.LogError("Saving New Camera '" + S + "' To ARDI");
        CameraDetails N = new CameraDetails();
        N.Name = S;
        N.Position = CameraPivot.transform.position;
        N.Direction = CameraPivot.transform.rotation;
        // Magnitude is positive, and ActivateCamera negates it when used.
        N.Distance = CameraPivot.transform.GetChild(0).transform.localPosition.magnitude;
        if (Locked != null)
        {
            N.LockedTo = Locked.GetComponent<Identity>().ARDIID;
            // When locked, the position and Euler angles are stored relative to the asset so the
            // view follows the asset's later placement.
            N.Position -= Locked.transform.position;
            N.Direction = Quaternion.Inverse(Locked.transform.rotation) * N.Direction;
        }
        Cameras.Add(N);
        SaveCameraDetails();
    }

    IEnumerator SaveCameraDetailsWeb()
    {
        ARDIServer Srv = DataCore.GetCore().GetComponent<ARDIServer>(); // Data on assets / users etc

        WWWForm Frm = new WWWForm();
        Frm.AddField("camcount", Cameras.Count);
        int x = 0;
        foreach (CameraDetails CD in Cameras)
        {
            Vector3 Dir = CD.Direction.eulerAngles;
            Vector3 Ps = CD.Position;
            // Each record is name|x,y,z|ex,ey,ez|distance|lockedTo. A '|' in a name would shift
            // the fields for any reader that splits on it.
            string stx = CD.Name + "|" + Ps.x + "," + Ps.y + "," + Ps.z + "|" + Dir.x + "," + Dir.y + "," + Dir.z + "|" + Mathf.Abs(CD.Distance) + "|" + CD.LockedTo;
            Frm.AddField("camera" + x, stx);
            x++;
        }
        Frm.AddField("apicode", Srv.AuthCode);
        string URL = "http://" + Srv.WebURL + "/api/setcameras";
        Debug.Log(URL);
        WWW WebReq = new WWW(URL, Frm);
        yield return WebReq;
        Debug.Log(WebReq.text);
    }

    // Save Cameras To File
    void SaveCameraDetails()
    {

        // Logged into server?
        if (DataCore.GetCore().GetComponent<ARDIServer>().Username != string.Empty)
        {
            // Web save is fire-and-forget; the local copy below is always written whether or not
            // someone is logged in.
            StartCoroutine(SaveCameraDetailsWeb());
        }

        string SaveURL = DataCore.GetCore().GetComponent<ARDIServer>().WebURL; // Key name for camera list
        SaveURL = SaveURL.Replace(".", string.Empty);
        SaveURL = SaveURL.Replace("http://", string.Empty);
        SaveURL = SaveURL.Replace("https://", string.Empty);
        int Count = Cameras.Count;
        // Only the first five cameras are kept locally; the server receives the full list.
        if (Count > 5)
        {
            Count = 5; // No more than 5
        }
        PlayerPrefs.SetInt(SaveURL + "CamCount", Count);
        for (int i = 0; i < Count; i++)
        {
            Vector3 Dir = Cameras[i].Direction.eulerAngles;
            Vector3 Ps = Cameras[i].Position;
            PlayerPrefs.SetString(SaveURL + "Cam" + i, Cameras[i].Name + "|" + Ps.x + "," + Ps.y + "," + Ps.z + "|" + Dir.x + "," + Dir.y + "," + Dir.z + "|" + Mathf.Abs(Cameras[i].Distance) + "|" + Cameras[i].LockedTo);
        }
        PlayerPrefs.Save();
        RefreshCameraList();
    }

    void InitialCameraList()
    {
        RefreshCameraList();
    }

    void RefreshCameraList()
    {
        // Remove any dynamic camera buttons
        foreach (GameObject G in DynamicCameraButtons)
        {
            // Destroy is deferred to the end of the frame, so old buttons remain until then; the
            // list is cleared so they are not destroyed twice.
            GameObject.Destroy(G);
        }
        DynamicCameraButtons.Clear();
        int Row = 0;

        // Place buttons available in list, remove all existing ones first
        foreach (CameraDetails C in Cameras)
        {
            GameObject New = GameObject.Instantiate(CameraChooseButton.gameObject);
            New.transform.SetParent(SaveCamButton.gameObject.transform.parent, false);
            Text T = New.transform.GetChild(0).GetComponent<Text>();
            T.text = C.Name; // Imaginative touch..
            RectTransform RT = New.GetComponent<RectTransform>();
            // Rows are 30 units apart below the template button.
            RT.anchoredPosition = CameraChooseButton.GetComponent<RectTransform>().anchoredPosition + new Vector2(0, Row * -30f);
            PerspectiveCamera PC = New.GetComponent<PerspectiveCamera>();
            PC.Detail = C; // Store the camera detail
            DynamicCameraButtons.Add(New);
            New.SetActive(true);
            // Add delete option if this is not one of the base ones
            if (C.Fixed == false)
            {
                New = GameObject.Instantiate(CameraDelButton.gameObject);
                New.transform.SetParent(SaveCamButton.gameObject.transform.parent, false);
                RT = New.GetComponent<RectTransform>();
                RT.anchoredPosition = CameraDelButton.GetComponent<RectTransform>().anchoredPosition + new Vector2(0, Row * -30f);
                PC = New.GetComponent<PerspectiveCamera>();
                PC.Detail = C; // Store the camera detail
                DynamicCameraButtons.Add(New);
                New.SetActive(true);
            }
            else
            {
                // Fixed cameras have no delete button, so their button is widened by 35 to fill
                // that gap.
                RT.sizeDelta = new Vector2(RT.sizeDelta.x + 35f, RT.sizeDelta.y);
            }
            Row++;
        }
        if (Row > 0)
        {
            RectTransform RTT = CameraDelButton.transform.parent.GetComponent<RectTransform>();
            // The container's first size is captured once so that growth does not build up across
            // refreshes. A list with no rows leaves the old size unchanged.
            if (OriginalSize == Vector2.zero)
            {
                OriginalSize = RTT.sizeDelta;
            }
            // One extra row of height leaves room for the save button; for example 3 cameras add
            // 120.
            RTT.sizeDelta = new Vector2(OriginalSize.x, OriginalSize.y + (Row + 1) * 30);
        }
    }

    static Dictionary<string, int> gx;

    static Dictionary<string, int> gy;

    void LoadCameraList()
    {
        // OC is fetched before the early return because the movement-mode code and Update need it,
        // and Start may not have run yet.
        OC = Camera.main.transform.parent.GetComponent<OrbitalCamera>(); // Important!!
        if (ListLoaded)
        {
            return;
        }
        ListLoaded = true;
        string SaveURL = DataCore.GetCore().GetComponent<ARDIServer>().WebURL; // Key name for camera list
        SaveURL = SaveURL.Replace(".", string.Empty);
        SaveURL = SaveURL.Replace("http://", string.Empty);
        SaveURL = SaveURL.Replace("https://", string.Empty);

        bool Error = false;
        // Count is capped at 5 on save, and missing entries parse as bad data.
        int Count = PlayerPrefs.GetInt(SaveURL + "CamCount", 0);
        for (int i = 0; i < Count; i++)
        {
            string CD = PlayerPrefs.GetString(SaveURL + "Cam" + i);
            string[] Parts = CD.Split('|');
            try
            {
                CameraDetails Cam = new CameraDetails();

                Cam.Name = Parts[0];
                Cam.LockedTo = int.Parse(Parts[4]);
                Cam.Distance = -float.Parse(Parts[3]); // It's negative...
                string[] Sps = Parts[1].Split(',');
                Cam.Position = new Vector3(float.Parse(Sps[0]), float.Parse(Sps[1]), float.Parse(Sps[2]));
                Sps = Parts[2].Split(',');
                Cam.Direction = Quaternion.Euler(float.Parse(Sps[0]), float.Parse(Sps[1]), float.Parse(Sps[2]));
                AddCamera(Cam, true);
            }
            catch
            {
                // A bad entry marks the whole list for a rewrite, which saves only the entries
                // that did parse.
                Error = true;
            }
        }

        // If we have some bad data - rewrite
        if (Error)
        {
            SaveCameraDetails();
        }

        // With no saved mode the default is 1, Flight. Slow Flight halves the speed again each
        // time this runs, but ListLoaded limits it to one run.
        int SavedMode = PlayerPrefs.GetInt(SaveURL + "MovementMode", 1);
        Debug.Log("Saved Camera Movement Mode: " + SavedMode);
        if (SavedMode == 1)
        {
            MovementModeText.text = "Flight";
            OC.AutoFlight = true; // Initial is just flight - no traditional orbit
        }
        else if (SavedMode == 2)
        {
            MovementModeText.text = "Slow Flight";
            OC.AutoFlight = true; // Initial is just flight - no traditional orbit
            OC.FlightSpeed *= 0.5f;
        }
        else if (SavedMode == 0)
        {
            MovementModeText.text = "Orbit";
            OC.AutoFlight = false;
        }



        // Refresh the viewing list - may add buttons etc
        RefreshCameraList();


    }

    /*
     *  Update Any Locked Objects
     */

    void Update()
    {
        UIUpdate();
        // Looked object may have moved
        if (Locked != null)
        {
            // The pivot moves by the asset's change in position each frame; rotation of the asset
            // is not followed.
            CameraPivot.transform.position += Locked.transform.position - LastLockPosition;
            LastLockPosition = Locked.transform.position;
        }

        // The halo is moved every frame to the orbit camera's position and kept upright.
        LockedHalo.transform.position = OC.transform.position;
        LockedHalo.transform.rotation = Quaternion.identity;

        // Test if running fixed script has removed us from lock angle control
        if (ControlSystem.isLocked)
        {
            LockedHalo.SetActive(false); // Remove halo
            Locked = null; // No object to follow
        }

        // Lock Button
        if (UI == null)
        {
            UI = Camera.main.GetComponent<VEMouseUI>();
        }
        if (UI.HasSelection == false)
        {
            SelectedObject.interactable = false; // can't point camera if not selected
            if (LockButton.interactable == true && Locked == null)
            {
                // Because this is not possible when first loading / no scene
                Text LockText = LockButton.gameObject.transform.GetChild(0).gameObject.GetComponent<Text>();
                LockText.text = "Not Following";
                LockButton.interactable = false;
            }
        }
        else
        {
            SelectedObject.interactable = true;
            LockButton.interactable = true;
        }

        /*
         * 
         *  Animate the camera
         * 
         */
        if (AnimTiming >= 0)
        {
            // The move lasts two seconds with SmoothStep easing, and SmoothStep already clamps its
            // result to the 0..1 range.
            float T = Mathf.SmoothStep(0f, 1f, (Time.time - AnimTiming) / 2f);
            if (T > 1f)
            {
                T = 1f;
            }
            if (Locked == null)
            {
                CameraPivot.transform.position = Vector3.Lerp(AnimFromPosition, AnimToPosition, T);
                CameraPivot.transform.rotation = Quaternion.Slerp(AnimFromRotation, AnimToRotation, T);
            }
            else
            {
                // While locked, the target is the asset's pose combined with the stored offset.
                CameraPivot.transform.position = Vector3.Lerp(AnimFromPosition, Locked.transform.position + AnimToPosition, T);
                CameraPivot.transform.rotation = Quaternion.Slerp(AnimFromRotation, Locked.transform.rotation * AnimToRotation, T);
            }
            // The camera's local z eases from its current distance to the stored negative
            // distance.
            Camera.main.transform.localPosition = new Vector3(0, 0, Mathf.Lerp(AnimDistance.x, AnimDistance.y, T));
            if (T >= 1f)
            {
                // Syncing lets the orbit controller take its state from the finished pose.
                CameraPivot.GetComponent<OrbitalCamera>().Sync(); // Stop Weird Animation 
                AnimTiming = -1;
            }
        }
    }


    void LateUpdate()
    {
    }
}
