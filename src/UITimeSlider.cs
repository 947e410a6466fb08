/*
 * Turns a drag across this control's width into a time of day, shows it as H:MM and sends the hour
 * and minute, with seconds fixed at zero, to the time control.
 */
using UnityEngine;

using System;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UITimeSlider : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler
{
	public TimeControlUI UI;

	void UpdatePerc(Vector2 Position)
	{
		RectTransform RT = gameObject.GetComponent<RectTransform>();
		Vector2 Local;
		RectTransformUtility.ScreenPointToLocalPointInRectangle(RT, Position, null, out Local);
		float Per = (Local.x - RT.rect.xMin) / RT.rect.width;
		if (Per < 0)
			Per = 0;
		// A position past the right edge clamps to 0.995, not 1, so the time stays before
		// midnight: 0.995 × 86400 steps down to 85965 seconds, shown as 23:52.
		if (Per > 1)
			Per = 0.995f;

		// Rounds down to five-second steps, so 0.5 gives 43200 seconds, which is 12:00.
		int Seconds = ((int)(Per * 86400) / 5) * 5;

		DateTime Now = DateTime.Now;
		DateTime Midnight = new DateTime(Now.Year, Now.Month, Now.Day, 0, 0, 0);
		Midnight = Midnight.AddSeconds(Seconds);

		string Text = Midnight.Hour+":"+Midnight.Minute.ToString("00");

		Text TI = gameObject.GetComponent<Text>();
		TI.text = Text;
		UI.SetTime(Midnight.Hour, Midnight.Minute, 0);
	}

	// IBeginDragHandler, IEndDragHandler and IDragHander Implementation
	public void OnEndDrag(PointerEventData eventData)
	{
		UpdatePerc(eventData.position);
	}
	public void OnDrag(PointerEventData eventData)
	{
		UpdatePerc(eventData.position);
	}
	public void OnBeginDrag(PointerEventData eventData)
	{
		UpdatePerc(eventData.position);
	}

	void Start ()
	{
	
	}
}
