using UnityEngine;

/// <summary>
/// Hides and shows the indicators layer of the PropertyDisplay, as its toggle button does.
/// </summary>
public class IndicatorVis
{
	static PropertyDisplay Display()
	{
		if (PropertyDisplay.Instance != null)
			return PropertyDisplay.Instance;
		return DataCore.GetCore().GetComponent<PropertyDisplay>();
	}

	public static bool IsVisible()
	{
		PropertyDisplay P = Display();
		return P != null && P.IndicatorsOn;
	}

	public static void On()
	{
		PropertyDisplay P = Display();
		if (P != null && !P.IndicatorsOn)
			P.ToggleVisionOption(PropertyDisplay.VisionOption.indicators);
	}

	public static void Off()
	{
		PropertyDisplay P = Display();
		if (P != null && P.IndicatorsOn)
			P.ToggleVisionOption(PropertyDisplay.VisionOption.indicators);
	}
}
