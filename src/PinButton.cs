/*
 * Hands its SharedVariable to PinList.ToggleTag, which pins or unpins that variable's live value.
 */
using UnityEngine;

public class PinButton : MonoBehaviour {
	public SharedVariable Var;

	public void PinToggle()
	{
		PinList.ToggleTag(Var);
	}
}
