using UnityEngine;

/// <summary>
/// The points that you will go to when you hit the fire button.
/// </summary>
public class EvacuationPoints : MonoBehaviour {

    public Transform[] EvacPoints; // Transforms used for locating where to run to. The closest will be chosen
    public GameObject[] VisibleDuringEvac; // GameObjects to appear when it hits the fan, ie lines showing the way to evac
    public AudioClip EvacSound;
    public bool EvacLoop;

    // Execute a fire drill
    public void Trigger()
    {

        // Trigger a fire drill - find the nearest point (on the same deck)
        PlayerGuidance PG = DataCore.GetCore().GetComponent<PlayerGuidance>();
        // PlayerGuidance chooses the nearest of these points.
        PG.Destinations = EvacPoints;
        // See if we're there yet
        if (PG.Escape(PlayerGuidance.NavMethod.LineFollow))
        {
            AudioSource AS = null;
            AudioSource[] Others = Camera.main.GetComponents<AudioSource>();
            // The first AudioSource on the camera is left alone; the second is reused, or one is
            // added when there is none.
            if (Others.Length <= 1)
                AS = Camera.main.gameObject.AddComponent<AudioSource>();
            else
                AS = Others[1];

            AS.loop = EvacLoop;
            AS.clip = EvacSound;
            AS.Play();
            GameObject Nav = PG.LineObject;
            // Attached to the route line so destroying it ends the drill.
            EvacPointReached ARG = Nav.AddComponent<EvacPointReached>();
            ARG.CallWhenSuccessful = this;

            foreach (GameObject G in VisibleDuringEvac)
                G.SetActiveRecursively(true);
        }
        else
        {
            AlarmManager.AddAlert("Unable To Find Route To Exit");
        }
    }

    /// <summary>
    /// Hides the evac guidance again and stops the evacuation sound.
    /// </summary>
    public void Complete()
    {
        if (Camera.main != null)
            foreach (AudioSource AS in Camera.main.GetComponents<AudioSource>())
                if (AS.clip == EvacSound) AS.Stop();
        foreach (GameObject G in VisibleDuringEvac)
            G.SetActiveRecursively(false);
    }
}
