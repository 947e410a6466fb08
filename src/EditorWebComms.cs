/*
 * Starts the environment builder once a server name is known and reports progress to the hosting
 * page. In the editor the name is set directly. Otherwise Start only notifies the page through
 * LoadedVE, and nothing proceeds until SetServerName supplies a name. Update then works over
 * successive frames: it activates the builder, connects the data service on the next frame, and
 * signals VEReady once the builder stops loading.
 */
using UnityEngine;

public class EditorWebComms : MonoBehaviour {

	public FullEnvBuild Builder;

	private string ServerName = string.Empty;
	/// <summary>
	/// JustLoading marks the frame after activation, and WasLoading stays set until the builder
	/// reports it has finished.
	/// </summary>
	private bool Loading = false, JustLoading = false, WasLoading = false;

	public void Start()
	{
		Builder.gameObject.SetActive (false);
	
		if (Application.isEditor == true)
		{
			SetServerName("10.10.2.110");
		} else {
			Application.ExternalCall ("LoadedVE", new object[]{});
		}
	}

	public void SetServerName(string S)
	{
		ServerName = S;
	}

	public void ShowAssetID(string ID)
	{
		SearchIndex Index = DataCore.GetCore().GetComponent<SearchIndex>();
		// Only the first match is selected, and no match leaves the selection unchanged.
		SearchIndex.SearchResult[] Results = Index.SearchFor(ID, false, false);
		if (Results.Length > 0)
		{
			EditorTwo Editor = Camera.main.GetComponent<EditorTwo>();
			Editor.Select(Results[0].GO);
		}
	}

	void Update()
	{
		if (JustLoading) 
		{
			JustLoading = false;
			// The builder has taken its server by now; the live values come from the data service
			// that this server names.
			DataCore.GetCore().GetComponent<ARDIServer>().ConnectSite(ServerName);
			return;
		}

		if (WasLoading && Builder.IsLoading == false) 
		{
			WasLoading = false;
			Loading = false;
			
			Application.ExternalCall ("VEReady", new object[]{});
			
			Debug.Log ("Searching!");
		}

		if (ServerName != string.Empty)
		{
			if (Builder.gameObject.activeSelf == false) 
			{
				Debug.Log ("Enabling Builder!");
				ARCCCollaboration Collaboration = DataCore.GetCore().GetComponent<ARCCCollaboration>();
				Collaboration.WebServerURL = ServerName;
				Builder.gameObject.SetActive(true);
				Builder.enabled = true;
				JustLoading = true;
				Loading = true;
				WasLoading = true;
			}
		}
	}
}
