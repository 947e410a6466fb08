using UnityEngine;

/// <summary>
/// Marks a part of the scene (a building, a floor) that can be hidden as a whole while a display
/// mode runs; enabled is the user's shown/hidden choice.
/// </summary>
public class DisplayRegion : MonoBehaviour
{
	public string Name = string.Empty;
}
