/*
 * Splits the slider value, counted in seconds, into hours, minutes and seconds for the time
 * control, and shows them as zero-padded text.
 */
using UnityEngine;
using UnityEngine.UI;


public class TimeSliderControl : MonoBehaviour {

	public TimeControlUI TimeControl;

	public Slider Slide;
	public Text Txt;

	public void SetTiming()
	{
		int h = (int)(Slide.value / 3600);
		int m = ((int)(Slide.value - (h * 3600))) / 60;
		int s = (int)Slide.value - ((h*3600) + (m*60));

		string c = string.Empty;

		if (h < 10)
			c += "0";
		c += h+":";
		if (m < 10)
			c += "0";
		c += m;
		// Seconds show only when non-zero: 3725 gives "01:02:05", but 3720 gives "01:02".
		if (s > 0)
		{
			if (s < 10)
				c += ":0"+s;
			else
				c += ":"+s;
		}

		TimeControl.SetTime(h, m, s);
		Txt.text = c;
	}
}
