/*
 * Draws a label panel next to each registered Alerter's object on screen. It fades the panel in
 * over one second when the alerter leaves the OK state and out over one second when it returns.
 * Fade timing is kept on the Alerter itself in Transition and PreviousState, and a fully faded
 * self-destructing alerter is destroyed and dropped from the list. With TryToFit on, a panel that
 * would run off the right or bottom edge is mirrored to the other side. PreviousAngle keeps that
 * choice until the mirrored panel would itself leave the screen.
 */
using UnityEngine;
using System.Collections.Generic;

public class AlertOverlayCamera : MonoBehaviour 
{
	public GUISkin Skin;
	public string AlertOverlayTag;
	
	public bool LiveData;
	public Material UsedMaterial;
	public bool TryToFit = true;
	public class Alert
	{
		public GameObject Obj;
		public Alerter A;
		public Alert(Alerter Al)
		{
			A = Al;
			Obj = A.gameObject;
		}
	}
	
	List<Alert> Alerts;

	void Awake()
	{
		Alerts = new List<Alert>();
	}
	
	
	void OnGUI () 
	{
		// Guards OnGUI calls made before Awake has built the list.
		if(Equals(Alerts, null))
		{
			return;
		}
		if(Alerts.Count > 0)
		{
			if(UsedMaterial != null)
			{
				UsedMaterial.SetPass(0);
			}
			// Unity's GUI draws lower depth values on top, so 100 places these panels behind GUI
			// drawn with a lower depth.
			GUI.depth = 100;
			if(Skin != null)
			{
				GUI.skin = Skin;	
			}
			
			GUIStyle Buttons = GUI.skin.GetStyle("ActionButton");
			GUIStyle AlarmBG = GUI.skin.GetStyle("AlarmBackground");
			GUIStyle AlarmName = GUI.skin.GetStyle("AlarmName");
			
			for(int i=0;i<Alerts.Count;i++)
			{
				Alert Al = Alerts[i];
				bool Abort = false;
				float Delta = 1f;
				
				// A zero alpha is taken as an unset colour and replaced with translucent green.
				if(Al.A.Colour.a == 0)
				{
					Al.A.Colour = new Color(0f,0.9f,0f,0.9f);
				}
				if(Al.A.State != Alerter.AlertState.OK)
				{
					if(Al.A.PreviousState != Al.A.State)
					{
						Al.A.Transition = Time.time;
						Al.A.PreviousState = Al.A.State;
					}			
					
					// Fade in: Delta is the number of seconds since the state change, capped at 1.
					Delta = Time.time - Al.A.Transition;
					if(Delta>1)	{ Delta = 1; }
					
					Abort = true;
				}
				else
				{
					if( Al.A.PreviousState != Al.A.State)
					{
						// Stores the change time t as -(t+1), so a negative value marks a fade-out
						// and -(Transition+1) recovers t. Changing to OK at time 10 stores -11,
						// and at time 10.25 Delta is 1 - 0.25 = 0.75.
						Al.A.Transition = -(Time.time+1);
						Al.A.PreviousState = Al.A.State;
					}
					
					//Compute Negative Numbers Correctly.
					Delta = 1f- (Time.time-(-(Al.A.Transition+1)));
					
					if(Delta<0)
					{
						// -1 marks a finished fade-out; from then on Abort stays false and the
						// panel is not drawn.
						Al.A.Transition = -1;
						if(Al.A.SelfDestruct)
						{
							Destroy(Al.A);
							// i-- keeps the element that shifts into this slot from being skipped.
							Alerts.RemoveAt(i);
							i--;
							continue;
						}
					}
				}
				if(Al.A.Transition != -1)
				{
					Abort = true;
				}
				if(Al.Obj.active == false)
				{
					if(Al.A.EvenWhenDisabled == false)
					{
						Abort = false;
					}
				}
				// Abort being true means the panel is drawn; an inactive object is drawn only when
				// EvenWhenDisabled is set.
				if(Abort)
				{
					Vector3 ALPos = Camera.main.WorldToScreenPoint(Al.Obj.transform.position);
					
					if(ALPos.z > 0)
					{
						Matrix4x4 GUID = GUI.matrix;
						
						
						GUI.color = new Color(Al.A.Colour.r,Al.A.Colour.g,Al.A.Colour.b,Delta*Al.A.Colour.a);
						int Interactions = 0;
						if(!Equals(Al.A.Interactions, null))
						{
							Interactions = Al.A.Interactions.Length;
						}
						float Width = AlarmName.CalcSize(new GUIContent(Al.A.Name)).x;
						// The panel starts at the object's point less the background's left
						// border. It is 25 wider than the name and 18 taller per interaction, so
						// two interactions give a height of 86.
						Rect Position = new Rect(ALPos.x-AlarmBG.border.left,Screen.height-(ALPos.y),Width+25,50+(Interactions*18));
						
						Rect Backup = Position;
						
						
						//If we don't fit on the screen, we try to correctly offset ourselves.
						if(TryToFit)
						{
							float CenterX = 1;
							float CenterY = 1;
							if(Position.x + Position.width > Screen.width)
							{
								CenterX = -1;
							}
							if(Position.y+Position.height > Screen.height)
							{
								CenterY = -1;
							}
							
							// PreviousAngle 1 is a horizontal flip, 2 a vertical flip and 3 both.
							// A remembered flip holds until the rect, moved one width left or one
							// height up, would pass the left or top edge.
							if(Al.A.PreviousAngle == 1)
							{
								CenterX = -1;
								
								if(Backup.x-Backup.width < 0)
								{
									CenterX = 1f;
									Al.A.PreviousAngle = 0;
								}
							}
							
							
							
							if(Al.A.PreviousAngle == 2)
							{							
								CenterY = -1;
								if(Backup.y-Backup.height < 0)
								{
									CenterY = 1;
							
									Al.A.PreviousAngle = 0;
								}
								
							}
							
							if(Al.A.PreviousAngle == 3)
							{
								CenterX = (-1);
								CenterY = (-1);
								if(Backup.x-Backup.width < 0)
								{
									CenterX = 1f;
									Al.A.PreviousAngle = 0;
								}
								if(Backup.y-Backup.height < 0)
								{
									CenterY = 1;
									
								}
								if(CenterX == 1 && CenterY == -1)
								{
									Al.A.PreviousAngle = 1;
								}
								if(CenterX == -1 && CenterY == 1)
								{
									Al.A.PreviousAngle = 2;
								}
							}
							
							if(CenterX == -1 || CenterY == -1)
							{
								Matrix4x4 MovingToCenter = Matrix4x4.TRS(new Vector3(-Position.x,-Position.y, 0), Quaternion.identity, new Vector3(1, 1, 1));
								Matrix4x4 MovingBack;
								if(CenterX == 1)
								{
									MovingBack = Matrix4x4.TRS(new Vector3(Position.x,Position.y, 0), Quaternion.identity, new Vector3(1, 1, 1));
								}
								else
								{
									MovingBack = Matrix4x4.TRS(new Vector3(Position.x+(AlarmBG.border.left*2),Position.y, 0), Quaternion.identity, new Vector3(1, 1, 1));
								}
								// Moves the panel's corner to the origin, mirrors by -1 on the
								// flipped axes and moves it back. On a horizontal flip it adds
								// twice the left border so the mirror lines up with the anchor.
								GUI.matrix = MovingBack * Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0f,0f,0f), new Vector3(CenterX, CenterY, 1)) * MovingToCenter;
								if(CenterX == -1 && CenterY == 1)
								{
									// Text cannot be drawn mirrored, so Backup holds the flipped
									// rect in normal space for the name and buttons drawn after
									// the matrix is restored.
									Backup = new Rect(Position.x-Position.width+(AlarmBG.border.left*2),Position.y,Position.width,Position.height);
									Al.A.PreviousAngle = 1;
								}
								if(CenterX == -1 && CenterY == -1)
								{
									Backup = new Rect(Position.x-Position.width+(AlarmBG.border.left*2),Position.y-Position.height-10,Position.width,Position.height);
									Al.A.PreviousAngle = 3;
								}
								if(CenterX == 1 && CenterY == -1)
								{
									Backup = new Rect(Position.x,Position.y-Position.height-10,Position.width,Position.height);
									Al.A.PreviousAngle = 2;
								}
							}	
							
							
						}
						
						// Only the background is drawn under the mirroring matrix.
						GUI.Label(Position,string.Empty,AlarmBG);
						GUI.color = new Color(1f,1f,1f,Delta);
						Position = Backup;
						
						
						GUI.matrix = GUID;
						
						GUI.Label(Position,Al.A.Name,AlarmName);
						
						if(UsedMaterial != null)
						{
							UsedMaterial.color = Color.white;
						}
						if(LiveData==false)
						{
							// Interaction buttons start 45 below the panel top and step 15 down
							// each; these buttons and the acknowledge button only write a log line
							// when clicked.
							float TagPos = Position.y+45;
							if(!Equals(Al.A.Interactions, null))
							{
								foreach(string S in Al.A.Interactions)
								{
									float IWidth = Buttons.CalcSize(new GUIContent(S)).x;
									
									if(GUI.Button(new Rect(Position.x+10,TagPos,IWidth,20),S,Buttons))
									{
										Debug.Log("Launching An Interaction!");
									}
									TagPos+=(15);
								}
							}
						}
						else
						{
							if(GUI.Button(new Rect(Position.x+10,Screen.height-(ALPos.y-45),220,20),"Acknowledge Alarm",Buttons))
							{
								Debug.Log("Acknowledge Alarm");
							}
						}
						
						GUI.color = Color.white;
					}
					
					
				}
				else
				{
					Debug.Log("Not Drawing "+Al.A.Name);
				}
			}
		}
	}
	public void AddAlerter(Alerter A)
	{
		Alerts.Add(new Alert(A));
	}
	
	/// <summary>
	/// Removes every entry for this Alerter.
	/// </summary>
	public void RemoveAlerter(Alerter A)
	{
		// i-- after RemoveAt rechecks the element shifted into slot i, so consecutive entries for
		// the same Alerter are not missed.
		for(int i=0;i<Alerts.Count;i++)
		{
			if(Alerts[i].A == A)
			{
				Alerts.RemoveAt(i);
				i--;
			}
		}
	}
	
	public void Clear()
	{
		Alerts.Clear();
	}
	
}
