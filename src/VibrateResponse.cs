/*
 * Swings local rotation back and forth as Euler angles along axis.
 */
using UnityEngine;

public class VibrateResponse : MonoBehaviour {
    public bool invert;
    private float Timing;
    public float speed = 1f;
    public float amount = 5f;
    public float maxspeed = 10f;
    public Vector3 axis = new Vector3(0, 1, 0);

    private Quaternion BaseRotation = Quaternion.identity;

    private void Start() {
        BaseRotation = transform.localRotation;
    }

    void Update() {
        Timing += Time.deltaTime * ((speed/100f)*maxspeed);
        // Angles reach amount squared either way, so amount 5 gives 25 degrees. Timing gains
        // speed/100 times maxspeed per second, and one PingPong cycle takes 2 units.
        float S = Mathf.PingPong(Timing, 1) * (amount * 2) - amount;
        Vector3 V = new Vector3(axis.x * S * amount, axis.y * S * amount, axis.z * S * amount);
        transform.localRotation = Quaternion.Euler(V);
    }
}
