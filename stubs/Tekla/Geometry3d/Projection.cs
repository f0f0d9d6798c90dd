// Stand-in for Tekla Structures' Geometry3d (Tekla Open API): real vector/plane math for running Velnoto without Tekla.
namespace Tekla.Structures.Geometry3d
{
    /// <summary>Perpendicular projections.</summary>
    public static class Projection
    {
        /// <summary>The foot of the perpendicular from the point to the line (the line's origin if it has no direction).</summary>
        public static Point PointToLine(Point point, Line line)
        {
            Vector direction = line.Direction.GetNormal();
            return line.Origin + direction * new Vector(point - line.Origin).Dot(direction);
        }

        /// <summary>The foot of the perpendicular from the point to the plane.</summary>
        public static Point PointToPlane(Point point, GeometricPlane plane)
        {
            Vector normal = plane.GetNormal();
            return point - normal * new Vector(point - plane.Origin).Dot(normal);
        }
    }
}
