using UnityEngine;

/// <summary>
/// Binds a value to a component member. copy passes the value on as it is (or as its shown text
/// when Formatted); direct passes Alpha + value * Beta; range maps the variable's Minimum..Maximum
/// onto Alpha..Beta.
/// </summary>
public class BindingResponse : BindingDetail
{
	public enum BindingMode { copy, direct, range }

	public BindingMode Mode = BindingMode.copy;
	public float Alpha = 0;
	public float Beta = 1;
	public bool Formatted = false;

	protected override string Convert(SharedProperty P)
	{
		SharedVariable SV = P as SharedVariable;
		if (Formatted)
			return SV != null ? SV.AsString() : P.Value;
		float V;
		if (Mode == BindingMode.copy || !float.TryParse(P.Value, out V))
			return P.Value;
		if (Mode == BindingMode.direct)
			return (Alpha + V * Beta).ToString();
		float Span = SV == null ? 1 : SV.Maximum - SV.Minimum;
		float Perc = Span == 0 ? 0 : Mathf.Clamp01((V - (SV == null ? 0 : SV.Minimum)) / Span);
		return Mathf.Lerp(Alpha, Beta, Perc).ToString();
	}
}
