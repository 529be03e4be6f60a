/*
 * Reloads the AROverlayInstance found three parents up, passing the name of an info type.
 * ToggleRelationships leaves InfoType at relationships before it reloads. ToggleMenu reloads with
 * the current InfoType unchanged.
 */
using UnityEngine;

public class ToggleInfoType : MonoBehaviour
{
	public enum InfoTypes
	{
		details,
		relationships,
		menu
	};
	
	public InfoTypes InfoType;

	public void ToggleRelationships()
	{
		switch(this.InfoType)
		{
			case InfoTypes.details:
				this.InfoType = InfoTypes.relationships;
				break;
			case InfoTypes.relationships:
				this.InfoType = InfoTypes.details;
				break;
			case InfoTypes.menu:
				this.InfoType = InfoTypes.relationships;
				break;
		}

		this.InfoType = InfoTypes.relationships;
		var NT = this.InfoType.ToString();

		// There must be at least three ancestors, and the third must hold an AROverlayInstance, or
		// this throws NullReferenceException.
		var AROverlayInstance = transform.parent.parent.parent.gameObject.GetComponent<AROverlayInstance>();
		AROverlayInstance.Reload(NT);
	}

	public void ToggleMenu()
	{
		var NT = this.InfoType.ToString();

		var AROverlayInstance = transform.parent.parent.parent.gameObject.GetComponent<AROverlayInstance>();
		AROverlayInstance.Reload(NT);
	}
}
