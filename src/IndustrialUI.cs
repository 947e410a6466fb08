using UnityEngine;

/// <summary>
/// The user's current selection on the main camera, and the special mode the viewer is in (the
/// relationship walker). VEMouseUI adds the mouse and the asset panel.
/// </summary>
public class IndustrialUI : MonoBehaviour
{
	public enum SpecialModes { none, walker }

	public SpecialModes CurrentMode { get; set; }

	protected GameObject Selected;

	public bool HasSelection
	{
		get { return Selected != null; }
	}

	public GameObject GetSelection()
	{
		return Selected;
	}

	/// <summary>
	/// Selects G; Mode names the panel tab to show ("Values", "Actions", "Relationships") and Open
	/// whether a panel is shown at all.
	/// </summary>
	public virtual void Select(GameObject G, string Mode = "Values", bool Open = true)
	{
		Selected = G;
	}

	public virtual void Deselect()
	{
		Selected = null;
	}

	/// <summary>
	/// Selects G with its actions in view.
	/// </summary>
	public void InteractWith(GameObject G)
	{
		Select(G, "Actions", true);
	}
}
