/*
 * Builds a name-sorted array of entries from every Identity component in the scene whose
 * Searchable flag is set, then answers case-insensitive text queries and numeric-ID lookups
 * against that array. Reload runs in Awake and can be rerun through the static Refresh to pick up
 * objects added later, since queries only see what the last Reload captured. The static helpers
 * find the instance on the object returned by DataCore.GetCore() and return null when that object
 * has no SearchIndex.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SearchIndex : MonoBehaviour
{

    /// <summary>
    /// One indexed object: its ID, display name, description and source GameObject; Tag is never
    /// assigned in this class.
    /// </summary>
    public class SearchResult
    {
        public int ID;
        public string Name;
        public string Desc;
        public string Tag;
        public UnityEngine.GameObject GO;

        public SearchResult(string N, string D, UnityEngine.GameObject O)
        {
            Name = N;
            Desc = D;
            GO = O;
        }
    }

    /// <summary>
    /// Replaced as a whole on each Reload and kept in ascending Name order, which SearchFor
    /// preserves in its results.
    /// </summary>
    public SearchResult[] PossibleResults;

    void Awake()
    {
        Reload();
    }

    public void Reload()
    {
        List<SearchResult> S = new List<SearchResult>();

        Debug.Log("Reindexing!");

        UnityEngine.Object[] Os = FindObjectsOfType(typeof(Identity));
        foreach (UnityEngine.Object oo in Os)
        {
            Identity i = (Identity)oo;
            // Objects without the Searchable flag never enter the index.
            if (i != null && i.Searchable == true)
            {
                SearchResult res = new SearchResult(i.Name, i.Description, i.gameObject);
                res.ID = i.ARDIID;
                S.Add(res);
            }
        }

        // Sorting here lets every query return alphabetical results without sorting again.
        S.Sort(delegate (SearchResult p1, SearchResult p2) {
            return p1.Name.CompareTo(p2.Name);
        });

        PossibleResults = S.ToArray();
    }

    /// <summary>
    /// The query is lowercased and each entry matches on a name substring, or, failing that, on a
    /// description substring or an exact ID string. Example: with query "12", an entry named "Pump"
    /// with Desc "12 bar" and ID 12 is added twice when StopOnExact is false. With StopOnExact set,
    /// the first exact name or ID match is returned alone.
    /// </summary>
    public SearchResult[] SearchFor(string S, bool IncludeTags = false, bool StopOnExact = false)
    {
        List<SearchResult> Found = new List<SearchResult>();

        S = S.ToLower();

        foreach (SearchResult Res in PossibleResults)
        {
            // Entries whose description is exactly "Group" are searched only when IncludeTags is
            // set.
            if ((IncludeTags == false) && (Res.Desc == "Group")) continue;

            if (Res.Name.ToLower().Contains(S))
            {
                if ((StopOnExact == true) && (Res.Name.ToLower() == S))
                {
                    Found.Clear();
                    Found.Add(Res);
                    return Found.ToArray();
                }
                Found.Add(Res);
            }
            else
            {
                if ((Res.Desc != null) && (Res.Desc.ToLower().Contains(S)))
                {
                    Found.Add(Res);
                }
                // The ID is compared as its decimal string, so "012" does not match ID 12, and
                // this check runs only when the name did not match.
                if (Res.ID.ToString() == S)
                {
                    if (StopOnExact == true)
                    {
                        Found.Clear();
                        Found.Add(Res);
                        return Found.ToArray();
                    }
                    else
                    {
                        Found.Add(Res);
                    }
                }
            }
        }
        return Found.ToArray();
    }

    /// <summary>
    /// Linear scan over the index; returns an empty array when no entry has that ID.
    /// </summary>
    public SearchResult[] SearchForID(int ID)
    {
        List<SearchResult> Found = new List<SearchResult>();

        foreach (SearchResult Res in PossibleResults)
        {

            if (Res.ID == ID)
            {
                Found.Add(Res);
            }
        }

        return Found.ToArray();
    }

    // Just a quick static accessor to the index.
    public static SearchResult[] Search(string S, bool IncludeTags = false, bool StopOnExact = false)
    {
        // A null result tells callers that the core object carries no index, as distinct from an
        // empty match list.
        SearchIndex MainIndex = DataCore.GetCore().GetComponent<SearchIndex>();
        if (MainIndex == null) return null;

        return MainIndex.SearchFor(S, IncludeTags, StopOnExact);
    }

    public static void Refresh()
    {
        SearchIndex MainIndex = DataCore.GetCore().GetComponent<SearchIndex>();
        if (MainIndex == null) return;

        MainIndex.Reload();
    }

    public static SearchResult[] SearchWithTags(string S)
    {
        SearchIndex MainIndex = DataCore.GetCore().GetComponent<SearchIndex>();
        if (MainIndex == null) return null;

        return MainIndex.SearchFor(S, true);
    }
}
