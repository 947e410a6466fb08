using System.Xml.Serialization;
using UnityEngine;

public class PlayerGuidance : MonoBehaviour
{

    /// <summary>
    /// Used For Navigating To Multiple Targets
    /// </summary>
    public enum NavMethod
    {
        LineFollow=0,
        BeaconFollow=1,
        Walk=2,
        WalkIn=3,
        Teleport=4,
        Swap=5
    }

    public Material PointMaterial;

    public Transform[] Destinations;
    public float MovementSpeed = 2.5f;
    public float TerminatorSize = 5.0f;
    public Material LineMaterial;
    public float BumpY = 0.2f;
    public Texture White;
    public LayerMask GroundPointDetectionMask;

    /// <summary>
    /// Length To Nudge The Camera From The Final Position (As This Will Often
    /// Be Within The Maintained Object
    /// </summary>
    public float CameraNudge = 2;

    /// <summary>
    /// Line For Following
    /// </summary>
    [HideInInspector]
    public GameObject LineObject;

    /// <summary>
    /// Object Used For Teleport
    /// </summary>
    Transform TeleObject;

    /// <summary>
    /// Destination Used For Teleport
    /// </summary>
    Vector3 TeleDest;

    private int TPPhase = -1;
    private float TPTime = -1.0f;

    /// <summary>
    /// Whether To Handle Guiding
    /// </summary>
    [HideInInspector]
    public bool Guiding;

    /// <summary>
    /// Path To Follow If Using Walk
    /// </summary>
    NavMeshPath PathToFollow;

    /// <summary>
    /// Whether Using Approximate Destination
    /// </summary>
    bool Approx;

    NavRoute LRoute;
    FlyRoute FRoute;

    void Start()
    {
    }

    /// <summary>
    /// Tries a direct path from the camera to the point first; if that fails, retries against the
    /// parent object through GetPathTo, recursing up the hierarchy until a path is found or a root
    /// is reached.
    /// </summary>
    bool GetNearestPath(NavMeshPath NMP, GameObject go, Vector3 Point)
    {
        //Find ANY Position On Navmap And This Can Be Too Far Away.
        if (NavMesh.CalculatePath(Camera.main.transform.position, Point, 1, NMP))
            return true;

        //Otherwise If This Fails Try Finding A 'Parent' Point
        if (go.transform.parent != null)
        {
            // Set before recursing, so it stays true even when a parent's path is the one
            // returned; CreatePath clears it for each new destination.
            Approx = true;
            return GetPathTo(NMP, go.transform.parent.gameObject);
        }
        return false;
    }

    public bool GetPathTo(NavMeshPath NMP, GameObject go)
    {
        Vector3 Dest = go.transform.position;

        // Snaps to the ground under the target (plus CameraNudge), so the nudge on the next line
        // measures from ground height when something is hit within 10 units.
        Dest = GetCorrectedPosition(Dest);

        //Nudge Camera Position Down (Since Most Will Be Centred At Object, Usuall Eyes)
        Dest.y -= CameraNudge;

        //Find ANY Position On Navmap And This Can Be Too Far Away.
        NavMeshHit NMH;
        // The sample radius of 8 and area mask 1 bound how far the goal may sit from the navmesh;
        // a target further off falls through to GetNearestPath.
        if (NavMesh.SamplePosition(Dest, out NMH, 8.0f, 1))
        {
            //If We End Here - This Should Be Ok.
            if (NavMesh.CalculatePath(Camera.main.transform.position, NMH.position, 1, NMP))
            {
                return true;
            }

            // Fallback for a camera that is off the navmesh: start from the closest navmesh point
            // instead, but only when that point is within 2 units of the camera.
            NavMeshHit NCam;
            if (NavMesh.SamplePosition(Camera.main.transform.position, out NCam, 8.0f, 1))
            {
                //If Camera Can See Point, AND We Can Get To The Position That It Is There... (Basically
                //Might Have Hit Camera, With Camera Itself Not Being At One - And We Now Need To Find A Path)
                if ((NCam.position - Camera.main.transform.position).magnitude <= 2.0f)
                {
                    if (NavMesh.CalculatePath(NCam.position, NMH.position, 1, NMP))
                        return true;
                }
            }
        }

        //Otherwise Try Getting Nearest
        if (!GetNearestPath(NMP, go, Dest))
            return false;
        return true;
    }

    /// <summary>
    /// Tears down whichever route exists and destroys its GameObject; calling it with no active
    /// route does nothing.
    /// </summary>
    public void Cancel()
    {
        if (LRoute != null)
        {
            LRoute.Cancel();
            Destroy(LRoute.gameObject);
            LRoute = null;
        }

        if (FRoute != null)
        {
            FRoute.Cancel();
            Destroy(FRoute.gameObject);
            FRoute = null;
        }
    }

    /// <summary>
    /// Create A Path For A Given Destination
    /// </summary>
    public bool CreatePath(GameObject Destination)
    {
        // Cleared per destination so an approximate result from an earlier call does not carry
        // over.
        Approx = false;

        PathToFollow = new NavMeshPath();
        if (!GetPathTo(PathToFollow, Destination))
        {
            // Failure is reported both to the log and to the user through AlarmManager;
            // PathToFollow still holds the new, failed path.
            Debug.LogError("Unable To Find Route To " + Destination.gameObject.name);
            AlarmManager.AddAlert("Unable To Find Route");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Swap and Teleport only use Destinations[0]; the line and walk modes compare all destinations
    /// and pick the shortest route.
    /// </summary>
    public bool Escape(NavMethod Meth)
    {
        Guiding = true;

        //Navigate By Teleport Is Cheesy But Good Fallback. Instance Transport.
        if (Meth == NavMethod.Swap)
        {
            int I = 0;
            TeleObject = Destinations[I].transform;
            TeleDest = Destinations[I].transform.position;

            // A parented camera is moved through its parent, so a rig's relative offset is kept.
            if (Camera.main.transform.parent == null)
            {
                Camera.main.transform.position = TeleDest;
                ControlSystem.SetRotation(TeleObject.transform.rotation);
            }
            else
            {
                Camera.main.transform.parent.position = TeleDest;
                ControlSystem.SetRotation(TeleObject.transform.rotation);
            }

            Guiding = false;
            // Tare is called after moving and rotating, so control input is re-based on the new
            // pose.
            ControlSystem.Tare();
            return true;
        }

        //Gradual Speed-Up Version
        if (Meth == NavMethod.Teleport)
        {
            int I = 0;
            TPPhase = 1;
            TPTime = Time.time;

            TeleObject = Destinations[I].transform;
            Identity Idt = Destinations[I].GetComponent<Identity>();

            if (Idt != null && Idt.ViewOffset.magnitude > 0.0f)
            {
                // Meth is always Teleport inside this branch, so this test always passes and
                // ViewOffset is applied.
                if (Meth != NavMethod.WalkIn)
                    TeleDest = Destinations[I].transform.position + Idt.ViewOffset;
            }
            else
            {
                //Use Bounding Box Size To Figure Out Position (Napkin Math)
                float ObjectScale = 1.0f;
                if (TeleObject.GetComponent<Renderer>() != null)
                {
                    ObjectScale = TeleObject.GetComponent<Renderer>().bounds.extents.magnitude*1.1f; //Take The Outside
                    if (ObjectScale < 1.0f)
                    {
                        ObjectScale = 1.0f;
                    }
                }

                //Position For Viewing - Walk From Some PositionAway Towards It
                CreatePath(Destinations[I].gameObject);
                if (PathToFollow==null || PathToFollow.corners.Length<2)
                {
                    TeleDest = Destinations[I].transform.position - new Vector3(ObjectScale, 0, 0);
                }
                else
                {
                    Vector3 VFinalToPenultimate = (PathToFollow.corners[PathToFollow.corners.Length-2]-PathToFollow.corners[PathToFollow.corners.Length - 1]).normalized;
                    TeleDest = Destinations[I].transform.position + (VFinalToPenultimate * ObjectScale);
                }
            }

            // Only the height is corrected, so the camera lands CameraNudge above whatever ground
            // lies within 10 units below.
            TeleDest.y = GetCorrectedPosition(TeleDest).y;

            if (Camera.main.transform.parent == null)
            {
                Camera.main.transform.position = TeleDest;
                ControlSystem.LookAt(TeleObject.transform.position);
            }
            else
            {
                Camera.main.transform.parent.position = TeleDest;
                ControlSystem.LookAt(TeleObject.transform.position);
            }

            Guiding = false;
            ControlSystem.Tare();
            return true;
        }

        //Line Or Walking Navigation
        PathToFollow = new NavMeshPath();
        NavMeshPath BestRoute = null;
        int JBestRoute = -1;
        // Any route of 99999 units or longer is never chosen as best.
        float LBestRoute = 99999;
        int J = -1;

        // With a single destination, its route is used without a length check.
        if (Destinations.Length == 1) //No Choice
        {
            if (CreatePath(Destinations[0].gameObject))
                JBestRoute = 0;
            BestRoute = PathToFollow;
        }
        else
        {
            //Test All The Routes
            foreach (Transform Dest in Destinations)
            {
                J++;

                if (CreatePath(Dest.gameObject))
                {
                    float LAll = 0;
                    for (int I = 1; I < PathToFollow.corners.Length; I++)
                    {
                        LAll += (PathToFollow.corners[I] - PathToFollow.corners[I - 1]).magnitude;
                    }

                    if (LAll < LBestRoute)
                    {
                        JBestRoute = J;
                        LBestRoute = LAll;
                        // Each CreatePath call allocates a new NavMeshPath, so this reference is
                        // not overwritten by later candidates.
                        BestRoute = PathToFollow;
                    }
                }
                else
                {
                    Debug.Log("No Route To " + Dest.gameObject.name);
                }
            }
        }

        if (JBestRoute == -1)
        {
            Debug.LogError("Unable To Find Navigation Route From " + Camera.main.transform.position);
            return false;
        }

        //Winner!
        Debug.Log("Original Target Position: " + Destinations[JBestRoute].transform.position);
        Debug.Log("Final Stopping Point: " + BestRoute.corners[BestRoute.corners.Length - 1]);

        GameObject NRoutes = new GameObject("Navigation");
        if (Meth == NavMethod.LineFollow)
        {
            // Any earlier route is destroyed before the new component is attached, so only one
            // route is active at a time.
            Cancel();
            LRoute = NRoutes.AddComponent<NavRoute>();
            LRoute.Target = Destinations[JBestRoute].gameObject;
            LRoute.Destination = Destinations[JBestRoute].gameObject;
            LRoute.Indicator = LineMaterial;
            LRoute.TargetSize = TerminatorSize;
            LRoute.SetPath(BestRoute);
            LRoute.Offset = BumpY;
            LRoute.CreatePath(Destinations[JBestRoute].gameObject);
            LineObject = LRoute.Line;
        }

        if (Meth == NavMethod.Walk || Meth == NavMethod.WalkIn)
        {
            Cancel();
            FRoute = NRoutes.AddComponent<FlyRoute>();
            FRoute.Target = Destinations[JBestRoute].gameObject;
            FRoute.Destination = Destinations[JBestRoute].gameObject;
            FRoute.Speed = MovementSpeed;

            // WalkIn passes false to SetPath and Walk passes true.
            if (Meth == NavMethod.WalkIn)
            {
                FRoute.SetPath(BestRoute, false);
            }
            else
            {
                FRoute.SetPath(BestRoute, true);
            }
        }

        return true;
    }

    /// <summary>
    /// Find The One On Terrain If Existing
    /// </summary>
    public Vector3 GetCorrectedPosition(Vector3 Pos)
    {
        // The ray is cast straight down for at most 10 units against GroundPointDetectionMask;
        // with no hit the position is returned unchanged.
        Ray DownRay = new Ray(Pos, -Vector3.up);
        RaycastHit DownHit;
        if (Physics.Raycast(DownRay, out DownHit, 10 /*Massive!*/, GroundPointDetectionMask))
        {
            return DownHit.point + Vector3.up * CameraNudge;
        }
        return Pos;
    }

    /// <summary>
    /// Keep Track Of Which Nav Path
    /// </summary>
    void Update()
    {
        // Guiding ends once the walk route reports it has stopped routing.
        if (FRoute != null)
        {
            try
            {
                if (FRoute.Routing == false)
                {
                    Guiding = false;
                    FRoute = null;
                    Cancel();
                }

            }
            catch
            {
                FRoute = null;
                Guiding = false;
            }
        }
    }
}
