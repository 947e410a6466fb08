using UnityEngine;
using System.Collections;

/// <summary>
/// Places an asset where the user clicks, on the main camera. Once enabled with ARDIID (and
/// ToRelocate when the asset is in the scene; otherwise a cube stands in for it) the asset follows
/// the mouse over the scene's colliders. A left click saves the spot with /api/setlocation, and
/// Escape puts it back. With ChangeModelWhenDone the appearance editor opens next.
/// </summary>
public class AssetPlacementUI : MonoBehaviour, EscapableAction
{
	public int ARDIID;
	public GameObject ToRelocate;
	public bool ChangeModelWhenDone = false;

	GameObject Moving;
	Vector3 OldPosition;
	Collider[] Off;
	int Started;
	bool Saving = false;

	// Set up on the first frame enabled, so a component added and disabled by a scene does nothing.
	void Begin()
	{
		Moving = ToRelocate;
		if (Moving == null)
		{
			Moving = GameObject.CreatePrimitive(PrimitiveType.Cube);
			Moving.name = "New Asset " + ARDIID;
		}
		OldPosition = Moving.transform.position;
		// The asset's own colliders would catch the ray, so they are off while it moves.
		Off = Moving.GetComponentsInChildren<Collider>();
		foreach (Collider C in Off) C.enabled = false;
		// The click that started placement is not a place click.
		Started = Time.frameCount;
		if (Escapable.Esc != null) Escapable.AddEscapable(this, true);
	}

	void Update()
	{
		if (Saving) return;
		if (Moving == null) Begin();

		Ray R = Camera.main.ScreenPointToRay(Input.mousePosition);
		RaycastHit Hit;
		// Over no collider the asset stays at its height.
		float Enter;
		bool Over = Physics.Raycast(R, out Hit, 50000f);
		if (!Over && new Plane(Vector3.up, OldPosition).Raycast(R, out Enter)) { Over = true; Hit.point = R.GetPoint(Enter); }
		if (Over)
		{
			Moving.transform.position = Hit.point;
			if (Input.GetMouseButtonDown(0) && Time.frameCount > Started && !ControlSystem.ConsumedMouseInput())
			{
				ControlSystem.ConsumeMouseInput();
				End();
				Saving = true;
				StartCoroutine(Save());
			}
		}
	}

	void OnGUI()
	{
		if (Moving != null && !Saving)
			GUI.Label(new Rect(10, 10, 500, 25), "Click where asset " + ARDIID + " should go - Escape cancels");
	}

	void End()
	{
		foreach (Collider C in Off) if (C != null) C.enabled = true;
		if (Escapable.Esc != null) Escapable.RemoveEscapable(this);
	}

	public void Escaped()
	{
		End();
		if (ToRelocate == null) Destroy(Moving);
		else Moving.transform.position = OldPosition;
		Moving = null;
		enabled = false;
	}

	static string Shave(Vector3 V)
	{
		string S = V.ToString();
		return S.Substring(1, S.Length - 2);
	}

	/// <summary>
	/// The same form EditorMode sends: the site position (Z up, shifted by the environment
	/// offset), the Euler rotation and the scale against the imported size.
	/// </summary>
	IEnumerator Save()
	{
		OptimisedEnvBuild Builder = FindObjectOfType<OptimisedEnvBuild>();
		EnvironmentConstraints EC = DataCore.GetCore().GetComponent<EnvironmentConstraints>();
		ARDIServer Srv = DataCore.GetCore().GetComponent<ARDIServer>();

		Vector3 P = Moving.transform.position;
		double OX = EC != null ? EC.OffsetX : 0, OY = EC != null ? EC.OffsetY : 0;
		float Y = (Builder != null && Builder.InvertY) ? (float)OY - P.z : (float)OY + P.z;
		Vector3 Scale = Moving.transform.lossyScale;
		OriginalScaling OS = Moving.GetComponent<OriginalScaling>();
		if (OS != null)
			Scale = new Vector3(Scale.x / OS.OriginalScale.x, Scale.y / OS.OriginalScale.y, Scale.z / OS.OriginalScale.z);

		WWWForm WF = new WWWForm();
		WF.AddField("id", ARDIID);
		WF.AddField("position", Shave(new Vector3((float)OX + P.x, Y, P.y)));
		WF.AddField("rotation", Shave(Moving.transform.rotation.eulerAngles));
		WF.AddField("scale", Shave(Scale));
		WF.AddField("offsets", string.Empty);
		WWW www = new WWW("http://" + Srv.WebURL + "/api/setlocation", WF);
		yield return www;
		Debug.Log("Placed asset " + ARDIID + " - " + www.text);

		Saving = false;
		enabled = false;
		if (ToRelocate != null)
		{
			// The new spot is the editor's revert point from now on.
			EditorMode EM = FindObjectOfType<EditorMode>();
			if (EM != null) EM.ConfirmChanges();
			Moving = null;
			yield break;
		}
		Destroy(Moving);
		Moving = null;

		if (ChangeModelWhenDone)
		{
			InterScene IS = InterScene.Get();
			IS.FocusAsset = ARDIID;
			IS.AssetNumber = Builder != null ? Builder.AroundAsset : ARDIID;
			IS.ServerURL = Srv.WebServerURL;
			IS.Username = Srv.Username;
			IS.Password = Srv.Password;
			Application.LoadLevel("ModelAppearance");
		}
		else if (Builder != null)
		{
			// Built again, so the asset shows with its own model at the saved spot.
			Builder.ReloadAround(Builder.AroundAsset.ToString(), "placed asset " + ARDIID);
		}
	}
}
