/*
 * Script step that finishes first, then finds Target through its parent script and shows its
 * Relationship links when the object exists.
 */
using UnityEngine;
using Scripted;

public class showrelationship : ScriptStep
{
	public string Target;
	public string Relationship;

	public override void Begin()
	{
		Blocking = false;
		Finished();

		GameObject G = Parent.GetObjectByName(Target);

		if (G == null)
		{
			return;
		}

		RelationshipVis RV = DataCore.GetCore().GetComponent<RelationshipVis>();
		RV.ShowRelationship(G, Relationship, false);
	}
}
