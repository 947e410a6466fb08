using UnityEngine;


public class PointForwards : MonoBehaviour
{
	public PointForwards ()
	{
	}
		
	/// <summary>
	/// Places this object one unit along its parent's forward direction, in parent-local
	/// coordinates.
	/// </summary>
	void Start()
	{
		transform.localPosition = transform.parent.forward;
	}
}
