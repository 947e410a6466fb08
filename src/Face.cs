/// <summary>
/// Convex-hull face type for MIConvexHull, built on HullVertex, adding no members.
/// </summary>
public class Face : MIConvexHull.ConvexFace<HullVertex, Face>
{
}
