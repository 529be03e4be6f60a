/*
 * Coordinates the game's interchangeable control methods through one ControlSystem component on
 * DataCore.GetCore(), which most static helpers look up once and cache. One registered
 * IControlMethod is active at a time; switching to another disables the rest, and control locks
 * keep the active one disabled until the last lock is released. Rectangles that block mouselook
 * and the per-frame mouse and keyboard consumption flags are gathered during a frame and reset in
 * LateUpdate, so callers must set them again every frame.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;

using UnityEngine.UI;

public class ControlSystem : MonoBehaviour {
	public enum ConsumeType {
		none,
		keyboard,
		mouse,
		both
	}
	/// <summary>
	/// Cached copy of the core's ControlSystem, filled on first use by the static helpers;
	/// RegisterControlMethod, UnregisterControlMethod, LockControl and UnlockControl look the
	/// component up afresh instead.
	/// </summary>
	static private ControlSystem ActiveControl = null;
	public IControlMethod Active;	// This is the Game's ACTUAL mechanism to determine important player actions, like the camera position or the item a player is looking at. 
	
	public static bool TouchControls;
	
	private List<IControlMethod> Controllers = new List<IControlMethod>();	// Control Methods supported by the game.
	private List<Rect> Deadzones = new List<Rect>();	// Rectangles covered by the GUI overlay; the mouselook does not peek through them.
	/// <summary>
	/// Rectangles added during the current frame; LateUpdate promotes them to Deadzones, so a
	/// rectangle blocks input only for the following frame.
	/// </summary>
	private List<Rect> NewDeadzones = new List<Rect>();
	private List<GameObject> ControlLocks = new List<GameObject>();
	/// <summary>
	/// Unlike ControlLocks, entries here are not deduplicated, so an object locked twice needs two
	/// UnlockUI calls, since List.Remove drops one occurrence.
	/// </summary>
	private List<GameObject> UILocks = new List<GameObject>();
	
	// Use this for initialization
	void Start () {
	}
	
	public static void RegisterControlMethod(IControlMethod Meth) {
		ControlSystem Core = DataCore.GetCore().GetComponent<ControlSystem>();
		if(Core == null) return;
		
		if(!Core.Controllers.Contains(Meth)) {
			Core.Controllers.Add(Meth);
		}
	}
	
	public static void UnregisterControlMethod(IControlMethod Meth) {
		GameObject C = DataCore.GetCore();
		if(C == null) return;
		ControlSystem Core = C.GetComponent<ControlSystem>();
		if(Core == null) return;
		
		Core.Controllers.Remove(Meth);
	}
	
	public static IControlMethod GetActiveControlMethod() {
		if(ActiveControl == null)
			ActiveControl = DataCore.GetCore().GetComponent<ControlSystem>();
		if(ActiveControl == null)
			return null;
		else
			return ActiveControl.Active;
	}
	
	/// <summary>
	/// Makes Meth the active controller, adding it to Controllers if missing and disabling every
	/// other non-null entry, then returns the previously active method. A null Meth returns null
	/// and changes nothing.
	/// </summary>
	public static IControlMethod ActiveControlMethod(IControlMethod Meth) {
		if(ActiveControl == null)
			ActiveControl = DataCore.GetCore().GetComponent<ControlSystem>();
		if(ActiveControl == null)
			return null;
		if(Meth == null) {
			return null;
		}
		if(ActiveControl.Controllers.IndexOf(Meth) == -1) {
			ActiveControl.Controllers.Add(Meth);
		}
		for(int i = 0; i < ActiveControl.Controllers.Count; i++) {
			if(ActiveControl.Controllers[i] != Meth && (ActiveControl.Controllers[i] != null)) {
				ActiveControl.Controllers[i].DisableController();
			}
		}
		IControlMethod old = ActiveControl.Active;
		ActiveControl.Active = Meth;
		if(ActiveControl.Active != null) {
			// While any UI or control lock is held the new controller stays disabled, though Sync
			// still runs.
			if((ActiveControl.UILocks.Count == 0) && (ActiveControl.ControlLocks.Count == 0)) {
				ActiveControl.Active.EnableController();
			}
			
			ActiveControl.Active.Sync();
		}
		
		return old;
	}
	
	public static void LookAt(Vector3 V) {
		if(ActiveControl == null)
			ActiveControl = DataCore.GetCore().GetComponent<ControlSystem>();
		
		ActiveControl.Look(V);
	}
	public static void SetRotation(Quaternion Q) {
		if(ActiveControl == null)
			ActiveControl = DataCore.GetCore().GetComponent<ControlSystem>();
		
		ActiveControl.SetRot(Q);
	}

	public void Look(Vector3 V) {
		Active.LookAt (V);
	}
	
	public void SetRot(Quaternion V) {
		Active.SetRotation(V);
	}
	
	public static void BlockoutRect(Rect Rct) {
		if(ActiveControl == null)
			ActiveControl = DataCore.GetCore().GetComponent<ControlSystem>();
		
		ActiveControl.NewDeadzones.Add(Rct);
	}
	
	public void Blockout(Rect Rct) {
	 NewDeadzones.Add(Rct);
	}
	
	/// <summary>
	/// True only when the EventSystem's selected object carries an InputField, that is, when text
	/// entry has focus.
	/// </summary>
	public static bool IsUIElementActive() {
		if (EventSystem.current.currentSelectedGameObject != null) {
			InputField Input = EventSystem.current.currentSelectedGameObject.GetComponent<InputField> ();
			if (Input != null) {
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Returns true when V is free for mouselook, and false if the pointer is over an EventSystem
	/// UI object or V lies inside any current deadzone.
	/// </summary>
	public bool CheckBlockout(Vector2 V) {
		if(EventSystem.current.IsPointerOverGameObject()) return false;
		foreach(Rect R in Deadzones) {
			if(R.Contains(V)) {
				return false;
			}
		}
		return true;
	}
	
	public static bool BlockoutTest(Vector2 V) {
		if(EventSystem.current.IsPointerOverGameObject()) return false;
		
		if(ActiveControl == null)
			ActiveControl = DataCore.GetCore().GetComponent<ControlSystem>();
		// With no ControlSystem on the core, every point counts as free.
		if(ActiveControl == null)
			return true;
		foreach(Rect R in ActiveControl.Deadzones) {
			if(R.Contains(V)) {
				return false;
			}
		}
		return true;
	}
	
	public static bool isUIActive() {
		if(ActiveControl == null)
			ActiveControl = DataCore.GetCore().GetComponent<ControlSystem>();
		if(ActiveControl.UILocks.Count > 0) {
			return true;
		}
		return false;
	}
	
	public static void LockControl(GameObject G) {
		Debug.Log(G.name + " Is Locking Control.");
		ControlSystem Core = DataCore.GetCore().GetComponent<ControlSystem>();
		if(Core == null) return;
		if(!Core.ControlLocks.Contains(G)) {
			Core.ControlLocks.Add(G);
		}
		Debug.Log("There are now " + Core.ControlLocks.Count + " Active Control Locks");
		// Only the first lock disables the controller; a repeated lock by the same object is
		// skipped by the Contains check above, so the count stays at 1.
		if(Core.ControlLocks.Count == 1) {
			Core.Active.DisableController();
		}
	}
	
	public static void UnlockControl(GameObject G) {
		ControlSystem Core = DataCore.GetCore().GetComponent<ControlSystem>();
		if(Core == null) return;
		Core.ControlLocks.Remove(G);
		// The controller is re-enabled only once the last control lock is gone; UI locks are not
		// consulted here.
		if(Core.ControlLocks.Count == 0) {
			Core.Active.EnableController();
		}
		
		Core.Active.Sync();
	}
	
	public static void LockUI(GameObject G) {
		if(ActiveControl == null)
			ActiveControl = DataCore.GetCore().GetComponent<ControlSystem>();
		
		ActiveControl.UILocks.Add(G);
	}
	
	public static void UnlockUI(GameObject G) {
		if(ActiveControl == null)
			ActiveControl = DataCore.GetCore().GetComponent<ControlSystem>();
		
		ActiveControl.UILocks.Remove(G);
	}
	
	public static bool isLocked { get {
		if(ActiveControl == null)
			ActiveControl = DataCore.GetCore().GetComponent<ControlSystem>();
			
		if(ActiveControl.ControlLocks.Count > 0) {
			return true;
		}
		if(ActiveControl.UILocks.Count > 0) {
			return true;
		}
		return false;
	}
	}
	
	public ConsumeType Consumed = ConsumeType.none;
	
	public static void Tare() {
		if(ActiveControl == null)
			ActiveControl = DataCore.GetCore().GetComponent<ControlSystem>();
		
		ActiveControl.Active.Sync();
	}
	
	public static bool StartControl() {
		return true;
	}
	
	public static bool EndControl() {
		return false;
	}
	
	public static void ConsumeMouseInput() {
		if(ActiveControl == null)
			ActiveControl = DataCore.GetCore().GetComponent<ControlSystem>();
		// Flags combine: none becomes mouse, and keyboard becomes both.
		if(ActiveControl.Consumed == ConsumeType.keyboard) {
			ActiveControl.Consumed = ConsumeType.both;
		} else {
			ActiveControl.Consumed = ConsumeType.mouse;
		}
	}
	
	public static void ConsumeKeyboardInput() {
		if(ActiveControl == null)
			ActiveControl = DataCore.GetCore().GetComponent<ControlSystem>();
		if(ActiveControl.Consumed == ConsumeType.mouse) {
			ActiveControl.Consumed = ConsumeType.both;
		} else {
			ActiveControl.Consumed = ConsumeType.keyboard;
		}
	}
	
	public static bool ConsumedMouseInput() {
		if(ActiveControl == null)
			ActiveControl = DataCore.GetCore().GetComponent<ControlSystem>();
		
		if(ActiveControl.Consumed == ConsumeType.mouse || ActiveControl.Consumed == ConsumeType.both) {
			return true;
		}
		return false;
	}
	
	public static bool ConsumedKeyboardInput() {
		if(ActiveControl == null)
			ActiveControl = DataCore.GetCore().GetComponent<ControlSystem>();
		
		if(ActiveControl.Consumed == ConsumeType.keyboard || ActiveControl.Consumed == ConsumeType.both) {
			return true;
		}

		// A selected InputField also counts as consumed keyboard input, even when nothing called
		// ConsumeKeyboardInput this frame.
		return IsUIElementActive();
	}
	
	/// <summary>
	/// Runs after every Update of the frame: this frame's new deadzones become the active set for
	/// the next frame and the consumption flags are cleared, so flags raised in Update stay visible
	/// until the frame ends.
	/// </summary>
	void LateUpdate() {
		Deadzones = NewDeadzones;
		NewDeadzones = new List<Rect>();
		Consumed = ConsumeType.none;
	}
	
}
