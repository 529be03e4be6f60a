/*
 * Lists the sub-sites currently held by the ARDIServer component as buttons. Each button's URL is
 * built from the server's web URL, "/s/" and the sub-site path, with credentials in front when a
 * username is set. Rows are clones of an inactive template stacked 46 units apart, and the content
 * area grows once there are more than four rows. Building the list is skipped at start and on
 * opening while the server is loading from parameters.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SiteBrowser : UITransition
{
    public ConnectionDetails StatusUI;

    public GameObject ServerList;
    public GameObject ServerButton;

    public bool LoadingFromParameter=false;

    string[] RecentAddresses;

    // Use this for initialization
    void Start()
    {
        ARDIServer Srv = DataCore.GetCore().GetComponent<ARDIServer>();
        // While the server is loading from parameters, the template is neither hidden nor used to
        // build a list at start.
        if (!Srv.LoadingFromParameters)
        {
            ServerButton.SetActive(false);
            RefreshList();
        }
    }

    public void RefreshList()
    {
        Debug.Log("Refreshing List...");
        ARDIServer Srv = DataCore.GetCore().GetComponent<ARDIServer>();
        for (int i = ServerList.transform.childCount - 1; i >= 0; i--)
        {
            GameObject child = ServerList.transform.GetChild(i).gameObject;
            if (child != ServerButton)
            {
                Destroy(child);
            }
        }

        float Offset = 0;
        if (Srv.SubSites != null)
        {
            foreach (ARDIServer.Subsite Record in Srv.SubSites)
            {
                GameObject NewButton = Instantiate(ServerButton) as GameObject;
                NewButton.transform.SetParent(ServerList.transform, false);

                RectTransform NewRect = NewButton.GetComponent<RectTransform>();
                NewRect.transform.GetChild(0).gameObject.GetComponent<Text>().text = Record.Name;
                UISiteButton B = NewButton.GetComponent<UISiteButton>();
                // For example, web URL "host" and sub-site "a" give "host/s/a"; with username "u"
                // and password "p" this becomes "u:p@host/s/a".
                B.ServerURL = Srv.WebURL+"/s/"+Record.URL;
                if(Srv.Username != string.Empty)
                {
                    B.ServerURL = Srv.Username + ":" + Srv.Password + "@" + B.ServerURL;
                }
                NewButton.SetActive(true);
                if (Offset != 0)
                {
                    NewButton.transform.localPosition = new Vector3(0, -Offset * 46) + NewButton.transform.localPosition;
                }
                Offset++;
            }
        }

        if (Offset > 4)
        {
            RectTransform R = ServerList.GetComponent<RectTransform>();
            R.sizeDelta = new Vector2(0, (Offset-4) * 46);
            ScrollRect S = ServerList.transform.parent.GetComponent<ScrollRect>();
            S.verticalNormalizedPosition = 1;
        }
    }

    /// <summary>
    /// Returning early skips both the rebuild and the base class's "In" animation, although OpenUI
    /// still marks the panel as open afterwards.
    /// </summary>
    protected override void UIIn()
    {
        ARDIServer Srv = DataCore.GetCore().GetComponent<ARDIServer>();
        if (Srv.LoadingFromParameters)
            return;
        RefreshList();
        base.UIIn();
    }

    protected override void UIRestore()
    {
        RefreshList();
        base.UIRestore();
    }

    public void CloseBrowser()
    {
        CloseUI();
    }
}
