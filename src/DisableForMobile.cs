/*
 * Holds a list of behaviour names assigned in the inspector.
 */
using UnityEngine;

public class DisableForMobile : MonoBehaviour 
{
	public string[] Behaviours;

	void Start () 
	{
		
	}

}
