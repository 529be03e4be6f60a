/*
 * Moves the object to Target over a time set by MovementSpeed, easing each axis with SmoothStep,
 * while keeping it at least MinRange from LookAtTarget and aiming at it. Go starts a run and locks
 * control, Update drives it while StartTime is not -1, and Finish unlocks control. Over the first
 * second the main camera also turns from its prior rotation toward that aim.
 */
using UnityEngine;

public class MoveToWithFocus : MonoBehaviour
{
	public Transform Target;
	public Transform LookAtTarget;
	public float MinRange = 0.5f;
	float TotalTime;
	/// <summary>
	/// The value -1 marks that no run is in progress.
	/// </summary>
	float StartTime = -1;
	public float MovementSpeed = 2f;
	
	Vector3 OriginPosition;
	Quaternion InitialRotation;
	Quaternion FinalRotation;
	bool Rotating;
	bool WasLookEnabled = true;
	
	public void Go()
	{
		//Freeze Us
		WasLookEnabled = true;
		ControlSystem.LockControl(gameObject);
		
		//Establish Our Reference Point
		OriginPosition = transform.position;
		InitialRotation = Camera.main.transform.rotation;
		Camera.main.transform.LookAt(LookAtTarget);
		Rotating = true;
		StartTime = Time.time;
		// Duration in seconds: 6 units at speed 2 takes 3 seconds.
		TotalTime = ( Target.position - transform.position ).magnitude / MovementSpeed;
	}
	
	void Finish()
	{
		ControlSystem.UnlockControl(gameObject);
		StartTime = -1;
	}
	
	void Update()
	{
		if (StartTime != -1)
		{
			float Ratio = (Time.time - StartTime) / TotalTime;
			// The last frame clamps to 1 and still places the object before stopping.
			if ( Ratio >= 1 )
			{
				Ratio = 1;
				Finish();
			}	
			transform.position = new Vector3(Mathf.SmoothStep( OriginPosition.x, Target.position.x, Ratio ), Mathf.SmoothStep( OriginPosition.y, Target.position.y, Ratio ), Mathf.SmoothStep( OriginPosition.z, Target.position.z, Ratio ));
			Vector3 OffsetFromTarget = transform.position - LookAtTarget.position;
			float Distance = OffsetFromTarget.magnitude;
			if (Distance < MinRange)
			{
				// Pushes the object back out along the line from LookAtTarget: at 0.25 units with
				// MinRange 0.5, the offset is doubled to 0.5.
				float DesiredOffset = MinRange / Distance;
				transform.position -= OffsetFromTarget;
				transform.position += OffsetFromTarget * DesiredOffset;
			}
			
			transform.LookAt(LookAtTarget);
			FinalRotation = transform.rotation;
			
			
			if ( Rotating )
			{
				// Uses raw elapsed seconds, so the camera turn completes after one second whatever
				// the travel time.
				float RotRatio = Mathf.SmoothStep( 0, 1, Time.time - StartTime );
				if ( RotRatio > 1 )
				{
					Camera.main.transform.rotation = FinalRotation;
					Rotating = false;
				}
				Camera.main.transform.rotation = Quaternion.Slerp( InitialRotation, FinalRotation, RotRatio );
			}
			
		}
	}
}
