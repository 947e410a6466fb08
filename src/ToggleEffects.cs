using System.Xml.Serialization;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Turns the listed behaviours on or off together and relabels the action for the next press.
/// </summary>
public class ToggleEffects : Interaction
{
	public bool State = false;			// The State Of This Toggle
	
	public MonoBehaviour[] Behaviours;	// The Behaviours To Toggle
	
	public string OnName = "Turn On";	// The Name Of The On State
	public string OffName = "Turn Off";	// The Name Of The Off State
	
	public override void Interact (Interactor I)
	{
		if(!State)
		{
			// Off-To-On
			State = true;
		}
		else
		{
			// On-To-Off
			State = false;
		}

		// Toggle Behaviours
		foreach(MonoBehaviour MB in Behaviours)
		{
			MB.enabled = State;
		}
		
		// Set Name
		if(!State)
		{
			// The label names the action the next press will perform, not the current state.
			Name = OnName;
		}
		else
		{
			Name = OffName;
		}
	}
}
