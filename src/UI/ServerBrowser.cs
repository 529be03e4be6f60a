/*
 * Keeps a list of recently used servers in PlayerPrefs: "ServerNameCount" holds the count, and
 * "AddressList0", "AddressList1" and so on hold entries of the form address or address|display
 * name. RefreshList reads the list, drops duplicate addresses, writes back a compacted list if any
 * were dropped, and rebuilds the scroll view from clones of two inactive template buttons.
 * NameServer renames or appends an entry, and RemoveServer deletes entries by name or address;
 * both rewrite the stored list. The list is rebuilt whenever the panel opens or comes back to the
 * foreground.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ServerBrowser : UITransition
{
    /// <summary>
    /// Panel that AddServer opens; it must carry a UITransition component.
    /// </summary>
    public GameObject AddServerUI;
    public ConnectionDetails StatusUI;

    public GameObject ServerList;
    /// <summary>
    /// ServerButton and DeleteButton are inactive templates. RefreshList clones them for each row
    /// and leaves them in place when it clears the old rows.
    /// </summary>
    public GameObject ServerButton;
    public GameObject DeleteButton;

    /// <summary>
    /// Working copy of the stored entries. It is null when the stored count is zero, and after
    /// duplicates are dropped in RefreshList it can hold null slots at the end.
    /// </summary>
    string[] RecentAddresses;

    public void QuitApp()
    {
        Application.Quit();
    }

    // Use this for initialization
    void Start ()
    {
        // The templates are hidden so that only their clones show up as list rows.
        ServerButton.SetActive(false);
        DeleteButton.SetActive(false);
        RefreshList();
    }

    public void ToggleConfig()
    {
    }

    public void RefreshList()
    {
        Debug.Log("Refreshing List...");
        // A leftover "Connection Cancelled" status is cleared when the list is shown again; any
        // other status message is left as it is.
        if (ConnectionDetails.GetMessage() == "Connection Cancelled")
        {
            ConnectionDetails.SetMessage(string.Empty);
        }

        string NameCount = PlayerPrefs.GetString("ServerNameCount", "0");
        // int.Parse throws if the stored count is not numeric.
        int ServerCount = int.Parse(NameCount);
        if (ServerCount == 0)
        {
            RecentAddresses = null;
        }
        else
        {
            // The array is sized for the stored count. Slots at and after ResultCount stay null
            // when duplicates are skipped, which is why the later loops skip null entries.
            RecentAddresses = new string[ServerCount];
        }
        Debug.Log("There are " + NameCount + " Server Names!");
        int ResultCount = 0;
        for (int i = 0; i < ServerCount; i++)
        {
            string StoredAddress = PlayerPrefs.GetString("AddressList" + i, string.Empty);
            bool AlreadyListed = false;
            // Only entries already kept (indices below ResultCount) are non-null here. The whole
            // stored string is compared with each kept entry's address part, either exactly or
            // after ":80" is removed from the kept one. For example, with "host:80|Lab" already
            // kept, a stored "host" is dropped because "host:80" becomes "host".
            foreach (string AddRec in RecentAddresses)
            {
                if (AddRec == null)
                    continue;
                string[] Rec = AddRec.Split('|');
                string CuServer = Rec[0];
                if (StoredAddress == CuServer)
                {
                    AlreadyListed = true;
                    break;
                }
                if (CuServer.Replace(":80", string.Empty) == StoredAddress)
                {
                    AlreadyListed = true;
                    break;
                }
            }

            if (AlreadyListed)
                continue;

            RecentAddresses[ResultCount] = StoredAddress;
            ResultCount++;
        }

        // The list is rewritten only when something was dropped. Keys at index ResultCount and
        // above stay in PlayerPrefs, but they are ignored because the count now stops before them.
        if (ResultCount != ServerCount)
        {
            PlayerPrefs.SetString("ServerNameCount", ResultCount.ToString());
            for (int i = 0; i < ResultCount; i++)
            {
                 PlayerPrefs.SetString("AddressList" + i, RecentAddresses[i]);
            }
        }
        // Clears rows from any earlier refresh, keeping only the two templates.
        for (int i = ServerList.transform.childCount - 1; i >= 0; i--)
        {
            GameObject child = ServerList.transform.GetChild(i).gameObject;
            if (child != ServerButton && child != DeleteButton)
            {
                Destroy(child);
            }
        }

        float Offset = 0;
        if (RecentAddresses != null)
        {
            foreach (string Record in RecentAddresses)
            {
                if (Record == null)
                    continue;
                GameObject NewButton = Instantiate(ServerButton) as GameObject;
                GameObject NewDeleteButton = Instantiate(DeleteButton) as GameObject;
                NewButton.transform.SetParent(ServerList.transform, false);
                NewDeleteButton.transform.SetParent(ServerList.transform, false);
                // The row label is the address alone. When a non-empty name follows the "|", the
                // label becomes "name ( address )", with everything from "/s/" onward cut from the
                // address. For example, "host/s/site|Main" shows as "Main ( host )".
                string[] Rec = Record.Split('|');
                string Name = Rec[0];
                if (Rec.Length > 1)
                {
                    if (Rec[1] != string.Empty)
                    {
                        Name = Rec[1];
                        string Subname = Rec[0];
                        int slash = Subname.IndexOf("/s/");
                        if (slash != -1)
                        {
                            Subname = Subname.Substring(0,slash);
                        }
                        Name = Name + " ( " + Subname + " )";
                    }
                }
                RectTransform NewRect = NewButton.GetComponent<RectTransform>();
                NewRect.transform.GetChild(0).gameObject.GetComponent<Text>().text = Name;
                UIServerButton B = NewButton.GetComponent<UIServerButton>();
                // Both clones carry the address part only. RemoveServer matches against that
                // address when the delete button is used.
                B.ServerURL = Rec[0];
                NewButton.SetActive(true);
                B = NewDeleteButton.GetComponent<UIServerButton>();
                B.ServerURL = Rec[0];
                NewDeleteButton.SetActive(true);
                // Each row sits 46 units below the previous one, and the first row keeps the
                // template's position. The third row (Offset 2), for example, moves down 92.
                if (Offset != 0)
                {
                    NewButton.transform.localPosition = new Vector3(0, -Offset * 46) + NewButton.transform.localPosition;
                    NewDeleteButton.transform.localPosition = new Vector3(0, -Offset * 46) + NewDeleteButton.transform.localPosition;
                }
                Offset++;
            }
        }

        // Beyond four rows, the content height grows by 46 per extra row and the scroll view jumps
        // to the top. With six rows, for example, the height becomes 92.
        if (Offset > 4)
        {
            RectTransform R = ServerList.GetComponent<RectTransform>();
            R.sizeDelta = new Vector2(0, (Offset-4) * 46);
            ScrollRect S = ServerList.transform.parent.GetComponent<ScrollRect>();
            S.verticalNormalizedPosition = 1;
        }
    }

    /// <summary>
    /// The address is normalised by removing ":80". Every stored entry whose address, or whose
    /// name, equals the normalised address is renamed in place. If nothing matched, a new
    /// "address|name" entry is appended.
    /// </summary>
    public void NameServer(string Address, string Name)
    {
        string NameCount = PlayerPrefs.GetString("ServerNameCount", "0");
        int ServerCount = int.Parse(NameCount);
        Debug.Log("There are " + NameCount + " Server Names!");

        string AppServer = Address.Replace(":80", string.Empty);

        bool AlreadyListed = false;
        for(int i=0;i<ServerCount;i++)
        {
            string StoredAddress = PlayerPrefs.GetString("AddressList" + i, string.Empty);
            string[] Rec = StoredAddress.Split('|');
            if (Rec[0] == AppServer)
            {
                PlayerPrefs.SetString("AddressList" + i, Rec[0] + "|" + Name);
                AlreadyListed = true;
            }
            // Also matches an entry whose stored name equals the address; the stored address part
            // is kept and only the name is replaced.
            if (Rec.Length > 1)
            {
                if (Rec[1] == AppServer)
                {
                    PlayerPrefs.SetString("AddressList" + i, Rec[0] + "|" + Name);
                    AlreadyListed = true;
                }
            }
        }

        if (!AlreadyListed)
        {
            // Appending copies the existing entries, adds the new one at the end, then writes back
            // the count and every entry.
            string[] Newlist = new string[ServerCount + 1];
            for (int i = 0; i < ServerCount; i++)
            {
                Newlist[i] = PlayerPrefs.GetString("AddressList" + i, string.Empty);
            }

            Newlist[ServerCount] = AppServer + "|" + Name;
            RecentAddresses = Newlist;
            PlayerPrefs.SetString("ServerNameCount", RecentAddresses.Length.ToString());
            for (int i = 0; i < RecentAddresses.Length; i++)
            {
                PlayerPrefs.SetString("AddressList" + i, RecentAddresses[i]);
            }
        }

    }

    /// <summary>
    /// The list is rebuilt before the base class starts the opening animation.
    /// </summary>
    protected override void UIIn()
    {
        RefreshList();
        base.UIIn();
    }

    protected override void UIRestore()
    {
        Debug.Log("Restoring!");
        RefreshList();
        base.UIRestore();
    }

    public void CloseBrowser()
    {
        CloseUI();
    }

    /// <summary>
    /// Removes every entry whose shown name (the name if non-empty, otherwise the address) or whose
    /// address equals SName, then writes back the compacted list and its new count. Keys above the
    /// new count are left in PlayerPrefs but are no longer read.
    /// </summary>
    public void RemoveServer(string SName)
    {
        string NameCount = PlayerPrefs.GetString("ServerNameCount", "0");
        int ServerCount = int.Parse(NameCount);
        if (ServerCount == 0)
        {
            RecentAddresses = null;
        }
        else
        {
            RecentAddresses = new string[ServerCount];
        }

        for (int i = 0; i < ServerCount; i++)
        {
            RecentAddresses[i] = PlayerPrefs.GetString("AddressList" + i, string.Empty);
        }

        List<string> Results = new List<string>();
        for (int i = 0; i < RecentAddresses.Length; i++)
        {
            string CurName = RecentAddresses[i];
            string[] Rec = CurName.Split('|');
            CurName = Rec[0];
            if (Rec.Length > 1)
            {
                if (Rec[1] != string.Empty)
                {
                    CurName = Rec[1];
                }
            }
            if (CurName == SName)
            {
                continue;
            }
            if (SName == Rec[0])
            {
                continue;
            }
            Results.Add(RecentAddresses[i]);
        }
        RecentAddresses = Results.ToArray();
        PlayerPrefs.SetString("ServerNameCount", RecentAddresses.Length.ToString());
        for (int i = 0; i < RecentAddresses.Length; i++)
        {
            PlayerPrefs.SetString("AddressList" + i, RecentAddresses[i]);
        }
    }

    /// <summary>
    /// Marks this panel as overridden by the add-server panel, then opens it. UITransition.UIUpdate
    /// restores this panel once that panel is no longer open.
    /// </summary>
    public void AddServer()
    {
        UITransition nextUI = AddServerUI.GetComponent<UITransition>();
        OverrideUI(nextUI);
        nextUI.OpenUI();
    }
}
