/*
 * Slides the object horizontally toward Target, with a speed that can scale to the remaining
 * distance, and slerps its rotation by the fraction of distance covered. Near the end it snaps
 * onto Target, unlocks control and disables itself.
 */
using UnityEngine;

public class MoveTo : MonoBehaviour
{
	public Transform Target;
	public float Speed = 5;
	public float RotarySpeed = 60;
	public bool ScaleRotationToDistance = true;
	public bool ScaleSpeedToDistance = true;
	public GameObject NotifyWhenDone;
	public bool WasLookActive = true;
	public bool WasMovementActive = true;
	
	
	bool MLActive = true;
	Quaternion FromQuat;
	float StartTime;
	float TotalDistance;
	
	void Update()
	{
		// On the first frame of a run, locks control, records the starting rotation and marks
		// TotalDistance to be measured.
		if (MLActive)
		{
			ControlSystem.LockControl(gameObject);
			FromQuat = transform.localRotation;
			
			TotalDistance = -1;
			MLActive = false;
		}
		float TotalSpeed = Speed;
		Vector3 IsolateYPos;
		try
		{
			IsolateYPos = transform.position - Target.position;
		}
		catch
		{
			// Reached when reading Target throws, as it does when Target is unassigned or
			// destroyed.
			ControlSystem.UnlockControl(gameObject);
			Destroy(this); //we'll just call it a day on this one.
			return;
		}
		IsolateYPos.y = 0;
		float HDist = IsolateYPos.magnitude;
		if (TotalDistance == -1)
			TotalDistance = Mathf.Abs(HDist);
		if (ScaleSpeedToDistance)
		{
			// Speed becomes distance plus one: 4 units away moves at 5 units per second, easing
			// down toward 1.
			TotalSpeed = HDist + 1;
		}
		if (Mathf.Abs(HDist) > 0.01)
		{

			IsolateYPos.Normalize();
			IsolateYPos *= TotalSpeed;
			IsolateYPos *= Time.deltaTime;

			transform.localPosition -= IsolateYPos;
		}
		else
		{
			transform.position = Target.position;
		}
		//do the turn
		float R = ( TotalDistance - HDist ) / TotalDistance;
		// R is the fraction covered: 7 of 10 units gives 0.7. Starting on the target makes R 0/0,
		// which is NaN; the test fails and the run finishes at once.
		if ( R < 0.98 )
			transform.rotation = Quaternion.Slerp( FromQuat, Target.rotation, R );
		else
		{
			transform.position = Target.position;
			transform.rotation = Target.rotation;
			ControlSystem.UnlockControl(gameObject);
			// Reset so that re-enabling the component starts a fresh run.
			MLActive = true;
			enabled = false;
		}
	}
}
