/// <summary>
/// Hands a scanned asset to the scan histories of the pin and search panels.
/// </summary>
public static class RecentScans
{
	public static void RegisterScan(string Name, int AssetID)
	{
		PinList.RegisterScan(Name, AssetID);
		SearchUI.RegisterScan(Name, AssetID);
	}
}
