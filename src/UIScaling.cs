/*
 * Computes a UI scale factor from screen DPI and a zoom level saved in PlayerPrefs, and reports
 * the screen size in scaled units.
 */
using UnityEngine;

public class ScaleDetails
{
	// Settings
	public float Scaling = 1f;
	public float ScreenWidth = Screen.width;
	public float ScreenHeight = Screen.height;

	public float Offset(float Off)
	{
		return Off/Scaling;
	}
}

public class UIScaling
{
	public static float ZoomLevel = 1f;
	static UIScaling()
	{
		if(PlayerPrefs.HasKey("ZoomLevel"))
		{
			ZoomLevel = PlayerPrefs.GetFloat("ZoomLevel");
		}
	}
	
	public static ScaleDetails Scale(float xbase, float ybase)
	{
		ScaleDetails SD = new ScaleDetails();
		
		// At 192 DPI and zoom 1 the factor is 2, so a 1920-pixel-wide screen reports 960; a DPI of
		// 0 counts as a factor of 1.
		float scaling = Screen.dpi/96.0f;
		
		if(Screen.dpi == 0)
		{
			scaling = 1;
		}
		
		scaling *= ZoomLevel;
		
		// Translating to the base point, scaling, then translating back makes GUI content scale
		// about (xbase, ybase) rather than the screen corner.
		GUI.matrix = Matrix4x4.TRS(new Vector3(xbase, ybase, 0.0f), Quaternion.identity, new Vector3 (1.0f, 1.0f, 1.0f));
		GUI.matrix*= Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3 (scaling, scaling, 1.0f));
		GUI.matrix*= Matrix4x4.TRS(new Vector3(-xbase, -ybase, 0.0f), Quaternion.identity, new Vector3 (1.0f, 1.0f, 1.0f));
		
		SD.Scaling = scaling;
		SD.ScreenWidth = Screen.width/scaling;
		SD.ScreenHeight = Screen.height/scaling;
		
		return SD;
	}
	
	public static ScaleDetails ScaleDetail()
	{
		ScaleDetails SD = new ScaleDetails();
		
		// Uses a 160 DPI baseline and leaves GUI.matrix untouched.
		float scaling = Screen.dpi/160.0f;
		
		if(Screen.dpi == 0)
		{
			scaling = 1;
		}
		
		scaling *= ZoomLevel;
		
		SD.Scaling = scaling;
		SD.ScreenWidth = Screen.width/scaling;
		SD.ScreenHeight = Screen.height/scaling;
		
		return SD;
	}

	public static float SliderBarPercentage(ScaleDetails SD, float xoffset, float width, float pointer)
   	{
   		// Example: scaling 2, offset 10, width 100 and pointer 120 give (120 - 20) / 200 = 0.5.
   		return (pointer-xoffset*SD.Scaling)/(width*SD.Scaling);
   	}
	
}
