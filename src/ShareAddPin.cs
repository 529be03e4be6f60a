/*
 * A share type that announces a new pin to the user. The receiver looks up the shared property
 * named by the payload and toggles its pin tag.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShareAddPin : MonoBehaviour, IShareHandler
{
    public string ShareCommand
    {
        get { return "ADDPIN"; }
    }

    public string ActionName(string User, string Payload)
    {
        return User + " wants to send you a new Pin";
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
        // The payload holds only the command and the caret separator, with no pin data after the
        // caret.
        string Result = "ADDPIN^";

        return Result;
    }

    public IShareType GetShareType()
    {
        return IShareType.Broadcast;
    }

    public void HandleShare(string Payload)
    {
        // Does nothing if the name does not resolve to a SharedVariable.
        SharedVariable TPin = InteractionSystem.GetProp(Payload) as SharedVariable;
        if (TPin != null)
            PinList.ToggleTag(TPin);
    }

    public string ShareName()
    {
        return "Ask for a Broadcast from user";
    }
}
