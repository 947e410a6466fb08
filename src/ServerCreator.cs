/*
 * Builds a connection string from the entered URL, putting "username:password@" in front when a
 * username is given. It then hands the string to the server component and closes the form.
 */
using UnityEngine;
using UnityEngine.UI;

public class ServerCreator : UITransition {
	public Text URL;
	public Text Username;
	public InputField Password;

	public void CloseCreator(){
		CloseUI();
	}

	public void Connect() {
		ARDIServer Srv = DataCore.GetCore().GetComponent<ARDIServer>();
		string N = URL.text;
		if (Username.text != string.Empty) {
			N = Username.text + ":" + Password.text + "@" + N;
		}
		Debug.Log("Connecting To "+URL.text);
		Srv.Connect(N);
		CloseUI();
	}
	
}
