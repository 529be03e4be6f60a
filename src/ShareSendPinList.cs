/*
 * A share type that sends the sender's pin set to one user, and the receiver parses that set and
 * adds each pin.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ShareSendPinList : MonoBehaviour, IShareHandler
{
    public ToggleSet ARC;
    public string ShareCommand
    {
        get { return "SENDPINLIST"; }
    }

    public string ActionName(string User, string Payload)
    {
        return User + " is asking to send you a list of pins";
    }

    public bool CloseOnAccept()
    {
        return true;
    }

    public bool RemoveOnAccept()
    {
        return true;
    }

    public string GetPayload()
    {
        string Result = "SENDPINLIST^" + PinList.PinSet();

        Debug.Log("Sending Share List: " + Result);

        return Result;
    }

    public IShareType GetShareType()
    {
        return IShareType.User;
    }

    public void HandleShare(string Payload)
    {
        // The list is split into pins on semicolons and each pin into fields on bars. Only pins
        // with exactly three fields are added, so a|b|c;d|e adds one pin and skips the second.
        string[] Split = Payload.Split(';');
        foreach (string Pin in Split)
        {
            string[] Parts = Pin.Split('|');
            if (Parts.Length == 3)
                PinList.AddPin(Parts[0], Parts[1], Parts[2], string.Empty);
        }
    }

    public string ShareName()
    {
        return "Send Pin List";
    }
}
