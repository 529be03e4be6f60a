/*
 * Places an active copy of a possibly inactive template on a target, parented to it and one unit
 * above the centre of the target's renderer bounds. On success Begin does not call Finished, so
 * the marker stays until Skip or Cleanup destroys it.
 */
using UnityEngine;

public class pointat : ScriptStep
{
	public string Target;
	public string With;
	private GameObject Targ;
	private GameObject Clone;
	
	public override void Begin ()
	{
		//find a target object
		Targ = Parent.GetObjectByName(Target);
		GameObject ToClone = Parent.GetInactiveObjectByName(With);
		if(Targ == null || ToClone == null)
		{
			Debug.LogError("UNABLE TO FIND TARGET: " + Target);
			Finished ();
			return;
		}
		// The copy takes on the template's inactive state, so Activate turns on the clone and
		// every descendant.
		Clone = (GameObject)UnityEngine.Object.Instantiate(ToClone);
		Activate (Clone);
		Clone.transform.parent = Targ.transform;
		Clone.transform.position = Targ.GetComponent<Renderer>().bounds.center;
		// Translate defaults to the clone's local space, so this moves one unit along the clone's
		// own up axis.
		Clone.transform.Translate(0,1,0);
	}

	void Activate(GameObject G)
	{
		G.active = true;
		for(int Index = 0; Index < G.transform.childCount; Index ++)
		{
			Activate(G.transform.GetChild(Index).gameObject);
		}
	}
		
	public override void Skip ()
	{
		UnityEngine.Object.Destroy(Clone);
		Clone = null;
		Finished();		
	}
	
	public override void Cleanup ()
	{
		if(Clone!=null)
		{
			UnityEngine.Object.Destroy (Clone);
			Clone = null;
		}
		base.Cleanup ();
	}
}
