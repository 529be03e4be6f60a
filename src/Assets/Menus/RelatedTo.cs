using UnityEngine;

// One relationship of the asset it sits on: to Target, in the given direction, perhaps through LinkVia.
public class RelatedTo : MonoBehaviour
{
    public string Relationship;
    public bool Forwards;
    public GameObject Target;
    public GameObject LinkVia;
}
