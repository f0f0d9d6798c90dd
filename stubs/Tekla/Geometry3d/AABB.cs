// Stand-in for Tekla Structures' Geometry3d (Tekla Open API): real vector/plane math for running Velnoto without Tekla.
using System;

namespace Tekla.Structures.Geometry3d
{
    /// <summary>An axis-aligned bounding box.</summary>
    [Serializable]
    public class AABB
    {
        public Point MinPoint { get; set; }
        public Point MaxPoint { get; set; }

        public AABB(Point minPoint, Point maxPoint)
        {
            MinPoint = new Point(minPoint);
            MaxPoint = new Point(maxPoint);
        }
    }
}
