/*
 * Finds an ARDI server, verifies it over HTTP and holds its connection, login and configuration
 * state. Start picks an address from inter-scene details, a --server argument or the stored last
 * server, or else starts a UDP discovery thread whose result Update turns into a connection.
 * ConnectNamedServer splits an address into credentials, host, port and path. ConnectToServer then
 * reads /api/connect, may log in at /api/auth and, once ready, ConnectionComplete fetches the
 * system configuration and the persistent user data. CallAPI and Sign append the auth code to
 * later requests, and recent addresses plus the last server are kept in PlayerPrefs.
 */
using System;
using System.Xml;
using System.Net.Sockets;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using System.Threading;
using ARDI;

public class ARDIServer : MonoBehaviour {

    /// <summary>
    /// Port of the web API. With 80 no port is written into WebURL or HostName. ConnectNamedServer
    /// sets it, and a "web" service entry in the connect reply overrides it.
    /// </summary>
    [HideInInspector]
    public int WebPortNumber = 80;
	/// <summary>
	/// The collaboration, voice and subscription endpoints below are filled from &lt;service&gt;
	/// entries of the /api/connect reply. A host keeps its earlier value when the entry has no host
	/// attribute.
	/// </summary>
	[HideInInspector]
    public string CollabHost = string.Empty;
    [HideInInspector]
	public int CollabPort = 8895;
    [HideInInspector]
	public string CollabGroup = string.Empty;
    [HideInInspector]
	public string MumbleHost = string.Empty;
    [HideInInspector]
	public int MumblePort = 6632;
    [HideInInspector]
    public string SubscriptionHost = string.Empty;
    [HideInInspector]
    public int SubscriptionPortNumber = 8079;

    /// <summary>
    /// Name and text pairs from the &lt;setting&gt; elements of the connect reply, emptied on each
    /// reply. A repeated name makes Dictionary.Add throw, and the connection is then marked failed.
    /// </summary>
    [HideInInspector]
    public Dictionary<string,string> Settings = new Dictionary<string, string>();

    /// <summary>
    /// Host, optionally followed by a path such as "/s/site", without the port, which WebPortNumber
    /// holds. If it is already set when Start runs, Start returns at once.
    /// </summary>
    public string WebServerURL = string.Empty;

    /// <summary>
    /// When false, OnConnected is raised as soon as the server is verified.
    /// </summary>
    public bool SelectEnvironment = true;
    public bool ConnectionRequired = true;
    public Animator ButtonAnimator;
    /// <summary>
    /// Code returned by /api/auth or taken from InterScene. While it is non-empty, Sign appends it
    /// to API URLs.
    /// </summary>
    private string m_AuthCode = string.Empty;
    private string m_Persistent = string.Empty;
    public string Username;
    public string Password;
    [HideInInspector]
    public List<Subsite> SubSites;
    private string TmpServerName = "demo-server.example";
    private float MessageTimer = -1;
    private string Message = string.Empty;

    private bool m_CanEdit;
    private bool m_Admin;
    public CollabConnection CollabUI;
    public ServerBrowser Browser;

    private string TmpUsername = string.Empty;
    private string TmpPassword = string.Empty;

    [HideInInspector]
    public string ServerName;
    private Thread MonitorThread;

    public int EnvironmentAsset = 0;

    /// <summary>
    /// Progress of ConnectToServer: connecting while the request runs, then failed, selecting (a
    /// site must be chosen), authrequired (the server needs a login and no username was given) or
    /// connected.
    /// </summary>
    public enum ConnectionStatus
    {
        disconnected = 0,
        searching = 1,
        connecting = 2,
        selecting = 3,
        authenticating = 4,
        failed = 5,
        authrequired = 6,
        badversion = 7,
        connected = 8
    }

    /// <summary>
    /// Receives the response body, or null when the request failed.
    /// </summary>
    public delegate void DataCallback(string Content);

    private ConnectionStatus m_ConStatus;

    public bool IsEditor
    {
        get { return m_CanEdit; }
    }

    public bool IsAdmin
    {
        get { return m_Admin; }
    }

    public ConnectionStatus Connection
    {
        get { return m_ConStatus; }
    }

	public bool Passive = false;

    private bool m_Connected;
    private bool m_Authenticated;
    private int ConnectionProcess = -1;
	public string FriendlyName = string.Empty;
    public bool Connected
    {
        get {
            return m_Connected;
        }
    }

    public bool LoggedIn
    {
        get
        {
            return m_Authenticated;
        }
    }

    /// <summary>
    /// Only clears local flags and the auth code. Nothing is sent to the server and m_ConStatus is
    /// left as it was, so Connection can still read connected.
    /// </summary>
    public void Disconnect()
    {
        m_Connected = false;
        m_Authenticated = false;
        m_AuthCode = string.Empty;
    }

    public string AuthCode
    {
        get
        {
            return m_AuthCode;
        }
    }

    /// <summary>
    /// Inserts the port before any path. With port 8080, "host/s/a" gives "host:8080/s/a" and
    /// "host" gives "host:8080". With port 80, WebServerURL is returned unchanged.
    /// </summary>
    public string WebURL
    {
        get
        {
            if (WebPortNumber == 80)
            {
                return WebServerURL;
            }

            int ps = WebServerURL.IndexOf('/');
            return ps == -1 ? WebServerURL + ":" + WebPortNumber.ToString() : WebServerURL.Insert(ps, ":" + WebPortNumber);
        }
    }

    /// <summary>
    /// Unlike WebURL, this appends the port after the whole string, path included.
    /// </summary>
    public string HostName
    {
        get
        {
            if (WebPortNumber == 80)
            {
                return WebServerURL;
            }

            return WebServerURL + ":" + WebPortNumber.ToString();
        }
    }

    /// <summary>
    /// Falls back to WebServerURL while SubscriptionHost is empty. ConnectToServer fills
    /// SubscriptionHost on a connection that needs no site choice.
    /// </summary>
    public string SubscriptionHostName
    {
        get
        {
            if (SubscriptionHost == string.Empty)
            {
                return WebServerURL;
            }

            return SubscriptionHost;
        }
        set
        {
            SubscriptionHost = value;
        }
    }

    /// <summary>
    /// Runs the request as a coroutine. The callback only runs after the response arrives on a
    /// later frame, never before CallAPI returns.
    /// </summary>
    public void CallAPI(string URL, DataCallback CB)
    {
        StartCoroutine(FetchAPI(URL, CB));
    }

    private IEnumerator FetchAPI(string URL, DataCallback CB)
    {

        // The signed URL is requested but the unsigned one is logged, so the apicode value is not
        // written to the log.
        string UR = Sign("http://" + WebURL + "/api/" + URL);
        Debug.LogWarning("Requesting API Function - " + "http://" + WebURL + "/api/" + URL);
        WWW www = new WWW(UR);
        yield return www;
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.LogError("API Request on " + URL + " Failed - " + www.error);
            CB(null);
        }
        else
        {
            CB(www.text);
        }
    }

    /// <summary>
    /// Stores the body in m_Persistent, which UserPersistent returns. On an error the previous
    /// value is kept.
    /// </summary>
    private IEnumerator GetPersistentData()
    {
        string UR = Sign("http://" + WebURL + "/api/getuserpersistent&camera=true");
        Debug.LogWarning("Requesting Persistent Data- " + "http://" + WebURL + "/api/getuserpersistent&camera=true");
        WWW www = new WWW(UR);
        yield return www;
        if (string.IsNullOrEmpty(www.error))
        {
            m_Persistent = www.text;
        }
        else
        {
            Debug.LogError("Failed TO Get Persistent Data: " + www.error);
        }
    }

    public string UserPersistent
    {
        get 
        {
            return m_Persistent;
        }
    }

    private bool ShowUI;
    private bool AddServerMode;
    private bool ShowAddServerPage;
    /// <summary>
    /// Most recent address first, at most 10 entries. It is mirrored in PlayerPrefs as
    /// ServerNameCount plus AddressList0 to AddressListN-1, and it is null while the stored count
    /// is zero.
    /// </summary>
    string[] RecentAddresses;

	// Use this for initialization
	void Start ()
    {
        // An address that is already set skips all preference reading and connecting below.
        if (WebServerURL != string.Empty)
        {
            return;
        }

        // ServerNameCount must be an integer string, because int.Parse throws otherwise.
        string NC = PlayerPrefs.GetString("ServerNameCount", "0");
        int Num = int.Parse(NC);
        if (Num == 0)
        {
            RecentAddresses = null;
        }
        else
        {
            RecentAddresses = new string[Num];
        }

        for (int i = 0; i < Num; i++)
        {
            RecentAddresses[i] = PlayerPrefs.GetString("AddressList" + i, string.Empty);
        }

        // Details passed from a previous scene beat every other source. The credentials are folded
        // back into a "user:pass@host" string because ConnectNamedServer empties Username and
        // Password and parses them again.
        InterScene iS = InterScene.Get();
        if (iS.ServerURL.Trim() != string.Empty)
        {
            Debug.Log("Inter-Scene ARDI Server Details Specified - '" + iS.ServerURL +"'");
            Username = iS.Username;
            Password = iS.Password;
            m_AuthCode = iS.AuthKey;
            string Server = iS.ServerURL;

            if (Username != string.Empty && Password != string.Empty)
            {
                Server = Username + ":" + Password  + "@" + iS.ServerURL;
            }

            // ConnectNamedServer clears InterScene.ServerURL, so these details are used only once.
            ConnectNamedServer(Server);
            Connect();
            return;
        }

        // The stored last server is the fallback. A --server argument found below replaces it.
        string SN = PlayerPrefs.GetString("ServerName");
        string[] Args = null;
        // TestLineArgs take precedence over the real command line. Either must hold more than two
        // items, since the executable name, --server and its value make three.
        if (TestLineArgs != null && TestLineArgs.Length > 2)
        {
            Args = TestLineArgs;
            LoadingFromParameters = true;
        }
        else if (Environment.GetCommandLineArgs().Length > 2)
        {
            Args = Environment.GetCommandLineArgs();
            LoadingFromParameters = true;
        }
        if (LoadingFromParameters)
        {
            bool Found = false;
            // The loop stops one item short of the end so that Args[i + 1] always exists. A
            // trailing --server with no value is therefore ignored.
            for (int i = 0; i < Args.Length - 1; i++)
            {
                if (Args[i] == "--server")
                {
                    SN = Args[i + 1];
                    Found = true;
                    break;
                }
            }
            if (!Found)
            {
                LoadingFromParameters = false;
            }
        }

        if (SN != null && SN != string.Empty)
        {
            // Only the text after the last '@' is logged, so stored credentials stay out of the
            // log.
            Debug.LogWarning("Connecting to ARDI Server: " + SN.Substring(SN.LastIndexOf('@') + 1));
            ConnectNamedServer(SN);
            Connect();
            return;
        }



        Debug.Log("Hmmm...no stored preferences. We've got to try something simpler!");

        if (WebServerURL != string.Empty)
        {
            Debug.Log("Got a URL here that I might be able to play with...");
            ConnectNamedServer(WebServerURL);
            Connect();
            return;
        }

        // Passive instances never start discovery.
        if (Passive)
        {
            return;
        }

        // Discovery blocks until a reply arrives or the UDP receive times out, so it runs on its
        // own thread. The thread only sets fields, and Update starts the connection.
        MonitorThread = new Thread(ClientThread);
        MonitorThread.Start();
	}

    public bool LoadingFromParameters;
    public string[] TestLineArgs;

    /// <summary>
    /// Resets the address and ports to their defaults and sets ShowUI. It neither stops a running
    /// connection coroutine nor clears the connected or authenticated flags.
    /// </summary>
    public void Close()
    {
        WebPortNumber = 80;
        WebServerURL = string.Empty;
        SubscriptionPortNumber = 8079;
        ShowUI = true;
    }

    /// <summary>
    /// When a reply carries a non-zero web port, WebServerURL becomes the responder's IP address.
    /// With port 0 only WebPortNumber changes, and Update then has nothing to connect to.
    /// </summary>
    private void ClientThread()
    {
        if (WebServerURL == string.Empty)
        {
            AutoDiscoveryClient ADC = new AutoDiscoveryClient();
            ADC.ServerName = "ARDI";
            AutoDiscoveryClient.ServerDetails SD =  ADC.GetRunningServer();
            if (SD != null)
            {
                try
                {
                    WebPortNumber = SD.WebServerPort;
                    if (WebPortNumber != 0)
                    {
                        WebServerURL = SD.Endpoint.Address + string.Empty;
                        ShowMessage("Connecting To " + WebServerURL);
                    }
                }
                catch
                {

                }
            }
        }
    }

    /// <summary>
    /// Polls the discovery thread each frame. Once the thread has ended it is dropped, and if an
    /// address was found Connect runs on the main thread with "address:port", which
    /// ConnectNamedServer parses again.
    /// </summary>
    void Update()
    {
        if (MonitorThread != null && !MonitorThread.IsAlive)
        {
            MonitorThread = null;
            if (WebServerURL != string.Empty)
            {
                Connect(WebURL);
            }
        }
    }

    private void ShowMessage(string Msg)
    {
    }

    /// <summary>
    /// Builds a copy without index x and rewrites the preference entries. Keys past the new count
    /// keep their old values, but Start reads only up to ServerNameCount.
    /// </summary>
    private void RemoveServer(int x)
    {
        string[] NRA = new String[RecentAddresses.Length - 1];
        int i2 = 0;
        for (int i = 0; i < RecentAddresses.Length; i++)
        {
            if (i == x)
            {
                continue;
            }
            NRA[i2] = RecentAddresses[i];
            i2++;
        }
        RecentAddresses = NRA;
        Debug.Log("Removed Server - There Are Now " + RecentAddresses.Length.ToString());
        PlayerPrefs.SetString("ServerNameCount", RecentAddresses.Length.ToString());
        for (int i = 0; i < RecentAddresses.Length; i++)
        {
            PlayerPrefs.SetString("AddressList" + i, RecentAddresses[i]);
        }
    }

    /// <summary>
    /// Parses [user:pass@]host[:port][/path] into Username, Password, WebServerURL and
    /// WebPortNumber, after resetting the subscription host, m_Connected and the button flags.
    /// Example: "u:p@host:8080/s/a" gives user "u", password "p", port 8080 and WebServerURL
    /// "host/s/a". "host/s/a" with no port keeps the path and uses port 80.
    /// </summary>
    private void ConnectNamedServer(string S)
    {
        InterScene iS = InterScene.Get();
        iS.ServerURL = string.Empty;

        SubscriptionHost = string.Empty;
        m_Connected = false;

        if (ButtonAnimator != null)
        {
            ButtonAnimator.SetBool("Connected", false);
            ButtonAnimator.SetBool("WantSubscription", false);
            ButtonAnimator.SetBool("Subscribed", false);
        }

        Username = String.Empty;
        Password = String.Empty;

        // Splits at the last '@', then at the first ':' of the credentials. A password may
        // therefore contain ':' but a username may not, and credentials without any ':' leave both
        // empty.
        int Pos = S.LastIndexOf('@');
        if (Pos > -1)
        {
            string Creds = S.Substring(0, Pos);
            S = S.Substring(Pos + 1);
            Pos = Creds.IndexOf(":");
            if (Pos != -1)
            {
                Password = Creds.Substring(Pos + 1);
                Username = Creds.Substring(0, Pos);
            }
        }

        // Only the first two ':'-separated parts are used. Anything after a second ':' is dropped.
        string[] SB = S.Split(new char[] { ':' });

        if (SB.Length == 1)
        {
            WebServerURL = SB[0];
            WebPortNumber = 80;
            ShowMessage("Connecting To " + WebServerURL);
            Debug.Log("Connecting To: " + WebServerURL);
            ShowUI = false;
        }
        else
        {
            WebServerURL = SB[0];
            string XTRA = string.Empty;
            // A path after the port is cut off before parsing and appended to WebServerURL at the
            // end: "8080/s/a" yields port 8080 and suffix "/s/a".
            Pos = SB[1].IndexOf('/');
            if (Pos != -1)
            {
                XTRA = SB[1].Substring(Pos);
                SB[1] = SB[1].Substring(0, Pos);
            }
            try
            {
                WebPortNumber = int.Parse(SB[1]);
            }
            catch
            {
                WebPortNumber = 80;
            }
            ShowMessage("Connecting To " + WebServerURL + ":" + WebPortNumber + XTRA);
            Debug.Log("Connecting To: " + WebServerURL + ":" + WebPortNumber + XTRA);
            ShowUI = false;
            WebServerURL += XTRA;
        }
        // Holds the address without credentials, and ConnectToServer saves this as the last
        // server.
        CompleteURL = S;
    }

    /// <summary>
    /// Set by ConnectSite and cleared by Connect. While it is set, the last server is not saved and
    /// AddToServerList does nothing.
    /// </summary>
    private bool Quiet = false;

    /// <summary>
    /// Puts S at the front unless it is already listed. With [a, b] and S = c the list becomes [c,
    /// a, b]. At 10 entries the last one is pushed out by shifting, and the whole list is written
    /// to PlayerPrefs even when S was already there.
    /// </summary>
    private void AddToServerList(string S)
    {
        if (Quiet)
        {
            return;
        }
        bool Alreadythere = false;

        if (RecentAddresses != null)
        {
            foreach (string sK in RecentAddresses)
            {
                if (S == sK)
                {
                    Debug.Log("This server is already in the list!");
                    Alreadythere = true;
                }
            }
        }

        if (!Alreadythere)
        {
            if (RecentAddresses == null)
            {
                RecentAddresses = new string[1];
                RecentAddresses[0] = S;
            }
            else
            {
                if (RecentAddresses.Length == 10)
                {
                    for (int i = RecentAddresses.Length - 1; i > 0; i--)
                    {
                        RecentAddresses[i] = RecentAddresses[i - 1];
                    }
                    RecentAddresses[0] = S;
                }
                else
                {
                    string[] NSA = new string[RecentAddresses.Length + 1];
                    for (int i = 0; i < RecentAddresses.Length; i++)
                    {
                        NSA[i + 1] = RecentAddresses[i];
                    }
                    NSA[0] = S;
                    RecentAddresses = NSA;
                }
            }
        }
        Debug.Log("Saving Server Address to List: " + RecentAddresses.Length.ToString());
        PlayerPrefs.SetString("ServerNameCount", RecentAddresses.Length.ToString());
        for (int i = 0; i < RecentAddresses.Length; i++)
        {
            PlayerPrefs.SetString("AddressList" + i, RecentAddresses[i]);
        }
    }

    private string CompleteURL;

    /// <summary>
    /// Verifies the server and finishes connecting in one coroutine. It requests /api/connect,
    /// parses the XML, and then waits for a site choice, logs in through /api/auth or connects
    /// directly. The outcome shows in m_ConStatus, m_Connected, m_Authenticated and the button
    /// animator.
    /// </summary>
    private IEnumerator ConnectToServer()
    {
        m_ConStatus = ConnectionStatus.connecting;
        string ServerName = WebServerURL;
        int Port = WebPortNumber;

        Debug.Log("Raw Server Name : " + ServerName);

        // Puts the port between host and path and drops one trailing '/'. With port 8080,
        // "host/s/a/" becomes "host:8080/s/a".
        int ps = ServerName.IndexOf('/');
        if (ps > -1)
        {
            Debug.Log("Removing Components...");
            string ip = ServerName.Substring(0, ps);
            string p = ServerName.Substring(ps);
            if (p[p.Length - 1] == '/')
            {
                p = p.Substring(0, p.Length - 1);
            }
            ServerName = ip + ":" + Port + p;
            Debug.Log("Final Result: " + ServerName);
        }
        else
        {
            ServerName = ServerName + ":" + Port.ToString();
        }

        Debug.Log("Confirming Settings With http://"+ServerName+"/api/connect");
        WWW www = new WWW("http://" + ServerName + "/api/connect");
        yield return www;
        // A transport error ends the attempt as failed without reading any XML.
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.LogError("Connection Failed Accessing http://" + ServerName + "/api/connect - " + www.error);
            m_ConStatus = ConnectionStatus.failed;
            if (ButtonAnimator != null)
            {
                ButtonAnimator.SetBool("Connected", false);
            }
        }
        else
        {
            bool Failed = false;
            bool AuthRequired = false;
            try
            {
                Debug.Log("Response: Connection Response Recieved");
                // Settings are emptied before parsing, so a failed parse leaves them empty or only
                // partly filled.
                Settings.Clear();
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(www.text);
                XmlNodeList XnL = doc.GetElementsByTagName("name");
                if (XnL.Count > 0)
                {
                    FriendlyName = XnL[0].InnerText;
                }
                XnL = doc.GetElementsByTagName("authrequired");
                // Any value other than "no" counts as requiring a login.
                if (XnL.Count > 0 && XnL[0].InnerText != "no")
                {
                    AuthRequired = true;
                }
                XnL = doc.GetElementsByTagName("sites");
                // SubSites is replaced only when a <sites> element exists. Each child must carry a
                // url attribute, or the parse fails.
                if (XnL.Count > 0)
                {
                    SubSites = new List<Subsite>();
                    foreach (XmlNode XN in XnL[0])
                    {
                        SubSites.Add(new Subsite(XN.Attributes["url"].Value, XN.InnerText));
                    }
                    Debug.Log("Site List Loaded");
                }
                XnL = doc.GetElementsByTagName("service");
                // Resets to the port actually used before the loop, so that a "web" service entry
                // can override it.
                WebPortNumber = Port;
                // Each service needs name and port attributes. A missing one throws, and the catch
                // below marks the connection failed.
                foreach (XmlNode XN in XnL)
                {
                    if (XN.Attributes["name"].Value == "web")
                    {
                        WebPortNumber = int.Parse(XN.Attributes["port"].Value);
                    }

                    if (XN.Attributes["name"].Value == "data")
                    {
                        SubscriptionPortNumber = int.Parse(XN.Attributes["port"].Value);
                        XmlAttribute XA = (XmlAttribute)XN.Attributes.GetNamedItem("host");
                        if (XA != null)
                        {
                            SubscriptionHost = XA.Value;
                        }
                    }

					if (XN.Attributes["name"].Value == "mumble")
					{
						MumblePort = int.Parse(XN.Attributes["port"].Value);
						XmlAttribute XA = (XmlAttribute)XN.Attributes.GetNamedItem("host");
						if (XA != null)
						{
							MumbleHost = XA.Value;
						}
					}

                    if (XN.Attributes["name"].Value == "collab")
                    {
                        CollabPort = int.Parse(XN.Attributes["port"].Value);
                        XmlAttribute XA = (XmlAttribute)XN.Attributes.GetNamedItem("host");
                        if (XA != null)
                        {
                            CollabHost = XA.Value;
                        }
                        XA = (XmlAttribute)XN.Attributes.GetNamedItem("defaultgroup");
                        if (XA != null)
                        {
                            CollabGroup = XA.Value;

                            Debug.Log("Group Attribute: " + XA.Value);
                        }
                        else
                        {
                            Debug.LogError("Error: Group Attribute not found");
                        }
                    }
                }
                XnL = doc.GetElementsByTagName("setting");
                foreach (XmlNode XN in XnL)
                {
                    Settings.Add(XN.Attributes["name"].Value, XN.InnerText);
                }
                try
                {
                    ShowMessage("Connected To " + WebServerURL + ":" + WebPortNumber);
                }
                catch
                {
                }
            }
            catch (Exception ex)
            {
                Debug.LogError("Connection Failed Due To Exception - " + ex.Message);

                m_ConStatus = ConnectionStatus.failed;
                Failed = true;
            }

            if (!Failed)
            {
                Debug.Log("ARDI Server '" + ServerName + "' Verified");
                TmpServerName = WebServerURL + ":" + WebPortNumber;

                bool SiteNeeded = false;
                // A site choice is needed only when more than one site is offered and the address
                // does not already point into one through "/s/".
                if (SubSites != null && SubSites.Count > 1 && WebServerURL.IndexOf("/s/") == -1)
                {
                    SiteNeeded = true;
                }
                // Connections started by ConnectSite are not saved as the last server.
                if (!Quiet) {
                    PlayerPrefs.SetString("ServerName", CompleteURL);
                }

                if (SiteNeeded == false)
                {
                    // The status becomes connected before any login attempt. m_Connected is set
                    // separately below, depending on the login outcome.
                    m_ConStatus = ConnectionStatus.connected;
                    try
                    {
                        if (SubscriptionHost == string.Empty)
                        {

                            // Derives the host by cutting the web address at its first ':' or '/',
                            // whichever comes first. "host/s/a" gives "host" and "host:81" gives
                            // "host".
                            SubscriptionHost = WebServerURL;
                            Debug.Log("Initial Host Name: " + WebServerURL);
                            int  cp = SubscriptionHost.IndexOf(':');
                            ps = SubscriptionHost.IndexOf('/');
                            if (cp == -1 || (ps != -1 && ps < cp))
                            {
                                cp = ps;
                            }
                            if (cp >= 0)
                            {
                                SubscriptionHost = SubscriptionHost.Substring(0, cp);
                            }
                          Debug.Log("Simplified Subscription Host Name: " + SubscriptionHost);
                        }
                        else
                        {
                            Debug.Log("Subscription Host Name: " + SubscriptionHost);
                        }

                        // OnConnected is raised here only when environment selection is off.
                        if (!SelectEnvironment)
                        {
                            OnConnected.Invoke();
                        }

                        if (Browser != null)
                        {
                            Browser.NameServer(WebURL, FriendlyName);
                        }
                    }
                    catch
                    {
                        Debug.LogError("WTF?");
                    }

                    // With a username, a login is tried whether or not the server demands one. If
                    // the login fails and auth is optional, m_Connected is still set,
                    // m_Authenticated stays false and ConnectionComplete is not called.
                    if (Username != string.Empty)
                    {
                        Debug.Log("Authenticating With Credentials " + Username + " @ http://" + ServerName + "/api/auth");
                        WWWForm Frm = new WWWForm();
                        Frm.AddField("username", Username);
                        Frm.AddField("password", Password);
                        www = new WWW("http://" + WebURL + "/api/auth", Frm);
                        yield return www;
                        if (!string.IsNullOrEmpty(www.error))
                        {
                            Debug.LogError("Authentication Query Failed - " + www.error);
                            if (!AuthRequired)
                            {
                                m_Connected = true;
                                if (ButtonAnimator != null)
                                {
                                    ButtonAnimator.SetBool("Connected", true);
                                }
                            }
                            m_Authenticated = false;
                        }
                        else
                        {
                            Debug.Log("Authentication Response Received");
                            XmlDocument doc = new XmlDocument();
                            doc.LoadXml(www.text);
                            XmlNodeList XnL = doc.GetElementsByTagName("error");
                            if (XnL.Count > 0)
                            {
                                Debug.LogError("Authentication Failed");
                                if (!AuthRequired)
                                {
                                    m_Connected = true;
                                    if (ButtonAnimator != null)
                                    {
                                        ButtonAnimator.SetBool("Connected", true);
                                    }
                                }
                                m_Authenticated = false;
                            }
                            else
                            {
                                // Only a reply carrying <authcode> marks the session authenticated
                                // and starts ConnectionComplete.
                                XnL = doc.GetElementsByTagName("authcode");
                                if (XnL.Count > 0)
                                {
                                    m_Connected = true;
                                    if (ButtonAnimator != null)
                                    {
                                        ButtonAnimator.SetBool("Connected", true);
                                    }
                                    m_Authenticated = true;
                                    m_AuthCode = XnL[0].InnerText;
                                    ConnectionComplete();
                                }
                                // Rights are reset on every reply without an <error> element.
                                // "builder" allows editing, "admin" adds admin rights, and any
                                // other level gives neither.
                                m_CanEdit = false;
                                m_Admin = false;
                                XnL = doc.GetElementsByTagName("level");
                                if (XnL.Count > 0)
                                {
                                    if (XnL[0].InnerText == "builder")
                                    {
                                        m_CanEdit = true;
                                        m_Admin = false;
                                    }
                                    if (XnL[0].InnerText == "admin")
                                    {
                                        m_CanEdit = true;
                                        m_Admin = true;
                                    }
                                }
                            }
                        }
                    }
                    else 
                    { 
                        // With no username on a server that needs a login, the status stays
                        // authrequired and m_Connected stays false until Connect is called again
                        // with credentials.
                        if (AuthRequired)
                        {
                            m_ConStatus = ConnectionStatus.authrequired;
                        }
                        else
                        {
                            Debug.Log("Authorisation Not Required - Connection Successful!");
                            m_Connected = true;
                            if (ButtonAnimator != null)
                            {
                                ButtonAnimator.SetBool("Connected", true);
                            }
                            ConnectionComplete();
                        }
                    }

                }
                else
                {
                    // The button shows connected while m_Connected stays false. A later call that
                    // points at one site, for example through ConnectSite, continues the
                    // connection.
                    m_ConStatus = ConnectionStatus.selecting;
                    Debug.Log("User needs to select a site before continuing...");
                    if (ButtonAnimator != null)
                    {
                        ButtonAnimator.SetBool("Connected", true);
                    }
                }
            }
			// Runs whenever /api/connect answered, even if parsing failed. CollabUI must be
			// assigned, and it is enabled with the current group, username and address.
			CollabUI.DefaultGroup = CollabGroup;
			CollabUI.Username = Username;
            CollabUI.ARDIServer = WebURL;
            CollabUI.enabled = true;
		}
    }

    /// <summary>
    /// Starts both follow-up requests at once, and they finish independently in any order.
    /// </summary>
    private void ConnectionComplete()
    {
        StartCoroutine(RequestSystemConfig());
        StartCoroutine(GetPersistentData());
    }


    public string Sign(string URL)
    {
        if (m_AuthCode != null && m_AuthCode != string.Empty)
        {
            int pos = URL.IndexOf('?');
            if (pos == -1)
            {
                URL = URL + "?apicode=" + m_AuthCode;
            }
            else
            {
                URL = URL + "&apicode=" + m_AuthCode;
            }
        }
        return URL;
    }

    public bool ConnectionChanged = false;

    /// <summary>
    /// Sets ConnectionChanged when the target differs from the current WebServerURL. The empty
    /// default also counts as a change unless WebServerURL is empty.
    /// </summary>
    public void Reconnect(string Server = "")
    {
        if (Server != WebServerURL)
        {
            ConnectionChanged = true;
        }
        Connect(Server);
    }

    private Coroutine ConnectionCR;

    /// <summary>
    /// Only one connection attempt runs at a time, because a running ConnectToServer is stopped
    /// before a new one starts. An empty or blank Server reconnects to the current address.
    /// </summary>
    public void Connect(string Server = "")
    {
        Quiet = false;
        Server = Server.Trim();
        if (Server != string.Empty)
        {
            ConnectNamedServer(Server);
        }
        if (ConnectionCR != null)
        {
            StopCoroutine(ConnectionCR);
        }
        ConnectionCR = StartCoroutine(ConnectToServer());
    }

    /// <summary>
    /// Works like Connect but sets Quiet, so the address is neither saved as the last server nor
    /// added to the recent list. Server is not trimmed here.
    /// </summary>
    public void ConnectSite(string Server = "")
    {
        Quiet = true;
        if (Server != string.Empty)
        {
            ConnectNamedServer(Server);
        }
        if (ConnectionCR != null)
        {
            StopCoroutine(ConnectionCR);
        }
        ConnectionCR = StartCoroutine(ConnectToServer());
    }

    /// <summary>
    /// Waits for the discovery thread, so destruction can block until the UDP receive times out.
    /// </summary>
    private void OnDestroy()
    {
        if (MonitorThread != null)
        {
            MonitorThread.Join();
        }
    }

    public UnityEvent OnConnected = new UnityEvent();

	/// <summary>
	/// Refilled by LoadSystemConfig once ConnectionComplete has run, and read through
	/// GetPropertyFromName and GetRelationshipFromName.
	/// </summary>
	public List<Prop> ARDIProperties = new List<Prop>();
	public List<Rel> ARDIRelationships = new List<Rel>();

	public class Subsite
    {
        public string URL;
        public string Name;
        public Subsite(string U, string N)
        {
            URL = U;
            Name = N;
        }

    }

	/// <summary>
	/// The body is parsed even when the request failed. LoadSystemConfig then catches the parse
	/// error, and both lists are left empty.
	/// </summary>
	private IEnumerator RequestSystemConfig()
    {
        WWW www = new WWW("http://" + WebURL + "/api/getconfiguration");
        yield return www;
        LoadSystemConfig(www.text);
        Debug.Log("System Configuration Successfully Loaded.");
    }

	public class Prop
	{
		public string Name;
        public int ID;
        public string Type;
        public bool AreaOfEffect;
        public bool Energy;
	}

	public class Rel
	{
		public string Name;
		public int ID;
		public Color Colour = Color.white;
		public string Upstream;
		public string Downstream;
		public string Style;
	}

    /// <summary>
    /// Compares S with each name and each decimal ID in list order and returns the first hit. "7"
    /// finds the entry with ID 7 unless an earlier one is named "7", and null is returned when
    /// nothing matches.
    /// </summary>
    public Rel GetRelationshipFromName(string S)
    {
        foreach(Rel R in ARDIRelationships)
        {
            if (R.Name == S)
            {
                return R;
            }
            if (R.ID.ToString() == S)
            {
                return R;
            }
        }
        return null;
    }

	/// <summary>
	/// Same lookup as GetRelationshipFromName, over the properties: first match by name or ID,
	/// otherwise null.
	/// </summary>
	public Prop GetPropertyFromName(string S)
	{
		foreach(Prop P in ARDIProperties)
		{
            if (P.Name == S)
            {
                return P;
            }
            if (P.ID.ToString() == S)
            {
                return P;
            }
        }
        return null;
	}

	/// <summary>
	/// Clears both lists before parsing, so a parse error partway through leaves only the entries
	/// read so far. Each property needs name, type and id attributes, and each relationship needs
	/// id, name, upname, downname and type.
	/// </summary>
	private void LoadSystemConfig(string S)
    {
		Debug.Log(S);
		XmlDocument D = new XmlDocument();
        ARDIProperties.Clear();
        ARDIRelationships.Clear();
		try
		{
            D.LoadXml(S);
            XmlNodeList XnL = D.GetElementsByTagName("property");
            foreach (XmlNode N in XnL)
            {
                Prop P = new Prop();
                P.Name = N.Attributes["name"].Value;
                P.Type = N.Attributes["type"].Value;
                P.ID = int.Parse(N.Attributes["id"].Value);
                // Only the presence of energy or aoe matters. Their values are ignored.
                XmlAttribute XA = (XmlAttribute)N.Attributes.GetNamedItem("energy");
                if (XA != null)
                {
                    P.Energy = true;
                }
                XA = (XmlAttribute)N.Attributes.GetNamedItem("aoe");
                if (XA != null)
                {
                    P.AreaOfEffect = true;
                }
                ARDIProperties.Add(P);
            }
            XnL = D.GetElementsByTagName("relationship");
            foreach (XmlNode N in XnL)
			{
                Rel R = new Rel();
                R.ID = int.Parse(N.Attributes["id"].Value);
                R.Name = N.Attributes["name"].Value;
                R.Upstream = N.Attributes["upname"].Value;
                R.Downstream = N.Attributes["downname"].Value;
                R.Style = N.Attributes["type"].Value;
                // Colour is optional and stays white when it is absent.
                XmlAttribute xA = (XmlAttribute)N.Attributes.GetNamedItem("colour");
                if (xA != null)
                {
                    R.Colour = HexToRGB(xA.Value);

                }
                ARDIRelationships.Add(R);
            }
            // Also hands every <properties> element to the PropertyDisplay on the DataCore object.
            DataCore.GetCore().GetComponent<PropertyDisplay>().LoadFromXML(D.GetElementsByTagName("properties"));
		}
		catch (Exception e)
		{
			Debug.Log("Exception - " + e.Message + " / " + e.StackTrace);
		}
    }

    /// <summary>
    /// Returns the single hex digit for 0 to 15. Any other value throws IndexOutOfRangeException.
    /// </summary>
    private string GetHex(int val)
    {
        string Digits = "0123456789ABCDEF";
        string S = string.Empty + Digits[val];
        return S;
    }

    /// <summary>
    /// Accepts upper or lower case. Any other character reads as 0.
    /// </summary>
    private int HexToInt(char hex)
    {
        switch (hex)
        {
            case '0': return 0;
            case '1': return 1;
            case '2': return 2;
            case '3': return 3;
            case '4': return 4;
            case '5': return 5;
            case '6': return 6;
            case '7': return 7;
            case '8': return 8;
            case '9': return 9;
            case 'A': return 10;
            case 'a': return 10;
            case 'B': return 11;
            case 'b': return 11;
            case 'C': return 12;
            case 'c': return 12;
            case 'D': return 13;
            case 'd': return 13;
            case 'E': return 14;
            case 'e': return 14;
            case 'F': return 15;
            case 'f': return 15;
        }
        return 0;
    }

    /// <summary>
    /// Reads RRGGBB with an optional leading '#', and an empty string gives white. "#FF8000" gives
    /// r = (15 + 15*16)/255 = 1, g = (0 + 8*16)/255 ≈ 0.50 and b = 0. Fewer than six digits throws,
    /// and alpha is always 1.
    /// </summary>
    private Color HexToRGB(string color)
    {
        if (color == string.Empty)
        {
            color = "FFFFFF";
        }
        if (color[0] == '#')
        {
            color = color.Substring(1);
        }
        float r = (HexToInt(color[1]) + HexToInt(color[0]) * 16f) / 255f;
        float g = (HexToInt(color[3]) + HexToInt(color[2]) * 16f) / 255f;
        float b = (HexToInt(color[5]) + HexToInt(color[4]) * 16f) / 255f;

        return new Color() { r = r, g = g, b = b, a = 1f };
    }

    public Texture2D StatusBackground;
    public Texture2D StatusForeground;
    public Texture2D StatusWaiting;
    public Texture2D StatusUpdates;

    private float UpdateRot = 0f;
    private float WaitingRot = 0f;

    private DynamicServerSource DSS;
}
