/*
 * Builds a popup list of buttons from Items, places it next to a target object, and reports the
 * chosen entry to ClickHandler before hiding. UpdateList clears old clones, copies the
 * "StyleButton" template once per item, stacks the copies downward, and sizes the panel, content
 * and scrollbar. PopupAt rebuilds the list every time it is called.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PopupListMenu : MonoBehaviour 
{
	
  public GameObject ListItem;
  public GameObject Panel;
  public GameObject Canvas;
  public enum AppearOnSide { left, right };
  
  public delegate void HandleClick (int i, string Code);
  public HandleClick ClickHandler;
  
  /// <summary>
  /// Each entry is "Label#Code": the text before the first '#' is shown and the next segment is the
  /// code. An entry without '#' has an empty code.
  /// </summary>
  public List<string> Items = new List <string>();
  
  private Vector3 OriginalPosition = Vector3.zero;
  public GameObject ScrollBar;

  
  void  Start()
  {
    OriginalPosition = transform.localPosition;
  }
  
  public static GameObject FindAssetNamed (string Name, GameObject Parent)
  {
  	if (Parent.name == Name) return Parent;
  	
  	for (int i = 0; i < Parent.transform.childCount; i++)
  	{
  	  GameObject Ret = FindAssetNamed (Name, Parent.transform.GetChild (i).gameObject);
  	  if (Ret != null)
  	    return Ret;  	
  	}
  	
  	return null;
  }
  
  /// <summary>
  /// Removes every sibling of ListItem. Unity's Destroy is deferred to the end of the frame, so the
  /// child count stays put during this loop.
  /// </summary>
  void  Clear(GameObject Base)
  {
  	Transform ListBase = ListItem.transform.parent;
  	for (int i = 0; i < ListBase.childCount; i++)
  	{
  	  GameObject TgtChild = ListBase.GetChild (i).gameObject;
  	  if (TgtChild == ListItem) continue;
  	  Destroy  (TgtChild);
  	}
  }
  
  public void  UpdateList(GameObject Base)
  
  {
    float Top  = 0;
    Clear (Base);
    
    // The template stays hidden; only its clones are activated and shown.
    GameObject Template = FindAssetNamed ("StyleButton", Base);
    
    Template.SetActive (false);
    
    if (Items.Count == 0)
     {
     	Debug.LogError ("Popup Cancelled - No Content!");
     	return;
     	
     }
    // Items itself keeps the appended cancel entry, and checking the last item stops repeated
    // rebuilds from adding it again.
    if (Items[Items.Count - 1] != "Cancel#!CANCEL!") Items.Add ("Cancel#!CANCEL!");
    
    for (int i = 0; i < Items.Count; i++)
    {
      GameObject ThisButton = Template;
      ThisButton = Instantiate (Template) as GameObject;
      ThisButton.transform.SetParent (Template.transform.parent, false);
      ThisButton.transform.Translate (new Vector3 (0, 0, 0));
      
      
      RectTransform Rect = ThisButton.GetComponent<RectTransform>();
      // Each clone sits 28 units below the previous one, so index 3 is at -84.
      Rect.anchoredPosition += new Vector2 (0, (-28 * i));
      ThisButton.SetActive (true);
      
      // If this is immediately the cancel button after the title
      // highlight it in red.
      
      string[] P = Items[i].Split ('#');
      
      Button B = ThisButton.GetComponent<Button>();
      if (P.Length > 1 && P[1] == "!CANCEL!")
      {
      ColorBlock CB = B.colors;
      CB.normalColor = new Color (200/255f, 50/255f, 50/255f);
      CB.highlightedColor = new Color (1f, 50/255f, 50/255f);
      CB.pressedColor = new Color (1f, 0, 0);
      B.colors = CB;
      }
      
      PopupMenuButton PMB = ThisButton.GetComponent<PopupMenuButton>();
      PMB.ID = i;
      PMB.Code = string.Empty;
      if (P.Length > 1) PMB.Code = P[1];
      
      GameObject NamePart = FindAssetNamed ("Name", ThisButton);
      Text Name = NamePart.GetComponent<Text>();
      Name.text = P[0];
    }
    
    // Height of the content group
    
    Top = 5 + Items.Count * 29;
    
    // Content height is 5 + 29 per item. With 4 items that is 121. With 8 it is 237; the visible
    // area is capped at 200, while the content keeps 237 and scrolls. The panel and scrollbar get
    // 35 more.
    float  HeightAdjust = Top > 200 ? 200 : Top;
    
    
    RectTransform R = Panel.GetComponent<RectTransform>();
    R.sizeDelta = new Vector2 (222, HeightAdjust + 35);
    
    R = FindAssetNamed ("Content", Base).GetComponent<RectTransform>();
   
    R.sizeDelta = new Vector2 (R.sizeDelta.x, Top);
    R = ScrollBar.GetComponent<RectTransform>();
    R.sizeDelta = new Vector2 (R.sizeDelta.x, HeightAdjust + 35);
    
    Scrollbar S = ScrollBar.GetComponent<Scrollbar>();
    S.value = 1;
    
    return;
  }
  
  /// <summary>
  /// An empty code is replaced by the whole item string. Exceptions from the handler are swallowed,
  /// so the popup still hides.
  /// </summary>
  public void  ButtonPressed(int S, string Code)
  {
  if (Code == string.Empty)
   Code = Items[S];
  
  if (ClickHandler == null)
  {
    gameObject.SetActive(false);
    return;
  }
  
  try
  {
  	ClickHandler (S, Code);
  }
  catch
  {
  	
  }
  gameObject.SetActive(false);
  }
  
  /// <summary>
  /// The panel is parented to G briefly so that (-50, 20) is measured relative to G. It is then
  /// moved back with its world position kept, and its scale is reset to 1.
  /// </summary>
  public void  PopupAt(float x, float  y,  AppearOnSide  Sid,  GameObject  G, string Title)
  {
    GameObject Base = this.gameObject;
    UpdateList (Base);
    
    Base.SetActive(true);
    
    GameObject Head = FindAssetNamed ("Heading", Base);
    var Hname = Head.GetComponent <Text>();
    Hname.text = Title;
    
    RectTransform Frame = Panel.GetComponent<RectTransform>();
    if (Sid == AppearOnSide.left) Frame.pivot = new Vector2 (0.0f, 1.0f); else Frame.pivot = new Vector2 (1.0f, 1.0f);

    var ParentTransform = Panel.transform.parent;
    Panel.transform.SetParent (G.transform, false);
    Frame.anchoredPosition = new Vector2 (-50, 20);
    Panel.transform.SetParent (ParentTransform, true);
    Panel.transform.localScale = Vector3.one;
  }
  
  /// <summary>
  /// Converts G's screen point into the local space of this object's first child and anchors the
  /// panel at (-x, 2y) of that point.
  /// </summary>
  public void  PopupAtOld(float x, float  y,  AppearOnSide  Sid,  GameObject  G, string Title)
  {
    GameObject Base = this.gameObject;
    UpdateList (Base);
    
    Base.SetActive(true);
    
    GameObject Head = FindAssetNamed ("Heading", Base);
    var Hname = Head.GetComponent <Text>();
    Hname.text = Title;
    
    RectTransform Frame = Panel.GetComponent<RectTransform>();
    if (Sid == AppearOnSide.left) Frame.pivot = new Vector2 (0.0f, 1.0f); else Frame.pivot = new Vector2 (1.0f, 1.0f);

    RectTransform SubFrame = G.GetComponent<RectTransform>();
    RectTransform MainFrame = G.transform.parent.gameObject.GetComponent<RectTransform>();
    
    Vector2 ScreenP  = RectTransformUtility.WorldToScreenPoint (null, SubFrame.transform.position);
    Vector2 OutOf;
    RectTransformUtility.ScreenPointToLocalPointInRectangle (gameObject.transform.GetChild(0).GetComponent<RectTransform>(), ScreenP, null, out OutOf);
    
    Frame.anchoredPosition = new Vector2 (-OutOf.x, OutOf.y * 2);
    
  }
  
};
