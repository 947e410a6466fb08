using UnityEngine;

/// <summary>
/// Lists the points of interest down the top left of the screen, Width wide; a click sends the
/// camera to that point. Other panels start to the right of Width.
/// </summary>
public class MapUI : MonoBehaviour
{
    public PointsOfInterest[] POI = new PointsOfInterest[0];
    public float Width = 150;
    public GUISkin Skin;

    void OnGUI()
    {
        if (Skin != null)
            GUI.skin = Skin;

        float Y = 10;
        foreach (PointsOfInterest P in POI)
        {
            // Points left behind by a rebuild have lost their objects and are skipped.
            if (P == null || P.Location == null || P.Location.Length == 0 || P.Location[0] == null)
                continue;
            if (GUI.Button(new Rect(10, Y, Width - 10, 25), P.Name))
            {
                PointOfInterest Cam = P.Location[0].GetComponent<PointOfInterest>();
                if (Cam != null)
                    Cam.Activate();
            }
            Y += 30;
        }
    }
}
