/*
 * Each frame turns this object to face the main camera, then rotates it further by Offset in Euler
 * degrees.
 */
using UnityEngine;

public class WatchCamera: MonoBehaviour 
{
	public Vector3 Offset = Vector3.zero;

	void Update () 
	{
		transform.LookAt(Camera.main.transform);
		transform.Rotate(Offset);
	}
}
