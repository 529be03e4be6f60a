/*
 * FindAsset turns text into an integer for Focus and ignores non-numbers. Focus passes the first
 * SearchIndex hit's position to ControlSystem.LookAt and does nothing when there is no hit.
 * HighlightAsset adds a tag filter.
 */
using UnityEngine;

public class SearchUI : MonoBehaviour
{
    public void FindAsset(string ID)
    {
        int AssetID;
        if (int.TryParse(ID, out AssetID))
            Focus(AssetID);
    }

    public void HighlightAsset(string Tag)
    {
        DataCore.GetCore().GetComponent<FilterSystem>().AddTagFilter(Tag);
    }

    public static void Focus(int AssetID)
    {
        SearchIndex S = DataCore.GetCore().GetComponent<SearchIndex>();
        SearchIndex.SearchResult[] Hits = S.SearchForID(AssetID);
        if (Hits.Length > 0)
            ControlSystem.LookAt(Hits[0].GO.transform.position);
    }
}
