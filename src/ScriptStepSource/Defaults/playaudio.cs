/*
 * Plays a clip from Resources through an AudioSource it adds to the main camera, and finishes when
 * playback stops. The Created flag marks that source as this step's own, so whichever exit path
 * runs first destroys it once.
 */
using UnityEngine;

public class playaudio : ScriptStep {
	//Items You Can Count On Having
	
	#region Parameters
	public string FileName;
	#endregion

	#region Script-Specific Variables
	AudioSource Src;
	bool Created = false;
	#endregion

	#region Script-Specific Functions
	#endregion

	#region ScriptStep Overidables
	public override void Begin()
	{
		if (Src == null)
		{
			if (Src == null)
			{
				Src = Camera.main.gameObject.AddComponent<AudioSource>();
				Src.loop = false;
				Src.bypassEffects = true;
				Created = true;
			}	
		}
		try
		{	
			string Real = FileName;
			// Names are relative to Parent.Folder unless they start with '/', which is stripped:
			// Folder "Intro" with "hello" gives "Intro/hello", and "/sfx/beep" gives "sfx/beep".
			// An empty FileName throws here, and the catch finishes the step.
			if ( Real[ 0 ] != '/' )
			{
				if ( Parent.Folder != string.Empty )
				{
					Real = Parent.Folder + "/" + Real;
				}
			}
			else
			{
				Real = Real.Substring( 1 );	
			}
			
			Src.clip = (AudioClip)Resources.Load(Real, typeof(AudioClip));
			// A missing clip is only logged; nothing plays, so the next update finishes the step.
			if (Src.clip == null)
			{
				Debug.LogError("Unable To Play " + Real);
			}
			Src.Play();
		}
		catch
		{
			//Something Terrible Has Happened
			Finished();
		}
		base.Begin();
	}
	
	//Skip Our Logic
	public override void Skip()
	{
		Src.Stop();
		if (Created == true)
			UnityEngine.Object.Destroy(Src);
		Created = false;
        base.Skip();
	}
	
	//Do Our Logic
	public override void OnUpdate()
	{
		if ( Src.isPlaying == false )
		{
			if ( Created == true )
		   		UnityEngine.Object.Destroy( Src );
			Created = false;
			Finished();
		}
	}

	//Cleanup
	public override void Cleanup()
	{
		if ( Created == true )
			UnityEngine.Object.Destroy( Src );	//Hard Cleanup
		Created = false;
	}
	#endregion
}
