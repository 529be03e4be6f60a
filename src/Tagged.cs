/*
 * Holds an object's tag strings and compares them with another Tagged by single-tag lookup, count
 * of shared tags, or exact match by count.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;
using UnityEngine.Rendering;

public class Tagged : MonoBehaviour {

	public string[] Tags;

	public bool Immune;

	//currently semi outdated...
	public bool IsTagged (string S) {
		if(Tags != null) {
			foreach(string T in Tags) {
				if(S == T) {
					return true;
				}
			}
		}
		return false;
	}

	public int GetComparedStrength (Tagged T) {
		int Strength = 0;
		// Counts each of T's tags found in Tags, and the break stops one tag counting twice, so T
		// {a,b} against {b,c} gives 1.
		foreach(string B in T.Tags) {
			foreach(string G in Tags) {
				if(B == G) {
					Strength++;
					break;
				}
			}
		}
		return Strength;
	}

	public bool IsIdentical (Tagged T) {
		int Strength = GetComparedStrength(T);
		if(Strength == T.Tags.Length && Strength == Tags.Length) {
			return true;
		}
		return false;
		
	}

}
