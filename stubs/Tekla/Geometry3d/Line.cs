// Stand-in for Tekla Structures' Geometry3d (Tekla Open API): real vector/plane math for running Velnoto without Tekla.
using System;

namespace Tekla.Structures.Geometry3d
{
    /// <summary>An infinite line through Origin along Direction.</summary>
    [Serializable]
    public class Line
    {
        public Point Origin { get; set; }
        public Vector Direction { get; set; }

        public Line(Point point1, Point point2)
        {
            Origin = new Point(point1);
            Direction = new Vector(point2 - point1);
        }

        public Line(Point origin, Vector direction)
        {
            Origin = new Point(origin);
            Direction = new Vector(direction);
        }

        public Line(LineSegment segment) : this(segment.Point1, segment.Point2)
        {
        }
    }
}
