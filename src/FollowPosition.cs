using UnityEngine;

public class FollowPosition : MonoBehaviour {

    public Transform ToFollow;

    public Vector3 Offset = Vector3.zero;
	
	public Vector3 ROffset = Vector3.zero;
	
	public bool Rotation = false;

	void Start() {
	}
	
	/// <summary>
	/// After logging a null target the update returns without reading ToFollow.position.
	/// </summary>
	void Update () {
		if ( ToFollow == null) {
			Debug.LogError ( "Null Exceptions - " + name);	
			return;
		}
		transform.position = ToFollow.position + Offset;
		if ( Rotation) {
			// ROffset is applied before the target's rotation, so it is an offset in the target's
			// local frame.
			transform.rotation = Quaternion.Euler( ROffset) *ToFollow.rotation;	
		}
		
	}
}
