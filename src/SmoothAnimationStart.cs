using UnityEngine;

/// <summary>
/// Holds no state or behaviour.
/// </summary>
public class SmoothAnimationStart : MonoBehaviour {
	
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
