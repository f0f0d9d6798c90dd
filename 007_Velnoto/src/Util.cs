/*
 * Small geometry helpers: a segment's midpoint, a tolerance compare, composing two Tekla 4x3
 * transform matrices, and moving a direction without the translation.
 */
using System;
using Tekla.Structures.Geometry3d;

namespace Velnoto
{
    public static class Util
    {
        public static Point Midpoint(LineSegment segment)
        {
            return new Point((segment.Point1.X + segment.Point2.X) * 0.5, (segment.Point1.Y + segment.Point2.Y) * 0.5, (segment.Point1.Z + segment.Point2.Z) * 0.5);
        }

        public static bool Equal(double a, double b, double tolerance)
        {
            return Math.Abs(a - b) <= tolerance;
        }

        // The matrix that applies first, then second (row vectors: p * first * second).
        public static Matrix MultiTransform(Matrix first, Matrix second)
        {
            Matrix result = new Matrix();
            for (int row = 0; row < 4; row++)
            {
                for (int column = 0; column < 3; column++)
                {
                    // Row 3 is the translation. It picks up second's own translation on top of
                    // first's translation pushed through second's 3x3 part. Rows 0 to 2 only
                    // combine the linear parts, so their start value is 0.
                    double value = row == 3 ? second[3, column] : 0.0;
                    for (int k = 0; k < 3; k++)
                    {
                        value += first[row, k] * second[k, column];
                    }
                    result[row, column] = value;
                }
            }
            return result;
        }

        // Transforms a direction: the translation is left out.
        public static Vector TransformVector(Matrix matrix, Vector vector)
        {
            // Transforming the origin and subtracting it removes the translation. Only the
            // matrix's linear part acts on the vector.
            return new Vector(matrix.Transform(new Point(vector)) - matrix.Transform(new Point()));
        }
    }
}
