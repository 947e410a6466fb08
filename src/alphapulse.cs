/*
 * Persistent step that fades the alpha of every material under Target up and down, one fade taking
 * Speed seconds. Begin collects the renderers and finishes at once, so the script continues while
 * OnUpdate keeps pulsing. MovedOn sets the alpha to zero.
 */
using UnityEngine;
using System.Collections.Generic;

public class alphapulse : ScriptStep {


	public string Target;
	public float Speed = 1.0f;
	

	private float StartTime = -1.0f;

	private List<GameObject> ObjectList = new List<GameObject>();

	public override void Begin() {
		Persistent = true;

		GameObject TargetObj = Parent.GetObjectByName (Target);

		GetChildren (TargetObj);

		StartTime = Time.time;

		Finished ();
	}

	public override void OnUpdate() {
		bool Down = false;

		// Cycle Twice Per Speed

		float SwitchTime = (Time.time-StartTime)%(Speed*2.0f);
		// Example with Speed 1: at 1.3 s the phase is 1.3, which is past Speed, so the fade runs
		// down and Value is 1 - 0.3 = 0.7.
		if (SwitchTime>Speed) Down = true;


		float Value = ((Time.time-StartTime)%Speed)/Speed;

		if (Down) Value = 1.0f-Value;



		foreach (GameObject GO in ObjectList) {
			Material[] Mats = GO.GetComponent<Renderer>().materials;
			for (int i=0;i<Mats.Length;i++) {
			Mats[i].color = new Color(Mats[i].color.r,Mats[i].color.g,Mats[i].color.b,Value);
			}
		}
	}

	private void GetChildren(GameObject GO) {
		for (int i=0;i<GO.transform.GetChildCount();i++)
		{
			GetChildren(GO.transform.GetChild(i).gameObject);
		}
		if (GO.GetComponent<Renderer>()!=null && GO.GetComponent<Renderer>().materials!=null) ObjectList.Add (GO);
	}

	public override void MovedOn() {
		foreach (GameObject GO in ObjectList) {
			Material[] Mats = GO.GetComponent<Renderer>().materials;
			for (int i=0;i<Mats.Length;i++) {
			Mats[i].color = new Color(Mats[i].color.r,Mats[i].color.g,Mats[i].color.b,0.0f);
			}
		}
	}
}
