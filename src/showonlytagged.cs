/*
 * Script step that adds a FilterSystem tag filter for Tag.
 */
using UnityEngine;
using Scripted;

public class showonlytagged : ScriptStep
{
	public string Tag;

	public override void Begin()
	{
		FilterSystem FS = DataCore.GetCore().GetComponent<FilterSystem>();
		FS.AddTagFilter(Tag);
		Finished();
	}
}
