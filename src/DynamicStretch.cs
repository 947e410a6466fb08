/*
 * Adds a StretchModel to every mesh renderer in the hierarchy except objects named Start or End.
 * Each one gets the parsed axis and the stretch points read from the keys point1, point2 and so on
 * in other.
 */
using UnityEngine;
using System.Collections.Generic;

public class DynamicStretch : DynamicBehaviour
{
	public string axis = "1,0,0";
	
	public override Created Apply()
	{
		EnvironmentConstraints C = DataCore.GetCore().GetComponent<EnvironmentConstraints>();
		
		MeshRenderer[] MRs = gameObject.GetComponentsInChildren<MeshRenderer>();
		foreach( MeshRenderer MR in MRs )
		{
			if( MR.gameObject.name == "End" )
				continue;
			if( MR.gameObject.name == "Start" )
				continue;
			StretchModel SM = MR.gameObject.AddComponent<StretchModel>();
			SM.Axis = ParseVector3(this.axis);
			SM.StretchPoints = new List<Vector3>();
			// The loop stops at the first missing key, so a gap ends the list.
			for( int a = 1; other.ContainsKey("point"+a); a++ )
			{
				Vector3 V = ParseVector3( other["point"+a] );
				if( C.YUp == false )
				{
					V.y = -V.y;
				}
				// When YUp is false, y is negated first; then y and z swap, so (1,2,3) becomes
				// (1,3,-2).
				SM.StretchPoints.Add( new Vector3( V.x , V.z , V.y ) );
			}
			Internals.Add(SM);
		}
		return new Created(Internals.ToArray());
	}
}
