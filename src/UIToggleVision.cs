/*
 * Toggles a vision option on the property display and shows the returned state on the button,
 * through its colours and the On/Off word in its label.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

public class UIToggleVision : MonoBehaviour {

	public PropertyDisplay.VisionOption VO;

	bool WasEnabled = true;

	public void SetState(bool Enabled)
	{
		Color C = Color.white;
		if (!Enabled)
			C = Color.grey;

		Button B = gameObject.GetComponent<Button>();
		// Fields not copied from the button, such as the fade duration, keep the zeroed values of
		// a new struct.
		ColorBlock CB = new ColorBlock();
		CB.pressedColor = B.colors.pressedColor;
		CB.highlightedColor = C;
		CB.disabledColor = B.colors.disabledColor;
		CB.normalColor = C;
		CB.colorMultiplier = 1;
		B.colors = CB;

		Text Txt = gameObject.GetComponentInChildren<Text>();
		if (Enabled)
		{
			Txt.text = Txt.text.Replace("Off", "On");
		}
		else
		{
			Txt.text = Txt.text.Replace("On", "Off");
		}
	}

	public void Toggle()
	{
		bool NewState = PropertyDisplay.Instance.ToggleVisionOption(VO);
		SetState(NewState);
	}
}
