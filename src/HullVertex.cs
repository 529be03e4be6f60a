using MIConvexHull;

// A point handed to the convex hull in AOEEngine.
public class HullVertex : IVertex
{
    public double[] Position { get; set; }
}

public class Face : ConvexFace<HullVertex, Face>
{
}
