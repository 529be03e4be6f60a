/*
 * Resolves slash-separated paths to game objects in the scene hierarchy. A path starting with
 * "#id" begins at the Identity under "Environment" whose ARDIID matches. A path starting with "/"
 * begins at "Dynamic Object Base", as does any path whose RelativeTo is null; otherwise the path
 * begins at RelativeTo. Each segment then steps to a child by case-insensitive name, ".." steps to
 * the parent and "*name" searches all descendants.
 */
using UnityEngine;

public class VEAssetHierarchy
{
	public VEAssetHierarchy ()
	{
	}
	
	/// <summary>
	/// Breadth-first search: ToVisit grows while it is walked, so G is checked first, then its
	/// children, then its grandchildren, and the shallowest case-insensitive match is returned.
	/// </summary>
	public static GameObject SearchForInChildren(string name, GameObject G)
	{
		string Match = name.ToLower();
		System.Collections.Generic.List<GameObject> ToVisit = new System.Collections.Generic.List<GameObject>();
		ToVisit.Add(G);
		int i = 0;
		for(i = 0; i < ToVisit.Count; i ++)
		{
			if(ToVisit[i].name.ToLower() == Match)
			{
				return ToVisit[i];
			}
			foreach(Transform InEach in ToVisit[i].transform)
			{
				ToVisit.Add(InEach.gameObject);
			}
		}
		return null;
	}

	public static GameObject Find(string S, GameObject RelativeTo=null)
	{
		GameObject Result = RelativeTo;
		// An empty path returns RelativeTo unchanged.
		if(S==string.Empty)
		{
			return Result;
		}
		string[] Commands = S.Split('/');
		try
		{
			int i = 0;
			if(Commands[0]!=string.Empty && Commands[0][0] =='#')
			{
				int ID = int.Parse(Commands[0].Substring (1));
				GameObject Env = GameObject.Find("Environment");
				Result = System.Array.Find(Env.GetComponentsInChildren<Identity>(), I => I.ARDIID == ID).gameObject;
				i++;
			}
			// A leading slash makes Commands[0] empty. For example, "/a/b" splits into {"", "a",
			// "b"}, starts at Dynamic Object Base, then steps to child a and then to its child b.
			if(Commands[0] == string.Empty)
			{
				RelativeTo = null;
				Result = null;
				i++;
			}
			if(Result == null)
			{
				Result = GameObject.Find("Dynamic Object Base");
			}
			for(; i < Commands.Length; i++)
			{
				string Search = Commands[i].ToLower();
				if(Commands[i]=="..")
				{
					if(Result!=null && Result.transform.parent!=null)
					{
						Result = Result.transform.parent.gameObject;
					}
					continue;
				}
				if(Commands[i][0]=='*')
				{
					string A = Commands[i].Substring(1);
					Result = SearchForInChildren(A,Result);
					continue;
				}
				bool Found = false;
				foreach(Transform InEach in Result.transform)
				{
					if(InEach.gameObject.name.ToLower()==Search)
					{
						Result = InEach.gameObject;
						Found = true;
						break;
					}
				}
				if(Found == false)
				{
					return null;
				}
			}
			return Result;
		}
		catch
		{
			return null;
		}
	}
}
