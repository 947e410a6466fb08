using UnityEngine;

/// <summary>
/// The site frame, kept on the core object: site coordinates minus the offsets give scene
/// coordinates. YUp is false for Z-up sites; Height is the site's height for Y-down plans.
/// </summary>
public class EnvironmentConstraints : MonoBehaviour
{
    public double OffsetX;
    public double OffsetY;
    public double OffsetZ;
    public bool YUp;
    public float Height;
}
