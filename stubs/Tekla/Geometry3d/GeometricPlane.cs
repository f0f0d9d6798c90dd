// Stand-in for Tekla Structures' Geometry3d (Tekla Open API): real vector/plane math for running Velnoto without Tekla.
using System;

namespace Tekla.Structures.Geometry3d
{
    /// <summary>An infinite plane through Origin, perpendicular to Normal.</summary>
    [Serializable]
    public class GeometricPlane
    {
        public Point Origin { get; set; }
        public Vector Normal { get; set; }

        public GeometricPlane() : this(new Point(), new Vector(0, 0, 1))
        {
        }

        public GeometricPlane(Point origin, Vector normal)
        {
            Origin = new Point(origin);
            Normal = new Vector(normal);
        }

        public GeometricPlane(Point origin, Vector axisX, Vector axisY) : this(origin, axisX.Cross(axisY).GetNormal())
        {
        }

        public GeometricPlane(CoordinateSystem coordinateSystem)
            : this(coordinateSystem.Origin, coordinateSystem.AxisX, coordinateSystem.AxisY)
        {
        }

        /// <summary>The unit normal of the plane.</summary>
        public Vector GetNormal() => Normal.GetNormal();
    }
}
