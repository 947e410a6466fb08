/*
 * Holds one public scale factor, 1 by default, with no behaviour.
 */
using UnityEngine;

public class SlideScaling : MonoBehaviour 
{
	public float Scale = 1.0f;
}
