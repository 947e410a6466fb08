using UnityEngine;

/// <summary>
/// Ties a built object to its server asset. Secondary marks a part that shares its parent's asset
/// ID; Searchable puts the object in the search index.
/// </summary>
public class Identity : MonoBehaviour
{
    public string Name = string.Empty;
    public string Description = string.Empty;
    public int ARDIID;
    public bool Searchable;
    public bool Secondary;
    // Where a viewer stands, relative to the object, when sent to look at it.
    public Vector3 ViewOffset = Vector3.zero;
}
