/*
 * Manages a group of panels, each with a button image. ToggleTo opens the named panel and closes
 * every other open one, or closes the named panel if it is already open. Open buttons are tinted
 * white and closed ones grey, both at half alpha. When Overlapped is set, the other buttons are
 * hidden while a panel is open and shown again once none is. Escape closes the first open panel
 * and returns whether one was found.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleSet : MonoBehaviour
{
    [System.Serializable]
    public class ToggleButton
    {
        public UITransition UIElement;
        public string Name;
        public Image Img;
    }

    public ToggleButton[] Toggles;
    /// <summary>
    /// The entry whose button DisableButtons leaves visible.
    /// </summary>
    ToggleButton Active = null;
    public bool Overlapped =false;

    /// <summary>
    /// Closes only the first open panel found. The result tells the caller whether the escape was
    /// used up.
    /// </summary>
    public bool Escape()
    {
        foreach (ToggleButton Target in Toggles)
        {
            if (Target.UIElement.IsOpen)
            {
                Target.UIElement.ToggleUI();
                Target.Img.color = new Color(0.4f, 0.4f, 0.4f, 0.5f);
                return true;
            }
        }
        return false;
    }

    public void ToggleTo(string S)
    {
        // Set if any panel is still open after the pass; if none is, the buttons are shown again.
        bool ThereOnSwitch = false;
        foreach(ToggleButton Target in Toggles)
        {
            if(S == Target.Name)
            {
                if (!Target.UIElement.IsOpen)
                {
                    Target.UIElement.OpenUI();
                    Target.Img.color = new Color(1, 1, 1, 0.5f);
                    Active = Target;
                    DisableButtons();
                }
                else
                {
                    Target.UIElement.ToggleUI();
                    Target.Img.color = new Color(0.4f,0.4f,0.4f,0.5f);
                    EnableButtons();
                }
            }
            else
            {
                if (Target.UIElement.IsOpen)
                {
                    Target.UIElement.ToggleUI();
                    Target.Img.color = new Color(0.4f, 0.4f, 0.4f, 0.5f);
                    Active = Target;
                }
            }
            if (Target.UIElement.IsOpen)
            {
                ThereOnSwitch = true;
            }
        }
        if(!ThereOnSwitch)
        {
            EnableButtons();
        }
    }

    public void CloseAll()
    {
        foreach (ToggleButton Target in Toggles)
        {
            if (Target.UIElement.IsOpen)
            {
                Target.UIElement.ToggleUI();
                Target.Img.color = new Color(0.4f, 0.4f, 0.4f, 0.5f);
                Active = null;
            }
        }
        EnableButtons();
    }

    void EnableButtons()
    {
        // Without Overlapped, buttons are never hidden or shown by this component.
        if (!Overlapped)
            return;
        foreach(ToggleButton Target in Toggles)
        {
            Target.Img.gameObject.SetActive(true);
        }
    }

    void DisableButtons()
    {
        if (!Overlapped)
            return;
        foreach (ToggleButton Target in Toggles)
        {
            if(Active == Target)
            {
                continue;
            }
            Target.Img.gameObject.SetActive(false); 
        }
    }

}
