using UnityEngine;
using System.Collections.Generic;

class VarSmooth {
	public float From;
	public float To;
	public float StartTime;
	public float EndTime;
	public SharedProperty Prop;
}

/// <summary>
/// Script step that starts easing a shared property and does not wait for it, so the script moves
/// straight on.
/// </summary>
public class setsmooth : ScriptStep {
	
	public string Property = string.Empty;
	public string Amount = "0";
	public string Rate = "100";
	
	public override void Begin() {
		this.Blocking = false;
		// Both strings must parse as floats or this throws.
		float v = float.Parse(Amount);
		float r = float.Parse(Rate);
		VariableSmoother.Smooth(Property, v, r);
		this.Finished();
	}
}

public class VariableSmoother : MonoBehaviour {
	
	static List<VarSmooth> Smoothers = new List<VarSmooth>();
	
	// Use this for initialization
	void Start () {
	
	}

	// Update is called once per frame
	void Update () {
		for(int iter = Smoothers.Count - 1; iter >= 0; iter--) {
			VarSmooth s = Smoothers[iter];
			// Time fraction from 0 to 1. Percent can pass 1 on a late frame, and SmoothStep clamps
			// it.
			float Percent = s.EndTime > s.StartTime ? 1 - ((s.EndTime - Time.time) / (s.EndTime - s.StartTime)) : 1f;
			float Result = Mathf.SmoothStep(s.From, s.To, Percent);
			s.Prop.Set(Result.ToString(), true);
			// Remove at the end of the span, or at once when From equals To. The loop runs
			// backwards so RemoveAt does not skip entries.
			if(Percent >= 1 || Result == s.To) {
				Smoothers.RemoveAt(iter);
			}
		}
	}
	
	public static void Smooth(string Name, float To, float Speed) {
		VarSmooth Smoother = null;
		// Always true here, so each call adds a new smoother; an older one on the same property is
		// dropped below.
		if(Smoother == null) {
			Smoother = new VarSmooth();
			Smoothers.Add(Smoother);
		}
		Smoother.Prop = InteractionSystem.GetProp(Name);
		if(Smoother.Prop == null) {
			Smoothers.Remove(Smoother);
			return;
		}
		Smoothers.RemoveAll(s => s.Prop == Smoother.Prop && s != Smoother);
		float From = float.Parse(Smoother.Prop.Value);
		Smoother.StartTime = Time.time;
		// Duration is distance over rate: going from 0 to 50 at rate 100 takes 0.5 s. A Speed of 0
		// jumps straight to the value.
		Smoother.EndTime = Time.time + (Speed > 0 ? Mathf.Abs(From - To)/Speed : 0f);
		Smoother.To = To;
		Smoother.From = From;
	}
}
