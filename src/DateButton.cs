using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A day cell of the time control's calendar; clicking it picks the day its text shows ("01".."31").
/// </summary>
public class DateButton : MonoBehaviour
{
	public TimeControlUI TimeControl;

	public void SaveThisDate()
	{
		TimeControl.SetDay(GetComponent<Text>().text);
	}
}
