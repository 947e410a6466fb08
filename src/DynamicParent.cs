/*
 * Attaches this object to another asset looked up by its ID. It adds a ConnectAssets holding both
 * offsets, places this object at the offset in the other's local space, and links the two objects
 * through an "Int_Connected" relationship. That relationship is registered with ARDIServer and
 * RelationshipDetails only when no entry of that name exists yet. Box colliders on the other
 * object and its ancestors are then swapped for mesh colliders, and the other object gets an
 * IgnorePosition.
 */
using UnityEngine;

public class DynamicParent : DynamicBehaviour
{
	public string offset = "2,0,0";
	public string roffset = "0,0,0";
	public string asset = "0";
	
	/// <summary>
	/// Walks from t up through its parents. At each level a BoxCollider is destroyed and a
	/// MeshCollider is added from the MeshFilter's shared mesh, and a failure while adding is
	/// ignored. If a MeshCollider already exists, the return ends the whole walk, so higher parents
	/// are not visited.
	/// </summary>
	void SwitchToMeshCollider( Transform t )
	{
		BoxCollider col = t.gameObject.GetComponent<BoxCollider>();
		if( col != null )
		{
			Object.Destroy( col );
			MeshCollider mc = t.gameObject.GetComponent<MeshCollider>();
			if( mc != null )
				return;
				try
				{
					MeshCollider M = t.gameObject.AddComponent<MeshCollider>();
					M.sharedMesh = t.gameObject.GetComponent<MeshFilter>().sharedMesh;
				}
				catch
				{
					
				}
		}
		
		if( t.parent != null )
			SwitchToMeshCollider( t.parent );
	}
	
	public override Created Apply()
	{	
		// asset must parse as an integer, because int.Parse throws otherwise.
		GameObject other = DynamicBehaviour.GetObjectByARDIID( int.Parse( asset ) );
		Vector3 o = ParseVector3(this.offset);
		Vector3 ro = ParseVector3(this.roffset);
		var connect = gameObject.AddComponent<ConnectAssets>();
		connect.Offset = o;
		connect.ROffset = ro;
		connect.ConnectedTo = other.transform;
		// The position uses the other's full local-to-world matrix, so offset (2,0,0) lands two of
		// its scaled local x units away.
		gameObject.transform.position = other.transform.localToWorldMatrix.MultiplyPoint( o );
		// The extra rotation is applied in the other object's local frame, after its own rotation.
		gameObject.transform.rotation = other.transform.rotation * Quaternion.Euler( ro );
		Internals.Add(connect);

		// Check if the connection is defined already and if not add it
		bool FoundConnection = false;
		ARDIServer ARDI = DataCore.GetCore().GetComponent<ARDIServer>();
		foreach( ARDIServer.Rel R in ARDI.ARDIRelationships )
		{
			if( R.Name == "Int_Connected" )
			{
				FoundConnection = true;
				break;
			}
		}
		if( FoundConnection == false )
		{
			// The ARDIServer entry and the RelationshipDetails entry get the same name and ID -5,
			// so the two registries match.
			ARDIServer.Rel NewRel = new ARDIServer.Rel();
			NewRel.Name= "Int_Connected";
			NewRel.Upstream = "Connected From";
			NewRel.Downstream = "Is Connected To";
			NewRel.Colour = Color.white;
			NewRel.ID = -5;
			ARDI.ARDIRelationships.Add( NewRel );
			
			RelationshipDetails RD = DataCore.GetCore().GetComponent<RelationshipDetails>();
			RelDetail RDN = new RelDetail();
			RDN.Energy = false;
			RDN.Name = "Int_Connected";
			RDN.Thin = true;
			RDN.ID = -5;
			RDN.FlowVariables = null;
			RDN.Forwards = NewRel.Upstream;
			RDN.ForwardsString = NewRel.Upstream;
			RDN.Backwards = NewRel.Downstream;
			RDN.BackwardsString = NewRel.Downstream;
			RDN.Colour = Color.white;
			// Relationships is an array, so it is copied into one a slot longer with the new entry
			// placed last.
			RelDetail[] RDA = new RelDetail[RD.Relationships.Length+1];
			for( int i = 0; i < RD.Relationships.Length; i++ )
			{
				RDA[i] = RD.Relationships[i];
			}
			RDA[ RDA.Length - 1 ] = RDN;
			RD.Relationships = RDA;
		}
		
		// Each side gets a RelatedTo: this object points backwards to other, and other points
		// forwards to this object.
		RelatedTo RT = gameObject.AddComponent<RelatedTo>();
		RT.Target = other;
		RT.Relationship = "Int_Connected";
		RT.Forwards = false;
		
		RT = other.AddComponent<RelatedTo>();
		RT.Target = gameObject;
		RT.Relationship = "Int_Connected";
		RT.Forwards = true;
		// Exceptions from the collider swap are swallowed, so the IgnorePosition is still added
		// and Created is still returned.
		try
		{
			SwitchToMeshCollider( other.transform );
		}
		catch
		{
			
		}
		
		Internals.Add(other.AddComponent<IgnorePosition>());
	
		return new Created(Internals.ToArray());
	}
}
