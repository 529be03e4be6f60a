using UnityEngine;
using UnityEngine.UI;

// One row of a PopupListMenu: a click hands its ID and code to the menu.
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
