using System.Collections;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;
using System;

public class ServerStatus : UITransition
{
    public float UpdateMinutes = 10;
    public string ClientName;
    public int BuildNo;
    public string Version;

    public UITransition ServerList;
    public UITransition ConDetails;

    private string PreviousServer = string.Empty;

    public Text VersionText;
    private ARDIServer Srv;
    private float UpdateCheckTimer;

    public GameObject NewVersion;
    public void OpenServerList()
    {
        ServerList.OpenUI();
        OverrideUI(ServerList);
    }

    // Use this for initialization
    void Start()
    {
        Srv = DataCore.GetCore().GetComponent<ARDIServer>();
        UpdateCheckTimer = UpdateMinutes * 60.0f;
        VersionText.text = Version + " " + BuildNo;
    }

    private IEnumerator UpdateCheck()
    {
        string Platform = "win64";
#if UNITY_EDITOR
        Platform = "linux";
#elif UNITY_STANDALONE
        Platform = "win64";
#endif
        Debug.Log("Checking For Client Updates: http://" + Srv.WebURL + "/clients?platform=" + Platform + "&client=" + ClientName);
        WWW Query = new WWW("http://" + Srv.WebURL + "/clients?platform=" + Platform + "&client=" + ClientName);
        yield return Query;
        if (string.IsNullOrEmpty(Query.error))
        {
            NewVersion.SetActive(false);
            string Response = Query.text;
            XmlDocument Doc = new XmlDocument();
            Doc.XmlResolver = null;
            Doc.LoadXml(Response);
            XmlNodeList QueryStatus = Doc.GetElementsByTagName("client");
            foreach (XmlNode QueryNode in QueryStatus)
            {
                int OnlineBuild = int.Parse(QueryNode.Attributes["build"].Value);
                if (OnlineBuild > BuildNo)
                {
                    //There is a new client!
                    NewVersion.SetActive(true);
                    URLButton B = NewVersion.GetComponent<URLButton>();
                    B.URL = QueryNode.InnerText;
                }
            }
        }
    }
    // Update is called once per frame
    void Update()
    {
        if(Srv.WebServerURL != PreviousServer)
        {
            UpdateCheckTimer = UpdateMinutes * 60.0f;
            PreviousServer = Srv.WebServerURL;
        }
        UpdateCheckTimer += Time.deltaTime;
        if (UpdateCheckTimer >= UpdateMinutes * 60.0f)
        {
            UpdateCheckTimer = 0;
            if (Srv.WebServerURL != string.Empty)
            {
                StartCoroutine(UpdateCheck());
            }
        }
        if(Srv.Connection != ARDIServer.ConnectionStatus.connected )
        {
            if(IsForeground && !ConDetails.IsOpen)
            {
                ConDetails.OpenUI();
                OverrideUI(ConDetails);
            }
        }
        UIUpdate();
    }

    protected override void UIIn()
    {
        transform.GetChild(0).gameObject.SetActive(true);
    }

    protected override void UIClose()
    {
        transform.GetChild(0).gameObject.SetActive(false);
    }

    protected override void UIOverride()
    {
        transform.GetChild(0).gameObject.SetActive(false);
    }

    protected override void UIRestore()
    {
        transform.GetChild(0).gameObject.SetActive(true);
    }
}
