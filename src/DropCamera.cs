/*
 * Temporarily moves the main camera's parent rig onto a target and later puts both back. Start
 * registers with Escapable, records the camera's and parent's transforms, then, unless DropInPlace
 * is set, moves the rig to the target and places the camera behind it. Escaped restores the
 * recorded transforms through Cancel unless Remain was called first, then unregisters.
 */
using UnityEngine;

/// <summary>
/// Allows temporary refocusing of the camera from the ace of things, helping you focus on an item and its relationships.
/// </summary>
public class DropCamera : MonoBehaviour, EscapableAction
{

    public GameObject Target; // The target item to refocus on and duplicate

    Transform OriginalParent;
    Vector3 OriginalPosition;
    Quaternion OriginalRotation;

    Vector3 OriginalPPosition;
    Quaternion OriginalPRotation;

    public OrbitalCamera Orbital;
    IControlMethod OldControlMethod;
    GameObject Rotor;
    Camera MovedCamera;
    public bool DropInPlace; // Whether to keep in exactly the same spot
    bool RemainHere; // Don't return to base position

    void Start()
    {
        // With KillExisting true, an earlier registration of this same object is escaped before
        // the new one is added.
        Escapable.AddEscapable(this, true);
        MovedCamera = Camera.main;
        OriginalParent = Camera.main.transform.parent;
        OriginalRotation = Camera.main.transform.rotation;
        OriginalPosition = Camera.main.transform.position;
        if (OriginalParent != null)
        {
            OriginalPPosition = OriginalParent.position;
            OriginalPRotation = OriginalParent.rotation;
        }

        Orbital = Camera.main.transform.parent.GetComponent<OrbitalCamera>();
        Rotor = Camera.main.transform.parent.gameObject;

        // Drop the camera
        if (!DropInPlace)
        {
            GameObject G = Camera.main.gameObject;
            // The target's renderer bounds centre, if it has one, replaces its pivot position.
            G.transform.parent.position = Target.transform.position;
            if (Target.GetComponent<Renderer>() != null)
                G.transform.parent.position = Target.GetComponent<Renderer>().bounds.center;
            // This offset is local to the rig, so the camera sits 1.5 up and 5 back from the focus
            // point and then looks at it.
            G.transform.localPosition = new Vector3(0, 1.5f, 5);
            G.transform.LookAt(G.transform.parent.position, G.transform.parent.up);
        }
    }

    public void Refocus(GameObject G)
    {
        Rotor.transform.position = G.transform.position;
    }

    void Update()
    {
    }

    public void Cancel()
    {
        if (!RemainHere)
        {
            try
            {
                if (OriginalParent != null)
                {
                    // The parent is restored before the camera, because moving the parent also
                    // moves the camera.
                    OriginalParent.position = OriginalPPosition;
                    OriginalParent.rotation = OriginalPRotation;
                }
                Camera.main.transform.rotation = OriginalRotation;
                Camera.main.transform.position = OriginalPosition;

            }
            catch (System.Exception e)
            {
                // The exception is logged here so that Escaped can still go on to unregister.
                Debug.LogError(e.Message + " - " + e.StackTrace);
            }
        }
    }

    public void Remain() {
        RemainHere = true;
    }

    public void Escaped()
    {
        if (!RemainHere)
        {
            Cancel();
        }
        // Escapable.Escape raises an alert if the action is still registered after Escaped
        // returns.
        Escapable.RemoveEscapable(this);
    }
}
