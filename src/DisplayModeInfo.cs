using System;
using UnityEngine;

/// <summary>
/// One display (vision) mode: the measured property it colours by, how its range behaves and how
/// it is drawn. Sorted by Name, so a group comes before its "Group - Sub" modes. The defaults are
/// what a mode built in code, such as "Overview", gets.
/// </summary>
[Serializable]
public class DisplayModeInfo : IComparable<DisplayModeInfo>
{
	public enum OverlayMode { scale, none }
	public enum RangeType { floating, fixedrange, lockedrange, zeroup, zerodown, zerocenter }
	public enum ViewStyle { plain, glow }
	public enum TextureSlide { none, xaxis, yaxis }

	public string Name = string.Empty;
	public string Title = string.Empty;
	// The group this mode is a sub-mode of; empty for a mode of its own.
	public string SubModeOf = string.Empty;
	public KeyCode Hotkey = KeyCode.None;
	public Texture2D Logo;
	public Texture2D ScaleImage;
	public Texture2D DifferentialScaleImage;
	public Material VariableMaterial;
	public Material VariableMaterialUV2;
	public Material DifferentialMaterial;
	public Vector2 DefaultRange = new Vector2(0, 100);
	// Greys every object that is not coloured by the mode.
	public bool ReplaceOthers = true;
	public OverlayMode Overlay = OverlayMode.scale;
	public RangeType RangeStyle = RangeType.floating;
	public ViewStyle Style = ViewStyle.plain;
	public TextureSlide Slide = TextureSlide.none;
	public float SlideScale = 1;
	// Discrete modes colour each whole value from this table instead of the scale.
	public ColourLookup ColourLookup;

	public int CompareTo(DisplayModeInfo Other)
	{
		return string.CompareOrdinal(Name, Other.Name);
	}
}
