/*
 * Shares the local PinSet's pins as a '+'-joined list of object.property paths under the code
 * "PINS". The receiver replaces its own pins with these.
 */
using UnityEngine;

internal class SharablePins : Sharable
{
    public string GetShareName()
    {
        return "Share Pins";
    }

    public string GetIncomingShareName()
    {
        return "Data Pins";
    }

    public string GetShareCode()
    {
        return "PINS";
    }

    public void IncomingShare(string Settings)
    {
        PinSet PS = DataCore.GetCore().GetComponent<PinSet>();
        // With no PinSet on the core, an incoming share is ignored.
        if (PS == null) return;

        // Clearing first makes the incoming list replace local pins rather than add to them.
        PS.Pins.Clear();
        string[] Stuff = Settings.Split('+');
        foreach (string P in Stuff)
        {
            // Empty pieces, such as those from a leading, trailing or doubled '+', are skipped.
            if (P != string.Empty) PinSet.Pin(P);
        }
    }

    public string OutgoingShare()
    {
        PinSet PS = DataCore.GetCore().GetComponent<PinSet>();
        string FinalSpec = "";
        // The pinned properties by path (object.property, as PinSet.Pin finds them), joined with '+'.
        foreach (SharedVariable V in PS.Pins)
            FinalSpec += (FinalSpec == "" ? "" : "+") + V.gameObject.name + "." + V.Name;

        return FinalSpec;
    }

    public bool Active()
    {
        PinSet PS = DataCore.GetCore().GetComponent<PinSet>();
        if (PS == null) return false;
        // With no pins there is nothing to send, so the option is hidden.
        if (PS.Pins.Count == 0) return false;
        return true;
    }

    /// <summary>
    /// Initialise this module.
    /// </summary>
    public void Initialise()
    {

    }
}
