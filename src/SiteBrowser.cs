/*
 * Lists the sub-sites reported by the current server as buttons cloned from a hidden template.
 * Each button gets the site's name and a URL built from the server's web address. The list is
 * rebuilt on start, on entering and on restore.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class SiteBrowser : UITransition {

	public ConnectionDetails StatusUI;
	public GameObject ServerList;
	public GameObject ServerButton;
	
	private string[] RecentAddresses;
	
	void Start () {
		ServerButton.SetActive(false);
		RefreshList();
	}
	
	public void RefreshList () {
		Debug.Log ("Refreshing List...");
		ARDIServer Srv = DataCore.GetCore().GetComponent<ARDIServer>();

		for (int i=ServerList.transform.childCount-1;i>=0;i--){
			GameObject Child = ServerList.transform.GetChild(i).gameObject;
			if (Child == ServerButton) continue;
			Destroy(Child);
		}
		RectTransform RT = ServerButton.GetComponent<RectTransform>();
		float Cnt=0;
		if (Srv.SubSites!=null){
			foreach (ARDIServer.Subsite W in Srv.SubSites){
				GameObject Server = Instantiate(ServerButton) as GameObject;
				Server.transform.SetParent(ServerList.transform, false);
				RectTransform RTS = Server.GetComponent<RectTransform>();
				RTS.transform.GetChild(0).gameObject.GetComponent<Text>().text = W.Name;
				UISiteButton	USB = Server.GetComponent<UISiteButton>();
				// Each URL is the server's web address followed by "/s/" and the site's URL. When
				// a username is set, "user:password@" goes in front, the same form that
				// ServerCreator builds.
				USB.ServerURL = Srv.WebServerURL+"/s/"+W.URL;
				if (Srv.Username!=string.Empty){
					USB.ServerURL = Srv.Username+":"+Srv.Password+"@"+USB.ServerURL;
				}
				Server.SetActive(true);
				if (Cnt!=0){
					// Each row is 46 units below the one before it. The first row stays at the
					// template's position.
					Server.transform.localPosition = new Vector3(0, -Cnt*46,0) + Server.transform.localPosition;
				}			
				Cnt++;
			}
		}
		// Four rows fit without scrolling, so the content grows by 46 for each extra row and is
		// then scrolled back to the top.
		if (Cnt>4){
			RT = ServerList.GetComponent<RectTransform>();
			RT.sizeDelta = new Vector2(0, (Cnt-4)*46);
			ScrollRect SR = ServerList.transform.parent.GetComponent<ScrollRect>();
			SR.verticalNormalizedPosition=1;
		}
	}

	protected override void UIIn(){
		RefreshList();
		base.UIIn();
	}

	protected override void UIRestore(){
		RefreshList();
		base.UIRestore();
	}


	public void CloseBrowser() {
		CloseUI();
	}
}
