using UnityEngine;

/// <summary>
/// Mouse selection on the main camera: a click (not a drag) on an asset selects it and opens its
/// quick-view panel, a copy of QuickView placed beside it; a click on nothing deselects. In the
/// relationship walker a click refocuses the walker on the asset instead.
/// </summary>
public class VEMouseUI : IndustrialUI
{
	public NewUIMode QuickView;
	// Further than this many pixels between press and release is a drag, which moves the camera.
	public float ClickDistance = 5;

	NewUIMode Panel;
	bool Hidden;
	Vector3 DownAt;

	void Update()
	{
		if (Input.GetMouseButtonDown(0))
			DownAt = Input.mousePosition;
		if (Hidden || !Input.GetMouseButtonUp(0) || (Input.mousePosition - DownAt).magnitude > ClickDistance)
			return;
		Camera Cam = GetComponent<Camera>();
		if (Cam == null)
			Cam = Camera.main;
		RaycastHit Hit;
		Identity I = null;
		if (Physics.Raycast(Cam.ScreenPointToRay(Input.mousePosition), out Hit))
			I = Primary(Hit.collider.gameObject);
		if (I == null)
		{
			// A click on an on-screen control (hotControl) over empty space keeps the selection.
			if (CurrentMode == SpecialModes.none && GUIUtility.hotControl == 0)
				Deselect();
			return;
		}
		// Objects that are no server asset, such as the layout's relationship pointers, run their
		// action at once.
		if (I.ARDIID == 0)
		{
			Interactor In = new Interactor(I.gameObject);
			if (In.IList.Count > 0)
				In.IList[0].Interact(In);
			return;
		}
		if (CurrentMode == SpecialModes.walker)
		{
			RelationshipDetails RD = DataCore.GetCore().GetComponent<RelationshipDetails>();
			if (RD.Target != I.gameObject)
			{
				Select(I.gameObject, "Relationships", false);
				RD.RefocusOn(I.gameObject);
			}
			return;
		}
		Select(I.gameObject, "Values", true);
	}

	/// <summary>
	/// The nearest Identity at or above G that is not a part of another asset.
	/// </summary>
	static Identity Primary(GameObject G)
	{
		for (Transform T = G.transform; T != null; T = T.parent)
		{
			Identity I = T.GetComponent<Identity>();
			if (I != null && !I.Secondary)
				return I;
		}
		return null;
	}

	public override void Select(GameObject G, string Mode = "Values", bool Open = true)
	{
		if (Panel != null && (G != Selected || Open))
			Destroy(Panel.gameObject);
		base.Select(G, Mode, Open);
		if (!Open || G == null || QuickView == null)
			return;
		GameObject P = (GameObject)Instantiate(QuickView.gameObject);
		P.transform.SetParent(QuickView.transform.parent, false);
		P.SetActive(!Hidden);
		Panel = P.GetComponent<NewUIMode>();
		Panel.Ident = G.GetComponent<Identity>();
		Panel.ChangeUIMode(Mode);
	}

	public override void Deselect()
	{
		if (Panel != null)
			Destroy(Panel.gameObject);
		Panel = null;
		base.Deselect();
	}

	/// <summary>
	/// Hides the panel and stops mouse selection (while an editor has the mouse); the selection stays.
	/// </summary>
	public void HideControls()
	{
		Hidden = true;
		if (Panel != null)
			Panel.gameObject.SetActive(false);
	}

	public void ShowControls()
	{
		Hidden = false;
		if (Panel != null)
			Panel.gameObject.SetActive(true);
	}
}
