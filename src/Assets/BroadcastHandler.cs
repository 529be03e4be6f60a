using System.Globalization;
using UnityEngine;

/// <summary>
/// Follows the presenter's camera pose received through sharing, and sends this camera's pose while
/// broadcasting.
/// </summary>
public class BroadcastHandler : MonoBehaviour, IShareHandler
{
	/// <summary>
	/// The target position of the camera to move to
	/// </summary>
	private Vector3 TargetCameraPos;

	/// <summary>
	/// the target orrientation to rotate to
	/// </summary>
	private Quaternion TargetCameraOrientation;

	/// <summary>
	/// The time elapsed from starting the thread
	/// </summary>
	public float StartTime = -1;

	/// <summary>
	/// Duration of movement
	/// </summary>
	public float dur = 1.0f;

	/// <summary>
	/// The total amount of time it would take to travel from A to B
	/// </summary>
	public float TotalTravelTime;

	/// <summary>
	/// The total amount of time it should take to rotate from A to B
	/// </summary>
	public float TotalTurnTime;

	/// <summary>
	/// Movement Speed
	/// </summary>
	public float Speed = 1.0f;

	/// <summary>
	/// Class instance
	/// </summary>
	public static BroadcastHandler Instance;

	/// <summary>
	/// Original Camera orientation
	/// </summary>
	public Quaternion OriginalCameraOrientation;

	/// <summary>
	/// Original Camera Positon
	/// </summary>
	public Vector3 OriginalCameraPos;

	/// <summary>
	/// Controls position movement of the camera to new position
	/// </summary>
	public bool Moving = false;

	/// <summary>
	/// Timer between sending broadcast messages
	/// </summary>
	public float BroadcastDelay = 0.5f;

	/// <summary>
	/// Time to reset broadcast delay to after last broadcast
	/// </summary>
	public float MaxBroadcastDelay = 0.5f;

	/// <summary>
	/// speed of rotation
	/// </summary>
	public float RotationSpeed = 1.0f;

	// Use this for initialization
	void Start ()
	{
		// UpdateCameraTarget writes through Instance, so it must not be called before this Start
		// runs.
		Instance = this;
	}

	/// <summary>
	/// The presenter's camera pose, as Update broadcasts it: "x,y,z|x,y,z,w"
	/// </summary>
	public string ShareCommand {
		get { return "UPDATECAMERA"; }
	}

	public void HandleShare (string Payload)
	{
		// Parsed with the invariant culture to match the formatting in Update. A missing part or a
		// malformed number throws.
		string[] Pose = Payload.Split ('|');
		string[] Pos = Pose [0].Split (',');
		string[] Rot = Pose [1].Split (',');
		CultureInfo C = CultureInfo.InvariantCulture;
		UpdateCameraTarget (new Vector3 (float.Parse (Pos [0], C), float.Parse (Pos [1], C), float.Parse (Pos [2], C)),
			new Quaternion (float.Parse (Rot [0], C), float.Parse (Rot [1], C), float.Parse (Rot [2], C), float.Parse (Rot [3], C)));
	}

	public string ActionName (string User, string Payload)
	{
		return User + " is presenting";
	}

	public bool CloseOnAccept ()
	{
		return false;
	}

	public bool RemoveOnAccept ()
	{
		return false;
	}

	public string GetPayload ()
	{
		return string.Empty;
	}

	public IShareType GetShareType ()
	{
		return IShareType.Broadcast;
	}

	public string ShareName ()
	{
		return string.Empty;
	}

	/// <summary>
	/// Called to set the next target camera position 
	/// </summary>
	/// <param name="TargetPos">position to move to</param>
	/// <param name="TargetOrientation">rotation to rotate to</param>
	public static void UpdateCameraTarget (Vector3 TargetPos, Quaternion TargetOrientation)
	{
		Instance.Moving = true;
		Instance.TargetCameraOrientation = TargetOrientation;
		Instance.TargetCameraPos = TargetPos;
	}
	
	// Update is called once per frame
	void Update ()
	{
		//moving the camera if needed
		if (Moving) {
			// The current deltaTime serves as both distance and angle tolerance. Once both are
			// within it, the pose snaps exactly to the target.
			if (Vector3.Distance (Camera.main.transform.parent.transform.position, TargetCameraPos) > Time.deltaTime ||
				Quaternion.Angle (Camera.main.transform.parent.rotation, TargetCameraOrientation) > Time.deltaTime) {
				// Lerping by deltaTime closes that fraction of the remaining gap each frame, about
				// 1.7% at 60 fps, so motion slows near the target.
				Camera.main.transform.parent.transform.position = Vector3.Lerp (Camera.main.transform.parent.transform.position, TargetCameraPos, Time.deltaTime);
				// With MaxBroadcastDelay 0.5 this is 0 right after a send and at most 0.5 when the
				// timer runs out.
				float progress = Mathf.SmoothStep (0.0f, MaxBroadcastDelay, MaxBroadcastDelay - BroadcastDelay);

				Camera.main.transform.parent.rotation = Quaternion.Slerp (Camera.main.transform.parent.rotation, TargetCameraOrientation, progress + Time.deltaTime);
			} else {
				Camera.main.transform.parent.position = TargetCameraPos;
				Camera.main.transform.parent.rotation = TargetCameraOrientation;
				Moving = false;
			}
		}

		//controlling the rate the camera position is broadcasted
		if (CollabConnection.Instance != null && CollabConnection.Instance.IsBroadcasting) {
			// Counts down only while broadcasting, so poses go out at most once per
			// MaxBroadcastDelay, twice a second by default.
			BroadcastDelay -= Time.deltaTime;
			if (BroadcastDelay <= 0) {
				Vector3 Pos = Camera.main.transform.parent.position;
				Quaternion Rot = Camera.main.transform.parent.rotation;
				// The command name matches ShareCommand and the rest follows the format
				// HandleShare splits.
				CollabConnection.Instance.BroadcastToGroup (string.Format (CultureInfo.InvariantCulture, "UPDATECAMERA^{0},{1},{2}|{3},{4},{5},{6}", Pos.x, Pos.y, Pos.z, Rot.x, Rot.y, Rot.z, Rot.w));
				BroadcastDelay = MaxBroadcastDelay;
			}

		}
	}
}
