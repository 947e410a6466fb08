using UnityEngine;

/// <summary>
/// An alternate look of this object during the display mode called Name ("*" for any mode): Mat
/// replaces its materials, Visible says in which look the object shows, and ActiveBehaviours run
/// only in the alternate look. Normal holds the materials it had when this was added.
/// </summary>
public class DisplayMode : MonoBehaviour
{
	public enum Visibility { both, normalonly, alternateonly }

	public string Name = string.Empty;
	public Material Mat;
	public Material[] Normal;
	public Visibility Visible = Visibility.both;
	public MonoBehaviour[] ActiveBehaviours = new MonoBehaviour[0];
	public bool IncludeChildren = false;
	public bool ShowShadows = false;

	void Awake()
	{
		Renderer R = GetComponent<Renderer>();
		if (Normal == null && R != null)
			Normal = R.sharedMaterials;
	}
}
