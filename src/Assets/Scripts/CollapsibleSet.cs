/*
 * Expands and collapses a group of UI rows through a UIVerticalManager. Each Toggle shows or hides
 * every child registered with AddChild, and turns the icon to -90 degrees when expanded or back to
 * no rotation when collapsed.
 */
using System.Collections.Generic;
using UnityEngine;

public class CollapsibleSet : MonoBehaviour
{
	public RectTransform ToggleIcon;
	public UIVerticalManager Manager;

	/// <summary>
	/// The set starts collapsed, so the first Toggle expands it.
	/// </summary>
	private bool Collapsed = true;
	private List<RectTransform> Children = new List<RectTransform>();

	public void AddChild(GameObject GO)
	{
		Children.Add(GO.GetComponent<RectTransform>());
	}

	public void Toggle()
	{
		Debug.Log("Toggling!");
		Collapsed = !Collapsed;

		if(!Collapsed)
		{
			foreach(var C in Children)
			{
				Manager.Show(C);
			}

			this.ToggleIcon.transform.localRotation = Quaternion.Euler(0, 0, -90);
		}
		else
		{
			foreach(var C in Children)
			{
				Manager.Hide(C);
			}

			this.ToggleIcon.transform.localRotation = Quaternion.identity;
		}
	}
}
