/*
 * Colours tagged scene objects by live measured values. A display mode is picked by name, hotkey
 * or VR axis; objects that carry a matching variable get value-driven materials, and everything
 * else gets a flat material. Update watches for mode changes and starts a half-second flare. When
 * the flare peaks, it rebuilds the ToUpdate list of renderer/value entries. After that, each
 * frame, UpdateAssetVis scans the list for the visible high and low values and writes a normalised
 * level into each material. The smoothed IntView range, the manual scale fractions and the lock
 * values together give ViewMinimum and ViewMaximum, which OnGUI draws as a scale bar with reset,
 * lock and clip buttons. Box mode swaps small on-screen assets for cube voxels whose entries are
 * appended to the same ToUpdate list.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.VR;
public class DisplayModeBase : MonoBehaviour, EscapableAction
{
	/// <summary>
	/// Pairs an object with the materials array read from its renderer when it is recorded, so
	/// ResetOthers can put that array back later.
	/// </summary>
	private class OtherObject
	{
		public GameObject GO;
		public Material[] Original;
		public OtherObject(GameObject G,Renderer R)
		{
			GO = G;
			Original = R.materials;
		}
	}
	/// <summary>
	/// One entry per renderer whose look follows a value. The constructors set either V or CD,
	/// never both. VoxelFor links a voxel entry to the entry it stands in for. SlidingScale
	/// multiplies the texture sliding speed. Only entries with PrimaryMeasurement feed the high/low
	/// scan.
	/// </summary>
	private class UpdateInfo
	{
		public Renderer R;
		public SharedVariable V;
		public bool HadCollider;
		public DisplayComplexData CD;
		public bool HadShadows = true;
		public float SlidingScale = 1;
		public bool PrimaryMeasurement = true;
		public DisplayModeBase.UpdateInfo VoxelFor;
		public AreaOfEffect AoE;
		public UpdateInfo(Renderer Ra,DisplayComplexData Mp)
		{
			R = Ra;
			CD = Mp;
		}
		public UpdateInfo(Renderer Ra,SharedVariable Va)
		{
			R = Ra;
			V = Va;
		}
		/// <summary>
		/// Prefers the shared variable's own string. For complex data it returns the maximum when
		/// high is true and the minimum otherwise. It returns an empty string when neither source
		/// is set.
		/// </summary>
		public string FormatValue(bool high)
		{
			if(V != null) return V.AsString();
			if(CD != null)
			{
				if(high) return CD.MaximumAsString();
				return CD.MinimumAsString();
			}
			return string.Empty;
		}
	}
	/// <summary>
	/// Holds a voxel cube, its ToUpdate entry, and the renderers hidden while the voxel stands in
	/// for them.
	/// </summary>
	private class VoxDetails
	{
		public GameObject Voxel;
		public DisplayModeBase.UpdateInfo UI;
		public List<Renderer> ActiveRenderers = new List<Renderer>();
		public Bounds Bnds = new Bounds();
		public VoxDetails()
		{
		}
		/// <summary>
		/// Bounds are in world space. Starting from a default Bounds means the world origin is
		/// always inside the result, even when every renderer is far from it.
		/// </summary>
		public void Calculate()
		{
			Bnds = new Bounds();
			foreach(Renderer R in ActiveRenderers)
			{
				Bnds.Encapsulate(R.bounds);
			}
		}
		/// <summary>
		/// Builds bounds in Base's local space. Only each mesh's min and max corners are
		/// transformed, so a rotated part contributes just those two points. The First flag seeds
		/// the box at the first corner, so the local origin is not forced into it. Renderers
		/// without a MeshFilter throw and are skipped by the catch.
		/// </summary>
		public void CalculateLocal(GameObject Base)
		{
			bool First = true;
			Bnds = new Bounds();
			foreach(Renderer R in ActiveRenderers)
			{
				try
				{
					MeshFilter F = R.gameObject.GetComponent<MeshFilter>();
					Mesh M = F.sharedMesh;
					if(M == null) M = F.mesh;
					Vector3 Min = R.gameObject.transform.TransformPoint(M.bounds.min);
					Vector3 Max = R.gameObject.transform.TransformPoint(M.bounds.max);
					Min = Base.transform.InverseTransformPoint(Min);
					Max = Base.transform.InverseTransformPoint(Max);
					if(First)
					{
						First = false;
						Bnds = new Bounds(Min,Vector3.zero);
					}
					else Bnds.Encapsulate(Min);
					Bnds.Encapsulate(Max);
				}
				catch {}
			}
		}
		/// <summary>
		/// Only the first VoxDetails of a split group keeps a renderer list, so the hidden
		/// renderers are re-enabled once. The voxel's entry is also taken out of the owner's
		/// ToUpdate.
		/// </summary>
		public void Remove(DisplayModeBase B)
		{
			GameObject.Destroy(Voxel);
			if(ActiveRenderers != null)
			{
				foreach(Renderer R in ActiveRenderers)
				{
					try
					{
						R.enabled = true;
					}
					catch {}
				}
			}
			B.ToUpdate.Remove(UI);
		}
	}
	/// <summary>
	/// Sorting orders slices by Distance, which Voxify sets to the local coordinate along the split
	/// axis. Lower values come first.
	/// </summary>
	private class VoxMatch : IComparable<DisplayModeBase.VoxMatch>
	{
		public SharedVariable Var;
		public float Distance;
		public VoxMatch(SharedVariable V)
		{
			Var = V;
		}
		public int CompareTo(VoxMatch other)
		{
			return Distance.CompareTo(other.Distance);
		}
	}
	public struct RegionInfo
	{
		public bool Inactive;
		public DisplayRegion Region;
	}
	/// <summary>
	/// ManMinScale and ManMaxScale are fractions, 0 to 1, of the smoothed range that form the
	/// visible window. While ManualScaleReset is true, Update snaps them back to 0 and 1 every
	/// frame.
	/// </summary>
	public bool ManualScaleOverride = false;
	public float ManMinScale = 0.0f;
	public bool ManualScaleReset = true;
	public float ManMaxScale = 1.0f;
	public bool BoxMode = false;
	public Texture2D RangeStart;
	private bool DisabledSkybox = false;
	private bool BackupNeeded = true;
	private bool WasBoxMode = false;
	private string DisplayFormat;
	private string[] ActiveVariableSet;
	public bool ReviewDifferential = false;
	/// <summary>
	/// Voxify only acts on objects whose layer bit is set in this mask.
	/// </summary>
	public LayerMask OnlyVoxelAssetsOn;
	public bool ShowMax = false;
	public AOEEngine AOERenderer;
    public List<ClipShaderSub> ClipShaders = new List<ClipShaderSub>();
    public Material DefaultDiscreteMaterial;
	private string OldSubMode = string.Empty;
	public DisplayModeLegend Legend;
	public List<RegionInfo> Regions = new List<RegionInfo>();
	private bool ForcedDifferential = false;
	private List<DisplayModeBase.OtherObject> OtherObjects;
	private GameObject[] List;
	public Material OtherMaterial;
	public Texture2D FlareTexture;
	public Texture2D PointerTexture;
	public Texture2D Black;
	/// <summary>
	/// Rebuilt each time the flare peaks. Voxels and relationship lines append to it.
	/// UpdateAssetVis drops entries whose update throws.
	/// </summary>
	private List<DisplayModeBase.UpdateInfo> ToUpdate = new List<DisplayModeBase.UpdateInfo>();
	public Material DefaultVariableMaterial;
	public Material DefaultVariableFlowMaterial;
	public DisplayModeInfo[] DisplayModes;
	public GUISkin Skin;
	private string OldModeName = "None";
	public string TagName = "Visualisation";
    public string ModeName = "None";
    public string SubModeName = "None";
    public string SecondaryModeName = "None";
    public bool Differential = false;
    private bool WasDifferential = false;
    public bool GlowOnEffect = true;
    private LinearTimer FlareTiming;
    [HideInInspector]
    public bool Active = false;
    private float AlphaLevel = 0.05f;
	private DisplayModeInfo ActiveMode;
	private DisplayModeInfo SecondaryMode;
	private int ModeID = -1;
	private bool DisplayLogo = false;
	private bool InTransition = false;
	private bool ActiveVariables = false;
	/// <summary>
	/// A ViewMinimum and ViewMaximum pair of -1 and -1 marks a fresh rebuild, so the next Update
	/// adopts the observed high and low directly instead of smoothing toward them.
	/// </summary>
	private float ViewMinimum = 800.0f;
	private float ViewMaximum = 2000.0f;
	/// <summary>
	/// The automatic range, damped toward the observed high and low. The view range is cut from it
	/// using the manual fractions.
	/// </summary>
	private float IntViewMaximum = 2000.0f;
	private float IntViewMinimum = 800.0f;
	private float OldViewMinimum,OldViewMaximum;
	private float LastHighValue, LastLowValue;
	private string RangeDesc = string.Empty;
	private int HighPoint = -1;
	private int LowPoint = -1;
	private LinearTimer ViewTrackTimer;
	private Vector3 HighPos;
	private float HighValue;
	private Vector3 LowPos;
	private float LowValue;
	private ARDIHistoryPlayback Playback;
	private LOD_Exceptions LevelOfDetail = new LOD_Exceptions();
	private GameObject LowValueItem = null;
	private GameObject HighValueItem = null;
	public Texture2D DefaultDiffScale;
	public Texture2D DefaultScale;
	private float LegendSize = 260;
	private bool LockedMax = false;
	private float LockHigh = 9999;
	private ARDIHistoryPlayback HPB;
	private bool Locked = false;
	private float LockLow = 0;
	private bool Clipped = false;
	private bool WasClipped = false;
	private bool OldIndicatorState;
	private bool UsingDifShaders = false;
	private float RawLowValue;
	private float MiSpeed,MxSpeed;
	private float AutoBoxModeDistance = 0.0f;
	private float AutoBoxModeTimer = 0.0f;
	private float LastUpdateTiming = -2;
	private bool MouseFocus = false;
	private bool PercentageMode = false;
	private PropertyFlowManager PFM;
	private GameObject ClosestToCamera = null;
	/// <summary>
	/// Compared against each object's layer index in SetOthers. Renderers on this layer keep their
	/// own materials.
	/// </summary>
	public int OtherMask = 14;
	private List<GameObject> RelLines;
	private List<VoxDetails> Voxels = new List<VoxDetails>();
	private List<SharedVariable> AlreadyVoxed;
	/// <summary>
	/// Raises a flag that OnGUI clears each time it draws the scale bar.
	/// </summary>
	public void DataChanged()
	{
		ReviewDifferential = true;
	}
	/// <summary>
	/// A name with a hyphen becomes a sub-mode of the trimmed text before the first hyphen. For
	/// example, "Power - Phase A" gets SubModeOf "Power". Names without a hyphen keep whatever
	/// SubModeOf they had.
	/// </summary>
	public void ProcessSubModes()
	{
		for(int i = 0; i < DisplayModes.Length; i++)
		{
			string[] Split = DisplayModes[i].Name.Split('-');
			string N = Split[0].Trim();
			if(Split.Length > 1)
			{
				DisplayModes[i].SubModeOf = N;
			}
		}
	}
	/// <summary>
	/// Maps a value into 0..1 across the view range. For example, a range of 800..2000 with F =
	/// 1400 gives 0.5. In a playback comparison, negatives fill the lower half and positives the
	/// upper half: -50 with a minimum of -100 gives 0.25, and 50 with a maximum of 100 gives 0.75.
	/// When clipped, Extra grows by five times the overshoot, capped at 0.9, so a Position of 1.1
	/// gives 0.5.
	/// </summary>
	public Vector2 CalcValue(float F)
	{
		float Extra = 0;
		float Position = (F - ViewMinimum) / (ViewMaximum - ViewMinimum);
		if((Playback != null) && Playback.Comparing)
		{
			if(F < 0)
			{
				Position = 0.5f - (F / ViewMinimum) / 2;
			}
			else
			{
				Position = (F / ViewMaximum) / 2 + 0.5f;
			}
		}
		if((ActiveMode != null) && Clipped)
		{
			if(Position < 0)
			{
				Extra = Mathf.Abs(Position * 5);
				Extra = Mathf.Clamp(Extra,0,1);
			}
			if(Position > 1)
			{
				Extra = (Position - 1) * 5;
				Extra = Mathf.Clamp(Extra,0,1);
			}
			if(Extra > 0.9f) Extra = 0.9f;
		}
		return new Vector2(Position,Extra);	
	}
	/// <summary>
	/// Walks from T up through its parents to the nearest DisplayRegion. A new region is added and
	/// the walk stops. If that region is already listed, the walk carries on upward and may add an
	/// outer region.
	/// </summary>
	private void GetRegion(Transform T)
	{
		DisplayRegion R = T.gameObject.GetComponent<DisplayRegion>();
		if(R != null)
		{
			bool Got = false;
			for(int i = 0; i < Regions.Count; i++)
			{
				if(Regions[i].Region == R)
				{
					Got = true;
					break;
				}
			}
			if(!Got)
			{
				RegionInfo RI = new RegionInfo();
				RI.Region = R;
				RI.Inactive = false;
				Regions.Add(RI);
				return;
			}
		}
		if(T.parent != null) GetRegion(T.parent);
	}
	/// <summary>
	/// The tagged objects are found once here. Objects tagged later are only seen after
	/// ReloadObjectList. PFM is used without a null check during the rebuild, so it is expected on
	/// this object.
	/// </summary>
	private void Start()
	{
		List = GameObject.FindGameObjectsWithTag(TagName);
		ViewTrackTimer =  new LinearTimer(2.0f);
		Playback = GetComponent<ARDIHistoryPlayback>();
        PFM = GetComponent<PropertyFlowManager>();
    }
	public void ReloadObjectList()
	{
		List = GameObject.FindGameObjectsWithTag(TagName);
	}
	public bool Transitioning
	{
		get
		{
			return InTransition;
		}
	}
	/// <summary>
	/// Draws, in order: the mode logo, the title bar with the range text, the differential change
	/// message, and then the scale bar and its buttons. LegendSize is recomputed here from the
	/// width of the range text, and Update reads it for its mouse hit area.
	/// </summary>
	private void OnGUI()
	{
		GUI.skin = Skin;
		Matrix4x4 Backup = GUI.matrix;
        ScaleDetails Scaler = null;
		if((FlareTexture != null) && (FlareTiming != null))
		{
			GUIEffects.FadeIn(FlareTiming);
			GUI.DrawTexture(new Rect(0,0,Screen.width,Screen.height),FlareTexture);
		}
		LegendSize = 260;
		if(ActiveMode != null)
		{
			if((ActiveMode.Logo != null) && DisplayLogo)
			{
                UIScaling.Scale(10, 10);
				float SmallScale = Screen.width / 5.5f;
				float LogoScale = SmallScale / ActiveMode.Logo.width;
				GUI.color = Color.white;
				GUI.DrawTexture(new Rect(10,10,ActiveMode.Logo.width * LogoScale,ActiveMode.Logo.height * LogoScale),ActiveMode.Logo);
				GUI.matrix = Backup;
			}
			if(DisplayLogo)
			{
				int BoxSize = 30;
				// The bar grows by 25 pixels to fit the second line of the differential message.
				if(ShowMax && Differential) BoxSize += 25;
				if(FlareTiming != null)
				{
					// The title bar fades in as the flare fades out, reaching 0.5 alpha.
					GUI.color = new Color(1,1,1,(1 - FlareTiming.Percentage) * 0.5f);
				}
				else GUI.color = new Color(1,1,1,0.5f);
				if(ActiveMode.Title != string.Empty)
				{
					Scaler = UIScaling.Scale(0,Screen.height);
					GUI.DrawTexture(new Rect(0,Screen.height - BoxSize,Screen.width,BoxSize),Black);
					GUI.color = Color.white;
					GUI.Label(new Rect(10,Screen.height - 30,Scaler.ScreenWidth - 10,30),ActiveMode.Title,GUI.skin.GetStyle("ViewName"));
					if(ActiveVariables)
					{
                        GUIStyle Stl = GUI.skin.GetStyle("ViewDetail");
                        GUI.Label(new Rect(0,Screen.height - 30,Scaler.ScreenWidth - 10,30),RangeDesc,Stl);
                        LegendSize = (Stl.CalcSize(new GUIContent(RangeDesc)).x + 110) * Scaler.Scaling;
                    }
				}
				GUI.color = Color.white;
				if(ShowMax && Differential)
				{
					float HVal = HighValue;
					GameObject HI = HighValueItem;
					string LType = "Higher";
					// Reports whichever change is larger in magnitude. For example, a high of 3
					// and a low of -5 reports 5 "Lower" against the low item.
					if(Mathf.Abs(LowValue) > HighValue)
					{
						HVal = Mathf.Abs(LowValue);
						HI = LowValueItem;
						LType = "Lower";
					}
					if(HPB == null) HPB = DataCore.GetCore().GetComponent<ARDIHistoryPlayback>();
					// Any exception from a missing item or playback component skips the message
					// for this frame.
					try
					{
						string UseName = HI.name + " " + ActiveMode.Name + " was " + (Mathf.Round(HVal * 10) / 10) + " " + LType + " on ";
						if(HPB.CompareToName != string.Empty)
						{
							UseName += HPB.CompareToName;
						}
						else UseName += HPB.CurrentComparisonTime.ToString("dd/MM/yyy @ hh:mm");
						GUI.Label(new Rect(10,Screen.height - BoxSize,Scaler.ScreenWidth - 10,30),UseName,GUI.skin.GetStyle("ViewName"));
					}
					catch {}
				}
			}
		}
		if((ActiveMode != null) && (ActiveMode.Overlay == DisplayModeInfo.OverlayMode.scale))
		{
            if (Scaler == null) Scaler = UIScaling.Scale(0, Screen.height);
            GUI.DrawTexture(new Rect(8,Screen.height - 25,Scaler.Offset(Screen.width - LegendSize),20),Black);
			Rect Space = new Rect(10,Screen.height - 23,Scaler.Offset(Screen.width - (LegendSize + 4)),16);
			// Pixel positions of the manual window inside the bar. For example, a width of 500
			// with ManMinScale 0.2 puts Min at 100.
			float Min = Space.width * ManMinScale;
			float Max = Space.width * ManMaxScale;
			Texture S = ActiveMode.ScaleImage;
			// A playback comparison always forces the differential scale. Outside a comparison,
			// differential is dropped once the raw low value is no longer below -0.01.
			if((Playback != null) && Playback.Comparing)
			{
				S = ActiveMode.DifferentialScaleImage;
				Differential = true;
			}
			if(Differential && (Playback == null || !Playback.Comparing) && RawLowValue >= -0.01f)
			{
				S = ActiveMode.ScaleImage;
				SwitchToNormalShaders();
				Differential = false;
			}
			// Differential shaders are only switched on once the raw low value drops below -0.1.
			// Values between -0.1 and 0 leave the current shaders alone.
			if(RawLowValue < 0 && HighValue > 0)
			{
				if(RawLowValue < -0.1f)
				{
					S = ActiveMode.DifferentialScaleImage;
					if(!UsingDifShaders)
					{
						SwitchToDifferentialShaders();
					}
				}
			}
			else
			{
				if(LowValue > 0 && UsingDifShaders && (Playback == null || !Playback.Comparing))
				{
					if(!ForcedDifferential) Differential = false;
					SwitchToNormalShaders();
				}
			}
			if(ForcedDifferential && (LowValue >= 0))
			{
				ViewMinimum = LowValue;
				ViewMaximum = HighValue;
				Differential = false;
			}
			ReviewDifferential = false;
			if(ForcedDifferential) Differential = true;
			if(Max > Space.width) Max = Space.width;
			if(Min < 0) Min = 0;
			// The two halves of the texture are stretched from the window edges to the bar's
			// centre, so the texture's middle (zero) stays at the centre. For example, with a
			// width of 400, Min 100 and Max 300, the left half fills 100..200 and the right half
			// fills 200..300. Areas outside the window repeat the texture's edge columns.
			if(Differential)
			{
				float Middle = (Space.width / 2);
				if(Min > 0)GUI.DrawTextureWithTexCoords(new Rect(Space.x,Space.y,Min,Space.height),S,new Rect(0,0,0.01f,1));
				if(Max > 0) GUI.DrawTextureWithTexCoords(new Rect(Space.x + Max,Space.y,Space.width - Max,Space.height),S,new Rect(0.99f,0,1,1));
				GUI.DrawTextureWithTexCoords(new Rect(Space.x + Min,Space.y,Middle - Min,Space.height),S,new Rect(0,0,0.5f,1));
				GUI.DrawTextureWithTexCoords(new Rect(Space.x + Middle,Space.y,Max - Middle,Space.height),S,new Rect(0.5f,0,1,1));
			}
			else
			{
				if(Min > 0)	GUI.DrawTextureWithTexCoords(new Rect(Space.x,Space.y,Min,Space.height),S,new Rect(0,0,0.01f,1));
				if(Max > 0) GUI.DrawTextureWithTexCoords(new Rect(Space.x + Max,Space.y,Space.width - Max,Space.height),S,new Rect(0.99f,0,1,1));
				GUI.DrawTextureWithTexCoords(new Rect(Space.x + Min,Space.y,Max - Min,Space.height),S,new Rect(0,0,1,1));
			}
			if(ActiveMode != null)
			{
				// The draggable end markers are hidden for locked-range modes.
				if(ActiveMode.RangeStyle != DisplayModeInfo.RangeType.lockedrange)
				{
					GUI.DrawTextureWithTexCoords(new Rect(6 + Min,Screen.height - 25,25,20),RangeStart,new Rect(0,0,1,1));
					GUI.DrawTextureWithTexCoords(new Rect(-15 + Max,Screen.height - 25,25,20),RangeStart,new Rect(0,0,-1,1));
				}
			}
			// Reset returns the window to the full range and drops the lock. ManualScaleReset
			// keeps it there until the next drag.
			if(GUI.Button(new Rect(Space.x + Space.width + 5,Space.y - 3,20,20),string.Empty,GUI.skin.GetStyle("ResetButton")))
			{
				ManMinScale = 0;
				ManMaxScale = 1;
				ManualScaleReset = true;
				Locked = false;
			}
			string SelKey = "LockButton";
			if(Locked) SelKey = "LockButtonActive";
			if(LockedMax) GUI.color = new Color(0,1,0,1);
			// The lock button cycles through three states. Unlocked locks to the current view.
			// Locked switches to the mode's default range, drawn in green. Locked to the default
			// unlocks.
			if(GUI.Button(new Rect(Space.x + Space.width + 30,Space.y - 3,20,20),string.Empty,GUI.skin.GetStyle(SelKey)))
			{
				if(Locked)
				{
					if(!LockedMax)
					{
						LockedMax = true;
						LockLow = ActiveMode.DefaultRange.x;
						LockHigh = ActiveMode.DefaultRange.y;
					}
					else
					{
						Locked = false;
						LockedMax = false;	
					}
				}
				else
				{
					Locked = true;
					LockLow = ViewMinimum;
					LockHigh = ViewMaximum;	
				}
			}
		   GUI.color = new Color(1,1,1,1);
			SelKey = "ClipButton";
			if(Clipped) SelKey = "ClipButtonActive";
			// Turning clipping on also locks the current range when unlocked. The window then
			// stays fixed, and values beyond it get the Extra saturation from the level
			// calculation.
			if(GUI.Button(new Rect(Space.x + Space.width + 55,Space.y - 3,20,20),string.Empty,GUI.skin.GetStyle(SelKey)))
			{
				if(Clipped)
				{
					Clipped = false;
				}
				else
				{
					Clipped = true;
					if(!Locked)
					{
						Locked = true;
						LockLow = ViewMinimum;
						LockHigh = ViewMaximum;	
					}
				}
			}
		}
	}
	/// <summary>
	/// Starts a transition into an untitled custom mode. ModeName and OldModeName are set equal, so
	/// Update's change check does not replace this ActiveMode by a name lookup.
	/// </summary>
	public void SetEverything(string ViewName)
	{
		if(OtherObjects == null || OtherObjects.Count == 0) BackupNeeded = true;	
		DisplayModeInfo DM = new DisplayModeInfo();
		DM.ReplaceOthers = true;
		ActiveMode = new DisplayModeInfo();
		ActiveMode.Title = ViewName;
		ModeName = "Custom";
		OldModeName = "Custom";
		InTransition = true;
		FlareTiming = new LinearTimer(0.5f);
		FlareTiming.Start();
	}
	/// <summary>
	/// Does nothing unless other objects have been recorded. Otherwise it clears the mode names and
	/// starts a flare, so the rebuild at the flare peak runs with no active mode.
	/// </summary>
	public void ResetEverything()
	{
		LevelOfDetail.Clear();
		if(OtherObjects == null) return;
		if(OtherObjects.Count == 0) return;
		ActiveMode = null;
		Legend.gameObject.SetActive(false);
		ModeName = string.Empty;
		OldModeName = string.Empty;
		OldSubMode = string.Empty;
		SubModeName = string.Empty;
		FlareTiming = new LinearTimer(0.5f);
		FlareTiming.Start();
		InTransition = true;	
		Debug.Log("Resetting Vision Mode!");
	}
    /// <summary>
    /// For each material, swaps a conventional shader for its paired clip shader by matching shader
    /// names, and sets the response texture. Materials that match no pair are left as they are.
    /// </summary>
    private void SwitchToClippedShaders()
    {
        if (ActiveMode == null) return;
        Texture2D Resp = ActiveMode.ScaleImage;
        if (Differential) Resp = ActiveMode.DifferentialScaleImage;

        foreach (UpdateInfo Inf in ToUpdate)
        {
            if (Inf.R != null)
            {
                for (int i = 0; i < Inf.R.materials.Length; i++)
                {
                    foreach (ClipShaderSub CS in ClipShaders)
                    {
                        if (Inf.R.materials[i].shader.name == CS.Conventional.name)
                        {
                            Inf.R.materials[i].shader = CS.Clip;
                            Inf.R.materials[i].SetTexture("_Response", Resp);
                            break;
                        }
                    }
                }
            }
            if(Inf.CD != null)
            {
                Inf.CD.UpdateRequired();
            }
        }
    }
    /// <summary>
    /// The reverse of the clipped swap, matched on the clip shader's name.
    /// </summary>
    private void SwitchToConventionalShaders()
    {
        if (ActiveMode == null) return;
        foreach(UpdateInfo Inf in ToUpdate)
        {
            if (Inf.R != null)
            {
                for (int i = 0; i < Inf.R.materials.Length; i++)
                {
                    foreach (ClipShaderSub CS in ClipShaders)
                    {
                        if (Inf.R.materials[i].shader.name == CS.Clip.name)
                        {
                            Inf.R.materials[i].shader = CS.Conventional;
                            break;
                        }
                    }
                }
            }
            if(Inf.CD != null)
            {
                Inf.CD.UpdateRequired();
            }
        }
    }
    /// <summary>
    /// Every material slot of each entry is replaced by the default variable material, or by the
    /// discrete material when the mode uses a colour lookup. The response texture is then set on
    /// the first material only.
    /// </summary>
    private void SwitchToNormalShaders()
	{
		Debug.Log("Switching To Normal Shaders");
		UsingDifShaders = false;
		foreach(UpdateInfo R in ToUpdate)
		{
			DisplayMode[] DS = R.R.gameObject.GetComponents<DisplayMode>();
			Material Mat = DefaultVariableMaterial;
			if(ActiveMode != null)
			{
				if(ActiveMode.ColourLookup != null)
				{
				    Mat = DefaultDiscreteMaterial;
				}
			}
            Material[] Mts = new Material[R.R.materials.Length];
            for (int i = 0; i < R.R.materials.Length; i++)
            {
                Mts[i] = Mat;
            }
            R.R.materials = Mts;
            Texture2D Resp = ActiveMode.ScaleImage;
			R.R.material.SetTexture("_Response",Resp);
			if(R.CD != null)
			{
				R.CD.UpdateRequired();
			}
		}
		LevelOfDetail.Clear();
	}
	/// <summary>
	/// When the mode has no differential material, or it equals the variable material, existing
	/// materials are kept and only the response texture changes.
	/// </summary>
	private void SwitchToDifferentialShaders()
	{
		if(ActiveMode == null) return;
		UsingDifShaders = true;
		foreach(UpdateInfo R in ToUpdate)
		{
			DisplayMode[] DS = R.R.gameObject.GetComponents<DisplayMode>();
			Material Mat = ActiveMode.DifferentialMaterial;
			if(Mat == null) Mat = ActiveMode.VariableMaterial;
			if(Mat != ActiveMode.VariableMaterial)
			{
                Material[] Mts = new Material[R.R.materials.Length];
                for (int i = 0; i < R.R.materials.Length; i++)
                {
                    Mts[i] = Mat;
                }
                R.R.materials = Mts;
            }
			R.R.material.SetTexture("_Response",ActiveMode.DifferentialScaleImage);
			if(R.CD != null)
			{
				R.CD.UpdateRequired();
			}
		}
	}
	/// <summary>
	/// Each frame this method does several things in order. It applies shader changes, handles VR
	/// stepping and scale-bar dragging, and scans values. It then derives the view range, builds
	/// the range text, and handles mode changes and hotkeys. At the flare peak it rebuilds every
	/// entry.
	/// </summary>
	private void Update()
	{
		// WasDifferential records which shader set is applied, so shaders switch once per change
		// of Differential rather than every frame.
		if(WasDifferential)
		{
			if(!Differential)
			{	
				SwitchToNormalShaders();
				WasDifferential = false;
				Differential = false;
			}
		}
		else
		{
			if(Differential)
			{	
				SwitchToDifferentialShaders();
				WasDifferential = true;
			}
		}
		if(WasClipped)
		{
			if(!Clipped)
			{
				SwitchToConventionalShaders();
				WasClipped = false;
			}
		}
		else
		{
			if(Clipped)
			{
				SwitchToClippedShaders();
				WasClipped = true;
			}
		}
		// With a VR device, a vertical mouse axis beyond ±1 steps through the modes. Going past
		// either end returns to "None". For example, with 3 modes, ID 2 plus one gives "None" and
		// resets the ID to -1.
		if(VRDevice.isPresent)
		{
            if (Input.GetAxis("Mouse Y") > 1)
            {
                ModeID++;
                if (ModeID >= DisplayModes.Length)
                {
                    OldModeName = string.Empty;
                    ModeName = "None";
                    SubModeName = string.Empty;
                    OldSubMode = string.Empty;
                    ModeID = -1;
                }
                else
                {
                    ModeName = DisplayModes[ModeID].Name;
                }
            }
           if(Input.GetAxis("Mouse Y") < -1)
            {
                ModeID--;
                if (ModeID <= -1)
                {
                    OldModeName = string.Empty;
                    ModeName = "None";
                    OldModeName = string.Empty;
                    SubModeName = string.Empty;
                    ModeID = -1;
                }
                else
                {
                    ModeName = DisplayModes[ModeID].Name;
                }
            }
        }
		bool SkipLast = false;
		ScaleDetails Scaler = UIScaling.ScaleDetail();
		// Focus lasts from a press inside the bar until either button is released, so a drag keeps
		// working while the button is held.
		if(MouseFocus)
		{
			if(Input.GetMouseButtonUp(0))
			{
				MouseFocus = false;
			}
			if(Input.GetMouseButtonUp(1))
			{
				MouseFocus = false;
			}
		}
		if((ActiveMode != null) && (ActiveMode.Overlay == DisplayModeInfo.OverlayMode.scale))
		{
			// The mouse y is flipped because mouse coordinates start at the bottom of the screen
			// while this rectangle is measured from the top.
			Rect Space = new Rect(10,Screen.height - 25 * Scaler.Scaling,Screen.width - LegendSize,25);
			if(Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
			{
				if(Space.Contains(new Vector2(Input.mousePosition.x,Screen.height - Input.mousePosition.y)))
				{
					MouseFocus = true;
				}
			}
			if(MouseFocus)
			{
				if(Space.Contains(new Vector2(Input.mousePosition.x,Screen.height - Input.mousePosition.y)))
				{
					if(Input.GetMouseButton(1))
					{
						if(!ManualScaleOverride)
						{
							ManualScaleReset = false;
						}
						float Old = ManMaxScale;
						// A right-button drag sets the top of the window from the x position. For
						// example, x = 260 on a width of 500 gives 0.5. A value below the minimum
						// is rejected. During a comparison the top stays at 0.5 or more, so zero
						// stays inside the window.
						ManMaxScale = ((Input.mousePosition.x - 10) / Space.width);
						if(ManMaxScale < ManMinScale) ManMaxScale = Old;
						if(Playback != null)
						{
							if(Playback.Comparing)
							{
								if(ManMaxScale < 0.5f) ManMaxScale = 0.5f;
							}
						}
						// While locked, a drag makes the lock values follow the new window instead
						// of being reapplied over it.
						if(Locked) SkipLast = true;
					}
					if(Input.GetMouseButton(0))
					{
						if(!ManualScaleOverride)
						{
							ManualScaleReset = false;
						}
						float Old = ManMinScale;
						// A left-button drag sets the bottom of the window. During a comparison it
						// is held at 0.5 or below.
						ManMinScale = Scaler.Offset(Input.mousePosition.x - 10) / Scaler.Offset(Space.width);
						if(ManMinScale > ManMaxScale) ManMinScale = Old;
						if(Playback != null)
						{
							if(Playback.Comparing)
							{
								if(ManMinScale > 0.5f) ManMinScale = 0.5f;
							}
						}
						if(Locked) SkipLast = true;
					}
				}
			}
		}
		if(ManualScaleReset)
		{
			ManMaxScale = 1;
			ManMinScale = 0;
			ManualScaleOverride = false;
		}
		if((ViewTrackTimer != null) && (ViewTrackTimer.State == Timer.TimerState.rising))
		{
			ViewTrackTimer.Update();
		}
		bool Rendered = false;
		// These sentinels are replaced by the first measured value. A HighValue still at -99999
		// afterwards means nothing was measured.
		HighValue = -99999f;
		LowValue = 99999f;
		HighPoint = -1;
		LowPoint = -1;
		// Fresh is captured before the span widening below changes the -1 pair.
		bool Fresh = (ViewMaximum == -1 && ViewMinimum == -1);
		float ViewSpan = ViewMaximum - ViewMinimum;
		// Spans under 1 are widened. For example, a span of 0.4 gives These = 0.3: floor(0.3) = 0
		// is taken off the minimum and ceil(0.3) = 1 is added to the maximum, giving a span of
		// 1.4. Equal values of 5 and 5 become 5..6.
		if(ViewSpan < 1)
		{
			float These = (1 - ViewSpan) / 2;
			ViewMinimum -= Mathf.Floor(These);
			ViewMaximum += Mathf.Ceil(These);
			ViewSpan = ViewMaximum - ViewMinimum;
		}
		float BoxModeDistance = 0;
		// Fills HighValue, LowValue and ClosestToCamera, and pushes levels into the materials.
		Rendered = UpdateAssetVis(ViewSpan);
		// Auto box mode turns on when the largest asset's on-screen bounding diagonal stays under
		// 17.5 pixels for more than 0.75 seconds. It only turns off above 18 pixels, and only if
		// it was switched on automatically. The gap stops it toggling at the threshold.
		if(!BoxMode)
		{
			if(ClosestToCamera != null)
			{
                Vector3 Max = Camera.main.WorldToScreenPoint(ClosestToCamera.GetComponent<Renderer>().bounds.max);
                Vector3 Min = Camera.main.WorldToScreenPoint(ClosestToCamera.GetComponent<Renderer>().bounds.min);
                Vector3 Diff = (Max - Min);
                if (Diff.magnitude < 17.5f)
                {
                    if (AutoBoxModeTimer <= 0)
                    {
                        // BoxModeDistance is always 0 here, so AutoBoxModeDistance ends up 0.1.
                        // That positive value marks box mode as automatic.
                        AutoBoxModeDistance = BoxModeDistance + 0.1f;
                        AutoBoxModeTimer = Time.time;
                    }
                    else
                    {
                        if (Time.time - AutoBoxModeTimer > 0.75f)
                        {
                            AutoBoxModeDistance = BoxModeDistance + 0.1f;
                            BoxMode = true;
                        }
                    }
                }
                else
                {
                    AutoBoxModeTimer = -1;
                    AutoBoxModeDistance = -1;
                    BoxMode = false;
                }
            }
        }
		else
		{
            if (ClosestToCamera != null)
            {
                Vector3 Max = Camera.main.WorldToScreenPoint(ClosestToCamera.GetComponent<Renderer>().bounds.max);
                Vector3 Min = Camera.main.WorldToScreenPoint(ClosestToCamera.GetComponent<Renderer>().bounds.min);
                Vector3 Diff = (Max - Min);
                if (Diff.magnitude > 18)
                {
                    AutoBoxModeTimer = -1;
                    if (AutoBoxModeDistance > 0)
                    {
                        BoxMode = false;
                        AutoBoxModeDistance = 0;
                    }
                }
            }
        }
		// After a rebuild, the range jumps straight to the observed values instead of easing in
		// from the old ones.
		if(Fresh && Rendered)
		{
			IntViewMaximum = HighValue;
			IntViewMinimum = LowValue;
		}
		if(HighValue == LowValue && (ActiveMode != null))
		{
			IntViewMaximum = ActiveMode.DefaultRange.y;
			IntViewMinimum = ActiveMode.DefaultRange.x;
		}
		RawLowValue = LowValue;
		DisplayFormat = "{0}";
		// Differential and zero-centred modes make the range symmetric about the larger magnitude.
		// For example, a low of -3 and a high of 5 gives -5..5, and a low of -8 and a high of 5
		// gives -8..8.
		if((Differential) || ((ActiveMode != null) && (ActiveMode.RangeStyle == DisplayModeInfo.RangeType.zerocenter)))
		{
			if(Mathf.Abs(LowValue) < Mathf.Abs(HighValue))
			{
				LowValue = -HighValue;
			}
			else
			{
				HighValue = -LowValue;
			}
		}
		// SmoothDamp eases the automatic range toward the observed values over about half a
		// second, with MxSpeed and MiSpeed carrying velocity between frames.
		if((HighValue != LowValue) && (HighValue != -99999f))
		{

			IntViewMaximum = Mathf.SmoothDamp(IntViewMaximum,HighValue,ref MxSpeed,0.5f);
			IntViewMinimum = Mathf.SmoothDamp(IntViewMinimum,LowValue,ref MiSpeed,0.5f);
		}
		// While locked, the fractions are recomputed every frame from the fixed lock values, so
		// the window stays on the same values while the automatic range moves. For example,
		// IntView 0..200 with a lock of 50..150 gives 0.25 and 0.75.
		if(Locked)
		{
			if(!SkipLast)
			{
				ManMinScale = (LockLow - IntViewMinimum) / (IntViewMaximum - IntViewMinimum);
				ManMaxScale = (LockHigh - IntViewMinimum) / (IntViewMaximum - IntViewMinimum);
			}
		}
		// Cuts the window from the automatic range. For example, 0..200 with fractions 0.25 and
		// 0.75 gives a view of 50..150.
		if((ManMaxScale != 1) || (ManMinScale != 0))
		{
			ViewMaximum = IntViewMinimum + (IntViewMaximum - IntViewMinimum) * ManMaxScale;
			ViewMinimum = IntViewMinimum + (IntViewMaximum - IntViewMinimum) * ManMinScale;
		}
		else
		{
			ViewMaximum = IntViewMaximum;
			ViewMinimum = IntViewMinimum;
		}
		if(ActiveMode != null)
		{
			if(!Differential)
			{
				if((ActiveMode.RangeStyle == DisplayModeInfo.RangeType.zeroup) && (ManMinScale <= 0))
				{
					ViewMinimum = 0;
				}
				if(ActiveMode.RangeStyle == DisplayModeInfo.RangeType.zerodown)
				{
					ViewMaximum = 0;
				}
				
			}
		}
		// After a drag while locked, the lock takes on the dragged window.
		if(Locked && SkipLast)
		{
			LockLow = ViewMinimum;
			LockHigh = ViewMaximum;
		}
		// The format comes from the entry with the highest value. Any failure leaves the "{0}" set
		// above.
		try
		{
			if(HighPoint != -1)
			{
				if(ToUpdate[HighPoint].V != null)
				{
					DisplayFormat = ToUpdate[HighPoint].V.Format;
				}
				else if(ToUpdate[HighPoint].CD != null)
				{
					DisplayFormat = ToUpdate[HighPoint].CD.Format;
				}
			}
		}
		catch
		{
		}
		if(ActiveMode != null)
		{
			// A fixed range falls back to the default only when the manual window has collapsed to
			// zero width. A locked range always uses the default.
			if((ActiveMode.RangeStyle == DisplayModeInfo.RangeType.fixedrange) || (ActiveMode.RangeStyle == DisplayModeInfo.RangeType.lockedrange))
			{
				if(!Differential)
				{
					if(ActiveMode.RangeStyle == DisplayModeInfo.RangeType.fixedrange)
					{
						if(ManMaxScale == ManMinScale)
						{
							ViewMinimum = ActiveMode.DefaultRange.x;
							ViewMaximum = ActiveMode.DefaultRange.y;
						}
					}
					else
					{
						ViewMinimum = ActiveMode.DefaultRange.x;
						ViewMaximum = ActiveMode.DefaultRange.y;
					}
				}
			}
		}
		// A view that straddles zero is made symmetric. If Differential is false, the differential
		// shaders are applied again on every frame this holds.
		if((Differential) || ((ViewMinimum < -0.001f) && (ViewMaximum > 0)))
		{
			if(!Differential)
			{
				SwitchToDifferentialShaders();
			}
			if(Mathf.Abs(ViewMinimum) > ViewMaximum)
			{
				ViewMaximum = -ViewMinimum;
			}
			else
			{
				ViewMinimum = -ViewMaximum;
			}
		}
		if(PercentageMode)
		{
			DisplayFormat = "{0:2}%";
		}
		if(!Rendered)
		{
			RangeDesc = "No Objects Visible";
		}
		else
		{
			if(ActiveMode != null)
			{
				if(ViewMaximum == -1)
				{
					ViewMinimum = ActiveMode.DefaultRange.x;
					ViewMaximum = ActiveMode.DefaultRange.y;
				}
				if(ViewMaximum == ViewMinimum)
				{
					ViewMinimum = ActiveMode.DefaultRange.x;
					ViewMaximum = ActiveMode.DefaultRange.y;
				}
			}
			// A format starting with '|' is a value-to-label list, such as "|0=Off|1=On", matched
			// against the float's ToString. A range of 0..1 then reads "Off - On", and a collapsed
			// range at 1 reads "All On". When nothing matches in the collapsed case, the previous
			// text is kept.
			if(ViewMaximum == ViewMinimum)
			{
				if(ViewMaximum == -1)
				{
					RangeDesc = "No Objects Visible";
				}
				else
				{
					if(DisplayFormat[0] == '|')
					{
						string[] Parts = DisplayFormat.Split('|');
						for(int p = 1; p < Parts.Length; p++)
						{
							string[] Only = Parts[p].Split('=');
							if(Only.Length > 1)
							{
								if(ViewMaximum.ToString() == Only[0])
								{
									RangeDesc = "All "  + Only[1];
									break;
								}
							}
						}
					}
					else RangeDesc = string.Format(DisplayFormat,string.Format("{0:0}",ViewMaximum)); 
				}
			}
			else
			{
				if(DisplayFormat[0] == '|')
				{
					string[] Parts = DisplayFormat.Split('|');
					RangeDesc = string.Empty;
					for(int p = 1; p < Parts.Length; p++)
					{
						string[] Only = Parts[p].Split('=');
						if(Only.Length > 1)
						{
							if(ViewMinimum.ToString() == Only[0])
							{
								RangeDesc = Only[1];
								break;
							}
						}
					}
					RangeDesc += " - ";
					for(int p = 1; p < Parts.Length; p++)
					{
						string[] Only = Parts[p].Split('=');
						if(Only.Length > 1)
						{
							if(ViewMaximum.ToString() == Only[0])
							{
								RangeDesc += Only[1];
								break;
							}
						}
					}
				}
				else
				{
					RangeDesc = string.Format(DisplayFormat,string.Format("{0:0}",ViewMinimum)); 
					RangeDesc += " - ";
					RangeDesc += string.Format(DisplayFormat,string.Format("{0:0}",ViewMaximum)); 
				}
			}	
		}
		// Runs when the mode or sub-mode name differs from the one last handled, including the
		// sentinel set by RefreshVisible. Box mode is torn down first because its voxels belong to
		// the old mode.
		if((OldModeName != ModeName) || (OldSubMode != SubModeName))
		{
			ForcedDifferential = false;
			DisableBoxMode();
			if((ModeName == string.Empty) || (ModeName == "None"))
			{
				LevelOfDetail.Clear();
				ActiveMode = null;
				Legend.gameObject.SetActive(false);
				FlareTiming = new LinearTimer(0.5f);
				FlareTiming.Start();
				Escapable.RemoveEscapable(this);
			}
			else
			{
				// BackupNeeded is only set when entering from no mode. This way the other objects'
				// real materials are recorded once and not overwritten by the flat material on
				// later switches.
				if(ActiveMode == null)
				{
					Escapable.AddEscapable(this,true);
					BackupNeeded = true;
					ForcedDifferential = false;
					ViewMinimum = 0;
				}
				else BackupNeeded = false;
				ActiveMode = null;
				foreach(DisplayModeInfo M in DisplayModes)
				{
					if(M.Name == ModeName)
					{
						ActiveMode = M;
						if(ActiveMode.ColourLookup != null)
						{
							Legend.gameObject.SetActive(true);
							Legend.Table = ActiveMode.ColourLookup;
							Legend.Refresh();
						}
						else
						{
							Legend.gameObject.SetActive(false);
						}
						FlareTiming = new LinearTimer(0.5f);
						FlareTiming.Start();
						break;
					}
				}
				// "Overview" is built on the spot after the lookup, so it replaces any configured
				// mode of that name.
				if(ModeName == "Overview")
				{
					DisplayModeInfo NM = new DisplayModeInfo();
					NM.Name = "Overview";
					NM.RangeStyle = DisplayModeInfo.RangeType.floating;	
					NM.ScaleImage = DefaultScale;	
					NM.DifferentialScaleImage = DefaultDiffScale;	
					NM.Title = "Overview";
					NM.DefaultRange = new Vector2(0,100);
					NM.SubModeOf = "Everything";
					PercentageMode = true;
					ActiveMode = NM;
					FlareTiming = new LinearTimer(0.5f);
					FlareTiming.Start();
				}
				if(ActiveMode == null) Debug.LogError("No Display Mode Found With That Name");
			}
			OldModeName = ModeName;
			OldSubMode = SubModeName;
		}
		// Pressing the active mode's hotkey again turns the mode off. OldModeName is kept equal to
		// ModeName so the change block does not rerun next frame.
		foreach(DisplayModeInfo M in DisplayModes)
		{
			if(Input.GetKeyDown(M.Hotkey))
			{
				if(ActiveMode != M)
				{
					FlareTiming = new LinearTimer(0.5f);
					FlareTiming.Start();
					if(ActiveMode == null)
					{
						BackupNeeded = true;
						Escapable.AddEscapable(this,true);
					}
					else BackupNeeded = false;
					ActiveMode = M;
					ModeName = M.Name;
					OldModeName = ModeName;
					if(ActiveMode.ColourLookup != null)
					{
						Legend.gameObject.SetActive(true);
						Legend.Table = ActiveMode.ColourLookup;
						Legend.Refresh();
					}
					else
					{
						Legend.gameObject.SetActive(false);
					}
				}
				else
				{
					FlareTiming = new LinearTimer(0.5f);
					FlareTiming.Start();
					ActiveMode = null;
					ModeName = "None";
					OldModeName = ModeName;
					Legend.gameObject.SetActive(false);
					Escapable.RemoveEscapable(this);
				}
			}
		}
		// Voxels are only created or removed when BoxMode changes while a mode is active.
		if(ActiveMode != null)
		{
			if(BoxMode && !WasBoxMode)
			{
				EnableBoxMode();
				WasBoxMode = true;
			}
			if(!BoxMode && WasBoxMode)
			{
				DisableBoxMode();
				WasBoxMode = false;
			}
		}
		// The rebuild runs once, when the flare reaches full. Reverse then fades it out, and the
		// timer is dropped when it is back at low.
		if(FlareTiming == null) return;
		FlareTiming.Update();
		if(FlareTiming.State == Timer.TimerState.low)
		{
			FlareTiming = null;
			return;
		}
		if(FlareTiming.State == Timer.TimerState.high)
		{
			if(ActiveMode == null) Active = false;
			else Active = true;
			if(RelLines != null)
			{
				foreach(GameObject G in RelLines)
				{
					Destroy(G);
				}
			}
			// Voxels are removed before the rebuild and recreated at its end if box mode was on.
			bool ResumeBoxMode = false;
			if(BoxMode)
			{
				ResumeBoxMode = true;
				DisableBoxMode();
			}
			// Other objects are restored first. The flat material is then reapplied only when the
			// new mode replaces others.
			ResetOthers();
			if(Active)
			{
				if(OtherMaterial != null)
				{
					if(ActiveMode.ReplaceOthers) SetOthers(OtherMaterial);
				}
			}
			// Area-of-effect components are destroyed before the list is cleared, because the
			// entries are their only reference.
			foreach(UpdateInfo M in ToUpdate)
			{
				if(M.AoE != null)
				{
					Destroy(M.AoE);
					M.AoE = null;
				}
			}
			AOERenderer.enabled = false;
			ToUpdate.Clear();
			if((ModeName != string.Empty) && (ModeName != "None"))
			{
				Regions.Clear();
			}
			if(WasDifferential)
			{
				SwitchToNormalShaders();
				ForcedDifferential = false;
				Differential = false;
			}
			if(ActiveMode != null)
			{
				if(ActiveMode.RangeStyle == DisplayModeInfo.RangeType.lockedrange)
				{
					ViewMinimum = ActiveMode.DefaultRange.x;
					ViewMaximum = ActiveMode.DefaultRange.y;
					if(ActiveMode.DefaultRange.x >= 0) ForcedDifferential = false;
				}
			}
			Material Mat = DefaultVariableMaterial;
			Material MatV2 = null;
			if(ActiveMode != null)
			{
				if(ActiveMode.VariableMaterial != null) Mat = ActiveMode.VariableMaterial;
				if(ActiveMode.VariableMaterialUV2 != null) MatV2 = ActiveMode.VariableMaterialUV2;
			}
			bool IncludeAOE = false;
			PercentageMode = false;
			// Builds the set of variable names to show. "Everything" takes every mode name and
			// shows percentages. A sub-mode viewed as "None" or "All" takes every sibling under
			// the same prefix, which needs a hyphen in the name. Otherwise only the mode's own
			// name is used, and it is checked against the server properties for area of effect.
			if(ActiveMode != null)
			{
				if(ActiveMode.SubModeOf != string.Empty)
				{
					if((ActiveMode.SubModeOf == "Everything") || (SubModeName == "Everything"))
					{
						List<string> V = new List<string>();
						foreach(DisplayModeInfo MI in DisplayModes)
						{
							V.Add(MI.Name);
						}
						ActiveVariableSet = V.ToArray();
						PercentageMode = true;
					}
					else
					{
						if((SubModeName == "None") || (SubModeName == "All"))
						{
							string[] Split = ActiveMode.Name.Split('-');
							Split[0] = Split[0].Trim();
							Split[1] = Split[1].Trim();
							List<string> V = new List<string>();
							foreach(DisplayModeInfo MI in DisplayModes)
							{
								if(MI.SubModeOf == Split[0]) V.Add(MI.Name);
							}
							ActiveVariableSet = V.ToArray();
						}
						else
						{
							ActiveVariableSet = new string[1];
							ActiveVariableSet[0] = ActiveMode.Name;
							ARDIServer Inc = DataCore.GetCore().GetComponent<ARDIServer>();
							foreach(ARDIServer.Prop P in Inc.ARDIProperties)
							{
								if(P.Name == ActiveVariableSet[0])
								{
									if(P.AreaOfEffect)
									{
										IncludeAOE = true;
										break;
									}
								}
							}
						}
					}
				}
				else
				{
					ActiveVariableSet = new string[1];
					ActiveVariableSet[0] = ActiveMode.Name;
					ARDIServer Inc = DataCore.GetCore().GetComponent<ARDIServer>();
					foreach(ARDIServer.Prop P in Inc.ARDIProperties)
					{
						if(P.Name == ActiveVariableSet[0])
						{
							if(P.AreaOfEffect)
							{
								IncludeAOE = true;
								break;
							}
						}
					}
				}
			}
            ActiveVariables = false;
			// Objects destroyed since the list was built throw when accessed and are skipped.
			for(int i = 0; i < List.Length; i++)
			{
                Renderer R;
                try
                {
                    R = List[i].GetComponent<Renderer>();
                }
                catch
                {
                    continue;
                }
				if(R == null) continue;
				Texture Rs = null;
				if(ActiveMode != null)
				{
					Rs = ActiveMode.ScaleImage;
					if((Differential)) Rs = ActiveMode.DifferentialScaleImage;
				}
				// Each shown, visible variable gives every mesh renderer among its parts the
				// variable material. The UV2 variant is used when the mesh has a second UV set.
				// SetTexture here acts on the shared material asset itself.
				SharedVariable[] GSV = List[i].GetComponents<SharedVariable>();
				if((GSV != null) && (ActiveMode != null))
				{
					foreach(SharedVariable S in GSV)
					{
						bool Present = false;
						foreach(string s in ActiveVariableSet)
						{
							if(s == S.Name) 
							{
								Present = true;
								break;
							}
						}
						if(Present)
						{
							if(S.Visible)
							{
								GameObject[] Positions = ShaderHistory.FindParts(R.gameObject);
								foreach(GameObject G in Positions)
								{
                                    MeshRenderer MR = G.GetComponent<MeshRenderer>();
                                    if (MR == null) continue;
									
									Material[] Mts = new Material[MR.materials.Length];
									for(int m = 0; m < MR.materials.Length; m++)
									{
										Mts[m] = Mat;
										if(MatV2 != null)
										{
											MeshFilter scanL = MR.gameObject.GetComponent<MeshFilter>();
											if(scanL.sharedMesh.uv2.Length > 0)
											{
												Mts[m] = MatV2;
											}
										}
										Mts[m].SetTexture("_Response",Rs);
									}
									GetRegion(MR.transform);
									// When the mode leaves others alone, these renderers'
									// originals are recorded so ResetOthers can restore them.
									if(!ActiveMode.ReplaceOthers)
									{
										if(OtherObjects == null) OtherObjects = new List<OtherObject>();
										OtherObjects.Add(new OtherObject(MR.gameObject,MR));
									}
									MR.materials = Mts;
									ToUpdate.Add(new UpdateInfo(MR,S));
									ToUpdate[ToUpdate.Count - 1].HadShadows = MR.receiveShadows;
									ToUpdate[ToUpdate.Count - 1].HadCollider = true;
									// A hidden variable never counts as primary, so it is coloured
									// but not measured for high or low.
									bool Primary = PFM.IsPrimary(S);
                                    if (!S.Visible) Primary = false;
									ToUpdate[ToUpdate.Count - 1].PrimaryMeasurement = Primary;
									MR.receiveShadows = false;
									MR.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
									MR.material.SetTexture("_Response",Rs);
									ActiveVariables = true;
									LevelOfDetail.Force(MR.gameObject);
									if(ActiveMode.Slide != DisplayModeInfo.TextureSlide.none)
									{
										SlideScaling SS = R.gameObject.GetComponent<SlideScaling>();
										if(SS != null)
										{
											ToUpdate[ToUpdate.Count - 1].SlidingScale = SS.Scale;
										}
									}
								}
								// The area-of-effect component is attached to the last entry added
								// for this object.
								if(IncludeAOE)
								{
									ARDIAOEData AODATA = R.gameObject.GetComponent<ARDIAOEData>();
									if(AODATA != null)
									{
										AreaOfEffect AOE = R.gameObject.AddComponent<AreaOfEffect>();
										AOE.Size = AODATA.Radius;
										AOE.PreventClustering = AODATA.DontCluster;
										ToUpdate[ToUpdate.Count - 1].AoE = AOE;
									}
								}
							}
	                        else
	                        {
	                            Debug.Log("Visualisation is currently disabled");
	                            break;
	                        }
						}
					}
				}
				else
				{
					// ToUpdate was cleared above, so only entries added earlier in this loop are
					// compared. Shadows come back on for objects without a matching entry.
					if(GSV != null) // Make Visible Again
					{
						bool OldShadowState = false;
						foreach(UpdateInfo UI in ToUpdate)
						{
							foreach(SharedVariable S in GSV)
							{
								if(S == UI.V)
								{
									OldShadowState = true;
									if(UI.HadShadows)
									{
										R.receiveShadows = true;
										R.castShadows = true;
									}
									break;
								}
							}
						}
						if(!OldShadowState)
						{
							if(R != null)
							{
								R.receiveShadows = true;
								R.castShadows = true;
							}
						}
					}
				}
				// DisplayMode components give objects alternative looks. With no mode, each object
				// returns to its first DisplayMode and disabled regions are reactivated. With a
				// mode, the enabled component named like the mode is used, falling back to a "*"
				// wildcard. Objects with neither are skipped.
				DisplayMode[] DM = List[i].GetComponents<DisplayMode>();
				DisplayMode Closest = null;
				if(DM == null) continue;
				if(DM.Length == 0) continue;
				bool Any = false;
				if((ModeName == string.Empty) || (ModeName == "None"))
				{
					if(OldIndicatorState)
					{
						IndicatorVis.On();
					}
					Any = true;
					foreach(RegionInfo RI in Regions)
					{
						if(!RI.Region.enabled)
						{
							Activate(RI.Region.gameObject,true);
						}
					}
					Regions.Clear();
					OldIndicatorState = false;
				}
				else
				{
					// Indicators are hidden while a mode is on, and their earlier visibility is
					// remembered so they can be shown again on exit.
					if(IndicatorVis.IsVisible())
					{
						OldIndicatorState = IndicatorVis.IsVisible();
						IndicatorVis.Off();
					}
					foreach(DisplayMode D in DM)
					{
						if(D.Name == "*")
						{
							Closest = D;
						}
						if(D.Name == ModeName)
						{
							if(D.enabled)
							{
								Closest = D;
								GetRegion(R.transform);
								break;
							}
						}
					}
					if(Closest == null) continue;
				}
				// This is only reached in the no-mode path, where the first component supplies the
				// normal look.
				if(Closest == null)
				{
					Any = true;
					LevelOfDetail.Clear();
					Closest = DM[0];
				}
				if(Any)
				{
					if(BoxMode) DisableBoxMode();
					if(R != null)
					{
						R.receiveShadows = true;
						if(Closest.Visible == DisplayMode.Visibility.alternateonly)
						{
							R.enabled = false;
						}
						if(Closest.Visible == DisplayMode.Visibility.normalonly)
						{
							R.enabled = true;
						}
						if(Closest.Mat != null)
						{
							R.materials = Closest.Normal;
						}
						if(Closest.Visible == DisplayMode.Visibility.normalonly)
						{
							if(Closest.Visible == DisplayMode.Visibility.alternateonly)
							{
								R.enabled = true;
							}
							foreach(MonoBehaviour B in Closest.ActiveBehaviours)
							{
								B.enabled = true;
							}	
						}
						else
						{
							if(Closest.Visible == DisplayMode.Visibility.alternateonly)
							{
								R.enabled = false;
							}
							if(Closest.ActiveBehaviours != null)
							{
								foreach(MonoBehaviour B in Closest.ActiveBehaviours)
								{
									B.enabled = false;
								}
							}
						}
					}
					if(ActiveMode == null)
					{
						if(Camera.main != null)
						{
							GlowEffect EC = Camera.main.GetComponent<GlowEffect>();
							if(EC != null)
							{
								EC.enabled = false;
							}
						}
					}
				}
				else
				{
					if(R != null)
					{
						Texture Resp = ActiveMode.ScaleImage;
						if(Differential) Resp = ActiveMode.DifferentialScaleImage;
						if(Closest.Mat != null)
						{
	                        Material[] Mts = new Material[R.materials.Length];
	                        for (int i2 = 0; i2 < R.materials.Length; i2++)
	                        {
	                            Mts[i2] = Closest.Mat;
	                            Mts[i2].SetTexture("_Response", Resp);
	                        }
	                        Closest.Mat.SetFloat("_Flare",1.0f);
	                        R.materials = Mts;
							R.material.SetTexture("_Response",Resp);
							if(Closest.IncludeChildren)
							{
								MeshRenderer[] Children = R.gameObject.GetComponentsInChildren<MeshRenderer>();
								foreach(MeshRenderer MR in Children)
								{
									MR.materials = Mts;
								}
							}
						}
						R.receiveShadows = Closest.ShowShadows;
						if(Closest.Visible == DisplayMode.Visibility.normalonly)
						{
							R.enabled = false;
							foreach(MonoBehaviour B in Closest.ActiveBehaviours)
							{
								B.enabled = false;
							}
						}
						else
						{
							R.enabled = true;
							if(Closest.ActiveBehaviours != null)
							{
								foreach(MonoBehaviour B in Closest.ActiveBehaviours)
								{
									B.enabled = true;
								}
							}
						}
						// Each enabled HeatMapColours on the object adds its own entry for the
						// same renderer.
						HeatMapColours[] HC = List[i].GetComponents<HeatMapColours>();
						for(int hc = 0; hc < HC.Length; hc++)
						{
							if(HC[hc].enabled)
							{
								UpdateInfo UF = new UpdateInfo(R,HC[hc]);
								ToUpdate.Add(UF);
							}
						}
					}
					if(ActiveMode.Style != DisplayModeInfo.ViewStyle.plain)
					{
						GlowEffect EC = Camera.main.GetComponent<GlowEffect>();
						if(EC != null)
						{
							EC.enabled = true;
						}
					}
				}
			}
			if(IncludeAOE)
			{
				AOERenderer.enabled = true;
			}
			// Setting the view range to -1 and -1 marks the next Update as fresh.
			if(ActiveMode != null)
			{
				ViewMinimum = -1;
				ViewMaximum = -1;
				LowPoint = -1;
				HighPoint = -1;
				DisplayLogo = true;
				if(Differential)
				{
					SwitchToDifferentialShaders();
				}
				if(ResumeBoxMode)
				{
					EnableBoxMode();
				}
			}
			else
			{
				DisplayLogo = false;
			}
			PFM.Reset();
			if(ActiveMode != null)
			{
				if(ActiveVariableSet == null)
				{
					ActiveVariableSet = new string[1];	
					ActiveVariableSet[0] = ActiveMode.Name;
				}
				// Collects each relationship whose flow variables include any shown name. The
				// break adds each relationship once.
				List<int> Show = new List<int>();
				List<string> RelNames = new List<string>();
				RelationshipDetails RD = DataCore.GetCore().GetComponent<RelationshipDetails>();
				for(int r = 0; r < RD.Relationships.Length; r++)
				{
					if(RD.Relationships[r].FlowVariables != null)
					{
						foreach(string S in RD.Relationships[r].FlowVariables)
						{
							bool H = false;
							foreach(string s in ActiveVariableSet)
							{
								if(s == S)
								{
									H = true;
									break;
								}
							}
							if(H)
							{
								Show.Add(r);
								RelNames.Add(RD.Relationships[r].Name);
								break;
							}
						}
					}
				}
				if(Show.Count > 0) RelLines = new List<GameObject>();
				string[] Names;
				// Overview's group is every mode, as the variable set above holds.
				if(ActiveMode.SubModeOf == "Everything")
				{
					Names = ActiveVariableSet;
				}
				else if(ActiveMode.SubModeOf != string.Empty)
				{
					if((SubModeName == "None") || (SubModeName == "All"))
					{
						string[] Split = ActiveMode.Name.Split('-');
						Split[0] = Split[0].Trim();
						Split[1] = Split[1].Trim();
						List<string> V = new List<string>();
						foreach(DisplayModeInfo DMI in DisplayModes)
						{
							if(DMI.SubModeOf == Split[0]) V.Add(DMI.Name);
						}
						Names = V.ToArray();
					}
					else
					{
						Names = new string[1];
						Names[0] = ActiveMode.Name;
					}
				}
				else
				{
					Names = new string[1];
					Names[0] = ActiveMode.Name;
				}
				int[] ShowArray = Show.ToArray();
				RelationshipVis RelV = DataCore.GetCore().GetComponent<RelationshipVis>();
				foreach(UpdateInfo UI in ToUpdate)
				{
					GameObject[] Displayed = RelV.VisionModeRelationships(UI.R.gameObject,ShowArray,Names,DefaultVariableFlowMaterial);
					foreach(GameObject Each in Displayed)
					{
						if(Each != null)
						{
							RelLines.Add(Each);
						}
					}
				}
				// Relationship lines are coloured but not primary, so they never move the high or
				// low. Lines without a renderer throw and are skipped.
				if(RelLines != null)
				{
					foreach(GameObject RL in RelLines)
					{
						try
						{
							UpdateInfo UF = new UpdateInfo(RL.GetComponent<Renderer>(),RL.GetComponent<SharedVariable>());
							UF.HadCollider = false;
							UF.HadShadows = false;
							UF.PrimaryMeasurement = false;
							ToUpdate.Add(UF);
							Texture Resp;
							if(!Differential) Resp = ActiveMode.ScaleImage;
							else Resp = ActiveMode.DifferentialScaleImage;
							RL.GetComponent<Renderer>().material.SetTexture("_Response",Resp);
						}
						catch{}
					}
				}
			}
			InTransition = false;
			FlareTiming.Reverse();
		}
	}

    /// <summary>
    /// Returns whether any visible value was measured this frame. Complex-data entries give their
    /// own minimum and maximum, and get the view range pushed when it changes. For those entries V
    /// is null, so the parse below throws and they skip the material loop.
    /// </summary>
    private bool UpdateAssetVis(float ViewSpan)
	{
		bool Rendered = false;
		ClosestToCamera = null;
		float Closest = 999999f;
        float Furthest = -9999;
        Camera Main = Camera.main;
        List<UpdateInfo> Removes = new List<UpdateInfo>();
		if(ToUpdate.Count > 0)
		{
			int a2 = -1;
			foreach(UpdateInfo I in ToUpdate)
			{
				a2++;
				if(I.CD != null)
				{
                    if (I.R.isVisible)
                    {
                        if (I.CD.Minimum < LowValue)
                        {
                            LowPos = I.CD.transform.position;
                            LowPoint = a2;
                            LowValue = I.CD.Minimum;
                        }
                        if (I.CD.Maximum > HighValue)
                        {
                            HighPos = I.CD.transform.position;
                            HighPoint = a2;
                            HighValue = I.CD.Maximum;

                        }
                        DisplayFormat = I.CD.Format;
                        Rendered = true;
                        if ((I.CD.ViewMinimum != ViewMinimum) || (I.CD.ViewMaximum != ViewMaximum))
                        {
                            I.CD.UpdateRequired();
                            I.CD.ViewMinimum = ViewMinimum;
                            I.CD.ViewMaximum = ViewMaximum;
                        }
                    }
				}
				float Val;
				try
				{
					Val = float.Parse(I.V.Value);
				}
				catch
				{
					continue;
				}
				if(PercentageMode)
				{
					// Rescales to a percentage of the variable's own limits. For example, 30 with
					// limits 20..70 gives 20.
					Val = ((Val - I.V.Minimum) / (I.V.Maximum - I.V.Minimum)) * 100;
				}
				try
				{
                    if(I.R.isVisible)
                    {
                        // ClosestToCamera ends as the entry with the largest on-screen bounding
                        // diagonal. Voxel entries are measured by the renderer they stand for.
                        if (I.VoxelFor == null)
                        {
                            Vector3 Max = Main.WorldToScreenPoint(I.R.bounds.min);
                            Vector3 Min = Main.WorldToScreenPoint(I.R.bounds.max);
                            Vector3 USize = new Vector3(Min.x - Max.x, Min.y - Max.y, Min.z - Max.z);
                            float Scaled = USize.magnitude;
                            if (Scaled > Furthest)
                            {
                                Furthest = Scaled;
                                ClosestToCamera = I.R.gameObject;
                            }
                        }
                        else
                        {
                            Vector3 Max = Main.WorldToScreenPoint(I.VoxelFor.R.bounds.min);
                            Vector3 Min = Main.WorldToScreenPoint(I.VoxelFor.R.bounds.max);
                            Vector3 USize = new Vector3(Min.x - Max.x, Min.y - Max.y, Min.z - Max.z);
                            float Scaled = USize.magnitude;
                            if (Scaled > Furthest)
                            {
                                Furthest = Scaled;
                                ClosestToCamera = I.VoxelFor.R.gameObject;
                            }
                        }
                        if (I.PrimaryMeasurement)
                        {
                            // Only points in front of the camera, with z of 0 or more, count
                            // toward the high and low.
                            Vector3 Closeness = Main.WorldToScreenPoint(I.R.transform.position);
                            if (Closeness.z >= 0)
                            {
                                if (Val > HighValue)
                                {
                                    HighValue = Val;
                                    HighPoint = a2;
                                    HighPos = Closeness;
                                    HighValueItem = I.R.gameObject;
                                }
                                if (Val < LowValue)
                                {
                                    LowValue = Val;
                                    LowPoint = a2;
                                    LowPos = Closeness;
                                    LowValueItem = I.R.gameObject;
                                }

                                Rendered = true;
                            }
                        }
                        float Extra = 0;
                        // In differential mode, zero maps to 0.5. For example, -50 with a maximum
                        // of 100 gives 0.25.
                        float Position = (Val - ViewMinimum) / ViewSpan;
                        if (Differential)
                        {
                            Position = (Val / ViewMaximum) / 2 + 0.5f;
                        }
                        if ((ActiveMode != null) && Clipped)
                        {
                            if (Position < 0)
                            {
                                Extra = Mathf.Abs(Position * 5);
                                Extra = Mathf.Clamp(Extra, 0, 1);
                            }
                            if (Position > 1)
                            {
                                Extra = (Position - 1) * 5;
                                Extra = Mathf.Clamp(Extra, 0, 1);
                            }
                            if (Extra > 0.9f) Extra = 0.9f;
                        }
                        bool DoThis = true;
                        // In sub-modes, consecutive entries on the same renderer compete. The
                        // entry just written keeps the material when its _Level magnitude is
                        // larger.
                        if (ActiveMode != null && ActiveMode.SubModeOf != string.Empty)
                        {
                            if (a2 > 0 && ToUpdate[a2 - 1].R == I.R)
                            {
                                if (Mathf.Abs(I.R.material.GetFloat("_Level")) > Mathf.Abs(Position))
                                {
                                    DoThis = false;
                                }
                            }
                        }
                        if (DoThis)
                        {
                            for (int i = 0; i < I.R.materials.Length; i++)
                            {
                                // Colour-lookup modes tint by the value truncated to an integer.
                                // Other modes set _Level, and _Saturation where the shader has it.
                                if ((ActiveMode != null) && (ActiveMode.ColourLookup != null))
                                {
                                    try
                                    {
                                        I.R.materials[i].SetColor("_Tint", ActiveMode.ColourLookup.Get((int)Val));
                                    }
                                    catch(System.Exception E)
                                    {
                                        Debug.Log(E.Message);
                                    }
                                }
                                else
                                {
                                    I.R.materials[i].SetFloat("_Level", Position);
                                    if (I.R.materials[i].HasProperty("_Saturation"))
                                    {
                                        I.R.materials[i].SetFloat("_Saturation", Extra);
                                    }
                                }
                            }
                        }
                        if (ActiveMode != null)
                        {
                            // The scroll speed is divided by the size of the bounds, so larger
                            // objects scroll slower. The offsets wrap with % 1. Voxels have a
                            // SlidingScale of 0, so they do not move.
                            if (ActiveMode.Slide != DisplayModeInfo.TextureSlide.none)
                            {
                                float Speed = ActiveMode.SlideScale * I.SlidingScale;
                                Speed /= I.R.bounds.extents.magnitude;
                                Vector2 Offset = I.R.material.GetTextureOffset("_MainTex");
                                if (ActiveMode.Slide == DisplayModeInfo.TextureSlide.yaxis)
                                {
                                    float Move = Val * Speed * Time.deltaTime;
                                    Vector2 TargetOffset = new Vector2(Offset.x, (Offset.y - Move) % 1);
                                    I.R.material.SetTextureOffset("_MainTex", TargetOffset);
                                }
                                if (ActiveMode.Slide == DisplayModeInfo.TextureSlide.xaxis)
                                {
                                    I.R.material.SetTextureOffset("_MainTex", new Vector2((Offset.x + (Val * Speed * Time.deltaTime)) % 1, Offset.y));
                                }
                            }
                        }
                    }
				}
				catch(System.Exception E)
				{
                    Debug.Log(E.Message);
                    Removes.Add(I);
				}
			}
		}
        foreach (UpdateInfo I in Removes)
        {
            ToUpdate.Remove(I);
        }
		return Rendered;
	}
	/// <summary>
	/// Returns the nearest Searchable Identity on G or its ancestors, or null when there is none.
	/// </summary>
	private Identity GetSearchableIdent(GameObject G)
	{
		Identity I = G.GetComponent<Identity>();
		if(I != null)
		{
			if(I.Searchable) return I;
		}
		if(G.transform.parent == null) return null;
		return GetSearchableIdent(G.transform.parent.gameObject);
	}
	/// <summary>
	/// The count is taken first because Voxify appends voxel entries that must not be voxified
	/// again. AlreadyVoxed skips variables already grouped into a voxel. A missing identity throws
	/// inside the try and is only logged.
	/// </summary>
	private void EnableBoxMode()
	{
		AlreadyVoxed = new List<SharedVariable>();
		int CT = ToUpdate.Count;
		for(int i = 0; i < CT; i++)
		{
			if(AlreadyVoxed.Contains(ToUpdate[i].V)) continue;
			Identity I = GetSearchableIdent(ToUpdate[i].R.gameObject);
			try
			{
				Voxify(I.gameObject,ToUpdate[i]);
			}
			catch
			{
				if(I != null)
				{
					Debug.LogWarning("Could Not Voxify " + I.gameObject.name);
				}
				else
				{
					Debug.LogWarning("No Searchable Identity for " + ToUpdate[i].R.gameObject);
				}
			}
		}
	}
	/// <summary>
	/// Hides the renderers on G and its children, except those on layer 14, and replaces them with
	/// cubes. There is one cube for a single variable, or slices for several variables found on the
	/// hidden renderers, cut along one axis.
	/// </summary>
	private void Voxify(GameObject G,UpdateInfo TI)
	{
		if(((1 << G.layer) & OnlyVoxelAssetsOn.value) == 0) return;
		if(G.layer == 14) return;
		VoxDetails V = new VoxDetails();
		Vector3 Low = new Vector3(99999f,99999f,99999f);
		Vector3 High = new Vector3(-99999f,-99999f,-99999f);
		Renderer[] USE = G.GetComponentsInChildren<Renderer>();
		foreach(Renderer R in USE)
		{
			if(R.gameObject.layer == 14) continue;
			V.ActiveRenderers.Add(R);
			R.enabled = false;
		}
		V.CalculateLocal(G);
		Bounds B = V.Bnds;
		Vector3 Scale = High - Low;
		Vector3 S = G.transform.lossyScale;
		Scale.x /= S.x;
		Scale.y /= S.y;
		Scale.z /= S.z;
		// Overview keeps the every-mode variable set that the rebuild gave it.
		if(ActiveMode != null && ActiveMode.SubModeOf != "Everything")
		{
			if(ActiveMode.SubModeOf != string.Empty)
			{
				if((SubModeName == "None") || (SubModeName == "All"))
				{
					string[] Split = ActiveMode.Name.Split('-');
					Split[0] = Split[0].Trim();
					Split[1] = Split[1].Trim();
					List<string> V1 = new List<string>();
					foreach(DisplayModeInfo DMI in DisplayModes)
					{
						if(DMI.SubModeOf == Split[0]) V1.Add(DMI.Name);
					}
					ActiveVariableSet = V1.ToArray();
				}
				else
				{
					ActiveVariableSet = new string[1];
					ActiveVariableSet[0] = ActiveMode.Name;
				}
			}
			else
			{
				ActiveVariableSet = new string[1];
				ActiveVariableSet[0] = ActiveMode.Name;
			}
		}
		// Starts from the entry's own variable and adds the other shown variables on the hidden
		// renderers, skipping DependentVariable types.
		List<VoxMatch> OnThese = new List<VoxMatch>();
		if(!AlreadyVoxed.Contains(TI.V))
		{
			OnThese.Add(new VoxMatch(TI.V));
		}
		foreach(Renderer R in USE)
		{
			SharedVariable[] V1 = R.gameObject.GetComponents<SharedVariable>();
			foreach(SharedVariable SV in V1)
			{
				if(SV == TI.V) continue;
				bool Has = false;
				foreach(string s in ActiveVariableSet)
				{
					if(s == SV.Name)
					{
						Has = true;
						break;
					}
				}
				if(Has)
				{
					if(SV.GetType().Name == "DependentVariable") continue;
					OnThese.Add(new VoxMatch(SV));
				}
			}
		}
		// Bounds are in G's local space and a primitive cube is 1 unit, so the bounds size is used
		// directly as the local scale. This single cube keeps its collider.
		if(OnThese.Count == 1)
		{
			GameObject Voxel = GameObject.CreatePrimitive(PrimitiveType.Cube);
			Voxel.transform.parent = G.transform;
			Voxel.transform.localScale = B.size;
			Voxel.transform.localRotation = Quaternion.identity;
			Voxel.transform.localPosition = B.center;
			Voxel.GetComponent<Renderer>().material = TI.R.material;
			Voxel.name = "Voxel";
			DisplayModeBase.UpdateInfo NewT = new DisplayModeBase.UpdateInfo(Voxel.GetComponent<Renderer>(),OnThese[0].Var);
			NewT.SlidingScale = 0;
			NewT.VoxelFor = TI;
			ToUpdate.Add(NewT);
			V.Voxel = Voxel;
			V.UI = NewT;
			Voxels.Add(V);
		}
		else
		{
			// The average is divided by the full count, including variables whose objects have no
			// renderer. The per-axis sum of distances from the average chooses the axis with the
			// widest spread.
			Vector3 CenterCenter = B.center;
			Scale = B.extents * 2;
			Vector3 Diff = Vector3.zero;
			Vector3 Average = new Vector3(0,0,0);
			for(int i = 0; i < OnThese.Count; i++)
			{
				Renderer R = OnThese[i].Var.gameObject.GetComponent<Renderer>();
				if(R == null) continue;
				Average += G.transform.InverseTransformPoint(R.gameObject.transform.position);
			}
			Average /= OnThese.Count;
			for(int i = 0; i < OnThese.Count; i++)
			{
				Renderer R = OnThese[i].Var.gameObject.GetComponent<Renderer>();
				if(R == null) continue;
				Vector3 This = G.transform.InverseTransformPoint(R.gameObject.transform.position) - Average;
				Diff += new Vector3(Mathf.Abs(This.x),Mathf.Abs(This.y),Mathf.Abs(This.z));
			}
			Diff = new Vector3(Mathf.Abs(Diff.x),Mathf.Abs(Diff.y),Mathf.Abs(Diff.z));
			int Axis = 0;
			if((Diff.y > Diff.x) && (Diff.y > Diff.z)) Axis = 1;
			if((Diff.z > Diff.x) && (Diff.z > Diff.y)) Axis = 2;
			Vector3 Move = Vector3.zero;
			Vector3 NewScale = Vector3.one;
			// When the variables spread along two or more axes, the split follows the longest side
			// of the bounds instead.
			if((Diff.x != 0) && (Diff.y != 0) || ((Diff.z != 0) && (Diff.y != 0)) || ((Diff.x != 0) && Diff.z != 0))
			{
				if((Diff.x > Diff.y * 0.75f) || (Diff.y > Diff.z * 0.75f) || (Diff.z > Diff.x * 0.75f))
				{
					Axis = 0;
					if(V.Bnds.extents.y > V.Bnds.extents.x)
					{
						if(V.Bnds.extents.y > V.Bnds.extents.z)	Axis = 1;	
					}
					if(V.Bnds.extents.z > V.Bnds.extents.x)
					{
						if(V.Bnds.extents.z > V.Bnds.extents.y)	Axis = 2;	
					}
					
				}
			}
			float Dist = 1;
			if(Axis == 0)
			{
				// Each split divides the length by the count. For example, a length of 6 with 3
				// variables gives slices 2 wide centred at min+1, min+3 and min+5.
				Dist = (B.max.x - B.min.x) / OnThese.Count;
				CenterCenter.x = B.min.x;
				Move.x = Dist;
				NewScale = new Vector3(Dist,Scale.y,Scale.z);
				for(int i = 0; i < OnThese.Count; i++)
				{
					Vector3 Closeness = G.transform.InverseTransformPoint(OnThese[i].Var.gameObject.transform.position);
					OnThese[i].Distance = Closeness.x;
				}
			}
			if(Axis == 1)
			{
				Dist = (B.max.y - B.min.y) / OnThese.Count;
				CenterCenter.y = B.min.y;
				Move.y = Dist;
				NewScale = new Vector3(Scale.x,Dist,Scale.z);
				for(int i = 0; i < OnThese.Count; i++)
				{
					Vector3 Closeness = G.transform.InverseTransformPoint(OnThese[i].Var.gameObject.transform.position);
					OnThese[i].Distance = Closeness.y;
				}
			}
			if(Axis == 2)
			{
				Dist = (B.max.z - B.min.z) / OnThese.Count;
				CenterCenter.z = B.min.z;
				Move.z = Dist;
				NewScale = new Vector3(Scale.x,Scale.y,Dist);
				for(int i = 0; i < OnThese.Count; i++)
				{
					Vector3 Closeness = G.transform.InverseTransformPoint(OnThese[i].Var.gameObject.transform.position);
					OnThese[i].Distance = Closeness.z;
				}
			}
			// After sorting, the variable with the lowest coordinate on the axis gets the first
			// slice, starting at the bounds minimum.
			OnThese.Sort();
			Vector3 Half = new Vector3(Move.x / 2,Move.y / 2,Move.z / 2);
			for(int i = 0; i < OnThese.Count; i++)
			{
				GameObject Voxel = GameObject.CreatePrimitive(PrimitiveType.Cube);
				Voxel.GetComponent<BoxCollider>().enabled = false;
				CenterCenter += Half;
				Voxel.transform.parent = G.transform;
				Voxel.transform.localScale = NewScale;
				Voxel.transform.localRotation = Quaternion.identity;
				Voxel.transform.localPosition = CenterCenter;
				CenterCenter += Half;
				Voxel.GetComponent<Renderer>().material = TI.R.material;
				Voxel.name = "Voxel" + i.ToString();
				DisplayModeBase.UpdateInfo NewT = new DisplayModeBase.UpdateInfo(Voxel.GetComponent<Renderer>(),OnThese[i].Var);
				NewT.SlidingScale = 0;
				NewT.VoxelFor = TI;
				// Links a slice to its own variable's renderer entry when one exists, so the
				// screen-size check measures that renderer.
				Renderer UseR = OnThese[i].Var.gameObject.GetComponent<Renderer>();
				foreach(DisplayModeBase.UpdateInfo NT in ToUpdate)
				{
					if(NT.R == UseR)
					{
						NewT.VoxelFor = NT;
						break;
					}
				}
				ToUpdate.Add(NewT);
				V.Voxel = Voxel;
				V.UI = NewT;
				Voxels.Add(V);
				// Later slices get a VoxDetails with no renderer list, so removing them leaves the
				// hidden renderers to the first slice.
				V = new VoxDetails();
				V.ActiveRenderers = null;
			}
		}
		// Every grouped variable is marked, so EnableBoxMode does not voxify it again from another
		// entry.
		foreach(VoxMatch VM in OnThese)
		{
			AlreadyVoxed.Add(VM.Var);
		}
	}
	private void DisableBoxMode()
	{
		foreach(VoxDetails V in Voxels)
		{
			V.Remove(this);
		}
		Voxels.Clear();
	}
	/// <summary>
	/// Only logs a warning. Nothing is compared.
	/// </summary>
	public void CompareAgainst(string VsProperty)
	{
		Debug.LogWarning("Comparing Between Properties Not Currently Supported");
	}
	/// <summary>
	/// Any OldModeName different from ModeName makes the next Update rerun the mode lookup and
	/// start a flare, which rebuilds every entry.
	/// </summary>
	public void RefreshVisible()
	{
		OldModeName = "ArgleFargle";
	}
	/// <summary>
	/// Gives every renderer in the scene, except those on the OtherMask layer, material M in each
	/// slot. When a backup is needed, the previously recorded objects are restored first, each
	/// renderer's current materials are recorded, and the camera skybox is turned off. Without a
	/// backup, the recorded originals are kept, so they are not replaced by grey materials.
	/// </summary>
	public void SetOthers(Material M)
	{
		if((OtherObjects == null) || (OtherObjects.Count == 0)) BackupNeeded = true;
		if(BackupNeeded)
		{
			if(OtherObjects == null)
			{
				OtherObjects = new List<OtherObject>();
			}
			else
			{
				ResetOthers();
				OtherObjects.Clear();
			}
			DisabledSkybox = false;
			Skybox SB = Camera.main.GetComponent<Skybox>();
			if(SB != null)
			{
				DisabledSkybox = true;
				SB.enabled = false;
			}
		}
		Camera C = Camera.main;
		GameObject[] List = (GameObject[])FindObjectsOfType(typeof(GameObject));
		foreach(GameObject G in List)
		{
			if(G == C)	continue;
			if(G.layer == OtherMask) continue;
		 	Renderer R = G.GetComponent<Renderer>();
			if(R != null)
			{
				if(BackupNeeded)
				{
					OtherObjects.Add(new OtherObject(G,R));
				}
                Material[] Mts = new Material[R.materials.Length];
                for (int m = 0; m < R.materials.Length; m++)
                {
                    Mts[m] = M;
                }
                R.materials = Mts;

            }
		}
		LevelOfDetail.HideOthers();
	}
	/// <summary>
	/// Sets _TintColor to mid-grey with the given alpha on every material of the recorded objects.
	/// </summary>
	public void BumpAlpha(float Alpha)
	{
		Color NC = new Color(0.5f,0.5f,0.5f,Alpha);
		foreach(OtherObject O in OtherObjects)
		{
			for(int i = 0; i < O.GO.GetComponent<Renderer>().materials.Length; i++)
			{
				O.GO.GetComponent<Renderer>().materials[i].SetColor("_TintColor",NC);
			}
		}
	}
	/// <summary>
	/// Puts back each recorded materials array and turns the skybox on again if it was turned off.
	/// Destroyed objects throw and are skipped.
	/// </summary>
	public void ResetOthers()
	{
		LevelOfDetail.Clear();
		if(DisabledSkybox)
		{
			Skybox SB = Camera.main.GetComponent<Skybox>();
			if(SB != null)
			{
				SB.enabled = true;
			}
			DisabledSkybox = false;
		}
		if(OtherObjects == null) return;
		foreach(OtherObject O in OtherObjects)
		{
			try
			{
				Renderer R = O.GO.GetComponent<Renderer>();
				R.materials = O.Original;
			}
			catch
			{
			}
		}
		OtherObjects.Clear();
	}
	/// <summary>
	/// Children are set before their parent, recursively down the whole hierarchy.
	/// </summary>
	public void Activate(GameObject GO,bool Act)
	{
		for(int i = 0; i < GO.transform.GetChildCount(); i++)
		{
			Activate(GO.transform.GetChild(i).gameObject,Act);
		}
		GO.active = Act;
	}
	/// <summary>
	/// The next Update turns these values into scale fractions against the automatic range.
	/// </summary>
	public void LockRange(float Min,float Max)
	{
		Locked = true;
		LockLow = Min;
		LockHigh = Max;
	}
	public void LockCurrentRange()
	{
		Locked = true;
		LockLow = ViewMinimum;
		LockHigh = ViewMaximum;
	}
	public void AutoRange()
	{
		Locked = false;
	}
	/// <summary>
	/// Passes a full-width strip, 30 scaled pixels high, to ControlSystem.BlockoutRect every frame.
	/// </summary>
	private void LateUpdate()
	{
        ScaleDetails Scaler = UIScaling.ScaleDetail();
        Rect Space = new Rect(0,0,Screen.width,30 * Scaler.Scaling);
		ControlSystem.BlockoutRect(Space);
	}
	/// <summary>
	/// Clearing ModeName makes the next Update's change check take the no-mode path, which tears
	/// the visualisation down.
	/// </summary>
	public void Escaped()
	{
        Escapable.RemoveEscapable(this);
        if((ModeName != null) && (ModeName != string.Empty))
		{
			ModeName = string.Empty;
		}
	}
}
