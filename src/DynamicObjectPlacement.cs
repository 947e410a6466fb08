/*
 * Places a given object in the scene with the mouse through a chain of states. The object first
 * follows the cursor over surfaces, is then scaled and turned against a helper cube, and finally
 * has its local transform posted to the web server. StartPositioning arms the process and Update
 * drives the states each frame, using whichever of four editor cameras is under the cursor.
 * MoveOnly, ScaleOnly and RotateOnly run a single state that ends placement on the next click.
 * PlaceComplete restores the object's material and layer, clears ToPosition and starts the upload
 * coroutine.
 */
using UnityEngine;
using System.Collections;

public class DynamicObjectPlacement : MonoBehaviour {

    /// <summary>
    /// Layers the object snaps onto while it follows the cursor.
    /// </summary>
    public LayerMask CollideWith;
    /// <summary>
    /// Layers hit while scaling and rotating; the helper cube is put on layer AdjustmentLayerID.
    /// </summary>
    public LayerMask AdjustWith;

    public int AdjustmentLayerID = 9;

    /// <summary>
    /// Scale the object had when positioning started; it is reapplied every frame while the object
    /// follows the cursor.
    /// </summary>
    Vector3 InitialScale = new Vector3(1, 1, 1);
    
    public GameObject ToPosition;
    public Material ObjectMaterial;

    public Material AdjustmentRotation;
    public Material AdjustmentScale;

    public GameObject EditorCameraParent;
 
    Material OriginalObjectMaterial;
    int OriginalLayer;

    bool Visible = true;

    GameObject LastOb;

    /// <summary>
    /// The object's own material, swapped for ObjectMaterial while positioning and put back by
    /// PlaceComplete.
    /// </summary>
    Material Original;

    public string Units = "m";

    Camera OriginalCamera;

    enum PosState
    {
        Position,
        Scale,
        Rotate,
        Waiting
    }

    /// <summary>
    /// Without OneTaskOnly the states run Waiting, Position, Scale, Rotate, and then placement
    /// ends.
    /// </summary>
    PosState CurrentState;
    string Adjustment = string.Empty;

    GameObject AdjustmentPlane;

    /// <summary>
    /// When set, the next click in the current state finishes placement instead of moving to the
    /// next state.
    /// </summary>
    bool OneTaskOnly = false;

    public bool IsPositioning
    {
        get
        {
            if(ToPosition != null)
                return true;
            
            return false;
        }
    }

    /// <summary>
    /// Ob stays hidden until the cursor ray hits a CollideWith surface, and it sits on layer 0
    /// until placement ends. The Waiting state lasts one Update, so a click in that frame is not
    /// taken as placement. That same Update also clears OneTaskOnly.
    /// </summary>
    public void StartPositioning(GameObject Ob)
    {
        OneTaskOnly =false;
       
        ToPosition = Ob;

        if(ToPosition.GetComponent<Renderer>() != null)
        {
            Original = ToPosition.GetComponent<Renderer>().material;
            ToPosition.GetComponent<Renderer>().material = ObjectMaterial;
        }

        MakeVisible(Ob, false);

        Visible = false;

        InitialScale = ToPosition.transform.localScale;
        CurrentState = PosState.Waiting;

        OriginalLayer =  ToPosition.layer;
        ToPosition.layer = 0;
    }

    /// <summary>
    /// Recursively enables or disables every renderer in O's hierarchy.
    /// </summary>
    void MakeVisible(GameObject O, bool Vis)
    {
        if(O.GetComponent<Renderer>() != null)
        {
            O.GetComponent<Renderer>().enabled = Vis;
        }

        for(int i=0; i<O.transform.childCount; i++)
        {
            MakeVisible(O.transform.GetChild(i).gameObject, Vis);
        }
    }

	// Use this for initialization
	void Start () {
	
	}
	
    /// <summary>
    /// Goes straight to scaling with a helper cube; ToPosition must already be set by
    /// StartPositioning.
    /// </summary>
    public void ScaleOnly()
    {
        OneTaskOnly = true;
        CurrentState = PosState.Scale;

        MakeVisible(ToPosition,true);

          // The cube takes the object's position and rotation, and twice its scale, by being
          // parented and reset. It is then detached, so it keeps that world transform and does not
          // follow later changes to the object.
          AdjustmentPlane = GameObject.CreatePrimitive(PrimitiveType.Cube);
         AdjustmentPlane.transform.parent = ToPosition.transform;
         AdjustmentPlane.transform.localPosition = Vector3.zero;
         AdjustmentPlane.transform.localScale = new Vector3(2,2,2);
         AdjustmentPlane.transform.localRotation = Quaternion.Euler(0,0,0);
         AdjustmentPlane.layer = AdjustmentLayerID;
         AdjustmentPlane.transform.parent = null;
         AdjustmentPlane.GetComponent<Renderer>().material = AdjustmentScale;
    }

    public void MoveOnly()
    {
        OneTaskOnly = true;
        CurrentState = PosState.Position;
    }

    /// <summary>
    /// Same as ScaleOnly, but with the rotation material on the cube.
    /// </summary>
    public void RotateOnly()
    {
        OneTaskOnly = true;
        CurrentState = PosState.Rotate;

        MakeVisible(ToPosition,true);

          AdjustmentPlane = GameObject.CreatePrimitive(PrimitiveType.Cube);
         AdjustmentPlane.transform.parent = ToPosition.transform;
         AdjustmentPlane.transform.localPosition = Vector3.zero;
         AdjustmentPlane.transform.localScale = new Vector3(2,2,2);
         AdjustmentPlane.transform.localRotation = Quaternion.Euler(0,0,0);
         AdjustmentPlane.layer = AdjustmentLayerID;
         AdjustmentPlane.transform.parent = null;
         AdjustmentPlane.GetComponent<Renderer>().material = AdjustmentRotation;
    }
    
	void Update ()
    {
        if(ToPosition != null)
        {
            if(CurrentState == PosState.Waiting)
            {
                CurrentState = PosState.Position;
                OneTaskOnly = false;
                return;
            }

            Camera CA2  = null;

            // Of the first four children of EditorCameraParent, the last whose viewport contains
            // the cursor wins; Camera.main is used when none does.
            for(int i=0; i < 4; i++)
            {
                Camera x = EditorCameraParent.transform.GetChild(i).GetComponent<Camera>();

                if(x.pixelRect.Contains(Input.mousePosition))
                {
                    CA2 = x;
                }
            }

            if(CA2 == null)
                CA2 = Camera.main;

            if(CurrentState == PosState.Position)
            {
                RaycastHit RC = new RaycastHit();

                Ray ray = CA2.ScreenPointToRay(new Vector3(Input.mousePosition.x , Input.mousePosition.y,0));

                // The ray is 100 world units long.
                if (Physics.Raycast(ray, out RC, 100, CollideWith))
                {
                    if(!Visible)
                    {
                        MakeVisible(ToPosition, true);
                        Visible = true;
                    }
                    
                    ToPosition.transform.position = RC.point;
                    // LookRotation points local z along the surface normal, and the 90-degree turn
                    // about x then brings local y onto that normal, so the object stands upright
                    // on the surface.
                    ToPosition.transform.rotation = Quaternion.LookRotation(RC.normal) * Quaternion.Euler(new Vector3(90,0,0));
                    ToPosition.transform.localScale = InitialScale;
                    
                    if (Input.GetMouseButtonDown(0))
                    {
                        if(OneTaskOnly)
                        {
                            PlaceComplete();
                            return;
                        }

                        CurrentState = PosState.Scale;

                        AdjustmentPlane = GameObject.CreatePrimitive(PrimitiveType.Cube);

                        AdjustmentPlane.transform.parent = ToPosition.transform;
                        AdjustmentPlane.transform.localPosition = Vector3.zero;
                        AdjustmentPlane.transform.localScale = new Vector3(2,2,2);
                        AdjustmentPlane.transform.localRotation = Quaternion.Euler(0,0,0);
                        AdjustmentPlane.layer = AdjustmentLayerID;
                        AdjustmentPlane.transform.parent = null;

                        AdjustmentPlane.GetComponent<Renderer>().material = AdjustmentScale;
                        return;
                    }
                }
                else if(Visible)
                {
                    MakeVisible(ToPosition, false);
                    Visible = false;
                }
            }
            
            if(CurrentState == PosState.Scale)
            {
                RaycastHit RC = new RaycastHit();
                
                Ray ray = CA2.ScreenPointToRay(new Vector3(Input.mousePosition.x , Input.mousePosition.y,0));
                
                if (Physics.Raycast(ray, out RC, 100, AdjustWith))
                {
                    // Uniform scale equals the distance from the object's pivot to the hit point,
                    // with a minimum of 0.2. Example: a hit 1.5 units away gives a scale of (1.5,
                    // 1.5, 1.5).
                    float Distance =  (ToPosition.transform.position - RC.point).magnitude;

                    if(Distance < 0.2f)
                        Distance = 0.2f;

                    ToPosition.transform.localScale = new Vector3(Distance, Distance,Distance);
                    
                    // World-space bounds of the scaled object as "x x y x z"; this requires a
                    // Renderer on ToPosition.
                    Adjustment = ToPosition.GetComponent<Renderer>().bounds.size.x + " x " + ToPosition.GetComponent<Renderer>().bounds.size.y + " x " + ToPosition.GetComponent<Renderer>().bounds.size.z;

                    if (Input.GetMouseButtonDown(0))
                    {
                        if(OneTaskOnly)
                        {
                            PlaceComplete();
                            return;
                        }

                        CurrentState = PosState.Rotate;

                        AdjustmentPlane.GetComponent<Renderer>().material = AdjustmentRotation;
                        return;
                    }
                }
            }
            
            if(CurrentState == PosState.Rotate)
            {
                RaycastHit RC = new RaycastHit();
            
                Ray ray = CA2.ScreenPointToRay(new Vector3(Input.mousePosition.x , Input.mousePosition.y,0));
                
                if (Physics.Raycast(ray, out RC, 100, AdjustWith))
                {
                    // Turns the object's forward axis toward the hit point, using its current up
                    // as the up hint.
                    ToPosition.transform.LookAt(RC.point, ToPosition.transform.up);
                    
                    if (Input.GetMouseButtonDown(0))
                    {
         
                        PlaceComplete();
                        return;
                    }
                }
            }
           
        }
	}

    /// <summary>
    /// Sends id, position, rotation and scale as form fields to /api/setlocation.php over plain
    /// HTTP, then logs the reply text.
    /// </summary>
    IEnumerator SavePosition(object[] para)
    {
        Debug.Log("Saving Position Information");

        string ServerName = DataCore.GetCore().GetComponent<ARCCCollaboration>().WebServerURL;

        WWWForm WF = new WWWForm();
        WF.AddField("id", (int)para[0]);
        WF.AddField("position", (string)para[1]);
        WF.AddField("rotation", (string)para[2]);
        WF.AddField("scale", (string)para[3]);

        WWW www = new WWW("http://" + ServerName + "/api/setlocation.php", WF);

        yield return www;

        Debug.Log("Saved Item Position - " + www.text);
    }

    /// <summary>
    /// Drops the first and last character, which turns "(1, 2, 3)" from ToString into "1, 2, 3".
    /// </summary>
    string Shave(string S)
    {
        return S.Substring(1, S.Length - 2);
    }

    void PlaceComplete()
    {
        OneTaskOnly = false;

        if(AdjustmentPlane != null)
        {
            Destroy(AdjustmentPlane);
            AdjustmentPlane = null;
        }
        
        ToPosition.GetComponent<Renderer>().material = Original;
        ToPosition.layer = OriginalLayer;

        // Local values are sent, so they are relative to the object's parent; the "R" format gives
        // round-trip float text.
        Vector3 Position = ToPosition.transform.localPosition;
        Quaternion Rotation = ToPosition.transform.localRotation;
        Vector3 Scale = ToPosition.transform.localScale;

        object[] para = new object[4];

        // The object needs an Identity, which supplies the id field.
        Identity Id = ToPosition.GetComponent<Identity>();

        para[0] = Id.ARDIID;
        para[1] = Shave(Position.ToString("R"));
        para[2] = Shave(Rotation.ToString("R"));
        para[3] = Shave(Scale.ToString("R"));

        // Cleared before the upload starts, so IsPositioning turns false at once and a new
        // StartPositioning can begin while the save is still running.
        ToPosition = null;

        StartCoroutine(SavePosition(para));
    }
}
