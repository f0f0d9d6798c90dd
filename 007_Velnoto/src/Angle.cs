/*
 * Builds one clip angle from its JSON object, inserts it as a Tekla beam and welds its legs to the
 * connected members. The constructor only reads data, sharing the main space with the Connection.
 * Insert must run next: it creates cBeam, turns, shifts and numbers it, and stores the heel and
 * leg points in the angle's own coordinate system. Before Insert, DoWelds returns at once and
 * GetThickness gives 0, while the point getters need cBeam; after it, they all re-read the stored
 * points through the beam's coordinate system at each call.
 */
using System;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using Velnoto.json;

namespace Velnoto
{
    // One clip angle of an AngleGroup, read like its sibling ClawAngle. Its heel lies at the centre point given to
    // Insert: the angle runs along "up", the secondary leg along "out" (on the secondary member) and the main
    // leg along up x out (on the main member).
    public class Angle
    {
        public enum AnglePos { Right, Left, Upper, Lower }

        /// <summary>
        /// Owning group; its connection supplies the input variables, the logging, the member beams
        /// and the shared main space.
        /// </summary>
        public AngleGroup cAngleGroup;
        public AnglePos eAnglePos;
        public int iId;
        public string sAngleProfile;
        public double dLength;
        public bool bHeightToSecondary;
        /// <summary>
        /// Main space used by this angle: the connection's main space, raised to at least
        /// Constants.ANGLES.MAIN_OFFSET_TOLERANCE.
        /// </summary>
        public double dActualMainSpace;
        public double dSecondarySpace;
        public QWeld cMainWeld;
        public QWeld cSecondaryWeld;
        public bool bMainWeldTopRight;
        public bool bMainWeldBottomLeft;
        public bool bSecondaryWeldTopRight;
        public bool bSecondaryWeldBottomLeft;
        public bool bMainFieldBolted;
        /// <summary>
        /// Part the secondary leg is welded to; nothing here sets it, and while it is null WeldLeg
        /// skips the secondary weld.
        /// </summary>
        public Part cEffectiveSecondary;
        /// <summary>
        /// The angle's beam; null until Insert runs, which DoWelds checks.
        /// </summary>
        public Beam cBeam;

        /// <summary>
        /// Set in Insert, in the work plane current at that call: the heel, the unit direction of
        /// the run and the unit directions of the two legs.
        /// </summary>
        private Point cHeel;
        private Vector cAlong;
        private Vector cSecondaryLeg;
        private Vector cMainLeg;
        // The heel and the leg ends in the angle's own coordinate system, to read them in any work plane later.
        private Point cHeelLocal, cSecondaryLegLocal, cMainLegLocal;

        /// <summary>
        /// Counter shared by all angles, giving the labels Angle0, Angle1, and so on; every Insert
        /// raises it and nothing here resets it.
        /// </summary>
        static int angleNumber = 0;

        public Angle(AngleGroup group, JsonNamedValue jAngleObj, AnglePos position)
        {
            cAngleGroup = group;
            eAnglePos = position;
            Connection conn = group.connection;

            // Prec.INVARIANT limits each lookup to the object's own members; an absent key gives
            // the default shown.
            iId = jAngleObj.GetInt("id", 0, Prec.INVARIANT);
            sAngleProfile = VelnotoConnUtils.GetProfile(jAngleObj.GetString("angle_profile", string.Empty, Prec.INVARIANT));
            dLength = jAngleObj.GetDouble("length", 0.0, Prec.INVARIANT);
            // Any direction other than exactly "HeightToMain", a missing one included, puts the
            // profile height on the secondary leg.
            bHeightToSecondary = jAngleObj.GetString("direction", string.Empty, Prec.INVARIANT) != "HeightToMain";
            dSecondarySpace = jAngleObj.GetDouble("secondary_space", 0.0, Prec.INVARIANT);

            // The connection's main space is shared by all its angles: the first angle read while
            // it is 0.0 sets it from its own main_space, and later angles keep that value.
            if (conn.dMainSpace == 0.0)
            {
                conn.dMainSpace = jAngleObj.GetDouble("main_space", 0.0, Prec.INVARIANT);
            }
            // Example: with a main space of 0.0 the actual space is the tolerance itself, and the
            // test below also records the tolerance on the connection.
            dActualMainSpace = Math.Max(conn.dMainSpace, Constants.ANGLES.MAIN_OFFSET_TOLERANCE);
            if (conn.dMainSpace <= Constants.ANGLES.MAIN_OFFSET_TOLERANCE)
            {
                conn.dMainOffsetTolerance = Constants.ANGLES.MAIN_OFFSET_TOLERANCE;
            }

            // A weld is built only when its member is a JSON object; otherwise it stays null and
            // WeldLeg skips that leg.
            JsonNamedValue jWeld = jAngleObj.GetNamedValue("main_weld_id", Prec.INVARIANT);
            if (jWeld != null && jWeld.Type == JValueType.jobject)
            {
                cMainWeld = new QWeld(jWeld);
            }
            jWeld = jAngleObj.GetNamedValue("secondary_weld_id", Prec.INVARIANT);
            if (jWeld != null && jWeld.Type == JValueType.jobject)
            {
                cSecondaryWeld = new QWeld(jWeld);
            }
            bMainWeldTopRight = jAngleObj.GetBool("main_weld_top_right", false, Prec.INVARIANT);
            bMainWeldBottomLeft = jAngleObj.GetBool("main_weld_bottom_left", false, Prec.INVARIANT);
            bSecondaryWeldTopRight = jAngleObj.GetBool("secondary_weld_top_right", false, Prec.INVARIANT);
            bSecondaryWeldBottomLeft = jAngleObj.GetBool("secondary_weld_bottom_left", false, Prec.INVARIANT);
            bMainFieldBolted = jAngleObj.GetBool("main_field_bolt", false, Prec.INVARIANT);
        }

        public void Insert(Vector up, Vector outVector, Point center)
        {
            cHeel = new Point(center);
            // Normalised so that the offsets along these directions below are true lengths; the
            // main leg is made square to both the run and the secondary leg.
            cAlong = up.GetNormal();
            cSecondaryLeg = outVector.GetNormal();
            cMainLeg = cAlong.Cross(cSecondaryLeg).GetNormal();

            cBeam = new Beam { Name = "ANGLE" };
            cBeam.Profile.ProfileString = sAngleProfile;
            cBeam.Material.MaterialString = cAngleGroup.connection.cInputVars.sAngleMat;
            cBeam.Position.Plane = Position.PlaneEnum.MIDDLE;
            cBeam.Position.Depth = Position.DepthEnum.MIDDLE;
            cBeam.Position.Rotation = Position.RotationEnum.FRONT;
            // The beam is centred on the heel along the run: with dLength 200 it starts 100 before
            // the heel and ends 100 after it.
            cBeam.StartPoint = cHeel + (-0.5 * dLength) * cAlong;
            cBeam.EndPoint = cHeel + (0.5 * dLength) * cAlong;
            cBeam.SetLabel("Angle" + angleNumber);
            angleNumber++;
            // A failed insert logs the angle's id and throws; cBeam is already set by then.
            if (!cBeam.Insert())
            {
                cAngleGroup.connection.LogError("Could not insert angle.", Log.ErrLevel.Error, Log.PartType.Angle, iId);
                throw new VelnotoException();
            }

            // Turn the profile's height onto its leg and put the profile box on the legs' side of the heel.
            double height = 0.0, width = 0.0;
            cBeam.GetReportProperty("PROFILE.HEIGHT", ref height);
            cBeam.GetReportProperty("PROFILE.WIDTH", ref width);
            Vector heightLeg = bHeightToSecondary ? cSecondaryLeg : cMainLeg;
            Vector widthLeg = bHeightToSecondary ? cMainLeg : cSecondaryLeg;
            // y is the beam's local Y after insertion and z completes it about the run; the offset
            // is the angle from y to the height leg about the run, in degrees and negated.
            // Example: a height leg along y gives 0, one along z gives -90.
            Vector y = cBeam.GetCoordinateSystem().AxisY.GetNormal();
            Vector z = cAlong.Cross(y);
            cBeam.Position.RotationOffset = -Math.Atan2(heightLeg.Dot(z), heightLeg.Dot(y)) * 180.0 / Math.PI;
            // With Plane and Depth at MIDDLE the reference line lies at the profile box centre, so
            // moving it by half the height along the height leg and half the width along the width
            // leg brings one corner of the box to the heel.
            Point shift = 0.5 * height * heightLeg + 0.5 * width * widthLeg;
            cBeam.StartPoint = cBeam.StartPoint + shift;
            cBeam.EndPoint = cBeam.EndPoint + shift;

            // The rotation, shift, phase and numbering take effect only with the Modify below;
            // without a phase the numbering uses phase 1.
            Phase phase = GetPhase();
            int phaseNumber = 1;
            if (phase != null)
            {
                cBeam.SetPhase(phase);
                phaseNumber = phase.PhaseNumber;
            }
            cBeam.PartNumber.Prefix = cAngleGroup.connection.cInputVars.GetAnglePrefix(phaseNumber);
            cBeam.PartNumber.StartNumber = cAngleGroup.connection.cInputVars.GetAngleStartNumber(phaseNumber);
            cBeam.Modify();
            // Taken after Modify so the stored points follow the final placement.
            Matrix toAngle = MatrixFactory.ToCoordinateSystem(cBeam.GetCoordinateSystem());
            cHeelLocal = toAngle.Transform(cHeel);
            cSecondaryLegLocal = toAngle.Transform(cHeel + cSecondaryLeg);
            cMainLegLocal = toAngle.Transform(cHeel + cMainLeg);
        }

        // The heel and the legs' directions in the current work plane.
        private Point Heel(out Vector secondaryLeg, out Vector mainLeg)
        {
            Matrix fromAngle = MatrixFactory.FromCoordinateSystem(cBeam.GetCoordinateSystem());
            Point heel = fromAngle.Transform(cHeelLocal);
            secondaryLeg = new Vector(fromAngle.Transform(cSecondaryLegLocal) - heel);
            mainLeg = new Vector(fromAngle.Transform(cMainLegLocal) - heel);
            return heel;
        }

        // Welds the main leg to the main member and the secondary leg to the secondary part, along the toes
        // and, as asked, across the top/right and bottom/left ends.
        public void DoWelds()
        {
            if (cBeam == null)
            {
                return;
            }
            Heel(out Vector secondaryLeg, out Vector mainLeg);
            // GetLegLength(false) is the main leg's length.
            WeldLeg(cMainWeld, cAngleGroup.effectiveMainBeam.Part, mainLeg, GetLegLength(false), bMainWeldTopRight, bMainWeldBottomLeft);
            WeldLeg(cSecondaryWeld, cEffectiveSecondary, secondaryLeg, GetLegLength(true), bSecondaryWeldTopRight, bSecondaryWeldBottomLeft);
        }

        public double GetThickness(bool atSecondary)
        {
            // The XOR gives the height leg FLANGE_THICKNESS_2 and the width leg
            // FLANGE_THICKNESS_1, whichever member the height faces; before Insert the thickness
            // stays 0.
            double thickness = 0;
            if (cBeam != null)
            {
                cBeam.GetReportProperty(atSecondary ^ bHeightToSecondary ? "PROFILE.FLANGE_THICKNESS_1" : "PROFILE.FLANGE_THICKNESS_2", ref thickness);
            }
            return thickness;
        }

        // The middle of the square where the legs meet, inside both legs.
        public Point GetCenterPoint()
        {
            Point heel = Heel(out Vector secondaryLeg, out Vector mainLeg);
            // Each leg's thickness spans along the other leg, so the main leg's thickness moves
            // the point along the secondary leg. Example: main leg 10 thick and secondary 12 give
            // heel + 5 along the secondary leg + 6 along the main leg.
            return heel + (0.5 * GetThickness(false)) * secondaryLeg + (0.5 * GetThickness(true)) * mainLeg;
        }

        // The inner corner of the legs.
        public Point GetInnerCornerPoint()
        {
            Point heel = Heel(out Vector secondaryLeg, out Vector mainLeg);
            // The same sums with full thicknesses: 10 and 12 give heel + 10 along the secondary
            // leg + 12 along the main leg.
            return heel + GetThickness(false) * secondaryLeg + GetThickness(true) * mainLeg;
        }

        private double GetLegLength(bool secondary)
        {
            double length = 0.0;
            // The height leg takes PROFILE.HEIGHT and the other leg PROFILE.WIDTH: secondary true
            // with bHeightToSecondary true gives the height, as do both false.
            cBeam.GetReportProperty(secondary == bHeightToSecondary ? "PROFILE.HEIGHT" : "PROFILE.WIDTH", ref length);
            return length;
        }

        private void WeldLeg(QWeld weld, Part part, Vector leg, double legLength, bool topRight, bool bottomLeft)
        {
            if (weld == null || part == null)
            {
                return;
            }
            Connection conn = cAngleGroup.connection;
            Point heel = Heel(out Vector secondaryLeg, out Vector mainLeg);
            // The run is rebuilt from the current legs, then turned so its top/right end points
            // along the filler beam's up plus right; a dot product of exactly 0 takes the reversed
            // run.
            Vector along = secondaryLeg.Cross(mainLeg).GetNormal();
            Vector topRightEnd = along.Dot(new Vector(conn.fillerBeam.UpVector + conn.fillerBeam.RightVector)) > 0.0 ? along : -1.0 * along;
            Point top = heel + (0.5 * dLength) * topRightEnd;
            Point bottom = heel + (-0.5 * dLength) * topRightEnd;
            // The toe weld runs the full length along the leg's far edge, legLength out from the
            // heel line; the end welds run from the heel out to that edge at the top/right and
            // bottom/left ends.
            weld.WeldPlateNoPrep(part, cBeam, new LineSegment(bottom + legLength * leg, top + legLength * leg));
            if (topRight)
            {
                weld.WeldPlateNoPrep(part, cBeam, new LineSegment(top, top + legLength * leg));
            }
            if (bottomLeft)
            {
                weld.WeldPlateNoPrep(part, cBeam, new LineSegment(bottom, bottom + legLength * leg));
            }
        }

        private Phase GetPhase()
        {
            Connection conn = cAngleGroup.connection;
            // Example: no welds and a field-bolted main leg take the secondary member's phase; a
            // shop-welded main leg with no shop secondary weld takes the main member's. When the
            // chosen part gives no phase, null is returned and Insert numbers with phase 1.
            bool atSecondary = (cSecondaryWeld != null && cSecondaryWeld.bShopWeld)
                || (!(cMainWeld != null && cMainWeld.bShopWeld) && bMainFieldBolted);
            Phase phase;
            return (atSecondary ? conn.fillerBeam : conn.mainBeam).Part.GetPhase(out phase) ? phase : null;
        }
    }
}
