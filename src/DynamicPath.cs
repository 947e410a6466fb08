/*
 * Moves its object along a piecewise path of Points according to a shared variable, and can draw a
 * history trail of that movement. Start and Update resolve the variable through
 * InteractionSystem.Depend. PropertyUpdated maps the variable's value into a 0..1 fraction, and
 * SetPosition places the object on the matching segment. Update repeats PropertyUpdated about once
 * a second and retries the lookup each frame while it is unresolved. For history, NonTrivialRender
 * builds a child Tracker trace from recorded samples via GetPosition, and NonTrivialComparison
 * refreshes that trace, so it must run after a render has created the Tracker.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class DynamicPath : MonoBehaviour, INonTrivialHistory, ISharedPropertyUser 
{
	public string PropertyName = string.Empty;
	private SharedVariable Var;
	public float Perc;
	private float LastPerc = -999;
	public Vector3 Offset = Vector3.zero;
	/// <summary>
	/// Euler angles premultiplied onto both end rotations before slerping.
	/// </summary>
	public Vector3 ROffset = Vector3.zero;
	
	[Serializable]
	public class Point
	{
		public float Percentage;
		public GameObject RelativeTo;
		/// <summary>
		/// Used as a world position when RelativeTo is null; otherwise it is a local offset
		/// transformed by RelativeTo's transform.
		/// </summary>
		public Vector3 Position = Vector3.zero;
		[HideInInspector]
		public Vector3 LastPos = Vector3.zero;
	}
	
	public bool HandleMovingObjects;

	public List<Point> Points = new List<Point>();
	
	public void PropertyUpdated() 
	{
		// Without a resolved variable the object is parked at fraction 0.
		if (Var == null)
		{
			Perc = 0;
			SetPosition(0);
			return;
		}

		try
		{
			// Value 30 with Minimum 10 and Maximum 50 gives 20/40 = 0.5. A value that does not
			// parse throws before Perc is assigned, so the empty catch leaves Perc and the
			// position unchanged.
			Perc = (float.Parse(Var.Value) - Var.Minimum) / (Var.Maximum - Var.Minimum);
			SetPosition(Perc);
		} catch
		{
		}
	}
	
	void Start ()
	{
		Var = (SharedVariable)InteractionSystem.Depend(this.gameObject, this, PropertyName);
		// Time may not be read while the component is constructed.
		LastUpdate = Time.time;
		
		SetPosition(0);

		NonTrivialHistory.Enable(this);

		if (Var != null)
			PropertyUpdated();
		else
			SetPosition(0);
	}

	float LastUpdate;

	void Update()
	{
		if (Var == null)
		{
			// Each failed try also calls PropertyUpdated, which re-parks the object at 0.
			Var = (SharedVariable)InteractionSystem.Depend(this.gameObject, this, PropertyName);
			
			PropertyUpdated();
		}

		// Re-applying the value about once a second also picks up any movement of RelativeTo
		// objects.
		if (Time.time - LastUpdate > 1.0f)
		{
			LastUpdate = Time.time;
			PropertyUpdated();
		}
	}

	GameObject Tracker;

	private bool FirstComparison = true;

	private void SetPosition(float P)
	{
		for (int i = 0; i < Points.Count; i++)
		{
			// Points must be in ascending Percentage order; the segment used runs from the last
			// point at or below P to the next one (from the first point when P is below all).
			if (i == (Points.Count - 1) || Points[ i + 1 ].Percentage > P)
			{
				// At or past the last point the object sits on it without interpolation.
				if (i == (Points.Count - 1))
				{
					Vector3 B = Vector3.zero;
					
					// Here only the RelativeTo position is used, without Position added to it.
					if (Points[ i ].RelativeTo != null)
						B = Points[ i ].RelativeTo.transform.position;
					else
						B = Points[ i ].Position;
					
					transform.position = B + Offset;
					
					break;
				}
				
				// e.g. points at 0.2 and 0.6 with P 0.5 give 0.3/0.4 = 0.75.
				float diff = (P - Points[ i ].Percentage) / (Points[ i + 1 ].Percentage - Points[ i ].Percentage);
				
				// Rotation follows the path only when both ends have RelativeTo; otherwise it is
				// left as is. Slerp clamps diff to 0..1, so a P below the first point keeps the
				// first rotation.
				if (Points[ i ].RelativeTo != null && Points[ i + 1 ].RelativeTo != null)
				{
					Quaternion A = Points[ i ].RelativeTo.transform.localRotation;
					Quaternion B = Points[ i + 1 ].RelativeTo.transform.localRotation;
					Quaternion C = Quaternion.Euler(ROffset);
					transform.localRotation = Quaternion.Slerp(C*A, C*B, diff);
				} 
				
				Vector3 A2 = Points[ i ].Position;
				Vector3 B2 = Points[ i + 1 ].Position;
				
				
				
				if (Points[ i ].RelativeTo != null)
				{
					A2 = Points[ i ].RelativeTo.transform.position;
					A2 += Points[ i ].RelativeTo.transform.TransformVector(Points[ i ].Position);
				}
				else
					A2 = Points[ i ].Position;
				
				if ((Points.Count - 1) != i)
				{
					if (Points[ i + 1 ].RelativeTo != null)
					{
						B2 = Points[ i + 1 ].RelativeTo.transform.position;
						B2 += Points[ i + 1 ].RelativeTo.transform.TransformVector(Points[ i + 1 ].Position);
					}
				} else
				{
					B2 = A2;
				}
				
				// Vector3.Lerp clamps diff. With points at 0.2 and 0.6, a P of 0.1 gives diff
				// -0.25 and still lands on the first point.
				transform.position = Vector3.Lerp(A2, B2, diff) + Offset;
				
				break;
			}
		}
		
		LastPerc = Perc;
	}

	private Vector3 GetPosition(float P)
	{
		for (int i = 0; i < Points.Count - 1; i++)
		{
			// The same segment and RelativeTo placement as SetPosition; beyond the last point the
			// final segment ends on it.
			if (Points[ i + 1 ].Percentage > P || i == Points.Count - 2)
			{
				float diff = (P - Points[ i ].Percentage) / (Points[ i + 1 ].Percentage - Points[ i ].Percentage);
				

				Vector3 A = Points[ i ].Position;
				Vector3 B = Points[ i + 1 ].Position;

				if (Points[ i ].RelativeTo != null)
				{
					A = Points[ i ].RelativeTo.transform.position + Points[ i ].RelativeTo.transform.TransformVector(A);
				}
				
				if (Points[ i + 1 ].RelativeTo != null)
				{
					B = Points[ i + 1 ].RelativeTo.transform.position + Points[ i + 1 ].RelativeTo.transform.TransformVector(B);
				}
				
				return Vector3.Lerp(A, B, diff);
			}
		}
		
		LastPerc = Perc;
		
		// With a single point the loop is skipped and its raw Position is returned, ignoring
		// RelativeTo; an empty list throws here.
		return Points[ Points.Count - 1 ].Position;
	}

	/// <summary>
	/// Var stays null until Depend has resolved it.
	/// </summary>
	public SharedProperty[] GetNonTrivialProperties()
	{
		SharedProperty[] TempP = new SharedProperty[1];
		TempP[0] = Var;

		return TempP;
	}

	/// <summary>
	/// Any earlier Tracker is destroyed, and a fresh child with an identity local transform carries
	/// the MovementTraceFromHistory. This needs a resolved Var and samples in channel 0.
	/// </summary>
	public void NonTrivialRender(NTHistoryPackage Package, bool Comparison)
	{
		if (Tracker != null)
		{
			Destroy (Tracker);
			Tracker = null;
		}

		GameObject NewTracker = new GameObject();
		NewTracker.name = "Tracker";
		NewTracker.transform.parent = this.transform;
		NewTracker.transform.localPosition = Vector3.zero;
		NewTracker.transform.localScale = new Vector3(1, 1, 1);
		NewTracker.transform.localRotation = Quaternion.identity;
		Tracker = NewTracker;
		
		Debug.Log ("Loading 3D Tracking Line for Dynamic Path");

		MovementTraceFromHistory Tracking = NewTracker.AddComponent<MovementTraceFromHistory>();
		Tracking.ClearPoints();

		Debug.Log ("Returned Channels: " + Package.Channels.Count);

		Debug.Log ("Setting Up Positions");

		float LastHistory = 0;

		// Each sample is normalised as in PropertyUpdated, mapped through GetPosition and keyed by
		// its timestamp.
		foreach (HistoryPlayback.HistoryPoint.HistoryValue HV in Package.Channels[0].Samples.Values)
		{
			LastHistory = ((float)HV.Value - Var.Minimum) / (Var.Maximum - Var.Minimum);

			Vector3 PathTarget = GetPosition(LastHistory);

			Debug.Log("  Positioning @ " + PathTarget + " / " + HV.Stamp);

			Tracking.AddPoint(HV.Stamp, PathTarget);
		}
		
		// The beacon and the Tracing3D playback are attached only for a main render, not for a
		// comparison.
		if (!Comparison)
			Tracking.BeaconPrefab = DataCore.LoadDefaultPrefab("MotionBeaconPrefab");
		
		Tracking.TrailMaterial = DataCore.LoadDefaultMaterial("MotionTracker");
		
			
		Debug.Log ("Setup Complete");
		
		
		if (!Comparison && Tracking.BeaconPrefab == null)
		{
			Debug.Log ("Failed To Load Beacon Prefab Object, Damnit!");
		}
		
		LastHistory = ((float)Package.Channels[0].Samples.Values[0].Value - Var.Minimum) / (Var.Maximum - Var.Minimum);
		
		Tracking.TrackStart = Vector3.zero;

		Tracking.Regenerate();

		if (!Comparison)
		{
			Tracing3D Trace = NewTracker.AddComponent<Tracing3D>();
			Trace.Tracker = Tracking;
			Trace.Running = true;
		}
		
		// Combines the bounds of every child renderer; the first renderer replaces the ±9999
		// seeds.
		Vector3 Min = new Vector3(9999, 9999, 9999);
		Vector3 Max = new Vector3(-9999, -9999, -9999);

		Renderer[] Renderers = base.gameObject.GetComponentsInChildren<Renderer>();

		foreach (Renderer R in Renderers)
		{
			Bounds B = R.bounds;

			Vector3 Part = B.min;
		
			if (Part.x < Min.x)
				Min.x = Part.x;
			
			if (Part.y < Min.y)
				Min.y = Part.y;
			
			if (Part.z < Min.z)
				Min.z = Part.z;

			Part = B.max;
			
			if (Part.x > Max.x)
				Max.x = Part.x;
			
			if (Part.y > Max.y)
				Max.y = Part.y;
			
			if (Part.z > Max.z)
				Max.z = Part.z;
		}

		// Offset is half the combined extent and Scaling is an eighth of its diagonal. Bounds from
		// (0,0,0) to (2,4,4) give Offset (1,2,2) and Scaling 6/8 = 0.75.
		Vector3 Target = (Max - Min) / 2;


		Tracking.Offset = Target;
		
		Tracking.Scaling = (Max - Min).magnitude / 8;

		FirstComparison = true;
	}

	public void OnDestroy()
	{
		Destroy(Tracker);
	}

	public void NonTrivialCancel()
	{
		Debug.Log ("Destroying Non-Trivial Renderer...");

		if (Tracker != null)
		{
			Debug.Log ("Attempting To Destroy Tracker");
			Destroy (Tracker);
			Tracker = null;
		}
	}

	private int FrameCounter;

	/// <summary>
	/// Works only on every sixth call. Then it replaces the trace with two points from samples 0
	/// and 1, stamped now and a minute later, and resets the counter. It needs the Tracker from
	/// NonTrivialRender and at least two samples.
	/// </summary>
	public void NonTrivialComparison(NTHistoryPackage Package)
	{
		FrameCounter++;

		if (FrameCounter > 5)
		{
			MovementTraceFromHistory Tracking = Tracker.GetComponent<MovementTraceFromHistory>();
			Tracking.Points.Clear();
			Tracking.ClearPoints();
			
			float LastHistory = ((float)Package.Channels[0].Samples.Values[ 0 ].Value - Var.Minimum) / (Var.Maximum - Var.Minimum);
			
			Tracking.AddPoint(DateTime.Now, GetPosition(LastHistory));


			LastHistory = ((float)Package.Channels[0].Samples.Values[ 1 ].Value - Var.Minimum) / (Var.Maximum - Var.Minimum);

			Tracking.AddPoint(DateTime.Now.AddMinutes(1), GetPosition(LastHistory));

			Tracking.Regenerate();

			FrameCounter = 0;
		}
	}
}
