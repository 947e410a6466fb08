/*
 * Script step that finishes at once and then clears all relationship visuals.
 */
using UnityEngine;
using Scripted;

public class hiderelationships : ScriptStep
{
	public override void Begin()
	{
		Blocking = false;
		Finished();
		RelationshipVis RV = DataCore.GetCore().GetComponent<RelationshipVis>();
		RV.Clear();
	}
}
