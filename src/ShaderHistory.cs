using System.Linq;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;
using UnityEngine.Rendering;

/// <summary>
/// Keeps, per GameObject, a priority-ordered list of shader, material, tint, hide and show requests
/// keyed by the MonoBehaviour that made them, and renders the top one.
/// </summary>
public class ShaderHistory : MonoBehaviour {
	//singelton is here, easy as hell to implement and use, plz don't hurt me :/
	public static ShaderHistory Instance = null;

	Dictionary<GameObject, ObjectShaderHistory> Histories = new Dictionary<GameObject, ObjectShaderHistory>();

	void Start () {
		// Instance is only set in Start. Static calls made earlier find it null, and only
		// GetHistory and UnassignShader check for that.
		Instance = this;
	}

	//for outsider uses, just finds and removes the history
	//this is good for when you remove somehting from assaignment, but you have to manually make sure
	//that all inherited object are not compromised as well...
	public static void RemoveAllHistoryFor (MonoBehaviour Origin) {

		foreach(KeyValuePair<GameObject, ObjectShaderHistory> K in Instance.Histories) {
			bool Found = false;

			// i steps back after RemoveAt so the shifted element is not skipped.
			for(int i = 0; i < K.Value.History.Count; i++) {
				if(K.Value.History[i].Origin == Origin) {
					K.Value.History.RemoveAt(i);
					i--;
					Found = true;
				}
			}
			//reapply if need be
			if(Found) {
				// Reapplied once per object, after all of this origin's items are gone.
				Instance.ReapplyShader(K.Key);
			}
		}
	}

	public static ShaderHistoryItem[] GetHistory(GameObject G) {
		if(Instance == null) return null;
		return Instance.GetShaderHistory(G);
	}

	public static void Unassign (GameObject G, MonoBehaviour B, bool Children = true) {

		GameObject[] Items = null;
		if(Children) {
			Items = FindParts(G);
		} else {
			Items = new GameObject[] {G};
		}
		if(Items == null) return;
		foreach(GameObject Item in Items) {
			Instance.RemoveItem(Item, B);
		}
	}
	//remove shaders also dose this. I know it is confusing, implementing
	//new material system after not doing shanigans in such for 2 years
	//is a pain
	public static GameObject[] AssignShader (GameObject G, Shader S, MonoBehaviour Origin, bool Collidable = true, int Priority = 0, bool Children = true) {
		GameObject[] Items = null;
		if(Children) {
			Items = FindParts(G);
		} else {
			Items = new GameObject[] {G};
		}
		if(Items == null) return null;
		foreach(GameObject Item in Items) {
			Instance.ApplyShader(Item, S, Origin, Priority);
		}
		return Items;
	}

	public static GameObject[] AssignColour (GameObject G, Color C, MonoBehaviour Origin, int Priority = 0, bool Children = true) {
		GameObject[] Items = null;
		if(Children) {
			Items = FindParts(G);
		} else {
			Items = new GameObject[] {G};
		}
		if(Items == null) return null;
		foreach(GameObject Item in Items) {
			Instance.ApplyColor(Item, C, Origin, Priority);
		}
		return Items;
	}

	//hiding object, immune to lights, and can be hidden at a higher priority
	public static GameObject[] Hide (GameObject G, MonoBehaviour Origin, bool Children = true, int Priority = 1) {
		GameObject[] Items = null;
		if(Children) {
			Items = FindParts(G);
		} else {
			Items = new GameObject[] {G};
		}
		if(Items == null) return null;
		foreach(GameObject Item in Items) {
			Instance.ApplyHide(Item, Origin, Priority);
		}
		return Items;
	}
	//showing object, can be shown at a higher priority than a hide
	public static GameObject[] Show (GameObject G, MonoBehaviour Origin, bool Children = true, int Priority = 1) {
		GameObject[] Items = null;
		if(Children) {
			Items = FindParts(G);
		} else {
			Items = new GameObject[] {G};
		}
		if(Items == null) return null;
		foreach(GameObject Item in Items) {
			Instance.ApplyShow(Item, Origin, Priority);
		}
		return Items;
	}

	//remove the assigned history of this origin...
	public static void Remove (GameObject G, MonoBehaviour Origin, bool Children = true) {
		if(G == null) return;
		GameObject[] Items = null;
		if(Children) {
			Items = FindParts(G);
		} else {
			Items = new GameObject[] {G};
		}
		if(Items == null) return;
		foreach(GameObject Item in Items) {
			Instance.RemoveItem(Item, Origin);
		}
	}

	public static GameObject[] AssignMaterial (GameObject G, Material S, MonoBehaviour Origin, bool Collidable = true, int Priority = 0, bool Children = true, bool Shared = false) {
		GameObject[] Items = null;
		if(Children) {
			//theory is that since it will not be a blitz operation, we would be good to only
			//search once, and add the items to different log's. We do that here
			Items = FindParts(G);
		} else {
			Items = new GameObject[] {G};
		}
		if(Items == null) return null;
		foreach(GameObject Item in Items) {
			Instance.ApplyMaterial(Item, S, Origin, Priority, Shared, Collidable);
		}
		return Items;
	}

	/// <summary>
	/// Every call with Children set goes through here. A null result makes the callers do nothing.
	/// </summary>
	public static GameObject[] FindParts (GameObject G) {
		return Identity.GetObjectsUnder(G);
	}

	//currently just unassigns, does not check if the shader has been changed between assignment
	//and unassignment.
	public static GameObject[] UnassignShader (GameObject G, MonoBehaviour Origin, bool Children = true) {
		GameObject[] Items = null;

		if(Children) {
			Items = FindParts(G);
		} else {
			Items = new GameObject[] {G};
		}
		if(Items == null) return null;
		foreach(GameObject Item in Items) {
			ShaderHistory SH = Instance;
			if(SH != null) {
				SH.RemoveItem(Item, Origin);
			}
		}
		return Items;
	}

	public ShaderHistoryItem[] GetShaderHistory (GameObject G) {
		ObjectShaderHistory OSH = null;
		if(!Histories.TryGetValue(G, out OSH)) {
			return null;
		}
		return OSH.History.ToArray();
	}

	/// <summary>
	/// True only when History[0], the highest priority item, belongs to Origin. With no history, or
	/// only the base item, Default is returned.
	/// </summary>
	public bool IsActive (GameObject G, MonoBehaviour Origin, bool Default = true) {
		ObjectShaderHistory OSH = null;
		if(!Histories.TryGetValue(G, out OSH)) {
			return Default;
		}
		if(OSH.History.Count <= 1) {
			return Default;
		}
		if(OSH.History != null && OSH.History.Count > 1 && OSH.History[0].Origin == Origin) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// With no history, or only the base item, Default is returned. Otherwise any item from Origin
	/// counts.
	/// </summary>
	public bool IsInHistory (GameObject G, MonoBehaviour Origin, bool Default = true) {
		ObjectShaderHistory OSH = null;
		if(!Histories.TryGetValue(G, out OSH)) {
			return Default;
		}
		
		if(OSH.History.Count <= 1) {
			return Default;
		}
		
		foreach(ShaderHistoryItem I in OSH.History) {
			if(Origin == I.Origin) {
				return true;
			}
		}
		return false;
	}

	//probably will replace these with enums calls ...
	//the concept is that you can keep layering shaders and reset them like in VTOLVR
	//why do I want this? because of things like the block reader, of which has a torch
	//applied. The object needs to go back to it's original shader when the block reader
	//is done. Thinking this will work best. May have to add the fail safies to remove
	//the reference and return back to it's initial state...
	//Priority goes higher... -160 to 160 will be allowed...
	public void ApplyShader (GameObject G, Shader S, MonoBehaviour Origin, int Priority) {

		ObjectShaderHistory OSH = null;

		// The entry is added before the MeshRenderer check, so an object without one keeps an
		// empty history.
		if(!Histories.TryGetValue(G, out OSH)) {
			OSH = new ObjectShaderHistory();
			Histories.Add(G, OSH);
		}

		//should only happen once, hopfully...
		MeshRenderer MR = G.GetComponent<MeshRenderer>();
		if(MR == null) return;
		// The first assignment snapshots the renderer's current shared materials and shaders as a
		// base item with Origin null and priority -999. It is what remains in use once every
		// origin is removed.
		if(OSH.History.Count == 0) {
			ShaderHistoryItem BaseSHI = new ShaderHistoryItem(null, MR);
			BaseSHI.Priority = -999;
			BaseSHI.Shared = true;
			OSH.History.Add(BaseSHI);
		}

		bool IsNew = false;

		// An origin holds one item per object. Repeat calls update that item in place and keep its
		// first priority.
		foreach(ShaderHistoryItem SHIs in OSH.History) {
			if(SHIs.Origin == Origin) {
				SHIs.Update(MR, S);
					IsNew = true;
				break;
			}
		}

		//apply a new item into the history
		if(!IsNew) {
			ShaderHistoryItem NewSHI = new ShaderHistoryItem(Origin, MR, S);
			NewSHI.Priority = Priority;
			OSH.History.Add(NewSHI);
		}
		OSH.History.Sort();
		ReapplyShader(G);
	}

	//apply a color different from the origin
	public void ApplyColor (GameObject G, Color C, MonoBehaviour Origin, int Priority) {

		ObjectShaderHistory OSH = null;

		if(!Histories.TryGetValue(G, out OSH)) {
			OSH = new ObjectShaderHistory();
			Histories.Add(G, OSH);
		}

		//should only happen once, hopfully...
		MeshRenderer MR = G.GetComponent<MeshRenderer>();
		if(MR == null) return;
		if(OSH.History.Count == 0) {
			ShaderHistoryItem BaseSHI = new ShaderHistoryItem(null, MR);
			BaseSHI.Priority = -999;
			BaseSHI.Shared = true;
			OSH.History.Add(BaseSHI);
		}

		bool IsNew = false;

		foreach(ShaderHistoryItem SHIs in OSH.History) {
			if(SHIs.Origin == Origin) {
				SHIs.Update(MR, C);
				SHIs.Tint = C;
				IsNew = true;
				break;
			}
		}

		//apply a new item into the history
		if(!IsNew) {
			ShaderHistoryItem NewSHI = new ShaderHistoryItem(Origin, MR, C);
			NewSHI.Priority = Priority;
			NewSHI.Tint = C;
			OSH.History.Add(NewSHI);

		}
		OSH.History.Sort();
		ReapplyShader(G);
	}

	public void ApplyHide (GameObject G, MonoBehaviour Origin, int Priority) {

		ObjectShaderHistory OSH = null;

		if(!Histories.TryGetValue(G, out OSH)) {
			OSH = new ObjectShaderHistory();
			Histories.Add(G, OSH);
		}

		//should only happen once, hopfully...
		MeshRenderer MR = G.GetComponent<MeshRenderer>();
		if(MR == null) return;
		if(OSH.History.Count == 0) {
			ShaderHistoryItem BaseSHI = new ShaderHistoryItem(null, MR);
			BaseSHI.Priority = -999;
			BaseSHI.Shared = true;
			OSH.History.Add(BaseSHI);
		}

		bool IsNew = false;


		// An existing hide for this origin keeps its old priority. An existing show is flipped
		// back to hide, also keeping its priority. Any other item from this origin is left alone,
		// and a separate hide is added.
		foreach(ShaderHistoryItem SHIs in OSH.History) {
			if(SHIs.Origin == Origin) {
				if(SHIs.Class == ShaderHistoryItem.ShaderHistoryType.hide) {
					IsNew = true;
					break;
				} else if(SHIs.Class == ShaderHistoryItem.ShaderHistoryType.show) {
					SHIs.Class = ShaderHistoryItem.ShaderHistoryType.hide;
					IsNew = true;
					break;
				}
			}
		}

		//apply a new item into the history
		if(!IsNew) {
			ShaderHistoryItem NewSHI = new ShaderHistoryItem(Origin);
			NewSHI.Priority = Priority;
			NewSHI.Class = ShaderHistoryItem.ShaderHistoryType.hide;
			OSH.History.Add(NewSHI);

		}
		Collider ObjectCollider = G.GetComponent<Collider>();
		if(ObjectCollider != null) {
			ObjectCollider.enabled = false;
		}
		OSH.History.Sort();
		ReapplyShader(G);
	}

	public void ApplyShow (GameObject G, MonoBehaviour Origin, int Priority) {

		ObjectShaderHistory OSH = null;

		// An object with no history was never hidden here, so there is nothing to show.
		if(!Histories.TryGetValue(G, out OSH)) {
			return;
		}


		//should only happen once, hopfully...
		Collider ObjectCollider = G.GetComponent<Collider>();
		if(ObjectCollider != null) {
			ObjectCollider.enabled = true;
		}
		MeshRenderer MR = G.GetComponent<MeshRenderer>();
		if(MR == null) return;
		if(OSH.History.Count == 0) {
			ShaderHistoryItem BaseSHI = new ShaderHistoryItem(null, MR);
			BaseSHI.Priority = -999;
			BaseSHI.Shared = true;
			OSH.History.Add(BaseSHI);
		}

		//all we have to do is remove the record of the show, all assignments at lower priority
		//need to know there was a show command, even if indermediate information was negitive
		//
		//how? look at ALL hides, and get the highest priority. If it's above the requested priority, not worry
		//remove the hide request for this origin only, also it needs to know what priority there was before,
		//as it is no longer a valid priority (removed from list at that point).
		//that hidden priority needs to be known and compared the the requested show command, SOMEWHERE...

		bool HideActive = false;
		int ActiveRecord = -1;
		int Count = -1;
		int FoundLevel = -999;

		// FoundLevel collects the highest priority among other origins' hides, while this origin's
		// own hide is turned into a show. If the running maximum is exactly 0 at that point,
		// FoundLevel becomes -1000 and later hides are no longer counted.
		foreach(ShaderHistoryItem SHIs in OSH.History) {
			Count++;
			if(SHIs.Class == ShaderHistoryItem.ShaderHistoryType.hide) {
				if(SHIs.Origin != Origin) {
					HideActive = true;
					if(FoundLevel > -1000 && SHIs.Priority > FoundLevel) {
						FoundLevel = SHIs.Priority;
					}
				}
				if(SHIs.Origin == Origin) {
					SHIs.Class = ShaderHistoryItem.ShaderHistoryType.show;
					if(FoundLevel == 0) FoundLevel = -1000;
					ActiveRecord = Count;
				}
			}
		}

		//If no hide was found, reapply the shader
		if(!HideActive) {
			//remove the active record of the shader
			//something to do with the hide request, just gotta find it
			if(ActiveRecord != -1) {
				OSH.History.RemoveAt(ActiveRecord);
			}
			MR.enabled = true;
			Collider RendererCollider = MR.gameObject.GetComponent<Collider>();
			if(RendererCollider != null) {
				RendererCollider.enabled = true;
			}
		} else {
			ShaderHistoryItem ShowSHI = null;
			if(ActiveRecord != -1) {
				ShowSHI = OSH.History[ActiveRecord];
				ShowSHI.Priority = Priority;
			} else {
				ShowSHI = new ShaderHistoryItem(Origin);
				ShowSHI.Priority = Priority;
				ShowSHI.Class = ShaderHistoryItem.ShaderHistoryType.show;
				OSH.History.Add(ShowSHI);
			}
			OSH.History.Sort();

			// A show wins only over strictly lower hides. Example: another origin's hide at 2
			// keeps the object hidden for a show at 2 and shows it for a show at 3.
			if(FoundLevel == -1000 || FoundLevel < Priority) {
				MR.enabled = true;
				Collider RendererCollider = MR.gameObject.GetComponent<Collider>();
				if(RendererCollider != null) {
					RendererCollider.enabled = true;
				}
			} else if(FoundLevel >= Priority) {
				MR.enabled = false;
				Collider RendererCollider = MR.gameObject.GetComponent<Collider>();
				if(RendererCollider != null) {
					RendererCollider.enabled = false;
				}
			}
		}
	}

	//apply a material instead of a shader!
	public void ApplyMaterial (GameObject G, Material M, MonoBehaviour Origin, int Pri, bool Shared = false, bool Collidable = false) {
	    
		ObjectShaderHistory OSH = null;

		if(!Histories.TryGetValue(G, out OSH)) {
			OSH = new ObjectShaderHistory();
			Histories.Add(G, OSH);
		}

		//should only happen once, hopfully...
		MeshRenderer MR = G.GetComponent<MeshRenderer>();
		if(MR == null) return;
		if(OSH.History.Count == 0) {
			ShaderHistoryItem BaseSHI = new ShaderHistoryItem(null, MR);
			BaseSHI.Priority = -999;
			BaseSHI.Shared = true;
			OSH.History.Add(BaseSHI);
		}
		Color C = Color.white;
		// The tint comes from the material's own _Color or _TintColor, and is white if it has
		// neither.
		if(M.HasProperty("_Color")) {
			C = M.color;
		} else if(M.HasProperty("_TintColor")) {
			C = M.GetColor("_TintColor");
		}
		bool IsNew = false;
		// An existing item from Origin takes the new material, tint and Collidable, but keeps its
		// priority and Shared flag.
		foreach(ShaderHistoryItem SHIs in OSH.History) {
			if(SHIs.Origin == Origin) {
				SHIs.Update(MR, M);
				SHIs.Tint = C;
				SHIs.Collidable = Collidable;
				IsNew = true;
				break;
			}
		}

		//apply a new item into the history
		if(!IsNew) {
			ShaderHistoryItem NewSHI = new ShaderHistoryItem(Origin, MR, M, Shared);
			NewSHI.Priority = Pri;
			NewSHI.Tint = C;
			NewSHI.Shared = Shared;
			NewSHI.Collidable = Collidable;
			OSH.History.Add(NewSHI);

		}
		OSH.History.Sort();
		ReapplyShader(G);
	}
	public void RemoveItem (GameObject G, MonoBehaviour Origin) {

		ObjectShaderHistory OSH = null;

		if(!Histories.TryGetValue(G, out OSH)) {
			//may not have been blackened if assigned as a grabbable object...
			return;
		}
	    bool Removed = false;

	    //remove material
	    for(int i = 0; i < OSH.History.Count; i++) {
			if(OSH.History[i].Origin == Origin) {
				ShaderHistoryItem NewSHI = OSH.History[i];

				if(NewSHI.Materials != null) {
					for(int n = 0; n < NewSHI.Materials.Length; n++) {
						NewSHI.Materials[n] = null;
					}
				}
				NewSHI.Materials = null;
				if(NewSHI.Shaders != null) {
					for(int n = 0; n < NewSHI.Shaders.Length; n++) {
						NewSHI.Shaders[n] = null;
					}
					NewSHI.Shaders = null;
				}
				OSH.History.RemoveAt(i);
				Removed = true;
				i--;
			}

		}

		if(Removed) {
		    OSH.History.Sort();
			ReapplyShader(G);
		}


		//I ADDED THIS BECAUSE I THINK IT MIGHT HAPPEN AUTO WITHOUT HELP...
		//If the item is at the bottom of the history, remove it completely
		if(OSH.History.Count == 1) {
		    ShaderHistoryItem NewSHI = OSH.History[0];
			for(int i = 0; i < NewSHI.Materials.Length; i++) {
				NewSHI.Materials[i] = null;
			}
			NewSHI.Materials = null;
			for(int i = 0; i < NewSHI.Shaders.Length; i++) {
				NewSHI.Shaders[i] = null;
			}
			NewSHI.Shaders = null;
			OSH.History.Clear();

		}
	}

	//Apply tint, material and shader to gameobject
	//Reorganized, now it dose't matter if shaders/materials are updated, it always goes for the highest priority tint
	//the process will still work out fine, you have one chance to micro manage your shader and material, afterwards it is
	//automatically handled by the history. First is shared node in the case of node loads.
	public void ReapplyShader (GameObject G) {

		ObjectShaderHistory OSH = null;

		if(!Histories.TryGetValue(G, out OSH)) {
			//may not have been blackened if assigned as a grabbable object...
			return;
		}

		MeshRenderer MR = G.GetComponent<MeshRenderer>();

		Color TintVal = Color.white;

		// Starts from the last item's tint. It is replaced by the first tint item above the
		// stopping item, or else by the stopping item's own tint.
		TintVal = OSH.History[OSH.History.Count - 1].Tint;


		int i = -1;
		bool TintFound = false;
		bool HideFound = false;
		bool ShowMe = true;

		//get the LAST active tint.
		while(true) {
			i++;

			if(i == OSH.History.Count)
				return;

			if(!TintFound)
				if(OSH.History[i].Class == ShaderHistoryItem.ShaderHistoryType.tint) {
					TintFound = true;
					TintVal = OSH.History[i].Tint;
				}


			// The first hide or show met decides visibility: a hide ranked above every show hides
			// the object. Hide and show items ranked below the stopping item are never looked at.
			if(!HideFound)
				if(OSH.History[i].Class == ShaderHistoryItem.ShaderHistoryType.hide) {
					HideFound = true;
					ShowMe = false;
				}
			if(!HideFound)
				if(OSH.History[i].Class == ShaderHistoryItem.ShaderHistoryType.show) {
					HideFound = true;
				}


			if(OSH.History[i].Class != ShaderHistoryItem.ShaderHistoryType.tint
				&& OSH.History[i].Class != ShaderHistoryItem.ShaderHistoryType.hide
				&& OSH.History[i].Class != ShaderHistoryItem.ShaderHistoryType.show) {
				break;
			}
		}

		MR.enabled = ShowMe;
		if(!TintFound)
			TintVal = OSH.History[i].Tint;


	    ShaderHistoryItem NewSHI = OSH.History[i];
		// Non-shared items go through MR.materials, which Unity instantiates per renderer. The
		// shared branch edits sharedMaterials, which changes every renderer using those assets.
		if(!NewSHI.Shared) {
			if(MR.material != NewSHI.Materials[0]) {
				// Materials must hold at least as many entries as the renderer has slots. Only the
				// first slot is compared before the whole array is replaced.
				Material[] Mt = new Material[MR.materials.Length];
				for(int k = 0; k < MR.materials.Length; k++) {
					Mt[k] = NewSHI.Materials[k];
				}
				MR.materials = Mt;
			}
			if(NewSHI.Shaders != null) {
				if(MR.material.shader != NewSHI.Shaders[0]) {
					int j = -1;
					foreach(Material M in MR.materials) {
						j++;
						if(M.shader != NewSHI.Shaders[j]) {
							M.shader = NewSHI.Shaders[j];
						}
					}

				}
			}
			string ColourProperty = "_Color";
			Color C = Color.white;



			bool HasAlpha = true;
			//check for psuedo alpha...
			if(!MR.materials[0].HasProperty(ColourProperty)) {
				ColourProperty = "_TintColor";
				if(!MR.materials[0].HasProperty(ColourProperty)) {
					HasAlpha = false;
				}
			}
			//update actual color of the shader IF it's different (stustisians don't have this problem so it'll get it right
			//for braed members as well
			if(HasAlpha) {
				C = MR.materials[0].GetColor(ColourProperty);
				if(C != TintVal) {
					foreach(Material Mt in MR.materials) {
						Mt.SetColor(ColourProperty, TintVal);
					}
				}
			}

		} else {
			if(MR.sharedMaterial != NewSHI.Materials[0]) {
				Material[] Mt = new Material[MR.sharedMaterials.Length];
				for(int k = 0; k < MR.sharedMaterials.Length; k++) {
					Mt[k] = NewSHI.Materials[k];
				}
				MR.sharedMaterials = Mt;
			}
			if(NewSHI.Shaders != null) {
				if(MR.sharedMaterial.shader != NewSHI.Shaders[0]) {
					int j = -1;
					foreach(Material M in MR.sharedMaterials) {
						j++;
						if(M.shader != NewSHI.Shaders[j]) {
							M.shader = NewSHI.Shaders[j];
						}
					}

				}
			}
			string ColourProperty = "_Color";
			Color C = Color.white;



			bool HasAlpha = true;
			//check for psuedo alpha...
			if(!MR.sharedMaterials[0].HasProperty(ColourProperty)) {
				ColourProperty = "_TintColor";
				if(!MR.sharedMaterials[0].HasProperty(ColourProperty)) {
					HasAlpha = false;
				}
			}
			//update actual color of the shader IF it's different (stustisians don't have this problem so it'll get it right
			//for braed members as well
			if(HasAlpha) {
				C = MR.sharedMaterials[0].GetColor(ColourProperty);
				if(C != TintVal) {
					foreach(Material Mt in MR.sharedMaterials) {
						Mt.SetColor(ColourProperty, TintVal);
					}
				}
			}
		}

		// A hidden object never collides. A visible one follows the Collidable flag of the applied
		// item, which defaults to true.
		Collider ObjectCollider = G.GetComponent<Collider>();
		if(ObjectCollider != null) {
		    if(!ShowMe) {
		        ObjectCollider.enabled = false;
		    } else {
		        if(NewSHI.Collidable) {
		            ObjectCollider.enabled = true;
		        } else {
		            ObjectCollider.enabled = false;
		        }
		    }
		}
	}




	//for items that are not EXCLUSIVE and may need to werk with several, but only
	//one, within reason
	private class ObjectShaderHistory {
		public List<ShaderHistoryItem> History = new List<ShaderHistoryItem>();
	}
	public class ShaderHistoryItem : IComparable<ShaderHistoryItem> {
		//these gate the set types of shit
		public MonoBehaviour Origin;

		//Shader and Material.
		public Shader[] Shaders;
		public Material[] Materials;
		public ShaderHistoryType Class;
		public int Priority;
		public bool Shared;

		public enum ShaderHistoryType {
			shader,//gets applied after material if both are used
			material,//gets applied first if both are used
			tint,
			hide,
			show
		}

		//Color Tint.
		public Color Tint = Color.white;

		//collidable?
		public bool Collidable = true;

		//normal
		public ShaderHistoryItem (MonoBehaviour O, MeshRenderer MR) {
			Class = ShaderHistoryType.material;
			Origin = O;

			// Holds the renderer's shared materials and their shaders, so the base item restores
			// the original assets.
			Materials = MR.sharedMaterials;
			if(Materials[0].HasProperty("_Color")) {
				Tint = Materials[0].color;
			} else if(Materials[0].HasProperty("_TintColor")) {
				Tint = Materials[0].GetColor("_TintColor");
			}

			Shaders = new Shader[MR.sharedMaterials.Length];
			Shared = true;
			int j = -1;
			foreach(Material M in MR.sharedMaterials) {
				j++;
				Shaders[j] = M.shader;
			}
		}

		//normal
		public ShaderHistoryItem (MonoBehaviour O, MeshRenderer MR, Shader S) {
			Origin = O;
			Class = ShaderHistoryType.shader;
			// Shared stays false, so ReapplyShader applies this item through per-renderer
			// materials. Every slot gets shader S.
			if(MR.materials[0].HasProperty("_Color")) {
				Tint = MR.materials[0].color;
			} else if(MR.materials[0].HasProperty("_TintColor")) {
				Tint = MR.materials[0].GetColor("_TintColor");
			}

			Materials = new Material[MR.materials.Length];

			for(int k = 0; k < Materials.Length; k++) {
				Materials[k] = MR.materials[k];
			}


			Shaders = new Shader[MR.materials.Length];
			int j = -1;
			foreach(Material M in MR.materials) {
				j++;
				Shaders[j] = S;
			}
		}

		//Material Mat Xdition
		public ShaderHistoryItem (MonoBehaviour O, MeshRenderer MR, Material M, bool Share = false) {
			Origin = O;
			Shared = Share;
			if(!Shared) {
				Materials = new Material[MR.materials.Length];
				for(int i = 0; i < Materials.Length; i++) {
					Materials[i] = M;
				}
				if(MR.materials[0].HasProperty("_Color")) {
					Tint = MR.materials[0].color;
				} else if(MR.materials[0].HasProperty("_TintColor")) {
					Tint = MR.materials[0].GetColor("_TintColor");
				}

			} else {
				Materials = new Material[MR.sharedMaterials.Length];
				for(int i = 0; i < Materials.Length; i++) {
					Materials[i] = M;
				}
				if(M.HasProperty("_Color")) {
					Tint = M.color;
				} else if(M.HasProperty("_TintColor")) {
					Tint = M.GetColor("_TintColor");
				}
				Shaders = new Shader[MR.sharedMaterials.Length];
				for(int i = 0; i < Shaders.Length; i++) {
					Shaders[i] = M.shader;
				}
			}
		}

		//Tint
		public ShaderHistoryItem (MonoBehaviour O, MeshRenderer MR, Color C) {
			Origin = O;
			Class = ShaderHistoryType.tint;
			Tint = C;

			Materials = new Material[MR.materials.Length];

			for(int k = 0; k < Materials.Length; k++) {
				Materials[k] = MR.materials[k];
			}
			MR.materials = Materials;


			Shaders = new Shader[MR.materials.Length];
			int j = -1;
			foreach(Material M in MR.materials) {
				j++;
				Shaders[j] = MR.materials[j].shader;
			}
		}

		//Hide (and later visibility)
		public ShaderHistoryItem (MonoBehaviour O) {
			Origin = O;
			Class = ShaderHistoryType.tint;
		}

		//apply a new shader for the same origin
		public void Update (MeshRenderer MR, Shader S) {
			Materials = new Material[MR.materials.Length];

			for(int k = 0; k < Materials.Length; k++) {
				Materials[k] = MR.materials[k];
			}


			Shaders = new Shader[MR.materials.Length];
			int j = -1;
			foreach(Material M in MR.materials) {
				j++;
				Shaders[j] = S;
			}
		}

		//apply a new material for the same origin
		public void Update (MeshRenderer MR, Material Mx) {
			Materials = new Material[MR.materials.Length];

			for(int k = 0; k < Materials.Length; k++) {
				Materials[k] = Mx;
			}


			Shaders = new Shader[MR.materials.Length];
			int j = -1;
			foreach(Material M in MR.materials) {
				j++;
				Shaders[j] = Mx.shader;
			}
		}
		//apply a new tint for the same origin
		public void Update (MeshRenderer MR, Color C) {
			Tint = C;
		}

		/// <summary>
		/// Sorts by Priority in descending order, so History[0] is the highest priority and the
		/// -999 base item sits at the end. Example: priorities 0, 5, -999 sort to 5, 0, -999.
		/// </summary>
		public int CompareTo (ShaderHistoryItem other) {
			return other.Priority.CompareTo(Priority);
		}

	}
}
