// Stand-in for Tekla Structures' Geometry3d (Tekla Open API): real vector/plane math for running Velnoto without Tekla.
namespace Tekla.Structures.Geometry3d
{
    /// <summary>Builds the matrices between the global and a local coordinate system.</summary>
    public static class MatrixFactory
    {
        /// <summary>Global coordinates to coordinates of the given system.</summary>
        public static Matrix ToCoordinateSystem(CoordinateSystem coordinateSystem)
        {
            Vector[] axes = GetUnitAxes(coordinateSystem);
            Vector origin = new Vector(coordinateSystem.Origin);
            Matrix matrix = new Matrix();
            for (int column = 0; column < 3; column++)
            {
                matrix[0, column] = axes[column].X;
                matrix[1, column] = axes[column].Y;
                matrix[2, column] = axes[column].Z;
                matrix[3, column] = -origin.Dot(axes[column]);
            }
            return matrix;
        }

        /// <summary>Coordinates of the given system to global coordinates.</summary>
        public static Matrix FromCoordinateSystem(CoordinateSystem coordinateSystem)
        {
            Vector[] axes = GetUnitAxes(coordinateSystem);
            Matrix matrix = new Matrix();
            for (int row = 0; row < 3; row++)
            {
                matrix[row, 0] = axes[row].X;
                matrix[row, 1] = axes[row].Y;
                matrix[row, 2] = axes[row].Z;
            }
            matrix[3, 0] = coordinateSystem.Origin.X;
            matrix[3, 1] = coordinateSystem.Origin.Y;
            matrix[3, 2] = coordinateSystem.Origin.Z;
            return matrix;
        }

        // Orthonormal X, Y, Z: X along AxisX, Z = AxisX x AxisY, Y = Z x X.
        private static Vector[] GetUnitAxes(CoordinateSystem coordinateSystem)
        {
            Vector axisX = coordinateSystem.AxisX.GetNormal();
            Vector axisZ = axisX.Cross(coordinateSystem.AxisY).GetNormal();
            Vector axisY = axisZ.Cross(axisX);
            return new[] { axisX, axisY, axisZ };
        }
    }
}
