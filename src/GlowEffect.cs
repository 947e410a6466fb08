using UnityEngine;

/// <summary>
/// The camera's glow image effect, switched on by display modes with a glowing style; while it is
/// enabled the camera's picture glows.
/// </summary>
public class GlowEffect : MonoBehaviour
{
}
