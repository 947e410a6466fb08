/*
 * Wires settings the same way as DynamicVibrate, but adds a VibratePosResponse, which moves local
 * position instead of rotation. The parsed settings and the component go into Internals and the
 * Created result.
 */
using UnityEngine;

public class DynamicVibratePos : DynamicBehaviour {

    public string amount = "5";
    public string speed = "1";
    public string maxspeed = "10";
    public string axis = "0,0,1";

    public override DynamicBehaviour.Created Apply() {
        VibratePosResponse V = gameObject.AddComponent<VibratePosResponse>();
        V.amount = ParseFloat(this.amount, "amount", V);
        V.speed = ParseFloat(this.speed, "speed", V);
        V.maxspeed = ParseFloat(this.maxspeed, "maxspeed", V);
        V.axis = ParseVector3(axis);
        Internals.Add(V);
        OnlyActiveWhenEnabled(V);
        return new Created(Internals.ToArray());
    }
}
