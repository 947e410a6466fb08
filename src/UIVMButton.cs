/*
 * Activation hands the mode name, the mode string and this game object to the vision mode
 * selector.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIVMButton : MonoBehaviour {

	public VisionModeUI VMUI;
	public string VMName = string.Empty;
	public string VMMode = string.Empty;

	public void Activate()
	{
		VMUI.SelectDisplayMode(VMName, VMMode, gameObject);
	}
	public void DeActivate()
	{
	}
}
