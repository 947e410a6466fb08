/*
 * Draws the collaboration overlay with immediate-mode GUI on every OnGUI pass, but only while the
 * ARCCCollaboration service found on the DataCore core reports Connected. Each pass draws one
 * thing, in priority order: the share menu if open, else the first pending incoming share request,
 * else the main panel with its toggle and share buttons. The main panel shows a login field, a
 * room list or the current room's members. SharePrompt fills ShareMenu, TargetUser and
 * ShareOptions, and ShareUI reads that state on later passes. Outgoing shares ask a Sharable
 * module for its parameters and send them through the service as "SHARE|user|code|params" text or
 * as a script.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// GUI for the ARC Collaboration framework.
/// </summary>
public class ARCCServerUI : MonoBehaviour
{
    /// <summary>
    /// Style for buttons.
    /// </summary>
    public GUISkin ARCCStyle;

    /// <summary>
    /// Link to the ARC Collaboration service.
    /// </summary>
    private ARCCCollaboration Service;

    /// <summary>
    /// For storing the user's username while the field is not submitted.
    /// </summary>
    private string Username = string.Empty;

    /// <summary>
    /// For storing the user's username while the field isnot the input box.
    /// </summary>
    private string TmpUserName = string.Empty;

    /// <summary>
    /// Display state: open or closed.
    /// </summary>
    private bool Opened = false;

    /// <summary>
    /// Display state: whether or not we are adding a room.
    /// </summary>
    private bool AddingRoom = false;

    /// <summary>
    /// Display mode base.
    /// </summary>
    private DisplayModeBase DMB;

    /// <summary>
    /// Whether or not the player is selecting a user to share with.
    /// </summary>
    private bool ChooseUser = false;

    /// <summary>
    /// The module type the player is trying to share.
    /// </summary>
    private string ShareModule;

    /// <summary>
    /// Whether or not to show the share menu.
    /// </summary>
    private bool ShareMenu = false;

    /// <summary>
    /// Share context.
    /// </summary>
    private GameObject ShareContext;

    /// <summary>
    /// List of things we could share.
    /// </summary>
    private List<string> ShareOptions = new List<string>();

    /// <summary>
    /// Target user.
    /// </summary>
    private string TargetUser;

    /// <summary>
    /// Initialise from link to core.
    /// </summary>
    private void Start()
    {
        // Start runs before the first OnGUI, so Service is set before drawing begins; if the core
        // has no ARCCCollaboration, Service stays null and OnGUI draws nothing at all.
        Service = DataCore.GetCore().GetComponent<ARCCCollaboration>();
    }

    /// <summary>
    /// Draw the GUI.
    /// </summary>
    private void OnGUI()
    {
        // The skin is applied at the start of each pass so that later lookups such as
        // GetStyle("ARCCButton") and GetStyle("RequestLabel") find the custom styles.
        if (ARCCStyle != null) GUI.skin = ARCCStyle;

        // This lookup is retried on every pass while DMB is null, so a DisplayModeBase added to
        // the core after Start is still picked up.
        if (DMB == null) DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();

        if ((Service != null) && (Service.Connected))
        {
            // The share menu replaces the whole panel: while it is open, incoming requests wait
            // and the toggle button is not drawn.
            if (ShareMenu) { ShareUI(); return; }

            // Incoming requests also take over the pass, so the user must answer them before the
            // main panel comes back.
            if (Service.ShareRequests.Count > 0)
            {
                // Draw the request prompt.
                RequestUI();
                return;
            }

            // Draw the main UI.
            float BPHeight = 5f;
            // BPHeight lifts the bottom-right buttons clear of the display-mode bar, e.g. the
            // toggle's top edge moves from Screen.height - 45 to Screen.height - 75 while DMB is
            // active.
            if ((DMB != null) && (DMB.Active)) BPHeight = 35f;


            ScaleDetails Scaling = UIScaling.Scale(Screen.width - 5, Screen.height - BPHeight);

            // A 35 px square in the bottom-right corner that opens and closes the panel.
            if (GUI.Button(new Rect(Screen.width - 40, Screen.height - (40f + BPHeight), 35f, 35f), string.Empty, GUI.skin.GetStyle("ARCCButton")))
            {
                Opened = !Opened;
            }

            // Share button.
            GUI.Label(new Rect(Screen.width - 100, Screen.height - (40f + BPHeight), 60f, 35f), string.Empty, GUI.skin.GetStyle("ARCCShare"));
            // The label draws the share icon, and an invisible button in the label style sits over
            // the same rect to make it clickable; passing a null user leaves the target open, so
            // ShareUI may ask who to share with.
            if (GUI.Button(new Rect(Screen.width - 100, Screen.height - (40f+BPHeight), 60f, 35f), string.Empty, GUI.skin.label))
            {
                SharePrompt(null, null);
            }


            if (Opened)
            {
                // An empty service username means nobody is logged in, so the login field is shown
                // instead of rooms.
                if (Service.Username == string.Empty)
                {
                    // Naming the field lets FocusControl at the end of this block put the keyboard
                    // cursor in it.
                    GUI.SetNextControlName("UserID");
                    TmpUserName = GUI.TextField(new Rect(20f, Screen.height - 60, Screen.width - 40, 30f), TmpUserName);

                    Event E = Event.current;
                    bool DoLogin = false;
                    // Return in any event of this pass logs in, the same as pressing the button.
                    if (E.keyCode == KeyCode.Return && TmpUserName != string.Empty) DoLogin = true;

                    if ((GUI.Button(new Rect(20f, Screen.height - 28, Screen.width - 40, 20f), "Login As This User")) || (DoLogin))
                    {
                        

                        // The name is stored under "ARCCUsername" and Save writes it to disk
                        // before the login call is made.
                        PlayerPrefs.SetString("ARCCUsername", TmpUserName);
                        PlayerPrefs.Save();

                        Service.Login(TmpUserName);
                        Username = TmpUserName;
                    }

                    // Focus is forced back to the field on every pass until a login has been
                    // submitted from this UI.
                    if ((Opened) && (Username == string.Empty))
                    {
                        GUI.FocusControl("UserID");
                    }
                }
                else
                {
                    // A null or empty room name both count as not being in a room.
                    if ((Service.RoomName == null) || (Service.RoomName == string.Empty))
                    {
                        // Not in a group.

                        if (AddingRoom)
                        {
                            // TmpUserName is reused here as the room name; Unjoined clears it when
                            // "Add Room" is pressed, so the field starts blank.
                            TmpUserName = GUI.TextField(new Rect(20f, Screen.height - 60, Screen.width - 40, 30f), TmpUserName);

                            Event E = Event.current;
                            bool DoLogin = false;
                            if (E.keyCode == KeyCode.Return) DoLogin = true;

                            if ((GUI.Button(new Rect(20f, Screen.height - 28, Screen.width - 40, 20f), "Add Room With This Name")) || (DoLogin))
                            {
                                // Clearing AddingRoom returns to the room list on the next pass,
                                // unless the service has set RoomName by then, in which case the
                                // member view is shown.
                                Service.RoomCreate(TmpUserName);
                                AddingRoom = false;
                            }
                        }
                        else
                        {
                            Unjoined();
                        }
                    }
                    else
                    {
                        // In a group.
                        float Position = Screen.height - 75 - (Service.RoomMembers.Count * 25);

                        // The start height makes the block end near the bottom edge, e.g. with 3
                        // members Position starts at H-150: the label is drawn there, members at
                        // H-120, H-95 and H-70, and Share at H-45, ending at H-15.
                        GUI.Label(new Rect(10f, Position, 200f, 25f), "In Room: " + Service.RoomName);
                        Position += 30f;
                        for (int p = 0; p < Service.RoomMembers.Count; p++)
                        {
                            // The click result is ignored, so member names are display only.
                            GUI.Button(new Rect(10f, Position, 200f, 20f), Service.RoomMembers[p]);
                            Position += 25f;

                        }

                        if (GUI.Button(new Rect(10f, Position, 200f, 30f), "Share"))
                        {
                            SharePrompt(null, null);
                        }
                    }
                }
            }

        }
    }

    /// <summary>
    /// Panel for the unjoined situation.
    /// </summary>
    private void Unjoined()
    {
        // The room list sits in the right half of the screen and grows upward, e.g. with 2 rooms:
        // label at H-155, rooms at H-125 and H-100, then Add Room, Logout and Cancel at H-75, H-50
        // and H-25.
        float Position = Screen.height - 105 - (Service.Rooms.Count * 25);
        GUI.Label(new Rect((Screen.width / 2)+10f, Position, 200f, 25f), "Room List");
        Position += 30f;

        for (int i = 0; i < Service.Rooms.Count; i++)
        {
            if (GUI.Button(new Rect((Screen.width / 2)+10f, Position, Screen.width / 2 - 20f, 20f), Service.Rooms[i]))
            {
                Service.RoomJoin(Service.Rooms[i]);
            }

            Position += 25f;
        }


        if (GUI.Button(new Rect(Screen.width / 2 + 10f, Position, Screen.width / 2 - 20f, 20f), "Add Room"))
        {
            TmpUserName = "";
            AddingRoom = true;
        }
        Position += 25f;

        if (GUI.Button(new Rect(Screen.width / 2 + 10f, Position, Screen.width / 2 - 20f, 20f), "Logout"))
        {
            // Clearing both names sends the next OnGUI pass back to the login field, because that
            // branch checks Service.Username.
            Username = string.Empty;
            Service.Username = string.Empty;
        }
        Position += 25f;

        if (GUI.Button(new Rect(Screen.width / 2 + 10f, Position, Screen.width / 2 - 20f, 20f), "Cancel"))
        {
            // Cancel only closes the panel and leaves the login state unchanged.
            Opened = false;
        }
    }

    /// <summary>
    /// UI for sharing things.
    /// </summary>
    private void ShareUI()
    {
        ScaleDetails Scaling = UIScaling.Scale(0,100f);

        // Center here comes from the width reported by UIScaling, while RequestUI centres on
        // Screen.width.
        float Center = Scaling.ScreenWidth / 2f;
        float Position = 110f;

        // ChooseUser is set by a click in the options list below, so the user picker is always
        // shown on a later pass than the option choice.
        if (ChooseUser)
        {
            // Choosing who to share with.
            GUI.Box(new Rect(Center - 200, 100, 400, 80 + (Service.Users.Count-1)*30), string.Empty);

            string Heading = "Share With...";
            // A count of one or fewer means the only known user is the local one.
            if (Service.Users.Count <= 1) Heading = "No Active Users To Share With";

            GUI.Label(new Rect(Center - 190, Position, 380, 25), Heading, GUI.skin.GetStyle("RequestLabel"));
            Position += 30;

            foreach (ARCCCollaboration.UserDetail U in Service.Users)
            {
                if (U.ID == Service.UserID) continue;

                if (GUI.Button(new Rect(Center - 190, Position, 380, 25), U.Name))
                {
                    ChooseUser = false;
                    // TargetUser is set before sending, so the messages below go to this user by
                    // name.
                    TargetUser = U.Name;

                    // ShareModule holds the share name chosen on an earlier pass and is matched
                    // against GetShareName, not the share code.
                    foreach (Sharable S in Service.Modules)
                    {
                        if (S.GetShareName() == ShareModule)
                        {
                            if (S.Active())
                            {
                                Debug.Log("Found Module - Attempting Share!");
                                string Parameters = S.OutgoingShare();

                                // An empty parameter string sends nothing, but the menu still
                                // closes below.
                                if (Parameters != string.Empty)
                                {
                                    // A module with no share code is sent as a script: to a user
                                    // as "SHARE|name|SCRP|params", otherwise through SendScript.
                                    if (S.GetShareCode() == string.Empty)
                                    {
                                        if ((TargetUser != null) && (TargetUser != string.Empty))
                                        {
                                            Service.SendText("SHARE|" + TargetUser + "|SCRP|" + Parameters);
                                        }
                                        else
                                        {
                                            Service.SendScript(Parameters);
                                        }
                                    }
                                    else
                                    {
                                        if ((TargetUser != null) && (TargetUser != string.Empty))
                                        {
                                            Service.SendText("SHARE|" + TargetUser + "|" + S.GetShareCode() + "|" + Parameters);
                                        }
                                        else
                                        {
                                            Service.SendText("SHARE|*|" + S.GetShareCode() + "|" + Parameters);
                                        }
                                    }
                                }

                                // The menu closes only when an active module with the chosen name
                                // is found; otherwise only ChooseUser is reset, and the options
                                // list shows again.
                                ShareMenu = false;
                            }
                        }
                    }
                }

                Position += 30;
            }

            // Cancel button.
            if (GUI.Button(new Rect(Center - 190, Position, 380, 25), "Cancel"))
            {
                ChooseUser = false;
                ShareMenu = false;
            }

            return;
        }

        // The box height has a floor of one extra row, e.g. 3 options gives 50 + 2*30 = 110 px,
        // while 0 or 1 option still gives 80 px.
        int num = ShareOptions.Count - 1;
        if (num < 1) num = 1;
        GUI.Box(new Rect(Center - 200, 100, 400, 50 + num*30), string.Empty);
        foreach(string S in ShareOptions)
        {
            if (GUI.Button(new Rect(Center - 190, Position, 380, 25), S))
            {
                // The user picker opens only when no target was given and RoomName is empty; in a
                // room with no target, the send falls through below and goes to "*".
                if ((TargetUser == null) || (TargetUser == string.Empty))
                {
                    if (Service.RoomName == string.Empty)
                    {
                        ShareModule = S;
                        ChooseUser = true;
                        // Returning stops drawing for this pass, and the next pass opens the
                        // ChooseUser branch above.
                        return;
                    }
                }

                
                {
                    foreach (Sharable Module in Service.Modules)
                    {
                        if (Module.GetShareName() == S)
                        {
                            if (Module.Active())
                            {
                                string Parameters = Module.OutgoingShare();

                                if (Parameters != string.Empty)
                                {
                                    if (Module.GetShareCode() == string.Empty)
                                    {
                                        if ((TargetUser != null) && (TargetUser != string.Empty))
                                        {
                                            Service.SendText("SHARE|" + TargetUser + "|SCRP|" + Parameters);
                                        }
                                        else
                                        {
                                            Service.SendScript(Parameters);
                                        }
                                    }
                                    else
                                    {
                                        if ((TargetUser != null) && (TargetUser != string.Empty))
                                        {
                                            Service.SendText("SHARE|" + TargetUser + "|" + Module.GetShareCode() + "|" + Parameters);
                                        }
                                        else
                                        {
                                            // "*" takes the place of a user name when no target
                                            // was given.
                                            Service.SendText("SHARE|*|" + Module.GetShareCode() + "|" + Parameters);
                                        }
                                    }
                                }

                                ShareMenu = false;
                            }
                        }
                    }
                }
            }

            Position += 30;
        }

        // The Cancel button below still appears, so the user can always leave the empty menu.
        if (ShareOptions.Count == 0)
        {
            GUI.Label(new Rect(Center - 190, Position, 380, 25), "No Sharing Options Available", GUI.skin.GetStyle("RequestLabel"));
            Position += 30;
        }

        // Cancel button.
        if (GUI.Button(new Rect(Center - 190, Position, 380, 25), "Cancel"))
        {
            ShareMenu = false;
        }
    }

    /// <summary>
    /// UI for when requests come in.
    /// </summary>
    private void RequestUI()
    {
        float Center = Screen.width / 2;

        // The box is a fixed 110 px tall because exactly one request is shown at a time.
        GUI.Box(new Rect(Center - 200, 100, 400, 110), string.Empty);
        float Position = 120f;

        // "*" marks that no module's share code matched the request's action.
        string Heading = "*";

        if (ARCCStyle != null) GUI.skin = ARCCStyle;

        // Only the first queued request is handled on each pass; later ones appear in order once
        // it is removed.
        if (Service.ShareRequests.Count > 0)
        {
            ARCCCollaboration.ShareRequest SR = Service.ShareRequests[0];

            // See if we're with this user already, if so just go ahead:
            if (Service.AllowedUsers.Contains(SR.From))
            {
                // A sender already in AllowedUsers is accepted without any prompt: the action and
                // params are joined as "ACTION|params" for Execute.
                Service.Execute(SR.Action + "|" + SR.Params);
                Service.ShareRequests.Remove(SR);
                return;
            }

            // Find the action Share Code:
            foreach (Sharable S in Service.Modules)
            {
                // If several modules share a code, the last match in Service.Modules gives the
                // heading.
                if (S.GetShareCode() == SR.Action) Heading = S.GetIncomingShareName();
            }

            // For example, a request from Ann with action "PINS" matches the pins module's
            // incoming name and reads "Ann Would Like To Share Their Data Pins".
            if (Heading == "*") Heading = "New Share Request From " + SR.From;
            else Heading = SR.From + " Would Like To Share Their " + Heading;

            GUI.Label(new Rect(Center - 190, Position, 380, 25), Heading, GUI.skin.GetStyle("RequestLabel"));
            Position += 30f;

            // Three 116 px buttons with 10 px gaps start at offsets 0, 126 and 252 and fit within
            // the 380 px label width.
            float EachButton = 116f;

            if (GUI.Button(new Rect(Center - 190, Position, EachButton, 25), "Accept"))
            {
                Debug.Log("Executing " + SR.Action + "|" + SR.Params);
                Service.Execute(SR.Action + "|" + SR.Params);
                Service.ShareRequests.Remove(SR);
            }

            if (GUI.Button(new Rect(Center - 190 + EachButton + 10f, Position, EachButton, 25), "Reject"))
            {
                // Reject drops the request without running it.
                Service.ShareRequests.Remove(SR);
            }

            if (GUI.Button(new Rect(Center - 190 + (EachButton + 10f) * 2, Position, EachButton, 25), "Always"))
            {
                // Always passes the sender to the service and then runs the request as Accept
                // does.
                Service.Always(SR.From);
                Service.Execute(SR.Action + "|" + SR.Params);
                Service.ShareRequests.Remove(SR);
            }

         }
    }

    /// <summary>
    /// Component-based share.
    /// </summary>
    /// <param name="GO"></param>
    public static void Share(GameObject GO)
    {
        // The ARCCServerUI must sit on the main camera's GameObject, or the call on the next line
        // meets a null reference.
        ARCCServerUI UI = Camera.main.GetComponent<ARCCServerUI>();

        // User defaults to "", which ShareUI treats the same as no target.
        UI.SharePrompt(GO);
    }

    /// <summary>
    /// Prompt the sharer.
    /// </summary>
    /// <param name="GO"></param>
    private void SharePrompt(GameObject GO, string User = "")
    {
        // Only state is set here; ShareUI draws the menu on the following OnGUI passes.
        ShareMenu = true;
        ShareContext = GO;
        TargetUser = User;

        // List all allowed options:
        ShareOptions.Clear();
        // The options are a snapshot of the modules active now, and ShareUI checks Active again
        // before it sends.
        foreach (Sharable S in Service.Modules)
        {
            if (S.Active())
            {
                ShareOptions.Add(S.GetShareName());
            }
        }

    }
}
