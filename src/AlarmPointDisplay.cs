/*
 * Draws a fixed icon over the screen position of every active alarm that has an origin object.
 * When the mouse is over an icon, the alarm name appears in a box that fades in. Clicking while
 * hovering the first such box, with the camera more than 15 units from the origin, passes the
 * origin to scriptperspective.Standalone.
 */
using System;
using UnityEngine;
public class AlarmPointDisplay : MonoBehaviour
{
	
	public Texture2D Icon;
	AlarmManager Alm;
	Camera cm;
	/// <summary>
	/// -1 means nothing is hovered; otherwise it holds the time the hover began, which drives the
	/// fade.
	/// </summary>
	float SmoothTransition = -1.0f;
	void OnGUI()
	{
		if(Alm == null)
		{
			Alm = DataCore.GetCore().GetComponent<AlarmManager>();
		}
		int Position = 0;
		if(cm == null)
		{
			cm = Camera.main;
		}
		bool Clicked = Input.GetMouseButtonDown(0);
		bool Mouse = false;
		foreach(AlarmDetail Det in Alm.CurrentAlarms)
		{
			if(Det.State == AlarmDetail.AlarmState.Alarm && Det.Origin != null)
			{
				if(cm == null)	{ return; }
				Vector3 ObPos = cm.WorldToScreenPoint(Det.Origin.transform.position+Det.Offset);
				if(ObPos.z > 0)
				{
					// Screen y counts up from the bottom and GUI y down from the top, so both the
					// icon rect and the mouse test flip y against Screen.height.
					Rect PositionRect = new Rect(ObPos.x-10,Screen.height - (ObPos.y-10),20f,20f);
					GUI.DrawTexture(PositionRect,Icon);
					if(PositionRect.Contains(new Vector2(Input.mousePosition.x,Screen.height-Input.mousePosition.y)))
					{
						Mouse=true;
						try
						{
						if(SmoothTransition == -1)
						{
							SmoothTransition = Time.time;
						}
						if(SmoothTransition >= 0)
						{
							// Fades over half a second: 0.25 s after the hover starts, Delay is
							// 0.5. Once Delay passes 1 it is skipped and the full colour is used.
							float Delay = ((Time.time - SmoothTransition)*2.0f);
							if(Delay>1.0f)	{ Delay = -2; }
							else
							{
								GUI.color = new Color(1.0f,1.0f,1.0f,Mathf.SmoothStep(0,1f,Delay));
							}
						}
						Vector2 Size = GUI.skin.box.CalcSize(new GUIContent(Det.Name));
						PositionRect = new Rect(ObPos.x+25f,Screen.height - (ObPos.y-10)+(30*Position),Size.x+20,28f);
						
						GUI.Box(PositionRect,Det.Name);
						if(Clicked)
						{
							if((cm.transform.position - Det.Origin.transform.position).magnitude > 15 && Position == 0)
							{
								scriptperspective.Standalone(Det.Origin,"auto");
							}
						}
						
						Position++;
						GUI.color = new Color(1,1,1,1);
						}
						catch(Exception e)
						{
							Debug.LogWarning(e.Message);
						}
					}
					
				}
			}
		}
		if(!Mouse)
		{
			SmoothTransition = -1f;
		}
	}
}
