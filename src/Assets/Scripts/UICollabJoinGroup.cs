/*
 * Button handler that asks the collaboration connection to join the configured group.
 */
using UnityEngine;
using UnityEngine.UI;

public class UICollabJoinGroup : MonoBehaviour
{
    public CollabConnection Connection;
    public int GroupID;

    public void JoinGroup()
    {
        Connection.JoinGroup(GroupID);
    }
}
