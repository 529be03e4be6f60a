/*
 * Shows a copy of a template rising over the target for Duration seconds. Begin clones and
 * activates the template and scales it to the target's largest renderer dimension. It then sets a
 * path that starts at the centre of the target's renderer bounds and rises by the height of the
 * whole subtree. OnUpdate moves the clone along that path, fading it in and out, then destroys it
 * and finishes.
 */
using UnityEngine;
using System;

public class risingindicator : ScriptStep
{
	public string Target;
	public string With;
	private GameObject Targ;
	private GameObject Clone;
	public string Duration = "1";
	private float Timing = 1.0f;
	private Vector3 PositionFrom = Vector3.zero;
	private Vector3 PositionTo = Vector3.zero;
	private float StartTime = -1.0f;
	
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
		
		try
		{
			Timing = float.Parse (Duration);
		}
		catch
		{}
		
		Clone = (GameObject)UnityEngine.Object.Instantiate(ToClone);
		Activate (Clone);
		//find the vertical extent of the object (including all non-jitter children)
		Vector2 VerticalExtent = GetObjectVerticalExtent(Targ);
		// The extent holds the lowest bottom and highest top across the target and all
		// descendants. Renderers spanning y 1 to 3 and 2 to 6 give (1, 6), a rise of 5.
		float MaxHeight = VerticalExtent.y - VerticalExtent.x;
		// The start uses only the target's own renderer, which must exist.
		PositionFrom = Targ.GetComponent<Renderer>().bounds.center;
		PositionTo = new Vector3(PositionFrom.x,PositionFrom.y + MaxHeight,PositionFrom.z);
		Clone.transform.position = PositionFrom;
		float MaxSize = GetObjectSize(Targ);
		Clone.transform.localScale = new Vector3(MaxSize,MaxSize,MaxSize);
		StartTime = Time.time;		
	}
	
	private Vector2 GetObjectVerticalExtent(GameObject G)
	{
		// Starting at (MaxValue, MinValue) lets any real bound replace it, and a subtree with no
		// renderers returns this pair, which the parent's comparisons then ignore.
		Vector2 Result = new Vector2(float.MaxValue, float.MinValue);
		if(G.GetComponent<Renderer>()!=null)
		{
			Bounds MB = G.GetComponent<Renderer>().bounds;
			if(MB.center.y + MB.extents.y > Result.y)
			{
				Result = new Vector2(Result.x,MB.center.y + MB.extents.y);
			}
			if(MB.center.y - MB.extents.y < Result.x)
			{
				Result = new Vector2(MB.center.y - MB.extents.y, Result.y);
			}
		}
		for(int Index = 0; Index < G.transform.childCount; Index ++)
		{
			Vector2 Child = GetObjectVerticalExtent(G.transform.GetChild(Index).gameObject);
			if(Child.y> Result.y)
			{
				Result = new Vector2(Result.x, Child.y);
			}
			if(Child.x < Result.x)
			{
				Result = new Vector2(Child.x,Result.y);
			}
		}
		return Result;
	}
	
	/// <summary>
	/// Uses the largest axis of G's own renderer bounds, so a size of (2, 5, 3) gives 5. Children
	/// are consulted only when G has no renderer; the largest child result is used, or 0 when
	/// nothing below renders.
	/// </summary>
	private float GetObjectSize(GameObject G)
	{
		if(G.GetComponent<Renderer>()!=null)
		{
			Bounds MB = G.GetComponent<Renderer>().bounds;
			float Result = MB.size.x;
			if(MB.size.y>Result)
			{
				Result = MB.size.y;
			}
			if(MB.size.z>Result)
			{
				Result = MB.size.z;
			}
			return Result;
		}
		float Result2 = 0;
		for(int Index=0;Index < G.transform.childCount; Index ++)
		{
			float Child = GetObjectSize(G.transform.GetChild(Index).gameObject);
			if(Child > Result2)
			{
				Result2 = Child;
			}
		}
		return Result2;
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
		if(Clone!=null)
		{
			UnityEngine.Object.Destroy(Clone);
			Clone = null;
		}
		Finished();	
	}
	
	public override void Cleanup()
	{
		if(Clone!=null)
		{
			UnityEngine.Object.Destroy(Clone);
		}
	}
	
	public override void OnUpdate ()
	{
		// Clone is null before a successful Begin and after Skip or completion.
		if(Clone == null)
		{
			return;
		}
		// The motion is linear, with no easing.
		float PercentDone = (Time.time - StartTime)/Timing;
		// At the end the clone is destroyed and cleared, so later calls return at the null check
		// above.
		if(PercentDone>=1)
		{
			PercentDone = 1.0f;
			Finished();
			UnityEngine.Object.Destroy (Clone);
			Clone=null;
			return;
		}
		// Alpha ramps over the first and last tenth. With Timing 1, alpha is 0.5 at 0.05 seconds
		// and again 0.5 at 0.95 seconds.
		if(PercentDone<0.1f)
		{
			float Amount = PercentDone*10.0f;
			Clone.GetComponent<Renderer>().material.SetColor("_Color",new Color(0.0f,1.0f,0.0f,Amount));
		}
		if(PercentDone>0.9f)
		{
			float Amount = 1.0f - ((PercentDone-0.9f)*10.0f);
			Clone.GetComponent<Renderer>().material.SetColor("_Color",new Color(0.0f,1.0f,0.0f,Amount));
		}
		Clone.transform.position = Vector3.Lerp(PositionFrom,PositionTo,PercentDone);
	}
}
