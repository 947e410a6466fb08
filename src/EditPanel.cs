/*
 * Routes editor button presses to the edit controller's modes and hands the selected asset to
 * other scenes. Before loading a scene by name, the two scene launchers copy the selection's
 * ARDIID, the builder's AroundAsset and the server URL and login onto the InterScene object. Save
 * and cancel finish the edit on the controller before clearing the mode. A single tooltip object
 * is shown or hidden for the panel's buttons.
 */
using UnityEngine;
using UnityEngine.UI;

public class EditPanel : MonoBehaviour {

	public EditorMode EditController;
	public OptimisedEnvBuild Builder;
	public GameObject TTControl;
	private float LastChange = -1;
	public void StartMoving( ) {
		EditController.SetMode( EditorMode.EditingMode.Translate);			
	}
	
	public void StartAnimating( ) {
		InterScene IS = InterScene.Get();
		// Needs a current selection carrying an Identity component.
		IS.FocusAsset = EditController.UserInterface.GetSelection().GetComponent<Identity>().ARDIID;
		IS.AssetNumber = Builder.AroundAsset;
		ARDIServer Serv = DataCore.GetCore().GetComponent<ARDIServer>();		
		IS.ServerURL = Serv.WebServerURL;
		IS.Username = Serv.Username;
		IS.Password = Serv.Password;
		Application.LoadLevel("ModelTweak");	
	}
	
	public void StartChangeAppearance( ) {
		InterScene IS = InterScene.Get();
		IS.FocusAsset = EditController.UserInterface.GetSelection().GetComponent<Identity>().ARDIID;
		IS.AssetNumber = Builder.AroundAsset;
		ARDIServer Serv = DataCore.GetCore().GetComponent<ARDIServer>();		
		IS.ServerURL = Serv.WebServerURL;
		IS.Username = Serv.Username;
		IS.Password = Serv.Password;
		Application.LoadLevel("ModelAppearance");
	}
	
	
	public void StartRelocating() {
		EditController.SetMode( EditorMode.EditingMode.Relocate);			
	}

	public void Tooltip( string S) {
		if ( S != string.Empty) {
			TTControl.SetActive(true);		
			Text t = TTControl.GetComponentInChildren<Text>();
			t.text = S;
			LastChange = Time.time;
		} 
		
		if ( S == string.Empty) {
			// Time.time does not change within a frame. A hide arriving in the same frame as a
			// show is therefore dropped, and a hover moving between two buttons keeps the new
			// text.
			if ( LastChange == Time.time) {
				return;
			}
			TTControl.SetActive(false);			   
		}
			
	}

	
	public void StartScaling() {
		EditController.SetMode( EditorMode.EditingMode.Scale);			
	}
	
	public void StartRotating() {
		EditController.SetMode( EditorMode.EditingMode.Rotate);			
	}
	
	public void StartLinking( ) {
		EditController.SetMode( EditorMode.EditingMode.Connect);
		
	}

	public void StartCopying() {
		EditController.SetMode( EditorMode.EditingMode.Copy);
		
	}
	
	
	public void StopEditing ( ) {
		EditController.Revert();
		EditController.SetMode( EditorMode.EditingMode.None);		
	}

	public void SaveEditing( ) {
		EditController.Save();
		EditController.SetMode( EditorMode.EditingMode.None);		
	}
	
}
