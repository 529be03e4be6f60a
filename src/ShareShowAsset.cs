/*
 * A share type that brings the receiver's 360 view to a named asset. HandleShare asks the web
 * server's camera search API for the asset and reads the scene ID and look-at ID from the first
 * scene element in the XML reply. It then either turns the current scene toward the asset or moves
 * to the other scene. The HTTP request is synchronous, so the calling thread waits for the
 * server's reply.
 */
using System;
using System.IO;
using System.Net;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;

public class ShareShowAsset : MonoBehaviour, IShareHandler
{
    public Scene360 MasterScene;

    public string ShareCommand
    {
        get { return "SHOWASSET"; }
    }

    public void HandleShare(string Payload)
    {
        // Strips leading # characters and then spaces, so "# Pump1" becomes Pump1.
        string Remainder = Payload.TrimStart('#');
        Remainder = Remainder.TrimStart(' ');
        Debug.Log("SelectAsset Recieved: " + Remainder);

        // Search for that system...
        string SearchUrl = DataCore.GetCore().GetComponent<ARDIServer>().WebURL;

        // %23 is an encoded #, so the server receives the query #Pump1.
        string search360api = "http://" + SearchUrl + "/api/360/camerasearch?query=%23" + Remainder + "&version=2";


        var request = (HttpWebRequest)WebRequest.Create(search360api);
        WebResponse response = request.GetResponse();
        Debug.Log(((HttpWebResponse)response).StatusDescription);
        Stream dataStream = response.GetResponseStream();
        StreamReader reader = new StreamReader(dataStream);
        string ResponseText = reader.ReadToEnd();
        Debug.Log(ResponseText);

        XmlDocument searchxml = new XmlDocument();
        // Clearing the resolver stops the parser from fetching external DTDs or entities named in
        // the reply.
        searchxml.XmlResolver = null;
        searchxml.LoadXml(ResponseText);

        // now need to parse the id of the scene.
        XmlNodeList SceneNodes = searchxml.GetElementsByTagName("scene");
        string scenetoId = string.Empty;
        string lookatID = string.Empty;

        foreach (XmlNode sub in SceneNodes)
        {
            //navigate through the specific child nodes.
            foreach (XmlNode ele in sub.ChildNodes)
            {
                if (ele.Name == "id")
                {
                    scenetoId = ele.InnerText;
                }
                if (ele.Name == "lookatid")
                {
                    lookatID = ele.InnerText;
                }
            }
            // Only the first scene element is read, and if there is none, both IDs stay empty.
            break;
        }
        // Do look at here...
        try
        {
            // An empty or non-numeric ID makes int.Parse throw, and the empty catch turns that
            // into doing nothing.
            int SceneID = int.Parse(scenetoId);
            int AssetTargetID = int.Parse(lookatID);

            // Compares against the scene now shown. MoveToScene receives the look-at ID along with
            // the target scene.
            if (SceneID == MasterScene.currentScene.ARDIID)
            {
                MasterScene.LookAtAsset(AssetTargetID);
            }
            else
            {
                MasterScene.MoveToScene(SceneID, AssetTargetID, false);
            }
        }
        catch
        {

        }
    }

    public string ActionName(string User, string Payload)
    {
        return User + " would like to show you a specific asset";
    }

    public string ShareName()
    {
        return "Share Selected Asset";
    }

    public string GetPayload()
    {
        string AssetName = string.Empty;
        // With AssetName empty, the payload is just SHOWASSET^.
        string Result = "SHOWASSET^" + AssetName;

        return Result;
    }

    public IShareType GetShareType()
    {
        return IShareType.Asset;
    }

    public bool CloseOnAccept()
    {
        return true;
    }

    public bool RemoveOnAccept()
    {
        return false;
    }
}
