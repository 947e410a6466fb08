using UnityEngine;

/// <summary>
/// Marks an object as the carrier (pipe, cable tray) of links of the named relationship.
/// </summary>
public class RelationshipConduit : MonoBehaviour
{
	public string Relationship = string.Empty;
}
