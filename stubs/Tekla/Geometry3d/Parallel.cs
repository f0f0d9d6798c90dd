// Stand-in for Tekla Structures' Geometry3d (Tekla Open API): real vector/plane math for running Velnoto without Tekla.
using System;

namespace Tekla.Structures.Geometry3d
{
    /// <summary>Parallelism tests within ANGULAR_EPSILON; opposite directions count as parallel.</summary>
    public static class Parallel
    {
        public static bool VectorToVector(Vector vector1, Vector vector2)
        {
            double angle = vector1.GetAngleBetween(vector2);
            return angle <= GeometryConstants.ANGULAR_EPSILON || Math.PI - angle <= GeometryConstants.ANGULAR_EPSILON;
        }

        public static bool LineToLine(Line line1, Line line2) => VectorToVector(line1.Direction, line2.Direction);
    }
}
