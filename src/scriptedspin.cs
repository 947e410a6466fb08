/*
 * Spins the object about axis at speed degrees per second in its local frame; a NaN speed pauses
 * it.
 */
using UnityEngine;

public class scriptedspin : MonoBehaviour {
    public bool invert;
    public float speed = 10f;
    public Vector3 axis = new Vector3(0, 1, 0);

    void Update() {
        if(float.IsNaN(speed)) {
            return;
        }
        transform.Rotate(axis * speed * Time.deltaTime);
    }
}
