using UnityEngine;

/// <summary>
/// Drives the shader blur size and moves the camera between Origin and TransitionOffset as the blur
/// ramps.
/// </summary>
public class BlurControl : MonoBehaviour
{

	public enum BlurState
	{
		Clear,
		BlurOut,
		BlurIn,
		Blurred,
	}

	/// <summary>
	/// Value to set on shader
	/// </summary>
	public float Value;

	/// <summary>
	/// Track changes then update accordingly
	/// </summary>
	private float Prev;

	/// <summary>
	/// Current state of the blur
	/// </summary>
	public BlurState State;

	/// <summary>
	/// the blur material to use
	/// </summary>
	public Material BlurMaterial;

	/// <summary>
	/// start position of the walk camera
	/// </summary>
	private Vector3 Origin;

	/// <summary>
	/// Speed of the blur
	/// </summary>
	public float BlurSpeed = 2.0f;

	/// <summary>
	/// limit of the travel distance of the walk cam
	/// </summary>
	public float MaxWalk = 20.0f;

	/// <summary>
	/// how strong the blur is
	/// </summary>
	public float MaxBlur = 20.0f;

	/// <summary>
	/// offset of the camera for the blur camera to remember
	/// </summary>
	public Vector3 TransitionOffset = Vector3.zero;


	// Use this for initialization
	void Start ()
	{
		Value = 0.0f;
		Prev = 0.0f;
		Origin = transform.position;
		TransitionOffset = Origin;
		BlurMaterial.SetFloat ("_blurSizeXY", Value);
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Prev holds the last value sent, so SetFloat runs only when Value changes. The clamp caps
		// it at 20 whatever MaxBlur is.
		if (Value != Prev) {
			Value = Mathf.Clamp (Value, 0.0f, 20.0f);
			Prev = Value;
			BlurMaterial.SetFloat ("_blurSizeXY", Value);
		}

		// Value rises by BlurSpeed per second. With the defaults 2 and 20, a full blur takes about
		// 10 seconds.
		if (State == BlurState.BlurIn && Value < MaxBlur) {
			//Start blur
			Value += Time.deltaTime * BlurSpeed;

			//percentage of blur complete for percentage of travel
			float perc = Value / MaxWalk;

			//lerp from orgin to new position
			transform.position = Vector3.Lerp (Origin, -TransitionOffset, perc);

			//clamp and update state on complete
			if (Value > MaxBlur) {
				// The last step can overshoot, so it is pinned before the state change stops the
				// ramp.
				Value = MaxBlur;
				State = BlurState.Blurred;
			}
		}

		if (State == BlurState.BlurOut && Value > 0.0f) {
			//start Unblur
			Value -= Time.deltaTime * BlurSpeed;

			//percentage of blur complete for percentage of travel
			float perc = Value / MaxWalk;

			//lerp from orgin to new position
			transform.position = Vector3.Lerp (Origin, TransitionOffset, perc);

			//clamp and update state on complete
			if (Value < 0) {
				Value = 0;
				State = BlurState.Clear;
				TransitionOffset = Origin;
			}
		}
	}
}
