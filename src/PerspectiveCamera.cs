/*
 * Relays this camera entry's details to a PerspectiveUI, either to switch to that camera or to
 * delete it along with this object.
 */
using UnityEngine;

public class PerspectiveCamera : MonoBehaviour {

	public PerspectiveUI.CameraDetails Detail;
	public PerspectiveUI UI;
	public void SwitchToCamera(){
          
		UI.ActivateCamera(this.Detail, false);
	}

	public void EraseCamera(){
		UI.DeleteCamera(this.Detail, this.gameObject);
	}
}
