using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// Lists the current alarms as buttons cloned from a template, 46 units apart; a button views its
/// alarm's object.
/// </summary>
public class AlarmUI : MonoBehaviour {

	public GameObject AlarmList;
	public GameObject AlarmButton;

	AlarmManager Alm;
	List<AlarmDetail> Listed = new List<AlarmDetail>();

	void Start () {
		AlarmButton.SetActive(false);
	}

	void Update () {
		if (Alm == null) {
			Alm = DataCore.GetCore().GetComponent<AlarmManager>();
			if (Alm == null) return;
		}
		bool Same = Listed.Count == Alm.CurrentAlarms.Count;
		for (int i=0;Same && i<Listed.Count;i++) {
			Same = Listed[i] == Alm.CurrentAlarms[i];
		}
		if (!Same) RefreshList();
	}

	/// <summary>
	/// Rebuilds the rows in the alarm manager's order; the clones go at the end of the frame.
	/// </summary>
	public void RefreshList () {
		for (int i=AlarmList.transform.childCount-1;i>=0;i--) {
			GameObject Child = AlarmList.transform.GetChild(i).gameObject;
			if (Child != AlarmButton) Destroy(Child);
		}
		Listed = new List<AlarmDetail>(Alm.CurrentAlarms);
		for (int i=0;i<Listed.Count;i++) {
			GameObject Row = Instantiate(AlarmButton) as GameObject;
			Row.transform.SetParent(AlarmList.transform, false);
			Row.transform.GetChild(0).gameObject.GetComponent<Text>().text = Listed[i].Name;
			UIAlarmButton UAB = Row.GetComponent<UIAlarmButton>();
			UAB.Alms = this;
			UAB.Origin = Listed[i].Origin;
			Row.transform.localPosition = new Vector3(0, -i*46, 0) + Row.transform.localPosition;
			Row.SetActive(true);
		}
	}

	/// <summary>
	/// Flies the camera to the alarm's object; a text alert has none.
	/// </summary>
	public void View (GameObject Origin) {
		if (Origin != null) scriptperspective.Standalone(Origin, "auto");
	}
}
