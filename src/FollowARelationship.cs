/*
 * Builds a DynamicPath by walking a named forward relationship from a starting asset, adding one
 * point per asset reached. Apply first resolves the relationship and property names through the
 * server. BuildPath then adds the path component, trims points from both ends and spreads the
 * remaining points evenly along the path.
 */
using UnityEngine;
using System.Collections.Generic;

public class FollowARelationship : DynamicBehaviour {
	public int StartingAsset;
    
	public string Relationship = "Sequence";
	
	public string BasedOnProperty = string.Empty ;
	
	public string Offset;
	
	public string ROffset;

	public float StartOffset;
	
	public float EndOffset;
    
	private List<GameObject>Sequence = new List<GameObject>();


	private MonoBehaviour[] BuildPath () {
		GameObject CurrentObject = GetObjectByARDIID ( StartingAsset);
		
		Vector3 Vposition = Vector3.zero;
		DynamicPath DP = gameObject.AddComponent<DynamicPath>();
        DP.PropertyName = BasedOnProperty;
		DP.Offset = ParseVector3(Offset);
		DP.ROffset = ParseVector3(ROffset);

		if (CurrentObject == null) {
			Debug.LogError( "Unable To Follow Relationship - Asset Not Found ( " + StartingAsset + " )");
			return null;
		}
		
		GameObject LastOne = null;
		while ( CurrentObject != null) {
			DynamicPath.Point DP1 = new DynamicPath.Point();
			DP1.Percentage =  0;
			DP1.Position = Vposition;
			DP1.RelativeTo = CurrentObject;
			DP.Points.Add ( DP1);
			
			
			LastOne = CurrentObject;
			CurrentObject = null;
			RelatedTo [] Relationships = LastOne.GetComponents<RelatedTo>();
			foreach ( RelatedTo R in Relationships) {
				// Only the first forward match not yet on the path is taken, so a branching
				// relationship follows one branch.
				if ( R.Relationship == Relationship && R.Forwards) {
					// Skipping assets already on the path keeps a cycle from walking for ever.
					if ( DP.Points.Find( p => p.RelativeTo == R.Target) == null) {
						CurrentObject = R.Target;
						break;	
					}
				}
			}		
		}

		int num = DP.Points.Count;
		// The float offsets are compared with an integer counter, so 1.5 removes two points.
		// Together the offsets must not exceed the number of points found.
		for ( int i=0; i < StartOffset; i++) {
			DP.Points.RemoveAt( 0);	
		}
		
		for ( int i=0; i < EndOffset; i++) {
			DP.Points.RemoveAt( DP.Points.Count-1);		
		}
		
		num = DP.Points.Count;
		// Percentages start at zero in equal steps and never reach one: four points get 0, 0.25,
		// 0.5 and 0.75.
		float Per = 1/(float)num;
		for ( int i=0; i < num; i++) {
			DP.Points[i].Percentage = Per * i;	
		}
		
		Debug.Log("Loaded A Path On " + gameObject.name + " Following A Relationship Through " + num + " Assets");				
		return new MonoBehaviour[1] {DP};
	}
    
	public override Created Apply() {
		
		ARDIServer Serv = DataCore.GetCore().GetComponent<ARDIServer>();
		ARDIServer.Rel R = Serv.GetRelationshipFromName( Relationship);
		ARDIServer.Prop P = Serv.GetPropertyFromName( BasedOnProperty);
        // The relationship must resolve, while an unknown property leaves BasedOnProperty as
        // typed.
        Relationship = R.Name;
        if ( P != null) BasedOnProperty = P.Name;
		return new Created( BuildPath(), null);
	}
}
