/*
 * Reads a Tekla part into a profile type, section sizes and a start/end/up frame, and derives from
 * them the corner points, lines and bounding planes that connection code intersects with. Each
 * constructor reads the profile values once with ReadProfile; ReadGeometry, or ReadPlate for
 * contour plates, stores the ends as the model reports them in the work plane current at that
 * time, and Refresh re-reads them. Every point, vector and plane property is computed on access
 * from start, end, out0 and up and returns a new object, and TrueDirection chooses which stored
 * end counts as the start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;

namespace Velnoto
{
    // A member (or plate) of a connection with its geometry in the current work plane: the start is the end at
    // the connection (TrueDirection false swaps the part's ends), OutVector runs from start to end, UpVector is
    // the profile's height direction and RightVector = OutVector x UpVector. For a plate, RightVector is its normal.
    public class QBeam
    {
        public enum BeamType { I_BEAM, HSS, Channel, Angle, Plate, Other }

        /// <summary>
        /// The secondary member when this is the main member; only the GUID constructor sets it,
        /// and GetInnerFlangePlane takes the right side as near while it is null.
        /// </summary>
        private readonly QBeam other;
        /// <summary>
        /// True only for PROFILE_TYPE "RO"; it makes the width equal the height and gives round
        /// faces in GetHSSIntersectionPlane.
        /// </summary>
        private bool round;
        /// <summary>
        /// Stored as read, before TrueDirection: out0 is the unit direction from start to end, and
        /// up is the profile's unit Y made square to it.
        /// </summary>
        private Point start;
        private Point end;
        private Vector out0;
        private Vector up;

        public Part Part;
        public BeamType eBeamType;
        public double BeamHeight;
        public double BeamWidth;
        public double WebThickness;
        public double FlangeThickness;
        public double MaxFlangeThickness;
        public double WallThickness;
        public double FlangeSlope;
        public double KValue;
        public double K1Value;

        // Reads the part by GUID; other is the secondary member when this is the main member.
        public QBeam(Model model, string guid, QBeam other, bool trueDirection)
        {
            this.other = other;
            TrueDirection = trueDirection;
            // The GUID is turned into an identifier for SelectModelObject; when that yields
            // nothing that is a Part, VelnotoException is thrown.
            Part = model.SelectModelObject(model.GetIdentifierByGUID(guid)) as Part;
            if (Part == null)
            {
                throw new VelnotoException("No part with GUID " + guid + " in the model.");
            }
            ReadProfile();
            ReadGeometry();
        }

        /// <summary>
        /// Sets no other member, so GetInnerFlangePlane always takes near as the right side;
        /// Refresh selects the part before reading its geometry.
        /// </summary>
        public QBeam(Model model, Part part, bool trueDirection = true)
        {
            TrueDirection = trueDirection;
            Part = part;
            ReadProfile();
            Refresh();
        }

        public string Name => Part.Name;

        public string Guid => Part.Identifier.GUID.ToString().ToUpperInvariant();

        public bool TrueDirection { get; set; }

        // Re-reads the part in the current work plane.
        public void Refresh()
        {
            Part.Select();
            ReadGeometry();
        }

        /// <summary>
        /// Copies are returned, so callers may change them; with TrueDirection false the stored end
        /// becomes the start, while the Orig points ignore TrueDirection.
        /// </summary>
        public Point StartPoint => new Point(TrueDirection ? start : end);
        public Point EndPoint => new Point(TrueDirection ? end : start);
        public Point OrigStartPoint => new Point(start);
        internal Point OrigEndPoint => new Point(end);

        /// <summary>
        /// Only OutVector flips with TrueDirection while UpVector stays, so RightVector flips too:
        /// right is judged looking from the connection end along the member.
        /// </summary>
        public Vector OutVector => TrueDirection ? new Vector(out0) : -1.0 * out0;
        public Vector UpVector => new Vector(up);
        public Vector RightVector => OutVector.Cross(up).GetNormal();

        /// <summary>
        /// Box points of the section at either end, built by At. Example: height 300 and width 150
        /// put StartTopRightPoint 150 along up and 75 along RightVector from StartPoint.
        /// </summary>
        public Point StartTopPoint => At(StartPoint, 1, 0);
        public Point StartBottomPoint => At(StartPoint, -1, 0);
        public Point StartRightPoint => At(StartPoint, 0, 1);
        public Point StartLeftPoint => At(StartPoint, 0, -1);
        public Point StartTopRightPoint => At(StartPoint, 1, 1);
        public Point StartTopLeftPoint => At(StartPoint, 1, -1);
        public Point StartBottomRightPoint => At(StartPoint, -1, 1);
        public Point StartBottomLeftPoint => At(StartPoint, -1, -1);
        public Point EndTopPoint => At(EndPoint, 1, 0);
        public Point EndBottomPoint => At(EndPoint, -1, 0);
        public Point EndRightPoint => At(EndPoint, 0, 1);
        public Point EndLeftPoint => At(EndPoint, 0, -1);

        public Line CenterLine => new Line(StartPoint, EndPoint);
        public Line TopLine => new Line(StartTopPoint, EndTopPoint);
        public Line BottomLine => new Line(StartBottomPoint, EndBottomPoint);

        /// <summary>
        /// Faces of the outer bounding box, each with its normal pointing outward from the member.
        /// </summary>
        public GeometricPlane TopPlane => new GeometricPlane(StartTopPoint, UpVector);
        public GeometricPlane BottomPlane => new GeometricPlane(StartBottomPoint, -1.0 * up);
        public GeometricPlane RightPlane => new GeometricPlane(StartRightPoint, RightVector);
        public GeometricPlane LeftPlane => new GeometricPlane(StartLeftPoint, -1.0 * RightVector);

        // The part's own coordinate system (a copy).
        public CoordinateSystem CoordSystem => Part.GetCoordinateSystem();

        // The coordinate system at the connection end: origin StartPoint, X to EndPoint, Y up.
        public CoordinateSystem FixedCoordSystem => eBeamType == BeamType.Plate
            ? CoordSystem
            : new CoordinateSystem(StartPoint, new Vector(EndPoint - StartPoint), UpVector);

        public GeometricPlane GetPlane(string side)
        {
            // Names must match exactly, in upper case; any other side gives null.
            switch (side)
            {
                case "RIGHT": return RightPlane;
                case "LEFT": return LeftPlane;
                case "TOP": return TopPlane;
                case "BOTTOM": return BottomPlane;
                default: return null;
            }
        }

        // The web's middle plane.
        public GeometricPlane GetWebPlane()
        {
            return new GeometricPlane(StartPoint, RightVector);
        }

        public bool FillerBeamToRight(QBeam filler)
        {
            // Compares the filler's midpoint, taken from its stored ends, with this member's
            // start; a midpoint exactly on the plane counts as not to the right here, and as not
            // above in FillerBeamAbove.
            return new Vector(filler.Middle - StartPoint).Dot(RightVector) > 0.0;
        }

        public bool FillerBeamAbove(QBeam filler)
        {
            return new Vector(filler.Middle - StartPoint).Dot(up) > 0.0;
        }

        // The inner face of the top (or bottom) flange, moved offset towards the web's middle, on the side of the
        // secondary member (near) or the other side; its normal points away from that flange. For sloped flanges
        // the origin is halfway along the outstand, where the flange is FlangeThickness thick.
        public GeometricPlane GetInnerFlangePlane(bool top, bool near = true, double offset = 0.0)
        {
            // side is +1 for the right and -1 for the left; without other, near is the right, with
            // other it is the filler's side. Example: filler to the left and near true give -1.
            double side = (other == null || FillerBeamToRight(other)) == near ? 1.0 : -1.0;
            double flange = top ? 1.0 : -1.0;
            // Example: for the top flange the normal is -up, tilted by FlangeSlope toward the
            // chosen outstand.
            Vector normal = new Vector(-flange * up + side * FlangeSlope * RightVector).GetNormal();
            // Example: web 10 and width 150 give an outstand of 5 + 35 = 40; with height 300 and
            // flange 12 the top origin lies 138 along up and 40 to the chosen side of StartPoint.
            double outstand = 0.5 * WebThickness + 0.25 * (BeamWidth - WebThickness);
            Point origin = StartPoint + flange * (0.5 * BeamHeight - FlangeThickness) * up + side * outstand * RightVector;
            return new GeometricPlane(origin + offset * normal, normal);
        }

        // The outer face hit by the line (from the secondary member, pointing away from this member).
        public GeometricPlane GetHSSIntersectionPlane(Line line)
        {
            Vector right = RightVector;
            // r and u are the line's components along right and up; the larger picks a side face
            // or the top/bottom face, and a tie takes the top/bottom face. A round section uses
            // both, so its plane touches the circle of radius BeamWidth/2 in the line's direction.
            double r = line.Direction.Dot(right);
            double u = line.Direction.Dot(up);
            Vector normal;
            double distance;
            if (round)
            {
                normal = new Vector(r * right + u * up).GetNormal();
                distance = 0.5 * BeamWidth;
            }
            else if (Math.Abs(r) > Math.Abs(u))
            {
                normal = Math.Sign(r) * right;
                distance = eBeamType == BeamType.I_BEAM ? 0.5 * WebThickness : 0.5 * BeamWidth;
            }
            else
            {
                normal = Math.Sign(u) * up;
                distance = 0.5 * BeamHeight;
            }
            return new GeometricPlane(StartPoint + distance * normal, normal);
        }

        /// <summary>
        /// Midpoint of the stored ends, the same whichever way TrueDirection points.
        /// </summary>
        private Point Middle => new Point((start.X + end.X) * 0.5, (start.Y + end.Y) * 0.5, (start.Z + end.Z) * 0.5);

        private Point At(Point point, int height, int width)
        {
            // height and width are -1, 0 or 1 and move half the section height along up and half
            // the width along RightVector.
            return point + (height * 0.5 * BeamHeight) * up + (width * 0.5 * BeamWidth) * RightVector;
        }

        private double Report(string name)
        {
            // Stays 0.0 when the report call does not set it.
            double value = 0.0;
            Part.GetReportProperty(name, ref value);
            return value;
        }

        private void ReadProfile()
        {
            string type = string.Empty;
            Part.GetReportProperty("PROFILE_TYPE", ref type);
            // Both "M" and "RO" count as HSS, but only "RO" is round; unlisted types become Other.
            switch (type)
            {
                case "I": eBeamType = BeamType.I_BEAM; break;
                case "U": eBeamType = BeamType.Channel; break;
                case "L": eBeamType = BeamType.Angle; break;
                case "M":
                case "RO": eBeamType = BeamType.HSS; break;
                case "B": eBeamType = BeamType.Plate; break;
                default: eBeamType = BeamType.Other; break;
            }
            round = type == "RO";
            // A contour plate is a Plate whatever its profile type; its thickness stands for the
            // width, web and flange, and the height and the other sizes stay 0.
            if (Part is ContourPlate)
            {
                eBeamType = BeamType.Plate;
                BeamWidth = WebThickness = FlangeThickness = VelnotoConnUtils.PlateThickness(Part);
                return;
            }
            BeamHeight = Report("PROFILE.HEIGHT");
            // For a round section the width is the diameter, taken from the height.
            BeamWidth = round ? BeamHeight : Report("PROFILE.WIDTH");
            WallThickness = Report("PROFILE.PLATE_THICKNESS");
            WebThickness = Report("PROFILE.WEB_THICKNESS");
            FlangeThickness = Report("PROFILE.FLANGE_THICKNESS");
            // A web or flange thickness of 0 or less falls back to the wall thickness,
            // PROFILE.PLATE_THICKNESS.
            if (WebThickness <= 0.0)
            {
                WebThickness = WallThickness;
            }
            if (FlangeThickness <= 0.0)
            {
                FlangeThickness = WallThickness;
            }
            double radius = Report("PROFILE.ROUNDING_RADIUS_1");
            FlangeSlope = Report("PROFILE.FLANGE_SLOPE_RATIO");
            // FlangeThickness is taken at mid-outstand, so at the web the flange is thicker by the
            // slope times a quarter of width minus web. Example: width 150, web 10, flange 12,
            // slope 0.1 and radius 8 give 12 + 0.25*0.1*140 = 15.5, KValue 23.5 and K1Value 13.
            MaxFlangeThickness = FlangeThickness + 0.25 * FlangeSlope * (BeamWidth - WebThickness);
            KValue = MaxFlangeThickness + radius;
            K1Value = 0.5 * WebThickness + radius;
        }

        private void ReadGeometry()
        {
            ContourPlate plate = Part as ContourPlate;
            if (plate != null)
            {
                ReadPlate(plate);
                return;
            }
            CoordinateSystem system = Part.GetCoordinateSystem();
            // Only the first and last centre-line points are kept, as the part's ends.
            ArrayList centerLine = Part.GetCenterLine(false);
            start = new Point((Point)centerLine[0]);
            end = new Point((Point)centerLine[centerLine.Count - 1]);
            out0 = new Vector(end - start).GetNormal();
            // up is the part's local Y with any part along the member removed, so the frame stays
            // square.
            up = Square(system.AxisY, out0);
        }

        // A plate: the middle of its contour, out along its first edge, right along its normal.
        private void ReadPlate(ContourPlate plate)
        {
            List<Point> points = new List<Point>();
            // The normal is summed by Newell's method over the contour edges, so its sign follows
            // the order of the points; the centre is the mean of the points, not the area
            // centroid.
            foreach (ContourPoint point in plate.Contour.ContourPoints)
            {
                points.Add(new Point(point.X, point.Y, point.Z));
            }
            Point normal = new Point();
            Point centre = new Point();
            for (int i = 0; i < points.Count; i++)
            {
                Point a = points[i];
                Point b = points[(i + 1) % points.Count];
                normal += new Point((a.Y - b.Y) * (a.Z + b.Z), (a.Z - b.Z) * (a.X + b.X), (a.X - b.X) * (a.Y + b.Y));
                centre += a;
            }
            Vector n = new Vector(normal).GetNormal();
            // start and end are the same point, so a plate has no length; out is the first edge
            // made square to the normal, and up = n x out makes RightVector equal n while
            // TrueDirection is true.
            start = end = new Point(centre.X / points.Count, centre.Y / points.Count, centre.Z / points.Count);
            out0 = Square(new Vector(points[1] - points[0]), n);
            up = n.Cross(out0).GetNormal();
        }

        // vector made square to axis and of unit length.
        private static Vector Square(Vector vector, Vector axis)
        {
            // Removes the component along axis, which must be of unit length. Example: (1, 1, 0)
            // against axis (1, 0, 0) gives (0, 1, 0).
            return new Vector(vector - vector.Dot(axis) * axis).GetNormal();
        }
    }
}
