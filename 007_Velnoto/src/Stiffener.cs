/*
 * Reads one stiffener's size, placement, welds, doubler id, material and name from a JSON node,
 * then builds a four-cornered ContourPlate in the Tekla model between the main beam's two inner
 * flange planes and welds it in place. The usual order is: construct, then calcOppStiffener, which
 * sets the web, centre, outer and flange planes and calls MakeStiffener or MakeOppStiffener. Those
 * build methods read the plane fields. Both cache the finished plate in
 * VelnotoConnection.stiffeners under iId, so a later request with the same id reuses that plate
 * instead of building another. MakeStiffener can also adopt a matching plate that a built parent
 * connection already owns.
 */
using System;
using System.Linq;
using System.Text;
using Velnoto.json;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using Tekla.Structures.Model.Operations;
using Tekla.Structures.Model.UI;


namespace Velnoto
{
    /// <summary>
    /// Keeps one stiffener's inputs, the five planes that bound it and the resulting plate. The
    /// planes are public fields so that calcOppStiffener can fill them before a build method reads
    /// them.
    /// </summary>
    public class Stiffener
    {
        /// <summary>
        /// Set from the "placement" string in the constructor. A missing or unrecognised string
        /// keeps FlushWithBottom, which is the field's initial value.
        /// </summary>
        public enum StiffenerAlignment
        {
            FlushWithTop,
            FlushWithBottom,
            Centered,
            MeasureFromTop
        }

        /// <summary>
        /// Supplies the main beam, filler beam, input variables, model handle and skew angle used
        /// for geometry, material and part numbering.
        /// </summary>
        Connection cConnection;
        /// <summary>
        /// Key into VelnotoConnection.stiffeners. It is also written to an inserted plate as the
        /// VelnotoStiffenerId user property, which the parent search in MakeStiffener matches
        /// against.
        /// </summary>
        public int iId;
        public double dThickness;
        public double dWidth;
        public double dLength;
        public double dOffset;
        public QWeld cWebWeld;
        public QWeld cFlangeWeld;
        /// <summary>
        /// Any positive value makes DoublerThickness nonzero, and that moves the web plane further
        /// from the main web.
        /// </summary>
        public int iDoublerId;
        public int iFlangePlateId;
        public QBeam cFlangePlate;    
        public StiffenerAlignment cAlignment = StiffenerAlignment.FlushWithBottom;
        public QBeam cWeldToPart;
        public StiffenerGroup.StiffenerPos ePosition;
        /// <summary>
        /// Mid-plane of the plate. Intersecting it with the web, outer and flange planes gives the
        /// contour corners, and its normal sets the side to which the weld lines are offset.
        /// </summary>
        public GeometricPlane cCenterPlane;
        /// <summary>
        /// Plate edge that lies against the weld-to part; the web weld runs along it.
        /// </summary>
        public GeometricPlane cWebPlane;
        /// <summary>
        /// Free edge, parallel to the web plane and dWidth away from it.
        /// </summary>
        public GeometricPlane cOuterPlane;
        /// <summary>
        /// The two inner flange planes bound the plate's length, and each flange weld lies on one
        /// of them.
        /// </summary>
        public GeometricPlane cRightFlangePlane;
        public GeometricPlane cLeftFlangePlane;
        /// <summary>
        /// Set by a build method to a newly inserted plate, a cached plate or a plate adopted from
        /// a parent connection.
        /// </summary>
        public ContourPlate cPlate;
        public string sMaterialGrade;
        public string sPlateName; 
        /// <summary>
        /// Per-instance counter for plate labels: this instance's first plate is labelled
        /// "Stiffener0".
        /// </summary>
        private int StiffenerNumber = 0;

        public Stiffener(Connection conn, JsonNamedValue jStiffObj, QBeam partToWeldTo, StiffenerGroup.StiffenerPos position) 
        {
            cConnection = conn;
            ePosition = position;
            // Each numeric key defaults to 0 when absent, so a missing thickness, width or length
            // makes Exists return false.
            iId = jStiffObj.GetInt("id", 0, Prec.INVARIANT);
            dThickness = jStiffObj.GetDouble("thickness", 0.0, Prec.INVARIANT);
            dWidth = jStiffObj.GetDouble("width", 0.0, Prec.INVARIANT);
            dLength = jStiffObj.GetDouble("length", 0.0, Prec.INVARIANT);
            dOffset = jStiffObj.GetDouble("offset", 0.0, Prec.INVARIANT);

            string strPlacement = jStiffObj.GetString("placement", string.Empty, Prec.INVARIANT);

            switch (strPlacement)
            {
                case "FlushWithTop":
                    cAlignment = StiffenerAlignment.FlushWithTop;
                    break;
                case "Centered":
                    cAlignment = StiffenerAlignment.Centered;
                    break;
                case "FlushWithBottom":
                    cAlignment = StiffenerAlignment.FlushWithBottom;
                    break;
                case "MeasureFromTop":
                    cAlignment = StiffenerAlignment.MeasureFromTop;
                    break;
                default:
                    break;
            }
                      

            // Without "web_weld_id", cWebWeld stays null. The web corners then get no chamfers and
            // no web weld is made, and calcOppStiffener may move the plate outward toward the
            // flange tip.
            JsonNamedValue jvWebWeld = jStiffObj.GetNamedValue("web_weld_id", Prec.INVARIANT);
            if (jvWebWeld != null)
            {
                cWebWeld = new QWeld(jvWebWeld); 
            }
            else
            {
                cWebWeld = null;  
            }

            // The flange weld is constructed whether or not the key was found.
            JsonNamedValue jvFlangeWeld = jStiffObj.GetNamedValue("flange_weld_id", Prec.INVARIANT);
            cFlangeWeld = new QWeld(jvFlangeWeld);

            iDoublerId = jStiffObj.GetInt("doubler_id", 0, Prec.INVARIANT);

            cWeldToPart = partToWeldTo;

            // && binds tighter than ||, so the moment stiffener material is used when a
            // direct-weld prep exists, or when a side plate group exists even without preps.
            if (conn.cBeamPreps != null && conn.cBeamPreps.cDirectWeld != null || conn.sidePlateGroup != null)
            {
                sMaterialGrade = conn.cInputVars.sMomentStiffenerMat;
            }
            else if (conn.shearPlate != null)
            {
                // A shear plate that has a top or bottom stiffener takes the stabilizer material;
                // otherwise the shear plate material is used.
                if (conn.shearPlate.cTopStiffener != null || conn.shearPlate.cBottomStiffener != null)
                {
                    sMaterialGrade = conn.cInputVars.sStabilizerMat;
                }
                else
                {
                    sMaterialGrade = conn.cInputVars.sShearPlateMat;
                }
            }
            else if (conn.angleGroup != null)
            {
                sMaterialGrade = conn.cInputVars.sAngleMat;
            }
            else
            {
                sMaterialGrade = conn.cInputVars.sShearPlateMat;
            }

            // A "material_grade" in the JSON overrides the default chosen above. Either value is
            // then passed through GetMaterialName.
            sMaterialGrade = jStiffObj.GetString("material_grade", sMaterialGrade, Prec.INVARIANT);
            sMaterialGrade = InputVariables.GetMaterialName(sMaterialGrade);
            // Falls back to the current value of sPlateName; if that leaves it null or empty, the
            // build methods do not set the plate name.
            sPlateName = jStiffObj.GetString("plate_name", sPlateName, Prec.INVARIANT);
        }

        /// <summary>
        /// True only when the product of the three dimensions is positive, so any zero dimension
        /// gives false. Example: 10 × 80 × 280 = 224000, which is true.
        /// </summary>
        public bool Exists()
        {
            return dThickness*dWidth*dLength > 0.0;
        }

        /// <summary>
        /// Returns 0 when there is no positive doubler id; otherwise returns the weld-to part's
        /// BeamWidth. calcOppStiffener adds this value to the web offset.
        /// </summary>
        public double DoublerThickness()
        {
            if (iDoublerId <= 0)
            {
                return 0.0;
            }

            return cWeldToPart.BeamWidth;
        }
        /// <summary>
        /// Builds, tags, welds and caches the plate from the five plane fields, which must be set
        /// before the call. If iId is already cached, the cached plate is reused and nothing is
        /// built.
        /// </summary>
        public void MakeStiffener(Chamfer leftClip, Chamfer rightClip)
        {
            if (!VelnotoConnection.stiffeners.ContainsKey(iId))
            {
                LineSegment lsWebWeld = new LineSegment();
                LineSegment lsInnerWeld = new LineSegment();
                LineSegment lsOuterWeld = new LineSegment();

                // A plane half a thickness from the mid-plane, along its normal, lies on one face
                // of the plate. Weld lines are taken on this face, while contour corners stay on
                // the mid-plane to match Depth MIDDLE. Example: thickness 10 puts the face 5 from
                // the mid-plane.
                GeometricPlane tmpCenterLine = new GeometricPlane(cCenterPlane.Origin + (Point)(cCenterPlane.Normal * (0.5 * dThickness)), cCenterPlane.Normal);

                // The mid-plane meets the web plane along the web edge. Cutting that line with
                // each flange plane gives the two web corners.
                Line centerWebIntersect = Intersection.PlaneToPlane(cCenterPlane, cWebPlane);
                Line tmpCenterWebLine = Intersection.PlaneToPlane(tmpCenterLine, cWebPlane);

                Point rightWebCut = Intersection.LineToPlane(centerWebIntersect, cRightFlangePlane);
                // The chained assignment makes one point both the start of the web weld and the
                // start of the inner flange weld, so the two welds meet at the corner.
                lsWebWeld.Point1 = lsInnerWeld.Point1 = Intersection.LineToPlane(tmpCenterWebLine, cRightFlangePlane);

                Point leftWebCut = Intersection.LineToPlane(centerWebIntersect, cLeftFlangePlane);
                lsWebWeld.Point2 = lsOuterWeld.Point1 = Intersection.LineToPlane(tmpCenterWebLine, cLeftFlangePlane);

                // The mid-plane meets the outer plane along the free edge, which gives the two
                // outer corners.
                Line centerOuterIntersect = Intersection.PlaneToPlane(cCenterPlane, cOuterPlane);

                GeometricPlane tmpOuterPlane;
                // The component of this vector along the outer plane's normal measures how far the
                // free edge lies from the main beam's start point.
                Vector outToEnd = new Vector(cOuterPlane.Origin - cConnection.mainBeam.StartPoint);

                // If the free edge lies past half the beam width, the plane for the flange weld
                // lines is clamped to half the width, while the contour still uses cOuterPlane.
                // Example: BeamWidth 200 and component 120 > 100 place the weld plane at 100 along
                // the normal.
                if (cOuterPlane.Normal.Dot(outToEnd) > cConnection.mainBeam.BeamWidth/2)
                {
                    tmpOuterPlane = new GeometricPlane(cConnection.mainBeam.StartPoint + (Point)(cOuterPlane.Normal * (cConnection.mainBeam.BeamWidth / 2)),
                        cOuterPlane.Normal);
                }
                else
                {
                    tmpOuterPlane = cOuterPlane;
                }

                Line tmpOutWeld = Intersection.PlaneToPlane(tmpCenterLine, tmpOuterPlane);

                Point rightOuterCut = Intersection.LineToPlane(centerOuterIntersect, cRightFlangePlane);
                lsInnerWeld.Point2 = Intersection.LineToPlane(tmpOutWeld, cRightFlangePlane);

                Point leftOuterCut = Intersection.LineToPlane(centerOuterIntersect, cLeftFlangePlane);
                lsOuterWeld.Point2 = Intersection.LineToPlane(tmpOutWeld, cLeftFlangePlane);

                // The clip chamfers go on the web corners only when a web weld exists.
                ContourPoint ctpRightWebPoint, ctpLeftWebPoint;

                if (cWebWeld == null)
                {                    
                    ctpRightWebPoint = new ContourPoint(rightWebCut, null);
                    ctpLeftWebPoint = new ContourPoint(leftWebCut, null);
                }
                else
                {
                    ctpRightWebPoint = new ContourPoint(rightWebCut, rightClip);
                    ctpLeftWebPoint = new ContourPoint(leftWebCut, leftClip);
                } 

                ContourPoint ctpRightOuterpoint = new ContourPoint(rightOuterCut, null);
                ContourPoint ctpLeftOuterPoint = new ContourPoint(leftOuterCut, null);

                // Corners are added in the order right-web, right-outer, left-outer, left-web,
                // which goes round the rectangle; swapping any two would make the outline cross
                // itself.
                cPlate = new ContourPlate();

                cPlate.AddContourPoint(ctpRightWebPoint);
                cPlate.AddContourPoint(ctpRightOuterpoint);
                cPlate.AddContourPoint(ctpLeftOuterPoint);
                cPlate.AddContourPoint(ctpLeftWebPoint);

                // The profile is "PL" plus the thickness rounded to 3 decimals, formatted with the
                // invariant culture so the decimal separator is always a point. Example: 12.5
                // gives "PL12.5".
                cPlate.Profile.ProfileString = "PL" + Math.Round(dThickness, 3).ToString(System.Globalization.CultureInfo.InvariantCulture);
                cPlate.Position.Plane = Tekla.Structures.Model.Position.PlaneEnum.MIDDLE;
                cPlate.Position.Rotation = Tekla.Structures.Model.Position.RotationEnum.FRONT;
                cPlate.Position.Depth = Tekla.Structures.Model.Position.DepthEnum.MIDDLE;
                cPlate.Material.MaterialString = sMaterialGrade;
                if (!string.IsNullOrEmpty(sPlateName))
                {
                    cPlate.Name = sPlateName;
                }

                // The plate takes the main beam's phase, and the phase number selects the part
                // prefix and start number.
                Tekla.Structures.Model.Phase t_phase = new Tekla.Structures.Model.Phase();
                cConnection.mainBeam.Part.GetPhase(out t_phase);
                int PhaseNumber = t_phase.PhaseNumber;
                
                cPlate.PartNumber.Prefix = cConnection.cInputVars.GetPartPrefix(PhaseNumber);
                cPlate.PartNumber.StartNumber = cConnection.cInputVars.GetPartStartNumber(PhaseNumber);
                    
                cPlate.SetLabel("Stiffener" + StiffenerNumber);
                StiffenerNumber++;

                // Before inserting a new plate, built parent connections are searched for a plate
                // to share. The GUID is upper-cased so it compares with the stored list entries.
                string strConnGUID = VelnotoConnection.currentConn.Identifier.GUID.ToString().ToUpper();
                if (VelnotoConnection.connParents != null && VelnotoConnection.connParents.Length > 0)
                {
                    foreach (string parentGuid in VelnotoConnection.connParents)
                    {
                        ModelObject modObj = cConnection.model.cModel.SelectModelObject(cConnection.model.cModel.GetIdentifierByGUID(parentGuid));
                        if (modObj != null && modObj is Tekla.Structures.Model.Connection)
                        {
                            Tekla.Structures.Model.Connection conn = modObj as Tekla.Structures.Model.Connection;
                            // A match needs all of these: a parent named VelnotoConnection, status
                            // OK or WARNING, a ContourPlate child with the same profile and
                            // material strings, and a VelnotoStiffenerId equal to iId. A plate
                            // without that property keeps -1 and never matches.
                            if (conn.Name == "VelnotoConnection") // only search for other velnoto connections
                            {
                                if (conn.Status == Tekla.Structures.ConnectionStatusEnum.STATUS_OK ||
                                    conn.Status == Tekla.Structures.ConnectionStatusEnum.STATUS_WARNING) // only parents that built (004 passes OK/WARNING parents)
                                {
                                    foreach (ModelObject childObj in conn.GetChildren())
                                    {
                                        if (childObj is Tekla.Structures.Model.ContourPlate)
                                        {
                                            bool bIdMatch = true;
                                            ContourPlate findPlate = childObj as ContourPlate;
                                            if (findPlate.Profile.ProfileString == cPlate.Profile.ProfileString && findPlate.Material.MaterialString == cPlate.Material.MaterialString)
                                            {
                                                int iPlateID = -1;
                                                childObj.GetUserProperty("VelnotoStiffenerId", ref iPlateID);

                                                if (iPlateID != -1)
                                                {
                                                    if (iPlateID != iId)
                                                    {
                                                        bIdMatch = false;
                                                    }
                                                }
                                                else
                                                {
                                                    bIdMatch = false;
                                                }

                                                if (bIdMatch)
                                                {
                                                    // Adopts the parent's plate and caches it. This
                                                    // connection's GUID is added to the parent's
                                                    // semicolon list only if absent, and the parent's
                                                    // GUID is stored on this connection. The method then
                                                    // returns without inserting or welding. Example:
                                                    // "A;B;" splits to "A", "B", "", so "C" is appended
                                                    // to give "A;B;C;".
                                                    cPlate = findPlate;
                                                    VelnotoConnection.stiffeners.Add(iId, cPlate);
                                                    string strChildren = string.Empty;
                                                    conn.GetUserProperty("VelnotoSharedChild", ref strChildren);
                                                    string[] strChildrenList = strChildren.Split(new char[] { ';' });
                                                    if (!strChildrenList.Contains(strConnGUID))
                                                    {
                                                        conn.SetUserProperty("VelnotoSharedChild", strChildren + strConnGUID + ";");
                                                    }
                                                    VelnotoConnection.currentConn.SetUserProperty("VelnotoSharedParent", conn.Identifier.GUID.ToString().ToUpper());
                                                    return;
                                                }

                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Reached only when no parent plate matched. After insertion, the id tag lets a
                // child connection's search find this plate.
                cPlate.Insert();
                cPlate.SetUserProperty("VelnotoStiffenerId", iId);

               cPlate.SetPhase(t_phase);

                if (cWebWeld != null)
                {
                    // The web weld lies on the web face line and the two flange welds lie on their
                    // flange planes, all on the side opposite the centre normal. Clip sizes are
                    // passed only when a web weld exists; otherwise zeros are passed.
                    cWebWeld.WeldPlate(cWeldToPart.Part, cPlate, lsWebWeld, cWebPlane, -1 * cCenterPlane.GetNormal(), dThickness, rightClip.X, leftClip.Y, null);
                    cFlangeWeld.WeldPlate(cConnection.mainBeam.Part, cPlate, lsInnerWeld, cRightFlangePlane, -1 * cCenterPlane.GetNormal(), dThickness, rightClip.X, 0.0, null);
                    cFlangeWeld.WeldPlate(cConnection.mainBeam.Part, cPlate, lsOuterWeld, cLeftFlangePlane, -1 * cCenterPlane.GetNormal(), dThickness, leftClip.X, 0.0, null);
                }
                else
                {
                    cFlangeWeld.WeldPlate(cConnection.mainBeam.Part, cPlate, lsInnerWeld, cRightFlangePlane, -1 * cCenterPlane.GetNormal(), dThickness, 0.0, 0.0, null);
                    cFlangeWeld.WeldPlate(cConnection.mainBeam.Part, cPlate, lsOuterWeld, cLeftFlangePlane, -1 * cCenterPlane.GetNormal(), dThickness, 0.0, 0.0, null);
                }

                // The plate is cached only if Modify succeeds; otherwise a later call with the
                // same id builds again.
                if (cPlate.Modify())
                {
                    VelnotoConnection.stiffeners.Add(iId, cPlate);
                }
            }
            else
            {
                // The cached plate is reused, and the plane fields are ignored.
                cPlate = VelnotoConnection.stiffeners[iId];
            }
        }

        /// <summary>
        /// Sets the plane fields from the main and filler beams according to the stiffener position
        /// mode, then builds the plate. For any mode other than the two below, only the default
        /// flange planes are set and nothing is built.
        /// </summary>
        public void calcOppStiffener(Chamfer cStiffRightClip, Chamfer cStiffLeftClip, Point intesecPoint)
        {
            cRightFlangePlane = cConnection.mainBeam.GetInnerFlangePlane(true);
            cLeftFlangePlane = cConnection.mainBeam.GetInnerFlangePlane(false);

            // The distance between the origins of the two inner flange planes, used as the
            // available plate length.
            double fillerWidth = Distance.PointToPoint(cRightFlangePlane.Origin, cLeftFlangePlane.Origin);

            if (cConnection.cInputVars.stiffenersPposition == "SquareToMain")
            {
                // Places the web plane half a web thickness plus any doubler from the main beam's
                // start point. Example: web thickness 10 and no doubler give 5.
                double websToStiff = 0.5 * cConnection.mainBeam.WebThickness + DoublerThickness();

                if (cWebWeld == null)
                {
                    // Without a web weld, the plate moves outward so its free edge reaches half
                    // the beam width. Example: BeamWidth 200 and width 80 give max(5, 20) = 20.
                    websToStiff = Math.Max(websToStiff, cConnection.mainBeam.BeamWidth * 0.5 - dWidth);
                }
                // Centres the plate's length between the flanges. Example: fillerWidth 300 and
                // length 280 give 10, which is passed to GetInnerFlangePlane for each side.
                double clipoffset = (fillerWidth - dLength) / 2;
                cRightFlangePlane = cConnection.mainBeam.GetInnerFlangePlane(true, false, clipoffset);
                cLeftFlangePlane = cConnection.mainBeam.GetInnerFlangePlane(false, false, clipoffset);

                // The filler beam's side sets the signs: the web plane offset and normal, and the
                // centre plane offset along OutVector, are both flipped.
                if (cConnection.mainBeam.FillerBeamToRight(cConnection.fillerBeam))
                {
                    cWebPlane = new GeometricPlane(cConnection.mainBeam.StartPoint +
                        (Point)((-1 * websToStiff) * cConnection.mainBeam.RightVector),
                        -1 * cConnection.mainBeam.RightVector);

                    cCenterPlane = new GeometricPlane(cConnection.GetCenterIntersectPoint() + (Point)(-1 * dOffset * cConnection.mainBeam.OutVector),
                        cConnection.mainBeam.OutVector);
                }
                else
                {
                    cWebPlane = new GeometricPlane(cConnection.mainBeam.StartPoint + (Point)(websToStiff * cConnection.mainBeam.RightVector), cConnection.mainBeam.RightVector);
                    cCenterPlane = new GeometricPlane(cConnection.GetCenterIntersectPoint() + (Point)(dOffset * cConnection.mainBeam.OutVector),
                        cConnection.mainBeam.OutVector);
                }

                // The outer plane lies dWidth from the web plane along its normal and shares that
                // normal.
                this.cOuterPlane = new GeometricPlane(this.cWebPlane.Origin + (Point)(this.dWidth * this.cWebPlane.GetNormal()), this.cWebPlane.GetNormal());

                // This mode builds through MakeStiffener, including the parent-sharing search.
                this.MakeStiffener(cStiffRightClip, cStiffLeftClip);

            }
            else if (cConnection.cInputVars.stiffenersPposition == "SquareToFiller")
            {
                // Both offset terms are divided by cos(skew), and the thickness enters through
                // sin(skew), so the offset grows with skew. The skew is in radians, as Math.Sin
                // and Math.Cos require. With skew 0 this reduces to half the web thickness plus
                // the doubler.
                double websToStiff = 0.5 * (cConnection.mainBeam.WebThickness + dThickness * Math.Sin(cConnection.dSkew))/Math.Cos(cConnection.dSkew) + DoublerThickness();

                if (cWebWeld == null)
                {
                    // Measures half the beam width along the skew, then subtracts the width and
                    // half the thickness times tan(skew), rounding to 2 decimals away from zero.
                    // Example: skew 0, BeamWidth 200 and width 80 give 20.
                    double projDistToFill = Math.Round(cConnection.mainBeam.BeamWidth * 0.5 / Math.Cos(cConnection.dSkew) - dWidth - dThickness * 0.5 * Math.Tan(cConnection.dSkew), 2, MidpointRounding.AwayFromZero);
                    websToStiff = Math.Max(websToStiff, projDistToFill);
                }

                // Takes X and Z from the filler's OutVector and Y from the main beam's
                // RightVector, then normalises; the result is the web plane's normal and offset
                // direction.
                Vector tmpDirVector = new Vector(cConnection.fillerBeam.OutVector.X, cConnection.mainBeam.RightVector.Y, cConnection.fillerBeam.OutVector.Z).GetNormal();

                // The angle between the two beams' up vectors projected onto the YZ plane. Its
                // cosine scales the plate's length in clipoffset: 0° counts the full length, 60°
                // counts half.
                double dUpAngle = new Vector(0.0, cConnection.fillerBeam.UpVector.Y, cConnection.fillerBeam.UpVector.Z).GetAngleBetween(
                    new Vector(0.0, cConnection.mainBeam.UpVector.Y, cConnection.mainBeam.UpVector.Z));

                double clipoffset = (fillerWidth - Math.Abs(Math.Cos(dUpAngle)) * dLength) / 2;
                cRightFlangePlane = cConnection.mainBeam.GetInnerFlangePlane(true, false, clipoffset);
                cLeftFlangePlane = cConnection.mainBeam.GetInnerFlangePlane(false, false, clipoffset);

                if (cConnection.mainBeam.FillerBeamToRight(cConnection.fillerBeam))
                {
                    // In this mode the web plane passes through intesecPoint rather than the
                    // beam's start point, and the centre plane is normal to the filler's
                    // RightVector.
                    cWebPlane = new GeometricPlane(intesecPoint + (Point)((-1 * websToStiff) * tmpDirVector), -1 * tmpDirVector);
                    cCenterPlane = new GeometricPlane(cConnection.GetCenterIntersectPoint() + (Point)(this.dOffset * cConnection.fillerBeam.RightVector),
                        cConnection.fillerBeam.RightVector);
                }
                else
                {
                    cWebPlane = new GeometricPlane(intesecPoint + (Point)(websToStiff * tmpDirVector), tmpDirVector);
                    cCenterPlane = new GeometricPlane(cConnection.GetCenterIntersectPoint()+ (Point)((-1 * this.dOffset) * cConnection.fillerBeam.RightVector),
                        cConnection.fillerBeam.RightVector);
                }

                this.cOuterPlane = new GeometricPlane(this.cWebPlane.Origin + (Point)(this.dWidth * this.cWebPlane.GetNormal()), this.cWebPlane.GetNormal());
                // This mode builds through MakeOppStiffener, which has no parent search and shifts
                // the flange welds afterwards.
                this.MakeOppStiffener(cStiffRightClip, cStiffLeftClip);
                
            }

           
        }

        /// <summary>
        /// Builds the same four-cornered plate as MakeStiffener. The weld-plane clamp is measured
        /// from the main web plane and scaled by skew, and the flange welds are moved after
        /// creation according to how the flanges face.
        /// </summary>
        public void MakeOppStiffener(Chamfer leftClip, Chamfer rightClip)
        {
            if (!VelnotoConnection.stiffeners.ContainsKey(iId))
            {
                LineSegment lsWebWeld = new LineSegment();
                LineSegment lsInnerWeld = new LineSegment();
                LineSegment lsOuterWeld = new LineSegment();

                GeometricPlane tmpCenterLine = new GeometricPlane(cCenterPlane.Origin + (Point)(cCenterPlane.Normal * (0.5 * dThickness)), cCenterPlane.Normal);

                Line centerWebIntersect = Intersection.PlaneToPlane(cCenterPlane, cWebPlane);
                Line tmpCenterWebLine = Intersection.PlaneToPlane(tmpCenterLine, cWebPlane);

                Point rightWebCut = Intersection.LineToPlane(centerWebIntersect, cRightFlangePlane);
                lsWebWeld.Point1 = lsInnerWeld.Point1 = Intersection.LineToPlane(tmpCenterWebLine, cRightFlangePlane);

                Point leftWebCut = Intersection.LineToPlane(centerWebIntersect, cLeftFlangePlane);
                lsWebWeld.Point2 = lsOuterWeld.Point1 = Intersection.LineToPlane(tmpCenterWebLine, cLeftFlangePlane);

                Line centerOuterIntersect = Intersection.PlaneToPlane(cCenterPlane, cOuterPlane);

                GeometricPlane tmpOuterPlane;
                // The perpendicular distance from the outer plane's origin to the main beam's web
                // plane.
                double d2mainWeb = Distance.PointToPoint(cOuterPlane.Origin, Projection.PointToPlane(cOuterPlane.Origin, cConnection.mainBeam.GetWebPlane()));

                if (d2mainWeb > cConnection.mainBeam.BeamWidth / 2)
                {
                    // Past half the beam width, the weld plane is pulled back by (BeamWidth/2 −
                    // d)/cos(skew). Example: 200, d 120 and skew 0 give −20 along the normal.
                    tmpOuterPlane = new GeometricPlane(cOuterPlane.Origin + (Point)(cOuterPlane.Normal * ((cConnection.mainBeam.BeamWidth * 0.5 - d2mainWeb) / Math.Cos(cConnection.dSkew))),
                        cOuterPlane.Normal);
                }
                else
                {
                    tmpOuterPlane = cOuterPlane;
                }

                Line tmpOutWeld = Intersection.PlaneToPlane(tmpCenterLine, tmpOuterPlane);

                Point rightOuterCut = Intersection.LineToPlane(centerOuterIntersect, cRightFlangePlane);
                lsInnerWeld.Point2 = Intersection.LineToPlane(tmpOutWeld, cRightFlangePlane);

                Point leftOuterCut = Intersection.LineToPlane(centerOuterIntersect, cLeftFlangePlane);
                lsOuterWeld.Point2 = Intersection.LineToPlane(tmpOutWeld, cLeftFlangePlane);

                ContourPoint ctpRightWebPoint, ctpLeftWebPoint;

                if (cWebWeld == null)
                {
                    ctpRightWebPoint = new ContourPoint(rightWebCut, null);
                    ctpLeftWebPoint = new ContourPoint(leftWebCut, null);
                }
                else
                {
                    ctpRightWebPoint = new ContourPoint(rightWebCut, rightClip);
                    ctpLeftWebPoint = new ContourPoint(leftWebCut, leftClip);
                }

                ContourPoint ctpRightOuterpoint = new ContourPoint(rightOuterCut, null);
                ContourPoint ctpLeftOuterPoint = new ContourPoint(leftOuterCut, null);

                cPlate = new ContourPlate();
                cPlate.AddContourPoint(ctpRightWebPoint);
                cPlate.AddContourPoint(ctpRightOuterpoint);
                cPlate.AddContourPoint(ctpLeftOuterPoint);
                cPlate.AddContourPoint(ctpLeftWebPoint);

                cPlate.Profile.ProfileString = "PL" + Math.Round(dThickness, 3).ToString(System.Globalization.CultureInfo.InvariantCulture);
                cPlate.Position.Plane = Tekla.Structures.Model.Position.PlaneEnum.MIDDLE;
                cPlate.Position.Rotation = Tekla.Structures.Model.Position.RotationEnum.FRONT;
                cPlate.Position.Depth = Tekla.Structures.Model.Position.DepthEnum.MIDDLE;
                cPlate.Material.MaterialString = sMaterialGrade;
                if (!string.IsNullOrEmpty(sPlateName))
                {
                    cPlate.Name = sPlateName;
                }

                Tekla.Structures.Model.Phase t_phase = new Tekla.Structures.Model.Phase();
                cConnection.mainBeam.Part.GetPhase(out t_phase);
                int PhaseNumber = t_phase.PhaseNumber;

                cPlate.PartNumber.Prefix = cConnection.cInputVars.GetPartPrefix(PhaseNumber);
                cPlate.PartNumber.StartNumber = cConnection.cInputVars.GetPartStartNumber(PhaseNumber);

                cPlate.SetLabel("Stiffener" + StiffenerNumber);
                StiffenerNumber++;
                // The plate is inserted and phased before welding, so each weld has a model part
                // to attach to.
                cPlate.Insert();
                cPlate.SetPhase(t_phase);

                // The sign of this dot product selects which flange weld also gets shifted by the
                // thickness. After rounding to 3 decimals, a value near zero (|dot| < 0.0005)
                // moves neither weld.
                double posCheck = cCenterPlane.Normal.Dot(cRightFlangePlane.Normal);
                PolygonWeld flangeWeldRight = null;
                PolygonWeld flangeWeldLeft = null;

                if (cWebWeld != null)
                {
                    cWebWeld.WeldPlate(cWeldToPart.Part, cPlate, lsWebWeld, cWebPlane, -1 * cCenterPlane.GetNormal(), dThickness, rightClip.X, leftClip.Y, null);
                    flangeWeldRight = cFlangeWeld.WeldPlate(cConnection.mainBeam.Part, cPlate, lsInnerWeld, cRightFlangePlane, -1 * cCenterPlane.GetNormal(), dThickness, rightClip.X, 0.0, null);
                    flangeWeldLeft =cFlangeWeld.WeldPlate(cConnection.mainBeam.Part, cPlate, lsOuterWeld, cLeftFlangePlane, -1 * cCenterPlane.GetNormal(), dThickness, leftClip.X, 0.0, null);
                    
                }
                else
                {
                    flangeWeldRight = cFlangeWeld.WeldPlate(cConnection.mainBeam.Part, cPlate, lsInnerWeld, cRightFlangePlane, -1 * cCenterPlane.GetNormal(), dThickness, 0.0, 0.0, null);
                    flangeWeldLeft = cFlangeWeld.WeldPlate(cConnection.mainBeam.Part, cPlate, lsOuterWeld, cLeftFlangePlane, -1 * cCenterPlane.GetNormal(), dThickness, 0.0, 0.0, null);
                }

                //check the weld compatability with flanges position
                Vector vector2rightP = new Vector(ctpRightWebPoint - ctpLeftWebPoint).GetNormal();
                // Negative case: the right weld slides by move1 plus one thickness against the
                // filler's RightVector, and the left weld only slides by move2.
                if (Math.Round(posCheck, 3) < 0 && flangeWeldRight != null)
                {
                    GeometricPlane tmpPlane = new GeometricPlane(ctpRightWebPoint, vector2rightP);
                    // move1 runs along the web-corner direction from the inner weld's start to the
                    // plane through the right web corner that is perpendicular to that direction.
                    Vector move1 = new Vector(Intersection.LineToPlane(new Line(lsInnerWeld.Point1, vector2rightP), tmpPlane) - lsInnerWeld.Point1);
                    Vector moveW1 = new Vector( new Point (-1 * cConnection.fillerBeam.RightVector * dThickness) + (Point)move1);
                    Operation.MoveObject(flangeWeldRight, moveW1);


                    GeometricPlane tmpPlane2 = new GeometricPlane(ctpLeftWebPoint, vector2rightP);
                    Vector move2 = new Vector(Intersection.LineToPlane(new Line(lsOuterWeld.Point1, vector2rightP), tmpPlane2) - lsOuterWeld.Point1);
                    Operation.MoveObject(flangeWeldLeft, move2);
                }
                else if (Math.Round(posCheck, 3) > 0 && flangeWeldLeft != null)
                {
                    // Mirror of the case above: the left weld gets the extra thickness shift and
                    // the right weld only slides.
                    GeometricPlane tmpPlane = new GeometricPlane(ctpLeftWebPoint, vector2rightP);
                    Vector move1 = new Vector(Intersection.LineToPlane(new Line(lsOuterWeld.Point1, vector2rightP), tmpPlane) - lsOuterWeld.Point1);
                    Vector moveW1 = new Vector(new Point(-1 * cConnection.fillerBeam.RightVector * dThickness) + (Point)move1);
                    Operation.MoveObject(flangeWeldLeft, moveW1);

                    GeometricPlane tmpPlane2 = new GeometricPlane(ctpRightWebPoint, vector2rightP);
                    Vector move2 = new Vector(Intersection.LineToPlane(new Line(lsInnerWeld.Point1, vector2rightP), tmpPlane2) - lsInnerWeld.Point1);
                    Operation.MoveObject(flangeWeldRight, move2);
                }
                // The plate is cached only if Modify succeeds, as in MakeStiffener.
                if (cPlate.Modify())
                {
                    VelnotoConnection.stiffeners.Add(iId, cPlate);
                }
            }
            else
            {
                // The cached plate is reused, and no geometry is recomputed.
                cPlate = VelnotoConnection.stiffeners[iId];
            }
        }
    }
}
