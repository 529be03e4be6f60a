using UnityEngine;

// A measurement spread around an asset, that AOEEngine draws and clusters.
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
