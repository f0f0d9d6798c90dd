/*
 * Builds a group of up to four angles (right, left, upper, lower) from a JSON object, along with
 * an optional main doubler, an optional secondary doubler and, for beam connections, an opposite
 * stiffener, and places them in the model. The constructor registers this group's plane, part and
 * bolted-part methods on the Connection, so other code reaches the group's geometry through the
 * connection. InsertConnection must run after construction. It computes the intersection plane and
 * switches the work plane to a system aligned with it. It then preps the filler beam, makes the
 * secondary doubler, inserts and welds each angle present, restores the previous work plane and,
 * when present, calculates the opposite stiffener.
 */
using System;
using System.Collections.Generic;
using Tekla.Structures.Model;
using Plane = Tekla.Structures.Model.Plane;
using Vector = Tekla.Structures.Geometry3d.Vector;
using Line = Tekla.Structures.Geometry3d.Line;
using MatrixFactory = Tekla.Structures.Geometry3d.MatrixFactory;
using Matrix = Tekla.Structures.Geometry3d.Matrix;
using CoordinateSystem = Tekla.Structures.Geometry3d.CoordinateSystem;
using ContourPoint = Tekla.Structures.Model.ContourPoint;
using System.Linq;
using Tekla.Structures.Geometry3d;
using Part = Tekla.Structures.Model.Part;
using Velnoto.json;

namespace Velnoto
{
    /// <summary>
    /// A pair of angles connected to a doubler (if any) with one (and possible both) going to the main beam,
    /// and one (and possibly both) going to a stiffener, doubler, or the filler beam.
    /// </summary>
    public class AngleGroup
    {
        /// <summary>
        /// Owning connection; the constructor also points the connection's angleGroup back at this
        /// object.
        /// </summary>
        public Connection connection;
        public int iId;
        /// <summary>
        /// Set only when main_doubler_id is positive and found in the doublers dictionary;
        /// otherwise it stays null and GetBoltedParts adds no main doubler plates.
        /// </summary>
        public Doubler cMainDoubler;
        public Doubler cSecondaryDoubler;
        /// <summary>
        /// Either the connection's main beam or a QBeam wrapping the main doubler plate on the
        /// filler beam's side; the intersection plane and the direct weld for non-beam connections
        /// are measured from it.
        /// </summary>
        public QBeam effectiveMainBeam;
        /// <summary>
        /// When true in a Beam connection, PrepFillerBeam pulls the direct-weld plane back by the
        /// effective main beam's width.
        /// </summary>
        public bool bWeldToDoubler;
        public Angle cRightAngle;
        public Angle cLeftAngle;
        public Angle cUpperAngle;
        public Angle cLowerAngle;
        /// <summary>
        /// Filled from the stiffener group only for Beam connections; when null, InsertConnection
        /// skips the stiffener step.
        /// </summary>
        Stiffener cOppositeStiffener;
        Chamfer cStiffRightClip;
        Chamfer cStiffLeftClip;
        /// <summary>
        /// Set by GetIntersectionPlane. It is recomputed after the work plane changes, so during
        /// angle placement it is expressed in the filler-aligned coordinate system.
        /// </summary>
        public GeometricPlane cIntersectionPlane;


        /// <summary>
        /// A null conn throws on the back-reference assignment below, and a null doublers
        /// dictionary throws when a positive main doubler id is given. Each angle key that does not
        /// hold a JSON object leaves its angle null.
        /// </summary>
        public AngleGroup(Connection? conn, JsonNamedValue jAngleGroupObj, Dictionary<int, Doubler>? doublers, StiffenerGroup? stiffenerGroup)
        {
            //We have to assign in here to get around nullable warning.
            this.connection = conn;
            // These assignments hand this group's methods to the connection, so the connection's
            // plane, part and bolting queries answer from this group's angles and doublers.
            conn.angleGroup = this;
            conn.GetOuterSecondaryPlane = GetOuterSecondaryPlane;
            conn.GetOuterMainPlane = GetOuterMainPlane;
            conn.Part = Part;
            conn.lGetBoltedParts.Add(GetBoltedParts);
            conn.GetOuterPlane = GetOuterPlane;

            // Kept for the part id passed with every error this group logs.
            iId = jAngleGroupObj.GetInt("id", 0, 1);

            // Doublers
            int iMainDoublerId = jAngleGroupObj.GetInt("main_doubler_id", 0, 1);
            // An id of zero or less means no main doubler, so the effective main beam falls back
            // to the connection's main beam.
            if (iMainDoublerId > 0)
            {
                // A positive id that is not in the dictionary is a hard error: it is logged
                // against this group's id and construction is aborted with VelnotoException.
                if (doublers.ContainsKey(iMainDoublerId))
                {
                    this.cMainDoubler = doublers[iMainDoublerId];
                    this.effectiveMainBeam = GetCorrectPlate(this.cMainDoubler);
                }
                else
                {
                    string sMsg = string.Format(System.Globalization.CultureInfo.InvariantCulture,
                        "Could not find doubler: {0} at main beam.", iMainDoublerId);
                    connection.LogError(sMsg, Velnoto.Log.ErrLevel.Error, Velnoto.Log.PartType.AngleGroup, iId);
                    throw new Velnoto.VelnotoException();
                }
            }
            else
            {
                this.effectiveMainBeam = connection.mainBeam;
            }

            // The secondary doubler is built as a new Doubler from the nested object itself rather
            // than looked up by id; any other value type leaves it null.
            JsonNamedValue jSecondaryDoublerObj = jAngleGroupObj.GetNamedValue("secondary_doubler_id", -1);
            if (jSecondaryDoublerObj != null && jSecondaryDoublerObj.Type == JValueType.jobject)
            {
                this.cSecondaryDoubler = new Doubler(connection, jSecondaryDoublerObj);
            }
            else
            {
                this.cSecondaryDoubler = null;
            }

            // Parts of angle groups
            JsonNamedValue jRightAngleObj = jAngleGroupObj.GetNamedValue("right_angle_id", -1);
            // Each angle is created only when its key holds an object, and later code tests each
            // angle for null before using it.
            if (jRightAngleObj != null && jRightAngleObj.Type == JValueType.jobject)
            {
                this.cRightAngle = new Angle(this, jRightAngleObj, Angle.AnglePos.Right);
            }
            JsonNamedValue jLeftAngleObj = jAngleGroupObj.GetNamedValue("left_angle_id", -1);
            if (jLeftAngleObj != null && jLeftAngleObj.Type == JValueType.jobject)
            {
                this.cLeftAngle = new Angle(this, jLeftAngleObj, Angle.AnglePos.Left);
            }
            JsonNamedValue jUpperAngleObj = jAngleGroupObj.GetNamedValue("upper_angle_id", -1);
            if (jUpperAngleObj != null && jUpperAngleObj.Type == JValueType.jobject)
            {
                this.cUpperAngle = new Angle(this, jUpperAngleObj, Angle.AnglePos.Upper);
            }
            JsonNamedValue jLowerAngleObj = jAngleGroupObj.GetNamedValue("lower_angle_id", -1);
            if (jLowerAngleObj != null && jLowerAngleObj.Type == JValueType.jobject)
            {
                this.cLowerAngle = new Angle(this, jLowerAngleObj, Angle.AnglePos.Lower);
            }

            // Only the first stiffener of the group is used; an empty stiffener list would throw
            // here.
            if (connection.eConnectionType == ConnType.Beam && stiffenerGroup != null)
            {
                cOppositeStiffener = stiffenerGroup.lStiffeners[0];
                cStiffRightClip = stiffenerGroup.cRightClip;
                cStiffLeftClip = stiffenerGroup.cLeftClip;
            }
        }
        /// <summary>
        /// Returns the doubler plate on the filler beam's side, to be used as the effective main beam.
        /// </summary>
        public QBeam GetCorrectPlate(Doubler doubler)
        {
            // Check if filler beam is to the right of main beam
            if (!connection.mainBeam.FillerBeamToRight(connection.fillerBeam))
            {
                // When the filler beam is not to the right of the main beam, the left doubler
                // plate faces it; otherwise the right plate is used.
                return new QBeam(connection.model.cModel, doubler.cLeftDoublerPlate, true);
            }
            else
            {
                return new QBeam(connection.model.cModel, doubler.cRightDoublerPlate, true);
            }
        }
        /// <summary>
        /// Gets the log part type of this angle group.
        /// </summary>
        public Velnoto.Log.PartType PartType
        {
            get
            {
                return Velnoto.Log.PartType.AngleGroup;
            }
        }

        /// <summary>
        /// Returns one of the parts that was inserted for this angle group (right, left, upper, or lower angle).
        ///     To be used for logging or errors.
        /// </summary>
        public ModelObject Part()
        {
            // Checks the angles in the order right, left, upper, lower and returns the model part
            // of the first one that exists, or null when the group has no angles.
            if (cRightAngle != null)
            {
                return cRightAngle.cBeam;
            }
            else if (cLeftAngle != null)
            {
                return cLeftAngle.cBeam;
            }
            else if (cUpperAngle != null)
            {
                return cUpperAngle.cBeam;
            }
            else if (cLowerAngle != null)
            {
                return cLowerAngle.cBeam;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Calculates the intersection plane.
        /// </summary>
        public void GetIntersectionPlane()
        {
            // Each branch offsets the plane from the beam's start point to the face the filler
            // beam meets. For the ColumnFlange and default branches, the normal is flipped so that
            // it points toward the filler beam's side.
            double dClearDist;
            if (this.connection.eConnectionType == ConnType.ColumnFlange)
            {
                // Half the beam height reaches the flange face, e.g. a height of 300 puts the
                // plane 150 from the start point along or against the up vector.
                dClearDist = this.effectiveMainBeam.BeamHeight * 0.5;
                if (this.effectiveMainBeam.FillerBeamAbove(this.connection.fillerBeam))
                {
                    this.cIntersectionPlane = new Tekla.Structures.Geometry3d.GeometricPlane(
                        this.effectiveMainBeam.StartPoint + dClearDist * this.effectiveMainBeam.UpVector,
                        this.effectiveMainBeam.UpVector);
                }
                else
                {
                    this.cIntersectionPlane = new Tekla.Structures.Geometry3d.GeometricPlane(
                        this.effectiveMainBeam.StartPoint + (-1.0 * dClearDist) * this.effectiveMainBeam.UpVector,
                        (-1.0) * this.effectiveMainBeam.UpVector);
                }
            }
            else if (this.connection.eConnectionType == ConnType.Embed)
            {
                // Embed connections always use the face half the beam width out along OutVector,
                // whatever side the filler beam is on.
                this.cIntersectionPlane = new Tekla.Structures.Geometry3d.GeometricPlane(
                    this.effectiveMainBeam.StartPoint + (this.effectiveMainBeam.OutVector * (this.effectiveMainBeam.BeamWidth * 0.5)),
                    this.effectiveMainBeam.OutVector);
            }
            else if (this.connection.eConnectionType == ConnType.BeamToHSSColumn || this.connection.eConnectionType == ConnType.BeamToHSSBeam)
            {
                // HSS cases hand the filler beam's line (start point, out direction) to the main
                // beam's own HSS routine, which can return null; that null is caught in
                // InsertConnection.
                Line cLineFiller = new Line(connection.fillerBeam.StartPoint, connection.fillerBeam.OutVector);
                this.cIntersectionPlane = connection.mainBeam.GetHSSIntersectionPlane(cLineFiller);
            }
            else
            {
                // Half the web thickness reaches the web face, e.g. a 10 web puts the plane 5 to
                // the right or left of the start point, facing the filler beam.
                dClearDist = this.effectiveMainBeam.WebThickness * 0.5;
                if (this.effectiveMainBeam.FillerBeamToRight(this.connection.fillerBeam))
                {
                    this.cIntersectionPlane = new Tekla.Structures.Geometry3d.GeometricPlane(
                        this.effectiveMainBeam.StartPoint + dClearDist * this.effectiveMainBeam.RightVector,
                        this.effectiveMainBeam.RightVector);
                }
                else
                {
                    this.cIntersectionPlane = new Tekla.Structures.Geometry3d.GeometricPlane(
                        this.effectiveMainBeam.StartPoint + (-1.0 * dClearDist) * this.effectiveMainBeam.RightVector,
                        (-1.0) * this.effectiveMainBeam.RightVector);
                }
            }
        }
        /// <summary>
        /// Inserts and preps the filler beam along with appropriate doublers and angles.
        /// </summary>
        public void InsertConnection()
        {
            // This first call is made in the current work plane only to find the origin and axes
            // of the local system built below.
            GetIntersectionPlane();

            // Only the HSS branch can leave the plane null, since every other branch constructs
            // one.
            if (this.cIntersectionPlane == null)
            {
                throw new VelnotoException();
            }

            // Rotate the model coordinate system to align with the intersection plane.
            CoordinateSystem cFillerCS = new CoordinateSystem();
            // The local origin is where the filler beam's centre line meets the plane. The X axis
            // is the plane normal and the Y axis lies in the plane, perpendicular to the filler's
            // right vector.
            cFillerCS.Origin = Tekla.Structures.Geometry3d.Intersection.LineToPlane(
                this.connection.fillerBeam.CenterLine, this.cIntersectionPlane);
            cFillerCS.AxisY = this.connection.fillerBeam.RightVector.Cross(this.cIntersectionPlane.Normal);
            cFillerCS.AxisX = this.cIntersectionPlane.Normal;

            // The previous work plane is saved here and restored after all angles are placed.
            TransformationPlane cPrevPlane = this.connection.model.cModel.GetWorkPlaneHandler().GetCurrentTransformationPlane();
            TransformationPlane cTempPlane = new TransformationPlane(cFillerCS);
            this.connection.model.cModel.GetWorkPlaneHandler().SetCurrentTransformationPlane(cTempPlane);
            // Both beams are refreshed so their points and vectors are re-read in the new work
            // plane before the plane is recomputed.
            this.connection.fillerBeam.Refresh();
            this.effectiveMainBeam.Refresh();
            // Recalculate the intersection plane relative to new model coordinate system.
            GetIntersectionPlane();
            // Prepping must follow the recompute because the cuts, copes and welds use the
            // local-coordinate intersection plane.
            PrepFillerBeam();

            // Get the normal vector for the plane representing the face of the main beam
            // that the filler beam is to be welded to
            Tekla.Structures.Geometry3d.Vector cFillerVector = new Tekla.Structures.Geometry3d.Vector(this.cIntersectionPlane.GetNormal());
            // Check for a spin
            if (cFillerVector.Dot(this.connection.fillerBeam.OutVector) < 0.0)
            {
                cFillerVector = (-1.0) * cFillerVector;
            }

            // The doubler is made before the angles because an angle may take a secondary doubler
            // plate as its secondary element.
            MakeDoublers();
            if (this.cRightAngle != null || this.cLeftAngle != null)
            {
                // This plane is shared by the right and left angles and fixes their position along
                // the secondary member.
                Point cSecondaryIntersectRef = this.connection.GetIntersectRefPoint();
                Vector cSecondaryUp = this.connection.GetSecondaryUpOnIntersectPlane();
                GeometricPlane cSecondaryPlane = new GeometricPlane(cSecondaryIntersectRef, cSecondaryUp);
                if (this.cRightAngle != null)
                {
                    GeometricPlane cRightSecondaryHelper;
                    // A positive main space moves the helper plane that many units out from the
                    // main face along the filler direction, e.g. 6 gives a plane 6 out; zero or
                    // negative keeps the intersection plane.
                    if (cRightAngle.dActualMainSpace > 0.0)
                    {
                        cRightSecondaryHelper = new GeometricPlane(
                            cIntersectionPlane.Origin + cFillerVector * cRightAngle.dActualMainSpace,
                            this.cIntersectionPlane.Normal);
                    }
                    else
                    {
                        cRightSecondaryHelper = cIntersectionPlane;
                    }
                    // Weld right angle to "secondary" element, i.e. doubler or stiffener or filler beam
                    double dDoublerThickness = 0.0;
                    // A secondary doubler on this side pushes the angle out by its thickness plus
                    // tolerance and becomes the angle's secondary part; otherwise the filler beam
                    // itself is the secondary part.
                    if (cSecondaryDoubler != null)
                    {
                        if (cSecondaryDoubler.sPosition == "BOTH_SIDES" || cSecondaryDoubler.sPosition == "RIGHT")
                        {
                            dDoublerThickness = cSecondaryDoubler.dThickness + Constants.ANGLES.MAIN_OFFSET_TOLERANCE;
                            cRightAngle.cEffectiveSecondary = cSecondaryDoubler.cRightDoublerPlate;
                        }
                        else
                        {
                            cRightAngle.cEffectiveSecondary = this.connection.fillerBeam.Part;
                        }
                    }
                    else
                    {
                        cRightAngle.cEffectiveSecondary = this.connection.fillerBeam.Part;
                    }

                    // This helper plane is the outer face the right angle sits on: half the filler
                    // web thickness plus any doubler thickness to the right of the start point.
                    GeometricPlane cRightTopHelper = new GeometricPlane(
                        connection.fillerBeam.StartPoint + (connection.fillerBeam.WebThickness * 0.5 + dDoublerThickness) * connection.fillerBeam.RightVector,
                        connection.fillerBeam.RightVector);

                    // With the filler direction along X and the right vector along Y, this cross
                    // product gives the Z axis as the angle's up vector.
                    Vector cRightUpVector = cFillerVector.Cross(connection.fillerBeam.RightVector);
                    // The two helper planes meet in a line along the angle's corner; that line is
                    // cut by the secondary plane, and the point is then moved off the web face by
                    // the angle's secondary space.
                    Point cRightCenter = Intersection.LineToPlane(Intersection.PlaneToPlane(cRightTopHelper, cRightSecondaryHelper), cSecondaryPlane) +
                                         cRightAngle.dSecondarySpace * cRightTopHelper.Normal;

                    // The angle is inserted before welding because DoWelds works on the angle's
                    // placed part.
                    cRightAngle.Insert(cRightUpVector, cFillerVector, cRightCenter);
                    cRightAngle.DoWelds();
                }

                if (this.cLeftAngle != null)
                {
                    GeometricPlane cLeftSecondaryHelper;
                    if (cLeftAngle.dActualMainSpace > 0.0)
                    {
                        cLeftSecondaryHelper = new GeometricPlane(
                            cIntersectionPlane.Origin + cFillerVector * cLeftAngle.dActualMainSpace,
                            this.cIntersectionPlane.Normal);
                    }
                    else
                    {
                        cLeftSecondaryHelper = cIntersectionPlane;
                    }
                    // weld left angle to "secondary" element, i.e. doubler or stiffener or flange
                    double dDoublerThickness = 0.0;
                    if (cSecondaryDoubler != null)
                    {
                        if (cSecondaryDoubler.sPosition == "BOTH_SIDES" || cSecondaryDoubler.sPosition == "LEFT")
                        {
                            dDoublerThickness = cSecondaryDoubler.dThickness + Constants.ANGLES.MAIN_OFFSET_TOLERANCE;
                            cLeftAngle.cEffectiveSecondary = cSecondaryDoubler.cLeftDoublerPlate;
                        }
                        else
                        {
                            cLeftAngle.cEffectiveSecondary = this.connection.fillerBeam.Part;
                        }
                    }
                    else
                    {
                        cLeftAngle.cEffectiveSecondary = this.connection.fillerBeam.Part;
                    }

                    // Mirror of the right-side plane: the offset and normal point against the
                    // filler's right vector.
                    GeometricPlane cLeftTopHelper = new GeometricPlane(
                        connection.fillerBeam.StartPoint + (-(connection.fillerBeam.WebThickness * 0.5 + dDoublerThickness)) * connection.fillerBeam.RightVector,
                        (-1.0) * connection.fillerBeam.RightVector);

                    // The operands are reversed from the right side, so this up vector is the
                    // negation of the right angle's.
                    Vector cLeftUpVector = connection.fillerBeam.RightVector.Cross(cFillerVector);
                    Point cLeftCenter = Intersection.LineToPlane(Intersection.PlaneToPlane(cLeftTopHelper, cLeftSecondaryHelper), cSecondaryPlane) +
                                        cLeftAngle.dSecondarySpace * cLeftTopHelper.Normal;

                    cLeftAngle.Insert(cLeftUpVector, cFillerVector, cLeftCenter);
                    cLeftAngle.DoWelds();
                }
            }

            // Upper and lower angles use the filler web's centre plane as the third plane, so
            // their centre points lie on the web line.
            if (this.cLowerAngle != null || this.cUpperAngle != null)
            {
                GeometricPlane cBottomTopHelper = new GeometricPlane(
                    connection.fillerBeam.StartPoint,
                    connection.fillerBeam.RightVector);
                if (this.cUpperAngle != null)
                {
                    // The plane through the filler's top point, facing up, is cut with the
                    // intersection plane directly; no main space offset applies to upper and lower
                    // angles.
                    GeometricPlane cUpperHelper = new GeometricPlane(
                        connection.fillerBeam.StartTopPoint,
                        connection.fillerBeam.UpVector);
                    Vector cVector = connection.fillerBeam.RightVector.Cross(cFillerVector);
                    // F × (R × F) equals R less its component along F, so for perpendicular unit
                    // vectors the upper angle's up vector is the filler's right vector.
                    Vector cUpVector = cFillerVector.Cross(cVector);
                    Point cCenter = Intersection.LineToPlane(
                        Intersection.PlaneToPlane(cUpperHelper, cIntersectionPlane),
                        cBottomTopHelper) + cUpperAngle.dSecondarySpace * cUpperHelper.Normal;
                    cUpperAngle.Insert(cUpVector, cFillerVector, cCenter);
                    cUpperAngle.DoWelds();
                }
                if (this.cLowerAngle != null)
                {
                    GeometricPlane cLowerHelper = new GeometricPlane(
                        connection.fillerBeam.StartBottomPoint,
                        connection.fillerBeam.UpVector);
                    Vector cTopRightVector = cFillerVector.Cross(connection.fillerBeam.RightVector);
                    // This is F × (F × R), the negation of the upper angle's up vector, so the
                    // lower angle is oriented mirror-wise.
                    Vector cVector = cFillerVector.Cross(cTopRightVector);
                    Point cCenter = Intersection.LineToPlane(
                        Intersection.PlaneToPlane(cLowerHelper, cIntersectionPlane),
                        cBottomTopHelper) + cLowerAngle.dSecondarySpace * cLowerHelper.Normal;
                    cLowerAngle.Insert(cVector, cFillerVector, cCenter);
                    cLowerAngle.DoWelds();
                }
            }

            // restore model coordinate system
            this.connection.model.cModel.GetWorkPlaneHandler().SetCurrentTransformationPlane(cPrevPlane);
            // After restoring, both beams are refreshed so their geometry is back in the previous
            // work plane's coordinates.
            this.connection.fillerBeam.Refresh();
            this.connection.mainBeam.Refresh();

            // Stiffener
            if (cOppositeStiffener != null)
            {
                // The stiffener is calculated after the restore, so it works in the original work
                // plane, using the clips and the connection's centre intersect point.
                cOppositeStiffener.calcOppStiffener(cStiffRightClip, cStiffLeftClip, connection.GetCenterIntersectPoint());
            }
        }

        /// <summary>
        /// Perpare the filler beam by adding cuts and/or clips.
        /// </summary>
        void PrepFillerBeam()
        {
            // With zero cut back, the filler beam is cut exactly at the intersection plane.
            double dCutBack = 0.0;
            connection.cBeamPreps.CutOffBeam(this.connection.fillerBeam, this.cIntersectionPlane, dCutBack);
            // in the case of a beam to beam connection the filler beam is weld to the main beam, not the other way around
            double dAdjustment;
            // For a beam-to-beam connection, the weld plane is moved out from the web face by half
            // the flange overhang. For example, a width of 200 and a web of 10 move it 95 out, 100
            // from the web centre, which is the flange tip.
            if (this.connection.eConnectionType == ConnType.Beam)
            {
                dAdjustment = 0.0;
                if (this.bWeldToDoubler)
                {
                    // the main beam web thickness and the doubler id the same, so
                    //to ignore the doubler from web calculation the main beam width is added.
                    dAdjustment = effectiveMainBeam.BeamWidth;
                }
                connection.cBeamPreps.DoCoping(connection.fillerBeam, cIntersectionPlane, false);
                connection.cBeamPreps.DoDirectWeld(
                        connection.mainBeam.Part,
                        connection.fillerBeam,
                        new GeometricPlane(
                            cIntersectionPlane.Origin + (cIntersectionPlane.GetNormal() *
                                ((connection.mainBeam.BeamWidth - connection.mainBeam.WebThickness) * 0.5 - dAdjustment)),
                            cIntersectionPlane.GetNormal()));
            }
            else
            {
                // Other connection types weld the filler beam to the effective main beam, which
                // may be a doubler plate, right at the intersection plane.
                connection.cBeamPreps.DoCoping(connection.fillerBeam, cIntersectionPlane, false);
                connection.cBeamPreps.DoDirectWeld(
                        effectiveMainBeam.Part,
                        connection.fillerBeam,
                        cIntersectionPlane);
            }
            // The last three preps run in this order after the cut, cope and weld, and then the
            // preps are marked as done on the shared preps object.
            connection.cBeamPreps.BurnFlush(connection.fillerBeam, cIntersectionPlane);
            connection.cBeamPreps.ClipFlanges(connection.fillerBeam, connection.mainBeam);
            connection.cBeamPreps.CopeFlanges(connection.fillerBeam, cIntersectionPlane);
            connection.cBeamPreps.bBeamPrepsDone = true;
        }

        /// <summary>
        /// Makes a doubler.
        /// </summary>
        void MakeDoublers()
        {
            if (this.cSecondaryDoubler != null)
            {
                // Only the secondary doubler is made here. When no setback plane is available, it
                // is skipped without any error.
                GeometricPlane cSetBackPlane = connection.cBeamPreps.GetSetbackPlane();
                if (cSetBackPlane != null)
                {
                    this.cSecondaryDoubler.MakeBeamDoubler(connection.fillerBeam, cSetBackPlane);
                }
            }
        }
        /// <summary>
        /// Adds the doubler parts and angle parts to the list of parts to be bolted.
        /// </summary>
        public void GetBoltedParts(ref List<BoltedPart> partsList, BeamBolts beambolts, QBolts qBolts, string partType, string beamType, bool isBoltedPart)
        {
            // The secondary beam uses the secondary doubler, any other beam the main doubler.
            if (beamType == "SECONDARY")
            {
                // Each doubler plate is added only when it is not already in the list, so repeated
                // calls for several parts do not duplicate plates.
                if (this.cSecondaryDoubler != null)
                {
                    if (cSecondaryDoubler.cLeftDoublerPlate != null && !BoltedPart.ContainsPart(ref partsList, cSecondaryDoubler.cLeftDoublerPlate))
                    {
                        BoltedPart cBoltedDoubler = beambolts.cBolts.GetBoltedPart(
                            cSecondaryDoubler.cLeftDoublerPlate,
                            Log.PartType.Doubler,
                            beambolts.cBolts.cBoltedBeam.eHoleType,
                            true);
                        // Doubler plates use the effective plate thickness and their own
                        // coordinate system origin as the bolt centre, with the hole type taken
                        // from the bolted beam.
                        cBoltedDoubler.dPartThickness = cSecondaryDoubler.dEffectivePlateThickness;
                        cBoltedDoubler.cCenterPoint = cBoltedDoubler.cPart.GetCoordinateSystem().Origin;
                        partsList.Add(cBoltedDoubler);
                    }
                    if (cSecondaryDoubler.cRightDoublerPlate != null && !BoltedPart.ContainsPart(ref partsList, cSecondaryDoubler.cRightDoublerPlate))
                    {
                        BoltedPart cBoltedDoubler = beambolts.cBolts.GetBoltedPart(
                            cSecondaryDoubler.cRightDoublerPlate,
                            Log.PartType.Doubler,
                            beambolts.cBolts.cBoltedBeam.eHoleType,
                            true);
                        cBoltedDoubler.dPartThickness = cSecondaryDoubler.dEffectivePlateThickness;
                        cBoltedDoubler.cCenterPoint = cBoltedDoubler.cPart.GetCoordinateSystem().Origin;
                        partsList.Add(cBoltedDoubler);
                    }
                }
            }
            else
            {
                if (this.cMainDoubler != null)
                {
                    if (this.cMainDoubler.cLeftDoublerPlate != null && !BoltedPart.ContainsPart(ref partsList, cMainDoubler.cLeftDoublerPlate))
                    {
                        BoltedPart cBoltedDoubler = beambolts.cBolts.GetBoltedPart(
                            cMainDoubler.cLeftDoublerPlate,
                            Log.PartType.Doubler,
                            beambolts.cBolts.cBoltedBeam.eHoleType,
                            true);
                        cBoltedDoubler.dPartThickness = cMainDoubler.dEffectivePlateThickness;
                        cBoltedDoubler.cCenterPoint = cBoltedDoubler.cPart.GetCoordinateSystem().Origin;
                        partsList.Add(cBoltedDoubler);
                    }
                    if (this.cMainDoubler.cRightDoublerPlate != null && !BoltedPart.ContainsPart(ref partsList, cMainDoubler.cRightDoublerPlate))
                    {
                        BoltedPart cBoltedDoubler = beambolts.cBolts.GetBoltedPart(
                            cMainDoubler.cRightDoublerPlate,
                            Log.PartType.Doubler,
                            beambolts.cBolts.cBoltedBeam.eHoleType,
                            true);
                        cBoltedDoubler.dPartThickness = cMainDoubler.dEffectivePlateThickness;
                        cBoltedDoubler.cCenterPoint = cBoltedDoubler.cPart.GetCoordinateSystem().Origin;
                        partsList.Add(cBoltedDoubler);
                    }
                }
            }
            // Only RightAngle and LeftAngle add an angle part. Any other part type adds just the
            // doublers, and a requested but missing angle is logged and throws.
            if (partType == "RightAngle")
            {
                if (this.cRightAngle == null || this.cRightAngle.cBeam == null)
                {
                    connection.LogError("Could not find right angle to bolt.", Velnoto.Log.ErrLevel.Error, Velnoto.Log.PartType.AngleGroup, iId);
                    throw new VelnotoException();
                }
                BoltedPart cBoltedPart = beambolts.cBolts.GetBoltedPart(
                    cRightAngle.cBeam,
                    Log.PartType.RightAngle,
                    beambolts.cBolts.cBoltedPart.eHoleType,
                    false);
                // The angle thickness gets the same tolerance added as the doubler offsets in
                // angle placement. The angle's hole type comes from the bolted part rather than
                // the bolted beam.
                cBoltedPart.dPartThickness =
                    cRightAngle.GetThickness(true) + Constants.ANGLES.MAIN_OFFSET_TOLERANCE;
                cBoltedPart.cCenterPoint = cRightAngle.GetCenterPoint();
                // The caller decides whether this angle is the main part of the bolt group.
                cBoltedPart.bMainPart = isBoltedPart;
                partsList.Add(cBoltedPart);
            }
            else if (partType == "LeftAngle")
            {
                if (this.cLeftAngle == null || this.cLeftAngle.cBeam == null)
                {
                    connection.LogError("Could not find left angle to bolt.", Velnoto.Log.ErrLevel.Error, Velnoto.Log.PartType.AngleGroup, iId);
                    throw new VelnotoException();
                }
                BoltedPart cBoltedPart = beambolts.cBolts.GetBoltedPart(
                    cLeftAngle.cBeam,
                    Log.PartType.LeftAngle,
                    beambolts.cBolts.cBoltedPart.eHoleType,
                    false);
                cBoltedPart.dPartThickness =
                    cLeftAngle.GetThickness(true) + Constants.ANGLES.MAIN_OFFSET_TOLERANCE;
                cBoltedPart.cCenterPoint = cLeftAngle.GetCenterPoint();
                cBoltedPart.bMainPart = isBoltedPart;
                partsList.Add(cBoltedPart);
            }
        }

        public GeometricPlane GetOuterSecondaryPlane(string side)
        {
            // The connection's base plane is the fallback for unknown sides and for top or bottom
            // sides without an angle.
            GeometricPlane cPlane = connection.GetOuterSecondaryPlaneBase(side);
            Angle angle;

            if (side == "RIGHT")
            {
                angle = cRightAngle;
                if (angle == null)
                {
                    // With no right angle, the filler web face is the outer plane, e.g. a web of 8
                    // puts it 4 to the right of the start point, facing right.
                    return new GeometricPlane(connection.fillerBeam.StartPoint + 0.5 * connection.fillerBeam.WebThickness
                    * connection.fillerBeam.RightVector, connection.fillerBeam.RightVector);
                }
            }
            else if (side == "LEFT")
            {
                angle = cLeftAngle;
                if (angle == null)
                {
                    return new GeometricPlane(connection.fillerBeam.StartPoint - 0.5 * connection.fillerBeam.WebThickness
                    * connection.fillerBeam.RightVector, (-1.0) * connection.fillerBeam.RightVector);
                }
            }
            else if (side == "TOP")
            {
                angle = cUpperAngle;
            }
            else if (side == "BOTTOM")
            {
                angle = cLowerAngle;
            }
            else
            {
                return cPlane;
            }

            // When an angle exists, only the origin moves, to the angle's inner corner; the normal
            // stays that of the base plane.
            if (angle != null)
            {
                cPlane.Origin = angle.GetInnerCornerPoint();
            }
            return cPlane;
        }

        public GeometricPlane GetOuterMainPlane(string side)
        {
            GeometricPlane cPlane = connection.GetIntersectionPlane();
            Angle angle;
            // NEAR_RIGHT and NEAR_LEFT are handled the same as RIGHT and LEFT.
            if (side == "RIGHT" || side == "NEAR_RIGHT")
            {
                angle = cRightAngle;
            }
            else if (side == "LEFT" || side == "NEAR_LEFT")
            {
                angle = cLeftAngle;
            }
            else if (side == "FAR_RIGHT" || side == "FAR_LEFT")
            {
                // Far sides are the opposite face of the main web. The origin steps back one web
                // thickness against OutFromMain, e.g. 10 for a 10 web, and the normal is reversed;
                // no angle is consulted.
                cPlane.Origin = cPlane.Origin + (-1.0 * connection.OutFromMain * connection.mainBeam.WebThickness);
                cPlane.Normal = cPlane.Normal * (-1.0);
                return cPlane;
            }
            else if (side == "TOP")
            {
                angle = cUpperAngle;
            }
            else if (side == "BOTTOM")
            {
                angle = cLowerAngle;
            }
            else
            {
                return cPlane;
            }
            if (angle != null)
            {
                cPlane.Origin = angle.GetInnerCornerPoint();
            }
            return cPlane;
        }

        /// <summary>
        /// Dispatches to the secondary or main plane query with the same side name.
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

        public bool IsSingleAngle()
        {
            // True only when exactly one of the right and left angles exists; upper and lower
            // angles are ignored, so a group with neither side angle returns false.
            return ((cRightAngle != null && cLeftAngle == null) || (cRightAngle == null && cLeftAngle != null));
        }
    }
}
