/*
 * Holds display objects, an ID and an optional link target; no behaviour.
 */
using UnityEngine;

public class Indicator : MonoBehaviour
{
    public TextMesh IDName;
    public GameObject Title;
    public GameObject Background;

    public int ARDIID;
	public bool IsLink;
	public string LinksTo = string.Empty;
}
