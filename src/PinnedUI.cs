/*
 * Keeps a list of pinned shared variables and draws each one as a clone of a measurement or
 * enumeration template, stacked 45 units apart in a scroll view. RefreshList rebuilds every row
 * whenever a pin is added or removed, or the panel opens or is restored. It records each row's
 * Value text on its pin, and while BG is active, Update rewrites that text every frame from the
 * variable.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PinnedUI : UITransition
{
	public GameObject MeasurementButton;
	public GameObject EnumButton;

	public Image AlarmButton;

	/// <summary>
	/// Txt is filled by RefreshList with the row's Value text, so Update can refresh it.
	/// </summary>
	class MyPin
	{
		public SharedVariable Var;
		public string LongName;
		public enum PinStyle { measurement, enumeration };
		public PinStyle Style;
		public Text Txt;
		public Identity ID;
	}

	public ToggleSet Toggle;

	List<MyPin> Pins = new List<MyPin> ();

	public GameObject BG;

	public static PinnedUI Instance = null;

	/// <summary>
	/// Climbs the parents until an Identity is found; returns null when the root has none.
	/// </summary>
	Identity GetIdentity(GameObject G)
	{
		Identity I = G.GetComponent<Identity> ();
		if (I == null) {
			if (G.transform.parent!=null) {
				return GetIdentity (G.transform.parent.gameObject);
			} else {
				return null;
			}
		} else {
			return I;
		}
	}
	/// <summary>
	/// Returns true if the variable is now pinned, false if it was just removed.
	/// </summary>
	public bool ToggleTag(SharedVariable Var)
	{
		// is it in the list?
		for (int i = 0; i < Pins.Count; i++)
		{
			if (Pins[i].Var == Var)
			{
				Pins.RemoveAt (i);
				RefreshList();
				return false;
			}
		}

		AddTag (Var);
		return true;
	}

	public void AddTag(SharedVariable Var)
    {
		for (int i = 0; i < Pins.Count; i++) {
			if (Pins [i].Var == Var) {
				return;
			}
		}

		MyPin MP = new MyPin();
		MP.Style = MyPin.PinStyle.measurement;
		// A format starting with '|' selects the enumeration template.
		if (Var.Format [0] == '|') { MP.Style = MyPin.PinStyle.enumeration;}
		MP.Var = Var;
        MP.LongName = Var.gameObject.name;

        MP.ID = GetIdentity(Var.gameObject);
		Pins.Add (MP);

		RefreshList ();
		// Switches to the Pins tab only when the first pin arrives.
		if (Pins.Count == 1) {
			Toggle.ToggleTo ("Pins");
		}
	}

	public void RefreshList()
	{
		int count = 0;
		int ListEntries = 0;

		EraseList ();
		Debug.Log ("----PREPARING LIST----");

		for (int i = 0; i < Pins.Count; i++) {
			MyPin P = Pins [i];
			GameObject Base = MeasurementButton;
			if (P.Style == MyPin.PinStyle.enumeration) { Base = EnumButton; }
			GameObject NewObject = Instantiate<GameObject> (Base);
			NewObject.transform.SetParent (MeasurementButton.transform.parent, false);
			ARDIServer ARS = DataCore.GetCore ().GetComponent<ARDIServer> ();

			Text[] T = NewObject.GetComponentsInChildren<Text> ();
			foreach (Text TB in T) {
				if (TB.name == "Name") {
					string Name = P.Var.Name;
					// A name with exactly one hyphen is reordered, so "Site-Temp" shows as "Temp (
					// Site ) "; other names are shown unchanged.
					string[] Des = Name.Split ('-');
					if (Des.Length == 2) {
						Name = Des [1] + " ( " + Des [0] + " ) ";
					}
					TB.text = Name;
					PinButton PN = TB.gameObject.GetComponent<PinButton> ();
					if (PN != null) {
						PN.Var = P.Var;
					}
				}
				if (TB.name == "Location" && P.ID != null) {
					// Only filled in when the variable has an Identity ancestor.
					TB.text = P.ID.Name;
					URLButton UB = TB.gameObject.GetComponent<URLButton> ();
					UB.URL = "+" + P.ID.ARDIID;
				}
				if (TB.name == "Value") {
					TB.text = P.Var.AsString ();
					Pins [i].Txt = TB;
					P.Txt = TB;
					URLButton UB = TB.gameObject.GetComponent<URLButton> ();
					if (P.ID != null) {
						// Built only when an Identity exists, from the server's web address, the
						// asset id and the property id looked up by the variable name.
						UB.URL = "http://" + ARS.WebURL + "/chart/trend/live/" + P.ID.ARDIID + "/" + ARS.GetPropertyFromName (P.Var.Name).ID;
					}
				}
			}

			// SetParent with false keeps the template's local position, so row i sits 45·i below
			// the template.
			NewObject.transform.localPosition = new Vector3 (0, -count * 45, 0) + NewObject.transform.localPosition;

			NewObject.SetActive (true);

			count++;
			ListEntries++;
		}
		// Only lists longer than four rows resize the content: six rows give a height of 2·46 =
		// 92, and the view scrolls back to the top.
		if (count > 4) {
			RectTransform RTS=MeasurementButton.transform.parent.gameObject.GetComponent<RectTransform>();
			RTS.sizeDelta = new Vector2 (0, (count-4) * 46);
			ScrollRect SR = MeasurementButton.transform.parent.parent.GetComponent<ScrollRect> ();
			SR.verticalNormalizedPosition = 1;
		}
	}

	private void Update()
	{
		// Values refresh only while the background is visible.
		if (BG.activeInHierarchy == true) {
			for (int i = 0; i < Pins.Count; i++) {
			if (Pins [i].Txt.text != null) {
				Pins [i].Txt.text = Pins [i].Var.AsString ();
				}
			}
		}
	}

	public void View(GameObject GO)
	{
		Identity ID = GO.GetComponent<Identity> ();
		scriptperspective.Standalone (GO, "auto");
		VEMouseUI VM = Camera.main.GetComponent< VEMouseUI> ();
		VM.Select (GO, "Values",true);
	}

	void EraseList()
	{
		int children = MeasurementButton.transform.parent.childCount;
		// Both templates are kept; since Destroy is deferred, iterating over the original child
		// count is stable.
		for (int i = 0; i < children; i++) {
			GameObject O=MeasurementButton.transform.parent.GetChild (i).gameObject;
			if (O == MeasurementButton) {
				continue;
			}
			if (O == EnumButton) {
				continue;
			}
			Destroy (O);
		}
	}
	protected override void UIIn()
	{
		// The rows are rebuilt before the transition so the panel opens showing current pins.
		RefreshList ();
		base.UIIn();
	}
	protected override void UIRestore()
	{
		RefreshList ();
		base.UIRestore ();
	}
	// Use this for initialization
	void Start () {
		// Publishes this component through the static Instance.
		Instance = this;
	}

}
