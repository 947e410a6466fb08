using UnityEngine;

/// <summary>
/// This object will be pointed at by the pointer overlay, using 2D graphics (not lines).
/// 
/// It will also display information in the overlay when it is active, if configured as such.
/// </summary>
public class PointerObject : MonoBehaviour {

	/// <summary>
	/// Name and Desc are set by whoever adds the pointer.
	/// </summary>
	public string Name = string.Empty;
	public string Desc = string.Empty;
	public Color Colour = Color.white;
	/// <summary>
	/// World-space offset added to the object's position before projecting to the screen.
	/// </summary>
	public Vector3 Offset = Vector3.zero;

}
