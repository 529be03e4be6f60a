/*
 * Shows the ARDI server's connection status in a panel and decides when that panel opens or
 * closes. Every frame, Update maps each Srv.Connection state to a status text and opens the site
 * list when the state first turns to selecting. On a new connection it either starts a five-second
 * license wait or refreshes the server list, opens the server button and closes itself. Other code
 * reaches the single registered instance through static SetMessage and GetMessage, which store a
 * construction message that keeps the panel open with that text until it is cleared. NewConnection
 * makes the connect handling run once per connection, and WarningTimer drives the license wait.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConnectionDetails : UITransition
{
    public UITransition ServerList;
    public UITransition ServerButton;
    public UITransition SiteList;
    public string ConstructionMessage = string.Empty;
    /// <summary>
    /// The previous frame's status, compared in Update so the site list opens only on the frame the
    /// state changes to selecting.
    /// </summary>
    private ARDIServer.ConnectionStatus m_LastStatus = ARDIServer.ConnectionStatus.failed;
    public Text Status;
    public GameObject BlockoutObject;
    /// <summary>
    /// Set in Start to the most recently started instance; until then SetMessage does nothing and
    /// GetMessage returns an empty string.
    /// </summary>
    private static ConnectionDetails Master = null;
    private ARDIServer Srv;
    public string SampleServer;
    /// <summary>
    /// Time.time at which the license wait began, or -1 while no wait is running.
    /// </summary>
    private float WarningTimer = -1.0f;
    /// <summary>
    /// True until the connected handling has run; every non-connected state except selecting sets
    /// it back to true.
    /// </summary>
    private bool NewConnection = true;
    public GameObject ServerListButton;


    public static void SetMessage(string Msg)
    {
        if (Master != null)
            Master.HideConstruction(Msg);
    }

    public static string GetMessage()
    {
        if (Master != null)
            return Master.ConstructionMessage;

        return string.Empty;
    }
	
    /// <summary>
    /// An empty message completes a pending connection the same way Update does; any other text
    /// shows the blockout and opens the panel.
    /// </summary>
    public void HideConstruction(string Msg)
    {
        ConstructionMessage = Msg;
        if (Msg == string.Empty)
        {
            // If the server is not connected, an empty message only clears the stored text and
            // leaves the panel as it is.
            if (Srv.Connection == ARDIServer.ConnectionStatus.connected)
            {
                if (NewConnection)
                {
                    // A license_error setting starts the countdown that Update displays, and the
                    // connection stays unhandled until it runs out.
                    if (Srv.Settings.ContainsKey("license_error"))
                    {
                        ConstructionMessage = "License Exceeded - Please Wait";
                        Status.text = "License Exceeded - Please Wait";
                        WarningTimer = Time.time;
                    }
                    else
                    {
                        Status.text = "Connected";

                        ServerBrowser b = ServerList.GetComponent<ServerBrowser>();
                        b.RefreshList();

                        ServerButton.OpenUI();   //then ensure that the button is open

                        Debug.Log("Closing UI!");
                        CloseUI();  //we want the last opened UI to remain visible, and be restorable when we switch editing modes.
                        NewConnection = false;
                    }
                }

                // Closes the panel on every connected call, including when the connection was
                // already handled.
                CloseUI();
            }
        }
        else
        {
            // OpenUI is called only when the blockout was hidden beforehand, so later messages
            // just replace the text.
            bool PriorState = true;

            if (!BlockoutObject.activeInHierarchy)
                PriorState = false;

            BlockoutObject.SetActive(true);

            Status.text = ConstructionMessage;
            

            if (!PriorState)
                OpenUI();
        }
    }

    void Start()
    {
        Master = this;
        Srv = DataCore.GetCore().GetComponent<ARDIServer>();        
        Status.text = "Searching For ARDI Servers";
        
        if (ConstructionMessage != string.Empty)
            BlockoutObject.SetActive(true);
    }

    protected override bool Restore()
    {
        // Answers false while connected, after setting the text to Connected!, and true for every
        // other status.
        Debug.Log("Checking To See If I Should Restore This!");
        if (Srv.Connection == ARDIServer.ConnectionStatus.connected)
        {
            Status.text = "Connected!";
            return false;
        }
        return true;
    }

    public void LoadSampleServer()
    {
        Srv.Connect(SampleServer);
        CloseUI();
    }

    void Update()
    {
        // The text shows whole seconds left: after 2.3 s it reads (int)(5 - 2.3) = 2.
        if (WarningTimer > -1)
        {
            float dOut = Time.time - WarningTimer;
            string DisOut = ((int)(5.0f - dOut)).ToString();
            Status.text = "License Exceeded - Wait " + DisOut + " Seconds";

            // After five seconds the plain connection steps run, and the timer goes back to -1 so
            // this branch stops.
            if (dOut > 5.0f)
            {
                ConstructionMessage = string.Empty;
                Status.text = "Connected";

                ServerBrowser b = ServerList.GetComponent<ServerBrowser>();
                b.RefreshList();

                ServerButton.OpenUI();   //then ensure that the button is open

                Debug.LogError("Closing UI!");
                CloseUI();  //we want the last opened UI to remain visible, and be restorable when we switch editing modes.
                NewConnection = false;
                WarningTimer = -1;
            }
        }
        else
        {
            if (Srv.Connection == ARDIServer.ConnectionStatus.disconnected)
            {
                Status.text = "No ARDI Connection Available";
                NewConnection = true;
            }

            if (Srv.Connection == ARDIServer.ConnectionStatus.searching)
            {
                Status.text = "Searching for Local ARDI Servers";
                NewConnection = true;
            }

            if (Srv.Connection == ARDIServer.ConnectionStatus.connecting)
            {
                Status.text = "Connecting To " + Srv.WebURL;
                NewConnection = true;
            }

            if (Srv.Connection == ARDIServer.ConnectionStatus.failed)
            {
                Status.text = "Failed To Connect To " + Srv.WebURL;
                NewConnection = true;
            }

            if (Srv.Connection == ARDIServer.ConnectionStatus.badversion)
            {
                Status.text = "Your ARDI server requires an upgrade";
                NewConnection = true;
            }

            // This state leaves NewConnection unchanged; the site list is refreshed and placed in
            // front only on the frame the state changes.
            if (Srv.Connection == ARDIServer.ConnectionStatus.selecting)
            {
                Status.text = "You need to choose a site";
                if (m_LastStatus != Srv.Connection)
                {
                	SiteBrowser b = SiteList.GetComponent<SiteBrowser>();
                	b.RefreshList();

                    SiteList.OpenUI();
                    OverrideUI(SiteList);
                }
            }


            if (Srv.Connection == ARDIServer.ConnectionStatus.authrequired)
            {
                Status.text = "This Server Requires Authentication";
                NewConnection = true;
            }

            if (Srv.Connection == ARDIServer.ConnectionStatus.connected)
            {
                if (NewConnection)
                {
                    // A stored construction message takes priority over the connected handling,
                    // and NewConnection then stays true.
                    if (ConstructionMessage == string.Empty)
                    {
                        if (Srv.Settings.ContainsKey("license_error"))
                        {
                            Status.text = "License Exceeded - Please Wait";
                            WarningTimer = Time.time;
                        }
                        else
                        {
                            Status.text = "Connected";

                        	ServerBrowser b = ServerList.GetComponent<ServerBrowser>();
                        	b.RefreshList();

                            ServerButton.OpenUI();   //then ensure that the button is open

                            Debug.LogError("Closing UI!");
                            CloseUI();  //we want the last opened UI to remain visible, and be restorable when we switch editing modes.
                            NewConnection = false;
                        }
                    }
                    else
                    {
                        // While the license countdown runs, the text is left alone; the message
                        // Asset Required closes the panel, and any other message opens it.
                        if (WarningTimer == -1)
                        {
                            Status.text = ConstructionMessage;

                            if (ConstructionMessage == "Asset Required")
                                CloseUI();
                            else
                                if (ConstructionMessage != string.Empty)
                                OpenUI();
                        }
                    }
                }
            }
        }

        // Stored after all the checks so the next frame can detect a change of status; UIUpdate is
        // then called once per frame.
        m_LastStatus = Srv.Connection;
        UIUpdate();
    }

    /// <summary>
    /// Puts the server list in front of this panel and opens it.
    /// </summary>
    public void OpenList()
    {
        OverrideUI(ServerList);
        ServerList.OpenUI();
    }

    public void Cancel()
    {
        CloseUI();
    }
}
