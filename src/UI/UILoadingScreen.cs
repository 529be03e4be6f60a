/*
 * After each frame's updates, turns to face Target, tilts around its own X axis by RotationXOffset
 * degrees (default -25), and copies the flat loading text into the VR text when both are assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class UILoadingScreen : MonoBehaviour
{
    public GameObject Target;
    public float RotationXOffset = -25;
    public Text VRLoadingText;
    public Text FlatLoadingText;
    public GameObject WhiteScreen;

    void LateUpdate()
    {
        transform.LookAt(Target.transform);
        transform.Rotate(RotationXOffset, 0, 0);

        if (FlatLoadingText != null && VRLoadingText!=null)
        {
            VRLoadingText.text = FlatLoadingText.text;
        }
    }

}
