/*
 * Builds a tube mesh along a tree of PipeElement objects and shades it by values read from
 * SuperpipeLink components. Generate lays a ring at the base, and DrawChildren recurses down the
 * tree adding two joined rings per parent-child edge. Vertices are grouped into sections that
 * split at branches and after each link holder; end caps are added at the end. Every section lists
 * the links at or below it. RefreshSections turns those amounts into UV y values scaled over
 * MinimumValue to MaximumValue. Update rebuilds when UpdateNeeded is set (SuperpipeElement sets it
 * when an element moves) and recolours when ValueUpdateNeeded is set.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class PipeElement {
	public GameObject Element;
	public PipeElement[] Children;
	[HideInInspector]
	public PipeElement Parent;
}

public class Superpipe : MonoBehaviour {
	
	/// <summary>
	/// auto scales from 0 to the total, maxconsumer uses the smallest and largest base-section
	/// link, manual keeps the inspector range, and none paints every UV at (1,1) and hides the
	/// indicator.
	/// </summary>
	public enum VarScaleMode {auto, maxconsumer, manual, none};
	/// <summary>
	/// Per section, additive sums its links, flat takes the first link and maximum takes the
	/// largest.
	/// </summary>
	public enum PresentationMode {additive, flat, maximum};
	
	public bool NegativeShader = false;
	
	public PipeElement BaseElement;
	
	/// <summary>
	/// A struct holding lists, so copies share the same lists. That is why Chain can carry the
	/// Links lists of other stored sections and add to them in place.
	/// </summary>
	struct GeoSection {
		public string Name;
		public List<int> Vertices;
		public List<SuperpipeLink> Links;
		public int Depth;
		public float Total;
		public List<List<SuperpipeLink>> Chain; // Links of this section and of every section above it
	}
	
	public Mesh TerminationPoint;
	public Mesh OriginPoint;
	
	public GameObject Indicator;
	public int Faces = 8;
	public float Radius = 0.5f;
	public bool Capped = true;
	
	public bool UpdateNeeded = true;
	/// <summary>
	/// string.Format pattern where {0} is the shown maximum.
	/// </summary>
	public string TotalFormat = string.Empty;
	
	public float MinimumValue = 0.0f;
	public float MaximumValue = 50.0f;
	public VarScaleMode ValueScaleMode = VarScaleMode.auto;
	/// <summary>
	/// Smallest allowed value range; narrower ranges are widened in RefreshSections.
	/// </summary>
	public float MinimumSpan = 5.0f;
	public PresentationMode PresMode = PresentationMode.additive;
	private PresentationMode PreviousPres;
	
	/// <summary>
	/// Generate adds the base section first, so index 0 is the base.
	/// </summary>
	List<GeoSection> Sections = new List<GeoSection>();
	GameObject SourceIndicator;
	TextMesh ValueMesh;
	
	/// <summary>
	/// Elements from a shown link up to the base. When it is empty, the whole tree is drawn.
	/// </summary>
	List<GameObject> Route = new List<GameObject>();
	
	[HideInInspector]
	public bool ValueUpdateNeeded;
	
	[HideInInspector]
	public string ActivePropertyName = string.Empty;
	
	// Use this for initialization
	void Start () {
		PreviousPres = PresMode;
		Generate();
	}
	
	// Update is called once per frame
	void Update () {
		if(UpdateNeeded || PreviousPres != PresMode)
		{
			Generate();
			UpdateNeeded = false;
			PreviousPres = PresMode;
		}
		if(ValueUpdateNeeded)
		{
			ValueUpdateNeeded = false;
			RefreshSections();
		}
	}
	
	Vector3[] Circle;
	/// <summary>
	/// Places points on a circle of Radius in the local XY plane with an angle step of 2π/F, for
	/// example 45° for 8 faces. The array holds F entries, with Faces 1 raised to 2.
	/// </summary>
	private void GenerateCircle()
	{
		int F = Faces;
		if(Faces == 1)
			F = 2;
		Circle = new Vector3[F];
		float AngleIncrement = (Mathf.PI * 2)/F;
		for(var iter = 0; iter < Faces; iter++) {
			float Angle = AngleIncrement * iter;
			float X = Radius * Mathf.Cos(Angle);
			float Y = Radius * Mathf.Sin(Angle);
			Circle[iter] = new Vector3(X, Y, 0);
		}
	}
	
	public GameObject GetPipelineChild(GameObject PC) {
		return PC.transform.GetChild(0).gameObject;
	}
	
	void OnDrawGizmos() {
		DrawGizmoLines(BaseElement);
	}
	
	/// <summary>
	/// Draws a yellow forward stub at each element and a blue line to each child, recursively.
	/// </summary>
	void DrawGizmoLines(PipeElement E) {
		Gizmos.color = new Color(1, 1, 0, 0.5f);
		Gizmos.DrawLine(E.Element.transform.position, E.Element.transform.position + E.Element.transform.forward * 1);
		Gizmos.color = new Color(0, 0, 1, 0.8f);
		if(E.Children == null)
			return;
		for(var I = 0; I < E.Children.Length; I++) {
			Gizmos.DrawLine(E.Element.transform.position, E.Children[I].Element.transform.position);
			DrawGizmoLines(E.Children[I]);
		}
	}
	
	private void RefreshSections()
	{
		// In none mode every vertex gets (1,1) and the value display is hidden.
		if(ValueScaleMode == VarScaleMode.none)
		{
			MeshFilter Filter = GetComponent<MeshFilter>();
			Mesh M = Filter.sharedMesh;
			Vector2 UV = new Vector2(1, 1);
			Vector2[] UVs = new Vector2[M.vertexCount];
			for(var iter = 0; iter < M.vertexCount; iter++)
				UVs[iter] = UV;
			if(Indicator != null)
			{
				SourceIndicator.active = false;
				ValueMesh.gameObject.active = false;
			}
			M.uv = UVs;
			return;
		}
		
		// Every provider link is added to each section up its chain, so the base section holds
		// every link in the tree.
		float Total = 0.0f;
		
		foreach(var Link in Sections[0].Links)
			Total += Link.Amount;
		// A manual scale keeps the range the user set.
		if(ValueScaleMode != VarScaleMode.manual)
		{
			MinimumValue = 0;
			MaximumValue = Total;
		}
		
		// Maximum is the number shown on the indicator: the total, or in maximum mode the largest
		// link found.
		float Maximum = Total;
		if(PresMode == PresentationMode.maximum)
			Maximum = -9999;
		
		// Links of 3, 7 and 2 give a range of 2 to 7, which the non-negative branch below lowers
		// to 0 to 7.
		if(ValueScaleMode == VarScaleMode.maxconsumer)
		{
			MinimumValue = 9999;
			MaximumValue = -9999;
			foreach(var Link in Sections[0].Links)
			{
				if(Link.Amount > MaximumValue)
					MaximumValue = Link.Amount;
				if(Link.Amount < MinimumValue)
					MinimumValue = Link.Amount;
			}
		}
		
		if(Indicator != null)
		{
			SourceIndicator.active = true;
			ValueMesh.gameObject.active = true;
		}
		
		MeshFilter F = GetComponent<MeshFilter>();
		Mesh M2 = F.sharedMesh;
		Vector2[] UVs2 = new Vector2[M2.vertexCount];
		
		// Makes the range symmetric about zero, so -8 to 5 becomes -8 to 8.
		if(NegativeShader)
		{
			if(Mathf.Abs(MinimumValue) > Mathf.Abs(MaximumValue))
				MaximumValue = Mathf.Abs(MinimumValue);
			else
				MinimumValue = -MaximumValue;
		}
		else
		{
			// Outside manual mode the range always includes zero.
			if(ValueScaleMode != VarScaleMode.manual && MinimumValue > 0)
				MinimumValue = 0;
		}
		
		// MaximumValue becomes MinimumSpan itself: 0 to 2 with a span of 5 becomes 0 to 5, or -5
		// to 5 with NegativeShader set.
		if(MaximumValue - MinimumValue < MinimumSpan)
		{
			MaximumValue = MinimumSpan;
			if(!NegativeShader)
				MinimumValue = 0;
			else
				MinimumValue = -MinimumSpan;
		}
		
		// While a route is shown, colour is flat at v = 1.
		if(Route.Count > 0)
		{
			for(var iter = 0; iter < M2.vertexCount; iter++)
				UVs2[iter] = new Vector2(1, 1);
		} else {
			// UV y is (value - min) / span, so a value of 12 on 0 to 20 gives 0.6. Vertices in no
			// section, such as the base ring and the caps, keep (0,0).
			float ValueSpan = (MaximumValue - MinimumValue);
			if(PresMode == PresentationMode.additive)
			{
				foreach(var Sec in Sections)
				{
					float V = 0;
					foreach(var Link in Sec.Links)
						V += Link.Amount;
					foreach(var Vert in Sec.Vertices)
					{
						UVs2[Vert] = new Vector2(1, (V - MinimumValue)/ValueSpan);
					}
				}
			}
			
			if(PresMode == PresentationMode.maximum)
			{
				foreach(var Sec in Sections)
				{
					// Starting at -9999 lets any link amount replace it.
					float M = -9999;
					foreach(var Link in Sec.Links)
					{
						if(Link.Amount > M)
							M = Link.Amount;
					}
					if(M > Maximum)
						Maximum = M;
					// A section without links shows zero, as in flat mode.
					if(Sec.Links.Count == 0)
						M = 0;
					foreach(var Vert in Sec.Vertices)
					{
						UVs2[Vert] = new Vector2(1, (M - MinimumValue) / ValueSpan);
					}
				}
			}
			
			if(PresMode == PresentationMode.flat)
			{
				foreach(var Sec in Sections)
				{
					float V = 0;
					if(Sec.Links.Count > 0)
						V = Sec.Links[0].Amount;
					foreach(var Vert in Sec.Vertices)
					{
						UVs2[Vert] = new Vector2(1, (V - MinimumValue) / ValueSpan);
					}
				}
			}
		}
		
		// ValueMesh exists only when an Indicator prefab supplied a Value child.
		if(ValueMesh != null)
		{
			ValueMesh.text = string.Format(TotalFormat, Maximum);
		}
		// Writes into the shared mesh, so every user of that mesh sees the new colours.
		M2.uv = UVs2;
	}
	
	/// <summary>
	/// Vertex 0 marks the base cap; caps with other values use the opposite triangle winding.
	/// </summary>
	public class EndPointInfo {
		public int Vertex;
		public Matrix4x4 Matrix;
		public EndPointInfo(int V, Matrix4x4 M) {
			Vertex = V;
			Matrix = M;
		}
	}
	
	private void DebugElement(PipeElement E, int Depth)
	{
		string Tab = string.Empty;
		for(var iter = 0; iter < Depth; iter++)
			Tab += "--";
		Debug.Log(Tab + E.Element.name);
		if(E.Children != null && E.Children.Length > 0)
		{
			for(var c = 0; c < E.Children.Length; c++)
				DebugElement(E.Children[c], Depth + 1);
		}
	}
	
	public void DebugOutput() {
		DebugElement(BaseElement, 0);
		Debug.Log("------------");
	}
	
	/// <summary>
	/// Build state shared by Generate and DrawChildren during one rebuild. Mat ends up holding the
	/// matrix of the last end ring drawn.
	/// </summary>
	List<Vector3> Vertices;
	List<Vector2> UVs;
	List<int> Indexes;
	Matrix4x4 Mat;
	List<EndPointInfo> EPI;
	/// <summary>
	/// For each drawn child, adds a ring at the parent and a ring at the child, each oriented along
	/// the edge, joins them, and recurses into the child.
	/// </summary>
	private void DrawChildren(PipeElement Ele, GeoSection Section)
	{
		bool First = true;
		GeoSection Parent = Section;
		int csec = Section.Depth;
		// The ring emitted just before this call, either the base ring or the parent edge's end
		// ring.
		int Start = Vertices.Count - Circle.Length;
		bool IsEndPoint = false;
		if(Ele.Children == null)
			return;
		for(var I = 0; I < Ele.Children.Length; I++)
		{
			var ele = Ele.Children[I];
			var E = ele.Element;
			ele.Parent = Ele;
			// An inactive child is skipped together with its whole subtree.
			if(!E.active)
				continue;
			if(Route.Count > 0 && !Route.Contains(ele.Element))
				continue;
			// Where an element has more than one child, each child starts its own branch section
			// one level deeper, with the parent's chain extended by the new Links list.
			if(Ele.Children.Length > 1)
			{
				GeoSection Last;
				Last = new GeoSection();
				Last.Depth = csec + 1;
				Last.Links = new List<SuperpipeLink>();
				Last.Chain = new List<List<SuperpipeLink>>(Parent.Chain) { Last.Links };
				Last.Vertices = new List<int>();
				Last.Name = "Branch: " + Ele.Element.name + " to " + ele.Element.name;
				Sections.Add(Last);
				Section = Last;
			}
			
			// Set once any child is drawn, so only an element with nothing drawn below it gets a
			// cap.
			IsEndPoint = true;
			var Elem = E.GetComponent<SuperpipeElement>();
			if(Elem == null)
			{
				Elem = E.AddComponent<SuperpipeElement>();
				Elem.Pipe = this;
			}
			Quaternion Rot;
			// LookRotation faces from the child toward the parent. The 180° turn about Y points
			// local Z from the parent to the child. Coincident positions fall back to identity
			// because LookRotation cannot use a zero vector.
			if(Ele.Element.transform.position == E.transform.position)
				Rot = Quaternion.identity;
			else
				Rot = Quaternion.LookRotation(Ele.Element.transform.position - E.transform.position, transform.up)
				* Quaternion.Euler(new Vector3(0, 180, 0));
			Matrix4x4 StartMat = Matrix4x4.TRS(Ele.Element.transform.position - transform.position
					,  Rot
					, new Vector3(1, 1, 1));
			
			for(var IC = 0; IC < Circle.Length; IC++)
			{
				Vertices.Add(StartMat.MultiplyPoint(Circle[IC]));
				// U runs from 0 to 1 around the ring. With 8 faces, vertex 7 gets 7/7 = 1.
				UVs.Add(new Vector2(((float)IC)/((float)(Circle.Length - 1)), 1));
				Section.Vertices.Add(Vertices.Count - 1);
			}
			
			int Current = Start;
			int Next = Vertices.Count - Circle.Length;
			// Only the first drawn child joins the incoming ring to its start ring. For later
			// siblings, the start ring is emitted without that join.
			if(First)
			{
				// Each face gives two triangles, (c+i, n+i+1, n+i) and (c+i, c+i+1, n+i+1). The
				// next index wraps to 0 at the ring's end.
				for(var Index = 0; Index < Circle.Length; Index++)
				{
					var Next2 = Index + 1;
					if(Next2 == Circle.Length)
						Next2 = 0;
					Indexes.Add(Current + Index);
					Indexes.Add(Next + Next2);
					Indexes.Add(Next + Index);
					Indexes.Add(Current + Index);
					Indexes.Add(Current + Next2);
					Indexes.Add(Next + Next2);
				}
			}
			
			// The second band joins this edge's start ring to its end ring at the child.
			Current = Vertices.Count - Circle.Length;
			Quaternion RotJ;
			if(Ele.Element.transform.position == E.transform.position)
				RotJ = Quaternion.identity;
			else
				RotJ = Quaternion.LookRotation(Ele.Element.transform.position - E.transform.position, transform.up)
				* Quaternion.Euler(new Vector3(0, 180, 0));
			Mat = Matrix4x4.TRS(E.transform.position - transform.position
					,  RotJ
					, new Vector3(1, 1, 1));
			
			Next = Vertices.Count;
			for(var IC = 0; IC < Circle.Length; IC++)
			{
				Vertices.Add(Mat.MultiplyPoint(Circle[IC]));
				UVs.Add(new Vector2(((float)IC)/((float)(Circle.Length - 1)), 1));
				Section.Vertices.Add(Vertices.Count - 1);
			}
			
			for(var Index = 0; Index < Circle.Length; Index++)
			{
				var Next2 = Index + 1;
				if(Next2 == Circle.Length)
					Next2 = 0;
				Indexes.Add(Current + Index);
				Indexes.Add(Next + Next2);
				Indexes.Add(Next + Index);
				Indexes.Add(Current + Index);
				Indexes.Add(Current + Next2);
				Indexes.Add(Next + Next2);
			}
			
			var Link = E.GetComponent<SuperpipeLink>();
			if(Link != null) {
				// A provider adds its value to its own section and every section above it, so
				// upstream sections sum everything fed below them.
				foreach(var Links in Section.Chain)
					Links.Add(Link);
				// A new section begins below a link holder. The chain carries the holder's
				// ancestors, so providers further down also count toward them.
				GeoSection Last2;
				Last2 = new GeoSection();
				Last2.Depth = Section.Depth + 1;
				Last2.Links = new List<SuperpipeLink>();
				Last2.Chain = new List<List<SuperpipeLink>>(Section.Chain) { Last2.Links };
				Last2.Vertices = new List<int>();
				Last2.Name = "Data Provider @: " + ele.Element.name;
				Sections.Add(Last2);
				DrawChildren(ele, Last2);
				// The new section is dropped if nothing was drawn into it. This happens when the
				// child has no drawn children, or when it splits into branches that get their own
				// sections.
				if(Last2.Vertices.Count == 0)
					Sections.Remove(Last2);
			} else {
				DrawChildren(ele, Section);
			}
			First = false;
		}
		// Reached only when a child array exists. An element whose children were all empty,
		// inactive or off the route is capped at its last end ring.
		if(!IsEndPoint)
			EPI.Add(new EndPointInfo(Vertices.Count, Mat));
	}
	
	/// <summary>
	/// Depth-first search returning the first SuperpipeLink on the object or any descendant.
	/// </summary>
	private SuperpipeLink GetLinkFromChildren(GameObject Obj)
	{
		var Link = Obj.GetComponent<SuperpipeLink>();
		if(Link != null)
			return Link;
		for(var child = 0; child < Obj.transform.GetChildCount(); child++) {
			Link = GetLinkFromChildren(Obj.transform.GetChild(child).gameObject);
			if(Link != null)
				return Link;
		}
		return null;
	}
	
	List<SuperpipeLink> DisabledLinks = new List<SuperpipeLink>();
	/// <summary>
	/// DisabledLinks is cleared only when no route is showing, so switching routes keeps every
	/// earlier removal for ShowAll to undo.
	/// </summary>
	public void ShowRouteTo(GameObject G)
	{
		if(Route.Count == 0)
			DisabledLinks.Clear();
		Route.Clear();
		SuperpipeLink Link = GetLinkFromChildren(G);
		
		if(Link == null)
		{
			Debug.LogWarning("Unable To Locate Link Point On Object '" + G.name + "'");
			return;
		}
		
		// The target's link is recreated if needed, and it is taken off the list so ShowAll leaves
		// it alone.
		if(!Link.Active)
		{
			Link.CreateLink();
			DisabledLinks.Remove(Link);
		}
		
		DisableLinks(Link.gameObject);
		// Follows Parent pointers, which DrawChildren sets, so a Generate must have run first.
		for(var ele = Link.Element; ele != null; ele = ele.Parent)
			Route.Add(ele.Element);
		UpdateNeeded = true;
	}
	
	/// <summary>
	/// Drops the route, sets Active on every removed link and queues a rebuild.
	/// </summary>
	public void ShowAll()
	{
		Route.Clear();
		EnableLinks();
		DisabledLinks.Clear();
		UpdateNeeded = true;
	}
	
	private bool DisableLinkItems(PipeElement E, GameObject Exception) {
		if(E.Children == null) {
			// Leaf elements other than the route target lose their link. The call returns true
			// after it removes one, so the loop above repeats until none is left to remove. Each
			// leaf needs a SuperpipeLink, or this throws.
			if(E.Element != Exception) {
				var Link = E.Element.GetComponent<SuperpipeLink>();
				if(Link.Active) {
					DisabledLinks.Add(Link);
					Link.Remove();
					return true;
				}
			}
		} else {
			// The first removal returns true all the way up, ending this pass.
			for(var iter = 0; iter < E.Children.Length; iter++) {
				if(DisableLinkItems(E.Children[iter], Exception))
					return true;
			}
		}
		return false;
	}
	
	private void EnableLinks() {
		for(var iter = 0; iter < DisabledLinks.Count; iter++)
			DisabledLinks[iter].Active = true;
	}
	
	/// <summary>
	/// Each pass removes one link, so n leaf links take n + 1 full passes.
	/// </summary>
	private void DisableLinks(GameObject Exception)
	{
		while(DisableLinkItems(BaseElement, Exception));
	}
	
	/// <summary>
	/// Order matters: the circle, then the base section and base ring, then the tree, caps and mesh
	/// upload. After that come the origin marker and indicator, and last the UVs. Circle is cleared
	/// at the end, so each build makes it again.
	/// </summary>
	public void Generate()
	{
		Mesh M = new Mesh();
		M.name = name + " Generated Mesh";
		GenerateCircle();
		Vertices = new List<Vector3>();
		UVs = new List<Vector2>();
		Indexes = new List<int>();
		EPI = new List<EndPointInfo>();
		GameObject B = BaseElement.Element;
		Sections.Clear();
		GeoSection Mine = new GeoSection();
		Mine.Links = new List<SuperpipeLink>();
		Mine.Chain = new List<List<SuperpipeLink>> { Mine.Links };
		Mine.Vertices = new List<int>();
		Mine.Name = "Base";
		Mine.Depth = 0;
		Sections.Add(Mine);
			
		Quaternion Rot2 = B.transform.rotation;
		// The base ring faces its first transform child; with no child it keeps the element's
		// rotation. Base scale also applies.
		if(B.transform.GetChildCount() > 0) {
			Rot2 = Quaternion.LookRotation(B.transform.position - B.transform.GetChild(0).position, transform.up)
				* Quaternion.Euler(new Vector3(0, 180, 0));
		}
			
		Mat = Matrix4x4.TRS(B.transform.position - transform.position
				, Rot2
				, B.transform.localScale);
		// Vertex 0 marks this as the base cap.
		EPI.Add(new EndPointInfo(0, Mat));
		for(var I2 = 0; I2 < Circle.Length; I2++)
		{
			Vertices.Add(Mat.MultiplyPoint(Circle[I2]));
			UVs.Add(new Vector2(((float)I2)/((float)(Circle.Length - 1)), 0));
		}
		
		DrawChildren(BaseElement, Mine);
		
		// Each end point gets its own ring plus a centre vertex, joined as a triangle fan.
		if(Capped)
		{
			foreach(var EP in EPI)
			{
				int Start = Vertices.Count;
				for(var I = 0; I < Circle.Length; I++)
				{
					Vertices.Add(EP.Matrix.MultiplyPoint(Circle[I]));
					UVs.Add(new Vector2(((float)I)/((float)(Circle.Length - 1)), 0));
				}
				int End = Vertices.Count;
				int Center = Vertices.Count;
				// Centre of the cap at the ring's local origin.
				Vertices.Add(EP.Matrix.MultiplyPoint(new Vector3(0, 0, 0)));
				UVs.Add(new Vector2(0, 0));
				
				for(var Index = Start; Index < End; Index++)
				{
					int Next = Index + 1;
					if(Next == End)
						Next = Start;
					if(EP.Vertex == 0)
					{
						Indexes.Add(Next);
						Indexes.Add(Index);
						Indexes.Add(Center);
					} else {
						Indexes.Add(Center);
						Indexes.Add(Index);
						Indexes.Add(Next);
					}
				}
			}
		}
		
		M.vertices = Vertices.ToArray();
		M.uv = UVs.ToArray();
		M.SetTriangles(Indexes.ToArray(), 0);
		
		M.RecalculateBounds();
		M.RecalculateNormals();
		
		M.Optimize();
		
		MeshFilter Filter = GetComponent<MeshFilter>();
		Filter.sharedMesh = M;
		
		Vertices = null;
		UVs = null;
		EPI = null;
		Circle = null;
		
		GameObject SourceObj = BaseElement.Element;
		if(SourceObj != null)
		{
			MeshFilter SourceFilter = SourceObj.GetComponent<MeshFilter>();
			// On the first build the source gets a small marker using OriginPoint and this
			// renderer's material. After that the existing filter is found and the marker is left
			// as it is.
			if(SourceFilter == null) {
				SourceFilter = SourceObj.AddComponent<MeshFilter>();
				Renderer Rend = SourceObj.AddComponent<MeshRenderer>();
				SourceFilter.sharedMesh = OriginPoint;
				Rend.material = GetComponent<Renderer>().material;
				SourceObj.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
			}
			
			// The indicator is created once. Its child named Name is labelled with the source
			// name, and its child named Value becomes ValueMesh.
			if(SourceIndicator == null && Indicator != null)
			{
				SourceIndicator = (GameObject)Instantiate(Indicator);
				SourceIndicator.transform.parent = SourceObj.transform;
				SourceIndicator.transform.localPosition = Vector3.zero;
				for(var child2 = 0; child2 < SourceIndicator.transform.GetChildCount(); child2++)
				{
					var Obj =SourceIndicator.transform.GetChild(child2).gameObject;
					if(Obj.name == "Name")
					{
						var Text = Obj.GetComponent<TextMesh>();
						Text.text = SourceObj.name + " Total";
					}
					if(Obj.name == "Value")
					{
						ValueMesh = Obj.GetComponent<TextMesh>();
					}
				}
			}
		}
		
		// Runs last, so the UVs match the new sections and vertex count.
		RefreshSections();
	}
	
	/// <summary>
	/// Sets the object and all of its descendants active or inactive.
	/// </summary>
	private void AbleObject(GameObject G, bool Active) {
		G.active = Active;
		for(var iter = 0; iter < G.transform.GetChildCount(); iter++) {
			AbleObject(G.transform.GetChild(iter).gameObject, Active);
		}
	}
	
	/// <summary>
	/// Any exception ends the traversal of that branch silently.
	/// </summary>
	private void AbleElement(PipeElement E, bool Active) {
		try {
			AbleObject(E.Element, Active);
			if(E.Children != null)
			{
				foreach(var child in E.Children)
					AbleElement(child, Active);
			}
		} catch { }
	}
	
	List<GameObject> DisabledIndicators;
	/// <summary>
	/// Hides the base, every link object listed in any section and the whole element tree. The link
	/// objects are recorded for OnEnable.
	/// </summary>
	private void OnDisable() {
		DisabledIndicators = new List<GameObject>();
		try
		{
			BaseElement.Element.active = false;
		} catch { }
		
		for(var iter = 0; iter < Sections.Count; iter++) {
			for(int iter2 = 0; iter2 < Sections[iter].Links.Count; iter2++) {
				try
				{
					DisabledIndicators.Add(Sections[iter].Links[iter2].gameObject);
					Sections[iter].Links[iter2].gameObject.active = false;
				} catch { }
			}
		}
		AbleElement(BaseElement, false);
	}
	
	/// <summary>
	/// On the first enable DisabledIndicators is still null, so only the element tree is switched
	/// on.
	/// </summary>
	private void OnEnable() {
		try {
			BaseElement.Element.active = true;
		} catch { }
		AbleElement(BaseElement, true);
		if(DisabledIndicators != null) {
			foreach(var ind in DisabledIndicators) {
				ind.active = true;
			}
		}
	}
}
