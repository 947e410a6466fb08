/*
 * Draws relationship links between scene objects as generated tube meshes and manages the fading,
 * forced detail, labels and side panels around them. ShowRelationships, ShowRelationship,
 * DisplayRelationship and VisionModeRelationships read an object's RelatedTo components and call
 * CreateLink for each chosen one. CreateLink asks RelationshipPathCollection for a path and stores
 * the new object in Links. Refocus moves a shown display to another object, and Clear, reached
 * directly or through Escaped, destroys the links and alerters and restores the sidebar. Target
 * and Multiple carry state between these calls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public class RelationshipVis : MonoBehaviour, EscapableAction
{
	public Mesh TerminationMesh;											// The Mesh To Use For Termination Points
	public Mesh OriginMesh;													// The Mesh To Use For Origin Points
	public Material PointMaterial;											// The Material To Apply To Origin & Termination Point Meshes
	public Material LineMaterial;											// The Material To Apply To Line Meshes
	public RelationshipStyle[] Styles;										// Visualisation Styles & Configurations
	public bool UseConduit = true;											// Should We Use Conduit Paths?
	public GUISkin Skin;													// Relationship Overlay GUI Skin
	public RelationshipList RelList;										// The Relationship List Script To Use
	public GameObject Sidebar;												// The Sidebar To Control
	[HideInInspector]			
	public bool DontFade;													// Should We Not Fade?
		
	/// <summary>
	/// Objects passed to Force keep forced detail until UnForce or Clear; Refocus releases the
	/// previous target's neighbours through it.
	/// </summary>
	private LOD_Exceptions LevelOfDetail = new LOD_Exceptions();			// Level Of Detail System
	private Vector3 Offset = Vector3.zero;									// Line Separation Offset
	private RelationshipDetails Details;									// Reference To Relationship Details
	
	public List<Alerter> Alerters = new List<Alerter>{};					// Alert List
	private bool ShowLabels = true;											// Should We Show Labels?
	/// <summary>
	/// Every object CreateLink makes is added here, which is how Clear, BeginRefocus and Refocus
	/// find the links to destroy.
	/// </summary>
	public List<GameObject> Links;											// Link Objects
	private List<GameObject> TraceCircleAvoid = new List<GameObject>{};		// Bad Circle Trace Prevention Lits
	/// <summary>
	/// Set to true by ShowRelationships and VisionModeRelationships and never reset in this class,
	/// so after either has run, Refocus stays on its incremental path.
	/// </summary>
	private bool Multiple;													// Multiple Visualisations?
	private GameObject Target;												// The Target Object For Visualisations
	private RelationshipOverlay Ovr;										// Reference To Relationship Overlay Object
	
	// Use This For Initialization
	void Start ()
	{
		// Find & Get Reference To Required Objects
		Details = DataCore.GetCore().GetComponent<RelationshipDetails>();
	}
	
	/// <summary>
	/// Shows every relationship of G at once: G and its related objects are kept as fader
	/// exceptions, the fader is applied to the rest unless DontFade is set, and the relationship
	/// list replaces the sidebar. Registering as escapable first lets Escape undo all of it through
	/// Escaped.
	/// </summary>
	public void ShowRelationships(GameObject G)
	{
		// Start Recording Another Possible Escape Action
		Escapable.AddEscapable(this);
		
		// Get Relationships
		RelatedTo[] Relationships = G.GetComponents<RelatedTo>();
		Target = G;
		
		FaderSystem F = DataCore.GetCore().GetComponent<FaderSystem>();
		// Resets the fader so that only G and the targets added below are listed as exceptions,
		// with a default alpha of 0.
		F.DefaultAlpha = 0;
		F.Exceptions.Clear();
		F.AddException(G);
		F.UnFadeItem(G);
		LevelOfDetail.Force(G);
		
		RelList.gameObject.SetActive(true);
		Sidebar.SetActive(false);
		
		RelList.Prepare(G);
		// Get All Linked Objects That Are Not Empty
		foreach(RelatedTo RT in Relationships)
		{
			
			F.AddException(RT.Target);
			if(Multiple)
			{
				F.UnFadeItem(RT.Target);
				LevelOfDetail.Force(RT.Target);
			}
		
		}
		
		if(!DontFade)
			F.AllBut (true);
		
		// Only Multiple Relationships From Now On
		Multiple = true;
		
		// Go Through All Relationships & Mark Off Used Occupants
		
		List<string> Used = new List<string>{};
		
		
		// The overlay lives on the main camera and is created with this component's Skin the first
		// time it is needed.
		Ovr = Camera.main.gameObject.GetComponent<RelationshipOverlay>();
		if(Ovr == null)
		{
			Ovr = Camera.main.gameObject.AddComponent<RelationshipOverlay>();
			Ovr.OverlaySkin = this.Skin;
		}
		
		ShowLabels = false;
		
		Dictionary<GameObject,int> Indexes = new Dictionary<GameObject, int>{};
		
		// Indexes counts links per target starting at 1 and becomes the CreateLink offset. Two
		// links to the same target get offsets 1 and 2, lifting their two-point paths by 0.1 and
		// 0.2.
		foreach(RelatedTo RT in Relationships)
		{
			// Calculate The Offset For This Link, External To The Entire Object
			int Off = 0;
			string Con = G.name + "-" + RT.Target.name;
			
			// Get Offset
			foreach(string UA in Used)
			{
				if(UA == Con)
					Off ++;
			}
		
			Offset = new Vector3(0,Off*0.2f);
		
			if(Indexes.ContainsKey(RT.Target))
			{
				Indexes[RT.Target] += 1;
			}
			else
			{
				Indexes.Add(RT.Target,1);
			}
			
			// Create Links
			if(!RT.Forwards)
				CreateLink(RT.Target, G, RT, Indexes[RT.Target]);
			else
				CreateLink(G, RT.Target, RT, Indexes[RT.Target]);
		
			string NameA = RT.Relationship;
			
			if(NameA == "Signal")
			{
				if(RT.Forwards)
					NameA = "Output";
				else
					NameA = "Input";
			}
				
			if(RT.Forwards)
				NameA += " To";
			else
				NameA += " From";
			
			F.UnFadeItem(RT.Target);
			LevelOfDetail.Force(RT.Target);	
			
			Used.Add(Con);
		}
	}
	
	/// <summary>
	/// Empties Links without destroying the objects, so Clear and Refocus no longer reach those
	/// links.
	/// </summary>
	public void CancelRelationships()
	{
		Links.Clear();
	}
	
	/// <summary>
	/// Draws only forward links whose relationship matches one of the RelationshipDetails entries
	/// indexed by Relationships. A link is drawn only where the target has a shared property listed
	/// both in that entry's FlowVariables and in Variables. Each link gets a hidden SharedVariable
	/// copy fed by PropertyFlowManager and takes VisionModeMat, and all links are returned.
	/// </summary>
	public GameObject[] VisionModeRelationships(GameObject G,int[] Relationships,string[] Variables,Material VisionModeMat)
	{
		RelationshipDetails RD = DataCore.GetCore().GetComponent<RelationshipDetails>();
		
		List<GameObject> NL = new List<GameObject>{};
		
		// Get Relationships
		Target = G;
		RelatedTo[] RTS = G.GetComponents<RelatedTo>();
		FaderSystem F = DataCore.GetCore().GetComponent<FaderSystem>();
		F.Exceptions.Add(G);
		LevelOfDetail.Force(G);
		
		// Only Multiple Relationships From Now On
		Multiple = true;
		
		// Go Through All Relationships & Mark Off Used Occupants
		
		List<string> Used = new List<string>{};
		
		ShowLabels = false;
		
		Dictionary<GameObject,int> Indexes = new Dictionary<GameObject, int>{};
		
		foreach(RelatedTo RT in RTS)
		{
			
			// Now Look For A Match
			if(!RT.Forwards)
				continue;
			
			bool Found = false;
			
			int FoundIndex = 0;
			
			for(int i = 0;i < Relationships.Length;i ++)
			{
				// Relationships holds indexes into RD.Relationships, not names; the first index
				// whose entry name matches wins.
				if(RD.Relationships[Relationships[i]].Name == RT.Relationship)
				{
						FoundIndex = Relationships[i];
						Found = true;
						break;
				}
			}
			
			if(!Found)
				continue;
			
			SharedProperty[] Properties = RT.Target.GetComponents<SharedProperty>();
			SharedProperty Fin = null;
			string[] Arr = RD.Relationships[FoundIndex].FlowVariables;
			
			// Picks the first SharedProperty on the target, in component order, whose name is in
			// both lists. The inner break only leaves the Variables loop; the check below ends the
			// search.
			foreach(SharedProperty Prop in Properties)
			{
				// Look For Match
				for(int i = 0;i < Arr.Length;i ++)
				{
					if(Prop.Name == Arr[i])
					{
						// Check Valid For Variable Mode
						for(int j = 0;j < Variables.Length;j ++)
						{
							if(Variables[j] == Prop.Name)
							{
								Fin = Prop;
								break;
							}
						}
					}
				}
				
				if(Fin != null)
				{
					break;
				}
			}
			
			if(Fin == null)
			{
				Debug.Log ("No Variable Found!");
				continue;
			}
			
			// Calculate The Offset For This Link, External To The Entire Object
			int Off = 0;
			string Con = G.name + "-" + RT.Target.name;
			
			// Get Offset
			foreach(string UA in Used)
			{
				if(UA == Con)
					Off ++;
			}
		
			Offset = new Vector3(0,Off*0.2f);
			
			if(Indexes.ContainsKey(RT.Target))
			{
				Indexes[RT.Target] += 1;
			}
			else
			{
				Indexes.Add(RT.Target,1);
			}
			
			// Create Links
			GameObject New;
			
			// Subtracting one makes the first link to a target use offset 0, leaving its path
			// unshifted; each later link rises by another 0.1.
			if(!RT.Forwards)
				New = CreateLink(RT.Target, G, RT, Indexes[RT.Target]-1);
			else
				New = CreateLink(G, RT.Target, RT, Indexes[RT.Target]-1);
		
			string NameA = RT.Relationship;
			
			if(NameA == "Signal")
			{
				if(RT.Forwards)
					NameA = "Output";
				else
					NameA = "Input";
			}
				
			if(RT.Forwards)
				NameA += " To";
			else
				NameA += " From";
			
			LevelOfDetail.Force(RT.Target);	
			
			Used.Add(Con);
			
			// The matched property must be a SharedVariable, otherwise this cast throws
			// InvalidCastException.
			SharedVariable SV = (SharedVariable)Fin;
			
			SharedVariable NS = New.AddComponent<SharedVariable>();
			
			NS.Name = SV.Name;
			NS.Value = SV.Value;
			NS.Format = SV.Format;
			NS.Minimum = SV.Minimum;
			NS.Maximum = SV.Maximum;
			NS.Visible = false;
			
			PropertyFlowManager PFM = DataCore.GetCore().GetComponent<PropertyFlowManager>();
			PFM.Flow(SV,NS);
			
			New.GetComponent<Renderer>().material = VisionModeMat;
			
			// Removes the Colourise component that CreateLink attached with the relationship
			// colour, leaving VisionModeMat as set above.
			Colourise CL = New.GetComponent<Colourise>();
			Destroy (CL);
			
			NL.Add(New);
			
		}
		
		return NL.ToArray();
	}
	
	/// <summary>
	/// Creates and returns links for the single relationship Name, with no labels, fading or escape
	/// registration. Downstream skips backward links, Upstream skips forward ones, and Both keeps
	/// every match.
	/// </summary>
	public GameObject[] DisplayRelationship(GameObject G, string Name, Direction Dir)
	{
		List<GameObject> ToReturn = new List<GameObject>{};
		
		RelatedTo[] Relationships = G.GetComponents<RelatedTo>();
		
		// Details is normally set in Start; fetching it here covers a call made before Start has
		// run.
		if(Details == null)
			Details = DataCore.GetCore().GetComponent<RelationshipDetails>();
		
		RelDetail RD = null;
		
		foreach(RelDetail R in Details.Relationships)
		{
			if(R.Name == Name)
			{
				RD = R;
				break;
			}
		}
		
		foreach(RelatedTo RT in Relationships)
		{
			if(RT.Relationship == Name)
			{
				string n = RT.Target.name;
				if(RT.SubComponent != string.Empty)
				{
					n = RT.SubComponent;
				}
				else
				{
					Identity I = RT.Target.GetComponent<Identity>();
					if(I != null)
						n = I.Name;
				}
					
				if(!RT.Forwards)
				{
					if(Dir == Direction.Downstream)
						continue;
					
					ToReturn.Add(CreateLink(RT.Target,G,RT));
				}
				else
				{
					if(Dir == Direction.Upstream)
						continue;
						
					ToReturn.Add (CreateLink(G,RT.Target,RT));
				}
			}
		}
		
		return ToReturn.ToArray ();
	}
	
	// Shows A Relationship (If Exists) Taking Into Consideration Chains
	public void ShowRelationship(GameObject G, string Name, bool IncludeLabels = true)
	{
		// Draws links in both directions like DisplayRelationship, but registers for Escape. When
		// IncludeLabels is true, it labels each target with an Alerter that reads the detail's
		// ForwardsString or BackwardsString followed by the target's display name.
		List<GameObject> ToReturn = new List<GameObject>{};
		
		Escapable.AddEscapable(this);
		
		RelatedTo[] Relationships = G.GetComponents<RelatedTo>();
		
		ShowLabels = true;
		
		if(Details == null)
			Details = DataCore.GetCore().GetComponent<RelationshipDetails>();
		
		RelDetail RD = null;
		
		foreach(RelDetail R in Details.Relationships)
		{
			if(R.Name == Name)
			{
				RD = R;
				break;
			}
		}
		
		foreach(RelatedTo RT in Relationships)
		{
			if(RT.Relationship == Name)
			{
				// The display name is the SubComponent when set, else the target's Identity name,
				// else its GameObject name.
				string n = RT.Target.name;
				if(RT.SubComponent != string.Empty)
				{
					n = RT.SubComponent;
				}
				else
				{
					Identity I = RT.Target.GetComponent<Identity>();
					if(I != null)
						n = I.Name;
				}
					
				if(!RT.Forwards)
				{
					CreateLink(RT.Target,G,RT);
					ShowLabels = IncludeLabels;
					
					if(ShowLabels)
					{
						Alerter A = RT.Target.AddComponent<Alerter>();
						A.Name = RD.BackwardsString + " " +n;
						A.EvenWhenDisabled = true;
						A.State = Alerter.AlertState.Active;
						Alerters.Add (A);
						
						// Alerters on inactive targets are also registered with
						// AlertOverlayCamera; Clear removes them from it.
						if(!RT.Target.active)
						{
							AlertOverlayCamera AOC = DataCore.GetCore().GetComponent<AlertOverlayCamera>();
							AOC.AddAlerter(A);
						}
					}
				}
				else
				{
					CreateLink(G,RT.Target,RT);
					ShowLabels = IncludeLabels;
					
					if(ShowLabels)
					{
						Alerter A = RT.Target.AddComponent<Alerter>();
						A.Name = RD.ForwardsString + " " + n;
						A.EvenWhenDisabled = true;
						A.State = Alerter.AlertState.Active;
						
						Alerters.Add (A);
						
						if(!RT.Target.active)
						{
							AlertOverlayCamera AOC = DataCore.GetCore().GetComponent<AlertOverlayCamera>();
							AOC.AddAlerter(A);
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Destroys and forgets every current link while leaving fading, forced detail and alerters in
	/// place.
	/// </summary>
	public void BeginRefocus(GameObject G)
	{
		foreach(GameObject GO in Links)
		{
			Destroy(GO);
		}
		
		Links.Clear();
	}
	
	/// <summary>
	/// Moves the display from the current Target to G. Before the first multiple display it falls
	/// back to ShowRelationships. Afterwards it destroys the old links, fades the old Target's
	/// neighbours except G, then draws G's links and unfades G and its targets.
	/// </summary>
	public void Refocus(GameObject G)
	{
		if(!Multiple)
		{
			ShowRelationships(G);
			return;
		}
	
		// Get Relationships
		RelatedTo[] Relationships = G.GetComponents<RelatedTo>();
		FaderSystem F = DataCore.GetCore().GetComponent<FaderSystem>();
		
		foreach(GameObject GO in Links)
		{
			Destroy(GO);
		}
		
		Links.Clear();
		
		// Go Through All Relationships & Mark Off Used Occupants
		
		List<string> Used = new List<string>{};
		
		Ovr = Camera.main.gameObject.GetComponent<RelationshipOverlay>();
		if(Ovr == null)
		{
			Ovr = Camera.main.gameObject.AddComponent<RelationshipOverlay>();
			Ovr.OverlaySkin = this.Skin;
		}
		RelList.Prepare (G);
		
		ShowLabels = false;
		
		List<GameObject> NewObjects = new List<GameObject>{};
		
		// Requires Target to be set, which ShowRelationships and VisionModeRelationships do before
		// Multiple becomes true. The old neighbours are faded first, so an object related to both
		// the old Target and G ends up unfaded by the loop below.
		RelatedTo[] TargR = Target.GetComponents<RelatedTo>();
		
		foreach(RelatedTo RT in TargR)
		{
			if(RT.Target == G)
				continue;
			
			if(!NewObjects.Contains(RT.Target))
			{
				F.FadeItem(RT.Target,F.DefaultAlpha);
				LevelOfDetail.UnForce(RT.Target);
			}
		}
		
		// Unlike ShowRelationships, these links use CreateLink's default offset of 0, so their
		// two-point paths are not shifted apart.
		foreach(RelatedTo RT in Relationships)
		{
			// Calculate The Offset For This Link, External To The Entire Object
			int Off = 0;
			string Con = G.name + "-" + RT.Target.name;
			
			// Get Offset
			foreach(string UA in Used)
			{
				if(UA == Con)
					Off ++;
			}
		
			Offset = new Vector3(0,Off*0.2f);
		
			// Create Links
			if(!RT.Forwards)
				CreateLink(RT.Target, G, RT);
			else
				CreateLink(G, RT.Target, RT);
		
			string NameA = RT.Relationship;
			
			if(NameA == "Signal")
			{
				if(RT.Forwards)
					NameA = "Output";
				else
					NameA = "Input";
			}
				
			if(RT.Forwards)
				NameA += " To";
			else
				NameA += " From";
			
			Used.Add(Con);
			NewObjects.Add(RT.Target);
			
			F.UnFadeItem(RT.Target);
			LevelOfDetail.Force(RT.Target);
		}
		
		F.UnFadeItem(G);
		LevelOfDetail.Force(G);
		
		Target = G;
		
	}
	
	// Clears Relationships
	public void Clear()
	{
		// Each step that reaches DataCore is wrapped so that a missing core or component does not
		// stop the rest of the cleanup.
		try
		{
			if(Multiple)
			{
				FaderSystem F = DataCore.GetCore().GetComponent<FaderSystem>();
				
				F.Cancel ();
			}
		}
		catch
		{
		}
		
		foreach(GameObject G in Links)
		{
			Destroy (G);
		}
		
		Links.Clear ();
		
		try
		{
			AlertOverlayCamera AOC = DataCore.GetCore().GetComponent<AlertOverlayCamera>();
			
			foreach(Alerter A in Alerters)
			{
				AOC.RemoveAlerter(A);
				Destroy(A);
			}
			
			AOC.Clear ();
		}
		catch
		{
		}
		
		Alerters.Clear ();
		
		LevelOfDetail.Clear ();
	
		RelList.gameObject.SetActive(false);
		Sidebar.gameObject.SetActive(true);
	}
	
	// Safely Checks If An Object Has A RelationshipConduit & Returns A Reference To It
	
	RelationshipConduit TraceConduit(GameObject G, string Relationship,TraceDirection Dir)
	{
		// If We Call This Non-Recursively, We Want To Reset Infinite-Loop Prevention
		if(Dir == TraceDirection.Both)
			TraceCircleAvoid.Clear ();
		
		// Prevent Circular Loops
		if(TraceCircleAvoid.Contains(G))
			return null;
		else
			TraceCircleAvoid.Add(G);
		// Make Sure We Found The Object & Not A Child Link
		RelationshipConduit[] Conduits = G.GetComponents<RelationshipConduit>();
		// A conduit on G itself for this relationship is returned first. Otherwise the search
		// follows RelatedTo links with the same name. A Both call branches into Forwards and
		// Backwards searches, and each of those keeps its one direction. TraceCircleAvoid, cleared
		// only by the Both call, makes each object visited at most once per search.
		foreach(RelationshipConduit RC in Conduits)
		{
			if(RC.Relationship == Relationship)
			{
				return RC;
			}
		}
		
		// Check For Coduit In Next Object
		RelatedTo[] Relationships = G.GetComponents<RelatedTo>();
		foreach(RelatedTo RT in Relationships)
		{
			if(RT.Relationship == Relationship)
			{
				RelationshipConduit RC = null;
				if(RT.Forwards)
				{
					if(Dir == TraceDirection.Forwards || Dir == TraceDirection.Both)
						RC = TraceConduit(RT.Target,Relationship,TraceDirection.Forwards);
				}
				
				if(!RT.Forwards)
				{
					if(Dir == TraceDirection.Backwards || Dir == TraceDirection.Both)
						RC = TraceConduit(RT.Target,Relationship,TraceDirection.Backwards);
				}
				
				// The first conduit found along any branch ends the search; null means none was
				// reached.
				if(RC != null)
					return RC;
			}
		}
		
		return null;
	}
	
	
	// Creates A Link Object Along The Path From Origin To Termination
	GameObject CreateLink(GameObject Source, GameObject Target, RelatedTo R, float Offset = 0)
	{
		// Find Details On This Relationship
		RelationshipDetails RD_ = DataCore.GetCore().GetComponent<RelationshipDetails>(); // (That's RD Underscore, Not A Smiley Face :3)
		
		// D is the RelDetail with the same name as R.Relationship. If none matches, D stays null
		// and D.ID below throws before the link is drawn, while the empty link object is already
		// in Links.
		RelDetail D = null;
		foreach(RelDetail RD in RD_.Relationships)
		{
			if(RD.Name == R.Relationship)
			{
				D = RD;
				break;
			}
		}
		
		// Compute Offset
		Vector3 Off = Vector3.zero;
		// Offset 1 lifts the path by 0.1 in y and offset 2 by 0.2; the shift is applied only to
		// two-point paths below.
		Off.y += Offset*0.1f;
		
		// Create Object
		GameObject New = new GameObject(R.Relationship+" Link");
		// The link is parented to R.Target whichever way it runs; Source and Target here only set
		// the path direction.
		New.transform.parent = R.Target.transform;
		New.transform.localPosition = Vector3.zero;
		New.layer = 14;
		
		// It is added to Links before anything can fail, so Clear and Refocus still destroy it.
		Links.Add (New);
		
		// Attach & Setup Required Components
		New.AddComponent<MeshFilter>();
		MeshRenderer MR = New.AddComponent<MeshRenderer>();
		
		RelationshipPathCollection RPC = DataCore.GetCore().GetComponent<RelationshipPathCollection>();
		Vector3[] FinalPath = RPC.GetPath(Source,Target,D.ID);
		
		if(FinalPath.Length == 2)
		{
			// Apply Offset

			for(int i = 0; i < FinalPath.Length;i ++)
			{
				FinalPath[i] += Off;
			}
		}
		
		try
		{
			ShowLinkageSmooth SL = New.AddComponent<ShowLinkageSmooth>();
			SL.BaseElement = new ShowLinkageSmooth.LinkagePoint();
			ShowLinkageSmooth.LinkagePoint CurPoint = SL.BaseElement;
			
			bool TargetInvert = false;
			
			// Now Determine Which End Should Be The Primary Terminator
			RelatedTo RTA = R.OppositeSide;
			
			if(RTA == null)
			{
				RelatedTo[] RelsA = R.Target.GetComponents<RelatedTo>();
				foreach(RelatedTo RA in RelsA)
				{
					if(RA.Relationship == R.Relationship && RA.Target==R.gameObject)
					{
						RTA = RA;
						break;
					}
				}
			}
			
			float Dx = (R.gameObject.transform.position-FinalPath[0]).magnitude;
			float Dx2 = (R.Target.gameObject.transform.position-FinalPath[0]).magnitude;
			if(Dx2 < Dx)
			{
				TargetInvert = true;
			 
			}
			
			if(TargetInvert)
			{
				SL.BaseElement.position = R.gameObject.transform.position;
			}
			else
			{
				SL.BaseElement.position = R.Target.gameObject.transform.position;
			}
			
			// Builds a single-child chain from the end of the path back to its start. For three
			// points, BaseElement takes FinalPath[2], its child takes FinalPath[1], and the last
			// child takes FinalPath[0]. At ii 0, CurPoint is BaseElement itself.
			for(int ii = 0;ii < FinalPath.Length;ii ++)
			{
				#region Create Forward Elements
				
				int i = ii;
					i = FinalPath.Length-(ii+1);
				
				if(ii > 0)
				{
					CurPoint.Children = new ShowLinkageSmooth.LinkagePoint[1];
					CurPoint.Children[0] = new ShowLinkageSmooth.LinkagePoint();
					
					CurPoint = CurPoint.Children[0];
				}
				
				
				CurPoint.position = FinalPath[i];
					
				#endregion	
				
			}
			
			SL.UpdateNeeded = true;
			SL.Faces = 6;
			SL.Radius = 0.075f;
			SL.Capped = false;
			SL.TerminationPoint = TerminationMesh;
			SL.OriginPoint = OriginMesh;
			SL.PointMaterial = PointMaterial;
			SL.Label = false;
			// Links.Count already includes this link, so the first link gets 0.1, the second 0.2,
			// and so on.
			SL.TexOffset = Links.Count*0.1f;
			SL.Generate ();
		}
		catch(Exception E)
		{
			// Generation errors are logged and swallowed, so the link still gets its material and
			// colour and is returned.
			Debug.Log ("Screwed Up: " + E.Message + " @ " + E.StackTrace);
		}
		
		MR.material = LineMaterial;
		MR.castShadows = false;
		MR.receiveShadows = false;
			
		Colourise UH = New.AddComponent<Colourise>();
		UH.ShaderProperty = "_Color";
		UH.Colour = D.Colour;
		
		return MR.gameObject;
		
	}
	
	/// <summary>
	/// Filter for DisplayRelationship: Upstream keeps only backward links, Downstream only forward
	/// ones.
	/// </summary>
	public enum Direction
	{
		Both,
		Upstream,
		Downstream
	}
	
	/// <summary>
	/// Both marks a top-level TraceConduit call, which resets the visited list; recursive calls
	/// pass a single direction.
	/// </summary>
	private enum TraceDirection
	{
		Forwards,
		Backwards,
		Both
	}
	
	public void Escaped()
	{
		Escapable.RemoveEscapable(this);
		Clear();
	}
}
