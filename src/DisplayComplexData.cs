using UnityEngine;

/// <summary>
/// Base of components that colour themselves from many values (heat maps). They report their own
/// Minimum and Maximum into the display mode's range and get the range in use back through
/// ViewMinimum and ViewMaximum, with UpdateRequired when it changes.
/// </summary>
public abstract class DisplayComplexData : MonoBehaviour
{
	public float Minimum;
	public float Maximum;
	public float ViewMinimum;
	public float ViewMaximum;
	// Must not be empty: the display mode reads its first character.
	public string Format = "{0}";

	public string MinimumAsString()
	{
		return string.Format(Format, string.Format("{0:0}", Minimum));
	}
	public string MaximumAsString()
	{
		return string.Format(Format, string.Format("{0:0}", Maximum));
	}

	public virtual void UpdateRequired()
	{
	}
}
