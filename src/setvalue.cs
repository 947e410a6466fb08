using UnityEngine;

public class setvalue : ScriptStep {

	/// <summary>
	/// Filled from the element's attributes: the object, a member path on it and the text to set.
	/// </summary>
	public string Target = string.Empty;
	public string Property = string.Empty;
	public string Value = string.Empty;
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
