/*
 * Shows or hides its first child as the panel enters, closes, is covered or is restored. Every
 * frame it checks the server connection, and while the server is not connected it opens the
 * connection-details panel over itself.
 */
using UnityEngine;

public class ServerStatus : UITransition {

	public UITransition ServerList;
	public UITransition ConDetails;
	ARDIServer Srv;
	public GameObject Button;

	public void OpenServerList(){
		ServerList.OpenUI();
		OverrideUI(ServerList);
	}

	void Start () {
		Srv = DataCore.GetCore().GetComponent<ARDIServer>();
	}
	
	void Update () {
		if (Srv.Connection != ARDIServer.ConnectionStatus.connected) {
			// The connection-details panel opens only while this panel is in front and the details
			// panel isn't already open, so it isn't reopened every frame.
			if (IsForeground && !ConDetails.IsOpen){
				ConDetails.OpenUI();
				OverrideUI (ConDetails);
			}
		}
		UIUpdate();
	}

	protected override void UIIn(){
		transform.GetChild(0).gameObject.SetActive(true);
	}

	protected override void UIClose(){
		transform.GetChild(0).gameObject.SetActive(false);
	}


	protected override void UIOverride(){
		transform.GetChild(0).gameObject.SetActive(false);
	}


	protected override void UIRestore(){
		transform.GetChild(0).gameObject.SetActive(true);
	}


}
