using UnityEngine;

/// <summary>
/// Session details handed from one scene to the next. The one instance sits on an object that is
/// kept across scene loads and is made on first use.
/// </summary>
public class InterScene : MonoBehaviour
{
	public string ServerURL = string.Empty;
	public string Username = string.Empty;
	public string Password = string.Empty;
	public string AuthKey = string.Empty;
	public int FocusAsset;
	public int AssetNumber;

	static InterScene Instance;

	public static InterScene Core
	{
		get { return Get(); }
	}

	public static InterScene Get()
	{
		if (Instance == null)
		{
			GameObject G = new GameObject("InterScene");
			DontDestroyOnLoad(G);
			Instance = G.AddComponent<InterScene>();
		}
		return Instance;
	}
}
