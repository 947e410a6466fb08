using UnityEngine;

public class comment : ScriptStep {

	public string Text = string.Empty;

	public string Position = "top";

	private ScriptSystemUI UI;

	public override void Begin() {
		UI = DataCore.GetCore ().GetComponent<ScriptSystemUI> ();
		// Persistent keeps the caption drawn after the step completes.
		Persistent = true;
		Finished ();
	}

	public override void OnGUI() {
		if (Text==string.Empty) return;

		if (UI!=null) GUI.skin = UI.Skin;

		switch (Position) {
		case "bottom":
			Matrix4x4 OldMatA = GUI.matrix;
			// The box is placed in the scaled screen size; the saved matrix is put back in case
			// Scale changed it.
			ScaleDetails SA = UIScaling.Scale(0,0);
			GUI.Box(new Rect(10,SA.ScreenHeight-40,SA.ScreenWidth-20,30),Text);
			GUI.matrix = OldMatA;
			break;
		case "top":
			Matrix4x4 OldMat = GUI.matrix;
			ScaleDetails S = UIScaling.Scale(0,0);
			GUI.Box(new Rect(-10,30,(S.ScreenWidth+20),30),Text);
			GUI.matrix = OldMat;
			break;
		}
	}

	public override void Reset() {

	}
}
