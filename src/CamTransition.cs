/*
 * Flies a camera between an orbital view (Camera1) and a first-person view (Camera2) over two
 * seconds. Toggle records the start and end poses and the start time. Update interpolates with
 * SmoothStep easing and, once the time runs out, switches which camera and control method are
 * active. Escaped lets the escape mechanism undo the first-person view and release a UI lock taken
 * by Lock.
 */
using UnityEngine;

public class CamTransition : MonoBehaviour, EscapableAction
{
	public GameObject Camera1;
	public GameObject Camera2;
	public bool SecondCamera = false;

	public GameObject[] EnableWhenFirstPerson;

	private GameObject Mobile;

	private Vector3 FromPosition;
	private Vector3 ToPosition;
	private Quaternion FromRotation;
	private Quaternion ToRotation;

	/// <summary>
	/// A StartTime of -1 means no transition is running, and Update does nothing.
	/// </summary>
	private float StartTime = -1f;
	private float EndTime = -1f;

    private bool Locked = false;

	void Update()
	{
		if(StartTime == -1f) return;

		// This is the fraction of the two seconds that has elapsed: started at 10 and now at 11
		// gives 0.5, and SmoothStep(0, 1, 0.5) puts the camera halfway.
		var time = (Time.time - StartTime)/(EndTime-StartTime);

		if(time>1f)
		{
			// Move to the final camera
			if(SecondCamera == false)
			{
				Camera2.active = true;
				Camera1.active = false;

				SecondCamera = true;
				StartTime = -1f;

				if(Camera2.transform.parent!=null) Camera2.transform.parent.gameObject.active = true;
				if(Camera1.transform.parent!=null) Camera1.transform.parent.gameObject.active = false;

				// Camera1 did the flying, so it is put back at its starting pose, ready for the
				// return trip.
				Mobile.transform.position = FromPosition;
				Mobile.transform.rotation = FromRotation;
				var btn = Camera2.transform.parent.GetComponent<CameraAndMovement>();
				ControlSystem.ActiveControlMethod(btn);
				ControlSystem.Tare();

				if(EnableWhenFirstPerson!=null)
				{
					foreach (var i in EnableWhenFirstPerson)
					{
						if(i.GetComponent<Renderer>()!=null) i.GetComponent<Renderer>().enabled = true;
					}
				}

			} else {
				SecondCamera = false;
				StartTime = -1f;

				var btn = Camera1.transform.parent.GetComponent<OrbitalCamera>();
				ControlSystem.ActiveControlMethod(btn);

			}

			return;
		}

		Mobile.transform.position = Vector3.Lerp(FromPosition, ToPosition, Mathf.SmoothStep(0f, 1f, time));
		Mobile.transform.rotation = Quaternion.Slerp(FromRotation, ToRotation, Mathf.SmoothStep(0f, 1f, time));
	}

    public void Lock()
    {
        ControlSystem.LockUI(this.gameObject);
        Locked = true;
    }

	public void Toggle()
	{
		if(SecondCamera == false)
		{
			Mobile = Camera1;
			FromRotation = Camera1.transform.rotation;
			ToRotation = Camera2.transform.rotation;
			FromPosition = Camera1.transform.position;
			ToPosition = Camera2.transform.position;

			// Add escapable
			Escapable.AddEscapable(this, true);

		} else {
			// Move back to the first
			Mobile = Camera1;
			// The return trip shows Camera1 at once, starting from Camera2's pose, and hides the
			// first-person renderers before the flight begins.
			FromRotation = Camera2.transform.rotation;
			ToRotation = Camera1.transform.rotation;
			FromPosition = Camera2.transform.position;
			ToPosition = Camera1.transform.position;

			Camera1.active = true;
			Camera2.active = false;

			if(EnableWhenFirstPerson!=null)
			{
				foreach (var i in EnableWhenFirstPerson)
				{
					if(i.GetComponent<Renderer>()!=null) i.GetComponent<Renderer>().enabled = false;
				}
			}

			if(Camera2.transform.parent!=null) Camera2.transform.parent.gameObject.active = false;
			if(Camera1.transform.parent!=null) Camera1.transform.parent.gameObject.active = true;
			Camera1.transform.position = FromPosition;
			Camera1.transform.rotation = FromRotation;
			var btn = Camera1.transform.parent.GetComponent<OrbitalCamera>();
			ControlSystem.ActiveControlMethod(btn);
		}

		StartTime = Time.time;
		EndTime = Time.time+2f;
	}

	/// <summary>
	/// Sets G and, recursively, each of its descendants to Mode.
	/// </summary>
	private void SetActive(GameObject G, bool Mode)
	{
		G.active = Mode;
		for (int i = 0; i < G.transform.GetChildCount(); i++) {
			var o = G.transform.GetChild(i).gameObject;
			SetActive(o, Mode);
		}
	}

	// Functions from Escapable

	public void Escaped()
	{
		// Toggle is called only while in the second camera. Any exception it throws is reported as
		// an alert, so the UI unlock below still runs.
		Escapable.RemoveEscapable(this);

		if(SecondCamera)
		{
			try
			{
				Toggle();
			} catch(System.Exception e) {
				AlarmManager.AddAlert("Failed To Toggle Camera: "+e.Message);
			}
		}

        if(Locked)
        {
            ControlSystem.UnlockUI(this.gameObject);
            Locked = false;
        }
	}
}
