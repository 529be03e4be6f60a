/*
 * Lists the environment assets an ARDI server offers, as buttons in a scrolling panel. Update
 * watches Srv.Connected. On each new connection it starts FetchEnvironmentAssets, which downloads
 * XML from the server's getenvironments endpoint and fills NodeList. Once LoadComplete is set,
 * Update builds the buttons with RefreshList and fires Srv.OnConnected. WasConnected and WasLoaded
 * make each of these steps run once per connection, and Cancel clears them and disconnects.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Xml;

public class AssetBrowser : UITransition
{
    private class InfoNode
    {
        public string Name;
        public int ID;
    }

    public ConnectionDetails StatusUI;
    public ServerBrowser ServerBrowse;
    public GameObject AssetList;
    public GameObject AssetButton;
    /// <summary>
    /// Filled by FetchEnvironmentAssets and read by RefreshList; it is cleared before each parse so
    /// a reconnect does not duplicate entries.
    /// </summary>
    List<InfoNode> NodeList = new List<InfoNode>();
    private ARDIServer Srv;
    private bool WasConnected;
    private bool WasLoaded;
    private bool LoadComplete;
    private string[] RecentAddresses;

    void Start()
    {
        Srv = DataCore.GetCore().GetComponent<ARDIServer>();
        AssetButton.SetActive(false);

    }



    void Update()
    {
        if (Srv.Connected)
        {
            // Runs on the first connected frame; resetting LoadComplete and WasLoaded here makes
            // the list load again on every reconnect.
            if (!WasConnected)
            {
                WasConnected = true;
                LoadComplete = false;
                WasLoaded = false;
                StartCoroutine(FetchEnvironmentAssets());
            }
            // The download finishes frames later, so buttons are built and OnConnected is invoked
            // only once LoadComplete has been set.
            if (!WasLoaded && LoadComplete)
            {
                RefreshList();
                Srv.OnConnected.Invoke();
                WasLoaded = true;
            }
        }
        else
        {
            WasConnected = false;
        }
    }

    IEnumerator FetchEnvironmentAssets()
    {
        WWW www = new WWW("http://" + Srv.WebURL + "/api/getenvironments");
        yield return www;

        Debug.Log("Loaded Environment Detail: " + www.text);
        XmlDocument Doc = new XmlDocument();
        try
        {
            Doc.LoadXml(www.text);
        }
        catch
        {
            Debug.LogError("Unable To Load Environment List");
            LoadComplete = false;
            gameObject.SetActive(false);
        }
        NodeList.Clear();

        // Each asset element needs an integer id attribute and a name attribute; int.Parse throws
        // on a non-numeric id.
        XmlNodeList Nd = Doc.GetElementsByTagName("asset");
        foreach (XmlNode Nn in Nd)
        {
            int id = int.Parse(Nn.Attributes["id"].Value);
            string _name = Nn.Attributes["name"].Value;

            InfoNode In = new InfoNode();
            In.ID = id;
            In.Name = _name;

            NodeList.Add(In);
        }

        LoadComplete = true;
    }

    public void RefreshList()
    {
        // Removes every button from the previous build and keeps only the AssetButton template.
        for (int i = AssetList.transform.childCount - 1; i >= 0; i--)
        {
            GameObject obj = AssetList.transform.GetChild(i).gameObject;
            if (obj != AssetButton)
                Destroy(obj);
        }

        float yp = 0;

        foreach (InfoNode In in NodeList)
        {
            GameObject obj = (GameObject)Instantiate(AssetButton);
            obj.transform.SetParent(AssetList.transform, false);
            obj.transform.GetChild(0).gameObject.GetComponent<Text>().text = In.Name;
            UIAssetButton assBtn = obj.GetComponent<UIAssetButton>();
            assBtn.ARDIID = In.ID;
            assBtn.Brw = this;


            obj.SetActive(true);

            // Rows sit 46 units apart below the template's position: the first row keeps it, and
            // the third is moved down by 2 * 46 = 92.
            if (yp != 0)
                obj.transform.localPosition = new Vector3(0, -yp * (46.0f), 0) + obj.transform.localPosition;

            yp += 1.0f;
        }

        // Four rows fit as laid out; with 6 rows the content's sizeDelta height becomes (6 - 4) *
        // 46 = 92 and the scroll jumps back to the top.
        if (yp > 4)
        {
            RectTransform rectTransform = AssetList.GetComponent<RectTransform>();

            rectTransform.sizeDelta = new Vector2(0, (yp - 4) * 46.0f);
            ScrollRect myRect = AssetList.transform.parent.GetComponent<ScrollRect>();
            myRect.verticalNormalizedPosition = 1.0f;
        }
    }

    protected override void UIIn()
    {
        ConnectionDetails.SetMessage(string.Empty); //This will ensure that the connection details will open automatically if we dont connect, and we open something.

        base.UIIn();  //and we'll do the regular in.
    }

    protected override void UIRestore()
    {
        Debug.Log("Restoring!");
        base.UIRestore();
    }

    /// <summary>
    /// Clearing both flags makes Update treat the next connection as new and fetch the list again.
    /// </summary>
    public void Cancel()
    {
        CloseUI();
        ConnectionDetails.SetMessage("Connection Cancelled");
        WasLoaded = false;
        WasConnected = false;
        Srv.Disconnect();
    }

    public void CloseBrowser()
    {
        CloseUI();
    }
}
