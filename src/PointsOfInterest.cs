using System;
using UnityEngine;

/// <summary>
/// A named viewpoint listed by MapUI; Location[0] is the place the camera goes to.
/// </summary>
[Serializable]
public class PointsOfInterest
{
    public Transform[] Location;
    public string Name;
}
