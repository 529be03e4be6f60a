/*
 * Interaction that lists named documents as sub-items and opens the chosen one's URL.
 */
using UnityEngine;
using System;

[Serializable]
public class DocumentationDoc
{
    public string Name;
    public string URL;
}

public class Documentation : Interaction
{
    public DocumentationDoc[] Documents;

    public override void Interact(Interactor I)
    {
        // With no sub-item chosen, names are added in array order, so a chosen index maps straight
        // back into Documents.
        if (I.ActiveSubItem == -1)
        {
            foreach (DocumentationDoc doc in Documents)
            {                
                I.Subs.Add(new InteractionSubItem(doc.Name));
            }
        }
        else
        {            
            Application.OpenURL(Documents[I.ActiveSubItem].URL);
        }
    }
}
