using UnityEngine;

/// <summary>
/// Marks an asset whose relationship links are drawn along stored paths.
/// </summary>
public class RelationshipPathUser : MonoBehaviour
{
}
