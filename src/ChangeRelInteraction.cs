using UnityEngine;

/// <summary>
/// On a pointer of the layout ring: lays the focused asset out again along Relationship.
/// </summary>
public class ChangeRelInteraction : Interaction
{
	public string Relationship = string.Empty;

	public override void Interact(Interactor I)
	{
		DynamicLayoutManager DLM = DataCore.GetCore().GetComponent<DynamicLayoutManager>();
		// -1 keeps the asset that is in focus now.
		DLM.FocusOn(-1, Relationship);
		Running = false;
	}

	public override bool isReady()
	{
		return true;
	}
}
