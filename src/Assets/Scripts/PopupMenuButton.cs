/*
 * Clicking this object's Button sends ID and Code to the PopupListMenu found on this object or its
 * ancestors.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupMenuButton : MonoBehaviour
{
	public int ID;
	public string Code;

	void Start()
	{
		GetComponent<Button>().onClick.AddListener(Pressed);
	}

	public void Pressed()
	{
		GetComponentInParent<PopupListMenu>().ButtonPressed(ID, Code);
	}
}
