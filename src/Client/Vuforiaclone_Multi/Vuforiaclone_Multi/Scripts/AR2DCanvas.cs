using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;


/// <summary>
/// Canvas Functionality.
/// Uses the floating transform of the main UI rendering canvas to provide
/// much improved tracking for UI Elements in AR, rather than the default World Coordinates
/// which are dependant on the world environmnet. UI elements will always appear upside down and
/// will be distorted by the world around them.
/// </summary>


public interface IAR2D
{
	void	SetOverlay(GameObject G);

}

public class AR2DCanvas : MonoBehaviour
{
	/// <summary>
	/// Static, so it is shared by every AR2DCanvas and outlives any single instance.
	/// </summary>
	static List<OverlayReg> Registrations = new List<OverlayReg>();
	GameObject WorkingCanvas;

	
	/// <summary>
	/// Moving average of the last five positions. Before five arrive, it averages only those added:
	/// (0,0,0) then (10,0,0) gives (5,0,0).
	/// </summary>
	class SmoothPosition
	{
		Vector3[] LastPositions;
		int Pos;
		int Count;
		public SmoothPosition()
		{
			LastPositions = new Vector3[5];
		}
		public Vector3 AddPosition( Vector3 V )
		{
			LastPositions[Pos] = V;
			Pos++;if ( Pos >= LastPositions.Length)Pos = 0;
			if ( Count < LastPositions.Length)Count++;
			Vector3 VA = Vector3.zero;
			for ( int i = 0; i < Count;i++)
				VA += LastPositions[i];
			return VA / Count;
		}
	}
	
	public Font TempFont;
	private class OverlayReg
	{
		public IAR2D		Face;
		public GameObject   Parent;
		public GameObject	Element;
		public bool			Fake;
		public bool			Smoothing;
		public Vector3		Offset = Vector3.zero;
		public	SmoothPosition Pos;
	}

	// Use this for initialization
	void Start () 
	{
		WorkingCanvas = transform.GetChild(0).gameObject; // thats the "ReplicationCanvasWorking"
	}
	
	void FalseMarker(int MarkerID, IAR2D Face )
	{
		OverlayReg Reg = new OverlayReg();
		Reg.Parent = null;
		Reg.Face = Face;
		Registrations.Add( Reg);
	}
	

	
	public static void Register( GameObject G, IAR2D Face )
	{
		OverlayReg Reg = new OverlayReg();
		Reg.Parent = G;
		Reg.Face = Face;
		Registrations.Add( Reg);
	}
	
	/// <summary>
	/// Walks up from T and returns the Parent whose Element is T or one of its ancestors, or null.
	/// </summary>
	public static GameObject GetParentFor( GameObject T )
	{
		Transform Tran = T.transform;
		
		// walk UP the transform chain until we find one that has assigned us
		// Some of there transforms (like the parent of the found tracker marker)
		// have a scale of 0, which means that we have to recheck all registered elements
		// and compare their transform against the parents of T (which is NOT their parent itself)
		for ( Transform P = Tran; P != null; P = P.parent )
		{
			foreach ( OverlayReg O in Registrations )
			{
				if ( O.Element != null && O.Element.transform == P )
				{
					return O.Parent;
				}
			}
		}
		return null;
		
	}
	
	/// <summary>
	/// Face is null here, so Update never creates an element; Ele must be supplied.
	/// </summary>
	public static void Register( GameObject G, GameObject Ele, Vector3 Offset )
	{
		
	
		OverlayReg Reg = new OverlayReg();
		Reg.Parent = G;
		Reg.Face = null;
		Reg.Element = Ele;
		Reg.Offset = Offset;
		Reg.Smoothing = true;
		Reg.Pos = new SmoothPosition();
		Registrations.Add( Reg);
	}
	
	public static void RegisterFakeMarker( int MarkerID, GameObject G, IAR2D Face )
	{
		OverlayReg Reg = new OverlayReg();
		Reg.Parent = G;
		Reg.Face = Face;
		Reg.Fake = true;
		Registrations.Add( Reg);
	}
	
	public static void Unregister(GameObject G )
	{
		for ( int i = 0 ; i < Registrations.Count;i++)
		{
			// Also destroys the overlay element. i is stepped back after RemoveAt so the next
			// entry is not skipped.
			if ( Registrations[i].Parent == G )
			{
				GameObject.Destroy( Registrations[i].Element);
				Registrations.RemoveAt(i);
				i--;
			}
		}
		
	}
	
	// Update is called once per frame
	void Update () 
	{
		for ( int i = 0; i < Registrations.Count;i++)
		{
			OverlayReg Reg = Registrations[i];
			// Face overlays are created lazily, in local space under the working canvas taken from
			// the first child in Start.
			if ( Reg.Element == null && Reg.Face != null)
			{
				Reg.Element = new GameObject();
				Reg.Element.name = Reg.Parent.name + " Overlay";
				Reg.Element.transform.SetParent(WorkingCanvas.transform,false);
				Reg.Face.SetOverlay( Reg.Element );
			}
			
			if ( Reg.Fake )
			{
				// Integer division: a width of 1366 gives 341.
				Reg.Element.transform.position = new Vector3(Screen.width/4,Screen.height/4,0);
			}
			else
			{
				try 
				{
					Vector3 Pos = Reg.Parent.transform.position + Reg.Offset;
					if ( Reg.Pos != null )
					{
						Pos = Reg.Pos.AddPosition( Pos );
					}
					// The screen point is written as world position, which matches pixels only on
					// a screen-space overlay canvas.
					Vector3 Res = Camera.main.WorldToScreenPoint(Pos);
					Reg.Element.transform.position = Res;
				}
				catch
				{
					// Parent may be deleted..
					Unregister( Reg.Parent );
					// The list has shifted, so the rest of the registrations wait for the next
					// frame.
					break;
				}
			}
			
		}
	}
}
