/*
 * Builds a spoken description of a game object as a list of audio clips loaded from Resources
 * under AudioPath. The first clip is named after the object's Identity name; failing that, after
 * the object itself; failing that, it is "This Item". For each of the object's tags that a
 * TagDescription refers to and that has a clip, the list gets the leading clip, the tag clip and
 * the trailing clip. Pressing U describes ObjectToDescribe.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class RelationshipInfo : MonoBehaviour
{
	public RelDetail[] Details;
	public TagDescription[] TagDescriptions;
	public GameObject ObjectToDescribe;
	public string AudioPath;
	void Start()
	{
	}
	
	void Update()
	{
		if(Input.GetKeyDown(KeyCode.U))
		{
			Describe(ObjectToDescribe);
		}
		if(Input.GetKeyDown(KeyCode.I))
		{
		}
	}
	
	public void Describe(GameObject G)
	{
		List<AudioClip> AudioTrack = new List<AudioClip>();
		AudioClip SingleClip=null;
		// G is expected to carry an Identity component, whose Name is read directly.
		Identity MyIdentity = G.GetComponent<Identity>();
		
		SingleClip = GetAudioClip(MyIdentity.Name);
		if(SingleClip == null)
		{
			SingleClip = GetAudioClip(G.name,"This Item");
		}
		if(SingleClip != null)
		{ AudioTrack.Add(SingleClip); }
		
		Tagged MyTags = G.GetComponent<Tagged>();
		if(MyTags != null)
		{
			// Clips follow TagDescriptions order, then each description's Tags order, so a tag
			// listed in two descriptions is added once for each.
			foreach(TagDescription TD in TagDescriptions)
			{
				foreach(String Referring in TD.Tags)
				{
					foreach(String HasTag in MyTags.Tags)
					{
						if(Referring == HasTag)
						{
							AudioClip Descriptive = GetAudioClip(Referring);
							if(Descriptive!=null)
							{
								if(TD.Leading!=null)
								{
									AudioTrack.Add(TD.Leading);
								}
								AudioTrack.Add(Descriptive);
								if(TD.Trailing!=null)
								{
									AudioTrack.Add(TD.Trailing);
								}
							}
						}
					}
				}
			}
		}
	}
	/// <summary>
	/// Returns the Preferred clip if one loads; otherwise it tries Fallback unless that is null.
	/// Load exceptions are swallowed and give null.
	/// </summary>
	private AudioClip GetAudioClip(string Preferred, string Fallback="")
	{
		AudioClip Result = null;
		try
		{
			Result = (AudioClip)Resources.Load(AudioPath + "/" + Preferred,typeof(AudioClip));
		}
		catch{}
		if(Fallback == null || Result!=null)
		{
			return Result;
		}
		try
		{
			Result = (AudioClip)Resources.Load(AudioPath + "/" + Fallback,typeof(AudioClip));
		}
		catch
		{
			return null;
		}
		return Result;
	}
}
