/*
 * Base class for animated panels. Opening, closing, being covered by another panel and being
 * uncovered each set the Animator's "In" and "Out" bools, and subclasses can replace those steps.
 * It tracks whether the panel is open and which panel overrides it. UIUpdate, run each frame,
 * opens OpenByDefault panels on its first call and restores the panel once its overriding panel is
 * no longer open. IsForeground is true only when the panel is open and not overridden.
 */
using UnityEngine;

public class UITransition : MonoBehaviour
{
    Animator An;
    bool Started = false;

    public bool OpenByDefault = false;

    bool m_Open = false;

    UITransition OverriddenBy = null;

    // Update is called once per frame
    void Update()
    {
        UIUpdate();
    }

    public bool IsOpen
    {
        get
        {
            return m_Open;
        }
    }

    public bool IsForeground
    {
        get
        {
            if (OverriddenBy != null)
                return false;
            return m_Open;
        }
    }

    virtual protected bool Restore()
    {
        return true;
    }

    virtual protected void UIIn()
    {
        An.SetBool("In", true);
        An.SetBool("Out", false);
    }

    virtual protected void UIClose()
    {
        An.SetBool("In", false);
        An.SetBool("Out", false);
    }

    virtual protected void UIOverride()
    {
        An.SetBool("In", true);
        An.SetBool("Out", true);
    }

    virtual protected void UIRestore()
    {
        An.SetBool("In", true);
        An.SetBool("Out", false);
    }

    protected void UIUpdate()
    {
        // Default opening happens on the first UIUpdate. A subclass that replaces Update must call
        // UIUpdate itself, as ServerStatus does.
        if(!Started)
        {
            if(OpenByDefault)
            {
                OpenUI();
            }
            Started = true;
        }
        if (OverriddenBy != null)
        {
            if (OverriddenBy.IsOpen == false)
            {
                Debug.Log("Overriding UI Closed!");
                RestoreUI();
            }
        }
    }

    /// <summary>
    /// The GameObject is activated before the Animator is fetched; the Animator is looked up lazily
    /// on the first open or close. m_Open is set after UIIn, so UIIn still sees the previous state.
    /// </summary>
    public void OpenUI()
    {
        gameObject.SetActive(true);
        if (An == null)
        {
            An = GetComponent<Animator>();
        }
        UIIn();
        m_Open = true;
    }

    public void ToggleUI()
    {
        if (m_Open)
        {
            CloseUI();
        }
        else
        {
            OpenUI();
        }
    }

    protected void CloseUI()
    {
        if (An == null)
        {
            An = GetComponent<Animator>();
        }
        UIClose();
        m_Open = false;
        // Closing drops any override, so a closed panel is not later restored by UIUpdate.
        OverriddenBy = null;
    }

    protected void OverrideUI(UITransition T)
    {
        Debug.Log("Overriding..." + gameObject.name+" With "+ T.gameObject.name);
        UIOverride();
        OverriddenBy = T;
    }

    /// <summary>
    /// Restore lets a subclass skip the restore animation; the override is cleared either way.
    /// </summary>
    public void RestoreUI()
    {
        if(OverriddenBy != null)
        {
            if(Restore())
            {
                UIRestore();
            }
        }
        OverriddenBy = null;
    }

    virtual protected void TransitionComplete()
    {
    }
}
