using UnityEngine;

// The areas of effect that a cluster's mesh was built from.
public class AOESlicer : MonoBehaviour
{
    public AreaOfEffect[] AOEs;
}
