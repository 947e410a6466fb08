/*
 * Apply attaches a FollowPosition that tracks the asset whose ARDIID is in Asset, using the parsed
 * Offset and ROffset. Rotation follows only when MatchRotation is exactly "1", and Asset must hold
 * an integer.
 */
using UnityEngine;

public class FollowAsset : DynamicBehaviour {
	public string Asset = string.Empty;
	
	public string Offset = "1,1,1";
	
    public string ROffset = "0,0,0";
	
	public string MatchRotation = "0";
    

	public override Created Apply() {		
		GameObject toFollow = GetObjectByARDIID( int.Parse( Asset));
		
		Vector3 O = ParseVector3( Offset);
		Vector3 RO = ParseVector3( ROffset);
		
		FollowPosition FP = null;
		MonoBehaviour [] Behaviours = new MonoBehaviour[1];
		FP = gameObject.AddComponent<FollowPosition>();
		Behaviours[0] = FP;
		FP.ROffset = RO;		
		FP.Offset = O;
		FP.ToFollow = toFollow.transform;
		if ( MatchRotation == "1") {
			FP.Rotation = true;
		}
		
		return  new Created (	Behaviours, null);
	}
	
}
