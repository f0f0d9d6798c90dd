// Stand-in for Tekla Structures' Geometry3d (Tekla Open API): real vector/plane math for running Velnoto without Tekla.
using System;

namespace Tekla.Structures.Geometry3d
{
    /// <summary>A direction (and length) in 3D space.</summary>
    [Serializable]
    public class Vector : Point
    {
        public Vector()
        {
        }

        public Vector(double x, double y, double z) : base(x, y, z)
        {
        }

        public Vector(Point point) : base(point)
        {
        }

        public double GetLength() => Math.Sqrt(X * X + Y * Y + Z * Z);

        public double Dot(Vector other) => X * other.X + Y * other.Y + Z * other.Z;

        public Vector Cross(Vector other) =>
            new Vector(Y * other.Z - Z * other.Y, Z * other.X - X * other.Z, X * other.Y - Y * other.X);

        /// <summary>A unit vector in this direction (a zero vector stays zero).</summary>
        public Vector GetNormal()
        {
            Vector normal = new Vector(this);
            normal.Normalize();
            return normal;
        }

        /// <summary>Scales this vector to unit length in place; returns the length it had before.</summary>
        public double Normalize() => Normalize(1.0);

        /// <summary>Scales this vector to the given length in place (a negative length flips it); returns the length it had before.</summary>
        public double Normalize(double newLength)
        {
            double length = GetLength();
            if (length > 0.0)
            {
                double factor = newLength / length;
                X *= factor;
                Y *= factor;
                Z *= factor;
            }
            return length;
        }

        /// <summary>The angle to the other vector in radians, 0..PI.</summary>
        public double GetAngleBetween(Vector other) => Math.Atan2(Cross(other).GetLength(), Dot(other));

        public static Vector operator *(Vector vector, double factor) =>
            new Vector(vector.X * factor, vector.Y * factor, vector.Z * factor);

        public static Vector operator *(double factor, Vector vector) => vector * factor;
    }
}
