/*
 * Lays out the objects linked to a chosen object by one relationship type as a grid around that
 * object, and builds a ring of selectable pointers with one entry per relationship type the object
 * has. FocusOn does the work. It walks the relationship graph breadth-first from the focused
 * object and turns each reached object's column and arrival order into a grid cell. It scales
 * those cells into world positions around CenterPoint, asks RelationshipVis for connecting lines,
 * rebuilds the pointer ring under Centerpiece, and then hides or fades the objects outside the
 * layout. Update animates the ring's turn and the fading pointer for one second, and OnGUI labels
 * the focused object and its relationship.
 */
using UnityEngine;
using System.Collections.Generic;

public class DynamicLayoutManager : MonoBehaviour{
    public DynamicEnvBuild Objects;
    /// <summary>
    /// Maps each ID in Objects.Created to its object. It is filled once, on the first FocusOn, and
    /// is not rebuilt afterwards, so an ID added to Objects.Created later cannot be focused.
    /// </summary>
    Dictionary<int, GameObject> ObjectList;
    public GameObject Centerpiece;
    /// <summary>
    /// The template cloned for each ring entry: child 0 of Centerpiece, or child 1 when child 0 has
    /// no children of its own.
    /// </summary>
    GameObject Pointer;
    /// <summary>
    /// The world point that grid cell (0,0,0) maps to. It moves to the new focus's current position
    /// when that object was already in the previous layout.
    /// </summary>
    Vector3 CenterPoint = new Vector3(0, 0, 0);
    public GUISkin Skin;
    /// <summary>
    /// Size of one grid cell in world units: columns are 6 apart and rows 3 apart.
    /// </summary>
    static Vector3 Scaling = new Vector3(6,3,3);
    RelationshipVis RV;
    /// <summary>
    /// False until the first FocusOn finishes. It chooses between hiding objects directly and
    /// fading them, and it decides whether laid-out objects are marked New.
    /// </summary>
    bool Transition;
    /// <summary>
    /// Time.time when the ring rotation started, or -1 when no rotation is running.
    /// </summary>
    float Timing = -1;
    /// <summary>
    /// Cells from the last layout; the next FocusOn reads them to find the previous objects and the
    /// new centre.
    /// </summary>
    List<PositionDetail> Details;
    /// <summary>
    /// Line objects returned by RelationshipVis, destroyed at the start of the next FocusOn.
    /// </summary>
    List<GameObject> LineSet;
    Quaternion FromAngle;
    Quaternion ToAngle;
    int OldID = -1;
    int ActiveID = -1;
    /// <summary>
    /// Ring clone for the newly chosen relationship, which Update fades out while the ring turns.
    /// </summary>
    GameObject FadePointer;
    /// <summary>
    /// Relationship used when FocusOn is called with an empty one.
    /// </summary>
    string LastRelationship = string.Empty;

    void Start()
    {
        RV = DataCore.GetCore().GetComponent<RelationshipVis>();

        Pointer = Centerpiece.transform.GetChild(0).gameObject;

        if(Pointer.transform.childCount == 0)
        {
            Pointer = Centerpiece.transform.GetChild(1).gameObject;
        }
    }

    string FocusedName = string.Empty;
    float TransitionTime = -1;

    /// <summary>
    /// Rebuilds the layout around object ID for Relationship. An ID of -1 reuses the current focus
    /// and an empty Relationship reuses the last one, so FocusOn(-1) refreshes the current view. On
    /// an unknown ID it logs an error and returns with the old lines already destroyed, leaving
    /// ActiveID unchanged.
    /// </summary>
    public void FocusOn(int ID, string Relationship = "")
    {
        if (ID == -1)
            ID = ActiveID ;

        // Captured before LastRelationship changes, so the ring can work out how far to turn from
        // the old relationship.
        string OldRelationship = LastRelationship;

        if (Relationship == string.Empty)
        {
            Relationship = LastRelationship;
        }
        else
            LastRelationship = Relationship;

        if (LineSet != null)
        {
            foreach (GameObject TL in LineSet)
            {
                Destroy(TL);
            }

            LineSet = new List<GameObject>();
        }
        else
            LineSet = new List<GameObject>();

        if(ObjectList == null)
        {
            ObjectList = new Dictionary<int, GameObject>();

            foreach (DynamicEnvBuild.ObjectIndex OI in Objects.Created)
            {
                ObjectList.Add(OI.ID, OI.G);
            }
        }

        GameObject G = null;

        // The dictionary indexer throws on a missing key, and the catch turns that into the error
        // log.
        try
        {
            G = ObjectList[ID];
        }catch
        {
            Debug.LogError("Unable To Focus On Object " + ID + " - Does Not Exist");
            return;
        }

        List<GameObject> Current = new List<GameObject>();

        // If the new focus was in the previous layout, the grid is re-centred on where it stands
        // now, so it stays put and the rest arranges around it.
        if (Details != null)
        {
            foreach (PositionDetail PD in Details)
            {
        
                if (G == PD.GO)
                {
                    CenterPoint = PD.GO.transform.position;
                    Centerpiece.transform.position = CenterPoint;
                }

                Current.Add(PD.GO);
            }
        }

        Details = new List<PositionDetail>();

        Dictionary<int, int> Cache = new Dictionary<int, int>();

        // Removes the previous ring clones and keeps only the children named "Circle" and
        // "Pointer".
        for (int i = Centerpiece.transform.childCount - 1; i >= 0; i--)
        {
            if (Centerpiece.transform.GetChild(i).name == "Circle")
                continue;

            if (Centerpiece.transform.GetChild(i).name == "Pointer")
                continue;

            Destroy(Centerpiece.transform.GetChild(i).gameObject);
        }


        List<int> IDS = new List<int>();
        Identity Idt = G.GetComponent<Identity>();

        if(Idt != null)
            FocusedName = Idt.Name;

        // Breadth-first queue. Each entry carries the object, the column base it was reached from,
        // and its direction: zero for the focus, -1 for forward links and +1 for backward links.
        List<ProcessDetail> Processing = new List<ProcessDetail>();

        Processing.Add(new ProcessDetail(G, Vector3.zero, Vector3.zero));

        while(Processing.Count > 0)
        {
            ProcessDetail PD = Processing[0];

            Processing.RemoveAt(0);

            int AssetID = 0;
            Identity Ident = PD.GO.GetComponent<Identity>();

            if(Ident == null)
            {
                Debug.LogWarning("No Identity Component On " + PD.GO.name);
                continue;
            }

            AssetID = Ident.ARDIID;
            
            //Insure Were Not Stuck In A Loop

            if (IDS.Contains(AssetID))
                continue;
            
            //Work Out Where We Should Start Drawing Relationships From In This Level

            int ZPos = (int)(PD.Pos.x + PD.Dir.x);

            // Cache counts how many objects have already taken each column. The first object in a
            // column gets row 0, the next row -1, and so on. Example: two forward targets of the
            // focus both land in column -1, at rows 0 and -1.
            if(Cache.ContainsKey(ZPos))
            {
                Cache[ZPos] += 1;
            }
            else
                Cache.Add(ZPos, 0);

            // Children build on the unshifted position, so every queued position keeps y = 0 and
            // rows come only from Cache.
            Vector3 NewPos = PD.Pos;
            PD.Pos += new Vector3(0, -1, 0) * Cache[ZPos];
            
            // New is true only after the first layout, and only for objects that were not already
            // shown.
            bool New = true;

            if (!Transition)
                New = false;

            if (Current.Contains(PD.GO))
                New = false;
       
            // A cell is its column base plus its direction: the focus sits at column 0, its
            // forward targets at -1, and their forward targets at -2.
            Details.Add(new PositionDetail(PD.GO, PD.Pos + PD.Dir, New));

            //Create Children

        RelatedTo[] RT = PD.GO.GetComponents<RelatedTo>();

        // Forward links go left and backward links go right. A branch already heading one way does
        // not follow links pointing the other way, so only the focus spreads in both directions.
        foreach(RelatedTo RLT in RT)
            {
                if(RLT.Relationship == Relationship)
                {
                    Vector3 ChildDirection = new Vector3(-1,0,0);

                    if(RLT.Forwards == false)
                    {
                        if(PD.Dir.x < 0)
                            continue;

                        ChildDirection = new Vector3(1,0,0);
                    }
                    else if(PD.Dir.x > 0)
                        continue;

                    Processing.Add(new ProcessDetail(RLT.Target, NewPos + PD.Dir, ChildDirection));
                }
            }

            // An object is marked visited only after it is expanded, so an object queued twice is
            // laid out once, when it is first dequeued.
            IDS.Add(AssetID);
        }

        Current.Clear();

        // Example: cell (-2, -1, 0) becomes (-12, -3, 0) + CenterPoint.
        foreach(PositionDetail PD in Details)
        {
            PD.GO.transform.position = new Vector3(PD.Pos.x * Scaling.x, PD.Pos.y * Scaling.y, PD.Pos.z * Scaling.z ) + CenterPoint;
        }

        foreach(PositionDetail PD in Details)
        {
            // Each laid-out object requests its lines in both directions, and they are kept so the
            // next call can delete them.
            GameObject[] Line = RV.DisplayRelationship(PD.GO, Relationship, RelationshipVis.Direction.Both);

            foreach(GameObject TLine in Line)
                LineSet.Add(TLine);
        }

        RelID = 0;
        // RelationshipList holds each distinct relationship of the focus in component order,
        // skipping "Location". RelID is the index of the current relationship, or 0 if it is not
        // in the list.
        RelatedTo[] RF = G.GetComponents<RelatedTo>();

        RelationshipList = new List<string>();

        for(int i = 0; i < RF.Length; i++)
        {
            if (RelationshipList.Contains(RF[i].Relationship))
                continue;

            if (RF[i].Relationship == "Location")
                continue;

            RelationshipList.Add(RF[i].Relationship);

            if(RF[i].Relationship == Relationship)
            {
                RelID = RelationshipList.Count - 1;
            }
        }

        // Integer division gives 180/N degrees per type. For example, N = 4 gives 45 and N = 7
        // gives 25, not 25.7. With no relationships N counts as 1.
        float Incrs= 180 / Mathf.Max(RelationshipList.Count, 1);

        // Starting at -(RelID+1) and incrementing before each use puts the current relationship at
        // 0 degrees. Example: three types with RelID 1 and 60-degree steps give -60, 0 and 60.
        int RelPos = -(RelID + 1);

        // Pointer is switched on only while it is cloned, so the clones start active, and it is
        // switched off again afterwards.
        Pointer.SetActive(true);

        float Rotate = 0;
    
        foreach(string S in RelationshipList)
        {
            RelPos++;

            // When the previous relationship is on the ring and differs from the new one, its
            // angle becomes the turn to animate.
            if (S == OldRelationship)
            {
                if(OldRelationship != Relationship)
                {
                    Rotate = Incrs * RelPos;
                }
            }

           GameObject G2 = GameObject.Instantiate(Pointer) as GameObject;
           
            G2.transform.parent = Centerpiece.transform;
            G2.transform.localPosition = Vector3.zero;    
            G2.transform.localRotation = Quaternion.Euler(0, Incrs * RelPos, 0);
            G2.transform.localScale = new Vector3(1, 1, 1);
            G2.name = S;

           if(S == Relationship)
            {
                FadePointer = G2;
            }
    
            // The "Name" and "Target" children both get an Identity and a ChangeRelInteraction
            // carrying this relationship; only "Name" also shows it as text.
            for(int i = 0; i < G2.transform.childCount; i++)
            {
                if(G2.transform.GetChild(i).name == "Name")
                {
                    GameObject Name = G2.transform.GetChild(i).gameObject;

                    TextMesh TM = Name.GetComponent<TextMesh>();

                    TM.text = S;

                    Identity Ident = Name.AddComponent<Identity>();
                    Ident.Name = S;
       
                    ChangeRelInteraction CRI = Name.AddComponent<ChangeRelInteraction>();
                    CRI.Relationship = S;
                    CRI.Name = "View";
                }

                if(G2.transform.GetChild(i).name == "Target")
                {
                    GameObject Name = G2.transform.GetChild(i).gameObject;

                    Identity Ident = Name.AddComponent<Identity>();
                    Ident.Name = S;

                    ChangeRelInteraction CRI = Name.AddComponent<ChangeRelInteraction>();
                    CRI.Relationship = S;
                    CRI.Name = "View";
                }
            }
        }

        // Update turns the ring over one second from FromAngle, which is rotated back by Rotate
        // about y, to the ring's current rotation.
        if (Rotate != 0)
        {
            Timing = Time.time;

            ToAngle = Centerpiece.transform.localRotation;

            FromAngle = Quaternion.Euler(new Vector3(0, -Rotate, 0) + ToAngle.eulerAngles);
        }
        else
        {
            // With no turn there is nothing to fade, so the new relationship's clone is removed at
            // once.
            Destroy(FadePointer);
            FadePointer = null;
        }
       
        AngleAlpha AA = Centerpiece.GetComponent<AngleAlpha>();

        AA.Reload();

        Pointer.SetActive(false);
        OldID = ActiveID;

        // On the first layout, objects outside it have every child renderer and collider switched
        // off. For objects inside it, only the root renderer is switched on, so each of them is
        // expected to have a Renderer.
        if (!Transition)
        {
            foreach (KeyValuePair<int, GameObject> OI in ObjectList)
            {
                if (!IDS.Contains(OI.Key))
                {
                    foreach (Renderer R in OI.Value.GetComponentsInChildren<Renderer>())
                        R.enabled = false;

                    foreach (Collider C in OI.Value.GetComponentsInChildren<Collider>())
                        C.enabled = false;
                  
            }
                else
                    OI.Value.GetComponent<Renderer>().enabled = true;
         
            }

            Transition = true;
        }
        else
        {
           FaderSystem FS = DataCore.GetCore().GetComponent<FaderSystem>();

            // With an empty exception list the fader is set up from scratch. Centerpiece and every
            // laid-out object become exceptions, other objects are deactivated, and the default
            // alpha is set to 0 before AllBut runs.
            if (FS.Exceptions.Count == 0)
            {
                FS.ExceptAll(Centerpiece);

                foreach (KeyValuePair<int, GameObject> OI in ObjectList)
                {
                    if (IDS.Contains(OI.Key))
                    {
                        OI.Value.SetActive(true);
                        foreach (Renderer R in OI.Value.GetComponentsInChildren<Renderer>())
                            R.enabled = true;

                        foreach (Collider C in OI.Value.GetComponentsInChildren<Collider>())
                            C.enabled = true;

                        FS.Exceptions.Add(OI.Value);
                    }
                    else
                    {
                        OI.Value.SetActive(false);

                        if (OI.Value.GetComponent<Collider>() != null)
                            OI.Value.GetComponent<Collider>().enabled = false;
                    }
                }

                FS.DefaultAlpha = 0;

                FS.AllBut(true);
            }
            else
            {
                // Otherwise each object is faded in or out on its own, and its collider follows,
                // so objects faded out cannot be hit by raycasts.
                foreach (KeyValuePair<int, GameObject> OI in ObjectList)
                {
             
                    if (!IDS.Contains(OI.Key))
                    {
                        FS.FadeItem(OI.Value, 0, true);

                        if (OI.Value.GetComponent<Collider>() != null)
                            OI.Value.GetComponent<Collider>().enabled = false;
                    }
                    else
                    {
                        OI.Value.SetActive(true);

                        FS.UnFadeItem(OI.Value, true);

                        if (OI.Value.GetComponent<Collider>() != null)
                            OI.Value.GetComponent<Collider>().enabled = true;

                    }
                }
            }
        }

        // Set only after a successful layout; OnGUI draws nothing until then.
        ActiveID = ID;

        TransitionTime = Time.time;
    }

    int RelID = 0;
    List<string> RelationshipList;

    /// <summary>
    /// Shows the focused object's name and the current relationship near the bottom of the screen,
    /// once a layout with at least one relationship exists.
    /// </summary>
    void OnGUI()
    {
        if (ActiveID == -1)
            return;
   
        if(RelationshipList == null)
        {
            return;
        }

        if (RelationshipList.Count == 0)
            return;

        if(Skin != null)
            GUI.skin = Skin;

      GUI.Label(new Rect(20, Screen.height - 60, Screen.width - 40, 30), FocusedName);
      GUI.Label(new Rect(20, Screen.height - 50, Screen.width - 40, 50), RelationshipList[RelID]);
    }
    
    /// <summary>
    /// Tints G and all its descendants green with alpha Amnt, through the TextMesh colour or the
    /// material's _TintColor. Only an exact 0 destroys G, and that call returns without recursing.
    /// </summary>
    void FadeObject(GameObject G, float Amnt)
    {
        if(Amnt == 0)
        {
            Destroy(G);
    
            return;
        }
        
        if(G.GetComponent<Renderer>() != null)
        {
            
            TextMesh TM = G.GetComponent<TextMesh>();

            if(TM != null)
            {
                 TM.color = new Color(0,1,0, Amnt);
            }
            else
            {
                G.GetComponent<Renderer>().material.SetColor("_TintColor", new Color(0, 1, 0, Amnt));

            }
        }

            for(int i =0; i< G.transform.childCount; i++)
            {
                FadeObject(G.transform.GetChild(i).gameObject, Amnt);
            }
    }

	void Update ()
    {
        //Transition in and out of rotation mode when this is fired.
        if(Timing > -1)
        {
            // Smoothstep eases the one-second turn; after one second the ring snaps to ToAngle and
            // stops.
            float TimeSinceFocused = Time.time - Timing;

            float Length = 1;

            if(TimeSinceFocused > Length)
            {
                Timing = -1;

                Centerpiece.transform.localRotation = ToAngle;
            }
            else
            {
                Centerpiece.transform.localRotation = Quaternion.Slerp(FromAngle, ToAngle, Mathf.SmoothStep(0, 1, TimeSinceFocused));
            }

            // The faded pointer goes from alpha 1 to 0 over one second. Values at or below 0 take
            // the non-zero tint path; only exactly 0 destroys it. There is none when the new
            // relationship is not on the ring.
            if (FadePointer != null)
                FadeObject(FadePointer, 1 - TimeSinceFocused);
        }

        // TransitionTime is cleared one second after a focus; nothing else in this class reads it.
        if (TransitionTime > -1)
        {
            float TimeSinceTransition = Time.time - TransitionTime;

            float Length = 1;

            if (TimeSinceTransition > Length)
            {
                TransitionTime = -1;
            }
        }
	}

    /// <summary>
    /// One laid-out object and its grid cell; New marks objects that were not in the previous
    /// layout.
    /// </summary>
    class PositionDetail
    {
        public GameObject GO;
        public Vector3 Pos;
        public bool New = true;

        public PositionDetail(GameObject G, Vector3 P, bool NewItem = true)
        {
            Pos = P;
            GO = G;
            New = NewItem;
        }
    }

    class ProcessDetail
    {
        public GameObject GO;
        public Vector3 Pos;
        public Vector3 Dir;

        public ProcessDetail(GameObject G, Vector3 P, Vector3 D)
        {
            Pos = P;
            GO = G;
            Dir = D;
        }
    }
}
