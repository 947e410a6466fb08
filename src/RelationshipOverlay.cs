using UnityEngine;

/// <summary>
/// Added to the main camera while relationships are drawn; it holds the skin for their overlay.
/// </summary>
public class RelationshipOverlay : MonoBehaviour
{
	public GUISkin OverlaySkin;
}
