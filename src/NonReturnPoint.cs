using UnityEngine;

/// <summary>
/// Marks an object that flow along the listed relationships does not enter (PropertyFlowManager
/// stops there).
/// </summary>
public class NonReturnPoint : MonoBehaviour
{
	public string[] Relationships = new string[0];
}
