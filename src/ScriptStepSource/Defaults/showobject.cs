using UnityEngine;

/// <summary>
/// Enables the Renderer on Target, and on every descendant when AndChildren is exactly "yes". It
/// finishes even if Target is missing.
/// </summary>
public class showobject : ScriptStep {
	//Items You Can Count On Having, mostly a copy of the source code
	
	#region Parameters
	public string Target;
	public string AndChildren = "yes";
	#endregion

	#region Script-Specific Functions
	//showobject show a target and all its child objects
	void ShowChildren(GameObject G)
	{
		if (G.GetComponent<Renderer>() != null)
			G.GetComponent<Renderer>().enabled = true;
		int Count = G.transform.childCount;
		for (int x = 0; x < Count; x++)
		{
			ShowChildren(G.transform.GetChild(x).gameObject);
		}
	}
	#endregion

	#region ScriptStep Overloads
	public override void Begin()
	{
		// Looks the target up with Parent.Get, not GetObjectByName as hideobject does.
		GameObject Obj = Parent.Get(Target);

		if (Obj == null)
		{
			Debug.LogError("Could Not Find Target Object");
		}
		else
		{
			if (Obj.GetComponent<Renderer>() != null)
				Obj.GetComponent<Renderer>().enabled = true;
			if (AndChildren == "yes")
				ShowChildren(Obj);
		}
		Finished();
	}
	#endregion
}
