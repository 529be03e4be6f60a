/*
 * Stores this button's asset ID as the server's environment asset, fires the server's OnConnected
 * event, then closes and deactivates the asset browser.
 */
using UnityEngine;

public class UIAssetButton : MonoBehaviour
{
    public int ARDIID;
    public AssetBrowser Brw;

	public void SelectAsset()
    {
        ARDIServer Srv = DataCore.GetCore().GetComponent<ARDIServer>();
        Srv.EnvironmentAsset = ARDIID;
        Srv.OnConnected.Invoke();
        Brw.CloseBrowser();
        Brw.gameObject.SetActive(false);
    }
}
