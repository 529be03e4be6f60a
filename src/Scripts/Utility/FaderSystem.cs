/*
 * Fades renderers by swapping their shaders through ShaderHistory and animating a per-material
 * alpha colour property over one second. AllItems keeps per-object state and ActiveItems lists the
 * objects still animating. FadeItem and AllBut start fades; UnFadeItem and Cancel turn them back
 * towards 1. Update eases each active item with SmoothStep. Once a second has passed, it hides the
 * item at 0, passes it to ShaderHistory.Remove at 0.98 or more, and otherwise pins the alpha.
 * Cancel sets Cancelling, and Update clears Exceptions after every tracked item has been dropped.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class ShaderSwap
{
	public string OriginalShaderName;
	public Shader TargetShader;
	public string AlphaColour;
}

public class FaderSystem : MonoBehaviour 
{
	public ShaderSwap[] Swapping;
	public Shader DefaultShader;
	public string DefaultAlphaColour;
	public float DefaultAlpha=0f;
	/// <summary>
	/// Objects on this layer are skipped by AllBut.
	/// </summary>
	public int SafeLayer=13;	
	private bool ActiveListChanged=false;
	public bool Cancelling=false;
	private bool DisabledSkybox;
	public List<GameObject> Exceptions=new List<GameObject>();
	
	/// <summary>
	/// Per-object fade record; the three arrays are indexed by material slot, Initial is the
	/// starting alpha, Amount the target and Timestamp the start time.
	/// </summary>
	private class FadedItem
	{
		public Shader[] Shaders;
		public Color[] InitialColours;
		public float Timestamp;
		public string[] AlphaColours;
		public bool RendererDisabled=false;
		public bool ObjectDisabled=false;
		public float Amount=0.1f;
		public float Initial=1f;
	}
	
	private Dictionary<GameObject,FadedItem> AllItems=new Dictionary<GameObject, FadedItem>();
	private List<GameObject> ActiveItems=new List<GameObject>();
	// Use this for initialization
	void Start () 
	{
	}
	
	public void ExceptAll(GameObject G)
	{
		if (G.GetComponent<Renderer>()!=null)
			Exceptions.Add(G);
		for (int i=0;i<G.transform.childCount;i++)
			ExceptAll(G.transform.GetChild(i).gameObject);
	}
	
	public void AddException(GameObject G)
	{
		GameObject[] Parts=ShaderHistory.FindParts(G);
		foreach (GameObject Obj in Parts)
			Exceptions.Add(Obj);
	}
	
	public void RemoveException(GameObject G)
	{
		GameObject[] Parts=ShaderHistory.FindParts(G);
		foreach (GameObject Obj in Parts)
			Exceptions.Remove(Obj);
	}
	
	/// <summary>
	/// Walks up from G to the nearest ancestor whose Identity is not Secondary and returns that
	/// ancestor's Name; returns empty when G has no Identity, is itself primary, or no primary
	/// ancestor is found.
	/// </summary>
	private string GetPrimaryID(GameObject G)
	{
		Identity ID=G.GetComponent<Identity>();
		GameObject Primary=G;
		if (ID==null)
			return string.Empty;
		// Object is Secondary Item, follow parents to find Primary
		if (ID.Secondary)
		{
			for (Transform Current=G.transform;Current!=null;Current=Current.parent)
			{
				ID=Current.gameObject.GetComponent<Identity>();
				if (ID!=null && !ID.Secondary)
					break;
			}
			if (ID!=null && !ID.Secondary)
				Primary=ID.gameObject;
		}
		// If Object is Primary, return empty, otherwise we can do a lookup
		if (G==Primary)
			return string.Empty;
		return ID.Name;
	}

	// Update is called once per frame
	void Update () 
	{
		if (ActiveListChanged)
		{
			Debug.Log("Fade List Change Detected @ "+Time.time);
			DebugList();
		}
		// Finished items are gathered here and removed after the loop, because removing from
		// ActiveItems inside the foreach would invalidate the enumerator.
		List<GameObject> Killed=new List<GameObject>();
		ActiveListChanged=false;
		// Loop through all active items
		foreach (GameObject Gx in ActiveItems)
		{
			FadedItem It=null;
			try
			{
				It=AllItems[Gx];
			}
			catch
			{
				// The loop breaks straight after this removal, so the enumerator is not advanced
				// over the changed list; the remaining items wait for the next frame.
				ActiveItems.Remove(Gx);
				break;
			}
			// Seconds since the fade started; each fade lasts one second.
			float Lerp=Time.time-It.Timestamp;
			
			// Fade Complete
			if (Lerp>=1f)
			{
				// Make sure value sticks
				if (It.Amount==0f)
				{
					// Fully faded out: the renderer and any collider are disabled and the record
					// flagged so Cancel can re-enable them; a throw drops the record.
					try
					{				
						if (Gx.GetComponent<Renderer>()!=null && Gx.GetComponent<Renderer>().enabled)
						{
							Gx.GetComponent<Renderer>().enabled=false;
							Collider C=Gx.GetComponent<Collider>();
							if (C!=null)
								C.enabled=false;
							AllItems[Gx].RendererDisabled=true;
						}
					}
					catch
					{
						AllItems.Remove(Gx);
						Killed.Add(Gx);
						ActiveListChanged=true;
						continue;
					}
				}
				else
				if (It.Amount>=0.98f)
				{
					// Near full opacity, the object is passed to ShaderHistory.Remove instead of
					// having its alpha pinned; a throw drops its record.
					try
					{
						ShaderHistory.Remove(Gx,this,true);
					}
					catch (System.Exception)
					{
						AllItems.Remove(Gx);
						Killed.Add(Gx);
						ActiveListChanged=true;
						continue;
					}
				}
				else
				{
					// Partial target: alpha is written once more at exactly Amount so the eased
					// value ends on the target.
					try
					{
						if (Gx.GetComponent<Renderer>()!=null)
							for (int i=0;i<Gx.GetComponent<Renderer>().materials.Length;i++)
								Gx.GetComponent<Renderer>().materials[i].SetColor(It.AlphaColours[i],new Color(1f,1f,1f,It.Amount));
					}
					catch
					{
						AllItems.Remove(Gx);
						Killed.Add(Gx);
						ActiveListChanged=true;
						continue;
					}
				}
				// When cancelling, stop tracking fully restored items
				if (Cancelling && It.Amount==1f)
					AllItems.Remove(Gx);
				// Fade complete, remove from active Item List
				Killed.Add(Gx);
				ActiveListChanged=true;
				continue;
			}
			// Eases from Initial to Amount; e.g. Initial 1 and Amount 0.2 at 0.5 seconds gives
			// 0.6.
			Lerp=Mathf.SmoothStep(It.Initial,It.Amount,Lerp);
			try
			{
				if (Gx.GetComponent<Renderer>()!=null)
					for (int i=0;i<Gx.GetComponent<Renderer>().materials.Length;i++)
						Gx.GetComponent<Renderer>().materials[i].SetColor(It.AlphaColours[i],new Color(1f,1f,1f,Lerp));
			}
			catch
			{
			}
		}
		foreach (GameObject G in Killed)
			ActiveItems.Remove(G);
		// Once Cancel has drained every record, exceptions are reset for the next fade.
		if (Cancelling && AllItems.Count==0)
		{
			Cancelling=false;
			Exceptions.Clear();
		}
		if (ActiveListChanged)
		{
			ActiveListChanged=false;
			DebugList();
		}
	}
	
	private void DebugList()
	{
	}
	
	/// <summary>
	/// Two passes per part. Tracked parts are re-enabled and retargeted from their current target
	/// to 1. An untracked part whose renderer is off, or which is inactive, is enabled and
	/// registered as a fade from 0 to 1.
	/// </summary>
	public void UnFadeItem(GameObject Gx,bool Children=true)
	{
		GameObject[] Parts=ShaderHistory.FindParts(Gx);
		foreach (GameObject G in Parts)
		{
			if (AllItems.ContainsKey(G))
			{
				if (G.GetComponent<Renderer>()!=null)
					G.GetComponent<Renderer>().enabled=true;
				if (!G.activeSelf)
					G.SetActive(true);
				Collider C=G.GetComponent<Collider>();
				if (C!=null)
					C.enabled=true;
				if (AllItems[G].Amount!=1f)
				{
					AllItems[G].Initial=AllItems[G].Amount;
					AllItems[G].Amount=1f;
					// If the fade began this same frame, the record is backdated a second at full
					// alpha so the next Update finishes it at once.
					if (AllItems[G].Timestamp==Time.time)
					{
						Debug.Log("Reversing Fade On Asset "+Gx.name);
						AllItems[G].Timestamp=Time.time-1f;	
						AllItems[G].Amount=1f;				
						AllItems[G].Initial=1f;
					}
					else
					{
						AllItems[G].Timestamp=Time.time;
						if (AllItems[G].Amount!=AllItems[G].Initial)
						{
							ActiveItems.Add(G);
							ActiveListChanged=true;
							Debug.Log("Found Item For "+G.name+" and Re-Queued");
						}
					}
				}
			}
			bool Enabled=false;
			bool EnableChangeMade=false;
			bool ObjectEnabled=false;
			if (G.GetComponent<Renderer>()!=null && G.GetComponent<Renderer>().enabled==false)
			{
				G.GetComponent<Renderer>().enabled=true;
				EnableChangeMade=true;
				Enabled=true;
			}
			if (!G.activeSelf)
			{
				G.SetActive(true);
				EnableChangeMade=true;
				Enabled=false;
			}
			if (G.GetComponent<Collider>()!=null)
				G.GetComponent<Collider>().enabled=true;
			if (EnableChangeMade)
			{
				// FadeItem records the part at 0, then the record is flipped to run from 0 up to
				// 1.
				FadeItem(G,0f,Children);
				if (AllItems.ContainsKey(G))
				{
					AllItems[G].Amount=1f;
					AllItems[G].Initial=0f;
					AllItems[G].RendererDisabled=Enabled;
					AllItems[G].ObjectDisabled=ObjectEnabled;
				}
			}
		}
	}
	
	/// <summary>
	/// Each object is visited directly, so children are not recursed; objects without a Renderer
	/// are ignored by FadeItem.
	/// </summary>
	public void AllBut(bool DisableSky=true)
	{
		GameObject[] Objects=(GameObject[])FindObjectsOfType(typeof(GameObject));
		foreach (GameObject G in Objects)
		{
			if (Exceptions.Contains(G))
				continue;
			if (G.layer==SafeLayer)
				continue;
			if (G.GetComponent<Light>()!=null)
				continue;
			FadeItem(G,DefaultAlpha,false);			
		}
		if (DisableSky)
		{
			// The main camera's skybox is switched off and remembered so Cancel can turn it back
			// on.
			Skybox SB=Camera.main.GetComponent<Skybox>();
			if (SB!=null)
			{
				DisabledSkybox=true;
				SB.enabled=false;
			}
		}
	}
	
	public void Cancel()
	{
		// Every tracked item becomes a fade towards 1 starting now; errors on one item are
		// swallowed so the rest still proceed.
		foreach (KeyValuePair<GameObject,FadedItem> Pair in AllItems)
		{
			try
			{
				if (AllItems[Pair.Key].Amount!=1f)
				{
					AllItems[Pair.Key].Initial=AllItems[Pair.Key].Amount;
					AllItems[Pair.Key].Amount=1f;
				}
				AllItems[Pair.Key].Timestamp=Time.time;
				if (Pair.Key.GetComponent<Renderer>()!=null && Pair.Value.RendererDisabled)
					Pair.Key.GetComponent<Renderer>().enabled=true;
				if (!Pair.Key.activeSelf && Pair.Value.ObjectDisabled)
					Pair.Key.SetActive(true);
				if (Pair.Key.GetComponent<Collider>()!=null)
					Pair.Key.GetComponent<Collider>().enabled=true;
				ActiveItems.Add(Pair.Key);
				ActiveListChanged=true;	
			}
			catch
			{
				
			}
		}
		if (DisabledSkybox)
		{
			Skybox SB=Camera.main.GetComponent<Skybox>();
			if (SB!=null)
				SB.enabled=true;	
			DisabledSkybox=false;
		}
		// Tells Update to drop records as they reach 1 and to clear Exceptions when none remain.
		Cancelling=true;
	}
	
	public void Commit()
	{
		// Backdating by two seconds makes every active fade finish on the next Update.
		foreach (GameObject G in ActiveItems)
			AllItems[G].Timestamp=Time.time-2f;		
	}
	
	public void FadeItem(GameObject G,float Amount,bool Children=true)
	{
		// Returning when R is null also skips the children, so descendants of an object without a
		// Renderer are not faded.
		Renderer R=G.GetComponent<Renderer>();
		// Object has no Renderer, ignore
		if (R==null)
			return;
		// Colliders go off whenever a fade starts; UnFadeItem and Cancel turn them back on.
		Collider C=G.GetComponent<Collider>();
		if (C!=null)
			C.enabled=false;
		// Items found in Dictionary, ignore new instances
		if (AllItems.ContainsKey(G))
		{
			// Full Intensity currently, start fading
			if (AllItems[G].Amount==1f)
			{
				// A record at full alpha starts a new fade and has its fade shaders assigned
				// again.
				AllItems[G].Timestamp=Time.time;
				AllItems[G].Amount=Amount;
				if (!ActiveItems.Contains(G))
				{
					ActiveItems.Add(G);
					ActiveListChanged=true;
				}
				if (G.GetComponent<Renderer>()!=null)
					for (int i=0;i<G.GetComponent<Renderer>().materials.Length;i++)
					{
						bool Done=false;
						foreach (ShaderSwap Swap in Swapping)
						{
							// Shaders are matched by name against the recorded originals;
							// unmatched ones get DefaultShader.
							if (Swap.OriginalShaderName==AllItems[G].Shaders[i].name)
							{
								ShaderHistory.AssignShader(G,Swap.TargetShader,this,false,250,true);
								Done=true;
								break;
							}	
						}
						if (!Done)
						{
							ShaderHistory.AssignShader(G,DefaultShader,this,false,250,true);
						}
					}						
			}
			// Mixed Intensity, reset tracking so we can overwrite it
			else
			if (AllItems[G].Amount!=Amount)
			{
				// A record already partly faded just gets a new target from now, with its renderer
				// re-enabled if it was hidden.
				Renderer Rx=G.GetComponent<Renderer>();
				if (Rx!=null && Rx.enabled==false)
					Rx.enabled=true;
				AllItems[G].Timestamp=Time.time;
				AllItems[G].Amount=Amount;		
				if (!ActiveItems.Contains(G))
				{
					ActiveItems.Add(G);
					ActiveListChanged=true;
				}
			}
			if (Children)
			{
				int Count=G.transform.childCount;
				for (int i=0;i<Count;i++)
					FadeItem(G.transform.GetChild(i).gameObject,Amount,Children);
			}
			return;
		}
		// Record Original Shader
		FadedItem Item=new FadedItem();
		Item.Amount=Amount;
		Item.Timestamp=Time.time;
		Item.Initial=1f;
		if (G.GetComponent<Renderer>()!=null)
		{
			// A hidden renderer is shown and the fade starts from 0, so it fades in towards
			// Amount.
			if (G.GetComponent<Renderer>().enabled==false)	
			{
				Item.Initial=0f;
				G.GetComponent<Renderer>().enabled=true;
			}
			Item.Shaders=new Shader[G.GetComponent<Renderer>().materials.Length];
			Item.InitialColours=new Color[G.GetComponent<Renderer>().materials.Length];
			Item.AlphaColours=new string[G.GetComponent<Renderer>().materials.Length];
			for (int i=0;i<G.GetComponent<Renderer>().materials.Length;i++)
			{
				// Change Shader
				Item.Shaders[i]=G.GetComponent<Renderer>().materials[i].shader;
				bool Done=false;
				foreach (ShaderSwap Swap in Swapping)
				{
					if (Swap.OriginalShaderName==Item.Shaders[i].name)
					{
						ShaderHistory.AssignShader(G,Swap.TargetShader,this,false,250,true);
						Item.AlphaColours[i]=Swap.AlphaColour;
						Item.InitialColours[i]=G.GetComponent<Renderer>().materials[i].GetColor(Item.AlphaColours[i]);
						Done=true;
						break;
					}	
				}
				if (!Done)
				{
					ShaderHistory.AssignShader(G,DefaultShader,this,false,250,true);
					Item.AlphaColours[i]=DefaultAlphaColour;
					Item.InitialColours[i]=G.GetComponent<Renderer>().materials[i].GetColor(Item.AlphaColours[i]);
				}
			}			
		}
		AllItems.Add(G,Item);		
		ActiveItems.Add(G);		
		ActiveListChanged=true;
		if (Children)
		{
			int Count=G.transform.childCount;
			for (int i=0;i<Count;i++)
				FadeItem(G.transform.GetChild(i).gameObject,Amount,Children);
		}
		// Fading an object removes its first entry from Exceptions.
		for (int i=0;i<Exceptions.Count;i++)
			if (Exceptions[i]==G)
			{
				Exceptions.Remove(G);
				break;
			}
	}
}
