/*
 * Sends an invitation carrying the current room name under the code "JOINROOM"; accepting it joins
 * that room on the receiver's service.
 */
using UnityEngine;

internal class SharableRoom : Sharable
{
    public string GetShareName()
    {
        return "Invite To Room";
    }

    public void IncomingShare(string Settings)
    {
        // Accepting an invitation joins the inviter's room.
        DataCore.GetCore().GetComponent<ARCCCollaboration>().RoomJoin(Settings);
    }

    public string GetIncomingShareName()
    {
        return "Join Their Room";
    }

    public string GetShareCode()
    {
        return "JOINROOM";
    }

    public string OutgoingShare()
    {
        ARCCCollaboration ARCC = DataCore.GetCore().GetComponent<ARCCCollaboration>();
        // Active already requires a non-empty RoomName, so a share sent from the menu carries a
        // real room name.
        string FinalSpec = ARCC.RoomName;

       return FinalSpec;
    }

    public bool Active()
    {
        ARCCCollaboration ARCC = DataCore.GetCore().GetComponent<ARCCCollaboration>();
        if (ARCC == null) return false;
        // A null or empty RoomName means the user is not in a room, so there is nothing to invite
        // anyone to.
        if ((ARCC.RoomName == null) || (ARCC.RoomName == string.Empty)) return false;
        return true;
    }

    /// <summary>
    /// Initialise this module.
    /// </summary>
    public void Initialise()
    {

    }
}
