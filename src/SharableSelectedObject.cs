using UnityEngine;

internal class SharableSelectedObject : Sharable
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
        // Find an object by name, select it for the local user.
        IndustrialUI UI = Camera.main.GetComponent<IndustrialUI>();
        if (UI == null) return;

        // Only the first search match is selected.
        SearchIndex.SearchResult[] R = SearchIndex.Search(Settings, false, false);
        if (R.Length == 0) return;

        UI.Select(R[0].GO);
    }

    public string OutgoingShare()
    {
        // Find local user's selected object and send its name.
        IndustrialUI UI = Camera.main.GetComponent<IndustrialUI>();
        if (UI == null) return string.Empty;

        // Do we have a selected object?
        GameObject SelectedObject = UI.GetSelection();
        if (SelectedObject == null) return string.Empty;

        // Is this object name-able?
        Identity ID = SelectedObject.GetComponent<Identity>();
        // Objects without an Identity cannot be found by the receiver, so nothing is sent.
        if (ID == null) return string.Empty;

        return ID.Name;
    }

    public bool Active()
    {
        // Is there an object selected locally?
        IndustrialUI UI = Camera.main.GetComponent<IndustrialUI>();
        if (UI == null) return false;

        // Is there a local selection?
        GameObject SelectedObject = UI.GetSelection();
        if (SelectedObject == null) return false;

        // Can be active while OutgoingShare still returns empty for an object without an Identity.
        return true;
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
