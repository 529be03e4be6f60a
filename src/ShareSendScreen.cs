/*
 * Describes a screenshot share for menus and prompts. GetPayload and HandleShare throw
 * NotSupportedException, so only the descriptive members and the flags return values.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ShareSendScreen : MonoBehaviour, IShareHandler
{
    public string ShareCommand
    {
        get { return "SENDSCREEN"; }
    }

    public string ActionName(string User, string Payload)
    {
        return User + " wants to send you a screenshot";
    }

    public bool CloseOnAccept()
    {
        return true;
    }

    public string GetPayload()
    {
        throw new NotSupportedException();
    }

    public IShareType GetShareType()
    {
        return IShareType.URL;
    }

    public void HandleShare(string Payload)
    {
        throw new NotSupportedException();
    }

    public bool RemoveOnAccept()
    {
        // Unlike the CloseOnAccept flag, this one leaves the item in place after it is accepted.
        return false;
    }

    public string ShareName()
    {
        return "Send Screenshot";
    }
}
