using UnityEngine;

/// <summary>
/// Shared location of another user. Positions are exchanged relative to this object (the core), so
/// users whose sites are placed differently still agree. A shown location gets a marker, and the
/// active camera control moves there.
/// </summary>
public class ShowLocation : MonoBehaviour
{
    private GameObject Marker;

    public Vector3 LocalLocation(Vector3 World)
    {
        return transform.InverseTransformPoint(World);
    }

    public void ShowLocal(Vector3 Local)
    {
        Vector3 World = transform.TransformPoint(Local);
        if (Marker == null)
        {
            Marker = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            Marker.name = "SharedLocation";
            DestroyImmediate(Marker.GetComponent<Collider>());
        }
        Marker.transform.position = World;

        IControlMethod CM = ControlSystem.GetActiveControlMethod();
        if (CM != null) CM.MoveTo(World, 2f);
    }
}
