/*
 * Records named actions with their parameter strings. The static Action call forwards to the
 * shared Instance, which logs the action and appends it to an in-memory list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Actioneer : MonoBehaviour
{
	public static Actioneer Instance;
	
	private List<ActionData> Actions = new List<ActionData>{};
	
	/// <summary>
	/// Instance must be assigned before the first call; nothing in this class sets it.
	/// </summary>
	public static void Action(string Action, string Parameters)
	{
		Instance.Acted(Action,Parameters);
	}
	
	private void Acted(string Action, string Parameters)
	{
		Debug.Log("ACTION: <" + Action + " " + Parameters + ">");
		Actions.Add (new ActionData(Action,Parameters));
	}
	
	public class ActionData
	{
		public string Action;
		public string Parameters;
		
		public ActionData(string A, string B)
		{
			Action = A;
			Parameters = B;
		}
	}
}
