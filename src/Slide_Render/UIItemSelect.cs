using System;
using UnityEngine;
using UnityEngine.UI;

public class UIItemSelect : MonoBehaviour
{
	/// <summary>
	/// The currently selected Item
	/// </summary>
	public GameObject SelectedItem;

	// Use this for initialization
	void Start ()
	{

	}

	/// <summary>
	/// Called to update the selected object
	/// </summary>
	/// <param name="select">Object to select</param>
	public void SetSelection (GameObject select)
	{
		string name = String.Empty;
		string des = String.Empty;
		bool change = false;
		// Choosing the already selected item again toggles it off.
		if (select == SelectedItem) {
			change = true;
		}
		if (SelectedItem != null || change) {
			//clearing selection
			//resetting colour to white
			Text[] AllText = SelectedItem.GetComponentsInChildren<Text> ();
			foreach (Text T in AllText) {
				// The old item's name is read only when it is the one clicked again. Otherwise the
				// new selection supplies it.
				if (change && T.gameObject.name == "PointName") {
					name = T.text;
				} else {
					des = T.text;
				}
				T.color = Color.white;
			}
			SelectedItem = null;
		}

		// Only a different item becomes selected. Its "PointName" text gives the name, other texts
		// the description.
		if (!change) {
			//setting selection if it is not the same object as the previous
			SelectedItem = select;
			//settin color to red
			Text[] AllText = SelectedItem.GetComponentsInChildren<Text> ();
			foreach (Text T in AllText) {
				if (T.gameObject.name == "PointName") {
					name = T.text;
				} else {
					des = T.text;
				}
				T.color = Color.red;
			}
		}
		if (CollabConnection.Instance.IsBroadcasting && name != string.Empty) {
		}
	}

}
