/*
 * Keeps a last-in, first-out list of escape handlers on one instance reached through the static
 * Esc field, which Start sets, so the static methods need Start to have run. Pressing Escape, at
 * most once per 0.1 seconds, or clicking the on-screen button calls Escaped on the newest handler
 * and then drops its entry. With no handlers left, the app quits or loads SceneName according to
 * OnLastEscape.
 */
using UnityEngine;
using System.Collections.Generic;

public class Escapable : MonoBehaviour {
	
	public enum EscapeOptions
	{
		none,
		gotoscene,		
		exitapplication
	}
	
	private class Escaper
	{
		public EscapableAction Action;
		public string Key;
	}	
	
	/// <summary>
	/// Set to the key of the entry being escaped just before its Escaped call, so the handler can
	/// tell which registration fired.
	/// </summary>
	public static string EscapeKey=string.Empty;
	public static Escapable Esc;
	public EscapeOptions OnLastEscape;
	public string SceneName=string.Empty;
	public Texture2D EscButtonTexture;
	private List<Escaper> Actions=new List<Escaper>();
	private static List<GameObject> UILayers=new List<GameObject>();
	
	private float LastEscape=-1f;
	
	// Use this for initialization
	void Start () {
		Esc=this;
	}
	
	private static bool IsActiveUILayer(GameObject G)
	{
		if (G==UILayers[UILayers.Count-1])
			return true;
		return false;
	}
	
	private static void AddUILayer(GameObject G)
	{
		UILayers.Add(G);
	}
	
	private static void RemoveUILayer(GameObject G)
	{
		UILayers.Remove(G);
	}
	
	public static void AddEscapable(EscapableAction Act,string Key)
	{
		Escaper E=new Escaper();
		E.Action=Act;
		E.Key=Key;
		Esc.Actions.Add(E);
	}
	
	public static void AddEscapable(EscapableAction Act,bool KillExisting=true)
	{
		// A matching entry is either told to escape (KillExisting) or removed, and one whose call
		// throws is removed; a new keyless entry is appended in every case.
		for (int i=0;i<Esc.Actions.Count;i++)
			if (Esc.Actions[i].Action==Act)
			{
				try
				{
					if (KillExisting)
						Esc.Actions[i].Action.Escaped();
					else
						Esc.Actions.RemoveAt(i);
				}
				catch
				{
					Esc.Actions.RemoveAt(i);
				}
			}
		Escaper E=new Escaper();
		E.Action=Act;
		E.Key=string.Empty;
		Esc.Actions.Add(E);
	}
	
	public static bool Contains(EscapableAction Act)
	{
		for (int i=0;i<Esc.Actions.Count;i++)
			if (Esc.Actions[i].Action==Act)
				return true;
		return false;
	}
	
	public static bool Contains(EscapableAction Act,string Key)
	{
		for (int i=0;i<Esc.Actions.Count;i++)
			if (Esc.Actions[i].Action==Act && Esc.Actions[i].Key==Key)
				return true;
		return false;
	}
	
	public static void RemoveEscapable(EscapableAction Act)
	{
		for (int i=0;i<Esc.Actions.Count;i++)
			if (Esc.Actions[i].Action==Act)
			{
				Esc.Actions.RemoveAt(i);
				// Step back so the entry shifted into slot i is checked too.
				--i;
			}
	}
	
	public static void RemoveEscapable(EscapableAction Act,string Key)
	{
		for (int i=0;i<Esc.Actions.Count;i++)
			if (Esc.Actions[i].Action==Act && Esc.Actions[i].Key==Key)
			{
				Esc.Actions.RemoveAt(i);
				return;
			}
	}
	
	// Update is called once per frame
	void Update () {
		if (Input.GetKeyDown(KeyCode.Escape) && (Time.time-LastEscape)>0.1f)
		{
			Escape();
			LastEscape=Time.time;
		}			
	}
	
	public static void Escape()
	{
		if (Esc.Actions.Count>0)
		{
			int Index=Esc.Actions.Count-1;
			EscapableAction Act=Esc.Actions[Index].Action;			
			try
			{
				Escapable.EscapeKey=Esc.Actions[Index].Key;
				Act.Escaped();
			}
			catch
			{
				if (Act!=null)
					Esc.Actions.RemoveAt(Index);
			}
			// If the handler did not remove its own entry, it is dropped here.
			if (Contains(Act,EscapeKey))
				Esc.Actions.RemoveAt(Index);
		}
		else
		{
			if (Esc.OnLastEscape==EscapeOptions.exitapplication)
				Application.Quit();
			if (Esc.OnLastEscape==EscapeOptions.gotoscene)
				Application.LoadLevel(Esc.SceneName);
		}			
	}
	
	void OnGUI()
	{
		if (EscButtonTexture!=null)
		{
			if (Esc.Actions.Count>0)
			{
				GUIStyle NoChangeBG=new GUIStyle();
				NoChangeBG.normal.background=EscButtonTexture;
				// Bottom-right corner; x moves left by texture width over aspect ratio, e.g. 128
				// wide at 1920x1080 gives 128/1.78=72, so x=1848.
				if (GUI.Button(new Rect(Screen.width-EscButtonTexture.width/((float)Screen.width/Screen.height),
										Screen.height-EscButtonTexture.height,
										EscButtonTexture.width,EscButtonTexture.height),string.Empty,NoChangeBG))
					Escape();
			}
		}
	}
}
