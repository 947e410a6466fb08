using UnityEngine;

/// <summary>
/// Keeps this object at Offset and ROffset in ConnectedTo's space, so it moves with that asset.
/// </summary>
public class ConnectAssets : MonoBehaviour
{
    public Vector3 Offset = Vector3.zero;
    public Vector3 ROffset = Vector3.zero;
    public Transform ConnectedTo;

    void LateUpdate()
    {
        if (ConnectedTo == null)
            return;
        transform.position = ConnectedTo.localToWorldMatrix.MultiplyPoint(Offset);
        transform.rotation = ConnectedTo.rotation * Quaternion.Euler(ROffset);
    }
}
