/*
 * Fetches the alerts for the current 360 scene from the server's web API, then parses the XML in
 * Update once the download has finished; the coroutine and Update hand off through two flags. For
 * each alert whose asset is found in the scene, it adds a SharedProperty holding the alert's name
 * and state and registers it with DynamicServerSource. If the asset has no AlertPulse among its
 * children yet, it also places an alert icon under the first child of the asset's Indicator.
 * GenerateAlerts removes the current icons and starts a new fetch; ToggleAlerts shows or hides
 * every icon.
 */
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AlertHandler : MonoBehaviour
{
    string responseFromServer = string.Empty;
    public Scene360 Scene;

    public GameObject AlertIcon;

    /// <summary>
    /// AlertsRecieved is set by the coroutine; Update parses only while CheckingForAlerts is also
    /// set.
    /// </summary>
    bool AlertsRecieved = false;
    bool CheckingForAlerts = false;

    public List <Alert> Alerts;
    public bool AlertsEnabled = true;

    /// <summary>
    /// Pairs an alert icon with the scene object it belongs to, so the icons can be toggled and
    /// destroyed later.
    /// </summary>
    public class Alert
    {
        public GameObject Target;
        public GameObject Icon;
    }

    void Start()
    {
        Alerts = new List<Alert>();
    }

    IEnumerator GetAlerts()
    {
        
        ARDIServer Srv = DataCore.GetCore().GetComponent<ARDIServer>();
        string sceneNum = Scene.currentScene.ARDIID.ToString();
        string AlertsURL = "http://" + Srv.WebURL + "/api/360/getalerts?id=" + sceneNum;
        WWW request = new WWW(AlertsURL);
        yield return request;
        // On a request error the response is left empty, so Update parses nothing and no new icons
        // appear.
        responseFromServer = string.IsNullOrEmpty(request.error) ? request.text : string.Empty;
        Debug.Log(responseFromServer);
        AlertsRecieved = true;
    }

    void Update()
    {
        if (CheckingForAlerts)
        {
            if (AlertsRecieved)
            {
                CheckingForAlerts = false;
                AlertsRecieved = false;
                if (responseFromServer != string.Empty)
                {
                    XmlDocument Doc = new XmlDocument();
                    Doc.XmlResolver = null;
                    Doc.LoadXml(responseFromServer);
                    XmlNodeList AlertNodes = Doc.GetElementsByTagName("alert");
                    foreach (XmlNode AlertNode in AlertNodes)
                    {
                        string AssetIDStr = AlertNode.Attributes["asset"].Value;
                        // A parse failure or a missing attribute inside this block skips that one
                        // alert silently.
                        try
                        {
                            int AssetID = int.Parse(AssetIDStr);
                            GameObject Target = Scene.FindAssetInScene(AssetID);
                            if (Target != null)
                            {
                                Debug.Log("Asset: " + AssetIDStr + " has an alert");
                                DynamicServerSource DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
                                SharedProperty SA = Target.AddComponent<SharedProperty>();
                                SA.Name = AlertNode.Attributes["name"].Value;
                                SA.Value = AlertNode.Attributes["state"].Value;
                                // The key is asset ID, ":-1:", then alert ID; for example, asset
                                // "12" and alert "3" give "12:-1:3".
                                DSS.AddData(SA, AssetIDStr + ":-1:" + AlertNode.Attributes["id"].Value, false);
                                // The icon is skipped when the target already has an AlertPulse in
                                // its children; the shared property above is still added.
                                if (Target.GetComponentInChildren<AlertPulse>() == null)
                                {
                                    Alert NewAlert = new Alert();
                                    NewAlert.Target = Target;
                                    NewAlert.Icon = Instantiate(AlertIcon) as GameObject;
                                    Indicator Ind = Target.GetComponentInChildren<Indicator>();
                                    NewAlert.Icon.transform.SetParent(Ind.transform.GetChild(0));
                                    NewAlert.Icon.transform.localPosition = Vector3.zero;
                                    NewAlert.Icon.transform.rotation = Ind.transform.GetChild(0).rotation;
                                    // New icons follow the current AlertsEnabled setting, so
                                    // alerts that were toggled off stay hidden.
                                    NewAlert.Icon.SetActive(AlertsEnabled);
                                    Alerts.Add(NewAlert);
                                }
                            }
                        }
                        catch { }
                    }
                    responseFromServer = string.Empty;
                }
            }
        }
    }

    public void ToggleAlerts()
    {
        AlertsEnabled = !AlertsEnabled;
        SetAlerts(AlertsEnabled);
    }

    void SetAlerts(bool Active)
    {
        foreach(Alert Target in Alerts)
        {
            Target.Icon.SetActive(Active);
        }
    }

    public void GenerateAlerts()
    {
        // Every icon is destroyed before the new fetch. SharedProperty components added earlier
        // are not removed here.
        while(Alerts.Count > 0)
        {
            Destroy(Alerts[0].Icon);
            Alerts.Remove(Alerts[0]);
        }
        Alerts.Clear();
        // The flags are reset before the coroutine starts, so Update waits for the new response.
        AlertsRecieved = false;
        CheckingForAlerts = true;
        StartCoroutine(GetAlerts());
    }
}
