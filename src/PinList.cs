/*
 * Keeps a scrolling panel of pinned properties, each row a clone of a hidden template laid out
 * downward from the template's own position, plus a static list of scanned assets ordered with the
 * most recent last. Start must run before AddPin or RemovePin, because both read the static
 * Instance set there and the template position and size it saves. AddPin clones the template,
 * binds its Value child to a server-fed shared variable, moves the next slot down 55 units and
 * resizes the scroll interior. RemovePin destroys one row and shifts the rows added after it up by
 * the same 55.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PinList : UITransition
{
	/// <summary>
	/// Set in Start; AddPin and RemovePin read it, so calling them before Start throws.
	/// </summary>
	static PinList Instance;
	public GameObject ToDuplicate;
	/// <summary>
	/// The template's sizeDelta, reapplied to each pin clone so every row matches the template.
	/// </summary>
	Vector2 OriginalSize;

    class PinData
	{
		public GameObject Base;
		public string Name;
		public string Code;
	}
    public class ScanDetail
    {
        public string Name;
        public int AssetID;
    }

    public ToggleSet Toggles;

    /// <summary>
    /// Static, so it is shared by every PinList; AddPin dedups by Name while RemovePin matches on
    /// Code.
    /// </summary>
    static List<PinData> Pins = new List<PinData>();
    /// <summary>
    /// Ordered by recency: the last entry is the most recently registered asset.
    /// </summary>
    static public List<ScanDetail> Scans = new List<ScanDetail>();

    /// <summary>
    /// Local y of the next free row: it starts at the template's y, drops 55 per pin added, rises
    /// 55 per pin removed, and its negation sets the Interior height.
    /// </summary>
    float ybase;
    float xbase;
    float OffsetX;
    bool Showing = true;
    float ShowTimer = -1f;

    /// <summary>
    /// Checks every direct child before recursing, so a direct child wins over a deeper match of
    /// the same name; returns null when nothing matches.
    /// </summary>
    public static GameObject GetTemplateObject(GameObject Base,string Name)
	{
		int C = Base.transform.GetChildCount ();
		for (int i = 0; i < C; i++)
        {
			GameObject O = Base.transform.GetChild (i).gameObject;
			if (O.name == Name)
            {
				return O;
			}
		}
        for (int i = 0; i < C; i++)
        {
            GameObject O = Base.transform.GetChild(i).gameObject;
            GameObject F = GetTemplateObject(O, Name);
            if (F != null) { return F; }
        }
		return null;
	}
	// Use this for initialization
	void Start () {
		OriginalSize = Vector2.zero;
		RectTransform RT = ToDuplicate.GetComponent<RectTransform> ();
		OriginalSize = RT.sizeDelta;
		Instance = this;
		// The template stays hidden so only its clones appear in the list.
		ToDuplicate.SetActive (false);
		ybase = ToDuplicate.transform.localPosition.y;
        xbase = ToDuplicate.transform.localPosition.x;
	}

	public static void AddPin(string Name,string Prop,string Format,string AssetID)
	{
		// A second pin with an existing Name is ignored even if its Prop differs.
		for (int i = 0; i < Pins.Count; i++) {
			if (Pins [i].Name == Name) {
				return;
			}
		}

		PinData PD = new PinData ();
		PD.Name = Name;
		PD.Code = Prop;
		PD.Base = Instantiate<GameObject> (Instance.ToDuplicate);
		GameObject NewObj = PD.Base;
		NewObj.transform.SetParent (Instance.ToDuplicate.transform.parent);
        
        // With the template at y = -20, the first pin lands at -20 and the second at -75.
        NewObj.transform.localPosition = new Vector3 (Instance.xbase, Instance.ybase, 0);
		NewObj.transform.localScale = new Vector3 (1, 1, 1);
		RectTransform RT = NewObj.GetComponent<RectTransform> ();
        RT.sizeDelta = Instance.OriginalSize;

		GameObject FN = GetTemplateObject (NewObj, "FieldName");
		Text T = FN.GetComponent<Text> ();
		T.text = PD.Name;

		GameObject VA = GetTemplateObject (NewObj, "Value");
		SharedVariable SV = VA.AddComponent<SharedVariable>();
		// The row shows "Waiting..." until the server source fills in the value for Prop.
		SV.Name = "Value"; SV.Value = "Waiting..."; SV.Format = Format;
		VA.AddComponent<DynamicDataUser> ();
		DynamicServerSource DSS = DataCore.GetCore ().GetComponent<DynamicServerSource> ();
		DSS.AddData (SV,Prop,true);

		NewObj.SetActive (true);
        // Moving after placing keeps ybase pointing at the next free slot.
        Instance.ybase -= 55;
		Pins.Add (PD);

		InteractionSystem IS = DataCore.GetCore ().GetComponent<InteractionSystem> ();
		IS.UpdateListUnder (NewObj);

		GameObject IB = GetTemplateObject (NewObj, "InfoButton");
		PinThis PT = IB.GetComponent<PinThis> ();
		// Ties the row's info button to Prop, so its UnpinProperty removes this row through
		// RemovePin.
		PT.Code = Prop;

		if (!Instance.IsOpen) {

			Instance.Toggles.ToggleTo ("Pins");
		}


        GameObject M = GetTemplateObject(Instance.gameObject, "ScrollList");
        RectTransform PP = M.GetComponent<RectTransform>();
        PP.offsetMin = new Vector2(10f, 0);

        M = GetTemplateObject(Instance.gameObject, "Interior");
        PP = M.GetComponent<RectTransform>();
        // The interior height tracks the rows: template at y = 0 with three pins gives ybase =
        // -165 and height 165.
        PP.sizeDelta= new Vector2(0f, -Instance.ybase);
    }

    public static void RemovePin(string Prop)
    {
        // Walks from the newest row backward, moving each later row up 55 until the match is
        // found, then stops. Removing B from A, B, C moves C up, destroys B and leaves A in place.
        for(int i = Pins.Count - 1; i >= 0; i--)
        {
            PinData D = Pins[i];
            if(D.Code == Prop)
            {
                Destroy(D.Base);
                Pins.RemoveAt(i);
                Instance.ybase += 55;
                break;
            }
            else
            {
                D.Base.transform.localPosition += new Vector3(0, 55, 0);
            }
        }
        GameObject M = GetTemplateObject(Instance.gameObject, "ScrollList");
        RectTransform PP = M.GetComponent<RectTransform>();
        PP.offsetMin = new Vector2(10f, 0);

        M = GetTemplateObject(Instance.gameObject, "Interior");
        PP = M.GetComponent<RectTransform>();
        PP.sizeDelta = new Vector2(0f, -Instance.ybase);
    }

    /// <summary>
    /// Rebuilds rows from Scans: destroys every sibling of the template, then clones one row per
    /// scan, 30 units apart starting at ybase, with the scan name in the clone's first child.
    /// </summary>
    private void RefreshList()
    {
        float originalx;
        Vector2 OriginalSize;
  
        ToDuplicate.SetActive(false);
        originalx = ToDuplicate.transform.localPosition.x;
        OriginalSize = Vector2.zero;
        RectTransform RT = ToDuplicate.GetComponent<RectTransform>();
        OriginalSize = RT.sizeDelta;

        Transform XForm = ToDuplicate.transform.parent;
        //Destroy them all
        for (int i = 0; i < XForm.childCount; i++)
        {
            if (XForm.GetChild(i).gameObject == ToDuplicate) { continue; }
            Destroy(XForm.GetChild(i).gameObject);
        }

        //Now re-create them
        foreach (ScanDetail SD in Scans)
        {
            GameObject NewObject = Instantiate<GameObject>(ToDuplicate);
            NewObject.transform.SetParent(ToDuplicate.transform.parent);
            NewObject.transform.localPosition = new Vector3(originalx, ybase, 0);
            NewObject.transform.localScale = new Vector3(1, 1, 1);
           
            RT = NewObject.GetComponent<RectTransform>();
            RT.sizeDelta = OriginalSize;

            NewObject.transform.GetChild(0).gameObject.GetComponent<Text>().text = SD.Name;
            NewObject.SetActive(true);
            ybase -= 30;
        }

    }

    protected override void UIIn()
    {
        base.UIIn();
    }
    protected override void UIRestore()
    {
        base.UIRestore();
    }

    public void CloseBrowser()
    {
        CloseUI();
    }

    /// <summary>
    /// A known AssetID is moved to the end, keeping its old Name. Otherwise a new entry is
    /// appended. Registering 5, 7, then 5 leaves the order 7, 5.
    /// </summary>
    public static void RegisterScan(string Name, int AssetID)
    {
        for (int i = 0; i < Scans.Count; i++)
        {
            if (Scans[i].AssetID == AssetID)
            {
                ScanDetail Old = Scans[i];
                Scans.RemoveAt(i);
                Scans.Add(Old);
                return;
            }
        }
        ScanDetail D = new ScanDetail();
        D.AssetID = AssetID;
        D.Name = Name;
        Scans.Add(D);
    }

    public int GetLastScan()
    {
        // -1 means no scan has been registered.
        if (Scans.Count == 0) { return -1; }
        return Scans[Scans.Count-1].AssetID;
    }
    public string GetLastName()
    {
        // An empty string means no scan has been registered.
        if (Scans.Count == 0) { return string.Empty; }
        return Scans[Scans.Count-1].Name;
    }

    /// <summary>
    /// Applies the same move-to-end logic as RegisterScan to the shared list.
    /// </summary>
    void Register(string Name,int AssetID)
    {
        for (int i = 0; i < Scans.Count; i++)
        {
           
            if (Scans[i].AssetID == AssetID)
            {
                ScanDetail Old = Scans[i];
                Scans.RemoveAt(i);
                Scans.Add(Old);
                return;
            }
        }
        ScanDetail D = new ScanDetail();
        D.AssetID = AssetID;
        D.Name = Name;
        Scans.Add(D);

    }
}
