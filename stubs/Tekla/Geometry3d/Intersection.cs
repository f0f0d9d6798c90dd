// Stand-in for Tekla Structures' Geometry3d (Tekla Open API): real vector/plane math for running Velnoto without Tekla.
using System;

namespace Tekla.Structures.Geometry3d
{
    /// <summary>Intersections; null where there is none (parallel, or outside a segment).</summary>
    public static class Intersection
    {
        public static Point LineToPlane(Line line, GeometricPlane plane)
        {
            double t = LineParameterAtPlane(line.Origin, line.Direction, plane);
            return double.IsNaN(t) ? null : line.Origin + line.Direction * t;
        }

        public static Point LineSegmentToPlane(LineSegment segment, GeometricPlane plane)
        {
            Vector direction = new Vector(segment.Point2 - segment.Point1);
            double t = LineParameterAtPlane(segment.Point1, direction, plane);
            if (double.IsNaN(t))
                return null;
            double tolerance = GeometryConstants.DISTANCE_EPSILON / direction.GetLength();
            if (t < -tolerance || t > 1.0 + tolerance)
                return null;
            return segment.Point1 + direction * Math.Max(0.0, Math.Min(1.0, t));
        }

        /// <summary>The line shared by two planes, directed along normal1 x normal2 with a unit direction; null if the planes are parallel.</summary>
        public static Line PlaneToPlane(GeometricPlane plane1, GeometricPlane plane2)
        {
            Vector normal1 = plane1.GetNormal();
            Vector normal2 = plane2.GetNormal();
            Vector direction = normal1.Cross(normal2);
            double sine = direction.GetLength();
            if (sine < GeometryConstants.ANGULAR_EPSILON)
                return null;

            // The point of the line nearest to the global origin: (d1 * n2 x u - d2 * n1 x u) / |u|^2 with u = n1 x n2.
            double d1 = normal1.Dot(new Vector(plane1.Origin));
            double d2 = normal2.Dot(new Vector(plane2.Origin));
            Point origin = new Vector(normal2.Cross(direction) * d1 - normal1.Cross(direction) * d2) * (1.0 / (sine * sine));
            return new Line(origin, direction.GetNormal());
        }

        /// <summary>The shortest segment from line1 (Point1) to line2 (Point2); null if the lines are parallel.</summary>
        public static LineSegment LineToLine(Line line1, Line line2)
        {
            Vector d1 = line1.Direction;
            Vector d2 = line2.Direction;
            double length1 = d1.GetLength(), length2 = d2.GetLength();
            if (length1 == 0.0 || length2 == 0.0 || d1.Cross(d2).GetLength() / (length1 * length2) < GeometryConstants.ANGULAR_EPSILON)
                return null;

            Vector w = new Vector(line1.Origin - line2.Origin);
            double a = d1.Dot(d1), b = d1.Dot(d2), c = d2.Dot(d2), d = d1.Dot(w), e = d2.Dot(w);
            double denominator = a * c - b * b;
            double t1 = (b * e - c * d) / denominator;
            double t2 = (a * e - b * d) / denominator;
            return new LineSegment(line1.Origin + d1 * t1, line2.Origin + d2 * t2);
        }

        // Parameter t of origin + t * direction on the plane, NaN if the line is parallel to the plane (or has no direction).
        private static double LineParameterAtPlane(Point origin, Vector direction, GeometricPlane plane)
        {
            Vector normal = plane.GetNormal();
            double length = direction.GetLength();
            double along = direction.Dot(normal);
            if (length == 0.0 || Math.Abs(along) / length < GeometryConstants.ANGULAR_EPSILON)
                return double.NaN;
            return new Vector(plane.Origin - origin).Dot(normal) / along;
        }
    }
}
