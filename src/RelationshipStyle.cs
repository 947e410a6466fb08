using System;

/// <summary>
/// An inspector entry of RelationshipVis's visualisation styles (none are read yet).
/// </summary>
[Serializable]
public class RelationshipStyle
{
}
