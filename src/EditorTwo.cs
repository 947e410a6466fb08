using UnityEngine;

/// <summary>
/// The web editor's selection, on the main camera: an asset chosen by the host page is selected
/// and framed, and for a user signed in as an editor it opens in EditorMode's move mode.
/// </summary>
public class EditorTwo : MonoBehaviour
{
	public EditorMode Editor;

	public void Select(GameObject G)
	{
		VEMouseUI UI = GetComponent<VEMouseUI>();
		if (UI != null) UI.Select(G, "Values", true);
		scriptperspective.Standalone(G, "auto");

		ARDIServer Srv = DataCore.GetCore().GetComponent<ARDIServer>();
		if (Editor != null && Srv != null && Srv.IsEditor)
			Editor.SetMode(EditorMode.EditingMode.Translate);
	}
}
