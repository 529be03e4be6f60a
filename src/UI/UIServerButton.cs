/*
 * Row buttons for ServerBrowser. OpenServer calls Reconnect when already connected and Connect
 * otherwise, then closes the browser. DeleteServer removes entries matching ServerURL and rebuilds
 * the list.
 */
using UnityEngine;

public class UIServerButton : MonoBehaviour
{
    public ServerBrowser Brw;

    public string ServerURL = string.Empty;

    public void OpenServer()
    {
        ARDIServer Srv = DataCore.GetCore().GetComponent<ARDIServer>();
        if (Srv.Connected)
        {
            Srv.Reconnect(ServerURL);
        }
        else
        {
            Srv.Connect(ServerURL);
        }
        Brw.CloseBrowser();
    }

    public void DeleteServer()
    {
        Brw.RemoveServer(ServerURL);
        Brw.RefreshList();
    }
}
