/*
 * A search result button. Activating an asset hit asks the parent SearchUI to find the asset with
 * this ID; activating a tag hit asks it to highlight instead. DeActivate does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class UISearchButton : MonoBehaviour
{
    public enum HitType
    {
        asset,
        tag
    }
    public HitType Style;
    public SearchUI Parent;

    public string ID = string.Empty;

    public void Activate()
    {
        if (Style == HitType.asset)
        {
            Parent.FindAsset(ID);
        }
        else
        {
            Parent.HighlightAsset(ID);
        }
    }
    public void DeActivate()
    {
    }
}
