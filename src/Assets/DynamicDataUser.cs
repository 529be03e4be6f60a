/*
 * A component whose OnDestroy is empty, so it does nothing.
 */
using UnityEngine;

public class DynamicDataUser : MonoBehaviour
{
    private void OnDestroy()
    {
    }

}
