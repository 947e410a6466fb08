/*
 * Swings local position back and forth along axis around the position it had at Start.
 */
using UnityEngine;

public class VibratePosResponse : MonoBehaviour {
    public bool invert;
    private float Timing;
    public float speed = 1f;
    public float amount = 5f;
    public float maxspeed = 10f;
    public Vector3 axis = new Vector3(0, 1, 0);

    private Vector3 BasePosition = Vector3.zero;

    private void Start() {
        BasePosition = transform.localPosition;
    }

    void Update() {
        Timing += Time.deltaTime * ((speed / 100f) * maxspeed);
        // S ping-pongs between -amount and amount and is multiplied by amount again, so amount 5
        // gives offsets up to 25 either way; speed 1 with maxspeed 10 gives a 20 s cycle.
        float S = Mathf.PingPong(Timing, 1) * (amount * 2) - amount;
        Vector3 V = new Vector3(axis.x * S * amount, axis.y * S * amount, axis.z * S * amount);
        transform.localPosition = BasePosition + V;
    }
}
