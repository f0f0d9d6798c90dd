// Stand-in for Tekla Structures' Geometry3d (Tekla Open API): real vector/plane math for running Velnoto without Tekla.
using System;
using System.Globalization;

namespace Tekla.Structures.Geometry3d
{
    /// <summary>A point in 3D space; two points are equal when they are closer than DISTANCE_EPSILON.</summary>
    [Serializable]
    public class Point
    {
        private const double EPSILON_SQUARED = GeometryConstants.DISTANCE_EPSILON * GeometryConstants.DISTANCE_EPSILON;

        public double X;
        public double Y;
        public double Z;

        public Point()
        {
        }

        public Point(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public Point(double x, double y) : this(x, y, 0.0)
        {
        }

        public Point(Point point) : this(point.X, point.Y, point.Z)
        {
        }

        public static Point operator +(Point p1, Point p2) => new Point(p1.X + p2.X, p1.Y + p2.Y, p1.Z + p2.Z);

        public static Point operator -(Point p1, Point p2) => new Point(p1.X - p2.X, p1.Y - p2.Y, p1.Z - p2.Z);

        public static bool operator ==(Point p1, Point p2)
        {
            if (ReferenceEquals(p1, p2))
                return true;
            if (p1 is null || p2 is null)
                return false;
            double dx = p1.X - p2.X, dy = p1.Y - p2.Y, dz = p1.Z - p2.Z;
            return dx * dx + dy * dy + dz * dz < EPSILON_SQUARED;
        }

        public static bool operator !=(Point p1, Point p2) => !(p1 == p2);

        public override bool Equals(object obj) => obj is Point other && this == other;

        // Equality has a tolerance, so only a constant hash keeps equal points in the same bucket.
        public override int GetHashCode() => 0;

        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "({0:0.000}, {1:0.000}, {2:0.000})", X, Y, Z);
    }
}
