/*
 * Passes the stored origin object to the alarm view when activated.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIAlarmButton : MonoBehaviour {

	public AlarmUI Alms;
	public GameObject Origin;

	public void Activate()
	{
		Alms.View(Origin);
	}
}
