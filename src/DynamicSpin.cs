/*
 * Adds a scriptedspin with speed, axis and invert parsed from the string fields, and registers it
 * to run only while this behaviour is enabled.
 */
using UnityEngine;

public class DynamicSpin : DynamicBehaviour {

    public string speed = "5";
    public string axis = "0,1,0";
    public string invert = "0";

    public override Created Apply()
    {
        var spin = gameObject.AddComponent<scriptedspin>();
        spin.speed = ParseFloat(this.speed, "speed", spin);
        spin.axis = ParseVector3(this.axis);
        spin.invert = ParseBool(this.invert, "invert", spin);

        Internals.Add(spin);
        OnlyActiveWhenEnabled(spin);
        return new Created(Internals.ToArray());
    }
}
