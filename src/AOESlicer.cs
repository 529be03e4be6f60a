/*
 * A Unity component whose only state is a public AreaOfEffect array.
 */
using UnityEngine;

public class AOESlicer : MonoBehaviour
{
    public AreaOfEffect[] AOEs;
}
