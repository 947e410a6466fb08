/*
 * Forwards its inspector fields to PinList: PinProperty adds a pin fed by Code, and UnpinProperty
 * removes the pin with that code.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public class PinThis : MonoBehaviour {
	public string Code = string.Empty;
	public string PropertyName = string.Empty;
	public string Format = string.Empty;
	public string ARDIID = string.Empty;

	public void PinProperty()
	{
		PinList.AddPin (PropertyName,Code,Format,ARDIID);
	}

	public void UnpinProperty()
	{
		PinList.RemovePin (Code);
	}
}
