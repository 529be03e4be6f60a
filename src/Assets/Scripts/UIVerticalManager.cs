/*
 * Stacks registered RectTransforms in a column, each one placed below the previous active element.
 * Elements are added in display order. Initialise then links neighbours and lays out positions
 * from the first element's current Y. Show and Hide change one element, recompute the position of
 * every later element and start half-second slides that Update plays out. After each change, the
 * scroller is set to the content height and the background to that height, capped at ExpandMax,
 * plus padding.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIVerticalManager : MonoBehaviour
{
	public class Element
	{
		public enum ElementState
		{
			none,
			fadeout,
			fadein,
			shuffle
		}

		public RectTransform RT;
		public ElementState State;
		public float DisplayPosition;

		public float Initial;
		public float Target;

		public Element Previous;
		public Element Next;
		
		public bool Priority;

		public float Timing = -1;
		/// <summary>
		/// The visibility the element would have without priority.
		/// </summary>
		public bool ExpectedState = true;
		
		public Element(RectTransform R, ElementState S)
		{
			this.RT = R;
			this.State = S;

			if(!this.RT.gameObject.activeSelf)
			{
				this.ExpectedState = false;
			}
		}

		public float GetHeight()
		{
			// Adds 5 units of spacing, so a rect 30 high takes 35.
			return this.RT.rect.height+5;
		}

		public void FadeIn()
		{
			this.State = ElementState.fadein;
			this.Timing = Time.time + 0.5f;

			this.RT.gameObject.SetActive(true);
			this.ExpectedState = true;
			this.RT.anchoredPosition = new Vector2(this.RT.anchoredPosition.x, this.DisplayPosition);
		}

		public void FadeOut()
		{
			this.State = ElementState.fadeout;
			this.Timing = Time.time + 0.5f;

			// Deactivation happens at once, so later elements no longer count this element's
			// height in ShuffleDown.
			this.RT.gameObject.SetActive(false);
			this.ExpectedState = false;
		}
		
		public void ShuffleDown(float Amount)
		{
			var Start = this.DisplayPosition;
			
			this.State = ElementState.shuffle;
			this.Timing = Time.time + 0.5f;

			this.Initial = this.RT.anchoredPosition.y;

			// The new position is the previous element's already updated DisplayPosition, minus
			// that element's height if it is active. For example, a previous element at -35 with
			// height 35 puts this one at -70. Calls must therefore run in list order.
			if(this.Previous != null)
			{
				this.DisplayPosition = this.Previous.DisplayPosition;
			}

			if(this.Previous.RT.gameObject.activeSelf)
			{
				this.DisplayPosition -= this.Previous.GetHeight();
			}
			
			this.Target = this.DisplayPosition;
		}
		
		public float GetCurrentPos()
		{
			return this.RT.anchoredPosition.y;
		}

		public void ApplyPosition()
		{
			this.RT.anchoredPosition = new Vector2(this.RT.anchoredPosition.x, this.DisplayPosition);
		}
	}

	private List<Element> Elements = new List<Element>();

	public GameObject ExpandScroller;
	public GameObject ExpandBackground;

	public float ExpandMax = 500.0f;
	public float ExpandMin = 100.0f;
	public float ExpandPadding = 20.0f;
	
	private float HeightTiming = -1;

	private float TargetHeight;
	private bool AnyAnimating;
	
	public Element AddElement(RectTransform T)
	{
		var E = new Element(T, Element.ElementState.none);
		this.Elements.Add(E);
		return E;
	}

	public Element AddElement(GameObject G)
	{
		var E = new Element(G.GetComponent<RectTransform>(), Element.ElementState.none);
		this.Elements.Add(E);
		return E;
	}

	public void SetPriority(GameObject G, bool Priority = true)
	{
		if(Priority)
		{
			Debug.LogWarning("Setting Priority On: " + G.name);
		}
		else
		{
			Debug.LogWarning("Removing Priority From: " + G.name);
		}

		var E = this.GetElementFor(G.GetComponent<RectTransform>());
		if(E != null)
		{
			E.Priority = Priority;

			if(!E.Priority)
			{
				Debug.Log("Disabling Priority...");

				if(!E.ExpectedState)
				{
					Debug.Log("Normally Invisible - Removing");
				}
				else
				{
					Debug.Log("Normally Visible - Leaving As Is");
				}

				// Removing priority fades the element out only if it is expected hidden, for
				// example after a Hide during priority, and it is still active.
				if(!E.ExpectedState && E.RT.gameObject.activeSelf)
				{
					Debug.Log("Triggering Fade Out");

					E.FadeOut();
				}
			}
			else
			{
				if(!E.RT.gameObject.activeSelf || !E.ExpectedState)
				{
					Debug.Log("Triggering Fade In");
					
					E.FadeIn();
				}
			}
		}
	}

	public void Initialise()
	{
		if(this.Elements.Count == 0)
		{
			return;
		}

		// Must run after all AddElement calls. Inactive elements take no space and share the next
		// element's position.
		var P = this.Elements[0].GetCurrentPos();
		
		for(var I = 0; I < this.Elements.Count; I++)
		{
			if(I < this.Elements.Count-1)
			{
				this.Elements[I+1].Previous = this.Elements[I];
				this.Elements[I].Next = this.Elements[I+1];
			}

			this.Elements[I].DisplayPosition = P;
			
			if(this.Elements[I].RT.gameObject.activeSelf)
			{
				P -= this.Elements[I].GetHeight();
			}
		}

		this.ApplyPositions();
	}

	private void ApplyPositions()
	{
		foreach(var E in this.Elements)
		{
			E.ApplyPosition();
		}

		this.UpdateShape();
	}

	private Element GetElementFor(RectTransform RT)
	{
		foreach(var E in this.Elements)
		{
			if(E.RT == RT)
			{
				return E;
			}
		}

		return null;
	}

	private void UpdateShape()
	{
		if(this.Elements.Count == 0)
		{
			return;
		}
		
		// The content height is the drop from the first element's Y past every active element.
		// Example: active rects 30 and 45 high give 35 + 50 = 85. The scroller gets 85 and, with
		// the defaults, the background gets 105, or 520 once the content passes 500.
		var Size = this.Elements[0].GetCurrentPos();
		for(var I = 0; I < this.Elements.Count; I++)
		{
			if(this.Elements[I].RT.gameObject.activeSelf)
			{
				Size -= this.Elements[I].GetHeight();
			}
		}

		Size = -Size;

		var ViewSize = Size;

		if(ViewSize > this.ExpandMax)
		{
			ViewSize = this.ExpandMax;
		}

		var RT = this.ExpandScroller.GetComponent<RectTransform>();
		RT.sizeDelta = new Vector2(RT.sizeDelta.x, Size);

		RT = this.ExpandBackground.GetComponent<RectTransform>();
		RT.sizeDelta = new Vector2(RT.sizeDelta.x, ViewSize + this.ExpandPadding);
	}

	public void Show(RectTransform RT)
	{
		// This is set before the lookup, so even an unknown RectTransform makes Update run one
		// more pass.
		AnyAnimating = true;
		
		var E = this.GetElementFor(RT);
		if(E == null)
		{
			return;
		}

		var H = E.GetHeight();

		// Activating the element first means the later elements include its height when they
		// shuffle.
		E.FadeIn();
		E.ExpectedState = true;

		var Start = false;
		
		for(var I = 0; I < this.Elements.Count; I++)
		{
			if(RT == this.Elements[I].RT)
			{
				Start = true;
			}
			else if(Start)
			{
				this.Elements[I].ShuffleDown(-H);
			}
		}

		this.UpdateShape();
	}

	public void Hide(RectTransform RT)
	{
		AnyAnimating = true;

		var E = this.GetElementFor(RT);
		if(E == null)
		{
			return;
		}

		// A priority element stays visible and only records that it is expected hidden.
		// SetPriority(G, false) fades it out later.
		if(E.Priority)
		{
			E.ExpectedState = false;
			return;
		}

		var H = E.GetHeight();
		
		E.FadeOut();

		var Start = false;
		
		for(var I = 0; I < this.Elements.Count; I++)
		{
			if(RT == this.Elements[I].RT)
			{
				Start = true;
			}
			else if(Start)
			{
				this.Elements[I].ShuffleDown(H);
			}
		}

		this.UpdateShape();
	}

	public void Hide(GameObject G)
	{
		Hide(G.GetComponent<RectTransform>());
	}
	
	public void Show(GameObject G)
	{
		Show(G.GetComponent<RectTransform>());
	}

	void Update()
	{
		// Pressing N toggles the fourth element, but only when there are at least four elements.
		if(Input.GetKeyDown(KeyCode.N))
		{
			if(this.Elements.Count < 4)
			{
				return;
			}

			if(this.Elements[3].RT.gameObject.activeSelf)
			{
				this.Hide(this.Elements[3].RT);
			}
			else
			{
				this.Show(this.Elements[3].RT);
			}
		}
		
		if(!AnyAnimating)
		{
			return;
		}
		
		var StillAnimating = false;
		foreach(var E in this.Elements)
		{
			if(E.State != Element.ElementState.none)
			{
				// Progress runs from 0 to 1 over the 0.5 s set in Timing. For example, 0.25 s
				// after the start, Pos = 1 - 0.25*2 = 0.5.
				var Pos = 1.0f - (E.Timing - Time.time)*2.0f;
				if(Pos > 1.0f)
				{
					Pos = 1.0f;
				}

				switch(E.State)
				{
					// Fades do nothing per frame. They only hold the state until the time is up.
					case Element.ElementState.fadein:
					{
						break;
					}
					case Element.ElementState.fadeout:
					{
						break;
					}
					case Element.ElementState.shuffle:
					{
						var Y = Mathf.Lerp(E.Initial, E.Target, Pos);
						E.RT.anchoredPosition = new Vector2(E.RT.anchoredPosition.x, Y);
						break;
					}
				}
				
				if(Pos >= 1.0f)
				{
					E.State = Element.ElementState.none;
				}
				else
				{
					StillAnimating = true;
				}
			}
		}
		AnyAnimating = StillAnimating;
	}
}
