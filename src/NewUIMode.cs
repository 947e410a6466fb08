/*
 * Builds and switches the three panels of an asset's pop-up menu: values, relationships and
 * actions. Each command reaches it as a string passed to ChangeUIMode. A panel is filled on its
 * first display by reusing a template row named "SinglePoint", found with the recursive
 * FindAssetNamed search. Further rows are clones shifted 25 units down each, and then the panel's
 * background and scroll region are sized; later visits only toggle which panel is active. Value
 * rows are paired with their label in PropLinks objects kept in PropertiesToUpdate, and Update
 * rewrites those labels every frame so shown values stay live. Ident must be set first, since
 * ChangeUIMode returns at once while it is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VESystem;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Controls Display on the Quickview UI switch.
/// </summary>
public class NewUIMode : MonoBehaviour
{
    /// <summary>
    /// What asset is this UI attached to?
    /// </summary>
    public Identity Ident = null;

    /// <summary>
    /// Link to defs on the child elements
    /// </summary>
    public GameObject RelList;
    /// <summary>
    /// Each of RelList, Values and Actions is a panel root. The Values, Relationships and Actions
    /// modes activate one of them and hide the other two, and each root is searched by name for its
    /// SinglePoint, Scrollbar, Background and ScrollRegion children.
    /// </summary>
    public GameObject Values;
    public GameObject Actions;

    /// <summary>
    /// Does nothing until the Values panel has registered at least one PropLinks, then refreshes
    /// every registered label on each frame.
    /// </summary>
    void Update()
    {
        if(PropertiesToUpdate != null && PropertiesToUpdate.Count != 0)
        {
            UpdateProperties();
        }
    }

    /// <summary>
    /// Each panel is built at most once; these flags make later switches to the same mode reuse the
    /// rows already made instead of cloning again.
    /// </summary>
    private bool InitialisedRels = false;
    private bool InitialisedValues = false;
    private bool InitialisedActions = false;
    /// <summary>
    /// Filled only while building the Values panel and never cleared, so it holds every live value
    /// row for the life of this UI.
    /// </summary>
    private List<PropLinks> PropertiesToUpdate = new List<PropLinks>();

    /// <summary>
    /// Local used to pair up properties to update.
    /// </summary>
    private class PropLinks
    {
        /// <summary>
        /// P is the property to show and T the label it writes to; V is the same object when it is
        /// a SharedVariable and null otherwise.
        /// </summary>
        public SharedProperty P;
        public SharedVariable V;
        public Text T;

        public PropLinks(SharedProperty Pro, Text Txt)
        {
            P = Pro;
            T = Txt;

            // The explicit cast throws InvalidCastException when P is not a SharedVariable;
            // catching it leaves V null, so Assign falls back to the property's Value.
            try
            {
                V = (SharedVariable)P;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes the current value into T: AsString for shared variables, otherwise
        /// Value.ToString(), and "..." when that throws, for example when Value is null.
        /// </summary>
        public void Assign()
        {
            if (V != null)
                T.text = V.AsString();
            else
            {
                try
                {
                    T.text = P.Value.ToString();
                }
                catch
                {
                    T.text = "...";
                }
            }
        }
    }

    /// <summary>
    /// Update properties.
    /// </summary>
    void UpdateProperties()
    {
        // Called from Update, so each registered row re-reads its value once per frame.
        foreach(PropLinks p in PropertiesToUpdate)
        {
            p.Assign();
        }
    }

    /// <summary>
    /// Depth-first, pre-order search of Parent and all its descendants for an exact name match,
    /// returning the first hit or null. Transform children are walked directly, so inactive objects
    /// are found too. Callers use the result without a null check, so each panel must contain the
    /// named children.
    /// </summary>
    public static GameObject FindAssetNamed(string Name, GameObject Parent)
    {
        if (Parent.name == Name)
            return Parent;

        for (int I = 0; I < Parent.transform.childCount; I++)
        {
            GameObject Test = FindAssetNamed(Name, Parent.transform.GetChild(I).gameObject);

            if (Test != null)
                return Test;
        }

        return null;
    }

    private void LoadPropertiesFromChildren(GameObject GO)
    {
        Identity I = GO.GetComponent<Identity>();

        if (I != null)
        {
        }
    }

    /// <summary>
    /// Dispatches on the command string: "Dashboard" opens a web page, "Close" removes this UI, and
    /// "Values", "Relationships" and "Actions" build their panel if needed and show it. "Close" and
    /// "Relationships" return early; every other string also resets the mouse mode further down.
    /// </summary>
    public void ChangeUIMode(string S)
    {
        if (Ident == null)
            return;

        if(S == "Dashboard")
        {
            ARDIServer S2 = DataCore.GetCore().GetComponent<ARDIServer>();
            Application.OpenURL("http://" + S2.Sign(S2.WebURL + "/dashboard/" + Ident.ARDIID));
        }

        if (S == "Close")
        {
            // Destroy takes effect at the end of the frame, so the deselect below still runs on
            // this call.
            GameObject.Destroy(this.gameObject);
            VEMouseUI V = (Camera.main.GetComponent(typeof(VEMouseUI))) as VEMouseUI;
            V.Deselect();
            return;
        }

        if (S == "Values")
        {
            // Closes any open relationship detail view before the values are shown.
            RelationshipDetails D = DataCore.GetCore().GetComponent<RelationshipDetails>();
            D.Close(true);

            if (!InitialisedValues)
            {
                // First stays true while the template row is still unused. The first filled row
                // writes into the template itself, and every later row is a clone.
                bool First = true;

                // Each OpenChildren component reuses the template row for a "Look Inside" entry
                // and clears First, so the rows that follow are cloned one row beneath it.
                Interaction[] Interactions = Ident.gameObject.GetComponents<OpenChildren>();
                foreach (Interaction I in Interactions)
                {
                    GameObject SP = FindAssetNamed("SinglePoint", Values);
                    SP.SetActive(true);

                    GameObject Found = FindAssetNamed("PointName", SP);
                    Text T = Found.GetComponent<Text>();
                    T.text = "Look Inside";
                    First = false;

                    URLButton URL = Found.GetComponent<URLButton>();
                    URL.URL = "#Look Inside";
                    URL.Origin = Ident.gameObject;

                    Found = FindAssetNamed("PointValue", SP);
                    T = Found.GetComponent<Text>();
                    T.text = string.Empty;

                    Debug.LogError("Focused Asset Contains A Single Point!");
                }

                // Sizer is the total content height and Done the number of rows made so far. A
                // "Look Inside" row counts as one row already used.
                float Sizer = 0;
                int Done = First ? 0 : 1;
                GameObject SinglePoint = FindAssetNamed("SinglePoint", Values);
                SharedVariable[] Points = Ident.gameObject.GetComponents<SharedVariable>();

                ARDIServer SV = DataCore.GetCore().GetComponent<ARDIServer>();
                // Offset keeps rows packed. It starts at -1 when a "Look Inside" row holds the
                // template and grows by one for each point the server does not know. Example with
                // no "Look Inside" row and point 0 unknown: Offset becomes 1, point 1 fills the
                // template, and point 2 lands at -25 * (2 - 1) = -25.
                int Offset = First ? 0 : -1;

                for (int I = 0; I < Points.Length; I++)
                {
                    GameObject NewUI = SinglePoint;

                    if (SV == null)
                        SV = DataCore.GetCore().GetComponent<ARDIServer>();

                    // Points the server cannot find by name get no row and no link.
                    ARDIServer.Prop test = SV.GetPropertyFromName(Points[I].Name);

                    if (test == null)
                    {
                        Offset++;
                        continue;
                    }

                    if (!First)
                    {
                        NewUI = GameObject.Instantiate(SinglePoint);
                        NewUI.transform.SetParent(SinglePoint.transform.parent, false);
                        NewUI.transform.Translate(new Vector3(0, 0, 0));
                        RectTransform R = NewUI.GetComponent<RectTransform>();
                        // Clones are placed relative to the template's anchored position, 25 units
                        // lower per row.
                        R.anchoredPosition += new Vector2(0, -25 * (I - Offset));
                    }
                    First = false;

                    GameObject Found = FindAssetNamed("PointName", NewUI);
                    string K = Points[I].Name;
                    // A name of the form "X - Y" is shown as "Y X", so "Pump 1 - Flow" becomes
                    // "Flow Pump 1". Names without " - " are shown unchanged.
                    int ind = K.IndexOf(" - ");
                    if (ind != -1)
                        K = K.Substring(ind + 3).Trim() + " " + K.Substring(0, ind).Trim();
                    Text T = Found.GetComponent<Text>();
                    T.text = K;

                    if (test != null)
                    {
                        URLButton URL = Found.GetComponent<URLButton>();
                        // The name label links to the live trend chart for this asset and the
                        // server's property ID.
                        URL.URL = "http://" + SV.WebURL + "/chart/trend/live/" + Ident.ARDIID + "/" + test.ID;
                    }

                    Found = FindAssetNamed("PointValue", NewUI);

                    T = Found.GetComponent<Text>();
                    T.text = Points[I].AsString();

                    // The row is registered so Update keeps its value text current; the pin button
                    // then receives the variable behind the row.
                    PropLinks PL = new PropLinks(Points[I], T);
                    PL.Assign();

                    PropertiesToUpdate.Add(PL);

                    PinButton PButton = Found.GetComponent<PinButton>();
                    PButton.Var = Points[I];

                    Done++;
                }

                // Runs only when the asset has no shared variables of its own. Rows then come from
                // the targets of its forward "Location" relationships, with a measurement-page
                // link for each target that has an Identity.
                if (Points.Length == 0)
                {
                    // Offs counts rows in this branch. It starts at 1 when a "Look Inside" row
                    // already uses the template, so the first clone goes 25 units below that row.
                    int Offs = First ? 0 : 1;
                    RelatedTo[] Rellys = Ident.gameObject.GetComponents<RelatedTo>();
                    foreach (RelatedTo R in Rellys)
                    {
                        if (R.Relationship == "Location" && R.Forwards == true)
                        {
                            Points = R.Target.gameObject.GetComponents<SharedVariable>();
                            for (int J = 0; J < Points.Length; J++)
                            {
                                GameObject NewUI = SinglePoint;

                                if (Offs != 0)
                                {
                                    NewUI = GameObject.Instantiate(SinglePoint);
                                    NewUI.transform.SetParent(SinglePoint.transform.parent, false);
                                    RectTransform R2 = NewUI.GetComponent<RectTransform>();
                                    R2.anchoredPosition += new Vector2(0, -25 * (Offs));
                                }

                                GameObject Found = FindAssetNamed("PointName", NewUI);
                                string K = Points[J].Name;
                                int ind = K.IndexOf(" - ");
                                if (ind != -1)
                                    K = K.Substring(ind + 3).Trim() + " " + K.Substring(0, ind).Trim();
                                Text T = Found.GetComponent<Text>();
                                T.text = K;

                                Found = FindAssetNamed("PointValue", NewUI);

                                T = Found.GetComponent<Text>();
                                T.text = Points[J].AsString();

                                PropLinks PL = new PropLinks(Points[J], T);
                                PL.Assign();

                                PropertiesToUpdate.Add(PL);

                                Identity ID = R.Target.GetComponent<Identity>();
                                if (ID != null)
                                {
                                    ARDIServer.Prop Data = SV.GetPropertyFromName(Points[J].Name);
                                    URLButton URL = Found.GetComponent<URLButton>();
                                    URL.URL = "http://" + SV.WebURL + "/measurement/" + ID.ARDIID + "/" + Data.ID;
                                }

                                Offs++;

                                Done++;
                            }
                        }
                    }
                    // The height here is 5 plus 29 per row made; for example, 3 rows give 5 + 87 =
                    // 92.
                    Sizer = 5 + Offs * 29;
                }
                else
                {
                    // With its own points, the height follows Points.Length, the number of shared
                    // variables on the asset.
                    Sizer = 5 + Points.Length * 29;
                }

                int Counter = Done;

                // Attach
                IVirtualProperty[] IDs = DataCore.GetCore().GetComponents<IVirtualProperty>();
                // Every IVirtualProperty component on the data core may add rows for this asset.
                // Each row is placed 25 units lower per row already made and adds 29 to the
                // height. Its value text is set once and is not registered for refresh.
                foreach (IVirtualProperty ID in IDs)
                {
                    VProp[] Found = ID.GetVProperty(Ident.gameObject, Ident.ARDIID);

                    for(int I = 0; I < Found.Length; I ++)
                    {
                        GameObject NewUI = SinglePoint;

                        if (Done != 0)
                        {
                            NewUI = GameObject.Instantiate(SinglePoint);
                            NewUI.transform.SetParent(SinglePoint.transform.parent, false);
                            RectTransform R2 = NewUI.GetComponent<RectTransform>();
                            R2.anchoredPosition += new Vector2(0, -25 * (Done));
                        }

                        GameObject Found2 = FindAssetNamed("PointName", NewUI);
                        string K = Found[I].Name;
                        Text T = Found2.GetComponent<Text>();
                        T.text = K;

                        Found2 = FindAssetNamed("PointValue", NewUI);

                        T = Found2.GetComponent<Text>();
                        T.text = Found[I].Value;

                        URLButton URL = FindAssetNamed("PointName", NewUI).GetComponent<URLButton>();
                        // Virtual values have no trend page, so the name's link button is removed.
                        GameObject.Destroy(URL);

                        First = false;
                        NewUI.SetActive(true);

                        Done++;
                        Counter++;
                        Sizer += 29;
                    }
                }

                // With no rows of any kind, the template reads "No Values Found" and the height is
                // 35. When a "Look Inside" row used the template, First is false and that row is
                // left as it is.
                if (Done == 0)
                {
                    if (First)
                    {
                        GameObject Found = FindAssetNamed("PointName", SinglePoint);
                        Text T = Found.GetComponent<Text>();
                        T.text = "No Values Found";

                        Found = FindAssetNamed("PointValue", SinglePoint);
                        T = Found.GetComponent<Text>();
                        T.text = string.Empty;
                    }
                    Sizer = 30 + 5;
                }

                InitialisedValues = true;

                // Fix the resizing...
                float Shown = Sizer;
                // The visible background is capped at 150 high, with the scrollbar switched on
                // beyond that, while the scroll region keeps the full height. For example, 6 rows
                // give 5 + 6 * 29 = 179, so the background is 150 and the content scrolls.
                if (Sizer > 150)
                {
                    Shown = 150;
                    FindAssetNamed("Scrollbar", Values).SetActive(true);
                }

                RectTransform R3 = FindAssetNamed("Background", Values).GetComponent<RectTransform>();
                R3.sizeDelta = new Vector2(200, Shown);

                R3 = FindAssetNamed("ScrollRegion", Values).GetComponent<RectTransform>();
                R3.sizeDelta = new Vector2(R3.sizeDelta.x, Sizer);
            }

            // Runs whether the panel was just built or reused from an earlier visit.
            Values.SetActive(true);
            RelList.SetActive(false);
            Actions.SetActive(false);
        }

        if (S == "Relationships")
        {
            // Switch to relation mode.
            if (!InitialisedRels)
            {
                float Sizer = 0;

                GameObject FirstBit = FindAssetNamed("SinglePoint", RelList);
                ARDIServer S2 = DataCore.GetCore().GetComponent<ARDIServer>();

                // The list holds one fixed entry, so only the template row is used and the height
                // comes to 5 + 29 = 34.
                List<string> RelationList = new List<string>();

                // Add a special 'close' relationship.
                RelationList.Add("Close Relationship Walker");

                for(int I = 0; I < RelationList.Count; I ++)
                {
                    GameObject NewUI = FirstBit;

                    if (I != 0)
                    {
                        NewUI = GameObject.Instantiate(FirstBit);
                        NewUI.transform.SetParent(FirstBit.transform.parent, false);
                        NewUI.transform.Translate(new Vector3(0, 0, 0));
                        RectTransform R = NewUI.GetComponent<RectTransform>();
                        R.anchoredPosition += new Vector2(0, -25 * I);
                    }

                    GameObject Found = FindAssetNamed("PointName", NewUI);
                    Text T = Found.GetComponent<Text>();
                    T.text = RelationList[I];
                }

                Sizer = 5 + RelationList.Count * 29;

                InitialisedRels = true;

                // Fix the resizing...
                float Shown = Sizer;
                if (Sizer > 150)
                {
                    Shown = 150;
                    FindAssetNamed("Scrollbar", RelList).SetActive(true);
                }

                RectTransform R2 = FindAssetNamed("Background", RelList).GetComponent<RectTransform>();
                R2.sizeDelta = new Vector2(200, Shown);

                R2 = FindAssetNamed("ScrollRegion", RelList).GetComponent<RectTransform>();
                R2.sizeDelta = new Vector2(R2.sizeDelta.x, Sizer);
            }

            // Runs on every switch to this mode, not only the first. The relationship detail view
            // is pointed at this asset and reloaded, and the mouse enters walker mode.
            RelationshipDetails D = DataCore.GetCore().GetComponent<RelationshipDetails>();
            D.Target = Ident.gameObject;
            D.LoadDetail();

            VEMouseUI V = (Camera.main.GetComponent(typeof(VEMouseUI))) as VEMouseUI;
            V.CurrentMode = VEMouseUI.SpecialModes.walker;


            RelList.SetActive(true);
            Values.SetActive(false);
            Actions.SetActive(false);
            return;
        }
        
        // Reached by every command except "Relationships" and "Close", which return earlier, so
        // the mouse leaves walker mode.
        if(S != "Close")
        {
            VEMouseUI V = (Camera.main.GetComponent(typeof(VEMouseUI))) as VEMouseUI;
            V.CurrentMode = VEMouseUI.SpecialModes.none;
        }

        if (S == "Actions")
        {
            RelationshipDetails D = DataCore.GetCore().GetComponent<RelationshipDetails>();
            D.Close(true);

            if (!InitialisedActions)
            {
                float Sizer = 0;

                GameObject FirstBit = FindAssetNamed("SinglePoint", Actions);
                // Interactor gathers the asset's interactions, one row each. Each row links to "#"
                // plus the interaction name, with the asset as origin.
                Interactor An = new Interactor(Ident.gameObject);
                ARDIServer S2 = DataCore.GetCore().GetComponent<ARDIServer>();

                // Counter is the number of rows so far and sets each clone's offset at 25 units
                // per row; the very first row reuses the template.
                int Counter = 0;

                for (int I = 0; I < An.IList.Count; I++)
                {
                    GameObject NewUI = FirstBit;

                    if (I != 0)
                    {
                        NewUI = GameObject.Instantiate(FirstBit);
                        NewUI.transform.SetParent(FirstBit.transform.parent, false);
                        NewUI.transform.Translate(new Vector3(0, 0, 0));
                        RectTransform R = NewUI.GetComponent<RectTransform>();
                        R.anchoredPosition += new Vector2(0, -25 * (Counter));
                    }
                    Counter++;

                    GameObject Found = FindAssetNamed("PointName", NewUI);
                    Text T = Found.GetComponent<Text>();
                    T.text = An.IList[I].Name;

                    URLButton URL = Found.GetComponent<URLButton>();
                    URL.Origin = Ident.gameObject;
                    URL.URL = "#" + An.IList[I].Name;
                }

                // Each tag on the asset adds a row whose link is a showonlytagged command for that
                // tag in fade mode.
                Tagged TG = Ident.GetComponent<Tagged>();

                if (TG != null)
                {
                    foreach (string S3 in TG.Tags)
                    {
                        GameObject NewUI = FirstBit;

                        if (Counter != 0)
                        {
                            NewUI = GameObject.Instantiate(FirstBit);
                            NewUI.transform.SetParent(FirstBit.transform.parent, false);
                            NewUI.transform.Translate(new Vector3(0, 0, 0));
                            RectTransform R = NewUI.GetComponent<RectTransform>();
                            R.anchoredPosition += new Vector2(0, -25 * (Counter));
                        }
                        Counter++;

                        GameObject Found = FindAssetNamed("PointName", NewUI);
                        Text T = Found.GetComponent<Text>();
                        T.text = "Show Only '" + S3 + "' Assets";

                        URLButton URL = Found.GetComponent<URLButton>();
                        URL.Origin = Ident.gameObject;
                        URL.URL = "%<showonlytagged tag=\"" + S3 + "\" mode=\"fade\"/>";
                    }
                }

                RelatedTo[] RelatedTo = Ident.gameObject.GetComponents<RelatedTo>();

                // Holds relationship names that already have a row, so each name gets one row
                // however many RelatedTo components share it. Each row links to a showonlyrelated
                // command in both directions.
                List<string> Done = new List<string>();

                foreach(RelatedTo RA in RelatedTo)
                {
                    if(!Done.Contains(RA.Relationship))
                    {
                    // Add a button for it...
                    Done.Add(RA.Relationship);

                        GameObject NewUI = FirstBit;

                        if (Counter != 0)
                        {
                            NewUI = GameObject.Instantiate(FirstBit);
                            NewUI.transform.SetParent(FirstBit.transform.parent, false);
                            NewUI.transform.Translate(new Vector3(0, 0, 0));
                            RectTransform R = NewUI.GetComponent<RectTransform>();
                            R.anchoredPosition += new Vector2(0, -25 * (Counter));
                        }
                        Counter++;

                        GameObject Found = FindAssetNamed("PointName", NewUI);
                        Text T = Found.GetComponent<Text>();
                        T.text = RA.Relationship + " Assets";

                        URLButton URL = Found.GetComponent<URLButton>();
                        URL.Origin = Ident.gameObject;
                        URL.URL = "%<showonlyrelated asset=\"" + Ident.ARDIID + "\" rel=\"" + RA.Relationship + "\" dir=\"both\"/>";
                    }
                }

                // With no interactions, tags or relationships, the template reads "This Asset Has
                // No Actions" and the height is 35; otherwise the height is 5 plus 29 per row.
                if (Counter == 0)
                {
                    GameObject Found = FindAssetNamed("PointName", FirstBit);
                    Text T = Found.GetComponent<Text>();
                    T.text = "This Asset Has No Actions";

                    Sizer = 30 + 5;
                }
                else
                {
                    Sizer = 5 + Counter * 29;
                }

                InitialisedActions = true;

                // Fix the resizing...
                float Shown = Sizer;
                if (Sizer > 150)
                {
                    Shown = 150;
                    FindAssetNamed("Scrollbar", Actions).SetActive(true);
                }

                RectTransform R2 = FindAssetNamed("Background", Actions).GetComponent<RectTransform>();
                R2.sizeDelta = new Vector2(200, Shown);

                R2 = FindAssetNamed("ScrollRegion", Actions).GetComponent<RectTransform>();
                R2.sizeDelta = new Vector2(R2.sizeDelta.x, Sizer);
            }

            RelList.SetActive(false);
            Values.SetActive(false);
            Actions.SetActive(true);
            return;
        }
    }

    /// <summary>
    /// Shows the values view.
    /// </summary>
    public void Clicked()
    {
        // Opens the values panel, building it on first use.
        ChangeUIMode("Values");
    }
}
