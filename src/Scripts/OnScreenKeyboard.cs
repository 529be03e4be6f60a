/*
 * Keeps a private flag that Open sets and Close clears.
 */
using UnityEngine;

public class OnScreenKeyboard : MonoBehaviour {
	bool OSK = false;

	public void Open()
	{
		OSK = true;
	}

	public void Close()
	{
		OSK = false;
	}
}
