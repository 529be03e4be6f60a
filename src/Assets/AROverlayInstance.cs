/*
 * Forwards a reload string to the AR2DElement on Original.
 */
using UnityEngine;

public class AROverlayInstance : MonoBehaviour
{
    public GameObject Original;

    public void Reload(string X)
    {
        Original.GetComponent<AR2DElement>().Refresh(X);
    }
}
