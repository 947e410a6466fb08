/*
 * Places numbered markers along a chain of assets linked by a named forward relationship.
 * BuildMarkers resolves the relationship name and collects the chain from a start asset into
 * Sequence. It then instantiates markers on a spaced subset of those assets, each sized from the
 * first asset's renderer bounds and tinted with Colour. Apply loads a default prefab when Marker
 * is unset and returns the markers as created objects.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShowSequenceMarkers : DynamicBehaviour {
	public GameObject Marker;
    
	public int Frequency = 10;
    
	public string Relationship = "Sequence";

	public int UnfadedLayer = 14;

	public string Asset = "0";
	
	public string Offset = "0,1,0";

	public string Colour = "0.9,0.05,0.55,0.2";

	private List<GameObject>Sequence = new List<GameObject>();


	private GameObject[] BuildMarkers () {
		GameObject Start = gameObject;		
		// An empty or "0" Asset means the chain starts from this object itself.
		if ( Asset != string.Empty && Asset != "0") {
			Start = GetObjectByARDIID( int.Parse(Asset));	
		}
		
		
		
		Sequence.Add ( Start);
		GameObject CurrentObject = Start;
		List<GameObject> NewMarkers = new List<GameObject>();
		
		ARDIServer Serv = DataCore.GetCore().GetComponent<ARDIServer>();
		ARDIServer.Rel R = Serv.GetRelationshipFromName( Relationship);
		Relationship = R.Name;

		while ( CurrentObject != null) {
			RelatedTo [] Relationships = CurrentObject.GetComponents<RelatedTo>();
			CurrentObject = null;
			foreach ( RelatedTo RE in Relationships) {
				// Assets already in Sequence are skipped, so a cycle ends the walk. When several
				// forward targets match, each is appended and the walk carries on from the last
				// one.
				if ( RE.Relationship == Relationship && !Sequence.Contains( RE.Target)) {
					if ( RE.Forwards) {
						Sequence.Add ( RE.Target);
						CurrentObject = RE.Target;	
					}
				}
			}		
		}
		
		Vector3 Radians = Vector3.one;
		
		
		Bounds B = OptimisedEnvBuild.GetRendererBoundsFor( Sequence[0]);
		// Every marker gets a third of the first asset's extents, so extents of 3, 6, 3 give a
		// scale of 1, 2, 1.
		Radians = new Vector3( B.extents.x/3, B.extents.y/3, B.extents.z/3);

		Vector3 Position = ParseVector3( Offset);
		Color MarkerColour = ParseColour( Colour, string.Empty, null);
		
		for ( int i=0; i < Sequence.Count; ) {
			GameObject Directed = Sequence[i];
						
			GameObject ForwardMarker =   (GameObject)GameObject.Instantiate ( Marker);
			ForwardMarker.transform.localScale = Radians;						
			// World position is kept while parenting, then overwritten by Offset in the asset's
			// local space.
			ForwardMarker.transform.SetParent ( Directed.transform, true);
			ForwardMarker.transform.localPosition = Position;
			ForwardMarker.transform.localRotation = Quaternion.Euler( new Vector3( 0, 180, 0));
			NewMarkers.Add ( ForwardMarker);
			TextMesh TM = ForwardMarker.GetComponentInChildren<TextMesh>();
			if ( TM != null) {
				TM.text = ( i+1).ToString();
			}
			// The first step is one shorter, so with Frequency 10 the markers land on indices 0,
			// 9, 19 and are labelled 1, 10, 20. Every step is at least one.
			if ( i== 0) {
				i+=Mathf.Max( 1, Frequency-1);
			} else {
				i+=Mathf.Max( 1, Frequency);
			}
			
			MeshRenderer MR = ForwardMarker.GetComponent<MeshRenderer>();
			MR.material.SetColor("_TintColor", MarkerColour);
			
			PropertyDisplay.RegisterAs( ForwardMarker, PropertyDisplay.VisionOption.indicators);
		}		
		return NewMarkers.ToArray();
	}

	public override Created Apply() {		
		if ( Marker == null) {
			Marker = (GameObject)Resources.Load("Prefabs/AssetPointer");	
		}
				
		return new Created ( null, BuildMarkers());
	}
	
}
