// Stand-in for Tekla Structures' Geometry3d (Tekla Open API): real vector/plane math for running Velnoto without Tekla.
using System;

namespace Tekla.Structures.Geometry3d
{
    /// <summary>
    /// A 4x3 affine matrix: rows 0..2 are the images of the X, Y and Z axes, row 3 is the translation.
    /// A point is a row vector: p' = [x y z 1] * M.
    /// </summary>
    [Serializable]
    public class Matrix
    {
        private readonly double[,] values = new double[4, 3];

        /// <summary>The identity matrix.</summary>
        public Matrix()
        {
            values[0, 0] = 1.0;
            values[1, 1] = 1.0;
            values[2, 2] = 1.0;
        }

        public double this[int row, int column]
        {
            get => values[row, column];
            set => values[row, column] = value;
        }

        public Point Transform(Point point)
        {
            double[] result = new double[3];
            for (int column = 0; column < 3; column++)
            {
                result[column] = point.X * values[0, column] + point.Y * values[1, column]
                    + point.Z * values[2, column] + values[3, column];
            }
            return new Point(result[0], result[1], result[2]);
        }
    }
}
