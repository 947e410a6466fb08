/*
 * Plain data component holding an area name, an ID and a stored position, rotation and scale.
 */
using UnityEngine;

public class HasARTag : MonoBehaviour
{
	public string Area = string.Empty;
	public int ID;

	public Vector3 Position, Scaling;
	public Quaternion Rotation;
}
