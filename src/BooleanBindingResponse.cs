using UnityEngine;

/// <summary>
/// Binds a bool member: true while the value, rounded to a whole number, is one of AcceptedValues.
/// </summary>
public class BooleanBindingResponse : BindingDetail
{
	public int[] AcceptedValues = new int[] { 1 };

	protected override string Convert(SharedProperty P)
	{
		float V;
		bool On = float.TryParse(P.Value, out V) && System.Array.IndexOf(AcceptedValues, Mathf.RoundToInt(V)) >= 0;
		return On.ToString();
	}
}
