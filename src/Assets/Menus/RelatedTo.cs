/*
 * A Unity component holding a relationship string, a direction flag and two GameObject references.
 */
using UnityEngine;

public class RelatedTo : MonoBehaviour
{
    public string Relationship;
    public bool Forwards;
    public GameObject Target;
    public GameObject LinkVia;
}
