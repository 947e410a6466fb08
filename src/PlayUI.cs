/*
 * Lists playable media, preset time ranges or server-found events as cloned rows in one scroll
 * list, and runs the entry that is picked. Typing in the search field arms a 0.35 second debounce
 * in Update. When it fires, a coroutine fetches events as XML, fills EventList and redraws through
 * RefreshList. Row IDs carry their source: zero and up index Playlist, negative values index
 * EventList, and PlayItem decodes them. Event rows open a popup whose choice comes back through
 * HandleMe, which reads SelectedEvent set by PlayItem before passing the range to TimeControl.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

public class PlayUI : UITransition {

	[Serializable]
	public class PlayListItem : System.IComparable<PlayListItem> {
		public enum PlayListItemType {
			Script=0,
			Movie,
			WebLink,
			Camera,
			SubAsset
		};
		/// <summary>
		/// Picks both the row icon in RefreshList and the action in PlayItem; WebLink and SubAsset
		/// share the link icon.
		/// </summary>
		public PlayListItemType ItemType;
		/// <summary>
		/// Read only for Camera items, where it must carry a PointOfInterest.
		/// </summary>
		public GameObject Instance;
		public string Name=string.Empty;
		/// <summary>
		/// Meaning depends on ItemType: a URL to open, a movie to play, an ID to reload around, or
		/// a script path that is downloaded when it starts with "http:".
		/// </summary>
		public string File=string.Empty;
		/// <summary>
		/// Passed to ScriptSystem only for local scripts.
		/// </summary>
		public string Folder=string.Empty;
		// Default comparer for PlayListItem.
		public int CompareTo(PlayListItem obj) {
			// Orders by Name alone, using the culture-aware string comparison.
			return Name.CompareTo(obj.Name);
		}
	};

	/// <summary>
	/// One row of events or times mode. A null or empty From or To marks an open end, and a FromD
	/// of DateTime.MinValue marks a relative preset whose ToD holds its length.
	/// </summary>
	class EventInfo {
		public string Name;
		public string From;
		public string To;
		public DateTime FromD; 
		public DateTime ToD;
	};

	enum PlayUIMode {
		media = 0,
		times,
		events
	}

	public GameObject VMButton;
	public GameObject TimeFrameButton;
	/// <summary>
	/// Decides which rows RefreshList builds; it is changed only through ChangeMode.
	/// </summary>
	PlayUIMode CurrentMode = PlayUIMode.media;

	public Sprite Video;
	public Sprite Script;
	public Sprite Cam;
	public Sprite Link;
	public InputField SearchIn;
	string LastSearch = string.Empty;

	/// <summary>
	/// Time.time of the last search edit, or -1 when no debounced search is pending.
	/// </summary>
	private float STimer = -1f;
	List<EventInfo> EventList = new List<EventInfo>();
	public List<PlayListItem> Playlist = new List<PlayListItem>();
	/// <summary>
	/// Last query sent to the server. It starts as a value no real query should match, so the first
	/// SearchForIt call goes ahead even with an empty query; setting it to null forces the current
	/// text to be sent again.
	/// </summary>
	string LastSearchText = "RandomNonsense@#*$";
	/// <summary>
	/// Raised by each search that starts. A request whose number no longer matches when it returns
	/// is dropped, so only the newest search fills EventList.
	/// </summary>
	int SearchSerial = 0;
	/// <summary>
	/// Set once times mode has overwritten EventList with presets, so that going back to events
	/// mode fetches search results again.
	/// </summary>
	bool ReplacedTimes = false;

	public GameObject MediaButton, TimeButton, EventButton;
	public PopupListMenu PopupUI;

	public void Updated(){
		SetSearch(SearchIn.text);
	}

	/// <summary>
	/// Non-empty text equal to the last sent query is ignored; other non-empty text switches to
	/// events mode. Apart from that early return, the debounce timer restarts and Update makes the
	/// actual request.
	/// </summary>
	public void SetSearch(string S){
		if (S != string.Empty) {
			if(S == LastSearchText){return;}
			EventList.Clear();
			ChangeMode("Event");
		}
		string T = SearchIn.text;
		STimer = Time.time;
	}

	IEnumerator SearchForIt(string For){
		if (LastSearchText != For) {
			LastSearchText = For;
			// Example: if searches 3 and 4 both start before 3 returns, search 3 sees SearchSerial
			// 4 after the yield and quits.
			int Serial = ++SearchSerial;
			ClearList();
			EventList.Clear();
			ARDIServer Srv = null;
			Srv = DataCore.GetCore().GetComponent<ARDIServer> ();
			string Query = "q=" + Uri.EscapeDataString(For);
			WWW www = new WWW (Srv.Sign("http://" + Srv.WebURL + "/api/getevents?" + Query));
			Debug.Log("Accessing http://" + Srv.WebURL + "/api/getevents?" + Query);
			yield return www;
			if (Serial != SearchSerial) {yield break;}
			// Network errors end the search silently and leave the list cleared.
			if (string.IsNullOrEmpty (www.error) == false) {yield break;}
			XmlDocument Doc = new XmlDocument ();
			// With no resolver, DTDs or external entities named in the response are not fetched.
			Doc.XmlResolver = null;
			try {
				Doc.LoadXml (www.text);
			} catch (XmlException e) {
				Debug.LogError ("XML Parsing Error: " + e.Message);
				Debug.Log(www.text);
			}
			// After a parse failure the document has no elements, so this loop adds nothing.
			XmlNodeList Lst = Doc.GetElementsByTagName ("event");
			foreach (XmlNode N in Lst) {
				EventInfo EI = new EventInfo ();
				EI.Name = N.Attributes.GetNamedItem ("name").Value;
				XmlNode Nx;
				// start and end are optional; DateTime.Parse reads them with the current culture
				// and throws on text it cannot parse.
				Nx = N.Attributes.GetNamedItem ("start");
				if (Nx != null) {
					EI.From = Nx.Value;
					EI.FromD = DateTime.Parse(Nx.Value);
				}
				Nx = N.Attributes.GetNamedItem ("end");
				if (Nx != null) {
					EI.To = Nx.Value;
					EI.ToD = DateTime.Parse(Nx.Value);
				}
				this.EventList.Add (EI);
			}
			// Redraws only after every event is added; the list stays empty while the request
			// runs.
			RefreshList ();
		}
	}

	/// <summary>
	/// Accepts "Event", "Time" or "Media"; any other string changes nothing. The chosen tab button
	/// is drawn opaque and the other two at quarter alpha.
	/// </summary>
	public void ChangeMode(string Md){
		
		if (Md == "Event") {
			this.CurrentMode = PlayUIMode.events;
			if(ReplacedTimes){
				this.EventList.Clear();
				ClearList();
				// Clearing the last query makes SearchForIt send the current text again, even
				// though it was sent before.
				LastSearchText = null;
				StartCoroutine(this.SearchForIt (this.SearchIn.text));
				ReplacedTimes = false;
			}
			this.MediaButton.GetComponent<Image>().color = new Color(1f,1f,1f,0.25f);
			this.TimeButton.GetComponent<Image>().color = new Color(1f,1f,1f,0.25f);
			this.EventButton.GetComponent<Image>().color = new Color(1f,1f,1f,1f);
			// The coroutine has already run to its first yield and cleared EventList, so this
			// draws an empty list that SearchForIt redraws when results arrive.
			RefreshList();
		}
		if (Md == "Time") {
			this.CurrentMode = PlayUIMode.times;
			this.MediaButton.GetComponent<Image>().color = new Color(1f,1f,1f,0.25f);
			this.TimeButton.GetComponent<Image>().color = new Color(1f,1f,1f,1f);
			this.EventButton.GetComponent<Image>().color = new Color(1f,1f,1f,0.25f);
			RefreshList();
			// Set after RefreshList, which is the call that replaces EventList with presets.
			ReplacedTimes = true;
		}
		if (Md == "Media") {
			this.CurrentMode = PlayUIMode.media;
			this.MediaButton.GetComponent<Image>().color = new Color(1f,1f,1f,1f);
			this.TimeButton.GetComponent<Image>().color = new Color(1f,1f,1f,0.25f);
			this.EventButton.GetComponent<Image>().color = new Color(1f,1f,1f,0.25f);
			RefreshList();
		}
	}

	/// <summary>
	/// Destroys every child of the list container except the two template rows, which RefreshList
	/// clones from.
	/// </summary>
	void ClearList(){
		//If we get this wrong we're stuffed.
		Transform T = VMButton.transform.parent;
		for(int i=T.childCount - 1;i>=0;i--){
			GameObject go = T.GetChild(i).gameObject;
			if(go == VMButton){continue;}
			if(go == TimeFrameButton){continue;}
			Destroy (go);
		}
	}

	public void RefreshList(){
		// Counts the rows placed so far. Each row sits 35 units below the one before, and the
		// final count sizes the scroll content.
		float Height = 0f; //Making the buttons keep showing up further away.
		// Media rows get IDs 0, 1, 2 and so on, matching the Playlist indexes that PlayItem uses.
		int ecID = 0;
		ClearList();

		if (this.CurrentMode == PlayUIMode.media) {
			foreach(PlayListItem P in this.Playlist){
				GameObject newone = GameObject.Instantiate(this.VMButton);
				newone.transform.SetParent(this.VMButton.transform.parent,false);
				RectTransform RT = newone.GetComponent<RectTransform>();
				NewUIMode.FindAssetNamed("FullName",newone).GetComponent<Text>().text = P.Name;
				UIPlayButton UIb = newone.GetComponent<UIPlayButton>();
				UIb.ID = ecID;
				UIb.PUI = this;
				newone.SetActive(true);
				Image I = NewUIMode.FindAssetNamed("Icon",newone).GetComponent<Image>();
				// The link icon is the default, so WebLink and SubAsset items both show it.
				Sprite S = this.Link;
				if(P.ItemType == PlayListItem.PlayListItemType.Camera){
					S = this.Cam;
				}
				if(P.ItemType == PlayListItem.PlayListItemType.Movie){
					S = this.Video;
				}
				if(P.ItemType == PlayListItem.PlayListItemType.Script){
					S = this.Script;
				}
				I.sprite = S;
				// The first row stays at the template's own position and later rows are offset;
				// for example the third row (Height 2) moves down 70.
				if (Height != 0) {
					newone.transform.localPosition = new Vector3 (0, -Height * 35, 0) + newone.transform.localPosition;
				}
				Height++;
				ecID++;
			}
		}

		if (this.CurrentMode == PlayUIMode.times) {
			// Times mode rebuilds its presets on every redraw, replacing any search results
			// EventList held.
			this.EventList.Clear();
			EventInfo NEW = null;
			NEW = new EventInfo();
			NEW.Name = "Last 15 Minutes";
			// Relative presets start at DateTime.MinValue with their span as ToD. HandleMe rebases
			// them, so Last 30 Minutes becomes now minus 1800 seconds up to now.
			NEW.FromD = System.DateTime.MinValue;
			NEW.ToD = System.DateTime.MinValue.AddSeconds(900);
			NEW.From = NEW.FromD.ToString();
			NEW.To = NEW.ToD.ToString();
			this.EventList.Add(NEW);
			NEW = new EventInfo();
			NEW.Name = "Last 30 Minutes";
			NEW.FromD = System.DateTime.MinValue;
			NEW.ToD = System.DateTime.MinValue.AddSeconds(1800);
			NEW.From = NEW.FromD.ToString();
			NEW.To = NEW.ToD.ToString();
			this.EventList.Add(NEW);
			NEW = new EventInfo();
			NEW.Name = "Last Hour";
			NEW.FromD = System.DateTime.MinValue;
			NEW.ToD = System.DateTime.MinValue.AddHours(1);
			NEW.From = NEW.FromD.ToString();
			NEW.To = NEW.ToD.ToString();
			this.EventList.Add(NEW);
			NEW = new EventInfo();
			NEW.Name = "Last 12 Hours";
			NEW.FromD = System.DateTime.MinValue;
			NEW.ToD = System.DateTime.MinValue.AddHours(12);
			NEW.From = NEW.FromD.ToString();
			NEW.To = NEW.ToD.ToString();
			this.EventList.Add(NEW);
			DateTime Now = System.DateTime.Now;
			// This Morning, midnight to 11:59:59 today, is offered only from noon onward.
			if(Now.Hour >= 12){
				NEW = new EventInfo();
				NEW.Name = "This Morning";
				NEW.FromD = new DateTime(Now.Year,Now.Month,Now.Day,0,0,0);
				NEW.ToD = new DateTime(NEW.FromD.Year,NEW.FromD.Month,NEW.FromD.Day,11,59,59);
				NEW.From = NEW.FromD.ToString();
				NEW.To = NEW.ToD.ToString();
				this.EventList.Add(NEW);
			}
			NEW = new EventInfo();
				NEW.Name = "Yesterday";
				NEW.FromD = new DateTime(Now.Year,Now.Month,Now.Day,0,0,0);
				NEW.FromD = NEW.FromD.AddDays(-1);
				NEW.ToD = new DateTime(NEW.FromD.Year,NEW.FromD.Month,NEW.FromD.Day,23,59,59);
				NEW.From = NEW.FromD.ToString();
				NEW.To = NEW.ToD.ToString();
				this.EventList.Add(NEW);
			// After Yesterday come the days two to seven back, each named by its weekday through
			// the "dddd" format; at i = 1 the day begins two midnights ago.
			for(int i=1;i<=6;i++){
				NEW = new EventInfo();
				NEW.FromD = new DateTime(Now.Year,Now.Month,Now.Day,0,0,0);
				NEW.FromD = NEW.FromD.AddDays(-(i + 1));
				NEW.ToD = new DateTime(NEW.FromD.Year,NEW.FromD.Month,NEW.FromD.Day,23,59,59);
				NEW.From = NEW.FromD.ToString();
				NEW.To = NEW.ToD.ToString();
				NEW.Name = NEW.FromD.ToString("dddd");
				this.EventList.Add(NEW);
			}
		}
		if (this.CurrentMode == PlayUIMode.events || this.CurrentMode == PlayUIMode.times) {
			// Event IDs count down from -1, so row k (counting from zero) gets -(k+1), and
			// PlayItem recovers k as (-x)-1; for example -3 maps to index 2.
			ecID = 0;
			foreach(EventInfo EI in this.EventList){
				ecID--;
				GameObject newone = GameObject.Instantiate(this.VMButton);
				newone.transform.SetParent(TimeFrameButton.transform.parent,false);
				RectTransform RT = newone.GetComponent<RectTransform>();
				NewUIMode.FindAssetNamed("FullName",newone).GetComponent<Text>().text = EI.Name;
				UIPlayButton UIb = newone.GetComponent<UIPlayButton>();
				UIb.ID = ecID;
				UIb.PUI = this;
				newone.SetActive(true);
				string Time = string.Empty;
				if(EI.From == null || EI.From == string.Empty){
					Time = EI.To;
				} else if(EI.To == null || EI.To == string.Empty){
					Time = EI.From;
				} else if(EI.From == EI.To){
					Time = EI.From;
				} else {
					Time = EI.From + " - " + EI.To;
				}
				// Unlike media rows, every event row is offset; the first moves by zero because
				// Height starts at zero in these modes.
				newone.transform.localPosition = new Vector3 (0, -Height * 35, 0) + newone.transform.localPosition;
				Height++;		
			}
		}
		// Beyond four rows the container height becomes (rows-4)*46, so 10 rows give 276, and the
		// view scrolls back to the top.
		if (Height > 4f) {
			RectTransform RTx = VMButton.transform.parent.gameObject.GetComponent<RectTransform>();
			RTx.sizeDelta = new Vector2(0, (Height - 4f) * 46);
			UnityEngine.UI.ScrollRect SR = VMButton.transform.parent.parent.GetComponent<UnityEngine.UI.ScrollRect>();
			SR.verticalNormalizedPosition = 1;
		}
	}

	/// <summary>
	/// Like ClearList, but it spares children by name rather than the time template.
	/// </summary>
	void EraseList(){
		Transform T = VMButton.transform.parent;
		int CC = T.childCount;
		for(int i=0;i<CC;i++){
			GameObject go = T.GetChild(i).gameObject;
			if(go == VMButton){continue;}
			if(go.name == "Style"){continue;}
			if(go.name == "ModeButton"){continue;}
			if(go.name == "RangeButton"){continue;}
			Destroy (go);
		}
	}

	/// <summary>
	/// Popup callback. i is the chosen entry, 0 for Change To... and 1 for Compare To..., and it
	/// applies to the event PlayItem stored in SelectedEvent.
	/// </summary>
	public void HandleMe(int i,string code){
		EventInfo E = this.EventList[this.SelectedEvent];	
		Debug.LogWarning(string.Concat(new object[]{"Event: ", E.Name, " - ", E.FromD}));
		if(i==0){
			// Rebases a relative preset so it ends now and keeps its length. The new times are
			// written into the stored entry and stay there until RefreshList rebuilds the presets.
			if(E.FromD == System.DateTime.MinValue){
				float secs = (float)(E.ToD - E.FromD).TotalSeconds;
				E.ToD = DateTime.Now;
				E.FromD = E.ToD.AddSeconds(-secs);
			}
			// A missing From jumps to ToD alone, a missing or equal To jumps to FromD alone, and
			// only a real range passes both ends.
			if(E.From == null || E.From == string.Empty){
				TimeControl.JumpTo (E.ToD, System.DateTime.MinValue);
			} else if(E.To == null || E.To == string.Empty){
				TimeControl.JumpTo(E.FromD, System.DateTime.MinValue);
			} else if(E.From == E.To){
				TimeControl.JumpTo(E.FromD, System.DateTime.MinValue);
			} else {
				TimeControl.JumpTo(E.FromD,E.ToD);
			}
			transform.parent.gameObject.GetComponent<ToggleSet>().ToggleTo("Playback");
			DataCore.GetCore().GetComponent<ARDIHistoryPlayback>().CompareFromName = E.Name;
		}
		// Uses the same choice of times as above, sent as the comparison range and named through
		// CompareToName.
		if(i==1){
			if(E.FromD == System.DateTime.MinValue){
				float secs = (float)(E.ToD - E.FromD).TotalSeconds;
				E.ToD = DateTime.Now;
				E.FromD = E.ToD.AddSeconds(-secs);
			}
			if(E.From == null || E.From == string.Empty){
				TimeControl.CompareTo (E.ToD, System.DateTime.MinValue);
			} else if(E.To == null || E.To == string.Empty){
				TimeControl.CompareTo(E.FromD, System.DateTime.MinValue);
			} else if(E.From == E.To){
				TimeControl.CompareTo(E.FromD, System.DateTime.MinValue);
			} else {
				TimeControl.CompareTo(E.FromD,E.ToD);
			}
			DataCore.GetCore().GetComponent<ARDIHistoryPlayback>().CompareToName = E.Name;
			transform.parent.gameObject.GetComponent<ToggleSet>().ToggleTo("Playback");
		}
	}

	/// <summary>
	/// Index into EventList of the event row last pressed; -1 until one is pressed.
	/// </summary>
	int SelectedEvent = -1;
	/// <summary>
	/// A negative x is an event row: it opens the action popup and returns without switching to
	/// Playback, which HandleMe does later. Zero or above indexes Playlist.
	/// </summary>
	public void PlayItem(int x){
		if(x<0){
			x = (-x)-1;
			EventInfo E = this.EventList[x];	
			ARDIHistoryPlayback A = DataCore.GetCore().GetComponent<ARDIHistoryPlayback>();
			this.PopupUI.gameObject.SetActive(true);
			this.PopupUI.Items = new List<string>();
			this.PopupUI.Items.Add("Change To...");
			this.PopupUI.Items.Add("Compare To...");
			this.PopupUI.ClickHandler = this.HandleMe;
			this.SelectedEvent = x;
			this.PopupUI.PopupAt(100,100,PopupListMenu.AppearOnSide.right,this.MediaButton.gameObject,"Select Action");
			return;
		}
		if (Playlist [x].ItemType == PlayListItem.PlayListItemType.WebLink) {
			Application.OpenURL(Playlist[x].File);
		}
		if (Playlist [x].ItemType == PlayListItem.PlayListItemType.Camera) {
			PointOfInterest POI = Playlist[x].Instance.GetComponent<PointOfInterest>();
			POI.Activate();
		}
		if (Playlist [x].ItemType == PlayListItem.PlayListItemType.Movie) {
			Debug.Log("Time to play a movie!");
			MoviePlayer MP = Camera.main.gameObject.AddComponent<MoviePlayer>();
			MP.PlayIntro = false;
			MP.Play(Playlist[x].File);
		}
		// The Script branch below is an else, so it is reached only when the item is not a
		// SubAsset.
		if (Playlist [x].ItemType == PlayListItem.PlayListItemType.SubAsset) {
			string For = Playlist[x].File;
			Debug.Log ("Time to zoom in on ARDI ID " + For);
			Builder.ReloadAround(For,Playlist[x].Name);
		} else if (Playlist [x].ItemType == PlayListItem.PlayListItemType.Script) {
			// Only a case-sensitive "http:" prefix is downloaded; every other File runs as a local
			// script from Folder.
			if (Playlist[x].File.StartsWith("http:", StringComparison.Ordinal)){
				RunWebScript(Playlist[x].File);
			} else {
				ScriptSystem.RunScript (Playlist [x].File, Playlist[x].Folder,DataCore.GetCore().gameObject, null);
			}
		}
		transform.parent.gameObject.GetComponent<ToggleSet>().ToggleTo("Playback");
	}

	IEnumerator FetchAndRunScript(object[] para){
		String Path = (String)para[0];
		Debug.Log("Fetching Script @ " + Path);
		// Only spaces are escaped; every other character reaches WWW as written.
		Path = Path.Replace(" ","%20");
		WWW www = new WWW(Path);
		yield return www;
		
		if(string.IsNullOrEmpty(www.error)==true){
			Debug.Log ("Script Content: " + www.text);
			ScriptSystem S = ScriptSystem.RunScript(www.text);
			S.CameraReturn = ScriptSystem.CameraOnFinish.leave;
		}
		else
		{
			//if we get an error, then just log it
			Debug.LogError("Script Download Error: " + www.error);
		}
		
	}
	/// <summary>
	/// Starts the download coroutine, with the URL passed as the only entry of an object array.
	/// </summary>
	public void RunWebScript(string URL){
		object[] P = new object[1];
		P[0] = URL;
	
		StartCoroutine(FetchAndRunScript(P));
	}

	public OptimisedEnvBuild Builder;
	public TimeControlUI TimeControl;
	/// <summary>
	/// Lets UIIn run the initial empty-query search at most once per instance, even if that search
	/// finds no events.
	/// </summary>
	bool Tried = false;
	protected override void UIIn(){
		if (this.EventList.Count == 0 && this.Tried == false) {
			Tried = true;
			StartCoroutine(SearchForIt(string.Empty));
		}
		this.RefreshList();
		base.UIIn();
	}
	
	protected override void UIRestore(){
		this.RefreshList();
		base.UIRestore();
	}

	void Update(){
		UIUpdate();
		// After 0.35 seconds without a new edit, changed text starts a search and disarms the
		// timer. Text equal to LastSearch leaves the timer armed, so it is checked again every
		// frame.
		if (this.STimer != -1) {
			if(Time.time - this.STimer > 0.35){
				string New = this.SearchIn.text;
				if (New != LastSearch) {
					LastSearch = New;
					this.EventList.Clear();
					StartCoroutine(this.SearchForIt (New));
					this.STimer = -1;
				}
			}
		}
	}
}
