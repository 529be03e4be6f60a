/*
 * Hides the connection's overlays while this object is enabled and restores them when it is
 * disabled.
 */
using UnityEngine;

public class OverlayDisabler : MonoBehaviour
{
    private void OnEnable()
    {
        CollabConnection.Instance.DisableOverlays();
    }

    private void OnDisable()
    {
        CollabConnection.Instance.EnableOverlays();
    }
}
