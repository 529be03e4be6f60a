/*
 * Collects the interactions an object currently offers, by name, for a caller to choose from.
 * GetInteractions resets the lists and fills them through AddInteractions. CheckForChanges
 * rebuilds them whenever the number of running interactions changes, and Interact runs the one
 * chosen by name.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class Interactor {
	private Interaction[] I;
	private GameObject G;
	private Interaction Remaining = null;
	public List<string> Interactions = new List<string>();
	public List<Interaction> IList = new List<Interaction>();
	private int RunningCount = 0;
	public List<InteractionSubItem> Subs = new List<InteractionSubItem>();
	[HideInInspector]
	public int ActiveSubItem = -1;

	public Interactor() {

	}

	public Interactor(GameObject GO) {
		GetInteractions (GO);
	}

	/// <summary>
	/// GetInteractions must have run first, since this counts over the components it last fetched.
	/// </summary>
	public void CheckForChanges() {
		int RC = 0;
		foreach (Interaction In in I) {
			if (In.isRunning()) {
				RC++;
			}
		}
		if (RC != RunningCount) {
			GetInteractions (G);
			RunningCount = RC;
		}
	}

	public void AddInteractions(GameObject GO) {
		Identity Id = Identity.Get (GO);
		if (Id != null) {
			GO = Id.gameObject;
		}
		I = GO.GetComponents<Interaction> ();
		for (int t=0; t<I.Length; t++) {
			try {
				if (I [t].isReady ()) {
					// Only the first ready "remaining" interaction is held back as a fallback; a
					// later one is listed like the rest.
					if (I [t].Action == Interaction.ConditionType.remaining && Remaining == null) {
						Remaining = I [t];
						continue;
					}
					if (!I [t].isRunning ()) {
						IList.Add (I [t]);
						Interactions.Add (I [t].Name);
					} else {
						// A ready interaction that is already running empties both lists and ends
						// the scan, so nothing else is offered while it runs.
						IList.Clear ();
						Interactions.Clear ();
						Remaining = null;
						break;
					}
				}
			} catch (System.Exception ex) {
				Debug.LogWarning("Spotted Exception " + ex.Message + " on Interaction " + t);
			}
		}
	}

	public void GetInteractions(GameObject GO) {
		IList.Clear ();
		Interactions.Clear ();
		Remaining = null;
		G = GO;
		RunningCount = 0;
		AddInteractions (GO);
		if (IList.Count == 0 && Remaining != null) {
			Debug.Log ("Introducing 'Remaining' Interaction");
			IList.Add (Remaining);
			Interactions.Add (Remaining.Name);
		}
		// Only the names are sorted; IList keeps component order, so Interact matches by name, not
		// by index.
		Interactions.Sort ();
	}

	public void Interact(string Name) {
		Subs.Clear ();
		for (int t=0; t<IList.Count; t++) {
			if (IList[t].Name == Name) {
				IList [t].Interact (this);
				break;
			}
		}
		ActiveSubItem = -1;
	}
}

public class InteractionSubItem {
	public string Name;

	public InteractionSubItem(string N) {
		Name = N;
	}
}
