/*
 * Turns the main camera from its current rotation to face the named object over Duration seconds
 * with a linear slerp, then finishes.
 */
using UnityEngine;

public class rotatecamera : ScriptStep {
	//Items You Can Count On Having

	#region Parameters
	public string Target;
	public string Duration = "1";
	#endregion

	#region Script-Specific Variables
	Quaternion InitialRotation;
	Quaternion FinalRotation;
	float StartTime;
	float RealDuration = 1f;
	#endregion

	#region Script-Specific Functions
	#endregion

	#region ScriptStep Overrides
	//Begin Our Action List
	public override void Begin()
	{
		GameObject Target = Parent.GetObjectByName( this.Target );
		if ( Target == null )
		{
			Finished();
			return;
		}
		InitialRotation = Camera.main.transform.rotation;
		// The target rotation is found by aiming the camera and reading the result back, then the
		// original rotation is restored.
		Camera.main.transform.LookAt( Target.transform );
		FinalRotation = Camera.main.transform.rotation;
		Camera.main.transform.rotation = InitialRotation;
		// Duration must be numeric text; float.Parse throws otherwise.
		RealDuration = float.Parse( Duration );
		StartTime = Time.time;
	}

	//Skip Our Logic
	public override void Skip()
	{
		Camera.main.transform.rotation = FinalRotation;
		base.Skip();
	}
	
	//Do Our Logic
	public override void OnUpdate()
	{
		// For example, Duration 2 with 1 second elapsed gives 0.5. Slerp clamps values past 1, so
		// the final frame still lands on FinalRotation.
		float Ratio = ( Time.time - StartTime ) / RealDuration;
		if ( Ratio > 1 )
		{
			Camera.main.transform.rotation = FinalRotation;
			Finished();
		}
		Camera.main.transform.rotation = Quaternion.Slerp( InitialRotation, FinalRotation, Ratio );
	}
	#endregion
}
