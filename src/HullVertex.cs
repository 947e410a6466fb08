/// <summary>
/// Vertex for MIConvexHull whose Position array holds its coordinates as doubles.
/// </summary>
public class HullVertex : MIConvexHull.IVertex {
    public double[] Position { get; set; }
}
