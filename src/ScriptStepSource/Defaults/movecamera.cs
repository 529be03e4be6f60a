/*
 * Flies the main camera from its current pose to the named object's position plus Offset, while
 * turning it to face the object. The turn eases in over one second and the move over 0.4 seconds
 * per unit of distance, each with SmoothStep. The step finishes once both times have passed.
 */
using UnityEngine;

public class movecamera : ScriptStep {
	//Items You Can Count On Having
	
	#region Parameters
	public string Target = string.Empty;
	public string Offset = "1,0,0";
	/// <summary>
	/// These are stored as absolute Time.time end points, not as durations.
	/// </summary>
	float TotalTravelTime = -1;
	float TotalTurnTime = -1;
	float StartTime = -1;
	#endregion
	
	#region Script-Specific Variables
	GameObject CameraTarget;
	Vector3 OriginalCameraPos;
	Quaternion OriginalCameraOrientation;
	Vector3 TargetCameraPos;
	Quaternion TargetCameraOrientation;
	GameObject TargetObject;
	#endregion
	
	#region ScriptStep Overloads
	//Begin Logic
	public override void Begin()
	{
		TargetObject = Parent.GetObjectByName(Target);
		if (TargetObject == null)
		{
			Debug.LogWarning("Instruction System: Camera Target Object Not Found");
			// Returns without calling Finished.
			return; //Can Not Continue
		}
		//Remember the original
		OriginalCameraPos = Camera.main.transform.position;
		OriginalCameraOrientation = Camera.main.transform.rotation;
		//Break up our Offset
		Vector3 RealOffset = new Vector3(1, 1, 1);
		// Offset is "x,y,z" parsed with float.Parse; an empty string keeps (1,1,1).
		if (Offset != string.Empty)
		{
			string[] Coordinates = Offset.Split(',');
			RealOffset = new Vector3( float.Parse(Coordinates[ 0 ]), float.Parse( Coordinates[ 1 ]), float.Parse( Coordinates[ 2 ]));
		}
		TargetCameraPos = TargetObject.transform.position + RealOffset;
		TargetCameraOrientation = Quaternion.LookRotation( TargetObject.transform.position - TargetCameraPos);
		StartTime = Time.time;
		// For example, a target 5 units away ends travel 2 seconds after StartTime.
		TotalTravelTime = Time.time + ( TargetCameraPos - OriginalCameraPos ).magnitude * 0.4f;
		TotalTurnTime = Time.time + 1;
	}	

	//Late-Update Logic
	public override void OnUpdate()
	{
		//Check For Status Finish
		if ( Time.time > TotalTravelTime && Time.time > TotalTurnTime )
		{
			Finished();
		}

		//Turn Us
		float TRatio = ( Time.time - StartTime ) / ( TotalTurnTime - StartTime );
		if ( TRatio > 1 )
			Camera.main.transform.LookAt( TargetObject.transform.position, Vector3.up );
		else
		{
			// Each frame computes the look rotation toward the object, then blends it from the
			// original orientation.
			Quaternion Temp = Camera.main.transform.rotation;
			Camera.main.transform.LookAt( TargetObject.transform.position, Vector3.up );
			Camera.main.transform.rotation = Quaternion.Slerp( OriginalCameraOrientation, Camera.main.transform.rotation, Mathf.SmoothStep( 0, 1, TRatio ) );
		}
		//Move Us
		TRatio = ( Time.time - StartTime ) / ( TotalTravelTime - StartTime );
		if ( TRatio > 1 )
			Camera.main.transform.position = TargetCameraPos;
		else
			Camera.main.transform.position = Vector3.Lerp(OriginalCameraPos, TargetCameraPos, Mathf.SmoothStep( 0, 1, TRatio ) ) ;
	}

	public override void Skip()
	{
		// Only the camera's position is set here.
		Camera.main.transform.position = TargetCameraPos;
	}

	//Cleanup
	public override void Cleanup()
	{
		UnityEngine.Object.Destroy(CameraTarget);
	}
	#endregion
}
