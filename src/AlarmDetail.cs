using UnityEngine;
using System;

/// <summary>
/// Sorts by state, then by priority highest first, then oldest first.
/// </summary>
public class AlarmDetail : System.IComparable<AlarmDetail>
{
	public enum AlarmPriority
	{
		Minor,
		Important,
		Critical,
		Connection,
		Message
	}
	public enum AlarmState
	{
		Acknowledged,
		Supressed,
		Alarm
	}
		public string Name, Comment;
		public GameObject Origin;
		public string Type;
		public Vector3 Offset = Vector3.zero;
		public float Stamp;
		public float TimeLimited = -1;
		public AlarmState State;
		
		public AlarmPriority Priority;
		
	public int CompareTo(AlarmDetail other) {
		// Acknowledged sorts before Supressed, which sorts before Alarm, following enum order.
		int res = State.CompareTo(other.State);
		if (res != 0) return res;
		
		//Worse priorities come first, let's sort with that always in mind, it's better this way.
		res = -(Priority.CompareTo(other.Priority));
		if (res != 0) return res;
		
		// Equal state and priority fall back to Stamp, so the earlier alarm comes first.
		return Stamp.CompareTo(other.Stamp);
	}

	
}
