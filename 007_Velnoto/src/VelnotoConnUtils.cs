using System;
using System.Collections.Generic;
using System.Globalization;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;

namespace Velnoto
{
    // Geometry helpers and the boolean cuts of the connection parts.
    public static class VelnotoConnUtils
    {
        // Slots wider than this need their own hole (QBolts).
        public static double dRoundValue => Constants.ROUND_VALUE;

        public static double RoundUp(double value)
        {
            // The 1e-9 is taken off the quotient so float noise does not add a step. With a step
            // of 5, 10.0000000001 gives 2 - 9.8e-10, which rounds up to 2, so the result is 10; 11
            // gives 2.2, so 15.
            return Math.Ceiling(value / Constants.ROUND_VALUE - 1e-9) * Constants.ROUND_VALUE;
        }

        public static double RoundDown(double value, double step)
        {
            // The 1e-9 keeps a value just under a step from dropping one. With step 5,
            // 9.9999999999 gives 2 + 9.8e-10, which rounds down to 2, so the result is 10. step
            // must not be 0.
            return Math.Floor(value / step + 1e-9) * step;
        }

        // Angle (radians) of the beam to the plane normal in the beam's up direction; > 0 when the beam's top is nearer the plane.
        public static double BeamSlope(QBeam beam, GeometricPlane plane)
        {
            Vector normal = plane.GetNormal();
            // Atan2 of the Up and Out parts of the normal gives a result in (-pi, pi]. It is 0
            // when the normal runs along OutVector.
            return Math.Atan2(-normal.Dot(beam.UpVector), normal.Dot(beam.OutVector));
        }

        // Angle (radians) of the beam to the plane normal in the beam's right direction; > 0 when the beam's right side is nearer the plane.
        public static double BeamSkew(QBeam beam, GeometricPlane plane)
        {
            Vector normal = plane.GetNormal();
            return Math.Atan2(-normal.Dot(beam.RightVector), normal.Dot(beam.OutVector));
        }

        // Which end of the filler beam meets the main beam: the centre lines pass within tolerance of each other.
        public static eIntersect BeamsIntersect(QBeam filler, QBeam main, double tolerance, ref Point fillerPoint, ref Point mainPoint)
        {
            Point fillerStart = filler.OrigStartPoint;
            Point fillerEnd = filler.OrigEndPoint;
            // The lines are unbounded, so the meeting point may lie past either end of the filler.
            // Point1 is on the filler's line and Point2 on the main beam's centre line.
            LineSegment closest = Intersection.LineToLine(new Line(fillerStart, fillerEnd), main.CenterLine);
            if (closest == null || Distance.PointToPoint(closest.Point1, closest.Point2) > tolerance)
            {
                return eIntersect.None;
            }
            fillerPoint = closest.Point1;
            mainPoint = closest.Point2;
            // The end nearer the meeting point wins; a tie counts as BeamStart. The ref points are
            // only written when the beams meet.
            return Distance.PointToPoint(fillerStart, fillerPoint) <= Distance.PointToPoint(fillerEnd, fillerPoint) ? eIntersect.BeamStart : eIntersect.BeamEnd;
        }

        // The catalog name of a profile given by the server, e.g. "l4x3x3/8" -> "L4X3X3/8".
        public static string GetProfile(string profile)
        {
            // A null profile gives an empty string.
            return (profile ?? string.Empty).Replace(" ", string.Empty).ToUpperInvariant();
        }

        // Cuts a box from the part: along the edge (lengthened by extra at both ends), depth from the edge in dir,
        // and depth wide across, centred on the edge.
        public static void CutPart(ModelObject part, LineSegment edge, Vector dir, double depth, double extra)
        {
            CutBox(part, edge, dir, depth, extra);
        }

        // The same box cut, used for the complete-joint-penetration preparation of beam flanges.
        public static void CutPartCJP(ModelObject part, LineSegment edge, Vector dir, double depth, double extra)
        {
            CutBox(part, edge, dir, depth, extra);
        }

        // Cuts a bevel: a square turned 45 degrees, centred on the edge, with diagonals of length along dir and across.
        public static void CutBevPart(ModelObject part, LineSegment edge, Vector dir, double length, double extra)
        {
            Vector along, down, across;
            if (!EdgeAxes(edge, dir, out along, out down, out across) || length <= 0)
            {
                return;
            }
            Point mid = Util.Midpoint(edge);
            double half = length * 0.5;
            // The square has corners at half the length each way along down and across. For length
            // 10 the diagonals are 10 and the sides about 7.07.
            CutPrism(part, new List<Point> { mid + half * down, mid + half * across, mid + -half * down, mid + -half * across },
                edge.Length() + 2 * extra);
        }

        // The square land before a bevel on the obtuse side of a skewed weld: a box of relDist from the edge in dir.
        public static void SquareBeforeBevel(ModelObject part, Vector dir, LineSegment edge, Vector objectNormal, Point middle, Vector intersection, double relDist, double extra)
        {
            CutBox(part, edge, dir, relDist, extra);
        }

        // Cuts the contour, made thickness + extra thick about its plane, from the part.
        public static void CutPart(Part part, Contour contour, double thickness, double extra)
        {
            // extra is added to the whole thickness, so only half of it lands beyond each side of
            // the contour's plane.
            CutContourPart(part, contour, thickness + extra);
        }

        // Cuts the contour, made thickness thick about its plane, from the part.
        public static void CutContourPart(Part part, Contour contour, double thickness)
        {
            ContourPlate cutter = NewCutter(thickness);
            foreach (ContourPoint point in contour.ContourPoints)
            {
                cutter.AddContourPoint(point);
            }
            Cut(part, cutter);
        }

        // Clips the top (or bottom) corner of the plate's edge at the main member: the contour edge that falls most
        // in the work plane's Z. sizeR runs along the top/bottom edge, sizeL along the edge at the main member.
        public static void CutContourPart(Model model, ContourPlate plate, Chamfer clip, double sizeR, double sizeL, bool top)
        {
            List<Point> points = new List<Point>();
            foreach (ContourPoint point in plate.Contour.ContourPoints)
            {
                points.Add(new Point(point.X, point.Y, point.Z));
            }
            int count = points.Count;
            if (count < 3 || clip == null)
            {
                return;
            }
            int edgeStart = 0;
            for (int i = 1; i < count; i++)
            {
                // Edge i runs from point i to point i+1, with the last point wrapping to the
                // first. A tie keeps the earlier edge, so edge 0 wins when no edge falls further.
                if (points[i].Z - points[(i + 1) % count].Z > points[edgeStart].Z - points[(edgeStart + 1) % count].Z)
                {
                    edgeStart = i;
                }
            }
            // top takes the falling edge's upper start point; otherwise it takes the lower end
            // point.
            int corner = top ? edgeStart : (edgeStart + 1) % count;
            Point c = points[corner];
            Vector toPrevious = new Vector(points[(corner + count - 1) % count] - c).GetNormal();
            Vector toNext = new Vector(points[(corner + 1) % count] - c).GetNormal();
            // For the top corner, the previous edge is the top edge and the next edge is the edge
            // at the main member. For the bottom corner these are swapped, and so are the sizes.
            Point a = c + (top ? sizeR : sizeL) * toPrevious;
            Point b = c + (top ? sizeL : sizeR) * toNext;

            List<Point> polygon = new List<Point> { c, a };
            switch (clip.Type)
            {
                case Chamfer.ChamferTypeEnum.CHAMFER_SQUARE:
                    // This is the fourth corner of the parallelogram on c, a and b.
                    polygon.Add(a + b - c);
                    break;
                case Chamfer.ChamferTypeEnum.CHAMFER_ARC:
                    // Arc takes its radius from a, so a and b are only at the same distance when
                    // sizeR equals sizeL. Any type not listed leaves the triangle c, a, b, which
                    // makes a straight clip.
                    polygon.AddRange(Arc(c, a, b));
                    break;
                case Chamfer.ChamferTypeEnum.CHAMFER_ROUNDING:
                    polygon.AddRange(Arc(a + b - c, a, b));
                    break;
            }
            polygon.Add(b);
            // The extra 2 makes the cutter stand 1 beyond each face, so the cut goes through the
            // whole plate.
            CutPrism(plate, polygon, PlateThickness(plate) + 2.0);
        }

        // The thickness of a plate ("PL<t>" profile).
        internal static double PlateThickness(Part plate)
        {
            double thickness = 0.0;
            if (plate.GetReportProperty("PROFILE.PLATE_THICKNESS", ref thickness) && thickness > 0.0)
            {
                return thickness;
            }
            string profile = plate.Profile.ProfileString ?? string.Empty;
            if (profile.StartsWith("PL", StringComparison.OrdinalIgnoreCase))
            {
                // For "PL12X200" this reads "12". If parsing fails, TryParse sets thickness to 0,
                // so 0 is returned when neither source gives a value.
                double.TryParse(profile.Substring(2).Split('*', 'X', 'x')[0], NumberStyles.Float, CultureInfo.InvariantCulture, out thickness);
            }
            return thickness;
        }

        // Points strictly between a and b on the circle about centre (a and b at the same distance).
        private static IEnumerable<Point> Arc(Point centre, Point a, Point b)
        {
            Vector u = new Vector(a - centre);
            Vector v = new Vector(b - centre);
            double radius = u.GetLength();
            double angle = u.GetAngleBetween(v);
            // w lies in the plane of u and v, square to u and turned towards v. It has no length
            // when u and v are parallel.
            Vector w = u.Cross(v).Cross(u).GetNormal();
            u = u.GetNormal();
            const int steps = 8;
            for (int i = 1; i < steps; i++)
            {
                // The end points a and b are left out, so the caller adds them. With 8 steps and a
                // 90 degree angle, the points fall every 11.25 degrees.
                double t = angle * i / steps;
                yield return centre + radius * Math.Cos(t) * u + radius * Math.Sin(t) * w;
            }
        }

        private static void CutBox(ModelObject part, LineSegment edge, Vector dir, double depth, double extra)
        {
            Vector along, down, across;
            if (!EdgeAxes(edge, dir, out along, out down, out across) || depth <= 0)
            {
                return;
            }
            Point mid = Util.Midpoint(edge);
            double half = depth * 0.5;
            // The cross-section is depth wide, centred across the edge, and depth deep, starting
            // at the edge in the down direction. For depth 20 it runs from -10 to 10 across and
            // from 0 to 20 down.
            CutPrism(part, new List<Point> { mid + -half * across, mid + half * across, mid + half * across + depth * down, mid + -half * across + depth * down },
                edge.Length() + 2 * extra);
        }

        // The edge direction, dir made square to it, and the third axis.
        private static bool EdgeAxes(LineSegment edge, Vector dir, out Vector along, out Vector down, out Vector across)
        {
            along = edge.GetDirectionVector().GetNormal();
            // down is dir with its part along the edge taken out. A dir along the edge leaves
            // nothing, and the 0.5 test rejects that case, since a normalised axis has length 1.
            down = along.Cross(dir).Cross(along).GetNormal();
            across = along.Cross(down).GetNormal();
            return edge.Length() > 1e-6 && down.GetLength() > 0.5;
        }

        // Cuts the prism with this cross-section (a polygon square to its length), length long about it.
        private static void CutPrism(ModelObject part, List<Point> polygon, double length)
        {
            ContourPlate cutter = NewCutter(length);
            foreach (Point point in polygon)
            {
                cutter.AddContourPoint(new ContourPoint(point, null));
            }
            Cut(part, cutter);
        }

        private static ContourPlate NewCutter(double thickness)
        {
            ContourPlate cutter = new ContourPlate();
            cutter.Name = "CUTPART";
            // Invariant culture keeps "PL12.5" from becoming "PL12,5" where the comma is the
            // decimal sign.
            cutter.Profile.ProfileString = "PL" + Math.Round(thickness, 3).ToString(CultureInfo.InvariantCulture);
            cutter.Material.MaterialString = "ANTIMATERIAL";
            cutter.Class = BooleanPart.BooleanOperativeClassName;
            // MIDDLE centres the cutter on its contour, so half the thickness lies on each side of
            // it.
            cutter.Position.Depth = Position.DepthEnum.MIDDLE;
            return cutter;
        }

        // Inserts the cutter, cuts it from the part and deletes it, as Tekla code does.
        private static bool Cut(ModelObject part, Part cutter)
        {
            if (!cutter.Insert())
            {
                return false;
            }
            BooleanPart cut = new BooleanPart();
            cut.Father = part;
            cut.Type = BooleanPart.BooleanTypeEnum.BOOLEAN_CUT;
            cut.SetOperativePart(cutter);
            bool done = cut.Insert();
            // The cutter is deleted whether or not the boolean was inserted. If the cutter itself
            // cannot be inserted, nothing is cut.
            cutter.Delete();
            return done;
        }
    }
}
