/*
 * On interaction, opens the dashboard page for ItemID on the server's web address and clears
 * Running.
 */
using UnityEngine;

public class ShowDashboard : Interaction {
	public string ItemID = "0";
	public override void Interact(Interactor I)
	{
		string WeURL = DataCore.GetCore().GetComponent<ARDIServer>().WebURL;
		Application.OpenURL("http://" + WeURL + "/assets/ddashboard.php?id=" + ItemID.ToString());
		Running = false;
	}
}
