/*
 * Finds a collaboration server, keeps a UnityCollabClient connected on a background thread, and
 * drives the chat, voice, group and share UI from Unity's main thread. FindCollaborationDetails
 * reads the web server's /api/connect XML to get the host and port, then starts a thread running
 * KeepConnected. Update watches the flags that thread writes (Running, Connected, ThreadAlive) to
 * detect a lost link and reconnect. Voice chunks from other threads are queued under a lock and
 * played per speaker in FixedUpdate. Caret-separated text commands are routed to IShareHandler
 * components on this GameObject. The static accessors all go through Instance, so Start must have
 * run first.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using NSpeex;
using Chatterbox;
using ColabClient;
using UnityEngine.Events;
using System.Collections;
using System.Xml;

public class CollabConnection : MonoBehaviour {

	private string m_ARDIServer = string.Empty;
	public string ARDIServer {
		get {
			return m_ARDIServer;
		}
		set {
			if (m_ARDIServer != value) {
				m_ARDIServer = value;
				ServerChanged = true;
				Debug.Log ("Setting Server To: " + value);
			}
		}
	}

	/// <summary>
	/// Static shortcut to the singleton's IsBroadcasting flag; it throws if no instance has started
	/// yet.
	/// </summary>
	public static bool Broadcasting {
		get {
			return Instance.IsBroadcasting;
		}
		set {
			Instance.IsBroadcasting = value;
		}
	}

	/// <summary>
	/// Server and Port are overwritten from the discovery reply in FindCollaborationDetails, so
	/// these values only hold until discovery succeeds.
	/// </summary>
	public string Server = "10.10.2.3";
	public int Port = 64738;
	public string Username = "Testing";
	public string Password = "<password>";
	public string DefaultGroup = string.Empty;
	/// <summary>
	/// -1 means text goes to the current channel; any other value is a server user ID, and
	/// SendTextMessageToGroup then sends privately to that user. PreviousConnectedTo holds the
	/// target that SendShare restores after a share.
	/// </summary>
	public int ConnectedTo = -1;
	public int PreviousConnectedTo = -1;
	/// <summary>
	/// Broadcasts are applied only when they come from this sender. It is set when a
	/// CONFIRM^BROADCAST reply arrives while "BROADCAST" is listed in ConfirmWaiting.
	/// </summary>
	public int BroadcasterID = -1;
	public List<string> ConfirmWaiting = new List<string>();
	private bool ServerChanged = false;
	/// <summary>
	/// Seconds that Update counts down before it reruns discovery after a requested reconnect; it
	/// is reset to MaxReconnectDelay afterwards.
	/// </summary>
	private float ReconnectDelay = 5;
	private float MaxReconnectDelay = 5;
	private bool WasConnected = false;
	/// <summary>
	/// KeepConnected copies this into a local counter and stops once the counter drops below zero,
	/// so 10 allows 11 failed attempts. The counter is not reset after a successful connection.
	/// </summary>
	public int Retries = 10;
	private Dictionary<string,string> UserConfig = new Dictionary<string, string>();
	public float FlashRate = 2f;
	private bool FlashUp = true;
	public Color IdleColor = Color.white;
	public UnityEvent OnUserConfigLoaded = new UnityEvent();
	public UnityEvent OnConnected = new UnityEvent();
	public CollabContactUI ContactUI;

	/// <summary>
	/// One chunk of received samples for a speaker. A Position of -1 (queued by StopSpeaking) marks
	/// the end of speech, and FixedUpdate then tears down that speaker's source. For any other
	/// value only the sign is read.
	/// </summary>
	class InBuffer {
		public float[] Buf;
		public int Speaker;
		public int Position;

		public InBuffer(float[] F, int S, int P) {
			Buf = F;
			Speaker = S;
			Position = P;
		}
	}

	private Thread ConnectionThread;

	public static CollabConnection Instance;
	private VoiceChatClient VCC;
	public GameObject ChannelList;
	public GameObject GroupPrefab;
	public GameObject ContactPrefab;
	public GameObject RoomControls;
	public InputField RoomNameField;
	public List<Text> UsernameIndicators = new List<Text>();
	public Animator IconSet;
	public TextChatSession ChatSession;

	/// <summary>
	/// Loop condition of the connection thread. Clearing it from the main thread makes the thread
	/// disconnect and exit.
	/// </summary>
	private bool Running = true;
	public bool IsBroadcasting = false;
	public GameObject[] BroadcastButtons = new GameObject[0];
	public GameObject[] ReceiveButtons = new GameObject[0];

	private Thread IncomingThread;

	public KeyCode PushToTalkKey = KeyCode.Space;

	private int AudioRate = 44100;
	private string AudioDevice = string.Empty;

	private SpeexEncoder Encoder;
	private SpeexDecoder Decoder;
	private SpeexJitterBuffer JitterBuffer;

	private List<float[]> QueuedBuffers = new List<float[]>();
	private int ExcessBytes;
	private byte[] Excess;

	private float AwaitingConnection = -1f;

	public GameObject GroupTab;
	public GameObject MessageTab;
	public GameObject VoiceTab;
	public GameObject ShareTab;
	public GameObject ShareNoticeTab;
	public Animator ConnectAnim;

	[HideInInspector]
	public int ChannelID {
		get {
			if (Collaber == null) {
				return -1;
			}
			return Collaber.ChannelID;
		}
	}

	public Button CollabButton;
	private Color BaseColor;

	public Image CollabButtonImage;
	public Image ScreenShotImage;
	public Button ScreenShotButton;

	public Button MessageButton;
	private Color BaseMessageColor;
	public GameObject ButtonIcons;
	private bool Disconnecting = false;
	private bool Reconnecting = false;

	private UnityCollabClient Collaber;
	private bool Connected = false;

	public bool MessageReady;
	public List<GameObject> DisableObjects;
	private bool ReconnectAfterDisconnect = false;
	private bool Connecting = false;
	public bool ThreadAlive = false;

	private AudioSource CircularSource;
	public Text VoiceChatSpecial;
	public GameObject VoiceChatPerson;
	public GameObject VoiceChatScroller;
	private AudioClip AudioBuffer;
	private bool Buffering;
	private int LastSamples;
	private int SampMax;
	private int SampleThreshold;
	public Text ShareNoticeText;
	private AudioSource ShareASource;
	public AudioClip ShareSound;
	private SpeexJitterBuffer JBuf;
	private uint seq;
	private AudioClip CircularBuffer;

	public GameObject ShareList;
	public GameObject SharePrefab;

	/// <summary>
	/// When the singleton already exists, re-enabling the component rereads the web URL from the
	/// ARDIServer component on the DataCore object and starts discovery again.
	/// </summary>
	void OnEnable ()
    {
		if (Instance == null) {
			Start ();
		} else {
			Disconnecting = false;
			m_ARDIServer = DataCore.GetCore().GetComponent<ARDIServer> ().WebURL;
			DiscoverServer ();
		}
	}

	bool ConfigLoaded = false;

	/// <summary>
	/// Called from FixedUpdate once per connection, guarded by ConfigLoaded. It fires OnConnected
	/// and shows the buttons even if the client has already dropped, but only fetches settings
	/// while still connected.
	/// </summary>
	void LoadConfiguration() {
		ConfigLoaded = true;
		OnConnected.Invoke ();
		CollabButton.gameObject.SetActive (true);
		ScreenShotButton.gameObject.SetActive (true);
		if (!Collaber.IsConnected) {
			return;
		}
		StartCoroutine (LoadConfigDetails ());

	}

	IEnumerator LoadConfigDetails()
    {
		UserConfig.Clear();

		string URL = m_ARDIServer;
		URL += "/share/getusersettings" + "?user=" + Username;

		URL = "http://" + URL;
		WWW Fetcher = new WWW (URL);
		yield return Fetcher;

		if(string.IsNullOrEmpty(Fetcher.error))
        {
			XmlDocument Doc = new XmlDocument ();
			// With no resolver, external DTDs and entities in the reply are not fetched.
			Doc.XmlResolver = null;
			try {
				Doc.LoadXml (Fetcher.text);

				foreach(XmlNode N in Doc.ChildNodes [0].ChildNodes)
                {
					UserConfig.Add (N.Name, N.InnerText);
				}

				Debug.Log ("Invoking Load Config - " + Fetcher.text);

				OnUserConfigLoaded.Invoke();
			} catch {
			}
		}
	}

	bool GroupLoaded = false;
	public bool JoinDefaultGroup = false;
	/// <summary>
	/// Returns Default until the settings have loaded, and for any key the server did not send.
	/// </summary>
	public static string GetConfigurationItem(string Value, string Default = "")
    {
		if (Instance.UserConfig.ContainsKey (Value)) {
			return Instance.UserConfig [Value];
		}
		return Default;
	}

	public PopupTextEntry PopupText;

    #region Configuration

    /// <summary>
    /// Dropped silently when the client is not connected; otherwise posts just this one pair.
    /// </summary>
    public static void SetConfigurationItem(string Name, string Value)
    {
		if (!Instance.Collaber.IsConnected) {
			return;
		}
		Dictionary<string,string> NewDict = new Dictionary<string, string> ();
		NewDict.Add (Name, Value);
		Instance.StartCoroutine (Instance.InternalSetConfiguration (NewDict));
	}

	public static void SetConfigurationItems(Dictionary<string,string> Dict) {
		if (!Instance.Collaber.IsConnected) {
			return;
		}
		Instance.StartCoroutine (Instance.InternalSetConfiguration (Dict));
	}

	/// <summary>
	/// Posts a form with "user" and one "set_&lt;key&gt;" field per pair. For example,
	/// {"theme":"dark"} posts user=&lt;Username&gt; and set_theme=dark. The outcome is only logged.
	/// </summary>
	IEnumerator InternalSetConfiguration(Dictionary<string,string> Values) {
		string URL = m_ARDIServer;
		URL += "/share/setusersettings";
		URL = "http://" + URL;

		WWWForm Frm = new WWWForm ();
		Frm.AddField ("user", Username);

		foreach (KeyValuePair<string,string> Kv in Values) {
			Frm.AddField ("set_" + Kv.Key, Kv.Value);
		}

		WWW Fetcher = new WWW (URL, Frm);
		yield return Fetcher;

		if(string.IsNullOrEmpty(Fetcher.error))
        {
			Debug.Log ("Successfully saved user configuration setting.");
		} else {
			Debug.LogWarning ("Unable to save user configuration setting.");
		}
	}

	#endregion

	/// <summary>
	/// Indicators show the name, plus the current private target when one is set. ConnectedTo is a
	/// server user ID, so it is resolved with GetServerUserNameFromID; an ID not in the user list
	/// shows an empty name inside the brackets.
	/// </summary>
	public void UpdateUsername(string NewUserName) {
		Username = NewUserName;
		string Addr = string.Empty;
		if (ConnectedTo != -1) {
			Addr = " [Connected to " + GetServerUserNameFromID (ConnectedTo) + "]";
		}
		foreach (Text T in UsernameIndicators) {
			T.text = NewUserName + Addr;
		}
	}

	/// <summary>
	/// Callback from the popup. It saves the name in PlayerPrefs, where FindCollaborationDetails
	/// reads it next time, then reconnects so the server sees the new name.
	/// </summary>
	public void HandleUserName(string newUserName)
    {
		UpdateUsername (newUserName);
		PlayerPrefs.SetString ("ARDICollabUser", newUserName);
		Reconnect ();
	}

	/// <summary>
	/// Turning the popup off and on again restarts it before it is placed beside the child named
	/// "Icons". Username takes the default at once, so the connection goes ahead with it until the
	/// user picks another name.
	/// </summary>
	public void PromptForUsername(string Default) {
		PopupText.gameObject.SetActive (false);
		PopupText.gameObject.SetActive (true);
		PopupText.TextHandler = HandleUserName;
		foreach (Transform t in transform.gameObject.transform) {
			if (t.name == "Icons") {
				PopupText.PopupAt(-20, -300, PopupTextEntry.AppearOnSide.right, t.gameObject, "Choose a Chat Username", Default);
			}
		}
		Username = Default;
	}

	/// <summary>
	/// Only runs discovery here when no address was set before Start. Instance is assigned here,
	/// and every static member depends on it.
	/// </summary>
	void Start() {
		if (m_ARDIServer == string.Empty) {
			Disconnecting = false;
			m_ARDIServer = DataCore.GetCore().GetComponent<ARDIServer> ().WebURL;
			DiscoverServer ();
		}
		BaseColor = CollabButton.colors.normalColor;
		BaseMessageColor = MessageButton.colors.normalColor;
		Instance = this;
		RefreshShareList ();
		Retries = 10;
		DiscoverServer ();
		// DiscoverServer has just run with the current address, so any pending change flag is
		// dropped to avoid a second rediscovery in Update.
		ServerChanged = false;
		Application.runInBackground = true;
	}

	public static int GetSessionID()
    {
		return Instance.Collaber.SessionID;
	}

	/// <summary>
	/// A speaker's looping clip and its AudioSource. LastWritePos is where the most recent chunk
	/// ends in the clip.
	/// </summary>
	class PlayBuffer {
		public AudioClip Buffer;
		public AudioSource Source;
		public int LastWritePos;
		public int EndWritePos;
	}

	List<InBuffer> IncomingBuffers = new List<InBuffer>();
	Dictionary<int,PlayBuffer> AudioBuffers = new Dictionary<int, PlayBuffer>();

	/// <summary>
	/// May be called off the main thread, so it only enqueues under the lock; FixedUpdate drains
	/// the queue.
	/// </summary>
	public void BufferAudioData(float[] Samples, int LastWrite, int SpeakerID) {
		lock (IncomingBuffers)
			IncomingBuffers.Add(new InBuffer(Samples, SpeakerID, LastWrite));
	}

	#region Get Details

	/// <summary>
	/// Returns the session ID (User.ID), the ID compared with SessionID. GetServerUserIDFromName
	/// below returns the server account ID (User.UserID) that messages use. Both return -1 when no
	/// name matches and the first match when a name repeats.
	/// </summary>
	public static int GetUserIDFromName(string UName) {
		int res = -1;

		CollabClient.User U = Instance.Collaber.Users.Find (x => x.Name == UName);
		if (U != null) {
			res = U.ID;
		}

		return res;
	}

	public static int GetServerUserIDFromName(string UName) {
		int res = -1;

		CollabClient.User U = Instance.Collaber.Users.Find (x => x.Name == UName);
		if (U != null) {
			res = U.UserID;
		}

		return res;
	}

	public static string GetUserNameFromID(int UID) {
		string res = string.Empty;

		// ID 0 is always reported as "Web User" without a lookup.
		if (UID == 0) {
			return "Web User";
		}

		CollabClient.User U = Instance.Collaber.Users.Find (x => x.ID == UID);
		if (U != null) {
			res = U.Name;
		}
		return res;
	}

	public static string GetServerUserNameFromID(int UID) {
		string res = string.Empty;

		if (UID == 0) {
			return "Web User";
		}

		CollabClient.User U = Instance.Collaber.Users.Find (x => x.UserID == UID);
		if (U != null) {
			res = U.Name;
		}
		return res;
	}

	#endregion

	public void StopSpeaking(int SpeakerID)
    {
		lock (IncomingBuffers)
			IncomingBuffers.Add (new InBuffer (new float[0], SpeakerID, -1));
	}

	#region Connection

	/// <summary>
	/// Resets the connection flags and stops any running thread. An existing client is disconnected
	/// and replaced by a fresh one that points back here. The discovery coroutine then starts
	/// whether or not a previous one is still running.
	/// </summary>
	void DiscoverServer() {
		Debug.Log ("Attempting Connection to " + m_ARDIServer);

		ConfigLoaded = false;
		Connected = false;
		Disconnecting = false;

		if (ConnectionThread != null) {
			StopConnectionThread ();
			ConnectionThread = null;
		}

		if (Collaber != null) {
			if (Collaber.IsConnected) {
				Collaber.Disconnect ();
			}
			Collaber = new UnityCollabClient ();
			Collaber.Con = this;
		}

		if (!Connecting) {
			Application.runInBackground = true;
			StartCoroutine (FindCollaborationDetails (m_ARDIServer));
			Connecting = true;
		} else {
			Debug.Log ("Interrupting Existing Connection!");
			Application.runInBackground = true;
			StartCoroutine (FindCollaborationDetails (m_ARDIServer));
			Connecting = true;
		}
	}

	/// <summary>
	/// Reads &lt;service&gt; elements from the reply; only the one named "collab" is used, and if
	/// several appear the last one wins. A reply that is not XML throws from LoadXml and ends the
	/// coroutine before Server is touched.
	/// </summary>
	IEnumerator FindCollaborationDetails(string S) {
		Debug.Log ("Checking for Collab Server @ http://" + S + "/api/connect");
		WWW Fetcher = new WWW ("http://" + S + "/api/connect");
		yield return Fetcher;
		string XmlRes = Fetcher.text;

		XmlDocument Doc = new XmlDocument ();
		Doc.XmlResolver = null;
		Doc.LoadXml (XmlRes);
		Server = string.Empty;

		XmlNodeList Lst = Doc.GetElementsByTagName ("service");
		foreach (XmlNode n in Lst) {
			if (n.Attributes ["name"].Value == "collab") {
				XmlNode host = n.Attributes.GetNamedItem ("host");
				string HostAddr = null;
				if (host != null) {
					HostAddr = n.Attributes ["host"].Value;
				}
				Debug.Log ("Checking Server addrss: " + S);
				if (HostAddr != null && (HostAddr.Contains ("127.0.0.1") || HostAddr.Contains ("localhost"))) {
					string [] MyAddr = S.Split (':');
					Server = MyAddr [0];
					if (Server == "localhost") {
						Server = "127.0.0.1";
					}
				} else if (HostAddr != null) {
					Server = HostAddr;
				} else {
					Server = S;
					int NoService = 0;
					if (Server.ToLower ().Substring (0, 4) == "http") {
						NoService = Server.IndexOf ("//");
						if (NoService != -1) {
							Server = Server.Substring (NoService + 2);
						}
					}
					NoService = Server.IndexOf ('/');
					if (NoService != -1) {
						Server = Server.Substring (0, NoService);
					}
					Server = Server.Split (':') [0];
				}
				// A missing or non-numeric port leaves the previous Port in place.
				try {
					Port = int.Parse (n.Attributes ["port"].Value);
				} catch {
				}
			}
		}

		if (Server != string.Empty) {
			Debug.Log ("Found collaboration server @ " + Server + ":" + Port + " - Connecting...");
			if (Collaber != null) {
				Collaber.Disconnect ();
				Collaber = null;
			}
			// The name comes from the field first, then the saved PlayerPrefs value, then the
			// machine name, then the device name. The popup opens only when no name was saved.
			string User = Username;
			if (User == string.Empty) {
				User = PlayerPrefs.GetString ("ARDICollabUser", string.Empty);
				if (User == string.Empty) {
					User = System.Environment.MachineName;
					if (User == string.Empty) {
						User = SystemInfo.deviceName;
					}
					PromptForUsername (User);
				}
			}
			Collaber = new UnityCollabClient ();
			Collaber.Con = this;
			UpdateUsername (User);
			if (ConnectionThread != null) {
				StopConnectionThread ();
				ConnectionThread = null;
			}
			ConnectionThread = new Thread (ConnectToServer);
			ConnectionThread.Start ();
		} else {
			Debug.Log ("No collaboration service located on this server.");

			CollabButton.gameObject.SetActive (false);
			ScreenShotButton.gameObject.SetActive (false);
			enabled = false;
		}
	}

	/// <summary>
	/// Searches only direct children and returns the first match, or null.
	/// </summary>
	Transform GetChildNamed(Transform P, string S) {
		foreach (Transform t in P) {
			if (t.name == S) {
				return t;
			}
		}
		return null;
	}


	/// <summary>
	/// While the client is connected, this only clears Running and sets ReconnectAfterDisconnect.
	/// The thread then disconnects and exits, and Update reruns discovery once ThreadAlive is false
	/// and ReconnectDelay has run out. Otherwise a new client and thread start at once. A call made
	/// while a delayed reconnect is pending does nothing.
	/// </summary>
	public void Reconnect() {
		ConfigLoaded = false;
		if (!ReconnectAfterDisconnect) {
			if (Collaber != null) {
				if (Collaber.IsConnected) {
					Connecting = false;
					ReconnectAfterDisconnect = true;
					Running = false;
				} else {
					Running = true;
					Debug.Log ("Reconnecting to collaboration server @ " + Server + ":" + Port + " - Connecting...");
					Collaber = new UnityCollabClient ();
					Collaber.Con = this;
					if (ConnectionThread != null) {
						StopConnectionThread ();
					}
					ConnectionThread = new Thread (ConnectToServer);
					ConnectionThread.Start ();
				}
			} else {
				Running = true;
				Debug.Log ("Reconnecting to collaboration server @ " + Server + ":" + Port + " - Connecting...");
				Collaber = new UnityCollabClient ();
				Collaber.Con = this;
				if (ConnectionThread != null) {
					StopConnectionThread ();
				}
				ConnectionThread = new Thread (ConnectToServer);
				ConnectionThread.Start ();
			}
		}
	}

	/// <summary>
	/// Leaves out every user whose name equals this client's name, so anyone sharing that name is
	/// omitted too.
	/// </summary>
	public static List<string> GetUserNameList()
    {
		List<string> Res = new List<string>();
		foreach (CollabClient.User U in Instance.Collaber.Users) {
			if (U.Name != Instance.Username) {
				Res.Add (U.Name);
			}
		}

		return Res;
	}

	public static string GetCurrentUsername() {
		return Instance.Username;
	}

	// Ends the connection thread where it waits, leaving the connection's state as it stands;
	// the thread's own errors are logged, as the engine logs them, and end it.
	void StopConnectionThread() {
		ConnectionThread.Interrupt ();
		ConnectionThread.Join ();
	}

	/// <summary>
	/// Thread entry point. An interrupt from StopConnectionThread ends the thread quietly.
	/// </summary>
	void ConnectToServer() {
		try {
			KeepConnected ();
		} catch (ThreadInterruptedException) {
		} catch (Exception e) {
			Debug.LogWarning ("Connection thread ended: " + e.Message);
		}
	}

	/// <summary>
	/// Each attempt calls Connect, then polls IsConnected up to 100 times at 50 ms, about 5 s. The
	/// first success sets Reconnecting. The thread then sleeps in 1 s steps until another thread
	/// clears Running or Connected, as Update does when the link drops. A failure costs one try and
	/// waits 3 s before the next. On exit, ThreadAlive goes false, which Update waits for before
	/// reconnecting.
	/// </summary>
	void KeepConnected() {
		Debug.Log ("New Connection Thread Started!");
		Running = true;
		int Tries = Retries;
		bool NotifiedConnected = false;
		while (Running) {
			ThreadAlive = true;
			Debug.Log ("Numretries = " + Tries);
			if (Collaber.Connect (Server + ":" + Port, Username, Password)) {
				for (int n = 100; n > 0; n--) {
					Thread.Sleep (50);
					Connected = Collaber.IsConnected;
					if (Connected) {
						break;
					}
				}
				if (Connected) {
					Debug.Log ("Connected To Collab Server!");
					if (!NotifiedConnected) {
						NotifiedConnected = true;
						Reconnecting = true;
					}
				} else {
					Tries--;
					if (Tries < 0) {
						Running = false;
						break;
					}
					Debug.Log ("Connection Failed");
					Thread.Sleep (3000);
				}
				while (Running && Connected) {
						Thread.Sleep (1000);
				}

				Collaber.Disconnect ();
				Connected = Collaber.IsConnected;
				if (!Running && !Connected) {
					break;
				}
			} else {
				Tries--;
				if (Tries < 0) {
					Running = false;
				}
				Debug.Log ("Connection Failed");
				Thread.Sleep (3000);
			}
		}
		Collaber.Disconnect ();
		Connected = false;
		Thread.Sleep (100);
		ThreadAlive = false;
		Reconnecting = false;
	}

	private int ContinueReadFrom = 0;
	private int ContinueWriteTo = 0;

	/// <summary>
	/// Fills d from the decoded chunks in QueuedBuffers, oldest first, and clears d first so any
	/// part left unfilled stays silent.
	/// </summary>
	private void AudioRead(float[] d) {
		System.Array.Clear (d, 0, d.Length);
		int RemLen = d.Length;
		lock (QueuedBuffers) {
			while (RemLen > 0) {
				if (QueuedBuffers.Count == 0) {
					Debug.Log ("Buffer Empty!");
					break;
				}
				float[] l = QueuedBuffers [0];
				if (RemLen >= (l.Length - ContinueReadFrom)) {
					Buffer.BlockCopy (l, ContinueReadFrom * 4, d, (d.Length - RemLen) * 4, (l.Length - ContinueReadFrom) * 4);
					ContinueReadFrom = 0;
					QueuedBuffers.RemoveAt (0);
					RemLen -= l.Length;
					l = null;
					if (RemLen == 0) {
						break;
					}
				} else {
					Buffer.BlockCopy (l, ContinueReadFrom * 4, d, (d.Length - RemLen) * 4, (RemLen - ContinueReadFrom) * 4);
					ContinueReadFrom = RemLen;
					RemLen = 0;
					break;
				}
			}
		}
	}
		
	/// <summary>
	/// Clearing Connected and Running first lets the loops that test them end.
	/// </summary>
	void OnApplicationQuit() {
		Connected = false;
		Running = false;
		if (ConnectionThread != null) {
			if (Collaber.IsConnected) {
				Collaber.Disconnect ();
			}
			StopConnectionThread ();
			ConnectionThread = null;
		}
		if (IncomingThread != null) {
			try {
				Debug.Log ("Aborting Thread!");
				IncomingThread.Abort ();
				IncomingThread = null;
			} catch {
				IncomingThread = null;
			}
		}
		try {
			Collaber.VCC.Disconnect();
		} catch (Exception e) {
			Debug.LogWarning (e.Message);
		}
	}

	/// <summary>
	/// Stops the thread; OnEnable starts discovery again when the component is re-enabled.
	/// </summary>
	void OnDisable() {
		Running = false;
		if (ConnectionThread != null) {
			if (Collaber.IsConnected) {
				Collaber.Disconnect ();
			}
			StopConnectionThread ();
			ConnectionThread = null;
		}
	}

	/// <summary>
	/// Besides stopping the thread, this frees the recording and circular clips. Errors while
	/// stopping the source or closing the voice client are swallowed or logged.
	/// </summary>
	void OnDestroy() {
		Running = false;
		if (ConnectionThread != null) {
			if (Collaber.IsConnected) {
				Collaber.Disconnect ();
			}
			StopConnectionThread ();
			ConnectionThread = null;
		}
		StopAllCoroutines ();
		try {
			CircularSource.Stop ();
		} catch {
		}
		if (AudioBuffer != null) {
			Destroy (AudioBuffer);
			AudioBuffer = null;
		}
		if (CircularBuffer != null) {
			Destroy (CircularBuffer);
		}
		CircularBuffer = null;
		Connected = false;
		if (IncomingThread != null) {
			try {
				Debug.Log ("Aborting Thread!");
				IncomingThread.Abort ();
				IncomingThread = null;
			} catch {
				IncomingThread = null;
			}
		}
		try {
			VCC.Close ();
		} catch (Exception e) {
			Debug.LogWarning ("Exception While Closing Collab Connection: " + e.Message);
		}
	}

	#endregion

	#region Channel Buttons

	public void ToggleMenu() {
		ButtonIcons.SetActive (!ButtonIcons.activeSelf);
	}

	public void ToggleMenu(bool state) {
		ButtonIcons.SetActive (state);
	}

	/// <summary>
	/// Groups, Texts, Calls and Share all toggle their tab and bring back the share notice when the
	/// tab closes while a share is pending.
	/// </summary>
	public void Groups() {
		GroupTab.SetActive (!GroupTab.activeSelf);
		if (!GroupTab.activeSelf && HandlingShare != -1) {
			ShareNoticeTab.SetActive (true);
		}
	}

	public void AddGroupStart() {
		if (RoomControls.activeSelf) {
			RoomControls.SetActive (false);
		} else {
			RoomControls.SetActive (true);
			RoomNameField.ActivateInputField ();
		}
	}
		
	/// <summary>
	/// Creates a room on the server named from the input field, then clears the field and hides the
	/// controls.
	/// </summary>
	public void AddGroupFinish() {
		Collaber.AddRoom (RoomNameField.text);
		RoomNameField.text = string.Empty;
		RoomControls.SetActive (false);
	}

	public void Texts() {
		MessageTab.SetActive (!MessageTab.activeSelf);
		MessageTab.GetComponent<TextChatSession> ().UpdateChanges ();
		if (!MessageTab.activeSelf && HandlingShare != -1) {
			ShareNoticeTab.SetActive (true);
		}
	}

	public void Calls() {
		VoiceTab.SetActive (!VoiceTab.activeSelf);
		ReloadVoiceContactList ();
		if (!VoiceTab.activeSelf && HandlingShare != -1) {
			ShareNoticeTab.SetActive (true);
		}
	}

	/// <summary>
	/// Channel ID 2 is treated as the announcements channel. In any other channel, the notice
	/// appears only when no other session (a different User.ID) is in it.
	/// </summary>
	private void ReloadVoiceContactList() {
		if (Collaber.ChannelID == 2)
        {
			VoiceChatSpecial.gameObject.SetActive (true);
			VoiceChatSpecial.text = "You are in the <b>announcements</b> group - any voice or text message will be sent to <i>everyone</i>.";
		} else {
			int ID = Collaber.ChannelID;
			bool FoundSomeone = false;
			foreach (CollabClient.User U in Collaber.Users) {
				if (U.ChannelID == ID && U.ID != Collaber.SessionID) {
					FoundSomeone = true;
				}
			}

			if (!FoundSomeone) {
				VoiceChatSpecial.gameObject.SetActive (true);
				VoiceChatSpecial.text = "There is nobody else in the <i>" + ChannelName () + "</i> channel at the moment.";
			} else {
				VoiceChatSpecial.gameObject.SetActive (false);
			}
		}
	}

	public void Share() {
		ShareTab.SetActive (!ShareTab.activeSelf);
		if (!ShareTab.activeSelf) {
			if (HandlingShare != -1) {
				ShareNoticeTab.SetActive (true);
			}
		} else {
			RefreshShareList ();
		}
	}

	/// <summary>
	/// MessageWith clears PreviousConnectedTo, so the private target stays set. ShareWith remembers
	/// the old target, and SendShare restores it after sending.
	/// </summary>
	public void MessageWith(int id)
    {
		PreviousConnectedTo = -1;
		ConnectedTo = id;
		UpdateUsername (Username);
		GroupTab.SetActive (false);
		MessageTab.SetActive (true);
	}

	public void ShareWith(int id)
    {
		PreviousConnectedTo = ConnectedTo;
		ConnectedTo = id;
		UpdateUsername (Username);
		GroupTab.SetActive (false);
		ShareTab.SetActive (true);
	}

	/// <summary>
	/// Up to 8000 Hz gives Narrow, up to 16000 Hz gives Wide, and anything higher gives UltraWide;
	/// for example, 44100 gives UltraWide.
	/// </summary>
	private static BandMode GetBandMode(int sampleRate)
    {
		if (sampleRate <= 8000) {
			return BandMode.Narrow;
		} else if (sampleRate <= 16000) {
			return BandMode.Wide;
		} else {
			return BandMode.UltraWide;
		}		
	}

	#endregion

	public static void AddGroup(string GroupName) {
		Instance.Collaber.AddRoom (GroupName);
	}

	void FixedUpdate() {
		// Populate User Configuration.
		if (Connected && !ConfigLoaded) {
			LoadConfiguration ();
		}

		// Attempt to auto-join specified group.
		if (Connected && !GroupLoaded) {
			bool Joined = false;
			if (DefaultGroup.Trim () != string.Empty) {
				foreach (CollabClient.Channel s in Collaber.Channels) {
					if (s.Name == DefaultGroup) {
						Joined = true;
						JoinGroup (s.ID);
						break;
					}
				}
				if (!Joined && DefaultGroup.Trim() != string.Empty) {
					Collaber.AddRoom (DefaultGroup);
				}
				GroupLoaded = true;
			}
		}

		// Keeps looking every step until the default channel appears, for example after the
		// AddRoom above, then joins it once.
		if (!JoinDefaultGroup && DefaultGroup.Trim() != string.Empty && Collaber != null) {
			foreach (CollabClient.Channel s in Collaber.Channels) {
				if (s.Name == DefaultGroup) {
					JoinGroup (s.ID);
					JoinDefaultGroup = true;
					break;
				}
			}
		}

		// Process Buffers...
		List<int> Cleanup = new List<int>();
		List<InBuffer> Arrived;
		// Copying and clearing under the lock keeps the feeding thread blocked only briefly while
		// clips are written.
		lock (IncomingBuffers) {
			Arrived = new List<InBuffer> (IncomingBuffers);
			IncomingBuffers.Clear ();
		}
		foreach(InBuffer B in Arrived) {
			bool NewSource = false;
			// A new speaker gets a mono looping clip of IdealBuffer * 128 samples (IdealBuffer 10
			// gives 1280) and its own AudioSource on the main camera.
			if (!AudioBuffers.ContainsKey (B.Speaker)) {
				Debug.Log ("Spinning Up New Audio Source and Buffer - " + Collaber.VCC.SampleRate + " Hz, " + (Collaber.VCC.IdealBuffer * 128) + " buffer size");
				PlayBuffer TPB = new PlayBuffer ();
				TPB.Buffer = AudioClip.Create ("Voice Chat Circular Audio Buffer", Collaber.VCC.IdealBuffer * 128, 1, Collaber.VCC.SampleRate, false);

				TPB.Source = Camera.main.gameObject.AddComponent<AudioSource> ();
				TPB.Source.ignoreListenerPause = true;
				TPB.Source.ignoreListenerVolume = true;
				TPB.Source.bypassEffects = true;
				TPB.Source.bypassListenerEffects = true;
				TPB.Source.bypassReverbZones = true;
				TPB.Source.playOnAwake = false;
				TPB.Source.loop = true;
				TPB.Source.clip = TPB.Buffer;

				AudioBuffers.Add (B.Speaker, TPB);

				NewSource = true;
			}
			PlayBuffer V = AudioBuffers [B.Speaker];
			// A negative position marks the end of speech. Removal waits until after this loop
			// because the dictionary can't change while it is being enumerated.
			if (B.Position < 0) {
				int ID = B.Speaker;
				Cleanup.Add (ID);
				Debug.Log ("Destroying Audio Source");
			} else {
				V.Source.volume = 1f;
				// Each chunk is written at the current playback position. LastWritePos then points
				// just past it and wraps at four seconds of samples: at 16000 Hz, 63000 + 2000
				// gives 65000 % 64000 = 1000.
				V.LastWritePos = V.Source.timeSamples;

				V.Buffer.SetData (B.Buf, V.LastWritePos);

				V.LastWritePos += B.Buf.Length;
				V.LastWritePos %= (Collaber.VCC.SampleRate * 4);
				AudioBuffers [B.Speaker].LastWritePos = V.LastWritePos;

				// Playback starts only with a speaker's first chunk; later chunks are written into
				// the clip that is already looping.
				if (NewSource) {
					V.Source.Play ();
				}
			}
		}
		// Mutes a speaker once playback runs more than 100 samples past the last write, so old
		// data in the looping clip is not heard. The next chunk sets the volume back to 1.
		foreach (KeyValuePair<int, PlayBuffer> P in AudioBuffers) {
			if (P.Value.Source.timeSamples > (P.Value.LastWritePos + 100)) {
				P.Value.Source.volume = 0f;
			}
		}
		foreach (int ID in Cleanup) {
			Destroy (AudioBuffers [ID].Buffer);
			Destroy (AudioBuffers [ID].Source);
			AudioBuffers.Remove (ID);
			Debug.Log ("Destroying Buffer...");
		}
	}


	/// <summary>
	/// One incoming share: sender name, action label from the handler, payload, the handler that
	/// applies it, and whether it was sent privately.
	/// </summary>
	public class ShareQueueItem {
		public string Username;
		public string Action;
		public string Payload;
		public IShareHandler Handler;
		public bool CloseOnAccept;
		public bool IsPrivate;

		public ShareQueueItem(string Uname, string Act, string Pay, IShareHandler H, bool Close, bool Private=false) {
			Username = Uname;
			Action = Act;
			Payload = Pay;
			Handler = H;
			CloseOnAccept = Close;
			IsPrivate = Private;
		}
	}

	List<ShareQueueItem> ShareQueue = new List<ShareQueueItem>();
	int HandlingShare = -1;

	/// <summary>
	/// Applies and removes the front item, so the queue must not be empty. RejectShare only removes
	/// it.
	/// </summary>
	public void AcceptShare() {
		HandlingShare = -1;
		ShareNoticeTab.SetActive (false);
		ShareQueue [0].Handler.HandleShare (ShareQueue [0].Payload);
		ShareQueue.RemoveAt (0);
	}

	public void RejectShare() {
		HandlingShare = -1;
		ShareNoticeTab.SetActive (false);
		ShareQueue.RemoveAt (0);
	}
		
	public void MessageSeen() {
		MessageReady = false;
	}

	/// <summary>
	/// Per frame, in order: apply a server change, run a delayed reconnect, detect a lost link,
	/// colour the buttons, pump the client, then handle push-to-talk.
	/// </summary>
	void Update() {
		if (ServerChanged) {
			if (ConnectionThread != null) {
				StopConnectionThread ();
				ConnectionThread = null;
			}
			Connecting = false;
			DiscoverServer ();
			ServerChanged = false;
		}
		if (ReconnectAfterDisconnect) {
			// The delayed reconnect waits until the old thread has exited and a connection had
			// been seen at least once.
			if (!ThreadAlive) {
				if (WasConnected) {
					if (ReconnectDelay <= 0) {
						if (ConnectionThread != null) {
							StopConnectionThread ();
							ConnectionThread = null;
						}
						Running = true;
						m_ARDIServer = DataCore.GetCore().GetComponent<ARDIServer> ().WebURL;
						DiscoverServer ();
						ReconnectAfterDisconnect = false;
						ReconnectDelay = MaxReconnectDelay;
					} else {
						ReconnectDelay -= Time.deltaTime;
					}
				}
			}
		}
		// WasConnected is set once IsConnected is seen. When the link is later lost, the flags are
		// reset and Reconnect starts a new thread at once, because the client is no longer
		// connected.
		if (Collaber == null) {
			if (WasConnected) {
				ReconnectDelay = 1f;
				Debug.LogWarning ("Connection to server lost, attempting to reconnect");
				Connecting = false;
				ReconnectAfterDisconnect = false;
				Running = false;
				Connected = false;
				WasConnected = false;

				CollabButton.gameObject.SetActive (false);
				ScreenShotButton.gameObject.SetActive (false);

				Reconnect ();
				ToggleMenu (false);
			}
		} else {
			if (!Collaber.IsConnected) {
				if (WasConnected) {
					ReconnectDelay = 1f;
					Debug.LogWarning ("Connection to server lost, attempting to reconnect");
					Connected = false;
					Connecting = false;
					ReconnectAfterDisconnect = false;
					Running = false;
					WasConnected = false;
					CollabButton.gameObject.SetActive (false);
					ScreenShotButton.gameObject.SetActive (false);
					ToggleMenu (false);
					Reconnect ();
				}
			} else {
				WasConnected = true;
			}
		}
		Color LvlCol = CollabButton.colors.normalColor;
		Color MsgCol = MessageButton.colors.normalColor;
		if (Disconnecting) {
			if (LvlCol.a > 0) {
				LvlCol.a -= FlashRate;
			} else {
				LvlCol.a = 0;
				Disconnecting = false;
			}
		}
		if (Reconnecting) {
			if (LvlCol.a < 1) {
				LvlCol.a += FlashRate;
			} else {
				LvlCol.a = 1;
				Reconnecting = false;
			}
		}
		LvlCol.a = 1f;
		MsgCol.a = 1f;
		// Unread messages make the buttons pulse. Blue and green move between 0 and 1 at FlashRate
		// per second while red stays at 1, so the button fades between red and white; FlashRate 2
		// takes half a second each way.
		if (MessageReady) {
			float val;
			if (FlashUp) {
				if(LvlCol.b < 1) {
					LvlCol.r = 1;
					LvlCol.b += FlashRate * Time.deltaTime;
					LvlCol.g = val = LvlCol.b;
					MsgCol.g = MsgCol.b = val;
				} else {
					FlashUp = false;
				}
			} else {
				if (LvlCol.b > 0) {
					LvlCol.r = 1;
					LvlCol.b -= FlashRate * Time.deltaTime;
					LvlCol.g = val = LvlCol.b;
					MsgCol.g = MsgCol.b = val;
				} else {
					FlashUp = true;
				}
			}

			ColorBlock Cols = CollabButton.colors;
			Cols.normalColor = LvlCol;
			Cols.highlightedColor = LvlCol;
			CollabButton.colors = Cols;

			Cols = MessageButton.colors;
			Cols.normalColor = MsgCol;
			MessageButton.colors = Cols;
		} else {
			LvlCol.r = IdleColor.r;
			LvlCol.b = IdleColor.b;
			LvlCol.g = IdleColor.g;
			MsgCol.r = IdleColor.r;
			MsgCol.b = IdleColor.b;
			MsgCol.g = IdleColor.g;

			ColorBlock Cols = CollabButton.colors;
			Cols.normalColor = LvlCol;
			Cols.highlightedColor = LvlCol;
			CollabButton.colors = Cols;
			ScreenShotButton.colors = Cols;

			Cols = MessageButton.colors;
			Cols.normalColor = MsgCol;
			MessageButton.colors = Cols;
		}

		if (Collaber == null) {
			return;
		}
		// The client is pumped on the main thread every frame, and only while one exists.
		Collaber.Update (); 

		if (Input.GetKeyDown (PushToTalkKey)) {
			PTT = true;
			if (CircularSource != null) {
				CircularSource.volume = 0.2f;
			}
		}
		// The rising edge of PTT (key or PTTDown) starts recording. The first press creates the
		// encoder and picks the first microphone device, and both are kept for later presses.
		if(PTT && !WasPTT) {
			if (Encoder == null) {
				BandMode Mode = BandMode.Wide;
				Encoder = new SpeexEncoder (Mode);
				Encoder.Quality = 6;
				AudioRate = Collaber.VCC.SampleRate;
			}
			// Setup audio device for recording...
			if (AudioDevice == string.Empty) {
				AudioDevice = UnityEngine.Microphone.devices [0];
				int MinFreq, MaxFreq;
				UnityEngine.Microphone.GetDeviceCaps (AudioDevice, out MinFreq, out MaxFreq);
				if (Encoder == null) {
					BandMode Mode = GetBandMode (MinFreq);
					Encoder = new SpeexEncoder (Mode);
					Encoder.Quality = 7;
					Decoder = new SpeexDecoder (Mode, true);
				}
				AudioRate = Collaber.VCC.SampleRate;

				Debug.Log ("Microphone Recording Started on '" + AudioDevice + "' @ " + AudioRate + "Hz");

				Excess = new byte[Encoder.FrameSize];
				ExcessBytes = 0;
			}
			// Records into a 10-second looping clip. SampMax is the loop length and
			// SampleThreshold is 0.1 s; at 16000 Hz these are 160000 and 1600.
			AudioBuffer = UnityEngine.Microphone.Start (AudioDevice, true, 10, AudioRate);
			SampMax = AudioRate * 10;
			SampleThreshold = (int)(AudioRate * 0.1f);
			LastSamples = 0;
			Buffering = true;
		}

		// Sends the samples recorded since LastSamples once more than 0.1 s has built up. When
		// recording has wrapped, only the tail up to the clip's end goes out at once: LastSamples
		// 159000 with position 500 sends 1000 and wraps LastSamples to 0.
		if (Buffering) {
			int SampPos = UnityEngine.Microphone.GetPosition (AudioDevice);
			int Diff = SampPos - LastSamples;
			if (Diff < 0) {
				Diff = SampMax - LastSamples;
			}
			if (Diff > SampleThreshold || SampPos < LastSamples) {
				TransmitAudio (Diff);
			}
		}

		if (Input.GetKeyUp (PushToTalkKey)) {
			PTT = false;
		}
		// The falling edge stops the microphone and ends buffering.
		if (!PTT && WasPTT) {
			// Finish Transmitting Packets...
			TransmitAudio (0);
			UnityEngine.Microphone.End (AudioDevice);
			Buffering = false;
		}

		WasPTT = PTT;
	}

	private void TransmitTermination() {
		
	}

	/// <summary>
	/// Copies TLen samples from the recording clip starting at LastSamples, advances LastSamples
	/// modulo the loop length, and hands the samples to the voice client. A length of zero does
	/// nothing.
	/// </summary>
	private void TransmitAudio(int TLen) {
		if (TLen == 0) {
			return;
		}
		float[] samples = new float[TLen];
		AudioBuffer.GetData (samples, LastSamples);
		LastSamples = (LastSamples + TLen) % SampMax;
		Collaber.VCC.SendVoiceData (samples);
	}

	private void IncomingVoice() {
		while (Connected) {
			VoiceChatClient.VoicePacket packet = VCC.Read ();
			if (packet.Buffer != null) {
				try {
					if (Decoder == null) {
						Decoder = new SpeexDecoder (BandMode.Narrow, true);
						JitterBuffer = new SpeexJitterBuffer (Decoder);
					}
					short[] buf = new short[((packet.Buffer.Length - packet.Offset) * 360) / 2];
					int Len = Decoder.Decode (packet.Buffer, packet.Offset, packet.Buffer.Length - packet.Offset, buf, 0, false);

					float[] samples = new float[Len];
					for (int i = 0; i < samples.Length; i++) {
						samples [i] = (float)buf [i] / 32000f;
					}

					lock (QueuedBuffers) {
						QueuedBuffers.Add (samples);
					}
					buf = null;
				} catch (Exception e) {
					Debug.Log ("Exception When Closing Connection: " + e.Message);
				}
			}
		}
	}

	void QueueReport() {
		int Cnt = 0;
		int BCnt = 0;
		foreach (float[] f in QueuedBuffers) {
			Cnt++;
			BCnt += f.Length;
		}
		Debug.Log ("Current Queue: " + Cnt + " buffers, with " + BCnt + " bytes in total");
	}

	/// <summary>
	/// Destroys the listed rows under the first child of ChannelList, keeping the two template
	/// objects, and restarts the row offset.
	/// </summary>
	private void Clear() {
		Transform GroupListHolder = ChannelList.transform.GetChild (0);
		for (int n = 0; n < GroupListHolder.childCount; n++) {
			GameObject Obj = GroupListHolder.GetChild (n).gameObject;
			if (Obj != GroupPrefab) {
				if (Obj != ContactPrefab) {
					Destroy (Obj);
				}
			}
		}
		ypos = 0;
	}

	#region Voice Interface

	/// <summary>
	/// Update compares the two values to find press and release edges; WasPTT is copied at the end
	/// of each Update.
	/// </summary>
	bool PTT = false;
	bool WasPTT = false;

	public void PTTDown() {
		PTT = true;
	}

	public void PTTUp() {
		PTT = false;
	}

	#endregion

	#region Voice Chat

	/// <summary>
	/// Walks the channel tree depth-first below ChanID. Each group row sits 35 px and each member
	/// row 30 px below the previous one, using the shared ypos so rows stack in order. For example,
	/// channel A with two users and then child B gives A at 0, the users at 35 and 65, and B at 95.
	/// </summary>
	private void AddChannelsUnder(int ChanID, float Depth=0f) {
		foreach (CollabClient.Channel c in Collaber.Channels) {
			if (c != Collaber.RootChannel) {
				if (c.Parent == ChanID) {
					GameObject G = Instantiate (GroupPrefab);
					G.SetActive (true);
					G.transform.SetParent (GroupPrefab.transform.parent, false);
					RectTransform R1 = GroupPrefab.GetComponent<RectTransform> ();
					RectTransform R = G.GetComponent<RectTransform> ();
					R.anchoredPosition = new Vector2 (R1.anchoredPosition.x, R1.anchoredPosition.y - ypos);
					ypos += 35;

					Text txt = null;
					for (int g = 0; g < G.transform.childCount; g++) {
						GameObject CG = G.transform.GetChild (g).gameObject;
						if (txt == null) {
							txt = CG.GetComponent<Text> ();
						}
						if (CG.name == "JoinIcon") {
							UICollabJoinGroup JG = CG.GetComponent<UICollabJoinGroup> ();
							JG.GroupID = c.ID;
							JG.Connection = this;
						}
					}
					txt.text = c.Name;

					foreach (CollabClient.User u in Collaber.Users) {
						if (u.ChannelID == c.ID) {
							GameObject UO = Instantiate (ContactPrefab);
							UO.SetActive (true);
							UO.transform.SetParent (ContactPrefab.transform.parent, false);
							R = UO.GetComponent<RectTransform> ();
							R.anchoredPosition = new Vector2 (R1.anchoredPosition.x, R1.anchoredPosition.y - ypos);
							ypos += 30;
							txt = null;
							for (int g = 0; g < UO.transform.childCount; g++) {
								txt = UO.transform.GetChild (g).gameObject.GetComponent<Text> ();
								if (txt != null) {
									CollabContactUI CUI = UO.GetComponent<CollabContactUI> ();
									if (CUI != null) {
										// The local user's own row hides its message and share
										// icons; the match is made through the server ID looked up
										// by name.
										if (u.UserID == GetServerUserIDFromName(Username)) {
											CUI.MessageIcon.SetActive (false);
											CUI.ShareIcon.SetActive (false);
										}
										CUI.Name = u.Name;
										CUI.UserID = u.UserID;
									}
									break;
								}
							}
							txt.text = u.Name;
						}
					}

					AddChannelsUnder (c.ID, Depth + 10);
				}
			}
		}
	}
		
	public void JoinGroup(int ID) {
		Collaber.MoveToChannel (ID);
	}

	public void SendTextMessageToUser(string s, int ID) {
		Collaber.SendTextMessageToUser (s, ID);
	}

	/// <summary>
	/// When a private target is set, text goes only to that user; otherwise it goes to the current
	/// channel.
	/// </summary>
	public void SendTextMessageToGroup(string s, int ID=-1) {
		if (ID == -1) {
			ID = Collaber.ChannelID;
		}
		if (ConnectedTo != -1) {
			Debug.Log ("Sending message to user " + ConnectedTo + ": " + s);
			SendTextMessageToUser (s, ConnectedTo);
		} else {
			Debug.Log ("Sending message: " + s);
			Collaber.SendTextMessage (s);
		}
	}

	/// <summary>
	/// Receivers route the "BROADCAST^" prefix to NewBroadcastArrived, which expects Message to be
	/// "type^payload".
	/// </summary>
	public void BroadcastToGroup(string Message) {
		SendTextMessageToGroup ("BROADCAST^" + Message);
	}

	/// <summary>
	/// Returns an empty string when the current channel is not in the channel list.
	/// </summary>
	public string ChannelName() {
		int ID = Collaber.ChannelID;
		foreach (CollabClient.Channel c in Collaber.Channels) {
			if (c.ID == ID) {
				return c.Name;
			}
		}
		return string.Empty;
	}

	float ypos = 0;

	/// <summary>
	/// Rebuilds the list with subchannels of the root first, then a "General" row that joins
	/// channel 0, followed by that channel's users.
	/// </summary>
	public void UpdateChannelList() {
		Clear ();
		AddChannelsUnder (Collaber.RootChannel.ID);

		// Add "General"
		GameObject G = Instantiate (GroupPrefab);
		G.SetActive (true);
		G.transform.SetParent (GroupPrefab.transform.parent, false);
		RectTransform R1 = GroupPrefab.GetComponent<RectTransform> ();
		RectTransform R = G.GetComponent<RectTransform> ();
		R.anchoredPosition = new Vector2 (R1.anchoredPosition.x, R1.anchoredPosition.y - ypos);
		ypos += 35;

		Text txt = null;
		for(int g=0;g<G.transform.childCount;g++)
        {
			GameObject CG = G.transform.GetChild (g).gameObject;
			if (txt == null) {
				txt = CG.GetComponent<Text> ();
			}
			if (CG.name == "JoinIcon") {
				UICollabJoinGroup JG = CG.GetComponent<UICollabJoinGroup> ();
				JG.GroupID = 0;
				JG.Connection = this;
			}
		}
		txt.text = "General";

		foreach (CollabClient.User u in Collaber.Users) {
			if (u.ChannelID == 0) {
				G = Instantiate (ContactPrefab);
				G.SetActive (true);
				G.transform.SetParent (GroupPrefab.transform.parent, false);
				R1 = GroupPrefab.GetComponent<RectTransform> ();
				R = G.GetComponent<RectTransform> ();
				R.anchoredPosition = new Vector2 (R1.anchoredPosition.x, R1.anchoredPosition.y - ypos);
				ypos += 30;
				txt = null;
				for (int g = 0; g < G.transform.childCount; g++) {
					GameObject CG = G.transform.GetChild (g).gameObject;
					txt = CG.GetComponent<Text> ();
					if (txt != null) {
						CollabContactUI CUI = G.GetComponent<CollabContactUI> ();
						if (CUI != null) {
                            if (u.UserID == GetServerUserIDFromName(Username))
                            {
                                CUI.MessageIcon.SetActive(false);
                                CUI.ShareIcon.SetActive(false);
                            }

                            CUI.Name = u.Name;
							CUI.UserID = u.UserID;
						}
						break;
					}
				}
				txt.text = u.Name;
			}
		}
	}

	#endregion


	#region Messages

	/// <summary>
	/// Routes caret-separated commands. Taking "SHARE^CAMERA^a,b" as an example, the split gives
	/// type "CAMERA" and payload "a,b"; only the third part is kept, so a payload with its own '^'
	/// is cut there. A prefixed message with too few parts falls through and is shown as chat.
	/// </summary>
	public void TextMessageArrived(string S, int Frm, bool IsPrivate) {
		if (S.StartsWith ("CONFIRMBROADCAST")) {
			string[] coms = S.Split ('^');
			if (coms.Length > 1) {
				// The session ID must be numeric; int.Parse throws on anything else.
				if (int.Parse (coms [1]) == GetSessionID ()) {
					IsBroadcasting = true;
					return;
				}
			}
		}
		if (S.StartsWith ("BROADCAST^")) {
			string[] coms = S.Split ('^');
			if (coms.Length > 2) {
				NewBroadcastArrived (Frm, coms [1], coms [2]);
				return;
			}
		} else if (S.StartsWith ("SHARE^")) {
			string[] coms = S.Split ('^');
			if (coms.Length > 2) {
				NewShareArrived (Frm, coms [1], coms [2], IsPrivate);
				return;
			}
		} else if(S.StartsWith("CONFIRM^")) {
			string[] coms = S.Split ('^');
			if (coms.Length > 2) {
				if (coms [1] == "BROADCAST") {
					if (ConfirmWaiting.Contains ("BROADCAST")) {
						ConfirmWaiting.Remove ("BROADCAST");
						BroadcasterID = Frm;
					}
				}
				return;
			}
		}
		if (!MessageTab.activeSelf) {
			MessageReady = true;
		}
		// Frm is a server user ID. Text from a sender with this client's own name is shown through
		// SendDummyMessage.
		int SrcID = Frm;
		string SrcName = GetServerUserNameFromID (Frm);
		if (SrcName == Username) {
			ChatSession.SendDummyMessage (S);
		} else {
			ChatSession.NewMessageFromUser (S, SrcName, SrcID, IsPrivate);
		}
	}

	#endregion

	public void CloseAllTabs() {
		Debug.Log ("Closing All Tabs!");
		GroupTab.SetActive (false);
		MessageTab.SetActive (false);
		VoiceTab.SetActive (false);
		ShareTab.SetActive (false);
		ShareNoticeTab.SetActive (false);
	}

	#region Sharing

	/// <summary>
	/// Checks each MonoBehaviour on this GameObject. For a non-handler the "as" cast gives null,
	/// and the resulting exception is swallowed. The first handler whose ShareCommand matches wins;
	/// null means none matched.
	/// </summary>
	private IShareHandler GetShareHandler(string Typ) {
		MonoBehaviour[] Scripts = gameObject.GetComponents<MonoBehaviour> ();
		foreach(MonoBehaviour M in Scripts) {
			try {
				IShareHandler SH = M as IShareHandler;
				if (SH.ShareCommand == Typ) {
					return SH;
				}
			} catch {
			}
		}
		return null;
	}

	/// <summary>
	/// Unknown share types are dropped. The sender is looked up by server ID, and an unknown sender
	/// is named "Web User". Shares from this client's own name are applied at once; others become a
	/// line in the chat and set the unread flag while the message tab is closed.
	/// </summary>
	public void NewShareArrived(int Origin, string Typ, string Payload, bool IsPrivate) {
		IShareHandler SH = GetShareHandler (Typ);
		if (SH != null) {
			string SenderName = string.Empty;
			foreach (CollabClient.User u in Collaber.Users) {
				if (u.UserID == Origin) {
					SenderName = u.Name;
				}
			}

			// For these two commands the payload is replaced by the sender's ID, so the handler
			// learns who asked.
			if (SH.ShareCommand == "REQUESTBROADCAST" || SH.ShareCommand == "ASKBROADCAST") {
				Payload = Origin.ToString ();
			}
			if (SenderName == string.Empty) {
				SenderName = "Web User";
			}
			ShareQueueItem SQI = new ShareQueueItem (SenderName, SH.ActionName (SenderName, Payload), Payload, SH, SH.CloseOnAccept(), IsPrivate);
			if (SenderName == Username) {
				SQI.Handler.HandleShare (SQI.Payload);
			} else {
				ChatSession.AddShareLine (SQI, true);
				if (!MessageTab.activeSelf) {
					MessageReady = true;
				}
			}
		}
	}

	/// <summary>
	/// Ignored unless the sender matches BroadcasterID. Matching broadcasts are applied without a
	/// prompt.
	/// </summary>
	public void NewBroadcastArrived(int Origin, string Typ, string Payload) {
		if (Origin == BroadcasterID) {
			IShareHandler SH = GetShareHandler (Typ);
			if (SH != null) {
				string SenderName = string.Empty;
				foreach (CollabClient.User u in Collaber.Users) {
					if (u.UserID == Origin) {
						SenderName = u.Name;
					}
				}
				if (SenderName == string.Empty) {
					SenderName = "Web User";
				}
				ShareQueueItem SQI = new ShareQueueItem (SenderName, SH.ActionName (SenderName, Payload), Payload, SH, SH.CloseOnAccept(), false);
				// Always accept a broadcast.
				SQI.Handler.HandleShare (SQI.Payload);
			}
		}
	}

	/// <summary>
	/// Destroys the old rows except the template and hides the template. It then adds one row for
	/// each handler with a non-empty ShareName that is not a broadcast type. The cast throws for
	/// other scripts, and that exception is caught. ypos is the same field UpdateChannelList uses,
	/// and each rebuild starts it at zero.
	/// </summary>
	public void RefreshShareList() {
		for (int n = 0; n < ShareList.transform.GetChild(0).childCount; n++) {
			GameObject Obj = ShareList.transform.GetChild (0).GetChild (n).gameObject;
			if (Obj != SharePrefab) {
				Destroy (Obj);
			}
		}
		ypos = 0;

		MonoBehaviour[] Scripts = gameObject.GetComponents<MonoBehaviour> ();
		foreach (MonoBehaviour M in Scripts) {
			try {
				IShareHandler SH = (IShareHandler)M;
				SharePrefab.SetActive (false);
				string SN = SH.ShareName();
				if(SN != string.Empty && SH.GetShareType() != IShareType.Broadcast) {
					GameObject G = Instantiate (SharePrefab);
					G.SetActive (true);
					G.transform.SetParent (SharePrefab.transform.parent, false);
					RectTransform R1 = SharePrefab.GetComponent<RectTransform> ();
					RectTransform R = G.GetComponent<RectTransform> ();
					R.anchoredPosition = new Vector2 (R1.anchoredPosition.x, R1.anchoredPosition.y - ypos);
					ypos += 35;
					Text txt = null;
					for (int g = 0; g < G.transform.childCount; g++) {
						GameObject CG = G.transform.GetChild (g).gameObject;
						if (txt == null) {
							txt = CG.GetComponent<Text> ();
						}
					}
					txt.text = SN;

					UIShareAction UIA = G.GetComponent<UIShareAction> ();
					UIA.Handle = SH;
				}
			} catch {
			}
		}
	}

	/// <summary>
	/// Nothing is sent for an empty payload. The payload is expected to begin with the share type,
	/// and it goes privately when a target is set, after which the previous target is restored.
	/// </summary>
	public void SendShare(IShareHandler ISH) {
		if (ISH.GetPayload () != string.Empty) {
			SendTextMessageToGroup ("SHARE^" + ISH.GetPayload ());
			ConnectedTo = PreviousConnectedTo;
		}
	}

	#endregion

	/// <summary>
	/// Resets the group flags so FixedUpdate joins the default group again after each connection.
	/// </summary>
	public void HasConnected() {
		GroupLoaded = false;
		JoinDefaultGroup = false;
	}

	/// <summary>
	/// Null entries in the list are skipped, here and in EnableOverlays.
	/// </summary>
	public void DisableOverlays() {
		foreach (GameObject O in DisableObjects) {
			if (O != null) {
				O.SetActive (false);
			}
		}
	}

	public void EnableOverlays() {
		foreach (GameObject O in DisableObjects) {
			if (O != null) {
				O.SetActive (true);
			}
		}
	}
}
