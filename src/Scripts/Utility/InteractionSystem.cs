/*
 * Keeps a registry of SharedProperty components and resolves names to them, either as
 * "objectName.propName" keys or as paths starting with ".", "/" or "@" walked through the
 * hierarchy. The static Connect, Link and Depend helpers find a property relative to a game object
 * and register the object with it. Lookups that fail are queued in LateBindings and retried each
 * Update. Value changes stored with timestamps in Cache are trimmed to a rolling Preload window
 * and, while Recording is set, replayed in time order.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[ExecuteInEditMode]
public class InteractionSystem : MonoBehaviour {
	/// <summary>
	/// Shared instance, set by Start or fetched lazily through DataCore by GetValue and GetProp.
	/// </summary>
	public static InteractionSystem ISys = null;
	public List<SharedProperty> Properties = new List<SharedProperty>();
	public string Section = "Locks";
	/// <summary>
	/// Seconds of value history kept in Cache; 0 drops the cache, and above 0 and not Recording,
	/// older entries are folded away each frame.
	/// </summary>
	public float Preload = 1.0f;
	public float PlaySpeed = 1.0f;
	public bool Recording = false;
	private int LastPlaybackIndex = 0;
	private float PlaybackTime = -1f;
	private float PreloadInitTime = -1f;
	private bool WasRecording = false;
	private bool WasPreloading = false;
	/// <summary>
	/// Count of baseline entries at the front of Cache, one per property snapshot taken when
	/// preloading began; entries from this index on are later changes.
	/// </summary>
	private int PreloadCopyIndex;
	public GameObject BaseObject;
	[HideInInspector]
	public bool IsCaching = false;

	private class CacheEntry {
		public float Timestamp;
		public SharedProperty Prop;
		public string Value;
		public CacheEntry(float T, SharedProperty P, string V) {
			Timestamp = T;
			Prop = P;
			Value = V;
		}
	}
	private List<CacheEntry> Cache = new List<CacheEntry>();
	public List<LatePropertyBinding> LateBindings = new List<LatePropertyBinding>();


	public static void Resync() {
		DataCore.GetCore().GetComponent<InteractionSystem>().rsync();
	}
	protected void rsync() {
		foreach (SharedProperty SP in Properties) {
			if (SP != null) {
				SP.ForceNotify();
			}
		}
	}

	public static string GetValue(string Name) {
		if (ISys == null) {
			ISys = DataCore.GetCore().GetComponent<InteractionSystem>();
		}
		SharedProperty SP = ISys.GetProperty(Name);
		if (SP == null) {
			return string.Empty;
		}
		return SP.Value;
	}

	/// <summary>
	/// Same search as the instance GetProperty(string), run on ISys.
	/// </summary>
	public static SharedProperty GetProp(string Name) {
		if (ISys == null) {
			ISys = DataCore.GetCore().GetComponent<InteractionSystem>();
		}
		foreach (SharedProperty SP in ISys.Properties) {
			if (SP == null) {
				continue;
			}
			if (SP.gameObject.name + "." + SP.Name == Name) {
				return SP;
			}
		}
		if (Name[0] == '.' || Name[0] == '/' || Name[0] == '@') {
			int Dot = Name.LastIndexOf("/");
			int Dot2 = Name.LastIndexOf(".");
			if (Dot2 > Dot) {
				Dot = Dot2;
			}
			if (Dot > -1) {
				string Path = Name.Substring(0, Dot);
				string PropName = Name.Substring(Dot + 1);
				GameObject G = ISys.ResolvePath(Path, null);
				if (G != null) {
					SharedProperty[] SPs = G.GetComponents<SharedProperty>();
					foreach (SharedProperty SP in SPs) {
						if (SP.Name == PropName) {
							return SP;
						}
					}
					SVRenamer[] SVs = G.GetComponents<SVRenamer>();
					foreach (SVRenamer SV in SVs) {
						if (SV.NewName == PropName) {
							return SV.Property;
						}
					}
					SharedProperty[] SPI = G.GetComponentsInChildren<SharedProperty>();
					foreach (SharedProperty SP in SPI) {
						if (SP.Name == PropName) {
							return SP;
						}
					}
				}
			}
		}
		return null;
	}

	public static void SetBaseObject(GameObject G) {
		ISys.BaseObject = G;
	}

	/// <summary>
	/// A leading "@" starts from BaseObject and a leading "/" is skipped. ".." climbs to the parent
	/// and "." is ignored. An empty segment elsewhere, as in "a//b", or a missing child or parent
	/// gives null.
	/// </summary>
	public GameObject ResolvePath(string Path, GameObject Base) {
		GameObject BaseSeek = Base;
		string[] Items = Path.Split ('/');
		bool First = true;
		foreach (string Seek in Items) {
			if (First) {
				First = false;
				if (Seek == "@") {
					BaseSeek = BaseObject;
					continue;
				} else if (Seek == string.Empty) {
					continue;
				}
			}
			if (Seek == "..") {
				if (BaseSeek.transform.parent == null) {
					return null;
				}
				BaseSeek = BaseSeek.transform.parent.gameObject;
			} else if (Seek == ".") {
				continue;
			} else if (Seek == string.Empty) {
				BaseSeek = null;
				return null;
			} else {
				if (BaseSeek == null) {
					break;
				}
				Transform T = BaseSeek.transform.Find(Seek);
				if (T != null) {
					BaseSeek = T.gameObject;
				} else {
					return null;
				}
			}
		}
		// Root-style paths with no base retry from BaseObject: "/Door/Lock" with Base null stops
		// at "Door", becomes "@/Door/Lock", and resolves BaseObject's child Door, then its child
		// Lock.
		if (BaseSeek == null && Items[0] == string.Empty) {
			return ResolvePath("@" + Path, Base);
		}
		return BaseSeek;
	}

	public SharedProperty GetProperty(string Name) {
		foreach (SharedProperty SP in Properties) {
			if(SP==null) {
				continue;
			}
			if (SP.gameObject.name + "." + SP.Name == Name) {
				return SP;
			}
		}
		// Name must be non-empty, since its first character is read. A path splits at the later of
		// its last "/" and last ".", so "/Door/Lock.State" gives path "/Door/Lock" and property
		// "State".
		if (Name[0] == '.' || Name[0] == '/' || Name[0] == '@') {
			int Dot = Name.LastIndexOf("/");
			int Dot2 = Name.LastIndexOf(".");
			if (Dot2 > Dot) {
				Dot = Dot2;
			}
			if (Dot > -1) {
				string Path = Name.Substring(0, Dot);
				string PropName = Name.Substring(Dot + 1);
				GameObject G = ResolvePath(Path, null);
				if (G != null) {
					// Tried in order: properties on the object, then SVRenamer aliases on it, then
					// properties anywhere beneath it; the first name match wins.
					SharedProperty[] SPs = G.GetComponents<SharedProperty>();
					foreach (SharedProperty SP in SPs) {
						if (SP.Name == PropName) {
							return SP;
						}
					}
					SVRenamer[] SVs = G.GetComponents<SVRenamer>();
					foreach (SVRenamer SV in SVs) {
						if (SV.NewName == PropName) {
							return SV.Property;
						}
					}
					SharedProperty[] SPI = G.GetComponentsInChildren<SharedProperty>();
					foreach (SharedProperty SP in SPI) {
						if(SP.Name==PropName) {
							return SP;
						}
					}
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Resolves Name relative to G; with G null, only the registry keys are searched.
	/// </summary>
	public SharedProperty GetProperty(string Name, GameObject G) {
		string OriName = Name;
		if (G != null) {
			if(Name==null||Name==string.Empty) {
				return null;
			}
			if (Name[0] == '.' || Name[0] == '/' || Name[0]=='@') {
				// Here only the last "/" separates path from property, so "../Panel/Power"
				// resolves "../Panel" from G and looks for "Power".
				int Dot = Name.LastIndexOf("/");
				if (Dot > -1) {
					string Path = Name.Substring(0, Dot);
					string PropName = Name.Substring(Dot + 1);
					GameObject Other = ResolvePath(Path, G);
					if (Other != null) {
						SharedProperty[] SPs = Other.GetComponents<SharedProperty>();
						foreach (SharedProperty SP in SPs) {
							if (SP.Name == PropName) {
								return SP;
							}
						}
						SVRenamer[] SVs = Other.GetComponents<SVRenamer>();
						foreach (SVRenamer SV in SVs) {
							if (SV.NewName == PropName) {
								return SV.Property;
							}
						}
						SharedProperty[] SPI = Other.GetComponentsInChildren<SharedProperty>();
						foreach (SharedProperty SP in SPI) {
							if(SP.Name==PropName) {
								return SP;
							}
						}
					}
				}
				return null;
			} else {
				SharedProperty[] SPs = G.GetComponents<SharedProperty>();
				foreach (SharedProperty SP in SPs) {
					if (SP.Name == Name) {
						return SP;
					}
				}
				if (G != null) {
					SVRenamer[] SVs = G.GetComponents<SVRenamer>();
					foreach (SVRenamer SV in SVs) {
						if (SV.NewName == Name) {
							return SV.Property;
						}
					}
				}
				if (G != null) {
					SharedProperty[] SPC = G.GetComponentsInChildren<SharedProperty>();
					foreach (SharedProperty SP in SPC) {
						if (SP.Name == Name) {
							return SP;
						}
					}
				}
				// A bare name also matches the registry key under G's own name, so "Power" on
				// object "Panel" becomes "Panel.Power".
				if (Name.IndexOf(".") == -1) {
					Name = G.name + "." + Name;
				}
			}
		}
		for(int t=0;t<Properties.Count;t++) {
			try {
				if (Properties[t] != null&&Properties[t].gameObject.name + "." + Properties[t].Name == Name) {
					return Properties[t];
				}
			} catch {
				Properties.RemoveAt(t);
				t--;
			}
		}
		if (G != null) {
			// Last resort: each ancestor's own properties, matched against the name as passed in.
			Transform Par = G.transform.parent;
			while (Par != null) {
				SharedProperty[] SPs = Par.gameObject.GetComponents<SharedProperty>();
				foreach (SharedProperty SP in SPs) {
					if (SP.Name == OriName) {
						return SP;
					}
				}
				Par = Par.transform.parent;
			}
		}
		return null;
	}

	public static void SetValue(string Name, string Value) {
		InteractionSystem I = DataCore.GetCore().GetComponent<InteractionSystem>();
		SharedProperty SP = I.GetProperty(Name);
		if (SP == null) {
			Debug.LogError("Accessing Invalid Property: " + Name);
			return;
		}
		SP.Set(Value);
	}

	/// <summary>
	/// Connect and Link differ only in the SharedProperty method they call; both log an error and
	/// return null for an unknown name.
	/// </summary>
	public static SharedProperty Connect(GameObject G, string Name) {
		InteractionSystem I = DataCore.GetCore().GetComponent<InteractionSystem>();
		SharedProperty SP = I.GetProperty(Name, G);
		if (SP == null) {
			Debug.LogError(G.name + " Is Accessing Invalid Property: " + Name);
			return null;
		}
		SP.Connect(G);
		return SP;
	}

	public static SharedProperty Link(GameObject G, string Name) {
		InteractionSystem I = DataCore.GetCore().GetComponent<InteractionSystem>();
		SharedProperty SP = I.GetProperty(Name, G);
		if (SP == null) {
			Debug.LogError(G.name + " Is Accessing Invalid Property: " + Name);
			return null;
		}
		SP.Link (G);
		return SP;
	}

	public static SharedProperty Depend(GameObject G, ISharedPropertyUser I, string Name) {
		InteractionSystem IS = DataCore.GetCore().GetComponent<InteractionSystem>();
		SharedProperty SP = IS.GetProperty(Name, G);
		// A bare name not found from G is retried with each ancestor as the base, so ancestors'
		// aliases and children are searched too; failure returns null without logging.
		if (SP == null && G.transform.parent != null) {
			if (Name.IndexOf('.') == -1) {
				Transform Curr = G.transform;
				while (SP == null && Curr.parent != null) {
					Curr = Curr.parent;
					SP = IS.GetProperty(Name, Curr.gameObject);
				}
			}
		}
		if (SP == null) {
			return null;
		}
		SP.Depend (G, I);
		return SP;
	}

	public static LatePropertyBinding DependLate(GameObject G, ISharedPropertyUser I, string Name) {
		InteractionSystem IS = DataCore.GetCore().GetComponent<InteractionSystem>();
		SharedProperty SP = IS.GetProperty(Name, G);
		if (SP == null && G.transform.parent != null) {
			if (Name.IndexOf ('.') == -1) {
				Transform Curr = G.transform;
				while (SP == null && Curr.parent != null) {
					Curr = Curr.parent;
					SP = IS.GetProperty (Name, Curr.gameObject);
				}
			}
		}
		// An unresolved name is queued for Update to retry, and the queued binding is returned, so
		// its Prop fills in once bound.
		if (SP == null) {
			LatePropertyBinding LPB = new LatePropertyBinding ();
			LPB.Obj = G;
			LPB.User = I;
			LPB.Path = Name;
			IS.LateBindings.Add (LPB);
			return LPB;
		}
		LatePropertyBinding LPB2 = new LatePropertyBinding ();
		LPB2.Obj = G;
		LPB2.User = I;
		LPB2.Path = Name;
		LPB2.Prop = SP;
		SP.Depend (G, I);
		return LPB2;
	}

	public static SharedProperty DependAlways(GameObject G, ISharedPropertyUser I, string Name) {
		InteractionSystem IS = DataCore.GetCore().GetComponent<InteractionSystem>();
		SharedProperty SP = IS.GetProperty(Name, G);
		if (SP == null) {
			Debug.LogError(G.name + " Is Accessing Invalid Property: " + Name);
			return null;
		}
		SP.DependAlways (G, I);
		return SP;
	}

	public void CacheSet(SharedProperty P, string Value, bool NewData = true) {
		Cache.Add(new CacheEntry(Time.time, P, Value));
	}

	public string CacheGet(SharedProperty P) {
		// Scans from the newest entry back, falling back to the live value when P has no entry.
		for (int t=Cache.Count-1; t>=0; t--) {
			if (Cache[t].Prop == P) {
				return Cache[t].Value;
			}
		}
		return P.Value;
	}

	/// <summary>
	/// Rebuilds the list from every GameObject that FindObjectsOfType returns, so components on
	/// inactive objects are left out.
	/// </summary>
	public void	UpdateList() {
		Properties.Clear();
		GameObject[] GOs = UnityEngine.Object.FindObjectsOfType(typeof(GameObject)) as GameObject[];
		foreach (GameObject G in GOs) {
			SharedProperty[] SPS = G.GetComponents<SharedProperty>();
			if (SPS != null) {
				foreach (SharedProperty SP in SPS) {
					if (SP != null) {
						Properties.Add(SP);
					}
				}
			}
		}
	}
	
	void Start() {
		ISys = this;
		UpdateList();
	}

	void Update() {
		if (Recording) {
			if (!WasRecording) {
				WasRecording = true;
				LastPlaybackIndex = 0;
			}
			// Entries up to PlaybackTime are applied once each, in list order. LastPlaybackIndex
			// keeps the place for the next frame, and SetFromCache is skipped when the value
			// already matches.
			PlaybackTime += Time.deltaTime * PlaySpeed;
			int t;
			for(t=LastPlaybackIndex;t<Cache.Count;t++) {
				if (Cache[t].Timestamp > PlaybackTime) {
					break;
				}
				if (Cache[t].Value != Cache[t].Prop.Value) {
					Cache[t].Prop.SetFromCache(Cache[t].Value);
				}
			}
			LastPlaybackIndex = t;
		} else if (WasRecording) {
			// When playback ends, every cached entry is applied oldest to newest, so each property
			// finishes on its last cached value.
			foreach (CacheEntry CE in Cache) {
				CE.Prop.SetFromCache(CE.Value);
			}
			WasRecording = false;
		}
		if (Preload > 0 && !Recording) {
			// First preloading frame: snapshot every property at PreloadInitTime as the baseline
			// block.
			if (!WasPreloading) {
				PreloadInitTime = Time.time;
				foreach (SharedProperty SP in Properties) {
					Cache.Add(new CacheEntry(PreloadInitTime, SP, SP.Value));
				}
				WasPreloading = true;
				PreloadCopyIndex = Cache.Count;
			}
			float T = Time.time - Preload;
			for (int t=PreloadCopyIndex; t<Cache.Count; t++) {
				// An entry older than Preload seconds is copied into its property's baseline slot
				// and removed, so with Preload 1 at time 10.0, an entry stamped 8.7 is folded in.
				// An entry whose property has no baseline slot is simply dropped.
				if (Cache[t].Timestamp < T && Cache[t].Timestamp != PreloadInitTime) {
					for (int t2 = 0; t2 < PreloadCopyIndex; t2++) {
						if (Cache[t].Prop == Cache[t2].Prop) {
							Cache[t2].Value = Cache[t].Value;
							break;
						}
					}
					Cache.RemoveAt(t);
					t--;
				}
			}
		} else if (Preload == 0 && WasPreloading) {
			Cache.Clear();
			Cache = new List<CacheEntry>();
			WasPreloading = false;
		}
		List<int> Range = new List<int>();
		int ct = -1;
		foreach (LatePropertyBinding LPB in LateBindings) {
			ct++;
			// Queued bindings are retried every frame. On success the user gets PropertyUpdated so
			// it sees the current value, and once OK has timed out the binding is reported and
			// dropped.
			LPB.Prop = Depend(LPB.Obj, LPB.User, LPB.Path);
			if (LPB.OK) {
				LPB.Prop.Depend (LPB.Obj, LPB.User);
				LPB.User.PropertyUpdated ();
				Range.Add(ct);
			} else if (LPB.Timing == -2) {
				Debug.LogWarning("Failed to bind property " + LPB.Path + " @ Object " + LPB.Obj.name);
				Range.Add(ct);
			}
		}
		// Indices are removed highest first so earlier removals do not shift later ones: Range [1,
		// 3] removes 3, then 1.
		ct = Range.Count-1;
		for (; ct >= 0; ct--) {
			LateBindings.RemoveAt (Range [ct]);
		}
	}


	public void UpdateListUnder(GameObject Par) {
		SharedProperty[] SPs = Par.GetComponents<SharedProperty>();
		if (SPs != null) {
			foreach (SharedProperty SP in SPs) {
				bool Alr = false;
				foreach (SharedProperty SP2 in Properties) {
					if (SP2 == SP) {
						Alr = true;
						break;
					}
				}
				if (!Alr && SP != null) {
					Properties.Add(SP);
				}
			}
		}
		for (int t=0; t<Par.transform.childCount; t++) {
			UpdateListUnder(Par.transform.GetChild(t).gameObject);
		}
	}

	public void StartPlayback() {
		// Rewinds playback to Preload seconds ago and restamps the baseline block to that moment,
		// so it replays first and the later entries follow in order.
		float Then = Time.time - Preload;
		Recording = true;
		PlaybackTime = Then;
		for (int t=0; t<PreloadCopyIndex; t++) {
			Cache[t].Timestamp = Then;
		}
		PreloadInitTime = Then;
		LastPlaybackIndex = 0;
		PlaySpeed = 1f;
	}

	public void StopPlayback() {
		List<SharedProperty> Stopped = new List<SharedProperty>();
		Recording = false;
		WasRecording = false;
		// Walks from the newest entry back and calls Set once per property with its current value.
		for (int t=Cache.Count-1; t>=0; t--) {
			if (!Stopped.Contains(Cache[t].Prop)) {
				Cache[t].Prop.Set(Cache[t].Prop.Value);
				Stopped.Add(Cache[t].Prop);
			}
		}
	}

	/// <summary>
	/// Restarts the scan at the first entry, so the next Update reapplies every entry up to
	/// TargetTime whose value differs.
	/// </summary>
	public void PlaybackReposition(float TargetTime) {
		LastPlaybackIndex = 0;
		PlaybackTime = TargetTime;
		PlaySpeed = 1f;
	}
}

public class LatePropertyBinding {
	public string Path;
	public SharedProperty Prop;
	public ISharedPropertyUser User;
	public GameObject Obj;
	public float Timing = -1f;
	/// <summary>
	/// Timing is -1 before the first failed check, then that check's time, then -2 once over 5
	/// seconds pass: first checked at 12.0 and still unbound at 17.1, it becomes -2 and stays
	/// false.
	/// </summary>
	public bool OK {
		get {
			if (Prop != null) {
				return true;
			} else {
				if (Timing == -2) {
					return false;
				}
				if (Timing == -1) {
					Timing = Time.time;
				}
				if (Time.time - Timing > 5) {
					Timing = -2;
				}
				return false;
			}
		}
	}
}
