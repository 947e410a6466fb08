using UnityEngine;

/// <summary>
/// Draws a navigation path as a line raised by Offset, with a ring of diameter TargetSize at its
/// end. The line object is destroyed when the viewer reaches the ring, which is how arrival is
/// signalled to whatever is attached to Line.
/// </summary>
public class NavRoute : MonoBehaviour
{
    public GameObject Target;
    public GameObject Destination;
    public Material Indicator;
    public float TargetSize = 5f;
    public float Offset = 0.2f;
    public GameObject Line;

    private Vector3[] Corners = new Vector3[0];

    public void SetPath(NavMeshPath Path)
    {
        Corners = Path.corners;
    }

    /// <summary>
    /// Builds Line at once from the path given to SetPath.
    /// </summary>
    public void CreatePath(GameObject Dest)
    {
        Cancel();
        Destination = Dest;
        if (Corners.Length == 0) return;

        Line = new GameObject("Route");
        Line.transform.parent = transform;
        LineRenderer LR = Line.AddComponent<LineRenderer>();
        LR.material = Indicator;
        LR.SetWidth(0.25f, 0.25f);
        LR.SetVertexCount(Corners.Length);
        for (int i = 0; i < Corners.Length; i++) LR.SetPosition(i, Corners[i] + Vector3.up * Offset);

        GameObject Ring = new GameObject("Terminator");
        Ring.transform.parent = Line.transform;
        LineRenderer RR = Ring.AddComponent<LineRenderer>();
        RR.material = Indicator;
        RR.SetWidth(0.25f, 0.25f);
        const int Points = 25;
        RR.SetVertexCount(Points);
        Vector3 End = Corners[Corners.Length - 1] + Vector3.up * Offset;
        for (int i = 0; i < Points; i++)
        {
            float A = i * Mathf.PI * 2f / (Points - 1);
            RR.SetPosition(i, End + new Vector3(Mathf.Cos(A), 0f, Mathf.Sin(A)) * TargetSize * 0.5f);
        }
    }

    public void Cancel()
    {
        if (Line != null) Destroy(Line);
        Line = null;
    }

    void Update()
    {
        if (Line == null || Corners.Length == 0 || Camera.main == null) return;
        Vector3 D = Camera.main.transform.position - Corners[Corners.Length - 1];
        if (new Vector2(D.x, D.z).magnitude <= TargetSize * 0.5f && Mathf.Abs(D.y) <= TargetSize)
        {
            Debug.Log("Destination Reached");
            Cancel();
        }
    }
}
