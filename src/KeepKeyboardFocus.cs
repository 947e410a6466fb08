/*
 * Every frame marks keyboard input as consumed on the core's ControlSystem, which is looked up
 * once.
 */
using UnityEngine;

public class KeepKeyboardFocus : MonoBehaviour 
{
	private ControlSystem IS;

	void Update () 
	{
		if(IS == null)
		{
			IS = DataCore.GetCore().GetComponent<ControlSystem>();
		}

		IS.Consumed = ControlSystem.ConsumeType.keyboard;
	}
}
