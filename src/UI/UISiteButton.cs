using UnityEngine;

public class UISiteButton : MonoBehaviour
{
    public SiteBrowser Brw;

    public string ServerURL = string.Empty;

    public void OpenServer()
    {   
        Debug.Log("Opening Site: "+ServerURL);
        ARDIServer Srv = DataCore.GetCore().GetComponent<ARDIServer>();
        Srv.ConnectSite(ServerURL);
        Brw.CloseBrowser();
    }
}
