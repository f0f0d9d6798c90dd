// Stand-in for Tekla Structures' Geometry3d (Tekla Open API): real vector/plane math for running Velnoto without Tekla.
namespace Tekla.Structures.Geometry3d
{
    /// <summary>Tolerances of the geometry comparisons (distances in mm, angles in radians).</summary>
    internal static class GeometryConstants
    {
        public const double DISTANCE_EPSILON = 0.0001;
        public const double ANGULAR_EPSILON = 0.0001;
    }
}
