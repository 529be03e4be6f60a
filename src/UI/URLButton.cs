/*
 * Acts on URL according to its first character. '#' runs an interaction on Origin, '{' starts
 * recorded playback, '&' runs a script file, and '%' wraps the rest in script tags and runs it.
 * '+' parses the rest as an asset ID and points the view at the first search hit. Anything else is
 * opened as a link, signed by the server first when UseSSO is set. An empty URL does nothing.
 * GetScript downloads text and runs it as a script with this GameObject as context.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class URLButton : MonoBehaviour
{
	public string URL;
    public GameObject Origin;
    public bool UseSSO;

    IEnumerator GetScript(string URL)
    {
        Debug.Log("Downloading " + URL);
        WWW Request = new WWW(URL);
        yield return Request;

        if (string.IsNullOrEmpty(Request.error))
        {
            ScriptSystem2.Run(gameObject, Request.text, string.Empty);
        }
        else
        {
            Debug.LogError("Failed to download script - " + Request.error);
        }
    }

    public void OpenURL()
    {
        string TargetURL = URL;
        if (TargetURL != string.Empty)
        {
            // When Origin is null, a '#' URL falls through to the later checks and ends up opened
            // as a link.
            if (URL[0] == '#' && Origin!=null)
            {
                Interactor D = new Interactor(Origin);
                string InteractString = URL.Substring(1);
                D.Interact(InteractString);
                return;
            }

            if(URL[0] == '{')
            {
                DataChangeRecorder.StartPlayback(URL.Substring(1));
                return;
            }

            if (URL[0] == '&')
            {
                ScriptSystem2.RunFile(DataCore.GetCore(), URL.Substring(1));
                return;
            }

            if (URL[0] == '%')
            {
                // For example, "%foo" runs "<script>foo</script>"; any exception thrown while it
                // runs is caught and logged as a warning.
                string script = "<script>" + URL.Substring(1) + "</script>";
                try
                {
                    Debug.Log("Running Script: " + script);
                    ScriptSystem2.Run(DataCore.GetCore(), script, string.Empty);
                }
                catch
                {
                    Debug.LogWarning("Error Running Script");
                }
                return;
            }

            if(URL[0]=='+')
            {
                SearchIndex S = DataCore.GetCore().GetComponent<SearchIndex>();
                // int.Parse throws on a non-numeric ID. Only the first hit is used, because the
                // loop breaks after one look.
                SearchIndex.SearchResult[] AssetHits = S.SearchForID(int.Parse(URL.Substring(1)));
                if(AssetHits!=null && AssetHits.Length >0)
                {
                    foreach(SearchIndex.SearchResult Hit in AssetHits)
                    {
                        ControlSystem.LookAt(Hit.GO.transform.position);
                        break;
                    }
                }
                return;
            }

            if (UseSSO)
            {
                ARDIServer Srv = DataCore.GetCore().GetComponent<ARDIServer>();
                TargetURL = Srv.Sign(TargetURL);
            }

            Application.OpenURL(TargetURL);
        }
    }
}
