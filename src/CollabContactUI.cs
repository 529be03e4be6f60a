/*
 * Holds one contact's details in the UI. Its buttons ask the connection to open a message to, or
 * share with, the user whose server ID is looked up from Name.
 */
using UnityEngine;
using UnityEngine.UI;

public class CollabContactUI : MonoBehaviour
{
    public int SessionID;
    public string Name;
    public CollabConnection Collab;

    public GameObject MessageIcon;
    public GameObject ShareIcon;

    public int UserID;

    public void MessageUser()
    {
        Collab.MessageWith(CollabConnection.GetServerUserIDFromName(Name));
    }

    public void ShareWithUser()
    {
        Collab.ShareWith(CollabConnection.GetServerUserIDFromName(Name));
    }

}
