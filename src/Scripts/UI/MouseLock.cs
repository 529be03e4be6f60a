using UnityEngine;

public class MouseLock : MonoBehaviour
{
    // Uses the UI system to lock in or out mouse control of the Camera.

    public MouseMovement MM;

    /// <summary>
    /// Every drag must be followed by EndDrag, or camera rotation stays locked.
    /// </summary>
    public void OnDrag()
    {
        MM.LockMovement = true;
    }

    public void EndDrag()
    {
        MM.LockMovement = false;
    }

}
