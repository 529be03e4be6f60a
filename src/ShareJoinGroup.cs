/*
 * A share type that invites another user into the sender's current group, using a payload of the
 * form JOINGROUP^id|name.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ShareJoinGroup : MonoBehaviour, IShareHandler
{
    public string ShareCommand
    {
        get { return "JOINGROUP"; }
    }

    /// <summary>
    /// Payload is split on bars into id and name, so 5|Design produces an invitation to the Design
    /// group.
    /// </summary>
    public string ActionName(string User, string Payload)
    {
        string[] Split = Payload.Split('|');
        return User + " would like you to join the " + Split[1] + " group";
    }

    public bool RemoveOnAccept()
    {
        return true;
    }

    public bool CloseOnAccept()
    {
        return true;
    }

    public string GetPayload()
    {
        string GroupName = CollabConnection.Instance.ChannelName();
        // Channel 0 is labelled General whatever ChannelName returns.
        if (CollabConnection.Instance.ChannelID == 0)
            GroupName = "General";
        string Result = "JOINGROUP^" + CollabConnection.Instance.ChannelID + "|" + GroupName;
        
        return Result;
    }

    public IShareType GetShareType()
    {
        return IShareType.All;
    }

    public void HandleShare(string Payload)
    {
        string[] Split = Payload.Split('|');
        // Joins only when both fields are present. The numeric ID in the first field selects the
        // group, and int.Parse throws if that field is not a number.
        if (Split.Length > 1)
        {
            // Join that group
            CollabConnection.Instance.JoinGroup(int.Parse(Split[0]));
        }
    }

    public string ShareName()
    {
        return "Ask To Join Group";
    }
}
