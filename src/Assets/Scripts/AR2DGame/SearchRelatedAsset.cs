/*
 * Clicking this object's Button passes ARDIID to SearchUI.Focus.
 */
using UnityEngine;
using UnityEngine.UI;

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
