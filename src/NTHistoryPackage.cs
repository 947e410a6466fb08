using System.Collections.Generic;

/// <summary>
/// The recorded samples handed to a non-trivial history renderer, one channel per property.
/// </summary>
public class NTHistoryPackage
{
	public List<Channel> Channels = new List<Channel>();

	public class Channel
	{
		public SharedProperty Prop;
		public HistoryPlayback.HistoryPoint Samples;
	}
}
