using UnityEngine;

/// <summary>
/// A way of steering the main camera (orbit rig, first-person player). ControlSystem keeps one
/// of them active and forwards Tare, LookAt and SetRotation to it.
/// </summary>
public interface IControlMethod
{
    void DisableController();
    void EnableController();
    /// <summary>Re-reads the controller's angles after outside code has moved the camera.</summary>
    void Sync();
    void LookAt(Vector3 V);
    void SetRotation(Quaternion V);
    void MoveTo(GameObject G, float Speed);
    void MoveTo(Vector3 Pos, float Speed);
    GameObject GetObject();
}
