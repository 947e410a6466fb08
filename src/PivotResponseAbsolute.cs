using UnityEngine;

public class PivotResponseAbsolute : MonoBehaviour {
    public bool invert;
    public float amount = 45f;
    public Vector3 axis = new Vector3(0, 1, 0);

    private Quaternion Base;

    private void Start() {
        // The starting rotation is captured once so each frame rotates from it rather than
        // accumulating.
        Base = transform.localRotation;
    }
    void Update() {
        float A = amount;
        if(invert) {
            A = -amount;
        }
        transform.localRotation = Base;
        // The turn is about the configured axis in the object's own local frame,
        // negated.
        transform.rotation *= Quaternion.AngleAxis(-A, axis);
    }
}
