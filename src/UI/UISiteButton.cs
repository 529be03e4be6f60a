/*
 * Connects to the sub-site URL through ConnectSite and closes the browser.
 */
using UnityEngine;

public class UISiteButton : MonoBehaviour
{
    public SiteBrowser Brw;

    public string ServerURL = string.Empty;

    public void OpenServer()
    {   
        // Logs only the part after the last '@', which leaves out any "user:password@" prefix.
        Debug.Log("Opening Site: "+ServerURL.Substring(ServerURL.LastIndexOf('@') + 1));
        ARDIServer Srv = DataCore.GetCore().GetComponent<ARDIServer>();
        Srv.ConnectSite(ServerURL);
        Brw.CloseBrowser();
    }
}
