using UnityEngine;

public class FocusOnDynamic : Interaction {

	/// <summary>
	/// Moves the camera to frame this object and leaves it there, then focuses the dynamic layout
	/// on its Identity ID. Objects without an Identity, or a viewer without a layout, get only the
	/// camera move.
	/// </summary>
	public override void Interact(Interactor I)
	{
		// Focus on
		string scriptStr = "<script>";
		// The leading "*" makes the script target this GameObject by its name.
		scriptStr += "<scriptperspective target=\"*" + gameObject.name + "\" angle=\"auto\"/>";
		scriptStr += "</script>";

		Debug.Log("Running "+scriptStr);

		ScriptSystem newScript = ScriptSystem.RunScript(scriptStr);
		newScript.CameraReturn = ScriptSystem.CameraOnFinish.leave;
		newScript.DebugMode = true;

		DynamicLayoutManager dynLayMgr = DataCore.GetCore().GetComponent<DynamicLayoutManager>();


		Debug.Log("Dynamic Layout Focus On");
		Identity id = gameObject.GetComponent<Identity>();
		if(id!=null && dynLayMgr!=null) {
			dynLayMgr.FocusOn(id.ARDIID, string.Empty);
		}

		Running = false;
	}

	public override bool isReady ()
	{
		return true;
	}

}
