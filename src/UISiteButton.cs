/*
 * Logs the site URL, connects the core server component to it, then closes the site browser.
 */
using UnityEngine;

public class UISiteButton : MonoBehaviour {

	public SiteBrowser Brw;

	public string ServerURL = string.Empty;

	public void OpenServer()
	{
		Debug.Log("Opening Site: "+ServerURL);
		ARDIServer ARDIServer = DataCore.GetCore().GetComponent<ARDIServer>();
		ARDIServer.ConnectSite(ServerURL);
		Brw.CloseBrowser();
	}
}
