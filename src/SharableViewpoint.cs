/*
 * Offers screen sharing under the code "STARTCAST" by sending the sharer's username; the receiver
 * answers by sending "SUB|username" to subscribe. Initialise puts an ARCRemoteControl on the core,
 * which in Broadcasting mode sends CAST messages, including LOCATION updates merged to one per
 * half second.
 */
using UnityEngine;

internal class SharableViewpoint : Sharable
{
    public string GetShareName()
    {
        return "Share Your Screen";
    }

    public string GetIncomingShareName()
    {
        return "Screen";
    }

    public string GetShareCode()
    {
        return "STARTCAST";
    }

    public void IncomingShare(string Settings)
    {
        // Subscribe to remote messages from that user.
        ARCCCollaboration ARCC = DataCore.GetCore().GetComponent<ARCCCollaboration>();
        // Settings is the sharer's username taken from OutgoingShare.
        ARCC.SendText("SUB|" + Settings);
    }

    public string OutgoingShare()
    {
        ARCCCollaboration ARCC = DataCore.GetCore().GetComponent<ARCCCollaboration>();
        // The username is the key the receiver subscribes to.
        return ARCC.Username;
    }

    public bool Active()
    {
        bool Valid = false;

        // The same camera test as the location share, but an "ARCamera" main camera is not
        // excluded here.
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

        return Valid;
    }

    public void Initialise()
    {
        ARCRemoteControl ARCR = DataCore.GetCore().GetComponent<ARCRemoteControl>();

        if (ARCR == null)
        {
            // Adding the component only when it is absent keeps a single ARCRemoteControl on the
            // core, which TriggerShare and Action look up.
            ARCR = DataCore.GetCore().AddComponent<ARCRemoteControl>();
        }
    }
}
