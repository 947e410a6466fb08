/*
 * Shows a text entry popup beside a given UI element and reports the typed text through
 * TextHandler. PopupAt clears and activates the popup, sets its heading and placeholder, places
 * the panel and focuses the field; Commit hands the text to TextHandler and hides the popup, while
 * Cancel only hides it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class PopupTextEntry : MonoBehaviour 
{
	public InputField EntryField = null;

	public GameObject Panel = null;
	public GameObject Canvas = null;

	public enum AppearOnSide
	{
		left = 0,
		right = 1
	};

	public delegate void HandleTextEntry(string Content);
	public HandleTextEntry TextHandler = null;

	/// <summary>
	/// Depth-first search that checks Parent itself first, then its children in order, returning
	/// the first match or null.
	/// </summary>
	public static GameObject FindAssetNamed(string Name, GameObject Parent)
	{
		if (Parent.name == Name)
			return Parent;

		for (int i = 0; i < Parent.transform.childCount; i++) 
		{
			GameObject G = FindAssetNamed(Name, Parent.transform.GetChild(i).gameObject);
			if (G != null)
				return G;
		}

		return null;
	}

	void Clear(GameObject Base)
	{
		EntryField.text = "";
	}

	public void UpdateList(GameObject Base)
	{
		Clear(Base);
	}

	public void Commit()
	{
		// TextHandler must be set before Commit, since it is called without a check.
		TextHandler(EntryField.text);
		gameObject.SetActive(false);
	}

	public void Cancel()
	{
		gameObject.SetActive(false);
	}

	public void PopupAt(float x, float y, AppearOnSide Sid, GameObject G, string Title, string Placeholder) 
	{
		GameObject Base = gameObject;

 		UpdateList(Base);
  		Base.SetActive(true);

		GameObject O = FindAssetNamed ("Heading", Base);

		Text SR = O.GetComponent<Text>(); 
		SR.text = Title;

		O = FindAssetNamed ("Placeholder", Base);

		SR = O.GetComponent<Text>(); 
		SR.text = Placeholder;

		RectTransform HG = G.GetComponent<RectTransform>();
		Vector2 screenPoint = RectTransformUtility.WorldToScreenPoint(null, HG.position);

		RectTransform RT = Panel.GetComponent<RectTransform>();

		// Left puts the pivot at the panel's top-left so it extends right of the point; right
		// pivots at the top-right so it extends left.
		if (Sid == AppearOnSide.left)
			RT.pivot = new Vector2 (0, 1);
		else
			RT.pivot = new Vector2 (1, 1);

		RectTransform ST = G.GetComponent<RectTransform>();		

		Vector2 Res = ST.localToWorldMatrix.MultiplyPoint (new Vector2 (screenPoint.x + x, screenPoint.y + y));

		Vector2 Local = Canvas.GetComponent<RectTransform>().worldToLocalMatrix.MultiplyPoint(Res);

		if (Local.x < 0)
			Local.x = 0;

		if (Local.y < 0)
			Local.y = 0;

		// The screen point plus x, y is scaled to an 800 x 600 reference, e.g. (400, 300) on a
		// 1600 x 1200 screen gives (200, 150).
		Vector2 p = new Vector2(screenPoint.x + x, screenPoint.y + y);

		p.x *= 800.0f / Screen.width;
		p.y *= 600.0f / Screen.height;

		RT.anchoredPosition = p;

		Vector3 test = RectTransformUtility.WorldToScreenPoint(null, new Vector3 (x, y, 0));

		Debug.Log ("Initial Local Position = " + (screenPoint.x + x) + " " + (screenPoint.y + y));
		Debug.Log ("World / Screen Position = " + Res + " / " + test);
		Debug.Log ("Panel Final Position = " + p);

		EventSystem.current.SetSelectedGameObject(EntryField.gameObject, null);
		EntryField.ActivateInputField();
	}
}
