/*
 * A share type for web links. Relative paths from the sender are resolved against this client's
 * server address, and only absolute http or https links are opened with the system's URL handler.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ShareURL : MonoBehaviour, IShareHandler
{
    public string ShareCommand
    {
        get { return "URL";}
    }

    public void HandleShare(string Payload)
    {
        string URL = Payload;
        if (Payload.StartsWith("/"))
        {
            // Append our servers name...
            ARDIServer AR = DataCore.GetCore().GetComponent<ARDIServer>();
            if ( Payload.Contains("/s/") )
            {
                // s360
                URL = AR.HostName;
                int Index = URL.IndexOf("/s/");
                if (Index != -1)
                    URL = URL.Substring(0, Index);

                URL += Payload;
            }
            else
            {
                URL = AR.WebURL + Payload;
            }

            URL = "http://" + URL;
        }

        Uri Parsed;
        // Anything that is not an absolute http or https URI, such as an ftp or file link, is
        // logged and dropped.
        if (!Uri.TryCreate(URL, UriKind.Absolute, out Parsed) ||
            (Parsed.Scheme != Uri.UriSchemeHttp && Parsed.Scheme != Uri.UriSchemeHttps))
        {
            Debug.LogWarning("Shared link is not a web address: " + URL);
            return;
        }

        Application.OpenURL(Parsed.AbsoluteUri);

    }

    public string ActionName(string User, string Payload)
    {
        return User + " would like to share a document/web link: ";
    }

    public string ShareName()
    {
        return "Send A URL";
    }

    public string GetPayload()
    {
        string Result = "URL^http://www.google.com.au";

        return Result;
    }

    public IShareType GetShareType()
    {
        return IShareType.URL;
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
