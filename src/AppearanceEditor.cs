/*
 * Drives a cascading appearance picker for one asset. On start it asks the server for the asset's
 * current choices and fills five dropdowns. Each later pick narrows the next list with a new
 * request. The category, type, style and model lists begin with a placeholder entry, so a real
 * entry's index is one past its list position; the skin list has none. ModelLookup and SkinLookup
 * map those indices to server IDs. Choosing a model downloads its mesh text into G, and skin and
 * colour are then painted onto G's renderers. The Default fields hold the current model, skin and
 * colour strings, which SaveMyChanges sends back before returning to scene 0.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Xml;
using UnityEngine.UI;

public class AppearanceEditor : MonoBehaviour 
{
	/// <summary>
	/// These are fallback values. Start overwrites AssetID from the shared scene core, and
	/// LoadCatList or later picks overwrite the three Default strings.
	/// </summary>
	public int AssetID = 7;
	public string DefaultModel = "5";
	public string DefaultSkin = "20";
	public string DefaultColour = "#2222EE";

	public Material AssetMaterial;
	public Transform Base;
	public GameObject Placeholder;

	private string ServerName;
	/// <summary>
	/// These hold the names the server marked selected. The Get*List coroutines skip their request
	/// while the dropdown still shows that name.
	/// </summary>
	private string PickedCategory = string.Empty, PickedType = string.Empty, PickedStyle = string.Empty, PickedModel = string.Empty;
	private string Auth = string.Empty;

	public Dropdown CategoryDrop, TypeDrop, StyleDrop, ModelDrop, SkinDrop;
	/// <summary>
	/// This is the loaded model instance. It is destroyed and replaced on each load, and stays null
	/// until the first mesh arrives.
	/// </summary>
	private GameObject G;
	public GameObject Container;

	/// <summary>
	/// A value of -1 means no camera turn is running. Update treats any other value as the time the
	/// turn ends.
	/// </summary>
	private float CameraFocusTime = -1.0f;
	private Quaternion FromRot, ToRot;

	public GameObject ColourButton, ColourEditor;

	/// <summary>
	/// Each key is a dropdown index and each value is the numeric ID from that entry's value
	/// attribute. Model keys start at 1 because of the placeholder, while skin keys start at 0.
	/// </summary>
	private Dictionary<int,int> ModelLookup = new Dictionary<int, int>();
	private Dictionary<int,int> SkinLookup = new Dictionary<int, int>();

	// -- Methods -- //

	public void Start()
	{
		// Server, asset and auth key come from the cross-scene core, and the asset number is
		// written back to it.
		InterScene Core = InterScene.Core;
		ServerName = Core.ServerURL;
		AssetID = Core.FocusAsset;
		Core.AssetNumber  = AssetID;
		Auth = Core.AuthKey;

		// An empty server URL falls back to a fixed local host path.
		if (ServerName == string.Empty)
		{
			SetServerName("localhost/s/exper");
		}

		StartCoroutine(GetCategoryList());
	}

	public void SetServerName(string S)
	{
		ServerName = S;
	}

	IEnumerator GetCategoryList()
	{
		// The asset-only query returns the saved selection for this asset, and LoadCatList handles
		// the reply.
		WWW www = new WWW("http://" + ServerName + "/api/getmodels?asset=" + AssetID);
		yield return www;

		LoadCatList(www.text);
	}

	/// <summary>
	/// Three reply shapes are handled. With no categories element, the option list is shown with
	/// any selected option preselected. With a categories element that has a selected child, all
	/// five dropdowns and the existing values are restored. With categories but no selected child,
	/// option elements are listed with the placeholder chosen.
	/// </summary>
	void LoadCatList(string S)
	{
		XmlDocument Doc = new XmlDocument();
		Doc.LoadXml(S);

		bool FOUND = false;

		XmlNodeList NList = Doc.GetElementsByTagName("categories");

		if (NList.Count == 0)
		{
			// Load Categories
			NList = Doc.GetElementsByTagName("option");

			CategoryDrop.ClearOptions ();
			int total = 0;
			List<string> Items = new List<string>();
			int count = 0;
			Items.Add ("[SELECT]");
			foreach(XmlNode N in NList)
			{
				count++;
				XmlNode SValue = N.Attributes.GetNamedItem("selected");
				if (SValue != null)
				{
					// total ends as the index of the last selected option. Because the placeholder
					// sits at 0, a selected third option sets the dropdown to 3.
					total = count;
					PickedCategory = N.InnerText;
				}

				Items.Add (N.InnerText);
			}
			CategoryDrop.AddOptions(Items);
			CategoryDrop.value = total;
			return;
		} // New Format

		// Only the presence of a selected attribute on a category child decides the branch; its
		// value is never read.
		foreach(XmlNode N in NList[0].ChildNodes)
		{
			XmlNode SValue = N.Attributes.GetNamedItem("selected");
			if (SValue != null)
			{
				FOUND = true;
			}
		}

		if (FOUND) 
		{
			// Have it!

			CategoryDrop.ClearOptions ();
			int total = 0;
			List<string> Items = new List<string>();
			int count = 0;
			Items.Add ("[SELECT]");
			NList = Doc.GetElementsByTagName("categories");
			foreach(XmlNode N in NList[0].ChildNodes)
			{
				count++;
				XmlNode SValue = N.Attributes.GetNamedItem("selected");
				if (SValue != null)
				{
					total = count;
					PickedCategory = N.InnerText;
				}

				Items.Add(N.InnerText);
			}
			CategoryDrop.AddOptions(Items);
			CategoryDrop.value = total;

			// Now the existing ones
			NList = Doc.GetElementsByTagName("existing");
			// The model request started here yields, so the skin and colour stored below are
			// already set when LoadObject applies them.
			foreach(XmlNode N in NList[0].ChildNodes)
			{
				if (N.Name == "model") 
				{
					ChangeModel(N.InnerText);
					DefaultModel = N.InnerText;
				}

				if (N.Name == "skin")
				{
					DefaultSkin = N.InnerText;
				}

				if (N.Name == "colour")
				{
					DefaultColour = N.InnerText;
					// The text is uppercased because HexToInt only recognises uppercase letters;
					// HexToRGB strips a leading '#'.
					ColourButton.GetComponent<Image>().color = HexToRGB(DefaultColour.ToUpper());
					ColourEditor.GetComponent<ColorPicker>().CurrentColor = HexToRGB(DefaultColour.ToUpper());
				}
			}

			// -- Move On -- //

			TypeDrop.ClearOptions ();
			total = 0;
			Items = new List<string>();
			count = 0;
			Items.Add ("[SELECT]");
			NList = Doc.GetElementsByTagName("types");
			foreach(XmlNode N in NList[0].ChildNodes)
			{
				count++;
				XmlNode SValue = N.Attributes.GetNamedItem("selected");
				if (SValue != null)
				{
					total = count;
					PickedType = N.InnerText;
				}

				Items.Add(N.InnerText);
			}
			TypeDrop.AddOptions(Items);
			TypeDrop.value = total;
			TypeDrop.interactable = true;

			// -- Move On -- //

			StyleDrop.ClearOptions ();
			total = 0;
			Items = new List<string>();
			count = 0;
			Items.Add ("[SELECT]");
			NList = Doc.GetElementsByTagName("styles");
			foreach(XmlNode N in NList[0].ChildNodes)
			{
				count++;
				XmlNode SValue = N.Attributes.GetNamedItem("selected");
				if (SValue != null)
				{
					total = count;
					PickedStyle = N.InnerText;
				}

				Items.Add(N.InnerText);
			}
			StyleDrop.AddOptions(Items);
			StyleDrop.value = total;
			StyleDrop.interactable = true;

			// -- Move On -- //

			ModelDrop.ClearOptions ();
			total = 0;
			Items = new List<string>();
			count = 0;
			Items.Add ("[SELECT]");
			NList = Doc.GetElementsByTagName("versions");
			foreach(XmlNode N in NList[0].ChildNodes)
			{
				count++;
				XmlNode SValue = N.Attributes.GetNamedItem("selected");
				if (SValue != null)
				{
					total = count;
					PickedModel = N.InnerText;
				}

				Items.Add(N.InnerText);
				// Keys line up with ModelDrop indices because both start counting after the
				// placeholder.
				ModelLookup.Add(count, int.Parse(N.Attributes["value"].Value));
			}
			ModelDrop.AddOptions(Items);
			ModelDrop.value = total;
			ModelDrop.interactable = true;

			// -- Move On -- //
			SkinDrop.ClearOptions ();
			total = 0;
			Items = new List<string>();
			// Skins get no placeholder, so counting starts at -1 and the first skin lands at index
			// 0, matching SkinDrop.
			count = -1;
			NList = Doc.GetElementsByTagName("skins");
			foreach(XmlNode N in NList[0].ChildNodes)
			{
				count++;
				XmlNode SValue = N.Attributes.GetNamedItem("selected");
				if (SValue != null)
				{
					total = count;
				}

				Items.Add(N.InnerText);
				SkinLookup.Add(count, int.Parse(N.Attributes["value"].Value));
			}
			SkinDrop.AddOptions(Items);
			SkinDrop.value = total;
			SkinDrop.interactable = true;
		} else {
			CategoryDrop.ClearOptions();
			List<string> Items = new List<string>();
			int count = 0;
			Items.Add ("[SELECT]");
			NList = Doc.GetElementsByTagName("option");
			foreach(XmlNode N in NList)
			{
				Items.Add(N.InnerText);
				count++;
			}
			CategoryDrop.AddOptions(Items);
			CategoryDrop.value = 0;
		}
	}

	public void Close()
	{
		// Loading scene 0 replaces the current scene and discards this editor's state.
		Application.LoadLevel(0);
	}

	public void CategoryChosen()
	{
		int id = CategoryDrop.value;
		string Name = CategoryDrop.options[id].text;
		// A name starting with '[' is the [SELECT] or [WAITING] placeholder, and choosing it
		// disables every dropdown below.
		if (Name[0] == '[')
		{
			TypeDrop.interactable = false;
			StyleDrop.interactable = false;
			ModelDrop.interactable = false;
			SkinDrop.interactable = false;
		} else {
			// While the request runs, the lower lists are reset to a single [WAITING] entry.
			// TypeDrop keeps its options until LoadTypeList refills it.
			StartCoroutine(GetTypeList());
			List<string> Items = new List<string>();
			Items.Add ("[WAITING]");

			ModelDrop.ClearOptions();
			ModelDrop.AddOptions(Items);
			StyleDrop.interactable = false;
			StyleDrop.ClearOptions();
			StyleDrop.AddOptions(Items);
			ModelDrop.interactable = false;
			SkinDrop.interactable = false;
			SkinDrop.ClearOptions();
			SkinDrop.AddOptions(Items);
		}
	}

	IEnumerator GetTypeList()
	{
		int id = CategoryDrop.value;
		string Name = CategoryDrop.options[id].text;
		// Picking the category the server preselected sends no request.
		if (Name != PickedCategory)
		{
			// Only spaces are escaped, as %20, before the name is sent as the cat parameter.
			WWW www = new WWW("http://" + ServerName + "/api/getmodels?cat=" + Name.Replace(" ", "%20"));
			yield return www;

			LoadTypeList(www.text);
		}
	}

	void LoadTypeList(string S)
	{
		XmlDocument Doc = new XmlDocument();
		Doc.LoadXml(S);

		TypeDrop.ClearOptions ();
		List<string> Items = new List<string>();
		int count = 0;
		Items.Add ("[SELECT]");
		XmlNodeList NList = Doc.GetElementsByTagName("option");
		foreach(XmlNode N in NList)
		{
			Items.Add(N.InnerText);
			count++;
		}
		// The list is rebuilt with [SELECT] at index 0 and the value reset to it, so a type must
		// be picked before styles load.
		TypeDrop.interactable = true;
		TypeDrop.AddOptions(Items);
		TypeDrop.value = 0;
	}

	public void TypeChosen()
	{
		int id = TypeDrop.value;
		string Name = TypeDrop.options[id].text;
		if (Name[0] == '[')
		{
			StyleDrop.interactable = false;
			ModelDrop.interactable = false;
			SkinDrop.interactable = false;
		} else {
			StartCoroutine(GetStyleList());
			List<string> Items = new List<string>();
			Items.Add ("[WAITING]");

			ModelDrop.ClearOptions();
			ModelDrop.AddOptions(Items);
			ModelDrop.interactable = false;
			SkinDrop.ClearOptions();
			SkinDrop.AddOptions(Items);
			SkinDrop.interactable = false;
		}
	}

	IEnumerator GetStyleList()
	{
		int id = CategoryDrop.value;
		string CName = CategoryDrop.options[id].text;
		id = TypeDrop.value;
		string TName = TypeDrop.options[id].text;
		// Re-picking the server's preselected type sends no request.
		if (TName != PickedType)
		{
			Debug.Log ("http://" + ServerName + "/api/getmodels?cat=" + CName.Replace(" ", "%20") + "&type=" + TName.Replace(" ", "%20"));
			WWW www = new WWW("http://" + ServerName + "/api/getmodels?cat=" + CName.Replace(" ", "%20") + "&type=" + TName.Replace(" ", "%20"));
			yield return www;
			Debug.Log (www.text);
			LoadStyleList(www.text);
		}
	}

	void LoadStyleList(string S)
	{
		XmlDocument Doc = new XmlDocument();
		Doc.LoadXml(S);

		StyleDrop.ClearOptions ();
		List<string> Items = new List<string>();
		int count = 0;
		Items.Add ("[SELECT]");
		XmlNodeList NList = Doc.GetElementsByTagName("option");
		foreach(XmlNode N in NList)
		{
			Items.Add(N.InnerText);
			count++;
		}
		StyleDrop.interactable = true;
		StyleDrop.AddOptions(Items);
		StyleDrop.value = 0;
	}

	public void StyleChosen()
	{
		int id = StyleDrop.value;
		string Name = StyleDrop.options[id].text;
		if (Name[0] == '[')
		{
			ModelDrop.interactable = false;
			SkinDrop.interactable = false;
		} else {
			// ModelDrop is not reset here; LoadModelList replaces its options when the reply
			// arrives.
			StartCoroutine(GetModelList());
			SkinDrop.interactable = false;
		}
	}

	IEnumerator GetModelList()
	{
		int id = CategoryDrop.value;
		string CName = CategoryDrop.options[id].text;
		id = TypeDrop.value;
		string TName = TypeDrop.options[id].text;
		id = StyleDrop.value;
		string SName = StyleDrop.options[id].text;
		if (SName != PickedStyle)
		{
			Debug.Log ("http://" + ServerName + "/api/getmodels?cat=" + CName.Replace(" ", "%20") + "&type=" + TName.Replace(" ", "%20") + "&style=" + SName.Replace(" ", "%20"));
			WWW www = new WWW("http://" + ServerName + "/api/getmodels?cat=" + CName.Replace(" ", "%20") + "&type=" + TName.Replace(" ", "%20") + "&style=" + SName.Replace(" ", "%20"));
			yield return www;
			Debug.Log (www.text);
			LoadModelList(www.text);
		}
	}

	void LoadModelList(string S)
	{
		XmlDocument Doc = new XmlDocument();
		Doc.LoadXml(S);

		ModelDrop.ClearOptions ();
		ModelLookup = new Dictionary<int, int> ();
		ModelLookup.Clear ();
		List<string> Items = new List<string>();
		int count = 0;
		Items.Add ("[SELECT]");
		XmlNodeList NList = Doc.GetElementsByTagName("option");
		foreach(XmlNode N in NList)
		{
			count++;
			Items.Add(N.InnerText);
			// Each option's value attribute becomes the model ID for its dropdown index, which
			// ModelChosen and GetSkinList read.
			ModelLookup.Add (count, int.Parse (N.Attributes["value"].Value));
		}
		ModelDrop.interactable = true;
		ModelDrop.AddOptions(Items);
		ModelDrop.value = 0;
	}

	public void ModelChosen()
	{
		int id = ModelDrop.value;
		string Name = ModelDrop.options[id].text;
		if (Name[0] == '[')
		{
			SkinDrop.interactable = false;
		} else {
			// The model ID, not the display name, is kept for saving. For example, index 2 with
			// lookup value 41 stores "41".
			DefaultModel = ModelLookup[ModelDrop.value].ToString();
			if (Name != PickedModel)
			{
				// The skin list and the mesh are fetched side by side, and either may finish
				// first.
				StartCoroutine(GetSkinList());
				StartCoroutine(RequestObjectModel(ModelLookup[ModelDrop.value]));
			}
		}
	}

	public void SaveChanges()
	{
		StartCoroutine (SaveMyChanges ());
	}

	IEnumerator SaveMyChanges()
	{
		// The save reuses the getmodels endpoint with value set to model|skin|colour, and '#'
		// becomes %23 so the colour survives the query string. The defaults give
		// value=5|20|%232222EE.
		WWW www = new WWW("http://" + ServerName + "/api/getmodels?asset=" + AssetID + "&value=" + DefaultModel + "|" + DefaultSkin + "|" + DefaultColour.Replace("#", "%23"));
		yield return www;
		Debug.Log ("Saved: " + www.text);

		// Close runs once the reply arrives, whatever it contains.
		Close ();
	}

	IEnumerator GetSkinList()
	{
		int id = CategoryDrop.value;
		string CName = CategoryDrop.options[id].text;
		id = TypeDrop.value;
		string TName = TypeDrop.options[id].text;
		id = StyleDrop.value;
		string SName = StyleDrop.options[id].text;
		id = ModelDrop.value;
		// The model parameter is the numeric model ID from ModelLookup, not the dropdown text.
		string MName = ModelLookup[id].ToString();
		if (ModelDrop.options[id].text != PickedModel)
		{
			Debug.Log ("http://" + ServerName + "/api/getmodels?cat=" + CName.Replace(" ", "%20") + "&type=" + TName.Replace(" ", "%20") + "&style=" + SName.Replace(" ", "%20") + "&model=" + MName.Replace(" ", "%20"));
			WWW www = new WWW("http://" + ServerName + "/api/getmodels?cat=" + CName.Replace(" ", "%20") + "&type=" + TName.Replace(" ", "%20") + "&style=" + SName.Replace(" ", "%20") + "&model=" + MName.Replace(" ", "%20"));
			yield return www;
			Debug.Log (www.text);
			LoadSkinList(www.text);
		}
	}

	void LoadSkinList(string S)
	{
		XmlDocument Doc = new XmlDocument();
		Doc.LoadXml(S);

		SkinDrop.ClearOptions ();
		SkinLookup.Clear ();
		List<string> Items = new List<string>();
		int count = -1;
		XmlNodeList NList = Doc.GetElementsByTagName("option");
		foreach(XmlNode N in NList)
		{
			count++;
			Items.Add(N.InnerText);
			SkinLookup.Add (count, int.Parse (N.Attributes["value"].Value));
		}
		SkinDrop.interactable = true;
		SkinDrop.AddOptions(Items);
		// The first skin becomes the current value, using the same zero-based indices as the
		// restore path in LoadCatList.
		SkinDrop.value = 0;
	}

	public void SkinChosen()
	{
		// The SkinDrop index maps straight to a skin ID because the skin list has no placeholder.
		int ID = SkinLookup[SkinDrop.value];
		StartCoroutine(RequestSkinDiffuse(ID));
		StartCoroutine(RequestSkinSurface(ID));
		DefaultSkin = ID.ToString ();
	}

	IEnumerator RequestObjectModel(int ID)
	{
		Debug.Log ("Loading Object : http://" + ServerName + "/api/getobjmodel?id=" + ID.ToString());
		WWW www = new WWW("http://" + ServerName + "/api/getobjmodel?id=" + ID.ToString());
		yield return www;
		Debug.Log ("Returned!");
		// A failed or empty reply leaves G as it is.
		if (string.IsNullOrEmpty(www.error) && !string.IsNullOrEmpty(www.text))
			LoadObject(www.text);
	}

	IEnumerator RequestSkinDiffuse(int ID)
	{
		Debug.Log ("Loading Object Texture: http://" + ServerName + "/media/models/skins/diffuse/" + ID.ToString() + ".png");
		WWW www = new WWW("http://" + ServerName + "/media/models/skins/diffuse/" + ID.ToString() + ".png");
		yield return www;

		// A texture that arrives while no model is loaded is dropped.
		if (string.IsNullOrEmpty(www.error) && G != null) 
		{
			MeshRenderer[] Rens = G.GetComponentsInChildren<MeshRenderer>();
			foreach(MeshRenderer R in Rens) 
			{
				// The diffuse map goes into _MainTex; RequestSkinSurface puts its map into
				// _Surfacing on the same materials.
				R.material.SetTexture("_MainTex", www.texture);
			}
		}
	}

	IEnumerator RequestSkinSurface(int ID)
	{
		Debug.Log ("Loading Object Texture: http://" + ServerName + "/media/models/skins/surface/" + ID.ToString() + ".png");
		WWW www = new WWW("http://" + ServerName + "/media/models/skins/surface/" + ID.ToString() + ".png");
		yield return www;
		
		if (string.IsNullOrEmpty(www.error) && G != null) 
		{
			MeshRenderer[] Rens = G.GetComponentsInChildren<MeshRenderer>();
			foreach(MeshRenderer R in Rens) 
			{
				R.material.SetTexture("_Surfacing", www.texture);
			}
		} 
	}

	void LoadObject(string S)
	{
		if (G != null) 
		{
			Destroy (G);
		}

		Debug.Log ("Loading Object from OBJ Model File...");
		Debug.Log (S);
		// A reply starting with ';' goes to FBXCreator, and anything else is parsed as OBJ text.
		if (S[0] == ';')
		{
			G = FBXCreator.CreateFromText (S, false);
		} else {
			G = OBJCreator.CreateFromText (S, "AssetInfo", false);
		}
		MeshRenderer[] Rens = G.GetComponentsInChildren<MeshRenderer>();
		foreach(MeshRenderer R in Rens) 
		{
			// Every renderer gets AssetMaterial. Reading R.material afterwards gives each renderer
			// its own instance, so later SetColor and SetTexture calls leave the shared asset
			// alone.
			R.material = AssetMaterial;
		}
		G.transform.parent = Base.transform;
		G.transform.localPosition = Vector3.zero;

		float Scale = 1.0f;
		float Max = G.GetComponent<Renderer>().bounds.size.x;
		if (G.GetComponent<Renderer>().bounds.size.y > Max) { Max = G.GetComponent<Renderer>().bounds.size.y; }
		if (G.GetComponent<Renderer>().bounds.size.z > Max) { Max = G.GetComponent<Renderer>().bounds.size.z; }

		// Passing false keeps the zero local position relative to Container. Rotation and scale
		// are then reset so the bounds below are measured at unit scale.
		G.transform.SetParent(Container.transform, false);
		G.transform.localRotation = Quaternion.identity;
		G.transform.localScale = Vector3.one;

		foreach(MeshRenderer R in Rens) 
		{
			// Green is only a starting paint; ChangeColour below replaces it with DefaultColour.
			R.material.SetColor ("_Paint", new Color(0f,1f,0f,1f));
		}

		// Skin and colour are reapplied because G's materials were just replaced.
		ChangeSkin (DefaultSkin);
		ChangeColour (DefaultColour);

		// The bounds start from the first renderer rather than a default Bounds, which would
		// otherwise pull the origin into the box.
		Bounds bounds = new Bounds();
		bool first = true;
		foreach(MeshRenderer renderer in Rens)
		{
			
			if (first)
			{
				bounds = new Bounds(renderer.bounds.center, renderer.bounds.extents*2.0f);
				first = false;
			}
			else
			{
				bounds.Encapsulate(renderer.bounds);
			}
		}

		// Total is the largest size of the combined bounds. A 2 x 4 x 1 model gives 4, so
		// Magnitude = 8 / 4 = 2 and its longest side becomes 8 units.
		float Total = Mathf.Max(Mathf.Max (bounds.extents.x, bounds.extents.y), bounds.extents.z) * 2.0f;

		float TargetMagnitude = 8.0f;

		float Magnitude = TargetMagnitude / Total;

		// Move To Centre: the offset is scaled with the model, so its centre lands on the container.
		G.transform.localPosition = (G.transform.position - bounds.center) * Magnitude;
		
		// Scale To Fit
		Debug.Log ("Total Magnitude: " + Magnitude + " @ " + bounds.center + ", " + bounds.extents + ", " + Total);
		G.transform.localScale = new Vector3(Magnitude, Magnitude, Magnitude);

		CameraFocus ();
	}

	public void ToggleColourEditor()
	{
		if (ColourEditor.activeSelf == false) 
		{
			ColourEditor.SetActive(true);
		} else {
			ColourEditor.SetActive(false);
		}
	}

	/// <summary>
	/// The picker's colour is copied to the button swatch and to the model, and ChangeColour also
	/// records it in hex as DefaultColour.
	/// </summary>
	public void ColourUpdated()
	{
		Image Img = ColourButton.GetComponent<Image>();
		ColorPicker Editor = ColourEditor.GetComponent<ColorPicker>();
		Img.color = Editor.CurrentColor;
		ChangeColour(Editor.CurrentColor);
	}

	void CameraFocus()
	{
	}

	public void ChangeModel(string ID)
	{
		// Clearing G first means texture requests that finish before the new mesh arrives are
		// dropped.
		if (G != null) { Destroy(G); G = null; }
		
		// The value "-1" means no model: the placeholder object is shown and no request is made.
		if (ID == "-1") 
		{
			Placeholder.SetActive(true);
			return;
		} else {
			object[] parms = new object[1];
			parms[0] = ID;
			StartCoroutine(RequestObjectModel(int.Parse (ID)));
		}
	}
	
	public void ChangeSkin(string S)
	{
		Debug.Log ("Loading Skin!");
		object[] parms = new object[1];
		parms[0] = S;
		StartCoroutine(RequestSkinDiffuse(int.Parse(S)));
		StartCoroutine(RequestSkinSurface(int.Parse(S)));
		
		DefaultSkin = S;
	}

	/// <summary>
	/// The colour is accepted with or without '#' and stored as given for the save request. This
	/// overload expects G to exist, unlike the Color overload, which returns early when no model is
	/// loaded.
	/// </summary>
	public void ChangeColour(string S)
	{
		string inSkin = S;
		if (S[0] == '#') { inSkin = S.Substring(1); }
		Color New = HexToRGB (inSkin.ToUpper ());

		MeshRenderer[] Rens = G.GetComponentsInChildren<MeshRenderer>();
		foreach(MeshRenderer R in Rens) 
		{
			R.material.SetColor ("_Paint", New);
		}

		DefaultColour = S;
	}

	void ChangeColour(Color C)
	{
		if (G == null) { return; }

		MeshRenderer[] Rens = G.GetComponentsInChildren<MeshRenderer>();
		foreach(MeshRenderer R in Rens) 
		{
			R.material.SetColor ("_Paint", C);
		}

		// RGBToHex adds the '#', so the stored colour has the same form as the server's default.
		DefaultColour = RGBToHex (C);
	}

	// -- Saving -- //

	public string GetConnections()
	{
		return string.Empty;
	}

	// --- Helper Code ---- //

	string GetHex(int val)
	{
		char[] ValTable = new char[16];
		ValTable[0] = '0';
		ValTable[1] = '1';
		ValTable[2] = '2';
		ValTable[3] = '3';
		ValTable[4] = '4';
		ValTable[5] = '5';
		ValTable[6] = '6';
		ValTable[7] = '7';
		ValTable[8] = '8';
		ValTable[9] = '9';
		ValTable[10] = 'A';
		ValTable[11] = 'B';
		ValTable[12] = 'C';
		ValTable[13] = 'D';
		ValTable[14] = 'E';
		ValTable[15] = 'F';
		
		return string.Empty + ValTable[val];
	}

	/// <summary>
	/// Maps one uppercase hex digit to its value. Lowercase letters and any other character give 0,
	/// which is why callers uppercase first.
	/// </summary>
	int HexToInt(char hex)
	{
		switch (hex)
		{
		case '0': { return 0; }
		case '1': { return 1; }
		case '2': { return 2; }
		case '3': { return 3; }
		case '4': { return 4; }
		case '5': { return 5; }
		case '6': { return 6; }
		case '7': { return 7; }
		case '8': { return 8; }
		case '9': { return 9; }
		case 'A': { return 10; }
		case 'B': { return 11; }
		case 'C': { return 12; }
		case 'D': { return 13; }
		case 'E': { return 14; }
		case 'F': { return 15; }
		default: { return 0; }
		}
	}

	/// <summary>
	/// Reads six hex digits as RR GG BB after an optional '#', always with alpha 1. For example,
	/// "#2222EE" gives R = 2*16+2 = 34, so 34/255 ≈ 0.133, and B = 14*16+14 = 238, so ≈ 0.933.
	/// </summary>
	Color HexToRGB(string color)
	{
		if (color [0] == '#') 
		{
			color = color.Substring(1);
		}

		float R = (float)((HexToInt (color [1]) + (HexToInt (color [0])) * 16) / 255.0f);
		float G = (float)((HexToInt (color [3]) + (HexToInt (color [2])) * 16) / 255.0f);
		float B = (float)((HexToInt (color [5]) + (HexToInt (color [4])) * 16) / 255.0f);

		return new Color() { r = R, g = G, b = B, a = 1.0f };
	}

	string RGBToHex(Color c)
	{
		// Each channel is scaled to 0-255 and truncated by the byte cast, so 0.5 becomes 127.5,
		// then 127, then "7F". Alpha is dropped.
		string Val = ((byte)(c.r * 255.0f)).ToString ("X2") + ((byte)(c.g * 255.0f)).ToString ("X2") + ((byte)(c.b * 255.0f)).ToString ("X2");
		
		return "#"+Val;
	}

	void Update()
	{
		// Value = 1 - (CameraFocusTime - now). With the end time 0.5 s ahead, Value is 0.5 and the
		// camera sits halfway. More than a second ahead makes Value negative, which snaps to ToRot
		// and ends the turn. After the end time SmoothStep clamps at 1 and holds ToRot.
		if (CameraFocusTime != -1.0f) 
		{
			float Value = 1.0f - (CameraFocusTime - Time.time);
			if (Value < 0)
			{
				Camera.main.transform.localRotation = ToRot;
				CameraFocusTime = -1.0f;
			} else {
				Camera.main.transform.localRotation = Quaternion.Slerp(FromRot, ToRot, Mathf.SmoothStep(0.0f, 1.0f, Value));
			}
		}
	}
}
