/*
 * Deactivates its own GameObject when HideMe is called.
 */
using UnityEngine;


public class SelfHider : MonoBehaviour
{
	public SelfHider ()
	{
	}
	
	public void HideMe()
	{
		gameObject.SetActive( false );
	}
}
