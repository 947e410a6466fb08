/*
 * Follows the playback engine's view time on a slider whose range widens to cover every time seen
 * since the last Reset, and turns slider changes into delayed seeks. Each Update copies the view
 * time into the slider and widens and rescales the range. It also fires a seek once SetTime's hold
 * has lasted half a second, and advances the tooltip fade that InPreview and LeftPreview start.
 * While the pointer is over the slider, the tooltip shows the time under it.
 */
using UnityEngine;
using UnityEngine.UI;

using System;

public class TimeshiftUI : MonoBehaviour {

	/// <summary>
	/// The bounds start inverted, so the first time Update sees replaces both of them.
	/// </summary>
	public System.DateTime MinRange = DateTime.MaxValue;
	public System.DateTime MaxRange = DateTime.MinValue;

	public Slider Slide;
	public RawImage Scale;

	public DateTime Current;
	public Text Tooltip;

	/// <summary>
	/// Bounds as of the last rescale; Update compares against them to notice bounds changed
	/// elsewhere, such as by Reset.
	/// </summary>
	private DateTime LastMin = DateTime.MinValue;
	private DateTime LastMax = DateTime.MinValue;

	/// <summary>
	/// Holds the Time.time at which the current fade began, or -1 when idle; TTFadeDir is 1 for
	/// fading in, -1 for fading out and 0 for idle.
	/// </summary>
	private float TTFadeAmount = -1;
	private int TTFadeDir = 0;
	private bool Tip = false;
	private string PreviousSpeed = string.Empty;

	public TimeControlUI TCUI;

	/// <summary>
	/// Holds the Time.time of a slider change awaiting its seek, or -1; HoldPoint holds the target
	/// time.
	/// </summary>
	private float HoldTimer = -1;
	private DateTime HoldPoint = DateTime.MinValue;

	void Start()
	{ }

	public void InPreview()
	{
		PreviousSpeed = TCUI.SpeedIndicator.text;
		UpdatePreview();
		Tip = true;
		TTFadeDir = 1;
		if (TTFadeAmount == -1)
		{
			TTFadeAmount = Time.time;
		}

		Tooltip.transform.parent.gameObject.SetActive(true);
	}
	public void UpdatePreview()
	{
		DateTime First = MinRange.AddSeconds(20);

		Vector2 localPoint = new Vector2();
		RectTransform rt = Slide.GetComponent<RectTransform>();
		RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, Input.mousePosition, null, out localPoint);

		// Maps the pointer's x across the slider width onto the recorded span; e.g. x at half the
		// width over a one-hour span gives MinRange plus 1800 seconds. localPoint is pivot-relative,
		// so it is measured from the rect's left edge.
		double td = (MaxRange - MinRange).TotalSeconds;
		float tt = (((localPoint.x - rt.rect.xMin) / rt.rect.width) * (float)td);

		DateTime At = MinRange.AddSeconds(tt);

		Tooltip.text = At.ToString();
	}
	public void LeftPreview()
	{
		Tip = false;
		TTFadeDir = -1;
		if (TTFadeAmount == -1)
		{
			TTFadeAmount = Time.time;
		}

		// Leaving the slider applies a pending seek at once instead of waiting out the half
		// second.
		if (HoldTimer != -1)
		{
			TCUI.MovePointer(HoldPoint);
			HoldTimer = -1;
		}
	}

	void UpdateScale()
	{
		float TD = (float)(MaxRange - MinRange).TotalSeconds;
		Slide.maxValue = TD;
		Slide.minValue = 0;

		if (Current == MaxRange)
		{
			Slide.value = TD;
		}
		else
		{
			float TS = (float)(Current - MinRange).TotalSeconds;
			Slide.value = TS;
		}
	}

	public void Reset()
	{
		MinRange = DateTime.MaxValue;
		MaxRange = DateTime.MinValue;
	}

	public void SetTime()
	{
		float TS = (float)(Current - MinRange).TotalSeconds;

		// A slider value equal to the current playback offset, such as the one Update writes each
		// frame, arms nothing.
		if (Slide.value != TS)
		{
			DateTime Go = MinRange.AddSeconds((double)Slide.value);
			if (Go != TCUI.CurrentDate)
			{
				HoldTimer = Time.time;
				HoldPoint = Go;
			}
		}
	}

	void Update()
	{
		Current = TCUI.ARDIPlaybackEngine.CurrentViewTime;

		Slide.value = (float)(Current - MinRange).TotalSeconds;

		if (HoldTimer != -1)
		{
			if ((Time.time - HoldTimer) > 0.5f)
			{
				TCUI.MovePointer(HoldPoint);
				HoldTimer = -1;
			}
		}

		if(TTFadeDir != 0)
		{
			// Elapsed time is doubled, so a fade lasts half a second; a fade-out inverts it so
			// alpha falls from 1 to 0.
			float Size = (Time.time - TTFadeAmount) * 2;
			if (Size > 1.0f)
			{
				if(TTFadeDir == -1)
				{
					Tooltip.transform.parent.gameObject.SetActive(false);
				}
				else
				{
					Tooltip.transform.parent.gameObject.SetActive(true);
				}
				TTFadeDir = 0;
				TTFadeAmount = -1;
			}
			if (TTFadeDir == -1)
				Size = 1.0f - Size;

			Tooltip.color = new Color(1, 1, 1, Size);
			Tooltip.transform.parent.GetComponent<Image>().color = new Color(0, 0, 0, Size * 0.3f);
		}

		// After Reset, the first frame takes both branches, which collapses the range onto the
		// current time.
		if (Current > MaxRange)
		{
			MaxRange = Current;
			UpdateScale();
			LastMin = MinRange;
			LastMax = MaxRange;
		}
		if (Current < MinRange)
		{
			MinRange = Current;
			UpdateScale();
			LastMin = MinRange;
			LastMax = MaxRange;
		}

		if (MinRange != LastMin)
		{
			UpdateScale();
			LastMin = MinRange;
			LastMax = MaxRange;
		}
		if (MaxRange != LastMax)
		{
			UpdateScale();
			LastMin = MinRange;
			LastMax = MaxRange;
		}

		if (Tip)
			UpdatePreview();
	}
}
