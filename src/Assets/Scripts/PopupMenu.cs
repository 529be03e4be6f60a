/*
 * Builds a scrollable popup list of buttons from Items and shows it beside a given UI element.
 * Each entry is written as "label#code". UpdateList clones a "StyleButton" template for each entry
 * and sizes the panel, content area and scrollbar. PopupAt pivots and places the panel relative to
 * the element, pulls it back inside the screen, and rebuilds the list. ButtonPressed hides the
 * menu and passes the chosen index and code to ClickHandler.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class PopupListMenu : MonoBehaviour
{
	public enum AppearOnSide
	{
		left,
		right
	}
	
	public delegate void HandleClick( int i, string Code);
	public GameObject ListItem;
	public GameObject Panel;
	public GameObject Canvas;
	Button CancelButton;
	Vector3 OriginalPosition = Vector3.zero;
	public List<string> Items = new List<string>();
	public HandleClick ClickHandler;
	public GameObject ScrollBar;
	// Use this for initialization
	void Start ()
	{
		OriginalPosition = transform.localPosition;
	}
	
	
	/// <summary>
	/// Depth-first search that checks Parent itself first, then each child subtree in order, and
	/// returns the first match or null.
	/// </summary>
	public static GameObject FindAssetNamed(string Name, GameObject Parent)
	{
		if ( Parent.name == Name )
		{
			return Parent;
		}
		for ( int i = 0; i < Parent.transform.childCount; i++)
		{
			GameObject Item = FindAssetNamed(Name,Parent.transform.GetChild(i).gameObject);
			if ( Item != null )
				return Item;
		}
		return null;
	}
	void Clear(GameObject Base)
	{
		Transform Parent = ListItem.transform.parent;
		// Destroy only takes effect at the end of the frame, so childCount does not shrink during
		// this loop. The ListItem field must already be set, and only its siblings are removed.
		for ( int i = 0; i < Parent.childCount;i++ )
		{
			GameObject O = Parent.GetChild(i).gameObject;
			if ( O == ListItem)
				continue;
			Destroy( O );
		}		
	}
	
	public void UpdateList(GameObject Base,char SplitChar='#')
	{
		float YStart = 0f;
		Clear(Base);
				
		GameObject ListItem = FindAssetNamed("StyleButton",Base);
		ListItem.SetActive(false);
		
		if ( Items.Count == 0)
		{
			Debug.LogError("Popup Cancelled - No Content!");
			return;
		}
		
		// Items is changed in place. After the first build the last entry reads "Cancel", so later
		// rebuilds, such as the second one in PopupAt, add no further cancel entry.
		if ( !Items[Items.Count-1].ToLower().Contains("cancel"))
		{
			Items.Add("!CANCEL!");
		}
		
		for ( int i = 0; i < Items.Count; i++ )
		{
			GameObject O = ListItem;
			O = Instantiate(ListItem);
			O.transform.SetParent( ListItem.transform.parent, false);
			RectTransform C = O.GetComponent<RectTransform>();
			// Each clone sits 28 units below the template's position, for example 84 units below
			// for the fourth entry.
			C.anchoredPosition += new Vector2(0f, -(28f*i));
			O.SetActive(true);
			
			string[] Parts = Items[i].Split(SplitChar);
			
			Button B = O.GetComponent<Button>();
			
			if ( Items.Count > 1 )
			{
				if ( Items[i].Contains("!CANCEL!"))
				{
					B.gameObject.name = "Cancel";
					Items[i] = "Cancel";
					CancelButton = B;
				}
			}
			
			PopupMenuButton MB = O.GetComponent<PopupMenuButton>();
			MB.ID = i;
			MB.Code = string.Empty;
			
			// Text after the split character becomes the button's code. Without it the code stays
			// empty, and ButtonPressed then uses the item text instead.
			if ( Parts.Length > 1)
			{
				MB.Code = Parts[1];
			}

			
			GameObject Title = FindAssetNamed("Name",O);
			
			Text Content = Title.GetComponent<Text>();
			Content.text = Parts[0];
		}
		// Content height is 29 units per entry plus 5, and the visible height is capped at 200.
		// With 4 entries both are 121; with 8 entries the content is 237, the panel is 235, and
		// the list scrolls.
		YStart = 5 + Items.Count * 29.0f;
		float ActualTall = YStart;
		if ( YStart > 200)
		{
			ActualTall = 200;
		}			
		
		
		RectTransform Pillar = Panel.GetComponent<RectTransform>();
		Pillar.sizeDelta = new Vector2( 222, ActualTall + 35f);
		GameObject Content2 = FindAssetNamed("Content",Base);
		Pillar = Content2.GetComponent<RectTransform>();
		Pillar.sizeDelta = new Vector2(Pillar.sizeDelta.x, YStart);
		
		
		RectTransform ScrollPillar = ScrollBar.GetComponent<RectTransform>();
		ScrollPillar.sizeDelta = new Vector2(ScrollPillar.sizeDelta.x, ActualTall + 35f);
		
		Scrollbar ScrollBarEx = ScrollBar.GetComponent<Scrollbar>();
		// Resets the scrollbar to value 1 so each rebuilt list opens at the same scroll end.
		ScrollBarEx.value = 1f;
		
	}

	public void ButtonPressed( int S, string Code )
	{
		// An empty code falls back to the item text, for example "Cancel" for the added cancel
		// entry.
		if ( Code == string.Empty )
		{
			Code = Items[S];
		}
		// The menu is hidden before the handler runs, so a handler that opens a popup again leaves
		// it visible. Exceptions from the handler, including a null ClickHandler, are logged and
		// not rethrown.
		gameObject.SetActive( false );		
		try
		{
			ClickHandler( S, Code );	
		}
		catch ( System.Exception E )
		{
			Debug.LogError("Exception In List Handler: " + E.Message + " / " + E.StackTrace);
		}
	}
	
	public void PopupAt( float x, float y, AppearOnSide Sid,GameObject G,string Title,char SplitChar='#' )
	{
		GameObject Base = gameObject;
		UpdateList( Base, SplitChar );
		Base.SetActive(true);
		GameObject H = FindAssetNamed("Heading",Base);
		Text C = H.GetComponent<Text>();
		C.text = Title;
		
		RectTransform Panel2 = Panel.GetComponent<RectTransform>();
		
		if ( Sid == AppearOnSide.left) 
		{
			// Pivot (0,1) anchors the panel by its top-left corner and (1,1) by its top-right
			// corner.
			Panel2.pivot = new Vector2( 0, 1) ;
		}
		else
		{
			Panel2.pivot = new Vector2( 1, 1) ;
		}
		
		
		// Grab the transform parents off of the panel
		Transform OldParent = Panel.transform.parent;
		
		// Reparent to the source element - use local positioning coords.
		Panel.transform.SetParent(G.transform,false);
		
		// Set the float from the local (Which is 0 aligned to parent)
		Panel2.anchoredPosition = new Vector2(-x,y);
		
		// Reasign Parent.
		Panel.transform.SetParent(OldParent,true);
		
		// Force scale back to 1
		Panel.transform.localScale = Vector3.one;
		
		
		Vector2 CanvasSize = new Vector2(Screen.width,Screen.height);
		
		// Only the height is rescaled, using a reference width of 800. A 1600x900 screen gives a
		// ratio of 0.5 and a limit of 1600 by 450.
		float Ratio = 800f / (float)Screen.width;
		CanvasSize.y *= Ratio;
		
		
		// now the position is set, make sure that it doesnt clip the canvas edges.
		Vector2 EndHit = -Panel2.anchoredPosition + Panel2.sizeDelta;
		
		Vector2 Adjustment = Vector2.zero;
		
		// For example, anchored (-100,-300) with size (222,235) gives EndHit (322,535). Against a
		// 450 limit the y adjustment is 85, so y moves to -215.
		if ( Mathf.Abs( EndHit.x ) >  CanvasSize.x )
		{
			Adjustment.x += EndHit.x - CanvasSize.x;
		}
		if ( Mathf.Abs( EndHit.y ) >  CanvasSize.y )
		{
			Adjustment.y += EndHit.y - CanvasSize.y;
		}
		Panel2.anchoredPosition += Adjustment;
		
		// The list is rebuilt after positioning.
		UpdateList( Base,SplitChar );
		Base.SetActive(true);
	}

	
	public void PopupAtOld( float x, float y, AppearOnSide Sid,GameObject G,string Title )
	{
		GameObject Base = gameObject;
		UpdateList( Base );
		Base.SetActive(true);
		GameObject H = FindAssetNamed("Heading",Base);
		Text C = H.GetComponent<Text>();
		C.text = Title;
		
		RectTransform Panel2 = Panel.GetComponent<RectTransform>();
		
		if ( Sid == AppearOnSide.left) 
		{
			Panel2.pivot = new Vector2( 0, 1) ;
		}
		else
		{
			Panel2.pivot = new Vector2( 1, 1) ;
		}


		RectTransform C2 = G.GetComponent<RectTransform>();
		RectTransform C3 = G.transform.parent.gameObject.GetComponent<RectTransform>();
		Vector2 ScreenGoal;
		Vector2 ScreenGoal4 = RectTransformUtility.WorldToScreenPoint(null,C2.transform.position);
		RectTransformUtility.ScreenPointToLocalPointInRectangle(base.gameObject.transform.GetChild(0).GetComponent<RectTransform>(),
		    ScreenGoal4, null,
		    out ScreenGoal);
		// G's world position is converted to screen space and then into the first child's local
		// space. The y value is doubled.
		Panel2.anchoredPosition = new Vector2(-ScreenGoal.x,ScreenGoal.y * 2);
	}
	
}
