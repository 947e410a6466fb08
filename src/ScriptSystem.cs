/*
 * Runs XML-described scripts as a chain of ScriptStep objects attached to a host object, which is
 * the main camera unless a host is given. A RunScript or RunSubscript call adds the component and
 * marks it pending. On the next Update the component loads the XML, saves the camera pose and
 * walks the nodes, creating one step per element by reflection and filling its fields from the
 * element's attributes. Each frame, Update ticks the active steps and moves finished ones into
 * Complete; once no step is blocking, NextSteps resumes the walk. When the nodes run out or the
 * script is stopped, StopPlaying resets and cleans up finished steps, returns the camera and
 * unlocks control.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System.Reflection;

public class ScriptSystem : MonoBehaviour, EscapableAction {
	/// <summary>
	/// How the camera is treated when the script ends: walkback moves it back to the saved pose
	/// through MoveTo, restore snaps it back, and leave keeps it where the script left it.
	/// </summary>
	public enum CameraOnFinish {
		walkback,
		restore,
		leave
	}

	public string ScriptName = string.Empty;
	public string Folder = string.Empty;
	public bool ResetWhenDone = true;
	public bool AutoContinue = true;
	public CameraOnFinish CameraReturn = CameraOnFinish.restore;

	/// <summary>
	/// Steps that have begun and are still updated and drawn; persistent steps stay here after
	/// completing until Next clears them or the script stops.
	/// </summary>
	public List<ScriptStep> Active = new List<ScriptStep> ();

	public string CurrentComment = string.Empty;

	/// <summary>
	/// Finished steps in start order; Reset and Cleanup walk it backwards so that later changes are
	/// undone first.
	/// </summary>
	private List<ScriptStep> Complete = new List<ScriptStep> ();

	public bool RemoteControls;
	public bool Playing = false;

	/// <summary>
	/// Empty object holding the camera pose captured in StartPlaying; StopPlaying uses it to return
	/// the camera and then destroys it.
	/// </summary>
	private GameObject CameraOrigin;
	public bool CameraControl = true;

	public bool NoSkip = false;

	public bool CleanupAtEnd = true;

	public ScriptSystemUI SSUI;

	private Dictionary<string, string> Data = new Dictionary<string, string> ();

	public string NextMessage = "Press 'Space' to Continue or 'Backspace' to Repeat";

	/// <summary>
	/// Top-level nodes of the script, set by LoadInstructions or, for subscripts, directly to the
	/// given node's children, which makes StartPlaying skip loading.
	/// </summary>
	private XmlNodeList StepList;
	/// <summary>
	/// Stack of steps whose child nodes are being run; GetNextNode pops one and calls EndPersistent
	/// on it when its children are used up.
	/// </summary>
	private List<ScriptStep> Parents = new List<ScriptStep> ();
	private int ActiveStep = 0;

	/// <summary>
	/// Always true here, so every script loaded from a resource gets an empty block element
	/// appended as its last node.
	/// </summary>
	private bool BlockAtEnd = true;

	public GameObject FocusedObject;

	/// <summary>
	/// Set by the RunScript helpers so that loading happens on the component's first Update rather
	/// than inside the call.
	/// </summary>
	private bool PlayPending = false;

	private string OriginalScript = string.Empty;

	public bool DebugMode = true;

	/// <summary>
	/// Called through EscapableAction; StartPlaying registers this instance.
	/// </summary>
	public void Escaped() {
		Stop ();
		Escapable.RemoveEscapable (this);
	}

	/// <summary>
	/// Adds a runner to Host that plays the resource Folder/ScriptName; plain object names in the
	/// script are searched under Target first.
	/// </summary>
	public static ScriptSystem RunScript(string ScriptName, string FolderName, GameObject Host, GameObject Target) {
		if (FolderName == null) FolderName = string.Empty;
		if (Host == null) Host = Camera.main.gameObject;
		ScriptSystem SS = Host.AddComponent<ScriptSystem> ();
		SS.FocusedObject = Target;
		SS.ScriptName = ScriptName;
		SS.Folder = FolderName;
		SS.PlayPending = true;
		SS.Playing = true;

		return SS;
	}

	/// <summary>
	/// The leading '*' marks ScriptName as inline XML, which LoadInstructions parses directly
	/// instead of loading a resource.
	/// </summary>
	public static ScriptSystem RunScript(string ScriptContent) {
		GameObject Host = Camera.main.gameObject;
		ScriptSystem SS = Host.AddComponent<ScriptSystem> ();
		SS.FocusedObject = null;
		SS.ScriptName = "*" + ScriptContent;
		SS.Folder = string.Empty;
		SS.PlayPending = true;
		SS.Playing = true;

		return SS;
	}

	/// <summary>
	/// Plays the children of Node as their own script; because StepList is set here, no loading,
	/// option parsing or control locking happens, and the camera is left where it is at the end.
	/// </summary>
	public static ScriptSystem RunSubscript(XmlNode Node, ScriptSystem Parent) {
		GameObject Host = Camera.main.gameObject;
		ScriptSystem SS = Host.AddComponent<ScriptSystem> ();
		SS.FocusedObject = null;
		SS.StepList = Node.ChildNodes;
		SS.PlayPending = true;
		SS.Playing = true;

		SS.AutoContinue = Parent.AutoContinue;
		SS.CameraReturn = CameraOnFinish.leave;
		SS.CameraControl = Parent.CameraControl;
		SS.RemoteControls = Parent.RemoteControls;

		return SS;
	}

	/// <summary>
	/// Like Next, this retires every active step, so the next Update resumes the walk.
	/// </summary>
	public void SkipAhead() {
		Next ();
	}

	public void SetValue(string Name, string Value) {
		if (Data.ContainsKey (Name)) {
			Data [Name] = Value;
		} else {
			Data.Add (Name, Value);
		}
	}

	/// <summary>
	/// Throws KeyNotFoundException when Name was never set.
	/// </summary>
	public string GetValue(string Name) {
		return Data [Name];
	}
	
	void Update() {

		if (PlayPending) {
			PlayPending = false;
			StartPlaying ();
		}

		if (Playing) {
			

			int Blocking = 0;
			int NonPersistent = 0;

			for (int i=0;i<Active.Count;i++) {

				Active[i].OnUpdate();

				// OnUpdate may shrink Active, for example through Next or Stop, so the index is
				// checked again before it is used.
				if (i>Active.Count-1) break;


				if (Active[i].Complete && !Active [i].Persistent) {
					Complete.Add(Active[i]);
					Active[i].MovedOn();
					// Removing at i shifts the following step into slot i, hence the decrement so
					// that step is not skipped.
					Active.RemoveAt(i);
					i--;
				} else {
					if (!Active[i].Persistent) NonPersistent++;
					if (Active[i].Blocking) Blocking++;
				}
			}
						
			// A step that is unfinished but not Blocking keeps running while later nodes start.
			if (Blocking==0) {
				NextSteps();
			}
		}
	}

	public void Replay() {
		Debug.Log ("Replay Not Implemented Yet");
	}

	/// <summary>
	/// Retires every active step, including persistent ones, without adding them to Complete, so
	/// they are neither reset nor cleaned up at the end.
	/// </summary>
	public void Next() {
		for (int i=0;i<Active.Count;i++) {
			Active[i].Skip ();
			Active[i].MovedOn();
		}

		Active.Clear ();
	}

	/// <summary>
	/// Ends the script at once; unlike Next, MovedOn is not called on the skipped steps.
	/// </summary>
	public void Stop() {
		for (int i=0;i<Active.Count;i++) {
			Active[i].Skip ();
		}

		StopPlaying ();
	}

	void Start() {
		SSUI = DataCore.GetCore ().GetComponent<ScriptSystemUI> ();
	}	

	/// <summary>
	/// Lets each active step draw, then shows CurrentComment in a bar along the bottom edge.
	/// </summary>
	void OnGUI() {


		if (SSUI!=null) GUI.skin = SSUI.Skin;

		float NotPersistent = 0f;

		for (int i=0;i<Active.Count;i++) {
			Active[i].OnGUI ();
			if (!Active [i].Persistent) NotPersistent += 1f;
		}
		
		if (CurrentComment != string.Empty) {
			GUI.Box(new Rect(10,Screen.height-40,Screen.width-20,30),CurrentComment);
		}
	}

	/// <summary>
	/// Records the camera pose, loads the XML if no StepList was given, and runs nodes from the
	/// first until a blocking step or the end.
	/// </summary>
	public void StartPlaying() {
		Escapable.AddEscapable (this, true);
		Playing = true;
		ActiveStep = 0;

		if (CameraOrigin == null) CameraOrigin = new GameObject ("CameraOrigin");

		CameraOrigin.transform.position = Camera.main.transform.position;
		CameraOrigin.transform.rotation = Camera.main.transform.rotation;

		if (StepList == null) LoadInstructions ();

		// A script that failed to load leaves StepList null, and NextSteps then stops playing.
		CurrentNode = StepList != null ? StepList[0] : null;
		NextSteps (true);
	}

	/// <summary>
	/// Resets the finished steps when ResetWhenDone is set, undoes them in reverse, then returns
	/// the camera and unlocks control if this script holds it.
	/// </summary>
	private void StopPlaying() {
		Playing = false;
		CurrentComment = string.Empty;

		if (ResetWhenDone) Reset ();

		// The leaveall option keeps what the completed steps did.
		if (CleanupAtEnd) {
			for (int i=Complete.Count-1;i>=0;i--) {
				Complete[i].Cleanup();
			}
		}

		// Only walkback and restore move the camera; leave keeps its current pose.
		if (CameraControl) {
			Debug.Log ("Unlocking Camera Control...");
			if (CameraReturn==CameraOnFinish.walkback) {
				MoveTo MT = Camera.main.GetComponent<MoveTo>();
				if (MT==null) MT = Camera.main.gameObject.AddComponent<MoveTo>();
				MT.Target = CameraOrigin.transform;
				MT.enabled = true;
			}

			if (CameraReturn==CameraOnFinish.restore) {
				Camera.main.transform.position = CameraOrigin.transform.position;
				Camera.main.transform.rotation = CameraOrigin.transform.rotation;
			}


			if (Camera.main.GetComponent<Animation>()!=null) Camera.main.GetComponent<Animation>().Stop();
			ControlSystem.UnlockControl(this.gameObject);
		}

		// Steps still active (persistent captions) end with the script.
		Active.Clear ();
		Escapable.RemoveEscapable (this);
		// MoveTo copied the pose when its Target was set, so CameraOrigin can go.
		Destroy (CameraOrigin);
	}

	private void Reset() {
		for (int i=Complete.Count-1;i>=0;i--) {
			Complete[i].Reset();
		}
	}

	/// <summary>
	/// Fills StepList either from the inline text after '*' or from a TextAsset resource at
	/// Folder/ScriptName, then locks control when CameraControl is set.
	/// </summary>
	private void LoadInstructions() {

		bool Success = false;

		// Inline scripts bypass the appended block and the option parsing below.
		if (ScriptName!=string.Empty && ScriptName[0]=='*') {
			XmlDocument PassedData = new XmlDocument();
			Debug.Log ("Loading Passed Script: "+ScriptName.Substring(1));
			OriginalScript = ScriptName.Substring(1);
			PassedData.LoadXml(ScriptName.Substring(1));
			StepList = PassedData.DocumentElement.ChildNodes;
			Success = true;
			ActiveStep = 0;
		}



		if (!Success) {
			string Path = ScriptName;
			if (Folder!=string.Empty) Path = Folder+"/"+ScriptName;
			TextAsset Data = (TextAsset) Resources.Load(Path,typeof(TextAsset));

			if (Data == null) {
				Debug.LogError("Unable To Load Instruction File '"+Path+"'");
				return;
			}

			XmlDocument XmlData = new XmlDocument();
			XmlData.LoadXml (Data.text);

			OriginalScript = Data.text;

			if (BlockAtEnd) {
				XmlElement BlockEnd = XmlData.CreateElement("block");
				XmlData.DocumentElement.AppendChild(BlockEnd);
			}

			StepList = XmlData.DocumentElement.ChildNodes;
			// Options are found at any depth of the document, not only among the top-level nodes.
			XmlNodeList Options = XmlData.GetElementsByTagName("option");

			if (Options!=null) {
				foreach (XmlNode Data2 in Options) {
					// Each option needs a name attribute; leaveall, nocameralock and noreturn are
					// acted on, and any other value is only logged.
					string OptionName = Data2.Attributes["name"].Value;
					Debug.Log ("Processing Option: "+OptionName);
					if (OptionName=="leaveall") {
						CleanupAtEnd = false;
					}
					if (OptionName=="nocameralock") {
						CameraControl = false;
					}
					if (OptionName=="noreturn") {
						CameraReturn = CameraOnFinish.leave;
					}
				}
			}
		}

		if (CameraControl) {
			ControlSystem.LockControl(this.gameObject);
		}

		if (DebugMode) {
			string Dbg = "Steps: ";

			foreach (XmlNode CN in StepList) {
				Dbg += CN.Name+" - ";

			}

			Debug.Log (Dbg);
		}

	}

	/// <summary>
	/// Walk position: CurrentNode is the node the last step came from and ThisStep is that step;
	/// Assigned is true when CurrentNode already points at the next node to run and must not be
	/// advanced.
	/// </summary>
	XmlNode CurrentNode;
	private ScriptStep ThisStep;
	private bool Assigned = true;

	/// <summary>
	/// Walks the XML depth first, beginning steps until one is blocking and unfinished or the nodes
	/// run out. Example: for &lt;script&gt;&lt;pause time="2"/&gt;&lt;comment
	/// Text="Hi"/&gt;&lt;/script&gt;, the first call begins pause and returns because it blocks.
	/// Two seconds later Update calls again, and since Assigned is false, GetNextNode moves on to
	/// comment. That step finishes at once as a persistent step and stays in Active.
	/// </summary>
	private void NextSteps(bool first=false) {

		if (StepList == null) {
			Debug.Log ("List Empty!");
			StopPlaying();
			return;
		}

		if (ActiveStep >= StepList.Count) {
			Debug.Log ("All Steps Completed!");
			StopPlaying();
			return;
		}

		if (CurrentNode==null) {
			Debug.Log ("No Current Node!");
			if (ActiveStep==0) CurrentNode = StepList[0];
		}

		while (CurrentNode!=null) {

			// ThisStep is the step made from the previous node, so its AllowChildren decides
			// whether it is descended into; on a first pass no step has been made from it yet.
			if (!first && CurrentNode.HasChildNodes && ThisStep.AllowChildren()) {
				// The parent step is stacked so GetNextNode can end it when its children run out;
				// Assigned keeps the first child from being skipped.
				Parents.Add(ThisStep);
				CurrentNode = CurrentNode.ChildNodes[0];
				Assigned = true;
			}


			if (first == true) {
				Assigned = true;
				first = false;
			}

			if (!Assigned) {
				// Assigned being false means CurrentNode has already been run, so move to its next
				// sibling or climb out of finished parents.
				CurrentNode = GetNextNode (CurrentNode);
			} else {
				Assigned = false;
			}

			if (CurrentNode==null) {
				Debug.Log ("No Script Nodes Left");
				return;
			}


			string TypeName = CurrentNode.Name;

			// A loop element restarts from the first node by re-parsing the saved text as an
			// inline script; Active and Complete are dropped without Reset or Cleanup.
			if (TypeName.ToLower()=="loop") {
				ScriptName = "*"+OriginalScript;
				Active.Clear();
				Complete.Clear();
				CurrentNode = null;
				LoadInstructions();
				NextSteps(true);
				return;
			}
			System.Type NewType;
			try {
				// Element names are class names, matched case-sensitively, so <pause> creates a
				// pause step.
				NewType = System.Type.GetType (TypeName);
				if (NewType == null) {
					Debug.LogError ("Type Not Found: " + TypeName + " - Step Will Be Skipped");
					// Returning to the top with Assigned false moves the walk past this node.
					continue;
				}
				Debug.Log (NewType.Name);
			} catch {
				continue;
			}

			ScriptStep NewStep;
			NewStep = System.Activator.CreateInstance(NewType) as ScriptStep;
			if (NewStep == null) {
				Debug.LogError ("Not A Script Step: " + TypeName + " - Step Will Be Skipped");
				continue;
			}

			// Public properties receive the attribute text unconverted, matched to the attribute
			// name without regard to case.
			PropertyInfo[] RefProps = NewType.GetProperties ();
		
			foreach (PropertyInfo PI in RefProps) {
				string PropName = PI.Name.ToLower();
				foreach (XmlAttribute XA in CurrentNode.Attributes) {
					if (XA.Name.ToLower() == PropName) {
						PI.SetValue(NewStep,XA.InnerText,null);
						break;
					}
				}
			}
			
			FieldInfo[] RefFields = NewType.GetFields ();

			foreach (FieldInfo FI in RefFields) {
				// These four are managed by the runner and the step itself, so attributes cannot
				// set them.
				if (FI.Name == "Persistent") continue;
				if (FI.Name == "Parent") continue;
				if (FI.Name == "Blocking") continue;
				if (FI.Name == "Complete") continue;

				if (FI.Name == "Loop" || FI.Name == "loop") {
					ScriptName = "*"+OriginalScript;
					LoadInstructions();
				} else {

				string FieldName = FI.Name.ToLower();

				foreach (XmlAttribute XA in CurrentNode.Attributes) {
					if (XA.Name.ToLower() == FieldName) {

						// Convert The Input Into The Correct Format For The Destination
						try {
						// The field's type name picks the conversion: Timing="1.5" on a float
						// field becomes 1.5f, while pause's string field time keeps "1.5". A value
						// that fails to parse is dropped and the field keeps its default.
						switch (FI.FieldType.Name) {
						case "Single":
							FI.SetValue(NewStep,float.Parse(XA.InnerText));
							break;
						case "Double":
							FI.SetValue(NewStep,double.Parse (XA.InnerText));
							break;
						case "Int32":
							FI.SetValue(NewStep,int.Parse (XA.InnerText));
							break;
						case "Boolean":
							FI.SetValue(NewStep,bool.Parse (XA.InnerText));
							break;
						default:
							FI.SetValue(NewStep,XA.InnerText);
							break;
						}
						} catch {
						}
						break;
					}

				}
				}
			}
			ThisStep = NewStep;
			ThisStep.Parent = this;
			Active.Add (ThisStep);

			ThisStep.Begin ();
			// A step can stop the script from Begin (handletextcommand cancel).
			if (!Playing) return;

			// A step that finishes inside Begin is moved to Complete here without MovedOn; a
			// persistent one stays in Active so it keeps updating and drawing.
			if (ThisStep.Complete) {
				if (!ThisStep.Persistent) {
					Active.Remove (ThisStep);
					Complete.Add (ThisStep);
				}
			} else {
				// An unfinished blocking step ends this pass; Update calls NextSteps again once
				// nothing blocks.
				if (ThisStep.Blocking) {
					return;
				}
			} 

			if (DebugMode) Debug.Log ("Next Node: "+CurrentNode.Name);
		}

	}

	/// <summary>
	/// Returns the next node in document order after CN's subtree, climbing out of finished
	/// parents; at the end of the top level it stops the script and returns null.
	/// </summary>
	private XmlNode GetNextNode(XmlNode CN) {
		XmlNode NextSibling = CN.NextSibling;
		if (NextSibling==null) {

			// Need To Go To Parent For More Items
			if (CN.ParentNode!=null && CN.ParentNode.Name!="script" && Parents.Count>0) {
				// The innermost parent step is popped and told its children are done before the
				// search continues from the parent's own sibling.
				ScriptStep SS = Parents[Parents.Count-1];
				Parents.RemoveAt(Parents.Count-1);
				SS.EndPersistent();
				return GetNextNode(CN.ParentNode);
			}
			StopPlaying();
			return null;
		}

		return NextSibling;
	}

	/// <summary>
	/// Depth-first search of all descendants through transforms, so inactive children are found
	/// too; the first match in child order wins.
	/// </summary>
	private GameObject GetChildByName(GameObject Par, string Name) {
		for (int i=0;i<Par.transform.GetChildCount();i++)
		{
			GameObject Child = Par.transform.GetChild(i).gameObject;
			if (Child.name == Name) return Child;
			Child = GetChildByName(Child, Name);
			if (Child!=null) return Child;
		}

		return null;
	}

	/// <summary>
	/// Handles only 'Parent/Child' names; a plain name returns null.
	/// </summary>
	public GameObject GetInactiveObjectByName(string Name) {
		string[] SplitName = Name.Split ('/');
		if (SplitName.Length > 1) {
			GameObject Parent = GetObjectByName (SplitName[0]);
			if (Parent != null) {
				return GetChildByName (Parent, SplitName[1]);
			} else {
				Debug.LogError("Unable To Find Base Object "+SplitName[0]);
			}
		}
		return null;
	}

	public GameObject GetObjectByName(string Name) {
		if (Name == null) return null;
		string[] SplitName = Name.Split('/');
		// Only the first two segments are used, so 'A/B/C' looks for B under A.
		if (SplitName.Length > 1) {
			GameObject Parent = GetObjectByName(SplitName[0]);
			if (Parent != null) {
				return GetChildByName (Parent, SplitName[1]);
			}
			return null;
		} else {
			// Try The Focused Object
			if (FocusedObject==null) {
				return GameObject.Find(Name);
			} else {
				GameObject FindChild = GetChildByName(FocusedObject,Name);
				if (FindChild!=null) return FindChild;
				return GameObject.Find(Name);
			}
		}
	}

	public GameObject Get(string Name) {
		GameObject Result = GetObjectByName (Name);
		if (Result == null) Result = GetInactiveObjectByName (Name);
		return Result;
	}

	/// <summary>
	/// Replays from the first node without clearing Active or Complete.
	/// </summary>
	public void Restart() {
		ActiveStep = -1;
		CurrentNode = StepList[0];
		NextSteps (true);
	}


}
