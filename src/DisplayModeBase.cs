/*
 * Drives data-visualisation modes over objects tagged TagName. Picking a mode by name or hotkey
 * starts a half-second flare. At its peak, BeginTransition calls EndTransition, sometimes through
 * the FetchAdditionalData coroutine. EndTransition rebuilds ToUpdate by giving variable materials
 * to renderers whose SharedVariable names are in the active variable set. Every frame, Update
 * calls UpdateAssetVis to push values into shader levels and gather the visible extremes, eases
 * those into the view range, and applies manual, locked, zero-anchored or differential rules.
 * OnGUI draws the title and the scale bar, whose buttons set flags that Update applies next frame.
 * Box mode swaps distant objects for voxel cubes.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System;
using System.Collections.Generic;
using System.Collections;

/// <summary>
/// Implements EscapableAction so that, while a mode is active, pressing Escape reaches Escaped and
/// clears the mode name.
/// </summary>
public class DisplayModeBase : MonoBehaviour, EscapableAction
{
	public enum DisplayModeStyle
	{
		normal,
		bargraph
	}

	public DisplayModeStyle ActiveStyle;

	/// <summary>
	/// Regions found by GetRegion while walking up from coloured renderers. EndTransition clears
	/// them when a mode is named, and re-enables and forgets them when switching to no mode.
	/// </summary>
	public List<RegionInfo> Regions = new List<RegionInfo>();

	private DisplayModeStyle PreviousStyle;

	/// <summary>
	/// When set, dragging on the scale bar leaves ManualScaleReset alone, so the manual fractions
	/// are reset again on the next frame.
	/// </summary>
	public bool ManualScaleOverride;

	/// <summary>
	/// Start of the displayed range as a fraction of the automatic range; 0 with ManMaxScale 1
	/// means the full automatic range.
	/// </summary>
	public float ManMinScale;

	/// <summary>
	/// While true, Update forces ManMinScale to 0 and ManMaxScale to 1 every frame. A drag on the
	/// scale bar clears it unless ManualScaleOverride is set.
	/// </summary>
	public bool ManualScaleReset = true;

	public float ManMaxScale = 1f;

	/// <summary>
	/// Requested voxel display. Update compares it with WasBoxMode to call EnableBoxMode or
	/// DisableBoxMode once per change. Update also sets and clears it automatically from the
	/// on-screen size of the largest visible object.
	/// </summary>
	public bool BoxMode;

	public Texture2D RangeStart;

	private bool DisabledSkybox;

	private bool WasBoxMode;

	public Sampler CustomSampler;

	private string DisplayFormat;

	private string[] ActiveVariableSet;

	public bool ReviewDifferential;

	/// <summary>
	/// Voxify only converts objects whose layer bit is set in this mask.
	/// </summary>
	public LayerMask OnlyVoxelAssetsOn;

	private bool m_Voxelise = true;

	/// <summary>
	/// SetOthers skips objects whose layer number equals this value; it is compared directly, not
	/// as a bit mask.
	/// </summary>
	public int OtherMask = 14;

	/// <summary>
	/// Together with Differential, makes OnGUI add a line naming the object with the largest
	/// difference.
	/// </summary>
	public bool ShowMax;

	/// <summary>
	/// Pairs of conventional and clipping shaders, matched by shader name when clipping is switched
	/// on or off.
	/// </summary>
	public List<ClipShaderSub> ClipShaders = new List<ClipShaderSub>();

	public AOEEngine AOERenderer;

	public Material DefaultDiscreteMaterial;

	/// <summary>
	/// DisplayLegend returns only the first entry, but mode switches enable, refresh or hide every
	/// entry.
	/// </summary>
	public DisplayModeLegend[] Legends;

	private string OldSubMode = string.Empty;

	/// <summary>
	/// Objects whose materials were replaced, either by SetOthers or by EndTransition when the mode
	/// does not replace others. ResetOthers undoes them through ShaderHistory and empties the list.
	/// </summary>
	private List<OtherObject> OtherObjects;

	/// <summary>
	/// Objects carrying TagName, captured in Start and ReloadObjectList; EndTransition scans these
	/// to build ToUpdate.
	/// </summary>
	private GameObject[] List;

	public Material OtherMaterial;

	public Texture2D FlareTexture;

	public Texture2D PointerTexture;

	public Texture2D Black;

	public Material DefaultVariableMaterial;

	public Material DefaultVariableFlowMaterial;

	private List<AOEMapping> ModeAOE = new List<AOEMapping>();

	private List<AOEConnection> AOEConnections = new List<AOEConnection>();

	/// <summary>
	/// Work list for UpdateAssetVis. EndTransition rebuilds it, Voxify extends it, and
	/// VoxDetails.Remove and entries that throw during an update shrink it. HighPoint and LowPoint
	/// are indices into it.
	/// </summary>
	private List<UpdateInfo> ToUpdate = new List<UpdateInfo>();

	public DisplayModeInfo[] DisplayModes;

	public GUISkin Skin;

	public bool Differential;

	private bool WasDifferential;

	/// <summary>
	/// Half-second fade used for mode changes. Update calls BeginTransition while it is high,
	/// EndTransition reverses it, and Update drops it once it falls back to low.
	/// </summary>
	private LinearTimer FlareTiming;

	[HideInInspector]
	public bool Active;

	/// <summary>
	/// Compared with ModeName every frame; any difference makes Update resolve the mode again.
	/// </summary>
	private string OldModeName = "None";

	public string TagName = "Visualisation";

	public string ModeName = "None";

	public string SubModeName = "None";

	public string SecondaryModeName = "None";

	private DisplayModeInfo ActiveMode;

	private DisplayModeInfo SecondaryMode;

	private bool DisplayLogo;

	private bool InTransition;

	private bool ActiveVariables;

	private float OldViewMinimum;

	private float OldViewMaximum;

	public bool GlowOnEffect = true;

	private float LastHighValue;

	private float LastLowValue;

	private LinearTimer ViewTrackTimer;

	/// <summary>
	/// HighPos, HighValue, LowPos and LowValue hold the extremes of the visible primary
	/// measurements from the last UpdateAssetVis pass. Update resets them to -99999 and 99999
	/// before each pass.
	/// </summary>
	private Vector3 HighPos;

	private float HighValue;

	private Vector3 LowPos;

	private float LowValue;

	private ARDIHistoryPlayback Playback;

	/// <summary>
	/// While set, OnGUI leaves Differential true whatever the data shows. Mode changes clear it.
	/// </summary>
	private bool ForcedDifferential;

	private GameObject LowValueItem;

	private GameObject HighValueItem;

	public Texture2D DefaultDiffScale;

	public Texture2D DefaultScale;

	private bool LockedMax;

	private ARDIHistoryPlayback HPB;

	/// <summary>
	/// While Locked, Update turns LockLow and LockHigh into ManMinScale and ManMaxScale every
	/// frame. The shown range therefore stays at those absolute values while the automatic range
	/// moves.
	/// </summary>
	private bool Locked;

	private float LockLow;

	/// <summary>
	/// Clip mode: UpdateAssetVis gives values outside the view range a saturation term, and Update
	/// swaps in the clipping shaders when this flag changes.
	/// </summary>
	private bool Clipped;

	private bool WasClipped;

	private bool OldIndicatorState;

	/// <summary>
	/// True while differential materials and textures are applied. It guards
	/// SwitchToDifferentialShaders and SwitchToNormalShaders against redoing their work.
	/// </summary>
	private bool UsingDifShaders;

	/// <summary>
	/// LowValue as measured, before Update mirrors it around zero. OnGUI uses it to tell whether
	/// the data actually goes negative.
	/// </summary>
	private float RawLowValue;

	/// <summary>
	/// Velocity state for the SmoothDamp calls that ease IntViewMinimum and IntViewMaximum.
	/// </summary>
	private float MiSpeed;

	private float MxSpeed;

	/// <summary>
	/// When true, SetOthers restores and empties the previous OtherObjects list and disables the
	/// camera skybox before replacing materials.
	/// </summary>
	private bool BackupNeeded = true;

	private float AlphaLevel = 0.05f;

	/// <summary>
	/// Positive only while box mode was switched on automatically; only then does Update switch it
	/// off automatically.
	/// </summary>
	private float AutoBoxModeDistance;

	/// <summary>
	/// Time.time when the largest visible object first became small on screen, or -1 or 0 when no
	/// such wait is running.
	/// </summary>
	private float AutoBoxModeTimer;

	private bool MouseFocus;

	private int ModeID = -1;

	/// <summary>
	/// Range used to map values to shader levels. EndTransition sets both ends to -1, which tells
	/// Update that no range has been measured yet.
	/// </summary>
	private float ViewMinimum = 800f;

	private float ViewMaximum = 2000f;

	/// <summary>
	/// Automatic range, eased toward the measured extremes; the manual fractions pick a sub-span of
	/// it.
	/// </summary>
	private float IntViewMaximum = 2000f;

	private float IntViewMinimum = 800f;

	private bool PercentageMode;

	private string RangeDesc = string.Empty;

	/// <summary>
	/// Indices in ToUpdate of the entries that gave HighValue and LowValue, or -1.
	/// </summary>
	private int HighPoint = -1;

	private int LowPoint = -1;

	private bool CustomSamplerEnabled;

	/// <summary>
	/// Screen width reserved to the right of the scale bar. OnGUI resets it to 260 on each call and
	/// widens it to fit the range text.
	/// </summary>
	private float LegendSize = 260f;

	private float LockHigh = 9999f;

	private bool LoadingTransition;

	private GameObject ClosestToCamera;

	private float LastViewMin;

	private float LastViewMax;

	private float LastUpdateTiming = -2f;

	private int LastUIUpdate;

	/// <summary>
	/// UpdateAssetVis processes at most this many entries per frame, resuming from LastUIUpdate.
	/// </summary>
	private int PerFrame = 500;

	public string LastAdditionalData = string.Empty;

	public string LastAdditionalDataURL = string.Empty;

	private bool m_BarchartMode;

	public float BarchartMaxHeight = 8f;

	private List<GameObject> Occluders = new List<GameObject>();

	private List<VoxDetails> Voxels = new List<VoxDetails>();

	private List<GameObject> RelLines;

	/// <summary>
	/// Variables already given a voxel during the current EnableBoxMode pass, so each variable gets
	/// one cube.
	/// </summary>
	private List<SharedVariable> AlreadyVoxed;

	private GameObject LastConverted;

	/// <summary>
	/// Set when the view range moved this frame. It forces every processed entry to rewrite its
	/// materials even if its value is unchanged.
	/// </summary>
	private bool RangeChange;

	/// <summary>
	/// SetOthers deactivates these and ResetOthers reactivates them.
	/// </summary>
	public GameObject[] CutLights;

	/// <summary>
	/// Turning voxels off also tears down any existing voxel cubes; EnableBoxMode does nothing
	/// while this is false.
	/// </summary>
	public bool Voxelise
	{
		get
		{
			return this.m_Voxelise;
		}
		set
		{
			this.m_Voxelise = value;
			if (!value)
			{
				this.DisableBoxMode();
			}
		}
	}

	/// <summary>
	/// Returns the first legend only for modes with a discrete colour lookup; otherwise, or with no
	/// active mode, returns null.
	/// </summary>
	public DisplayModeLegend DisplayLegend
	{
		get
		{
			if (this.ActiveMode == null)
			{
				return null;
			}
			if (this.ActiveMode.ColourLookup != null)
			{
				return this.Legends[0];
			}
			return null;
		}
	}

	/// <summary>
	/// Sets ReviewDifferential, which OnGUI clears whenever it draws the scale bar.
	/// </summary>
	public void DataChanged()
	{
        ReviewDifferential = true;
	}

	/// <summary>
	/// Marks each mode named like "Parent - Child" as a sub-mode of the trimmed text before the
	/// first hyphen. For example, "Power - Lighting" gets SubModeOf "Power". Names without a hyphen
	/// keep their current SubModeOf.
	/// </summary>
	public void ProcessSubModes()
	{
        Dictionary<string, DisplayModeInfo> Info = new Dictionary<string, DisplayModeInfo>();

		for (int Pos = 0; Pos < this.DisplayModes.Length; Pos++)
		{
			string[] Parts = this.DisplayModes[Pos].Name.Split('-');
			string Parent = Parts[0].Trim();
			if (Parts.Length > 1)
			{
				this.DisplayModes[Pos].SubModeOf = Parent;
			}
		}
	}

	/// <summary>
	/// Maps a raw value to the level UpdateAssetVis gives shaders (x) and the clip saturation (y).
	/// Example: over the range 800 to 2000, F = 1400 gives x = 0.5. While comparing, negative
	/// values use ViewMinimum, so F = -200 with ViewMinimum -400 gives 0.25; positive values use
	/// ViewMaximum, so F = 200 with ViewMaximum 400 gives 0.75.
	/// </summary>
	public Vector2 CalcValue(float F)
	{
		float Leg = 0f;
		float Sc = (F - this.ViewMinimum) / (this.ViewMaximum - this.ViewMinimum);
		if (this.Playback != null && this.Playback.Comparing)
		{
			if (F < 0f)
			{
				Sc = F / this.ViewMinimum / 2f;
			}
			else
			{
				Sc = F / this.ViewMaximum / 2f + 0.5f;
			}
		}
		// In clip mode the saturation grows five times as fast as the overshoot and is capped at
		// 0.9. A level of 1.1 gives 0.5, a level of -0.3 gives 1.5, clamped to 1 and then capped
		// at 0.9, and a level inside 0 to 1 gives 0.
		if (this.ActiveMode != null && this.Clipped)
		{
			if (Sc < 0f)
			{
				Leg = Mathf.Abs(Sc * 5f);
				Leg = Mathf.Clamp(Leg, 0f, 1f);
			}
			if (Sc > 0f)
			{
				Leg = (Sc - 1f) * 5f;
				Leg = Mathf.Clamp(Leg, 0f, 1f);
			}
			if (Leg > 0.9f)
			{
				Leg = 0.9f;
			}
		}
		return new Vector2(Sc, Leg);
	}

	/// <summary>
	/// Walks up from T to the nearest DisplayRegion and records it once in Regions. If that region
	/// is already listed, the walk continues to higher ancestors; a chain without any region adds
	/// nothing.
	/// </summary>
	private void GetRegion(Transform T)
	{
		DisplayRegion Reg = T.gameObject.GetComponent<DisplayRegion>();
		if (Reg != null)
		{
			bool Exists = false;
			for (int Pos = 0; Pos < this.Regions.Count; Pos++)
			{
				if (this.Regions[Pos].Region == Reg)
				{
					Exists = true;
					break;
				}
			}
			if (!Exists)
			{
                RegionInfo NewInfo;
                NewInfo = new RegionInfo();
				NewInfo.Region = Reg;
				NewInfo.Inactive = false;
				this.Regions.Add(NewInfo);
				return;
			}
		}
		if (T.parent != null)
		{
			this.GetRegion(T.parent);
		}
	}

	public string Range
	{
		get
		{
			return this.RangeDesc;
		}
	}

	/// <summary>
	/// The tagged objects are captured once here; objects tagged later need ReloadObjectList before
	/// the next transition.
	/// </summary>
	private void Start()
	{
		this.List = GameObject.FindGameObjectsWithTag(this.TagName);
		this.ViewTrackTimer = new LinearTimer(2f);
		this.Playback = this.GetComponent<ARDIHistoryPlayback>();
	}

	public void ReloadObjectList()
	{
		this.List = GameObject.FindGameObjectsWithTag(this.TagName);
	}

	public bool Transitioning
	{
		get
		{
			return this.InTransition;
		}
	}

	/// <summary>
	/// Draws the overlay: the fade flare, the mode logo, the title bar with range text, the
	/// comparison message, and, for scale-overlay modes, the colour bar with reset, lock and clip
	/// buttons. The scale section also switches between differential and normal shaders depending
	/// on the sign of the measured range.
	/// </summary>
	private void OnGUI()
	{
		GUI.skin = this.Skin;
		Matrix4x4 Mat = GUI.matrix;
		ScaleDetails sd = null;
		if (this.FlareTexture != null && this.FlareTiming != null)
		{
			GUIEffects.FadeIn(this.FlareTiming);
			GUI.DrawTexture(new Rect(0f, 0f, Screen.width, Screen.height), this.FlareTexture);
		}
		// Reset on every call so that a shorter range text gives the space back.
		this.LegendSize = 260f;
		if (this.ActiveMode != null)
		{
			if (this.ActiveMode.Logo != null && this.DisplayLogo)
			{
				UIScaling.Scale(10f, 10f);
				// The logo keeps its aspect ratio at a width of the screen width divided by 5.5.
				// On an 1100-pixel screen with a 400-pixel logo, LogoSize 200 gives Scale 0.5.
				float LogoSize = Screen.width / 5.5f;
				float Scale = LogoSize / this.ActiveMode.Logo.width;
				GUI.color = Color.white;
				GUI.DrawTexture(new Rect(10f, 10f, this.ActiveMode.Logo.width * Scale, this.ActiveMode.Logo.height * Scale), this.ActiveMode.Logo);
				// Restores the GUI matrix saved on entry.
				GUI.matrix = Mat;
			}
			if (this.DisplayLogo)
			{
				float Height = 30f;
				// The black bar grows by 25 pixels to make room for the comparison message.
				if (this.ShowMax && this.Differential)
				{
					Height += 25f;
				}
				if (this.FlareTiming != null)
				{
					// The bar starts at half opacity and fades out as the flare progresses.
					GUI.color = new Color(1f, 1f, 1f, (1f - this.FlareTiming.Percentage) * 0.5f);
				}
				else
				{
					GUI.color = new Color(1f, 1f, 1f, 0.5f);
				}
				if (this.ActiveMode.Title != string.Empty)
				{
					sd = UIScaling.Scale(0f, Screen.height);
					GUI.DrawTexture(new Rect(0f, Screen.height - Height, Screen.width, Height), this.Black);
					GUI.color = Color.white;
					GUI.Label(new Rect(10f, (Screen.height - 30), sd.ScreenWidth - 10f, 30f), this.ActiveMode.Title, GUI.skin.GetStyle("ViewName"));
					if (this.ActiveVariables)
					{
						GUIStyle RangeStyle = GUI.skin.GetStyle("ViewDetail");
						GUI.Label(new Rect(0f, (Screen.height - 30), sd.ScreenWidth - 10f, 30f), this.RangeDesc, RangeStyle);
						// Reserved width is the range text's width plus 110 pixels, multiplied by
						// the UI scaling.
						this.LegendSize = (RangeStyle.CalcSize(new GUIContent(this.RangeDesc)).x + 110f) * sd.Scaling;
					}
				}
				GUI.color = Color.white;
				if (this.ShowMax && this.Differential && this.ActiveMode.ColourLookup == null)
				{
					// Reports HighValue and its object with the word "lower" unless HighValue is
					// negative. In that case the magnitude of LowValue and its object are reported
					// with "higher".
					float V = this.HighValue;
					GameObject T = this.HighValueItem;
					string Info = "lower";
					if (this.HighValue < 0f)
					{
						V = Mathf.Abs(this.LowValue);
						T = this.LowValueItem;
						Info = "higher";
					}
					if (this.HPB == null)
					{
						this.HPB = DataCore.GetCore().GetComponent<ARDIHistoryPlayback>();
					}
					// Any failure while building the message silently skips it, for example when
					// no item has been recorded yet.
					try
					{
						string ExtraInfo = "was";
						if (this.HPB.Status == ARDIHistoryPlayback.HistorianStatus.livecomparison)
						{
							ExtraInfo = "is";
						}
						// The value is rounded to one decimal: 12.34 becomes 12.3.
						string Message = T.name + " " + this.ActiveMode.Name + " " + ExtraInfo + " " + Mathf.Round(V * 10f) / 10f + " " + Info + " on ";
						if (this.HPB.CompareToName != string.Empty)
						{
							Message += this.HPB.CompareToName;
						}
						else
						{
							Message += this.HPB.CurrentComparisonTime.ToString("dd/MM/yyy @ hh:mm");
						}
						GUI.Label(new Rect(10f, Screen.height - Height, sd.ScreenWidth - 10f, 30f), Message, GUI.skin.GetStyle("ViewName"));
					}
					catch
					{
					}
				}
			}
		}
		if (this.ActiveMode != null && this.ActiveMode.Overlay == DisplayModeInfo.OverlayMode.scale)
		{
			if (sd == null)
			{
				sd = UIScaling.Scale(0f, Screen.height);
			}
			GUI.DrawTexture(new Rect(8f, (Screen.height - 25), sd.Offset(Screen.width - this.LegendSize), 20f), this.Black);
			Rect Box = new Rect(10f, (Screen.height - 23), sd.Offset(Screen.width - (this.LegendSize + 4f)), 16f);
			// Marker positions in pixels along the bar. With a 500-pixel bar and ManMinScale 0.2,
			// the start marker sits 100 pixels in.
			float MinDist = Box.width * this.ManMinScale;
			float MaxDist = Box.width * this.ManMaxScale;
			Texture2D UseTex = this.ActiveMode.ScaleImage;
			// While history playback is comparing, the differential texture is used and
			// Differential is forced on.
			if (this.Playback != null && this.Playback.Comparing)
			{
				UseTex = this.ActiveMode.DifferentialScaleImage;
				this.Differential = true;
			}
			// Outside comparison, a differential display whose raw low value is not below -0.01
			// drops back to normal shaders.
			if (this.Differential && (this.Playback == null || !this.Playback.Comparing) && this.RawLowValue >= -0.01f)
			{
				UseTex = this.ActiveMode.ScaleImage;
				this.SwitchToNormalShaders();
				this.Differential = false;
			}
			// For ranges that are not fixed, data crossing zero by more than 0.1 switches to
			// differential shaders, except in locked-range modes. All-positive data switches back
			// only when a playback component exists and is not comparing.
			if (this.ActiveMode.RangeStyle != DisplayModeInfo.RangeType.fixedrange)
			{
				if (this.RawLowValue < 0f && this.HighValue > 0f)
				{
					if (this.RawLowValue < -0.1f)
					{
						if (this.ActiveMode.RangeStyle != DisplayModeInfo.RangeType.fixedrange)
						{
							if (this.ActiveMode.RangeStyle != DisplayModeInfo.RangeType.lockedrange)
							{
								if (!this.UsingDifShaders)
								{
									this.SwitchToDifferentialShaders();
								}
							}
						}
					}
				}
				else if (this.LowValue > 0f)
				{
					if (this.UsingDifShaders)
					{
						if (this.Playback != null)
						{
							if (!this.Playback.Comparing)
							{
								if (!this.ForcedDifferential)
								{
									this.Differential = false;
								}
								this.SwitchToNormalShaders();
							}
						}
					}
				}
			}
			if (this.UsingDifShaders)
			{
				UseTex = this.ActiveMode.DifferentialScaleImage;
			}
			// With forced differential and no negative data, the view range snaps to the measured
			// extremes. Differential ends up true again because ForcedDifferential is still set
			// below.
			if (this.ForcedDifferential && this.LowValue >= 0f)
			{
				this.ViewMinimum = this.LowValue;
				this.ViewMaximum = this.HighValue;
				this.Differential = false;
			}
			this.ReviewDifferential = false;
			if (this.ForcedDifferential)
			{
				this.Differential = true;
			}
			// Keeps the markers on the bar: MaxDist is capped at the bar width and MinDist raised
			// to at least Box.x (10 pixels).
			if (MaxDist > Box.width)
			{
				MaxDist = Box.width;
			}
			if (MinDist < Box.x)
			{
				MinDist = Box.x;
			}
			// In differential mode the texture is split at its midpoint, so zero stays at the bar
			// centre. The lower half of the texture fills from the start marker to the middle and
			// the upper half from the middle to the end marker. Outside the markers, the first and
			// last 1% of the texture are stretched to the bar ends.
			if (this.Differential)
			{
				float Half = Box.width / 2f;
				if (MinDist > 0f)
				{
					GUI.DrawTextureWithTexCoords(new Rect(Box.x, Box.y, MinDist, Box.height), UseTex, new Rect(0f, 0f, 0.01f, 1f));
				}
				if (MaxDist > 0f)
				{
					GUI.DrawTextureWithTexCoords(new Rect(Box.x + MaxDist, Box.y, Box.width - MaxDist, Box.height), UseTex, new Rect(0.99f, 0f, 1f, 1f));
				}
				GUI.DrawTextureWithTexCoords(new Rect(Box.x + MinDist, Box.y, Half - MinDist, Box.height), UseTex, new Rect(0f, 0f, 0.5f, 1f));
				GUI.DrawTextureWithTexCoords(new Rect(Box.x + Half, Box.y, MaxDist - Half, Box.height), UseTex, new Rect(0.5f, 0f, 1f, 1f));
			}
			else
			{
				if (MinDist > 0f)
				{
					GUI.DrawTextureWithTexCoords(new Rect(Box.x, Box.y, MinDist, Box.height), UseTex, new Rect(0f, 0f, 0.01f, 1f));
				}
				if (MaxDist > 0f)
				{
					GUI.DrawTextureWithTexCoords(new Rect(Box.x + MaxDist, Box.y, Box.width - MaxDist, Box.height), UseTex, new Rect(0.99f, 0f, 1f, 1f));
				}
				// Normal mode stretches the whole texture between the two markers.
				GUI.DrawTextureWithTexCoords(new Rect(Box.x + MinDist, Box.y, MaxDist - MinDist, Box.height), UseTex, new Rect(0f, 0f, 1f, 1f));
			}
			// Locked-range modes show no marker arrows. The end arrow reuses the start texture
			// mirrored by a texture-coordinate width of -1.
			if (this.ActiveMode != null && this.ActiveMode.RangeStyle != DisplayModeInfo.RangeType.lockedrange)
			{
				GUI.DrawTextureWithTexCoords(new Rect(6f + MinDist, (Screen.height - 25), 25f, 20f), this.RangeStart, new Rect(0f, 0f, 1f, 1f));
				GUI.DrawTextureWithTexCoords(new Rect(-15f + MaxDist, (Screen.height - 25), 25f, 20f), this.RangeStart, new Rect(0f, 0f, -1f, 1f));
			}
			// Reset restores the full automatic range and unlocks.
			if (GUI.Button(new Rect(Box.x + Box.width + 5f, Box.y - 3f, 20f, 20f), string.Empty, GUI.skin.GetStyle("ResetButton")))
			{
				this.ManMinScale = 0f;
				this.ManMaxScale = 1f;
				this.Locked = false;
			}
			string LBS = "LockButton";
			if (this.Locked)
			{
				LBS = "LockButtonActive";
			}
			if (this.LockedMax)
			{
				GUI.color = new Color(0f, 1f, 0f, 1f);
			}
			// The lock button cycles through three states. From unlocked it locks to the current
			// view range. The next press locks to the mode's default range, with the button drawn
			// green. The one after that unlocks.
			if (GUI.Button(new Rect(Box.x + Box.width + 30f, Box.y - 3f, 20f, 20f), string.Empty, GUI.skin.GetStyle(LBS)))
			{
				if (this.Locked)
				{
					if (!this.LockedMax)
					{
						this.LockedMax = true;
						this.LockLow = this.ActiveMode.DefaultRange.x;
						this.LockHigh = this.ActiveMode.DefaultRange.y;
					}
					else
					{
						this.Locked = false;
						this.LockedMax = false;
					}
				}
				else
				{
					this.Locked = true;
					this.LockLow = this.ViewMinimum;
					this.LockHigh = this.ViewMaximum;
				}
			}
			GUI.color = new Color(1f, 1f, 1f, 1f);
			LBS = "ClipButton";
			if (this.Clipped)
			{
				LBS = "ClipButtonActive";
			}
			// Toggles clipping. Turning it on also locks the current range if no lock is set, so
			// clipping works against a fixed span. Update sees the change next frame and swaps
			// shaders.
			if (GUI.Button(new Rect(Box.x + Box.width + 55f, Box.y - 3f, 20f, 20f), string.Empty, GUI.skin.GetStyle(LBS)))
			{
				if (this.Clipped)
				{
					this.Clipped = false;
				}
				else
				{
					this.Clipped = true;
					if (!this.Locked)
					{
						this.Locked = true;
						this.LockLow = this.ViewMinimum;
						this.LockHigh = this.ViewMaximum;
					}
				}
			}
		}
	}

	/// <summary>
	/// Shows a custom mode titled ViewName and starts a flare. Because ModeName and OldModeName are
	/// both set to "Custom", Update's name lookup does not run, but the flare's peak still triggers
	/// BeginTransition.
	/// </summary>
	public void SetEverything(string ViewName)
	{
		if (this.OtherObjects == null || this.OtherObjects.Count == 0)
		{
			this.BackupNeeded = true;
		}
		this.ActiveMode = new DisplayModeInfo();
		this.ActiveMode.Title = ViewName;
		this.ActiveMode.Name = "Custom";
		this.ModeName = "Custom";
		this.OldModeName = "Custom";
		this.InTransition = true;
		this.FlareTiming = new LinearTimer(0.5f);
		this.FlareTiming.Start();
	}

	/// <summary>
	/// Acts only when other objects have been recorded. It then drops the active mode, hides the
	/// legends, blanks the names and starts a flare, so the coming transition rebuilds the scene
	/// without a mode.
	/// </summary>
	public void ResetEverything()
	{
		if (this.OtherObjects == null)
		{
			return;
		}
		if (this.OtherObjects.Count != 0)
		{
			this.ActiveMode = null;
			foreach (DisplayModeLegend L in this.Legends)
			{
				L.gameObject.SetActive(false);
			}
			this.ModeName = string.Empty;
			this.OldModeName = string.Empty;
			this.OldSubMode = string.Empty;
			this.SubModeName = string.Empty;
			this.FlareTiming = new LinearTimer(0.5f);
			this.FlareTiming.Start();
			this.InTransition = true;
			Debug.Log("Resetting Vision Mode!");
		}
	}

	/// <summary>
	/// Each entry whose first renderer's shader name matches a conventional shader in ClipShaders
	/// gets the paired clip shader on all its renderers. The shader is assigned through
	/// ShaderHistory. Complex-data entries are then asked to redraw.
	/// </summary>
	private void SwitchToClippedShaders()
	{
		if (this.ActiveMode == null)
		{
			return;
		}
		foreach (UpdateInfo Update in this.ToUpdate)
		{
			if (Update.R != null)
			{
				foreach (ClipShaderSub CS in this.ClipShaders)
				{
					if (Update.R[0].material.shader.name == CS.Conventional.name)
					{
						foreach (Renderer R in Update.R)
						{
							ShaderHistory.AssignShader(R.gameObject, CS.Clip, this, true, 50, false);
						}
					}
				}
			}
			if (Update.CD != null)
			{
				Update.CD.UpdateRequired();
			}
		}
	}

	/// <summary>
	/// Reverses the clip substitution directly on each material slot, matching by shader name,
	/// without going through ShaderHistory.
	/// </summary>
	private void SwitchToConventionalShaders()
	{
		if (this.ActiveMode == null)
		{
			return;
		}
		Debug.Log("Switching To Conventional Shaders!");
		foreach (UpdateInfo Update in this.ToUpdate)
		{
			foreach (Renderer R in Update.R)
			{
				if (Update.R != null)
				{
					for (int j = 0; j < R.materials.Length; j++)
					{
						foreach (ClipShaderSub CS in this.ClipShaders)
						{
							if (R.materials[j].shader.name == CS.Clip.name)
							{
								R.materials[j].shader = CS.Conventional;
								break;
							}
						}
					}
				}
			}
			if (Update.CD != null)
			{
				Update.CD.UpdateRequired();
			}
		}
	}

	/// <summary>
	/// Writes a second UV channel into the shared mesh. Its v coordinate is the vertex height along
	/// the local axis closest to world up, normalised to 0..1 over the mesh bounds; u is a raw
	/// coordinate on another axis. Example: bounds from y = -1 to y = 3 give Scale 0.25, so a
	/// vertex at y = 1 gets v = 0.5. Every renderer sharing the mesh sees the change.
	/// </summary>
	private void GenerateLevelUVMap(Renderer MR)
	{
		MeshFilter MF = MR.gameObject.GetComponent<MeshFilter>();
		if (MF == null)
		{
			return;
		}
		Vector3[] Verts = MF.sharedMesh.vertices;
		List<Vector2> UVChan2 = new List<Vector2>(Verts.Length);
		int VertAxis = 1;
		int UVAxis = 0;
		// World up and world right, expressed in the object's local axes. The component with the
		// largest magnitude picks the vertical axis (VertAxis) and the horizontal axis (UVAxis).
		Vector3 VertPole = MF.gameObject.transform.InverseTransformVector(Vector3.up);
		Vector3 Horiz = MF.gameObject.transform.InverseTransformVector(Vector3.right);
		if (Mathf.Abs(VertPole.x) > Mathf.Abs(VertPole.y))
		{
			if (Mathf.Abs(VertPole.z) > Mathf.Abs(VertPole.x))
			{
				VertAxis = 2;
			}
			else
			{
				VertAxis = 0;
			}
		}
		else if (Mathf.Abs(VertPole.z) > Mathf.Abs(VertPole.y))
		{
			VertAxis = 2;
		}
		if (Mathf.Abs(Horiz.x) > Mathf.Abs(Horiz.y))
		{
			if (Mathf.Abs(Horiz.z) > Mathf.Abs(Horiz.x))
			{
				UVAxis = 2;
			}
			else
			{
				UVAxis = 0;
			}
		}
		else if (Mathf.Abs(VertPole.z) > Mathf.Abs(VertPole.y))
		{
			UVAxis = 2;
		}
		if (VertAxis == 1)
		{
			if (UVAxis == 0)
			{
				Bounds objectBounds = MF.sharedMesh.bounds;
				float Scale = 1f / objectBounds.size.y;
				float MinPos = objectBounds.min.y;
				foreach (Vector3 V in Verts)
				{
					UVChan2.Add(new Vector2(V.x, (V.y - MinPos) * Scale));
				}
			}
			else
			{
				Bounds objectBounds = MF.sharedMesh.bounds;
				float Scale = 1f / objectBounds.size.y;
				float MinPos = objectBounds.min.y;
				foreach (Vector3 V in Verts)
				{
					UVChan2.Add(new Vector2(V.z, (V.y - MinPos) * Scale));
				}
			}
		}
		else if (VertAxis == 2)
		{
			if (UVAxis == 0)
			{
				Bounds objectBounds = MF.sharedMesh.bounds;
				float Scale = 1f / objectBounds.size.z;
				float MinPos = objectBounds.min.z;
				foreach (Vector3 V in Verts)
				{
					UVChan2.Add(new Vector2(V.x, (V.z - MinPos) * Scale));
				}
			}
			else
			{
				Bounds objectBounds = MF.sharedMesh.bounds;
				float Scale = 1f / objectBounds.size.z;
				float MinPos = objectBounds.min.z;
				foreach (Vector3 V in Verts)
				{
					UVChan2.Add(new Vector2(V.y, (V.z - MinPos) * Scale));
				}
			}
		}
		else if (UVAxis == 1)
		{
			Bounds objectBounds = MF.sharedMesh.bounds;
			float Scale = 1f / objectBounds.size.x;
			float MinPos = objectBounds.min.x;
			foreach (Vector3 V in Verts)
			{
				UVChan2.Add(new Vector2(V.y, (V.x - MinPos) * Scale));
			}
		}
		else
		{
			Bounds objectBounds = MF.sharedMesh.bounds;
			float Scale = 1f / objectBounds.size.x;
			float MinPos = objectBounds.min.x;
			foreach (Vector3 V in Verts)
			{
				UVChan2.Add(new Vector2(V.z, (V.x - MinPos) * Scale));
			}
		}
		MF.sharedMesh.uv2 = UVChan2.ToArray();
		Debug.Log("Generated Level-Based UV Map (Chan 2) for " + MF.gameObject.name);
	}

	/// <summary>
	/// Does nothing unless differential shaders are in use. For each entry it picks the mode's
	/// variable material, falling back to the default discrete or variable material. The mode's UV2
	/// material is preferred, with level UVs generated when the entry's mesh has none. It then sets
	/// the normal scale texture as _Response and tells legends and the AOE renderer.
	/// </summary>
	private void SwitchToNormalShaders()
	{
		if (!this.UsingDifShaders)
		{
			return;
		}
		Debug.Log("Switching To Normal Shaders");
		this.UsingDifShaders = false;
		foreach (UpdateInfo Update in this.ToUpdate)
		{
			Material UseMat = this.DefaultVariableMaterial;
			Material UseMatUV2 = this.DefaultVariableMaterial;
			if (this.ActiveMode != null && this.ActiveMode.ColourLookup != null)
			{
				UseMat = this.DefaultDiscreteMaterial;
			}
			bool HasMatUV2 = false;
			if (this.ActiveMode != null)
			{
				if (this.ActiveMode.VariableMaterialUV2 != null)
				{
					HasMatUV2 = true;
					UseMatUV2 = this.ActiveMode.VariableMaterialUV2;
				}
				if (this.ActiveMode.VariableMaterial != null)
				{
					UseMat = this.ActiveMode.VariableMaterial;
				}
			}
			Material Final = UseMat;
			if (HasMatUV2)
			{
				// Only the first renderer's mesh is checked; if it lacks UV2, every renderer in
				// the entry gets one generated.
				if (Update.R[0].gameObject.GetComponent<MeshFilter>().sharedMesh.uv2.Length == 0)
				{
					foreach (Renderer m in Update.R)
					{
						this.GenerateLevelUVMap(m);
					}
				}
				Final = UseMatUV2;
			}
			foreach (Renderer R in Update.R)
			{
				ShaderHistory.AssignMaterial(R.gameObject, Final, this, true, 50, false, false);
			}
			Texture UseTex = this.ActiveMode.ScaleImage;
			foreach (Renderer R in Update.R)
			{
				R.material.SetTexture("_Response", UseTex);
			}
			if (Update.CD != null)
			{
				Update.CD.UpdateRequired();
			}
		}
		foreach (DisplayModeLegend L in this.Legends)
		{
			L.Differential = false;
			L.Refresh();
		}
		this.AOERenderer.UpdateResponseTexture(this.ActiveMode.ScaleImage);
	}

	/// <summary>
	/// Assigns the mode's differential material only when it differs from the variable material, so
	/// otherwise the current material stays. Every renderer's _Response is always swapped to the
	/// differential scale, as are the AOE renderer and the legends.
	/// </summary>
	private void SwitchToDifferentialShaders()
	{
		if (this.ActiveMode == null)
		{
			return;
		}
		if (this.UsingDifShaders)
		{
			return;
		}
		this.UsingDifShaders = true;
		foreach (UpdateInfo Update in this.ToUpdate)
		{
			Material UseMat = this.ActiveMode.DifferentialMaterial;
			if (UseMat == null)
			{
				UseMat = this.ActiveMode.VariableMaterial;
			}
			if (UseMat != this.ActiveMode.VariableMaterial)
			{
				foreach (Renderer R in Update.R)
				{
					ShaderHistory.AssignMaterial(R.gameObject, UseMat, this, true, 50, false, false);
				}
			}
			foreach (Renderer R in Update.R)
			{
				R.material.SetTexture("_Response", this.ActiveMode.DifferentialScaleImage);
			}
			if (Update.CD != null)
			{
				Update.CD.UpdateRequired();
			}
		}
		this.AOERenderer.UpdateResponseTexture(this.ActiveMode.DifferentialScaleImage);
		foreach (DisplayModeLegend L in this.Legends)
		{
			L.Differential = true;
			L.Refresh();
		}
	}

	/// <summary>
	/// Copies the elements into a new sampler and sets ModeName to "*" plus the sampler name. The
	/// leading star is what Update and EndTransition use to recognise a custom sampler mode.
	/// </summary>
	public void CustomDisplayMode(string Name, Sampler.CalcElement[] Elements)
	{
		this.CustomSampler = new Sampler();
		this.CustomSampler.Elements = new List<Sampler.CalcElement>();
		foreach (Sampler.CalcElement E in Elements)
		{
			this.CustomSampler.Elements.Add(E);
		}
		this.CustomSampler.Name = Name;
		this.ModeName = "*" + this.CustomSampler.Name;
		this.FlareTiming = new LinearTimer(0.5f);
		this.FlareTiming.Start();
	}

	/// <summary>
	/// Order within a frame matters. First the shader sets are swapped on Differential and Clipped
	/// edges. Then mouse input on the scale bar moves the manual fractions, and UpdateAssetVis
	/// measures visible values. The view range is recomputed and the range text formatted. Mode
	/// names and hotkeys are resolved next, then box-mode edges are applied. Last, the flare timer
	/// may start a transition.
	/// </summary>
	private void Update()
	{
		this.RangeChange = false;
		if (this.ActiveStyle != this.PreviousStyle)
		{
			Debug.Log("Changing Vision Style to " + this.ActiveStyle.ToString());
		}
		// Because of the edge check against WasDifferential, setting Differential from elsewhere
		// takes effect here on the next frame.
		if (this.WasDifferential && !this.Differential)
		{
			this.SwitchToNormalShaders();
			this.WasDifferential = false;
			this.Differential = false;
		}
		else if (!this.WasDifferential && this.Differential)
		{
			this.SwitchToDifferentialShaders();
			this.WasDifferential = true;
		}
		if (this.WasClipped && !this.Clipped)
		{
			this.SwitchToConventionalShaders();
			this.WasClipped = false;
		}
		else if (!this.WasClipped && this.Clipped)
		{
			this.SwitchToClippedShaders();
			this.WasClipped = true;
		}
		bool WasChangeRequested = false;
		ScaleDetails ds = UIScaling.ScaleDetail();
		// Focus lasts from a press inside the bar until either button is released. Drags apply
		// only while the pointer stays inside the bar.
		if (this.MouseFocus)
		{
			if (Input.GetMouseButtonUp(0))
			{
				this.MouseFocus = false;
			}
			if (Input.GetMouseButtonUp(1))
			{
				this.MouseFocus = false;
			}
		}
		if (this.ActiveMode != null && this.ActiveMode.Overlay == DisplayModeInfo.OverlayMode.scale)
		{
			// Hit box in GUI coordinates; mouse y is flipped below because Input.mousePosition
			// starts at the bottom left.
			Rect Box = new Rect(10f, Screen.height - 25f * ds.Scaling, Screen.width - this.LegendSize, 25f);
			if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
			{
				if (Box.Contains(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y)))
				{
					this.MouseFocus = true;
				}
			}
			if (this.MouseFocus)
			{
				if (Box.Contains(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y)))
				{
					if (Input.GetMouseButton(1))
					{
						if (!this.ManualScaleOverride)
						{
							this.ManualScaleReset = false;
						}
						float OldMaxScale = this.ManMaxScale;
						// Right drag sets the end fraction: a pointer at x = 260 over a 500-wide
						// bar gives (260 - 10) / 500 = 0.5. The new value is rejected if it would
						// pass the start fraction. While comparing it is held at 0.5 or more so
						// zero stays visible.
						this.ManMaxScale = (Input.mousePosition.x - 10f) / Box.width;
						if (this.ManMaxScale < this.ManMinScale)
						{
							this.ManMaxScale = OldMaxScale;
						}
						if (this.Playback != null && this.Playback.Comparing && this.ManMaxScale < 0.5f)
						{
							this.ManMaxScale = 0.5f;
						}
						// While locked, a drag is flagged so that Update rewrites LockLow and
						// LockHigh from the new view range instead of recomputing the fractions
						// from the lock.
						if (this.Locked)
						{
							WasChangeRequested = true;
						}
					}
					if (Input.GetMouseButton(0))
					{
						if (!this.ManualScaleOverride)
						{
							this.ManualScaleReset = false;
						}
						float OldMinScale = this.ManMinScale;
						// Left drag sets the start fraction through the UI scaling offset. It is
						// rejected if it would pass the end fraction, and held at 0.5 or less
						// while comparing.
						this.ManMinScale = ds.Offset(Input.mousePosition.x - 10f) / ds.Offset(Box.width);
						if (this.ManMinScale > this.ManMaxScale)
						{
							this.ManMinScale = OldMinScale;
						}
						if (this.Playback != null && this.Playback.Comparing && this.ManMinScale > 0.5f)
						{
							this.ManMinScale = 0.5f;
						}
						if (this.Locked)
						{
							WasChangeRequested = true;
						}
					}
				}
			}
		}
		// ManualScaleReset starts true, so manual fractions only persist after a drag has cleared
		// it.
		if (this.ManualScaleReset)
		{
			this.ManMaxScale = 1f;
			this.ManMinScale = 0f;
			this.ManualScaleOverride = false;
		}
		if (this.ViewTrackTimer != null)
		{
			if (this.ViewTrackTimer.State == Timer.TimerState.rising)
			{
				this.ViewTrackTimer.Update();
			}
		}
		bool WasValue = false;
		// Sentinels that any real value replaces; if both survive, nothing was measured.
		this.HighValue = -99999f;
		this.LowValue = 99999f;
		this.HighPoint = -1;
		this.LowPoint = -1;
		float ViewSpan = this.ViewMaximum - this.ViewMinimum;
		// A span under 1 is widened. For span 0.4, Add is 0.3, floored to 0 below and ceiled to 1
		// above, giving a span of 1.4. ViewSpan keeps the old value for this frame's
		// UpdateAssetVis.
		if (ViewSpan < 1f)
		{
			float Add = (1f - ViewSpan) / 2f;
			this.ViewMinimum -= Mathf.Floor(Add);
			this.ViewMaximum += Mathf.Ceil(Add);
			this.RangeChange = true;
		}
		// CEOn stays 0 here, so an automatic switch into box mode always records an
		// AutoBoxModeDistance of 0.1.
		float CEOn = 0f;
		WasValue = this.UpdateAssetVis(ViewSpan);
		// Automatic box mode turns on when the largest visible object's screen diagonal stays
		// under 17.5 pixels for more than 0.75 seconds. It turns off above 18 pixels, and only if
		// it was switched on automatically. The half-pixel gap keeps a size sitting at the
		// threshold from toggling every frame.
		if (!this.BoxMode)
		{
			if (this.ClosestToCamera != null)
			{
				Vector3 CamVecDist = Camera.main.WorldToScreenPoint(this.ClosestToCamera.GetComponent<Renderer>().bounds.max) - Camera.main.WorldToScreenPoint(this.ClosestToCamera.GetComponent<Renderer>().bounds.min);
				if (CamVecDist.magnitude < 17.5f)
				{
					if (this.AutoBoxModeTimer <= 0f)
					{
						this.AutoBoxModeDistance = CEOn + 0.1f;
						this.AutoBoxModeTimer = Time.time;
					}
					else if (Time.time - this.AutoBoxModeTimer > 0.75f)
					{
						this.AutoBoxModeDistance = CEOn + 0.1f;
						this.BoxMode = true;
					}
				}
				else
				{
					this.AutoBoxModeTimer = -1f;
					this.AutoBoxModeDistance = -1f;
					this.BoxMode = false;
				}
			}
		}
		else if (this.ClosestToCamera != null)
		{
			Vector3 CamVecDist2 = Camera.main.WorldToScreenPoint(this.ClosestToCamera.GetComponent<Renderer>().bounds.max) - Camera.main.WorldToScreenPoint(this.ClosestToCamera.GetComponent<Renderer>().bounds.min);
			if (CamVecDist2.magnitude > 18f)
			{
				this.AutoBoxModeTimer = -1f;
				if (this.AutoBoxModeDistance > 0f)
				{
					this.BoxMode = false;
					this.AutoBoxModeDistance = 0f;
				}
			}
		}
		// After EndTransition the view range is -1 at both ends, so the automatic range jumps
		// straight to the measured values instead of easing from the previous mode's range.
		if (this.ViewMaximum == -1f && this.ViewMinimum == -1f)
		{
			this.IntViewMaximum = this.HighValue;
			this.IntViewMinimum = this.LowValue;
		}
		// A single distinct measured value has no span, so the mode's default range is used.
		if (this.HighValue == this.LowValue && this.ActiveMode != null)
		{
			this.IntViewMaximum = this.ActiveMode.DefaultRange.y;
			this.IntViewMinimum = this.ActiveMode.DefaultRange.x;
		}
		this.RawLowValue = this.LowValue;
		this.DisplayFormat = "{0}";
		// Differential and zero-centred modes mirror the range around zero using the larger
		// magnitude: low -5 and high 20 become -20 to 20.
		if (this.Differential || (this.ActiveMode != null && this.ActiveMode.RangeStyle == DisplayModeInfo.RangeType.zerocenter))
		{
			if (Mathf.Abs(this.LowValue) < Mathf.Abs(this.HighValue))
			{
				this.LowValue = -this.HighValue;
			}
			else
			{
				this.HighValue = -this.LowValue;
			}
		}
		// SmoothDamp eases the automatic range toward the measured extremes over roughly half a
		// second. It is skipped when nothing, or only a single value, was measured.
		if (this.HighValue != this.LowValue && this.HighValue != -99999f)
		{
			this.IntViewMaximum = Mathf.SmoothDamp(this.IntViewMaximum, this.HighValue, ref this.MxSpeed, 0.5f);
			this.IntViewMinimum = Mathf.SmoothDamp(this.IntViewMinimum, this.LowValue, ref this.MiSpeed, 0.5f);
		}
		if (this.Locked && !WasChangeRequested)
		{
			// Converts the absolute lock into fractions of the automatic range: a lock of 100 to
			// 300 over an automatic 0 to 400 gives 0.25 and 0.75.
			this.ManMinScale = (this.LockLow - this.IntViewMinimum) / (this.IntViewMaximum - this.IntViewMinimum);
			this.ManMaxScale = (this.LockHigh - this.IntViewMinimum) / (this.IntViewMaximum - this.IntViewMinimum);
		}
		// The shown range is the sub-span the fractions pick: an automatic range of 800 to 2000
		// with fractions 0.25 to 0.75 shows 1100 to 1700.
		if (this.ManMaxScale != 1f || this.ManMinScale != 0f)
		{
			this.ViewMaximum = this.IntViewMinimum + (this.IntViewMaximum - this.IntViewMinimum) * this.ManMaxScale;
			this.ViewMinimum = this.IntViewMinimum + (this.IntViewMaximum - this.IntViewMinimum) * this.ManMinScale;
		}
		else
		{
			this.ViewMaximum = this.IntViewMaximum;
			this.ViewMinimum = this.IntViewMinimum;
		}
		if (this.ActiveMode != null && !this.Differential)
		{
			// zeroup pins the bottom at 0 unless the start marker has been dragged in; zerodown
			// always pins the top at 0.
			if (this.ActiveMode.RangeStyle == DisplayModeInfo.RangeType.zeroup && this.ManMinScale <= 0f)
			{
				this.ViewMinimum = 0f;
			}
			if (this.ActiveMode.RangeStyle == DisplayModeInfo.RangeType.zerodown)
			{
				this.ViewMaximum = 0f;
			}
		}
		// After a drag while locked, the lock follows the new shown range.
		if (this.Locked && WasChangeRequested)
		{
			this.LockLow = this.ViewMinimum;
			this.LockHigh = this.ViewMaximum;
		}
		try
		{
			// Takes the display format from the variable that held the highest value; any failure
			// keeps "{0}".
			if (this.HighPoint != -1 && this.ToUpdate[this.HighPoint].V != null)
			{
				this.DisplayFormat = this.ToUpdate[this.HighPoint].V[0].Format;
			}
		}
		catch
		{
		}
		if (this.ActiveMode != null)
		{
			// Outside differential display, lockedrange always shows the mode's default range;
			// fixedrange does so only when the two fractions coincide.
			if (this.ActiveMode.RangeStyle == DisplayModeInfo.RangeType.fixedrange || this.ActiveMode.RangeStyle == DisplayModeInfo.RangeType.lockedrange)
			{
				if (!this.Differential)
				{
					if (this.ActiveMode.RangeStyle == DisplayModeInfo.RangeType.fixedrange)
					{
						if (this.ManMaxScale == this.ManMinScale)
						{
							this.ViewMinimum = this.ActiveMode.DefaultRange.x;
							this.ViewMaximum = this.ActiveMode.DefaultRange.y;
						}
					}
					else
					{
						this.ViewMinimum = this.ActiveMode.DefaultRange.x;
						this.ViewMaximum = this.ActiveMode.DefaultRange.y;
					}
				}
			}
		}
		// Any range crossing zero (below -0.001 and above 0) switches to differential shaders and
		// is made symmetric: -50 to 200 becomes -200 to 200.
		if (this.Differential || (this.ViewMinimum < -0.001f && this.ViewMaximum > 0f))
		{
			if (!this.Differential)
			{
				this.SwitchToDifferentialShaders();
			}
			if (Mathf.Abs(this.ViewMinimum) > this.ViewMaximum)
			{
				this.ViewMaximum = -this.ViewMinimum;
			}
			else
			{
				this.ViewMinimum = -this.ViewMaximum;
			}
		}
		if (this.PercentageMode)
		{
			this.DisplayFormat = "{0:2}%";
		}
		// Range text reads "No Objects Visible" when nothing was measured, one value when the
		// range collapsed, and otherwise "min - max".
		if (!WasValue)
		{
			this.RangeDesc = "No Objects Visible";
		}
		else
		{
			if (this.ActiveMode != null)
			{
				if (this.ViewMaximum == -1f)
				{
					this.ViewMinimum = this.ActiveMode.DefaultRange.x;
					this.ViewMaximum = this.ActiveMode.DefaultRange.y;
				}
				if (this.ViewMaximum == this.ViewMinimum)
				{
					this.ViewMinimum = this.ActiveMode.DefaultRange.x;
					this.ViewMaximum = this.ActiveMode.DefaultRange.y;
				}
			}
			if (this.ViewMaximum == this.ViewMinimum)
			{
				if (this.ViewMaximum == -1f)
				{
					this.RangeDesc = "No Objects Visible";
				}
				else if (this.DisplayFormat[0] == '|')
				{
					string[] Ops = this.DisplayFormat.Split('|');
					for (int i = 1; i < Ops.Length; i++)
					{
						string[] sp = Ops[i].Split('=');
						if (sp.Length > 1 && this.ViewMaximum.ToString() == sp[0])
						{
							this.RangeDesc = "All " + sp[1];
							break;
						}
					}
				}
				else
				{
					// Values are rounded to whole numbers before the format is applied: 1234.6
					// shows as 1235.
					this.RangeDesc = string.Format(this.DisplayFormat, string.Format("{0:0}", this.ViewMaximum));
				}
			}
			else if (this.DisplayFormat[0] == '|')
			{
				this.RangeDesc = string.Empty;
				string[] Ops2 = this.DisplayFormat.Split('|');
				for (int j = 1; j < Ops2.Length; j++)
				{
					string[] sp2 = Ops2[j].Split('=');
					if (sp2.Length > 1)
					{
						if (this.ViewMinimum.ToString() == sp2[0])
						{
							this.RangeDesc = sp2[1];
							break;
						}
					}
				}
				this.RangeDesc += " - ";
				for (int j = 1; j < Ops2.Length; j++)
				{
					string[] sp2 = Ops2[j].Split('=');
					if (sp2.Length > 1)
					{
						if (this.ViewMaximum.ToString() == sp2[0])
						{
							this.RangeDesc += sp2[1];
							break;
						}
					}
				}
			}
			else
			{
				this.RangeDesc = string.Format(this.DisplayFormat, string.Format("{0:0}", this.ViewMinimum));
				this.RangeDesc += " - ";
				this.RangeDesc += string.Format(this.DisplayFormat, string.Format("{0:0}", this.ViewMaximum));
			}
		}
		// A name change, or RefreshVisible, resolves the mode again. "None" or an empty name
		// clears it. Otherwise the named DisplayModeInfo is looked up, with "Overview" and names
		// starting with '*' built on the spot. The material rebuild waits for the flare to peak.
		if (this.OldModeName != this.ModeName || this.OldSubMode != this.SubModeName)
		{
			this.ForcedDifferential = false;
			this.DisableBoxMode();
			if (this.ModeName == string.Empty || this.ModeName == "None")
			{
				this.ActiveMode = null;
				foreach (DisplayModeLegend L in this.Legends)
				{
					L.gameObject.SetActive(false);
				}
				this.FlareTiming = new LinearTimer(0.5f);
				this.FlareTiming.Start();
				Escapable.RemoveEscapable(this);
			}
			else
			{
				// Coming from no mode, the component registers for Escape and asks SetOthers to
				// take a fresh backup.
				if (this.ActiveMode == null)
				{
					Escapable.AddEscapable(this, true);
					this.BackupNeeded = true;
					this.ForcedDifferential = false;
					this.ViewMinimum = 0f;
				}
				else
				{
					this.BackupNeeded = false;
				}
				this.ActiveMode = null;
                foreach (DisplayModeInfo DM in this.DisplayModes)
                {
                    if (DM.Name == this.ModeName)
                    {
                        this.ActiveMode = DM;
                        if (this.ActiveMode.ColourLookup != null)
                        {
                            foreach (DisplayModeLegend L in this.Legends)
                            {
                                L.gameObject.SetActive(true);
                                L.Table = this.ActiveMode.ColourLookup;
                                L.Differential = this.Differential;
                                L.Refresh();
                            }
                        }
                        else
                        {
                            foreach (DisplayModeLegend L in this.Legends)
                            {
                                L.gameObject.SetActive(false);
                            }
                        }
                        this.FlareTiming = new LinearTimer(0.5f);
                        this.FlareTiming.Start();
                        break;
                    }
                }
				// Overview is a built-in percentage mode over every variable, with a default range
				// of 0 to 100.
				if (this.ModeName == "Overview")
				{
                    DisplayModeInfo DMI = new DisplayModeInfo();
					DMI.Name = "Overview";
					DMI.RangeStyle = DisplayModeInfo.RangeType.floating;
					DMI.ScaleImage = this.DefaultScale;
					DMI.DifferentialScaleImage = this.DefaultDiffScale;
					DMI.Title = "Overview";
					DMI.DefaultRange = new Vector2(0f, 100f);
					DMI.SubModeOf = "Everything";
					this.PercentageMode = true;
					this.ActiveMode = DMI;
					this.FlareTiming = new LinearTimer(0.5f);
					this.FlareTiming.Start();
				}
				// ModeName is not empty here, because empty names took the branch above.
				if (this.ModeName[0] == '*')
				{
                    DisplayModeInfo DMI2 = new DisplayModeInfo();
					DMI2.Name = this.ModeName;
					DMI2.RangeStyle = DisplayModeInfo.RangeType.floating;
					DMI2.ScaleImage = this.DefaultScale;
					DMI2.DifferentialScaleImage = this.DefaultDiffScale;
					DMI2.Title = this.CustomSampler.Name;
					DMI2.DefaultRange = new Vector2(0f, 100f);
					DMI2.SubModeOf = string.Empty;
					DMI2.Overlay = DisplayModeInfo.OverlayMode.scale;
					this.ActiveMode = DMI2;
					this.FlareTiming = new LinearTimer(0.5f);
					this.FlareTiming.Start();
				}
				else
				{
					this.CustomSampler = null;
					this.UsingDifShaders = false;
				}
				if (this.ActiveMode == null)
				{
					Debug.LogError("No Display Mode Found With That Name");
				}
			}
			this.OldModeName = this.ModeName;
			this.OldSubMode = this.SubModeName;
		}
		// A hotkey switches straight to its mode, or turns the mode off when it is already active.
		// OldModeName is updated too, so the name-change block does not handle the same switch
		// again.
		foreach (DisplayModeInfo DM in this.DisplayModes)
		{
			if (Input.GetKeyDown(DM.Hotkey))
			{
				if (this.ActiveMode != DM)
				{
					this.FlareTiming = new LinearTimer(0.5f);
					this.FlareTiming.Start();
					if (this.ActiveMode == null)
					{
						this.BackupNeeded = true;
					}
					else
					{
						this.BackupNeeded = false;
					}
					this.ActiveMode = DM;
					this.ModeName = DM.Name;
					this.OldModeName = this.ModeName;
					if (this.ActiveMode.ColourLookup != null)
					{
						foreach (DisplayModeLegend L in this.Legends)
						{
							L.gameObject.SetActive(true);
							L.Table = this.ActiveMode.ColourLookup;
							L.Differential = this.Differential;
							L.Refresh();
						}
					}
					else
					{
						foreach (DisplayModeLegend L in this.Legends)
						{
							L.gameObject.SetActive(false);
						}
					}
				}
				else
				{
					this.FlareTiming = new LinearTimer(0.5f);
					this.FlareTiming.Start();
					this.ActiveMode = null;
					this.ModeName = "None";
					this.OldModeName = this.ModeName;
					foreach (DisplayModeLegend L in this.Legends)
					{
						L.gameObject.SetActive(false);
					}
				}
			}
		}
		// Box-mode edges are applied only while a mode is active.
		if (this.ActiveMode != null)
		{
			if (this.BoxMode && !this.WasBoxMode)
			{
				this.EnableBoxMode();
				this.WasBoxMode = true;
			}
			if (!this.BoxMode && this.WasBoxMode)
			{
				this.DisableBoxMode();
				this.WasBoxMode = false;
			}
		}
		// The flare rises to high, where BeginTransition runs (LoadingTransition guards it against
		// repeats). EndTransition then reverses the flare, and it is dropped once it is back to
		// low.
		if (this.FlareTiming == null)
		{
			return;
		}
		this.FlareTiming.Update();
		if (this.FlareTiming.State == Timer.TimerState.low)
		{
			this.FlareTiming = null;
			return;
		}
		if (this.FlareTiming.State == Timer.TimerState.high)
		{
			this.BeginTransition();
		}
	}

	/// <summary>
	/// Looks up the server property whose name matches the mode, falling back to a fixed default
	/// id, and signs a request for it. The request is downloaded unless the URL equals the last one
	/// fetched, and the text is kept in LastAdditionalData. Whatever happens, the coroutine
	/// finishes the transition.
	/// </summary>
	private IEnumerator FetchAdditionalData()
	{
		ARDIServer Srv = DataCore.GetCore().GetComponent<ARDIServer>();
		WWW Get = null;
		string UR = string.Empty;
		try
		{
			string PropID = "12";
			foreach (ARDIServer.Prop P in Srv.ARDIProperties.ToArray())
			{
				if (P.Name == this.ActiveMode.Name)
				{
					PropID = P.ID.ToString();
					break;
				}
			}
			UR = Srv.Sign("http://" + Srv.WebURL + "/api/ve/getadditional?prop=" + PropID + "&time=0");
			// A repeat of the same signed URL reuses the cached text instead of downloading it
			// again.
			if (UR == this.LastAdditionalDataURL)
			{
				Debug.Log(this.LastAdditionalData);
			}
			else
			{
				Debug.LogWarning("Checking for additional data relative to " + this.ActiveMode.Name + " - " + UR);
				Get = new WWW(UR);
			}
		}
		catch
		{
		}
		if (Get != null)
		{
			yield return Get;
			try
			{
				if (string.IsNullOrEmpty(Get.error))
				{
					this.LastAdditionalData = Get.text;
					this.LastAdditionalDataURL = UR;
				}
			}
			catch (Exception ex)
			{
				Debug.LogError("Exception loading additional data - " + ex.Message + " / " + ex.StackTrace);
			}
		}
		this.LoadingTransition = false;
		this.EndTransition();
		yield break;
	}

	/// <summary>
	/// LoadingTransition stops repeated calls while the flare is high from starting more than one
	/// fetch. Modes without AdditionalData finish at once.
	/// </summary>
	private void BeginTransition()
	{
		if (this.LoadingTransition)
		{
			return;
		}
		this.LoadingTransition = true;
		if (this.ActiveMode == null || !this.ActiveMode.AdditionalData)
		{
			this.EndTransition();
			return;
		}
		this.StartCoroutine(this.FetchAdditionalData());
	}

	/// <summary>
	/// Rebuilds the scene for the current mode. It tears down relation lines, voxels, replaced
	/// materials and AOE links, clears ToUpdate and works out ActiveVariableSet. It then scans each
	/// tagged object, giving the variable material to renderers of matching SharedVariables and
	/// adding ToUpdate entries. Objects not coloured fall back to their DisplayMode settings. At
	/// the end it resets the view range, restores box mode and reverses the flare.
	/// </summary>
	private void EndTransition()
	{
		this.LoadingTransition = false;
		if (this.ActiveMode == null)
		{
			this.Active = false;
		}
		else
		{
			this.Active = true;
		}
		if (this.RelLines != null)
		{
			foreach (GameObject GO in this.RelLines)
			{
				UnityEngine.Object.Destroy(GO);
			}
		}
		// Box mode is torn down before ToUpdate is cleared, because voxel entries live in
		// ToUpdate. It is enabled again at the end if it was on.
		bool Box = false;
		if (this.BoxMode)
		{
			Box = true;
			this.DisableBoxMode();
		}
		this.ResetOthers();
		if (this.Active)
		{
			if (this.OtherMaterial != null)
			{
				if (this.ActiveMode.ReplaceOthers)
				{
					this.SetOthers(this.OtherMaterial);
				}
			}
		}
		foreach (UpdateInfo DMU in this.ToUpdate)
		{
			if (DMU.AoE != null)
			{
				DMU.AoE = null;
			}
		}
		this.AOERenderer.enabled = false;
		foreach (AOEConnection AOC in this.AOEConnections)
		{
			UnityEngine.Object.Destroy(AOC);
		}
		this.AOEConnections.Clear();
		this.ToUpdate.Clear();
		if (this.ModeName != string.Empty && this.ModeName != "None")
		{
			this.Regions.Clear();
		}
		if (this.WasDifferential && !this.Differential)
		{
			this.SwitchToNormalShaders();
			this.ForcedDifferential = false;
			this.Differential = false;
		}
		if (this.ActiveMode != null)
		{
			if (this.ActiveMode.RangeStyle == DisplayModeInfo.RangeType.lockedrange)
			{
				this.ViewMinimum = this.ActiveMode.DefaultRange.x;
				this.ViewMaximum = this.ActiveMode.DefaultRange.y;
				if (this.ActiveMode.DefaultRange.x >= 0f)
				{
					this.ForcedDifferential = false;
				}
			}
		}
		Material UseMat = this.DefaultVariableMaterial;
		Material DefaultMatUV2 = null;
		if (this.ActiveMode != null)
		{
			if (this.ActiveMode.VariableMaterial != null)
			{
				UseMat = this.ActiveMode.VariableMaterial;
			}
			if (this.ActiveMode.VariableMaterialUV2 != null)
			{
				DefaultMatUV2 = this.ActiveMode.VariableMaterialUV2;
			}
		}
		// Set when the single active variable is an area-of-effect property on the server; the AOE
		// renderer is then enabled near the end.
		bool Single = false;
		if (this.ActiveMode != null)
		{
			if (this.ActiveMode.SubModeOf != string.Empty)
			{
				this.CustomSampler = null;
				this.UsingDifShaders = false;
				// "Everything" takes every mode name as a percentage view. "None" or "All" takes
				// every mode sharing the parent before the hyphen. A '*' name takes the sampler's
				// variable elements. Any other sub-mode takes just its own name.
				if (this.ActiveMode.SubModeOf == "Everything" || this.SubModeName == "Everything")
				{
					List<string> VarList = new List<string>();
					foreach (DisplayModeInfo DM2 in this.DisplayModes)
					{
						VarList.Add(DM2.Name);
					}
					this.ActiveVariableSet = VarList.ToArray();
					this.PercentageMode = true;
				}
				else if (this.SubModeName == "None" || this.SubModeName == "All")
				{
					// The active name is expected to contain a hyphen here, since the part after
					// it is read.
					string[] BS = this.ActiveMode.Name.Split('-');
					BS[0] = BS[0].Trim();
					BS[1] = BS[1].Trim();
					List<string> VarList2 = new List<string>();
					foreach (DisplayModeInfo DM2 in this.DisplayModes)
					{
						if (!(DM2.SubModeOf != BS[0]))
						{
							VarList2.Add(DM2.Name);
						}
					}
					this.ActiveVariableSet = VarList2.ToArray();
				}
				else if (this.ActiveMode.Name[0] == '*')
				{
					List<string> VarList3 = new List<string>();
					if (this.CustomSampler != null)
					{
						foreach (Sampler.CalcElement CE in this.CustomSampler.Elements)
						{
							if (CE.Act == Sampler.CalcElement.Action.variable)
							{
								VarList3.Add(CE.Content);
							}
						}
						this.ActiveVariableSet = VarList3.ToArray();
					}
				}
				else
				{
					this.CustomSampler = null;
					this.ActiveVariableSet = new string[1];
					this.ActiveVariableSet[0] = this.ActiveMode.Name;
					ARDIServer ArdiSrv = DataCore.GetCore().GetComponent<ARDIServer>();
					foreach (ARDIServer.Prop P2 in ArdiSrv.ARDIProperties.ToArray())
					{
						if (P2.Name == this.ActiveVariableSet[0] && P2.AreaOfEffect)
						{
							Single = true;
							break;
						}
					}
				}
			}
			else
			{
				this.UsingDifShaders = false;
				if (this.ModeName[0] == '*')
				{
					List<string> VarList3 = new List<string>();
					if (this.CustomSampler != null)
					{
						foreach (Sampler.CalcElement CE2 in this.CustomSampler.Elements)
						{
							if (CE2.Act == Sampler.CalcElement.Action.variable)
							{
								VarList3.Add(CE2.Content);
							}
						}
						this.ActiveVariableSet = VarList3.ToArray();
					}
				}
				else
				{
					this.ActiveVariableSet = new string[1];
					this.ActiveVariableSet[0] = this.ActiveMode.Name;
					ARDIServer ArdiSrv2 = DataCore.GetCore().GetComponent<ARDIServer>();
					foreach (ARDIServer.Prop P3 in ArdiSrv2.ARDIProperties.ToArray())
					{
						if (P3.Name == this.ActiveVariableSet[0] && P3.AreaOfEffect)
						{
							Single = true;
							break;
						}
					}
				}
			}
		}
		this.CustomSamplerEnabled = false;
		if (this.ActiveMode != null && this.ActiveMode.Name[0] == '*')
		{
			this.CustomSamplerEnabled = true;
		}
		DisplayComplexData CD = null;
		RelationshipDetails RD = DataCore.GetCore().GetComponent<RelationshipDetails>();
		List<string> UseRelationships = new List<string>();
		List<AOEBake> AOEBakes = new List<AOEBake>();
		// Collects relationships whose flow variables include an active variable, adding a
		// relationship once per matching flow variable.
		for (int Pos2 = 0; Pos2 < RD.Relationships.Length; Pos2++)
		{
			if (RD.Relationships[Pos2].FlowVariables != null)
			{
				foreach (string FV in RD.Relationships[Pos2].FlowVariables)
				{
					bool Found = false;
					foreach (string V5 in this.ActiveVariableSet)
					{
						if (V5 == FV)
						{
							Found = true;
							break;
						}
					}
					if (Found)
					{
						UseRelationships.Add(RD.Relationships[Pos2].Name);
					}
				}
			}
		}
		this.ActiveVariables = false;
		for (int Pos3 = 0; Pos3 < this.List.Length; Pos3++)
		{
			CD = null;
            GameObject[] Parts = ShaderHistory.FindParts(this.List[Pos3].gameObject);
			if (Parts == null)
			{
				Debug.Log("No parts could be found for " + this.List[Pos3].gameObject.name);
			}
			else
			{
				List<Renderer> Rc2 = new List<Renderer>();
				foreach (GameObject GO2 in Parts)
				{
					Renderer R = GO2.GetComponent<Renderer>();
					if (R != null)
					{
						Rc2.Add(R);
					}
				}
				// When the object's own parts have no renderer, the parts of its first child
				// renderer are tried instead; objects still without renderers are skipped.
				if (Rc2.Count == 0)
				{
					Renderer[] RCs2 = this.List[Pos3].gameObject.GetComponentsInChildren<Renderer>();
					Parts = ShaderHistory.FindParts(RCs2[0].gameObject);
					foreach (GameObject GO3 in Parts)
					{
						Renderer R2 = GO3.GetComponent<Renderer>();
						if (R2 != null)
						{
							Rc2.Add(R2);
						}
					}
				}
				if (Rc2.Count == 0)
				{
					continue;
				}
				this.PercentageMode = false;
				Texture UseTex = null;
				if (this.ActiveMode != null)
				{
					UseTex = this.ActiveMode.ScaleImage;
					if (this.Differential)
					{
						UseTex = this.ActiveMode.DifferentialScaleImage;
					}
				}
				SharedVariable[] SV = null;
				// A comparison sampler only checks objects whose parent is a scene root. It first
				// looks for all its properties in child SharedVariables, then in a
				// DisplayComplexData. Objects offering neither are skipped.
				if (this.CustomSampler != null && this.CustomSampler.intcomparison)
				{
					if (this.List[Pos3].transform.parent.parent == null)
					{
						SV = this.List[Pos3].GetComponentsInChildren<SharedVariable>();
						if (!this.CustomSampler.AllPropertiesPresent(ref SV))
						{
							CD = this.List[Pos3].GetComponent<DisplayComplexData>();
							if (CD == null)
							{
								continue;
							}
							if (!this.CustomSampler.AllPropertiesPresent(ref CD))
							{
								continue;
							}
						}
					}
				}
				else
				{
					SV = this.List[Pos3].GetComponents<SharedVariable>();
				}
				if (SV == null && CD == null)
				{
					continue;
				}
				// A complex-data object gets one entry with no renderer, and UpdateAssetVis reads
				// its own minimum and maximum.
				if (CD != null)
				{
                    this.ToUpdate.Add(new UpdateInfo((Renderer)null, CD));
				}
				else if (SV != null && this.ActiveMode != null)
				{
					bool VIS = false;
					List<SharedVariable> Rel = new List<SharedVariable>();
					// Keeps the object's variables whose names are in the active set. VIS notes
					// whether any of them is visible; that becomes PrimaryMeasurement, so only
					// those entries feed the high and low statistics.
					foreach (SharedVariable SV2 in SV)
					{
						foreach (string V7 in this.ActiveVariableSet)
						{
							if (!(V7 != SV2.Name))
							{
								Rel.Add(SV2);
								if (SV2.Visible)
								{
									VIS = true;
								}
								break;
							}
						}
					}
					if (Rel.Count > 0)
					{
						// The renderer list is rebuilt from the parts of each matching variable's
						// object, visiting each object once. UV2 modes colour only the variable's
						// own object.
						Rc2.Clear();
						List<GameObject> Rels = new List<GameObject>();
						foreach (SharedVariable SV3 in Rel)
						{
							if (!Rels.Contains(SV3.gameObject))
							{
								Rels.Add(SV3.gameObject);
								Parts = ShaderHistory.FindParts(SV3.gameObject);
								if (this.ActiveMode != null && this.ActiveMode.VariableMaterialUV2 != null)
								{
									Parts = new GameObject[1];
									Parts[0] = SV3.gameObject;
								}
								foreach (GameObject GO3 in Parts)
								{
									Renderer R3 = GO3.GetComponent<Renderer>();
									if (R3 != null)
									{
										Rc2.Add(R3);
									}
								}
							}
						}
						Material UseMat2 = UseMat;
						if (DefaultMatUV2 != null)
						{
							UseMat2 = DefaultMatUV2;
						}
						// The scale texture is set on the shared material before it is assigned.
						UseMat2.SetTexture("_Response", UseTex);
						foreach (Renderer R4 in Rc2)
						{
							for (int j7 = 0; j7 < R4.materials.Length; j7++)
							{
								if (DefaultMatUV2 != null)
								{
                                    MeshFilter MF = R4.gameObject.GetComponent<MeshFilter>();
									if (MF.sharedMesh.uv2.Length == 0)
									{
										this.GenerateLevelUVMap(R4);
									}
								}
								ShaderHistory.AssignMaterial(R4.gameObject, UseMat2, this, true, 50, false, false);
							}
							this.GetRegion(R4.transform);
							// When the mode does not replace other objects, coloured renderers are
							// recorded in OtherObjects so that ResetOthers restores them later.
							if (!this.ActiveMode.ReplaceOthers)
							{
								if (this.OtherObjects == null)
								{
									this.OtherObjects = new List<OtherObject>();
								}
								this.OtherObjects.Add(new OtherObject(R4.gameObject, R4));
							}
							// Coloured renderers neither cast nor receive shadows.
							R4.receiveShadows = false;
							R4.shadowCastingMode = ShadowCastingMode.Off;
						}
                        this.ToUpdate.Add(new UpdateInfo(Rc2.ToArray(), Rel));
						this.ToUpdate[this.ToUpdate.Count - 1].HadShadows = true;
						this.ToUpdate[this.ToUpdate.Count - 1].AoE = this.List[Pos3].GetComponent<AreaOfEffect>();
						this.ToUpdate[this.ToUpdate.Count - 1].HadCollider = true;
						if (this.CustomSampler != null && this.CustomSampler.intcomparison)
						{
							// Comparison samplers compile an expression over the entry's
							// variables, which UpdateAssetVis reads instead of the first variable.
							this.ToUpdate[this.ToUpdate.Count - 1].SEx = this.CustomSampler.BuildExpression(ref Rel);
						}
						bool ForceVis = true;
						if (!VIS)
						{
							ForceVis = false;
						}
						this.ToUpdate[this.ToUpdate.Count - 1].PrimaryMeasurement = ForceVis;
						this.ActiveVariables = true;
						// Texture-sliding modes pick up a per-object SlideScaling factor; when
						// several renderers have one, the last one wins.
						if (this.ActiveMode.Slide != DisplayModeInfo.TextureSlide.none)
						{
							foreach (Renderer Vis in Rc2.ToArray())
							{
								SlideScaling SS = Vis.gameObject.GetComponent<SlideScaling>();
								if (SS != null)
								{
									this.ToUpdate[this.ToUpdate.Count - 1].SlidingScale = SS.Scale;
								}
							}
						}
					}
				}
				else if (SV != null)
				{
					bool Found2 = false;
					foreach (UpdateInfo UI in this.ToUpdate)
					{
						SharedVariable[] sv = SV;
						foreach (SharedVariable SV4 in sv)
						{
							if (SV4 == UI.V[0])
							{
								Found2 = true;
								if (UI.HadShadows)
								{
									foreach (Renderer R5 in Rc2.ToArray())
									{
										R5.receiveShadows = true;
										R5.castShadows = true;
									}
								}
								break;
							}
						}
					}
					if (!Found2)
					{
						foreach (Renderer R6 in Rc2.ToArray())
						{
							R6.receiveShadows = true;
							R6.castShadows = true;
						}
					}
				}
				DisplayMode[] Displays = this.List[Pos3].GetComponents<DisplayMode>();
				DisplayMode FinalDM = null;
				if (Displays == null || Displays.Length == 0)
				{
					continue;
				}
				bool Clear = false;
				// With no mode, every recorded region is re-enabled recursively and forgotten, and
				// each object is returned to its normal look.
				if (this.ModeName == string.Empty || this.ModeName == "None")
				{
					Clear = true;
					foreach (RegionInfo RI in this.Regions)
					{
						if (!RI.Region.enabled)
						{
							this.Activate(RI.Region.gameObject, true);
						}
					}
					this.Regions.Clear();
					this.OldIndicatorState = false;
				}
				else
				{
					// A DisplayMode named "*" is the fallback for any mode. An enabled component
					// with the exact mode name wins, stops the search and registers its regions.
					// Objects with no usable component are skipped.
					foreach (DisplayMode DM3 in Displays)
					{
						if (DM3.Name == "*")
						{
							FinalDM = DM3;
						}
						if (DM3.Name == this.ModeName && DM3.enabled)
						{
							FinalDM = DM3;
							foreach (Renderer R7 in Rc2)
							{
								this.GetRegion(R7.transform);
							}
							break;
						}
					}
					if (FinalDM == null)
					{
						continue;
					}
				}
				// Reached only in the no-mode case, where the first DisplayMode supplies the
				// normal settings.
				if (FinalDM == null)
				{
					Clear = true;
					FinalDM = Displays[0];
				}
				// Restores the normal look. Alternate-only renderers are hidden, normal-only
				// renderers and their behaviours are enabled, and when the DisplayMode has a
				// material, its first normal material is reapplied through ShaderHistory.
				if (Clear)
				{
					if (this.BoxMode)
					{
						this.DisableBoxMode();
					}
					foreach (Renderer Vis2 in Rc2.ToArray())
					{
						Vis2.receiveShadows = true;
						if (FinalDM.Visible == DisplayMode.Visibility.alternateonly)
						{
							Vis2.enabled = false;
						}
						if (FinalDM.Visible == DisplayMode.Visibility.normalonly)
						{
							Vis2.enabled = true;
						}
						if (FinalDM.Mat != null)
						{
							ShaderHistory.AssignMaterial(Vis2.gameObject, FinalDM.Normal[0], this, true, 50, true, false);
						}
						if (FinalDM.Visible == DisplayMode.Visibility.normalonly)
						{
							if (FinalDM.Visible == DisplayMode.Visibility.alternateonly)
							{
								Vis2.enabled = true;
							}
							foreach (MonoBehaviour MB2 in FinalDM.ActiveBehaviours)
							{
								MB2.enabled = true;
							}
						}
						else
						{
							if (FinalDM.Visible == DisplayMode.Visibility.alternateonly)
							{
								Vis2.enabled = false;
							}
							if (FinalDM.ActiveBehaviours != null)
							{
								foreach (MonoBehaviour MB2 in FinalDM.ActiveBehaviours)
								{
									MB2.enabled = false;
								}
							}
						}
					}
				}
				else
				{
					foreach (Renderer Vis3 in Rc2.ToArray())
					{
						Texture UseTex2 = this.ActiveMode.ScaleImage;
						if (this.Differential)
						{
							UseTex2 = this.ActiveMode.DifferentialScaleImage;
						}
						if (FinalDM.Mat != null)
						{
							ShaderHistory.AssignMaterial(Vis3.gameObject, FinalDM.Mat, this, true, 50, FinalDM.IncludeChildren, false);
							for (int j2 = 0; j2 < Vis3.materials.Length; j2++)
							{
                                Material Mat = Vis3.materials[j2];
								Mat.SetTexture("_Response", UseTex2);
							}
							FinalDM.Mat.SetFloat("_Flare", 1f);
						}
						Vis3.receiveShadows = FinalDM.ShowShadows;
						if (FinalDM.Visible == DisplayMode.Visibility.normalonly)
						{
							Vis3.enabled = false;
							foreach (MonoBehaviour MB2 in FinalDM.ActiveBehaviours)
							{
								MB2.enabled = false;
							}
						}
						else
						{
							Vis3.enabled = true;
							if (FinalDM.ActiveBehaviours != null)
							{
								foreach (MonoBehaviour MB2 in FinalDM.ActiveBehaviours)
								{
									MB2.enabled = true;
								}
							}
						}
					}
				}
			}
		}
		// For an area-of-effect variable, the AOE renderer is enabled with the mode's scale
		// texture, or the default one when the mode has none.
		if (Single)
		{
			foreach (AOEBake AB in AOEBakes)
			{
                AreaOfEffect Org = AB.Origin.GetComponent<AreaOfEffect>();
				AreaOfEffect Trg = AB.Destination.GetComponent<AreaOfEffect>();
				if (Org == null)
				{
					Org = AB.Origin.GetComponentInChildren<AreaOfEffect>();
				}
				if (Trg == null)
				{
					Trg = AB.Destination.GetComponentInChildren<AreaOfEffect>();
				}
				if (Org != null)
				{
                    AOEConnection Conn = Org.gameObject.AddComponent<AOEConnection>();
					Conn.Target = Trg;
					this.AOEConnections.Add(Conn);
				}
			}
			if (this.ActiveMode.ScaleImage == null)
			{
				this.AOERenderer.ResponseTexture = this.DefaultScale;
			}
			else
			{
				this.AOERenderer.ResponseTexture = this.ActiveMode.ScaleImage;
			}
			this.AOERenderer.enabled = true;
		}
		if (this.ActiveMode != null)
		{
			// -1 at both ends tells Update to adopt the next measured extremes directly rather
			// than easing toward them.
			this.ViewMinimum = -1f;
			this.ViewMaximum = -1f;
			this.LowPoint = -1;
			this.HighPoint = -1;
			this.DisplayLogo = true;
			if (this.Differential)
			{
				this.SwitchToDifferentialShaders();
			}
			if (Box)
			{
				this.EnableBoxMode();
			}
		}
		else
		{
			this.DisplayLogo = false;
		}
		if (this.ActiveMode != null)
		{
			if (this.ActiveVariableSet == null)
			{
				this.ActiveVariableSet = new string[1];
				this.ActiveVariableSet[0] = this.ActiveMode.Name;
			}
			string[] ActiveVariableSet2;
			if (this.ActiveMode.SubModeOf != string.Empty && (this.SubModeName == "None" || this.SubModeName == "All"))
			{
				string[] BS2 = this.ActiveMode.Name.Split('-');
				BS2[0] = BS2[0].Trim();
				BS2[1] = BS2[1].Trim();
				List<string> VarList4 = new List<string>();
				foreach (DisplayModeInfo DM4 in this.DisplayModes)
				{
					if (!(DM4.SubModeOf != BS2[0]))
					{
						VarList4.Add(DM4.Name);
					}
				}
				ActiveVariableSet2 = VarList4.ToArray();
			}
			else
			{
				ActiveVariableSet2 = new string[]
				{
					this.ActiveMode.Name
				};
			}
		}
		this.InTransition = false;
		// Reversing the flare fades it back out; Update drops it once it reaches low.
		this.FlareTiming.Reverse();
	}

	/// <summary>
	/// Changing this while voxels exist rebuilds them, so bar heights are applied or removed on the
	/// next pass.
	/// </summary>
	public bool BarchartMode
	{
		get
		{
			return this.m_BarchartMode;
		}
		set
		{
			this.m_BarchartMode = value;
			if (this.Voxels.Count > 0)
			{
				this.DisableBoxMode();
				this.EnableBoxMode();
			}
		}
	}

	/// <summary>
	/// Processes a window of ToUpdate entries. Each value becomes a 0..1 level over the view range,
	/// written to every material as _Level, or as a tint in lookup modes. It also drives AOE,
	/// sliding textures and bar heights. Visible primary extremes and the largest on-screen object
	/// are recorded. Returns whether any visible value was recorded; entries that throw are removed
	/// afterwards.
	/// </summary>
	private bool UpdateAssetVis(float ViewSpan)
	{
		bool WasStatisticRecorded = false;
		this.ClosestToCamera = null;
		float ClosestDist = -9999f;
		// Comparing against the last call's range detects a moved range, which forces every entry
		// to be rewritten.
		if (this.LastViewMin != this.ViewMinimum)
		{
			this.RangeChange = true;
		}
		if (this.LastViewMax != this.ViewMaximum)
		{
			this.RangeChange = true;
		}
		this.LastViewMin = this.ViewMinimum;
		this.LastViewMax = this.ViewMaximum;
		Camera MainCam = Camera.main;
		// A zero span is treated as 1, so the level division has a non-zero divisor.
		if (ViewSpan == 0f)
		{
			ViewSpan = 1f;
		}
		List<UpdateInfo> Bin = new List<UpdateInfo>();
		if (this.ToUpdate.Count > 0)
		{
			int Total = this.ToUpdate.Count;
			int Num = Total;
			if (this.LastUIUpdate >= Total)
			{
				this.LastUIUpdate = 0;
			}
			// Round-robin window. With 1200 entries and PerFrame 500, successive frames cover 0 to
			// 499, then 500 to 999, then 1000 to 1199 wrapping on to 0 to 299; the next window
			// then starts at 300. With PerFrame entries or fewer, every entry is processed each
			// frame.
			if (Total > this.PerFrame)
			{
				Num = this.LastUIUpdate + this.PerFrame;
				if (Num > Total)
				{
					Num -= Total;
				}
			}
			else
			{
				this.LastUIUpdate = 0;
			}
			int sp = this.LastUIUpdate - 1;
			while (true)
			{
				sp++;
				if (sp == Num)
				{
					break;
				}
				if (sp >= Total)
				{
					sp = 0;
				}
				UpdateInfo Inf = this.ToUpdate[sp];
				float Value;
				if (this.CustomSamplerEnabled)
				{
					Value = Inf.SEx.GetValue();
				}
				else
				{
					// An entry whose variable cannot be read is skipped this frame and keeps its
					// LastValue; NaN counts as 0.
					try
					{
						Value = Inf.V[0].AsFloat;
					}
					catch
					{
						continue;
					}
					if (float.IsNaN(Value))
					{
						Value = 0f;
					}
					if (this.PercentageMode)
					{
						// Percentage of the variable's own range: 30 on a variable ranging 0 to 60
						// becomes 50.
						Value = (Value - Inf.V[0].Minimum) / (Inf.V[0].Maximum - Inf.V[0].Minimum) * 100f;
					}
				}
				// A complex-data entry reports its own minimum and maximum, and gets the view
				// range pushed to it when that range differs. It then returns true at once, ending
				// this pass.
				if (Inf.CD != null)
				{
					foreach (Renderer Val in Inf.R)
					{
						if (Val.isVisible)
						{
							if (Inf.CD.Minimum < this.LowValue)
							{
								this.LowPos = Inf.CD.transform.position;
								this.LowPoint = sp;
								this.LowValue = Inf.CD.Minimum;
							}
							if (Inf.CD.Maximum > this.HighValue)
							{
								this.HighPos = Inf.CD.transform.position;
								this.HighPoint = sp;
								this.HighValue = Inf.CD.Maximum;
							}
							this.DisplayFormat = Inf.CD.Format;
							WasStatisticRecorded = true;
							if (Inf.CD.ViewMinimum != this.ViewMinimum || Inf.CD.ViewMaximum != this.ViewMaximum)
							{
								Inf.CD.UpdateRequired();
								Inf.CD.ViewMinimum = this.ViewMinimum;
								Inf.CD.ViewMaximum = this.ViewMaximum;
							}
						}
					}
					return true;
				}
				float CEOn = 0f;
				// Example level: 1100 over 800 to 2000 gives 0.25. In differential mode the level
				// is value / ViewMaximum / 2 + 0.5. Over -200 to 200, a value of -100 gives 0.25
				// and zero sits at 0.5.
				float Scale = (Value - this.ViewMinimum) / ViewSpan;
				if (this.Differential)
				{
					Scale = Value / this.ViewMaximum / 2f + 0.5f;
				}
				if (this.ActiveMode != null && this.Clipped)
				{
					if (Scale < 0f)
					{
						CEOn = Mathf.Abs(Scale * 5f);
						CEOn = Mathf.Clamp(CEOn, 0f, 1f);
					}
					if (Scale > 0f)
					{
						CEOn = (Scale - 1f) * 5f;
						CEOn = Mathf.Clamp(CEOn, 0f, 1f);
					}
					if (CEOn > 0.9f)
					{
						CEOn = 0.9f;
					}
				}
				// Materials are rewritten only when the value changed or the range moved.
				bool NeedUpdate = true;
				if (Inf.LastValue == Value)
				{
					NeedUpdate = false;
				}
				if (this.RangeChange)
				{
					NeedUpdate = true;
				}
				try
				{
					foreach (Renderer Val in Inf.R)
					{
						if (Val.isVisible)
						{
							// Tracks the renderer with the biggest on-screen bounds diagonal,
							// which Update uses for automatic box mode. Voxel entries measure the
							// first renderer of the entry they stand for.
							if (Inf.VoxelFor == null)
							{
								Vector3 MinV = MainCam.WorldToScreenPoint(Val.bounds.min);
								Vector3 MaxV = MainCam.WorldToScreenPoint(Val.bounds.max);
								Vector3 Diff = new Vector3(MaxV.x - MinV.x, MaxV.y - MinV.y, MaxV.z - MinV.z);
								float InDist = Diff.magnitude;
								if (InDist > ClosestDist)
								{
									ClosestDist = InDist;
									this.ClosestToCamera = Val.gameObject;
								}
							}
							else
							{
								Vector3 MinV = MainCam.WorldToScreenPoint(Inf.VoxelFor.R[0].bounds.min);
								Vector3 MaxV = MainCam.WorldToScreenPoint(Inf.VoxelFor.R[0].bounds.max);
								Vector3 Diff = new Vector3(MaxV.x - MinV.x, MaxV.y - MinV.y, MaxV.z - MinV.z);
								float InDist = Diff.magnitude;
								if (InDist > ClosestDist)
								{
									ClosestDist = InDist;
									this.ClosestToCamera = Inf.VoxelFor.R[0].gameObject;
								}
							}
							if (Inf.PrimaryMeasurement)
							{
								Vector3 ScreenPos = MainCam.WorldToScreenPoint(Val.transform.position);
								// Only points in front of the camera count toward the extremes.
								if (ScreenPos.z >= 0f)
								{
									if (Value > this.HighValue)
									{
										this.HighValue = Value;
										this.HighPoint = sp;
										this.HighPos = ScreenPos;
										this.HighValueItem = Val.gameObject;
									}
									if (Value < this.LowValue)
									{
										this.LowValue = Value;
										this.LowPoint = sp;
										this.LowPos = ScreenPos;
										this.LowValueItem = Val.gameObject;
									}
									WasStatisticRecorded = true;
								}
							}
						}
						if (NeedUpdate)
						{
							for (int Vs = 0; Vs < Val.materials.Length; Vs++)
							{
								// Lookup modes tint instead. In differential display, any nonzero
								// difference is red and zero is green. Otherwise the value's
								// integer part picks the colour from the table, and a failed
								// lookup gives black.
								if (this.ActiveMode != null && this.ActiveMode.ColourLookup != null)
								{
									try
									{
										if (this.Differential)
										{
											if (Value != 0f)
											{
												Val.materials[Vs].SetColor("_Tint", Color.red);
											}
											else
											{
												Val.materials[Vs].SetColor("_Tint", Color.green);
											}
										}
										else
										{
											Val.materials[Vs].SetColor("_Tint", this.ActiveMode.ColourLookup.Get((int)Value));
										}
									}
									catch (Exception)
									{
										Val.materials[Vs].SetColor("_Tint", Color.black);
									}
								}
								else
								{
									// _Saturation is set only on shaders that declare it.
									Val.materials[Vs].SetFloat("_Level", Scale);
									if (Val.materials[Vs].HasProperty("_Saturation"))
									{
										Val.materials[Vs].SetFloat("_Saturation", CEOn);
									}
								}
							}
							if (Inf.AoE)
							{
								Inf.AoE.Value = Scale;
							}
							if (this.ActiveMode != null && this.ActiveMode.Slide != DisplayModeInfo.TextureSlide.none)
							{
								// Slide speed is SlideScale times the entry's factor, divided by
								// the renderer's bounds extent, so larger objects slide more
								// slowly. Y sliding is scaled by deltaTime, while X sliding adds
								// the raw amount each frame; both wrap with % 1.
								float SSc = this.ActiveMode.SlideScale * Inf.SlidingScale;
								SSc /= Val.bounds.extents.magnitude;
								Vector2 Off = Val.material.GetTextureOffset("_MainTex");
								if (this.ActiveMode.Slide == DisplayModeInfo.TextureSlide.yaxis)
								{
									float OffSlide = Value * SSc * Time.deltaTime;
									Vector2 NewOff = new Vector2(Off.x, (Off.y - OffSlide) % 1f);
									Val.material.SetTextureOffset("_MainTex", NewOff);
								}
								if (this.ActiveMode.Slide == DisplayModeInfo.TextureSlide.xaxis)
								{
									float OffSlide2 = Value * SSc;
									Val.material.SetTextureOffset("_MainTex", new Vector2((Off.x + OffSlide2) % 1f, Off.y));
								}
							}
							if (Inf.VoxelFor != null)
							{
								// Bar-chart voxels stretch their height to level times
								// BarchartMaxHeight: level 0.5 with the default 8 gives 4.
								if (this.m_BarchartMode)
								{
									float Height = Scale * this.BarchartMaxHeight;
									Vector3 Sz = Inf.R[0].gameObject.transform.localScale;
									Inf.R[0].gameObject.transform.localScale = new Vector3(Sz.x, Height, Sz.z);
								}
							}
						}
					}
				}
				catch (Exception E)
				{
					Debug.Log(E.Message);
					// A failing entry is binned and removed after the loop, so the indices the
					// window walks through stay valid.
					Bin.Add(Inf);
				}
				Inf.LastValue = Value;
			}
			this.LastUIUpdate = Num;
			if (this.LastUIUpdate == Total)
			{
				this.LastUIUpdate = 0;
			}
		}
		foreach (UpdateInfo DMU in Bin)
		{
			this.ToUpdate.Remove(DMU);
		}
		return WasStatisticRecorded;
	}

	/// <summary>
	/// Returns the nearest Identity marked Searchable on G or its ancestors, or null.
	/// </summary>
	private Identity GetSearchableIdent(GameObject G)
	{
		Identity I = G.GetComponent<Identity>();
		if (I != null)
		{
			if (I.Searchable)
			{
				return I;
			}
		}
		if (G.transform.parent == null)
		{
			return null;
		}
		return this.GetSearchableIdent(G.transform.parent.gameObject);
	}

	/// <summary>
	/// Returns the Identity closest to the root along G's ancestry, meaning the last one found
	/// while walking up, or null.
	/// </summary>
	private Identity GetBaseIdent(GameObject G)
	{
		Identity Last = null;
		for (Transform Trans = G.transform; Trans != null; Trans = Trans.parent)
		{
            Identity I = Trans.gameObject.GetComponent<Identity>();
			if (I != null)
			{
				Last = I;
			}
		}
		return Last;
	}

	/// <summary>
	/// For each entry whose first variable is not voxelised yet, voxifies the root object for each
	/// of its renderers. The root is the outermost Identity, or the renderer itself. Total is fixed
	/// before the loop, so voxel entries appended by Voxify are never voxelised themselves.
	/// </summary>
	private void EnableBoxMode()
	{
		if (!this.m_Voxelise)
		{
			return;
		}
		Debug.Log("All objects are distant - enabling Voxel mode...");
		this.AlreadyVoxed = new List<SharedVariable>();
		int Total = this.ToUpdate.Count;
		for (int I = 0; I < Total; I++)
		{
			if (!this.AlreadyVoxed.Contains(this.ToUpdate[I].V[0]))
			{
				foreach (Renderer Part in this.ToUpdate[I].R)
				{
                    // The root is found from the entry's first renderer, so with an Identity
                    // present every renderer of the entry resolves to the same root.
                    Identity IDB = this.GetBaseIdent(this.ToUpdate[I].R[0].gameObject);
					GameObject Root = Part.gameObject;
					if (IDB != null)
					{
						Root = IDB.gameObject;
					}
					try
					{
						if (Root.activeInHierarchy)
						{
							this.Voxify(Root, this.ToUpdate[I]);
						}
					}
					catch (Exception E)
					{
						Debug.Log("Voxification Failed - " + E.Message + " / " + E.StackTrace);
					}
				}
			}
		}
	}

	/// <summary>
	/// Hides an object's visible renderers and replaces them with cubes coloured by the matching
	/// variables. With one variable, a single cube is placed over the local bounds. Otherwise there
	/// is one slab per variable along the axis where the variables' positions spread most, ordered
	/// by position. Each cube gets its own ToUpdate entry linked through VoxelFor.
	/// </summary>
	private void Voxify(GameObject G, UpdateInfo TI)
	{
		// Objects must be on a layer in OnlyVoxelAssetsOn, and objects on layer 14 are skipped as
		// well.
		if ((1 << G.layer & this.OnlyVoxelAssetsOn.value) == 0)
		{
			return;
		}
		if (G.layer == 14)
		{
			return;
		}
		if (G == this.LastConverted)
		{
			return;
		}
		VoxDetails VD = new VoxDetails();
		Vector3 Min = new Vector3(99999f, 99999f, 99999f);
		Vector3 Max = new Vector3(-99999f, -99999f, -99999f);
		Renderer[] Children = G.GetComponentsInChildren<Renderer>();
		foreach (Renderer R in Children)
		{
			// Only enabled renderers that are not on layer 14 and are not already named "Voxel"
			// are hidden and measured.
			if (R.gameObject.layer != 14)
			{
				if (R.enabled)
				{
					if (!R.gameObject.name.Contains("Voxel"))
					{
						VD.ActiveRenderers.Add(R);
					}
				}
			}
		}
		// Bounds are taken in G's local space, so cubes parented to G line up with it.
		VD.CalculateLocal(G);
		Bounds B = VD.Bnds;
		Vector3 Size = Max - Min;
		Vector3 PScale = G.transform.lossyScale;
		Size.x /= PScale.x;
		Size.y /= PScale.y;
		Size.z /= PScale.z;
		if (this.ActiveMode != null)
		{
			if (this.ActiveMode.SubModeOf != string.Empty)
			{
				if (this.SubModeName == "None" || this.SubModeName == "All")
				{
					string[] BS = this.ActiveMode.Name.Split('-');
					BS[0] = BS[0].Trim();
					BS[1] = BS[1].Trim();
					List<string> VarList = new List<string>();
					foreach (DisplayModeInfo DM in this.DisplayModes)
					{
						if (!(DM.SubModeOf != BS[0]))
						{
							VarList.Add(DM.Name);
						}
					}
					this.ActiveVariableSet = VarList.ToArray();
				}
				else
				{
					this.ActiveVariableSet = new string[1];
					this.ActiveVariableSet[0] = this.ActiveMode.Name;
				}
			}
			else
			{
				this.ActiveVariableSet = new string[1];
				this.ActiveVariableSet[0] = this.ActiveMode.Name;
			}
		}
		// Starts with the entry's own variable unless already voxelised, then adds other
		// active-set variables found on G's renderers, leaving out DependentVariable types.
		List<VoxMatch> VoxVars = new List<VoxMatch>();
		if (!this.AlreadyVoxed.Contains(TI.V[0]))
		{
			VoxVars.Add(new VoxMatch(TI.V[0]));
		}
		foreach (Renderer R2 in Children)
		{
			SharedVariable[] SV = R2.gameObject.GetComponents<SharedVariable>();
			foreach (SharedVariable V in SV)
			{
				if (!(V == TI.V[0]))
				{
					bool OK = false;
					foreach (string V2 in this.ActiveVariableSet)
					{
						if (V2 == V.Name)
						{
							OK = true;
							break;
						}
					}
					if (OK)
					{
						if (!(V.GetType().Name == "DependentVariable"))
						{
							VoxVars.Add(new VoxMatch(V));
						}
					}
				}
			}
		}
		foreach (Renderer R3 in VD.ActiveRenderers)
		{
			if (!R3.gameObject.name.Contains("Voxel"))
			{
				ShaderHistory.Hide(R3.gameObject, this, false, 800);
			}
		}
		if (VoxVars.Count == 1)
		{
			GameObject NewCube = GameObject.CreatePrimitive(PrimitiveType.Cube);
			NewCube.transform.parent = G.transform;
			NewCube.transform.localScale = B.extents;
			NewCube.transform.localRotation = Quaternion.identity;
			NewCube.transform.localPosition = B.center;
			NewCube.GetComponent<Renderer>().material = TI.R[0].material;
			NewCube.name = "Voxel";
			NewCube.layer = G.layer;
            UpdateInfo DMU = new UpdateInfo(NewCube.GetComponent<Renderer>(), VoxVars[0].Var);
			DMU.SlidingScale = 0f;
			DMU.VoxelFor = TI;
			this.ToUpdate.Add(DMU);
			VD.Voxel = NewCube;
			VD.UI = DMU;
			this.Voxels.Add(VD);
		}
		else
		{
			Vector3 P = B.center;
			Size = B.extents * 2f;
			Vector3 Direction = Vector3.zero;
			Vector3 Sum = new Vector3(0f, 0f, 0f);
			for (int l = 0; l < VoxVars.Count; l++)
			{
				Renderer R4 = VoxVars[l].Var.gameObject.GetComponent<Renderer>();
				if (!(R4 == null))
				{
					// Slab axis: the mean local position of the variables' renderers is found,
					// then the absolute deviations are summed per axis. Variables stacked at y =
					// 0, 3 and 6 spread only on y, so the slabs split the height.
					Sum += G.transform.InverseTransformPoint(R4.gameObject.transform.position);
				}
			}
			Sum /= VoxVars.Count;
			for (int l = 0; l < VoxVars.Count; l++)
			{
				Renderer R5 = VoxVars[l].Var.gameObject.GetComponent<Renderer>();
				if (!(R5 == null))
				{
					Vector3 D = G.transform.InverseTransformPoint(R5.gameObject.transform.position) - Sum;
					Direction += new Vector3(Mathf.Abs(D.x), Mathf.Abs(D.y), Mathf.Abs(D.z));
				}
			}
			Direction = new Vector3(Mathf.Abs(Direction.x), Mathf.Abs(Direction.y), Mathf.Abs(Direction.z));
			int Axis = 0;
			if (Direction.y > Direction.x && Direction.y > Direction.z)
			{
				Axis = 1;
			}
			if (Direction.z > Direction.x && Direction.z > Direction.y)
			{
				Axis = 2;
			}
			Vector3 Thickness = Vector3.zero;
			Vector3 NewSize = Vector3.one;
			float Seg = 1f;
			if (Axis == 0)
			{
				// Each slab takes an equal share of the bounds: a height of 6 with three variables
				// gives slabs 2 high.
				Seg = (B.max.x - B.min.x) / VoxVars.Count;
				P.x = B.min.x;
				Thickness.x = Seg;
				NewSize = new Vector3(Seg, Size.y, Size.z);
				for (int M = 0; M < VoxVars.Count; M++)
				{
					Vector3 L = G.transform.InverseTransformPoint(VoxVars[M].Var.gameObject.transform.position);
					VoxVars[M].Distance = L.x;
				}
			}
			if (Axis == 1)
			{
				Seg = (B.max.y - B.min.y) / VoxVars.Count;
				P.y = B.min.y;
				Thickness.y = Seg;
				NewSize = new Vector3(Size.x, Seg, Size.z);
				for (int N = 0; N < VoxVars.Count; N++)
				{
					Vector3 W = G.transform.InverseTransformPoint(VoxVars[N].Var.gameObject.transform.position);
					VoxVars[N].Distance = W.y;
				}
			}
			if (Axis == 2)
			{
				Seg = (B.max.z - B.min.z) / VoxVars.Count;
				P.z = B.min.z;
				Thickness.z = Seg;
				NewSize = new Vector3(Size.x, Size.y, Seg);
				for (int N = 0; N < VoxVars.Count; N++)
				{
					Vector3 W = G.transform.InverseTransformPoint(VoxVars[N].Var.gameObject.transform.position);
					VoxVars[N].Distance = W.z;
				}
			}
			// VoxMatch sorts by Distance, so slabs run from the lowest to the highest coordinate
			// along the axis.
			VoxVars.Sort();
			Vector3 Half = new Vector3(Thickness.x / 2f, Thickness.y / 2f, Thickness.z / 2f);
			for (int O = 0; O < VoxVars.Count; O++)
			{
				GameObject NewCube2 = GameObject.CreatePrimitive(PrimitiveType.Cube);
				NewCube2.GetComponent<BoxCollider>().enabled = false;
				// P advances half a slab before and after each cube, so cube centres sit at min +
				// Seg/2, then min + 3·Seg/2, and so on.
				P += Half;
				NewCube2.transform.parent = G.transform;
				NewCube2.transform.localScale = NewSize;
				NewCube2.transform.localRotation = Quaternion.identity;
				NewCube2.transform.localPosition = P;
				P += Half;
				NewCube2.GetComponent<Renderer>().material = TI.R[0].material;
				NewCube2.name = "Voxel" + O.ToString();
				NewCube2.layer = G.layer;
                UpdateInfo DMU = new UpdateInfo(NewCube2.GetComponent<Renderer>(), VoxVars[O].Var);
                DMU.SlidingScale = 0f;
                DMU.VoxelFor = TI;
                Renderer Other = VoxVars[O].Var.gameObject.GetComponent<Renderer>();
				// A slab whose variable has its own entry points VoxelFor at that entry, so the
				// closest-object check measures that object.
				foreach (UpdateInfo UX in this.ToUpdate)
				{
					if (UX.R.Length != 0)
					{
						if (UX.R[0] == Other)
						{
							DMU.VoxelFor = UX;
							break;
						}
					}
				}
				this.ToUpdate.Add(DMU);
				VD.Voxel = NewCube2;
				VD.UI = DMU;
				this.Voxels.Add(VD);
				// Only the first VoxDetails keeps the hidden renderers; later slabs get null, so
				// Remove shows those renderers once.
				VD = new VoxDetails();
				VD.ActiveRenderers = null;
			}
		}
		foreach (VoxMatch VM in VoxVars)
		{
			this.AlreadyVoxed.Add(VM.Var);
		}
	}

	/// <summary>
	/// Destroys every voxel, shows the hidden renderers again and drops the voxel entries. It then
	/// forces one update pass so the remaining entries rewrite their materials.
	/// </summary>
	private void DisableBoxMode()
	{
		Debug.Log("Disabling Voxel Mode");
		this.LastConverted = null;
		foreach (VoxDetails VD in this.Voxels)
		{
			VD.Remove(this);
		}
		this.Voxels.Clear();
		this.RangeChange = true;
		float Span = this.ViewMaximum - this.ViewMinimum;
        UpdateAssetVis(Span);
	}

	public void CompareAgainst(string VsProperty)
	{
		Debug.LogWarning("Comparing Between Properties Not Currently Supported");
	}

	/// <summary>
	/// Any OldModeName that differs from ModeName makes Update resolve the mode again on the next
	/// frame.
	/// </summary>
	public void RefreshVisible()
	{
		this.OldModeName = "ArgleFargle";
	}

	/// <summary>
	/// Gives every mesh renderer, except those whose layer equals OtherMask, material M through
	/// ShaderHistory, using priority 40 against the 50 used for variable materials, and records
	/// each object. A backup pass first restores the previous list and disables the skybox. Cut
	/// lights are switched off.
	/// </summary>
	public void SetOthers(Material M)
	{
		if (this.OtherObjects == null || this.OtherObjects.Count == 0)
		{
			this.BackupNeeded = true;
		}
		if (this.BackupNeeded)
		{
			if (this.OtherObjects == null)
			{
				this.OtherObjects = new List<OtherObject>();
			}
			else
			{
				this.ResetOthers();
				this.OtherObjects.Clear();
			}
			this.DisabledSkybox = false;
			Skybox SB = Camera.main.GetComponent<Skybox>();
			if (SB != null)
			{
				this.DisabledSkybox = true;
				SB.enabled = false;
			}
		}
		Camera MainCam = Camera.main;
		GameObject[] objectList = (GameObject[])UnityEngine.Object.FindObjectsOfType(typeof(GameObject));
		foreach (GameObject GO in objectList)
		{
			if (!(GO == MainCam))
			{
				if (GO.layer != this.OtherMask)
				{
					MeshRenderer MR = GO.GetComponent<MeshRenderer>();
					if (MR != null)
					{
						ShaderHistory.AssignMaterial(MR.gameObject, M, this, false, 40, false, true);
						this.OtherObjects.Add(new OtherObject(GO));
					}
				}
			}
		}
		Resources.UnloadUnusedAssets();
		for (int Pos = 0; Pos < this.CutLights.Length; Pos++)
		{
			this.CutLights[Pos].SetActive(false);
		}
	}

	/// <summary>
	/// Sets a mid-grey _TintColor with the given alpha on every material of the recorded other
	/// objects.
	/// </summary>
	public void BumpAlpha(float Alpha)
	{
		Color D = new Color(0.5f, 0.5f, 0.5f, Alpha);
		foreach (OtherObject OO in this.OtherObjects)
		{
			for (int Pos = 0; Pos < OO.GO.GetComponent<Renderer>().materials.Length; Pos++)
			{
				OO.GO.GetComponent<Renderer>().materials[Pos].SetColor("_TintColor", D);
			}
		}
	}

	/// <summary>
	/// Undoes SetOthers: re-enables the skybox if it was disabled, unassigns each recorded object
	/// through ShaderHistory ignoring failures, empties the list and reactivates the cut lights.
	/// </summary>
	public void ResetOthers()
	{
		if (this.DisabledSkybox)
		{
			Skybox SB = Camera.main.GetComponent<Skybox>();
			if (SB != null)
			{
				SB.enabled = true;
			}
			this.DisabledSkybox = false;
		}
		if (this.OtherObjects == null)
		{
			return;
		}
		foreach (OtherObject OO in this.OtherObjects)
		{
			try
			{
				ShaderHistory.Unassign(OO.GO, this, false);
			}
			catch
			{
			}
		}
		this.OtherObjects.Clear();
		for (int Pos = 0; Pos < this.CutLights.Length; Pos++)
		{
			this.CutLights[Pos].SetActive(true);
		}
		Resources.UnloadUnusedAssets();
	}

	/// <summary>
	/// Sets the active state on all descendants depth-first, then on GO itself.
	/// </summary>
	public void Activate(GameObject GO, bool Act)
	{
		for (int child = 0; child < GO.transform.childCount; child++)
		{
			this.Activate(GO.transform.GetChild(child).gameObject, Act);
		}
		GO.active = Act;
	}

	/// <summary>
	/// Locks the shown range to absolute values; Update turns them into fractions of the automatic
	/// range every frame.
	/// </summary>
	public void LockRange(float Min, float Max)
	{
		this.Locked = true;
		this.LockLow = Min;
		this.LockHigh = Max;
	}

	public void LockCurrentRange()
	{
		this.Locked = true;
		this.LockLow = this.ViewMinimum;
		this.LockHigh = this.ViewMaximum;
	}

	public void AutoRange()
	{
		this.Locked = false;
	}

	/// <summary>
	/// Passes the top strip of the screen, 30 scaled pixels tall, to ControlSystem.BlockoutRect
	/// every frame.
	/// </summary>
	private void LateUpdate()
	{
		ScaleDetails ds = UIScaling.ScaleDetail();
		Rect Box = new Rect(0f, 0f, Screen.width, 30f * ds.Scaling);
		ControlSystem.BlockoutRect(Box);
	}

	/// <summary>
	/// Clearing ModeName lets Update see the change, drop the mode and start the fade.
	/// </summary>
	public void Escaped()
	{
		Escapable.RemoveEscapable(this);
		if (this.ModeName != null && this.ModeName != string.Empty)
		{
			this.ModeName = string.Empty;
		}
	}

	private class OtherObject
	{
		public GameObject GO;

		public OtherObject(GameObject G, Renderer R)
		{
			this.GO = G;
		}

		public OtherObject(GameObject G)
		{
			this.GO = G;
		}
	}

	/// <summary>
	/// One unit of work for UpdateAssetVis: the renderers to colour, the variables or complex data
	/// giving the value, and optional AOE, sampler expression and voxel link. LastValue starts at
	/// float.MinValue, so the first pass always writes materials.
	/// </summary>
	private class UpdateInfo
	{
		public Renderer[] R;

		public Material[][] Materials;

		public SharedVariable[] V;

		public bool HadCollider;

		public DisplayComplexData CD;

		/// <summary>
		/// For voxel cubes, the entry the cube stands for; its first renderer is measured in the
		/// closest-object check.
		/// </summary>
		public UpdateInfo VoxelFor;

		public AreaOfEffect AoE;

		public SamplerExpression SEx;

		public bool HadShadows;

		public float SlidingScale;

		/// <summary>
		/// Only entries with this set contribute to the low and high statistics.
		/// </summary>
		public bool PrimaryMeasurement;

		public float LastValue = float.MinValue;

		public UpdateInfo(Renderer Ra, DisplayComplexData Mp)
		{
			this.HadShadows = true;
			this.SlidingScale = 1f;
			this.PrimaryMeasurement = true;
			this.R = new Renderer[1];
			this.R[0] = Ra;
			this.CD = Mp;
		}

		public UpdateInfo(Renderer Ra, SharedVariable Va)
		{
			this.HadShadows = true;
			this.SlidingScale = 1f;
			this.PrimaryMeasurement = true;
			this.R = new Renderer[1];
			this.R[0] = Ra;
			this.V = new SharedVariable[1];
			this.V[0] = Va;
		}

		public UpdateInfo(Renderer[] Ra, List<SharedVariable> Va)
		{
			this.HadShadows = true;
			this.SlidingScale = 1f;
			this.PrimaryMeasurement = true;
			this.R = Ra;
			this.V = Va.ToArray();
		}

		public UpdateInfo(Renderer[] Ra, SharedVariable Va)
		{
			this.HadShadows = true;
			this.SlidingScale = 1f;
			this.PrimaryMeasurement = true;
			this.R = Ra;
			this.V = new SharedVariable[1];
			this.V[0] = Va;
		}

		/// <summary>
		/// Prefers the first variable's text. Complex data gives its maximum or minimum text; with
		/// neither, the result is empty.
		/// </summary>
		public string FormatValue(bool high)
		{
			if (this.V != null)
			{
				return this.V[0].AsString();
			}
			if (this.CD != null)
			{
				if (high)
				{
					return this.CD.MaximumAsString();
				}
				return this.CD.MinimumAsString();
			}
			else
			{
				return string.Empty;
			}
		}
	}

	private class AOEBake
	{
		public GameObject Origin;

		public GameObject Destination;
	}

	/// <summary>
	/// One voxel cube, together with the renderers it hid and its ToUpdate entry.
	/// </summary>
	private class VoxDetails
	{
		public GameObject Voxel;

		public List<Renderer> ActiveRenderers = new List<Renderer>();

		public UpdateInfo UI;

		public Bounds Bnds = default(Bounds);

		/// <summary>
		/// World-space bounds of the active renderers, starting from empty bounds at the origin, so
		/// the result always includes the origin.
		/// </summary>
		public void Calculate()
		{
			this.Bnds = default(Bounds);
			foreach (Renderer R in this.ActiveRenderers)
			{
				this.Bnds.Encapsulate(R.bounds);
			}
		}

		/// <summary>
		/// Encloses the mesh bounds corners of each renderer, moved into Base's local space. The
		/// first corner seeds the bounds, so the origin is not pulled in. Renderers that throw,
		/// such as those without a mesh filter, are skipped.
		/// </summary>
		public void CalculateLocal(GameObject Base)
		{
			bool First = true;
			this.Bnds = default(Bounds);
			foreach (Renderer R in this.ActiveRenderers)
			{
				try
				{
					MeshFilter MF = R.gameObject.GetComponent<MeshFilter>();
					Mesh Msh = MF.sharedMesh;
					if (Msh == null)
					{
						Msh = MF.mesh;
					}
					Vector3 MinV = R.gameObject.transform.TransformPoint(Msh.bounds.min);
					Vector3 MaxV = R.gameObject.transform.TransformPoint(Msh.bounds.max);
					MinV = Base.transform.InverseTransformPoint(MinV);
					MaxV = Base.transform.InverseTransformPoint(MaxV);
					if (First)
					{
						First = false;
						this.Bnds = new Bounds(MinV, Vector3.zero);
					}
					else
					{
						this.Bnds.Encapsulate(MinV);
					}
					this.Bnds.Encapsulate(MaxV);
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Destroys the cube, shows the hidden renderers again through ShaderHistory, and removes
		/// the cube's entry from the owner's ToUpdate. DisableBoxMode empties Voxels afterwards.
		/// </summary>
		public void Remove(DisplayModeBase B)
		{
			UnityEngine.Object.Destroy(this.Voxel);
			if (this.ActiveRenderers != null)
			{
				foreach (Renderer Hd in this.ActiveRenderers)
				{
					try
					{
						ShaderHistory.Show(Hd.gameObject, B, false, 1);
					}
					catch
					{
						Debug.LogError("Unable to show asset....");
					}
				}
			}
			B.ToUpdate.Remove(this.UI);
		}
	}

	/// <summary>
	/// A variable plus its coordinate along the slab axis; CompareTo orders by that coordinate for
	/// List.Sort.
	/// </summary>
	private class VoxMatch : IComparable<VoxMatch>
	{
		public SharedVariable Var;

		public float Distance;

		public VoxMatch(SharedVariable V)
		{
			this.Var = V;
		}

		public int CompareTo(VoxMatch other)
		{
			return this.Distance.CompareTo(other.Distance);
		}
	}

	public struct RegionInfo
	{
		public bool Inactive;

		public DisplayRegion Region;
	}
}
