// Stand-in for Tekla Structures' Geometry3d (Tekla Open API): real vector/plane math for running Velnoto without Tekla.
using System;

namespace Tekla.Structures.Geometry3d
{
    /// <summary>Shortest (unsigned) distances.</summary>
    public static class Distance
    {
        public static double PointToPoint(Point point1, Point point2)
        {
            double dx = point1.X - point2.X, dy = point1.Y - point2.Y, dz = point1.Z - point2.Z;
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        public static double PointToLine(Point point, Line line) =>
            PointToPoint(point, Projection.PointToLine(point, line));

        public static double PointToLineSegment(Point point, LineSegment segment)
        {
            Vector direction = new Vector(segment.Point2 - segment.Point1);
            double lengthSquared = direction.Dot(direction);
            if (lengthSquared == 0.0)
                return PointToPoint(point, segment.Point1);
            double t = Math.Max(0.0, Math.Min(1.0, new Vector(point - segment.Point1).Dot(direction) / lengthSquared));
            return PointToPoint(point, segment.Point1 + direction * t);
        }

        public static double PointToPlane(Point point, GeometricPlane plane) =>
            PointToPoint(point, Projection.PointToPlane(point, plane));
    }
}
