using UnityEngine;

/// <summary>
/// Adds a pivot response built from the string fields. An absolute of "0" picks PivotResponse, and
/// any other value picks PivotResponseAbsolute. Both branches parse amount, axis and invert the
/// same way and register the component to run only while this behaviour is enabled.
/// </summary>
public class DynamicPivot : DynamicBehaviour 
{

    public string amount = "45";
    public string axis = "0,0,1";
    public string invert = "0";
    public string absolute = "0";

    public override Created Apply()
    {
		if( absolute == "0")
		{
			var pivot = gameObject.AddComponent<PivotResponse>();
			pivot.amount = ParseFloat(this.amount, "amount", pivot);
			pivot.axis = ParseVector3(axis);
			pivot.invert = ParseBool(invert, "invert", pivot);

			Internals.Add(pivot);
			OnlyActiveWhenEnabled(pivot);
		}
		else
		{
			var pivot = gameObject.AddComponent<PivotResponseAbsolute>();
			pivot.amount = ParseFloat(this.amount, "amount", pivot);
			pivot.axis = ParseVector3(axis);
			pivot.invert = ParseBool(invert, "invert", pivot);

			Internals.Add(pivot);
			OnlyActiveWhenEnabled(pivot);
		}
		
        return new Created(Internals.ToArray());
    }
}
