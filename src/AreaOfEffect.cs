/*
 * A Unity component storing a value, a size of 1 by default, a sphere shape and a clustering flag.
 */
using UnityEngine;

public class AreaOfEffect : MonoBehaviour
{
    public enum ShapeType
    {
        AOESphere
    }

    public float Value;
    public float Size = 1f;
    public ShapeType Shape = ShapeType.AOESphere;
    public bool PreventClustering;
}
