/*
 * Turns off broadcasting and tells the group with a CANCELBROADCAST message carrying this
 * session's ID, then hides its own GameObject whether or not a broadcast was running.
 */
using UnityEngine;
using UnityEngine.UI;

public class StopBroadcasting : MonoBehaviour
{
	/// <summary>
	/// Called to stop broadcasting
	/// </summary>
	public void CancelBroadcast ()
	{
		if (CollabConnection.Instance != null && CollabConnection.Instance.IsBroadcasting) {
			CollabConnection.Instance.IsBroadcasting = false;
			CollabConnection.Instance.BroadcastToGroup ("CANCELBROADCAST^" + CollabConnection.GetSessionID ());
		}
		gameObject.SetActive (false);
	}
}
