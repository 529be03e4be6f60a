/*
 * Sets the enabled flag of each MonoBehaviour on the named object whose type name exactly matches
 * Script, then finishes, even when the object is missing.
 */
using UnityEngine;

public class behaviour : ScriptStep
{
	//Items You Can Count On Having, mostly a copy of the source code

	#region Parameters
	public string Target;
	public string Script;
	public string Enable;
	#endregion

	#region ScriptStep Overloads
	public override void Begin()
	{
		GameObject Obj = Parent.GetObjectByName(Target);

		if (Obj == null)
		{
			Debug.LogError("Could Not Find Target Object");
		}
		else
		{
			MonoBehaviour[] behaviors = Obj.GetComponents<MonoBehaviour>();
			foreach( MonoBehaviour m in behaviors )
			{
				if ( m.GetType().Name == Script )
				{
					// Only "true" or "yes", matched case-sensitively, enables; any other value
					// disables.
					if ( Enable == "true" || Enable == "yes" )
						m.enabled = true;
					else
						m.enabled = false;
				}
			}
		}
		Finished();
	}
	#endregion
}
