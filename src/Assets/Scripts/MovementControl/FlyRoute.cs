/*
 * Moves the camera rig along a navigation mesh path at Speed units per second, one straight
 * segment between path corners at a time, while steering which way it faces. CreatePath or SetPath
 * supplies the path. Start then lifts each corner by CameraHeight and sets up the first segment,
 * and Update advances along it each frame. Facing first blends in from the rig's starting rotation
 * over a timer, then looks down the segment, and near each segment's end turns toward the
 * following corner or the destination. Reaching the last corner, or a call to Escaped, unlocks
 * control, removes the escapable registration and destroys the component.
 */
using UnityEngine;

public class FlyRoute : MonoBehaviour, EscapableAction
{
	/// <summary>
	/// Timer that blends from the rig's rotation at the start (1.2 s) and at the start of the final
	/// segment (1 s); it is set to null once it reaches its high state.
	/// </summary>
	LinearTimer HeadTurn;
	GameObject Obj;
	public GameObject Target;
	public float Speed = 0.2f;
	float InterDistance = 0.8f;	//when to start aligning the camera with
		//the destination instead
	Quaternion FromRotation;

	Vector3 StartPos;
	Vector3 EndPos;
	Vector3 NextPos;
	public GameObject Destination;
	public bool Approx = false;

	float Distance;
	/// <summary>
	/// Index of the corner the current segment starts from; the segment runs to corner Segment + 1.
	/// </summary>
	int Segment;
	[HideInInspector]
	public bool Routing = false;

	float CameraHeight;

	/// <summary>
	/// The transform that is actually moved and rotated: the main camera, or its parent when the
	/// camera has one.
	/// </summary>
	public Transform GuidingObject;

	UnityEngine.AI.NavMeshPath PathToFollow = null;
	float SegmentDistance;

	bool Ending;

	/// <summary>
	/// With Trim and at least two corners, the final corner is moved 0.5 units against the
	/// normalized sum of the last two corner positions.
	/// </summary>
	public void SetPath( UnityEngine.AI.NavMeshPath P, bool Trim = true )
	{
		PathToFollow = P;
		if ( Trim && PathToFollow.corners.Length > 1 )
		{
			PathToFollow.corners[PathToFollow.corners.Length - 1] -= 
				( PathToFollow.corners[PathToFollow.corners.Length - 2] + PathToFollow.corners[PathToFollow.corners.Length - 1] ).normalized * 0.5f;
		}
		else
		{
			Debug.Log("No Trimming Involved");
		}
	}
	
	void Start()
	{
		// Builds a route to Destination only when SetPath has not already supplied one.
		if ( PathToFollow == null )
			CreatePath( Destination );
		if ( PathToFollow == null )
			return;
		CameraHeight = Camera.main.transform.position.y;
		GuidingObject = Camera.main.transform;
		// A parented camera is driven through its parent, and the height offset becomes a fixed 1
		// unit instead of the camera's world height.
		if ( GuidingObject.parent != null )
		{
			GuidingObject = GuidingObject.transform.parent;
			CameraHeight = 1;
		}
				
		HeadTurn = new LinearTimer( 1.20f );
		HeadTurn.Start();
		
		Segment = 0;
		// Reads corners[1], so the path needs at least two corners at this point.
		SegmentDistance = ( PathToFollow.corners[1] - PathToFollow.corners[0] ).magnitude;
		FromRotation = GuidingObject.rotation;
		
		StartPos = new Vector3( PathToFollow.corners[ 0 ].x, PathToFollow.corners[ 0 ].y + CameraHeight, PathToFollow.corners[ 0 ].z );
		EndPos = new Vector3( PathToFollow.corners[ 1 ].x, PathToFollow.corners[ 1 ].y + CameraHeight, PathToFollow.corners[ 1 ].z );
		if ( PathToFollow.corners.Length > Segment + 2 )
			NextPos = new Vector3(PathToFollow.corners[Segment + 2].x, PathToFollow.corners[Segment + 2].y + CameraHeight, PathToFollow.corners[Segment + 2].z );
		else
			NextPos = Destination.transform.position;
				
		// Fraction of the segment after which the turn toward NextPos begins, leaving the last 2 *
		// Speed units, which is two seconds of travel. For example, Speed 0.2 on a 4 unit segment
		// gives 1 - 0.1 = 0.9. Segments shorter than 0.4 units clamp to 0 and turn from the start.
		InterDistance = 1.0f - ( Speed / SegmentDistance * 2 );
		if ( InterDistance < 0 )
		{
			InterDistance = 0;	
		}
		Routing = true;
	}
	
	void Update()
	{
		Distance += Speed * Time.deltaTime;
		float Ratio = Distance / SegmentDistance;
		// Any overshoot past the segment's end is dropped, because Distance restarts at 0 on the
		// next segment.
		if ( Ratio >= 1.0f )
		{
			Segment++;
			// Ends after the last segment. With 3 corners, segments 0 and 1 run, and when Segment
			// becomes 2 the check 3 <= 3 finishes the route.
			if ( PathToFollow.corners.Length <= Segment + 1 )
			{
				//It's over
				ControlSystem.UnlockControl( gameObject );
				Escapable.RemoveEscapable( this );
				
				Destroy( this );
				return;
			}
			StartPos = new Vector3( PathToFollow.corners[ Segment ].x, PathToFollow.corners[ Segment ].y + CameraHeight, PathToFollow.corners[ Segment ].z  );
			EndPos = new Vector3(  PathToFollow.corners[ Segment + 1 ].x, PathToFollow.corners[ Segment + 1 ].y + CameraHeight, PathToFollow.corners[ Segment + 1 ].z );
			Distance = 0;
			SegmentDistance = ( EndPos - StartPos ).magnitude;
			Ratio = 0;
			FromRotation = GuidingObject.rotation;
			if ( PathToFollow.corners.Length > Segment + 2 )
				NextPos = new Vector3( PathToFollow.corners[ Segment + 2 ].x, PathToFollow.corners[ Segment + 2 ].y + CameraHeight, PathToFollow.corners[ Segment + 2 ].z );
			else
			{
				// On the final segment the look-ahead target is the destination object itself, and
				// a fresh one-second blend starts from the current rotation.
				NextPos = Destination.transform.position;
				FromRotation = GuidingObject.rotation;
				HeadTurn = new LinearTimer( 1f );
				HeadTurn.Start();
			}
			// Cleared so that the end-of-segment turn captures its starting rotation again on this
			// segment.
			Ending = false;
			InterDistance = 1.0f - ( Speed / SegmentDistance * 2 );
			if ( InterDistance < 0 )
			{
				InterDistance = 0;	
			}
			
		}
		
		//Perform Lerp
		Vector3 Pos = Vector3.Lerp( StartPos, EndPos, Ratio );
		GuidingObject.position = Pos;

		if ( HeadTurn != null )
		{
			HeadTurn.Update();
			if ( HeadTurn.State == Timer.TimerState.high )
			{
				HeadTurn = null;
			}
		}
		
		
		//Figure Out Facing
		if ( Segment + 2 == PathToFollow.corners.Length )
		{
			// On the final segment the rig faces the destination object; otherwise it faces the
			// segment's end corner at camera height.
			GuidingObject.LookAt( Destination.transform, Camera.main.transform.up );
		}
		else
		{
			Vector3 Position = PathToFollow.corners[ Segment + 1 ];
			GuidingObject.LookAt( new Vector3( Position.x, Position.y + CameraHeight, Position.z ), Camera.main.transform.up );
		}
		if ( HeadTurn != null )
		{
			// While the timer runs, the look rotation just computed is eased in from FromRotation
			// with SmoothStep instead of snapping.
			GuidingObject.rotation = Quaternion.Slerp( FromRotation, GuidingObject.rotation, Mathf.SmoothStep( 0, 1, HeadTurn.Percentage ) );
		}
		else if ( Ratio > InterDistance )
		{
			// The first frame past InterDistance records the rotation to turn from and clears
			// Routing.
			if ( !Ending )
			{
				FromRotation = GuidingObject.rotation;
				Ending = true;
				Routing = false;
			}
			// Maps Ratio from InterDistance..1 onto 0..1; with InterDistance 0.9, a Ratio of 0.95
			// gives 0.5.
			float TweenRatio = ( Ratio - InterDistance ) * ( 1f / ( 1f - InterDistance ) );
			
			GuidingObject.LookAt( NextPos, Camera.main.transform.up );
			GuidingObject.rotation = Quaternion.Slerp( FromRotation, GuidingObject.rotation, Mathf.SmoothStep( 0, 1f, TweenRatio ) );
		}
		// Roll is zeroed every frame so the rig stays level.
		Vector3 Euler = GuidingObject.rotation.eulerAngles;
		GuidingObject.rotation = Quaternion.Euler(Euler.x, Euler.y, 0);
	}
	
	//dark magic to take a normal lerp and project it along a 3rd degree polynomial
	Vector3 SplineSolver( Vector3 A, float AS, Vector3 B, float BS, float s )
	{
		float H1 = 2*( s * s * s ) - 3*( s * s ) + 1;
		float H2 = -( 2 * ( s * s * s )) + 3 * ( s * s );
		float H3 = s * s * s - 2 * ( s * s ) + s;
		float H4 = s * s * s - s * s;
		Vector3 P1 = A;
		Vector3 P2 = B;
		Vector3 T1 = new Vector3( 1, 0, 0 ) * AS;
		Vector3 T2 = new Vector3( 1, 0, 0 ) * BS;
		return H1 * P1 + H2 * P2 + H3 * T1 + H4 * T2;
	}
	
	bool GetNearestPath( UnityEngine.AI.NavMeshPath NMP, GameObject go )
	{
		// First tries a path straight to the object's position on area mask 1. Failing that, it
		// retries with the parent object and marks the route as Approx.
		if ( UnityEngine.AI.NavMesh.CalculatePath( Camera.main.transform.position, go.transform.position, 1, NMP ) )
			return true;
		if ( go.transform.parent != null )
		{
			Approx = true;
			return GetPathTo( NMP, go.transform.parent.gameObject );
		}
		return false;
	}
	
	public bool GetPathTo( UnityEngine.AI.NavMeshPath NMP, GameObject go )
	{
		Distance = 0;
		UnityEngine.AI.NavMeshHit hit;
		// Snaps the object's position to the nearest navigation mesh point within 8 units and
		// paths to that point from the camera.
		if ( UnityEngine.AI.NavMesh.SamplePosition( go.transform.position, out hit, 8, 1 ) )
		{
			if ( UnityEngine.AI.NavMesh.CalculatePath( Camera.main.transform.position, hit.position, 1, NMP ) )
			{
				// Distance is the same field Update advances along a segment, so hit.distance + 1
				// carries over as starting progress on the first segment.
				Distance = hit.distance + 1;
				return true;
			}
		}
		if ( !GetNearestPath( NMP, go ) )
			return false;
		return true;
	}
	
	/// <summary>
	/// Releases control and clears Routing but leaves the component in place, unlike Escaped.
	/// </summary>
	public void Cancel()
	{
		ControlSystem.UnlockControl( gameObject );
		Routing = false;
	}
	
	public void CreatePath( GameObject Destination )
	{
		Approx = false;		
		PathToFollow = new UnityEngine.AI.NavMeshPath();
		// On failure nothing is locked or registered, and PathToFollow keeps the new path object.
		if ( !GetPathTo( PathToFollow, Destination ) )
		{
			Debug.LogError("Unable To Find Route!");
			return;
		}
		// Control is locked and the escapable registered only once a route is found; finishing the
		// route and Escaped both undo these.
		ControlSystem.LockControl( gameObject );
		Escapable.AddEscapable( this, true );
		Routing = true;
	}

	//Not the greatest name... I can understand that, but it beats the heck out of "Destroyable"
	public void Escaped()
	{
		//Tear us down
		ControlSystem.UnlockControl( this.gameObject );
		Escapable.RemoveEscapable( this );
		Destroy( this );
	}
}
