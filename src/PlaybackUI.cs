/*
 * Replays a recorded history file into the scene through InteractionSystem. Start reads an XML
 * batch file into a ViewConfig and builds a table of play speeds. Pressing R opens the recording,
 * scans it once for its first and last stamps, and then each frame advances Elapsed by scaled
 * frame time and pushes each mapped field's value. A shift-click or right-click on the timeline
 * adds a second cursor B at an offset and switches to differential mode, which pushes A minus B.
 * Escape leaves differential mode first and history mode on the next press.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using UnityEngine;
using Historian;
using System.IO;

public class PlaybackUI : MonoBehaviour, EscapableAction
{
  /// <summary>
  /// EnableHistoryMode opens BaseDirectory + Config.Filename + ".txt". The extension is stripped at
  /// load, so a "file" of run.csv opens run.txt here.
  /// </summary>
  public string BaseDirectory = @"c:\FENRIREL\Data\";
  public Texture2D TimelinePointerA;
  public Texture2D TimelinePointerB;
  public Material DifferentialMaterial;
  public GameObject Simulator;
  
  public GUISkin HistorySkin;
  
  public enum HistoryRunMode
  {
  	none = 0,
  	normal = 1,
  	differential = 2
  }
  
  /// <summary>
  /// A drives playback. B exists only in differential mode. HPA keeps A's provider for its field
  /// names and address.
  /// </summary>
  InterHistory HistoryA;
  InterHistory HistoryB;
  HistoryProvider HPA;
  HistoryProvider HPB;
  /// <summary>
  /// The anchor for all time arithmetic: both A and B are set from it plus Elapsed each frame.
  /// </summary>
  DateTime HistoryAStartPoint;
  /// <summary>
  /// Playback seconds since the start point, which is frame time multiplied by PlaySpeed.
  /// </summary>
  float Elapsed;
  /// <summary>
  /// The number of seconds B is ahead of A; a negative value means B is behind.
  /// </summary>
  float HistoryBOffset;

  
  public int Span = 1440;
  /// <summary>
  /// Multiplies Time.deltaTime; 0 means paused.
  /// </summary>
  public float PlaySpeed = 1.0f;
  
  /// <summary>
  /// Maps a target property name to a field index in the recording. It is built on first update and
  /// reused while it is non-empty.
  /// </summary>
  Dictionary <string, int> HistoryLink = new Dictionary <string, int> ();
  
  public HistoryRunMode HistoryMode;
  
  DateTime StartPoint;
  DateTime EndPoint;
  
  ViewConfig Config;
  
  string SpeedDesc = "Normal Speed";
  

  void Start() 
  { 
    LoadBatchFile (@"c:\FENRIREL\Furnace\Furnace.bxml");
  	Initialise ();
  }
  
  /// <summary>
  /// Parallel arrays: index i holds a speed and its label, and PlaySpeedUp and PlaySpeedDown step
  /// between neighbours.
  /// </summary>
  float[] SpeedSequence;
  string[] SpeedSequenceName;
  
  void Initialise()
  {
    SpeedSequence = new float[8];
    SpeedSequenceName = new string[8];
    
  	SpeedSequence[0] = 0.5f;
  	SpeedSequenceName[0] = "Half Speed";
  	
  	SpeedSequence[1] = 1.0f;
  	SpeedSequenceName[1] = "Normal Speed";
  	
  	SpeedSequence[2] = 2.0f;
  	SpeedSequenceName[2] = "Double Speed";
  	
  	SpeedSequence[3] = 10.0f;
  	SpeedSequenceName[3] = "1s = 10s";
  	  
    SpeedSequence[4] = 60.0f;
    SpeedSequenceName[4] = "1s = 1m";
    
    SpeedSequence[5] = 600.0f;
    SpeedSequenceName[5] = "1s = 10m";
    
    SpeedSequence[6] = 1800.0f;
    SpeedSequenceName[6] = "1s = 30m";
    
    SpeedSequence[7] = 3600.0f;
    SpeedSequenceName[7] = "1s = 1h";
  	
  }
  
  
  /// <summary>
  /// Reads only direct children of the root. Other element names are ignored, a repeated name, file
  /// or granularity keeps the last one, int.Parse throws on a bad granularity, and a mapping
  /// without from or to attributes fails.
  /// </summary>
  void LoadBatchFile (string S)
  {
    XmlDocument XD = new XmlDocument ();
    XD.XmlResolver = null;
    XD.Load (S);
    
    ViewConfig VC = new ViewConfig();
    
    List<Mapping> Mappings = new List <Mapping> ();
    
    foreach (XmlNode Inner in XD.DocumentElement.ChildNodes)
    {
      if (Inner.Name == "name")
       VC.Name = Inner.InnerText;	
      
      if (Inner.Name == "file")
       VC.Filename = Path.GetFileNameWithoutExtension (Inner.InnerText);
      
      if (Inner.Name == "granularity")
       VC.Granularity = int.Parse (Inner.InnerText);
      
      if (Inner.Name == "mapping")
      {
      	string From = Inner.Attributes["from"].InnerText;
      	string To = Inner.Attributes["to"].InnerText;
      	Mapping M = new Mapping();
      	M.FromTag = From;
      	M.ToProperty = To;
      	Mappings.Add (M);
      }
      
    }
    
    VC.DataMapping = Mappings.ToArray ();
    
    Config = VC;

  }
  
  void Update ()
  {
  	if (Input.GetKeyDown(KeyCode.R))
  	{
  	  if (HistoryMode == HistoryRunMode.none)
  	  {
  	  	Escapable.AddEscapable (this, true);
  	  	
  		EnableHistoryMode ();
  	  }
  	  else
  	  {
  		DisableHistoryMode ();
  	  }
  	}
  	
  	if (HistoryMode != HistoryRunMode.none)
  	{
  		if (Input.GetKeyDown(KeyCode.E))
  		  PlaySpeedUp ();
  		if (Input.GetKeyDown(KeyCode.Q))
  		  PlaySpeedDown ();
  		if (Input.GetKeyDown(KeyCode.P))
  		{
  			// P toggles pause. For example, at 2.0 "Double Speed" it goes to 0 "Paused", and the
  			// next P restores 2.0 and its label.
  			if (PlaySpeed != 0)
  			{
  			  OldPlaySpeed = PlaySpeed;
  			  OldPlayDesc = SpeedDesc;
  			  PlaySpeed = 0.0f;
  			  SpeedDesc = "Paused";
  			}
  			else
  			{
  			  PlaySpeed = OldPlaySpeed;
  			  SpeedDesc = OldPlayDesc;
  			}
			
  		}
  		
  		
  	}
  	
  	if (HistoryMode != HistoryRunMode.none)
  	{
  	    UpdateHistoryData ();
  	}
  }
  
  bool AnyButtons;
  bool ButtonsShownLastFrame;
  string OldPlayDesc;
  float OldPlaySpeed;
  
  /// <summary>
  /// Clicking the timeline seeks. Position is (mouse x - 10) / bar width. With Screen.width 1180
  /// the bar is 1000 wide, so a click at 510 gives 0.5, which on a 3600-second recording means
  /// second 1800.
  /// </summary>
  void OnGUI()
  {
  	// ButtonsShownLastFrame holds last frame's AnyButtons, so the overlay hides the frame after buttons were shown.
  	if (HistoryMode != HistoryRunMode.none && !ButtonsShownLastFrame)
  	{
  		  GUI.skin = HistorySkin;
  		  
  		  if (HistoryMode == HistoryRunMode.normal)
  		  {
			GUI.Label (new Rect(Screen.width - 150, 10, 150, 25), HistoryA.CurrentTime.ToString());
			GUI.Label (new Rect(Screen.width - 150, 30, 150, 30), SpeedDesc);
  		  }
  		  else 
  		  {
			GUI.Label (new Rect(Screen.width - 150, 8, 150, 25), HistoryA.CurrentTime.ToString());
			GUI.Label (new Rect(Screen.width - 150, 25, 150, 25), "vs " + HistoryB.CurrentTime.ToString());
			GUI.Label (new Rect(Screen.width - 150, 40, 150, 25), SpeedDesc);
  		  }
  		  
  			Rect SelectTime = new Rect (10, 10, Screen.width - 180, 15);
  			GUI.Box (SelectTime, "", GUI.skin.GetStyle("Timeline"));
  			if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
  			{
  				// GUI rects use a top-down y, while Input.mousePosition is bottom-up, so y is
  				// flipped before the hit test.
  				if (SelectTime.Contains (new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y)))
  				{
  				  float Position = Input.mousePosition.x - 10;
  				  Position /= SelectTime.width;
  				  TimeSpan S = EndPoint.Subtract (StartPoint);
  				  float Spa = (float)S.TotalSeconds;
  				  if (Input.GetKey(KeyCode.LeftShift) || Input.GetMouseButtonDown(1))
  				  {
  				    // This offset puts B at the clicked time, because B's time is the start plus
  				    // Elapsed plus HistoryBOffset, which equals Spa * Position.
  				    HistoryBOffset = (Spa * Position) - Elapsed;
  				    if (HistoryMode == HistoryRunMode.normal)
  				    {
  				      HistoryMode = HistoryRunMode.differential;
  				      HPB = new TDHistoryProvider();
  					  HPB.Open (HPA.Address);
  					  HistoryB = new InterHistory (HPB);
  					  HistoryB.Granularity = HistoryA.Granularity;
  					  // UpdateHistoryData recomputes B's time every frame from HistoryAStartPoint,
  					  // Elapsed and the offset.
  					  HistoryB.CurrentTime = HistoryB.CurrentTime.AddSeconds (Elapsed + HistoryBOffset);
  					  HistoryB.Begin ();
  					  DisplayModeBase DMB = GetComponent<DisplayModeBase>();
  					  DMB.Differential = true;
  					  // A second entry, so Escape leaves B first; re-adding with KillExisting would escape at once.
  					  Escapable.AddEscapable (this, "differential");
  				      
  				    }
  				  }
  				  else
  				  {
  				   if (HistoryMode == HistoryRunMode.differential)
  				   {
  				      // A plain click moves only A and keeps B's absolute time. For example, with
  				      // Elapsed 100 and offset 50, B is at 150; a click to 400 sets the offset to
  				      // -250, so B stays at 150.
  				      float OldElapsed = Elapsed + HistoryBOffset;
  				      Elapsed = (Spa * Position);
  				      HistoryBOffset = OldElapsed - Elapsed;
  				   }
  				   else
  				   {  
  					  Elapsed = (Spa * Position);
  				   }
  					// Seeking from a pause resumes at normal speed.
  					if (PlaySpeed == 0.0f)
  					{
  					  PlaySpeed = 1.0f;
  					  SpeedDesc = "Normal Speed";
  					}
  				  }
  				}
  			}
  			
  			TimeSpan SI = EndPoint.Subtract (StartPoint);
  			float Sp = (float)SI.TotalSeconds;
  			float Position2 = (float)HistoryA.CurrentTime.Subtract (StartPoint).TotalSeconds;
			Position2 /= Sp;
			// The bar starts at x=10, so a 10-wide pointer at 5 + width × fraction is centred on
			// the playback position.
			Rect Pointer = new Rect (5 + ((Screen.width - 180) * Position2), 25, 10, 20);
			GUI.DrawTexture (Pointer, TimelinePointerA);
			if (HistoryMode == HistoryRunMode.differential)
			{
  				Position2 = (float)HistoryB.CurrentTime.Subtract (StartPoint).TotalSeconds;
				Position2 /= Sp;
				Pointer = new Rect (5 + ((Screen.width - 180) * Position2), 25, 10, 20);
				GUI.DrawTexture (Pointer, TimelinePointerB);
			}


  	}
  	if (AnyButtons)
  	  ButtonsShownLastFrame = true;
  	else
  	  ButtonsShownLastFrame = false;
  }
  
  /// <summary>
  /// Needs an exact float match with an entry below the last one. At 3600, or any speed not in the
  /// table, it doubles instead, so 3600 becomes 7200 with the label "7200x Normal".
  /// </summary>
  void PlaySpeedUp()
  {
  for (int i = 0; i < SpeedSequence.Length - 1; i++)
  {
  if (PlaySpeed == SpeedSequence[i])
  {
    PlaySpeed = SpeedSequence[i + 1];
    SpeedDesc = SpeedSequenceName[i + 1];
    return;
  }
  }
  PlaySpeed *= 2;
  SpeedDesc = PlaySpeed + "x Normal";
  }
  
  /// <summary>
  /// Matching starts at index 1, so 0.5 halves to 0.25. A speed not in the table halves, so 7200
  /// goes back to 3600, which then follows the table again.
  /// </summary>
  void PlaySpeedDown()
  {
  
  for (int i = 1; i < SpeedSequence.Length; i++)
  {
  if (PlaySpeed == SpeedSequence[i])
  {
    PlaySpeed = SpeedSequence[i - 1];
    SpeedDesc = SpeedSequenceName[i - 1];
    return;
  }
  }
  PlaySpeed /= 2;
  SpeedDesc = PlaySpeed + "x Normal";
  }
  
  /// <summary>
  /// The Simulator object is off while history drives the values, and DisableHistoryMode turns it
  /// back on.
  /// </summary>
  void EnableHistoryMode()
  {
  	if (Simulator != null)
  	 Simulator.gameObject.SetActive (false);
  	  
  	TDHistoryProvider TDH = new TDHistoryProvider();
  	TDH.Open (BaseDirectory + Config.Filename + ".txt");
  	HistoryA = new InterHistory (TDH); 
  	HistoryA.Granularity = Config.Granularity;
  	HPA = TDH;
  	
  	Elapsed = 0;
  	
  	if (HistoryA.Begin ())
  	{
  	  // A second provider of the same runtime type, on the same address, reads every record to
  	  // find the first and last stamps, leaving HistoryA's provider unread. With no records,
  	  // StartPoint and EndPoint keep their earlier values.
  	  HistoryProvider Accessor = (HistoryProvider)(Activator.CreateInstance (HPA.GetType()));
  	  Accessor.Open (HPA.Address);
  	  HistoryRecord HR = Accessor.Next ();
  	  if (HR != null)
  	  {
  	    StartPoint = HR.Stamp;
  	    HistoryAStartPoint = StartPoint;
  	  }
  	  while(HR != null)
  	  {
  	    EndPoint = HR.Stamp;
  		HR = Accessor.Next ();
  	  }
  	  Accessor.Close ();
  	  HistoryA.CurrentTime = StartPoint;
  	  HistoryA.Update ();
  	  
  	  UpdateHistoryData (); 
  	}
  	
  	Debug.Log ("Recording Range: " + StartPoint + " - " + EndPoint);
  	
  	// Normal mode is set even when Begin returns false.
  	HistoryMode = HistoryRunMode.normal;
  }
  
  void DisableHistoryMode()
  {
  	if (HistoryMode == HistoryRunMode.differential)
  	{
  	  DisableDifferentialMode ();
  	}
  	
  	HistoryMode = HistoryRunMode.none;
  	
  	if (Simulator != null)
  	 Simulator.gameObject.SetActive (true);
  
  }
  
  /// <summary>
  /// Mappings whose FromTag matches no field name are skipped. A ToProperty that appears twice
  /// makes Dictionary.Add throw.
  /// </summary>
  void UpdateHistoryData()
  {
  	if (HistoryLink == null || HistoryLink.Count == 0)
  	{
  	  if (HistoryLink == null)
  	   HistoryLink = new Dictionary <string, int> ();
  	  
  	  foreach (Mapping M in Config.DataMapping)
  	  {
  	    for (int i = 0; i < HPA.Fields.Length; i++)
  		  if (M.FromTag == HPA.Fields[i].Name)
  		  {
  		    HistoryLink.Add (M.ToProperty, i);
  		    break;
  		  }
  	  }
  	}
  	
  	Elapsed += Time.deltaTime * PlaySpeed;
  	// A's time is rebuilt from the anchor each frame rather than advanced step by step, so a seek
  	// that sets Elapsed takes effect on the next frame.
  	HistoryA.CurrentTime = HistoryAStartPoint;
  	HistoryA.CurrentTime = HistoryA.CurrentTime.AddSeconds (Elapsed);
  	HistoryA.Update ();
  	
  	// Running past the end pauses and returns before pushing, so the last values pushed stay in
  	// place.
  	if (HistoryA.State == InterHistory.RecordingState.after)
  	{
  	  if (PlaySpeed != 0)
  	  {
  	    PlaySpeed = 0;
  	    SpeedDesc = "Paused";
  	  }
  	  
  	  return;
  	}
  	
  	if (HistoryMode ==  HistoryRunMode.normal)
  	{
  	foreach (KeyValuePair <string, int> Pair in HistoryLink)
  	{
 	  InteractionSystem.SetValue (Pair.Key, HistoryA.Record.Values[Pair.Value].Value.ToString ());
  	}
  	}
  	else if (HistoryMode == HistoryRunMode.differential)
  	{
      HistoryB.CurrentTime = HistoryAStartPoint.AddSeconds (Elapsed + HistoryBOffset);
  	  HistoryB.Update ();
  	
  	  if (HistoryB.State == InterHistory.RecordingState.after)
  	  {
  	   if (PlaySpeed != 0)
  	   {
  	    PlaySpeed = 0;
  	    SpeedDesc = "Paused";
  	   }
  	  
  	    return;
  	  }
  	
  	  foreach (KeyValuePair <string, int> Pair in HistoryLink)
  	  {
	    // Both histories read the same address, so one field index points to the same field in A
	    // and B.
	    InteractionSystem.SetValue (Pair.Key, (HistoryA.Record.Values[Pair.Value].Value - HistoryB.Record.Values[Pair.Value].Value).ToString ());
  	  }
  	}
  }
  
  /// <summary>
  /// Drops B, resets the offset to zero and clears the Differential flag on DisplayModeBase. Normal
  /// playback continues.
  /// </summary>
  public void DisableDifferentialMode()
  {
	if (HistoryMode == HistoryRunMode.differential)
	{
      DisplayModeBase DMB = GetComponent<DisplayModeBase>();
      DMB.Differential = false;
  	  HistoryMode = HistoryRunMode.normal;
  	  HistoryB = null;
  	  HistoryBOffset = 0;
  	}
  }
  
  /// <summary>
  /// In differential mode Escape only leaves differential mode. Otherwise it ends history mode and
  /// removes this escapable.
  /// </summary>
  public void Escaped ()
  {
    if (HistoryMode == HistoryRunMode.differential)
    {
  	  DisableDifferentialMode ();
    }
    else
    {
  	  DisableHistoryMode ();
      Escapable.RemoveEscapable (this);

    }
  }
}
