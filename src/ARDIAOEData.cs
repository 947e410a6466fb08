using UnityEngine;

/// <summary>
/// An asset's area of effect, used when its display mode's property is marked for areas of effect.
/// </summary>
public class ARDIAOEData : MonoBehaviour
{
	public float Radius = 1.0f;
	public bool DontCluster = false;
}
