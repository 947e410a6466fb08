/*
 * A yes/no popup. PopupAt activates the object, sets the "Heading" text, pivots the panel on its
 * left or right top corner, and places it at G's screen point plus (x, y). Commit and Cancel pass
 * the result to ClickHandler, which has to be set before either runs, and then hide the popup.
 * FindAssetNamed searches depth-first, including Parent itself, and returns null when nothing
 * matches.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupConfirm : MonoBehaviour 
{	
  public GameObject Panel;
  public GameObject Canvas;
  public enum AppearOnSide { left, right };
  public enum Result { yes, no };
  
  public delegate void HandleConfirmResponse (Result Res);
  public HandleConfirmResponse ClickHandler;
  
  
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
  
  void  UpdateList(GameObject Base)
  {

  }
  
  public void  Commit()
  {
  	ClickHandler (Result.yes);
  	gameObject.SetActive (false);
  }
  public void  Cancel()
  {
  	ClickHandler (Result.no);
  	gameObject.SetActive (false);
  }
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

    var G2 = G.GetComponent<RectTransform>();
    Vector2 ScreenP  = RectTransformUtility.WorldToScreenPoint (null, G2.position);

    Vector2 Pos = new Vector2 (ScreenP.x + x, ScreenP.y+ y);
    
    // Converts screen pixels to an 800×600 reference. For example, (800, 600) on a 1600×1200
    // screen becomes (400, 300).
    Pos.x *= 800f / Screen.width;
    Pos.y *= 600f / Screen.height;
    
    Frame.anchoredPosition = Pos;
  }
};
