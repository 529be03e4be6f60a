/*
 * Chat log panel that turns incoming user, group and share messages, plus locally echoed lines,
 * into prefab entries stacked down a scroll view. Each entry is cloned from a template and
 * parented beside it. It is placed ypos units below the template's anchored position, and ypos
 * then grows by the entry's height plus 30. After every append, the scroll content grows to fit,
 * the view jumps to the bottom and the input placeholder is refreshed from the connection's
 * channel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public class TextChatSession : MonoBehaviour
{
	public CollabConnection Connection;

	public GameObject LogList;
	public GameObject IncomingPrefab;
	public GameObject IncomingSharePrefab;
	public GameObject OutgoingPrefab;
	public InputField Field;
	public AudioClip MessageNotification;
	public AudioClip MessageSent;
	public Text UsernameText, MessagePlaceholder;
	public int UserID = -1;
	public int GroupID = -1;
	private AudioSource Src;
	/// <summary>
	/// Running offset below the template for the next entry; UpdateChatObjects restarts it at 0.
	/// </summary>
	private float ypos = 5;
	private List<ChatObject> ChatObjects = new List<ChatObject>();

	private void OnEnable()
	{
		CollabConnection.Instance.UpdateUsername(CollabConnection.Instance.Username);
	}

	#region ChatStuff
	List<LoggedMessage> Messages = new List<LoggedMessage>();
	void Start ()
	{
		LoadBase();	
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	/// <summary>
	/// Finds the AudioSource on the main camera on first use, adding one if the camera has none,
	/// and caches it.
	/// </summary>
	AudioSource GetAudioSource()
	{
		if(Src == null)
		{
			Src = Camera.main.GetComponent<AudioSource>();
			if(Src == null)
			{
				Src = Camera.main.gameObject.AddComponent<AudioSource>();
			}
		}
		
		return Src;
	}
	
	public void NewMessageFromUser(string S, string Name, int ID, bool IsPrivate)
	{
		LoggedMessage LM = new LoggedMessage();
		LM.SourceID = ID;
		LM.SourceName = Name;
		LM.Content = S;
		LM.Stamp = System.DateTime.Now;
		LM.IsPrivate = IsPrivate;
		AddLine(LM, true);
		AudioSource Src = GetAudioSource();
		// The sound only starts when nothing is already playing, so a burst of messages does not
		// cut off the current sound.
		if(!Src.isPlaying)
		{
			Src.clip = MessageNotification;
			Src.loop = false;
			Src.Play();
		}	
	}
	
	public void NewMessageFromGroup(string S, string Name, int ID)
	{
		LoggedMessage LM = new LoggedMessage();
		LM.SourceID = ID;
		LM.SourceName = Name;
		LM.Content = S;
		LM.Stamp = System.DateTime.Now;
		AddLine(LM, true);
		AudioSource Src = GetAudioSource();
		if(!Src.isPlaying)
		{
			Src.clip = MessageNotification;
			Src.loop = false;
			Src.Play();
		}	
	}

	/// <summary>
	/// Share entries start at height 20 and add the preferred heights of the Action and Confirm
	/// texts. For example, Action 18 and Confirm 22 give 60, so the entry is 90 tall and ypos grows
	/// by 90.
	/// </summary>
	public void AddShareLine(CollabConnection.ShareQueueItem SQI, bool AutoSize = true)
	{
		ChatObject Chob = new ChatObject();
		
		GameObject GO = Instantiate(IncomingSharePrefab);
        GO.SetActive(true);
		Chob.Object = GO;
		GO.transform.SetParent(IncomingSharePrefab.transform.parent, false);
		RectTransform BaseRT = IncomingSharePrefab.GetComponent<RectTransform>();
		RectTransform EntryRT = GO.GetComponent<RectTransform>();
		EntryRT.anchoredPosition = new Vector2(BaseRT.anchoredPosition.x, BaseRT.anchoredPosition.y - ypos);
		Chob.RT = EntryRT;
		float Height = 20f;
		
		foreach(Text txt in GO.GetComponentsInChildren<Text>())
		{
			if(txt.gameObject.name == "Name")
			{
				string Name = SQI.Username;
				if(SQI.IsPrivate)
				{
					Name += "[Private]";
				}
				txt.text = Name;
			}
			else if(txt.gameObject.name == "Time")
			{
				txt.text = System.DateTime.Now.ToString();
			}
			else if(txt.gameObject.name == "Action")
			{
				string ShortPayload = SQI.Payload;
				if(SQI.Payload.Contains(","))
				{
					ShortPayload = SQI.Payload.Substring(0, SQI.Payload.IndexOf(','));
				}

				if(SQI.Payload.Contains(";"))
				{
					ShortPayload = string.Empty;
					string[] Items = SQI.Payload.Split(';');
					foreach(string Item in Items)
					{
						int Comma = Item.IndexOf(',');
						ShortPayload += Comma >= 0 ? Item.Substring(0, Comma) : Item;
						ShortPayload += "\n";
					}
				}
				txt.text = SQI.Action;
				// The Action text is sized to the running total, which includes the base 20 and
				// any height counted from children visited before it.
				Height += txt.preferredHeight;
				RectTransform Rt = txt.gameObject.GetComponent<RectTransform>();
				Rt.sizeDelta = new Vector2(Rt.sizeDelta.x, Height);	
			}
			else if(txt.gameObject.name == "Confirm")
			{
				Height += txt.preferredHeight;
			}
		}
		EntryRT.sizeDelta = new Vector2(EntryRT.sizeDelta.x, Height + 30f);
		// Here the stored height already includes the 30 padding, whereas AddLine stores the body
		// height alone; UpdateChatObjects adds 30 to whichever value it finds.
		Chob.height = Height + 30f;
		ypos += 30f + Height;
		
		// The share prefab must carry a MessageShareData component, which receives the queued item
		// and its close-on-accept flag.
		MessageShareData ShareData = GO.GetComponent<MessageShareData>();
		ShareData.ShareData = SQI;
		ShareData.CloseOnAccept = SQI.CloseOnAccept;
		
		ChatObjects.Add(Chob);
		if(AutoSize)
		{
			// The content is the log's first child; taking the max means it only grows, keeping 40
			// units of room past the last entry.
			RectTransform ContentRT = LogList.transform.GetChild(0).gameObject.GetComponent<RectTransform>();
			ContentRT.sizeDelta = new Vector2(ContentRT.sizeDelta.x, Mathf.Max(ContentRT.sizeDelta.y, ypos + 40f));
		}

		ScrollRect LogScroll = LogList.GetComponent<ScrollRect>();
		// In a ScrollRect a normalized y of 0 is the bottom, so this shows the newest entry.
		LogScroll.normalizedPosition = new Vector2(1, 0);
		
		UpdateChanges();
	}
	
	/// <summary>
	/// A negative SourceID marks a local line and picks the outgoing prefab, yet both branches
	/// parent and position against the incoming template.
	/// </summary>
	void AddLine(LoggedMessage LM, bool AutoSize = true)
	{
		ChatObject Chob = new ChatObject();
		
		if(LM.SourceID >= 0)
		{
			GameObject GO = Instantiate(IncomingPrefab);
			Chob.Object = GO;
			GO.SetActive(true);
			GO.transform.SetParent(IncomingPrefab.transform.parent, false);
			RectTransform BaseRT = IncomingPrefab.GetComponent<RectTransform>();
			RectTransform EntryRT = GO.GetComponent<RectTransform>();
			EntryRT.anchoredPosition = new Vector2(BaseRT.anchoredPosition.x, BaseRT.anchoredPosition.y - ypos);
			Chob.RT = EntryRT;
			
			// Any child Text not named Name or Time counts as the body, and its preferred height
			// replaces this 15. A body 42 high gives an entry 72 high and moves ypos by 72.
			float Height = 15f;
			
			foreach(Text txt in GO.GetComponentsInChildren<Text>())
			{
				if(txt.gameObject.name == "Name")
				{
					if(LM.IsPrivate)
					{
						txt.text = LM.SourceName + "[Private]";
					}
					else
					{
						txt.text = LM.SourceName;
					}
				}
				else if(txt.gameObject.name == "Time")
				{
					txt.text = LM.Stamp.ToString();
				}
				else
				{
					txt.text = LM.Content;
					Height = txt.preferredHeight;
					RectTransform Rt = txt.gameObject.GetComponent<RectTransform>();
					Rt.sizeDelta = new Vector2(Rt.sizeDelta.x, Height);
				}
			}
			EntryRT.sizeDelta = new Vector2(EntryRT.sizeDelta.x, Height + 30f);
			Chob.height = Height;
			ypos += 30f + Height;
		}
		else
		{
			GameObject GO = Instantiate(OutgoingPrefab);
			Chob.Object = GO;
			GO.SetActive(true);
			GO.transform.SetParent(IncomingPrefab.transform.parent, false);
			RectTransform BaseRT = IncomingPrefab.GetComponent<RectTransform>();
			RectTransform EntryRT = GO.GetComponent<RectTransform>();
			EntryRT.anchoredPosition = new Vector2(BaseRT.anchoredPosition.x, BaseRT.anchoredPosition.y - ypos);
			Chob.RT = EntryRT;
			float Height = 15f;
			
			foreach(Text txt in GO.GetComponentsInChildren<Text>())
			{
				if(txt.gameObject.name == "Name")
				{
					txt.text = LM.SourceName;
				}
				else if(txt.gameObject.name == "Time")
				{
					txt.text = LM.Stamp.ToString();
				}
				else
				{
					txt.text = LM.Content;
					Height = txt.preferredHeight;
					RectTransform Rt = txt.gameObject.GetComponent<RectTransform>();
					Rt.sizeDelta = new Vector2(Rt.sizeDelta.x, Height);	
				}
			}
			
			EntryRT.sizeDelta = new Vector2(EntryRT.sizeDelta.x, Height + 30f);
			Chob.height = Height;
			ypos += 30f + Height;
		}
		
		ChatObjects.Add(Chob);
		if(AutoSize)
		{		
			RectTransform ContentRT = LogList.transform.GetChild(0).gameObject.GetComponent<RectTransform>();
			ContentRT.sizeDelta = new Vector2(ContentRT.sizeDelta.x, Mathf.Max(ContentRT.sizeDelta.y, ypos + 40f));
		}
		ScrollRect LogScroll = LogList.GetComponent<ScrollRect>();
		LogScroll.normalizedPosition = new Vector2(1, 0);
		
		UpdateChanges();
	}

	/// <summary>
	/// Only drops the entry from the layout list; the GameObject is not destroyed and the others
	/// stay put until UpdateChatObjects runs. An unknown object makes Find return null, and nothing
	/// is removed.
	/// </summary>
	public void RemoveChatObject(GameObject ChatOb)
	{
		ChatObject Chob = ChatObjects.Find(new System.Predicate<ChatObject>(delegate(ChatObject x)
		{
			return x.Object == ChatOb;
		}));
		ChatObjects.Remove(Chob);
	}

	/// <summary>
	/// Restacks the entries from offset 0, each placed its height plus 30 below the previous one;
	/// the content size is left unchanged.
	/// </summary>
	public void UpdateChatObjects()
	{
		ypos = 0;
		RectTransform BaseRT = IncomingPrefab.GetComponent<RectTransform>();
		foreach (ChatObject Chob in ChatObjects)
		{
			Chob.RT.anchoredPosition = new Vector2(BaseRT.anchoredPosition.x, BaseRT.anchoredPosition.y - ypos);
			ypos += Chob.height + 30f;
		}
	}
	
	public void UpdateChanges()
	{
		string ConvoID = Connection.ChannelName(); 
		if (Connection.ChannelID == 2)
			ConvoID = "Everyone";

		MessagePlaceholder.text = "Message To " + ConvoID + "...";
	}	
	
	/// <summary>
	/// Replays logged messages without per-line resizing, then sizes the content and scrolls just
	/// once.
	/// </summary>
	void LoadBase()
	{
		foreach(LoggedMessage LM in Messages)
		{
		AddLine(LM, false);	
		}			
		
		RectTransform ContentRT = LogList.transform.GetChild(0).gameObject.GetComponent<RectTransform>();
		ContentRT.sizeDelta = new Vector2(ContentRT.sizeDelta.x, Mathf.Max(ContentRT.sizeDelta.y, ypos + 40f));
		ScrollRect LogScroll = LogList.GetComponent<ScrollRect>();
		LogScroll.normalizedPosition = new Vector2(1, 0);
	}
	
	public void ProcessButton()
	{
		
	}
	
	/// <summary>
	/// Puts the text in the input field and echoes it locally without sending it anywhere.
	/// </summary>
	public void SendDummyMessage(string Message)
	{
		Field.text = Message;
		SendTextMessage(true);
	}
	
	public void SendTextMessage(bool DummyMessage = false)
	{
		string Message = Field.text;
		// Blank or whitespace-only text is ignored and the field is left as it is.
		if(Message.Trim() == string.Empty) return;
		if(!DummyMessage)
		{
			if(UserID >= 0)
			{
				Connection.SendTextMessageToUser(Message, UserID);
			}
			if(GroupID >= 0)
			{
				// This send goes to the connection's current ChannelID; GroupID only decides
				// whether a group send happens.
				Connection.SendTextMessageToGroup(Message, Connection.ChannelID);
			}
		}
		else 
		{
			// Only the echo path clears the field. It logs the line as You with SourceID -1, so
			// AddLine picks the outgoing prefab.
			Field.text = "";
			LoggedMessage LM = new LoggedMessage();
			LM.SourceID = -1;
			LM.SourceName = "You";
			LM.Content = Message;
			LM.Stamp = System.DateTime.Now;
			AddLine(LM, true);
			AudioSource Src = GetAudioSource();
			if(!Src.isPlaying)
			{
				Src.clip = MessageSent;
				Src.loop = false;
				Src.Play();
			}	
		}
	}
	
#endregion	
	
	private class ChatObject
	{
		public GameObject Object;
		public float height;
		public RectTransform RT;
	}
	
	private class LoggedMessage
	{
		public string SourceName;
		public int SourceID;
		public System.DateTime Stamp;
		public string Content;
		public bool IsPrivate;
	}
}
