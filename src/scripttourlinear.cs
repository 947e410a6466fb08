/*
 * Tours every object the search index returns for target, one after another in natural name order,
 * then brings the camera back to where it began, blocking the script meanwhile. Begin collects and
 * sorts the objects and calls MoveToNext. MoveToNext records the current camera pose as the start
 * of the next leg and fits the next object's bounds into a centre and a distance. OnUpdate
 * interpolates toward that goal and calls MoveToNext again each time a leg completes. When the
 * list runs out, a final leg returns to the pose saved in Begin, after which the step finishes;
 * StringLogicalComparer supplies the ordering.
 */
using UnityEngine;
using System.Collections.Generic;

public class scripttourlinear : ScriptStep  {
	
	public string target = "";
	/// <summary>
	/// Parsed into MoveTime. Each leg after the first lasts MoveTime times the number of objects,
	/// so 0.5 with four objects gives two seconds per leg.
	/// </summary>
	public string timing = "0.5";
	/// <summary>
	/// Sets the lower bound on the viewing distance at every stop and is parsed again on each
	/// MoveToNext call.
	/// </summary>
	public string distance = "20";
	float MoveTime = 1;
	Vector3 TargetPosition;
	Vector3 OriginalPosition;
	/// <summary>
	/// Holds the pose at Begin, which is the destination of the final return leg; the Original
	/// fields instead hold the start of the current leg.
	/// </summary>
	Vector3 StartPosition;
	float OriginalDistance;
	float TargetDistance;
	float StartDistance;

	float StartTime = -1;
	
	Quaternion TargetOrientation;
	Quaternion OriginalOrientation;
	Quaternion StartOrientation;
	
	/// <summary>
	/// Holds the current stop. While it is 0, OnUpdate uses the eased 2.5-second timing, which
	/// covers both the first stop and the return leg.
	/// </summary>
	int Index = 0;
	
	bool Initiating = true;
	
	List<GameObject> ObjectList = new List<GameObject>();
	
	SearchIndex.SearchResult[] Results;

	public override void Begin ()
	{
		StartTime = Time.time;
		Blocking = true;
		
		MoveTime = float.Parse (timing);
		
		OriginalPosition = Camera.main.transform.parent.position;
		OriginalOrientation = Camera.main.transform.rotation;
		OriginalDistance = Camera.main.transform.localPosition.magnitude;
		
		StartPosition = Camera.main.transform.parent.position;
		StartOrientation = Camera.main.transform.rotation;
		StartDistance = Camera.main.transform.localPosition.magnitude;

		GameObject targetObj = null;
		
		// With no results, the step unblocks and finishes at once without touching the camera.
		Results = SearchIndex.Search(target, false, false);
		if (Results.Length == 0) {
			Blocking = false;
			Finished();
			return;
		}
		foreach (SearchIndex.SearchResult R in Results) {
			ObjectList.Add(R.GO);
		}
		Results = null;
		// Natural ordering, so "item2" comes before "item10".
		ObjectList.Sort (delegate (GameObject x, GameObject y) {
			return StringLogicalComparer.Compare (x.name,y.name);
		});
		Debug.Log ("Starting Tour");

		TargetPosition = OriginalPosition;
		TargetDistance = OriginalDistance;
		
		// Starts at -1 because MoveToNext increments before use, so the first call lands on index
		// 0.
		Index = -1;
		MoveToNext ();
	}


	/// <summary>
	/// Advances to the next object and sets up one leg. It returns false past the end of the list
	/// or on a null entry, and OnUpdate treats either as the end of the tour.
	/// </summary>
	bool MoveToNext() {
		StartTime = Time.time;
		float DistanceMin = float.Parse(distance);

		Index ++;
		if (Index >= ObjectList.Count)
		{
			return false;
		}
		OriginalPosition = Camera.main.transform.parent.position;
		OriginalOrientation = Camera.main.transform.rotation;
		OriginalDistance = Camera.main.transform.localPosition.magnitude;
		// The view keeps its orientation from stop to stop.
		TargetOrientation = OriginalOrientation;

		GameObject targetObj = ObjectList[Index];
		
		if (targetObj != null) {
			GameObject tg = targetObj;
			Vector3 min = new Vector3(99999,99999,99999);
			Vector3 max = new Vector3(-99999,-999999,-999999);
			
			
			if (tg.GetComponent<Renderer>() != null) {
				Bounds b = tg.GetComponent<Renderer> ().bounds;
				if (b.min.x < min.x) min.x = b.min.x;
				if (b.max.x > max.x) max.x = b.max.x;			
				
				if (b.min.z < min.z) min.z = b.min.z;
				if (b.max.z > max.z) max.z = b.max.z;		
				
				if (b.min.y < min.y) min.y = b.min.y;
				if (b.max.y > max.y) max.y = b.max.y;			
			}
			
			
			// Every child renderer counts here, whatever its layer.
			Renderer[] rnd = tg.GetComponentsInChildren<Renderer>();
			foreach (Renderer r in rnd) {
				Bounds b = r.bounds;
				if (b.min.x < min.x) min.x = b.min.x;
				if (b.max.x > max.x) max.x = b.max.x;			
				
				if (b.min.z < min.z) min.z = b.min.z;
				if (b.max.z > max.z) max.z = b.max.z;	
				
				if (b.min.y < min.y) min.y = b.min.y;
				if (b.max.y > max.y) max.y = b.max.y;	
			}
			
			
			Vector3 SizeBuild = max-min;
			float VertX = (SizeBuild.x / 2) / Mathf.Tan ((Camera.main.fieldOfView / 2) * Mathf.Deg2Rad);
			float VertY = (SizeBuild.y / 2) / Mathf.Tan ((Camera.main.fieldOfView / Camera.main.aspect / 2) * Mathf.Deg2Rad);
			float VertZ = (SizeBuild.z / 2) / Mathf.Tan ((Camera.main.fieldOfView / 2) * Mathf.Deg2Rad);
			
			// Fits the box with one half-angle per axis and a 1.1 margin; the result is then
			// raised to at least distance.
			TargetDistance = Mathf.Max (VertX, VertY, VertZ) * 1.1f;
			
			Debug.Log ("Dimensions: " + SizeBuild);
			
			TargetPosition = new Vector3 (min.x + (SizeBuild.x / 2), min.y + (SizeBuild.y / 2), min.z + (SizeBuild.z / 2));

			if (TargetDistance < DistanceMin)
				TargetDistance = DistanceMin;

		}else { 
			return false;
		}

		return true;
	}
	
	public override void OnUpdate ()
	{
		float ftime;
		// The first leg and the return leg ease over 2.5 seconds, while the legs in between
		// advance linearly.
		if (Index == 0)
			ftime = Mathf.SmoothStep(0,1,(Time.time - StartTime)/2.5f);
		else ftime = (Time.time - StartTime)/(MoveTime*ObjectList.Count);
		if (ftime >= 1) {
			// Subtracting 1 carries the overshoot into this frame of the new leg, so 1.05 becomes
			// 0.05.
			if (MoveToNext()) {
				ftime--;
			} else if (ObjectList.Count > 0) {
				Debug.Log ("Switching To Original Position");
				OriginalPosition = TargetPosition;
				OriginalOrientation = TargetOrientation;
				OriginalDistance = TargetDistance;
				TargetPosition = StartPosition;
				TargetOrientation = StartOrientation;
				TargetDistance = StartDistance;
				Index = 0;
				StartTime = Time.time;
				ObjectList.Clear();
				ftime = 0; // Just Transitioning To Main Spot
			} else {
				Blocking = false;
				Finished ();
			return;
			}
		}
		Camera.main.transform.parent.position = Vector3.Lerp(OriginalPosition,TargetPosition,ftime);
		Camera.main.transform.parent.rotation = Quaternion.Slerp(OriginalOrientation,TargetOrientation,ftime);
		Camera.main.transform.localPosition = new Vector3(0,0,-Mathf.Lerp(OriginalDistance,TargetDistance,ftime));
		
		base.OnUpdate ();
	}

	/// <summary>
	/// Orders strings the way people read numbered names: digit runs compare by value and letters
	/// compare without case, so "a2" sorts before "a10".
	/// </summary>
	public class StringLogicalComparer
	{
		public static int Compare(string s1, string s2)
		{
			//get rid of special cases
			
			if ((s1 == null) && (s2 == null)) return 0;
			else if (s1 == null) return -1;
			else if (s2 == null) return 1;
			
			if (s1.Equals(string.Empty) && s2.Equals(string.Empty)) return 0;
			else if (s1.Equals(string.Empty)) return -1;
			else if (s2.Equals(string.Empty)) return 1;
			
			// A string starting with a letter or digit sorts after one starting with anything
			// else, so "_x" comes before "x".
			bool s1Letter = char.IsLetterOrDigit(s1, 0);
			bool s2Letter = char.IsLetterOrDigit(s2, 0);
			
			if (s1Letter && !s2Letter) return 1;
			else if (!s1Letter && s2Letter) return -1;
			
			//both strings start with the same type of char, so let's go collating!
			
			int compareResult;
			int i1 = 0; //char index in s1
			int i2 = 0; //char index in s2
			
			while (true)
			{
				bool c1 = char.IsDigit(s1, i1);
				bool c2 = char.IsDigit(s2, i2);
				
				// For two non-digits, letters compare case-insensitively, other characters compare
				// by code, and a non-letter sorts before a letter. A digit against a non-digit
				// puts the digit first.
				if (!c1 && !c2)
				{
					bool letter1 = char.IsLetter(s1, i1);
					bool letter2 = char.IsLetter(s2, i2);
					
					if ((letter1 && letter2) || (!letter1 && !letter2))
					{
						if (letter1 && letter2)
						{
							compareResult = char.ToLower(s1[i1]).CompareTo(char.ToLower(s2[i2]));
						}
						else
						{
							compareResult = s1[i1].CompareTo(s2[i2]);
						}
						
						if (compareResult != 0)
						{
							return compareResult;
						}
					}
					else if (!letter1 && letter2) return -1;
					else if (letter1 && !letter2) return 1;
				}
				else if (c1 && c2)
				{
					compareResult = CompareNum(s1, ref i1, s2, ref i2);
					if (compareResult != 0) return compareResult;
				}
				else if (c1) return -1;
				else if (c2) return 1;
				
				// Both indices move together, and the string that runs out first sorts first, so
				// "ab" comes before "abc".
				i1++;
				i2++;
				
				if ((i1 >= s1.Length) && (i2 >= s2.Length)) 
				{
					return 0;
				}
				else if (i1 >= s1.Length) 
				{
					return -1;
				}
				else if (i2 >= s2.Length) 
				{
					return 1;
				}	
			}
		}
		
		/// <summary>
		/// Compares the digit runs at i1 and i2 by value and leaves each index on the last digit of
		/// its run, so the caller's increment steps past it. Leading zeros are ignored for the
		/// value: "007" and "12" have significant lengths 1 and 2, so "007" sorts first.
		/// </summary>
		private static int CompareNum(string s1, ref int i1, string s2, ref int i2)
		{
			int nzStart1 = i1; int nzStart2 = i2; // nz = non zero
			int end1 = i1; int end2 = i2;
			
			ScanNumEnd(s1, i1, ref end1, ref nzStart1);
			ScanNumEnd(s2, i2, ref end2, ref nzStart2);
			
			int start1 = i1; i1 = end1 - 1;
			int start2 = i2; i2 = end2 - 1;
			
			int len1 = end1 - nzStart1;
			int len2 = end2 - nzStart2;
			
			if (len1 < len2) return -1;
			else if (len1 > len2) return 1;
			
			int j1 = nzStart1; int j2 = nzStart2;
			int d;
			
			while (j1 <= i1)
			{
				d = s1[j1].CompareTo(s2[j2]);
				if (d != 0) return d;
				j1++; j2++;
			}
			
			//here is the tricky bit
			//this category of string, starting with the same substring denoting a number
			//differ in how many zeros are at the start - so "0001" << "01" << "1";
			len1 = end1 - start1;
			len2 = end2 - start2;
			
			if (len1 == len2) return 0; //completely equal (same number and same number of zeros at the start)
			else if (len1 > len2) return -1;
			
			return 1;
		}
		
		/// <summary>
		/// Sets end one past the last consecutive digit from start, and moves nzStart past any
		/// leading zeros. For "0040x" from 0, nzStart ends at 2 and end at 4; an all-zero run
		/// leaves nzStart equal to end.
		/// </summary>
		private static void ScanNumEnd(string s, int start, ref int end, ref int nzStart)
		{
			nzStart = start;
			end = start;
			
			bool countZeros = true;
			
			while (char.IsDigit(s, end))
			{
				if (countZeros && s[end].Equals('0'))
				{
					nzStart++;
				}
				else countZeros = false;
				
				end++;
				
				if (end >= s.Length) break;
			}
		}
	}
}
