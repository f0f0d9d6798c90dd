/*
 * Builds and places claw angles and flange filler plates for one connection from a JSON
 * description, and answers geometry and bolting queries about them. The constructor reads the JSON
 * into up to four ClawAngle objects, optional filler plates and an optional secondary doubler. It
 * also registers this group's methods as callbacks on the Connection, so the connection later
 * reaches the group through those delegates. InsertConnection must run before the bolting and
 * plane callbacks are useful, because they read the inserted angle beams and filler plates. All
 * placement uses one frame: the point where the filler beam centre line meets the main member's
 * intersection plane, with the connection's out, main and right vectors as axes.
 */
using System;
using System.Collections.Generic;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;

namespace Velnoto
{
    /// <summary>
    /// Holds one claw angle group, with its four corner angles, its doublers and its filler plates
    /// on the top and bottom flange.
    /// </summary>
    public class ClawAngleGroup
    {
        public Connection connection;
        public int iId;                                                     // Unique id
        
        /// <summary>
        /// Set once in the constructor to half the filler beam height or half its flange thickness,
        /// depending on how the beam's Y axis lies.
        /// </summary>
        public double dOffsetI;
        /// <summary>
        /// Used by GetBoltedParts for any beam type other than "SECONDARY"; its left and right
        /// plates are added as bolted doubler parts.
        /// </summary>
        public Doubler cMainDoubler;
        public Doubler cSecondaryDoubler;
        public QBeam effectiveMainBeam;
        public GeometricPlane cIntersectionPlane;
        public bool bWeldToDoubler = false;
        
        /// <summary>
        /// Half of the gusset plate thickness; stays 0 when the connection has no gusset plate.
        /// </summary>
        public double gpthick;
        /// <summary>
        /// Each corner field stays null when the matching "angle_id_n" entry is absent or is not a
        /// JSON object; callers must check for null.
        /// </summary>
        public ClawAngle cRightTopAngle;                                    // Claw Angle on Right Top
        public ClawAngle cLeftTopAngle;                                     // Claw Angle on Left Top
        public ClawAngle cRightBotAngle;                                    // Claw Angle on Right Bottom
        public ClawAngle cLeftBotAngle;                                     // Claw Angle on Left Bottom

        /// <summary>
        /// Filled in the constructor from "fillerPlates" entries whose placement is
        /// TOP_FLANGE_OUTER_FACE or BOTTOM_FLANGE_OUTER_FACE; entries with other placements are
        /// dropped.
        /// </summary>
        public List<FillerPlate> cTopFlangeFillerPlate = new List<FillerPlate>();        
        public List<FillerPlate> cBottomFlangeFillerPlate = new List<FillerPlate>();
        /// <summary>
        /// Links the group and the connection both ways, then reads id, doubler, angles and filler
        /// plates from the JSON object; nothing is inserted into the model here.
        /// </summary>
        public ClawAngleGroup(Connection conn, json.JsonNamedValue jClawAngleGroupObj)
        {
            this.connection = conn;
            // The connection keeps delegates to this instance's methods, so later calls through
            // the connection act on this group's angles and plates.
            this.connection.clawAngleGroup = this;
            this.connection.GetOuterSecondaryPlane = GetOuterSecondaryPlane;
            this.connection.GetOuterMainPlane = GetOuterMainPlane;
            this.connection.Part = Part;
            this.connection.lGetBoltedParts.Add(GetBoltedParts);
            this.connection.GetOuterPlane = GetOuterPlane;

            // Without a gusset plate, gpthick keeps its default of 0.
            if(connection.gussetPlate != null)
            {
                gpthick = connection.gussetPlate.dPlateThickness * 0.5;
            }
           
            this.iId = jClawAngleGroupObj.GetInt("id", 0, 1);

            // When the filler beam's local Y axis is parallel to its up vector, the offset is half
            // the beam height (a 300 mm deep beam gives 150); otherwise it is half the flange
            // thickness (a 16 mm flange gives 8).
            if (Parallel.VectorToVector(connection.fillerBeam.CoordSystem.AxisY, connection.fillerBeam.UpVector))
            {
                this.dOffsetI = connection.fillerBeam.BeamHeight * 0.5;
            }
            else
            {
                this.dOffsetI = connection.fillerBeam.FlangeThickness * 0.5;
            }

            // The secondary doubler is built only when the entry is a JSON object; any other value
            // leaves the field null.
            json.JsonNamedValue sdoubler = jClawAngleGroupObj.GetNamedValue("secondary_doubler_id", -1);
            if (sdoubler != null && sdoubler.Type == json.JValueType.jobject)
            {
                this.cSecondaryDoubler = new Doubler(connection, sdoubler);
            }
            else
            {
                this.cSecondaryDoubler = null;
            }

            json.JsonNamedValue c1 = jClawAngleGroupObj.GetNamedValue("angle_id_1", -1);
            json.JsonNamedValue c2 = jClawAngleGroupObj.GetNamedValue("angle_id_2", -1);
            json.JsonNamedValue c3 = jClawAngleGroupObj.GetNamedValue("angle_id_3", -1);
            json.JsonNamedValue c4 = jClawAngleGroupObj.GetNamedValue("angle_id_4", -1);

            // The sign of the filler beam's out vector X decides how the numbered entries map to
            // corners. With X > 0, angle_id_1 to 4 become RightTop, LeftTop, RightBot and LeftBot.
            // Otherwise left and right swap, so 1 is LeftTop, 2 RightTop, 3 LeftBot and 4
            // RightBot.
            if (connection.fillerBeam.OutVector.X > 0)
            {

                if (c1 != null && c1.Type == json.JValueType.jobject)
                {
                    this.cRightTopAngle = new ClawAngle(this, c1, ClawAngle.AnglePos.RightTop);
                }

                if (c2 != null && c2.Type == json.JValueType.jobject)
                {
                    this.cLeftTopAngle = new ClawAngle(this, c2, ClawAngle.AnglePos.LeftTop);
                }

                if (c3 != null && c3.Type == json.JValueType.jobject)
                {
                    this.cRightBotAngle = new ClawAngle(this, c3, ClawAngle.AnglePos.RightBot);
                }

                if (c4 != null && c4.Type == json.JValueType.jobject)
                {
                    this.cLeftBotAngle = new ClawAngle(this, c4, ClawAngle.AnglePos.LeftBot);
                }
            }
            else
            {
                if (c1 != null && c1.Type == json.JValueType.jobject)
                {
                    this.cLeftTopAngle = new ClawAngle(this, c1, ClawAngle.AnglePos.LeftTop);
                }

                if (c2 != null && c2.Type == json.JValueType.jobject)
                {
                    this.cRightTopAngle = new ClawAngle(this, c2, ClawAngle.AnglePos.RightTop);
                }

                if (c3 != null && c3.Type == json.JValueType.jobject)
                {
                    this.cLeftBotAngle = new ClawAngle(this, c3, ClawAngle.AnglePos.LeftBot);
                }

                if (c4 != null && c4.Type == json.JValueType.jobject)
                {
                    this.cRightBotAngle = new ClawAngle(this, c4, ClawAngle.AnglePos.RightBot);
                }
            }            


            // Both filler lists start empty, so with no "fillerPlates" key InsertConnection places
            // no filler plates.
            json.JsonNamedValue jChildFillerPlatesList = jClawAngleGroupObj.GetNamedValue("fillerPlates", -1);
            if (jChildFillerPlatesList != null && jChildFillerPlatesList.Type == json.JValueType.jobject)
            {
                foreach (json.JsonNamedValue jFillerPlateObj in jClawAngleGroupObj.GetList("fillerPlates", -1))
                {
                    string placement = jFillerPlateObj.GetString("placement", string.Empty, 1);
                    // Placement is matched exactly, including case, so a value such as
                    // "top_flange_outer_face" is ignored.
                    if (placement == "TOP_FLANGE_OUTER_FACE")
                    {
                        this.cTopFlangeFillerPlate.Add(new FillerPlate(jFillerPlateObj));
                    }
                    else if (placement == "BOTTOM_FLANGE_OUTER_FACE")
                    {
                        this.cBottomFlangeFillerPlate.Add(new FillerPlate(jFillerPlateObj));
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first inserted angle beam, checking in the order right top, left top, right
        /// bottom, left bottom. It returns null when no angle exists or none has been inserted yet.
        /// </summary>
        public ModelObject Part()
        {
            if (cRightTopAngle != null && cRightTopAngle.cBeam != null)
            {
                return cRightTopAngle.cBeam as ModelObject;
            }
            else if (cLeftTopAngle != null && cLeftTopAngle.cBeam != null)
            {
                return cLeftTopAngle.cBeam as ModelObject;
            }
            else if (cRightBotAngle != null && cRightBotAngle.cBeam != null)
            {
                return cRightBotAngle.cBeam as ModelObject;
            }
            else if (cLeftBotAngle != null && cLeftBotAngle.cBeam != null)
            {
                return cLeftBotAngle.cBeam as ModelObject;
            }
            return null;
        }

        /// <summary>
        /// Reads the column connection type, works out the shared reference point and axes, then
        /// inserts each present angle and every filler plate in that frame.
        /// </summary>
        public void InsertConnection(Point refPoint)
        {
            // Defaults to a column web connection when the gusset or its "column_conn" entry is
            // missing or its type names neither face. "Column Flange" is tested first, so a type
            // string that contains both phrases counts as flange.
            ConnType mainColType = ConnType.ColumnWeb;
            json.JsonNamedValue jGusset = connection.jConnObj.GetNamedValue("gusset_id", 1);
            if (jGusset != null)
            {
                json.JsonNamedValue jColumnConn = jGusset.GetNamedValue("column_conn", 1);
                if (jColumnConn != null)
                {
                    string type = jColumnConn.GetString("type", "", -1);
                    if (type.Contains("Column Flange"))
                    {
                        mainColType = ConnType.ColumnFlange;
                    }
                    else if (type.Contains("Column Web"))
                    {
                        mainColType = ConnType.ColumnWeb;
                    }
                }
            }            
            // The filler beam centre line is cut by the main member's intersection plane. That
            // point is the origin for every angle and filler contour point placed below.
            GeometricPlane intersectionPlane = connection.GetIntersectionPlane(connection.mainBeam, connection.fillerBeam.OutVector, mainColType);
            Point intersectionPoint = Intersection.LineToPlane(connection.fillerBeam.CenterLine, intersectionPlane);

            // These are passed as X = OutFromMain, Y = main beam out vector, Z = RightOnMain, in
            // the order the contour point conversion takes them.
            Vector teklaMainVector = connection.mainBeam.OutVector;
            Vector teklaSecondaryVector = connection.RightOnMain;
            Vector teklaTertiaryVector = connection.OutFromMain;

            // An angle is inserted only when its contour list exists. The segment from its first
            // two contour points defines the angle line handed to ClawAngle.Insert, so the list
            // needs at least two entries.
            if (cRightTopAngle != null && cRightTopAngle.lContourPoints != null)
            {
                Tekla.Structures.Model.ContourPoint cp1 = cRightTopAngle.lContourPoints[0].GetTeklaContourPoint(intersectionPoint, teklaTertiaryVector, teklaMainVector, teklaSecondaryVector, cRightTopAngle.lContourPoints[0].oChamfer);
                Tekla.Structures.Model.ContourPoint cp2 = cRightTopAngle.lContourPoints[1].GetTeklaContourPoint(intersectionPoint, teklaTertiaryVector, teklaMainVector, teklaSecondaryVector, cRightTopAngle.lContourPoints[0].oChamfer);

                LineSegment cCtps0 = new LineSegment(cp1, cp2);

                cRightTopAngle.Insert(connection.fillerBeam, cCtps0);
            }

            if (cLeftTopAngle != null && cLeftTopAngle.lContourPoints != null)
            {
                Tekla.Structures.Model.ContourPoint cp1 = cLeftTopAngle.lContourPoints[0].GetTeklaContourPoint(intersectionPoint, teklaTertiaryVector, teklaMainVector, teklaSecondaryVector, cLeftTopAngle.lContourPoints[0].oChamfer);
                Tekla.Structures.Model.ContourPoint cp2 = cLeftTopAngle.lContourPoints[1].GetTeklaContourPoint(intersectionPoint, teklaTertiaryVector, teklaMainVector, teklaSecondaryVector, cLeftTopAngle.lContourPoints[0].oChamfer);

                LineSegment cCtps0 = new LineSegment(cp1, cp2);

                cLeftTopAngle.Insert(connection.fillerBeam, cCtps0);
            }

            if (cRightBotAngle != null && cRightBotAngle.lContourPoints != null)
            {
                Tekla.Structures.Model.ContourPoint cp1 = cRightBotAngle.lContourPoints[0].GetTeklaContourPoint(intersectionPoint, teklaTertiaryVector, teklaMainVector, teklaSecondaryVector, cRightBotAngle.lContourPoints[0].oChamfer);
                Tekla.Structures.Model.ContourPoint cp2 = cRightBotAngle.lContourPoints[1].GetTeklaContourPoint(intersectionPoint, teklaTertiaryVector, teklaMainVector, teklaSecondaryVector, cRightBotAngle.lContourPoints[0].oChamfer);

                LineSegment cCtps0 = new LineSegment(cp1, cp2);

                cRightBotAngle.Insert(connection.fillerBeam, cCtps0);
            }

            if (cLeftBotAngle != null && cLeftBotAngle.lContourPoints != null)
            {
                Tekla.Structures.Model.ContourPoint cp1 = cLeftBotAngle.lContourPoints[0].GetTeklaContourPoint(intersectionPoint, teklaTertiaryVector, teklaMainVector, teklaSecondaryVector, cLeftBotAngle.lContourPoints[0].oChamfer);
                Tekla.Structures.Model.ContourPoint cp2 = cLeftBotAngle.lContourPoints[1].GetTeklaContourPoint(intersectionPoint, teklaTertiaryVector, teklaMainVector, teklaSecondaryVector, cLeftBotAngle.lContourPoints[0].oChamfer);

                LineSegment cCtps0 = new LineSegment(cp1, cp2);

                cLeftBotAngle.Insert(connection.fillerBeam, cCtps0);
            }

            // The filler material comes from the web or flange input, chosen by the column
            // connection type. It falls back to the shim plate material when that input is null or
            // empty, for example when a flange connection has a blank flange filler material.
            if (cTopFlangeFillerPlate.Count > 0)
            {
                string material = string.Empty;
                if (mainColType == ConnType.ColumnWeb)
                {
                    material = connection.cInputVars.wf_vb_filler_plate_material_cw;
                }
                else if (mainColType == ConnType.ColumnFlange)
                {
                    material = connection.cInputVars.wf_vb_filler_plate_material_cf;
                }
                if (string.IsNullOrEmpty(material))
                {
                    material = connection.cInputVars.sShimPlateMat;
                }
                // The plates use the same origin and axes as the angles, so plate contours and
                // angle lines share one coordinate frame.
                foreach (FillerPlate fp in cTopFlangeFillerPlate)
                {
                    fp.Insert(connection, material, intersectionPoint, teklaTertiaryVector, teklaMainVector, teklaSecondaryVector);
                }
            }
            // Same material rule as the top flange plates, applied to the bottom flange plates.
            if (cBottomFlangeFillerPlate.Count > 0)
            {
                string material = string.Empty;
                if (mainColType == ConnType.ColumnWeb)
                {
                    material = connection.cInputVars.wf_vb_filler_plate_material_cw;
                }
                else if (mainColType == ConnType.ColumnFlange)
                {
                    material = connection.cInputVars.wf_vb_filler_plate_material_cf;
                }
                if (string.IsNullOrEmpty(material))
                {
                    material = connection.cInputVars.sShimPlateMat;
                }
                foreach (FillerPlate fp in cBottomFlangeFillerPlate)
                {
                    fp.Insert(connection, material, intersectionPoint, teklaTertiaryVector, teklaMainVector, teklaSecondaryVector);
                }
            }
        }

        /// <summary>
        /// Registered in the connection's bolted-part callbacks. It appends parts for one bolt
        /// group to partsList. Doubler plates come first and are skipped when already in the list.
        /// Then come the filler plates or the one angle or flange named by partType. A partType
        /// that matches none of these adds only doubler plates.
        /// </summary>
        public void GetBoltedParts(ref List<BoltedPart> partsList, BeamBolts beambolts, QBolts qBolts, string partType, string beamType, bool isBoltedPart)
        {
            // Only "SECONDARY" selects the secondary doubler; any other beamType, including null,
            // selects the main doubler.
            if (beamType == "SECONDARY")
            {
                if (cSecondaryDoubler != null)
                {
                    if (cSecondaryDoubler.cLeftDoublerPlate != null && !BoltedPart.ContainsPart(ref partsList, cSecondaryDoubler.cLeftDoublerPlate))
                    {
                        // Doubler plates take the hole type of the bolted beam and pass true as
                        // the last flag, while filler plates, angles and flanges below take the
                        // bolted part's hole type and pass false.
                        BoltedPart bp = beambolts.cBolts.GetBoltedPart(cSecondaryDoubler.cLeftDoublerPlate, Log.PartType.Doubler, beambolts.cBolts.cBoltedBeam.eHoleType, true);
                        bp.dPartThickness = cSecondaryDoubler.dEffectivePlateThickness;
                        bp.cCenterPoint = ((ModelObject)bp.cPart).GetCoordinateSystem().Origin;
                        partsList.Add(bp);
                    }
                    if (cSecondaryDoubler.cRightDoublerPlate != null && !BoltedPart.ContainsPart(ref partsList, cSecondaryDoubler.cRightDoublerPlate))
                    {
                        BoltedPart bp = beambolts.cBolts.GetBoltedPart(cSecondaryDoubler.cRightDoublerPlate, Log.PartType.Doubler, beambolts.cBolts.cBoltedBeam.eHoleType, true);
                        bp.dPartThickness = cSecondaryDoubler.dEffectivePlateThickness;
                        bp.cCenterPoint = ((ModelObject)bp.cPart).GetCoordinateSystem().Origin;
                        partsList.Add(bp);
                    }
                }
            }
            else
            {
                if (cMainDoubler != null)
                {
                    if (cMainDoubler.cLeftDoublerPlate != null && !BoltedPart.ContainsPart(ref partsList, cMainDoubler.cLeftDoublerPlate))
                    {
                        BoltedPart bp = beambolts.cBolts.GetBoltedPart(cMainDoubler.cLeftDoublerPlate, Log.PartType.Doubler, beambolts.cBolts.cBoltedBeam.eHoleType, true);
                        bp.dPartThickness = cMainDoubler.dEffectivePlateThickness;
                        bp.cCenterPoint = ((ModelObject)bp.cPart).GetCoordinateSystem().Origin;
                        partsList.Add(bp);
                    }

                    if (cMainDoubler.cRightDoublerPlate != null && !BoltedPart.ContainsPart(ref partsList, cMainDoubler.cRightDoublerPlate))
                    {
                        BoltedPart bp = beambolts.cBolts.GetBoltedPart(cMainDoubler.cRightDoublerPlate, Log.PartType.Doubler, beambolts.cBolts.cBoltedBeam.eHoleType, true);
                        bp.dPartThickness = cMainDoubler.dEffectivePlateThickness;
                        bp.cCenterPoint = ((ModelObject)bp.cPart).GetCoordinateSystem().Origin;
                        partsList.Add(bp);
                    }
                }
            }

            // Filler plates are added without the ContainsPart check, so repeated calls with the
            // same partType append them again. cPlate is set only by FillerPlate.Insert, so
            // InsertConnection must have run first.
            if (partType == "TopFillerPlate" && this.cTopFlangeFillerPlate.Count > 0)
            {
                foreach (FillerPlate fp in this.cTopFlangeFillerPlate)
                {
                    BoltedPart bp = beambolts.cBolts.GetBoltedPart(fp.cPlate, Log.PartType.SidePlate, beambolts.cBolts.cBoltedPart.eHoleType, false);
                    bp.dPartThickness = fp.dThickness;
                    bp.cCenterPoint = ((ModelObject)fp.cPlate).GetCoordinateSystem().Origin;
                    bp.bMainPart = false;
                    partsList.Add(bp);
                }
            }

            if (partType == "BottomFillerPlate" && this.cBottomFlangeFillerPlate.Count > 0)
            {
                foreach (FillerPlate fp in this.cBottomFlangeFillerPlate)
                {
                    BoltedPart bp = beambolts.cBolts.GetBoltedPart(fp.cPlate, Log.PartType.SidePlate, beambolts.cBolts.cBoltedPart.eHoleType, false);
                    bp.dPartThickness = fp.dThickness;
                    bp.cCenterPoint = ((ModelObject)fp.cPlate).GetCoordinateSystem().Origin;
                    bp.bMainPart = false;
                    partsList.Add(bp);
                }
            }

            // The angle and flange cases form one else-if chain, so each call adds at most one of
            // them, after any filler plates.
            if (partType == "RightTopAngle")
            {
                // A missing or not yet inserted angle is logged against this group's id and aborts
                // the bolting with a VelnotoException.
                if (this.cRightTopAngle == null || this.cRightTopAngle.cBeam == null)
                {
                    connection.LogError("Could not find right angle to bolt.", Log.ErrLevel.Error, Log.PartType.AngleGroup, this.iId);
                    throw new VelnotoException();
                }
                BoltedPart bp = beambolts.cBolts.GetBoltedPart(this.cRightTopAngle.cBeam, Log.PartType.RightAngle, beambolts.cBolts.cBoltedPart.eHoleType, false);
                // The bolted thickness is the angle thickness plus the main offset tolerance, so
                // an angle of thickness t counts as t + MAIN_OFFSET_TOLERANCE in the grip.
                bp.dPartThickness = this.cRightTopAngle.GetThickness(true) + Constants.ANGLES.MAIN_OFFSET_TOLERANCE;
                bp.cCenterPoint = this.cRightTopAngle.GetCenterPoint();
                bp.bMainPart = isBoltedPart;
                partsList.Add(bp);
            }
            else if (partType == "LeftTopAngle")
            {
                if (this.cLeftTopAngle == null || this.cLeftTopAngle.cBeam == null)
                {
                    connection.LogError("Could not find left angle to bolt.", Log.ErrLevel.Error, Log.PartType.AngleGroup, this.iId);
                    throw new VelnotoException();
                }
                BoltedPart bp = beambolts.cBolts.GetBoltedPart(this.cLeftTopAngle.cBeam, Log.PartType.LeftAngle, beambolts.cBolts.cBoltedPart.eHoleType, false);
                bp.dPartThickness = this.cLeftTopAngle.GetThickness(true) + Constants.ANGLES.MAIN_OFFSET_TOLERANCE;
                bp.cCenterPoint = this.cLeftTopAngle.GetCenterPoint();
                bp.bMainPart = isBoltedPart;
                partsList.Add(bp);
            }
            else if (partType == "RightBotAngle")
            {
                if (this.cRightBotAngle == null || this.cRightBotAngle.cBeam == null)
                {
                    connection.LogError("Could not find right bottom angle to bolt.", Log.ErrLevel.Error, Log.PartType.AngleGroup, this.iId);
                    throw new VelnotoException();
                }
                BoltedPart bp = beambolts.cBolts.GetBoltedPart(this.cRightBotAngle.cBeam, Log.PartType.RightBotAngle, beambolts.cBolts.cBoltedPart.eHoleType, false);
                bp.dPartThickness = this.cRightBotAngle.GetThickness(true) + Constants.ANGLES.MAIN_OFFSET_TOLERANCE;
                bp.cCenterPoint = this.cRightBotAngle.GetCenterPoint();
                bp.bMainPart = isBoltedPart;
                partsList.Add(bp);
            }
            else if (partType == "LeftBotAngle")
            {
                if (this.cLeftBotAngle == null || this.cLeftBotAngle.cBeam == null)
                {
                    connection.LogError("Could not find left bottom angle to bolt.", Log.ErrLevel.Error, Log.PartType.AngleGroup, this.iId);
                    throw new VelnotoException();
                }
                BoltedPart bp = beambolts.cBolts.GetBoltedPart(this.cLeftBotAngle.cBeam, Log.PartType.LeftBotAngle, beambolts.cBolts.cBoltedPart.eHoleType, false);
                bp.dPartThickness = this.cLeftBotAngle.GetThickness(true) + Constants.ANGLES.MAIN_OFFSET_TOLERANCE;
                bp.cCenterPoint = this.cLeftBotAngle.GetCenterPoint();
                bp.bMainPart = isBoltedPart;
                partsList.Add(bp);
            }
            else if (partType == "TopFlange")
            {
                // The flange cases bolt the beam part held by beambolts. Thickness and centre
                // point, though, come from the connection's filler beam flange and centre line
                // origin.
                if (beambolts.cBeam == null)
                {
                    connection.LogError("Could not find beam to bolt.", Log.ErrLevel.Error, Log.PartType.AngleGroup, this.iId);
                    throw new VelnotoException();
                }
                BoltedPart bp = beambolts.cBolts.GetBoltedPart(beambolts.cBeam.Part, Log.PartType.FillerPlate, beambolts.cBolts.cBoltedPart.eHoleType, false);
                bp.dPartThickness = connection.fillerBeam.FlangeThickness + Constants.ANGLES.MAIN_OFFSET_TOLERANCE;
                bp.cCenterPoint = connection.fillerBeam.CenterLine.Origin;
                bp.bMainPart = isBoltedPart;
                partsList.Add(bp);
            }
            else if (partType == "BottomFlange")
            {
                if (beambolts.cBeam == null)
                {
                    connection.LogError("Could not find beam to bolt.", Log.ErrLevel.Error, Log.PartType.AngleGroup, this.iId);
                    throw new VelnotoException();
                }
                BoltedPart bp = beambolts.cBolts.GetBoltedPart(beambolts.cBeam.Part, Log.PartType.FillerPlate, beambolts.cBolts.cBoltedPart.eHoleType, false);
                bp.dPartThickness = connection.fillerBeam.FlangeThickness + Constants.ANGLES.MAIN_OFFSET_TOLERANCE;
                bp.cCenterPoint = connection.fillerBeam.CenterLine.Origin;
                bp.bMainPart = isBoltedPart;
                partsList.Add(bp);
            }
        }

        /// <summary>
        /// Starts from the connection's base plane for the side. RIGHT, LEFT, TOP and BOTTOM each
        /// pick one angle; when that angle exists, the plane origin moves to the angle's inner
        /// corner and the normal stays as given. An unrecognised side returns the base plane
        /// unchanged.
        /// </summary>
        public GeometricPlane GetOuterSecondaryPlane(string side)
        {
            GeometricPlane BasePlane = this.connection.GetOuterSecondaryPlaneBase(side);
            ClawAngle ClawRef;

            if (side == "RIGHT")
            {
                ClawRef = this.cRightTopAngle;
                // With no right top angle, the plane lies on the filler beam web face. For a 10 mm
                // web its origin sits 5 mm from the start point along RightVector, with
                // RightVector as normal.
                if (ClawRef == null)
                {
                    BasePlane = new GeometricPlane(connection.fillerBeam.StartPoint + 0.5 * connection.fillerBeam.WebThickness * connection.fillerBeam.RightVector, connection.fillerBeam.RightVector);
                    return BasePlane;
                }
            }
            else if (side == "LEFT")
            {
                ClawRef = this.cLeftTopAngle;
                if (ClawRef == null)
                {
                    // Mirror of the right side: 0.5 × web thickness against RightVector, with the
                    // normal reversed to point left.
                    BasePlane = new GeometricPlane(connection.fillerBeam.StartPoint - 0.5 * connection.fillerBeam.WebThickness * connection.fillerBeam.RightVector, -1 * connection.fillerBeam.RightVector);
                    return BasePlane;
                }
            }

            else if (side == "TOP")
            {
                // TOP reads the right bottom angle and BOTTOM the left bottom angle. When that
                // angle is null, the base plane is returned unchanged.
                ClawRef = this.cRightBotAngle;
            }

            else if (side == "BOTTOM")
            {
                ClawRef = this.cLeftBotAngle;
            }
            else
            {
                return BasePlane;
            }

            if (ClawRef != null)
            {
                BasePlane.Origin = ClawRef.GetInnerCornerPoint();
            }

            return BasePlane;


        }

        /// <summary>
        /// Starts from the connection's intersection plane. Near and plain sides move the origin to
        /// the inner corner of the chosen angle when one exists. Far sides move the plane to the
        /// back of the main member web.
        /// </summary>
        public GeometricPlane GetOuterMainPlane(string side)
        {
            GeometricPlane BasePlane = this.connection.GetIntersectionPlane();
            ClawAngle ClawRef;

            //Rotate 180 degrees if to far from column. ignore NEAR
            if (side == "RIGHT" || side == "NEAR_RIGHT")
            {
                ClawRef = this.cRightTopAngle;
            }
            else if (side == "LEFT" || side == "NEAR_LEFT")
            {
                ClawRef = this.cLeftTopAngle;
            }
            else if (side == "FAR_RIGHT")
            {
                // The origin moves one main web thickness back along OutFromMain (12 mm for a 12
                // mm web), and the normal is reversed so the plane faces away from the near face.
                // FAR_RIGHT and FAR_LEFT give the same plane.
                BasePlane.Origin = BasePlane.Origin + (-1 * this.connection.OutFromMain * this.connection.mainBeam.WebThickness);
                BasePlane.Normal = BasePlane.Normal * -1;
                return BasePlane;
            }
            else if (side == "FAR_LEFT")
            {
                BasePlane.Origin = BasePlane.Origin + (-1 * this.connection.OutFromMain * this.connection.mainBeam.WebThickness);
                BasePlane.Normal = BasePlane.Normal * -1;
                return BasePlane;
            }
            else if (side == "TOP")
            {
                ClawRef = this.cRightBotAngle;
            }
            else if (side == "BOTTOM")
            {
                ClawRef = this.cLeftBotAngle;
            }
            else
            {
                return BasePlane;
            }


            // The plane's normal is kept; only its origin moves to the angle's inner corner.
            if (ClawRef != null)
            {
                BasePlane.Origin = ClawRef.GetInnerCornerPoint();
            }

            return BasePlane;

        }

        /// <summary>
        /// Single entry point for both plane queries; bSecondary chooses between the secondary and
        /// main versions with the same side string.
        /// </summary>
        public GeometricPlane GetOuterPlane(bool bSecondary, string side)
        {
            if (bSecondary)
            {
                return GetOuterSecondaryPlane(side);
            }
            else
            {
                return GetOuterMainPlane(side);
            }
        }
    }
}
