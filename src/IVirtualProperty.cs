using UnityEngine;

/// <summary>
/// A core component that derives extra read-only values for an asset, e.g. its grid position.
/// </summary>
public interface IVirtualProperty
{
	VProp[] GetVProperty(GameObject G, int ID);
}
