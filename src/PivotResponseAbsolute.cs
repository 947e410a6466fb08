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
        // The configured axis is ignored; the turn is always about the object's own right axis,
        // negated.
        transform.rotation *= Quaternion.AngleAxis(-A, transform.right);
    }
}
