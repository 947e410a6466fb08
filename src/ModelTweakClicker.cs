/*
 * Start fills in the server, asset and key from InterScene only when no server was set in the
 * inspector. It then runs the same Load coroutine that LoadNewAsset starts. Load clears the old
 * model and marker, then makes up to three requests in turn: the asset's model list, the model
 * text, and an optional skin texture. G is assigned as soon as the mesh is built, and Update
 * ignores clicks until then. Load also gives each renderer a MeshCollider, which is what the
 * raycast in Update hits.
 */
using UnityEngine;
using System.Collections;
using System.Xml;

/// <summary>
/// The model tweak scene's viewer. LoadNewAsset shows asset BaseID with its current model, skin
/// and colour (from /api/getmodels?asset=), scaled to 10 units and centred on Base. A click on the
/// model marks the spot and reports it, in the model's own frame, to the host page
/// ("PointClicked"). Opened from the editor, it takes the asset and server from InterScene.
/// </summary>
public class ModelTweakClicker : MonoBehaviour
{
	public string ServerName = string.Empty;
	public int BaseID;
	public string AuthCode = string.Empty;
	public Material AssetMaterial;
	public Transform Base;

	GameObject G;
	GameObject Marker;

	void Start()
	{
		InterScene IS = InterScene.Get();
		if (ServerName == string.Empty && IS.ServerURL != string.Empty)
		{
			ServerName = IS.ServerURL;
			BaseID = IS.FocusAsset;
			AuthCode = IS.AuthKey;
			LoadNewAsset();
		}
	}

	// Signed as ARDIServer signs its API calls.
	string URL(string Api)
	{
		string U = "http://" + ServerName + "/api/" + Api;
		// Appends with "&" when the Api string already has a query. For example,
		// "getmodels?asset=7" becomes "...getmodels?asset=7&apicode=" followed by the key.
		if (AuthCode != string.Empty) U += (U.Contains("?") ? "&" : "?") + "apicode=" + AuthCode;
		return U;
	}

	public void LoadNewAsset()
	{
		StartCoroutine(Load());
	}

	IEnumerator Load()
	{
		if (G != null) Destroy(G);
		if (Marker != null) Destroy(Marker);
		G = null;

		WWW www = new WWW(URL("getmodels?asset=" + BaseID));
		yield return www;
		XmlDocument Doc = new XmlDocument();
		Doc.LoadXml(www.text);
		XmlNodeList Model = Doc.GetElementsByTagName("model");
		XmlNodeList Skin = Doc.GetElementsByTagName("skin");
		XmlNodeList Colour = Doc.GetElementsByTagName("colour");
		if (Model.Count == 0)
		{
			Debug.Log("Asset " + BaseID + " has no model to tweak");
			yield break;
		}

		www = new WWW(URL("getobjmodel?id=" + Model[0].InnerText));
		yield return www;
		if (!string.IsNullOrEmpty(www.error) || string.IsNullOrEmpty(www.text)) yield break;
		// A reply starting with ';' goes to the FBX reader; any other reply goes to the OBJ
		// reader.
		if (www.text[0] == ';') G = FBXCreator.CreateFromText(www.text, false);
		else G = OBJCreator.CreateFromText(www.text, "AssetInfo", false);
		G.transform.SetParent(Base, false);

		Bounds B = OptimisedEnvBuild.GetRendererBoundsFor(G);
		float Size = Mathf.Max(B.size.x, Mathf.Max(B.size.y, B.size.z));
		// Scales the largest side to 10 units: a model 4 wide, 2 tall and 1 deep gets scale 2.5. A
		// model with zero size keeps its scale.
		if (Size > 0) G.transform.localScale = Vector3.one * (10f / Size);
		// The bounds are measured again after scaling, and the shift moves their centre onto Base.
		G.transform.position -= OptimisedEnvBuild.GetRendererBoundsFor(G).center - Base.position;

		Color Paint = Color.white;
		if (Colour.Count > 0)
		{
			// Hex such as "#FF8000" becomes 0xFF8000. The byte casts keep the low 8 bits of each
			// shift, giving channels 255, 128 and 0.
			uint N = System.Convert.ToUInt32(Colour[0].InnerText.TrimStart('#'), 16);
			Paint = new Color32((byte)(N >> 16), (byte)(N >> 8), (byte)N, 255);
		}
		foreach (MeshRenderer R in G.GetComponentsInChildren<MeshRenderer>())
		{
			if (AssetMaterial != null) R.material = AssetMaterial;
			R.material.SetColor("_Paint", Paint);
			R.gameObject.AddComponent<MeshCollider>().sharedMesh = R.GetComponent<MeshFilter>().sharedMesh;
		}

		if (Skin.Count > 0)
		{
			www = new WWW("http://" + ServerName + "/media/models/skins/diffuse/" + Skin[0].InnerText + ".png");
			yield return www;
			// G is checked again because it can be cleared while the texture downloads, for
			// example by another LoadNewAsset call.
			if (string.IsNullOrEmpty(www.error) && G != null)
				foreach (MeshRenderer R in G.GetComponentsInChildren<MeshRenderer>())
					R.material.SetTexture("_MainTex", www.texture);
		}

		Debug.Log("Loaded model " + Model[0].InnerText + " of asset " + BaseID);
		Application.ExternalCall("ModelLoaded");
	}

	void Update()
	{
		if (G == null || !Input.GetMouseButtonDown(0)) return;

		RaycastHit Hit;
		if (!Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out Hit, 50000f)) return;
		if (!Hit.transform.IsChildOf(G.transform)) return;

		if (Marker == null)
		{
			Marker = GameObject.CreatePrimitive(PrimitiveType.Sphere);
			Marker.name = "Clicked Point";
			Destroy(Marker.GetComponent<Collider>());
			Marker.transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);
		}
		Marker.transform.position = Hit.point;

		// The point is converted into the model's frame, so the report does not depend on the
		// scale and offset applied in Load.
		Vector3 L = G.transform.InverseTransformPoint(Hit.point);
		string P = L.x.ToString("0.###") + "," + L.y.ToString("0.###") + "," + L.z.ToString("0.###");
		Debug.Log("Clicked " + Hit.collider.name + " at " + P);
		Application.ExternalCall("PointClicked", BaseID, Hit.collider.name, P);
	}
}
