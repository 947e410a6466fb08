using UnityEngine;

/// <summary>
/// Marks an asset as an isolation point for the named relationship (energy line).
/// </summary>
public class IsolationPoint : MonoBehaviour
{
    public enum IsoStatus
    {
        Unknown,
        Isolated,
        Live
    }

    public string Relationship = string.Empty;
    public IsoStatus Status = IsoStatus.Unknown;
}
