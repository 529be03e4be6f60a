/*
 * Step for movie playback. OnUpdate finishes the step as soon as CurrentMovie is null or not
 * playing, and Skip stops a playing movie and clears it. Begin only looks up the UI component; no
 * code in this class assigns a movie.
 */
using UnityEngine;

public class playvideo : ScriptStep {
	//Items You Can Count On Having

	#region Parameters
	public string FileName;
	#endregion

	#region Script-Specific Variables
	bool MovieTexturePlaying = false;
	ScriptSystemNewUI SSUI;
	MovieTexture CurrentMovie = null;
	#endregion

	#region Script-Specific Functions
	#endregion

	#region ScriptStep Overrides
	//Begin Our Action List
	public override void Begin()
	{
		SSUI = Camera.main.GetComponent<ScriptSystemNewUI>();
		string R = FileName;
		base.Begin();
	}

	//Skip Our Logic
	public override void Skip()
	{
		if (CurrentMovie != null)
		{
			if (CurrentMovie.isPlaying)
			{
				CurrentMovie.Stop();
				CurrentMovie = null;
				MovieTexturePlaying = false;
			}	
		}
		base.Skip();
	}
	
	//Do Our Logic
	public override void OnUpdate()
	{
		if (CurrentMovie == null || CurrentMovie.isPlaying == false)
		{
			Debug.Log("Movie Complete!");
			Finished();
		}
	}

	//Cleanup
	public override void Cleanup()
	{
	}
	#endregion
}
