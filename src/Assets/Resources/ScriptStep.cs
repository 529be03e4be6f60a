/*
 * Base for script commands: Begin moves a stopped step to running, and subclasses call Finished to
 * set it back to stopped and run the OnFinish hook.
 */
using UnityEngine;

public class ScriptStep
{
	public enum StepStyle
	{
		running,
		stopped,
		blocking,
		persistent,
		finished
	}
	public ScriptSystem2 Parent;
	public StepStyle State = StepStyle.stopped;
	
	public virtual void Begin()
	{
		if(State == StepStyle.stopped)
		{
			State = StepStyle.running;
		}
	}
	
	public virtual bool AllowChildren()
	{
		return true;
	}
	
	public virtual void OnFinish()
	{
		
	}
	
	protected void Finished()
	{
		State = StepStyle.stopped;
		OnFinish();
	}
	
	/// <summary>
	/// Case-insensitive truth test: "y", "1", "yes", "true" and "on" are true, and anything else is
	/// false.
	/// </summary>
	public static bool BoolActive(string S)
	{
		switch(S.ToLower())
		{
			case "y":
			case "1":
			case "yes":
			case "true":
			case "on":
				return true;
			default:
				return false;
		}
	}
	
	public virtual void Skip()
	{
		
	}
	
	public virtual void Cleanup()
	{
		
	}
	
	public virtual void OnUpdate()
	{
		
	}
}
