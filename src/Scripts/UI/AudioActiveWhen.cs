/*
 * Drives an AudioSource and optional animations from one shared property. The property counts as
 * on when its value equals OnValue, or, with OnValue "*", when it is anything but "0": "3" is on
 * and "0" is off. Start binds through InteractionSystem.Depend and sets the initial state.
 * PropertyUpdated reacts only to on/off edges and chooses a startup or shutdown path, which Update
 * then follows by polling the sound or animation until it ends.
 */
using UnityEngine;

public class AudioActiveWhen : MonoBehaviour, ISharedPropertyUser {
	/// <summary>
	/// Last on/off state seen, so repeated updates with an unchanged state do nothing.
	/// </summary>
	private bool WasActive = false;
	public AudioClip StartupSound, ShutdownSound, RunningSound;
	public Animation StartupAnim, ShutdownAnim;
	public string PropertyName;
	public string OnValue;
	public AudioSource SoundSource;

	private SharedProperty Prop;
	private AnimationState WaitingState = null;
	/// <summary>
	/// 0 idle, 1 startup sound playing, 2 shutdown sound playing, 10 startup animation playing, 11
	/// shutdown animation playing.
	/// </summary>
	private int State = 0;

	void Start() {
		Prop = InteractionSystem.Depend(gameObject, this, PropertyName);
		if (SoundSource == null) {
			SoundSource = gameObject.AddComponent<AudioSource>();
		}
		if (Prop.Value == OnValue || (OnValue == "*" && Prop.Value != "0")) {
			WasActive = true;
			SoundSource.clip = RunningSound;
			if (RunningSound != null) {
				SoundSource.Play();
			}
		} else {
			SoundSource.enabled = false;
		}
	}


	void Update () {
		switch (State) {
		// Waiting For Startup To Complete
		case 1:
			// Once the one-shot startup sound ends, the looping running sound takes over; State
			// stays 1, but the looping clip keeps isPlaying true, so it is not restarted.
			if (!SoundSource.isPlaying) {
				SoundSource.loop = true;
				SoundSource.clip = RunningSound;
				SoundSource.Play();
			}
			break;
		// Waiting For Shutdown To Complete
		case 2:
			if (!SoundSource.isPlaying) {
				SoundSource.enabled = false;
			}
			break;
		// Waiting For Animation To Complete
		case 10:
			// The animation state was seeded at 0.01 when started, so a reading of exactly 0 is
			// taken as the clip having finished.
			if (WaitingState.normalizedTime == 0 && RunningSound != null) {
				SoundSource.enabled = true;
				SoundSource.loop = true;
				SoundSource.clip = RunningSound;
				SoundSource.Play();
				State = 0;
			}
			break;
		case 11:
			if (WaitingState.normalizedTime == 0) {
				SoundSource.enabled = false;
			}
			break;
		}
	}


	public void PropertyUpdated() {
		if (Prop.Value == OnValue || (OnValue == "*" && Prop.Value != "0")) {
			if (!WasActive) {
				WasActive = true;
				if (StartupSound != null) {
					State = 1;
					SoundSource.enabled = true;
					SoundSource.loop = false;
					SoundSource.clip = StartupSound;
					SoundSource.Play();
				} else {
					if (RunningSound != null) {
						SoundSource.enabled = true;
						SoundSource.loop = true;
						SoundSource.clip = RunningSound;
						SoundSource.Play();
						State = 0;
					}
					// A startup animation overrides State with 10, and Update then restarts the
					// running sound once the animation ends.
					if (StartupAnim != null) {
						GetComponent<Animation>().Play(StartupAnim.name);
						State = 10;
						WaitingState = GetComponent<Animation>()[StartupAnim.name];
						WaitingState.normalizedTime = 0.01f;
					}
				}
			}
		} else {
			if (WasActive) {
				WasActive = false;
				if (ShutdownSound != null) {
					SoundSource.Stop();
					SoundSource.clip = ShutdownSound;
					SoundSource.loop = false;
					SoundSource.Play();
					State = 2;
				} else if (ShutdownAnim != null) {
					GetComponent<Animation>().Play(ShutdownAnim.name);
					WaitingState = GetComponent<Animation>()[ShutdownAnim.name];
					WaitingState.normalizedTime = 0.01f;
					State = 11;
				} else if (RunningSound != null) {
					SoundSource.loop = false;
					SoundSource.Play();
					SoundSource.enabled = false;
					State = 0;
				}
			}
		} 
	}
}
