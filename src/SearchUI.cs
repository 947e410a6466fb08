using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Xml;
using System.Linq;

public class SearchUI : UITransition {
	public GameObject ToDuplicate;
	public InputField SearchIn;
	public static List<ScanDetail> Scans=new List<ScanDetail>();

	public class ScanDetail {
		public string Name;
		public int 	AssetID;
	}

	private float OffsetX;

	// Use this for initialization
	void Start () {
		ToDuplicate.SetActive(false);
	}
	
	public void Updated () {
		SetSearch (SearchIn.text);
	}

	float STimer=-1;

	public void SetSearch(string S){
		STimer = Time.time;
	}

	private void RefreshList(XmlNodeList Lst) {
		ToDuplicate.SetActive(false);
		GameObject Something;
		float Y = ToDuplicate.transform.localPosition.y;
		float X = ToDuplicate.transform.localPosition.x;
		Vector2 Orig=Vector2.zero;
		RectTransform TRT=ToDuplicate.GetComponent<RectTransform>();
		Orig = TRT.sizeDelta;

		Transform T = ToDuplicate.transform.parent;
		for (int i=0;i<T.childCount;i++) {
			if (T.GetChild(i).gameObject == ToDuplicate) continue;
			Destroy(T.GetChild(i).gameObject);
		}

		foreach (XmlNode Result in Lst) {
			Something = Instantiate(ToDuplicate) as GameObject;
			Something.transform.SetParent(ToDuplicate.transform.parent);
			Something.transform.localPosition = new Vector3(X, Y, 0);
			Something.transform.localScale = new Vector3(1,1,1);
			RectTransform RT = Something.GetComponent<RectTransform>();
			RT.sizeDelta = Orig;
			for (int i=0;i<Something.transform.childCount;i++) {
				if (Something.transform.GetChild(i).gameObject.name!="FullName"){
					string fullname = Result.Attributes["fullname"].Value;
					fullname = fullname.Substring(0,fullname.Length-Result.InnerText.Length);
					if (fullname.Length>60){
						string[] breakdown = fullname.Split(' ');
						fullname = breakdown[breakdown.Length-1];
						for (int j=breakdown.Length-2;j>=0;j--){
							string trl = breakdown[j]+" "+fullname;
							if (trl.Length>60) break;
							fullname = trl;
						}
					}
					Something.transform.GetChild(i).gameObject.GetComponent<Text>().text = fullname;
				} else {
					Something.transform.GetChild(i).gameObject.GetComponent<Text>().text = Result.InnerText;
				}
			}

			UISearchButton USB = Something.GetComponent<UISearchButton>();
			USB.ID = Result.Attributes["id"].Value;
			
			Something.SetActive(true);
			Y-=45;
		}

		GameObject SRect = GetTemplateObject(gameObject, "ScrollRect");
		RectTransform Rect = SRect.GetComponent<RectTransform>();
		Rect.offsetMin = new Vector2(10, 0);

		SRect = GetTemplateObject(gameObject, "Content");
		Rect = SRect.GetComponent<RectTransform>();
		Rect.sizeDelta = new Vector2(0,-Y);

		ScrollRect SR = ToDuplicate.transform.parent.parent.GetComponent<ScrollRect>();
		SR.verticalNormalizedPosition = 1;

		SearchIn.Select();
		SearchIn.ActivateInputField();
	}

	private GameObject GetTemplateObject(GameObject Base, string Name) {
		for (int i=0;i<Base.transform.GetChildCount();i++) {
			GameObject Child = Base.transform.GetChild(i).gameObject;
			if (Child.name == Name) return Child;
		}
		for (int i=0;i<Base.transform.GetChildCount();i++) {
			GameObject Child = Base.transform.GetChild(i).gameObject;
			GameObject Result = GetTemplateObject(Child, Name);
			if (Result != null) return Result;
		}
		return null;
	}

	public void FindAsset(string ID){
		int IID = int.Parse(ID);
		// The assets (searchable) before unsearchable objects such as a bound part, which carries the ID of the asset it stands for.
		Identity[]	IDS = FindObjectsOfType<Identity>().OrderBy(X => !X.Searchable).ToArray();
		foreach (Identity I in IDS){
			if (I.ARDIID==IID){
				if (I.Secondary) continue;
				VEMouseUI VM = Camera.main.GetComponent<VEMouseUI>();
				VM.Select(I.gameObject,"Values", true);
				scriptperspective.Standalone(I.gameObject, "auto");
				ControlledBy CTB = Camera.main.GetComponent<ControlledBy>();
				PerspectiveUI PUI = CTB.Obj.GetComponent<PerspectiveUI>();
				PUI.LockCameraToAsset(I.gameObject);
				transform.parent.gameObject.GetComponent<ToggleSet>().ToggleTo("Search");
				return;
			}
		}

		Debug.LogWarning("Unable To Find Asset with ID# "+ID);

		StartCoroutine(ValidateAssetID(ID));

		return;
	}

	IEnumerator ValidateAssetID(string ID){
		ARDIServer	Srv = null;
		Srv = DataCore.GetCore().GetComponent<ARDIServer>();
		string Query = "onlyid="+ID;
		WWW www = new WWW(Srv.Sign("http://" + Srv.WebURL + "/api/getvedetail?" + Query));
		Debug.Log ("Accessing http://" + Srv.WebURL + "/api.getvedetail?"+Query);
		yield return www;
		if (!string.IsNullOrEmpty(www.error)){
		} else {
			XmlDocument Doc = new XmlDocument();
			try {
				Doc.LoadXml(www.text);
				XmlNodeList Ass = Doc.GetElementsByTagName("asset");
				XmlNode A = Ass[0];
				NewModelNeeded = false;
				NewLocationNeeded = false;
				Debug.Log ("Found Asset With Insufficient Information..."+A.Attributes["name"].Value+" / "+A.Attributes["id"].Value);
				if (A.Attributes["position"].Value==string.Empty) NewLocationNeeded=true;
				XmlNode NV = A.Attributes.GetNamedItem("model");
				if (NV==null) NewModelNeeded = true;
				string Title = "Would you like to set the";
				if (NewLocationNeeded && NewModelNeeded) {
					Title+=" location or 3D model";
				} else if (NewLocationNeeded) {
					Title+=" location";
				} else {
					Title+=" 3D Model";
				}
				Title+=" for this now?";
				POC.PopupAt(20,20, PopupConfirm.AppearOnSide.right, transform.GetChild(0).gameObject, Title);
				POC.ClickHandler=HandlePopupClick;
				ForAsset = A.Attributes["id"].Value;
			} catch (XmlException e) {
				Debug.LogError("XML Parsing Error: " + e.Message);
				Debug.Log (www.text);
			}
		}
	}

	private	string ForAsset=string.Empty;

	public PopupConfirm POC;

	private void HandlePopupClick(PopupConfirm.Result Res){
		if (Res==PopupConfirm.Result.yes){
			if (NewLocationNeeded) {
				AssetPlacementUI	PUI = Camera.main.gameObject.GetComponent<AssetPlacementUI>();
				PUI.ARDIID = int.Parse(ForAsset);
				PUI.ToRelocate = null;
				PUI.enabled=true;
				if (NewModelNeeded) PUI.ChangeModelWhenDone = true;
			} else {
				InterScene  IS = InterScene.Get();
				IS.FocusAsset = int.Parse(ForAsset);
				IS.AssetNumber = Builder.AroundAsset;
				ARDIServer    Srv = DataCore.GetCore().GetComponent<ARDIServer>();
				IS.ServerURL = Srv.WebServerURL;
				IS.Username = Srv.Username;
				IS.Password = Srv.Password;
				Application.LoadLevel("ModelAppearance");
				
			}
		}
	}

	public void HighlightAsset(string ID){

		Debug.Log("Trying To Find ARDI ID "+ID);
		int IID = int.Parse(ID);
		Identity[]	IDS = FindObjectsOfType<Identity>();
		foreach (Identity I in IDS){
			if (I.ARDIID==IID){
				if (I.Secondary) continue;
				VEMouseUI VM = Camera.main.GetComponent<VEMouseUI>();
				VM.Select(I.gameObject,"Values", true);
			}
		}
	
	}
	
	string LastSearch = string.Empty;
	void Update(){
		if (STimer!=-1){
			if (Time.time-STimer>0.350){
				string Search = SearchIn.text;
				if (Search!=LastSearch){
					LastSearch = Search;
					StartCoroutine(SearchForIt(Search));
					STimer=-1;
				}
			}
		}
		if (ShowFieldTimer!=-1 && ShowFieldTimer+0.5f<Time.time){
#if UNITY_ANDROID
#else
#if UNITY_WEBGL
#else
			SearchIn.Select ();
			SearchIn.DeactivateInputField();
			SearchIn.ActivateInputField();
			ShowFieldTimer=-1;
#endif 
#endif
		}
	}
	bool SearchComplete=false;
	bool NewLocationNeeded=false;
	bool NewModelNeeded=false;
	public OptimisedEnvBuild Builder;
	int SearchSerial = 0;
	
	IEnumerator SearchForIt(string For){
		int Serial = ++SearchSerial;
		ARDIServer	Srv = null;
		Srv = DataCore.GetCore().GetComponent<ARDIServer>();
		string Query = "q="+For;
		WWW www = new WWW(Srv.Sign("http://" + Srv.WebURL + "/api/search?" + Query));
		Debug.Log ("Accessing http://" + Srv.WebURL + "/api/search?"+Query);
		yield return www;
		if (Serial != SearchSerial) {yield break;}
		if (!string.IsNullOrEmpty(www.error)){
		} else {
			XmlDocument Doc = new XmlDocument();
			try {
				Doc.LoadXml(www.text);
			} catch (XmlException e) {
				Debug.LogError("XML Parsing Error: " + e.Message);
				Debug.Log (www.text);
			}
			XmlNodeList Lst = Doc.GetElementsByTagName("result");
			RefreshList(Lst);
		}
	}

	void Register(string Name, int AssetID){
		for (int i=0;i<Scans.Count;i++){
			if (Scans[i].AssetID==AssetID){
				ScanDetail SD = Scans[i];
				Scans.RemoveAt(i);
				Scans.Add(SD);
				return;
			}
		}
		ScanDetail SS = new ScanDetail();
		SS.AssetID=AssetID;
		SS.Name=Name;
		Scans.Add(SS);
	}

	public int GetLastScan(){
		if (Scans.Count==0) return -1;
		return Scans[Scans.Count-1].AssetID;
	}

	public string GetLastName(){
		if (Scans.Count==0) return string.Empty;
		return Scans[Scans.Count-1].Name;
	}


	public static void RegisterScan(string Name, int AssetID){
		for (int i=0;i<Scans.Count;i++){
			if (Scans[i].AssetID==AssetID){
				ScanDetail SD = Scans[i];
				Scans.RemoveAt(i);
				Scans.Add(SD);
				return;
			}
		}
		ScanDetail SS = new ScanDetail();
		SS.AssetID=AssetID;
		SS.Name=Name;
		Scans.Add(SS);
	}


	float ShowTimer = -1;
	bool Showing = true;
	float ShowFieldTimer = -1;

	protected override void UIIn(){
		EventSystem.current.SetSelectedGameObject(SearchIn.gameObject);
		SearchIn.Select();
		SearchIn.ActivateInputField();
		base.UIIn();
		SearchIn.Select();
		SearchIn.ActivateInputField();
		ShowFieldTimer = Time.time;
	}

	protected override void UIRestore(){
		EventSystem.current.SetSelectedGameObject(SearchIn.gameObject);
		SearchIn.Select();
		SearchIn.ActivateInputField();
		base.UIRestore();
		SearchIn.Select();
		SearchIn.ActivateInputField();
		ShowFieldTimer=Time.time;
	}


	public void CloseBrowser() {
		CloseUI();
	}
}
