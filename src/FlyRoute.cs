using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Carries the main camera (through its parent rig when it has one) along a navigation path at
/// Speed units a second, keeping its height above the path, and turns the view ahead. Routing is
/// true until the end is reached or Cancel is called. User control is locked meanwhile.
/// </summary>
public class FlyRoute : MonoBehaviour
{
    public GameObject Target;
    public GameObject Destination;
    public float Speed = 2.5f;
    public bool Routing;

    private const float StopDistance = 2f;
    private List<Vector3> Points = new List<Vector3>();
    private int Next;
    private float Height;

    /// <summary>
    /// StopShort ends the walk StopDistance before the end of the path (Walk); otherwise it goes
    /// all the way in (WalkIn).
    /// </summary>
    public void SetPath(NavMeshPath Path, bool StopShort)
    {
        Points = new List<Vector3>(Path.corners);
        float Cut = StopShort ? StopDistance : 0f;
        while (Cut > 0f && Points.Count > 1)
        {
            Vector3 A = Points[Points.Count - 2];
            Vector3 B = Points[Points.Count - 1];
            float D = (B - A).magnitude;
            if (D > Cut)
            {
                Points[Points.Count - 1] = B + (A - B).normalized * Cut;
                Cut = 0f;
            }
            else
            {
                Points.RemoveAt(Points.Count - 1);
                Cut -= D;
            }
        }

        Routing = Points.Count > 1;
        if (!Routing) return;
        Height = Camera.main.transform.position.y - Points[0].y;
        Next = 1;
        ControlSystem.LockControl(gameObject);
    }

    void Update()
    {
        if (!Routing) return;
        Transform Cam = Camera.main.transform;
        Transform Mover = Cam.parent != null ? Cam.parent : Cam;

        Vector3 Goal = Points[Next] + Vector3.up * Height;
        Vector3 Step = Vector3.MoveTowards(Cam.position, Goal, Speed * Time.deltaTime) - Cam.position;
        Mover.position += Step;
        if (Step.sqrMagnitude > 0f) ControlSystem.LookAt(Cam.position + Step);

        // Arrival is judged across the ground: a walker's controller keeps its own height.
        if (new Vector2(Goal.x - Cam.position.x, Goal.z - Cam.position.z).magnitude < 0.01f)
        {
            Next++;
            if (Next >= Points.Count)
            {
                if (Target != null) ControlSystem.LookAt(Target.transform.position);
                Cancel();
            }
        }
    }

    public void Cancel()
    {
        Routing = false;
        ControlSystem.UnlockControl(gameObject);
    }

    void OnDestroy()
    {
        ControlSystem.UnlockControl(gameObject);
    }
}
