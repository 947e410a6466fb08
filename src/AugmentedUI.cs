/*
 * Draws an immediate-mode toolbar along the top of the screen, right of the MapUI panel, that
 * cycles through active alarms and opens one of three pull-down panels: alarms, a playlist of
 * scripts and web links, or display modes with their regions. OnGUI keeps all its state in fields
 * between passes. PullDown, Opening, PullDownItem and NextPullDownItem drive a one-second slide
 * animation, while CurrentAlarm, AlarmTime and AlarmTransition drive the alarm crossfade. Picking
 * an alarm that has an origin either shows guidance choices or moves the orbital camera, depending
 * on the active control method. Each OnGUI pass stores the area it covers in Blockout, which
 * LateUpdate hands to ControlSystem.
 */
using UnityEngine;

public class AugmentedUI : MonoBehaviour 
{
	[System.Serializable]public class PlayListItem
	{
		public enum PlayListItemType
		{
			Script = 0,
			Movie = 1,
			WebLink = 2
		};

		public PlayListItemType ItemType;

		public string Name;
		public string File;
		public string Folder;
	};

	/// <summary>
	/// Entries shown in panel 2; each row takes 35 pixels, so that panel is Length * 35 + 20 tall.
	/// </summary>
	public PlayListItem[] Playlist;

	[System.Serializable]public class AlarmIcons
	{
		public Texture Image;
		public string Name;
	};

	public MapUI Previous;

	AlarmManager Alms;

	public GUISkin Skin;
	public GUISkin MappingSkin;

	/// <summary>
	/// Index into Alms.CurrentAlarms of the alarm shown on the bar; -1 shows the default text and,
	/// while alarms exist, starts a transition that lands on index 0.
	/// </summary>
	int CurrentAlarm = -1;

	/// <summary>
	/// AlarmTime is the Time.time at which the shown alarm starts fading out, or -1 while waiting
	/// for a transition's midpoint; AlarmTransition is the Time.time the one-second fade began, or
	/// -1 when no fade runs.
	/// </summary>
	float AlarmTime = 4.0f;
	float AlarmTransition = -1.0f;

	/// <summary>
	/// PullDown encodes panel state: -1 closed, -2 fully open, and a positive Time.time while
	/// sliding. PullDownItem picks the panel (1 alarms, 2 playlist, 3 display modes),
	/// NextPullDownItem queues one to open once the current one has closed, and Opening gives the
	/// slide direction.
	/// </summary>
	float PullDown = -1.0f;
	int PullDownItem = -1;
	int NextPullDownItem = -1;
	bool Opening = true;

	Rect Blockout;

	Vector2 AlarmScrollbar = Vector2.zero;

	/// <summary>
	/// Y of the alarm row clicked in the alarm panel, where the follow-up choice buttons are drawn;
	/// -1 means no choice is pending.
	/// </summary>
	float ChoicePoint = -1.0f;
	AlarmDetail ChosenAlarm;

	DisplayModeBase DMB;

	void Start()
	{
		// Falls back to a MapUI on the same GameObject; its Width decides where the bar starts.
		if (Previous == null) Previous = gameObject.GetComponent<MapUI>();		

		Alms = DataCore.GetCore().GetComponent<AlarmManager>();
	}

	/// <summary>
	/// Draws the first icon at full size and every later one as a 15x15 badge at the same spot, 10
	/// pixels in, so extra icons stack on each other; a null or empty array draws nothing.
	/// </summary>
	void DrawAlarmIcons(float x, float y, float w, float h, Texture[] Icons)
	{
		if (Icons == null || Icons.Length == 0)
			return;

		GUI.DrawTexture(new Rect(x, y, w, h), Icons[0]);

		for (int t=1; t<Icons.Length; t++)
		{
			GUI.DrawTexture(new Rect(x + 10, y + 10, 15, 15), Icons[t]);
		}
	}

	void OnGUI()
	{
		GUI.skin = Skin;

		float TotalOffset = 0;

		float Start = 0;

		float Scale = 1.0f;

		float Offset = 10.0f;

		// The bar starts 10 pixels right of the MapUI panel, or at x 10 without one.
		if (Previous != null) Offset = Previous.Width + 10;

		ScaleDetails SD = UIScaling.Scale (Offset, 0);

		float Scaled = SD.ScreenWidth - SD.Offset (Offset + 30);

		float Height = 0;

		// Panel height, e.g. 3 alarms give 3 * 30 + 20 = 110 and 10 alarms give 320, capped at 200
		// so the list scrolls; display modes count one extra row for None.
		if (PullDown != -1)
		{
			if (PullDownItem == 1)
			{
				Height = Alms.CurrentAlarms.Count * 30 + 20;
				if (Height > 200) Height = 200;
			}

			if (PullDownItem == 2)			
				Height = Playlist.Length * 35 + 20;

			if (DMB == null) DMB = DataCore.GetCore ().GetComponent<DisplayModeBase> ();
			if (PullDownItem == 3)			
				Height = (DMB.DisplayModes.Length + 1) * 28 + 20;
		}

		if (PullDown != -1)
			TotalOffset = Height;

		// Area sent to ControlSystem in LateUpdate each frame, covering the bar and any open
		// panel (GUI coordinates, from the top).
		Blockout = new Rect (Offset, 0, Scaled, Height + 25);

		GUI.color = new Color(1,1,1,0.8f);

		// During a slide the whole GUI is shifted up through GUI.matrix by a SmoothStep over one
		// second. Opening goes from -Height to 0, so a panel drawn at y 0 slides down into view,
		// and closing goes from 0 to -Height. After one second an opening panel is marked fully
		// open (-2), and a closing one is marked closed and, if another panel was queued, starts
		// opening that one.
		if (PullDown > 0.0f)
		{
			float Adjustment = Height;

			float Elapsed = Time.time - PullDown;

			if (Elapsed > 1.0f)
			{
				if (Opening)
				{
					PullDown = -2;
					NextPullDownItem = -1;
				}
				else
				{
					PullDown = -1;
					Adjustment = 0;

					if (NextPullDownItem != -1)
					{
						Opening = true;

						PullDown = Time.time;
						PullDownItem = NextPullDownItem;
						NextPullDownItem = -1;
					}

				}
			}
			else
				Adjustment = Mathf.SmoothStep(0.0f, Height, Elapsed);

			if (Opening)
			{
				float Off = -Height + Adjustment;

				Matrix4x4 M = GUI.matrix;
				GUI.matrix = M * Matrix4x4.TRS(new Vector3(0, Off, 0), Quaternion.identity, new Vector3(1, 1, 1));
				Blockout.y += Off;
			}
			else
			{
				float Off = -Adjustment;

				Matrix4x4 M = GUI.matrix;
				GUI.matrix = M * Matrix4x4.TRS(new Vector3(0, Off, 0), Quaternion.identity, new Vector3(1, 1, 1));
				Blockout.y += Off;
			}

			Start = Height;
		}
		// A fully open panel keeps the bar below it.
		else if (PullDown == -2) Start = Height;

		Texture[] Ico = null;

		GUI.color = new Color(1,1,1,1);
		GUI.Box (new Rect (Offset, 0 + Start, Scaled, 25), "", GUI.skin.button);

		GUI.color = new Color(1,1,1,0.8f);

		string Text = "No Active Alarms";

		if (Alms.CurrentAlarms.Count > 0)
		{

			// With alarms present and none shown yet, a transition starts with AlarmTime -1, so
			// its midpoint advances CurrentAlarm from -1 to 0.
			if (CurrentAlarm < Alms.CurrentAlarms.Count && CurrentAlarm == -1 && AlarmTransition == -1)
			{
				CurrentAlarm = -1;
				AlarmTransition = Time.time;
				AlarmTime = -1;
			}

			// Keeps the index valid when the list shrinks, and falls back to alarm 0, or to none
			// if alarm 0 is not in the Alarm state either.
			if (CurrentAlarm >= Alms.CurrentAlarms.Count) CurrentAlarm = 0;

			if (CurrentAlarm >= 0)
			{
				if (Alms.CurrentAlarms[CurrentAlarm].State != AlarmDetail.AlarmState.Alarm)
					CurrentAlarm = 0;

				if (CurrentAlarm == 0 && Alms.CurrentAlarms[CurrentAlarm].State != AlarmDetail.AlarmState.Alarm)
					CurrentAlarm = -1;
			}
		}			

		// A changed list restarts the cycle at the first alarm, shown for 4.5 seconds without a
		// fade.
		if (Alms.AlarmListChanged)
		{
			CurrentAlarm = 0;
			AlarmTransition = -1;
			AlarmTime = Time.time + 4.5f;
		}

		if (CurrentAlarm >= 0 && Alms.CurrentAlarms.Count > 0)
		{
			Text = Alms.CurrentAlarms[CurrentAlarm].Name;
			Ico = Alms.GetIcon(Alms.CurrentAlarms[CurrentAlarm]);
		}

	    if (Text != "No Active Alarms")
		{
			// An invisible button over the alarm text toggles the alarm panel the same way the
			// Alarms icon does.
			if (GUI.Button (new Rect (Offset + 10, 0 + Start, 200, 25), ""))
			{
				// If a panel is open or sliding it starts closing; a different panel is queued to
				// open afterwards, while the same one just closes. Clicking during a slide
				// restarts the one-second timer.
				if (PullDown != -1.0f)
				{
					Opening = false;

					if (PullDownItem != 1)
						NextPullDownItem = 1;
					else
						NextPullDownItem = -1;
				}
				else
				{
					Opening = true;
					PullDownItem = 1;
				}

				PullDown = Time.time;
			}
		}		

		// The transition fades the alarm text out over 0.5 seconds, advances CurrentAlarm at the
		// midpoint and fades it back in over the next 0.5. Setting AlarmTime only at the midpoint
		// makes the advance happen once; each alarm then stays 4.5 seconds before the next
		// fade-out, about 5 seconds per alarm. The index wraps to 0, and jumps to 0 when the next
		// alarm is not in the Alarm state.
		if (AlarmTransition != -1)
		{
			float Elapsed = Time.time - AlarmTransition;

			if (Elapsed > 0.5f)
			{
				if (AlarmTime == -1)
				{
					AlarmTime = Time.time + 4.5f;

					CurrentAlarm ++;
					if (CurrentAlarm >= Alms.CurrentAlarms.Count) CurrentAlarm = 0; 
					if (Alms.CurrentAlarms.Count > 0 && Alms.CurrentAlarms[CurrentAlarm].State != AlarmDetail.AlarmState.Alarm) CurrentAlarm = 0;
				}

				GUI.color = new Color(1,1,1,((Elapsed - 0.5f) * 2));
			}
			else
				GUI.color = new Color(1,1,1,(1 - (Elapsed * 2)));

			if (Elapsed > 1)
				AlarmTransition = -1;
		}

		if (AlarmTime != -1)
		{
			if (AlarmTime - Time.time < 0)
			{
				AlarmTransition = Time.time;
				AlarmTime = -1;
			}
		}

		// Drawn with the fade alpha set above; the color goes back to opaque right after the
		// icons.
		GUI.Label(new Rect (Offset + 40, 0 + Start, 200, 25), Text);

		if (Ico != null)
			DrawAlarmIcons(Offset + 10, 0 + Start, 25, 25, Ico);

		GUI.color = new Color(1,1,1,1);

		// The three panel buttons sit at the right end of the bar, 25 pixels apart.
		if (GUI.Button (new Rect (Offset + (Scaled - 30), Start, 25, 25), "", GUI.skin.GetStyle("Alarms")))
		{
			if (PullDown != -1.0f)
			{
				Opening = false;

				if (PullDownItem != 1)
					NextPullDownItem = 1;
				else
					NextPullDownItem = -1;
			}
			else
			{
				Opening = true;
				PullDownItem = 1;
			}

			PullDown = Time.time;
		}

		if (GUI.Button (new Rect (Offset + (Scaled - 55), Start, 25, 25), "", GUI.skin.GetStyle("Movies")))
		{
			if (PullDown != -1.0f)
			{
				Opening = false;

				if (PullDownItem != 2)
					NextPullDownItem = 2;
				else
					NextPullDownItem = -1;
			}
			else
			{
				Opening = true;
				PullDownItem = 2;
			}

			PullDown = Time.time;
		}

		if (GUI.Button (new Rect (Offset + (Scaled - 80), Start, 25, 25), "", GUI.skin.GetStyle("ViewModes")))
		{
			if (PullDown != -1.0f)
			{
				Opening = false;

				if (PullDownItem != 3)
					NextPullDownItem = 3;
				else
					NextPullDownItem = -1;
			}
			else
			{
				Opening = true;
				PullDownItem = 3;
			}

			PullDown = Time.time;
		}

		if (PullDown != -1.0f)
		{
			if (PullDownItem == 1)
			{
				GUI.Box (new Rect (Offset, 0, Scaled, Height), "");

				float H2 = Alms.CurrentAlarms.Count * 30 + 20;
				float Xdif = Offset;

				// When the full list (H2) is taller than the capped panel it goes in a scroll
				// view, e.g. 8 alarms give H2 = 260 > 200. Offset becomes 0 because the scroll
				// view's content has its own coordinates, and Xdif restores it afterwards.
				if (H2 > Height)
				{
					AlarmScrollbar = GUI.BeginScrollView (new Rect (Offset, 0, Scaled, Height), AlarmScrollbar, new Rect(0, 0, Scaled, H2));

					Offset = 0;
				}

				float Y = 10;

				foreach (var V in Alms.CurrentAlarms)					
				{
					Ico = Alms.GetIcon(V);

					if (GUI.Button (new Rect (Offset + 40, Y, Scaled - 50, 25), V.Name))
					{
						// Only alarms with an origin can be chosen; the row's Y becomes the place
						// for the choice buttons.
						if (V.Origin != null)
						{
							ChosenAlarm = V;
							ChoicePoint = Y;
						}
					}

					if (Ico != null)
						DrawAlarmIcons(Offset + 10, Y, 25, 25, Ico);

					Y += 30;
				}

				if (H2 > Height)
				{
					GUI.EndScrollView ();				
				}

				Offset = Xdif;
			}

			if (PullDownItem == 2)
			{
				GUI.Box (new Rect (Offset, 0, Scaled, Height), "");

				float Y = 10;

				for (int n=0; n<Playlist.Length; n++)
				{
					if (GUI.Button (new Rect (Offset + 10, Y, Scaled - 20, 25), Playlist[n].Name))
					{
						if (Playlist[n].ItemType == PlayListItem.PlayListItemType.WebLink)
							Application.OpenURL (Playlist[n].File);

						if (Playlist[n].ItemType == PlayListItem.PlayListItemType.Script)
						{
							// Running a script also starts closing the panel; a web link leaves it
							// open.
							ScriptSystem.RunScript (Playlist[n].File, Playlist[n].Folder, DataCore.GetCore().gameObject, null);

							PullDown = Time.time;
							NextPullDownItem = -1;
							Opening = false;
						}
					}

					Y += 35;
				}				
			}

			if (PullDownItem == 3)
			{
				GUI.Box (new Rect (Offset, 0, Scaled, Height), "");

				float Y = 10;

				if (DMB == null) DMB = DataCore.GetCore ().GetComponent<DisplayModeBase> ();

				if (GUI.Button (new Rect (Offset + 10, Y, 100, 25), "None"))
				{
					// None clears ModeName; each mode button sets it to that mode's name.
					if (DMB.ModeName != "" && DMB.ModeName != "None")
						DMB.ModeName = "";
				}

				Y += 28;

				for (int n=0; n<DMB.DisplayModes.Length; n++)
				{
					if (GUI.Button (new Rect (Offset + 10, Y, 100, 25), DMB.DisplayModes[n].Name))
					{
						DMB.ModeName = DMB.DisplayModes[n].Name;
					}

					Y += 28;
				}

				// With a mode set, a second column at x + 120 lists the regions from the top; each
				// button flips its region between active and inactive through DMB.Activate and the
				// enabled flag.
				if (DMB.ModeName != null && DMB.ModeName != "")
				{
					Y = 10;

					for (int n=0; n<DMB.Regions.Count; n++)
					{
						var R = DMB.Regions[n];

						if (R.Region.enabled)
						{
							if (GUI.Button (new Rect (Offset + 120, Y, Scaled - 130, 25), DMB.Regions[n].Region.Name))
							{
								DMB.Activate (DMB.Regions[n].Region.gameObject, false);
								R.Region.enabled = false;
							}
						}
						else
						{
							if (GUI.Button (new Rect (Offset + 120, Y, Scaled - 130, 25), DMB.Regions[n].Region.Name))
							{
								DMB.Activate (DMB.Regions[n].Region.gameObject, true);
								R.Region.enabled = true;
							}
						}

						Y += 28;
					}
				}
			}
		}

		IControlMethod CM = ControlSystem.GetActiveControlMethod ();
		// Under the CameraAndMovement control method, a pending choice shows four 50-pixel buttons
		// at the clicked row: line-follow guidance, walking, teleporting and interacting with the
		// alarm's origin. The guidance buttons clear the choice and close the panel only when
		// Escape returns true; interacting always does both.
		if (CM.GetType().Name == "CameraAndMovement")
		{
			if (ChoicePoint != -1.0f)
			{
				float Ofs = Offset + 20;

				// MappingSkin stays set until the next OnGUI pass sets Skin again at its start.
				GUI.skin = MappingSkin;

				GUIStyle GS = GUI.skin.GetStyle ("ChoiceButton");

				if (GUI.Button (new Rect (Ofs, ChoicePoint, 50, 50), "", GS))
				{
					PlayerGuidance PG = DataCore.GetCore ().GetComponent<PlayerGuidance> ();

					PG.Destinations = new Transform[] { ChosenAlarm.Origin.transform };

					if (PG.Escape (PlayerGuidance.NavMethod.LineFollow))
					{
						ChoicePoint = -1.0f;

						Opening = false;
						NextPullDownItem = -1;
						PullDown = Time.time;
					}
				}

				GUI.Label (new Rect (Ofs, ChoicePoint, 50, 50), "", GUI.skin.GetStyle ("GuideButton"));

				if (GUI.Button (new Rect (Ofs + 50, ChoicePoint, 50, 50), "", GS))
				{
					PlayerGuidance PG = DataCore.GetCore ().GetComponent<PlayerGuidance> ();

					PG.Destinations = new Transform[] { ChosenAlarm.Origin.transform };

					if (PG.Escape (PlayerGuidance.NavMethod.Walk))
					{
						ChoicePoint = -1.0f;

						Opening = false;
						NextPullDownItem = -1;
						PullDown = Time.time;
					}
				}

				GUI.Label (new Rect (Ofs + 50, ChoicePoint, 50, 50), "", GUI.skin.GetStyle ("WalkButton"));

				if (GUI.Button (new Rect (Ofs + 100, ChoicePoint, 65, 50), "", GS))
				{
					PlayerGuidance PG = DataCore.GetCore ().GetComponent<PlayerGuidance> ();

					PG.Destinations = new Transform[] { ChosenAlarm.Origin.transform };

					if (PG.Escape (PlayerGuidance.NavMethod.Teleport))
					{
						ChoicePoint = -1.0f;

						Opening = false;
						NextPullDownItem = -1;
						PullDown = Time.time;
					}
				}

				GUI.Label (new Rect (Ofs + 100, ChoicePoint, 50, 50), "", GUI.skin.GetStyle ("TeleportButton"));

				if (GUI.Button (new Rect (Ofs + 150, ChoicePoint, 50, 50), "", GS))
				{
					IndustrialUI IU = Camera.main.GetComponent<IndustrialUI> ();

					IU.InteractWith (ChosenAlarm.Origin);

					ChoicePoint = -1.0f;

					Opening = false;
					NextPullDownItem = -1;
					PullDown = Time.time;
				}

				GUI.Label (new Rect (Ofs + 150, ChoicePoint, 50, 50), "", GUI.skin.GetStyle ("SelectButton"));
			}
		}
		else
		{
			// Under any other control method the choice acts at once: the transitioning camera's
			// second camera is placed at the origin plus ViewOffset, looking back toward it, then
			// toggled. E.g. an origin at (5,0,5) with the default (1,0,1) puts it at (6,0,6)
			// facing (-1,0,-1).
			if (ChoicePoint != -1.0f)
			{
				OrbitalUI OI = Camera.main.gameObject.GetComponent<OrbitalUI>();

				if (ChosenAlarm.Origin != null)
				{
					Identity I = ChosenAlarm.Origin.GetComponent<Identity> ();

					Vector3 V = new Vector3(1, 0, 1);

					if (I != null && I.ViewOffset != Vector3.zero)
						V = I.ViewOffset;
					
					OI.TransitioningCamera.Camera2.transform.parent.position = ChosenAlarm.Origin.transform.position + V;
					OI.TransitioningCamera.Camera2.transform.parent.rotation = Quaternion.LookRotation(-V);
					OI.TransitioningCamera.Toggle();

					ChoicePoint = -1.0f;

					Opening = false;
					NextPullDownItem = -1;
					PullDown = Time.time;
				}
			}
		}
	}

	void LateUpdate()
	{
		// Uses the Blockout from the latest OnGUI pass, so ControlSystem gets the bar and panel
		// area as last drawn, slide offset included.
		ControlSystem.BlockoutRect(Blockout);
	}
}
