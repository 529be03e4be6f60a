/*
 * Base for actions an Interactor can run on an object, gated by conditions on shared properties.
 * Start resolves each condition's property once through InteractionSystem.Link. isReady re-links
 * any property still missing and combines the results according to Action, and subclasses supply
 * Interact.
 */
using UnityEngine;

[System.Serializable]
public class InteractionLink {
	public enum ComparisonType {
		equal,
		notequal,
		greater,
		greaterequal,
		less,
		lessequal,
	}
	public string Variable;
	public string Value;
	public ComparisonType Comparison = ComparisonType.equal;
	public SharedProperty Prop = null;
}

public abstract class Interaction : MonoBehaviour {
	public string Name = string.Empty;
	public enum ConditionType {
		all,
		any,
		none,
		remaining,
	}
	public InteractionLink[] Conditions;
	public ConditionType Action = ConditionType.all;
	public bool OnSelect = false;

	protected bool Running = false;

	public bool isRunning() {
		return Running;
	}

	public void Start() {
		if (Conditions != null) {
			for (int t=0; t<Conditions.Length; t++) {
				Conditions[t].Prop = InteractionSystem.Link(gameObject, Conditions[t].Variable);
			}
		}
	}

	public virtual bool isReady() {
		if (!this.enabled) {
			return false;
		}
		if (Conditions == null) {
			return true;
		}
		if (Conditions.Length == 0) {
			return true;
		}
		bool OK = true;
		int FalseCount = 0;
		// With all, OK only ever goes from true to false, so one failed condition fails the set;
		// with the other actions, OK is reset to true for each condition.
		foreach (InteractionLink IL in Conditions) {
			if (Action != ConditionType.all) {
				OK = true;
			}
			if (IL.Prop == null) {
				IL.Prop = InteractionSystem.Link(gameObject, IL.Variable);
				if (IL.Prop == null) {
					Debug.Log("Unable To Find Property " + IL.Variable);
				}
			}
			// Only equal is evaluated; the other comparison types leave OK unchanged.
			switch (IL.Comparison) {
			case InteractionLink.ComparisonType.equal:
				if (IL.Prop == null || IL.Value != IL.Prop.Value) {
					OK = false;
				}
				break;
			}
			if (Action == ConditionType.any && OK) {
				return true;
			}
			// FalseCount rises when a condition passes, so none returns true only when no
			// condition passed.
			if (OK) {
				FalseCount++;
			}
		}
		if (Action == ConditionType.all && OK) {
			return true;
		}
		if (Action == ConditionType.none && FalseCount == 0) {
			return true;
		}
		return false;
	}

	public abstract void Interact(Interactor I);
}
