// Stand-in for Tekla Structures' Geometry3d (Tekla Open API): real vector/plane math for running Velnoto without Tekla.
using System;

namespace Tekla.Structures.Geometry3d
{
    /// <summary>The straight segment from Point1 to Point2.</summary>
    [Serializable]
    public class LineSegment
    {
        public Point Point1 { get; set; }
        public Point Point2 { get; set; }

        public LineSegment() : this(new Point(), new Point())
        {
        }

        public LineSegment(Point point1, Point point2)
        {
            Point1 = new Point(point1);
            Point2 = new Point(point2);
        }

        /// <summary>A new unit vector from Point1 towards Point2 (as Tekla's; zero for a zero-length segment).</summary>
        public Vector GetDirectionVector() => new Vector(Point2 - Point1).GetNormal();

        public double Length() => Distance.PointToPoint(Point1, Point2);
    }
}
