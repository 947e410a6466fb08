/*
 * Uses the same names and "OBJSELECT" code as the selected-object share, but Active is always
 * false, so SharePrompt never lists it and an incoming share does nothing. Initialise still adds a
 * SearchIndex to the core when one is missing.
 */
using UnityEngine;

internal class SharableSelectedObjectAR : Sharable
{
    public string GetShareName()
    {
        return "Share Your Selected Object";
    }

    public string GetIncomingShareName()
    {
        return "Selected Object";
    }

    public string GetShareCode()
    {
        return "OBJSELECT";
    }

    public void IncomingShare(string Settings)
    {
    }

    public string OutgoingShare()
    {
        return string.Empty;
    }

    public bool Active()
    {
        return false;
    }

    public void Initialise()
    {
        SearchIndex S = DataCore.GetCore().GetComponent<SearchIndex>();

        if (S == null)
        {
            DataCore.GetCore().AddComponent<SearchIndex>();
        }
    }

}
