/*
 * Script step that registers Tag with the ShowTagged component: Mode show or fade selects that
 * display mode, and any other text highlights. Without ShowTagged, it logs and finishes.
 */
using UnityEngine;
using Scripted;

public class tag : ScriptStep
{
	public string Tag;
	public string Mode = "highlight";

	// Use this for initialization
	public override void Begin()
	{
		Debug.Log("Executing Tag Script...");

		ShowTagged ST = DataCore.GetCore().GetComponent<ShowTagged>();
		if (ST == null)
		{
			Debug.Log("No Tagging Interface!");
			Finished();
			return;
		}

		TagVis.VisMode Mo = TagVis.VisMode.highlighted;

		if (Mode == "show")
		{
			Mo = TagVis.VisMode.shown;
		}
		if (Mode == "fade")
		{
			Mo = TagVis.VisMode.faded;
		}

		ST.Add(Tag, Mo);

		Finished();
	}
}
