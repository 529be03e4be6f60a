/*
 * A share type for pointing a user at an asset, where receiving it only logs the payload.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ShareSelectAsset : MonoBehaviour, IShareHandler
{
    public string ShareCommand
    {
        get { return "SelectAsset"; }
    }

    public void HandleShare(string Payload)
    {
        // Drops the first character, which is the # that GetPayload places after the caret, so
        // #Pump logs as Pump. An empty Payload makes Remove throw.
        string Remainder = Payload.Remove(0, 1);

        Debug.Log("SelectAsset Recieved: " + Remainder);
    }

    public string ActionName(string User, string Payload)
    {
        return User + " would like to show you a specific asset";
    }

    public string ShareName()
    {
        return "Share Selected Information";
    }

    public string GetPayload()
    {        
        string AssetName = string.Empty;

        

        // With AssetName empty, the payload is just SelectAsset^#.
        string Result = "SelectAsset^#" + AssetName;

        

        return Result;
    }

    public IShareType GetShareType()
    {        
        return IShareType.Asset;
    }

    public bool CloseOnAccept()
    {
        return false;
    }

    public bool RemoveOnAccept()
    {
        return false;
    }
}
