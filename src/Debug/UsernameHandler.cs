/*
 * While connected, the username button resets ConnectedTo to -1 and resends the current name.
 * Otherwise it opens a text popup whose answer becomes the new name, is saved in PlayerPrefs and
 * is followed by a reconnect.
 */
using UnityEngine;
using UnityEngine.UI;

public class UsernameHandler : MonoBehaviour
{
	
	public CollabConnection CollabUI;
	public PopupTextEntry PopupText;

	public void ChangeUserNameClick()
	{
		if(CollabUI.ConnectedTo != -1) //I was connected, disconnect.
		{
			CollabUI.ConnectedTo = -1;
			CollabUI.UpdateUsername(CollabUI.Username);
		}
		else
		{
			RectTransform RT = gameObject.GetComponent<RectTransform>();

			// Turning the popup off and on again re-runs its disable and enable handlers, so it
			// starts fresh before being placed.
			PopupText.gameObject.SetActive(false);
			PopupText.gameObject.SetActive(true);
			PopupText.PopupAt(-500, -500, PopupTextEntry.AppearOnSide.left, this.gameObject, "Enter a new Username:", CollabUI.Username, false);
            PopupText.TextHandler = HandleUserName;
		}
	}

	public void HandleUserName(string newUserName)
    {
		CollabUI.UpdateUsername(newUserName);
        PlayerPrefs.SetString("ARDICollabUser", newUserName);
        CollabUI.Reconnect();
    }
}
