/*
 * Orbits, zooms and moves a pivot object whose child camera gives the view, and registers itself
 * with ControlSystem as a control method. Update works in order through a MoveTo glide, the flight
 * reticle fade, wheel zoom, middle-button panning, keyboard walking or flying, mouse orbiting and
 * a ground check. It skips mouse and keyboard steps when ControlSystem reports that input
 * consumed. In VR, only head tracking is applied.
 */
using UnityEngine;

public class OrbitalCamera : MonoBehaviour, IControlMethod
{
	public enum OrbitMode { AlwaysMoving, ClickAndDrag };
	public enum OrbitMovement { Fixed, X, Y, Z, Free };

	public OrbitMode Mode = OrbitMode.ClickAndDrag;
	public OrbitMovement Movement;

	public float MouseSensitivityX = 2f;
	public float MouseSensitivityY = 1f;
	public float WheelSensitivity = 0.2f;

	/// <summary>
	/// Pitch in degrees, applied as the negative X Euler angle, so positive values look up.
	/// </summary>
	private float rotationY = 0F;

	/// <summary>
	/// Equal minimum and maximum values turn pitch clamping off.
	/// </summary>
	public float minimumY = -60F;
	public float maximumY = 60F;
    public float FlightSpeed = 1.5f;
    public float ScaleSensitivity = 0.2f;
    public float TouchSensitivity = 150f;
    public LayerMask Layer;
    public GameObject Indicator;
    public bool AutoFlight = true;
    public bool ColliderAware = true;

    /// <summary>
    /// Time of the last flight movement, or -1 once the reticle has faded out.
    /// </summary>
    private float LastMoved = -1f;
    private float MovementTiming = -1f;
    /// <summary>
    /// MovementTiming is when a MoveTo glide began, and MovementSpeed is its duration in seconds.
    /// </summary>
    private float MovementSpeed = -1f;

    private bool FlightMode = false;
    public UnityEngine.UI.Image FlightReticle;
    /// <summary>
    /// Child camera that renders the view; the length of its local offset is the zoom distance that
    /// scales most movement.
    /// </summary>
    private Camera Controls;

    public PerspectiveUI PerspUI;

    void Start ()
    {
        // eulerAngles.x lies in 0..360, so the starting pitch is wrapped into the limits.
        Sync();

        ControlSystem.RegisterControlMethod(this);
        ControlSystem.ActiveControlMethod(this);

        for (int i=0; i<gameObject.transform.childCount; i++)
        {
            var obj = transform.GetChild(i).gameObject;

            if(obj.GetComponent<Camera>()!=null)
            {
                Controls = obj.GetComponent<Camera>();
                return;
            }
        }

        FlightReticle.color = new Color(0.2f,0.8f,0.2f,0f);

    }

    void OnDestroy()
    {
        ControlSystem.UnregisterControlMethod(this);
    }

    /// <summary>
    /// Runs on every enable, including through EnableController, so the orbit camera becomes the
    /// active control method again.
    /// </summary>
    void OnEnable()
    {
        ControlSystem.ActiveControlMethod(this);
    }

	/// <summary>
	/// Held marks a left-button drag that began where BlockoutTest allowed it.
	/// </summary>
	bool Held = false;
    public bool DynamicSpeed;

     private Vector3 OriginPoint;
     private Vector3 DestinationPoint;

    void Update()
    {
        if(UnityEngine.VR.VRSettings.enabled && UnityEngine.VR.VRDevice.isPresent)
        {
            Controls.transform.localRotation = UnityEngine.VR.InputTracking.GetLocalRotation(UnityEngine.VR.VRNode.CenterEye);
            return;
        }

        if(Moving)
        {
            // MovementSpeed is a duration: with 2 seconds and a start at 5, the time 6 gives 0.5
            // and the pivot is halfway.
            var time = (Time.time-MovementTiming)/MovementSpeed;
            transform.position = Vector3.Lerp(OriginPoint, DestinationPoint, Mathf.SmoothStep(0f, 1f, time));

            if(time>=1f)
            {
                Moving = false;
            }
        }

        // Reticle alpha stays at 0.45 for one second after the last flight move and fades linearly
        // over the next second (at 1.5 seconds it is 0.225). It then hides, and LastMoved returns
        // to -1.
        if(LastMoved==-1)
        {
            FlightReticle.color = new Color(0.2f,0.8f,0.2f,0f);
        } else {
            var v = Time.time-this.LastMoved;
            if(v>1)
            {
                if(v>2f) 
                {
                    FlightReticle.color = new Color(0.2f,0.8f,0.2f,0f);
                    LastMoved = -1;
                }
                else FlightReticle.color = new Color(0.2f,0.8f,0.2f,0.45f*(1f-(v-1)));
            }  else FlightReticle.color = new Color(0.2f,0.8f,0.2f,0.45f);      
        }

        if(Controls==null) return;
        // Half the camera's distance from the pivot: an offset of length 20 gives 10, so zoom,
        // panning and walking scale with how far out the view is.
        var camDistance = Controls.transform.localPosition.magnitude*0.5f;

        // Check for Control System tasks

        if(ControlSystem.ConsumedMouseInput()) return;

         var scroll = Input.GetAxis("Mouse ScrollWheel");
         if(scroll != 0f)
         {
             // Moves the camera along its own forward axis by an amount proportional to
             // camDistance, so each notch covers the same fraction of the distance.
             Controls.transform.Translate(new Vector3(0f,0f,1f)*scroll*WheelSensitivity*(camDistance));
         }

        // Middle button
        if(Input.GetMouseButton(2) && Movement != OrbitMovement.Fixed)
        {
            // Panning follows only horizontal mouse motion, applied along the single axis chosen
            // by Movement.
            if(Movement==OrbitMovement.X) transform.Translate(new Vector3(-Input.GetAxis("Mouse X")*MouseSensitivityX*camDistance, 0f, 0f));
            if(Movement==OrbitMovement.Y) transform.Translate(new Vector3(0f, -Input.GetAxis("Mouse X")*MouseSensitivityX*camDistance, 0f));
            if(Movement==OrbitMovement.Z) transform.Translate(new Vector3(0f, 0f, -Input.GetAxis("Mouse X")*MouseSensitivityX*camDistance));
        }

        if(ControlSystem.ConsumedKeyboardInput()==false)
        {
            // Free roam movement
            if(Movement==OrbitMovement.Free)
            {
                 const float Speed = 5.0f;

                     var dir = new Vector3(Input.GetAxis("Horizontal"), 0, Input.GetAxis("Vertical"));

                     Vector3 rotatedDirection = this.Controls.transform.rotation * dir;
                     // The walking direction is flattened onto the horizontal plane, normalized,
                     // and scaled by a tenth of camDistance.
                     rotatedDirection = new Vector3(rotatedDirection.x, 0, rotatedDirection.z).normalized;
                     rotatedDirection *= camDistance/10f;

                     if(AutoFlight==false && FlightMode==true)
                     {
                        FlightMode = false;
                     }

                     // Starting to walk with AutoFlight on enters flight. The pivot is detached
                     // from its parent and moved to the camera's world position, with the camera
                     // offset collapsed to zero, so the view does not jump.
                     if(FlightMode==false || Controls.transform.localPosition!=Vector3.zero)
                     {
                          // Check are we in movement mode?
                          if(rotatedDirection.sqrMagnitude>0f && AutoFlight)
                          {
                               FlightMode = true;

                               // Move the camera away from the parent object
                               transform.parent = null;

                               var pos = Controls.transform.position; 
                               Controls.transform.localPosition = Vector3.zero;
                               transform.position = pos;

                                PerspUI.UnlockCameraFromAsset();
                          }
                     }

                     // In flight, the raw input is turned by the camera's full rotation, so
                     // looking up or down also climbs or descends; each such frame restarts the
                     // reticle timer.
                     if(FlightMode==true && dir.sqrMagnitude!=0)
                     {
                        var fspeed = FlightSpeed;
                        if(DynamicSpeed) fspeed*=0.25f;
                        rotatedDirection = Controls.transform.TransformVector(dir);
                        rotatedDirection*=fspeed;
                        LastMoved = Time.time;
                     }

                     // The base speed of 5 becomes 50 with Shift, 0.5 with Control, and 5 with
                     // both.
                     float currentSpeed = Speed;
                     if(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                     {
                          currentSpeed *=10;
                     }

                     if(Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
                     {
                          currentSpeed *=0.1f;
                     }
                     transform.position += rotatedDirection * Time.deltaTime * currentSpeed;
            } 
    }

    
    float angleX = 0f;

    // Click-and-drag orbits only while a left drag is held, and the mouse Y is flipped to top-left
    // GUI coordinates for BlockoutTest. The release frame still rotates once. In AlwaysMoving mode
    // the mouse orbits with no button pressed.
    if(Mode == OrbitMode.ClickAndDrag)
    {
         if(Input.GetMouseButtonDown(0)) 
         {
              if(ControlSystem.BlockoutTest(new Vector2(Input.mousePosition.x, Screen.height-Input.mousePosition.y)))
              {
                   Held = true;
              }
         }

         if(Held == false) return;

        if(!Input.GetMouseButton(0))
         {
          Held = false;
         }

        
     }



     // Otherwise Orbit around the horizon when the mouse is in safe region
     angleX = transform.localEulerAngles.y+Input.GetAxis("Mouse X")*MouseSensitivityX;
     rotationY += Input.GetAxis("Mouse Y")*MouseSensitivityY;

     if(minimumY!=maximumY)
     {
          rotationY = Mathf.Clamp (rotationY, minimumY, maximumY);
     }

    // Yaw is added to the current local Y angle each frame, while pitch is rebuilt from the
    // clamped rotationY.
    transform.localEulerAngles = new Vector3(-rotationY, angleX, 0);

    // Keeps the camera at least 2 units above whatever is hit on Layer by a ray cast down from
    // y=500, nudging the pitch 0.5 degrees per pass until it clears or the pitch limit is reached.
    if(ColliderAware)
    {
             // Check for position below ground (camera collider)
             var checkloop = true;

             while(checkloop)
             {
                  checkloop = false;

                  var dest = this.Controls.transform;
                  var ray = new Ray(new Vector3(dest.position.x, 500f, dest.position.z), new Vector3(0,-1,0));
                  RaycastHit hit; hit = new RaycastHit();

                    if(Physics.Raycast( ray, out hit, 500f, Layer ))
                    {
                         if(this.Indicator!=null) this.Indicator.transform.position = new Vector3(dest.position.x, 250f, dest.position.z);

                         // With the camera at y 10 and the ground hit at 9, 9 exceeds 8, so the
                         // test repeats after the pitch drop. It also stops when the ray misses,
                         // and the pitch floor is -90 when there are no limits.
                         if(hit.point.y > (dest.position.y-2) && rotationY > (minimumY!=maximumY ? minimumY : -90f))
                         {
                              rotationY-=0.5f;
                             transform.localEulerAngles = new Vector3(-rotationY, angleX, 0);


                              checkloop = true;
                         }
                    }
                }


}
}

    public void DisableController()
    {
        this.enabled = false;
    }

    public void EnableController()
    {
        this.enabled = true;
    }

    public void Sync()
    {
        // Worked case with limits of -60 and 60: a camera pitched 30 degrees up has eulerAngles.x
        // of 330, giving -330, and adding 360 yields 30. A value that fits neither way falls back
        // to maximumY.
        rotationY = -transform.rotation.eulerAngles.x;

        if(minimumY!=maximumY)
        {
             if(rotationY > maximumY || rotationY < minimumY)
             {
                  // Reverse if necessary
                  if(rotationY+360>=minimumY && rotationY+360<=maximumY) rotationY += 360f;
                  else if(rotationY-360>=minimumY && rotationY-360<=maximumY) rotationY -= 360f;
                  else rotationY = maximumY;
             }

        }
    }

    public void LookAt(Vector3 V)
    {

    }

    public void SetRotation(Quaternion V)
    {

    }

    public void MoveTo(GameObject G, float Speed)
    {
		Moving = true;
		MovementTiming = Time.time;
		OriginPoint = transform.position;
		DestinationPoint = G.transform.position;
        MovementSpeed = Speed;
    }

    public void MoveTo(Vector3 Pos, float Speed)
    {
		Moving = true;
		MovementTiming = Time.time;
		OriginPoint = transform.position;
		DestinationPoint = Pos;
        MovementSpeed = Speed;
	}

	public bool Moving = false;

    public GameObject GetObject()
    {
        return this.gameObject;
    }
}
