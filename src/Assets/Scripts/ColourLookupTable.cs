/*
 * Maps integer ids to colours and colours back to names, and provides a fixed 22-entry default
 * palette. Set fills both dictionaries; Get reads only the id table.
 */
using System.Collections.Generic;
using UnityEngine;

public class ColourLookupTable
{
	/// <summary>
	/// Get throws KeyNotFoundException for an id that was never passed to Set.
	/// </summary>
	Dictionary<int, Color> m_Table = new Dictionary<int, Color>();
	public Dictionary<Color,string> m_Names = new Dictionary<Color,string>();
	public ColourLookupTable()
	{
	}
	public static Color32 GetDefaultColor( int i )
	{
		switch (i)
		{
			case 0: return new Color32(243,195,0,255);
			case 1: return new Color32(135,86,146,255);
			case 2: return new Color32(243,132,0,255);
			case 3: return new Color32(161,202,241,255);
			case 4: return new Color32(190,0,50,255);
			case 5: return new Color32(194,132,130,255);
			case 6: return new Color32(132,132,132,255);
			case 7: return new Color32(0,136,86,255);
			case 8: return new Color32(230,143,172,255);
			case 9: return new Color32(0,103,165,255);
			case 10: return new Color32(249,147,121,255);
			case 11: return new Color32(96,78,151,255);
			case 12: return new Color32(246,166,0,255);
			case 13: return new Color32(179,68,108,255);
			case 14: return new Color32(220,211,0,255);
			case 15: return new Color32(136,45,23,255);
		    case 16: return new Color32(141,182,0,255);			
			case 17: return new Color32(101,69,34,255);
			case 18: return new Color32(226,88,34,255);
			case 19: return new Color32(43,61,38,255);
			case 20: return new Color32(242,242,242,255);
			case 21: return new Color32(34,34,34,255);
			// Ids above 21 wrap by repeatedly subtracting 21, so 22 gives case 1 and 45 gives 24,
			// which gives case 3.
			default :
				return GetDefaultColor(i-21);
		}
	}
	
	public Color Get( int i )
	{
		 return m_Table[i];
	}
	public void Set( int i, string Name, Color C )
	{
		try
		{
			// Add throws on a duplicate key and the empty catch swallows it. A repeated id stores
			// nothing, and a new id with an already named colour keeps the first name.
			m_Table.Add( i, C );
			m_Names.Add(C,Name );
		}
		catch
		{
		}
	}

}
