using UnityEngine;

/// <summary>
/// On the main camera: the object whose UI (PerspectiveUI) steers this camera.
/// </summary>
public class ControlledBy : MonoBehaviour
{
	public GameObject Obj;
}
