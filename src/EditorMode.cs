/*
 * Lets a signed-in editor adjust the position, rotation and scale of the selected asset from the
 * numeric keypad, mirror the values in text panels and post the result to the server. Update
 * toggles editing with KeypadDivide, watches for selection changes and applies keypad input each
 * frame according to CurrentMode. SetMode switches buttons, panels and on-screen instructions, and
 * hands Connect and Relocate to other components. Store and Revert keep and restore a snapshot of
 * the last selected asset's local transform and follow-component offsets, so unsaved changes are
 * undone when the selection changes or editing ends. SaveDetails converts the transform into the
 * server's frame and uploads it through the SavePosition coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Xml.Serialization;


public class EditorMode : MonoBehaviour
{
    /// <summary>
    /// Values passed to SetMode; None hides the edit interface and reverts any unsaved change to
    /// the last selected asset.
    /// </summary>
    public enum EditingMode { None, Translate, Rotate, Scale, Connect, Copy, Relocate };

    /// <summary>
    /// How moves and rotations are applied: straight to the transform (direct, parent), or into the
    /// Offset and ROffset of a FollowPosition (followasset), DynamicPath (followrel) or
    /// ConnectAssets (connected) component. SaveDetails sends local rather than world values for
    /// parent.
    /// </summary>
    enum TranslateApplyMode { direct, followasset, followrel, parent, connected };

    public GameObject EditInterface;
    public VEMouseUI UserInterface;
    public OptimisedEnvBuild Builder;
    public GameObject MoveButton;
    public GameObject ScaleButton;
    public GameObject RotButton;
    public GameObject LinkButton;
    public GameObject CopyButton;
    public GameObject RelocButton;

    public GameObject AssetAdjuster;
    /// <summary>
    /// Written only at the end of SetMode; Update reads it every frame to choose what the keypad
    /// does.
    /// </summary>
    EditingMode CurrentMode = EditingMode.None;
    public GameObject ArrowPrefab;
    GameObject Arrows;
    /// <summary>
    /// The asset whose original transform is held in the Old fields. Null means no snapshot yet,
    /// and Update then takes one with Store on the next frame.
    /// </summary>
    GameObject LastSelected;

    public GameObject EditorPanelScale;
    public GameObject EditorPanelTranslate;

    public InputField TranslatePanelX;
    public InputField TranslatePanelY;
    public InputField TranslatePanelZ;

    public InputField ScalePanelX;
    public InputField ScalePanelY;
    public InputField ScalePanelZ;

    /// <summary>
    /// TranslateApply holds the component that GetTranslateMode found and is cast back to its type
    /// according to TranslateMode, so the two must always be set together.
    /// </summary>
    TranslateApplyMode TranslateMode = TranslateApplyMode.direct;
    MonoBehaviour TranslateApply;

    ARDIServer Srv;

    /// <summary>
    /// World units per second for keypad moves; holding Shift multiplies it by ten.
    /// </summary>
    public float MoveScaling = 1.0f;
    /// <summary>
    /// Base rate for both scaling and continuous rotation; Shift multiplies it by ten in each.
    /// </summary>
    public float ScaleScaling = 0.01f;
    /// <summary>
    /// First child of AssetAdjuster, fetched each frame in the transform modes before it is used.
    /// Its orientation turns keypad directions into world directions.
    /// </summary>
    GameObject AssetAdjusterPlane;
    public GameObject ControlDisplay;
    /// <summary>
    /// Filled by GetAssociated and never cleared there.
    /// </summary>
    List<GameObject> Associated = new List<GameObject>();

    /// <summary>
    /// Local snapshot of LastSelected taken by Store and ConfirmChanges and put back by Revert.
    /// </summary>
    Vector3 OldPosition;
    Quaternion OldRotation;
    Vector3 OldScale;
    // The follow component's offsets, kept and restored with the transform.
    Vector3 OldOffset;
    Vector3 OldROffset;

    /// <summary>
    /// Makes the current transform and offsets the new baseline, so a later Revert on deselect or
    /// on leaving editing keeps them.
    /// </summary>
    public void ConfirmChanges()
    {
        if (LastSelected != null)
        {
            OldPosition = LastSelected.transform.localPosition;
            OldRotation = LastSelected.transform.localRotation;
            OldScale = LastSelected.transform.localScale;
            KeepOffsets(false);
        }
    }

    /// <summary>
    /// Checks G, then its children depth-first, and the first match wins; on one object
    /// FollowPosition takes precedence over DynamicPath over ConnectAssets. Each match also sets
    /// TranslateApply. Example: a base with no such component whose grandchild has a DynamicPath
    /// gives followrel, with TranslateApply pointing at that grandchild's component.
    /// </summary>
    TranslateApplyMode GetTranslateMode(GameObject G)
    {
        FollowPosition Pos = G.GetComponent<FollowPosition>();
        if (Pos != null)
        {
            TranslateApply = Pos;
            return TranslateApplyMode.followasset;
        }
        
        DynamicPath DynP = G.GetComponent<DynamicPath>();
        if (DynP != null)
        {
            TranslateApply = DynP;
            return TranslateApplyMode.followrel;
        }

        ConnectAssets ConA = G.GetComponent<ConnectAssets>();
        if (ConA != null)
        {
            TranslateApply = ConA;
            return TranslateApplyMode.connected;
        }

        // A child returning direct means nothing was found below it, so the search moves on to the
        // next child.
        for (int i = 0; i < G.transform.childCount; i++)
        {
            TranslateApplyMode Mode = GetTranslateMode(G.transform.GetChild(i).gameObject);
            if (Mode != TranslateApplyMode.direct)
            {
                return Mode;
            }
        }
        return TranslateApplyMode.direct;
    }

    /// <summary>
    /// Without a selection any requested mode becomes None, so the edit interface never opens with
    /// nothing to edit.
    /// </summary>
    public void SetMode(EditingMode EM)
    {
        GameObject SelectedAsset = GetBase(UserInterface.GetSelection());
        if (SelectedAsset == null)
        {
            EM = EditingMode.None;
        }

        if (EM != EditingMode.None)
        {
            EditInterface.SetActive(true);
            // Every button is first given a transparent normal colour, then only the button of the
            // chosen mode is tinted semi-transparent yellow.
            ColorBlock Colours = MoveButton.GetComponent<Button>().colors;
            Colours.normalColor = new Color(0.0f, 0.0f, 0.0f, 0.0f);
            MoveButton.GetComponent<Button>().colors = Colours;
            ScaleButton.GetComponent<Button>().colors = Colours;
            RotButton.GetComponent<Button>().colors = Colours;
            LinkButton.GetComponent<Button>().colors = Colours;
            CopyButton.GetComponent<Button>().colors = Colours;
            RelocButton.GetComponent<Button>().colors = Colours;
            EditorPanelTranslate.SetActive(false);
            EditorPanelScale.SetActive(false);

            // ColorBlock is a struct, so changing this copy does not alter the buttons already
            // assigned above.
            Colours.normalColor = new Color(1.0f, 1.0f, 0.0f, 0.5f);
            if (EM == EditingMode.Translate)
            {
                
                MoveButton.GetComponent<Button>().colors = Colours;
            }
            if (EM == EditingMode.Scale)
            {
                ScaleButton.GetComponent<Button>().colors = Colours;
            }
            if (EM == EditingMode.Rotate)
            {
                RotButton.GetComponent<Button>().colors = Colours;
            }
            if (EM == EditingMode.Connect)
            {
                LinkButton.GetComponent<Button>().colors = Colours;
            }
            if (EM == EditingMode.Copy)
            {
                CopyButton.GetComponent<Button>().colors = Colours;
            }
            if (EM == EditingMode.Relocate)
            {
                RelocButton.GetComponent<Button>().colors = Colours;
            }
            // Hidden by default; only the Translate, Scale and Rotate branches show it again with
            // their own instruction list.
            ControlDisplay.SetActive(false);

            // Each branch clears the Instructionator queue, adds its own items and calls Restart
            // so the new list starts from its first item.
            if (EM == EditingMode.Translate)
            {
                UpdateTranslateText();
                ControlDisplay.SetActive(true);
                Instructionator Instr = ControlDisplay.GetComponent<Instructionator>();
                Instr.Queue.Clear();
                EditorPanelTranslate.SetActive(true);
                Instructionator.QueueItem IQI = new Instructionator.QueueItem();
                IQI.Name = "Forward / Back";
                IQI.Highlight = "82";
                Instr.Queue.Add(IQI);
                IQI = new Instructionator.QueueItem();
                IQI.Name = "Move Left / Right";
                IQI.Highlight = "46";
                Instr.Queue.Add(IQI);
                IQI = new Instructionator.QueueItem();
                IQI.Name = "Move Up / Down";
                IQI.Highlight = "50";
                Instr.Queue.Add(IQI);
                IQI = new Instructionator.QueueItem();
                IQI.Name = "Bigger / Smaller";
                IQI.Highlight = "PM";
                Instr.Queue.Add(IQI);
                IQI = new Instructionator.QueueItem();
                IQI.Name = "Rotate";
                IQI.Highlight = "93";
                Instr.Queue.Add(IQI);
                IQI = new Instructionator.QueueItem();
                IQI.Name = "Rotate";
                IQI.Highlight = "71";
                Instr.Queue.Add(IQI);

                // The mode is recomputed on every entry into Translate and by Store on a change
                // of selection.
                TranslateMode = TranslateApplyMode.direct;
                TranslateMode = GetTranslateMode(SelectedAsset);
                Instr.Restart();
            }
            if (EM == EditingMode.Scale)
            {
                ControlDisplay.SetActive(true);
                Instructionator Instr = ControlDisplay.GetComponent<Instructionator>();
                Instr.Queue.Clear();
                UpdateScaleText();
                EditorPanelScale.SetActive(true);
                Instructionator.QueueItem IQI = new Instructionator.QueueItem();
                IQI.Name = "Deeper / Shallower";
                IQI.Highlight = "82";
                Instr.Queue.Add(IQI);
                IQI = new Instructionator.QueueItem();
                IQI.Name = "Wider / Thinner";
                IQI.Highlight = "46";
                Instr.Queue.Add(IQI);
                IQI = new Instructionator.QueueItem();
                IQI.Name = "Taller / Shorter";
                IQI.Highlight = "50";
                Instr.Queue.Add(IQI);
                IQI = new Instructionator.QueueItem();
                IQI.Name = "Bigger / Smaller";
                IQI.Highlight = "PM";
                Instr.Queue.Add(IQI);
                Instr.Restart();
            }
            if (EM == EditingMode.Rotate)
            {
                ControlDisplay.SetActive(true);
                Instructionator Instr = ControlDisplay.GetComponent<Instructionator>();
                Instr.Queue.Clear();
                Instructionator.QueueItem IQI = new Instructionator.QueueItem();
                IQI.Name = "Pitch";
                IQI.Highlight = "82";
                Instr.Queue.Add(IQI);
                IQI = new Instructionator.QueueItem();
                IQI.Name = "Yaw";
                IQI.Highlight = "46";
                Instr.Queue.Add(IQI);
                IQI = new Instructionator.QueueItem();
                IQI.Name = "Roll";
                IQI.Highlight = "50";
                Instr.Queue.Add(IQI);
                Instr.Restart();
            }

            // Any existing arrow object is destroyed on every change to a non-None mode.
            if (Arrows != null)
            {
                Destroy(Arrows);
                Arrows = null;
            }
            if (EM == EditingMode.Copy)
            {
                Debug.LogWarning("Entering Copy Mode...");
            }
            // Connect passes the base asset to ConnectionEditor on this object and hides the
            // regular controls while it runs.
            if (EM == EditingMode.Connect)
            {
                ConnectionEditor CE = gameObject.GetComponent<ConnectionEditor>();
                CE.enabled = true;
                CE.StartConnecting(SelectedAsset);

                UserInterface.HideControls();
            }
            else if (EM == EditingMode.Relocate)
            {
                // Relocate hands the asset and its ARDIID to AssetPlacementUI on the main camera;
                // the base object needs an Identity component here.
                AssetPlacementUI APU = Camera.main.GetComponent<AssetPlacementUI>();
                GameObject SA = GetBase(UserInterface.GetSelection());
                APU.ARDIID = SA.GetComponent<Identity>().ARDIID;
                APU.ToRelocate = SA;
                APU.enabled = true;
            }
        }
        else
        {
            // Leaving editing hides the interface, undoes unsaved changes and forgets
            // LastSelected, so the next edit session starts with a fresh Store.
            EditInterface.SetActive(false);

            if (Arrows != null)
            {
                Destroy(Arrows);
                Arrows = null;
            }
            // Revert relies on LastSelected, so it has to run before LastSelected is cleared.
            Revert();
            LastSelected = null;
            AssetAdjuster.SetActive(false);
            UserInterface.ShowControls();
        }
        CurrentMode = EM;
    }

    /// <summary>
    /// Reads the three translate fields, putting panel Y into world z and panel Z into world y, and
    /// sets the world position. If any field fails to parse, the fields are refilled from the asset
    /// and nothing moves; for example X "1.5" with Y "abc" leaves the asset where it was.
    /// </summary>
    public void SyncTranslateText()
    {
        GameObject SelectedAsset = GetBase(UserInterface.GetSelection());
        if (SelectedAsset == null)
        {
            return;
        }
        Vector3 V;
        V = new Vector3();

        try
        {
            V.x = float.Parse(TranslatePanelX.text);
            V.z = float.Parse(TranslatePanelY.text);
            V.y = float.Parse(TranslatePanelZ.text);
        }
        catch
        {
            UpdateTranslateText();
            return;
        }

        SelectedAsset.transform.position = V;
    }

    /// <summary>
    /// Same pattern as SyncTranslateText but for localScale, with the same swap of panel Y and Z
    /// onto z and y.
    /// </summary>
    public void SyncScaleText()
    {
        GameObject SelectedAsset = GetBase(UserInterface.GetSelection());
        if (SelectedAsset == null)
        {
            return;
        }
        Vector3 V;
        V = new Vector3();

        try
        {
            V.x = float.Parse(ScalePanelX.text);
            V.z = float.Parse(ScalePanelY.text);
            V.y = float.Parse(ScalePanelZ.text);
        }
        catch
        {
            UpdateScaleText();
            return;
        }

        SelectedAsset.transform.localScale = V;
    }

    /// <summary>
    /// Fills the translate fields from the world position, the inverse of SyncTranslateText: X gets
    /// x, Y gets z, Z gets y.
    /// </summary>
    public void UpdateTranslateText()
    {
        GameObject SelectedAsset = GetBase(UserInterface.GetSelection());
        if (SelectedAsset == null)
        {
            return;
        }
        TranslatePanelX.text = (SelectedAsset.transform.position.x).ToString();
        TranslatePanelY.text = (SelectedAsset.transform.position.z).ToString();
        TranslatePanelZ.text = (SelectedAsset.transform.position.y).ToString();
    }

    /// <summary>
    /// Fills the scale fields from localScale with the same Y and Z swap.
    /// </summary>
    public void UpdateScaleText()
    {
        GameObject SelectedAsset = GetBase(UserInterface.GetSelection());
        if (SelectedAsset == null)
        {
            return;
        }
        ScalePanelX.text = (SelectedAsset.transform.localScale.x).ToString();
        ScalePanelY.text = (SelectedAsset.transform.localScale.z).ToString();
        ScalePanelZ.text = (SelectedAsset.transform.localScale.y).ToString();
    }

    /// <summary>
    /// Appends G and then, depth-first, every target reached through RelatedTo components whose
    /// Relationship is "Int_Connected" and whose Forwards flag is set.
    /// </summary>
    void GetAssociated(GameObject G)
    {
        Associated.Add(G);

        RelatedTo[] RT = G.GetComponents<RelatedTo>();
        foreach (RelatedTo R in RT)
        {
            if (R.Relationship == "Int_Connected")
            {
                if (R.Forwards)
                {
                    GetAssociated(R.Target);
                }
            }
        }
    }

    /// <summary>
    /// Walks up the hierarchy to the child of the scene root. For example, Root/Area/Pump/Valve
    /// becomes Area. A top-level object is returned as it is, and no selection gives null.
    /// </summary>
    GameObject GetBase(GameObject G)
    {
        if (G == null) return null;
        while (G.transform.parent != null && G.transform.parent.parent != null)
        {
            G = G.transform.parent.gameObject;
        }
        return G;
    }

    /// <summary>
    /// Callback for the behaviour-copy API call; the response string is ignored.
    /// </summary>
    void CopyComplete(string S)
    {
        Debug.Log("Copying Complete!");
    }

    // Update is called once per frame
    void Update()
    {
        // The server component is looked up once and cached for later frames.
        if (Srv == null)
        {
            Srv = DataCore.GetCore().GetComponent<ARDIServer>();
        }
        // Ignored while a UI element is active. Editor users toggle between None and Translate;
        // with no selection the mode is forced to None.
        if (!ControlSystem.IsUIElementActive() && Input.GetKeyDown(KeyCode.KeypadDivide))
        {
            if (Srv.IsEditor == false)
            {
                Debug.LogWarning("Your user is not signed in as an editor - please login and try again.");
            }
            else
            {
                // Controls are hidden before toggling; SetMode(None) shows them again.
                UserInterface.HideControls();
                GameObject SelectedAsset = GetBase(UserInterface.GetSelection());
                if (SelectedAsset == null)
                {
                    SetMode(EditingMode.None);
                }
                else
                {
                    if (CurrentMode != EditingMode.None)
                    {
                        SetMode(EditingMode.None);
                    }
                    else
                    {
                        SetMode(EditingMode.Translate);
                    }
                }
            }
        }

        if (CurrentMode != EditingMode.None)
        {
            GameObject SelectedAsset = GetBase(UserInterface.GetSelection());
            // On a change of selection, Copy mode treats the new pick as the source and the last
            // asset as the target; other modes revert unsaved changes on the old asset and
            // snapshot the new one. With no LastSelected, the current selection is snapshotted.
            if (LastSelected != null)
            {
                if (LastSelected != SelectedAsset)
                {
                    if (CurrentMode == EditingMode.Copy)
                    {
                        // The target is reselected and the mode returns to Translate before
                        // copying, so the next frame sees no selection change.
                        UserInterface.Select(LastSelected, "Values", true);
                        SetMode(EditingMode.Translate);
                        //duplicate things
                        Vector3 Diff = LastSelected.transform.position - SelectedAsset.transform.position;
                        float maxRat = (Camera.main.transform.position - LastSelected.transform.position).magnitude * 0.025f;
                        Vector3 NewPos = LastSelected.transform.position;

                        if (Mathf.Abs(Diff.x) < maxRat)
                            NewPos.x = SelectedAsset.transform.position.x;
                        if (Mathf.Abs(Diff.y) < maxRat)
                            NewPos.y = SelectedAsset.transform.position.y;
                        if (Mathf.Abs(Diff.z) < maxRat)
                            NewPos.z = SelectedAsset.transform.position.z;

                        LastSelected.transform.position = NewPos;
                        LastSelected.transform.rotation = SelectedAsset.transform.rotation;
                        LastSelected.transform.localScale = SelectedAsset.transform.localScale;
                        // This local shadows the cached Srv field.
                        ARDIServer Srv = DataCore.GetCore().GetComponent<ARDIServer>();
                        try
                        {
                            // Asks the server to copy behaviours by the ARDIIDs of both assets;
                            // any exception while building or making the call is only logged.
                            Srv.CallAPI("asset/copybehaviours?to=" + LastSelected.GetComponent<Identity>().ARDIID + "&from=" + SelectedAsset.GetComponent<Identity>().ARDIID, CopyComplete);
                        }
                        catch
                        {
                            Debug.LogWarning("Exception trying to copy behaviours between assets.");
                        }
                        // The rest of this frame now works on the target.
                        SelectedAsset = LastSelected;
                    }
                    else
                    {
                        // Revert must come first: it uses the previous asset's Old values and
                        // TranslateApply, which Store then replaces with the new asset's.
                        Revert();
                        Store(SelectedAsset);
                    }
                }
            }
            else
            {
                Store(SelectedAsset);
            }

            // A cleared selection ends editing; Store(null) has already cleared LastSelected, so
            // the Revert in SetMode does nothing.
            if (SelectedAsset == null)
            {
                SetMode(EditingMode.None);
                AssetAdjuster.SetActive(false);
                UserInterface.ShowControls();
                return;
            }

         
            // In the three transform modes the adjuster gizmo follows the asset's position and
            // rotation; otherwise it is hidden.
            switch (CurrentMode)
            {
                case EditingMode.Translate:
                case EditingMode.Rotate:
                case EditingMode.Scale:
                    AssetAdjuster.SetActive(true);
                    AssetAdjuster.transform.position = SelectedAsset.transform.position;
                    AssetAdjuster.transform.rotation = SelectedAsset.transform.rotation;
                    AssetAdjusterPlane = AssetAdjuster.transform.GetChild(0).gameObject;
                    break;
                default:
                    AssetAdjuster.SetActive(false);
                    break;
            }


            // Keypad 8 and 2 move along -z and +z, 4 and 6 along -x and +x of the adjuster plane.
            // Normalising after TransformVector keeps speed independent of the plane's scale and
            // equal on diagonals. Example: MoveScaling 1 with Shift over a 0.02 s frame moves 0.2
            // units.
            if (CurrentMode == EditingMode.Translate)
            {
                float Scale = MoveScaling;

                if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                {
                    Scale *= 10.0f;
                }

                Vector3 Move = Vector3.zero;
                if (Input.GetKey(KeyCode.Keypad8))
                {
                    Move += new Vector3(0, 0, -1);
                }
                if (Input.GetKey(KeyCode.Keypad2))
                {
                    Move += new Vector3(0, 0, 1);
                }
                if (Input.GetKey(KeyCode.Keypad4))
                {
                    Move += new Vector3(-1, 0, 0);
                }
                if (Input.GetKey(KeyCode.Keypad6))
                {
                    Move += new Vector3(1, 0, 0);
                }
 
                if (Move != Vector3.zero)
                {
                    Transform tr = AssetAdjusterPlane.transform;
                    Move = (tr.TransformVector(Move).normalized * Scale) * Time.deltaTime;

                    // Follow modes shift the component's Offset and leave the transform untouched
                    // here.
                    if (TranslateMode == TranslateApplyMode.direct || TranslateMode == TranslateApplyMode.parent)
                    {
                        SelectedAsset.transform.position += Move;
                    }
                    else
                    {
                        switch (TranslateMode)
                        {
                            case TranslateApplyMode.followasset:
                                FollowPosition FP = (FollowPosition)TranslateApply;
                                // FollowPosition's Offset is a world offset, like the move.
                                FP.Offset += Move;
                                break;

                            case TranslateApplyMode.followrel:
                                DynamicPath DP = (DynamicPath)TranslateApply;
                                DP.Offset += Move;
                                break;

                            case TranslateApplyMode.connected:
                                ConnectAssets CA = (ConnectAssets)TranslateApply;
                                // ConnectAssets' Offset is in the connected asset's frame.
                                CA.Offset += CA.ConnectedTo.InverseTransformVector(Move);
                                break;
                        }
                    }

                    // The fields are refreshed from the world position as it stands at this point
                    // of the frame, with the Y and Z swap.
                    TranslatePanelZ.text = (SelectedAsset.transform.position.y).ToString();
                    TranslatePanelX.text = (SelectedAsset.transform.position.x).ToString();
                    TranslatePanelY.text = (SelectedAsset.transform.position.z).ToString();
                }
            }

            // Keypad 8 and 2 grow and shrink depth, 6 and 4 width, along the adjuster plane's
            // axes.
            if (CurrentMode == EditingMode.Scale)
            {
                float Scale = ScaleScaling;

                if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                {
                    Scale *= 10.0f;
                }

                Vector3 Move = new Vector3(0, 0, 0);
                if (Input.GetKey(KeyCode.Keypad8))
                {
                    Move.z++;
                }
                if (Input.GetKey(KeyCode.Keypad2))
                {
                    Move.z--;
                }
                if (Input.GetKey(KeyCode.Keypad6))
                {
                    Move.x++;
                }
                if (Input.GetKey(KeyCode.Keypad4))
                {
                    Move.x--;
                }
                
                // The rate scales with the asset's current size. Example: localScale (1,1,1) has
                // magnitude about 1.732, so ScaleScaling 0.01 gives about 0.0173 per second, and
                // ten times that with Shift.
                Scale *= SelectedAsset.transform.localScale.magnitude;

                if (Move != Vector3.zero)
                {
                    Transform tr = AssetAdjusterPlane.transform;
                    Move = (tr.TransformVector(Move).normalized * Scale) * Time.deltaTime;
                    // The world-space step is turned into the asset's local frame so it lands on
                    // the matching localScale axis; the asset's own scale also affects this
                    // conversion.
                    Move = SelectedAsset.transform.InverseTransformVector(Move);
                    SelectedAsset.transform.localScale += Move;
                    ScalePanelZ.text = (SelectedAsset.transform.localScale.y).ToString();
                    ScalePanelY.text = (SelectedAsset.transform.localScale.z).ToString();
                    ScalePanelX.text = (SelectedAsset.transform.localScale.x).ToString();
                }

                // Plus and minus change every axis by the same amount; the result is not clamped,
                // so axes can reach zero or below.
                if (Input.GetKey(KeyCode.KeypadPlus))
                {
                    SelectedAsset.transform.localScale += new Vector3(Scale, Scale, Scale) * Time.deltaTime;
                    ScalePanelZ.text = (SelectedAsset.transform.localScale.y).ToString();
                    ScalePanelY.text = (SelectedAsset.transform.localScale.z).ToString();
                    ScalePanelX.text = (SelectedAsset.transform.localScale.x).ToString();
                }
                if (Input.GetKey(KeyCode.KeypadMinus))
                {
                    SelectedAsset.transform.localScale += new Vector3(-Scale, -Scale, -Scale) * Time.deltaTime;
                    ScalePanelZ.text = (SelectedAsset.transform.localScale.y).ToString();
                    ScalePanelY.text = (SelectedAsset.transform.localScale.z).ToString();
                    ScalePanelX.text = (SelectedAsset.transform.localScale.x).ToString();
                }
            }

            // The rotation axis comes from the adjuster plane's local Euler angles: with x exactly
            // 0 it is -y, otherwise it is picked by the quadrant of y. Example: y of 135 gives
            // quad 1 and axis +x. Unity reports Euler angles in 0 to 360, so quad runs 0 to 3.
            if (CurrentMode == EditingMode.Rotate)
            {
                Vector3 PitchMove = Vector3.zero;
                Vector3 Move = Vector3.zero;

                float Scale = ScaleScaling;

                if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                {
                    Scale *= 10.0f;
                }

                Vector3 Euler = AssetAdjusterPlane.transform.localRotation.eulerAngles;
                if (Euler.x == 0)
                {
                    Move = new Vector3(0, -1, 0);
                }
                else
                {
                    int quad = (int)(Euler.y / 90);
                    switch (quad)
                    {
                        case 0:
                            Move = new Vector3(0, 0, 1);
                            break;
                        case 1:
                            Move = new Vector3(1, 0, 0);
                            break;
                        case 2:
                            Move = new Vector3(0, 0, -1);
                            break;
                        case 3:
                            Move = new Vector3(-1, 0, 0);
                            break;
                    }
                }

                // With Ctrl, each key press turns exactly 45 degrees. Without it, rotation is
                // continuous at Scale times 5 degrees per frame, not multiplied by Time.deltaTime;
                // ScaleScaling 0.01 gives 0.05 degrees per frame, or 0.5 with Shift.
                if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
                {
                    if (Input.GetKeyDown(KeyCode.Keypad4))
                    {
                        PitchMove += Move * 45.0f;
                    }
                    if (Input.GetKeyDown(KeyCode.Keypad6))
                    {
                        PitchMove -= Move * 45.0f;
                    }
                }
                else
                {
                    if (Input.GetKey(KeyCode.Keypad4))
                    {
                        PitchMove += Move * (Scale * 5.0f);
                    }
                    if (Input.GetKey(KeyCode.Keypad6))
                    {
                        // Key 6 flips the axis; holding 4 and 6 together cancels to no rotation.
                        Move.x = -Move.x;
                        Move.y = -Move.y;
                        Move.z = -Move.z;
                        PitchMove += Move * (Scale * 5.0f);
                    }
                }

                if (PitchMove != Vector3.zero)
                {
                    // Direct and parent rotate the transform about its own axes; follow modes add
                    // the Euler step to the component's ROffset.
                    if (TranslateMode == TranslateApplyMode.direct || TranslateMode == TranslateApplyMode.parent)
                    {
                        SelectedAsset.transform.Rotate(PitchMove);
                    }
                    else
                    {
                        switch (TranslateMode)
                        {
                            case TranslateApplyMode.followasset:
                                FollowPosition FP = (FollowPosition)TranslateApply;
                                FP.ROffset += PitchMove;
                                break;

                            case TranslateApplyMode.followrel:
                                DynamicPath DP = (DynamicPath)TranslateApply;
                                DP.ROffset += PitchMove;
                                break;

                            case TranslateApplyMode.connected:
                                ConnectAssets CA = (ConnectAssets)TranslateApply;
                                CA.ROffset += PitchMove;
                                break;
                        }
                    }
                }
            }

            // Enter uploads the current state of the asset and makes it the new baseline.
            if (Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                SaveDetails(SelectedAsset);
            }
        }
    }

    /// <summary>
    /// Drops the first and last characters, turning "(1.0, 2.0, 3.0)" into "1.0, 2.0, 3.0"; S must
    /// be at least two characters long.
    /// </summary>
    string Shave(string S)
    {
        return S.Substring(1, S.Length - 2);
    }

    /// <summary>
    /// World position, rotation and lossy scale are read before Store resets the baseline, so a
    /// later Revert keeps what was saved.
    /// </summary>
    void SaveDetails(GameObject SelectedAsset)
    {
        Vector3 Position = SelectedAsset.transform.position;
        Quaternion Rotation = SelectedAsset.transform.rotation;
        Vector3 Scale = SelectedAsset.transform.lossyScale;

        Store(SelectedAsset);

        if (TranslateMode == TranslateApplyMode.parent)
        {
            Position = SelectedAsset.transform.localPosition;
            Rotation = SelectedAsset.transform.localRotation;
        }

        EnvironmentConstraints EC = DataCore.GetCore().GetComponent<EnvironmentConstraints>();
        // The server frame offsets x, uses world z as its y and world y as its z. Example: offsets
        // (100, 200) and world (1, 5, 3) give (101, 203, 5), or (101, 197, 5) with InvertY.
        if (Builder.InvertY)
        {
            Position = new Vector3((float)EC.OffsetX + Position.x, (float)EC.OffsetY - Position.z, Position.y);
        }
        else
        {
            Position = new Vector3((float)EC.OffsetX + Position.x, (float)EC.OffsetY + Position.z, Position.y);
        }
        // Scale is sent relative to the original scale per axis: lossy (2, 4, 2) over original (2,
        // 2, 2) gives (1, 2, 1).
        OriginalScaling OS = SelectedAsset.GetComponent<OriginalScaling>();
        if (OS != null)
        {
            Scale = new Vector3(Scale.x / OS.OriginalScale.x, Scale.y / OS.OriginalScale.y, Scale.z / OS.OriginalScale.z);
        }

        // Parameter order is id, position, rotation Euler angles, scale and offsets, matching the
        // form fields in SavePosition.
        object[] Params = new object[5];
        Identity asset = SelectedAsset.GetComponent<Identity>();
        // Falls back to the first direct child with an Identity; one must exist on the base or a
        // child.
        if (asset == null)
        {
            for (int i = 0; i < SelectedAsset.transform.childCount; i++)
            {
                asset = (SelectedAsset.transform.GetChild(i)).gameObject.GetComponent<Identity>();
                if (asset != null)
                {
                    break;
                }
            }
        }
        Params[0] = asset.ARDIID;
        // "R" formats each component for round-trip precision; the offsets below use default
        // formatting.
        Params[1] = (Shave(Position.ToString("R")));
        Params[2] = (Shave(Rotation.eulerAngles.ToString("R")));
        Params[3] = (Shave(Scale.ToString("R")));
        Params[4] = (string.Empty);

        // Offsets are sent as "Offset|ROffset", each with parentheses shaved; direct sends an
        // empty string.
        if (TranslateMode != TranslateApplyMode.direct)
        { 
            switch(TranslateMode)
            {
                case TranslateApplyMode.followasset:
                    FollowPosition FP = (FollowPosition)TranslateApply;
                    Params[4] = (Shave(FP.Offset.ToString()) + "|" + Shave(FP.ROffset.ToString()));
                    break;

                case TranslateApplyMode.followrel:
                    DynamicPath DP = (DynamicPath)TranslateApply;
                    Params[4] = (Shave(DP.Offset.ToString()) + "|" + Shave(DP.ROffset.ToString()));
                    break;

                case TranslateApplyMode.connected:
                    ConnectAssets CA = (ConnectAssets)TranslateApply;
                    Params[4] = (Shave(CA.Offset.ToString()) + "|" + Shave(CA.ROffset.ToString()));
                    break;

                case TranslateApplyMode.parent:
                    Params[4] = Shave(SelectedAsset.transform.localPosition.ToString()) + "|" + Shave(SelectedAsset.transform.localRotation.eulerAngles.ToString());
                    break;
            }
        }
        // Runs as a coroutine, so SaveDetails returns before the server answers.
        StartCoroutine(SavePosition(Params));
    }

    /// <summary>
    /// Restores the snapshot with the current TranslateMode and TranslateApply, so it must run
    /// before Store switches them to another asset.
    /// </summary>
    public void Revert()
    {
        if (LastSelected != null)
        {
            GameObject SelectedAsset = LastSelected;
            SelectedAsset.transform.localPosition = OldPosition;
            SelectedAsset.transform.localRotation = OldRotation;
            SelectedAsset.transform.localScale = OldScale;
            KeepOffsets(true);
        }
    }

    /// <summary>
    /// Stores (Restore false) or puts back (Restore true) the offsets of the follow component that
    /// TranslateMode names.
    /// </summary>
    void KeepOffsets(bool Restore)
    {
        // Direct and parent have no component offsets, so the Old offset fields stay as they were.
        switch (TranslateMode)
        {
            case TranslateApplyMode.followasset:
                FollowPosition FP = (FollowPosition)TranslateApply;
                if (Restore) { FP.Offset = OldOffset; FP.ROffset = OldROffset; } else { OldOffset = FP.Offset; OldROffset = FP.ROffset; }
                break;

            case TranslateApplyMode.followrel:
                DynamicPath DP = (DynamicPath)TranslateApply;
                if (Restore) { DP.Offset = OldOffset; DP.ROffset = OldROffset; } else { OldOffset = DP.Offset; OldROffset = DP.ROffset; }
                break;

            case TranslateApplyMode.connected:
                ConnectAssets CA = (ConnectAssets)TranslateApply;
                if (Restore) { CA.Offset = OldOffset; CA.ROffset = OldROffset; } else { OldOffset = CA.Offset; OldROffset = CA.ROffset; }
                break;
        }
    }

    /// <summary>
    /// Saves LastSelected and makes its state the baseline; LastSelected must not be null.
    /// </summary>
    public void Save()
    {
        SaveDetails(LastSelected);
        Store(LastSelected);
    }

    /// <summary>
    /// Passing null only clears LastSelected and leaves the Old values and TranslateMode as they
    /// were.
    /// </summary>
    public void Store(GameObject G)
    {
        if (G != null)
        {
            OldPosition = G.transform.localPosition;
            OldRotation = G.transform.localRotation;
            OldScale = G.transform.localScale;
            // Moves and offsets apply to the follow component of this asset, not of the last one.
            TranslateMode = GetTranslateMode(G);
            KeepOffsets(false);
        }
        LastSelected = G;
    }

    /// <summary>
    /// Posts the five parameters as form fields to the setlocation API on the server's WebURL over
    /// HTTP and logs the response text. para[0] must be a boxed int for the cast.
    /// </summary>
    IEnumerator SavePosition(object[] para)
    {
        Debug.Log("Saving Position Information");
        string ServerName = DataCore.GetCore().GetComponent<ARDIServer>().WebURL;

        WWWForm WF = new WWWForm();
        WF.AddField("id", (int)para[0]);
        WF.AddField("position", (string)para[1]);
        WF.AddField("rotation", (string)para[2]);
        WF.AddField("scale", (string)para[3]);
        WF.AddField("offsets", (string)para[4]);

        WWW www = new WWW("http://" + ServerName + "/api/setlocation", WF);
        yield return www;
        Debug.Log("Saved Item Position - " + www.text);
    }
}
