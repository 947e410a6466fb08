using UnityEngine;

public class setvalue : ScriptStep {

	/// <summary>
	/// These fields are private, and NextSteps fills only public fields, so they keep their empty
	/// defaults.
	/// </summary>
	private string Target = string.Empty;
	private string Property = string.Empty;
	private string Value = string.Empty;
	private string OldValue = string.Empty;

	protected BindingReflectionOptions T;

	public override void Begin() {
		GameObject TargetObj = Parent.GetObjectByName (Target);
		if (TargetObj==null) {
			Finished();
			return;
		}
		T = BindingReflectionOptions.Get(TargetObj,Property);
		if (T==null) {
			Finished();
			return;
		}
		OldValue = T.GetValue ();
		T.SetValue (Value);
	
		Finished ();
	}

	/// <summary>
	/// Runs when playback stops, putting the value back as it was before Begin.
	/// </summary>
	public override void Cleanup() {
		if (T!=null) T.SetValue (OldValue);
	}
}
