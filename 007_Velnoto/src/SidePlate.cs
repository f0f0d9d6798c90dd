/*
 * Builds one side plate of a steel connection in a Tekla Structures model from a JSON description,
 * then inserts it, cuts an optional lifting slot and adds its welds. The constructor reads sizes,
 * optional weld definitions, contour points and material, and picks the member the plate attaches
 * to: a doubler plate when a doubler id is given, otherwise the connection's main beam. Insert
 * then derives a local frame (reference point plus three axes) from the connection type, maps each
 * contour point into that frame and rounds interior corners. It also sets profile, material, name,
 * numbering and label, and only after a successful model insert cuts the slot and calls DoWelds.
 * DoWelds, GetBoltedParts, GetNormal and GetCenter read cPlate, cRefPoint and the axes that Insert
 * sets, so they give useful results only after Insert has run.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Velnoto.json;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using Point = Tekla.Structures.Geometry3d.Point;

namespace Velnoto {
    public class SidePlate {
        /// <summary>
        /// Owning group; every access to the connection (beams, input variables, error logging)
        /// goes through its connection field.
        /// </summary>
        private SidePlateGroup cSidePlateGroup;
        private SidePlatePos eSidePlatePos;

        public int iId;
        public double dLength;
        public double dWidth;
        public double dThickness;
        /// <summary>
        /// Contour keyed by the index computed in the constructor; SortedList keeps Values in key
        /// order, and Insert, DoWelds and CheckInternalPoints all address points by that position
        /// (Values[0], Values[1], Values[2], last).
        /// </summary>
        public SortedList<int, JsonContourPoint> lContourPoints;

        /// <summary>
        /// Each of the four welds stays null when the JSON lacks its id, and DoWelds and
        /// WeldTopDeckSupportPlate skip the matching weld in that case.
        /// </summary>
        public QWeld cMainFlangeWeld;
        public QWeld cMainWebWeld;
        public QWeld cSecondaryFlangeWeld;
        public QWeld cSecondaryWebWeld;

        public Doubler cMainDoubler;
        /// <summary>
        /// Member the plate is attached to: a doubler plate wrapped as a QBeam when a doubler is
        /// set, else the connection's main beam; Insert compares it by reference with conn.mainBeam
        /// to choose how the reference point is found.
        /// </summary>
        public QBeam effectiveMainBeam;
        /// <summary>
        /// Null until Insert runs.
        /// </summary>
        public ContourPlate cPlate;
        /// <summary>
        /// Filled only by GetIntersectionPlane, never by Insert.
        /// </summary>
        public GeometricPlane cIntersectionPlane;
        /// <summary>
        /// Local frame set by Insert; contour points, slot offsets and weld lines are all expressed
        /// relative to it.
        /// </summary>
        public Point cRefPoint;
        public Vector cRefVectorX;
        public Vector cRefVectorY;
        public Vector cRefVectorZ;
        public int left_side_bolt;
        public int right_side_bolt;

        public string sMaterialGrade;
        public string sPlateName;

        /// <summary>
        /// Appended to the plate label and incremented after each Insert, so the first label is
        /// "SidePlate0".
        /// </summary>
        private int SideNumber;
        /// <summary>
        /// Lifting-hole slot description; when present Insert cuts the slot after the plate is
        /// inserted.
        /// </summary>
        private JsonNamedValue slotobj;

        public enum SidePlatePos {
            TopFlange,
            BottomFlange,
            NearWeb,
            FarWeb,
            TopFlangeFiller,
            BottomFlangeFiller,
            NearWebFiller,
            FarWebFiller,
            TopDeckSupport,
        }

        /// <summary>
        /// Requires group.connection to be set, because the doubler fallback and error logging read
        /// it; an unknown doubler id is logged and raised as VelnotoException, so no partly built
        /// plate is returned.
        /// </summary>
        public SidePlate(SidePlateGroup group, JsonNamedValue jSidePlateObj, SidePlatePos position, Dictionary<int, Doubler> doublers) {
            cSidePlateGroup = group;
            eSidePlatePos = position;
            iId = jSidePlateObj.GetInt("id");
            dLength = jSidePlateObj.GetDouble("length");
            dWidth = jSidePlateObj.GetDouble("width");
            dThickness = jSidePlateObj.GetDouble("thickness");
            left_side_bolt = jSidePlateObj.GetInt("secondary_left_side_bolt_arrangement_id");
            right_side_bolt = jSidePlateObj.GetInt("secondary_right_side_bolt_arrangement_id");
            slotobj = jSidePlateObj.GetNamedValue("lifting_hole_slots_id");
            var main_flange_weld_id = jSidePlateObj.GetNamedValue("main_flange_weld_id");
            if (main_flange_weld_id != null) {
                cMainFlangeWeld = new QWeld(main_flange_weld_id);
            }

            var main_web_weld_id = jSidePlateObj.GetNamedValue("main_web_weld_id");
            if (main_web_weld_id != null) {
                cMainWebWeld = new QWeld(main_web_weld_id);
            }

            var secondary_flange_weld_id = jSidePlateObj.GetNamedValue("secondary_flange_weld_id");
            if (secondary_flange_weld_id != null) {
                cSecondaryFlangeWeld = new QWeld(secondary_flange_weld_id);
            }

            var secondary_web_weld_id = jSidePlateObj.GetNamedValue("secondary_web_weld_id");
            if (secondary_web_weld_id != null) {
                cSecondaryWebWeld = new QWeld(secondary_web_weld_id);
            }

            // Ids of zero or less mean no doubler; a positive id must exist in the dictionary,
            // e.g. id 3 with no entry 3 logs "Could not find doubler: 3 at main beam." and throws.
            int DoublerNo = jSidePlateObj.GetInt("main_web_doubler_id");
            if (DoublerNo > 0) {
                if (doublers.ContainsKey(DoublerNo)) {
                    cMainDoubler = doublers[DoublerNo];
                    effectiveMainBeam = GetCorrectPlate(cMainDoubler);
                }
                else {
                    string message = string.Format(CultureInfo.InvariantCulture, "Could not find doubler: {0} at main beam.", DoublerNo);
                    cSidePlateGroup.connection.LogError(message, Log.ErrLevel.Error, Log.PartType.SidePlate, iId);
                    throw new VelnotoException();
                }
            }
            else {
                effectiveMainBeam = cSidePlateGroup.connection.mainBeam;
            }

            // Points whose id and group id are both zero are keyed by their position in the JSON
            // list; others by iId - iGroupId, e.g. id 12 in group 10 gets key 2; a repeated key
            // makes SortedList.Add throw.
            lContourPoints = new SortedList<int, JsonContourPoint>();
            List<JsonNamedValue> lContourPointsJson = jSidePlateObj.GetList("contour", -1);
            var ContourId = 0;
            foreach (JsonNamedValue namedValue in lContourPointsJson) {
                var cContourPoint = new JsonContourPoint(namedValue);
                if (cContourPoint.iId == 0 && cContourPoint.iGroupId == 0) {
                    lContourPoints.Add(ContourId, cContourPoint);
                }
                else {
                    lContourPoints.Add(cContourPoint.iId - cContourPoint.iGroupId, cContourPoint);
                }

                ContourId++;
            }

            // An empty grade still goes through GetMaterialName; Insert later falls back to its
            // material argument only when the result is null or empty.
            sMaterialGrade = jSidePlateObj.GetString("material_grade", string.Empty);
            sMaterialGrade = InputVariables.GetMaterialName(sMaterialGrade);
            // The fallback passed is sPlateName itself, which is still null at this point.
            sPlateName = jSidePlateObj.GetString("plate_name", sPlateName);
        }

        /// <summary>
        /// Picks the doubler plate on the filler beam's side of the main beam: the right plate when
        /// FillerBeamToRight is true, the left one otherwise, each wrapped in a new QBeam over the
        /// model.
        /// </summary>
        public QBeam GetCorrectPlate(Doubler doubler) {
            return !cSidePlateGroup.connection.mainBeam.FillerBeamToRight(cSidePlateGroup.connection.fillerBeam)
                ? new QBeam(cSidePlateGroup.connection.model.cModel, doubler.cLeftDoublerPlate)
                : new QBeam(cSidePlateGroup.connection.model.cModel, doubler.cRightDoublerPlate);
        }

        public void Insert(Connection conn, string material) {
            conn.IntersectPlane = null;
            // For most connection types the reference point is where the filler beam's top line
            // meets the connection's intersect plane, with X right along the main member, Y out
            // from it and Z up.
            if (conn.eConnectionType == ConnType.ColumnFlange) {
                this.cRefPoint = Intersection.LineToPlane(conn.fillerBeam.TopLine, conn.IntersectPlane);
                this.cRefVectorY = conn.OutFromMain;
                this.cRefVectorZ = conn.UpMain;
                this.cRefVectorX = conn.RightOnMain;
            }
            else if (conn.eConnectionType == ConnType.Beam || conn.eConnectionType == ConnType.BeamSplice) {
                // With a doubler, the reference point lies on the doubler face toward the filler
                // beam: a plane offset half the web thickness along RightVector (flipped when the
                // filler is on the left), e.g. a 12 mm plate gives a 6 mm offset.
                if (this.effectiveMainBeam != conn.mainBeam) {
                    GeometricPlane mainplane;
                    var offset = this.effectiveMainBeam.WebThickness * 0.5;
                    if (this.effectiveMainBeam.FillerBeamToRight(conn.fillerBeam)) {
                        mainplane = new GeometricPlane(this.effectiveMainBeam.StartPoint + (this.effectiveMainBeam.RightVector * offset),
                            this.effectiveMainBeam.RightVector);
                    }
                    else {
                        mainplane = new GeometricPlane(
                            this.effectiveMainBeam.StartPoint + (this.effectiveMainBeam.RightVector * (-1.0 * offset)),
                            this.effectiveMainBeam.RightVector * -1.0);
                    }
                    this.cRefPoint = Intersection.LineToPlane(conn.fillerBeam.TopLine, mainplane);
                }
                else {
                    this.cRefPoint = Intersection.LineToPlane(conn.fillerBeam.TopLine, conn.IntersectPlane);
                }
            
               this.cRefVectorY = conn.OutFromMain;
                this.cRefVectorZ = conn.UpMain;
                this.cRefVectorX = conn.RightOnMain;
            }
            else if (conn.eConnectionType == ConnType.Embed) {
                this.cRefPoint = Intersection.LineToPlane(conn.fillerBeam.TopLine, conn.IntersectPlane);
                this.cRefVectorY = conn.OutFromMain;
                this.cRefVectorZ = conn.UpMain;
                this.cRefVectorX = conn.RightOnMain;
            }
            else if (conn.eConnectionType == ConnType.BeamToHSSColumn) {
                this.cRefPoint = Intersection.LineToPlane(conn.fillerBeam.TopLine, conn.IntersectPlane);
                this.cRefVectorY = conn.OutFromMain;
                this.cRefVectorZ = conn.UpMain;
                this.cRefVectorX = conn.RightOnMain;
            }
            else if (conn.eConnectionType == ConnType.ColumnSplice) {
                // Column splices use the filler member's centre line instead of its top line.
                this.cRefPoint = Intersection.LineToPlane(conn.fillerBeam.CenterLine, conn.IntersectPlane);
                this.cRefVectorY = conn.OutFromMain;
                this.cRefVectorZ = conn.UpMain;
                this.cRefVectorX = conn.RightOnMain;
            }
            else if (conn.eConnectionType == ConnType.BeamToHSSBeam) {
                this.cRefPoint = Intersection.LineToPlane(conn.fillerBeam.TopLine, conn.IntersectPlane);
                this.cRefVectorY = conn.OutFromMain;
                this.cRefVectorZ = conn.UpMain;
                this.cRefVectorX = conn.RightOnMain;
            }
            else if (conn.eConnectionType == ConnType.VBDiagonalBracingToGussetPlate) {
                // Diagonal bracing reuses the gusset plate's reference point and turns the frame:
                // X runs out from the main member, Y along its left (negated right) vector, Z up.
                cRefPoint = conn.gussetPlate.cRefPoint;
                cRefVectorY = -1.0 * conn.RightOnMain;
                cRefVectorZ = conn.UpMain;
                cRefVectorX = conn.OutFromMain;
            }
            else {
                // Unrecognised types are logged and thrown before any plate is created.
                string message = string.Format(CultureInfo.InvariantCulture, "conn.eConnectionType not set.");
                cSidePlateGroup.connection.LogError(message, Log.ErrLevel.Error, Log.PartType.SidePlate, iId);
                throw new VelnotoException();
            }

            cPlate = new ContourPlate();
            // Points strictly inside the contour's bounding box with no chamfer of their own get a
            // rounding of USER_CORNER_RADIUS; all other points keep their own chamfer, which may
            // be null.
            SortedSet<int> sInternalIndex = CheckInternalPoints();
            for (int i = 0; i < this.lContourPoints.Count; i++) {
                var cContourPoint = sInternalIndex.Contains(i) && lContourPoints.Values[i].oChamfer == null ?
                    lContourPoints.Values[i].GetTeklaContourPoint(this.cRefPoint, this.cRefVectorX, this.cRefVectorY, this.cRefVectorZ,
                        new Chamfer(Constants.USER_CORNER_RADIUS, Constants.USER_CORNER_RADIUS, Chamfer.ChamferTypeEnum.CHAMFER_ROUNDING)) :
                    lContourPoints.Values[i].GetTeklaContourPoint(this.cRefPoint, this.cRefVectorX, this.cRefVectorY, this.cRefVectorZ,
                        lContourPoints.Values[i].oChamfer);
                this.cPlate.AddContourPoint(cContourPoint);
            }
            // Profile is "PL" plus the thickness rounded to three decimals in invariant culture,
            // e.g. 12.7 gives "PL12.7" whatever the local decimal separator.
            this.cPlate.Profile.ProfileString = "PL" + Math.Round(this.dThickness, 3).ToString(CultureInfo.InvariantCulture);
            // Middle plane and middle depth centre the plate thickness on the contour points.
            this.cPlate.Position.Plane = Position.PlaneEnum.MIDDLE;
            this.cPlate.Position.Rotation = Position.RotationEnum.FRONT;
            this.cPlate.Position.Depth = Position.DepthEnum.MIDDLE;
            if (string.IsNullOrEmpty(this.sMaterialGrade)) {
                this.cPlate.Material.MaterialString = material;
            }
            else {
                this.cPlate.Material.MaterialString = this.sMaterialGrade;
            }
            if (!string.IsNullOrEmpty(this.sPlateName)) {
                cPlate.Name = sPlateName;
            }

            // Column splices take the phase from the main beam, all other types from the filler
            // beam; that phase number selects the part prefix and start number.
            Phase phase = new Phase();
            if (conn.eConnectionType == ConnType.ColumnSplice) {
                this.cSidePlateGroup.connection.mainBeam.Part.GetPhase(out phase);
            }
            else {
                this.cSidePlateGroup.connection.fillerBeam.Part.GetPhase(out phase);
            }
            int iPhase = phase.PhaseNumber;
            this.cPlate.PartNumber.Prefix = this.cSidePlateGroup.connection.cInputVars.GetPartPrefix(iPhase);
            this.cPlate.PartNumber.StartNumber = this.cSidePlateGroup.connection.cInputVars.GetPartStartNumber(iPhase);
            this.cPlate.SetLabel("SidePlate" + this.SideNumber);
            this.SideNumber++;
            // Slot cutting and welding happen only when the model insert succeeds; a failed insert
            // skips both without any error.
            if (this.cPlate.Insert()) {
                if (slotobj != null) {
                    // Slot centre is the reference point shifted by the centre-line offset along X
                    // and the edge offset along Y, then projected onto the inserted plate's plane.
                    var coordinateSystem = this.cPlate.GetCoordinateSystem();
                    GeometricPlane offsetPlane = new GeometricPlane(coordinateSystem);
                    var cSlot = new Slot(slotobj);
                    Point offsetPoint = Projection.PointToPlane(this.cRefPoint + (cSlot.dCenterlineOffset*cRefVectorX) + (cSlot.dEdgeOffset*cRefVectorY), offsetPlane);
                    this.DoSlots(coordinateSystem, offsetPoint, cSlot);

                }
                DoWelds();
            }
        }

        /// <summary>
        /// Builds a rectangle centred on the given point in the plate's own axes, with length along
        /// AxisX and width along AxisY, every corner rounded by the slot radius; e.g. length 100
        /// and width 30 put corners at ±50 and ±15 from the centre. The corners are added in
        /// reverse order (3, 2, 1, 0), and the cut depth is the rounded thickness plus 2, so the
        /// cut goes through the whole plate.
        /// </summary>
        public void DoSlots(CoordinateSystem coordinateSystem, Point teklaCPoint, Slot cSlot) {
            Point retPoint0 = teklaCPoint - coordinateSystem.AxisY.GetNormal() * cSlot.dWidth * 0.5 - coordinateSystem.AxisX.GetNormal() * cSlot.dLength * 0.5;
            Point retPoint1 = retPoint0 + coordinateSystem.AxisX.GetNormal() * cSlot.dLength;
            Point retPoint2 = retPoint1 + coordinateSystem.AxisY.GetNormal() * cSlot.dWidth;
            Point retPoint3 = retPoint0 + coordinateSystem.AxisY.GetNormal() * cSlot.dWidth;
            Chamfer chamfer = new Chamfer(cSlot.dRadius, cSlot.dRadius, Chamfer.ChamferTypeEnum.CHAMFER_ROUNDING);
            Contour contour = new Contour();
            Tekla.Structures.Model.ContourPoint contourPoint0 = new Tekla.Structures.Model.ContourPoint(retPoint0, chamfer);
            Tekla.Structures.Model.ContourPoint contourPoint1 = new Tekla.Structures.Model.ContourPoint(retPoint1, chamfer);
            Tekla.Structures.Model.ContourPoint contourPoint2 = new Tekla.Structures.Model.ContourPoint(retPoint2, chamfer);
            Tekla.Structures.Model.ContourPoint contourPoint3 = new Tekla.Structures.Model.ContourPoint(retPoint3, chamfer);
            contour.AddContourPoint(contourPoint3);
            contour.AddContourPoint(contourPoint2);
            contour.AddContourPoint(contourPoint1);
            contour.AddContourPoint(contourPoint0);
            VelnotoConnUtils.CutContourPart(this.cPlate, contour,Math.Round(this.dThickness, 3)+2);
        }

        /// <summary>
        /// Describes the inserted plate as one bolted part, using its thickness, its origin as
        /// centre point and the given main-part flag, and appends it to the caller's list; cPlate
        /// must already be inserted.
        /// </summary>
        public void GetBoltedParts(ref List<BoltedPart> partsList, QBolts bolts, SidePlatePos platePos, bool isMainPart = true) {
            BoltedPart boltPart = bolts.GetBoltedPart(cPlate, Log.PartType.SidePlate, bolts.cBoltedPart.eHoleType, false);
            boltPart.dPartThickness = dThickness;
            boltPart.cCenterPoint = cPlate.GetCoordinateSystem().Origin;
            boltPart.bMainPart = isMainPart;
            partsList.Add(boltPart);
        }

        /// <summary>
        /// Places a plane on the face of the effective main member that faces the filler beam, with
        /// its normal pointing toward the filler.
        /// </summary>
        public void GetIntersectionPlane() {
            if (this.cSidePlateGroup.connection.eConnectionType == ConnType.ColumnFlange) {
                // Column flange: the plane lies half the beam height above or below the start
                // point, on the flange the filler beam sits on.
                var offsetDistance = effectiveMainBeam.BeamHeight * 0.5;
                if (effectiveMainBeam.FillerBeamAbove(cSidePlateGroup.connection.fillerBeam)) {
                    this.cIntersectionPlane = new GeometricPlane(effectiveMainBeam.StartPoint + (effectiveMainBeam.UpVector * offsetDistance),
                        effectiveMainBeam.UpVector);
                }
                else {
                    this.cIntersectionPlane = new GeometricPlane(
                        effectiveMainBeam.StartPoint + (effectiveMainBeam.UpVector * (-1.0 * offsetDistance)),
                        effectiveMainBeam.UpVector * -1.0);
                }
            }
            else if (this.cSidePlateGroup.connection.eConnectionType == ConnType.Embed) {
                // Embed: the plane lies half the beam width out along OutVector.
                this.cIntersectionPlane = new GeometricPlane(effectiveMainBeam.StartPoint + (effectiveMainBeam.OutVector * (effectiveMainBeam.BeamWidth * 0.5)), effectiveMainBeam.OutVector);
            }
            else if (this.cSidePlateGroup.connection.eConnectionType == ConnType.BeamToHSSColumn || this.cSidePlateGroup.connection.eConnectionType == ConnType.BeamToHSSBeam) {
                // HSS members: the main beam computes the plane from a line through the filler
                // start point along its OutVector.
                Line BeamLine = new Line(cSidePlateGroup.connection.fillerBeam.StartPoint, cSidePlateGroup.connection.fillerBeam.OutVector);
                this.cIntersectionPlane = cSidePlateGroup.connection.mainBeam.GetHSSIntersectionPlane(BeamLine);
            }
            else {
                // All other types use the web face, half the web thickness to the filler's side.
                double offsetDistance = effectiveMainBeam.WebThickness * 0.5;
                if (effectiveMainBeam.FillerBeamToRight(cSidePlateGroup.connection.fillerBeam)) {
                    this.cIntersectionPlane = new GeometricPlane(effectiveMainBeam.StartPoint + (effectiveMainBeam.RightVector * offsetDistance),
                        effectiveMainBeam.RightVector);
                }
                else {
                    this.cIntersectionPlane = new GeometricPlane(
                        effectiveMainBeam.StartPoint + (effectiveMainBeam.RightVector * (-1.0 * offsetDistance)),
                        effectiveMainBeam.RightVector * -1.0);
                }
            }
        }

        /// <summary>
        /// Plate normal as the cross product of the plate's X and Y axes; before Insert a zero
        /// vector is returned.
        /// </summary>
        public Vector GetNormal() {
            if (this.cPlate != null) {
                CoordinateSystem coords = this.cPlate.GetCoordinateSystem();
                return coords.AxisX.Cross(coords.AxisY).GetNormal();
            }
            return new Vector();
        }

        /// <summary>
        /// Returns a default Point before Insert.
        /// </summary>
        public Point GetCenter() {
            if (this.cPlate != null) {
                return this.cPlate.GetCoordinateSystem().Origin;
            }
            return new Point();
        }

        /// <summary>
        /// Each weld line runs along a contour edge mapped into the local frame and shifted half
        /// the thickness down along the filler's UpVector, onto the plate's lower face. At most one
        /// of the first three branches runs; each needs at least two contour points.
        /// </summary>
        public void DoWelds() {
            if (this.cMainFlangeWeld != null && this.cSidePlateGroup.connection.eConnectionType == ConnType.ColumnFlange) {
                LineSegment sideWeldLine = new LineSegment(
                    lContourPoints.Values[0].GetTeklaPoint(this.cRefPoint, this.cRefVectorX, this.cRefVectorY, this.cRefVectorZ) +
                    (this.dThickness * -0.5 * this.cSidePlateGroup.connection.fillerBeam.UpVector),
                    lContourPoints.Values[1].GetTeklaPoint(this.cRefPoint, this.cRefVectorX, this.cRefVectorY, this.cRefVectorZ) +
                    (this.dThickness * -0.5 * this.cSidePlateGroup.connection.fillerBeam.UpVector));
                this.cMainFlangeWeld.WeldPlate(this.effectiveMainBeam.Part, this.cPlate, sideWeldLine,
                    this.cSidePlateGroup.connection.IntersectPlane, this.cSidePlateGroup.connection.fillerBeam.UpVector,
                    this.dThickness, 0.0, 0.0);
            }
            else if (this.cMainWebWeld != null && this.cSidePlateGroup.connection.eConnectionType == ConnType.BeamSplice) {
                LineSegment sideWeldLine = new LineSegment(
                    lContourPoints.Values[0].GetTeklaPoint(this.cRefPoint, this.cRefVectorX, this.cRefVectorY, this.cRefVectorZ) +
                    (this.dThickness * -0.5 * this.cSidePlateGroup.connection.fillerBeam.UpVector),
                    lContourPoints.Values[1].GetTeklaPoint(this.cRefPoint, this.cRefVectorX, this.cRefVectorY, this.cRefVectorZ) +
                    (this.dThickness * -0.5 * this.cSidePlateGroup.connection.fillerBeam.UpVector));
                this.cMainWebWeld.WeldPlate(this.effectiveMainBeam.Part, this.cPlate, sideWeldLine,
                    this.cSidePlateGroup.connection.IntersectPlane, this.cSidePlateGroup.connection.fillerBeam.UpVector,
                    this.dThickness, lContourPoints.Values[0].dwidth, lContourPoints.Values[1].dwidth);
            }
            else if (this.cMainFlangeWeld != null) {
                if (this.cSidePlateGroup.connection.eConnectionType == ConnType.BeamToHSSColumn ||
                    this.cSidePlateGroup.connection.eConnectionType == ConnType.BeamToHSSBeam) {
                    LineSegment sideWeldLine = new LineSegment(
                        lContourPoints.Values[0].GetTeklaPoint(this.cRefPoint, this.cRefVectorX, this.cRefVectorY, this.cRefVectorZ) +
                        (this.dThickness * -0.5 * this.cSidePlateGroup.connection.fillerBeam.UpVector),
                        lContourPoints.Values[1].GetTeklaPoint(this.cRefPoint, this.cRefVectorX, this.cRefVectorY, this.cRefVectorZ) +
                        (this.dThickness * -0.5 * this.cSidePlateGroup.connection.fillerBeam.UpVector));
                    this.cMainFlangeWeld.WeldPlate(this.effectiveMainBeam.Part, this.cPlate, sideWeldLine,
                        this.cSidePlateGroup.connection.IntersectPlane, this.cSidePlateGroup.connection.fillerBeam.UpVector,
                        this.dThickness, 0.0, 0.0);
                }
            }

            // Beam-splice flange welds are added in addition to any web weld above and need at
            // least three contour points: one along edge 1→2 and one along the closing edge
            // last→0.
            if (this.cMainFlangeWeld != null && this.cSidePlateGroup.connection.eConnectionType == ConnType.BeamSplice) {
                GeometricPlane flangePlane;
                GeometricPlane frontPlane;
                GeometricPlane backPlane;
                // The main beam's RIGHT or LEFT plane clips both welds, and the inner flange
                // planes, chosen from the filler's side with the fitting gap, serve as their weld
                // planes.
                if (this.cSidePlateGroup.connection.FillerBeamToRight()) {
                    flangePlane = this.cSidePlateGroup.connection.mainBeam.GetPlane("RIGHT");
                    frontPlane = this.cSidePlateGroup.connection.mainBeam.GetInnerFlangePlane(
                        false, false, this.cSidePlateGroup.connection.cInputVars.dFittingGap);
                    backPlane = this.cSidePlateGroup.connection.mainBeam.GetInnerFlangePlane(
                        true, false, this.cSidePlateGroup.connection.cInputVars.dFittingGap);
                }
                else {
                    flangePlane = this.cSidePlateGroup.connection.mainBeam.GetPlane("LEFT");
                    frontPlane = this.cSidePlateGroup.connection.mainBeam.GetInnerFlangePlane(
                        true, true, this.cSidePlateGroup.connection.cInputVars.dFittingGap);
                    backPlane = this.cSidePlateGroup.connection.mainBeam.GetInnerFlangePlane(
                        false, true, this.cSidePlateGroup.connection.cInputVars.dFittingGap);
                }

                LineSegment sideWeldLine = new LineSegment(
                    lContourPoints.Values[1].GetTeklaPoint(this.cRefPoint, this.cRefVectorX, this.cRefVectorY, this.cRefVectorZ) +
                    (this.dThickness * -0.5 * this.cSidePlateGroup.connection.fillerBeam.UpVector),
                    lContourPoints.Values[2].GetTeklaPoint(this.cRefPoint, this.cRefVectorX, this.cRefVectorY, this.cRefVectorZ) +
                    (this.dThickness * -0.5 * this.cSidePlateGroup.connection.fillerBeam.UpVector));
                // The end point is moved to where the edge crosses the side plane; if it does not
                // cross, the full edge is welded.
                var ipoint = Intersection.LineSegmentToPlane(sideWeldLine, flangePlane);
                if (ipoint != null) {
                    sideWeldLine.Point2 = ipoint;
                }
                // Point 1's dheight is passed as the start value here and as the end value on the
                // second weld.
                this.cMainFlangeWeld.WeldPlate(this.effectiveMainBeam.Part, this.cPlate, sideWeldLine, backPlane,
                    this.cSidePlateGroup.connection.fillerBeam.UpVector, this.dThickness, lContourPoints.Values[1].dheight, 0.0);

                LineSegment sideWeldLine2 = new LineSegment(
                    this.lContourPoints.Values[this.lContourPoints.Count - 1].GetTeklaPoint(this.cRefPoint, this.cRefVectorX,
                        this.cRefVectorY, this.cRefVectorZ) +
                    (this.dThickness * -0.5 * this.cSidePlateGroup.connection.fillerBeam.UpVector),
                    lContourPoints.Values[0].GetTeklaPoint(this.cRefPoint, this.cRefVectorX, this.cRefVectorY, this.cRefVectorZ) +
                    (this.dThickness * -0.5 * this.cSidePlateGroup.connection.fillerBeam.UpVector));
                var ipoint2 = Intersection.LineSegmentToPlane(sideWeldLine2, flangePlane);
                if (ipoint2 != null) {
                    sideWeldLine2.Point1 = ipoint2;
                }

                this.cMainFlangeWeld.WeldPlate(this.effectiveMainBeam.Part, this.cPlate, sideWeldLine2, frontPlane,
                    this.cSidePlateGroup.connection.fillerBeam.UpVector, this.dThickness, 0.0, lContourPoints.Values[1].dheight);
            }
        }

        /// <summary>
        /// Tack-welds the plate to the filler beam on the plane through its start top point with
        /// normal up, in the direction of its RightVector; nothing happens without a secondary
        /// flange weld.
        /// </summary>
        public void WeldTopDeckSupportPlate(Connection conn) {
            if (this.cSecondaryFlangeWeld != null) {
                GeometricPlane tackWeldPlane = new GeometricPlane(
                    conn.fillerBeam.StartTopPoint, conn.fillerBeam.UpVector);
                this.cSecondaryFlangeWeld.TackWeldObjects(conn.model.cModel, conn.fillerBeam.Part, this.cPlate, tackWeldPlane,
                    conn.fillerBeam.RightVector);
            }
        }

        /// <summary>
        /// Returns the positions in Values of contour points lying strictly inside the contour's
        /// bounding box shrunk by 0.01 on each side. For a 200 by 100 outline with a notch corner
        /// at (50, 30), only the notch corner's position is returned, because points on the box
        /// edges fall outside the shrunk box. An empty contour makes Values[0] throw.
        /// </summary>
        private SortedSet<int> CheckInternalPoints() {
            SortedSet<int> sInternalIndex = new SortedSet<int>();
            double xMin = lContourPoints.Values[0].dX;
            double xMax = lContourPoints.Values[0].dX;
            double yMin = lContourPoints.Values[0].dY;
            double yMax = lContourPoints.Values[0].dY;
            foreach (var i in lContourPoints.Values) {
                if (i.dX <= xMin) {
                    xMin = i.dX;
                }
                if (i.dX >= xMax) {
                    xMax = i.dX;
                }
                if (i.dY <= yMin) {
                    yMin = i.dY;
                }
                if (i.dY >= yMax) {
                    yMax = i.dY;
                }
            }

            xMin = xMin + 0.01;
            xMax = xMax - 0.01;
            yMin = yMin + 0.01;
            yMax = yMax - 0.01;

            int iCounter = 0;
            foreach (var i in lContourPoints.Values) {
 
                if (i.dX > xMin && i.dX < xMax && i.dY > yMin && i.dY < yMax) {
                    sInternalIndex.Add(iCounter);
                }
                iCounter++;
            }

            return sInternalIndex;
        }
    }
}
