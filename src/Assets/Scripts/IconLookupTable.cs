/*
 * Stores textures by integer id and creates sprites from them on first request, caching each
 * sprite.
 */
using System.Collections.Generic;
using UnityEngine;

public class IconLookupTable
{
	Dictionary<int, Texture> m_Table = new Dictionary<int, Texture>();
	Dictionary<int, Sprite> m_SpriteTable = new Dictionary<int, Sprite>();
	public IconLookupTable()
	{

	}
	
	public Texture GetTexture( int i )
	{
		if ( !m_Table.ContainsKey( i ) )
		{
			// Unknown ids get the Blank texture from Resources instead of throwing.
			return Resources.Load<Texture2D>("Textures/Blank");
		}
		return m_Table[i];
	}
	public Sprite GetSprite( int i )
	{
		if ( !m_SpriteTable.ContainsKey( i ) )
		{
			// This needs the id to have been Set with a Texture2D. The sprite covers the whole
			// texture with a centred pivot.
			Texture2D T = (Texture2D)m_Table[i];
			m_SpriteTable.Add(i, Sprite.Create(T,new Rect(0,0,T.width,T.height),new Vector2(0.5f,0.5f)));
		}
		return m_SpriteTable[i];
	}
	public void Set( int i, string Name, Texture C )
	{
		try
		{
			m_Table.Add( i, C );
		}
		catch
		{
		}
	}
	

}
