/*
 * Reads one doubler definition from a JSON object, checks it, and then creates plate and weld
 * objects in the Tekla Structures model beside a beam web. The constructor registers the instance
 * on its Connection as that connection's doubler and gives the connection a delegate bound to
 * Part(), so the connection can ask for whichever plate exists when it calls. Plates are built in
 * one of two ways. InsertConnection places them from a reference point chosen by the connection
 * type and then calls WeldDoublers. The two MakeBeamDoubler overloads cut the near plate edge on a
 * setback plane and add polygon welds themselves. WeldDoublers and WeldDoublerThreeSides switch
 * the model work plane to a plate's own coordinate system before adding welds and switch it back
 * afterwards.
 */
using System;
using System.Globalization;

using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;

namespace Velnoto
{
    /// <summary>
    /// Each instance tracks up to three plates: a single plate from the first MakeBeamDoubler
    /// overload, and a right and a left side plate from InsertConnection or the second overload.
    /// </summary>
    public class Doubler
    {
        /// <summary>
        /// Owning connection; it supplies the main and filler beams, the connection type, the input
        /// variables used for part numbering, the model whose work plane WeldDoublers switches, and
        /// the error log.
        /// </summary>
        public Connection connection;
        /// <summary>
        /// Value of the JSON "id" field, defaulting to 0; it is used only in log entries and
        /// exception messages.
        /// </summary>
        public int iId;
        /// <summary>
        /// Plate extent along the beam's out direction, from the near edge (setback plane or
        /// reference point) to the far edge; the constructor rejects zero or negative values.
        /// </summary>
        public double dLength;
        /// <summary>
        /// Plate extent along the up direction; the plate is centred on its reference line, so each
        /// edge lies half this value away.
        /// </summary>
        public double dWidth;
        /// <summary>
        /// Shift of the reference point along the main beam's out vector in GetReferencePoint; a
        /// zero value is accepted, unlike length, width and thickness.
        /// </summary>
        public double dOffset;
        /// <summary>
        /// Read only by the MakeBeamDoubler overloads: it moves the plate's centre line along the
        /// up direction, so the top edge sits at this offset plus half the width and the bottom
        /// edge at this offset minus half the width.
        /// </summary>
        public double dFlangeToFlangeOffset;
        public double dThickness;
        /// <summary>
        /// Thickness plus one tolerance per face. InsertConnection puts the plate mid-plane at half
        /// of (web thickness + this value) from the web centre, which leaves the inner plate face
        /// exactly one tolerance off the web face.
        /// </summary>
        public double dEffectivePlateThickness;
        /// <summary>
        /// Each weld definition stays null when its JSON key is absent. Both MakeBeamDoubler
        /// overloads throw without a web weld, WeldDoublerThreeSides throws without both web and
        /// flange welds, and WeldDoublers silently skips a plate unless both are present.
        /// </summary>
        public QWeld cWebWeld;
        public QWeld cFlangeWeld;
        /// <summary>
        /// Used only by the first MakeBeamDoubler overload; when set, the top edge gets its own
        /// weld instead of being part of the web weld polygon.
        /// </summary>
        public QWeld cTopFlangeWeld;
        public QWeld cBottomFlangeWeld;
        /// <summary>
        /// Plate built by the first MakeBeamDoubler overload and the only plate
        /// WeldDoublerThreeSides welds; Part() returns it ahead of the side plates.
        /// </summary>
        public ContourPlate cDoublerPlate;
        /// <summary>
        /// Side plate offset along the beam's positive RightVector; the left plate mirrors it on
        /// the negative side.
        /// </summary>
        public ContourPlate cRightDoublerPlate;
        public ContourPlate cLeftDoublerPlate;
        /// <summary>
        /// Label suffix; it starts at 0 for each instance and is incremented after every plate. A
        /// BOTH_SIDES doubler built by InsertConnection on a fresh instance therefore labels the
        /// right plate Doubler0 and the left one Doubler1.
        /// </summary>
        private int DoubleNumber;
        /// <summary>
        /// Side selector; the code compares it exactly against "BOTH_SIDES", "RIGHT", "LEFT",
        /// "NEAR" and "FAR", and an empty or whitespace value makes the constructor throw.
        /// </summary>
        public string sPosition = string.Empty;
        /// <summary>
        /// Gap between web face and plate. This field feeds only dEffectivePlateThickness; the
        /// second MakeBeamDoubler overload reads the constant directly.
        /// </summary>
        public double dTolerence = Constants.PLATE_OFFSET_TOLERANCE;
        /// <summary>
        /// Starts empty, is replaced by the JSON "material" value when that key exists, and is then
        /// passed through InputVariables.GetMaterialName.
        /// </summary>
        public string sMaterial = string.Empty;
        /// <summary>
        /// Default plate name that JSON "plate_name" may override; an empty name leaves the plate's
        /// Name property untouched.
        /// </summary>
        public string sPlateName = "DOUBLER";

        // Constructor
        public Doubler(Connection conn, Velnoto.json.JsonNamedValue jDoublerObj)
        {
            // Check input
            if (jDoublerObj == null || jDoublerObj.Type != Velnoto.json.JValueType.jobject)
            {
                // A missing or non-object definition is logged with id -1 because no id has been
                // read yet, and construction stops with VelnotoException.
                String sStr = string.Format(CultureInfo.InvariantCulture,
                    "Doubler object improperly formatted in component.");
                conn.LogError(sStr, Log.ErrLevel.Error, Log.PartType.Doubler, -1);
                throw new VelnotoException();
            }

            // Set object variables
            connection = conn;
            // From here on the connection refers to this instance, including when a later
            // validation step throws.
            connection.doubler = this;
            // Part is passed as a method group, so each call through the connection runs Part()
            // again and reflects the plates built by that time.
            connection.Part = new GetPart(Part);

            // Missing keys fall back to 0 or an empty string; the check below turns a missing
            // position, length, width or thickness into an error.
            iId = jDoublerObj.GetInt("id", 0);
            sPosition = jDoublerObj.GetString("position", string.Empty);
            dLength = jDoublerObj.GetDouble("length", 0.0);
            dWidth = jDoublerObj.GetDouble("width", 0.0);
            dThickness = jDoublerObj.GetDouble("thickness", 0.0);
            // Computed once from the tolerance field's initial value; a 12 thick plate gives 12
            // plus twice the tolerance.
            dEffectivePlateThickness = dThickness + 2.0 * dTolerence;
            dOffset = jDoublerObj.GetDouble("offset", 0.0);
            dFlangeToFlangeOffset = jDoublerObj.GetDouble("flange_to_flange_offset", 0.0);

            // Each weld is parsed only if its key exists; an absent key leaves the matching field
            // null without error.
            Velnoto.json.JsonNamedValue jWebWeldID = jDoublerObj.GetNamedValue("web_weld_id_");
            if (jWebWeldID != null)
                cWebWeld = new QWeld(jWebWeldID);

            Velnoto.json.JsonNamedValue jFlangeWeldID = jDoublerObj.GetNamedValue("flange_weld_id_");
            if (jFlangeWeldID != null)
                cFlangeWeld = new QWeld(jFlangeWeldID);

            Velnoto.json.JsonNamedValue jTopFlangeWeldID = jDoublerObj.GetNamedValue("flange_top_weld_id_");
            if (jTopFlangeWeldID != null)
                cTopFlangeWeld = new QWeld(jTopFlangeWeldID);

            Velnoto.json.JsonNamedValue jBottomFlangeWeldID = jDoublerObj.GetNamedValue("flange_bottom_weld_id_");
            if (jBottomFlangeWeldID != null)
                cBottomFlangeWeld = new QWeld(jBottomFlangeWeldID);

            // check for null values
            if (String.IsNullOrWhiteSpace(sPosition)
                || dLength <= 0.0
                || dWidth <= 0.0
                || dThickness <= 0.0)
            {
                // The check runs after the welds are parsed, so the log entry can carry the id
                // that was read.
                String sStr = string.Format(CultureInfo.InvariantCulture,
                    "Doubler object is missing parameters.");
                conn.LogError(sStr, Log.ErrLevel.Error, Log.PartType.Doubler, iId);
                throw new VelnotoException();
            }

            // set part details
            sMaterial = jDoublerObj.GetString("material", sMaterial);
            // The mapped name, not the raw JSON text, becomes the MaterialString of every plate
            // built later.
            sMaterial = InputVariables.GetMaterialName(sMaterial);
            sPlateName = jDoublerObj.GetString("plate_name", sPlateName);
        }

        // Getters and setters
        public Log.PartType PartType
        {
            // Constant category used when this doubler's entries are logged.
            get { return Log.PartType.Doubler; }
        }

        // Other functions
        public ModelObject Part()
        {
            // Returns the first non-null plate in the order centre, right, left; if no plate has
            // been built yet, the last branch returns the null left plate.
            if (cDoublerPlate != null)
                return cDoublerPlate;
            else if (cRightDoublerPlate != null)
                return cRightDoublerPlate;
            else
                return cLeftDoublerPlate;
        }

        /// <summary>
        /// Builds one plate centred on the web and welds it to the beam. The near edge lies on the
        /// setback plane, and the far edge is square, lying dLength beyond the midpoint of the near
        /// edge along outPlate. All welds are shifted by centerToEdgeVector. The top and bottom
        /// edges are welded either as part of the web weld polygon or as separate PJP or CJP welds.
        /// </summary>
        public void MakeBeamDoubler(QBeam beam, GeometricPlane setbackPlane,
            Point beamCenter, Vector outPlate, Vector upPlate, Vector centerToEdgeVector)
        {
            // Top and bottom edge lines run along outPlate at the flange-to-flange offset plus or
            // minus half the width; with width 200 and offset 0 they sit 100 above and 100 below
            // beamCenter.
            Line topLine = new Line(beamCenter + (dFlangeToFlangeOffset + dWidth * 0.5) * upPlate, outPlate);
            Line bottomLine = new Line(beamCenter + (dFlangeToFlangeOffset - dWidth * 0.5) * upPlate, outPlate);

            // Both near corners are found on the setback plane, so a sloped setback gives a
            // slanted near edge while the far edge stays square.
            Point startFacePoint = Intersection.LineToPlane(topLine, setbackPlane);
            Point startBottomPoint = Intersection.LineToPlane(bottomLine, setbackPlane);

            // Midpoint of the near edge, moved dLength along outPlate and half the width up, gives
            // the far top corner. With a setback perpendicular to outPlate, width 200 and length
            // 300, the far top corner lies 300 out and 100 up from the near-edge midpoint.
            Point middlePoint = new Vector(startFacePoint + startBottomPoint) * 0.5 + dLength * outPlate + dWidth * 0.5 * upPlate;
            // Far bottom corner, one full width below the far top corner.
            Point bottomPoint = middlePoint + (-dWidth * upPlate);

            ContourPoint startPoint = new ContourPoint(startFacePoint, null);
            ContourPoint startToBottomPoint = new ContourPoint(startBottomPoint, null);
            ContourPoint cMiddlePoint = new ContourPoint(middlePoint, null);
            ContourPoint cBottomPoint = new ContourPoint(bottomPoint, null);

            // attach new plate
            cDoublerPlate = new ContourPlate();
            // The contour runs near top, far top, far bottom, near bottom, so consecutive points
            // trace the plate outline.
            cDoublerPlate.AddContourPoint(startPoint);
            cDoublerPlate.AddContourPoint(cMiddlePoint);
            cDoublerPlate.AddContourPoint(cBottomPoint);
            cDoublerPlate.AddContourPoint(startToBottomPoint);
            // Thickness is rounded to three decimals and formatted with invariant culture, so 12.7
            // becomes "PL12.7" whatever the machine locale.
            cDoublerPlate.Profile.ProfileString = "PL" + Math.Round(dThickness, 3).ToString(CultureInfo.InvariantCulture);
            // Middle plane and depth centre the plate thickness on the contour points.
            cDoublerPlate.Position.Plane = Position.PlaneEnum.MIDDLE;
            cDoublerPlate.Position.Rotation = Position.RotationEnum.FRONT;
            cDoublerPlate.Position.Depth = Position.DepthEnum.MIDDLE;
            cDoublerPlate.Material.MaterialString = sMaterial;
            if (!string.IsNullOrEmpty(sPlateName))
                cDoublerPlate.Name = sPlateName;

            // get phase of filler beam
            Phase fillerPhase = new Phase();
            // Numbering follows the filler beam's phase; the prefix and start number come from the
            // connection's input variables for that phase number.
            connection.fillerBeam.Part.GetPhase(out fillerPhase);
            int iPhase = fillerPhase.PhaseNumber;
            cDoublerPlate.PartNumber.Prefix = connection.cInputVars.GetPartPrefix(iPhase);
            cDoublerPlate.PartNumber.StartNumber = connection.cInputVars.GetPartStartNumber(iPhase);

            // Change the part label
            cDoublerPlate.SetLabel("Doubler" + DoubleNumber);
            // The label uses the current counter value, and the counter is incremented so the next
            // plate of this instance gets the next number.
            DoubleNumber++;

            // insert part
            cDoublerPlate.Insert();

            //Weld
            if (cWebWeld == null)
                throw new Exception(string.Format(CultureInfo.InvariantCulture,
                            "Doubler plate with id: " + iId + " has no welds defined!"));

            PolygonWeld webWeld = new PolygonWeld();
            // Size, type and other weld settings come from the web weld definition; the main and
            // secondary objects are set just below.
            cWebWeld.SetWeldParameters(webWeld);

            webWeld.MainObject = beam.Part;
            webWeld.SecondaryObject = cDoublerPlate;

            // Without a separate top weld, the web polygon starts at the near top corner and so
            // runs along the top edge too; with one, it starts at the far top corner.
            if (cTopFlangeWeld == null)
            {
                webWeld.Polygon.Points.Add(startFacePoint + centerToEdgeVector);
            }	

            else
            {
                PolygonWeld topFlangeWeld = new PolygonWeld();
                cTopFlangeWeld.SetWeldParameters(topFlangeWeld);

                topFlangeWeld.MainObject = beam.Part;
                topFlangeWeld.SecondaryObject = cDoublerPlate;
                // Only the below side of the weld symbol is used for flange edge welds.
                topFlangeWeld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_NONE;

                // The type is matched by exact string; any value other than "PJP" or "CJP" throws.
                if (cTopFlangeWeld.sWeldType1 == "PJP")
                {
                    // The PJP edge line is offset opposite to centerToEdgeVector.
                    // PrepPJPFilletWeld receives that line, the normalised edge vector, the beam's
                    // downward direction and the plate thickness, and the segment it returns
                    // supplies the weld points.
                    LineSegment topFlangeLine = new LineSegment(startFacePoint - (1.0 * centerToEdgeVector), middlePoint - (1.0 * centerToEdgeVector));
                    LineSegment topFlangeLinePJP = cTopFlangeWeld.PrepPJPFilletWeld(cDoublerPlate, topFlangeLine, centerToEdgeVector.GetNormal(), (-1.0) * beam.UpVector, this.dThickness);
                    topFlangeWeld.Polygon.Points.Add(topFlangeLinePJP.Point1);
                    topFlangeWeld.Polygon.Points.Add(topFlangeLinePJP.Point2);
                }
                else if (cTopFlangeWeld.sWeldType1 == "CJP")
                {
                    // Edge preparation is requested only for a non-zero groove angle, with the
                    // root opening forced to 0 first; for a zero angle only the weld points are
                    // added.
                    if (cTopFlangeWeld.dGrooveAngle1 != 0.0)
                    {
                        cTopFlangeWeld.dRootOpening = 0.0;
                        LineSegment topFlangeLine = new LineSegment(startFacePoint + centerToEdgeVector, middlePoint + centerToEdgeVector);
                        cTopFlangeWeld.PrepCJPWeld(cDoublerPlate, topFlangeLine, (-1.0) * centerToEdgeVector.GetNormal(), (-1.0) * beam.UpVector, this.dThickness);
                    }

                    // CJP weld points lie along the top edge shifted by centerToEdgeVector, the
                    // same shift the web weld uses.
                    topFlangeWeld.Polygon.Points.Add(startFacePoint + centerToEdgeVector);
                    topFlangeWeld.Polygon.Points.Add(middlePoint + centerToEdgeVector);
                }
                else
                {
                    throw new Exception(string.Format(CultureInfo.InvariantCulture,
                                "Doubler plate with id: " + iId + " has wrong weld at top."));
                }

                // The label joins the two GUID strings, so every weld between this beam and this
                // plate gets the same label.
                topFlangeWeld.SetLabel(topFlangeWeld.MainObject.Identifier.GUID.ToString() + topFlangeWeld.SecondaryObject.Identifier.GUID.ToString());
                topFlangeWeld.Insert();

            }
            // The far edge always belongs to the web weld, whichever flange welds are defined.
            webWeld.Polygon.Points.Add(middlePoint + centerToEdgeVector);
            webWeld.Polygon.Points.Add(bottomPoint + centerToEdgeVector);

            // Without a separate bottom weld, the web polygon continues to the near bottom corner
            // and covers the bottom edge.
            if (cBottomFlangeWeld == null)
            {
                webWeld.Polygon.Points.Add(startToBottomPoint + centerToEdgeVector);
            }	

            else
            {
                PolygonWeld bottomFlangeWeld = new PolygonWeld();
                cBottomFlangeWeld.SetWeldParameters(bottomFlangeWeld);

                bottomFlangeWeld.MainObject = beam.Part;
                bottomFlangeWeld.SecondaryObject = cDoublerPlate;
                bottomFlangeWeld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_NONE;

                // Bottom edge handling mirrors the top, but the PJP and CJP preparations receive
                // beam.UpVector instead of its negation.
                if (cBottomFlangeWeld.sWeldType1 == "PJP")
                {
                    // The PJP line runs from the far bottom corner to the near bottom corner,
                    // offset opposite to centerToEdgeVector.
                    LineSegment bottomFlangeLine = new LineSegment(bottomPoint - (1.0 * centerToEdgeVector), startToBottomPoint - (1.0 * centerToEdgeVector));
                    LineSegment bottomFlangeLinePJP = cBottomFlangeWeld.PrepPJPFilletWeld(cDoublerPlate, bottomFlangeLine, centerToEdgeVector.GetNormal(), beam.UpVector, this.dThickness);
                    bottomFlangeWeld.Polygon.Points.Add(bottomFlangeLinePJP.Point1);
                    bottomFlangeWeld.Polygon.Points.Add(bottomFlangeLinePJP.Point2);
                }
                else if (cBottomFlangeWeld.sWeldType1 == "CJP")
                {
                    if (cBottomFlangeWeld.dGrooveAngle1 != 0.0)
                    {
                        cBottomFlangeWeld.dRootOpening = 0.0;
                        LineSegment bottomFlangeLine = new LineSegment(bottomPoint + centerToEdgeVector, startToBottomPoint + centerToEdgeVector);
                        cBottomFlangeWeld.PrepCJPWeld(cDoublerPlate, bottomFlangeLine, (-1.0) * centerToEdgeVector.GetNormal(), beam.UpVector, this.dThickness);
                    }

                    bottomFlangeWeld.Polygon.Points.Add(bottomPoint + centerToEdgeVector);
                    bottomFlangeWeld.Polygon.Points.Add(startToBottomPoint + centerToEdgeVector);
                }
                else
                {
                    throw new Exception(string.Format(CultureInfo.InvariantCulture,
                                "Doubler plate with id: " + iId + " has wrong weld at bottom edge."));
                }

                bottomFlangeWeld.SetLabel(bottomFlangeWeld.MainObject.Identifier.GUID.ToString() + bottomFlangeWeld.SecondaryObject.Identifier.GUID.ToString());
                bottomFlangeWeld.Insert();

            }

            // The web weld is inserted last, after any flange edge welds.
            webWeld.SetLabel(webWeld.MainObject.Identifier.GUID.ToString() + webWeld.SecondaryObject.Identifier.GUID.ToString());
            webWeld.Insert();
        }

        /// <summary>
        /// Builds side plates against the web, using the beam's own start point and axes. The near
        /// edge lies on the setback plane and the far edge is square to the beam. Only
        /// "BOTH_SIDES", "RIGHT" and "LEFT" create plates here; any other position value creates
        /// nothing. Each plate gets a polygon fillet weld along its top, far and bottom edges.
        /// </summary>
        public void MakeBeamDoubler(QBeam beam, GeometricPlane setbackPlane)
        {
            // Edge lines start at the beam start point and run along OutVector, offset along
            // UpVector by the flange-to-flange offset plus or minus half the width.
            Line topLine = new Line(beam.StartPoint + (dFlangeToFlangeOffset + dWidth * 0.5) * beam.UpVector, beam.OutVector);
            Line bottomLine = new Line(beam.StartPoint + (dFlangeToFlangeOffset - dWidth * 0.5) * beam.UpVector, beam.OutVector);

            Point startFacePoint = Intersection.LineToPlane(topLine, setbackPlane);
            Point startBottomPoint = Intersection.LineToPlane(bottomLine, setbackPlane);

            // The plane normal is flipped to point within 90 degrees of OutVector, so its tilt
            // against UpVector tells which near corner lies nearer the beam start.
            Vector setbackVec = setbackPlane.GetNormal();
            if (setbackVec.GetAngleBetween(beam.OutVector) > (0.5 * Math.PI))
            {
                setbackVec = (-1.0) * setbackVec;
            }
            Point middlePoint;
            Point bottomPoint;
            // Picks the near corner that lies less far along OutVector as the base, so the plate's
            // shorter long edge equals dLength. With width 200, the top corner 50 further out than
            // the bottom, and length 300, the far edge is placed 300 from the bottom corner,
            // giving edges of 300 and 250. In both branches bottomPoint ends at the far upper
            // corner and middlePoint at the far lower corner.
            if (setbackVec.GetAngleBetween(beam.UpVector) - 0.5 * Math.PI >= 0)
            {
                middlePoint = startBottomPoint + dLength * beam.OutVector;
                bottomPoint = middlePoint + dWidth * beam.UpVector;
            }
            else
            {
                bottomPoint = startFacePoint + dLength * beam.OutVector;
                middlePoint = bottomPoint + (-dWidth * beam.UpVector);
            }

            // attach plate
            if (sPosition == "BOTH_SIDES" || sPosition == "RIGHT")
            {
                // Plate mid-plane sits half the web plus half the plate plus the tolerance from
                // the beam centre; with a 10 web and a 12 plate that is 11 plus the tolerance.
                Vector webOffset = beam.RightVector * (0.5 * (beam.WebThickness + dThickness) + Constants.PLATE_OFFSET_TOLERANCE);
                ContourPoint startPoint = new ContourPoint(startFacePoint + webOffset, null);
                ContourPoint startToBottomPoint = new ContourPoint(startBottomPoint + webOffset, null);
                ContourPoint cMiddlePoint = new ContourPoint(middlePoint + webOffset, null);
                ContourPoint cBottomPoint = new ContourPoint(bottomPoint + webOffset, null);

                // attach new plate
                cRightDoublerPlate = new ContourPlate();
                // The contour runs near top, far top, far bottom, near bottom around the outline.
                cRightDoublerPlate.AddContourPoint(startPoint);
                cRightDoublerPlate.AddContourPoint(cBottomPoint);
                cRightDoublerPlate.AddContourPoint(cMiddlePoint);
                cRightDoublerPlate.AddContourPoint(startToBottomPoint);
                cRightDoublerPlate.Profile.ProfileString = "PL" + Math.Round(dThickness, 3).ToString(CultureInfo.InvariantCulture);
                cRightDoublerPlate.Position.Plane = Position.PlaneEnum.MIDDLE;
                cRightDoublerPlate.Position.Rotation = Position.RotationEnum.FRONT;
                cRightDoublerPlate.Position.Depth = Position.DepthEnum.MIDDLE;
                cRightDoublerPlate.Material.MaterialString = sMaterial;
                if (!string.IsNullOrEmpty(sPlateName))
                    cRightDoublerPlate.Name = sPlateName;

                // get phase of filler beam
                Phase fillerPhase = new Phase();
                // As in the other overload, numbering follows the filler beam's phase.
                connection.fillerBeam.Part.GetPhase(out fillerPhase);
                int iPhase = fillerPhase.PhaseNumber;
                cRightDoublerPlate.PartNumber.Prefix = connection.cInputVars.GetPartPrefix(iPhase);
                cRightDoublerPlate.PartNumber.StartNumber = connection.cInputVars.GetPartStartNumber(iPhase);

                // Change the part label
                cRightDoublerPlate.SetLabel("Doubler" + DoubleNumber);
                DoubleNumber++;

                // insert part
                cRightDoublerPlate.Insert();

                //Weld
                if (cWebWeld == null)
                    throw new Exception(string.Format(CultureInfo.InvariantCulture,
                                "Doubler plate with id: " + iId + " has no welds defined!"));

                // Weld settings are copied field by field from the web weld definition, with only
                // a fillet on the below side.
                PolygonWeld webWeldRight = new PolygonWeld
                {
                    MainObject = beam.Part,

                    SecondaryObject = cRightDoublerPlate,

                    TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_NONE,

                    TypeBelow = BaseWeld.WeldTypeEnum.WELD_TYPE_FILLET,

                    SizeBelow = cWebWeld.dSize1,
                    ReferenceText = cWebWeld.GetReferenceText(),
                    ShopWeld = cWebWeld.bShopWeld,
                    AroundWeld = false,
                    ElectrodeClassification = cWebWeld.eElectrodeClass
                };

                // Weld points lie on the web face, half the web thickness from the centre, not on
                // the plate mid-plane.
                Vector offsetVec = beam.RightVector * (0.5 * beam.WebThickness);
                // The four points trace the top, far and bottom edges, leaving the near edge on
                // the setback plane out of the polygon.
                webWeldRight.Polygon.Points.Add(startFacePoint + offsetVec);
                webWeldRight.Polygon.Points.Add(bottomPoint + offsetVec);
                webWeldRight.Polygon.Points.Add(middlePoint + offsetVec);
                webWeldRight.Polygon.Points.Add(startBottomPoint + offsetVec);

                webWeldRight.SetLabel(webWeldRight.MainObject.Identifier.GUID.ToString() + webWeldRight.SecondaryObject.Identifier.GUID.ToString());
                webWeldRight.Insert();
            }

            // Mirror of the right-side block, using negated offsets along RightVector.
            if (sPosition == "BOTH_SIDES" || sPosition == "LEFT")
            {
                // Same distance as the right plate but on the opposite side of the web.
                Vector webOffset = beam.RightVector * (-0.5 * (beam.WebThickness + dThickness) - Constants.PLATE_OFFSET_TOLERANCE);
                ContourPoint startPoint = new ContourPoint(startFacePoint + webOffset, null);
                ContourPoint startToBottomPoint = new ContourPoint(startBottomPoint + webOffset, null);
                ContourPoint cMiddlePoint = new ContourPoint(middlePoint + webOffset, null);
                ContourPoint cBottomPoint = new ContourPoint(bottomPoint + webOffset, null);

                // attach new plate
                cLeftDoublerPlate = new ContourPlate();
                cLeftDoublerPlate.AddContourPoint(startPoint);
                cLeftDoublerPlate.AddContourPoint(cBottomPoint);
                cLeftDoublerPlate.AddContourPoint(cMiddlePoint);
                cLeftDoublerPlate.AddContourPoint(startToBottomPoint);
                cLeftDoublerPlate.Profile.ProfileString = "PL" + Math.Round(dThickness, 3).ToString(CultureInfo.InvariantCulture);
                cLeftDoublerPlate.Position.Plane = Position.PlaneEnum.MIDDLE;
                cLeftDoublerPlate.Position.Rotation = Position.RotationEnum.FRONT;
                cLeftDoublerPlate.Position.Depth = Position.DepthEnum.MIDDLE;
                cLeftDoublerPlate.Material.MaterialString = sMaterial;
                if (!string.IsNullOrEmpty(sPlateName))
                    cLeftDoublerPlate.Name = sPlateName;

                // get phase of filler beam
                Phase fillerPhase = new Phase();
                connection.fillerBeam.Part.GetPhase(out fillerPhase);
                int iPhase = fillerPhase.PhaseNumber;
                cLeftDoublerPlate.PartNumber.Prefix = connection.cInputVars.GetPartPrefix(iPhase);
                cLeftDoublerPlate.PartNumber.StartNumber = connection.cInputVars.GetPartStartNumber(iPhase);

                // Change the part label
                cLeftDoublerPlate.SetLabel("Doubler" + DoubleNumber);
                DoubleNumber++;

                // insert part
                cLeftDoublerPlate.Insert();

                //Weld
                if (cWebWeld == null)
                    throw new Exception(string.Format(CultureInfo.InvariantCulture,
                                "Doubler plate with id: " + iId + " has no welds defined!"));

                PolygonWeld webWeldLeft = new PolygonWeld
                {
                    MainObject = beam.Part,

                    SecondaryObject = cLeftDoublerPlate,

                    TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_NONE,

                    TypeBelow = BaseWeld.WeldTypeEnum.WELD_TYPE_FILLET,

                    SizeBelow = cWebWeld.dSize1,
                    ReferenceText = cWebWeld.GetReferenceText(),
                    ShopWeld = cWebWeld.bShopWeld,
                    AroundWeld = false,
                    ElectrodeClassification = cWebWeld.eElectrodeClass
                };

                // Weld points sit on the left web face.
                Vector offsetVec = beam.RightVector * (-0.5 * beam.WebThickness);
                webWeldLeft.Polygon.Points.Add(startFacePoint + offsetVec);
                webWeldLeft.Polygon.Points.Add(bottomPoint + offsetVec);
                webWeldLeft.Polygon.Points.Add(middlePoint + offsetVec);
                webWeldLeft.Polygon.Points.Add(startBottomPoint + offsetVec);

                webWeldLeft.SetLabel(webWeldLeft.MainObject.Identifier.GUID.ToString() + webWeldLeft.SecondaryObject.Identifier.GUID.ToString());
                webWeldLeft.Insert();
            }
        }

        /// <summary>
        /// Places side plates against the main beam web from the reference point, then welds them.
        /// Each plate is centred vertically on the reference point and extends dLength back along
        /// the main beam's negative OutVector. The position value and the filler beam's side decide
        /// which plates are built.
        /// </summary>
        public void InsertConnection()
        {
            // find reference point for plate
            Point origin = GetReferencePoint();
            // A null reference point means an unsupported connection type; it is logged with this
            // doubler's id and stops the build.
            if (origin == null)
            {
                String sStr = string.Format(CultureInfo.InvariantCulture,
                    "Could not determine reference point for doubler plate.");
                connection.LogError(sStr, Log.ErrLevel.Error, Log.PartType.Doubler, iId);
                throw new VelnotoException();
            }

            // Used only for ColumnFlange connections; for other types the NEAR and FAR clauses
            // below decide the side.
            bool isDoublerToRight = true;
            if (connection.eConnectionType == ConnType.ColumnFlange)
            {
                // With the filler beam's out direction along the main beam's up vector, "RIGHT"
                // maps to the left plate and every other value to the right plate; otherwise
                // "RIGHT" maps to the right plate and every other value to the left.
                if (connection.fillerBeam.OutVector.Dot(connection.mainBeam.UpVector) > 0.0)
                {
                    if (sPosition == "RIGHT")
                        isDoublerToRight = false;
                    else
                        isDoublerToRight = true;
                }
                else
                {
                    if (sPosition == "RIGHT")
                        isDoublerToRight = true;
                    else
                        isDoublerToRight = false;
                }
            }

            // attach plate
            if (sPosition == "BOTH_SIDES" || connection.eConnectionType == ConnType.ColumnFlange && isDoublerToRight ||
                (connection.mainBeam.FillerBeamToRight(connection.fillerBeam) && sPosition == "NEAR") ||
                (!connection.mainBeam.FillerBeamToRight(connection.fillerBeam) && sPosition == "FAR"))
            {
                // Plate mid-plane offset from the reference point by half of web plus effective
                // thickness along RightVector.
                Point middleIsh = origin + (connection.mainBeam.WebThickness + dEffectivePlateThickness) * 0.5
                    * connection.mainBeam.RightVector;
                // corner1 and corner3 are the top and bottom corners at the reference point, and
                // corner2 and corner4 lie dLength behind them along OutVector.
                Point corner1 = middleIsh + (dWidth * 0.5) * connection.mainBeam.UpVector;
                Point corner2 = corner1 + (-dLength) * connection.mainBeam.OutVector;
                Point corner3 = middleIsh + (-dWidth * 0.5) * connection.mainBeam.UpVector;
                Point corner4 = corner3 + (-dLength) * connection.mainBeam.OutVector
                                ;

                // Contour order is bottom front, top front, top back, bottom back.
                ContourPoint point1 = new ContourPoint(corner3, null);
                ContourPoint point2 = new ContourPoint(corner4, null);
                ContourPoint point3 = new ContourPoint(corner1, null);
                ContourPoint point4 = new ContourPoint(corner2, null);

                // attach new plate
                cRightDoublerPlate = new ContourPlate();
                cRightDoublerPlate.AddContourPoint(point1);
                cRightDoublerPlate.AddContourPoint(point3);
                cRightDoublerPlate.AddContourPoint(point4);
                cRightDoublerPlate.AddContourPoint(point2);
                cRightDoublerPlate.Profile.ProfileString = "PL" + Math.Round(dThickness, 3).ToString(CultureInfo.InvariantCulture);
                cRightDoublerPlate.Position.Plane = Position.PlaneEnum.MIDDLE;
                cRightDoublerPlate.Position.Rotation = Position.RotationEnum.FRONT;
                cRightDoublerPlate.Position.Depth = Position.DepthEnum.MIDDLE;
                cRightDoublerPlate.Material.MaterialString = sMaterial;
                if (!string.IsNullOrEmpty(sPlateName))
                    cRightDoublerPlate.Name = sPlateName;

                // get phase of main beam
                Phase fillerPhase = new Phase();
                // Unlike the MakeBeamDoubler overloads, numbering here follows the main beam's
                // phase, although the variable name says filler.
                connection.mainBeam.Part.GetPhase(out fillerPhase);
                int iPhase = fillerPhase.PhaseNumber;
                cRightDoublerPlate.PartNumber.Prefix = connection.cInputVars.GetPartPrefix(iPhase);
                cRightDoublerPlate.PartNumber.StartNumber = connection.cInputVars.GetPartStartNumber(iPhase);

                // Change the part label
                cRightDoublerPlate.SetLabel("Doubler" + DoubleNumber);
                DoubleNumber++;

                // insert part
                cRightDoublerPlate.Insert();
            }

            // Left plate is chosen by the mirrored conditions; BOTH_SIDES satisfies both blocks
            // and builds two plates.
            if (sPosition == "BOTH_SIDES" || (connection.eConnectionType == ConnType.ColumnFlange && !isDoublerToRight) ||
                (connection.mainBeam.FillerBeamToRight(connection.fillerBeam) && sPosition == "FAR") ||
                (!connection.mainBeam.FillerBeamToRight(connection.fillerBeam) && sPosition == "NEAR"))
            {
                // Same distance as the right plate, on the negative RightVector side.
                Point middleIsh = origin + (-1.0) * (connection.mainBeam.WebThickness + dEffectivePlateThickness) * 0.5
                    * connection.mainBeam.RightVector;
                Point corner1 = middleIsh + (dWidth * 0.5) * connection.mainBeam.UpVector;
                Point corner2 = corner1 + (-dLength) * connection.mainBeam.OutVector;
                Point corner3 = middleIsh + (-dWidth * 0.5) * connection.mainBeam.UpVector;
                Point corner4 = corner3 + (-dLength) * connection.mainBeam.OutVector;

                // The left contour runs top front, bottom front, bottom back, top back, the
                // reverse direction of the right plate.
                ContourPoint point1 = new ContourPoint(corner1, null);
                ContourPoint point2 = new ContourPoint(corner2, null);
                ContourPoint point3 = new ContourPoint(corner3, null);
                ContourPoint point4 = new ContourPoint(corner4, null);

                // attach new plate
                cLeftDoublerPlate = new ContourPlate();
                cLeftDoublerPlate.AddContourPoint(point1);
                cLeftDoublerPlate.AddContourPoint(point3);
                cLeftDoublerPlate.AddContourPoint(point4);
                cLeftDoublerPlate.AddContourPoint(point2);
                cLeftDoublerPlate.Profile.ProfileString = "PL" + Math.Round(dThickness, 3).ToString(CultureInfo.InvariantCulture);
                cLeftDoublerPlate.Position.Plane = Position.PlaneEnum.MIDDLE;
                cLeftDoublerPlate.Position.Rotation = Position.RotationEnum.FRONT;
                cLeftDoublerPlate.Position.Depth = Position.DepthEnum.MIDDLE;
                cLeftDoublerPlate.Material.MaterialString = sMaterial;
                if (!string.IsNullOrEmpty(sPlateName))
                    cLeftDoublerPlate.Name = sPlateName;

                // get phase of main beam
                Phase fillerPhase = new Phase();
                connection.mainBeam.Part.GetPhase(out fillerPhase);
                int iPhase = fillerPhase.PhaseNumber;
                cLeftDoublerPlate.PartNumber.Prefix = connection.cInputVars.GetPartPrefix(iPhase);
                cLeftDoublerPlate.PartNumber.StartNumber = connection.cInputVars.GetPartStartNumber(iPhase);

                // Change the part label
                cLeftDoublerPlate.SetLabel("Doubler" + DoubleNumber);
                DoubleNumber++;

                // insert part
                cLeftDoublerPlate.Insert();
            }

            // Weld doubler plate according to weld type
            WeldDoublers();
        }

        /// <summary>
        /// Welds the single centred plate to the given beam: one fillet weld from the web
        /// definition on the plate's negative x side and two flange welds on its plus and minus y
        /// sides. The plate must exist and both weld definitions must be set, or an exception is
        /// thrown before any weld is added.
        /// </summary>
        public void WeldDoublerThreeSides(Model pmodel, QBeam beam)
        {
            //Weld
            if (cDoublerPlate == null)
                throw new Exception(string.Format(CultureInfo.InvariantCulture,
                            "Doubler plate with id: " + iId + " was not created properly."));

            if (cWebWeld == null || cFlangeWeld == null)
                throw new Exception(string.Format(CultureInfo.InvariantCulture,
                            "Doubler plate with id: " + iId + " has no welds defined!"));

            // Weld positions are read against the current work plane, so the plate's coordinate
            // system is made current and the previous plane is saved for restoring.
            TransformationPlane currentPlane = pmodel.GetWorkPlaneHandler().GetCurrentTransformationPlane();
            TransformationPlane doublerTransformationPlane = new TransformationPlane(cDoublerPlate.GetCoordinateSystem());
            pmodel.GetWorkPlaneHandler().SetCurrentTransformationPlane(doublerTransformationPlane);

            // Weld top
            Weld webWeldWorkAround = cWebWeld.GetNewFilletWeld();
            webWeldWorkAround.MainObject = beam.Part;
            webWeldWorkAround.SecondaryObject = cDoublerPlate;
            // Negative x of the plate's own system; the flange welds below use minus and plus y.
            webWeldWorkAround.Position = Weld.WeldPositionEnum.WELD_POSITION_MINUS_X;
            webWeldWorkAround.SetLabel(webWeldWorkAround.MainObject.Identifier.GUID.ToString() + webWeldWorkAround.SecondaryObject.Identifier.GUID.ToString());
            webWeldWorkAround.Insert();

            // Weld right flange
            Weld flangeWeldRight = cFlangeWeld.GetNewFlangeWeld();
            flangeWeldRight.MainObject = beam.Part;
            flangeWeldRight.SecondaryObject = cDoublerPlate;
            flangeWeldRight.Position = Weld.WeldPositionEnum.WELD_POSITION_MINUS_Y;
            flangeWeldRight.SetLabel(flangeWeldRight.MainObject.Identifier.GUID.ToString() + flangeWeldRight.SecondaryObject.Identifier.GUID.ToString());
            flangeWeldRight.Insert();

            // Weld left flange
            Weld flangeWeldLeft = cFlangeWeld.GetNewFlangeWeld();
            flangeWeldLeft.MainObject = beam.Part;
            flangeWeldLeft.SecondaryObject = cDoublerPlate;
            flangeWeldLeft.Position = Weld.WeldPositionEnum.WELD_POSITION_PLUS_Y;
            flangeWeldLeft.SetLabel(flangeWeldLeft.MainObject.Identifier.GUID.ToString() + flangeWeldLeft.SecondaryObject.Identifier.GUID.ToString());
            flangeWeldLeft.Insert();

            // Restores the work plane saved at the start so later model operations use the
            // caller's coordinates.
            pmodel.GetWorkPlaneHandler().SetCurrentTransformationPlane(currentPlane);
        }

        // Weld doubler plate
        public void WeldDoublers()
        {
            //Weld
            if ((cLeftDoublerPlate != null) && (cWebWeld != null) && (cFlangeWeld != null))
            {
                // Adds four welds to each existing side plate: web welds on the plate's plus and
                // minus y sides and flange welds on its minus and plus x sides. Each plate's
                // coordinate system is made the work plane while its welds are added, then the
                // saved plane is restored. A plate is skipped without error when either weld
                // definition is missing.
                TransformationPlane currentPlane = connection.model.cModel.GetWorkPlaneHandler().GetCurrentTransformationPlane();
                TransformationPlane doublerTransformationPlane = new TransformationPlane(cLeftDoublerPlate.GetCoordinateSystem());
                connection.model.cModel.GetWorkPlaneHandler().SetCurrentTransformationPlane(doublerTransformationPlane);

                // Weld top
                Weld webWeldTop = cWebWeld.GetNewFilletWeld();
                // All welds use the main beam as main object, matching InsertConnection, which
                // places the plates on its web.
                webWeldTop.MainObject = connection.mainBeam.Part;
                webWeldTop.SecondaryObject = cLeftDoublerPlate;
                webWeldTop.Position = Weld.WeldPositionEnum.WELD_POSITION_PLUS_Y;
                webWeldTop.SetLabel(webWeldTop.MainObject.Identifier.GUID.ToString() + webWeldTop.SecondaryObject.Identifier.GUID.ToString());
                webWeldTop.Insert();

                // Weld bottom
                Weld webWeldBottom = cWebWeld.GetNewFilletWeld();
                webWeldBottom.MainObject = connection.mainBeam.Part;
                webWeldBottom.SecondaryObject = cLeftDoublerPlate;
                webWeldBottom.Position = Weld.WeldPositionEnum.WELD_POSITION_MINUS_Y;
                webWeldBottom.SetLabel(webWeldBottom.MainObject.Identifier.GUID.ToString() + webWeldBottom.SecondaryObject.Identifier.GUID.ToString());
                webWeldBottom.Insert();

                // Weld right flange
                Weld flangeWeldRight = cFlangeWeld.GetNewFlangeWeld();
                flangeWeldRight.MainObject = connection.mainBeam.Part;
                flangeWeldRight.SecondaryObject = cLeftDoublerPlate;
                flangeWeldRight.Position = Weld.WeldPositionEnum.WELD_POSITION_MINUS_X;
                flangeWeldRight.SetLabel(flangeWeldRight.MainObject.Identifier.GUID.ToString() + flangeWeldRight.SecondaryObject.Identifier.GUID.ToString());
                flangeWeldRight.Insert();

                // Weld left flange
                Weld flangeWeldLeft = cFlangeWeld.GetNewFlangeWeld();
                flangeWeldLeft.MainObject = connection.mainBeam.Part;
                flangeWeldLeft.SecondaryObject = cLeftDoublerPlate;
                flangeWeldLeft.Position = Weld.WeldPositionEnum.WELD_POSITION_PLUS_X;
                flangeWeldLeft.SetLabel(flangeWeldLeft.MainObject.Identifier.GUID.ToString() + flangeWeldLeft.SecondaryObject.Identifier.GUID.ToString());
                flangeWeldLeft.Insert();
                // The plane is restored inside the block, so the right plate's block saves and
                // restores the same caller plane.
                connection.model.cModel.GetWorkPlaneHandler().SetCurrentTransformationPlane(currentPlane);
            }

            if ((cRightDoublerPlate != null) && (cWebWeld != null) && (cFlangeWeld != null))
            {
                // Same sequence for the right plate, using its own coordinate system.
                TransformationPlane currentPlane = connection.model.cModel.GetWorkPlaneHandler().GetCurrentTransformationPlane();
                TransformationPlane doublerTransformationPlane = new TransformationPlane(cRightDoublerPlate.GetCoordinateSystem());
                connection.model.cModel.GetWorkPlaneHandler().SetCurrentTransformationPlane(doublerTransformationPlane);

                // Weld top
                Weld webWeldTop = cWebWeld.GetNewFilletWeld();
                webWeldTop.MainObject = connection.mainBeam.Part;
                webWeldTop.SecondaryObject = cRightDoublerPlate;
                webWeldTop.Position = Weld.WeldPositionEnum.WELD_POSITION_PLUS_Y;
                webWeldTop.SetLabel(webWeldTop.MainObject.Identifier.GUID.ToString() + webWeldTop.SecondaryObject.Identifier.GUID.ToString());
                webWeldTop.Insert();

                // Weld bottom
                Weld webWeldBottom = cWebWeld.GetNewFilletWeld();
                webWeldBottom.MainObject = connection.mainBeam.Part;
                webWeldBottom.SecondaryObject = cRightDoublerPlate;
                webWeldBottom.Position = Weld.WeldPositionEnum.WELD_POSITION_MINUS_Y;
                webWeldBottom.SetLabel(webWeldBottom.MainObject.Identifier.GUID.ToString() + webWeldBottom.SecondaryObject.Identifier.GUID.ToString());
                webWeldBottom.Insert();

                // Weld right flange
                Weld flangeWeldRight = cFlangeWeld.GetNewFlangeWeld();
                flangeWeldRight.MainObject = connection.mainBeam.Part;
                flangeWeldRight.SecondaryObject = cRightDoublerPlate;
                flangeWeldRight.Position = Weld.WeldPositionEnum.WELD_POSITION_MINUS_X;
                flangeWeldRight.SetLabel(flangeWeldRight.MainObject.Identifier.GUID.ToString() + flangeWeldRight.SecondaryObject.Identifier.GUID.ToString());
                flangeWeldRight.Insert();

                // Weld left flange
                Weld flangeWeldLeft = cFlangeWeld.GetNewFlangeWeld();
                flangeWeldLeft.MainObject = connection.mainBeam.Part;
                flangeWeldLeft.SecondaryObject = cRightDoublerPlate;
                flangeWeldLeft.Position = Weld.WeldPositionEnum.WELD_POSITION_PLUS_X;
                flangeWeldLeft.SetLabel(flangeWeldLeft.MainObject.Identifier.GUID.ToString() + flangeWeldLeft.SecondaryObject.Identifier.GUID.ToString());
                flangeWeldLeft.Insert();
                connection.model.cModel.GetWorkPlaneHandler().SetCurrentTransformationPlane(currentPlane);

            }

        }

        // Support functions
        private Point GetReferencePoint()
        {
            // Finds the point the plate is measured from. For ColumnFlange and BeamFlange this is
            // where the filler beam's top line meets a main beam face, projected onto the main
            // beam centre line and moved dOffset along OutVector. For Beam it is derived from the
            // web face and the filler beam's plane. Any other connection type returns null.
            if (connection.eConnectionType == ConnType.ColumnFlange)
            {
                // locate all reference objects
                double halfHeight = connection.mainBeam.BeamHeight * 0.5;
                GeometricPlane topFlange;

                // The flange face plane is the top or bottom one, depending on which side the
                // filler beam lies, at half the beam height from the centre.
                if (connection.mainBeam.FillerBeamAbove(connection.fillerBeam))
                    topFlange = new GeometricPlane(
                        connection.mainBeam.StartPoint + (connection.mainBeam.UpVector * halfHeight),
                        connection.mainBeam.UpVector);
                else
                    topFlange = new GeometricPlane(
                        connection.mainBeam.StartPoint + (connection.mainBeam.UpVector * (-1.0 * halfHeight)),
                        (-1.0) * connection.mainBeam.UpVector);


                // The intersection is projected onto the centre line, which removes any sideways
                // or vertical offset; dOffset then slides it along the beam.
                return Projection.PointToLine(Intersection.LineToPlane(connection.fillerBeam.TopLine, topFlange),
                                connection.mainBeam.CenterLine) + dOffset * connection.mainBeam.OutVector;
            }
            else if (connection.eConnectionType == ConnType.BeamFlange)
            {
                // locate all reference objects
                double halfThickness = connection.mainBeam.WebThickness * 0.5;
                GeometricPlane sidePlate;

                // The web face plane is taken on the filler side, half the web thickness out; its
                // normal is RightVector in both cases, since the normal's sign does not change the
                // intersection.
                if (connection.mainBeam.FillerBeamToRight(connection.fillerBeam))
                    sidePlate = new GeometricPlane(
                        connection.mainBeam.StartPoint + (connection.mainBeam.RightVector * halfThickness),
                        connection.mainBeam.RightVector);
                else
                    sidePlate = new GeometricPlane(
                        connection.mainBeam.StartPoint + (connection.mainBeam.RightVector * (-1.0 * halfThickness)),
                        connection.mainBeam.RightVector);


                // Same projection and offset step as the ColumnFlange case.
                return Projection.PointToLine(Intersection.LineToPlane(connection.fillerBeam.TopLine, sidePlate),
                                connection.mainBeam.CenterLine) + dOffset * connection.mainBeam.OutVector;
            }
            else if (connection.eConnectionType == ConnType.Beam)
            {
                // locate all reference objects
                double offset = (connection.mainBeam.FillerBeamToRight(connection.fillerBeam)) 
                    ? connection.mainBeam.WebThickness * 0.5
                    : -connection.mainBeam.WebThickness * 0.5;
                
                // Line along the main beam on the web face nearest the filler beam.
                Line webLine = new Line(connection.mainBeam.StartPoint + offset * connection.mainBeam.RightVector,
                    connection.mainBeam.EndPoint + offset * connection.mainBeam.RightVector);
                // Plane through the filler beam's start point with the filler's RightVector as its
                // normal.
                GeometricPlane mainPoint = new GeometricPlane(connection.fillerBeam.StartPoint, connection.fillerBeam.RightVector);
                
                // The intersection is moved back to the web centre, then forward half a length
                // minus dOffset, so the plate that InsertConnection extends dLength backwards is
                // centred dOffset behind the intersection. Length 400 and offset 50 give a point
                // 150 ahead, so the plate spans from 150 ahead to 250 behind.
                return Intersection.LineToPlane(webLine, mainPoint)
                    + (-offset * connection.mainBeam.RightVector)
                    + ((dLength * 0.5 - dOffset) * connection.mainBeam.OutVector);
            }
            else
            {
                // Reached for any other connection type; InsertConnection treats null as an error.
                return null;
            }
        }
    }
}
