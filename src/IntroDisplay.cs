using UnityEngine;


public class IntroDisplay : MonoBehaviour, EscapableAction
{	
	private static bool StartIntro = false;
	/// <summary>
	/// Static, so the first instance whose Update sees the flag starts the intro and clears it.
	/// </summary>
	public static void StartIt() { StartIntro = true; }
	
	public ControlInfo [] Controls;
	public GUISkin Skin;
	public Font HDPIFont;
	ScriptSystem Sys;
	
	public float TimeToAppearance = 5.0f;
	
	public Texture2D ControlLogo;
	LinearTimer CountUp;
	int Mode;
	Vector3 CameraPos;
	Quaternion CameraRot;
	Camera Cam;
	float LastStill;
	GameObject PlantRuleObject;
	
	void Start() 
	{ 
	  Cam = Camera.main;
	  CountUp = new LinearTimer (1.0f);
	  CountUp.Start ();
	  Mode = -1;
	  PlantRuleObject = GameObject.Find("Plant Rules");
	}
	
	void OnGUI()
	{
	  return;
	}

	void Update () 
	{	
	  // This handles a script that ended by itself. Sys is cleared first so the cleanup runs only
	  // once.
	  if (Sys != null && Sys.Playing == false)
	  {
	  	Sys = null;
	  	ControlSystem.UnlockControl (this.gameObject);
	  	PlantRuleObject.active = true;
	  	Escapable.RemoveEscapable (this);
	  }

	  
	  if (CameraPos != Cam.transform.position)
	  {
	    LastStill = Time.time;
		CameraPos = Cam.transform.position;
	  }
	  if (CameraRot != Cam.transform.rotation)
	  {
	    LastStill = Time.time;
		CameraRot = Cam.transform.rotation;
	  }
	  // While the script plays, the camera counts as moving, so the five-second idle check cannot
	  // fire mid-script.
	  if (Sys != null && Sys.Playing == true)
	  {
	    LastStill = Time.time;
	  }
	  if (Mode == 5)
	  {
	   if (Time.time - LastStill > 5.0f)
	   {
	     Mode = -1;
	     CountUp.Reset ();
	     CountUp.Duration = 1.0f;
		 CountUp.Start ();
	   }
	  }
	  if (Input.GetKeyDown(KeyCode.I) || StartIntro)
	  {
	    StartIntro = false;
	    
	    // A press while a script is already running does nothing, but the flag has still been
	    // cleared.
	    if (Sys == null)
	    {
	      Mode = 5;
	      
	      ControlSystem.LockControl (this.gameObject);
	      DisplayModeBase Dmb = DataCore.GetCore().GetComponent<DisplayModeBase>();
	      if (Dmb.ModeName != "None")
	       Dmb.ModeName = "None";
	      
	      Sys = ScriptSystem.RunScript ("plantwalkthrough", "Introductions", Camera.main.gameObject, null); 
	      Sys.AutoContinue = false;
	      Sys.CameraControl = true;
	      Sys.CameraReturn = ScriptSystem.CameraOnFinish.leave;
	      Escapable.AddEscapable (this, true);
	      
	    }
	   
	  }
	  
	}
	
	public void Escaped()
	{
	  if (Sys != null)
	  {
	    Sys.Stop ();
	    GameObject.Destroy (Sys);
	    ControlSystem.UnlockControl (this.gameObject);
	    Sys = null;
	    PlantRuleObject.active = true;
	    DisplayModeBase Dmb = DataCore.GetCore().GetComponent<DisplayModeBase>();
	    if (Dmb.ModeName != "None")
	      Dmb.ModeName = "None";
	    Cursor.visible = true;
	    Escapable.RemoveEscapable (this);
	  }
	}
}
