/*
 * Every frame overwrites the local rotation with Euler angles axis × amount, negated when invert
 * is set; a NaN amount leaves the rotation untouched.
 */
using UnityEngine;

public class PivotResponse : MonoBehaviour {
    public bool invert;
    public float amount = 45f;
    public Vector3 axis = new Vector3(0, 1, 0);

    void Update() {
        if(float.IsNaN(amount)) {
            return;
        }
        if(!invert) {
            transform.localRotation = Quaternion.Euler(axis * amount);
        } else {
            transform.localRotation = Quaternion.Euler(axis * -amount);
        }
    }
}
