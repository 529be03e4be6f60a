/*
 * Serializable data pairing a list of tags with a leading and a trailing audio clip.
 */
using UnityEngine;

[System.Serializable]
public class TagDescription
{
	public string[] Tags;
	public AudioClip Leading;
	public AudioClip Trailing;
}
