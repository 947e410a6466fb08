/*
 * Draws spinning rings around an object, one for each digital property condition that the
 * property's current value meets. AddDigital creates Ring entries from PropertyDisplay's Digital
 * settings and registers this component with each property through Depend, and PropertyUpdated
 * rebuilds all rings. UpdateRings destroys old ring objects, counts matches and stacks copies of
 * RingBase vertically around the object's bounds. Update keeps them scaled, placed and rotating,
 * applies textures that arrive late, and hides the rings while the object's renderer is disabled
 * or faded. Disabling the component destroys the rings and enabling rebuilds them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class RingThing : MonoBehaviour , ISharedPropertyUser
{
	public GameObject RingBase;
	/// <summary>
	/// A ring shows only while the property's Value string equals Condition exactly; Condition "0"
	/// takes the Digital's Zero tint and any other the One tint.
	/// </summary>
	class Ring
	{
		public SharedProperty Prop;
		public Color Colour;
		public GameObject RingOb = null;
		public string Condition = "0";
		public string Text  = string.Empty;

		public PropertyDisplay.Digital Dig;

		public Ring(GameObject G, ISharedPropertyUser U, SharedProperty V, PropertyDisplay.Digital D, string Val, string Txt)
		{
			V.Depend(G, U);
			Prop = V;
			if(Val == "0")
				Colour = D.Zero;
			else
				Colour = D.One;


			Dig = D;
			Condition = Val;
			Text = Txt;
		}
	}

	
	private List<Ring> Rings = new List<Ring>();
	
	public void Init()
	{

	}
	
	/// <summary>
	/// A ring created before its texture was ready; Value 0 picks TextureZero, anything else
	/// TextureOne.
	/// </summary>
	class WaitingForTexture
	{
		public GameObject Ob;
		public PropertyDisplay.Digital Dig;
		public int Value;
	}
	/// <summary>
	/// Null when nothing is pending; Update polls the entries and drops the list once it is empty.
	/// </summary>
	private List<WaitingForTexture> WaitQueue;
	
	private float Rot;
	private int ActiveRings = 0;
	
	private void UpdateRings()
	{
		// While hidden the rings stay destroyed; Update clears Hidden and rebuilds once the
		// renderer is visible and not faded.
		if(Hidden)
			return;


		
		if(!this.enabled)
			return;


		try
		{
			// Pending entries point at ring objects destroyed just below, so the queue is dropped
			// and refilled for the new rings.
			if(WaitQueue != null)
			{
				WaitQueue.Clear();
				WaitQueue = null;
			}
		
			ActiveRings = 0;

			foreach(Ring R in Rings)
			{
				if(R.RingOb != null)
				{
					R.RingOb.SetActive(false);
					Destroy(R.RingOb);
					R.RingOb = null;
				}
				
				// Exact string comparison, so a value such as "1.0" does not meet condition "1".
				if(R.Condition == R.Prop.Value)
					ActiveRings++;
			}



			
			Bounds B = OptimisedEnvBuild.GetRendererBoundsFor(this.gameObject);


			// With no active rings ActiveRings is 0; that case is caught below and only logged.
			float ys = B.extents.y/(ActiveRings + 1);

			float spacing = ys * (ys /ActiveRings);
			// Ring size is 1.2 times the wider horizontal extent, multiplied by the larger x or z
			// lossy scale.
			float Largest = Mathf.Max(B.extents.x, B.extents.z) *1.2f;
			
			float Offset = Mathf.Max(gameObject.transform.lossyScale.x, gameObject.transform.lossyScale.z);
			Vector3 Scale = new Vector3(Largest, Largest, Largest) * Offset;
			// The gap between rings is half the scaled ring size.
			spacing = Largest*Offset*0.5f;
			
			// The stack is centred on the bounds centre: three active rings with spacing 1 give
			// Distance 1, so offsets 1, 0 and -1.
			float Distance = (spacing * (ActiveRings-1))/2;

			int i = 0;
			foreach(Ring R in Rings)
			{
				if(R.Condition == R.Prop.Value)
				{
					GameObject Ring = GameObject.Instantiate(this.RingBase) as GameObject;
					Ring.name = R.Prop.Name;
					Ring.SetActive(true);
					Ring.transform.localScale = Scale;
					// Parenting to this object, then to its parent with world position kept,
					// leaves the ring beside this object so it does not inherit its transform;
					// Update sets the rotation directly.
					Ring.transform.SetParent(this.gameObject.transform);
					Ring.transform.position = new Vector3(B.center.x, B.center.y, B.center.z);
					Ring.transform.SetParent(this.gameObject.transform.parent, true);
					
					float Off = Distance - (i * spacing); 
					Ring.transform.position = new Vector3(Ring.transform.position.x, Ring.transform.position.y + Off, Ring.transform.position.z);
					Ring.transform.rotation = Quaternion.identity;


					Ring.layer = 14;
					
					MeshRenderer[] Ren = Ring.GetComponentsInChildren<MeshRenderer>();
					
					Texture2D TexToUse = null;
					// Reading either texture property starts its download if it has not begun.
					if(R.Condition == "0")
						TexToUse = R.Dig.TextureZero;
					else
						TexToUse = R.Dig.TextureOne;
					
					// Without a texture the ring shows its condition tint and is queued so Update
					// can apply the texture when it arrives.
					if(TexToUse == null)
					{
						
						
						for(int ii = 0; ii < Ren.Length; ii ++)
						{
							if(Ren[ii].material.HasProperty("_TintColor"))
								Ren[ii].material.SetColor("_TintColor",R.Colour);
						}
						
						if(WaitQueue == null)
							WaitQueue = new List<WaitingForTexture>();
						
						WaitingForTexture W = new WaitingForTexture();
						W.Dig =  R.Dig;
						W.Ob = Ring;
						// Rings only come from AddDigital with condition "0" or "1", so this parse
						// succeeds.
						W.Value = int.Parse(R.Condition);
						
						WaitQueue.Add(W);
						
					}
					else
					{
						// With a texture the tint is a fixed semi-transparent grey instead of the
						// condition colour.
						for(int ii = 0; ii < Ren.Length; ii ++)
						{
							if(Ren[ii].material.HasProperty("_TintColor"))
								Ren[ii].material.SetColor("_TintColor", new Color(0.5f,0.5f,0.5f,0.25f));
							
							if(Ren[ii].material.HasProperty("_MainTex"))
								Ren[ii].material.SetTexture("_MainTex", TexToUse);
						}
					}
					R.RingOb = Ring;
					i++;
				}
			}
		}
		catch(System.Exception E)
		{
			// A failure leaves the rings built so far in place and only logs the message.
			Debug.LogError(E.Message);
		}
	}
	//turn off
	public void CloseRings()
	{
		// Destroys the ring objects but keeps the Ring entries, so UpdateRings can recreate them.
		foreach(Ring R in Rings)
		{
			if(R.RingOb != null)
			{
				R.RingOb.SetActive(false);
				Destroy(R.RingOb);
				R.RingOb = null;
			}
		}
		
		
	}

	public void OnDisable()
	{
		CloseRings();
	}
	
	public void OnEnable()
	{
		UpdateRings();
	}
	
	public void Clear()
	{

		
		foreach(Ring R in Rings)
		{
			if(R.RingOb != null)
			{
				R.RingOb.SetActive(false);
				Destroy(R.RingOb);
				R.RingOb = null;
			}
		}
		
		// Unlike CloseRings this also forgets the entries, so AddDigital must run again before any
		// ring can appear.
		Rings.Clear();
	}
	
	/// <summary>
	/// Every Digital whose ID matches adds rings, so repeated IDs give repeated rings; Off and On
	/// become the text of the "0" and "1" rings.
	/// </summary>
	public void AddDigital(SharedProperty Prop, int PropID, string Off, string On)
	{
		PropertyDisplay PD = DataCore.GetCore().GetComponent<PropertyDisplay>();
		
		foreach(PropertyDisplay.Digital D in PD.Digitals)
		{
			if((D.ID  == PropID) && D.RingMode > -1)
			{
					
				if(D.RingMode == 2 || D.RingMode == 0) //Off
				{
					Rings.Add(new Ring(this.gameObject,this, Prop, D, "0", Off));
				}
				if(D.RingMode == 2 || D.RingMode == 1)//On
				{
					Rings.Add(new Ring(this.gameObject,this, Prop, D, "1", On));
				}
				
				
				
			}
		}
	}
	
	public void PropertyUpdated()
	{
		UpdateRings();
	}
	
	/// <summary>
	/// Registering first lets PropertyDisplay disable this component at once when rings are
	/// switched off; the renderer used for hide checks is chosen next.
	/// </summary>
	void Start()
	{
		PropertyDisplay.RegisterAs(gameObject, PropertyDisplay.VisionOption.rings);

		if(ParentRen == null)
		{
			ParentRen = gameObject.GetComponent<Renderer>();

			if(ParentRen == null)
			{
				Renderer[] Rens = gameObject.GetComponentsInChildren<Renderer>();
				for(int i = 0; i < Rens.Length; i ++)
				{
					if( (Rens[i].gameObject.name != "Text") && (Rens[i].gameObject.name != "Ring"))
					{
						ParentRen = Rens[i];
						break;
					}
				}
			}
		}

		// Builds the first rings from the current property values.
		PropertyUpdated();
	}

	Renderer ParentRen;
	bool Hidden = false;

	Vector3 LastPos;
	Vector3 LastScale;
	Vector3 TotalOffset = Vector3.zero;

	void Update()
	{
		if(Hidden)
		{
			// Leaves the hidden state once the renderer is enabled and its material is not "Faded"
			// or its per-renderer copy "Faded (Instance)".
			if(ParentRen.enabled)
				if(ParentRen.material.name != "Faded")
					if(ParentRen.material.name != "Faded (Instance)")
			{
				Hidden = false;
				CloseRings();
				UpdateRings();
			}

		}
		// Bounds are recomputed only when position or scale change, so a still object skips this
		// work each frame.
		if(this.transform.lossyScale != LastScale || this.transform.position != LastPos)
		{
			LastScale = this.transform.lossyScale;

			Bounds B ;
			B = new Bounds();
			bool IsFirst = true;
			MeshRenderer[] Rens = gameObject.GetComponentsInChildren<MeshRenderer>();
			foreach(MeshRenderer Ren in Rens)
			{
				if(IsFirst)
				{
					// The first renderer seeds the box with size twice its extents, matching its
					// bounds; later ones are encapsulated.
					B = new Bounds(Ren.bounds.center, Ren.bounds.extents * 2);
					IsFirst = false;
				}
				else
					B.Encapsulate(Ren.bounds);
			}


			// Offset of the bounds centre from the pivot, so rings stay centred on the mesh rather
			// than the transform origin.
			TotalOffset = new Vector3(B.center.x,B.center.y,B.center.z) -  this.gameObject.transform.position;
			
			float Largest = B.extents.x;
			if(B.extents.z > Largest)
				Largest = B.extents.z;
			Largest = Largest *1.2f;
			
			//Ok move the rings to match the scale
			foreach(Ring R in Rings)
			{
				if(R.RingOb == null)
					continue;

				R.RingOb.transform.localScale =new Vector3(Largest, Largest, Largest);
			}
			
			LastPos = this.transform.position;
			
			float lys = B.extents.y/(ActiveRings + 1);
			
			float lspacing = lys * (lys /ActiveRings);
			float lLargest = Mathf.Max(B.extents.x, B.extents.z) *1.2f;
			
			float lOffset = Mathf.Max(this.gameObject.transform.lossyScale.x, this.gameObject.transform.lossyScale.z);
			// Same spacing formula as UpdateRings, so moved rings keep their order and gaps.
			lspacing = lLargest*lOffset*0.5f;
			
			float lDistance = (lspacing * (ActiveRings-1))/2;
			
			int j = 0;
			foreach(Ring R in Rings)
			{
				// Skipping empty slots keeps j counting only built rings, as i does in
				// UpdateRings.
				if(R.RingOb == null)
					continue;
				
				float Off = lDistance - (j * lspacing); 
				R.RingOb.transform.position =  new Vector3(LastPos.x, LastPos.y + Off, LastPos.z) + TotalOffset;
				j++;
			}
		}

		if(WaitQueue != null)
		{
			for(int W = 0; W < WaitQueue.Count; W++)
			{
				WaitingForTexture WQ = WaitQueue[W];
				Texture2D Demanded;
				if(WQ.Value == 0)
					Demanded = WQ.Dig.TextureZero;
				else
					Demanded = WQ.Dig.TextureOne;

				if(Demanded != null)//Check Status
				{
					try
					{
						MeshRenderer[] Rens = WQ.Ob.GetComponentsInChildren<MeshRenderer>();
						for(int ii = 0; ii < Rens.Length; ii ++)
						{
							if(Rens[ii].material.HasProperty("_TintColor"))
								Rens[ii].material.SetColor("_TintColor", new Color(0.5f,0.5f,0.5f,0.25f));
							
							if(Rens[ii].material.HasProperty("_MainTex"))
								Rens[ii].material.SetTexture("_MainTex", Demanded);
						}
					}catch{}

					// Stepping W back after removal keeps the index on the entry that moved into
					// this slot.
					WaitQueue.RemoveAt(W); 
					W--;
				}
			}
			if(WaitQueue.Count == 0)
				WaitQueue = null;
		}

		// With no active rings there is nothing to hide or spin.
		if(ActiveRings > 0)
		{
			if(!Hidden) //If the ring is hidden, no need to update manually
			{				
				if(ParentRen.enabled)
				{
					if( (ParentRen.material.name == "Faded") || (ParentRen.material.name == "Faded (Instance)"))
					{
						CloseRings();
						Hidden = true;
					}
				}
				else
				{
					CloseRings();
					Hidden = true;
				}
			}
			
			// Spins at 45 degrees per second; the modulo keeps the angle in the range 0 to 360.
			Rot = (Rot + (45.0f * Time.deltaTime) )%360;
			
			foreach(Ring R in Rings)
			{
				if(R.RingOb != null)
				{
					R.RingOb.transform.rotation = Quaternion.Euler(new Vector3(0,Rot,0));
				}
			}
		}
	}
}
