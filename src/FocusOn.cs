using UnityEngine;

/// <summary>
/// Frames this object with the camera from the given angle and leaves the camera there.
/// </summary>
public class FocusOn : Interaction
{
	public string Angle = "auto";

	public FocusOn()
	{
		Name = "Focus";
	}

	public override void Interact(Interactor I)
	{
		scriptperspective.Standalone(gameObject, Angle);
		Running = false;
	}

	public override bool isReady()
	{
		return true;
	}
}
