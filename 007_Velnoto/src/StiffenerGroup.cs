/*
 * Reads one stiffener group from its JSON description into up to four Stiffener objects, then
 * places and builds them around a connection's main beam. The constructor decides, for each of
 * four slots, whether a stiffener exists and what it welds to. That target is the main beam, or a
 * doubler plate picked by GetCorrectPlate from the doublers map. It also builds the pair of corner
 * chamfers that every stiffener of the group receives. InsertConnection must run after
 * construction: it maps the slots to up/down and left/right roles from the connection type and the
 * filler beam's side. It then fills in each stiffener's flange and web planes, then its outer and
 * centre planes, and finally asks each stiffener to make itself. Failures are logged through the
 * connection with this group's id and then raised as VelnotoException.
 */
using System;
using System.Collections.Generic;
using Velnoto.json;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
namespace Velnoto
{
    /// <summary>
    /// Holds one group's four stiffener slots plus the settings read from JSON. Part and
    /// GetStiffener expose the slots, and InsertConnection turns them into model geometry.
    /// </summary>
    public class StiffenerGroup
    {
        /// <summary>
        /// Owning connection, which supplies the main and filler beams, the connection type, input
        /// gaps, the model and the error log used throughout this class.
        /// </summary>
        public Connection connection;
        /// <summary>
        /// Group id read from JSON and passed with every LogError call, so messages can be traced
        /// back to this group.
        /// </summary>
        public int iId;
        /// <summary>
        /// Chamfer type chosen from the "clipping" string. It stays at the enum's default value
        /// when the string matches none of the four handled names.
        /// </summary>
        private Chamfer.ChamferTypeEnum eClippingType;
        public double dClip;
        public bool bSeismic;
        public bool bFlangePlates;
        public double dFlangePlateThickness;
        public bool bExtendedEndPlate;
        public double dEndPlateThickness;
        public eIntersect eConnectAtStart;
        public double dTopHeight;
        public double dBottomHeight;
        /// <summary>
        /// Four slots indexed 0 to 3 as filled by the constructor; an index is null when that
        /// stiffener is absent from the JSON. The index is not the StiffenerPos value: slot 1 holds
        /// LowerCloseRight (value 2) and slot 2 holds UpperFarLeft (value 1).
        /// </summary>
        public Stiffener[] lStiffeners;
        public GeometricPlane cMainBeamPlane;
        public GeometricPlane cIntersectPlane;
        /// <summary>
        /// This point and cColumnIntersect get fresh Point instances in the constructor, so they
        /// are not null after construction.
        /// </summary>
        public Point cFillerIntersect;
        public Point cColumnIntersect;
        public bool bVirtualStiffeners;
        public double dColumnWebOffset;
        /// <summary>
        /// True only when the JSON "sloped" value is exactly "FollowSecondary". InsertConnection
        /// then derives centre and outer planes from the flange plate's or filler beam's UpVector
        /// instead of fixed main beam axes.
        /// </summary>
        public bool bSSloped;
        /// <summary>
        /// The left and right clips are passed unchanged to every stiffener's MakeStiffener, so all
        /// stiffeners in the group get the same pair.
        /// </summary>
        public Chamfer cLeftClip;
        public Chamfer cRightClip;

        /// <summary>
        /// Parses the group by reading the clipping settings, then each of the four stiffener
        /// entries, resolving the part each one welds to. It throws VelnotoException after logging
        /// if a stiffener names a doubler that cannot be resolved. A missing or non-object
        /// stiffener entry simply leaves its slot empty.
        /// </summary>
        public StiffenerGroup(Connection conn, JsonNamedValue jStiffObj, Dictionary<int, Doubler> doublers)
        {
            this.connection = conn;
            // One slot per position the constructor can assign: two upper, two lower.
            this.lStiffeners = new Stiffener[4];
            this.cFillerIntersect = new Point();
            this.cColumnIntersect = new Point();
            // Every slot starts empty, so a stiffener absent from the JSON leaves null behind for
            // GetStiffener and InsertConnection to skip.
            for (int index = 0; index < 4; ++index)
                this.lStiffeners[index] = null;
            this.iId = jStiffObj.GetInt("id");
            // Exact, case-sensitive comparison: for example "angled" matches none of the branches
            // and leaves eClippingType at its default.
            string clipping = jStiffObj.GetString("clipping");
            if (clipping == "Angled")
                this.eClippingType = Chamfer.ChamferTypeEnum.CHAMFER_LINE;
            else if (clipping == "Square")
                this.eClippingType = Chamfer.ChamferTypeEnum.CHAMFER_SQUARE;
            else if (clipping == "Arc")
                this.eClippingType = Chamfer.ChamferTypeEnum.CHAMFER_ARC;
            else if (clipping == "Round")
                this.eClippingType = Chamfer.ChamferTypeEnum.CHAMFER_ROUNDING;
            // All three dimensions are read whatever the clipping type; the branch below decides
            // which of them are used.
            double clipHeight = jStiffObj.GetDouble("clipping_height");
            double clipWidth = jStiffObj.GetDouble("clipping_width");
            double chamferRadius = jStiffObj.GetDouble("chamfer_radius");
            // Round clipping builds arc chamfers with the radius in both directions, ignoring
            // clipping_width and clipping_height. eClippingType was set to CHAMFER_ROUNDING above,
            // but these two chamfers use CHAMFER_ARC.
            if (clipping == "Round")
            {
                this.cRightClip = new Chamfer(chamferRadius, chamferRadius, Chamfer.ChamferTypeEnum.CHAMFER_ARC);
                this.cLeftClip = new Chamfer(chamferRadius, chamferRadius, Chamfer.ChamferTypeEnum.CHAMFER_ARC);
            }
            else
            {
                // Right and left clips get width and height in swapped order. With width 30 and
                // height 20, the right clip is (30, 20) and the left is (20, 30).
                this.cRightClip = new Chamfer(clipWidth, clipHeight, this.eClippingType);
                this.cLeftClip = new Chamfer(clipHeight, clipWidth, this.eClippingType);
            }
            // Slot 0, upper on the close/right side. Only a JSON object counts; any other value
            // type leaves the slot null.
            JsonNamedValue jStiffener0 = jStiffObj.GetNamedValue("stiffener_0_id");
            if (jStiffener0 != null && jStiffener0.Type == JValueType.jobject)
            {
                // A positive doubler_id means the stiffener welds to a doubler plate. Zero or a
                // negative value means it welds directly to the main beam.
                int doublerId = jStiffener0.GetInt("doubler_id");
                QBeam qbeam = null;
                // Slots 0 and 1 ask GetCorrectPlate for the right-side plate. A missing dictionary
                // key and a doubler without the chosen plate both leave qbeam null and end in the
                // logged error below.
                if (doublerId > 0)
                {
                    if (doublers.ContainsKey(doublerId))
                        qbeam = this.GetCorrectPlate(doublers[doublerId], true);
                    // Construction stops here. The error is logged with the group id before the
                    // exception is thrown, so the whole group is abandoned, including slots
                    // already filled.
                    if (qbeam == null)
                    {
                        string message = string.Format("Could not find doubler: {0} to weld stiffener to.", doublerId);
                        this.connection.LogError(message, Log.ErrLevel.Error, Log.PartType.StiffenerGroup, this.iId);
                        throw new VelnotoException();
                    }
                }
                else
                    qbeam = this.connection.mainBeam;
                // The position passed is fixed per slot: slot 0 is always UpperCloseRight,
                // whatever the JSON says.
                this.lStiffeners[0] = new Stiffener(this.connection, jStiffener0, qbeam, StiffenerGroup.StiffenerPos.UpperCloseRight);
            }
            else
                this.lStiffeners[0] = null;
            // Slot 1, lower on the right side. It follows the same parsing and doubler rules as
            // slot 0 and is also resolved with rightSide true.
            JsonNamedValue jStiffener1 = jStiffObj.GetNamedValue("stiffener_1_id");
            if (jStiffener1 != null && jStiffener1.Type == JValueType.jobject)
            {
                int doublerId = jStiffener1.GetInt("doubler_id");
                QBeam qbeam = null;
                if (doublerId > 0)
                {
                    if (doublers.ContainsKey(doublerId))
                        qbeam = this.GetCorrectPlate(doublers[doublerId], true);
                    if (qbeam == null)
                    {
                        string message = string.Format("Could not find doubler: {0} to weld stiffener to.", doublerId);
                        this.connection.LogError(message, Log.ErrLevel.Error, Log.PartType.StiffenerGroup, this.iId);
                        throw new VelnotoException();
                    }
                }
                else
                    qbeam = this.connection.mainBeam;
                // Slot 1 is given LowerCloseRight.
                this.lStiffeners[1] = new Stiffener(this.connection, jStiffener1, qbeam, StiffenerGroup.StiffenerPos.LowerCloseRight);
            }
            else
                this.lStiffeners[1] = null;
            // Slot 2, upper on the far/left side. Its doubler plate is resolved with rightSide
            // false, so GetCorrectPlate picks the opposite plate from the one slots 0 and 1 would
            // get.
            JsonNamedValue jStiffener2 = jStiffObj.GetNamedValue("stiffener_2_id");
            if (jStiffener2 != null && jStiffener2.Type == JValueType.jobject)
            {
                int doublerId = jStiffener2.GetInt("doubler_id");
                QBeam qbeam = null;
                if (doublerId > 0)
                {
                    if (doublers.ContainsKey(doublerId))
                        qbeam = this.GetCorrectPlate(doublers[doublerId], false);
                    if (qbeam == null)
                    {
                        string message = string.Format("Could not find doubler: {0} to weld stiffener to.", doublerId);
                        this.connection.LogError(message, Log.ErrLevel.Error, Log.PartType.StiffenerGroup, this.iId);
                        throw new VelnotoException();
                    }
                }
                else
                    qbeam = this.connection.mainBeam;
                // Slot 2 is given UpperFarLeft; InsertConnection's Undefined branch treats this
                // position specially.
                this.lStiffeners[2] = new Stiffener(this.connection, jStiffener2, qbeam, StiffenerGroup.StiffenerPos.UpperFarLeft);
            }
            else
                this.lStiffeners[2] = null;
            // Slot 3, lower on the far/left side, follows the same rules as slot 2.
            JsonNamedValue jStiffener3 = jStiffObj.GetNamedValue("stiffener_3_id");
            if (jStiffener3 != null && jStiffener3.Type == JValueType.jobject)
            {
                int doublerId = jStiffener3.GetInt("doubler_id");
                QBeam qbeam = null;
                if (doublerId > 0)
                {
                    if (doublers.ContainsKey(doublerId))
                        qbeam = this.GetCorrectPlate(doublers[doublerId], false);
                    if (qbeam == null)
                    {
                        string message = string.Format("Could not find doubler: {0} to weld stiffener to.", doublerId);
                        this.connection.LogError(message, Log.ErrLevel.Error, Log.PartType.StiffenerGroup, this.iId);
                        throw new VelnotoException();
                    }
                }
                else
                    qbeam = this.connection.mainBeam;
                // Slot 3 is given LowerFarLeft, the lower counterpart of slot 2's special
                // position.
                this.lStiffeners[3] = new Stiffener(this.connection, jStiffener3, qbeam, StiffenerGroup.StiffenerPos.LowerFarLeft);
            }
            else
                this.lStiffeners[3] = null;
            // Any value other than "FollowSecondary", including a missing one, returns with
            // bSSloped left false.
            if (!(jStiffObj.GetString("sloped") == "FollowSecondary"))
                return;
            this.bSSloped = true;
        }

        /// <summary>
        /// Log category for this object; it matches the category passed to every LogError call in
        /// this class.
        /// </summary>
        public Log.PartType PartType => Log.PartType.StiffenerGroup;

        /// <summary>
        /// Returns the plate of the first non-null slot, scanning 0 to 3, or null when all slots
        /// are empty. Unlike GetStiffener, it does not call Exists() on the slot.
        /// </summary>
        public ModelObject Part()
        {
            for (int index = 0; index < 4; ++index)
            {
                if (this.lStiffeners[index] != null)
                    return this.lStiffeners[index].cPlate;
            }
            return null;
        }

        /// <summary>
        /// Chooses which of a doubler's two plates a stiffener welds to and wraps it as a QBeam.
        /// rightSide is true for slots 0 and 1 and false for 2 and 3. Returns null when the chosen
        /// plate is null, which the constructor turns into a logged error.
        /// </summary>
        private QBeam GetCorrectPlate(Doubler doubler, bool rightSide)
        {
            Part part = null;
            // Column-flange connections decide by the relative orientation of the two beams; other
            // types decide by which side of the main beam the filler beam lies on.
            if (this.connection.eConnectionType == ConnType.ColumnFlange)
            {
                if (rightSide)
                {
                    // A positive dot product means the main and filler beam right vectors point
                    // the same way. In that case right-side stiffeners take the right doubler
                    // plate and far-side ones the left. A zero or negative product swaps both
                    // choices.
                    if (this.connection.mainBeam.RightVector.Dot(this.connection.fillerBeam.RightVector) > 0.0)
                        part = doubler.cRightDoublerPlate;
                    else
                        part = doubler.cLeftDoublerPlate;
                }
                else if (this.connection.mainBeam.RightVector.Dot(this.connection.fillerBeam.RightVector) > 0.0)
                    part = doubler.cLeftDoublerPlate;
                else
                    part = doubler.cRightDoublerPlate;
            }
            else if (rightSide)
            {
                // For the other connection types, a filler beam to the right gives right-side
                // stiffeners the right plate and far-side ones the left; otherwise the plates
                // swap.
                if (this.connection.mainBeam.FillerBeamToRight(this.connection.fillerBeam))
                    part = doubler.cRightDoublerPlate;
                else
                    part = doubler.cLeftDoublerPlate;
            }
            else if (!this.connection.mainBeam.FillerBeamToRight(this.connection.fillerBeam))
                part = doubler.cRightDoublerPlate;
            else
                part = doubler.cLeftDoublerPlate;
            // A new QBeam is constructed on every call, so repeated calls for the same doubler
            // give separate wrapper objects.
            if (part != null)
                return new QBeam(this.connection.model.cModel, part, true);
            return null;
        }

        /// <summary>
        /// Returns the stiffener in slot num only when the slot is filled and Exists() reports
        /// true, otherwise null. num must be 0 to 3; any other value throws
        /// IndexOutOfRangeException from the array access.
        /// </summary>
        public Stiffener GetStiffener(int num)
        {
            if (this.lStiffeners[num] == null)
                return null;
            return !this.lStiffeners[num].Exists() ? null : this.lStiffeners[num];
        }

        /// <summary>
        /// Places and builds the group's stiffeners. It maps slots to four roles, then sets each
        /// stiffener's flange planes, web plane, outer plane and centre plane. Only then does it
        /// call MakeStiffener, because the later plane steps read planes set by the earlier ones.
        /// Beam connections return silently, and an empty group logs a warning. Any type other than
        /// ColumnFlange, Undefined, VBDiagonalBracingToGussetPlate or Beam is logged and then
        /// throws.
        /// </summary>
        public void InsertConnection()
        {
            Stiffener leftDown;
            Stiffener rightUp;
            Stiffener rightDown;
            Stiffener leftUp;
            // For a column flange, upper slots 0 and 2 take the up roles and lower slots 1 and 3
            // the down roles. A filler above the main beam puts slots 0 and 1 on the left;
            // otherwise they go on the right.
            if (this.connection.eConnectionType == ConnType.ColumnFlange)
            {
                if (this.connection.mainBeam.FillerBeamAbove(this.connection.fillerBeam))
                {
                    leftUp = this.GetStiffener(0);
                    rightUp = this.GetStiffener(2);
                    leftDown = this.GetStiffener(1);
                    rightDown = this.GetStiffener(3);
                }
                else
                {
                    leftUp = this.GetStiffener(2);
                    rightUp = this.GetStiffener(0);
                    leftDown = this.GetStiffener(3);
                    rightDown = this.GetStiffener(1);
                }
            }
            else if (this.connection.eConnectionType == ConnType.Undefined || this.connection.eConnectionType == ConnType.VBDiagonalBracingToGussetPlate)
            {
                // For Undefined and bracing-to-gusset connections the rule flips: a filler beam to
                // the right puts slots 0 and 1 in the right roles, otherwise in the left roles.
                if (this.connection.mainBeam.FillerBeamToRight(this.connection.fillerBeam))
                {
                    leftUp = this.GetStiffener(2);
                    rightUp = this.GetStiffener(0);
                    leftDown = this.GetStiffener(3);
                    rightDown = this.GetStiffener(1);
                }
                else
                {
                    leftUp = this.GetStiffener(0);
                    rightUp = this.GetStiffener(2);
                    leftDown = this.GetStiffener(1);
                    rightDown = this.GetStiffener(3);
                }
            }
            else
            {
                // Beam connections return before anything is placed or built, with no log entry.
                if (this.connection.eConnectionType == ConnType.Beam)
                    return;
                // The connection type's name is formatted into the message; logging happens before
                // the throw, as in the constructor.
                string message = string.Format("Wrong connection type! {0} connection cannot have stiffeners.", this.connection.eConnectionType);
                this.connection.LogError(message, Log.ErrLevel.Error, Log.PartType.StiffenerGroup, this.iId);
                throw new VelnotoException();
            }
            // GetStiffener also returns null for slots whose stiffener does not exist, so this
            // warning fires when every slot is empty or non-existent. Nothing is built in that
            // case.
            if (leftUp == null && rightUp == null && leftDown == null && rightDown == null)
            {
                this.connection.LogError("Stiffener group defined with no actual stiffeners.", Log.ErrLevel.Warning, Log.PartType.StiffenerGroup, this.iId);
            }
            else
            {
                // Flange planes for the right-hand pair. Both stiffeners on this side share one
                // pair of planes, queried with the second flag true.
                if (rightUp != null || rightDown != null)
                {
                    GeometricPlane rightPlane = this.connection.mainBeam.GetInnerFlangePlane(true, true, this.connection.cInputVars.dFittingGap);
                    GeometricPlane leftPlane = this.connection.mainBeam.GetInnerFlangePlane(false, true, this.connection.cInputVars.dFittingGap);
                    // The origin-to-origin distance of the two planes is taken as the room
                    // available and compared with the stiffener length.
                    double flangeDistance = Distance.PointToPoint(rightPlane.Origin, leftPlane.Origin);
                    // Only one length sizes both stiffeners: when rightUp exists, rightDown's own
                    // length is not consulted.
                    double stiffenerLength = rightUp == null ? rightDown.dLength : rightUp.dLength;
                    if (flangeDistance > stiffenerLength)
                    {
                        // When the room exceeds the stiffener, the surplus is split evenly and
                        // added to the fitting gap at both ends. Example: fitting gap 3, planes
                        // 310 apart and length 300 give gap 3 + 10 / 2 = 8, and both planes are
                        // queried again with that gap. A stiffener as long as the room or longer
                        // keeps the plain fitting gap.
                        double gap = this.connection.cInputVars.dFittingGap + (flangeDistance - stiffenerLength) / 2.0;
                        rightPlane = this.connection.mainBeam.GetInnerFlangePlane(true, true, gap);
                        leftPlane = this.connection.mainBeam.GetInnerFlangePlane(false, true, gap);
                    }
                    // Right-hand stiffeners take the planes as queried: the first-flag-true plane
                    // becomes their right flange plane and the other becomes their left.
                    if (rightUp != null)
                        rightUp.cRightFlangePlane = rightPlane;
                    if (rightDown != null)
                        rightDown.cRightFlangePlane = rightPlane;
                    if (rightUp != null)
                        rightUp.cLeftFlangePlane = leftPlane;
                    if (rightDown != null)
                        rightDown.cLeftFlangePlane = leftPlane;
                }
                // The left-hand pair is sized the same way, with the second flag false, from
                // leftUp's length or else leftDown's.
                if (leftUp != null || leftDown != null)
                {
                    GeometricPlane rightPlane = this.connection.mainBeam.GetInnerFlangePlane(true, false, this.connection.cInputVars.dFittingGap);
                    GeometricPlane leftPlane = this.connection.mainBeam.GetInnerFlangePlane(false, false, this.connection.cInputVars.dFittingGap);
                    double flangeDistance = Distance.PointToPoint(rightPlane.Origin, leftPlane.Origin);
                    double stiffenerLength = leftUp == null ? leftDown.dLength : leftUp.dLength;
                    if (flangeDistance > stiffenerLength)
                    {
                        double gap = this.connection.cInputVars.dFittingGap + (flangeDistance - stiffenerLength) / 2.0;
                        rightPlane = this.connection.mainBeam.GetInnerFlangePlane(true, false, gap);
                        leftPlane = this.connection.mainBeam.GetInnerFlangePlane(false, false, gap);
                    }
                    // Left-hand stiffeners get the pair crossed over, so the first-flag-true plane
                    // becomes their left flange plane. This matches their web and outer planes,
                    // whose normals point along minus RightVector.
                    if (leftUp != null)
                    {
                        leftUp.cLeftFlangePlane = rightPlane;
                        leftUp.cRightFlangePlane = leftPlane;
                    }
                    if (leftDown != null)
                    {
                        leftDown.cLeftFlangePlane = rightPlane;
                        leftDown.cRightFlangePlane = leftPlane;
                    }
                }
                // Web planes. Each stiffener's inner face is set half the web thickness plus its
                // doubler thickness from the main beam start point along RightVector, with
                // RightVector as the normal.
                if (rightUp != null)
                {
                    double webOffset = 0.5 * this.connection.mainBeam.WebThickness + rightUp.DoublerThickness();
                    // Without a web weld, the offset is raised to at least half the beam width
                    // minus the stiffener width, so that offset plus width is at least half the
                    // beam width. Example: web 10 and doubler 6 give 11; beam width 200 and
                    // stiffener width 80 give 100 - 80 = 20, so the plane sits at 20. With a web
                    // weld the offset stays at 11.
                    if (rightUp.cWebWeld == null)
                        webOffset = Math.Max(webOffset, this.connection.mainBeam.BeamWidth * 0.5 - rightUp.dWidth);
                    rightUp.cWebPlane = new GeometricPlane(this.connection.mainBeam.StartPoint + webOffset * this.connection.mainBeam.RightVector, this.connection.mainBeam.RightVector);
                }
                if (rightDown != null)
                {
                    double webOffset = 0.5 * this.connection.mainBeam.WebThickness + rightDown.DoublerThickness();
                    if (rightDown.cWebWeld == null)
                        webOffset = Math.Max(webOffset, this.connection.mainBeam.BeamWidth * 0.5 - rightDown.dWidth);
                    rightDown.cWebPlane = new GeometricPlane(this.connection.mainBeam.StartPoint + webOffset * this.connection.mainBeam.RightVector, this.connection.mainBeam.RightVector);
                }
                // Left-hand web planes mirror the right ones: the same offset rule applies, but
                // the origin is on the minus-RightVector side and the normal is reversed.
                if (leftUp != null)
                {
                    double webOffset = 0.5 * this.connection.mainBeam.WebThickness + leftUp.DoublerThickness();
                    if (leftUp.cWebWeld == null)
                        webOffset = Math.Max(webOffset, this.connection.mainBeam.BeamWidth * 0.5 - leftUp.dWidth);
                    leftUp.cWebPlane = new GeometricPlane(this.connection.mainBeam.StartPoint + -webOffset * this.connection.mainBeam.RightVector, -1.0 * this.connection.mainBeam.RightVector);
                }
                if (leftDown != null)
                {
                    double webOffset = 0.5 * this.connection.mainBeam.WebThickness + leftDown.DoublerThickness();
                    if (leftDown.cWebWeld == null)
                        webOffset = Math.Max(webOffset, this.connection.mainBeam.BeamWidth * 0.5 - leftDown.dWidth);
                    leftDown.cWebPlane = new GeometricPlane(this.connection.mainBeam.StartPoint + -webOffset * this.connection.mainBeam.RightVector, -1.0 * this.connection.mainBeam.RightVector);
                }
                // Sloped groups. Each centre plane takes its normal from the flange plate's or
                // filler beam's UpVector. The outer plane is found along the line where that
                // centre plane crosses a plane through the main beam start with the main beam
                // UpVector as its normal.
                if (this.bSSloped)
                {
                    GeometricPlane plane = new GeometricPlane(this.connection.mainBeam.StartPoint, this.connection.mainBeam.UpVector);
                    if (rightUp != null)
                    {
                        // With a flange plate, the centre plane lies in the plate. FlushWithBottom
                        // moves half the stiffener thickness up from the plate's bottom, and
                        // FlushWithTop and MeasureFromTop move half the thickness down from its
                        // top. Any other alignment uses the plate's start point. The result is
                        // then shifted by dOffset along the main beam OutVector.
                        if (rightUp.cFlangePlate != null)
                        {
                            Point startBottomPoint = rightUp.cAlignment == Stiffener.StiffenerAlignment.FlushWithBottom ? rightUp.cFlangePlate.StartBottomPoint + 0.5 * rightUp.dThickness * rightUp.cFlangePlate.UpVector : (rightUp.cAlignment != Stiffener.StiffenerAlignment.FlushWithTop && rightUp.cAlignment != Stiffener.StiffenerAlignment.MeasureFromTop ? rightUp.cFlangePlate.StartPoint : rightUp.cFlangePlate.StartTopPoint + -0.5 * rightUp.dThickness * rightUp.cFlangePlate.UpVector);
                            rightUp.cCenterPlane = new GeometricPlane(startBottomPoint + rightUp.dOffset * this.connection.mainBeam.OutVector, rightUp.cFlangePlate.UpVector);
                        }
                        else
                        {
                            // Without a flange plate, the upper stiffener aligns to the filler
                            // beam's top flange. FlushWithBottom puts its bottom face on the
                            // flange underside (top minus flange thickness plus half thickness).
                            // FlushWithTop and MeasureFromTop put its top face on the filler top.
                            // Other alignments centre it on the flange mid-plane.
                            Point startTopPoint = rightUp.cAlignment != Stiffener.StiffenerAlignment.FlushWithBottom ? (rightUp.cAlignment != Stiffener.StiffenerAlignment.FlushWithTop && rightUp.cAlignment != Stiffener.StiffenerAlignment.MeasureFromTop ? this.connection.fillerBeam.StartTopPoint + -0.5 * this.connection.fillerBeam.FlangeThickness * this.connection.fillerBeam.UpVector : this.connection.fillerBeam.StartTopPoint + -0.5 * rightUp.dThickness * this.connection.fillerBeam.UpVector) : this.connection.fillerBeam.StartTopPoint + (0.5 * rightUp.dThickness - this.connection.fillerBeam.FlangeThickness) * this.connection.fillerBeam.UpVector;
                            rightUp.cCenterPlane = new GeometricPlane(startTopPoint + rightUp.dOffset * this.connection.mainBeam.OutVector, this.connection.fillerBeam.UpVector);
                        }
                        // The crossing line lies in both the centre plane and the reference plane.
                        // Where it meets the stiffener's web plane is the stiffener's inner
                        // corner.
                        Line line = Intersection.PlaneToPlane(rightUp.cCenterPlane, plane);
                        Point cornerPoint = Intersection.LineToPlane(line, rightUp.cWebPlane);
                        Vector vector = line.Direction;
                        // The line direction can point either way, so it is flipped when needed to
                        // point along RightVector for right-hand stiffeners. Normalize(-1.0) gives
                        // a unit vector in the reversed direction.
                        if (vector.Dot(this.connection.mainBeam.RightVector) < 0.0)
                            vector.Normalize(-1.0);
                        else
                            vector.Normalize();
                        // The outer plane sits one stiffener width from the corner, measured along
                        // the sloped line rather than along RightVector. Its normal is still
                        // RightVector.
                        rightUp.cOuterPlane = new GeometricPlane(cornerPoint + rightUp.dWidth * vector, this.connection.mainBeam.RightVector);
                    }
                    if (leftUp != null)
                    {
                        if (leftUp.cFlangePlate != null)
                        {
                            // Same flange-plate rules as rightUp, except MeasureFromTop. Here it
                            // takes the filler beam top minus half the stiffener thickness along
                            // the filler UpVector, instead of the plate's top.
                            Point startBottomPoint = leftUp.cAlignment != Stiffener.StiffenerAlignment.FlushWithBottom ? (leftUp.cAlignment != Stiffener.StiffenerAlignment.FlushWithTop ? (leftUp.cAlignment != Stiffener.StiffenerAlignment.MeasureFromTop ? leftUp.cFlangePlate.StartPoint : this.connection.fillerBeam.StartTopPoint + -0.5 * leftUp.dThickness * this.connection.fillerBeam.UpVector) : leftUp.cFlangePlate.StartTopPoint + -0.5 * leftUp.dThickness * leftUp.cFlangePlate.UpVector) : leftUp.cFlangePlate.StartBottomPoint + 0.5 * leftUp.dThickness * leftUp.cFlangePlate.UpVector;
                            leftUp.cCenterPlane = new GeometricPlane(startBottomPoint + leftUp.dOffset * this.connection.mainBeam.OutVector, leftUp.cFlangePlate.UpVector);
                        }
                        else
                        {
                            Point startTopPoint = leftUp.cAlignment != Stiffener.StiffenerAlignment.FlushWithBottom ? (leftUp.cAlignment != Stiffener.StiffenerAlignment.FlushWithTop && leftUp.cAlignment != Stiffener.StiffenerAlignment.MeasureFromTop ? this.connection.fillerBeam.StartTopPoint + -0.5 * this.connection.fillerBeam.FlangeThickness * this.connection.fillerBeam.UpVector : this.connection.fillerBeam.StartTopPoint + -0.5 * leftUp.dThickness * this.connection.fillerBeam.UpVector) : this.connection.fillerBeam.StartTopPoint + (0.5 * leftUp.dThickness - this.connection.fillerBeam.FlangeThickness) * this.connection.fillerBeam.UpVector;
                            leftUp.cCenterPlane = new GeometricPlane(startTopPoint + leftUp.dOffset * this.connection.mainBeam.OutVector, this.connection.fillerBeam.UpVector);
                        }
                        Line line = Intersection.PlaneToPlane(leftUp.cCenterPlane, plane);
                        Point cornerPoint = Intersection.LineToPlane(line, leftUp.cWebPlane);
                        Vector vector = line.Direction;
                        // For left-hand stiffeners the direction is flipped to point against
                        // RightVector, and the outer plane's normal is reversed to match.
                        if (vector.Dot(this.connection.mainBeam.RightVector) > 0.0)
                            vector.Normalize(-1.0);
                        else
                            vector.Normalize();
                        leftUp.cOuterPlane = new GeometricPlane(cornerPoint + leftUp.dWidth * vector, -1.0 * this.connection.mainBeam.RightVector);
                    }
                    // Lower stiffeners with a flange plate follow the same rules as leftUp,
                    // including MeasureFromTop using the filler beam top.
                    if (rightDown != null)
                    {
                        if (rightDown.cFlangePlate != null)
                        {
                            Point startBottomPoint = rightDown.cAlignment != Stiffener.StiffenerAlignment.FlushWithBottom ? (rightDown.cAlignment != Stiffener.StiffenerAlignment.FlushWithTop ? (rightDown.cAlignment != Stiffener.StiffenerAlignment.MeasureFromTop ? rightDown.cFlangePlate.StartPoint : this.connection.fillerBeam.StartTopPoint + -0.5 * rightDown.dThickness * this.connection.fillerBeam.UpVector) : rightDown.cFlangePlate.StartTopPoint + -0.5 * rightDown.dThickness * rightDown.cFlangePlate.UpVector) : rightDown.cFlangePlate.StartBottomPoint + 0.5 * rightDown.dThickness * rightDown.cFlangePlate.UpVector;
                            rightDown.cCenterPlane = new GeometricPlane(startBottomPoint + rightDown.dOffset * this.connection.mainBeam.OutVector, rightDown.cFlangePlate.UpVector);
                        }
                        else
                        {
                            // Without a flange plate, a lower stiffener aligns to the filler's
                            // bottom flange. FlushWithBottom puts its bottom face on the filler
                            // bottom, and FlushWithTop puts its top face on the flange's upper
                            // face. MeasureFromTop uses the filler top minus half the thickness.
                            // Other alignments centre it on the bottom flange mid-plane.
                            Point startBottomPoint = rightDown.cAlignment != Stiffener.StiffenerAlignment.FlushWithBottom ? (rightDown.cAlignment != Stiffener.StiffenerAlignment.FlushWithTop ? (rightDown.cAlignment != Stiffener.StiffenerAlignment.MeasureFromTop ? this.connection.fillerBeam.StartBottomPoint + 0.5 * this.connection.fillerBeam.FlangeThickness * this.connection.fillerBeam.UpVector : this.connection.fillerBeam.StartTopPoint + -0.5 * rightDown.dThickness * this.connection.fillerBeam.UpVector) : this.connection.fillerBeam.StartBottomPoint + (this.connection.fillerBeam.FlangeThickness - 0.5 * rightDown.dThickness) * this.connection.fillerBeam.UpVector) : this.connection.fillerBeam.StartBottomPoint + 0.5 * rightDown.dThickness * this.connection.fillerBeam.UpVector;
                            rightDown.cCenterPlane = new GeometricPlane(startBottomPoint + rightDown.dOffset * this.connection.mainBeam.OutVector, this.connection.fillerBeam.UpVector);
                        }
                        Line line = Intersection.PlaneToPlane(rightDown.cCenterPlane, plane);
                        Point cornerPoint = Intersection.LineToPlane(line, rightDown.cWebPlane);
                        Vector vector = line.Direction;
                        if (vector.Dot(this.connection.mainBeam.RightVector) < 0.0)
                            vector.Normalize(-1.0);
                        else
                            vector.Normalize();
                        rightDown.cOuterPlane = new GeometricPlane(cornerPoint + rightDown.dWidth * vector, this.connection.mainBeam.RightVector);
                    }
                    // leftDown repeats rightDown's plane rules, with the direction and outer
                    // normal mirrored as for leftUp.
                    if (leftDown != null)
                    {
                        if (leftDown.cFlangePlate != null)
                        {
                            Point startBottomPoint = leftDown.cAlignment != Stiffener.StiffenerAlignment.FlushWithBottom ? (leftDown.cAlignment != Stiffener.StiffenerAlignment.FlushWithTop ? (leftDown.cAlignment != Stiffener.StiffenerAlignment.MeasureFromTop ? leftDown.cFlangePlate.StartPoint : this.connection.fillerBeam.StartTopPoint + -0.5 * leftDown.dThickness * this.connection.fillerBeam.UpVector) : leftDown.cFlangePlate.StartTopPoint + -0.5 * leftDown.dThickness * leftDown.cFlangePlate.UpVector) : leftDown.cFlangePlate.StartBottomPoint + 0.5 * leftDown.dThickness * leftDown.cFlangePlate.UpVector;
                            leftDown.cCenterPlane = new GeometricPlane(startBottomPoint + leftDown.dOffset * this.connection.mainBeam.OutVector, leftDown.cFlangePlate.UpVector);
                        }
                        else
                        {
                            Point startBottomPoint = leftDown.cAlignment != Stiffener.StiffenerAlignment.FlushWithBottom ? (leftDown.cAlignment != Stiffener.StiffenerAlignment.FlushWithTop ? (leftDown.cAlignment != Stiffener.StiffenerAlignment.MeasureFromTop ? this.connection.fillerBeam.StartBottomPoint + 0.5 * this.connection.fillerBeam.FlangeThickness * this.connection.fillerBeam.UpVector : this.connection.fillerBeam.StartTopPoint + -0.5 * leftDown.dThickness * this.connection.fillerBeam.UpVector) : this.connection.fillerBeam.StartBottomPoint + (this.connection.fillerBeam.FlangeThickness - 0.5 * leftDown.dThickness) * this.connection.fillerBeam.UpVector) : this.connection.fillerBeam.StartBottomPoint + 0.5 * leftDown.dThickness * this.connection.fillerBeam.UpVector;
                            leftDown.cCenterPlane = new GeometricPlane(startBottomPoint + leftDown.dOffset * this.connection.mainBeam.OutVector, this.connection.fillerBeam.UpVector);
                        }
                        Line line = Intersection.PlaneToPlane(leftDown.cCenterPlane, plane);
                        Point cornerPoint = Intersection.LineToPlane(line, leftDown.cWebPlane);
                        Vector vector = line.Direction;
                        if (vector.Dot(this.connection.mainBeam.RightVector) > 0.0)
                            vector.Normalize(-1.0);
                        else
                            vector.Normalize();
                        leftDown.cOuterPlane = new GeometricPlane(cornerPoint + leftDown.dWidth * vector, -1.0 * this.connection.mainBeam.RightVector);
                    }
                }
                else
                {
                    // Non-sloped groups. Each outer plane is the web plane moved by the stiffener
                    // width along RightVector, reversed for the left-hand pair. These must exist
                    // before the Undefined branch below reads them.
                    if (rightUp != null)
                        rightUp.cOuterPlane = new GeometricPlane(rightUp.cWebPlane.Origin + rightUp.dWidth * this.connection.mainBeam.RightVector, this.connection.mainBeam.RightVector);
                    if (rightDown != null)
                        rightDown.cOuterPlane = new GeometricPlane(rightDown.cWebPlane.Origin + rightDown.dWidth * this.connection.mainBeam.RightVector, this.connection.mainBeam.RightVector);
                    if (leftUp != null)
                        leftUp.cOuterPlane = new GeometricPlane(leftUp.cWebPlane.Origin + -1.0 * leftUp.dWidth * this.connection.mainBeam.RightVector, -1.0 * this.connection.mainBeam.RightVector);
                    if (leftDown != null)
                        leftDown.cOuterPlane = new GeometricPlane(leftDown.cWebPlane.Origin + -1.0 * leftDown.dWidth * this.connection.mainBeam.RightVector, -1.0 * this.connection.mainBeam.RightVector);
                    // Plane through the main beam start with normal RightVector, used to cut the
                    // column-flange corner points below.
                    GeometricPlane webPlane = new GeometricPlane(this.connection.mainBeam.StartPoint, this.connection.mainBeam.RightVector);
                    if (this.connection.eConnectionType == ConnType.ColumnFlange)
                    {
                        // Column flange: the flange plane lies half the beam height from the main
                        // beam start along UpVector, above it when the filler is above and below
                        // it otherwise.
                        GeometricPlane flangePlane = !this.connection.mainBeam.FillerBeamAbove(this.connection.fillerBeam) ? new GeometricPlane(this.connection.mainBeam.StartPoint + -0.5 * this.connection.mainBeam.BeamHeight * this.connection.mainBeam.UpVector, this.connection.mainBeam.UpVector) : new GeometricPlane(this.connection.mainBeam.StartPoint + 0.5 * this.connection.mainBeam.BeamHeight * this.connection.mainBeam.UpVector, this.connection.mainBeam.UpVector);
                        if (rightUp != null)
                        {
                            GeometricPlane stiffenerPlane;
                            // Level plane for the stiffener. With a flange plate it uses the
                            // plate's top, bottom or start point by alignment, while
                            // MeasureFromTop uses the connection's top intersect point with the
                            // main beam OutVector. Without a plate, an upper stiffener uses that
                            // top point for FlushWithTop and MeasureFromTop. It uses the underside
                            // of the filler's top flange for FlushWithBottom and the top flange
                            // mid-plane otherwise.
                            if (rightUp.cFlangePlate != null)
                                stiffenerPlane = rightUp.cAlignment == Stiffener.StiffenerAlignment.FlushWithTop ? new GeometricPlane(rightUp.cFlangePlate.StartTopPoint, rightUp.cFlangePlate.UpVector) : (rightUp.cAlignment == Stiffener.StiffenerAlignment.FlushWithBottom ? new GeometricPlane(rightUp.cFlangePlate.StartBottomPoint, rightUp.cFlangePlate.UpVector) : (rightUp.cAlignment == Stiffener.StiffenerAlignment.MeasureFromTop ? new GeometricPlane(this.connection.GetTopIntersectRefPoint(), this.connection.mainBeam.OutVector) : new GeometricPlane(rightUp.cFlangePlate.StartPoint, rightUp.cFlangePlate.UpVector)));
                            else
                                stiffenerPlane = rightUp.cAlignment != Stiffener.StiffenerAlignment.FlushWithTop && rightUp.cAlignment != Stiffener.StiffenerAlignment.MeasureFromTop ? (rightUp.cAlignment != Stiffener.StiffenerAlignment.FlushWithBottom ? new GeometricPlane(this.connection.fillerBeam.StartTopPoint + -0.5 * this.connection.fillerBeam.FlangeThickness * this.connection.fillerBeam.UpVector, this.connection.fillerBeam.UpVector) : new GeometricPlane(this.connection.fillerBeam.StartTopPoint + -this.connection.fillerBeam.FlangeThickness * this.connection.fillerBeam.UpVector, this.connection.fillerBeam.UpVector)) : new GeometricPlane(this.connection.GetTopIntersectRefPoint(), this.connection.mainBeam.OutVector);
                            // Corner point: the line where the flange and level planes meet, cut
                            // by the main beam plane built above.
                            Point cornerPoint = Intersection.LineToPlane(Intersection.PlaneToPlane(flangePlane, stiffenerPlane), webPlane);
                            // The centre plane normal is the main beam OutVector, through the
                            // corner shifted by dOffset plus a thickness correction. The
                            // correction is plus half the thickness for FlushWithBottom, minus
                            // half for FlushWithTop and MeasureFromTop, and none otherwise.
                            // Example: thickness 20 and offset 5 give 15 for FlushWithBottom, -5
                            // for FlushWithTop and 5 for other alignments.
                            rightUp.cCenterPlane = rightUp.cAlignment != Stiffener.StiffenerAlignment.FlushWithTop && rightUp.cAlignment != Stiffener.StiffenerAlignment.MeasureFromTop ? (rightUp.cAlignment != Stiffener.StiffenerAlignment.FlushWithBottom ? new GeometricPlane(cornerPoint + rightUp.dOffset * this.connection.mainBeam.OutVector, this.connection.mainBeam.OutVector) : new GeometricPlane(cornerPoint + (0.5 * rightUp.dThickness + rightUp.dOffset) * this.connection.mainBeam.OutVector, this.connection.mainBeam.OutVector)) : (rightUp.cAlignment != Stiffener.StiffenerAlignment.MeasureFromTop ? new GeometricPlane(cornerPoint + (-0.5 * rightUp.dThickness + rightUp.dOffset) * this.connection.mainBeam.OutVector, this.connection.mainBeam.OutVector) : new GeometricPlane(cornerPoint + (-0.5 * rightUp.dThickness + rightUp.dOffset) * this.connection.mainBeam.OutVector, this.connection.mainBeam.OutVector));
                        }
                        // leftUp uses exactly the same level and centre rules as rightUp; only its
                        // web and outer planes differ.
                        if (leftUp != null)
                        {
                            GeometricPlane stiffenerPlane;
                            if (leftUp.cFlangePlate != null)
                                stiffenerPlane = leftUp.cAlignment == Stiffener.StiffenerAlignment.FlushWithTop ? new GeometricPlane(leftUp.cFlangePlate.StartTopPoint, leftUp.cFlangePlate.UpVector) : (leftUp.cAlignment == Stiffener.StiffenerAlignment.FlushWithBottom ? new GeometricPlane(leftUp.cFlangePlate.StartBottomPoint, leftUp.cFlangePlate.UpVector) : (leftUp.cAlignment == Stiffener.StiffenerAlignment.MeasureFromTop ? new GeometricPlane(this.connection.GetTopIntersectRefPoint(), this.connection.mainBeam.OutVector) : new GeometricPlane(leftUp.cFlangePlate.StartPoint, leftUp.cFlangePlate.UpVector)));
                            else
                                stiffenerPlane = leftUp.cAlignment != Stiffener.StiffenerAlignment.FlushWithTop && leftUp.cAlignment != Stiffener.StiffenerAlignment.MeasureFromTop ? (leftUp.cAlignment != Stiffener.StiffenerAlignment.FlushWithBottom ? new GeometricPlane(this.connection.fillerBeam.StartTopPoint + -0.5 * this.connection.fillerBeam.FlangeThickness * this.connection.fillerBeam.UpVector, this.connection.fillerBeam.UpVector) : new GeometricPlane(this.connection.fillerBeam.StartTopPoint + -this.connection.fillerBeam.FlangeThickness * this.connection.fillerBeam.UpVector, this.connection.fillerBeam.UpVector)) : new GeometricPlane(this.connection.GetTopIntersectRefPoint(), this.connection.mainBeam.OutVector);
                            Point cornerPoint = Intersection.LineToPlane(Intersection.PlaneToPlane(flangePlane, stiffenerPlane), webPlane);
                            leftUp.cCenterPlane = leftUp.cAlignment != Stiffener.StiffenerAlignment.FlushWithTop && leftUp.cAlignment != Stiffener.StiffenerAlignment.MeasureFromTop ? (leftUp.cAlignment != Stiffener.StiffenerAlignment.FlushWithBottom ? new GeometricPlane(cornerPoint + leftUp.dOffset * this.connection.mainBeam.OutVector, this.connection.mainBeam.OutVector) : new GeometricPlane(cornerPoint + (0.5 * leftUp.dThickness + leftUp.dOffset) * this.connection.mainBeam.OutVector, this.connection.mainBeam.OutVector)) : (leftUp.cAlignment != Stiffener.StiffenerAlignment.MeasureFromTop ? new GeometricPlane(cornerPoint + (-0.5 * leftUp.dThickness + leftUp.dOffset) * this.connection.mainBeam.OutVector, this.connection.mainBeam.OutVector) : new GeometricPlane(cornerPoint + (-0.5 * leftUp.dThickness + leftUp.dOffset) * this.connection.mainBeam.OutVector, this.connection.mainBeam.OutVector));
                        }
                        // Lower stiffener without a plate: FlushWithTop takes the upper face of
                        // the filler's bottom flange and FlushWithBottom takes the filler bottom.
                        // MeasureFromTop takes the top reference point, and other alignments take
                        // the bottom flange mid-plane.
                        if (rightDown != null)
                        {
                            GeometricPlane stiffenerPlane;
                            if (rightDown.cFlangePlate != null)
                                stiffenerPlane = rightDown.cAlignment == Stiffener.StiffenerAlignment.FlushWithTop ? new GeometricPlane(rightDown.cFlangePlate.StartTopPoint, rightDown.cFlangePlate.UpVector) : (rightDown.cAlignment == Stiffener.StiffenerAlignment.FlushWithBottom ? new GeometricPlane(rightDown.cFlangePlate.StartBottomPoint, rightDown.cFlangePlate.UpVector) : (rightDown.cAlignment == Stiffener.StiffenerAlignment.MeasureFromTop ? new GeometricPlane(this.connection.GetTopIntersectRefPoint(), this.connection.mainBeam.OutVector) : new GeometricPlane(rightDown.cFlangePlate.StartPoint, rightDown.cFlangePlate.UpVector)));
                            else
                                stiffenerPlane = rightDown.cAlignment == Stiffener.StiffenerAlignment.FlushWithTop ? new GeometricPlane(this.connection.fillerBeam.StartBottomPoint + this.connection.fillerBeam.FlangeThickness * this.connection.fillerBeam.UpVector, this.connection.fillerBeam.UpVector) : (rightDown.cAlignment == Stiffener.StiffenerAlignment.FlushWithBottom ? new GeometricPlane(this.connection.fillerBeam.StartBottomPoint, this.connection.fillerBeam.UpVector) : (rightDown.cAlignment == Stiffener.StiffenerAlignment.MeasureFromTop ? new GeometricPlane(this.connection.GetTopIntersectRefPoint(), this.connection.mainBeam.OutVector) : new GeometricPlane(this.connection.fillerBeam.StartBottomPoint + 0.5 * this.connection.fillerBeam.FlangeThickness * this.connection.fillerBeam.UpVector, this.connection.fillerBeam.UpVector)));
                            Point origin = Intersection.LineToPlane(Intersection.PlaneToPlane(flangePlane, stiffenerPlane), webPlane);
                            rightDown.cCenterPlane = rightDown.cAlignment != Stiffener.StiffenerAlignment.FlushWithTop && rightDown.cAlignment != Stiffener.StiffenerAlignment.MeasureFromTop ? (rightDown.cAlignment != Stiffener.StiffenerAlignment.FlushWithBottom ? new GeometricPlane(origin + rightDown.dOffset * this.connection.mainBeam.OutVector, this.connection.mainBeam.OutVector) : new GeometricPlane(origin + (0.5 * rightDown.dThickness + rightDown.dOffset) * this.connection.mainBeam.OutVector, this.connection.mainBeam.OutVector)) : (rightDown.cAlignment != Stiffener.StiffenerAlignment.MeasureFromTop ? new GeometricPlane(origin + (-0.5 * rightDown.dThickness + rightDown.dOffset) * this.connection.mainBeam.OutVector, this.connection.mainBeam.OutVector) : new GeometricPlane(origin + (-0.5 * rightDown.dThickness + rightDown.dOffset) * this.connection.mainBeam.OutVector, this.connection.mainBeam.OutVector));
                        }
                        // leftDown applies rightDown's level and centre rules unchanged.
                        if (leftDown != null)
                        {
                            GeometricPlane stiffenerPlane;
                            if (leftDown.cFlangePlate != null)
                                stiffenerPlane = leftDown.cAlignment == Stiffener.StiffenerAlignment.FlushWithTop ? new GeometricPlane(leftDown.cFlangePlate.StartTopPoint, leftDown.cFlangePlate.UpVector) : (leftDown.cAlignment == Stiffener.StiffenerAlignment.FlushWithBottom ? new GeometricPlane(leftDown.cFlangePlate.StartBottomPoint, leftDown.cFlangePlate.UpVector) : (leftDown.cAlignment == Stiffener.StiffenerAlignment.MeasureFromTop ? new GeometricPlane(this.connection.GetTopIntersectRefPoint(), this.connection.mainBeam.OutVector) : new GeometricPlane(leftDown.cFlangePlate.StartPoint, leftDown.cFlangePlate.UpVector)));
                            else
                                stiffenerPlane = leftDown.cAlignment == Stiffener.StiffenerAlignment.FlushWithTop ? new GeometricPlane(this.connection.fillerBeam.StartBottomPoint + this.connection.fillerBeam.FlangeThickness * this.connection.fillerBeam.UpVector, this.connection.fillerBeam.UpVector) : (leftDown.cAlignment == Stiffener.StiffenerAlignment.FlushWithBottom ? new GeometricPlane(this.connection.fillerBeam.StartBottomPoint, this.connection.fillerBeam.UpVector) : (leftDown.cAlignment == Stiffener.StiffenerAlignment.MeasureFromTop ? new GeometricPlane(this.connection.GetTopIntersectRefPoint(), this.connection.mainBeam.OutVector) : new GeometricPlane(this.connection.fillerBeam.StartBottomPoint + 0.5 * this.connection.fillerBeam.FlangeThickness * this.connection.fillerBeam.UpVector, this.connection.fillerBeam.UpVector)));
                            Point origin = Intersection.LineToPlane(Intersection.PlaneToPlane(flangePlane, stiffenerPlane), webPlane);
                            leftDown.cCenterPlane = leftDown.cAlignment != Stiffener.StiffenerAlignment.FlushWithTop && leftDown.cAlignment != Stiffener.StiffenerAlignment.MeasureFromTop ? (leftDown.cAlignment != Stiffener.StiffenerAlignment.FlushWithBottom ? new GeometricPlane(origin + leftDown.dOffset * this.connection.mainBeam.OutVector, this.connection.mainBeam.OutVector) : new GeometricPlane(origin + (0.5 * leftDown.dThickness + leftDown.dOffset) * this.connection.mainBeam.OutVector, this.connection.mainBeam.OutVector)) : (leftDown.cAlignment != Stiffener.StiffenerAlignment.MeasureFromTop ? new GeometricPlane(origin + (-0.5 * leftDown.dThickness + leftDown.dOffset) * this.connection.mainBeam.OutVector, this.connection.mainBeam.OutVector) : new GeometricPlane(origin + (-0.5 * leftDown.dThickness + leftDown.dOffset) * this.connection.mainBeam.OutVector, this.connection.mainBeam.OutVector));
                        }
                    }
                    else if (this.connection.eConnectionType == ConnType.Undefined || this.connection.eConnectionType == ConnType.VBDiagonalBracingToGussetPlate)
                    {
                        // Undefined and bracing-to-gusset connections build the level plane as
                        // above. They locate the corner from an outer plane instead of the flange
                        // plane, then cut it with this plane through the main beam start with the
                        // main beam UpVector as its normal.
                        GeometricPlane plane = new GeometricPlane(this.connection.mainBeam.StartPoint, this.connection.mainBeam.UpVector);
                        if (rightUp != null)
                        {
                            GeometricPlane stiffenerPlane;
                            if (rightUp.cFlangePlate != null)
                                stiffenerPlane = rightUp.cAlignment == Stiffener.StiffenerAlignment.FlushWithTop ? new GeometricPlane(rightUp.cFlangePlate.StartTopPoint, rightUp.cFlangePlate.UpVector) : (rightUp.cAlignment == Stiffener.StiffenerAlignment.FlushWithBottom ? new GeometricPlane(rightUp.cFlangePlate.StartBottomPoint, rightUp.cFlangePlate.UpVector) : (rightUp.cAlignment == Stiffener.StiffenerAlignment.MeasureFromTop ? new GeometricPlane(this.connection.GetTopIntersectRefPoint(), this.connection.mainBeam.OutVector) : new GeometricPlane(rightUp.cFlangePlate.StartPoint, rightUp.cFlangePlate.UpVector)));
                            else
                                stiffenerPlane = rightUp.cAlignment != Stiffener.StiffenerAlignment.FlushWithTop && rightUp.cAlignment != Stiffener.StiffenerAlignment.MeasureFromTop ? (rightUp.cAlignment != Stiffener.StiffenerAlignment.FlushWithBottom ? new GeometricPlane(this.connection.fillerBeam.StartTopPoint + -0.5 * this.connection.fillerBeam.FlangeThickness * this.connection.fillerBeam.UpVector, this.connection.fillerBeam.UpVector) : new GeometricPlane(this.connection.fillerBeam.StartTopPoint + -this.connection.fillerBeam.FlangeThickness * this.connection.fillerBeam.UpVector, this.connection.fillerBeam.UpVector)) : new GeometricPlane(this.connection.GetTopIntersectRefPoint(), this.connection.mainBeam.OutVector);
                            // A stiffener whose ePosition is UpperFarLeft uses the opposite up
                            // stiffener's outer plane, or, when there is none, a plane half the
                            // web thickness on the minus-RightVector side. Any other position uses
                            // its own outer plane. All these outer planes were set above.
                            Line line = rightUp.ePosition != StiffenerGroup.StiffenerPos.UpperFarLeft ? Intersection.PlaneToPlane(rightUp.cOuterPlane, stiffenerPlane) : (leftUp == null ? Intersection.PlaneToPlane(new GeometricPlane(this.connection.mainBeam.StartPoint + -0.5 * this.connection.mainBeam.WebThickness * this.connection.mainBeam.RightVector, this.connection.mainBeam.RightVector), stiffenerPlane) : Intersection.PlaneToPlane(leftUp.cOuterPlane, stiffenerPlane));
                            Point cornerPoint = Intersection.LineToPlane(line, plane);
                            // The centre plane uses the same alignment offsets as in the
                            // column-flange case.
                            rightUp.cCenterPlane = rightUp.cAlignment != Stiffener.StiffenerAlignment.FlushWithTop && rightUp.cAlignment != Stiffener.StiffenerAlignment.MeasureFromTop ? (rightUp.cAlignment != Stiffener.StiffenerAlignment.FlushWithBottom ? new GeometricPlane(cornerPoint + rightUp.dOffset * this.connection.mainBeam.OutVector, this.connection.mainBeam.OutVector) : new GeometricPlane(cornerPoint + (0.5 * rightUp.dThickness + rightUp.dOffset) * this.connection.mainBeam.OutVector, this.connection.mainBeam.OutVector)) : (rightUp.cAlignment != Stiffener.StiffenerAlignment.MeasureFromTop ? new GeometricPlane(cornerPoint + (-0.5 * rightUp.dThickness + rightUp.dOffset) * this.connection.mainBeam.OutVector, this.connection.mainBeam.OutVector) : new GeometricPlane(cornerPoint + (-0.5 * rightUp.dThickness + rightUp.dOffset) * this.connection.mainBeam.OutVector, this.connection.mainBeam.OutVector));
                        }
                        if (leftUp != null)
                        {
                            GeometricPlane stiffenerPlane;
                            if (leftUp.cFlangePlate != null)
                                stiffenerPlane = leftUp.cAlignment == Stiffener.StiffenerAlignment.FlushWithTop ? new GeometricPlane(leftUp.cFlangePlate.StartTopPoint, leftUp.cFlangePlate.UpVector) : (leftUp.cAlignment == Stiffener.StiffenerAlignment.FlushWithBottom ? new GeometricPlane(leftUp.cFlangePlate.StartBottomPoint, leftUp.cFlangePlate.UpVector) : (leftUp.cAlignment == Stiffener.StiffenerAlignment.MeasureFromTop ? new GeometricPlane(this.connection.GetTopIntersectRefPoint(), this.connection.mainBeam.OutVector) : new GeometricPlane(leftUp.cFlangePlate.StartPoint, leftUp.cFlangePlate.UpVector)));
                            else
                                stiffenerPlane = leftUp.cAlignment != Stiffener.StiffenerAlignment.FlushWithTop && leftUp.cAlignment != Stiffener.StiffenerAlignment.MeasureFromTop ? (leftUp.cAlignment != Stiffener.StiffenerAlignment.FlushWithBottom ? new GeometricPlane(this.connection.fillerBeam.StartTopPoint + -0.5 * this.connection.fillerBeam.FlangeThickness * this.connection.fillerBeam.UpVector, this.connection.fillerBeam.UpVector) : new GeometricPlane(this.connection.fillerBeam.StartTopPoint + -this.connection.fillerBeam.FlangeThickness * this.connection.fillerBeam.UpVector, this.connection.fillerBeam.UpVector)) : new GeometricPlane(this.connection.GetTopIntersectRefPoint(), this.connection.mainBeam.OutVector);
                            // leftUp with ePosition UpperFarLeft uses rightUp's outer plane, or a
                            // plane half the web thickness on the plus-RightVector side when
                            // rightUp is absent.
                            Line line = leftUp.ePosition != StiffenerGroup.StiffenerPos.UpperFarLeft ? Intersection.PlaneToPlane(leftUp.cOuterPlane, stiffenerPlane) : (rightUp == null ? Intersection.PlaneToPlane(new GeometricPlane(this.connection.mainBeam.StartPoint + 0.5 * this.connection.mainBeam.WebThickness * this.connection.mainBeam.RightVector, this.connection.mainBeam.RightVector), stiffenerPlane) : Intersection.PlaneToPlane(rightUp.cOuterPlane, stiffenerPlane));
                            Point cornerPoint = Intersection.LineToPlane(line, plane);
                            leftUp.cCenterPlane = leftUp.cAlignment != Stiffener.StiffenerAlignment.FlushWithTop && leftUp.cAlignment != Stiffener.StiffenerAlignment.MeasureFromTop ? (leftUp.cAlignment != Stiffener.StiffenerAlignment.FlushWithBottom ? new GeometricPlane(cornerPoint + leftUp.dOffset * this.connection.mainBeam.OutVector, this.connection.mainBeam.OutVector) : new GeometricPlane(cornerPoint + (0.5 * leftUp.dThickness + leftUp.dOffset) * this.connection.mainBeam.OutVector, this.connection.mainBeam.OutVector)) : (leftUp.cAlignment != Stiffener.StiffenerAlignment.MeasureFromTop ? new GeometricPlane(cornerPoint + (-0.5 * leftUp.dThickness + leftUp.dOffset) * this.connection.mainBeam.OutVector, this.connection.mainBeam.OutVector) : new GeometricPlane(cornerPoint + (-0.5 * leftUp.dThickness + leftUp.dOffset) * this.connection.mainBeam.OutVector, this.connection.mainBeam.OutVector));
                        }
                        if (rightDown != null)
                        {
                            GeometricPlane stiffenerPlane;
                            if (rightDown.cFlangePlate != null)
                                stiffenerPlane = rightDown.cAlignment == Stiffener.StiffenerAlignment.FlushWithTop ? new GeometricPlane(rightDown.cFlangePlate.StartTopPoint, rightDown.cFlangePlate.UpVector) : (rightDown.cAlignment == Stiffener.StiffenerAlignment.FlushWithBottom ? new GeometricPlane(rightDown.cFlangePlate.StartBottomPoint, rightDown.cFlangePlate.UpVector) : (rightDown.cAlignment == Stiffener.StiffenerAlignment.MeasureFromTop ? new GeometricPlane(this.connection.GetTopIntersectRefPoint(), this.connection.mainBeam.OutVector) : new GeometricPlane(rightDown.cFlangePlate.StartPoint, rightDown.cFlangePlate.UpVector)));
                            else
                                stiffenerPlane = rightDown.cAlignment == Stiffener.StiffenerAlignment.FlushWithTop ? new GeometricPlane(this.connection.fillerBeam.StartBottomPoint + this.connection.fillerBeam.FlangeThickness * this.connection.fillerBeam.UpVector, this.connection.fillerBeam.UpVector) : (rightDown.cAlignment == Stiffener.StiffenerAlignment.FlushWithBottom ? new GeometricPlane(this.connection.fillerBeam.StartBottomPoint, this.connection.fillerBeam.UpVector) : (rightDown.cAlignment == Stiffener.StiffenerAlignment.MeasureFromTop ? new GeometricPlane(this.connection.GetTopIntersectRefPoint(), this.connection.mainBeam.OutVector) : new GeometricPlane(this.connection.fillerBeam.StartBottomPoint + 0.5 * this.connection.fillerBeam.FlangeThickness * this.connection.fillerBeam.UpVector, this.connection.fillerBeam.UpVector)));
                            // Lower stiffeners apply the same rule with LowerFarLeft: rightDown
                            // falls back on leftDown's outer plane, or the minus-side plane at
                            // half the web thickness.
                            Line line = rightDown.ePosition != StiffenerGroup.StiffenerPos.LowerFarLeft ? Intersection.PlaneToPlane(rightDown.cOuterPlane, stiffenerPlane) : (leftDown == null ? Intersection.PlaneToPlane(new GeometricPlane(this.connection.mainBeam.StartPoint + -0.5 * this.connection.mainBeam.WebThickness * this.connection.mainBeam.RightVector, this.connection.mainBeam.RightVector), stiffenerPlane) : Intersection.PlaneToPlane(leftDown.cOuterPlane, stiffenerPlane));
                            Point cornerPoint = Intersection.LineToPlane(line, plane);
                            rightDown.cCenterPlane = rightDown.cAlignment != Stiffener.StiffenerAlignment.FlushWithTop && rightDown.cAlignment != Stiffener.StiffenerAlignment.MeasureFromTop ? (rightDown.cAlignment != Stiffener.StiffenerAlignment.FlushWithBottom ? new GeometricPlane(cornerPoint + rightDown.dOffset * this.connection.mainBeam.OutVector, this.connection.mainBeam.OutVector) : new GeometricPlane(cornerPoint + (0.5 * rightDown.dThickness + rightDown.dOffset) * this.connection.mainBeam.OutVector, this.connection.mainBeam.OutVector)) : (rightDown.cAlignment != Stiffener.StiffenerAlignment.MeasureFromTop ? new GeometricPlane(cornerPoint + (-0.5 * rightDown.dThickness + rightDown.dOffset) * this.connection.mainBeam.OutVector, this.connection.mainBeam.OutVector) : new GeometricPlane(cornerPoint + (-0.5 * rightDown.dThickness + rightDown.dOffset) * this.connection.mainBeam.OutVector, this.connection.mainBeam.OutVector));
                        }
                        if (leftDown != null)
                        {
                            GeometricPlane stiffenerPlane;
                            if (leftDown.cFlangePlate != null)
                                stiffenerPlane = leftDown.cAlignment == Stiffener.StiffenerAlignment.FlushWithTop ? new GeometricPlane(leftDown.cFlangePlate.StartTopPoint, leftDown.cFlangePlate.UpVector) : (leftDown.cAlignment == Stiffener.StiffenerAlignment.FlushWithBottom ? new GeometricPlane(leftDown.cFlangePlate.StartBottomPoint, leftDown.cFlangePlate.UpVector) : (leftDown.cAlignment == Stiffener.StiffenerAlignment.MeasureFromTop ? new GeometricPlane(this.connection.GetTopIntersectRefPoint(), this.connection.mainBeam.OutVector) : new GeometricPlane(leftDown.cFlangePlate.StartPoint, leftDown.cFlangePlate.UpVector)));
                            else
                                stiffenerPlane = leftDown.cAlignment == Stiffener.StiffenerAlignment.FlushWithTop ? new GeometricPlane(this.connection.fillerBeam.StartBottomPoint + this.connection.fillerBeam.FlangeThickness * this.connection.fillerBeam.UpVector, this.connection.fillerBeam.UpVector) : (leftDown.cAlignment == Stiffener.StiffenerAlignment.FlushWithBottom ? new GeometricPlane(this.connection.fillerBeam.StartBottomPoint, this.connection.fillerBeam.UpVector) : (leftDown.cAlignment == Stiffener.StiffenerAlignment.MeasureFromTop ? new GeometricPlane(this.connection.GetTopIntersectRefPoint(), this.connection.mainBeam.OutVector) : new GeometricPlane(this.connection.fillerBeam.StartBottomPoint + 0.5 * this.connection.fillerBeam.FlangeThickness * this.connection.fillerBeam.UpVector, this.connection.fillerBeam.UpVector)));
                            // leftDown with ePosition LowerFarLeft takes rightDown's outer plane,
                            // or the plus-side plane at half the web thickness.
                            Line line = leftDown.ePosition != StiffenerGroup.StiffenerPos.LowerFarLeft ? Intersection.PlaneToPlane(leftDown.cOuterPlane, stiffenerPlane) : (rightDown == null ? Intersection.PlaneToPlane(new GeometricPlane(this.connection.mainBeam.StartPoint + 0.5 * this.connection.mainBeam.WebThickness * this.connection.mainBeam.RightVector, this.connection.mainBeam.RightVector), stiffenerPlane) : Intersection.PlaneToPlane(rightDown.cOuterPlane, stiffenerPlane));
                            Point cornerPoint = Intersection.LineToPlane(line, plane);
                            leftDown.cCenterPlane = leftDown.cAlignment != Stiffener.StiffenerAlignment.FlushWithTop && leftDown.cAlignment != Stiffener.StiffenerAlignment.MeasureFromTop ? (leftDown.cAlignment != Stiffener.StiffenerAlignment.FlushWithBottom ? new GeometricPlane(cornerPoint + leftDown.dOffset * this.connection.mainBeam.OutVector, this.connection.mainBeam.OutVector) : new GeometricPlane(cornerPoint + (0.5 * leftDown.dThickness + leftDown.dOffset) * this.connection.mainBeam.OutVector, this.connection.mainBeam.OutVector)) : (leftDown.cAlignment != Stiffener.StiffenerAlignment.MeasureFromTop ? new GeometricPlane(cornerPoint + (-0.5 * leftDown.dThickness + leftDown.dOffset) * this.connection.mainBeam.OutVector, this.connection.mainBeam.OutVector) : new GeometricPlane(cornerPoint + (-0.5 * leftDown.dThickness + leftDown.dOffset) * this.connection.mainBeam.OutVector, this.connection.mainBeam.OutVector));
                        }
                    }
                }
                // All planes are set by now. Each present stiffener is built with the group's
                // shared clips, in the order rightUp, leftUp, rightDown, leftDown.
                if (rightUp != null)
                    rightUp.MakeStiffener(this.cLeftClip, this.cRightClip);
                if (leftUp != null)
                    leftUp.MakeStiffener(this.cLeftClip, this.cRightClip);
                if (rightDown != null)
                    rightDown.MakeStiffener(this.cLeftClip, this.cRightClip);
                // The last build is guarded by an early return rather than a block; the outcome is
                // the same.
                if (leftDown == null)
                    return;
                leftDown.MakeStiffener(this.cLeftClip, this.cRightClip);
            }
        }

        /// <summary>
        /// Stiffener positions. The constructor assigns only the first four values, and
        /// OppositeShearPlate is not used anywhere in this class.
        /// </summary>
        public enum StiffenerPos
        {
            UpperCloseRight = 0,
            UpperFarLeft = 1,
            LowerCloseRight = 2,
            LowerFarLeft = 3,
            OppositeShearPlate = 4,
        }
    }
}
