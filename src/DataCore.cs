using UnityEngine;

/// <summary>
/// Marks the scene's core object, the one that carries the manager components, and loads the
/// default prefabs and materials from Resources.
/// </summary>
public class DataCore : MonoBehaviour
{
	static DataCore Instance;

	void Awake()
	{
		Instance = this;
	}

	/// <summary>
	/// The object with the DataCore component, else the one tagged GameController; a scene with
	/// neither gets an empty core, so AddComponent on it still works.
	/// </summary>
	public static GameObject GetCore()
	{
		if (Instance == null)
			Instance = FindObjectOfType<DataCore>();
		if (Instance == null)
		{
			GameObject G = GameObject.FindWithTag("GameController");
			Instance = (G != null ? G : new GameObject("DataCore")).AddComponent<DataCore>();
		}
		return Instance.gameObject;
	}

	public static GameObject LoadDefaultPrefab(string Name)
	{
		return (GameObject)Resources.Load("Prefabs/" + Name, typeof(GameObject));
	}

	public static Material LoadDefaultMaterial(string Name)
	{
		return (Material)Resources.Load("Materials/" + Name, typeof(Material));
	}
}
