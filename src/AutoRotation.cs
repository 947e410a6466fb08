using UnityEngine;

public class AutoRotation : MonoBehaviour {

	public float Speed = 45;

	// Use this for initialization
	void Start () 
	{
	
	}
	
	// Update is called once per frame
	void Update () 
	{
		// Speed is in degrees per second around the Y axis.
		transform.Rotate (new Vector3(0, Speed * Time.deltaTime,0 ));
	}
}
