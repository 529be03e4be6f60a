/*
 * Backs one share request shown in the text chat. Accepting it hands the payload to the share's
 * handler. Right-clicking while the pointer is over it removes it from the chat list and destroys
 * it.
 */
using UnityEngine;
using UnityEngine.UI;

public class MessageShareData : MonoBehaviour
{
    public CollabConnection.ShareQueueItem ShareData;

    public CollabConnection CollabUI;
    public TextChatSession TextChatUI;

    private bool mouseOver = false;

    public bool CloseOnAccept;

    // Update is called once per frame
    public void Update()
    {
        // The UI enter and exit callbacks set mouseOver, so a right-click only dismisses the item
        // under the pointer.
        if (mouseOver)
        {
            if (Input.GetMouseButtonDown(1))
            {
                TextChatUI.RemoveChatObject(this.gameObject);
                TextChatUI.UpdateChatObjects();
                RemoveThis();
            }
        }
    }

    public void OnMouseEnterUI()
    {
        mouseOver = true;
    }

    public void OnMouseExitUI()
    {
        mouseOver = false;
    }


    public void AcceptShare()
    {
        ShareData.Handler.HandleShare(ShareData.Payload);
        // Reads the flag on the queued share item, not this component's own CloseOnAccept field.
        if (ShareData.CloseOnAccept)
            this.TextChatUI.gameObject.SetActive(false);
    }

    public void RemoveThis()
    {
        Destroy(this.gameObject);
    }
}
