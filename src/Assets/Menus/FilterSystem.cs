/*
 * Narrows what the scene shows by keeping an ordered list of filter entries and, after each
 * change, recomputing through the core object's FaderSystem which GameObjects stay visible. The
 * Add methods append entries, zero the fader's DefaultAlpha, call Reprocess and register an escape
 * key with Escapable made of a prefix plus the entry's Key. Reprocess rebuilds the fader's
 * exception list by testing every GameObject against every entry. RemoveFilter and Escaped take
 * entries off, drop entries whose Parent is the removed one, and reprocess. An empty list cancels
 * the fader and hides the filter UI.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using System;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.UI;

public class FilterSystem : MonoBehaviour , EscapableAction
{
    /// <summary>
    /// Param holds the hop count of a local-relationship entry. Parent ties individual entries to
    /// the local-relationship entry that produced them, so they are removed with it. _dir limits
    /// which link directions a relationship entry follows.
    /// </summary>
    public class FilterDef
    {
        public enum FilterStyle { tag, relationship, localrelationship, individual };
        public enum FilterRelDir { both, up, down };

        public FilterStyle Style;
        public string Key;
        public int Param;
        public string _relationship = "";
        public FilterDef Parent;
        public GameObject _asset;
        public FilterRelDir _dir;
    }


    public GameObject FilterUIControl;
    public ToggleSet Toggler;

    /// <summary>
    /// Set once Reprocess has called AllBut; while set, later passes fade and unfade objects one by
    /// one. Cleared when the list empties.
    /// </summary>
    bool Active = false;
    
    public List<FilterDef> Filters = new List<FilterDef>();

    public void AddTagFilter(string Tag)
    {
        // Tag "pipe" gives the escape key "Tpipe", the same string RemoveFilter rebuilds from the
        // style and Key.
        string Esc = "T";
        FilterDef TD = new FilterDef();
        TD.Style = FilterDef.FilterStyle.tag;
        TD.Key = Tag;
        Filters.Add(TD);
        Esc += Tag;
        FaderSystem ms = DataCore.GetCore().GetComponent<FaderSystem>();
        ms.DefaultAlpha = 0;
        Reprocess();
        Escapable.AddEscapable(this, Esc);
    }


    public void AddRelationshipFilter(int ID, string Relationship , string Direction)
    {
        string Esc = "R";
        // ID 42, "feeds", "down" gives Key "42_feeds_down" and escape key "R42_feeds_down".
        string ful = ID.ToString() + "_" + Relationship + "_" + Direction;
        FilterDef TD = new FilterDef();
        TD.Style = FilterDef.FilterStyle.relationship;
        TD.Key = ful;
        // The first GameObject whose Identity.ARDIID equals ID becomes the target; if none
        // matches, _asset stays null.
        UnityEngine.Object[] objs = FindObjectsOfType(typeof(GameObject));
        foreach (GameObject G in objs)
        {
            Identity I = G.GetComponent<Identity>();
            if (I != null)
            {
                if (I.ARDIID == ID)
                {
                    TD._asset = G;
                    break;
                }
            }
        }
        TD._relationship = Relationship;
        // Parsing ignores case, so "Up" is accepted; an unknown name throws before anything is
        // added.
        TD._dir = (FilterDef.FilterRelDir)Enum.Parse(typeof(FilterDef.FilterRelDir), Direction, true);
        Filters.Add(TD);
        Esc += ful;
        FaderSystem ms = DataCore.GetCore().GetComponent<FaderSystem>();
        ms.DefaultAlpha = 0;
        Reprocess();
        Escapable.AddEscapable(this,Esc);
    }

    public void AddLocalRelationshipFilter(GameObject G, string Relationship , int Distance)
    {
        string Esc = "LR";
        // The "LR" prefix lives in Key itself, so RemoveFilter, which adds no prefix for this
        // style, rebuilds the same escape key "LR" + name + relationship.
        string ful = G.name + Relationship ;
        FilterDef TD = new FilterDef();
        TD.Style = FilterDef.FilterStyle.localrelationship;
        TD._asset = G;
        TD._relationship = Relationship;
        TD.Param = Distance;
        TD.Key = "LR" + ful;
        Filters.Add(TD);

        // The local-relationship entry matches nothing in Reprocess; its individual children do
        // the matching.
        FilterDef TD2 = new FilterDef();
        TD2.Style = FilterDef.FilterStyle.individual;
        TD2._asset = G;
        TD2.Parent = TD;
        Filters.Add(TD2);

        AddLRExceptions(G, Relationship, Distance , 0 , TD);
        Esc += ful;

        FaderSystem ms = DataCore.GetCore().GetComponent<FaderSystem>();
        ms.DefaultAlpha = 0;
        Reprocess();
        Escapable.AddEscapable(this, Esc);

    }

    /// <summary>
    /// Adds an individual entry for G and, recursively, for every descendant, all with the same
    /// Parent.
    /// </summary>
    private void AddChildExceptions(GameObject G , FilterDef Parent = null)
    {
            FilterDef TD = new FilterDef();
            TD.Style = FilterDef.FilterStyle.individual;
            TD._asset = G;
            TD.Parent = Parent;
            Filters.Add(TD);

            for (int i = 0; i < G.transform.childCount; i++)
            {
                GameObject N = G.transform.GetChild(i).gameObject;
                AddChildExceptions(N , Parent);
            }
    }

    /// <summary>
    /// Walks links of the given relationship for up to Remaining hops. dir 0 means no direction
    /// yet; the first link taken fixes it (1 forwards, -1 backwards) and later hops only follow
    /// links with the same Forwards value. Example with Remaining 2: A forwards to B, B forwards to
    /// C, B backwards to D gives A, B and C; D is skipped. An object reached by several paths gets
    /// entries once per path.
    /// </summary>
    private void AddLRExceptions(GameObject G, string Relationship, int Remaining , int dir = 0, FilterDef Parent = null)
    {
        AddChildExceptions(G,Parent);

        if (Remaining <= 0)
        {
            return;

        }

        RelatedTo[] Rts = G.GetComponents<RelatedTo>();
        foreach (RelatedTo R in Rts)
        {
            if (R.Relationship == Relationship)
            {
                int useDir = dir;
                if (dir == -1 && R.Forwards == true)
                {
                    continue;
                }
                if (dir == 1 && R.Forwards == false)
                {
                    continue;
                }
                if (useDir == 0)
                {
                    if (R.Forwards == true)
                    {
                        useDir = 1;
                    }
                    else
                    {
                        useDir = -1;

                    }

                }
                AddLRExceptions(R.Target, Relationship, Remaining - 1 , useDir ,Parent);
            }
        }
    }

    /// <summary>
    /// Returns the first link of relationship Rel from A whose Target is B, searching depth-first.
    /// Forwards links are followed when Dir is down or both, backwards links when Dir is up or
    /// both, and after the first hop the search keeps that direction. The returned link is the last
    /// hop on the chain, not the one leaving A.
    /// </summary>
    private RelatedTo FindLinkBetween(GameObject A, GameObject B, FilterDef.FilterRelDir Dir , string Rel)
    {
        RelatedTo[] Rts = A.GetComponents<RelatedTo>();
        foreach (RelatedTo R in Rts)
        {
            if (R.Relationship == Rel)
            {
                if (R.Target == B)
                {
                    return R;
                }
                // Any exception in a branch is swallowed and the search moves to A's next link.
                try
                {
                    if (R.Forwards == true)
                    {
                        if (Dir == FilterDef.FilterRelDir.down || Dir == FilterDef.FilterRelDir.both)
                        {
                            RelatedTo ret = FindLinkBetween(R.Target, B, FilterDef.FilterRelDir.down, Rel);
                            if (ret != null)
                            {
                                return ret;
                            }
                        }
                    }
                    else
                    {
                        if (Dir == FilterDef.FilterRelDir.up || Dir == FilterDef.FilterRelDir.both)
                        {
                            RelatedTo ret = FindLinkBetween(R.Target, B, FilterDef.FilterRelDir.up, Rel);
                            if (ret != null)
                            {
                                return ret;
                            }
                        }
                        
                    }
                }
                catch
                {

                }
            }
        }
        return null;
    }

    private void Reprocess()
    {
        FaderSystem ms = DataCore.GetCore().GetComponent<FaderSystem>();
        // With no filters left, the fader, toggles and filter UI are all reset, and Active is
        // cleared so the next filter starts fresh.
        if (Filters.Count == 0)
        {
            ms.Cancel();
            Toggler.CloseAll();
            FilterUIControl.SetActive(false);
            Active = false;
            return;
        }
        FilterUIControl.SetActive(true);
        FilterUIControl.GetComponent<FilterUI>().UpdateList();
        UnityEngine.Object[] objs = FindObjectsOfType(typeof(GameObject));
        Tagged TT = null;
        // Exceptions are rebuilt from empty each pass, so removed filters leave none behind.
        ms.Exceptions.Clear();
        foreach (GameObject G in objs)
        {
            // The Tagged component is fetched at most once per object and reused by every tag
            // entry.
            TT = null;
            bool useit = false;
            foreach(FilterDef FD in Filters)
            {
                // Each tag entry resets useit and stops the scan when the object lacks the tag, so
                // all tag entries must match. A tag entry placed after an individual or
                // relationship match still overrides it.
                if (FD.Style == FilterDef.FilterStyle.tag)
                {
                    useit = false;

                    if (TT == null)
                    {
                        TT = G.GetComponent<Tagged>();
                    }
                    if (TT != null)
                    {
                        foreach (string T in TT.Tags)
                        {
                            if (T == FD.Key)
                            {
                                useit = true;
                                break;
                            }
                        }
                    }

                    if (useit == false)
                    {
                        break;
                    }
                } else if (FD.Style == FilterDef.FilterStyle.individual)
                {
                    // Individual and relationship entries only ever set useit to true.
                    if (FD._asset == G)
                    {
                        useit = true; 
                    }
                } else if (FD.Style == FilterDef.FilterStyle.relationship)
                {
                    if (FD._asset == G)
                    {
                        useit = true;
                    }
                    else
                    {
                        // When a chain is found, its last link's LinkVia object is kept visible as
                        // well.
                        RelatedTo R = FindLinkBetween(G, FD._asset, FD._dir , FD._relationship);
                        if (R != null)
                        {
                            useit = true;
                            if (R.LinkVia != null)
                            {
                                ms.AddException(R.LinkVia);
                            }
                        }
                    }
                }


            }

            if (useit == true)
            {
                ms.AddException(G);
                if (Active == true)
                {
                    ms.UnFadeItem(G , true);
                }
            }
            else
            {
                if (Active == true)
                {
                    ms.FadeItem(G, 0, true);
                }
            }


        }
        // On the first pass, exceptions are collected before AllBut is called.
        if (Active == false)
        {
            ms.AllBut(false);
            Active = true;
        } 

    }

    // Use this for initialization
    void Start ()
    {

    }
	
	// Update is called once per frame
	void Update ()
    {
		
	}

    /// <summary>
    /// Removes the first entry with this style and Key, then every entry whose Parent is that
    /// entry. Reprocess also runs after the loop, whether or not anything matched.
    /// </summary>
    public void RemoveFilter(FilterDef.FilterStyle FS, string Key)
    {
        for (int i = 0; i< Filters.Count ; i++)
        {
            if (Filters[i].Style == FS && Key == Filters[i].Key)
            {
                FilterDef TD = Filters[i];
                Filters.RemoveAt(i);
                // Local-relationship entries get no prefix here because their Key already starts
                // with "LR".
                string Esc = string.Empty;
                if (FS == FilterDef.FilterStyle.tag)
                {
                    Esc = "T";
                }
                if (FS == FilterDef.FilterStyle.relationship)
                {
                    Esc = "R";
                }
                Esc += Key;
                for (int j = 0; j < Filters.Count; j++)
                {
                    if ((Filters[j].Parent != null) && (Filters[j].Parent == TD))
                    {
                        Filters.RemoveAt(j);
                        // Steps back so the entry shifted into slot j is not skipped.
                        j--;
                    }
                }
                Escapable.RemoveEscapable(this, Esc);
                Reprocess();
                break;
            }
        }

        Reprocess();

    }

    
    /// <summary>
    /// Pops the newest entry. If that entry has a Parent, as the last entries from
    /// AddLocalRelationshipFilter do, the whole group goes with it. Then removes the escape
    /// registration under Escapable.EscapeKey.
    /// </summary>
    public void Escaped()
    {
        if (Filters.Count > 0)
        {
            FilterDef FD = Filters[Filters.Count-1];
            Filters.RemoveAt(Filters.Count - 1);
            if (FD.Parent != null) RemoveFilter(FD.Parent.Style, FD.Parent.Key);
            Reprocess();
        }
        Escapable.RemoveEscapable(this, Escapable.EscapeKey);

    }

}
