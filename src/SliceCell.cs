/// <summary>
/// Delaunay cell over HullVertex that also stores the mesh indices given to its vertices.
/// </summary>
public class SliceCell : MIConvexHull.TriangulationCell<HullVertex, SliceCell> {
    public int[] MeshIndices;
}
