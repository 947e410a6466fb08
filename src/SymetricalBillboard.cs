using UnityEngine;

public class SymetricalBillboard : MonoBehaviour {
    // Use this for initialization
    private void Start() {

    }

    // Update is called once per frame
    private void Update() {
        // LookAt turns the object's forward toward the camera, so content should read from behind;
        // Camera.main must exist.
        transform.LookAt(Camera.main.transform);
    }
}
