using UnityEngine;
using System.Collections.Generic;
using System;



/// <summary>
/// The logical engine behind the Relationship Walker
/// </summary>
public class RelationshipDetails : MonoBehaviour, EscapableAction
{

    public GUISkin Skin; // Skin to use for the UI
    public RelDetail[] Relationships; // And the relationships to show when we're in the relationship walker
    public GameObject Target; // The current target of the relationship walker
    string[] Bits; // Temporary storage for colours and things
    public string[] Namespaces;
    DropCamera DC; // The object controlling the camera being dropped into the heart of the action
    RelationshipVis Vis; // The actual vis generator doing the work
    PointerOverlay Ovl; // The overlay generator
    FaderSystem FS;
    float DescSize; // Used for text wrapping estimation
    [HideInInspector]
    public bool DropInPlace=false; // Whether to drop the camera into the middle of the existing view, for a closer look at the Relationship glyphs
    string ItemDesc = string.Empty;
    [HideInInspector]
    public bool DontFade=false; // Don't fade surounding objects while running the relationship walker
    GameObject OldTarget;
    bool Refocusing;
    bool BackToStart=true;

    void Update()
    {   
        // Once Vis is set, its entry and the DropCamera's entry are pulled from the Escape stack
        // every frame, so Escape closes this walker as one step.
        if (Vis != null)
        {
            Escapable.RemoveEscapable(Vis);
            Escapable.RemoveEscapable(DC);
        }
        if (Refocusing)
        {

            try
            {

                // Waits until the orbital camera stops moving; if checking throws, the refocus is
                // finished at once.
                if (!DC.Orbital.Moving)
                {
                    FinishRefocusing();
                    Refocusing = false;
                }
            }
            catch
            {
                FinishRefocusing();
                Refocusing = false;
            }
        }
    }

    void OnGUI()
    {
    }

    /// <summary>
    /// Figure out the ID (also the inde in the array) for a given relationship name
    /// </summary>
    public int GetIDForName(string S) { // Get a number for a name
        foreach (RelDetail R in Relationships)
            if (R.Name == S)
                return R.ID;
        // 0 is returned for unknown names, so an ID of 0 cannot be told apart from not found.
        return 0;
    }

    /// <summary>
    /// Start performing the RW on the current Target
    /// </summary>
    public void LoadDetail()
    {
        // KillExisting false removes an earlier entry for this walker instead of escaping it.
        Escapable.AddEscapable(this, false);
        Ovl = Camera.main.GetComponent<PointerOverlay>();
        if (Ovl == null){
            Ovl = Camera.main.gameObject.AddComponent<PointerOverlay>();
            // The skin is set only on a newly created overlay; SetDescription in LoadDescription
            // needs it.
            Ovl.Skin = Skin;
        }
        LoadDescription();
        IndustrialUI IUI = Camera.main.GetComponent<IndustrialUI>();
        IUI.CurrentMode = IndustrialUI.SpecialModes.walker;
        VEMouseUI UI = Camera.main.GetComponent<VEMouseUI>();
        Debug.Log("Starting Relationship Walker");
        // Find relationships on the Target
        RelatedTo[] Relations = Target.GetComponents<RelatedTo>();
        for (int i = 0; i < Relations.Length; i++) {
            // Each related thing needs its own pointer
            // Figure out the colour
            bool FoundIt = false;
            foreach (RelDetail R in Relationships)
            {
                // A relationship matching several RelDetail names gets a pointer for each one.
                if (R.Name == Relations[i].Relationship)
                {
                    FoundIt = true;
                    PointerObject PObj = null;
                    // Create a pointer at this location

                        PObj = Relations[i].Target.AddComponent<PointerObject>();
                        Ovl.Add(PObj);
                        PObj.Name = Relations[i].Target.name;
                        PObj.Colour = R.Colour;
                    // Offset comes from the link point on the other side.
                    PObj.Offset = Relations[i].OppositeSide.LinkPoint;
                    Identity IDent = Relations[i].Target.GetComponent<Identity>();
                    if (IDent != null)
                        PObj.Name = IDent.Name;
                    // A subcomponent name takes priority over the Identity name, which takes
                    // priority over the object name.
                    if (Relations[i].OppositeSide.SubComponent != string.Empty)
                        PObj.Name = Relations[i].OppositeSide.SubComponent;
                    // Work out the short name, basically strip off any "weird stuff"
                    foreach (string S in Namespaces)
                        PObj.Name = PObj.Name.Replace(S, string.Empty);
                    PObj.Name = PObj.Name.Trim();
                    if (Relations[i].Forwards)
                        PObj.Desc = R.ForwardsString;
                    else
                        PObj.Desc = R.BackwardsString;
                }
            }

            if (!FoundIt)
                Debug.LogError("UNKNOWN RELATIONSHIP: " + Relations[i].Relationship);
        }
        // Insert a Relationship Vis controller into this object, and pass it what it needs
        Vis = DataCore.GetCore().GetComponent<RelationshipVis>();
        Vis.DontFade = DontFade;
        Vis.ShowRelationships(Target); // Here we go!
        FS = DataCore.GetCore().GetComponent<FaderSystem>();
        // DropCamera.Start runs on a later frame, after these fields are set, so DropInPlace keeps
        // the camera where it is.
        DC = Target.AddComponent<DropCamera>();
        DC.DropInPlace = true; // Just zoom on in
        DC.Target = Target; // Zoom on in
    }

    void ClearRelations() {
        RelatedTo[] Relations = Target.GetComponents<RelatedTo>();
        for (int i = 0; i < Relations.Length; i++)
        {
            PointerObject PObj = Relations[i].Target.GetComponent<PointerObject>();
            if (PObj != null)
            {
                // Destroy takes effect at the end of the frame, so the component lingers until
                // then.
                Destroy(PObj);
            }
        }
        // Clear pointer overlay
        Ovl.Clear();
    }

    void LoadDescription() {
        ItemDesc = string.Empty;
        Identity IDent = Target.GetComponent<Identity>();
        if (IDent != null) {
            ItemDesc += IDent.Name + "\r\n\r\n";
            ItemDesc += IDent.Description + "\r\n\r\n";
        }
        else
        {
            ItemDesc += Target.name + "\r\n\r\n";
        }
        Tagged T = Target.GetComponent<Tagged>();
        List<string> L = new List<string>();
        if (T!=null){
            foreach (string S in T.Tags) {
                if (S=="Operating Floor")
                    L.Add("Located on the Operating Floor");
            }
        }
        // Sorted so the lines read in a stable order.
        L.Sort();
        foreach (string S in L) {
            ItemDesc += S+"\r\n";
        }
        Ovl.SetDescription(ItemDesc);
    }

    public void FinishRefocusing()
    {
        Debug.Log("Refocusing Complete!");
        // Now to update everything
        LoadDescription();
        List<GameObject> ChangedVis = new List<GameObject>();
        RelatedTo[] Relations = Target.GetComponents<RelatedTo>();
        for (int i = 0; i < Relations.Length; i++) {
            // Each related thing needs its own pointer
            // Figure out the colour
            bool FoundIt = false;
            foreach (RelDetail R in Relationships)
            {
                if (R.Name == Relations[i].Relationship)
                {
                    FoundIt = true;
                    PointerObject PObj = null;
                    // Create a pointer at this location
                    
                        PObj = Relations[i].Target.AddComponent<PointerObject>();
                        Ovl.Add(PObj);
                        PObj.Name = Relations[i].Target.name;
                        PObj.Colour = R.Colour;
                    PObj.Offset = Relations[i].OppositeSide.LinkPoint;
                    Identity IDent = Relations[i].Target.GetComponent<Identity>();
                    if (IDent != null)
                        PObj.Name = IDent.Name;
                    if (Relations[i].OppositeSide.SubComponent != string.Empty)
                        PObj.Name = Relations[i].OppositeSide.SubComponent;
                    // Work out the short name, basically strip off any "weird stuff"
                    foreach (string S in Namespaces)
                        PObj.Name = PObj.Name.Replace(S, string.Empty);
                    PObj.Name = PObj.Name.Trim();
                    if (Relations[i].Forwards)
                        PObj.Desc = R.ForwardsString;
                    else
                        PObj.Desc = R.BackwardsString;
                }
            }

            if (!FoundIt)
                Debug.LogError("UNKNOWN RELATIONSHIP: " + Relations[i].Relationship+ " on "+Relations[i].name);
        }
        Vis.Refocus(Target);

    }




    public void RefocusOn(GameObject G, Vector3 Offset=default(Vector3))
    {
        // Clear the existing stuff, move the camera away, refocus and rebuild
        ClearRelations(); // Remove the existing items

        // Runs before Target changes so Vis is given the item being left.
        Vis.BeginRefocus(Target); // Pass, don't clear

        OldTarget = Target;
        Target = G;
        // Now to zoom!        
        Vector3 FocusPoint = G.transform.position + Offset;
        Renderer R = G.GetComponent<Renderer>();
        if (R != null)
            FocusPoint = R.bounds.center;
        else
        {
            // Maybe a child? Lets do them!
            Renderer[] Bounds = G.GetComponentsInChildren<Renderer>();
            // Start bounds meant to be overwritten by the first child renderer; with no children
            // the midpoint is not a real position.
            Vector3 Min = new Vector3(99999, 99999, 99999);
            Vector3 Max = new Vector3(-99999, -999999, -999999);
            foreach (Renderer B in Bounds)
            {
                UnityEngine.Bounds SB = B.bounds;
                if (SB.min.x < Min.x)
                    Min.x = SB.min.x;
                if (SB.max.x > Max.x)
                    Max.x = SB.max.x;
                if (SB.min.z < Min.z)
                    Min.z = SB.min.z;
                if (SB.max.z > Max.z)
                    Max.z = SB.max.z;
                if (SB.min.y < Min.y)
                    Min.y = SB.min.y;
                if (SB.max.y > Max.y)
                    Max.y = SB.max.y;
            }
            // FocusPoint is worked out but the camera move is left to scriptperspective.
            FocusPoint = new Vector3((Max.x+Min.x)/2, (Max.y + Min.y) / 2, (Max.z+Min.z) /2);
        }
        scriptperspective.Standalone(G, "auto");
        // Update finishes the refocus once the orbital camera has stopped.
        Refocusing = true;
    }


    public void Close(bool ReturnToOriginalPoint=true)
    {
        VEMouseUI UI = Camera.main.GetComponent<VEMouseUI>();
        UI.CurrentMode = VEMouseUI.SpecialModes.none;
        UI.ShowControls();
        // Without this guard, Escaped would run twice when the walker was already closed through
        // Escape.
        if (Escapable.Contains(this))
        {
            if (!ReturnToOriginalPoint)
            {
                BackToStart = false;
                DC.Remain();
            }
            Escaped();
        }
    }

    public void Escaped()
    {
        IndustrialUI IUI = Camera.main.GetComponent<IndustrialUI>();
        if (IUI != null)
            IUI.CurrentMode = IndustrialUI.SpecialModes.none;
        try
        {
            Vis.Clear();
            ClearRelations();
        }
        catch (Exception e)
        {
            Debug.LogError(e.Message + " - " + e.StackTrace);
        }
        // BackToStart returns the camera to where the walker started; otherwise it stays.
        if (BackToStart)
            DC.Cancel();
        else
            DC.Remain();
        BackToStart = true;
        Escapable.RemoveEscapable(this);
        // Disabled first so it draws nothing more before Destroy takes effect at frame end.
        Ovl.enabled = false;
        Destroy(Ovl);
        VEMouseUI UI = Camera.main.GetComponent<VEMouseUI>();
        UI.CurrentMode = VEMouseUI.SpecialModes.none;
        UI.ShowControls();
        // Clearing Vis stops Update from removing escape entries.
        Vis = null;
        DC = null;
    }

}

/// <summary>
/// Serializable so the Inspector can edit the Relationships array.
/// </summary>
[Serializable]
public class RelDetail {
	public string Name;
	public string Forwards;
    public string ForwardsString;
	public string Backwards;
    public string BackwardsString;
	public string[] FlowVariables;
	public Color Colour;
	public bool Thin;
	public int ID;
	public bool Energy;
}
