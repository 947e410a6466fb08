using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Processes a world-matching overlay that points to various items.
/// </summary>
public class PointerOverlay : MonoBehaviour {

    public GUISkin Skin;

	List<ItemInfo> Items = new List<ItemInfo>();
    private float DescSize;
    public List<GameObject> ActiveItems = new List<GameObject>();
    string ItemDesc = string.Empty;

    public static void Register(PointerObject P)
    {
        PointerOverlay Ovl = Camera.main.gameObject.GetComponent<PointerOverlay>();
        if (Ovl == null)
            Ovl = Camera.main.gameObject.AddComponent<PointerOverlay>();
        foreach (ItemInfo I in Ovl.Items)
        {
            if (I.Obj == P.gameObject)
                return;
        }
        Ovl.Add(P);
        Ovl.RecalcList();
    }

    public int GetIDFor(GameObject G)
    {
        int ctr = 0;
        foreach (ItemInfo I in Items)
        {
            if (I.Obj == G)
                return ctr + 1;
            ctr++;
        }
        return -1;
    }

    public static void UnRegister(PointerObject P)
    {
        try
        {
            PointerOverlay Ovl = Camera.main.GetComponent<PointerOverlay>();
            if (Ovl == null)
                return;
            Ovl.Remove(P);
            Ovl.RecalcList();
        }
        catch
        {
        }
    }

	/// <summary>
	/// Drops the list only; the PointerObject components on the objects remain.
	/// </summary>
	public void Clear() { // Remove all items
		Items.Clear ();
	}

	public void Add(PointerObject P) { // Add a new item to check
		ItemInfo I = new ItemInfo ();
		I.Obj = P.gameObject;
		I.Active = false;
		I.Pointer = P;
		Items.Add (I);
	}

	public void Remove(PointerObject P) { // Remove the specified item from checking
		for (int o=0; o<Items.Count; o++ ){
			if (P.gameObject == Items [o].Obj) {
				Items.RemoveAt (o);
				return;
			}
		}
	}
	
	void OnGUI() {
		bool Recalc = false;

        UIScaling.Scale(0, 0);
        GUI.skin = Skin;

		// Check if any items need recalcing
		for (int o=0; o<Items.Count; o++ ){
			// Figure out if any objects have gone offscreen / onscreen
			Vector3 FGXY = Camera.main.WorldToScreenPoint(Items[o].Obj.transform.position+Items[o].Pointer.Offset);
			// A negative z means the point is behind the camera, so Active is left unchanged.
			if (FGXY.z < 0) {
				// No idea where this thing is now
			} else {
				// Check mesh visibility
				Renderer OR = Items[o].Obj.GetComponent<Renderer>();
				if (OR != null)
				{
				// Items without a Renderer never change Active and are drawn faded.
				if (FGXY.z > 0 && OR.isVisible)
				{
					if (!Items[o].Active)
					{
						Recalc=true;
						Items[o].Active=true;
					}
				} else if (Items[o].Active) {
						Recalc=true;
						Items[o].Active=false;
					}
				}
			}
		}
		if (Recalc)
			RecalcList ();
		// Now draw everything up.

        float Wid = 150;
        float Height = 25;
        GUIStyle Heading = GUI.skin.GetStyle("Heading");

        float LocalCtr = Height;
        int NumCtr = 0;
		foreach (ItemInfo I in Items) {
            NumCtr++;
            I.Location = 0;
            if (!I.Active)
                GUI.color = new Color(1, 1, 1, 0.5f);
            GUI.Label(new Rect(0, LocalCtr+I.Location, Wid, 40), string.Empty);
            GUI.color = new Color(1, 1, 1, 1f);
            float Pos = LocalCtr;

			GUI.color = I.Pointer.Colour;
                
			Vector3 _p = Camera.main.WorldToScreenPoint(I.Obj.transform.position + I.Pointer.Offset);
			// GUI y grows downward while screen y grows upward, hence the flip.
			_p.y = Screen.height - _p.y;
			_p-=new Vector3(10,10,0);

			// Draw a point at the object's location
            Matrix4x4 PObj = GUI.matrix;
			UIScaling.Scale(_p.x, _p.y);
			// Labels are numbered by list order, so removing an item renumbers everything after
			// it.
			if (_p.z >= 0)
				GUI.Label(new Rect(_p.x-17,_p.y-17,20,20), NumCtr.ToString(), GUI.skin.GetStyle("NumberPoint"));
            GUI.matrix = PObj;
                
			GUI.color = new Color (1, 1, 1, 1);
            LocalCtr+=10;
		}
    }

    /// <summary>
    /// Recalculate the vertical listing of entries, bearing in mind some items don't appear on the list.
    /// </summary>
    private void RecalcList()
    {
        // Places entries 40 units apart in list order; for example, the third entry gets 80.
        int CurrentLoc = 0;
        for (int i = 0; i < Items.Count; i++)
        {
            Items[i].Location = CurrentLoc;
            CurrentLoc += 40;
        }
    }

    public void SetDescription(string D)
    {
        ItemDesc = D;
        GUIStyle debstyle = Skin.GetStyle("Desc");
        // Height of the description text wrapped to a width of 190.
        DescSize = debstyle.CalcHeight(new GUIContent(ItemDesc), 190);
    }


    class ItemInfo {
		public PointerObject Pointer;
		public GameObject Obj;
        public float Location;
		public bool Active;
	}
}
