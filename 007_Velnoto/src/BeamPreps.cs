/*
 * Prepares the end of a filler beam where it meets a main member in a Tekla Structures model. The
 * constructor reads setback, cut behaviour, cope, burn-flush, flange-cope and clip settings from a
 * JSON object, and it cuts any lifting slot straight away. Later calls turn the remaining settings
 * into fittings and cut parts on the filler beam. DoBeamPreps runs the usual order: CutOffBeam
 * fixes the end cut, cCutPlane and oPart, then DoCoping notches the flanges, DoDirectWeld passes
 * the cut plane to the direct-weld object, and BurnFlush and ClipFlanges trim flange corners
 * against that plane. SetGeometry caches one surface frame per instance and GetSetbackPoint builds
 * on it, so every cut shares those vectors; LoadDirectWeld must run before CutOffBeam for the
 * stiffener-based path to apply.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.Remoting.Activation;
using System.Text;
using Velnoto.json;
using Tekla.Structures;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using Tekla.Structures.Model.UI;
using Beam = Tekla.Structures.Model.Beam;
using CoordinateSystem = Tekla.Structures.Geometry3d.CoordinateSystem;
using Point = Tekla.Structures.Geometry3d.Point;
using Polygon = Tekla.Structures.Model.Polygon;
using Tekla.Structures.Model.Operations;

namespace Velnoto
{
    /// <summary>
    /// One instance holds the prep settings of one connection and carries geometry from call to
    /// call: the cached vectors from SetGeometry, cSetbackPoint and backPlane from GetSetbackPoint,
    /// and cCutPlane and oPart from CutOffBeam. Several methods write these shared fields, and
    /// CutOffBeam can also overwrite eSlopeCut and eSkewCut, so the order in which callers invoke
    /// the methods changes the cuts that later methods produce.
    /// </summary>
    public class BeamPreps
    {
        /// <summary>
        /// Set to true by DoBeamPreps, and by CutOffIBeam through the connection's cBeamPreps
        /// reference, once the end cut is in place; inside this class it is only written, never
        /// read.
        /// </summary>
        public bool bBeamPrepsDone;
        /// <summary>
        /// Distance of the end cut from the intersection line. It is read from setback_centerline
        /// and replaced by setback when that reads as 0.0. GetSetbackPoint adds mainSpace to it,
        /// and CutOffIBeam moves its fitting origin along the filler's OutVector by it.
        /// </summary>
        public double dSetback;

        /// <summary>
        /// Plane last built by GetSetbackPoint: it passes through the setback distance and has
        /// cStraightOutVector as its normal. It is kept public so callers can read the plane that
        /// the latest setback point lies on.
        /// </summary>
        public GeometricPlane backPlane;

        /// <summary>
        /// Plan-view behaviour of the end cut on a skewed connection. The constructor maps unknown
        /// skew_cut text to SquareToFiller, and CutOffBeam forces FollowMain whenever a direct weld
        /// exists. That forced value stays in the field and steers later calls.
        /// </summary>
        public SkewedBehavior eSkewCut;
        /// <summary>
        /// Set to SquareToFiller only by that exact slope_cut text; any other value gives
        /// SquareToMain. On the direct-weld path CutOffBeam overwrites it with SquareToMain, and
        /// DoCoping and GetSetbackPoint then see the new value.
        /// </summary>
        public SlopedBehavior eSlopeCut;
        /// <summary>
        /// The cope-slope settings keep this SquareToFiller initializer when the JSON text matches
        /// neither known name, because the constructor assigns them only on an exact match.
        /// </summary>
        public SlopedBehavior eTopCopeSloped = SlopedBehavior.SquareToFiller;
        public SlopedBehavior eBottomCopeSloped = SlopedBehavior.SquareToFiller;
        /// <summary>
        /// The skewed-cope settings are always reassigned by the constructor. Its final else also
        /// picks SquareToFiller, so this initial value is only what the field holds before the
        /// constructor finishes.
        /// </summary>
        public SkewedBehavior eTopCopeSkewedBehavior = SkewedBehavior.SquareToFiller;
        public SkewedBehavior eBottomCopeSkewedBehavior = SkewedBehavior.SquareToFiller;
        /// <summary>
        /// Cope sizes. DoCoping handles a cope only when its depth is positive and its length is
        /// not negative. Most of its contours also need a positive length; the FollowMainBeforeWeb
        /// flange band is the exception.
        /// </summary>
        public double dTopCopeLength;
        public double dTopCopeDepth;
        public double dBottomCopeLength;
        public double dBottomCopeDepth;
        /// <summary>
        /// Radii of the rounding chamfer that DoCoping puts on the re-entrant first corner of each
        /// main cope contour; the other contour points carry no chamfer.
        /// </summary>
        public double dTopCopeRadius;
        public double dBottomCopeRadius;
        /// <summary>
        /// Rounding radius that CopeFlanges puts on the first point of every flange-cope contour.
        /// </summary>
        public double dChamferRadius = Constants.CHAMFER_RADIUS;

        /// <summary>
        /// Burn-flush distances, one per flange corner, measured ahead of the cut plane along the
        /// filler's OutVector. BurnFlush cuts a corner only when its value is positive, and it
        /// returns at once when none of the four is positive.
        /// </summary>
        public double dBurnedFlushTopRight;
        public double dBurnedFlushTopLeft;
        public double dBurnedFlushBottomRight;
        public double dBurnedFlushBottomLeft;

        /// <summary>
        /// Raw direct_weld_id_ JSON value. It is held here until LoadDirectWeld can pair it with a
        /// stiffener group, because DirectWeld needs that group to be built.
        /// </summary>
        private JsonNamedValue jDirectWeldObj;
        /// <summary>
        /// Null unless LoadDirectWeld found a direct_weld_id_ entry. When it is set, CutOffBeam
        /// takes its cut position from the stiffeners and forces the slope and skew settings, and
        /// DoDirectWeld does its welding.
        /// </summary>
        public DirectWeld cDirectWeld;
        /// <summary>
        /// Id read from the JSON; every LogError call after construction passes it so that logged
        /// failures point back to this prep.
        /// </summary>
        public int iId;

        /// <summary>
        /// Flange-cope length and width for each corner. CopeFlanges treats a corner as active when
        /// length times width is positive, and it skips the whole method when no corner is active.
        /// </summary>
        public double dFlangeTopRightLength;
        public double dFlangeTopRightWidth;
        public double dFlangeTopLeftLength;
        public double dFlangeTopLeftWidth;
        public double dFlangeBottomRightLength;
        public double dFlangeBottomRightWidth;
        public double dFlangeBottomLeftLength;
        public double dFlangeBottomLeftWidth;

        /// <summary>
        /// Plane of the end cut. Only CutOffBeam sets it, so it stays null until that call.
        /// GetSetbackPlane returns it, and BurnFlush, CopeFlanges, ClipFlanges and DoDirectWeld
        /// measure from it.
        /// </summary>
        public GeometricPlane cCutPlane;
        /// <summary>
        /// The last fitting that CutOffBeam inserted; Part() returns it. It stays null if no
        /// fitting branch runs for the current slope and skew combination.
        /// </summary>
        public ModelObject oPart;

        /// <summary>
        /// Owning connection. It supplies both beams, the skew and slope angles and flags, the
        /// intersection planes, the main-member axes, the raw JSON and the error log.
        /// </summary>
        Connection cConnection;

        /// <summary>
        /// Optional flange clips. Each one stays null when its *_flange_clipping_id entry is
        /// absent, and ClipFlanges skips any null clip.
        /// </summary>
        public Clip cTopRightClip;
        public Clip cTopLeftClip;
        public Clip cBottomRightClip;
        public Clip cBottomLeftClip;


        /// <summary>
        /// Guard for SetGeometry. Once set to true it is never cleared, so the first filler beam
        /// and intersection plane handed to any method fix the vectors below for the life of the
        /// instance.
        /// </summary>
        bool bGeometrySet;
        /// <summary>
        /// Vertical plane that contains the filler web: it passes through the filler's
        /// StartTopPoint and has the filler's RightVector as its normal.
        /// </summary>
        GeometricPlane cCenterFillerPlane;
        /// <summary>
        /// Unit direction of the line where the web plane meets the intersection plane, turned so
        /// that it lies within 90 degrees of the filler's UpVector; copes measured square to the
        /// main member use it as their depth direction.
        /// </summary>
        Vector cUpSurfaceVector;
        /// <summary>
        /// Unit vector in the intersection plane at right angles to cUpSurfaceVector; skewed
        /// fittings and the K1Value shifts move along it.
        /// </summary>
        Vector cRightSurfaceVector;
        /// <summary>
        /// Unit vector square to both cUpSurfaceVector and the filler's RightVector. Setbacks and
        /// cope lengths are measured along it, and it is the normal of the back plane.
        /// </summary>
        Vector cStraightOutVector;
        /// <summary>
        /// Line where the web plane meets the intersection plane. GetSetbackPoint projects the
        /// filler's start top point onto it to anchor the back plane.
        /// </summary>
        Line cCenterIntersectLine;
        /// <summary>
        /// Point on the back plane chosen by GetSetbackPoint. It lies on the top edge, the bottom
        /// edge or a cope line, depending on the slope, the cope sizes and the cope behaviour.
        /// </summary>
        Point cSetbackPoint;
        

        /// <summary>
        /// Reads every setting from the beam-prep JSON object. A null or non-object value is logged
        /// with id −1, because iId has not been read yet, and raises VelnotoException. Clips are
        /// created only for entries that exist. A slot entry is cut during construction through
        /// DoSlots, so the connection's fillerBeam, mainBeam and IntersectPlane must already be
        /// valid when this constructor runs.
        /// </summary>
        public BeamPreps(Connection conn, JsonNamedValue jBeamPrepsObj)
        {
            cConnection = conn;

            if (jBeamPrepsObj == null || jBeamPrepsObj.Type != JValueType.jobject)
            {
                string strErr = string.Format(CultureInfo.InvariantCulture, "Beam preps object improperly formatted in component.");
                cConnection.LogError(strErr, Log.ErrLevel.Error, Log.PartType.BeamPrep, -1);
                throw new VelnotoException();
            }

            iId = jBeamPrepsObj.GetInt(@"id");
            dSetback = jBeamPrepsObj.GetDouble(@"setback_centerline");
            // Falls back to the setback key only when setback_centerline reads as exactly 0.0, so
            // an explicit zero centerline setback also takes the fallback value.
            if (dSetback == 0.0)
            {
                dSetback = jBeamPrepsObj.GetDouble(@"setback");
            }
            string strSkew = jBeamPrepsObj.GetString(@"skew_cut");

            // Exact, case-sensitive string matches. Any other text, including an empty string,
            // leaves the skew cut at SquareToFiller.
            if (strSkew == @"FollowMain")
            {
                eSkewCut = SkewedBehavior.FollowMain;
            }
            else if (strSkew == @"FollowMainThruWeb")
            {
                eSkewCut = SkewedBehavior.FollowMainThruWeb;
            }
            else if (strSkew == @"FollowMainBeforeWeb")
            {
                eSkewCut = SkewedBehavior.FollowMainBeforeWeb;
            }
            else
            {
                eSkewCut = SkewedBehavior.SquareToFiller;
            }
            // Only the exact text SquareToFiller selects a filler-square slope cut; every other
            // value, unknown ones included, is treated as SquareToMain.
            string strSlope = jBeamPrepsObj.GetString(@"slope_cut");
            if (strSlope == @"SquareToFiller")
            {
                eSlopeCut = SlopedBehavior.SquareToFiller;
            }
            else
            {
                eSlopeCut = SlopedBehavior.SquareToMain;
            }
            dTopCopeRadius = jBeamPrepsObj.GetDouble(@"top_cope_corner_radius");
            dBottomCopeRadius = jBeamPrepsObj.GetDouble(@"bottom_cope_corner_radius");
            dTopCopeLength = jBeamPrepsObj.GetDouble(@"top_cope_length");
            dTopCopeDepth = jBeamPrepsObj.GetDouble(@"top_cope_depth");
            dBottomCopeLength = jBeamPrepsObj.GetDouble(@"bottom_cope_length");
            dBottomCopeDepth = jBeamPrepsObj.GetDouble(@"bottom_cope_depth");
            // Unlike the skew settings, an unmatched value here assigns nothing, so the field
            // keeps its SquareToFiller initializer.
            string strTopSloped = jBeamPrepsObj.GetString(@"top_cope_sloped");
            if (strTopSloped == @"SquareToMain")
            {
                eTopCopeSloped = SlopedBehavior.SquareToMain;
            }
            else if (strTopSloped == @"SquareToFiller")
            {
                eTopCopeSloped = SlopedBehavior.SquareToFiller;
            }
            // The bottom-cope slope follows the same rule: only the two exact names change the
            // field, and anything else keeps SquareToFiller.
            string strBotSkewType = jBeamPrepsObj.GetString(@"bottom_cope_sloped");
            if (strBotSkewType == @"SquareToMain")
            {
                eBottomCopeSloped = SlopedBehavior.SquareToMain;
            }
            else if (strBotSkewType == @"SquareToFiller")
            {
                eBottomCopeSloped = SlopedBehavior.SquareToFiller;
            }
            // Same four-way mapping as skew_cut, with SquareToFiller as the fallback for unknown
            // text; the bottom-cope setting below repeats it.
            string strTopCopeSkewed = jBeamPrepsObj.GetString(@"top_cope_skewed");
            if (strTopCopeSkewed == @"FollowMain")
            {
                eTopCopeSkewedBehavior = SkewedBehavior.FollowMain;
            }
            else if (strTopCopeSkewed == @"FollowMainBeforeWeb")
            {
                eTopCopeSkewedBehavior = SkewedBehavior.FollowMainBeforeWeb;
            }
            else if (strTopCopeSkewed == @"FollowMainThruWeb")
            {
                eTopCopeSkewedBehavior = SkewedBehavior.FollowMainThruWeb;
            }
            else
            {
                eTopCopeSkewedBehavior = SkewedBehavior.SquareToFiller;
            }
            string strBotCopeSkewed = jBeamPrepsObj.GetString(@"bottom_cope_skewed");
            if (strBotCopeSkewed == @"FollowMain")
            {
                eBottomCopeSkewedBehavior = SkewedBehavior.FollowMain;
            }
            else if (strBotCopeSkewed == @"FollowMainBeforeWeb")
            {
                eBottomCopeSkewedBehavior = SkewedBehavior.FollowMainBeforeWeb;
            }
            else if (strBotCopeSkewed == @"FollowMainThruWeb")
            {
                eBottomCopeSkewedBehavior = SkewedBehavior.FollowMainThruWeb;
            }
            else
            {
                eBottomCopeSkewedBehavior = SkewedBehavior.SquareToFiller;
            }
            dBurnedFlushTopRight = jBeamPrepsObj.GetDouble(@"burned_flush_top_right");
            dBurnedFlushTopLeft = jBeamPrepsObj.GetDouble(@"burned_flush_top_left");
            dBurnedFlushBottomRight = jBeamPrepsObj.GetDouble(@"burned_flush_bottom_right");
            dBurnedFlushBottomLeft = jBeamPrepsObj.GetDouble(@"burned_flush_bottom_left");
            dFlangeTopRightLength = jBeamPrepsObj.GetDouble(@"top_right_length");
            dFlangeTopRightWidth = jBeamPrepsObj.GetDouble(@"top_right_width");
            dFlangeTopLeftLength = jBeamPrepsObj.GetDouble(@"top_left_length");
            dFlangeTopLeftWidth = jBeamPrepsObj.GetDouble(@"top_left_width");
            dFlangeBottomRightLength = jBeamPrepsObj.GetDouble(@"bottom_right_length");
            dFlangeBottomRightWidth = jBeamPrepsObj.GetDouble(@"bottom_right_width");
            dFlangeBottomLeftLength = jBeamPrepsObj.GetDouble(@"bottom_left_length");
            dFlangeBottomLeftWidth = jBeamPrepsObj.GetDouble(@"bottom_left_width");
            // The direct-weld entry is stored but not built yet: DirectWeld needs a
            // StiffenerGroup, which only LoadDirectWeld receives.
            jDirectWeldObj = jBeamPrepsObj.GetNamedValue(@"direct_weld_id_");
            // Each of the four clip entries is optional. When GetNamedValue yields null the
            // matching clip field stays null and ClipFlanges leaves that corner alone.
            JsonNamedValue jClipObj = jBeamPrepsObj.GetNamedValue(@"top_right_flange_clipping_id");
            if (jClipObj != null)
            {
                cTopRightClip = new Clip(jClipObj);
            }
            jClipObj = jBeamPrepsObj.GetNamedValue(@"top_left_flange_clipping_id");
            if (jClipObj != null)
            {
                cTopLeftClip = new Clip(jClipObj);
            }
            jClipObj = jBeamPrepsObj.GetNamedValue(@"bottom_right_flange_clipping_id");
            if (jClipObj != null)
            {
                cBottomRightClip = new Clip(jClipObj);
            }
            jClipObj = jBeamPrepsObj.GetNamedValue(@"bottom_left_flange_clipping_id");
            if (jClipObj != null)
            {
                cBottomLeftClip = new Clip(jClipObj);
            }
            // A slot entry is cut at once during construction rather than later in DoBeamPreps, so
            // it does not depend on the end cut.
            JsonNamedValue jSlotObj = jBeamPrepsObj.GetNamedValue(@"lifting_hole_in_web_slots_id");
            if (jSlotObj != null)
            {
                DoSlots(new Slot(jSlotObj));
            }
        }

        /// <summary>
        /// Cuts a rectangular slot with rounded corners through a web. Its height direction is
        /// whichever of the filler's UpVector or RightVector has the larger global Y component,
        /// turned so that its Y is positive. The rectangle is laid out from the point where the
        /// filler centerline meets cConnection.IntersectPlane. A positive dEdgeOffset cuts the
        /// filler beam; zero or a negative value cuts the main beam instead, each time with that
        /// beam's web thickness plus 2.
        /// </summary>
        public void DoSlots(Slot cSlot)
        {
            double dFillerBeamUpY = cConnection.fillerBeam.UpVector.Y;
            double dFillerBeamRightY = cConnection.fillerBeam.RightVector.Y;

            Vector vUp;
            // Example: UpVector.Y = −0.8 and RightVector.Y = 0.3 gives 0.8 ≥ 0.3. Because −0.8 is
            // not positive, vUp becomes −UpVector. A tie in magnitude also goes to UpVector.
            if (Math.Abs(dFillerBeamUpY) >= Math.Abs(dFillerBeamRightY))
            {
                if (dFillerBeamUpY > 0.0)
                {
                    vUp = cConnection.fillerBeam.UpVector;
                }
                else
                {
                    vUp = -1 * cConnection.fillerBeam.UpVector;
                }
            }
            else
            {
                if (dFillerBeamRightY > 0.0)
                {
                    vUp = cConnection.fillerBeam.RightVector;
                }
                else
                {
                    vUp = -1 * cConnection.fillerBeam.RightVector;
                }
            }

            // The start corner sits dCenterlineOffset − dWidth/2 along vUp and dEdgeOffset −
            // dLength/2 along OutVector, so the two offsets locate the slot centre. Example:
            // offsets 50 and 100 with width 20 and length 60 put the corner 40 up and 70 out. Mid1
            // is then 130 out, Mid2 is 130 out and 60 up, and End is 70 out and 60 up.
            Point ptFillerCutStart = Intersection.LineToPlane(cConnection.fillerBeam.CenterLine, cConnection.IntersectPlane) +
                                    (Point)(vUp * (cSlot.dCenterlineOffset - cSlot.dWidth * 0.5)) +
                                    (Point)(cConnection.fillerBeam.OutVector * (cSlot.dEdgeOffset - cSlot.dLength * 0.5));
            Point ptFillerCutMid1 = ptFillerCutStart + (Point)(cConnection.fillerBeam.OutVector * cSlot.dLength);
            Point ptFillerCutMid2 = ptFillerCutMid1 + (Point)(vUp * cSlot.dWidth);
            Point ptFillerCutEnd = ptFillerCutStart + (Point)(vUp * cSlot.dWidth);

            // All four corners share the same rounding chamfer of dRadius, so every slot end is
            // rounded equally.
            Chamfer cCh = new(cSlot.dRadius, cSlot.dRadius, Chamfer.ChamferTypeEnum.CHAMFER_ROUNDING);
            Contour cFillerBeamCut = new();
            ContourPoint cpFillerStart = new(ptFillerCutStart, cCh);
            ContourPoint cpFillerMid1 = new(ptFillerCutMid1, cCh);
            ContourPoint cpFillerMid2 = new(ptFillerCutMid2, cCh);
            ContourPoint cpFillerEnd = new(ptFillerCutEnd, cCh);
            // The points are added as End, Mid2, Mid1, Start, which traces the rectangle in the
            // reverse of the order in which the points were built.
            cFillerBeamCut.AddContourPoint(cpFillerEnd);
            cFillerBeamCut.AddContourPoint(cpFillerMid2);
            cFillerBeamCut.AddContourPoint(cpFillerMid1);
            cFillerBeamCut.AddContourPoint(cpFillerStart);
            if (cSlot.dEdgeOffset > 0.0)
            {
                VelnotoConnUtils.CutContourPart(cConnection.fillerBeam.Part, cFillerBeamCut, cConnection.fillerBeam.WebThickness + 2.0);
            }
            else
            {
                VelnotoConnUtils.CutContourPart(cConnection.mainBeam.Part, cFillerBeamCut, cConnection.mainBeam.WebThickness + 2.0);
            }
        }

        /// <summary>
        /// Builds the DirectWeld from the stored JSON once the stiffener group exists. Without a
        /// direct_weld_id_ entry it does nothing and cDirectWeld stays null. It must be called
        /// before CutOffBeam and DoDirectWeld, because both test cDirectWeld and DoBeamPreps does
        /// not call this method.
        /// </summary>
        public void LoadDirectWeld(StiffenerGroup stiffenerGroup)
        {
            if (jDirectWeldObj != null)
            {
                cDirectWeld = new DirectWeld(cConnection, jDirectWeldObj, stiffenerGroup);
            }
        }

        /// <summary>
        /// Derives the cached surface frame from the filler beam and the intersection plane. After
        /// the first call it returns at once, so later calls that pass a different beam or plane
        /// still get the vectors computed the first time.
        /// </summary>
        void SetGeometry(QBeam fillerBeam, GeometricPlane intersectionPlane)
        {
            if (bGeometrySet)
            {
                return;
            }
            Point ptCenterFillerPoint = fillerBeam.StartTopPoint;
            cCenterFillerPlane = new GeometricPlane(ptCenterFillerPoint, fillerBeam.RightVector);
            // Where the web plane meets the intersection plane gives the line that runs up the
            // face of the main member within the filler's web plane.
            cCenterIntersectLine = Intersection.PlaneToPlane(cCenterFillerPlane, intersectionPlane);
            cUpSurfaceVector = cCenterIntersectLine.Direction.GetNormal();
            // A line has no fixed sense, so the direction is reversed when it is more than 90
            // degrees from the filler's UpVector. Normalize(-1) rescales the vector to length −1,
            // which reverses it.
            if (cUpSurfaceVector.GetAngleBetween(fillerBeam.UpVector) > Math.PI / 2.0)
            {
                cUpSurfaceVector.Normalize(-1);
            }
            // The cross product of the intersection normal and the up vector lies in the
            // intersection plane, perpendicular to the up direction, and is normalised to unit
            // length.
            cRightSurfaceVector = intersectionPlane.Normal.Cross(cUpSurfaceVector).GetNormal();
            // Up × RightVector is perpendicular to both. GetSetbackPoint and the cope contours
            // measure setbacks and cope lengths along it.
            cStraightOutVector = cUpSurfaceVector.Cross(fillerBeam.RightVector).GetNormal();

            bGeometrySet = true;
        }

        /// <summary>
        /// Inserts the fitting that ends the filler beam, records it in oPart and records its plane
        /// in cCutPlane. With a direct weld the cut position comes from the stiffener outer planes;
        /// without one it comes from GetSetbackPoint, with mainSpace added to the setback. The
        /// fitting's orientation then follows eSlopeCut and eSkewCut, and the FollowMain variants
        /// add a CutPart that trims flange material along the skew. Any failed Insert is logged
        /// with iId and throws VelnotoException.
        /// </summary>
        public void CutOffBeam(QBeam fillerBeam, GeometricPlane intersectionPlane, double mainSpace = 0.0)
        {
            // ptFillerSetback becomes the origin of the main fitting. bMadePlane records that a
            // stiffener or the intersection origin took the place of the setback point, which adds
            // the stiffener fitting and web cut below.
            Point ptFillerSetback = null;
            bool bMadePlane = false;

            if (cDirectWeld != null)
            {
                // The setback point is computed before the slope and skew settings are forced, so
                // it reflects the original eSlopeCut. The forced values stay in the fields and
                // affect DoCoping and any later call.
                GetSetbackPoint(fillerBeam, intersectionPlane);
                eSlopeCut = SlopedBehavior.SquareToMain;
                eSkewCut = SkewedBehavior.FollowMain;
                Stiffener topStiff = cDirectWeld.TopStiffener();
                Stiffener bottomStiff = cDirectWeld.BottomStiffener();
                // When the direct weld has neither stiffener, the cut is placed at the
                // intersection plane's origin.
                if (topStiff == null && bottomStiff == null)
                {
                    ptFillerSetback = intersectionPlane.Origin;
                    bMadePlane = true;
                }
                else
                {
                    if (topStiff != null)
                    {
                        // A stiffener whose outer-plane origin lies on or ahead of the setback
                        // point along the intersection normal (dot ≥ 0) keeps the setback point.
                        // One behind it moves the cut to the stiffener and requests the extra
                        // fitting.
                        Vector vFiller = new Vector(topStiff.cOuterPlane.Origin - cSetbackPoint);
                        if (intersectionPlane.Normal.Dot(vFiller) >= 0)
                        {
                            ptFillerSetback = cSetbackPoint;
                        }
                        else
                        {
                            ptFillerSetback = topStiff.cOuterPlane.Origin;
                            bMadePlane = true;
                        }
                    }
                    // The bottom stiffener is checked after the top one, so it decides
                    // ptFillerSetback when both exist. bMadePlane stays true once either stiffener
                    // set it.
                    if (bottomStiff != null)
                    {
                        Vector vFiller = new Vector(bottomStiff.cOuterPlane.Origin - cSetbackPoint);
                        if (intersectionPlane.Normal.Dot(vFiller) >= 0)
                        {
                            ptFillerSetback = cSetbackPoint;
                        }
                        else
                        {
                            ptFillerSetback = bottomStiff.cOuterPlane.Origin;
                            bMadePlane = true;
                        }
                    }
                }
            }
            else
            {
                GetSetbackPoint(fillerBeam, intersectionPlane, mainSpace);
                ptFillerSetback = cSetbackPoint;
            }
            Fitting fDummy;
            // Stiffener or origin case: first a fitting in the intersection orientation, then a
            // web cut back to the setback between the direct weld's hole positions.
            if (bMadePlane)
            {
                oPart = new Fitting();
                oPart = (Fitting)oPart;
                // The fitting plane passes through intersectionPlane.Origin and is spanned by
                // cRightSurfaceVector and cUpSurfaceVector. Its origin is where the filler
                // centerline crosses that plane.
                Point ptCutPoint = Intersection.LineToPlane(fillerBeam.CenterLine, new GeometricPlane(intersectionPlane.Origin, cRightSurfaceVector, cUpSurfaceVector));
                ((Fitting)oPart).Plane = new Plane();
                ((Fitting)oPart).Plane.Origin = ptCutPoint;
                ((Fitting)oPart).Plane.AxisY = cUpSurfaceVector * 500;
                ((Fitting)oPart).Plane.AxisX = cRightSurfaceVector * 500;
                ((Fitting)oPart).Father = fillerBeam.Part;
                // This value is replaced a few lines below by the plane of the web cut.
                cCutPlane = intersectionPlane;
                // Insert returns false when the model rejects the fitting; the failure is logged
                // with iId and VelnotoException stops the whole prep.
                if (!((Fitting)oPart).Insert())
                {
                    string strErr = string.Format(CultureInfo.InvariantCulture, "Could not Insert() Fitting to cut off filler beam in PrepFillerBeam.");
                    cConnection.LogError(strErr, Log.ErrLevel.Error, Log.PartType.BeamPrep, iId);
                    throw new VelnotoException();
                }

                LineSegment lsCutLine = new();
                // The two lines run along the filler: one sits below the top flange by
                // dTopHoleDownPos, the other above the bottom flange by dBottomHoleUpPos. Their
                // crossings with the back plane bound the web cut.
                Line lFillerCenterLine = new(fillerBeam.StartTopPoint - fillerBeam.UpVector * (fillerBeam.FlangeThickness + cDirectWeld.dTopHoleDownPos), fillerBeam.OutVector);
                Line lFillerBottomLine = new(fillerBeam.StartBottomPoint + fillerBeam.UpVector * (fillerBeam.FlangeThickness + cDirectWeld.dBottomHoleUpPos), fillerBeam.OutVector);
                // This plane has the same normal as the one GetSetbackPoint built and contains
                // cSetbackPoint, so with no mainSpace it matches backPlane.
                GeometricPlane gCutPlane = new GeometricPlane(cSetbackPoint, cStraightOutVector);

                lsCutLine.Point1 = Intersection.LineToPlane(lFillerCenterLine, gCutPlane);
                lsCutLine.Point2 = Intersection.LineToPlane(lFillerBottomLine, gCutPlane);
                Vector vCutOffDir;
                double dOffset;
                // Filler-square, unskewed or BeforeWeb: the web is cut back along
                // −cStraightOutVector by at least one web thickness. Example: web 10, setback 12
                // and skew 30° give 12 + 0.5 × 0.5 × 10 = 14.5, which is larger than 10, so the
                // offset is 14.5.
                if ((eSkewCut == SkewedBehavior.SquareToFiller) || (!cConnection.bSkewed) ||
                    (eSkewCut == SkewedBehavior.FollowMainBeforeWeb))
                {
                    dOffset = Math.Max(fillerBeam.WebThickness,
                        dSetback + Math.Abs(Math.Sin(cConnection.dSkew)) * 0.5 * fillerBeam.WebThickness);
                    vCutOffDir = -1 * cStraightOutVector;
                }
                else
                {
                    // Skew-following case: the web is cut along −intersection normal. Example:
                    // setback 12, skew 30° (sin 0.5) and web 10 give 2 × 12 × 0.5 + 10 × √1.25 ≈
                    // 23.18, which is larger than 12.
                    double dSkewSin = Math.Abs(Math.Sin(cConnection.dSkew));
                    dOffset = Math.Max(dSetback,
                        2 * dSetback * dSkewSin + fillerBeam.WebThickness * Math.Sqrt(1 + dSkewSin * dSkewSin));
                    vCutOffDir = -1 * intersectionPlane.Normal;
                }

                VelnotoConnUtils.CutPart(fillerBeam.Part, lsCutLine, vCutOffDir, dOffset, 2.0);
                // The recorded plane passes through the upper end of the web-cut segment and has
                // the cut direction as its normal.
                cCutPlane = new GeometricPlane(lsCutLine.Point1, vCutOffDir);
            }
            // On the direct-weld path eSlopeCut is SquareToMain here and eSkewCut is FollowMain,
            // so one of the two fittings below runs and replaces the oPart and cCutPlane set
            // above.
            Fitting fSquareCut = null;
            // SquareToMain: the fitting planes contain cUpSurfaceVector, the upward direction
            // along the main member's face, so the end stays square to the main member in
            // elevation.
            if (eSlopeCut == SlopedBehavior.SquareToMain)
            {
                // Filler-square, unskewed or BeforeWeb: the fitting is spanned by the filler's
                // RightVector and cUpSurfaceVector, with its origin where the filler centerline
                // crosses that plane through ptFillerSetback.
                if ((eSkewCut == SkewedBehavior.SquareToFiller) || (!cConnection.bSkewed) ||
                    (eSkewCut == SkewedBehavior.FollowMainBeforeWeb))
                {
                    Point ptCutPoint = Intersection.LineToPlane(fillerBeam.CenterLine,
                        new GeometricPlane(ptFillerSetback, fillerBeam.RightVector, cUpSurfaceVector));
                    fSquareCut = new Fitting();
                    fSquareCut.Plane = new Plane();
                    fSquareCut.Plane.Origin = ptCutPoint;
                    fSquareCut.Plane.AxisY = cUpSurfaceVector * 500;
                    fSquareCut.Plane.AxisX = fillerBeam.RightVector * 500;
                    fSquareCut.Father = fillerBeam.Part;
                    if (!fSquareCut.Insert())
                    {
                        string strErr = string.Format(CultureInfo.InvariantCulture,
                            "Could not Insert() Fitting to cut off filler beam in PrepFillerBeam.");
                        cConnection.LogError(strErr, Log.ErrLevel.Error, Log.PartType.BeamPrep, iId);
                        throw new VelnotoException();
                    }

                    oPart = fSquareCut;
                    // The stored plane has cStraightOutVector as its normal; BurnFlush,
                    // CopeFlanges and ClipFlanges later intersect beam edges with it.
                    cCutPlane = new GeometricPlane(ptFillerSetback, cStraightOutVector);
                }
                else
                {
                    // Skew-following: the X axis up × normal lies along the main member's face, so
                    // the end runs parallel to the intersection plane, and the stored plane takes
                    // that normal.
                    if ((eSkewCut == SkewedBehavior.FollowMain) || (eSkewCut == SkewedBehavior.FollowMainThruWeb))
                    {
                        Point ptCutPoint = Intersection.LineToPlane(fillerBeam.CenterLine,
                            new GeometricPlane(ptFillerSetback, cUpSurfaceVector.Cross(intersectionPlane.Normal),
                                cUpSurfaceVector));
                        fSquareCut = new Fitting();
                        fSquareCut.Plane = new Plane();
                        fSquareCut.Plane.Origin = ptCutPoint;
                        fSquareCut.Plane.AxisY = cUpSurfaceVector * 500;
                        fSquareCut.Plane.AxisX = cUpSurfaceVector.Cross(intersectionPlane.Normal) * 500;
                        fSquareCut.Father = fillerBeam.Part;
                        if (!fSquareCut.Insert())
                        {
                            string strErr = string.Format(CultureInfo.InvariantCulture,
                                "Could not Insert() Fitting to cut off filler beam in PrepFillerBeam.");
                            cConnection.LogError(strErr, Log.ErrLevel.Error, Log.PartType.BeamPrep, iId);
                            throw new VelnotoException();
                        }

                        oPart = fSquareCut;
                        cCutPlane = new GeometricPlane(ptFillerSetback, intersectionPlane.Normal);
                    }
                }
                // FollowMainBeforeWeb keeps the square fitting and adds a cut on one side that
                // trims flange material along the skew. It starts K1Value from the web centre, on
                // the side given by the sign of dSkew.
                if ((cConnection.bSkewed) && (eSkewCut == SkewedBehavior.FollowMainBeforeWeb))
                {
                    Point ptPlanePoint;
                    // The sign of dSkew picks the side. Example: width 200, K1Value 25 and skew
                    // 30° move the point 25 along RightVector and 0.25 × 150 / 0.866 ≈ 43.3 along
                    // cRightSurfaceVector.
                    if (cConnection.dSkew > 0.0)
                    {
                        ptPlanePoint = ptFillerSetback + fillerBeam.K1Value * fillerBeam.RightVector +
                                       (Point)(cRightSurfaceVector * (0.25 * (fillerBeam.BeamWidth - 2 * fillerBeam.K1Value) / Math.Cos(cConnection.dSkew)));
                    }
                    else
                    {
                        // Negative skew: the same distances taken with the opposite sign,
                        // mirroring the point onto the other flange half.
                        ptPlanePoint = ptFillerSetback + -fillerBeam.K1Value * fillerBeam.RightVector +
                                       (Point)(cRightSurfaceVector * (-0.25 * (fillerBeam.BeamWidth - 2 * fillerBeam.K1Value) / Math.Cos(cConnection.dSkew)));
                    }

                    Line lFillerCenterLine = new(ptPlanePoint, cUpSurfaceVector);
                    // The top and bottom planes are pushed apart by the height change across the
                    // flange width on a member that is both skewed and sloped, so the cut segment
                    // covers the full depth. Example: width 200, skew 45° (tan 1) and a slope with
                    // tan 0.1 give 200 × 1 × 0.1 = 20.
                    double dHeightJump = Math.Abs(fillerBeam.BeamWidth * Math.Tan(cConnection.dSkew) * Math.Tan(cConnection.dSlope));
                    GeometricPlane gFillerTopPlane = new GeometricPlane(fillerBeam.StartTopPoint + (Point) (dHeightJump * cUpSurfaceVector),
                        fillerBeam.UpVector); //up is up
                    GeometricPlane gFillerBottomPlane = new GeometricPlane(fillerBeam.StartBottomPoint + (Point) (-dHeightJump * cUpSurfaceVector),
                        fillerBeam.UpVector);

                    // The segment runs along cUpSurfaceVector from the widened bottom plane to the
                    // widened top plane, through ptPlanePoint.
                    LineSegment lsCutLine = new LineSegment(Intersection.LineToPlane(lFillerCenterLine, gFillerBottomPlane),
                        Intersection.LineToPlane(lFillerCenterLine, gFillerTopPlane));

                    // The cut runs along −intersection normal over half the width divided by
                    // cos(skew): 100 / 0.866 ≈ 115.5 for width 200 at 30°.
                    VelnotoConnUtils.CutPart(fillerBeam.Part, lsCutLine, -1 * intersectionPlane.Normal,
                        fillerBeam.BeamWidth * 0.5 / Math.Cos(cConnection.dSkew), 2.0);
                }
                else
                {
                    // FollowMainThruWeb: after the skew-following fitting above, a further cut
                    // goes back along −cStraightOutVector.
                    if ((cConnection.bSkewed) && (eSkewCut == SkewedBehavior.FollowMainThruWeb))
                    {
                        Point ptPlanePoint;
                        if (cConnection.dSkew > 0.0)
                        {
                            // The point lies K1Value/cos(skew) along cRightSurfaceVector and a
                            // quarter of (width − 2·K1Value) along RightVector, with signs
                            // opposite to the BeforeWeb case for the same skew sign.
                            ptPlanePoint = ptFillerSetback + (Point)(-fillerBeam.K1Value / Math.Cos(cConnection.dSkew) * cRightSurfaceVector) +
                                           (Point)(fillerBeam.RightVector * (-0.25 * (fillerBeam.BeamWidth - 2 * fillerBeam.K1Value)));
                        }
                        else
                        {
                            ptPlanePoint = ptFillerSetback + (Point)(fillerBeam.K1Value / Math.Cos(cConnection.dSkew) * cRightSurfaceVector) +
                                           (Point)(fillerBeam.RightVector * (0.25 * (fillerBeam.BeamWidth - 2 * fillerBeam.K1Value)));
                        }
                             
                        Line lFillerCenterLine = new(ptPlanePoint, cUpSurfaceVector);
                        double dHeightJump = Math.Abs(fillerBeam.BeamWidth * Math.Tan(cConnection.dSkew) * Math.Tan(cConnection.dSlope));
                        GeometricPlane gFillerTopPlane = new GeometricPlane(fillerBeam.StartTopPoint + (Point) (dHeightJump * cUpSurfaceVector),
                            fillerBeam.UpVector); //up is up
                        GeometricPlane gFillerBottomPlane = new GeometricPlane(fillerBeam.StartBottomPoint + (Point) (-dHeightJump * cUpSurfaceVector),
                            fillerBeam.UpVector);
                        
                        LineSegment lsCutLine = new LineSegment(Intersection.LineToPlane(lFillerCenterLine, gFillerBottomPlane),
                            Intersection.LineToPlane(lFillerCenterLine, gFillerTopPlane));

                        // The extent grows with both angles. Example: width 200, skew 45° and
                        // slope 0 give 200 × 2 × 1 = 400, halved to 200 in the call.
                        double dCutOffSize =
                            fillerBeam.BeamWidth * (1.0 + Math.Abs(Math.Tan(cConnection.dSkew))) *
                            (1.0 + Math.Abs(Math.Tan(cConnection.dSlope)));

                        VelnotoConnUtils.CutPart(fillerBeam.Part, lsCutLine, -1 * cStraightOutVector,
                            dCutOffSize * 0.5, 2.0);
                    }
                }
            }
            else
            {
                // SquareToFiller slope: the fittings use the filler's own UpVector, so the end
                // stays square to the filler in elevation.
                if ((eSkewCut == SkewedBehavior.SquareToFiller) || (!cConnection.bSkewed) ||
                    (eSkewCut == SkewedBehavior.FollowMainBeforeWeb))
                {
                    // The plane through ptFillerSetback is spanned by the filler's UpVector and
                    // RightVector, a cut fully square to the filler; cCutPlane takes the filler's
                    // OutVector as its normal.
                    fDummy = new Fitting();
                    fDummy.Plane = new Plane();
                    fDummy.Plane.Origin = ptFillerSetback;
                    fDummy.Plane.AxisY = fillerBeam.UpVector * 500;
                    fDummy.Plane.AxisX = fillerBeam.RightVector * 500;
                    fDummy.Father = fillerBeam.Part;
                    if (!fDummy.Insert())
                    {
                        string strErr = string.Format(CultureInfo.InvariantCulture,
                            "Could not Insert() Fitting to cut off filler beam in PrepFillerBeam.");
                        cConnection.LogError(strErr, Log.ErrLevel.Error, Log.PartType.BeamPrep, iId);
                        throw new VelnotoException();
                    }

                    oPart = fDummy;
                    cCutPlane = new GeometricPlane(ptFillerSetback, fillerBeam.OutVector);
                }
                else
                {
                    // Skew-following: the X axis lies along the main member's face and the Y axis
                    // is the filler's UpVector. The stored normal is UpVector ×
                    // cRightSurfaceVector.
                    if ((eSkewCut == SkewedBehavior.FollowMain) || (eSkewCut == SkewedBehavior.FollowMainThruWeb))
                    {
                        fDummy = new Fitting();
                        fDummy.Plane = new Plane();
                        fDummy.Plane.Origin = ptFillerSetback;
                        fDummy.Plane.AxisY = fillerBeam.UpVector * 500;
                        fDummy.Plane.AxisX = cUpSurfaceVector.Cross(intersectionPlane.Normal) * 500;
                        fDummy.Father = fillerBeam.Part;
                        if (!fDummy.Insert())
                        {
                            string strErr = string.Format(CultureInfo.InvariantCulture,
                                "Could not Insert() Fitting to cut off filler beam in PrepFillerBeam.");
                            cConnection.LogError(strErr, Log.ErrLevel.Error, Log.PartType.BeamPrep, iId);
                            throw new VelnotoException();
                        }

                        oPart = fDummy;
                        cCutPlane = new GeometricPlane(ptFillerSetback, fillerBeam.UpVector.Cross(cRightSurfaceVector));
                    }
                }
                // BeforeWeb trim as in the SquareToMain branch, but the segment is vertical along
                // the filler's UpVector between the unshifted top and bottom planes, and the cut
                // direction is cRightSurfaceVector × UpVector.
                if ((cConnection.bSkewed) && (eSkewCut == SkewedBehavior.FollowMainBeforeWeb))
                {
                    Point ptPlanePoint;
                    if (cConnection.dSkew > 0.0)
                    {
                        ptPlanePoint = ptFillerSetback + fillerBeam.K1Value * fillerBeam.RightVector +
                                       (Point)(cRightSurfaceVector * (0.25 * (fillerBeam.BeamWidth - 2 * fillerBeam.K1Value) / Math.Cos(cConnection.dSkew)));
                    }
                    else
                    {
                        ptPlanePoint = ptFillerSetback + -fillerBeam.K1Value * fillerBeam.RightVector +
                                       (Point)(cRightSurfaceVector * (-0.25 * (fillerBeam.BeamWidth - 2 * fillerBeam.K1Value) / Math.Cos(cConnection.dSkew)));
                    }

                    Line lCenterLine = new Line(ptPlanePoint, fillerBeam.UpVector);
                    GeometricPlane gFillerTopPlane = new GeometricPlane(fillerBeam.StartTopPoint, fillerBeam.UpVector); //up is up
                    GeometricPlane gFillerBottomPlane = new GeometricPlane(fillerBeam.StartBottomPoint, fillerBeam.UpVector);

                    LineSegment lsCutLine = new LineSegment(Intersection.LineToPlane(lCenterLine, gFillerBottomPlane),
                        Intersection.LineToPlane(lCenterLine, gFillerTopPlane));

                    VelnotoConnUtils.CutPart(fillerBeam.Part, lsCutLine, cRightSurfaceVector.Cross(fillerBeam.UpVector),
                        fillerBeam.BeamWidth * 0.5 / Math.Cos(cConnection.dSkew), 2.0);
                }
                else
                {
                    // ThruWeb trim for filler-square slope: the segment runs along the filler's
                    // UpVector and the cut goes back along −OutVector.
                    if ((cConnection.bSkewed) && (eSkewCut == SkewedBehavior.FollowMainThruWeb))
                    {
                        Point ptPlanePoint;
                        if (cConnection.dSkew > 0.0)
                        {
                            ptPlanePoint = ptFillerSetback + (Point)(-fillerBeam.K1Value / Math.Cos(cConnection.dSkew) * cRightSurfaceVector) +
                                           (Point)(fillerBeam.RightVector * (-0.25 * (fillerBeam.BeamWidth - 2 * fillerBeam.K1Value)));
                        }
                        else
                        {
                            ptPlanePoint = ptFillerSetback + (Point)(fillerBeam.K1Value / Math.Cos(cConnection.dSkew) * cRightSurfaceVector) +
                                           (Point)(fillerBeam.RightVector * (0.25 * (fillerBeam.BeamWidth - 2 * fillerBeam.K1Value)));
                        }

                        Line lFillerCenterLine = new(ptPlanePoint, fillerBeam.UpVector);
                        GeometricPlane gFillerTopPlane = new(fillerBeam.StartTopPoint, fillerBeam.UpVector); //up is up
                        GeometricPlane gFillerBottomPlane = new(fillerBeam.StartBottomPoint, fillerBeam.UpVector);

                        LineSegment lsCutLine =
                            new LineSegment(Intersection.LineToPlane(lFillerCenterLine, gFillerBottomPlane),
                                Intersection.LineToPlane(lFillerCenterLine, gFillerTopPlane));
                        double dCutOffSize;
                        // Beyond 45° of skew the extent scales with tan(skew). Example: width 200
                        // at 60° (tan ≈ 1.732) gives 200 × 0.5 × 1.732 ≈ 173.2; at 30° it stays at
                        // 100.
                        if (Math.Abs(cConnection.dSkew) > Math.PI / 4.0)
                        {
                            dCutOffSize = fillerBeam.BeamWidth * 0.5 * Math.Abs(Math.Tan(cConnection.dSkew));
                        }
                        else
                        {
                            dCutOffSize = fillerBeam.BeamWidth * 0.5;
                        }

                        VelnotoConnUtils.CutPart(fillerBeam.Part, lsCutLine, -1.0 * fillerBeam.OutVector, dCutOffSize,
                            2.0);
                    }
                }
            }
        }

        /// <summary>
        /// Ends the filler with a single fitting. It reads the gusset's column type from the
        /// connection JSON, asks the connection for the intersection plane against the main beam,
        /// and places the fitting dSetback beyond the centerline crossing. eSlopeCut chooses
        /// between main-member and filler axes. It then marks the preps done and, if claw angles
        /// are defined, inserts them at the crossing point.
        /// </summary>
        public void CutOffIBeam()
        {
            // The default is ColumnWeb; only a type string containing Column Flange changes it,
            // and the Column Web branch sets the same value again.
            ConnType eGusset = ConnType.ColumnWeb;
            JsonNamedValue jGussetbj = cConnection.jConnObj.GetNamedValue("gusset_id");
            if (jGussetbj != null)
            {
                JsonNamedValue jColumnObj = jGussetbj.GetNamedValue("column_conn");
                if (jColumnObj != null)
                {
                    // Reads type with an empty-string default, so Contains is called on a string
                    // even when the key is absent.
                    string strType = jColumnObj.GetString("type", "", -1);
                    if (strType.Contains("Column Flange"))
                    {
                        eGusset = ConnType.ColumnFlange;
                    }
                    else if (strType.Contains("Column Web"))
                    {
                        eGusset = ConnType.ColumnWeb;
                    }
                }
            }

            GeometricPlane gCutPlane =
                cConnection.GetIntersectionPlane(cConnection.mainBeam, cConnection.fillerBeam.OutVector, eGusset);
            // Where the filler centerline crosses the plane returned by GetIntersectionPlane for
            // the main beam and gusset type.
            Point ptCutPoint = Intersection.LineToPlane(cConnection.fillerBeam.CenterLine, gCutPlane);
            Fitting fSquareCut = new Fitting();
            fSquareCut.Plane = new Plane();
            // The origin moves dSetback along the filler's OutVector from the crossing; with a
            // setback of 12, the fitting sits 12 out from that point.
            Point ptOrigin = ptCutPoint + cConnection.fillerBeam.OutVector * dSetback;
            fSquareCut.Plane.Origin = ptOrigin;
            // SquareToMain uses the connection's UpMain and RightOnMain axes; otherwise the
            // filler's own axes give a cut square to the filler.
            if (eSlopeCut == SlopedBehavior.SquareToMain)
            {
                fSquareCut.Plane.AxisY = cConnection.UpMain * 500;
                fSquareCut.Plane.AxisX = cConnection.RightOnMain * 500;
            }
            else
            {
                fSquareCut.Plane.AxisY = cConnection.fillerBeam.UpVector * 500;
                fSquareCut.Plane.AxisX = cConnection.fillerBeam.RightVector * 500;
            }

            fSquareCut.Father = cConnection.fillerBeam.Part;
            // A failed insert is logged as HSSBeamPrep with iId and throws VelnotoException, so
            // neither the done flag nor the claw angles are reached.
            if (!fSquareCut.Insert())
            {
                string strErr = string.Format(CultureInfo.InvariantCulture,
                    "Could not Insert() Fitting to cut off beam in CutOffHSSBeam.");
                cConnection.LogError(strErr, Log.ErrLevel.Error, Log.PartType.HSSBeamPrep, iId);
                throw new VelnotoException();
            }

            cConnection.cBeamPreps.bBeamPrepsDone = true;

            // The claw angles get ptCutPoint, the crossing before the setback shift, not the
            // fitting origin.
            JsonNamedValue jClawObj = cConnection.jConnObj.GetNamedValue("claw_angles_group_id");
            if (jClawObj != null)
            {
                ClawAngleGroup cClawAngles = new ClawAngleGroup(cConnection, jClawObj);
                cClawAngles.InsertConnection(ptCutPoint);
            }
        }

        /// <summary>
        /// Returns cCutPlane, which is null until CutOffBeam has run; BurnFlush and CopeFlanges
        /// depend on it being set.
        /// </summary>
        public GeometricPlane GetSetbackPlane()
        {
            return cCutPlane;
        }

        /// <summary>
        /// Sets backPlane and cSetbackPoint. The back plane passes through the projection of the
        /// filler's start top point onto the centre intersection line, moved by dSetback +
        /// mainSpace along cStraightOutVector. The point is where a chosen line along the filler
        /// meets that plane: the top edge, a top-cope line, the bottom edge or a bottom-cope line,
        /// depending on the slope sign and cope settings. Each case returns at once.
        /// </summary>
        void GetSetbackPoint(QBeam fillerBeam, GeometricPlane intersectionPlane, double mainSpace = 0.0)
        {
            SetGeometry(fillerBeam, intersectionPlane);

            // Example: setback 12 and mainSpace 3 put the plane 15 along cStraightOutVector from
            // the projected point.
            GeometricPlane gBackPlane = new GeometricPlane(
                Projection.PointToLine(fillerBeam.StartTopPoint, cCenterIntersectLine) +
                (Point)((dSetback + mainSpace) * cStraightOutVector), cStraightOutVector);
            backPlane = gBackPlane;
            // The top edge serves main-square ends, unsloped connections and upward slopes without
            // a complete top cope. Example: upward slope, SquareToFiller and top-cope depth 0 make
            // the third test true, so the top edge is used.
            if (eSlopeCut == SlopedBehavior.SquareToMain || !cConnection.bSloped ||
                (cConnection.dSlope > 0.0 && (dTopCopeDepth <= 0.0 || dTopCopeLength <= 0.0)))
            {
                Line lTopLine = new Line(fillerBeam.StartTopPoint, fillerBeam.EndTopPoint);
                cSetbackPoint = Intersection.LineToPlane(lTopLine, gBackPlane);
                return;
            }

            // Upward slope with a filler-square top cope: the line runs along OutVector,
            // dTopCopeDepth below the top along the filler's UpVector.
            if ((cConnection.dSlope > 0.0) &&
                (eTopCopeSloped == SlopedBehavior.SquareToFiller))
            {
                Line lTopCopeLine = new Line(
                    fillerBeam.StartTopPoint + (Point)(-dTopCopeDepth * fillerBeam.UpVector), fillerBeam.OutVector);
                cSetbackPoint = Intersection.LineToPlane(lTopCopeLine, gBackPlane);
                return;
            }

            // Main-square top cope: the line starts dTopCopeDepth down cUpSurfaceVector and
            // dTopCopeLength back along −cStraightOutVector.
            if ((cConnection.dSlope > 0.0) &&
                (eTopCopeSloped == SlopedBehavior.SquareToMain))
            {
                Line lTopCopeLine = new Line(
                    fillerBeam.StartTopPoint + (Point)(-dTopCopeDepth * cUpSurfaceVector) + (Point)(-dTopCopeLength *
                        cStraightOutVector), fillerBeam.OutVector);
                cSetbackPoint = Intersection.LineToPlane(lTopCopeLine, gBackPlane);
                return;
            }

            // A downward slope without both a bottom-cope depth and a bottom-cope length uses the
            // bottom edge.
            if (cConnection.dSlope < 0.0)
            {
                if ((dBottomCopeDepth <= 0.0) || (dBottomCopeLength <= 0.0))
                {
                    Line lBottomLine = new Line(fillerBeam.StartBottomPoint, fillerBeam.EndBottomPoint);
                    cSetbackPoint = Intersection.LineToPlane(lBottomLine, gBackPlane);
                    return;
                }
            }

            // Downward slope with a filler-square bottom cope: the line runs along OutVector,
            // dBottomCopeDepth above the bottom.
            if (cConnection.dSlope < 0.0 && (eBottomCopeSloped == SlopedBehavior.SquareToFiller))
            {
                Line lBottomCopeLine = new Line(
                    fillerBeam.StartBottomPoint + (Point)(dBottomCopeDepth * fillerBeam.UpVector), fillerBeam.OutVector);
                cSetbackPoint = Intersection.LineToPlane(lBottomCopeLine, gBackPlane);
                return;
            }

            // Main-square bottom cope, mirrored from the top case. When no case matches, for
            // example bSloped set with dSlope exactly 0 under SquareToFiller, cSetbackPoint keeps
            // its previous value.
            if (cConnection.dSlope < 0.0 && (eBottomCopeSloped == SlopedBehavior.SquareToMain))
            {
                Line lBottomCopeLine = new Line(
                    fillerBeam.StartBottomPoint + (Point)(dBottomCopeDepth * cUpSurfaceVector) + (Point)(-dBottomCopeLength *
                        cStraightOutVector), fillerBeam.OutVector);
                cSetbackPoint = Intersection.LineToPlane(lBottomCopeLine, gBackPlane);
                return;
            }
        }

        /// <summary>
        /// Cuts the top cope and then the bottom cope. It first refreshes cSetbackPoint through
        /// GetSetbackPoint with mainSpace 0, then works in a local frame: edge points, up and right
        /// vectors, cope direction, outward vector and the edge planes. For an HSS filler with
        /// isParallelToHeight that frame turns a quarter, so the cope runs across the height and
        /// dCopeMax becomes BeamHeight. Each cope has a SquareToMain and a SquareToFiller form, and
        /// skewed connections add or replace contours according to the skew behaviour.
        /// </summary>
        public void DoCoping(QBeam fillerBeam, GeometricPlane intersectionPlane, bool isParallelToHeight = false)
        {
            GetSetbackPoint(fillerBeam, intersectionPlane);

            Point ptStartTopPoint = new Point(fillerBeam.StartTopPoint);
            Point ptEndTopPoint = new Point(fillerBeam.EndTopPoint);
            Point ptStartBottomPoint = new Point(fillerBeam.StartBottomPoint);
            Point ptEndBottomPoint = new Point(fillerBeam.EndBottomPoint);
            Vector vFillerUp = new Vector(fillerBeam.UpVector);
            Vector vFillerRight = new Vector(fillerBeam.RightVector);
            Vector vFillerCopeDir = new Vector(cUpSurfaceVector);
            Vector vFillerCopeOut = new Vector(cRightSurfaceVector);
            // The top and bottom planes measure dCopeMinus for the BeforeWeb flange bands; the HSS
            // swap replaces them with the right and left planes.
            GeometricPlane gFillerCopeEdgePlane = fillerBeam.TopPlane;
            GeometricPlane gFillerOtherCopeEdgePlane = fillerBeam.BottomPlane;

            // dCopeMax is the cut thickness for the plain contours and the base for the half-width
            // terms in the skewed ones.
            double dCopeMax = fillerBeam.BeamWidth;
            // Only HSS members with isParallelToHeight take the swapped frame. Comparing
            // mainBeam.UpVector with the filler's RightVector picks which side plays the top edge
            // and whether the vectors are negated.
            if (fillerBeam.eBeamType == QBeam.BeamType.HSS & isParallelToHeight)
            {
                if (cConnection.mainBeam.UpVector == fillerBeam.RightVector)
                {
                    ptStartTopPoint = new Point(fillerBeam.StartRightPoint);
                    ptEndTopPoint = new Point(fillerBeam.EndRightPoint);
                    ptStartBottomPoint = new Point(fillerBeam.StartLeftPoint);
                    ptEndBottomPoint = new Point(fillerBeam.EndLeftPoint);
                    vFillerUp = new Vector(fillerBeam.RightVector);
                    vFillerRight = new Vector(fillerBeam.UpVector);
                    vFillerCopeDir = new Vector(cRightSurfaceVector);
                    vFillerCopeOut = new Vector(cUpSurfaceVector);
                    gFillerCopeEdgePlane = fillerBeam.RightPlane;
                    gFillerOtherCopeEdgePlane = fillerBeam.LeftPlane;
                }
                else
                {
                    // In the other orientation the left side becomes the top, and every direction
                    // is negated so that up and out stay consistent.
                    ptStartTopPoint = new Point(fillerBeam.StartLeftPoint);
                    ptEndTopPoint = new Point(fillerBeam.EndLeftPoint);
                    ptStartBottomPoint = new Point(fillerBeam.StartRightPoint);
                    ptEndBottomPoint = new Point(fillerBeam.EndRightPoint);
                    vFillerUp = new Vector(-1 * fillerBeam.RightVector);
                    vFillerRight = new Vector(-1 * fillerBeam.UpVector);
                    vFillerCopeDir = new Vector(-1*cRightSurfaceVector);
                    vFillerCopeOut = new Vector(-1*cUpSurfaceVector);
                    gFillerCopeEdgePlane = fillerBeam.LeftPlane;
                    gFillerOtherCopeEdgePlane = fillerBeam.RightPlane;
                }
                dCopeMax = fillerBeam.BeamHeight;
               
            }

            // Top-cope corners use dTopCopeRadius; the bottom cope later rebuilds this chamfer
            // with its own radius.
            Chamfer cCh = new(dTopCopeRadius, dTopCopeRadius,
                Chamfer.ChamferTypeEnum.CHAMFER_ROUNDING);
            // dExtraCut = 1.0 carries each contour one unit past the flange surface and one unit
            // past the setback, so no sliver is left at the edges.
            double dExtraCut = 1.0;
            double dTotalDepth, dStraightOutDepth;
            // A top cope needs a positive depth and a non-negative length.
            if (dTopCopeDepth > 0.0 && dTopCopeLength >= 0.0)
            {
                if (eTopCopeSloped == SlopedBehavior.SquareToMain)
                {
                    Point ptFirstCut;
                    double dHiddenDepth;
                    // If the end is main-square or the slope is not downward, the corner lies on
                    // the top edge at a plane dTopCopeLength beyond the setback, dropped by the
                    // depth along the cope direction. Otherwise it is found on the depth-offset
                    // cope line at the filler-square setback plane and then shifted out by the
                    // length.
                    if (eSlopeCut == SlopedBehavior.SquareToMain || cConnection.dSlope >= 0.0)
                    {
                        GeometricPlane gCutPlane = new GeometricPlane(
                            cSetbackPoint + (Point)(dTopCopeLength * cStraightOutVector), cStraightOutVector);
                        ptFirstCut = Intersection.LineToPlane(new Line(ptStartTopPoint, ptEndTopPoint), gCutPlane) +
                                     (Point)(vFillerCopeDir * -dTopCopeDepth);
                    }
                    else
                    {
                        GeometricPlane gCutPlane = new GeometricPlane(cSetbackPoint, fillerBeam.OutVector);
                        ptFirstCut = Intersection.LineToPlane(
                            new Line(ptStartTopPoint + (Point)(-dTopCopeDepth * vFillerCopeDir) +
                                     (Point)(-dTopCopeLength * cStraightOutVector), fillerBeam.OutVector), gCutPlane) +
                                     (Point)(dTopCopeLength * cStraightOutVector);
                    }

                    // Depth and run-out depend on the slope. An upward slope keeps the depth; a
                    // downward one adds length × tan(−slope). Example: depth 50, length 100 and
                    // slope −10° (tan ≈ 0.176) give 50 + 17.6 = 67.6, then 68.6 with dExtraCut,
                    // and dHiddenDepth = max(67.6, 100) = 100 before RoundUp.
                    if (cConnection.dSlope >= 0.0)
                    {
                        dTotalDepth = dTopCopeDepth;
                        if (eSlopeCut == SlopedBehavior.SquareToFiller)
                        {
                            // Filler-square ends add depth × sin(slope) to the run-out. Example:
                            // depth 50 and length 100 at 10° (sin ≈ 0.174) give 108.7.
                            dHiddenDepth = Math.Max(dTopCopeDepth, dTopCopeLength + dTopCopeDepth * Math.Sin(cConnection.dSlope));
                            dStraightOutDepth = dTopCopeLength + dTopCopeDepth * Math.Sin(cConnection.dSlope);
                        }
                        else
                        {
                            dHiddenDepth = Math.Max(dTopCopeDepth, dTopCopeLength);
                            dStraightOutDepth = dTopCopeLength;
                        }
                    }
                    else
                    {
                        dHiddenDepth = Math.Max(dTopCopeDepth + dTopCopeLength * Math.Tan(-cConnection.dSlope),
                            dTopCopeLength);
                        dTotalDepth = dTopCopeDepth + dTopCopeLength * Math.Tan(-cConnection.dSlope);
                        dStraightOutDepth = dTopCopeLength;
                    }

                    dHiddenDepth = VelnotoConnUtils.RoundUp(dHiddenDepth);
                    dTotalDepth += dExtraCut;
                    dStraightOutDepth += dExtraCut;

                    // Unskewed, filler-square or BeforeWeb: one rectangle from the corner up by
                    // the total depth and back by the run-out, cut through the whole width
                    // dCopeMax.
                    if ((!cConnection.bSkewed) || (eTopCopeSkewedBehavior == SkewedBehavior.SquareToFiller) ||
                        (eTopCopeSkewedBehavior == SkewedBehavior.FollowMainBeforeWeb))
                    {
                        if (dTopCopeLength > 0.0)
                        {
                            // Point order: the rounded re-entrant corner, up past the flange
                            // surface, back along −cStraightOutVector past the setback, then down,
                            // closing at the first point.
                            Contour topContour = new();
                            topContour.AddContourPoint(new ContourPoint(ptFirstCut, cCh));
                            topContour.AddContourPoint(new ContourPoint(ptFirstCut + (Point)(dTotalDepth * vFillerCopeDir), null));
                            topContour.AddContourPoint(new ContourPoint(ptFirstCut + (Point)(dTotalDepth * vFillerCopeDir) +
                                (Point)(-dStraightOutDepth * cStraightOutVector), null));
                            topContour.AddContourPoint(new ContourPoint(ptFirstCut +
                                (Point)(-dStraightOutDepth * cStraightOutVector), null));
                            VelnotoConnUtils.CutPart(fillerBeam.Part, topContour, dCopeMax, 2.0);
                        }
                    }
                    else
                    {
                        // ThruWeb: the same rectangle moved K1Value/cos(skew) along
                        // vFillerCopeOut, toward the side set by the skew sign, with a thickness
                        // of twice (half width plus that shift).
                        if ((eTopCopeSkewedBehavior == SkewedBehavior.FollowMainThruWeb) && (dTopCopeLength > 0))
                        {
                            Point ptAdjFirstCut;
                            // Example: K1Value 25 and skew 30° give a shift of 25 / 0.866 ≈ 28.9;
                            // with width 200 the half-thickness is 128.9, so the cut is 257.7
                            // thick.
                            double dHiddenAdjust = fillerBeam.K1Value / Math.Cos(cConnection.dSkew);
                            if (cConnection.dSkew < 0.0)
                            {
                                ptAdjFirstCut = ptFirstCut + (Point)(dHiddenAdjust * vFillerCopeOut);
                            }
                            else
                            {
                                ptAdjFirstCut = ptFirstCut + (Point)(-dHiddenAdjust * vFillerCopeOut);
                            }

                            double dFlangeHiddenDepth = dCopeMax * 0.5 + dHiddenAdjust;
                            Contour topContour = new();
                            topContour.AddContourPoint(new ContourPoint(ptAdjFirstCut, cCh));
                            topContour.AddContourPoint(new ContourPoint(ptAdjFirstCut + (Point)(dTotalDepth * vFillerCopeDir), null));
                            topContour.AddContourPoint(new ContourPoint(ptAdjFirstCut + (Point)(dTotalDepth * vFillerCopeDir) +
                                (Point)(-dStraightOutDepth * cStraightOutVector), null));
                            topContour.AddContourPoint(new ContourPoint(ptAdjFirstCut +
                                (Point)(-dStraightOutDepth * cStraightOutVector), null));
                            VelnotoConnUtils.CutPart(fillerBeam.Part, topContour, 2.0 * dFlangeHiddenDepth, 2.0);
                        }
                    }

                    // FollowMain and ThruWeb add a rectangle that runs back along −intersection
                    // normal, so the cope's end follows the main member's face.
                    if (cConnection.bSkewed)
                    {
                        if ((eTopCopeSkewedBehavior == SkewedBehavior.FollowMain) ||
                            (eTopCopeSkewedBehavior == SkewedBehavior.FollowMainThruWeb))
                        {
                            if (dTopCopeLength > 0)
                            {
                                // Example: width 200, skew 30° and run-out 101 give 100/0.866 +
                                // 101 × 0.577 ≈ 115.5 + 58.3 = 173.8, so the cut is 347.6 thick;
                                // the run along the normal is 101 + 100 × 0.5 = 151.
                                double dTotalWithSkew = dCopeMax * 0.5 / Math.Cos(cConnection.dSkew) +
                                                        Math.Abs(dStraightOutDepth * Math.Tan(cConnection.dSkew));
                                double dHeightDistort =
                                    dStraightOutDepth + dCopeMax * 0.5 * Math.Sin(Math.Abs(cConnection.dSkew));
                                Contour topContour = new();
                                topContour.AddContourPoint(new ContourPoint(ptFirstCut, cCh));
                                topContour.AddContourPoint(new ContourPoint(ptFirstCut + (Point)(dTotalDepth * vFillerCopeDir), null));
                                topContour.AddContourPoint(new ContourPoint(ptFirstCut + (Point)(dTotalDepth * vFillerCopeDir) +
                                    (Point)(-dHeightDistort * intersectionPlane.Normal), null));
                                topContour.AddContourPoint(new ContourPoint(ptFirstCut +
                                    (Point)(-dHeightDistort * intersectionPlane.Normal), null));
                                VelnotoConnUtils.CutPart(fillerBeam.Part, topContour, 2.0 * dTotalWithSkew, 2.0);
                            }
                        }
                    }
                    // BeforeWeb adds a band that removes only flange material, MaxFlangeThickness
                    // + dExtraCut + dCopeMinus deep along −cope direction, starting K1Value off
                    // the corner.
                    if ((cConnection.bSkewed) && (eTopCopeSkewedBehavior == SkewedBehavior.FollowMainBeforeWeb))
                    {
                        Point ptFillerLine2Start = ptFirstCut +
                                                   (Point)((dTotalDepth - fillerBeam.FlangeThickness) *
                                                            vFillerUp);
                        // The start moves K1Value along vFillerRight from the corner, toward
                        // −right for a negative skew and +right otherwise.
                        double dFlangeHiddenAdjust = fillerBeam.K1Value;
                        if (cConnection.dSkew < 0.0)
                        {
                            ptFillerLine2Start = ptFirstCut + (Point)(-dFlangeHiddenAdjust * vFillerRight);
                        }
                        else
                        {
                            ptFillerLine2Start = ptFirstCut + (Point)(dFlangeHiddenAdjust * vFillerRight);
                        }
                        // Its global Y is replaced by the top point's Y plus half of dExtraCut.
                        // dCopeMinus is then the distance from there, along the cope direction, to
                        // the cope edge plane.
                        ptFillerLine2Start.Y = ptStartTopPoint.Y + 0.5*dExtraCut;
                        double dCopeMinus = Distance.PointToPoint(ptFillerLine2Start,
                            Intersection.LineToPlane(new Line(ptFillerLine2Start, vFillerCopeDir),
                                gFillerCopeEdgePlane));
                        // Band thickness: K1Value plus half the width over cos(skew) plus
                        // |dHiddenDepth × tan(skew)|, doubled in the CutPart call.
                        double dFlangeHiddenDepth = dFlangeHiddenAdjust + dCopeMax * 0.5 /
                            Math.Cos(cConnection.dSkew) +
                            Math.Abs(dHiddenDepth * Math.Tan(cConnection.dSkew));
                        double dMinusHeightDistort =
                            dStraightOutDepth + dCopeMax * 0.5 * Math.Sin(Math.Abs(cConnection.dSkew));
                        Contour topContour = new();
                        topContour.AddContourPoint(new ContourPoint(ptFillerLine2Start, null));
                        topContour.AddContourPoint(new ContourPoint(ptFillerLine2Start + (Point)
                            (-(fillerBeam.MaxFlangeThickness + dExtraCut + dCopeMinus) * vFillerCopeDir), null));
                        topContour.AddContourPoint(new ContourPoint(ptFillerLine2Start + (Point)
                            (-(fillerBeam.MaxFlangeThickness + dExtraCut + dCopeMinus) * vFillerCopeDir) +
                            (Point)(-dMinusHeightDistort * intersectionPlane.Normal), null));
                        topContour.AddContourPoint(new ContourPoint(ptFillerLine2Start +
                            (Point)(-dMinusHeightDistort * intersectionPlane.Normal), null));
                        VelnotoConnUtils.CutPart(fillerBeam.Part, topContour, 2.0 * dFlangeHiddenDepth, 2.0);
                    }
                }
                else
                {
                    // SquareToFiller top cope: the contours run along the filler's own UpVector
                    // and OutVector instead of the surface vectors.
                    if (eTopCopeSloped == SlopedBehavior.SquareToFiller)
                    {
                        Point ptFirstCut;
                        double dHiddenDepth;
                        // The corner sits on the depth-offset line at a setback plane: the
                        // cStraightOutVector plane for main-square or unsloped ends, the OutVector
                        // plane for a downward slope. An upward slope starts from cSetbackPoint,
                        // which GetSetbackPoint put on the cope line when both cope sizes are
                        // positive.
                        if (eSlopeCut == SlopedBehavior.SquareToMain || !cConnection.bSloped)
                        {
                            GeometricPlane gCutPlane = new GeometricPlane(cSetbackPoint, cStraightOutVector);
                            ptFirstCut = Intersection.LineToPlane(
                                    new Line(ptStartTopPoint + (Point)(-dTopCopeDepth * vFillerUp),
                                        fillerBeam.OutVector), gCutPlane) + (Point)(fillerBeam.OutVector * dTopCopeLength);
                        }
                        else if (cConnection.dSlope > 0.0)
                        {
                            ptFirstCut = cSetbackPoint + (Point)(fillerBeam.OutVector * dTopCopeLength); 
                        }
                        else
                        {
                            GeometricPlane gCutPlane = new GeometricPlane(cSetbackPoint, fillerBeam.OutVector);
                            ptFirstCut = Intersection.LineToPlane(
                                    new Line(ptStartTopPoint + (Point)(-dTopCopeDepth * vFillerUp),
                                        fillerBeam.OutVector), gCutPlane) + (Point)(dTopCopeLength * fillerBeam.OutVector);
                        }

                        // For a downward slope with a main-square end the run-out grows by depth ×
                        // tan(−slope). Example: depth 50 and length 100 at −10° give 108.8, then
                        // 109.8 with dExtraCut.
                        dTotalDepth = dTopCopeDepth;
                        if (cConnection.dSlope >= 0.0)
                        {
                            dHiddenDepth = Math.Max(dTopCopeDepth, dTopCopeLength);
                            dStraightOutDepth = dTopCopeLength;
                        }
                        else
                        {
                            if (eSlopeCut == SlopedBehavior.SquareToMain)
                            {
                                dHiddenDepth = Math.Max(dTopCopeDepth,
                                    dTopCopeLength + dTopCopeDepth * Math.Tan(-cConnection.dSlope));
                                dStraightOutDepth = dTopCopeLength + dTopCopeDepth * Math.Tan(-cConnection.dSlope);
                            }
                            else
                            {
                                dHiddenDepth = Math.Max(dTopCopeDepth, dTopCopeLength);
                                dStraightOutDepth = dTopCopeLength;
                            }
                        }

                        // The hidden depth grows with the skew by (half width + K1Value) × |sin
                        // skew|. Example: width 200, K1Value 25 and skew 30° add 125 × 0.5 = 62.5.
                        dHiddenDepth += (0.5 * dCopeMax + fillerBeam.K1Value) * Math.Abs(Math.Sin(cConnection.dSkew));
                        dHiddenDepth = VelnotoConnUtils.RoundUp(dHiddenDepth);
                        dTotalDepth += dExtraCut;
                        dStraightOutDepth += dExtraCut;
                        if ((!cConnection.bSkewed) || (eTopCopeSkewedBehavior == SkewedBehavior.SquareToFiller) ||
                            (eTopCopeSkewedBehavior == SkewedBehavior.FollowMainBeforeWeb))
                        {
                            if (dTopCopeLength > 0.0)
                            {
                                // On a skewed connection the cut length adds half the width ×
                                // tan|skew|; at width 200 and 30° that is about 57.7 more.
                                double dFirstCutLength = dStraightOutDepth;
                                if (cConnection.bSkewed)
                                {
                                    dFirstCutLength += dCopeMax * 0.5 * Math.Tan(Math.Abs(cConnection.dSkew));
                                }

                                Contour topContour = new();
                                topContour.AddContourPoint(new ContourPoint(ptFirstCut, cCh));
                                topContour.AddContourPoint(new ContourPoint(ptFirstCut + (Point)(dTotalDepth * vFillerUp), null));
                                topContour.AddContourPoint(new ContourPoint(ptFirstCut +
                                    (Point)(dTotalDepth * vFillerUp) + (Point)(-dFirstCutLength * fillerBeam.OutVector), null));
                                topContour.AddContourPoint(new ContourPoint(ptFirstCut +
                                    (Point)(-dFirstCutLength * fillerBeam.OutVector), null));
                                // The plain rectangle is cut through the full width dCopeMax, like
                                // the SquareToMain version.
                                VelnotoConnUtils.CutPart(fillerBeam.Part, topContour, dCopeMax, 2.0);
                            }
                        }
                        else
                        {
                            // ThruWeb shift as in the SquareToMain top cope: K1Value/cos(skew)
                            // along vFillerCopeOut, with a thickness of twice (half width plus
                            // shift).
                            if ((eTopCopeSkewedBehavior == SkewedBehavior.FollowMainThruWeb) && (dTopCopeLength > 0))
                            {
                                Point ptAdjFirstCut;
                                double dHiddenAdjust = fillerBeam.K1Value / Math.Cos(cConnection.dSkew);
                                if (cConnection.dSkew < 0.0)
                                {
                                    ptAdjFirstCut = ptFirstCut + (Point)(dHiddenAdjust * vFillerCopeOut);
                                }
                                else
                                {
                                    ptAdjFirstCut = ptFirstCut + (Point)(-dHiddenAdjust * vFillerCopeOut);
                                }

                                double dFlangeHiddenDepth = dCopeMax * 0.5 + dHiddenAdjust;
                                Contour topContour = new();
                                topContour.AddContourPoint(new ContourPoint(ptAdjFirstCut, cCh));
                                topContour.AddContourPoint(new ContourPoint(ptAdjFirstCut + (Point)(dTotalDepth * vFillerUp), null));
                                topContour.AddContourPoint(new ContourPoint(ptAdjFirstCut +
                                    (Point)(dTotalDepth * vFillerUp) + (Point)(-dStraightOutDepth * fillerBeam.OutVector), null));
                                topContour.AddContourPoint(new ContourPoint(ptAdjFirstCut +
                                    (Point)(-dStraightOutDepth * fillerBeam.OutVector), null));
                                VelnotoConnUtils.CutPart(fillerBeam.Part, topContour, 2.0 * dFlangeHiddenDepth, 2.0);
                            }
                        }

                        // The follow-main rectangle here runs along vFillerCopeOut × vFillerUp.
                        // Its thickness is the full width over cos(skew) plus twice |dHiddenDepth
                        // × tan(skew)|.
                        if (cConnection.bSkewed)
                        {
                            if ((eTopCopeSkewedBehavior == SkewedBehavior.FollowMain) ||
                                (eTopCopeSkewedBehavior == SkewedBehavior.FollowMainThruWeb))
                            {
                                if (dTopCopeLength > 0)
                                {
                                    // Example: width 200 and skew 30° with dHiddenDepth 170 give
                                    // 230.9 + 2 × 98.1 ≈ 427.2.
                                    double dTotalWithSkew = dCopeMax / Math.Cos(cConnection.dSkew) +
                                                            2.0 * Math.Abs(dHiddenDepth * Math.Tan(cConnection.dSkew));
                                    double dTotalWidth =
                                        dStraightOutDepth + dCopeMax * 0.5 * Math.Sin(Math.Abs(cConnection.dSkew));
                                    Contour topContour = new();
                                    topContour.AddContourPoint(new ContourPoint(ptFirstCut, cCh));
                                    topContour.AddContourPoint(new ContourPoint(ptFirstCut + (Point)(dTotalDepth * vFillerUp), null));
                                    topContour.AddContourPoint(new ContourPoint(ptFirstCut + (Point)(dTotalDepth * vFillerUp) +
                                        (Point)(dTotalWidth * vFillerCopeOut.Cross(vFillerUp).GetNormal()), null));
                                    topContour.AddContourPoint(new ContourPoint(ptFirstCut +
                                        (Point)(dTotalWidth * vFillerCopeOut.Cross(vFillerUp).GetNormal()), null));
                                    VelnotoConnUtils.CutPart(fillerBeam.Part, topContour, dTotalWithSkew, 2.0);
                                }
                            }
                        }

                        // BeforeWeb flange band: start K1Value off the corner, raised by the total
                        // depth less half of dExtraCut, then a band MaxFlangeThickness + dExtraCut
                        // deep going down.
                        if ((cConnection.bSkewed) && (eTopCopeSkewedBehavior == SkewedBehavior.FollowMainBeforeWeb))
                        {
                            Point ptFillerLine2Start;
                            double dFlangeHiddenAdjust = fillerBeam.K1Value;
                            if (cConnection.dSkew < 0.0)
                            {
                                ptFillerLine2Start = ptFirstCut + (Point)(-dFlangeHiddenAdjust * vFillerRight);
                            }
                            else
                            {
                                ptFillerLine2Start = ptFirstCut + (Point)(dFlangeHiddenAdjust * vFillerRight);
                            }
                            ptFillerLine2Start += (Point)((-0.5 * dExtraCut + dTotalDepth) * vFillerUp);
                            double dFlangeHiddenDepth = dFlangeHiddenAdjust + dCopeMax * 0.5 /
                                Math.Cos(cConnection.dSkew) +
                                Math.Abs(dHiddenDepth * Math.Tan(cConnection.dSkew));
                            double dMinusHeightDistort =
                                dStraightOutDepth + dCopeMax * 0.5 * Math.Sin(Math.Abs(cConnection.dSkew));

                            Contour topContour = new();
                            topContour.AddContourPoint(new ContourPoint(ptFillerLine2Start, null));
                            topContour.AddContourPoint(new ContourPoint(ptFillerLine2Start + (Point)
                                (-(fillerBeam.MaxFlangeThickness + dExtraCut) * vFillerUp), null));
                            topContour.AddContourPoint(new ContourPoint(ptFillerLine2Start + (Point)
                                (-(fillerBeam.MaxFlangeThickness + dExtraCut) * vFillerUp) +
                                (Point)(dMinusHeightDistort * vFillerCopeOut.Cross(vFillerUp).GetNormal()), null));
                            topContour.AddContourPoint(new ContourPoint(ptFillerLine2Start +
                                (Point)(dMinusHeightDistort * vFillerCopeOut.Cross(vFillerUp).GetNormal()), null));
                            VelnotoConnUtils.CutPart(fillerBeam.Part, topContour, 2.0 * dFlangeHiddenDepth, 2.0);
                        }
                    }
                }
            }

            // The bottom cope mirrors the top one. Depths go up the cope direction from the bottom
            // edge, and the slope roles swap: a downward slope here plays the part an upward slope
            // plays for the top.
            cCh = new(dBottomCopeRadius, dBottomCopeRadius, Chamfer.ChamferTypeEnum.CHAMFER_ROUNDING);
            if (dBottomCopeDepth > 0.0 && dBottomCopeLength >= 0.0)
            {
                if (eBottomCopeSloped == SlopedBehavior.SquareToMain)
                {
                    Point ptOutWidthCut;
                    // Main-square end or a non-upward slope: the corner lies on the bottom edge at
                    // the plane dBottomCopeLength beyond the setback, raised by the depth.
                    if (eSlopeCut == SlopedBehavior.SquareToMain || cConnection.dSlope <= 0.0)
                    {
                        GeometricPlane basePlane = new GeometricPlane(
                            cSetbackPoint + (Point)(dBottomCopeLength * cStraightOutVector), cStraightOutVector);
                        ptOutWidthCut = Intersection.LineToPlane(new Line(ptStartBottomPoint, ptEndBottomPoint),
                                basePlane) +
                                        (Point)(vFillerCopeDir * dBottomCopeDepth);
                    }
                    else
                    {
                        GeometricPlane gCutPlane = new GeometricPlane(cSetbackPoint, fillerBeam.OutVector);
                        ptOutWidthCut = Intersection.LineToPlane(
                            new Line(ptStartBottomPoint + (Point)(dBottomCopeDepth * vFillerCopeDir) +
                                     (Point)(-dBottomCopeLength * cStraightOutVector), fillerBeam.OutVector),
                            gCutPlane) + (Point)(dBottomCopeLength * cStraightOutVector);
                    }

                    // Unsloped connections keep the plain sizes. A downward slope adds depth ×
                    // sin(−slope) to the run-out for filler-square ends, and an upward slope
                    // deepens the cope by length × tan(slope). Example: depth 40 and length 80 at
                    // 5° (tan ≈ 0.0875) give 47.
                    if (!cConnection.bSloped)
                    {
                        dTotalDepth = dBottomCopeDepth;
                        dStraightOutDepth = dBottomCopeLength;
                    }
                    else if (cConnection.dSlope < 0.0)
                    {
                        dTotalDepth = dBottomCopeDepth;
                        if (eSlopeCut == SlopedBehavior.SquareToMain)
                        {
                            dStraightOutDepth = dBottomCopeLength;
                        }
                        else
                        {
                            // Example for the downward case: length 80 and depth 40 at −10° give
                            // 80 + 40 × 0.174 ≈ 86.9.
                            dStraightOutDepth = dBottomCopeLength + dBottomCopeDepth * Math.Sin(-cConnection.dSlope);
                        }
                    }
                    else
                    {
                        dTotalDepth = dBottomCopeDepth + dBottomCopeLength * Math.Tan(cConnection.dSlope);
                        dStraightOutDepth = dBottomCopeLength;
                    }

                    VelnotoConnUtils.RoundUp(Math.Max(dTotalDepth, dStraightOutDepth));
                    dTotalDepth += dExtraCut;
                    dStraightOutDepth += dExtraCut;
                    // Plain bottom rectangle: from the corner back past the setback, then down
                    // past the bottom face, then forward, cut through dCopeMax.
                    if ((!cConnection.bSkewed) || (eBottomCopeSkewedBehavior == SkewedBehavior.SquareToFiller) ||
                        (eBottomCopeSkewedBehavior == SkewedBehavior.FollowMainBeforeWeb))
                    {
                        if (dBottomCopeLength > 0.0)
                        {
                            Contour bottomContour = new();
                            bottomContour.AddContourPoint(new ContourPoint(ptOutWidthCut, cCh));
                            bottomContour.AddContourPoint(new ContourPoint(ptOutWidthCut +
                                (Point)(-dStraightOutDepth * cStraightOutVector), null));
                            bottomContour.AddContourPoint(new ContourPoint(ptOutWidthCut +
                                (Point)(-dTotalDepth * vFillerCopeDir) + (Point)(-dStraightOutDepth *
                                    cStraightOutVector), null));
                            bottomContour.AddContourPoint(new ContourPoint(ptOutWidthCut +
                                (Point)(-dTotalDepth * vFillerCopeDir), null));
                            VelnotoConnUtils.CutPart(fillerBeam.Part, bottomContour, dCopeMax, 2.0);
                        }
                    }
                    else
                    {
                        // ThruWeb bottom: the rectangle moves K1Value/cos(skew) along
                        // vFillerCopeOut on the side given by the skew sign, with a thickness of
                        // twice (half width plus that shift).
                        if ((eBottomCopeSkewedBehavior == SkewedBehavior.FollowMainThruWeb) &&
                            (dBottomCopeLength > 0))
                        {
                            Point ptAdjOutCut;
                            double dAdjHiddenDepth = fillerBeam.K1Value / Math.Cos(cConnection.dSkew);
                            if (cConnection.dSkew < 0.0)
                            {
                                ptAdjOutCut = ptOutWidthCut + (Point)(dAdjHiddenDepth * vFillerCopeOut);
                            }
                            else
                            {
                                ptAdjOutCut = ptOutWidthCut + (Point)(-dAdjHiddenDepth * vFillerCopeOut);
                            }

                            double dFlangeHiddenDepth = dAdjHiddenDepth + dCopeMax * 0.5;

                            Contour bottomContour = new();
                            bottomContour.AddContourPoint(new ContourPoint(ptAdjOutCut, cCh));
                            bottomContour.AddContourPoint(new ContourPoint(ptAdjOutCut +
                                (Point)(-dStraightOutDepth * cStraightOutVector), null));
                            bottomContour.AddContourPoint(new ContourPoint(ptAdjOutCut +
                                (Point)(-dTotalDepth * vFillerCopeDir) + (Point)(-dStraightOutDepth *
                                    cStraightOutVector), null));
                            bottomContour.AddContourPoint(new ContourPoint(ptAdjOutCut +
                                (Point)(-dTotalDepth * vFillerCopeDir), null));
                            VelnotoConnUtils.CutPart(fillerBeam.Part, bottomContour, 2.0 * dFlangeHiddenDepth, 2.0);
                        }
                    }
                    // The follow-main bottom rectangle runs along −intersection normal and uses
                    // the same size formulas as the top version, mirrored downward.
                    if (cConnection.bSkewed)
                    {
                        if ((eBottomCopeSkewedBehavior == SkewedBehavior.FollowMain) ||
                            (eBottomCopeSkewedBehavior == SkewedBehavior.FollowMainThruWeb))
                        {
                            if (dBottomCopeLength > 0)
                            {
                                double dTotalWithSkew = dCopeMax * 0.5 / Math.Cos(cConnection.dSkew) +
                                                        Math.Abs(dStraightOutDepth * Math.Tan(cConnection.dSkew));
                                double dTotalWidth =
                                    dStraightOutDepth + dCopeMax * 0.5 * Math.Sin(Math.Abs(cConnection.dSkew));
                                Contour bottomContour = new();
                                bottomContour.AddContourPoint(new ContourPoint(ptOutWidthCut, cCh));
                                bottomContour.AddContourPoint(new ContourPoint(ptOutWidthCut +
                                    (Point)(-dTotalWidth * intersectionPlane.Normal), null));
                                bottomContour.AddContourPoint(new ContourPoint(ptOutWidthCut +
                                    (Point)(-dTotalDepth * vFillerCopeDir) +
                                    (Point)(-dTotalWidth * intersectionPlane.Normal), null));
                                bottomContour.AddContourPoint(new ContourPoint(ptOutWidthCut +
                                    (Point)(-dTotalDepth * vFillerCopeDir), null));
                                VelnotoConnUtils.CutPart(fillerBeam.Part, bottomContour, 2.0 * dTotalWithSkew, 2.0);
                            }
                        }
                    }
                    // BeforeWeb bottom band: start K1Value off the corner, global Y set to the
                    // bottom point's Y less half of dExtraCut, and a band MaxFlangeThickness +
                    // dExtraCut + dCopeMinus deep going up the cope direction.
                    if ((cConnection.bSkewed) && (eBottomCopeSkewedBehavior == SkewedBehavior.FollowMainBeforeWeb))
                    {
                        Point ptFillerLine2Start = ptOutWidthCut -
                                                   (Point)((dTotalDepth - fillerBeam.FlangeThickness) * vFillerUp);
                        double dFlangeHiddenAdjust = fillerBeam.K1Value;
                        if (cConnection.dSkew < 0.0)
                        {
                            ptFillerLine2Start = ptOutWidthCut + (Point)(-dFlangeHiddenAdjust * vFillerRight);
                        }
                        else
                        {
                            ptFillerLine2Start = ptOutWidthCut + (Point)(dFlangeHiddenAdjust * vFillerRight);
                        }
                        ptFillerLine2Start.Y = ptStartBottomPoint.Y - 0.5*dExtraCut;
                        double dCopeMinus = Distance.PointToPoint(ptFillerLine2Start,
                            Intersection.LineToPlane(new Line(ptFillerLine2Start, vFillerCopeDir),
                                gFillerOtherCopeEdgePlane));
                        double dFlangeHiddenDepth = dFlangeHiddenAdjust + dCopeMax * 0.5 /
                            Math.Cos(cConnection.dSkew) +
                            Math.Abs(dStraightOutDepth * Math.Tan(cConnection.dSkew));
                        double dMinusHeightDistort =
                            dStraightOutDepth + dCopeMax * 0.5 * Math.Sin(Math.Abs(cConnection.dSkew));
                        Contour bottomContour = new();
                        bottomContour.AddContourPoint(new ContourPoint(ptFillerLine2Start, null));
                        bottomContour.AddContourPoint(new ContourPoint(ptFillerLine2Start +
                            (Point)(-dMinusHeightDistort * intersectionPlane.Normal), null));
                        bottomContour.AddContourPoint(new ContourPoint(ptFillerLine2Start + (Point)
                            ((fillerBeam.MaxFlangeThickness + dExtraCut + dCopeMinus) * vFillerCopeDir) +
                            (Point)(-dMinusHeightDistort * intersectionPlane.Normal), null));
                        bottomContour.AddContourPoint(new ContourPoint(ptFillerLine2Start + (Point)
                                ((fillerBeam.MaxFlangeThickness + dExtraCut + dCopeMinus) * vFillerCopeDir),
                            null));
                        VelnotoConnUtils.CutPart(fillerBeam.Part, bottomContour, 2.0 * dFlangeHiddenDepth, 2.0);
                    }
                }
                else
                {
                    // SquareToFiller bottom cope: the contours run along the filler's UpVector and
                    // OutVector.
                    if (eBottomCopeSloped == SlopedBehavior.SquareToFiller)
                    {
                        Point ptOutWidthCut;
                        // A downward slope starts from cSetbackPoint directly; the other cases
                        // find the corner on the depth-offset line at a setback plane and shift it
                        // out by the length.
                        if (eSlopeCut == SlopedBehavior.SquareToMain || !cConnection.bSloped)
                        {
                            GeometricPlane gCutPlane = new GeometricPlane(cSetbackPoint, cStraightOutVector);
                            ptOutWidthCut = Intersection.LineToPlane(
                                    new Line(ptStartBottomPoint + (Point)(dBottomCopeDepth * vFillerUp),
                                        fillerBeam.OutVector), gCutPlane) +
                                            (Point)(fillerBeam.OutVector * dBottomCopeLength);
                        }
                        else if (cConnection.dSlope < 0.0)
                        {
                            ptOutWidthCut = cSetbackPoint + (Point)(fillerBeam.OutVector * dBottomCopeLength);
                        }
                        else
                        {
                            GeometricPlane gCutPlane = new GeometricPlane(cSetbackPoint, fillerBeam.OutVector);
                            ptOutWidthCut = Intersection.LineToPlane(
                                    new Line(ptStartBottomPoint + (Point)(dBottomCopeDepth * vFillerUp),
                                        fillerBeam.OutVector), gCutPlane) +
                                            (Point)(dBottomCopeLength * fillerBeam.OutVector);
                        }
                        
                        dTotalDepth = dBottomCopeDepth;
                        // Only an upward slope with a main-square end lengthens the run-out, by
                        // depth × tan(slope); 40 at 5° adds about 3.5.
                        if (cConnection.dSlope <= 0.0)
                        {
                            dStraightOutDepth = dBottomCopeLength;
                        }
                        else
                        {
                            if (eSlopeCut == SlopedBehavior.SquareToMain)
                            {
                                dStraightOutDepth = dBottomCopeLength +
                                                    dBottomCopeDepth * Math.Tan(cConnection.dSlope);
                            }
                            else
                            {
                                dStraightOutDepth = dBottomCopeLength;
                            }
                        }

                        // Hidden depth is the larger of depth and run-out plus the skew term, then
                        // passed through RoundUp; it feeds the follow-main and BeforeWeb
                        // thicknesses below.
                        double dHiddenDepth = Math.Max(dTotalDepth, dStraightOutDepth);
                        dHiddenDepth += (0.5 * dCopeMax + fillerBeam.K1Value) * Math.Abs(Math.Sin(cConnection.dSkew));

                        dHiddenDepth = VelnotoConnUtils.RoundUp(dHiddenDepth);
                        dTotalDepth += dExtraCut;
                        dStraightOutDepth += dExtraCut;
                        if ((!cConnection.bSkewed) || (eBottomCopeSkewedBehavior == SkewedBehavior.SquareToFiller) ||
                            (eBottomCopeSkewedBehavior == SkewedBehavior.FollowMainBeforeWeb))
                        {
                            if (dBottomCopeLength > 0.0)
                            {
                                Contour bottomContour = new();
                                bottomContour.AddContourPoint(new ContourPoint(ptOutWidthCut, cCh));
                                bottomContour.AddContourPoint(new ContourPoint(ptOutWidthCut +
                                    (Point)(-dStraightOutDepth * fillerBeam.OutVector), null));
                                bottomContour.AddContourPoint(new ContourPoint(ptOutWidthCut +
                                    (Point)(-dTotalDepth * vFillerUp) + (Point)(-dStraightOutDepth *
                                        fillerBeam.OutVector), null));
                                bottomContour.AddContourPoint(new ContourPoint(ptOutWidthCut +
                                    (Point)(-dTotalDepth * vFillerUp), null));
                                VelnotoConnUtils.CutPart(fillerBeam.Part, bottomContour, dCopeMax, 2.0);
                            }
                        }
                        else
                        {
                            if ((eBottomCopeSkewedBehavior == SkewedBehavior.FollowMainThruWeb) &&
                                (dBottomCopeLength > 0))
                            {
                                Point ptAdjOutCut;
                                double dAdjHiddenDepth = fillerBeam.K1Value / Math.Cos(cConnection.dSkew);
                                if (cConnection.dSkew < 0.0)
                                {
                                    ptAdjOutCut = ptOutWidthCut + (Point)(dAdjHiddenDepth * vFillerCopeOut);
                                }
                                else
                                {
                                    ptAdjOutCut = ptOutWidthCut + (Point)(-dAdjHiddenDepth * vFillerCopeOut);
                                }

                                double dFlangeHiddenDepth = dAdjHiddenDepth + dCopeMax * 0.5;
                                Contour bottomContour = new();
                                bottomContour.AddContourPoint(new ContourPoint(ptAdjOutCut, cCh));
                                bottomContour.AddContourPoint(new ContourPoint(ptAdjOutCut +
                                    (Point)(-dStraightOutDepth * fillerBeam.OutVector), null));
                                bottomContour.AddContourPoint(new ContourPoint(ptAdjOutCut +
                                    (Point)(-dTotalDepth * vFillerUp) + (Point)(-dStraightOutDepth *
                                        fillerBeam.OutVector), null));
                                bottomContour.AddContourPoint(new ContourPoint(ptAdjOutCut +
                                    (Point)(-dTotalDepth * vFillerUp), null));
                                VelnotoConnUtils.CutPart(fillerBeam.Part, bottomContour, 2.0 * dFlangeHiddenDepth, 2.0);
                            }
                        }
                        // The follow-main bottom rectangle runs along vFillerCopeOut × vFillerUp,
                        // with a thickness of twice (half width over cos(skew) plus |dHiddenDepth
                        // × tan(skew)|).
                        if (cConnection.bSkewed)
                        {
                            if ((eBottomCopeSkewedBehavior == SkewedBehavior.FollowMain) ||
                                (eBottomCopeSkewedBehavior == SkewedBehavior.FollowMainThruWeb))
                            {
                                if (dBottomCopeLength > 0)
                                {
                                    double dTotalWithSkew = dCopeMax * 0.5 / Math.Cos(cConnection.dSkew) +
                                                            Math.Abs(dHiddenDepth * Math.Tan(cConnection.dSkew));
                                    double dTotalWidth =
                                        dStraightOutDepth + dCopeMax * 0.5 * Math.Sin(Math.Abs(cConnection.dSkew));
                                    Contour bottomContour = new();
                                    bottomContour.AddContourPoint(new ContourPoint(ptOutWidthCut, cCh));
                                    bottomContour.AddContourPoint(new ContourPoint(ptOutWidthCut +
                                        (Point)(dTotalWidth * vFillerCopeOut.Cross(vFillerUp).GetNormal()), null));
                                    bottomContour.AddContourPoint(new ContourPoint(ptOutWidthCut +
                                        (Point)(-dTotalDepth * vFillerUp) +
                                        (Point)(dTotalWidth * vFillerCopeOut.Cross(vFillerUp).GetNormal()), null));
                                    bottomContour.AddContourPoint(new ContourPoint(ptOutWidthCut +
                                        (Point)(-dTotalDepth * vFillerUp), null));
                                    VelnotoConnUtils.CutPart(fillerBeam.Part, bottomContour, 2.0 * dTotalWithSkew, 2.0);
                                }
                            }
                        }
                        // BeforeWeb bottom band along the filler axes: start K1Value off the
                        // corner, lowered by the total depth less half of dExtraCut, then a band
                        // MaxFlangeThickness + dExtraCut high going up.
                        if ((cConnection.bSkewed) && (eBottomCopeSkewedBehavior == SkewedBehavior.FollowMainBeforeWeb))
                        {
                            Point ptFillerLine2Start;
                            double dFlangeHiddenAdjust = fillerBeam.K1Value;
                            if (cConnection.dSkew < 0.0)
                            {
                                ptFillerLine2Start = ptOutWidthCut + (Point)(-dFlangeHiddenAdjust * vFillerRight);
                            }
                            else
                            {
                                ptFillerLine2Start = ptOutWidthCut + (Point)(dFlangeHiddenAdjust * vFillerRight);
                            }
                            ptFillerLine2Start += (Point)((0.5 * dExtraCut - dTotalDepth) * vFillerUp);
                            double dFlangeHiddenDepth = dFlangeHiddenAdjust + dCopeMax * 0.5 /
                                Math.Cos(cConnection.dSkew) +
                                Math.Abs(dHiddenDepth * Math.Tan(cConnection.dSkew));
                            double dMinusHeightDistort =
                                dStraightOutDepth + dCopeMax * 0.5 * Math.Sin(Math.Abs(cConnection.dSkew));
                            Contour bottomContour = new();
                            bottomContour.AddContourPoint(new ContourPoint(ptFillerLine2Start, null));
                            bottomContour.AddContourPoint(new ContourPoint(ptFillerLine2Start +
                                (Point)(dMinusHeightDistort * vFillerCopeOut.Cross(vFillerUp).GetNormal()), null));
                            bottomContour.AddContourPoint(new ContourPoint(ptFillerLine2Start + (Point)
                                ((fillerBeam.MaxFlangeThickness + dExtraCut) * vFillerUp) +
                                (Point)(dMinusHeightDistort * vFillerCopeOut.Cross(vFillerUp).GetNormal()), null));
                            bottomContour.AddContourPoint(new ContourPoint(ptFillerLine2Start + (Point)
                                    ((fillerBeam.MaxFlangeThickness + dExtraCut) * vFillerUp),
                                null));
                            VelnotoConnUtils.CutPart(fillerBeam.Part, bottomContour, 2.0 * dFlangeHiddenDepth, 2.0);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Cuts a rectangular corner from each flange whose burn-flush value is positive. Each
        /// corner spans from the web face to one unit past the flange tip, and from the burn-flush
        /// distance ahead of the cut plane to one unit plus dDynamicSkewDist behind it. The top and
        /// bottom edges are intersected with GetSetbackPlane, so CutOffBeam must have run. Each
        /// contour sits KValue/2 inside the flange face and is cut KValue + 2 thick.
        /// </summary>
        public void BurnFlush(QBeam fillerBeam, GeometricPlane intersectionPlane)
        {
            if (dBurnedFlushTopRight <= 0 && dBurnedFlushTopLeft <= 0 && dBurnedFlushBottomRight <= 0 &&
                dBurnedFlushBottomLeft <= 0)
            {
                return;
            }

            // Only the first point of each corner carries the Constants.USER_CORNER_RADIUS
            // rounding, at the web-face end of the burn-flush line.
            Chamfer cCh = new(Constants.USER_CORNER_RADIUS, Constants.USER_CORNER_RADIUS, Chamfer.ChamferTypeEnum.CHAMFER_ROUNDING);
            SetGeometry(fillerBeam, intersectionPlane);

            double dHiddenDepth = Math.Max((fillerBeam.BeamWidth - fillerBeam.WebThickness) * 0.5, fillerBeam.KValue);
            dHiddenDepth = VelnotoConnUtils.RoundUp(dHiddenDepth);

            GeometricPlane gCutPlane = GetSetbackPlane();
            // Extra run behind the cut plane for slope and skew. Example: KValue 30, slope 0,
            // width 200, web 10 and skew 30° give 0 + 95 × 0.577 ≈ 54.8.
            double dDynamicSkewDist = fillerBeam.KValue * Math.Abs(Math.Tan(cConnection.dSlope)) +
                                      ((fillerBeam.BeamWidth - fillerBeam.WebThickness) * 0.5) *
                                      Math.Abs(Math.Tan(cConnection.dSkew));
            if (dBurnedFlushTopRight > 0 || dBurnedFlushTopLeft > 0)
            {
                // The start lies on the filler's top line where it crosses the stored cut plane.
                Point ptDynamicStartTopPoint = Intersection.LineToPlane(fillerBeam.TopLine, gCutPlane);
                if (dBurnedFlushTopRight > 0)
                {
                    // First point at the web face, dBurnedFlushTopRight ahead; second at the
                    // flange tip plus one unit, same run. The third and fourth repeat those
                    // offsets 1 + dDynamicSkewDist behind the plane. Example: web 10, width 200,
                    // burn 40 and skew distance 0 span 5 to 101 across and 40 to −1 along.
                    ContourPoint cpFirst = new(ptDynamicStartTopPoint +
                                               (Point)(fillerBeam.WebThickness * 0.5 * fillerBeam.RightVector) +
                                               (Point)(dBurnedFlushTopRight * fillerBeam.OutVector) + (Point)
                                               (-fillerBeam.KValue * 0.5 * fillerBeam.UpVector), cCh);
                    ContourPoint cpSecond = new(ptDynamicStartTopPoint + (Point)
                                                                       ((fillerBeam.BeamWidth * 0.5 + 1.0) *
                                                                        fillerBeam.RightVector) +
                                                                       (Point)(dBurnedFlushTopRight *
                                                                               fillerBeam.OutVector) +
                                                                       (Point)(-fillerBeam.KValue * 0.5 *
                                                                               fillerBeam.UpVector), null);
                    ContourPoint cpThird = new(ptDynamicStartTopPoint +
                                               (Point)(fillerBeam.WebThickness * 0.5 * fillerBeam.RightVector) +
                                               (Point)(-1.0 * fillerBeam.OutVector) +
                                               (Point)(-fillerBeam.KValue * 0.5 * fillerBeam.UpVector) +
                                               (Point)(-dDynamicSkewDist * fillerBeam.OutVector), null);
                    ContourPoint cpFourth = new(ptDynamicStartTopPoint + (Point)
                                                                       ((fillerBeam.BeamWidth * 0.5 + 1.0) *
                                                                        fillerBeam.RightVector) +
                                                                       (Point)(-1.0 * fillerBeam.OutVector) +
                                                                       (Point)(-fillerBeam.KValue * 0.5 *
                                                                               fillerBeam.UpVector) +
                                                                       (Point)(-dDynamicSkewDist *
                                                                               fillerBeam.OutVector), null);
                    // Added as first, second, fourth, third so that consecutive points follow the
                    // rectangle's edges instead of crossing its diagonal.
                    Contour topCorner = new();
                    topCorner.AddContourPoint(cpFirst);
                    topCorner.AddContourPoint(cpSecond);

                    topCorner.AddContourPoint(cpFourth);
                    topCorner.AddContourPoint(cpThird);
                    VelnotoConnUtils.CutContourPart(fillerBeam.Part, topCorner, fillerBeam.KValue + 2.0);
                }

                // The left corner mirrors the right with negative RightVector offsets; the
                // ordering and thickness are the same.
                if (dBurnedFlushTopLeft > 0)
                {
                    ContourPoint cpFirst = new(ptDynamicStartTopPoint +
                                               (Point)(-fillerBeam.WebThickness * 0.5 * fillerBeam.RightVector) +
                                               (Point)(dBurnedFlushTopLeft * fillerBeam.OutVector) + (Point)
                                               (-fillerBeam.KValue * 0.5 *
                                                fillerBeam.UpVector), cCh);
                    ContourPoint cpSecond = new(ptDynamicStartTopPoint + (Point)
                                                                       ((-fillerBeam.BeamWidth * 0.5 - 1.0) *
                                                                        fillerBeam.RightVector) +
                                                                       (Point)(dBurnedFlushTopLeft *
                                                                               fillerBeam.OutVector) + (Point)
                                                                           (-fillerBeam.KValue * 0.5 *
                                                                            fillerBeam.UpVector), null);
                    ContourPoint cpThird = new(ptDynamicStartTopPoint +
                                               (Point)(-fillerBeam.WebThickness * 0.5 * fillerBeam.RightVector) +
                                               (Point)(-1.0 * fillerBeam.OutVector) +
                                               (Point)(-fillerBeam.KValue * 0.5 * fillerBeam.UpVector) +
                                               (Point)(-dDynamicSkewDist * fillerBeam.OutVector), null);
                    ContourPoint cpFourth = new(ptDynamicStartTopPoint + (Point)
                                                                       ((-fillerBeam.BeamWidth * 0.5 - 1.0) *
                                                                        fillerBeam.RightVector) +
                                                                       (Point)(-1.0 *
                                                                               fillerBeam.OutVector) +
                                                                       (Point)(-fillerBeam.KValue * 0.5 *
                                                                               fillerBeam.UpVector) +
                                                                       (Point)(-dDynamicSkewDist *
                                                                               fillerBeam.OutVector), null);
                    Contour topCorner = new();
                    topCorner.AddContourPoint(cpFirst);
                    topCorner.AddContourPoint(cpSecond);
                    topCorner.AddContourPoint(cpFourth);
                    topCorner.AddContourPoint(cpThird);
                    VelnotoConnUtils.CutContourPart(fillerBeam.Part, topCorner, fillerBeam.KValue + 2.0);
                }
            }

            // The bottom corners start from the bottom line and move KValue/2 up instead of down,
            // otherwise matching the top corners.
            if (dBurnedFlushBottomRight > 0 || dBurnedFlushBottomLeft > 0)
            {
                Point ptDynamicStartBottomPoint = Intersection.LineToPlane(fillerBeam.BottomLine, gCutPlane);
                if (dBurnedFlushBottomRight > 0)
                {
                    ContourPoint cpFirst = new(ptDynamicStartBottomPoint +
                                               (Point)(fillerBeam.WebThickness * 0.5 * fillerBeam.RightVector) +
                                               (Point)(dBurnedFlushBottomRight * fillerBeam.OutVector) + (Point)
                                               (fillerBeam.KValue * 0.5 *
                                                fillerBeam.UpVector), cCh);
                    ContourPoint cpSecond = new(ptDynamicStartBottomPoint + (Point)
                                                                          ((fillerBeam.BeamWidth * 0.5 + 1.0) *
                                                                           fillerBeam.RightVector) +
                                                                          (Point)(dBurnedFlushBottomRight *
                                                                                  fillerBeam.OutVector) +
                                                                          (Point)(fillerBeam.KValue * 0.5 *
                                                                                  fillerBeam.UpVector), null);
                    ContourPoint cpThird = new(ptDynamicStartBottomPoint +
                                               (Point)(fillerBeam.WebThickness * 0.5 * fillerBeam.RightVector) +
                                               (Point)(-1.0 * fillerBeam.OutVector) +
                                               (Point)(fillerBeam.KValue * 0.5 * fillerBeam.UpVector) +
                                               (Point)(-dDynamicSkewDist * fillerBeam.OutVector), null);
                    ContourPoint cpFourth = new(ptDynamicStartBottomPoint + (Point)
                                                                          ((fillerBeam.BeamWidth * 0.5 + 1.0) *
                                                                           fillerBeam.RightVector) +
                                                                          (Point)(-1.0 * fillerBeam.OutVector) +
                                                                          (Point)(fillerBeam.KValue * 0.5 *
                                                                                  fillerBeam.UpVector) +
                                                                          (Point)(-dDynamicSkewDist *
                                                                                  fillerBeam.OutVector), null);
                    Contour botCorner = new();
                    botCorner.AddContourPoint(cpFirst);
                    botCorner.AddContourPoint(cpSecond);
                    botCorner.AddContourPoint(cpFourth);
                    botCorner.AddContourPoint(cpThird);
                    VelnotoConnUtils.CutContourPart(fillerBeam.Part, botCorner, fillerBeam.KValue + 2.0);
                }

                if (dBurnedFlushBottomLeft > 0)
                {
                    ContourPoint cpFirst = new(ptDynamicStartBottomPoint +
                                               (Point)(-fillerBeam.WebThickness * 0.5 * fillerBeam.RightVector) +
                                               (Point)(dBurnedFlushBottomLeft * fillerBeam.OutVector) + (Point)
                                                   (fillerBeam.KValue * 0.5 *
                                                    fillerBeam.UpVector), cCh);
                    ContourPoint cpSecond = new(ptDynamicStartBottomPoint + (Point)
                                                                           ((-fillerBeam.BeamWidth * 0.5 - 1.0) *
                                                                            fillerBeam.RightVector) +
                                                                           (Point)(dBurnedFlushBottomLeft *
                                                                                   fillerBeam.OutVector) +
                                                                           (Point)(fillerBeam.KValue * 0.5 *
                                                                                   fillerBeam.UpVector), null);
                    ContourPoint cpThird = new(ptDynamicStartBottomPoint +
                                               (Point)(-fillerBeam.WebThickness * 0.5 * fillerBeam.RightVector) +
                                               (Point)(-1.0 * fillerBeam.OutVector) +
                                               (Point)(fillerBeam.KValue * 0.5 * fillerBeam.UpVector) +
                                               (Point)(-dDynamicSkewDist * fillerBeam.OutVector), null);
                    ContourPoint cpFourth = new(ptDynamicStartBottomPoint + (Point)
                                                                           ((-fillerBeam.BeamWidth * 0.5 - 1.0) *
                                                                            fillerBeam.RightVector) +
                                                                           (Point)(-1.0 *
                                                                                   fillerBeam.OutVector) +
                                                                           (Point)(fillerBeam.KValue * 0.5 *
                                                                                   fillerBeam.UpVector) +
                                                                           (Point)(-dDynamicSkewDist *
                                                                                   fillerBeam.OutVector), null);
                    Contour botCorner = new();
                    botCorner.AddContourPoint(cpFirst);
                    botCorner.AddContourPoint(cpSecond);
                    botCorner.AddContourPoint(cpFourth);
                    botCorner.AddContourPoint(cpThird);
                    VelnotoConnUtils.CutContourPart(fillerBeam.Part, botCorner, fillerBeam.KValue + 2.0);
                }
            }
        }

        
        /// <summary>
        /// Notches a rectangle out of each flange corner whose length times width is positive; the
        /// product test also accepts a pair of negative values. It starts from where the top or
        /// bottom line crosses GetSetbackPlane, so CutOffBeam must have run. Each notch spans its
        /// width inward from the flange tip plus one unit past it, and its length ahead of the cut
        /// plane back to one unit plus dDynamicSkewDist behind it. DoBeamPreps does not call this
        /// method.
        /// </summary>
        public void CopeFlanges(QBeam fillerBeam, GeometricPlane intersectionPlane)
        {
            if ((dFlangeTopRightLength * dFlangeTopRightWidth <= 0) &&
                (dFlangeTopLeftLength * dFlangeTopLeftWidth <= 0) &&
                (dFlangeBottomRightLength * dFlangeBottomRightWidth <= 0) &&
                (dFlangeBottomLeftLength * dFlangeBottomLeftWidth <= 0))
            {
                return;
            }
            // Every notch's first point gets the dChamferRadius rounding, the inner corner left in
            // the flange.
            Chamfer cCh = new(dChamferRadius, dChamferRadius, Chamfer.ChamferTypeEnum.CHAMFER_ROUNDING);
            SetGeometry(fillerBeam, intersectionPlane);

            double dHiddenDepth = Math.Max((fillerBeam.BeamWidth - fillerBeam.WebThickness) * 0.5, fillerBeam.KValue);
            dHiddenDepth = VelnotoConnUtils.RoundUp(dHiddenDepth);

            GeometricPlane gCutPlane = GetSetbackPlane();
            // The same slope and skew allowance as BurnFlush, so the notch still reaches behind a
            // skewed or sloped cut.
            double dDynamicSkewDist = fillerBeam.KValue * Math.Abs(Math.Tan(cConnection.dSlope)) +
                                      ((fillerBeam.BeamWidth - fillerBeam.WebThickness) * 0.5) *
                                      Math.Abs(Math.Tan(cConnection.dSkew));
            if ((dFlangeTopRightLength * dFlangeTopRightWidth > 0) || (dFlangeTopLeftLength * dFlangeTopLeftWidth > 0))
            {
                Point ptDynamicStartTopPoint = Intersection.LineToPlane(fillerBeam.TopLine, gCutPlane);

                if (dFlangeTopRightLength * dFlangeTopRightWidth > 0)
                {
                    // Example: width 200, top-right width 30 and length 50 put the start 70 along
                    // RightVector and 50 ahead of the plane. With a skew distance of 0 the contour
                    // runs back 51 and across 31, ending at 101, one past the tip.
                    Point ptFlangeStart = ptDynamicStartTopPoint +
                                          (Point)((fillerBeam.BeamWidth * 0.5 - dFlangeTopRightWidth) *
                                                  fillerBeam.RightVector) +
                                          (Point)(dFlangeTopRightLength * fillerBeam.OutVector) +
                                          (Point)(-fillerBeam.KValue * 0.5 * fillerBeam.UpVector);
                    Contour topFlangeCorner = new();
                    topFlangeCorner.AddContourPoint(new ContourPoint(ptFlangeStart, cCh));
                    topFlangeCorner.AddContourPoint(new ContourPoint(ptFlangeStart -
                        (Point)((dDynamicSkewDist + dFlangeTopRightLength + 1.0) * fillerBeam.OutVector), null));
                    topFlangeCorner.AddContourPoint(new ContourPoint(ptFlangeStart -
                        (Point)((dDynamicSkewDist + dFlangeTopRightLength + 1.0) * fillerBeam.OutVector) + (Point)
                        ((dFlangeTopRightWidth + 1.0) * fillerBeam.RightVector), null));
                    topFlangeCorner.AddContourPoint(new ContourPoint(ptFlangeStart +
                        (Point)((dFlangeTopRightWidth + 1.0) * fillerBeam.RightVector), null));
                    // Each flange notch is cut KValue thick, placed KValue/2 inside the flange
                    // face.
                    VelnotoConnUtils.CutPart(fillerBeam.Part, topFlangeCorner, fillerBeam.KValue, 2.0);
                }

                if (dFlangeTopLeftLength * dFlangeTopLeftWidth > 0)
                {
                    // The left corner mirrors the right: the start moves −BeamWidth/2 + width
                    // along RightVector and the notch extends toward −RightVector.
                    Point ptFlangeStart = ptDynamicStartTopPoint +
                                          (Point)((-fillerBeam.BeamWidth * 0.5 + dFlangeTopLeftWidth) *
                                                  fillerBeam.RightVector) +
                                          (Point)(dFlangeTopLeftLength * fillerBeam.OutVector) +
                                          (Point)(-fillerBeam.KValue * 0.5 * fillerBeam.UpVector);
                    Contour topFlangeCorner = new();
                    topFlangeCorner.AddContourPoint(new ContourPoint(ptFlangeStart, cCh));
                    topFlangeCorner.AddContourPoint(new ContourPoint(ptFlangeStart -
                        (Point)((dDynamicSkewDist + dFlangeTopLeftLength + 1.0) * fillerBeam.OutVector), null));
                    topFlangeCorner.AddContourPoint(new ContourPoint(ptFlangeStart -
                        (Point)((dDynamicSkewDist + dFlangeTopLeftLength + 1.0) * fillerBeam.OutVector) + (Point)
                        ((-dFlangeTopLeftWidth - 1.0) * fillerBeam.RightVector), null));
                    topFlangeCorner.AddContourPoint(new ContourPoint(ptFlangeStart +
                                                                     (Point)((-dFlangeTopLeftWidth - 1.0) *
                                                                             fillerBeam.RightVector), null));
                    VelnotoConnUtils.CutPart(fillerBeam.Part, topFlangeCorner, fillerBeam.KValue, 2.0);
                }
            }

            if ((dFlangeBottomRightLength * dFlangeBottomRightWidth > 0) ||
                (dFlangeBottomLeftLength * dFlangeBottomLeftWidth > 0))
            {
                // The bottom corners start from the bottom line crossing and sit KValue/2 above
                // the bottom face.
                Point ptDynamicStartBottomPoint = Intersection.LineToPlane(fillerBeam.BottomLine, gCutPlane);
                if (dFlangeBottomRightLength * dFlangeBottomRightWidth > 0)
                {
                    Point ptFlangeStart = ptDynamicStartBottomPoint +
                                          (Point)((fillerBeam.BeamWidth * 0.5 - dFlangeBottomRightWidth) *
                                                  fillerBeam.RightVector) +
                                          (Point)(dFlangeBottomRightLength * fillerBeam.OutVector) +
                                          (Point)(fillerBeam.KValue * 0.5 * fillerBeam.UpVector);
                    Contour botFlangeCorner = new();
                    botFlangeCorner.AddContourPoint(new ContourPoint(ptFlangeStart, cCh));
                    botFlangeCorner.AddContourPoint(new ContourPoint(ptFlangeStart -
                        (Point)((dDynamicSkewDist + dFlangeBottomRightLength + 1.0) * fillerBeam.OutVector), null));
                    botFlangeCorner.AddContourPoint(new ContourPoint(ptFlangeStart -
                        (Point)((dDynamicSkewDist + dFlangeBottomRightLength + 1.0) * fillerBeam.OutVector) + (Point)
                        ((dFlangeBottomRightWidth + 1.0) * fillerBeam.RightVector), null));
                    botFlangeCorner.AddContourPoint(new ContourPoint(ptFlangeStart +
                        (Point)((dFlangeBottomRightWidth + 1.0) * fillerBeam.RightVector), null));
                    VelnotoConnUtils.CutPart(fillerBeam.Part, botFlangeCorner, fillerBeam.KValue, 2.0);
                }

                if (dFlangeBottomLeftLength * dFlangeBottomLeftWidth > 0)
                {
                    Point ptFlangeStart = ptDynamicStartBottomPoint +
                                          (Point)((-fillerBeam.BeamWidth * 0.5 + dFlangeBottomLeftWidth) *
                                                  fillerBeam.RightVector) +
                                          (Point)(dFlangeBottomLeftLength * fillerBeam.OutVector) +
                                          (Point)(fillerBeam.KValue * 0.5 * fillerBeam.UpVector);
                    Contour botFlangeCorner = new();
                    botFlangeCorner.AddContourPoint(new ContourPoint(ptFlangeStart, cCh));
                    botFlangeCorner.AddContourPoint(new ContourPoint(ptFlangeStart -
                        (Point)((dDynamicSkewDist + dFlangeBottomLeftLength + 1.0) * fillerBeam.OutVector), null));
                    botFlangeCorner.AddContourPoint(new ContourPoint(ptFlangeStart -
                        (Point)((dDynamicSkewDist + dFlangeBottomLeftLength + 1.0) * fillerBeam.OutVector) + (Point)
                        ((-dFlangeBottomLeftWidth - 1.0) * fillerBeam.RightVector), null));
                    botFlangeCorner.AddContourPoint(new ContourPoint(ptFlangeStart +
                        (Point)((-dFlangeBottomLeftWidth - 1.0) * fillerBeam.RightVector), null));
                    VelnotoConnUtils.CutPart(fillerBeam.Part, botFlangeCorner, fillerBeam.KValue, 2.0);
                }
            }
        }

        

        /// <summary>
        /// Cuts each flange clip that exists, measured from where that corner's edge line crosses
        /// cCutPlane along the connection's OutFromMain and RightOnMain axes. Square clips cut a
        /// four-point contour and angled clips a triangle, each KValue + 2 thick. A clip is skipped
        /// when OutFromMain or RightOnMain is null, and cCutPlane must already exist, so this runs
        /// after CutOffBeam.
        /// </summary>
        public void ClipFlanges(QBeam fillerBeam, QBeam mainBeam)
        {
            Chamfer chamfer = new(Constants.USER_CORNER_RADIUS, Constants.USER_CORNER_RADIUS, Chamfer.ChamferTypeEnum.CHAMFER_ROUNDING);
            if (cTopRightClip != null)
            {
                // Reference point for the top-right clip: the corner edge line run along OutVector
                // onto the cut plane.
                Point ptSetback =
                    Intersection.LineToPlane(
                        new Line(fillerBeam.StartTopRightPoint, fillerBeam.OutVector),
                        cCutPlane);
                if (cTopRightClip.eType == ClipType.Square)
                {
                    if (cConnection.OutFromMain != null && cConnection.RightOnMain != null)
                    {
                        // Inner clip corner: dHeight out from the main member and dWidth inward,
                        // carried along the main beam's OutVector onto the filler top plane; it
                        // receives the rounded chamfer.
                        Point ptClipCenter = Intersection.LineToPlane(
                            new Line(
                                ptSetback + (Point) (cTopRightClip.dHeight * cConnection.OutFromMain) +
                                (Point) (-cTopRightClip.dWidth * cConnection.RightOnMain),
                                mainBeam.OutVector), fillerBeam.TopPlane);
                        ContourPoint cpFirst = new(ptClipCenter +
                                                   (Point)(-0.5 * fillerBeam.KValue * fillerBeam.UpVector), chamfer);
                        GeometricPlane gClipHeightPlane = new GeometricPlane(ptClipCenter, cConnection.OutFromMain);
                        // The line runs along the beam one unit outside the flange edge and one
                        // unit above the top face; cpSecond is where it meets the plane at the
                        // clip height.
                        Line lClipWidthLine = new(fillerBeam.StartTopRightPoint + (Point)(1.0 * fillerBeam.RightVector) +
                                                  (Point)(1.0 * fillerBeam.UpVector), fillerBeam.OutVector);
                        ContourPoint cpSecond = new(Intersection.LineToPlane(lClipWidthLine, gClipHeightPlane) +
                                                    (Point)(-0.5 * (fillerBeam.KValue + 2.0) *
                                                            fillerBeam.UpVector), null);
                        ContourPoint cpThird, cpFourth;
                        // A plane one unit behind the setback, parallel to the cut plane, so the
                        // contour reaches slightly past the end.
                        GeometricPlane gSetbackPlane = new GeometricPlane(ptSetback + (Point)(-1.0 * fillerBeam.OutVector),
                            cCutPlane.Normal);
                        GeometricPlane gOutWidthPlane = new GeometricPlane(ptClipCenter, cConnection.RightOnMain);
                        // Which level plane meets the setback plane depends on the direction the
                        // cut normal leans: with a non-negative up component a plane one unit
                        // above the top is used, otherwise one KValue + 1 below it.
                        if (cCutPlane.Normal.Dot(fillerBeam.UpVector) >= 0)
                        {
                            Line lTopPlaneIntersect = Intersection.PlaneToPlane(
                                new GeometricPlane(fillerBeam.StartTopPoint + (Point)(1.0 * fillerBeam.UpVector),
                                    fillerBeam.UpVector), gSetbackPlane);
                            cpThird = new(Intersection.LineToPlane(lTopPlaneIntersect, gOutWidthPlane) + (Point)
                                              (-0.5 * (fillerBeam.KValue + 2.0) * fillerBeam.UpVector), null);
                            cpFourth = new(Intersection.LineToLine(lClipWidthLine, lTopPlaneIntersect).Point1 +
                                           (Point)(-0.5 * (fillerBeam.KValue + 2.0) * fillerBeam.UpVector), null);
                        }
                        else
                        {
                            Line lBottomTopPlaneIntersect = Intersection.PlaneToPlane(
                                new GeometricPlane(fillerBeam.StartTopPoint + (Point) (-(fillerBeam.KValue + 1.0) * fillerBeam.UpVector),
                                    fillerBeam.UpVector), gSetbackPlane);
                            cpThird = new(Intersection.LineToPlane(lBottomTopPlaneIntersect, gOutWidthPlane) + (Point)
                                              (0.5 * (fillerBeam.KValue + 2.0) * fillerBeam.UpVector), null);
                            // This branch takes the midpoint of the LineToLine segment; the other
                            // takes its Point1 and adds the half-thickness offset.
                            cpFourth = new(Util.Midpoint(Intersection.LineToLine(lClipWidthLine, lBottomTopPlaneIntersect)), null);
                        }
                        Contour ptClipContour = new();
                        ptClipContour.AddContourPoint(cpFirst);
                        ptClipContour.AddContourPoint(cpSecond);
                        // Order first, second, fourth, third walks the quadrilateral around its
                        // edges.
                        ptClipContour.AddContourPoint(cpFourth);
                        ptClipContour.AddContourPoint(cpThird);
                        VelnotoConnUtils.CutContourPart(fillerBeam.Part, ptClipContour, fillerBeam.KValue + 2.0);
                    }
                }
                else if (cTopRightClip.eType == ClipType.Angled)
                {
                    if (cConnection.OutFromMain != null && cConnection.RightOnMain != null)
                    {
                        // Angled clip: two points dHeight out and dWidth inward, each pushed one
                        // unit beyond along the diagonal between them. Example with square axes,
                        // height 30 and width 20: the diagonal's unit vector is about (−0.555,
                        // −0.832), giving (0.555, 30.832) and (−20.555, −0.832).
                        Point ptDummy1 = ptSetback + (Point)(cTopRightClip.dHeight * cConnection.OutFromMain);
                        Point ptDummy2 = ptSetback + (Point)(-cTopRightClip.dWidth * cConnection.RightOnMain);
                        Vector vDiag = new Vector(ptDummy2 - ptDummy1).GetNormal();
                        Point ptDummy3 = ptDummy1 - (Point)(vDiag * 1.0);
                        Point ptDummy4 = ptDummy2 + (Point)(vDiag * 1.0);
                        // The third point is where a line along OutFromMain through the first
                        // meets a line along the inward axis through the second; in the example
                        // that is (0.555, −0.832), closing a right triangle.
                        Point ptDummy5 = Intersection.LineToLine(new Line(ptDummy3, cConnection.OutFromMain),
                            new Line(ptDummy4, -1.0 * cConnection.RightOnMain)).Point1;
                        Contour ptClipContour = new();
                        ptClipContour.AddContourPoint(new ContourPoint(ptDummy3, null));
                        ptClipContour.AddContourPoint(new ContourPoint(ptDummy4, null));
                        ptClipContour.AddContourPoint(new ContourPoint(ptDummy5, null));
                        VelnotoConnUtils.CutContourPart(fillerBeam.Part, ptClipContour, fillerBeam.KValue + 2.0);
                    }
                }
            }

            // The top-left clip mirrors the right one: the width offset uses +RightOnMain and the
            // clip line sits one unit along −RightVector.
            if (cTopLeftClip != null)
            {
                Point ptSetback =
                    Intersection.LineToPlane(
                        new Line(fillerBeam.StartTopLeftPoint, fillerBeam.OutVector),
                        cCutPlane);
                if (cTopLeftClip.eType == ClipType.Square)
                {
                    if (cConnection.OutFromMain != null && cConnection.RightOnMain != null)
                    {
                        Point ptClipCenter = Intersection.LineToPlane(
                            new Line(
                                ptSetback + (Point)(cTopLeftClip.dHeight * cConnection.OutFromMain) +
                                (Point)(cTopLeftClip.dWidth * cConnection.RightOnMain),
                                mainBeam.OutVector), fillerBeam.TopPlane);
                        ContourPoint cpFirst = new(ptClipCenter +
                                                   (Point)(-0.5 * fillerBeam.KValue * fillerBeam.UpVector), chamfer);
                        GeometricPlane gClipHeightPlane = new GeometricPlane(ptClipCenter,
                            cConnection.OutFromMain);
                        Line lClipWidthLine =
                            new(
                                fillerBeam.StartTopLeftPoint + (Point)(-1.0 * fillerBeam.RightVector) +
                                (Point)(1.0 * fillerBeam.UpVector), fillerBeam.OutVector);
                        ContourPoint cpSecond = new(Intersection.LineToPlane(lClipWidthLine, gClipHeightPlane) +
                                                    (Point)(-0.5 * (fillerBeam.KValue + 2.0) *
                                                            fillerBeam.UpVector), null);
                        ContourPoint cpThird, cpFourth;
                        GeometricPlane gSetbackPlane = new GeometricPlane(ptSetback + (Point)(-1.0 * fillerBeam.OutVector),
                            cCutPlane.Normal);
                        GeometricPlane gOutWidthPlane = new GeometricPlane(ptClipCenter, cConnection.RightOnMain);
                        if (cCutPlane.Normal.Dot(fillerBeam.UpVector) >= 0)
                        {
                            Line lTopPlaneIntersect = Intersection.PlaneToPlane(
                                new GeometricPlane(fillerBeam.StartTopPoint + (Point)(1.0 * fillerBeam.UpVector),
                                    fillerBeam.UpVector), gSetbackPlane);
                            cpThird = new(Intersection.LineToPlane(lTopPlaneIntersect, gOutWidthPlane) + (Point)
                                              (-0.5 * (fillerBeam.KValue + 2.0) * fillerBeam.UpVector), null);
                            cpFourth = new(Intersection.LineToLine(lClipWidthLine, lTopPlaneIntersect).Point1 +
                                           (Point)(-0.5 * (fillerBeam.KValue + 2.0) * fillerBeam.UpVector), null);
                        }
                        else
                        {
                            Line lBottomTopPlaneIntersect = Intersection.PlaneToPlane(
                                new GeometricPlane(fillerBeam.StartTopPoint + (Point) (-(fillerBeam.KValue + 1.0) * fillerBeam.UpVector),
                                    fillerBeam.UpVector), gSetbackPlane);
                            cpThird = new(Intersection.LineToPlane(lBottomTopPlaneIntersect, gOutWidthPlane) + (Point)
                                              (0.5 * (fillerBeam.KValue + 2.0) * fillerBeam.UpVector), null);
                            cpFourth = new(Util.Midpoint(Intersection.LineToLine(lClipWidthLine, lBottomTopPlaneIntersect)), null);
                        }
                        Contour ptClipContour = new();
                        ptClipContour.AddContourPoint(cpFirst);
                        ptClipContour.AddContourPoint(cpSecond);
                        ptClipContour.AddContourPoint(cpFourth);
                        ptClipContour.AddContourPoint(cpThird);
                        VelnotoConnUtils.CutContourPart(fillerBeam.Part, ptClipContour, fillerBeam.KValue + 2.0);
                    }
                }
                else if (cTopLeftClip.eType == ClipType.Angled)
                {
                    if (cConnection.OutFromMain != null && cConnection.RightOnMain != null)
                    {
                        Point ptDummy1 = ptSetback + (Point)(cTopLeftClip.dHeight * cConnection.OutFromMain);
                        Point ptDummy2 = ptSetback + (Point)(cTopLeftClip.dWidth * cConnection.RightOnMain);
                        Vector vDiag = new Vector(ptDummy2 - ptDummy1).GetNormal();
                        Point ptDummy3 = ptDummy1 - (Point)(vDiag * 1.0);
                        Point ptDummy4 = ptDummy2 + (Point)(vDiag * 1.0);
                        Point ptDummy5 = Intersection.LineToLine(new Line(ptDummy3, cConnection.OutFromMain),
                            new Line(ptDummy4, cConnection.RightOnMain)).Point1;
                        Contour ptClipContour = new();
                        ptClipContour.AddContourPoint(new ContourPoint(ptDummy3, null));
                        ptClipContour.AddContourPoint(new ContourPoint(ptDummy4, null));
                        ptClipContour.AddContourPoint(new ContourPoint(ptDummy5, null));
                        VelnotoConnUtils.CutContourPart(fillerBeam.Part, ptClipContour, fillerBeam.KValue + 2.0);
                    }
                }
            }

            // The bottom clips use the bottom plane and flip the UpVector offsets, and the
            // level-plane choice tests the cut normal with ≤ 0.
            if (cBottomRightClip != null)
            {
                Point ptSetback =
                    Intersection.LineToPlane(
                        new Line(fillerBeam.StartBottomRightPoint, fillerBeam.OutVector),
                        cCutPlane);
                if (cBottomRightClip.eType == ClipType.Square)
                {
                    if (cConnection.OutFromMain != null && cConnection.RightOnMain != null)
                    {
                        Point ptClipCenter = Intersection.LineToPlane(
                            new Line(
                                ptSetback + (Point)(cBottomRightClip.dHeight * cConnection.OutFromMain) +
                                (Point)(-cBottomRightClip.dWidth * cConnection.RightOnMain),
                                mainBeam.OutVector), fillerBeam.BottomPlane);
                        ContourPoint cpFirst = new(ptClipCenter +
                                                   (Point)(0.5 * fillerBeam.KValue * fillerBeam.UpVector), chamfer);
                        GeometricPlane gClipHeightPlane = new GeometricPlane(ptClipCenter,
                            cConnection.OutFromMain);
                        Line lClipWidthLine =
                            new(
                                fillerBeam.StartBottomRightPoint + (Point)(1.0 * fillerBeam.RightVector) +
                                (Point)(-1.0 * fillerBeam.UpVector), fillerBeam.OutVector);
                        ContourPoint cpSecond = new(Intersection.LineToPlane(lClipWidthLine, gClipHeightPlane) +
                                                    (Point)(0.5 * (fillerBeam.KValue + 2.0) *
                                                            fillerBeam.UpVector), null);
                        ContourPoint cpThird, cpFourth;
                        GeometricPlane gSetbackPlane = new GeometricPlane(ptSetback + (Point)(-1.0 * fillerBeam.OutVector),
                            cCutPlane.Normal);
                        GeometricPlane gOutWidthPlane = new GeometricPlane(ptClipCenter, cConnection.RightOnMain);
                        if (cCutPlane.Normal.Dot(fillerBeam.UpVector) <= 0)
                        {
                            Line lBottomPlaneIntersect = Intersection.PlaneToPlane(
                                new GeometricPlane(fillerBeam.StartBottomPoint + (Point)(-1.0 * fillerBeam.UpVector),
                                    fillerBeam.UpVector), gSetbackPlane);
                            cpThird = new(Intersection.LineToPlane(lBottomPlaneIntersect, gOutWidthPlane) + (Point)
                                              (0.5 * (fillerBeam.KValue + 2.0) * fillerBeam.UpVector), null);
                            cpFourth = new(Intersection.LineToLine(lClipWidthLine, lBottomPlaneIntersect).Point1 +
                                           (Point)(0.5 * (fillerBeam.KValue + 2.0) * fillerBeam.UpVector), null);
                        }
                        else
                        {
                            Line lBottomTopPlaneIntersect = Intersection.PlaneToPlane(
                                new GeometricPlane(
                                    fillerBeam.StartBottomPoint + (Point)((fillerBeam.KValue + 1.0) * fillerBeam.UpVector),
                                    fillerBeam.UpVector), gSetbackPlane);
                            cpThird = new(Intersection.LineToPlane(lBottomTopPlaneIntersect, gOutWidthPlane) + (Point)
                                              (-0.5 * (fillerBeam.KValue + 2.0) * fillerBeam.UpVector), null);
                            cpFourth = new(Util.Midpoint(Intersection.LineToLine(lClipWidthLine, lBottomTopPlaneIntersect)), null);
                        }
                        Contour ptClipContour = new();
                        ptClipContour.AddContourPoint(cpFirst);
                        ptClipContour.AddContourPoint(cpSecond);
                        ptClipContour.AddContourPoint(cpFourth);
                        ptClipContour.AddContourPoint(cpThird);
                        VelnotoConnUtils.CutContourPart(fillerBeam.Part, ptClipContour, fillerBeam.KValue + 2.0);
                    }
                }
                else if (cBottomRightClip.eType == ClipType.Angled)
                {
                    if (cConnection.OutFromMain != null && cConnection.RightOnMain != null)
                    {
                        Point ptDummy1 = ptSetback + (Point)(cBottomRightClip.dHeight * cConnection.OutFromMain);
                        Point ptDummy2 = ptSetback + (Point)(-cBottomRightClip.dWidth * cConnection.RightOnMain);
                        Vector vDiag = new Vector(ptDummy2 - ptDummy1).GetNormal();
                        Point ptDummy3 = ptDummy1 - (Point)(vDiag * 1.0);
                        Point ptDummy4 = ptDummy2 + (Point)(vDiag * 1.0);
                        Point ptDummy5 = Intersection.LineToLine(new Line(ptDummy3, cConnection.OutFromMain),
                            new Line(ptDummy4, -1.0 * cConnection.RightOnMain)).Point1;
                        Contour ptClipContour = new();
                        ptClipContour.AddContourPoint(new ContourPoint(ptDummy3, null));
                        ptClipContour.AddContourPoint(new ContourPoint(ptDummy4, null));
                        ptClipContour.AddContourPoint(new ContourPoint(ptDummy5, null));
                        VelnotoConnUtils.CutContourPart(fillerBeam.Part, ptClipContour, fillerBeam.KValue + 2.0);
                    }
                }
            }

            // The bottom-left clip combines the bottom-plane offsets with the left-side signs.
            if (cBottomLeftClip != null)
            {
                Point ptSetback =
                    Intersection.LineToPlane(
                        new Line(fillerBeam.StartBottomLeftPoint, fillerBeam.OutVector),
                        cCutPlane);
                if (cBottomLeftClip.eType == ClipType.Square)
                {
                    if (cConnection.OutFromMain != null && cConnection.RightOnMain != null)
                    {
                        Point ptClipCenter = Intersection.LineToPlane(
                            new Line(
                                ptSetback + (Point)(cBottomLeftClip.dHeight * cConnection.OutFromMain) +
                                (Point)(cBottomLeftClip.dWidth * cConnection.RightOnMain),
                                mainBeam.OutVector), fillerBeam.BottomPlane);
                        ContourPoint cpFirst = new(ptClipCenter +
                                                   (Point)(0.5 * fillerBeam.KValue * fillerBeam.UpVector), chamfer);
                        GeometricPlane gClipHeightPlane = new GeometricPlane(ptClipCenter,
                            cConnection.OutFromMain);
                        Line lClipWidthLine =
                            new(
                                fillerBeam.StartBottomLeftPoint + (Point)(-1.0 * fillerBeam.RightVector) +
                                (Point)(-1.0 * fillerBeam.UpVector), fillerBeam.OutVector);
                        ContourPoint cpSecond = new(Intersection.LineToPlane(lClipWidthLine, gClipHeightPlane) +
                                                    (Point)(0.5 * (fillerBeam.KValue + 2.0) *
                                                            fillerBeam.UpVector), null);
                        ContourPoint cpThird, cpFourth;
                        GeometricPlane gSetbackPlane = new GeometricPlane(ptSetback + (Point)(-1.0 * fillerBeam.OutVector),
                            cCutPlane.Normal);
                        GeometricPlane gOutWidthPlane = new GeometricPlane(ptClipCenter, cConnection.RightOnMain);
                        if (cCutPlane.Normal.Dot(fillerBeam.UpVector) <= 0)
                        {
                            Line lBottomPlaneIntersect = Intersection.PlaneToPlane(
                                new GeometricPlane(fillerBeam.StartBottomPoint + (Point)(-1.0 * fillerBeam.UpVector),
                                    fillerBeam.UpVector), gSetbackPlane);
                            cpThird = new(Intersection.LineToPlane(lBottomPlaneIntersect, gOutWidthPlane) + (Point)
                                              (0.5 * (fillerBeam.KValue + 2.0) * fillerBeam.UpVector), null);
                            cpFourth = new(Intersection.LineToLine(lClipWidthLine, lBottomPlaneIntersect).Point1 +
                                           (Point)(0.5 * (fillerBeam.KValue + 2.0) * fillerBeam.UpVector), null);
                        }
                        else
                        {
                            Line lBottomTopPlaneIntersect = Intersection.PlaneToPlane(
                                new GeometricPlane(
                                    fillerBeam.StartBottomPoint + (Point)((fillerBeam.KValue + 1.0) * fillerBeam.UpVector),
                                    fillerBeam.UpVector), gSetbackPlane);
                            cpThird = new(Intersection.LineToPlane(lBottomTopPlaneIntersect, gOutWidthPlane) + (Point)
                                              (-0.5 * (fillerBeam.KValue + 2.0) * fillerBeam.UpVector), null);
                            cpFourth = new(Util.Midpoint(Intersection.LineToLine(lClipWidthLine, lBottomTopPlaneIntersect)), null);
                        }
                        Contour ptClipContour = new();
                        ptClipContour.AddContourPoint(cpFirst);
                        ptClipContour.AddContourPoint(cpSecond);
                        ptClipContour.AddContourPoint(cpFourth);
                        ptClipContour.AddContourPoint(cpThird);
                        VelnotoConnUtils.CutContourPart(fillerBeam.Part, ptClipContour, fillerBeam.KValue + 2.0);
                    }
                }
                else if (cBottomLeftClip.eType == ClipType.Angled)
                {
                    if (cConnection.OutFromMain != null && cConnection.RightOnMain != null)
                    {
                        Point ptDummy1 = ptSetback + (Point)(cBottomLeftClip.dHeight * cConnection.OutFromMain);
                        Point ptDummy2 = ptSetback + (Point)(cBottomLeftClip.dWidth * cConnection.RightOnMain);
                        Vector vDiag = new Vector(ptDummy2 - ptDummy1).GetNormal();
                        Point ptDummy3 = ptDummy1 - (Point)(vDiag * 1.0);
                        Point ptDummy4 = ptDummy2 + (Point)(vDiag * 1.0);
                        Point ptDummy5 = Intersection.LineToLine(new Line(ptDummy3, cConnection.OutFromMain),
                            new Line(ptDummy4, cConnection.RightOnMain)).Point1;
                        Contour ptClipContour = new();
                        ptClipContour.AddContourPoint(new ContourPoint(ptDummy3, null));
                        ptClipContour.AddContourPoint(new ContourPoint(ptDummy4, null));
                        ptClipContour.AddContourPoint(new ContourPoint(ptDummy5, null));
                        VelnotoConnUtils.CutContourPart(fillerBeam.Part, ptClipContour, fillerBeam.KValue + 2.0);
                    }
                }
            }
        }

        /// <summary>
        /// Hands the main object, beam, intersection plane and stored cCutPlane to the direct weld,
        /// top flange first and then bottom; it does nothing when no direct weld was loaded.
        /// </summary>
        public void DoDirectWeld(ModelObject mainObject, QBeam beam, GeometricPlane intersectionPlane)
        {
            if (cDirectWeld != null)
            {
                cDirectWeld.WeldTopFlange(mainObject, beam, intersectionPlane, cCutPlane);
                cDirectWeld.WeldBottomFlange(mainObject, beam, intersectionPlane, cCutPlane);
            }
        }

        /// <summary>
        /// Returns oPart, the last fitting CutOffBeam inserted, or null if none was.
        /// </summary>
        public ModelObject Part()
        {
            return oPart;
        }

        /// <summary>
        /// Runs the standard sequence for one connection: end cut, copes for ConnType.Beam only,
        /// direct weld, burn flush and clips. It then hands over Part and sets the done flag.
        /// LoadDirectWeld and CopeFlanges are not called here, so callers that need them run them
        /// separately.
        /// </summary>
        public void DoBeamPreps(Connection connection)
        {
            // This plane is also the first one SetGeometry sees, unless an earlier call already
            // fixed the cached frame.
            GeometricPlane gCutPlane = connection.GetIntersectionPlane();
            CutOffBeam(connection.fillerBeam, gCutPlane);

            if (connection.eConnectionType == ConnType.Beam)
            {
                DoCoping(connection.fillerBeam, gCutPlane);
                // For a Beam connection the weld plane moves along the intersection normal by half
                // of (main width − main web thickness). Example: width 200 and web 10 give 95.
                DoDirectWeld(connection.mainBeam.Part, connection.fillerBeam, 
                    new GeometricPlane(gCutPlane.Origin + (Point) (gCutPlane.GetNormal() * (connection.mainBeam.BeamWidth - connection.mainBeam.WebThickness)* 0.5), gCutPlane.GetNormal()));
            }
            else
            {
                DoDirectWeld(connection.mainBeam.Part, connection.fillerBeam, gCutPlane);
            }

            // BurnFlush and ClipFlanges come after CutOffBeam because both read the cut plane it
            // stores.
            BurnFlush(connection.fillerBeam, gCutPlane);
            ClipFlanges(connection.fillerBeam, connection.mainBeam);
            // Assigns the Part method itself rather than its current value, so the connection gets
            // whatever oPart holds when it invokes it.
            connection.Part = Part;
            connection.cBeamPreps.bBeamPrepsDone = true;
        }
    }
}
