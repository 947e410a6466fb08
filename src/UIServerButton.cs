/*
 * Opening reconnects when a server is already connected and connects otherwise, then closes the
 * browser; deleting removes the URL and refreshes the list.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIServerButton : MonoBehaviour {

	public ServerBrowser Brw;

	public string ServerURL = string.Empty;

	public void OpenServer()
	{
		ARDIServer ARDIServer = DataCore.GetCore().GetComponent<ARDIServer>();
		if(ARDIServer.Connected)
		{
			ARDIServer.Reconnect(ServerURL);
		}
		else
			ARDIServer.Connect(ServerURL);
		Brw.CloseBrowser();
	}
	public void DeleteServer()
	{
		Brw.RemoveServer(ServerURL);
		Brw.RefreshList();
	}
}
