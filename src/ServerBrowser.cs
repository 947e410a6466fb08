/*
 * Rebuilds a scrolling list of saved server addresses from PlayerPrefs, where "ServerNameCount"
 * holds the count as a string and "AddressList0", "AddressList1" and so on hold the entries. Each
 * address gets a cloned server button and delete button, both copied from hidden templates and
 * both carrying the address. RemoveServer rewrites the saved entries, and AddServer opens the
 * add-server panel over this one.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class ServerBrowser : UITransition {

	public GameObject AddServerUI;
	public ConnectionDetails StatusUI;
	public GameObject ServerList;
	public GameObject ServerButton;
	public GameObject DeleteButton;

	private string[] RecentAddresses;
	
	void Start () {
		ServerButton.SetActive(false);
		DeleteButton.SetActive(false);
		RefreshList();
	}

	public void RefreshList () {
		Debug.Log ("Refreshing List...");
		string Count = PlayerPrefs.GetString("ServerNameCount", "0");
		int Ct = int.Parse(Count);
		// With a count of zero the array stays null, so the row-building loop below is skipped.
		if (Ct == 0) RecentAddresses = null; else RecentAddresses = new string[Ct];
		Debug.Log("There are "+Count+" Server Names!");
		for (int i=0;i<Ct;i++){
			RecentAddresses[i] = PlayerPrefs.GetString ("AddressList"+i, string.Empty);
		}
		// The two hidden templates are kept so they can be cloned again on the next refresh.
		for (int i=ServerList.transform.childCount-1;i>=0;i--){
			GameObject Child = ServerList.transform.GetChild(i).gameObject;
			if (Child == ServerButton || Child==DeleteButton) continue;
			Destroy(Child);
		}
		float Cnt=0;
		if (RecentAddresses!=null){
		foreach (string S in RecentAddresses){
			GameObject Server = Instantiate(ServerButton) as GameObject;
			GameObject Delete = Instantiate(DeleteButton) as GameObject;
			// Passing false keeps the template's local position, so each clone starts on the first
			// row before being shifted down.
			Server.transform.SetParent(ServerList.transform, false);
			Delete.transform.SetParent(ServerList.transform, false);
			RectTransform RTS = Server.GetComponent<RectTransform>();
			RTS.transform.GetChild(0).gameObject.GetComponent<Text>().text = S;
			UIServerButton	USB = Server.GetComponent<UIServerButton>();
			USB.ServerURL = S;
			Server.SetActive(true);
			RTS = Delete.GetComponent<RectTransform>();
			USB = Delete.GetComponent<UIServerButton>();
			USB.ServerURL = S;
			Delete.SetActive(true);
			// Rows are 46 units apart. For example, the third address (Cnt 2) moves to 92 below
			// the template.
			if (Cnt!=0){
				Server.transform.localPosition = new Vector3(0, -Cnt*46,0) + Server.transform.localPosition;
				Delete.transform.localPosition = new Vector3(0, -Cnt*46,0) + Delete.transform.localPosition;
			}

				Cnt++;
			}
		}
		// Four rows fit without scrolling, so only the excess is added. For example, six rows give
		// a content height of 2 × 46 = 92. The list is then scrolled back to the top.
		if (Cnt>4){
			RectTransform RT = ServerList.GetComponent<RectTransform>();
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
		Debug.Log ("Restoring!");
		RefreshList();
		base.UIRestore();
	}

	public void CloseBrowser() {
		CloseUI();
	}

	/// <summary>
	/// This only rewrites PlayerPrefs; the visible list changes on the next RefreshList.
	/// </summary>
	public void RemoveServer(string SName){
		string Count = PlayerPrefs.GetString("ServerNameCount", "0");
		int Ct = int.Parse(Count);
		if (Ct == 0) RecentAddresses = null; else RecentAddresses = new string[Ct];
		for (int i=0;i<Ct;i++){
			RecentAddresses[i] = PlayerPrefs.GetString ("AddressList"+i, string.Empty);
		}

		string[] newList = new string[RecentAddresses.Length-1];
		int Idx=0;
		for (int i=0;i<RecentAddresses.Length;i++){
			if (RecentAddresses[i]==SName) continue;
			newList[Idx] = RecentAddresses[i];
			Idx++;
		}
		RecentAddresses = newList;
		// The count is lowered, so the last old "AddressList" key is left behind but is never read
		// again.
		PlayerPrefs.SetString("ServerNameCount", RecentAddresses.Length.ToString());
		for (int i=0;i<RecentAddresses.Length;i++){
			PlayerPrefs.SetString("AddressList"+i, RecentAddresses[i]);
		}
	}

	public void AddServer(){
		UITransition UIT = AddServerUI.GetComponent<UITransition>();
		OverrideUI(UIT);
		UIT.OpenUI();
	}


}
