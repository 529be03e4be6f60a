using UnityEngine;
using UnityEngine.UI;

public class BroadcastScrollBar : MonoBehaviour
{
	/// <summary>
	/// Reference to the Scroll Bar UI Component
	/// </summary>
	public Scrollbar Scroll;

	/// <summary>
	/// Called to set broadcast if the scroll bar is changed
	/// </summary>
	public void UpdateScrollBar ()
	{
		if (CollabConnection.Instance != null && CollabConnection.Instance.IsBroadcasting) {
			float value = Scroll.value;
			// Sent only while broadcasting. The float is appended using the current culture's
			// number format.
			CollabConnection.Instance.BroadcastToGroup ("SCROLLSELECT^" + value);
		}
	}
}
