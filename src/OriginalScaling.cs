using UnityEngine;

/// <summary>
/// The scale an asset had before the server's scale was applied, so saved scales stay ratios.
/// </summary>
public class OriginalScaling : MonoBehaviour
{
    public Vector3 OriginalScale = Vector3.one;
}
