/*
 * Runs a short text command as a script step: the first word picks the action and the last word
 * picks which tagged group ShowTagged shows or fades.
 */
using UnityEngine;

public class handletextcommand : ScriptStep {

    public string cmd = "show all turbines";

    public override void Begin()
    {
        // Example: "hide all walls" gives first word "hide" and last word "walls", which fades the
        // External tag.
        string[] Part = cmd.Split(' ');

        bool Success = true;
        if(Part[0] == "show" || Part[0] == "highlight" || Part[0] == "hide")
        {
            ShowTagged ST = DataCore.GetCore().GetComponent<ShowTagged>();

            Success = true;
            // "show" and "highlight" both show the group; only "hide" fades it.
            TagVis.VisMode VM = TagVis.VisMode.shown;
            if (Part[0] == "hide")
            {
                VM = TagVis.VisMode.faded;
                Success = false;
            }

            if (Part[Part.Length - 1] == "turbines")
                ST.Add("Turbine", VM);

            if (Part[Part.Length - 1] == "walls")
                ST.Add("External", VM);

            if (Part[Part.Length - 1] == "exciters")
                ST.Add("Exciter", VM);

            if (Part[Part.Length - 1] == "governors")
                ST.Add("Governor", VM);

            if (Part[Part.Length - 1] == "stairs")
                ST.Add("Stairs", VM);
        }

        if(Part[0] == "cancel")
        {
            Escapable.Escape();
        }

        // Called for every command, including ones that match no branch, so the script always
        // moves on.
        Finished();
    }
}
