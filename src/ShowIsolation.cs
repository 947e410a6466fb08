/*
 * Marks this object's isolation points with overlay alerts when it is interacted with. For each
 * backward relationship, FindIsoPoints follows backward links with the same relationship name
 * until it reaches an object that carries an IsolationPoint for that name. Each such object is
 * recorded once per relationship in IsoPoints. Each recorded object then gets a green alert, or
 * this object gets a red one when none were found. Registering with Escapable lets Escaped remove
 * them all later through ClearIsoPoints.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ShowIsolation : Interaction, EscapableAction
{
	RelationshipDetails RD;	
	
	private List<GameObject> CyclePrevention = new List<GameObject>{};
	private List<IsoPointInfo> IsoPoints = new List<IsoPointInfo>{};
	
	public override void Interact (Interactor I){
		
		// Alerts from an earlier press are taken away first.
		if (Escapable.Contains(this))
			Escaped();
		
		// Find All Relationships
		RelatedTo[] RTS = this.gameObject.GetComponents<RelatedTo>();
		
		List<string> Rels = new List<string>{};
		
		for(int i = 0;i < RTS.Length;i ++)
		{
			// Required
			if(!Rels.Contains(RTS[i].Relationship))
			{
				CyclePrevention.Clear ();
				if(HasIsolationPoint(RTS[i]))
					Rels.Add(RTS[i].Relationship);
			}
		}
		
		Rels.Sort();
		
		// Cleared once rather than per starting link, so an object already visited from one
		// backward link is skipped when another link reaches it.
		CyclePrevention.Clear ();
		
		IsoPoints.Clear ();
		
		foreach(RelatedTo RT in RTS)
		{
			if(!RT.Forwards)
			{
				// Find An Isolation Point
				FindIsoPoints(RT);
			}
		}
		
		AlertOverlayCamera AOC = DataCore.GetCore().GetComponent<AlertOverlayCamera>();
		if(AOC == null)
		{
			AOC = DataCore.GetCore().gameObject.AddComponent<AlertOverlayCamera>();
		}
		
		Debug.Log("Located " + IsoPoints.Count + " Isolation Points!");
		
		if(IsoPoints.Count == 0)
		{
			Alerter A = this.gameObject.AddComponent<Alerter>();
			A.Name = "No Isolation Points";
			A.State = Alerter.AlertState.Active;
			A.Colour = Color.red;
			A.EvenWhenDisabled = true;
			AOC.AddAlerter(A);
			// Listed so that Escape removes it too.
			IsoPoints.Add(new IsoPointInfo(string.Empty, gameObject));
		}
		else
		{
			foreach(IsoPointInfo IP in IsoPoints)
			{
				Alerter A = IP.G.AddComponent<Alerter>();
				A.Name = IP.Relationship + " Isolation Point";
				A.State = Alerter.AlertState.Active;
				A.Colour = Color.green;
				A.EvenWhenDisabled = true;
				AOC.AddAlerter(A);
			}
		}
		
		Escapable.AddEscapable(this,true);
		
	}
	
	// Recursion, To Find Isolation Points
	private void FindIsoPoints(RelatedTo RI)
	{
		IsolationPoint[] IPA = RI.Target.GetComponents<IsolationPoint>();
		
		foreach(IsolationPoint IP in IPA)
		{
			if(IP.Relationship == RI.Relationship)
			{
				bool Got = false;
				
				foreach(IsoPointInfo II in IsoPoints)
				{
					if(II.G == RI.Target && II.Relationship == RI.Relationship)
					{
						Got = true;
						break;
					}
				}
				
				if(!Got)
					IsoPoints.Add(new IsoPointInfo(RI.Relationship,RI.Target));
				
				// Stops at the first matching isolation point, so objects beyond it along the
				// chain are not searched.
				return;
			}
		}
		
		RelatedTo[] RelatedA = RI.Target.GetComponents<RelatedTo>();
		
		foreach(RelatedTo RA in RelatedA)
		{
			if(RA.Relationship != RI.Relationship)
				continue;
			
			// Only backward links are followed, and CyclePrevention stops the recursion from
			// revisiting a target in a loop.
			if(!RA.Forwards && !CyclePrevention.Contains(RA.Target))
			{
				CyclePrevention.Add(RA.Target);
				FindIsoPoints(RA);
			}
		}
		
		return;
	}
	
	private bool HasIsolationPoint(RelatedTo RI)
	{
		if(RD == null)
			RD = DataCore.GetCore().GetComponent<RelationshipDetails>();
		
		foreach(RelDetail R in RD.Relationships)
		{
			if(R.Name == RI.Relationship)
			{
				// The Energy flag of the first detail with this name decides; unknown names count
				// as false.
				return R.Energy;
			}
		}
		
		return false;
	}
	
	private void ClearIsoPoints()
	{
		AlertOverlayCamera AOC = DataCore.GetCore().GetComponent<AlertOverlayCamera>();
		foreach(IsoPointInfo IP in IsoPoints)
		{
			// Takes the first Alerter on the object, which is the one Interact added when the
			// object has no other Alerter.
			Alerter A = IP.G.GetComponent<Alerter>();
			if(AOC != null)
				AOC.RemoveAlerter(A);
			
			Destroy(A);
		}
		if(AOC != null)
			AOC.Clear ();
			
		IsoPoints.Clear ();
	}
	
	public void Escaped()
	{
		try{
		ClearIsoPoints();
		}
		catch{};
		
		Escapable.RemoveEscapable(this);
	}
	
	private class IsoPointInfo
	{
		public GameObject G;
		public string Relationship;
		public Identity I;
		
		public IsoPointInfo(string Rel,GameObject GO)
		{
			G = GO;
			Relationship = Rel;
			I = GO.GetComponent<Identity>();
		}
	}
}
