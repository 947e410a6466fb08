/*
 * Script step that filters the view to objects linked to the asset with ID Asset through
 * relationship Rel in direction Dir.
 */
using UnityEngine;
using Scripted;

public class showonlyrelated : ScriptStep
{
	public string Asset = string.Empty;
	public string Dir = "both";
	public string Rel = "Location";

	public override void Begin()
	{
		FilterSystem FS = DataCore.GetCore().GetComponent<FilterSystem>();
		int AID = int.Parse(Asset);
		FS.AddRelationshipFilter(AID, Rel, Dir);
		Finished();
	}
}
