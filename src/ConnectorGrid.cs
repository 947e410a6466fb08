/*
 * Each frame, sizes a panel to the camera's far clip distance and turns it according to which of
 * this object's three axes the camera looks along most. Scaling and texture tiling are redone only
 * when the far clip value changes, and the rotation comes from three dot products with the
 * camera's forward direction.
 */
using UnityEngine;

public class ConnectorGrid : MonoBehaviour {

    public GameObject Panel;
    public Camera Cam;
    /// <summary>
    /// Last far clip value applied; starting at zero makes the first frame apply the size.
    /// </summary>
    private float Sz = 0f;

    // Update is called once per frame
    void Update(){
        if (Cam == null) {
            Cam = Camera.main;
        }
        if (Cam.farClipPlane != Sz) {
            // Scale and tiling use the same number, so one texture repeat spans one unit: a far
            // clip of 1000 gives a 1000 by 1000 panel with 1000 repeats.
            Panel.transform.localScale = new Vector3(Cam.farClipPlane, 1f, Cam.farClipPlane);
            MeshRenderer Av = Panel.GetComponent<MeshRenderer>();
            Av.material.SetTextureScale("_MainTex", new Vector3(Cam.farClipPlane, Cam.farClipPlane));
            Sz = Cam.farClipPlane;
        }
        // Each value is the cosine between the camera's view and one local axis. The largest
        // absolute value picks the branch, and on an exact tie no branch runs, so the last
        // rotation stays.
        float ForwardAngle = Vector3.Dot(transform.right, Cam.transform.forward);
        float UpAngle = Vector3.Dot(transform.up, Cam.transform.forward);
        float SideAngle = Vector3.Dot(transform.forward, Cam.transform.forward);

        float AbsForwardAngle = Mathf.Abs(ForwardAngle);
        float AbsUpAngle = Mathf.Abs(UpAngle);
        float AbsSideAngle = Mathf.Abs(SideAngle);

        if ((AbsSideAngle > AbsForwardAngle) && (AbsSideAngle > AbsUpAngle)) {
            Panel.transform.localRotation = Quaternion.Euler(new Vector3(90, 0, 0));
            if (SideAngle < 0) {
                Panel.transform.localRotation = Quaternion.Euler(new Vector3(90, 180, 0));
            }
        }
        if ((AbsForwardAngle > AbsUpAngle) && (AbsForwardAngle > AbsSideAngle)) {
            Panel.transform.localRotation = Quaternion.Euler(new Vector3(90, 90, 0));
            if (ForwardAngle < 0) {
                Panel.transform.localRotation = Quaternion.Euler(new Vector3(90, -90, 0));
            }
        }

        if ((AbsUpAngle > AbsForwardAngle) &&  (AbsUpAngle > AbsSideAngle)) {
            float edgeSize = 0.52f;
            Panel.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 180));
            // ForwardAngle beyond ±0.52 with SideAngle inside ±0.52 turns the panel ±90 about y,
            // and SideAngle above 0.52 flips it. SideAngle below -0.52 matches nothing and keeps
            // (0, 0, 180).
            if ((ForwardAngle > edgeSize) && (SideAngle >= -edgeSize) && (SideAngle <= edgeSize))
            {
                Panel.transform.localRotation = Quaternion.Euler(new Vector3(0, -90, 180));
            }
            else if ((ForwardAngle < -edgeSize) && (SideAngle >= -edgeSize) && (SideAngle <= edgeSize))
            {
                Panel.transform.localRotation = Quaternion.Euler(new Vector3(0, 90, 180));
            }
            else if ((ForwardAngle > -edgeSize) && (ForwardAngle < edgeSize) && (SideAngle > edgeSize))
            {
                Panel.transform.localRotation = Quaternion.Euler(new Vector3(180, 0, 0));
            }
            
        }
    }
}
