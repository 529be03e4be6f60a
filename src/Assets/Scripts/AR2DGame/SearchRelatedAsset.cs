using UnityEngine;
using UnityEngine.UI;

// A button beside a related asset: a click turns the view to that asset.
public class SearchRelatedAsset : MonoBehaviour
{
	public int ARDIID;

	void Start()
	{
		GetComponent<Button>().onClick.AddListener(Search);
	}

	public void Search()
	{
		SearchUI.Focus(ARDIID);
	}
}
