/*
 * Shows a text popup that asks for a new group name and passes the entered text to
 * CollabConnection.AddGroup.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class GroupHandler : MonoBehaviour
{
    public PopupTextEntry PopupText;
    public CollabConnection CollabUI;

    public GameObject AlignWith;

    public void OnClick()
    {
        // Uses this object as the popup's anchor when no other is set.
        if (AlignWith == null)
            AlignWith = this.gameObject;

        // Turning the popup off and on again restarts it, so its enable handlers run again even if
        // it was already showing.
        PopupText.gameObject.SetActive(false);
        PopupText.gameObject.SetActive(true);

        PopupText.TextHandler = HandleGroupChange;
        PopupText.PopupAt(-750f, -400f, PopupTextEntry.AppearOnSide.left, AlignWith, "Enter a new Group Name:", "Group Name Here", false);                

    }

    public void HandleGroupChange(String Name)
    {

        CollabConnection.AddGroup(Name);
    }

}
