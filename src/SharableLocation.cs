/*
 * Shares the local viewer's position under the code "LOCATION" as an invariant-culture "x,y,z"
 * string. The position is the main camera's, converted by ShowLocation into local coordinates, and
 * incoming strings are parsed and passed to ShowLocal. Initialise adds ShowLocation to the core
 * when it is missing, which both directions rely on.
 */
using System.Globalization;
using UnityEngine;

internal class SharableLocation : Sharable
{
    public string GetShareName()
    {
        return "Share Your Location";
    }

    public string GetIncomingShareName()
    {
        return "Location";
    }

    public string GetShareCode()
    {
        return "LOCATION";
    }

    public void IncomingShare(string Settings)
    {
        ShowLocation SL = DataCore.GetCore().GetComponent<ShowLocation>();

        // Parse:
        string[] Parameters = Settings.Split(',');
        // Expects "x,y,z" parsed with the invariant culture; a missing or bad value throws here.
        Vector3 loc = new Vector3(float.Parse(Parameters[0], CultureInfo.InvariantCulture), float.Parse(Parameters[1], CultureInfo.InvariantCulture), float.Parse(Parameters[2], CultureInfo.InvariantCulture));

        SL.ShowLocal(loc);
    }

    public string OutgoingShare()
    {
        Vector3 Position = Camera.main.transform.position;
        ShowLocation SL = DataCore.GetCore().GetComponent<ShowLocation>();
        // The world position is converted into ShowLocation's local frame, so the receiver's
        // ShowLocal gets coordinates in that same frame.
        Position = SL.LocalLocation(Position);

        // Uses the invariant culture's decimal separator, which must match the receiver's parsing.
        return Position.x.ToString(CultureInfo.InvariantCulture) + "," + Position.y.ToString(CultureInfo.InvariantCulture) + "," + Position.z.ToString(CultureInfo.InvariantCulture);
    }

    public bool Active()
    {
        bool Valid = false;

        // The share is offered only when neither the camera nor its direct parent carries an
        // OrbitalCamera; a camera with no parent and no OrbitalCamera counts as valid.
        GameObject CamGO = Camera.main.gameObject;
        OrbitalCamera O = CamGO.GetComponent<OrbitalCamera>();
        if (O == null)
        {
            if (CamGO.transform.parent != null)
            {
                // Try the parent.
                O = CamGO.transform.parent.gameObject.GetComponent<OrbitalCamera>();
                if (O == null)
                {
                    Valid = true;
                }
            }
            else
            {
                Valid = true;
            }

        }

        // A main camera named "ARCamera" is excluded whatever the checks above found.
        if (Camera.main.name == "ARCamera") Valid = false;

        return Valid;
    }

    public void Initialise()
    {
        ShowLocation SL = DataCore.GetCore().GetComponent<ShowLocation>();

        if (SL == null)
        {
            // Only the core is checked and extended, so repeated Initialise calls add at most one
            // ShowLocation.
            DataCore.GetCore().AddComponent<ShowLocation>();
        }
    }
}
