using UnityEngine;

public static class GUIEffects
{
	// Fades what is drawn next in with the timer.
	public static void FadeIn(LinearTimer T)
	{
		Color C = GUI.color;
		C.a = T.Percentage;
		GUI.color = C;
	}
}
