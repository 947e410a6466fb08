/*
 * Activation forwards the stored object name, the orientation and this game object to the
 * perspective UI.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPerspective : MonoBehaviour {

	public PerspectiveUI PUI;

	public string ObjectName = string.Empty;
	public string Orientation = string.Empty;

	public void Activate()
	{
		PUI.Set(ObjectName, Orientation, gameObject);
	}
}
