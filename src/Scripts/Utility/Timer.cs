/*
 * Percentage moves only while Update is called each frame: rising adds Step(deltaTime) and ends at
 * high on 1, and falling subtracts it and ends at low on 0. Start, Downwards and Reverse only set
 * the direction.
 */
using UnityEngine;

public abstract class Timer
{
	public enum TimerState
	{
		low,
		rising,
		high,
		falling
	}

	public TimerState State = TimerState.low;
	public float Percentage;

	public void Start()
	{
		State = TimerState.rising;
	}

	public void Downwards()
	{
		State = TimerState.falling;
	}

	public void Reverse()
	{
		if (State == TimerState.rising || State == TimerState.high)
			State = TimerState.falling;
		else
			State = TimerState.rising;
	}

	public void Update()
	{
		if (State == TimerState.rising)
		{
			Percentage = Mathf.Min(1f, Percentage + Step(Time.deltaTime));
			if (Percentage >= 1f)
				State = TimerState.high;
		}
		else if (State == TimerState.falling)
		{
			Percentage = Mathf.Max(0f, Percentage - Step(Time.deltaTime));
			if (Percentage <= 0f)
				State = TimerState.low;
		}
	}

	protected abstract float Step(float Seconds);
}

public class LinearTimer : Timer
{
	float Duration;

	public LinearTimer(float Seconds)
	{
		Duration = Seconds;
	}

	protected override float Step(float Seconds)
	{
		// A Duration of zero or less covers the whole way in one Update. Otherwise 0.5 s of a 2 s
		// timer steps 0.25.
		return Duration <= 0f ? 1f : Seconds / Duration;
	}
}
