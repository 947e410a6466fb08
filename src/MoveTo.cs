using UnityEngine;

/// <summary>
/// Walks its own transform (the main camera) back to the pose of Target over Duration seconds when
/// enabled, then disables itself. The pose is copied when Target is set, because the caller destroys
/// the Target object straight afterwards.
/// </summary>
public class MoveTo : MonoBehaviour
{
    public float Duration = 2f;

    private Transform target;
    private Vector3 ToPosition;
    private Quaternion ToRotation;
    private Vector3 FromPosition;
    private Quaternion FromRotation;
    private float StartTime = -1f;

    public Transform Target
    {
        get { return target; }
        set
        {
            target = value;
            if (value == null) return;
            ToPosition = value.position;
            ToRotation = value.rotation;
            StartTime = -1f;
        }
    }

    void OnEnable()
    {
        StartTime = -1f;
    }

    void Update()
    {
        if (StartTime < 0f)
        {
            StartTime = Time.time;
            FromPosition = transform.position;
            FromRotation = transform.rotation;
        }

        float T = Duration > 0f ? (Time.time - StartTime) / Duration : 1f;
        float S = Mathf.SmoothStep(0f, 1f, T);
        transform.position = Vector3.Lerp(FromPosition, ToPosition, S);
        transform.rotation = Quaternion.Slerp(FromRotation, ToRotation, S);

        if (T >= 1f)
        {
            enabled = false;
            ControlSystem.Tare();
        }
    }
}
