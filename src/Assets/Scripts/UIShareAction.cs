/*
 * Sends the attached share handler through the connection, then calls CloseAllTabs on it.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIShareAction : MonoBehaviour
{
    public IShareHandler Handle;
    public CollabConnection Connection;

    public void Share()
    {
        Connection.SendShare(Handle);
        Connection.CloseAllTabs();
    }
}
