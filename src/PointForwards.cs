using UnityEngine;


public class PointForwards : MonoBehaviour
{
	public PointForwards ()
	{
	}
		
	/// <summary>
	/// Places this object one unit along its parent's forward direction.
	/// </summary>
	void Start()
	{
		transform.position = transform.parent.position + transform.parent.forward;
	}
}
