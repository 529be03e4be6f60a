/*
 * A hull point type and a face type for MIConvexHull's ConvexHull.Create.
 */
using MIConvexHull;

public class HullVertex : IVertex
{
    public double[] Position { get; set; }
}

public class Face : ConvexFace<HullVertex, Face>
{
}
