using Velnoto.json;
using System;
using System.Collections.Generic;
using System.Globalization;
using T3DGeometry = Tekla.Structures.Geometry3d;
using TSM = Tekla.Structures.Model;
using Log = Velnoto.Log;
using Constants = Velnoto.Constants;
using Tekla.Structures.Geometry3d;

namespace Velnoto
{
    /// <summary>
    /// Holds one plate spec, the model objects built from it and the geometry derived while
    /// building. The spec fields are written during construction and the geometry and part fields
    /// by the build methods. CreateShearPlate also overwrites some spec fields: the full-depth
    /// widths and dDistBoltsToPlateBottom. A later build on the same instance therefore starts from
    /// those changed values.
    /// </summary>
    public class ShearPlate
    {
        /// <summary>
        /// Shared connection context; the constructors write callbacks into it, and every build
        /// reads the main beam, secondary beam, input variables, beam preparations and model from
        /// it.
        /// </summary>
        public Connection connection;

        /// <summary>
        /// Spec id read from "id"; every LogError call raised for this plate passes it so the
        /// message can be traced to the spec entry.
        /// </summary>
        public int iId;
        public double dPlateThickness;
        /// <summary>
        /// Plate thickness plus dTolerence on each face, e.g. 10 + 2 × 0.01 = 10.02. It decides how
        /// far the plate mid-plane sits from the secondary web, leaving one tolerance of clearance,
        /// and it is the thickness reported for bolting in GetBoltedParts.
        /// </summary>
        public double dEffectivePlateThickness;
        /// <summary>
        /// The initializer runs before either constructor body, so dEffectivePlateThickness is
        /// always computed with 0.01.
        /// </summary>
        public double dTolerence = 0.01;
        /// <summary>
        /// Column pitch along cOutPerpVector; together with iBoltColumns it widens the plate by
        /// (columns − 1) × spacing.
        /// </summary>
        public double dHorizBoltSpacing;
        public int iBoltColumns;
        /// <summary>
        /// Distance from the first bolt up to the top plate edge, read from
        /// "dist_bolt1_to_plate_top" and measured along cUpPlateVector.
        /// </summary>
        public double dBoltToVerticalEdge;
        /// <summary>
        /// Distance from the last bolt column out to the outer plate edge, read from
        /// "dist_bolt1_to_plate_edge" and measured along cOutPerpVector.
        /// </summary>
        public double dBoltToHorizontalEdge;
        public double dVerticalBoltSpacing;
        /// <summary>
        /// Distance from the last bolt row down to the plate bottom. When a build moves the bottom
        /// outer corner to a flange or stiffener it adds the distance moved to this field, so after
        /// a build it holds the fitted value.
        /// </summary>
        public double dDistBoltsToPlateBottom;
        public int iBoltRows;
        /// <summary>
        /// Offset of the first bolt row: downward from the secondary beam's top point in the beam
        /// path, along cUpPlateVector from a reference point in the gusset path.
        /// </summary>
        public double dDownToFirstHole;
        /// <summary>
        /// Distance from the support face out to the first bolt column. It comes from the bolt
        /// arrangement, or from "dist_bolt1_to_main_beam" when the arrangement gives zero or a
        /// negative value.
        /// </summary>
        public double dHorizToFirstHole;
        /// <summary>
        /// Radius of the inner corner rounding used where the plate steps around a flange or
        /// stiffener; the rounding chamfer is only built when this is positive, so 0 gives a sharp
        /// inner corner.
        /// </summary>
        public double dChamferRadiusIn;
        /// <summary>
        /// Outer corner radius from "chamfer_radius"; when clipping is round it replaces both clip
        /// sizes.
        /// </summary>
        public double dChamferRadiusOut;
        /// <summary>
        /// Chamfer type for the corner clips. Only the four recognised clipping texts set it, so
        /// any other text leaves the enum's default value.
        /// </summary>
        public TSM.Chamfer.ChamferTypeEnum eClippingType;
        /// <summary>
        /// Clip width from "clipping_width"; it is the first chamfer size at the top corner and the
        /// second at the bottom corner.
        /// </summary>
        public double dClippingSize1;
        /// <summary>
        /// Clip height from "clipping_height", used in the mirrored positions to dClippingSize1.
        /// </summary>
        public double dClippingSize2;
        /// <summary>
        /// True only when "plate_position" is exactly "RightOfBeam"; it sets the sign that puts the
        /// plate on the +RightVector or −RightVector side of the secondary web.
        /// </summary>
        public bool bPlateOnRight;
        /// <summary>
        /// Width of a full-depth plate along its top attachment. Zero or negative means the first
        /// build computes it from the main beam flange outstand and stores the result back here.
        /// </summary>
        public double dFullDepthTopWidth;
        public double dFullDepthBottomWidth;
        /// <summary>
        /// Height of a full-depth plate. When positive it spreads leftover depth into the flange
        /// gaps or stiffener offsets, or sets the bottom edge when nothing is welded at the bottom.
        /// </summary>
        public double dFullDepthLength;
        public string sSupportDoublerLength = String.Empty;
        /// <summary>
        /// Doubler id to weld to, read from "weld_to_doubler_id_". When positive, effectiveMainBeam
        /// wraps one doubler plate, the support plane is taken along that plate's OutVector, and
        /// its BeamWidth is subtracted as doubler thickness in the flange geometry.
        /// </summary>
        public int iDoublerToWeldTo;
        /// <summary>
        /// Read from "weld_top_object_id_"; a positive value only switches on the stiffener lookup,
        /// and the stiffener itself is taken from the group passed in, chosen by the "weld_top"
        /// text.
        /// </summary>
        public int iTopStiffenerGroupToWeldTo;
        public int iSidePlateGroupToWeldTo;
        /// <summary>
        /// Stiffener the top edge welds to, set only when "weld_top" starts with "Stiffener". At
        /// most one of this and cTopSidePlate is set, because the two branches exclude each other.
        /// </summary>
        public Stiffener cTopStiffener;
        /// <summary>
        /// Flange side plate the top edge welds to, set only when "weld_top" starts with
        /// "FlangePlate" and the connection's side plate group supplies one.
        /// </summary>
        public SidePlate cTopSidePlate;
        public int iBottomStiffenerGroupToWeldTo;
        /// <summary>
        /// Bottom counterpart of cTopStiffener, chosen from the "weld_bottom" text by the same
        /// rules.
        /// </summary>
        public Stiffener cBottomStiffener;
        public SidePlate cBottomSidePlate;
        public string sRevision = String.Empty;
        /// <summary>
        /// Connection type used only by the gusset path; the beam path reads
        /// connection.eConnectionType instead.
        /// </summary>
        public ConnType eConnType = ConnType.Unknown;
        /// <summary>
        /// False only when "slope" is present and is anything other than "SquareToMain"; a missing
        /// key keeps it true.
        /// </summary>
        public bool bSquareToMain = true;
        /// <summary>
        /// The member the web weld attaches to and whose faces give the support plane: the main
        /// beam, or a QBeam wrapping the left or right plate of a doubler when iDoublerToWeldTo is
        /// positive.
        /// </summary>
        public QBeam effectiveMainBeam;
        /// <summary>
        /// Member the gusset-path plate welds to. The second constructor sets it only for
        /// ColumnFlange and Unknown connection types, and the gusset build reads it from its first
        /// step on.
        /// </summary>
        public QBeam cPartToConnectTo;
        /// <summary>
        /// Gusset or plate that the gusset-path shear plate is bolted to; Insert replaces it with
        /// its argument before building.
        /// </summary>
        public QPlate cPlateToConnect;
        /// <summary>
        /// Support face the plate welds against, with the normal pointing toward the plate side.
        /// Either GetIntersectionPlane overload writes it, and every later geometry step in both
        /// build paths measures from it.
        /// </summary>
        public T3DGeometry.GeometricPlane cIntersectionPlane;
        /// <summary>
        /// Doubler on the secondary web, built from "doubler_id_" only when that value is a JSON
        /// object; CreateShearPlate places it on the opposite side of the web from the plate.
        /// </summary>
        public Doubler cDoubler;
        /// <summary>
        /// Weld along the support face, built from "weld_id_" in both constructors.
        /// </summary>
        public QWeld cWeld;
        /// <summary>
        /// Weld along the top edge, built only when "weld_top" names a target and "top_weld_id_" is
        /// a JSON object; cBottomWeld follows the same rule with the bottom keys.
        /// </summary>
        public QWeld cTopWeld;
        public QWeld cBottomWeld;
        public ShearPlate cNextShearPlate;

        /// <summary>
        /// The inserted plate part; null until a build runs. Part returns it, and GetBoltedParts
        /// and GetOuterSecondaryPlane read its geometry.
        /// </summary>
        public TSM.ContourPlate cShearPlate;
        public TSM.ContourPlate cPlateWasher;
        /// <summary>
        /// For Beam connections with a stiffener group: the group's first stiffener, recalculated
        /// by InsertConnection against the new plate once that plate exists.
        /// </summary>
        public Stiffener cOppositeStiffener;
        /// <summary>
        /// The group's clips, kept so the opposite stiffener can be shaped with them after the
        /// plate is inserted.
        /// </summary>
        public TSM.Chamfer cStiffRightClip;
        public TSM.Chamfer cStiffLeftClip;
        /// <summary>
        /// Set when a top or bottom stiffener without a web weld bounds the plate; that corner then
        /// gets no clip chamfer.
        /// </summary>
        public bool bStabilizer;
        /// <summary>
        /// Raw "clipping" text. Only the first constructor stores it; CreateShearPlate tests it for
        /// "Round", while MakeGussetShearPlate tests eClippingType.
        /// </summary>
        public string clippingType = string.Empty;


        /// <summary>
        /// Centre of the first bolt hole on the plate mid-plane, where the bolt column meets the
        /// gage line; GetBoltedParts offsets from it to the bolt group centre.
        /// </summary>
        public T3DGeometry.Point cFirstBoltPoint;
        /// <summary>
        /// Unit vector along the plate height, in both the support face and the plate mid-plane. It
        /// is turned to agree with the secondary beam's up direction (beam path) or the supporting
        /// part's OutVector (gusset path).
        /// </summary>
        public T3DGeometry.Vector cUpPlateVector;
        /// <summary>
        /// Unit vector in the plate plane pointing from the support face toward the bolts, computed
        /// as cUpPlateVector crossed with the side vector.
        /// </summary>
        public T3DGeometry.Vector cOutPerpVector;
        /// <summary>
        /// Stiffener group built by the second constructor from the connection's
        /// "stiffener_group_id"; the gusset build uses it to notch the plate and create the
        /// stiffeners.
        /// </summary>
        public StiffenerGroup stiffenerGroupS;

        /// <summary>
        /// Final material string: the input-variable default, overridden by "material_grade", then
        /// passed through InputVariables.GetMaterialName.
        /// </summary>
        public string sMaterialGrade;
        public string sPlateName;
        /// <summary>
        /// Per-instance counter appended to the part label; the first plate built by an instance is
        /// labelled "ShearPlate0", and each build increments it.
        /// </summary>
        private int ShearNumber;

        /// <summary>
        /// Target of the connection.Part delegate; returns null before a build.
        /// </summary>
        public TSM.ModelObject Part()
        {
            return cShearPlate;
        }

        /// <summary>
        /// Reads a beam-path spec. The stiffener group and doubler dictionary come from the caller.
        /// A failed lookup logs an error and throws VelnotoException, and by then the connection
        /// already holds this object's callbacks.
        /// </summary>
        public ShearPlate(Connection conn, JsonNamedValue jSpObj, Dictionary<int, Doubler> doublers, StiffenerGroup stiffenerGroup)
        {
            // connection is assigned before anything else because every later lookup and error log
            // goes through it.
            connection = conn;
            connection.shearPlate = this;
            connection.GetOuterSecondaryPlane = GetOuterSecondaryPlane;
            connection.Part = Part;
            connection.lGetBoltedParts.Add(GetBoltedParts);
            connection.GetOuterPlane = GetOuterPlane;

            // Read before the other values so that every error message below can carry the plate
            // id.
            iId = jSpObj.GetInt("id");

            // bolt_arrangement_id
            JsonNamedValue jBoltArrObj = jSpObj.GetNamedValue("bolt_arrangement_id");
            iBoltColumns = jBoltArrObj.GetInt("bolt_columns");
            iBoltRows = jBoltArrObj.GetInt("bolt_rows");
            dHorizBoltSpacing = jBoltArrObj.GetDouble("horizontal_bolt_spacing");
            dVerticalBoltSpacing = jBoltArrObj.GetDouble("vertical_bolt_spacing");

            // The "plate_edge" value becomes the outward edge distance and the "plate_top" value
            // the vertical one; CreateShearPlate uses them in exactly these roles.
            dBoltToHorizontalEdge = jSpObj.GetDouble("dist_bolt1_to_plate_edge");
            dBoltToVerticalEdge = jSpObj.GetDouble("dist_bolt1_to_plate_top");

            dDistBoltsToPlateBottom = jSpObj.GetDouble("dist_bolts_to_plate_bottom");
            dPlateThickness = jSpObj.GetDouble("plate_thickness");
            // With the 0.01 tolerance, a 12.7 plate gives 12.72.
            dEffectivePlateThickness = dPlateThickness + 2.0 * dTolerence;

            JsonNamedValue jWeldObj = jSpObj.GetNamedValue("weld_id_");
            cWeld = new QWeld(jWeldObj);

            dDownToFirstHole = jBoltArrObj.GetDouble("bolt1_vertical_offset");
            dHorizToFirstHole = jBoltArrObj.GetDouble("bolt1_horizontal_offset");
            // A zero or negative offset in the bolt arrangement falls back to the plate-level
            // distance from the main beam.
            if (dHorizToFirstHole <= 0.0)
            {
                dHorizToFirstHole = jSpObj.GetDouble("dist_bolt1_to_main_beam");
            }

            // The -1 default is passed to GetNamedValue; only a JSON object value produces a
            // Doubler, and any other value leaves cDoubler null.
            JsonNamedValue jDoublerObj = jSpObj.GetNamedValue("doubler_id_", -1);
            if ((jDoublerObj != null) && (jDoublerObj.Type == JValueType.jobject))
            {
                cDoubler = new Doubler(connection, jDoublerObj);
            }
            else
            {
                cDoubler = null;
            }

            // A missing key returns the -1 sentinel, which selects
            // Constants.SHEAR_PLATES.CORNER_RADIUS; an explicit 0 is kept and switches inner
            // rounding off.
            double dInCornerRad = jSpObj.GetDouble("inside_corner_radius", -1.0);
            dChamferRadiusIn = (dInCornerRad < 0.0) ? Constants.SHEAR_PLATES.CORNER_RADIUS : dInCornerRad;
            dChamferRadiusOut = jSpObj.GetDouble("chamfer_radius", 0.0);
            clippingType = jSpObj.GetString("clipping", string.Empty);
            // Exact, case-sensitive matches; text that matches none of the four leaves
            // eClippingType unchanged.
            if (clippingType == "Angled")
            {
                eClippingType = TSM.Chamfer.ChamferTypeEnum.CHAMFER_LINE;
            }
            else if (clippingType == "Square")
            {
                eClippingType = TSM.Chamfer.ChamferTypeEnum.CHAMFER_SQUARE;
            }
            else if (clippingType == "Arc")
            {
                eClippingType = TSM.Chamfer.ChamferTypeEnum.CHAMFER_ARC;
            }
            else if(clippingType == "Round")
            {
                eClippingType = TSM.Chamfer.ChamferTypeEnum.CHAMFER_ROUNDING;
            }

            // Height goes to size 2 and width to size 1; this fixes which chamfer dimension runs
            // along which plate edge when the clips are built.
            dClippingSize2 = jSpObj.GetDouble("clipping_height", 0.0);
            dClippingSize1 = jSpObj.GetDouble("clipping_width", 0.0);

            string strWeldTop = jSpObj.GetString("weld_top", string.Empty);
            // Blank or "None" means no top weld. Any other text tries to build one, but only when
            // "top_weld_id_" is a JSON object, so a target can be named with no weld object.
            if (!(string.IsNullOrWhiteSpace(strWeldTop) || (strWeldTop == "None")))
            {
                JsonNamedValue jWeldTop = jSpObj.GetNamedValue("top_weld_id_");
                if (jWeldTop.Type == JValueType.jobject)
                {
                    cTopWeld = new QWeld(jWeldTop);
                }
            }
            // Ordinal prefix test, so every "Stiffener_n" text lands here; GetCorrectStiffener
            // then picks the stiffener from the full text.
            if (strWeldTop.StartsWith("Stiffener", StringComparison.Ordinal))
            {
                iTopStiffenerGroupToWeldTo = jSpObj.GetInt("weld_top_object_id_");

                // A zero or negative object id skips the lookup entirely and leaves cTopStiffener
                // null, without an error.
                if (iTopStiffenerGroupToWeldTo > 0)
                {
                    if (stiffenerGroup != null)
                    {
                        cTopStiffener = GetCorrectStiffener(stiffenerGroup, strWeldTop);
                        if (cTopStiffener == null)
                        {
                            string sMessage = string.Format(CultureInfo.InvariantCulture, "Could not find the proper Stiffener ({1}) in StiffenerGroup with id = {0} to weld top of shear plate to.", iTopStiffenerGroupToWeldTo, strWeldTop);
                            connection.LogError(sMessage, Log.ErrLevel.Error, Log.PartType.ShearPlate, iId);
                            // Thrown after logging, so callers receive a VelnotoException whose
                            // message has already been recorded.
                            throw new VelnotoException();
                        }
                    }
                    else
                    {
                        string sMessage = string.Format(CultureInfo.InvariantCulture, "Could not find a StiffenerGroup with id = {0} to weld top of shear plate to.", iTopStiffenerGroupToWeldTo);
                        connection.LogError(sMessage, Log.ErrLevel.Error, Log.PartType.ShearPlate, iId);
                        throw new VelnotoException();
                    }
                }
            }
            else if (strWeldTop.StartsWith("FlangePlate", StringComparison.Ordinal))
            {
                // Both the side plate group and its top flange side plate must exist; otherwise
                // the spec cannot be met and construction stops with a logged error.
                if ((connection.sidePlateGroup != null) && (connection.sidePlateGroup.cTopFlangeSideConnPlate != null))
                {
                    cTopSidePlate = connection.sidePlateGroup.cTopFlangeSideConnPlate;
                }
                else
                {
                    string sMessage = string.Format(CultureInfo.InvariantCulture, "Could not find a flange plate to weld the top of the shear plate to.");
                    connection.LogError(sMessage, Log.ErrLevel.Error, Log.PartType.ShearPlate, iId);
                    throw new VelnotoException();
                }
            }


            // Same rules as the top attachment, with the bottom keys and the bottom flange side
            // plate.
            string strWeldBottom = jSpObj.GetString("weld_bottom", string.Empty);
            if (!(string.IsNullOrWhiteSpace(strWeldBottom) || (strWeldBottom == "None")))
            {
                JsonNamedValue jWeldBottom = jSpObj.GetNamedValue("bottom_weld_id_");
                if (jWeldBottom.Type == JValueType.jobject)
                {
                    cBottomWeld = new QWeld(jWeldBottom);
                }
            }
            if (strWeldBottom.StartsWith("Stiffener", StringComparison.Ordinal))
            {
                iBottomStiffenerGroupToWeldTo = jSpObj.GetInt("weld_bottom_object_id_");

                if (iBottomStiffenerGroupToWeldTo > 0)
                {
                    if (stiffenerGroup != null)
                    {
                        cBottomStiffener = GetCorrectStiffener(stiffenerGroup, strWeldBottom);
                        if (cBottomStiffener == null)
                        {
                            string sMessage = string.Format(CultureInfo.InvariantCulture, "Could not find the proper Stiffener ({1}) in StiffenerGroup with id = {0} to weld bottom of shear plate to.", iBottomStiffenerGroupToWeldTo, strWeldBottom);
                            connection.LogError(sMessage, Log.ErrLevel.Error, Log.PartType.ShearPlate, iId);
                            throw new VelnotoException();
                        }
                    }
                    else
                    {
                        string sMessage = string.Format(CultureInfo.InvariantCulture, "Could not find a StiffenerGroup with id = {0} to weld the bottom of the shear plate to.", iBottomStiffenerGroupToWeldTo);
                        connection.LogError(sMessage, Log.ErrLevel.Error, Log.PartType.ShearPlate, iId);
                        throw new VelnotoException();
                    }
                }
            }
            else if (strWeldBottom.StartsWith("FlangePlate", StringComparison.Ordinal))
            {
                if ((connection.sidePlateGroup != null) && (connection.sidePlateGroup.cBottomFlangeSideConnPlate != null))
                {
                    cBottomSidePlate = connection.sidePlateGroup.cBottomFlangeSideConnPlate;
                }
                else
                {
                    string sMessage = string.Format(CultureInfo.InvariantCulture, "Could not find a flange plate to weld the bottom of the shear plate to.");
                    connection.LogError(sMessage, Log.ErrLevel.Error, Log.PartType.ShearPlate, iId);
                    throw new VelnotoException();
                }
            }

            // For main-beam connections, the group's first stiffener becomes the opposite
            // stiffener, and the group's clips are kept to shape it after insertion.
            if ((connection.eConnectionType == ConnType.Beam) && (stiffenerGroup != null))
            {
                cOppositeStiffener = stiffenerGroup.lStiffeners[0];
                cStiffRightClip = stiffenerGroup.cRightClip;
                cStiffLeftClip = stiffenerGroup.cLeftClip;
            }

            string strPlatePosition = jSpObj.GetString("plate_position", string.Empty);
            bPlateOnRight = (strPlatePosition == "RightOfBeam");

            // A positive id must be a key of the doublers dictionary. The plate then welds to the
            // doubler plate on the secondary beam's side, as chosen by GetCorrectPlate.
            iDoublerToWeldTo = jSpObj.GetInt("weld_to_doubler_id_");
            if(iDoublerToWeldTo > 0)
            {
                if(doublers.ContainsKey(iDoublerToWeldTo))
                {
                    effectiveMainBeam = GetCorrectPlate(doublers[iDoublerToWeldTo]);
                }
                else
                {
                    string sMessage = string.Format(CultureInfo.InvariantCulture, "Could not find doubler with id = {0} to weld shear plate to.", iDoublerToWeldTo);
                    connection.LogError(sMessage, Log.ErrLevel.Error, Log.PartType.ShearPlate, iId);
                    throw new VelnotoException();
                }
            }
            else
            {
                // With no doubler id, the plate welds straight to the main beam.
                effectiveMainBeam = connection.mainBeam;
            }

            string strSlope = jSpObj.GetString("slope", "SquareToMain");
            bSquareToMain = (strSlope == "SquareToMain");
            dFullDepthTopWidth = jSpObj.GetDouble("full_depth_top_width", 0.0);
            dFullDepthBottomWidth = jSpObj.GetDouble("full_depth_bottom_width", 0.0);
            dFullDepthLength = jSpObj.GetDouble("full_depth_length", 0.0);

            // The order matters: each line can replace the previous value, so the JSON grade beats
            // the default, and GetMaterialName is applied to whichever value wins.
            sMaterialGrade = connection.cInputVars.sShearPlateMat;
            sMaterialGrade = jSpObj.GetString("material_grade", sMaterialGrade);
            sMaterialGrade = InputVariables.GetMaterialName(sMaterialGrade);
            // The field's current value is the default, so a missing key leaves sPlateName null
            // and the part keeps its own name.
            sPlateName = jSpObj.GetString("plate_name", sPlateName);
        }

        /// <summary>
        /// Reads a gusset-path spec. Unlike the first constructor it does not set
        /// connection.shearPlate or GetOuterSecondaryPlane, it builds its own stiffener group, and
        /// it has no flange side plate branch. It also never reads a doubler to weld to, so
        /// effectiveMainBeam is always the main beam.
        /// </summary>
        public ShearPlate(Connection conn, JsonNamedValue jSpObj, TSM.ContourPlate plate, ConnType connType)
        {
            connection = conn;
            // Only these two types get a supporting part here; for any other type cPartToConnectTo
            // stays null.
            if (connType == ConnType.ColumnFlange || connType == ConnType.Unknown)
            {
                cPartToConnectTo = conn.mainBeam;
            }
            // Wraps the given model plate so that its centre, thickness and side vector can be
            // read during the build.
            cPlateToConnect = new QPlate(connection.model.cModel, plate);
            eConnType = connType;
            connection.Part = Part;
            connection.lGetBoltedParts.Add(GetBoltedParts);
            connection.GetOuterPlane = GetOuterPlane;

            iId = jSpObj.GetInt("id");

            // bolt_arrangement_id
            JsonNamedValue jBoltArrObj = jSpObj.GetNamedValue("bolt_arrangement_id");
            iBoltColumns = jBoltArrObj.GetInt("bolt_columns");
            iBoltRows = jBoltArrObj.GetInt("bolt_rows");
            JsonNamedValue jBolt = jBoltArrObj.GetNamedValue("bolt_id");
            dHorizBoltSpacing = jBoltArrObj.GetDouble("horizontal_bolt_spacing");
            dVerticalBoltSpacing = jBoltArrObj.GetDouble("vertical_bolt_spacing");

            dBoltToHorizontalEdge = jSpObj.GetDouble("dist_bolt1_to_plate_edge");
            dBoltToVerticalEdge = jSpObj.GetDouble("dist_bolt1_to_plate_top");

            dDistBoltsToPlateBottom = jSpObj.GetDouble("dist_bolts_to_plate_bottom");
            dPlateThickness = jSpObj.GetDouble("plate_thickness");
            dEffectivePlateThickness = dPlateThickness + 2.0 * dTolerence;

            JsonNamedValue jWeldObj = jSpObj.GetNamedValue("weld_id_");
            cWeld = new QWeld(jWeldObj);

            dDownToFirstHole = jBoltArrObj.GetDouble("bolt1_vertical_offset");
            dHorizToFirstHole = jBoltArrObj.GetDouble("bolt1_horizontal_offset");
            if (dHorizToFirstHole <= 0.0)
            {
                dHorizToFirstHole = jSpObj.GetDouble("dist_bolt1_to_main_beam");
            }

            JsonNamedValue jDoublerObj = jSpObj.GetNamedValue("doubler_id_", -1);
            if ((jDoublerObj != null) && (jDoublerObj.Type == JValueType.jobject))
            {
                cDoubler = new Doubler(connection, jDoublerObj);
            }
            else
            {
                cDoubler = null;
            }

            double dInCornerRad = jSpObj.GetDouble("inside_corner_radius", -1.0);
            dChamferRadiusIn = (dInCornerRad < 0.0) ? Constants.SHEAR_PLATES.CORNER_RADIUS : dInCornerRad;
            dChamferRadiusOut = jSpObj.GetDouble("chamfer_radius", 0.0);
            // The clipping text is kept only in a local, so clippingType keeps its empty initial
            // value for objects made this way.
            String s = jSpObj.GetString("clipping", string.Empty);
            if (s == "Angled")
            {
                eClippingType = TSM.Chamfer.ChamferTypeEnum.CHAMFER_LINE;
            }
            else if (s == "Square")
            {
                eClippingType = TSM.Chamfer.ChamferTypeEnum.CHAMFER_SQUARE;
            }
            else if (s == "Arc")
            {
                eClippingType = TSM.Chamfer.ChamferTypeEnum.CHAMFER_ARC;
            }
            else if (s == "Round")
            {
                eClippingType = TSM.Chamfer.ChamferTypeEnum.CHAMFER_ROUNDING;
            }

            dClippingSize2 = jSpObj.GetDouble("clipping_height", 0.0);
            dClippingSize1 = jSpObj.GetDouble("clipping_width", 0.0);
            // The stiffener group comes from the connection's JSON, not from the plate spec. A
            // present value that is not an object is an error; an absent value leaves
            // stiffenerGroupS null.
            JsonNamedValue stiffGroupObj = connection.jConnObj.GetNamedValue("stiffener_group_id");
            if (stiffGroupObj != null)
            {
                if (stiffGroupObj.Type != JValueType.jobject)
                {
                    string message = string.Format(CultureInfo.InvariantCulture, "Stiffener group object improperly formatted in connection_specs_id: {0}.", connection.iConnectionID);
                    connection.LogError(message, Log.ErrLevel.Error, Log.PartType.ShearPlate, iId);
                    throw new VelnotoException();
                }
                // Passes null as the group constructor's third argument.
                stiffenerGroupS = new StiffenerGroup(connection, stiffGroupObj, null);
            }
            string strWeldTop = jSpObj.GetString("weld_top", string.Empty);
            if (!(string.IsNullOrWhiteSpace(strWeldTop) || (strWeldTop == "None")))
            {
                JsonNamedValue jWeldTop = jSpObj.GetNamedValue("top_weld_id_");
                if (jWeldTop.Type == JValueType.jobject)
                {
                    cTopWeld = new QWeld(jWeldTop);
                }
            }
            // Only "Stiffener..." targets are looked up here; this constructor has no branch for
            // flange side plates.
            if (strWeldTop.StartsWith("Stiffener", StringComparison.Ordinal))
            {
                iTopStiffenerGroupToWeldTo = jSpObj.GetInt("weld_top_object_id_");

                if (iTopStiffenerGroupToWeldTo > 0)
                {
                    if (stiffenerGroupS != null)
                    {
                        cTopStiffener = GetCorrectStiffener(stiffenerGroupS, strWeldTop);
                        if (cTopStiffener == null)
                        {
                            string sMessage = string.Format(CultureInfo.InvariantCulture, "Could not find the proper Stiffener ({1}) in StiffenerGroup with id = {0} to weld top of shear plate to.", iTopStiffenerGroupToWeldTo, strWeldTop);
                            connection.LogError(sMessage, Log.ErrLevel.Error, Log.PartType.ShearPlate, iId);
                            throw new VelnotoException();
                        }
                    }
                    else
                    {
                        string sMessage = string.Format(CultureInfo.InvariantCulture, "Could not find a StiffenerGroup with id = {0} to weld top of shear plate to.", iTopStiffenerGroupToWeldTo);
                        connection.LogError(sMessage, Log.ErrLevel.Error, Log.PartType.ShearPlate, iId);
                        throw new VelnotoException();
                    }
                }
            }
            string strWeldBottom = jSpObj.GetString("weld_bottom", string.Empty);
            if (!(string.IsNullOrWhiteSpace(strWeldBottom) || (strWeldBottom == "None")))
            {
                JsonNamedValue jWeldBottom = jSpObj.GetNamedValue("bottom_weld_id_");
                if (jWeldBottom.Type == JValueType.jobject)
                {
                    cBottomWeld = new QWeld(jWeldBottom);
                }
            }
            if (strWeldBottom.StartsWith("Stiffener", StringComparison.Ordinal))
            {
                iBottomStiffenerGroupToWeldTo = jSpObj.GetInt("weld_bottom_object_id_");

                if (iBottomStiffenerGroupToWeldTo > 0)
                {
                    if (stiffenerGroupS != null)
                    {
                        cBottomStiffener = GetCorrectStiffener(stiffenerGroupS, strWeldBottom);
                        if (cBottomStiffener == null)
                        {
                            string sMessage = string.Format(CultureInfo.InvariantCulture, "Could not find the proper Stiffener ({1}) in StiffenerGroup with id = {0} to weld bottom of shear plate to.", iBottomStiffenerGroupToWeldTo, strWeldBottom);
                            connection.LogError(sMessage, Log.ErrLevel.Error, Log.PartType.ShearPlate, iId);
                            throw new VelnotoException();
                        }
                    }
                    else
                    {
                        string sMessage = string.Format(CultureInfo.InvariantCulture, "Could not find a StiffenerGroup with id = {0} to weld the bottom of the shear plate to.", iBottomStiffenerGroupToWeldTo);
                        connection.LogError(sMessage, Log.ErrLevel.Error, Log.PartType.ShearPlate, iId);
                        throw new VelnotoException();
                    }
                }
            }
            string strPlatePosition = jSpObj.GetString("plate_position", string.Empty);
            bPlateOnRight = strPlatePosition == "RightOfBeam";

            // No doubler can be chosen on this path, so the web weld always goes to the main beam.
            effectiveMainBeam = connection.mainBeam;

            string strSlope = jSpObj.GetString("slope", "SquareToMain");
            bSquareToMain = strSlope == "SquareToMain";
            dFullDepthTopWidth = jSpObj.GetDouble("full_depth_top_width", 0.0);
            dFullDepthBottomWidth = jSpObj.GetDouble("full_depth_bottom_width", 0.0);
            dFullDepthLength = jSpObj.GetDouble("full_depth_length", 0.0);

            sMaterialGrade = connection.cInputVars.sShearPlateMat;
            sMaterialGrade = jSpObj.GetString("material_grade", sMaterialGrade);
            sMaterialGrade = InputVariables.GetMaterialName(sMaterialGrade);
            sPlateName = jSpObj.GetString("plate_name", sPlateName);
        }

        // Get PartType.
        public Log.PartType PartType { get { return Log.PartType.ShearPlate; } }
        /// <summary>
        /// Callback registered in connection.lGetBoltedParts. For SECONDARY or GUSSET beam types it
        /// appends the doubler (when there is one) and then the shear plate to partsList. It reads
        /// cShearPlate's contour and cFirstBoltPoint, so it must run after a build.
        /// </summary>
        public void GetBoltedParts(ref List<BoltedPart> partsList, BeamBolts beambolts, QBolts qBolts, string partType, string beamType, bool isMainPart)
        {
            // Any other beam type leaves partsList untouched.
            if ((beamType != "SECONDARY") && (beamType != "GUSSET")) return;

            if (cDoubler != null)
            {
                BoltedPart doubPart = new BoltedPart(qBolts.cBoltedBeam) { cPart = cDoubler.cDoublerPlate, ePartType = Log.PartType.Doubler };
                // Select reads the doubler plate's current state from the model before its
                // coordinate system origin is used as the part's centre.
                cDoubler.cDoublerPlate.Select();
                doubPart.cCenterPoint = cDoubler.cDoublerPlate.GetCoordinateSystem().Origin;
                doubPart.dPartThickness = cDoubler.dThickness;
                partsList.Add(doubPart);
            }

            // Uses the hole type of qBolts' bolted part. The reported thickness is then replaced
            // by the effective thickness, e.g. 10.02 for a 10 plate.
            BoltedPart sPart = qBolts.GetBoltedPart(cShearPlate, Log.PartType.ShearPlate, qBolts.cBoltedPart.eHoleType, false);
            sPart.dPartThickness = dEffectivePlateThickness;
            sPart.bMainPart = isMainPart;
            // The first stored contour point is used as the centre point; it is a plate corner,
            // not the geometric centre.
            TSM.ContourPoint p1 = (TSM.ContourPoint)cShearPlate.Contour.ContourPoints[0];
            sPart.cCenterPoint = new T3DGeometry.Point(p1.X, p1.Y, p1.Z);
            partsList.Add(sPart);

            // Update beambolts so that we can use it for clips when we warn
            if ((beamType == "GUSSET") && (connection.gussetPlate != null))
            {
                T3DGeometry.CoordinateSystem pCS = connection.gussetPlate.cPlate.GetCoordinateSystem();
                // Moves from the first bolt to the bolt group centre, using the beambolts layout
                // rather than this plate's. It goes down (rows − 1) × half the row pitch along
                // cUpPlateVector and out (columns − 1) × half the column pitch along
                // cOutPerpVector. Example: 3 rows at 75 and 2 columns at 80 give 75 down and 40
                // out.
                T3DGeometry.Point bp = cFirstBoltPoint + (T3DGeometry.Point)((beambolts.iBoltRows - 1) * (-0.5 * beambolts.dVerticalBoltSpacing) * cUpPlateVector) + (T3DGeometry.Point)((beambolts.iBoltColumns - 1) * (0.5 * beambolts.dHorizontalBoltSpacing) * cOutPerpVector);

                // The centre is converted into the gusset plate's local coordinate system; its
                // local X and Y become the bolts' horizontal and vertical offsets.
                T3DGeometry.Point bTemp = T3DGeometry.MatrixFactory.ToCoordinateSystem(pCS).Transform(bp);
                beambolts.dHorizontalOffset = bTemp.X;
                beambolts.dVerticalOffset = bTemp.Y;
            }
        }

        /// <summary>
        /// Picks the doubler plate on the same side of the main web as the secondary beam and wraps
        /// it as a QBeam, so it can act as the support for plane and weld calculations.
        /// </summary>
        private QBeam GetCorrectPlate(Doubler doubler)
        {
            if (!connection.mainBeam.FillerBeamToRight(connection.fillerBeam))
            {
                return new QBeam(connection.model.cModel, doubler.cLeftDoublerPlate, true);
            }
            return new QBeam(connection.model.cModel, doubler.cRightDoublerPlate, true);
        }

        /// <summary>
        /// Maps the exact texts "Stiffener_0" to "Stiffener_3" to list indices 0 to 3. Any other
        /// text returns null, which both constructors report as an error. The group must hold at
        /// least index + 1 stiffeners.
        /// </summary>
        private Stiffener GetCorrectStiffener(StiffenerGroup stiffenerGroup, string position)
        {
            if (position == "Stiffener_0")
            {
                return stiffenerGroup.lStiffeners[0];
            }
            else if (position == "Stiffener_1")
            {
                return stiffenerGroup.lStiffeners[1];
            }
            else if (position == "Stiffener_2")
            {
                return stiffenerGroup.lStiffeners[2];
            }
            else if (position == "Stiffener_3")
            {
                return stiffenerGroup.lStiffeners[3];
            }
            return null;
        }
        /// <summary>
        /// Beam-path entry. It rejects HSS secondaries and those with an empty or column-like name,
        /// and returns quietly when there are no bolt rows. It then computes the support plane,
        /// prepares the beam and creates the plate, in that order, because each step reads fields
        /// the previous one set.
        /// </summary>
        public void InsertConnection()
        {
            QBeam cCheckBeam = null;
            // An HSS secondary is refused with a logged error before any model change.
            if (connection.fillerBeam.eBeamType == QBeam.BeamType.HSS)
            {
                string sMessage = string.Format(CultureInfo.InvariantCulture, "Secondary beam was of the wrong type: {0}. A shear plate connection is inappropriate.", connection.fillerBeam.eBeamType);
                connection.LogError(sMessage, Log.ErrLevel.Error, Log.PartType.ShearPlate, iId);
                throw new VelnotoException();
            }
            // An empty name or any of these five names counts as the wrong kind of secondary
            // member.
            if ((string.IsNullOrEmpty(connection.fillerBeam.Name)) || (connection.fillerBeam.Name == "COLUMN") || (connection.fillerBeam.Name == "V_BRACE") || (connection.fillerBeam.Name == "POST") || (connection.fillerBeam.Name == "HANGER") || (connection.fillerBeam.Name == "STUB_COLUMN"))
            {
                string sMessage = string.Format(CultureInfo.InvariantCulture, "Secondary beam was of the wrong type: {0}.", connection.fillerBeam.Name);
                connection.LogError(sMessage, Log.ErrLevel.Error, Log.PartType.ShearPlate, iId);
                throw new VelnotoException();
            }
            // Zero bolt rows means no plate: nothing is cut, inserted or welded, and cShearPlate
            // stays null.
            if (iBoltRows == 0)
            {
                return;
            }
            if ((effectiveMainBeam.Part.Profile.ProfileString.StartsWith("HSS", StringComparison.OrdinalIgnoreCase)) && (cCheckBeam != null) && (sSupportDoublerLength == "1"))
            {
                string sMessage = string.Format(CultureInfo.InvariantCulture, "Main beam was HHS with opposite beam. We don't connect those yet.");
                connection.LogError(sMessage, Log.ErrLevel.Error, Log.PartType.ShearPlate, iId);
                throw new VelnotoException();
            }

            try
            {
                // Sets cIntersectionPlane, which both the beam preparation and the plate outline
                // read.
                GetIntersectionPlane();

                // The secondary beam is cut back and coped against the support plane before the
                // plate exists.
                PrepFillerBeam();

                cShearPlate = new TSM.ContourPlate();

                CreateShearPlate(ref cShearPlate);

                PrepShearPlate(ref cShearPlate);

                // The opposite stiffener is placed from the line where the inserted plate's plane
                // meets the main web, so this step must follow CreateShearPlate.
                if (cOppositeStiffener != null)
                {
                    T3DGeometry.Line lineMainBeamWeb = T3DGeometry.Intersection.PlaneToPlane(new T3DGeometry.GeometricPlane(cShearPlate.GetCoordinateSystem()), connection.mainBeam.GetWebPlane());
                    // Keeps X and Z from the intersection line's origin but takes Y from the
                    // connection's centre intersect point, giving the stiffener's start point.
                    T3DGeometry.Point pStartPoint = new T3DGeometry.Point(lineMainBeamWeb.Origin.X, connection.GetCenterIntersectPoint().Y, lineMainBeamWeb.Origin.Z);
                    cOppositeStiffener.calcOppStiffener(cStiffRightClip, cStiffLeftClip,pStartPoint);
                }

            }
            catch (VelnotoException)
            {
                // A VelnotoException has already been logged, so a fresh one is thrown without
                // logging again.
                throw new VelnotoException();
            }
            catch (Exception e)
            {
                // Any other exception is logged under this plate's id with its message and
                // converted, so callers only need to handle VelnotoException.
                string sMessage = string.Format(CultureInfo.InvariantCulture, e.Message);
                connection.LogError(sMessage, Log.ErrLevel.Error, Log.PartType.ShearPlate, iId);
                throw new VelnotoException();
            }
        }

        /// <summary>
        /// Gusset-path entry: stores the plate to bolt to, then builds. Exceptions are handled the
        /// same way as in InsertConnection.
        /// </summary>
        public void Insert(QPlate plateToConnect)
        {
            try
            {
                cPlateToConnect = plateToConnect;
                MakeGussetShearPlate();
            }
            catch (VelnotoException)
            {
                throw new VelnotoException();
            }
            catch (Exception e)
            {
                string sMessage = string.Format(CultureInfo.InvariantCulture, e.Message);
                connection.LogError(sMessage, Log.ErrLevel.Error, Log.PartType.ShearPlate, iId);
                throw new VelnotoException();
            }
        }

        /// <summary>
        /// Sets cIntersectionPlane to the face of the given part nearest the plate's centre; the
        /// parameters hide the fields of the same names. Example: a BeamWidth of 200 puts the plane
        /// 100 along RightVector, with that normal, when the plate centre lies on that side (dot ≥
        /// 0). Otherwise the plane sits at −100 with the normal reversed.
        /// </summary>
        public void GetIntersectionPlane(QBeam cPartToConnectTo, QPlate cPlateToConnect, ConnType eConnType)
        {
            // First we Determine the side of the column/beam we want to connect to:
            T3DGeometry.Vector cCenterToStart = new T3DGeometry.Vector(cPlateToConnect.CenterPoint - cPartToConnectTo.StartPoint);
            // ColumnFlange measures along the part's UpVector, so its face is half the BeamHeight
            // from the start point; a zero dot product, with the plate centre in the part's
            // mid-plane, picks the positive side.
            if (eConnType == ConnType.ColumnFlange)
            {
                double dHalfBeamWidth = cPartToConnectTo.BeamHeight * 0.5;
                if (cPartToConnectTo.UpVector.Dot(cCenterToStart) >= 0.0)
                {
                    cIntersectionPlane = new T3DGeometry.GeometricPlane((T3DGeometry.Point)cPartToConnectTo.StartPoint + (T3DGeometry.Point)(cPartToConnectTo.UpVector * dHalfBeamWidth), cPartToConnectTo.UpVector);
                }
                else
                {
                    cIntersectionPlane = new T3DGeometry.GeometricPlane((T3DGeometry.Point)cPartToConnectTo.StartPoint - (T3DGeometry.Point)(cPartToConnectTo.UpVector * dHalfBeamWidth), -1.0 * cPartToConnectTo.UpVector);
                }
            }
            else
            {
                double dHalfBeamWidth;
                // For a channel the face used is the web, half the web thickness from the start
                // point, rather than half the overall width.
                if(cPartToConnectTo.eBeamType == QBeam.BeamType.Channel)
                {
                    dHalfBeamWidth = cPartToConnectTo.WebThickness * 0.5;
                }
                else
                {
                    dHalfBeamWidth = cPartToConnectTo.BeamWidth * 0.5;
                }
                
                if (cPartToConnectTo.RightVector.Dot(cCenterToStart) >= 0.0)
                {
                    cIntersectionPlane = new T3DGeometry.GeometricPlane((T3DGeometry.Point)cPartToConnectTo.StartPoint + (T3DGeometry.Point)(cPartToConnectTo.RightVector * dHalfBeamWidth), cPartToConnectTo.RightVector);
                }
                else
                {
                    cIntersectionPlane = new T3DGeometry.GeometricPlane((T3DGeometry.Point)cPartToConnectTo.StartPoint - (T3DGeometry.Point)(cPartToConnectTo.RightVector * dHalfBeamWidth), -1.0 * cPartToConnectTo.RightVector);
                }
            }
        }

        /// <summary>
        /// Beam-path support plane, chosen by connection type, with the normal toward the secondary
        /// beam. Embed, built-up column plate and any doubler weld use the face half the BeamWidth
        /// along OutVector. HSS supports ask the main beam for the face hit by the plate's centre
        /// line. A ColumnFlange without a doubler uses the flange above or below, and every other
        /// type uses the web face on the secondary beam's side.
        /// </summary>
        public void GetIntersectionPlane()
        {
            // First we Determine the side of the column/beam we want to connect to:
            double dHalfBeamWidth;
            // A column flange with a doubler to weld to falls through to the OutVector branch
            // below, because the doubler plate is then the support.
            if ((connection.eConnectionType == ConnType.ColumnFlange) && (iDoublerToWeldTo <= 0))
            {
                dHalfBeamWidth = effectiveMainBeam.BeamHeight * 0.5;
                if (effectiveMainBeam.FillerBeamAbove(connection.fillerBeam))
                {
                    cIntersectionPlane = new T3DGeometry.GeometricPlane((T3DGeometry.Point)effectiveMainBeam.StartPoint + (T3DGeometry.Point)(effectiveMainBeam.UpVector * dHalfBeamWidth), effectiveMainBeam.UpVector);
                }
                else
                {
                    cIntersectionPlane = new T3DGeometry.GeometricPlane((T3DGeometry.Point)effectiveMainBeam.StartPoint - (T3DGeometry.Point)(effectiveMainBeam.UpVector * dHalfBeamWidth), -1.0 * effectiveMainBeam.UpVector);
                }
            }
            else if (connection.eConnectionType == ConnType.Embed || connection.eConnectionType == ConnType.BeamToBuiltUpColumnPlate || iDoublerToWeldTo > 0)
            {
                dHalfBeamWidth = effectiveMainBeam.BeamWidth * 0.5;
                // No side test here: the normal is always OutVector; e.g. a doubler plate with
                // BeamWidth 20 gives a plane 10 along OutVector from its start point.
                cIntersectionPlane = new T3DGeometry.GeometricPlane(effectiveMainBeam.StartPoint + (T3DGeometry.Point)(effectiveMainBeam.OutVector * dHalfBeamWidth),
                    effectiveMainBeam.OutVector);
            }
            else if((connection.eConnectionType == ConnType.BeamToHSSColumn) || (connection.eConnectionType == ConnType.BeamToHSSBeam))
            {
                T3DGeometry.Line lineCenter;
                // Offset of the plate mid-plane from the secondary web centre: half of web plus
                // effective plate, e.g. (8 + 10.02) / 2 = 9.01.
                dHalfBeamWidth = 0.5 * (connection.fillerBeam.WebThickness + dEffectivePlateThickness);
                if(bPlateOnRight)
                {
                    lineCenter = new T3DGeometry.Line(connection.fillerBeam.StartPoint + (T3DGeometry.Point)(dHalfBeamWidth * connection.fillerBeam.RightVector),
                    connection.fillerBeam.OutVector);
                }
                else
                {
                    lineCenter = new T3DGeometry.Line(connection.fillerBeam.StartPoint + (T3DGeometry.Point)(-dHalfBeamWidth * connection.fillerBeam.RightVector),
                    connection.fillerBeam.OutVector);
                }
                // The main beam decides which HSS face the plate's centre line crosses and returns
                // that face as the plane.
                cIntersectionPlane = connection.mainBeam.GetHSSIntersectionPlane(lineCenter);
            }
            else
            {
                // Half the web thickness, e.g. 4 for an 8 web, so the plane is the web face turned
                // toward the secondary beam.
                dHalfBeamWidth = effectiveMainBeam.WebThickness * 0.5;
                if (effectiveMainBeam.FillerBeamToRight(connection.fillerBeam))
                {
                    cIntersectionPlane = new T3DGeometry.GeometricPlane((T3DGeometry.Point)effectiveMainBeam.StartPoint + (T3DGeometry.Point)(effectiveMainBeam.RightVector * dHalfBeamWidth), effectiveMainBeam.RightVector);
                }
                else
                {
                    cIntersectionPlane = new T3DGeometry.GeometricPlane((T3DGeometry.Point)effectiveMainBeam.StartPoint - (T3DGeometry.Point)(effectiveMainBeam.RightVector * dHalfBeamWidth), -1.0 * effectiveMainBeam.RightVector);
                }
            }
        }

        /// <summary>
        /// Recomputes the plane on every call from the current beam geometry, then returns the
        /// stored field.
        /// </summary>
        public T3DGeometry.GeometricPlane GetIntersectPlane()
        {
            GetIntersectionPlane();
            return cIntersectionPlane;
        }

        /// <summary>
        /// Target of connection.GetOuterPlane: requests for the secondary side go to
        /// GetOuterSecondaryPlane with the side text; all others get the connection's work plane.
        /// </summary>
        public T3DGeometry.GeometricPlane GetOuterPlane(bool bSecondary, string side)
        {
            if (bSecondary)
            {
                return GetOuterSecondaryPlane(side);
            }
            return connection.GetWorkPlane();
        }

        /// <summary>
        /// Builds the beam-path plate from intersecting planes, then inserts it and adds everything
        /// tied to it; cIntersectionPlane must already be set, and the ref argument is cShearPlate
        /// itself. It first derives the plate mid-plane, a reference face, the bolt and edge
        /// planes, and the four base corners. It then reshapes the top and bottom ends for their
        /// attachment and assembles the contour. Last it inserts and phases the part, adds welds
        /// and weld moves, makes the doubler and cuts any skewed clips.
        /// </summary>
        private void CreateShearPlate(ref TSM.ContourPlate shearPlate)
        {
            /*
             * Intersection plane and planes representing the side of the coped beam are known
             * We find the line of intersection between these planes for beam 1 and beam2
             * The intersection plane associated with the reference beam is first determined
             */

            // Angle to the width of the beam
            double dThetaLocal = connection.fillerBeam.RightVector.GetAngleBetween(cIntersectionPlane.Normal);
            // The angle above is between the secondary beam's side vector and the support normal:
            // π/2 when square, e.g. π/3 at a 30° skew. The sign puts the plate on the +RightVector
            // side when bPlateOnRight is true.
            double dSign;
            if (bPlateOnRight) { dSign = 1.0; }
            else { dSign = -1.0; }
            // The connection plate begins at the inner edge of the flange of secondary beam

            T3DGeometry.GeometricPlane faceOfFiller = new T3DGeometry.GeometricPlane(connection.fillerBeam.StartPoint + (T3DGeometry.Point)(dSign * ((connection.fillerBeam.WebThickness + dEffectivePlateThickness) * 0.5) * connection.fillerBeam.RightVector), -dSign * connection.fillerBeam.RightVector);
            T3DGeometry.GeometricPlane oldPlate;
            // The other end of the shear plate depends on how we want it to attach to secondary beam
            double dPlateRef = 1.0;
            // Taken for acute angles only. The plane offset is half of (web + effective plate −
            // sign × thickness): with an 8 web and a 10 plate that gives 4.01 on the right side,
            // at the web, and −14.01 on the left. dPlateRef becomes −1.
            if (Math.Abs(dThetaLocal) - (Math.PI * 0.5) < 0.0) // Not parallel so we will end at a plate edge
            {
                oldPlate = new T3DGeometry.GeometricPlane(connection.fillerBeam.StartPoint + (T3DGeometry.Point)(dSign * (0.5 * (connection.fillerBeam.WebThickness + dEffectivePlateThickness - dSign * dPlateThickness)) * connection.fillerBeam.RightVector), connection.fillerBeam.RightVector);
                dPlateRef = -1.0;
            }
            else if (Math.Round((Math.Abs(dThetaLocal) - (Math.PI * 0.5)), 2) == 0.0 && cWeld != null && (string.IsNullOrWhiteSpace(cWeld.sWeldType1) && cWeld.sWeldType2 == "CJP")) // Parallel, but opp weld with CJP, end at plate edge
            {
                // Reached only when the angle is within rounding of π/2 or just above it and the
                // main weld has CJP on its second side alone; it uses the same plane as the acute
                // case.
                oldPlate = new T3DGeometry.GeometricPlane(connection.fillerBeam.StartPoint + (T3DGeometry.Point)(dSign * (0.5 * (connection.fillerBeam.WebThickness + dEffectivePlateThickness - dSign * dPlateThickness)) * connection.fillerBeam.RightVector), connection.fillerBeam.RightVector);
                dPlateRef = -1.0;
            }
            else // We extend past the edge for fillet welds for shear connections with Opposite welds
            {
                // Here the offset uses + sign × thickness, giving 14.01 on the right and −4.01 on
                // the left, with the normal reversed; dPlateRef stays 1.
                oldPlate = new T3DGeometry.GeometricPlane(connection.fillerBeam.StartPoint + (T3DGeometry.Point)(dSign * (0.5 * (connection.fillerBeam.WebThickness + dEffectivePlateThickness + dSign * dPlateThickness)) * connection.fillerBeam.RightVector), -1.0 * connection.fillerBeam.RightVector);
            }

            // Used only for a full-depth plate's vertical extent through |sin(slope)|; a level
            // secondary beam under a vertical main up vector gives π/2 and a factor of 1.
            double slope = connection.fillerBeam.RightVector.GetAngleBetween(connection.mainBeam.UpVector);

            // Both lines run up the support face along the plate height: one at the plate
            // mid-plane, one at the reference face that carries the web weld.
            T3DGeometry.Line lineIntWeb = T3DGeometry.Intersection.PlaneToPlane(faceOfFiller, cIntersectionPlane);
            T3DGeometry.Line lineIntBottom = T3DGeometry.Intersection.PlaneToPlane(oldPlate, cIntersectionPlane);

            // Flipped when needed so that cUpPlateVector is never more than 90° from the secondary
            // beam's up direction.
            cUpPlateVector = lineIntWeb.Direction.GetNormal();
            if (cUpPlateVector.GetAngleBetween(connection.fillerBeam.UpVector) > Math.PI * 0.5)
            {
                cUpPlateVector.Normalize(-1.0);
            }

            // Normalised cross product, so it is perpendicular to both the plate height and the
            // secondary side vector and lies in the plate plane.
            cOutPerpVector = cUpPlateVector.Cross(connection.fillerBeam.RightVector).GetNormal();

            // Extra run across the plate thickness on a skewed support: |tan(θ − π/2)| is 0 when
            // square and about 0.577 at a 30° skew.
            double dAngleCorrect = Math.Abs(Math.Tan(dThetaLocal - (Math.PI*0.5)));
            // Distance from the support line to the bolt column, e.g. 75 + 0.577 × 5 = 77.89 for a
            // 10 plate at a 30° skew, or just 75 when square.
            double dDiStg = dHorizToFirstHole + dAngleCorrect * 0.5 * dPlateThickness;
            T3DGeometry.GeometricPlane planeThroughStg = new T3DGeometry.GeometricPlane((T3DGeometry.Point)lineIntWeb.Origin + (T3DGeometry.Point)(cOutPerpVector * dDiStg), cOutPerpVector);

            // Gage line of the first bolt row, dDownToFirstHole below the secondary beam's top
            // point, level with that beam.
            T3DGeometry.GeometricPlane planeHorizGageLine = new T3DGeometry.GeometricPlane((T3DGeometry.Point)connection.fillerBeam.StartTopPoint - (T3DGeometry.Point)(dDownToFirstHole * connection.fillerBeam.UpVector), connection.fillerBeam.UpVector);

            T3DGeometry.Line lineBoltPoints = T3DGeometry.Intersection.PlaneToPlane(planeThroughStg, faceOfFiller);

            // First bolt: the bolt column line on the mid-plane where it crosses the gage line.
            cFirstBoltPoint = T3DGeometry.Intersection.LineToPlane(lineBoltPoints, planeHorizGageLine);

            T3DGeometry.GeometricPlane planeThroughFirstBolt_TopPlateEdge = new T3DGeometry.GeometricPlane((T3DGeometry.Point)cFirstBoltPoint + (T3DGeometry.Point)(dBoltToVerticalEdge * cUpPlateVector), cUpPlateVector);

            // Bottom edge: (rows − 1) × row pitch + bottom distance below the first bolt, e.g. 2 ×
            // 75 + 40 = 190 for three rows.
            T3DGeometry.GeometricPlane planeThroughSecondRow_BottomPlateEdge = new T3DGeometry.GeometricPlane((T3DGeometry.Point)cFirstBoltPoint - (T3DGeometry.Point)((((double)(iBoltRows - 1) * dVerticalBoltSpacing) + dDistBoltsToPlateBottom) * cUpPlateVector), cUpPlateVector);
            // Outer edge: edge distance + (columns − 1) × column pitch beyond the first bolt, e.g.
            // 40 for a single column with a 40 edge.
            T3DGeometry.GeometricPlane planeThroughSecondCol_RightPlateEdge = new T3DGeometry.GeometricPlane((T3DGeometry.Point)cFirstBoltPoint + (T3DGeometry.Point)((dBoltToHorizontalEdge + (double)(iBoltColumns - 1) * dHorizBoltSpacing) * cOutPerpVector), cOutPerpVector);
            // Support-side edge plane, back from the first bolt by dDiStg plus half the effective
            // thickness times the skew correction; when square it lies dHorizToFirstHole back, on
            // the support line.
            T3DGeometry.GeometricPlane outPlateFaceRef = new T3DGeometry.GeometricPlane((T3DGeometry.Point)cFirstBoltPoint - (T3DGeometry.Point)((dDiStg + dAngleCorrect * dEffectivePlateThickness * 0.5) * cOutPerpVector), cOutPerpVector);

            T3DGeometry.Line lineTopPlate = T3DGeometry.Intersection.PlaneToPlane(faceOfFiller, planeThroughFirstBolt_TopPlateEdge);
            T3DGeometry.Line lineBottomPlate = T3DGeometry.Intersection.PlaneToPlane(faceOfFiller, planeThroughSecondRow_BottomPlateEdge);

            // The "lr" points lie on the support-side edge and the "ll" points on the outer edge,
            // each at the top or bottom edge line.
            T3DGeometry.Point lrPointTop = T3DGeometry.Intersection.LineToPlane(lineTopPlate, outPlateFaceRef);
            T3DGeometry.Point llPointTop = T3DGeometry.Intersection.LineToPlane(lineTopPlate, planeThroughSecondCol_RightPlateEdge);

            T3DGeometry.Point lrPointBottom = T3DGeometry.Intersection.LineToPlane(lineBottomPlate, outPlateFaceRef);
            T3DGeometry.Point llPointBottom = T3DGeometry.Intersection.LineToPlane(lineBottomPlate, planeThroughSecondCol_RightPlateEdge);

            T3DGeometry.LineSegment lineWebWeld = new T3DGeometry.LineSegment();
            T3DGeometry.LineSegment lineTopWeld = null;
            T3DGeometry.LineSegment lineBottomWeld = null;
            T3DGeometry.GeometricPlane planeTopPlateA = null;
            T3DGeometry.GeometricPlane planeBottomPlateA = null;
            T3DGeometry.Vector meT = null;
            T3DGeometry.Vector meB = null;
            bool bCutTopClip = false;
            bool bCutBottomClip = false;
            TSM.Chamfer chTopClip = null;
            TSM.Chamfer chBottomClip = null;
            TSM.Chamfer chInCorners = null;
            // Size R is the clip width and size L the clip height; round clipping replaces both
            // with the outer radius.
            double dSizeR = dClippingSize1;
            double dSizeL = dClippingSize2;
            if (clippingType == "Round")
            {
                dSizeR = dChamferRadiusOut;
                dSizeL = dChamferRadiusOut;
            }
            // Clip and inner-corner chamfers exist only when at least one edge is welded; a plate
            // with no edge welds keeps square corners.
            if (cTopWeld != null || cBottomWeld != null)
            {
                if (clippingType == "Round")
                {
                    // Round clipping is drawn as an arc chamfer. Top and bottom swap the two
                    // sizes, so the bottom clip mirrors the top one.
                    chTopClip = new TSM.Chamfer(dSizeR, dSizeL, TSM.Chamfer.ChamferTypeEnum.CHAMFER_ARC);
                    chBottomClip = new TSM.Chamfer(dSizeL, dSizeR, TSM.Chamfer.ChamferTypeEnum.CHAMFER_ARC);
                }
                else
                {
                    chTopClip = new TSM.Chamfer(dSizeR, dSizeL, eClippingType);
                    chBottomClip = new TSM.Chamfer(dSizeL, dSizeR, eClippingType);
                }
                // Inner-corner rounding is built only for a positive radius.
                if (dChamferRadiusIn > 0.0)
                {
                    chInCorners = new TSM.Chamfer(dChamferRadiusIn, dChamferRadiusIn, TSM.Chamfer.ChamferTypeEnum.CHAMFER_ROUNDING);
                }
                else { chInCorners = null; }
            }

            // The fitting gap to the flanges is left only when both edges are welded; otherwise
            // the flange points are taken at the inner faces.
            double gap = 0.0;
            if (cTopWeld != null && cBottomWeld != null)
            {
                gap = connection.cInputVars.dFittingGap;
            }

            T3DGeometry.Point tp1T = null;
            T3DGeometry.Point tp2T = null;
            T3DGeometry.Point tp3T = null;
            TSM.Chamfer chTopCorner1 = null;
            TSM.Chamfer chTopCorner2 = null;
            bool bTopLogic = false;
            bool bBottomLogic = false;
            // 1 when square, about 0.866 at a 30° skew; it turns widths measured along the plate
            // into distances normal to the support.
            double cosAngle = Math.Cos(dThetaLocal - (Math.PI * 0.5));
            // Width of the plate measured normal to the support face, rounded to 0.1 away from
            // zero so that it can be compared with rounded flange outstands.
            double webPlateDist = Math.Round(T3DGeometry.Distance.PointToPlane(llPointTop, cIntersectionPlane), 1, MidpointRounding.AwayFromZero);
            double webDoublerThickness = 0.0;
            // A doubler's BeamWidth is used as its thickness and reduces the available flange
            // outstand.
            if (iDoublerToWeldTo > 0)
            {
                webDoublerThickness = effectiveMainBeam.BeamWidth;
            }
            double webMeDist = 0.0;
            // Default top width: the flange outstand less any doubler, divided by cosAngle, less
            // thickness × skew correction, then passed through RoundDown with PLATE_ROUND_VALUE.
            // Example: a 200 flange and 8 web give 96 when square, or 96 / 0.866 − 10 × 0.577 ≈
            // 105.1 at a 30° skew, before rounding. cosAngle is never negative for these angles,
            // so the test only skips the zero case.
            if (dFullDepthTopWidth <= 0.0 && cosAngle > 0.0)
            {
                dFullDepthTopWidth = (((connection.mainBeam.BeamWidth - connection.mainBeam.WebThickness) * 0.5) - webDoublerThickness) / cosAngle - (dPlateThickness * dAngleCorrect);
                dFullDepthTopWidth = VelnotoConnUtils.RoundDown(dFullDepthTopWidth, Constants.SHEAR_PLATES.PLATE_ROUND_VALUE);
            }
            // Top width plus half the thickness correction, projected normal to the support; 96 in
            // the square example.
            webMeDist = cosAngle * (dFullDepthTopWidth + (dPlateThickness * 0.5 * dAngleCorrect));

            // Full depth plate welded to both flanges: spread the remaining height evenly over both gaps
            if (cTopWeld != null && cBottomWeld != null && connection.eConnectionType == ConnType.Beam && dFullDepthLength > 0.0)
            {
                // Which side of the main web the secondary beam is on; +1 measures along
                // +RightVector.
                double directionFlag = connection.mainBeam.FillerBeamToRight(connection.fillerBeam) ? 1.0 : -1.0;
                T3DGeometry.Point topFlangePoint;
                T3DGeometry.Point bottomFlangePoint;
                if (connection.mainBeam.FlangeSlope > 0.0)
                {
                    // On sloped flanges the inner face point is also lowered by slope × ((B − tw)
                    // / 4 − doubler). Example: a 200 flange, 8 web and slope 0.14 give 0.14 × 48 =
                    // 6.72 extra.
                    topFlangePoint = connection.mainBeam.StartTopPoint + (T3DGeometry.Point)((-connection.mainBeam.FlangeThickness - gap - ((connection.mainBeam.BeamWidth - connection.mainBeam.WebThickness) * 0.25 - webDoublerThickness) * connection.mainBeam.FlangeSlope) * connection.mainBeam.UpVector) + (T3DGeometry.Point)(directionFlag * (webDoublerThickness + connection.mainBeam.WebThickness * 0.5) * connection.mainBeam.RightVector);
                    bottomFlangePoint = connection.mainBeam.StartBottomPoint + (T3DGeometry.Point)((connection.mainBeam.FlangeThickness + gap + ((connection.mainBeam.BeamWidth - connection.mainBeam.WebThickness) * 0.25 - webDoublerThickness) * connection.mainBeam.FlangeSlope) * connection.mainBeam.UpVector) + (T3DGeometry.Point)(directionFlag * (webDoublerThickness + connection.mainBeam.WebThickness * 0.5) * connection.mainBeam.RightVector);
                }
                else
                {
                    topFlangePoint = connection.mainBeam.StartTopPoint + (T3DGeometry.Point)((-connection.mainBeam.FlangeThickness - gap) * connection.mainBeam.UpVector) + (T3DGeometry.Point)(directionFlag * (webDoublerThickness + connection.mainBeam.WebThickness * 0.5) * connection.mainBeam.RightVector);
                    bottomFlangePoint = connection.mainBeam.StartBottomPoint + (T3DGeometry.Point)((connection.mainBeam.FlangeThickness + gap) * connection.mainBeam.UpVector) + (T3DGeometry.Point)(directionFlag * (webDoublerThickness + connection.mainBeam.WebThickness * 0.5) * connection.mainBeam.RightVector);
                }
                // Clear distance between the two fitted flange points.
                double flangeDist = T3DGeometry.Distance.PointToPoint(topFlangePoint, bottomFlangePoint);
                double plateHeight = dFullDepthLength * Math.Abs(Math.Sin(slope));
                // Half the leftover depth is added to each gap: e.g. 400 clear and a 380 plate
                // (sin = 1) add 10. A plate taller than the clear depth makes the addition
                // negative and the gap shrinks.
                gap += (flangeDist - plateHeight) / 2.0;
            }

            // Full depth plate between two stiffeners: offset from each stiffener face
            double dStiffenerOffset = 0.0;
            // Only for Unknown connections with stiffeners at both ends and a full-depth length.
            if (dFullDepthLength > 0.0 && connection.eConnectionType == ConnType.Unknown && cTopStiffener != null && cBottomStiffener != null)
            {
                // Each stiffener's centre plane origin is replaced by its solid's bounding-box
                // centre, keeping the normal; this changes the shared Stiffener objects, not a
                // copy.
                TSM.Solid stiffSolid = ((TSM.Part)cTopStiffener.cPlate).GetSolid();
                T3DGeometry.Point stiffCenter = stiffSolid.MinimumPoint + (T3DGeometry.Point)(new T3DGeometry.Vector(stiffSolid.MaximumPoint - stiffSolid.MinimumPoint) * 0.5);
                cTopStiffener.cCenterPlane = new T3DGeometry.GeometricPlane(stiffCenter, cTopStiffener.cCenterPlane.Normal);
                stiffSolid = ((TSM.Part)cBottomStiffener.cPlate).GetSolid();
                stiffCenter = stiffSolid.MinimumPoint + (T3DGeometry.Point)(new T3DGeometry.Vector(stiffSolid.MaximumPoint - stiffSolid.MinimumPoint) * 0.5);
                cBottomStiffener.cCenterPlane = new T3DGeometry.GeometricPlane(stiffCenter, cBottomStiffener.cCenterPlane.Normal);
                T3DGeometry.Vector topNormal = cTopStiffener.cCenterPlane.GetNormal();
                // The top normal is turned to face down and the bottom normal up, so the face
                // planes built from them are the faces toward the plate.
                if (topNormal.Dot(cUpPlateVector) > 0.0)
                {
                    topNormal.Normalize(-1.0);
                }
                T3DGeometry.Vector bottomNormal = cBottomStiffener.cCenterPlane.GetNormal();
                if (bottomNormal.Dot(cUpPlateVector) < 0.0)
                {
                    bottomNormal.Normalize(-1.0);
                }
                T3DGeometry.GeometricPlane topStiffenerFace = new T3DGeometry.GeometricPlane(cTopStiffener.cCenterPlane.Origin + (T3DGeometry.Point)(0.5 * cTopStiffener.dThickness * topNormal), topNormal);
                double stiffenerDist = T3DGeometry.Distance.PointToPlane(new T3DGeometry.Point(cBottomStiffener.cCenterPlane.Origin + (T3DGeometry.Point)(0.5 * cBottomStiffener.dThickness * bottomNormal)), topStiffenerFace);
                // Half the surplus is taken off each stiffener face, e.g. 300 between faces and a
                // 280 length give 10; a length equal to or above the spacing leaves 0.
                if (dFullDepthLength < stiffenerDist)
                {
                    dStiffenerOffset = Math.Round((stiffenerDist - dFullDepthLength) / 2.0, 2);
                }
            }

            // Determine the top of the plate
            if (cTopWeld != null && connection.eConnectionType == ConnType.Beam)
            {
                // Top edge against the main beam's top flange, only in Beam connections.
                lineTopWeld = new T3DGeometry.LineSegment();
                double directionFlag = connection.mainBeam.FillerBeamToRight(connection.fillerBeam) ? 1.0 : -1.0;
                T3DGeometry.Point topStartPoint;
                if (connection.mainBeam.FlangeSlope > 0.0)
                {
                    // Start point inside the top flange face, less the gap and slope allowance, at
                    // the web face plus any doubler on the secondary beam's side.
                    topStartPoint = connection.mainBeam.StartTopPoint + (T3DGeometry.Point)((-connection.mainBeam.FlangeThickness - gap - ((connection.mainBeam.BeamWidth - connection.mainBeam.WebThickness) * 0.25 - webDoublerThickness) * connection.mainBeam.FlangeSlope) * connection.mainBeam.UpVector) + (T3DGeometry.Point)(directionFlag * (webDoublerThickness + connection.mainBeam.WebThickness * 0.5) * connection.mainBeam.RightVector);
                    // On sloped flanges the weld plane normal is tilted by the flange slope; on
                    // parallel flanges it points straight down.
                    planeTopPlateA = new T3DGeometry.GeometricPlane(topStartPoint, new T3DGeometry.Vector((T3DGeometry.Point)(-1.0 * connection.mainBeam.UpVector) + (T3DGeometry.Point)(directionFlag * connection.mainBeam.FlangeSlope * connection.mainBeam.RightVector)).GetNormal());
                }
                else
                {
                    topStartPoint = connection.mainBeam.StartTopPoint + (T3DGeometry.Point)((-connection.mainBeam.FlangeThickness - gap) * connection.mainBeam.UpVector) + (T3DGeometry.Point)(directionFlag * (webDoublerThickness + connection.mainBeam.WebThickness * 0.5) * connection.mainBeam.RightVector);
                    planeTopPlateA = new T3DGeometry.GeometricPlane(topStartPoint, -1.0 * connection.mainBeam.UpVector);
                }
                T3DGeometry.Line lineWeb = new T3DGeometry.Line(topStartPoint, connection.mainBeam.OutVector);
                T3DGeometry.Point ptWeb = T3DGeometry.Intersection.LineToPlane(lineWeb, faceOfFiller);

                // A null crossing means the flange line never meets the plate mid-plane, which
                // stops the build with a logged error.
                if (ptWeb == null)
                {
                    string sMessage = string.Format(CultureInfo.InvariantCulture, "We are asked to weld the plate to the upper flange of the main beam, but they do not connect.");
                    connection.LogError(sMessage, Log.ErrLevel.Error, Log.PartType.ShearPlate, iId);
                    throw new VelnotoException();
                }
                // This point ends the web weld at the top and starts the top flange weld.
                lineWebWeld.Point2 = T3DGeometry.Intersection.LineToPlane(lineWeb, oldPlate);
                lineTopWeld.Point1 = lineWebWeld.Point2;
                // Support-side top corner, moved back by half the effective thickness times the
                // skew correction.
                tp3T = ptWeb + (T3DGeometry.Point)(-dAngleCorrect * dEffectivePlateThickness * 0.5 * cOutPerpVector);
                // Plate no wider than the flange outstand: the top is cut square at flange level,
                // and the outer top corner moves down to it.
                if (webPlateDist <= Math.Round(0.5 * (connection.mainBeam.BeamWidth - connection.mainBeam.WebThickness), 1, MidpointRounding.AwayFromZero))
                {
                    bTopLogic = false;
                    T3DGeometry.Point ptEdge;
                    if (connection.mainBeam.FlangeSlope > 0.0)
                    {
                        // On a sloped flange the point rises by slope × distance, so it sits on
                        // the tapered inner face.
                        ptEdge = topStartPoint + (T3DGeometry.Point)(directionFlag * (webPlateDist - webDoublerThickness) * connection.mainBeam.RightVector) + (T3DGeometry.Point)((webPlateDist - webDoublerThickness) * connection.mainBeam.FlangeSlope * connection.mainBeam.UpVector);
                    }
                    else
                    {
                        ptEdge = topStartPoint + (T3DGeometry.Point)(directionFlag * (webPlateDist - webDoublerThickness) * connection.mainBeam.RightVector);
                    }
                    llPointTop = T3DGeometry.Intersection.LineToPlane(new T3DGeometry.Line(ptEdge, connection.mainBeam.OutVector), faceOfFiller);
                    // The weld ends half a plate thickness off the mid-plane, on the side picked
                    // by dPlateRef.
                    lineTopWeld.Point2 = llPointTop + (T3DGeometry.Point)(dPlateRef * 0.5 * dPlateThickness * connection.fillerBeam.RightVector);
                }
                else // We attach to Flange Slope
                {
                    // Plate wider than the outstand: the top steps, running under the flange for
                    // webMeDist and then rising toward the nominal top.
                    bTopLogic = true;
                    T3DGeometry.Point ptSlope;
                    if (connection.mainBeam.FlangeSlope > 0.0)
                    {
                        ptSlope = topStartPoint + (T3DGeometry.Point)(directionFlag * webMeDist * connection.mainBeam.RightVector) + (T3DGeometry.Point)(webMeDist * connection.mainBeam.FlangeSlope * connection.mainBeam.UpVector);
                    }
                    else
                    {
                        ptSlope = topStartPoint + (T3DGeometry.Point)(directionFlag * webMeDist * connection.mainBeam.RightVector);
                    }
                    T3DGeometry.Line cSlopeLine = new T3DGeometry.Line(ptSlope, connection.mainBeam.OutVector);
                    ptSlope = T3DGeometry.Intersection.LineToPlane(cSlopeLine, faceOfFiller);
                    T3DGeometry.Point mePt = T3DGeometry.Intersection.LineToPlane(cSlopeLine, oldPlate);

                    // Offset between the nominal support-side top corner and the flange-level one.
                    // A length of 2 units or less cancels the step (bTopLogic false), though its
                    // points are still computed.
                    T3DGeometry.Vector planeUnlike = new T3DGeometry.Vector(lrPointTop - tp3T);
                    if (Math.Round(planeUnlike.GetLength(), 2) <= 2.0) { bTopLogic = false; }

                    // If the nominal top lies above flange level, the inner chamfer goes on the
                    // second step point, pushed out by the inner radius plus half the thickness
                    // correction, and the weld stops one radius short. Otherwise the chamfer goes
                    // on the first point.
                    if (planeUnlike.Dot(connection.fillerBeam.UpVector) > 0.0)
                    {
                        chTopCorner2 = chInCorners;
                        tp2T = ptSlope + (T3DGeometry.Point)((dChamferRadiusIn + dEffectivePlateThickness * 0.5 * dAngleCorrect) * cOutPerpVector);
                        T3DGeometry.Point ptPlate2 = mePt + (T3DGeometry.Point)((dChamferRadiusIn + dEffectivePlateThickness * 0.5 * dAngleCorrect) * cOutPerpVector);
                        lineTopWeld.Point2 = ptPlate2 + (T3DGeometry.Point)(-dChamferRadiusIn * cOutPerpVector);
                    }
                    else
                    {
                        chTopCorner1 = chInCorners;
                        tp2T = ptSlope;
                        lineTopWeld.Point2 = mePt - (T3DGeometry.Point)(dPlateThickness * 0.5 * dAngleCorrect * cOutPerpVector);
                    }

                    // The step's outer point keeps the same offset as the support-side corner, so
                    // the two step edges stay parallel.
                    tp1T = tp2T + (T3DGeometry.Point)planeUnlike;
                    // When the step is cancelled, the weld end moves by the same offset instead.
                    if (bTopLogic == false) { lineTopWeld.Point2 = lineTopWeld.Point2 + (T3DGeometry.Point)planeUnlike; }
                }
            }
            else if(cTopStiffener != null)
            {
                // Top edge against a stiffener; meT is the stiffener normal, turned to face down
                // toward the plate.
                lineTopWeld = new T3DGeometry.LineSegment();
                meT = cTopStiffener.cCenterPlane.GetNormal();
                if (meT.Dot(cUpPlateVector) > 0.0)
                {
                    meT.Normalize(-1.0);
                }
                // Stiffener face plane, moved further from the stiffener by dStiffenerOffset in
                // the full-depth case.
                T3DGeometry.GeometricPlane planeThroughTopStiffener = new T3DGeometry.GeometricPlane(cTopStiffener.cCenterPlane.Origin + (T3DGeometry.Point)((0.5 * cTopStiffener.dThickness + dStiffenerOffset) * meT), meT);
                lineWebWeld.Point2 = T3DGeometry.Intersection.LineToPlane(lineIntBottom, planeThroughTopStiffener);

                tp3T = T3DGeometry.Intersection.LineToPlane(lineIntWeb, planeThroughTopStiffener) + (T3DGeometry.Point)(-dAngleCorrect * dEffectivePlateThickness * 0.5 * cOutPerpVector);

                // Lines where the stiffener face meets the plate mid-plane and the reference face.
                T3DGeometry.Line springWebLine = T3DGeometry.Intersection.PlaneToPlane(faceOfFiller, planeThroughTopStiffener);
                T3DGeometry.Line springFlangeLine = T3DGeometry.Intersection.PlaneToPlane(oldPlate, planeThroughTopStiffener);

                // A stiffener without a web weld stops short of the web, so the top weld starts at
                // its inner edge: half the BeamWidth minus the stiffener width from the main beam
                // start, along the support normal.
                if (cTopStiffener.cWebWeld == null)
                {
                    T3DGeometry.GeometricPlane stiffenerEdgePlane = new T3DGeometry.GeometricPlane(connection.mainBeam.StartPoint + (T3DGeometry.Point)((0.5 * connection.mainBeam.BeamWidth - cTopStiffener.dWidth) * cIntersectionPlane.GetNormal()), cIntersectionPlane.Normal);
                    lineTopWeld.Point1 = T3DGeometry.Intersection.LineToPlane(springFlangeLine, stiffenerEdgePlane);
                }
                else
                {
                    lineTopWeld.Point1 = lineWebWeld.Point2;
                }
                // If the plate fits within the stiffener width (rounded to 0.1), it is cut square
                // at the stiffener; otherwise it steps out to the stiffener's outer plane.
                if (webPlateDist <= Math.Round(cTopStiffener.dWidth, 1))
                {
                    bTopLogic = false;
                    T3DGeometry.GeometricPlane plateEdgePlane = new T3DGeometry.GeometricPlane(cIntersectionPlane.Origin + (T3DGeometry.Point)(webPlateDist * cIntersectionPlane.GetNormal()), cIntersectionPlane.Normal);
                    llPointTop = T3DGeometry.Intersection.LineToPlane(springWebLine, plateEdgePlane);
                    lineTopWeld.Point2 = T3DGeometry.Intersection.LineToPlane(springFlangeLine, plateEdgePlane);
                }
                else
                {
                    bTopLogic = true;
                    T3DGeometry.Point webOuterPoint = T3DGeometry.Intersection.LineToPlane(springWebLine, cTopStiffener.cOuterPlane);
                    // Where the stiffener's outer edge meets the plate mid-plane and the reference
                    // face; these anchor the step's inner corner and the weld end.
                    T3DGeometry.Point flangeOuterPoint = T3DGeometry.Intersection.LineToPlane(springFlangeLine, cTopStiffener.cOuterPlane);
                    T3DGeometry.Vector me = new T3DGeometry.Vector(lrPointTop - tp3T);
                    if (me.Dot(connection.fillerBeam.UpVector) > 0.0)
                    {
                        chTopCorner2 = chInCorners;
                        tp2T = webOuterPoint + (T3DGeometry.Point)((dChamferRadiusIn + dEffectivePlateThickness * 0.5 * dAngleCorrect) * cOutPerpVector);
                        T3DGeometry.Point ptPlate2 = flangeOuterPoint + (T3DGeometry.Point)((dChamferRadiusIn + dEffectivePlateThickness * 0.5 * dAngleCorrect) * cOutPerpVector);
                        lineTopWeld.Point2 = ptPlate2 + (T3DGeometry.Point)(-dChamferRadiusIn * cOutPerpVector);
                    }
                    else
                    {
                        chTopCorner1 = chInCorners;
                        // Stepped width when the nominal top lies below the stiffener: top width
                        // plus half the thickness correction, raised by the slope allowance on
                        // sloped flanges.
                        double belt = dFullDepthTopWidth + dPlateThickness * 0.5 * dAngleCorrect;
                        if (connection.mainBeam.FlangeSlope > 0.0)
                        {
                            tp2T = tp3T + (T3DGeometry.Point)(belt * cOutPerpVector) + (T3DGeometry.Point)(webMeDist * connection.mainBeam.FlangeSlope * connection.mainBeam.UpVector);
                        }
                        else
                        {
                            tp2T = tp3T + (T3DGeometry.Point)(belt * cOutPerpVector);
                        }
                        T3DGeometry.GeometricPlane beltPlane = new T3DGeometry.GeometricPlane(tp2T, cOutPerpVector);
                        lineTopWeld.Point2 = T3DGeometry.Intersection.LineToPlane(springFlangeLine, beltPlane);
                    }
                    tp1T = tp2T + (T3DGeometry.Point)me;
                }
            }
            else if (cTopSidePlate != null)
            {
                // Top edge against a flange side plate: always stepped to the full-depth top
                // width, with no square case.
                lineTopWeld = new T3DGeometry.LineSegment();
                meT = cTopSidePlate.GetNormal();
                if (meT.Dot(cUpPlateVector) > 0.0)
                {
                    meT.Normalize(-1.0);
                }
                T3DGeometry.GeometricPlane topSidePlate = new T3DGeometry.GeometricPlane(cTopSidePlate.GetCenter() + (T3DGeometry.Point)(0.5 * cTopSidePlate.dThickness * meT), meT);
                lineWebWeld.Point2 = T3DGeometry.Intersection.LineToPlane(lineIntBottom, topSidePlate);

                tp3T = T3DGeometry.Intersection.LineToPlane(lineIntWeb, topSidePlate) + (T3DGeometry.Point)(-dAngleCorrect * dEffectivePlateThickness * 0.5 * cOutPerpVector);

                T3DGeometry.Line linFlange = T3DGeometry.Intersection.PlaneToPlane(oldPlate, topSidePlate);

                lineTopWeld.Point1 = lineWebWeld.Point2;

                bTopLogic = true;
                T3DGeometry.Vector me = new T3DGeometry.Vector(lrPointTop - tp3T);
                chTopCorner1 = chInCorners;
                double belt = dFullDepthTopWidth + dPlateThickness * 0.5 * dAngleCorrect;
                tp2T = tp3T + (T3DGeometry.Point)(belt * cOutPerpVector);
                T3DGeometry.GeometricPlane le = new T3DGeometry.GeometricPlane(tp2T, cOutPerpVector);
                lineTopWeld.Point2 = T3DGeometry.Intersection.LineToPlane(linFlange, le);
                tp1T = tp2T + (T3DGeometry.Point)me;
            }
            else
            {
                // No top attachment: the web weld runs up to the top edge plane.
                lineWebWeld.Point2 = T3DGeometry.Intersection.LineToPlane(lineIntBottom, planeThroughFirstBolt_TopPlateEdge);
            }

            // Determine the bottom of the plate
            T3DGeometry.Point tp1B = null;
            T3DGeometry.Point tp2B = null;
            T3DGeometry.Point tp3B = null;
            TSM.Chamfer chBottomCorner1 = null;
            TSM.Chamfer chBottomCorner2 = null;
            // Web weld start used when nothing reshapes the bottom.
            T3DGeometry.Point baseBottomPoint = T3DGeometry.Intersection.LineToPlane(lineIntBottom, planeThroughSecondRow_BottomPlateEdge);

            if (cBottomWeld != null && connection.eConnectionType == ConnType.Beam)
            {
                // Bottom edge against the main beam's bottom flange; mirrors the top with the
                // vertical offsets reversed.
                lineBottomWeld = new T3DGeometry.LineSegment();
                double directionFlag = connection.mainBeam.FillerBeamToRight(connection.fillerBeam) ? 1.0 : -1.0;
                T3DGeometry.Point bottomStartPoint;
                if (connection.mainBeam.FlangeSlope > 0.0)
                {
                    bottomStartPoint = connection.mainBeam.StartBottomPoint + (T3DGeometry.Point)((connection.mainBeam.FlangeThickness + gap + ((connection.mainBeam.BeamWidth - connection.mainBeam.WebThickness) * 0.25 - webDoublerThickness) * connection.mainBeam.FlangeSlope) * connection.mainBeam.UpVector) + (T3DGeometry.Point)(directionFlag * (webDoublerThickness + connection.mainBeam.WebThickness * 0.5) * connection.mainBeam.RightVector);
                    planeBottomPlateA = new T3DGeometry.GeometricPlane(bottomStartPoint, new T3DGeometry.Vector((T3DGeometry.Point)connection.mainBeam.UpVector + (T3DGeometry.Point)(directionFlag * connection.mainBeam.FlangeSlope * connection.mainBeam.RightVector)).GetNormal());
                }
                else
                {
                    bottomStartPoint = connection.mainBeam.StartBottomPoint + (T3DGeometry.Point)((connection.mainBeam.FlangeThickness + gap) * connection.mainBeam.UpVector) + (T3DGeometry.Point)(directionFlag * (webDoublerThickness + connection.mainBeam.WebThickness * 0.5) * connection.mainBeam.RightVector);
                    planeBottomPlateA = new T3DGeometry.GeometricPlane(bottomStartPoint, connection.mainBeam.UpVector);
                }

                T3DGeometry.Line lineWeb = new T3DGeometry.Line(bottomStartPoint, connection.mainBeam.OutVector);
                lineWebWeld.Point1 = T3DGeometry.Intersection.LineToPlane(lineWeb, oldPlate);
                // A null crossing means the bottom flange line misses the reference face, which
                // stops the build.
                if (lineWebWeld.Point1 == null)
                {
                    string sMessage = string.Format(CultureInfo.InvariantCulture, "We are asked to weld the plate to the lower flange of the main beam, but they do not connect.");
                    connection.LogError(sMessage, Log.ErrLevel.Error, Log.PartType.ShearPlate, iId);
                    throw new VelnotoException();
                }
                lineBottomWeld.Point2 = lineWebWeld.Point1;
                tp3B = T3DGeometry.Intersection.LineToPlane(lineWeb, faceOfFiller) + (T3DGeometry.Point)(-dAngleCorrect * dEffectivePlateThickness * 0.5 * cOutPerpVector);

                webMeDist = 0.0;
                // Default bottom width uses the same formula as the top width, computed only when
                // unset.
                if (dFullDepthBottomWidth <= 0.0 && cosAngle > 0.0)
                {
                    dFullDepthBottomWidth = (((connection.mainBeam.BeamWidth - connection.mainBeam.WebThickness) * 0.5) - webDoublerThickness) / cosAngle - (dPlateThickness * dAngleCorrect);
                    dFullDepthBottomWidth = VelnotoConnUtils.RoundDown(dFullDepthBottomWidth, Constants.SHEAR_PLATES.PLATE_ROUND_VALUE);
                }
                webMeDist = cosAngle * (dFullDepthBottomWidth + dPlateThickness * 0.5 * dAngleCorrect);

                if (webPlateDist <= Math.Round(0.5 * (connection.mainBeam.BeamWidth - connection.mainBeam.WebThickness), 1, MidpointRounding.AwayFromZero))
                {
                    bBottomLogic = false;
                    T3DGeometry.Point ptEdge;
                    if (connection.mainBeam.FlangeSlope > 0.0)
                    {
                        ptEdge = bottomStartPoint + (T3DGeometry.Point)(directionFlag * (webPlateDist - webDoublerThickness) * connection.mainBeam.RightVector) + (T3DGeometry.Point)(-(webPlateDist - webDoublerThickness) * connection.mainBeam.FlangeSlope * connection.mainBeam.UpVector);
                    }
                    else
                    {
                        ptEdge = bottomStartPoint + (T3DGeometry.Point)(directionFlag * (webPlateDist - webDoublerThickness) * connection.mainBeam.RightVector);
                    }

                    T3DGeometry.Line lOutersect = new T3DGeometry.Line(ptEdge, connection.mainBeam.OutVector);
                    T3DGeometry.Point op = llPointBottom;
                    llPointBottom = T3DGeometry.Intersection.LineToPlane(lOutersect, faceOfFiller);

                    // The bottom distance grows by how far the outer bottom corner moved, so the
                    // field keeps the fitted value after the build.
                    dDistBoltsToPlateBottom = dDistBoltsToPlateBottom + T3DGeometry.Distance.PointToPoint(op, llPointBottom);

                    lineBottomWeld.Point1 = llPointBottom + (T3DGeometry.Point)(dPlateRef * 0.5 * dPlateThickness * connection.fillerBeam.RightVector);
                }
                else
                {
                    bBottomLogic = true;
                    T3DGeometry.Point ptSlope;
                    if (connection.mainBeam.FlangeSlope > 0.0)
                    {
                        ptSlope = bottomStartPoint + (T3DGeometry.Point)(directionFlag * webMeDist * connection.mainBeam.RightVector) + (T3DGeometry.Point)(-webMeDist * connection.mainBeam.FlangeSlope * connection.mainBeam.UpVector);
                    }
                    else
                    {
                        ptSlope = bottomStartPoint + (T3DGeometry.Point)(directionFlag * webMeDist * connection.mainBeam.RightVector);
                    }
                    T3DGeometry.Line cSlopeLine = new T3DGeometry.Line(ptSlope, connection.mainBeam.OutVector);
                    ptSlope = T3DGeometry.Intersection.LineToPlane(cSlopeLine, faceOfFiller);
                    T3DGeometry.Point mePt = T3DGeometry.Intersection.LineToPlane(cSlopeLine, oldPlate);
                    T3DGeometry.Vector planeUnlike2 = new T3DGeometry.Vector(lrPointBottom - tp3B);

                    // Same 2-unit threshold as the top step.
                    if (Math.Round(planeUnlike2.GetLength(), 2) <= 2.0) { bBottomLogic = false; }
                    
                    // The test is reversed against the top because the bottom is mirrored: a
                    // nominal bottom below flange level puts the chamfer on the second step point.
                    if (planeUnlike2.Dot(connection.fillerBeam.UpVector) < 0.0)
                    {
                        chBottomCorner2 = chInCorners;
                        tp2B = ptSlope + (T3DGeometry.Point)((dChamferRadiusIn + dEffectivePlateThickness * 0.5 * dAngleCorrect) * cOutPerpVector);
                        T3DGeometry.Point ptPlate2 = mePt + (T3DGeometry.Point)((dChamferRadiusIn + dEffectivePlateThickness * 0.5 * dAngleCorrect) * cOutPerpVector);
                        lineBottomWeld.Point1 = ptPlate2 + (T3DGeometry.Point)(-dChamferRadiusIn * cOutPerpVector);
                    }
                    else
                    {
                        chBottomCorner1 = chInCorners;
                        tp2B = ptSlope;
                        lineBottomWeld.Point1 = mePt - (T3DGeometry.Point)(dPlateThickness * 0.5 * dAngleCorrect * cOutPerpVector);
                    }

                    tp1B = tp2B + (T3DGeometry.Point)planeUnlike2;
                    if (bBottomLogic == false) { lineBottomWeld.Point1 = lineBottomWeld.Point1 + (T3DGeometry.Point)planeUnlike2; }
                }
            }
            else if (cBottomStiffener != null)
            {
                // Bottom edge against a stiffener; meB is turned to face up toward the plate.
                lineBottomWeld = new T3DGeometry.LineSegment();
                meB = cBottomStiffener.cCenterPlane.GetNormal();
                if(meB.Dot(cUpPlateVector) < 0.0)
                {
                    meB.Normalize(-1.0);
                }
                T3DGeometry.GeometricPlane planeThroughBottomStiffener = new T3DGeometry.GeometricPlane(cBottomStiffener.cCenterPlane.Origin + (T3DGeometry.Point)((0.5 * cBottomStiffener.dThickness + dStiffenerOffset) * meB), meB);
                lineWebWeld.Point1 = T3DGeometry.Intersection.LineToPlane(lineIntBottom, planeThroughBottomStiffener);

                tp3B = T3DGeometry.Intersection.LineToPlane(lineIntWeb, planeThroughBottomStiffener) + (T3DGeometry.Point)(-dAngleCorrect * dEffectivePlateThickness * 0.5 * cOutPerpVector);
                
                T3DGeometry.Line springWebLine = T3DGeometry.Intersection.PlaneToPlane(faceOfFiller, planeThroughBottomStiffener);
                T3DGeometry.Line springFlangeLine = T3DGeometry.Intersection.PlaneToPlane(oldPlate, planeThroughBottomStiffener);

                // Same web-weld rule as the top stiffener: without one, the weld starts at the
                // stiffener's inner edge.
                if (cBottomStiffener.cWebWeld == null)
                {
                    T3DGeometry.GeometricPlane stiffenerEdgePlane = new T3DGeometry.GeometricPlane(connection.mainBeam.StartPoint + (T3DGeometry.Point)((0.5 * connection.mainBeam.BeamWidth - cBottomStiffener.dWidth) * cIntersectionPlane.GetNormal()), cIntersectionPlane.Normal);
                    lineBottomWeld.Point2 = T3DGeometry.Intersection.LineToPlane(springFlangeLine, stiffenerEdgePlane);
                }
                else
                {
                    lineBottomWeld.Point2 = lineWebWeld.Point1;
                }
                webMeDist = 0.0;
                if (dFullDepthBottomWidth <= 0.0 && cosAngle > 0.0)
                {
                    dFullDepthBottomWidth = (((connection.mainBeam.BeamWidth - connection.mainBeam.WebThickness) * 0.5) - webDoublerThickness) / cosAngle - (dPlateThickness * dAngleCorrect);
                    dFullDepthBottomWidth = VelnotoConnUtils.RoundDown(dFullDepthBottomWidth, Constants.SHEAR_PLATES.PLATE_ROUND_VALUE);
                }
                webMeDist = cosAngle * (dFullDepthBottomWidth + dPlateThickness * 0.5 * dAngleCorrect);

                // If the plate fits within the stiffener width, it is cut square there, and
                // dDistBoltsToPlateBottom grows by the corner's move.
                if (webPlateDist <= Math.Round(cBottomStiffener.dWidth, 1))
                {
                    bBottomLogic = false;
                    T3DGeometry.GeometricPlane plateEdgePlane = new T3DGeometry.GeometricPlane(cIntersectionPlane.Origin + (T3DGeometry.Point)(webPlateDist * cIntersectionPlane.GetNormal()), cIntersectionPlane.Normal);
                    T3DGeometry.Point op = llPointBottom;
                    llPointBottom = T3DGeometry.Intersection.LineToPlane(springWebLine, plateEdgePlane);
                    dDistBoltsToPlateBottom = dDistBoltsToPlateBottom + T3DGeometry.Distance.PointToPoint(op, llPointBottom);
                    lineBottomWeld.Point1 = T3DGeometry.Intersection.LineToPlane(springFlangeLine, plateEdgePlane);
                }
                else
                {
                    bBottomLogic = true;
                    T3DGeometry.Point webOuterPoint = T3DGeometry.Intersection.LineToPlane(springWebLine, cBottomStiffener.cOuterPlane);
                    T3DGeometry.Point flangeOuterPoint = T3DGeometry.Intersection.LineToPlane(springFlangeLine, cBottomStiffener.cOuterPlane);
                    T3DGeometry.Vector me = new T3DGeometry.Vector(lrPointBottom - tp3B);
                    if (me.Dot(connection.fillerBeam.UpVector) < 0.0)
                    {
                        chBottomCorner2 = chInCorners;
                        tp2B = webOuterPoint + (T3DGeometry.Point)((dChamferRadiusIn + dEffectivePlateThickness * 0.5 * dAngleCorrect) * cOutPerpVector);
                        T3DGeometry.Point ptPlate2 = flangeOuterPoint + (T3DGeometry.Point)((dChamferRadiusIn + dEffectivePlateThickness * 0.5 * dAngleCorrect) * cOutPerpVector);
                        lineBottomWeld.Point1 = ptPlate2 + (T3DGeometry.Point)(-dChamferRadiusIn * cOutPerpVector);
                    }
                    else
                    {
                        chBottomCorner1 = chInCorners;
                        double belt = dFullDepthBottomWidth + dPlateThickness * 0.5 * dAngleCorrect;
                        if (connection.mainBeam.FlangeSlope > 0.0)
                        {
                            tp2B = tp3B + (T3DGeometry.Point)(belt * cOutPerpVector) + (T3DGeometry.Point)(-webMeDist * connection.mainBeam.FlangeSlope * connection.mainBeam.UpVector);
                        }
                        else
                        {
                            tp2B = tp3B + (T3DGeometry.Point)(belt * cOutPerpVector);
                        }
                        T3DGeometry.GeometricPlane beltPlane = new T3DGeometry.GeometricPlane(tp2B, cOutPerpVector);
                        lineBottomWeld.Point1 = T3DGeometry.Intersection.LineToPlane(springFlangeLine, beltPlane);
                    }
                    tp1B = tp2B + (T3DGeometry.Point)me;
                }
            }
            else if (cBottomSidePlate != null)
            {
                // Bottom edge against a flange side plate, always stepped to the bottom width.
                lineBottomWeld = new T3DGeometry.LineSegment();
                meB = cBottomSidePlate.GetNormal();
                if (meB.Dot(cUpPlateVector) < 0.0)
                {
                    meB.Normalize(-1.0);
                }
                T3DGeometry.GeometricPlane bottomSidePlate = new T3DGeometry.GeometricPlane(cBottomSidePlate.GetCenter() + (T3DGeometry.Point)(0.5 * cBottomSidePlate.dThickness * meB), meB);
                lineWebWeld.Point1 = T3DGeometry.Intersection.LineToPlane(lineIntBottom, bottomSidePlate);

                tp3B = T3DGeometry.Intersection.LineToPlane(lineIntWeb, bottomSidePlate) + (T3DGeometry.Point)(-dAngleCorrect * dEffectivePlateThickness * 0.5 * cOutPerpVector);

                T3DGeometry.Line springFlangeLine = T3DGeometry.Intersection.PlaneToPlane(oldPlate, bottomSidePlate);

                lineBottomWeld.Point2 = lineWebWeld.Point1;

                bBottomLogic = true;
                T3DGeometry.Vector me = new T3DGeometry.Vector(lrPointBottom - tp3B);

                chBottomCorner1 = chInCorners;
                double belt = dFullDepthBottomWidth + dPlateThickness * 0.5 * dAngleCorrect;
                tp2B = tp3B + (T3DGeometry.Point)(belt * cOutPerpVector);
                T3DGeometry.GeometricPlane beltPlane = new T3DGeometry.GeometricPlane(tp2B, cOutPerpVector);
                lineBottomWeld.Point1 = T3DGeometry.Intersection.LineToPlane(springFlangeLine, beltPlane);

                tp1B = tp2B + (T3DGeometry.Point)me;
            }
            else if (dFullDepthLength > 0.0 && connection.eConnectionType == ConnType.Beam)
            {
                // Full-depth plate with no bottom target in a Beam connection: the bottom edge
                // sits dFullDepthLength below the top flange's inner face. Clearing chBottomClip
                // leaves that corner without a clip or a clip cut.
                chBottomClip = null;
                double directionFlag = 1.0;
                if (!connection.mainBeam.FillerBeamToRight(connection.fillerBeam)) { directionFlag = -1.0; }
                T3DGeometry.Point localStartPoint = connection.mainBeam.StartTopPoint + (T3DGeometry.Point)((-connection.mainBeam.FlangeThickness - dFullDepthLength) * connection.mainBeam.UpVector) + (T3DGeometry.Point)(directionFlag * (webDoublerThickness + connection.mainBeam.WebThickness * 0.5) * connection.mainBeam.RightVector);
                planeBottomPlateA = new T3DGeometry.GeometricPlane(localStartPoint, connection.mainBeam.UpVector);

                T3DGeometry.Line lineWeb = new T3DGeometry.Line(localStartPoint, connection.mainBeam.OutVector);

                lineWebWeld.Point1 = T3DGeometry.Intersection.LineToPlane(lineWeb, oldPlate);
                // A null crossing is reported as a geometry error for the full-depth plate.
                if (lineWebWeld.Point1 == null)
                {
                    string sMessage = string.Format(CultureInfo.InvariantCulture, "We are asked to make full depth shear plate, but there is a geometric error.");
                    connection.LogError(sMessage, Log.ErrLevel.Error, Log.PartType.ShearPlate, iId);
                    throw new VelnotoException();
                }
                tp3B = T3DGeometry.Intersection.LineToPlane(lineWeb, faceOfFiller) + (T3DGeometry.Point)(-dAngleCorrect * dEffectivePlateThickness * 0.5 * cOutPerpVector);

                webMeDist = 0.0;
                if (dFullDepthBottomWidth <= 0.0 && cosAngle > 0.0)
                {
                    dFullDepthBottomWidth = (((connection.mainBeam.BeamWidth - connection.mainBeam.WebThickness) * 0.5) - webDoublerThickness) / cosAngle - (dPlateThickness * dAngleCorrect);
                    dFullDepthBottomWidth = VelnotoConnUtils.RoundDown(dFullDepthBottomWidth, Constants.SHEAR_PLATES.PLATE_ROUND_VALUE);
                }
                webMeDist = cosAngle * (dFullDepthBottomWidth + dPlateThickness * 0.5 * dAngleCorrect);

                // Chooses a square or stepped bottom as for a welded bottom, but no bottom weld
                // line is built.
                if (webPlateDist <= Math.Round(0.5 * (connection.mainBeam.BeamWidth - connection.mainBeam.WebThickness), 1))
                {
                    bBottomLogic = false;
                    T3DGeometry.Line lOutersect = new T3DGeometry.Line(localStartPoint + (T3DGeometry.Point)(directionFlag * (webPlateDist - webDoublerThickness) * connection.mainBeam.RightVector), connection.mainBeam.OutVector);
                    T3DGeometry.Point op = llPointBottom;
                    llPointBottom = T3DGeometry.Intersection.LineToPlane(lOutersect, faceOfFiller);
                    dDistBoltsToPlateBottom = dDistBoltsToPlateBottom + T3DGeometry.Distance.PointToPoint(op, llPointBottom);
                }
                else
                {
                    bBottomLogic = true;
                    T3DGeometry.Point ptSlope = localStartPoint + (T3DGeometry.Point)(directionFlag * webMeDist * connection.mainBeam.RightVector);
                    T3DGeometry.Line cSlopeLine = new T3DGeometry.Line(ptSlope, connection.mainBeam.OutVector);
                    ptSlope = T3DGeometry.Intersection.LineToPlane(cSlopeLine, faceOfFiller);
                    T3DGeometry.Vector planeUnlike2 = new T3DGeometry.Vector(lrPointBottom - tp3B);

                    if (planeUnlike2.Dot(connection.fillerBeam.UpVector) < 0.0)
                    {
                        chBottomCorner2 = chInCorners;
                        tp2B = ptSlope + (T3DGeometry.Point)((dChamferRadiusIn + dEffectivePlateThickness * 0.5 * dAngleCorrect) * cOutPerpVector);
                    }
                    else
                    {
                        chBottomCorner1 = chInCorners;
                        tp2B = ptSlope;
                    }
                    tp1B = tp2B + (T3DGeometry.Point)planeUnlike2;
                }
            }
            else // Doesn't matter in this case because no permission is granted to cut
            {
                // The web weld starts at the nominal bottom edge.
                lineWebWeld.Point1 = baseBottomPoint;
            }

            TSM.ContourPoint cp1T = null;
            TSM.ContourPoint cp2T = null;
            TSM.ContourPoint cp3T;
            TSM.ContourPoint cp1B = null;
            TSM.ContourPoint cp2B = null;
            TSM.ContourPoint cp3B;
            // The outer corners are always part of the outline.
            TSM.ContourPoint cpTopEdge = new TSM.ContourPoint(llPointTop, null);
            TSM.ContourPoint cpBottomEdge = new TSM.ContourPoint(llPointBottom, null);

            // Parsed as (top weld and Beam) or a top stiffener or a top side plate, so a stiffener
            // or side plate shapes the top even when no top weld exists.
            if (cTopWeld != null && connection.eConnectionType == ConnType.Beam || (cTopStiffener != null || cTopSidePlate != null))
            {
                if (bTopLogic == true)
                {
                    cp1T = new TSM.ContourPoint(tp1T, chTopCorner1);
                    cp2T = new TSM.ContourPoint(tp2T, chTopCorner2);
                }
                // A stiffener without a web weld gets a plain corner and sets bStabilizer.
                if (cTopStiffener != null && cTopStiffener.cWebWeld == null)
                {
                    cp3T = new TSM.ContourPoint(tp3T, null);
                    bStabilizer = true;
                }
                else if (dAngleCorrect > 0.1)
                {
                    // A skew correction above 0.1 (about 5.7°) leaves the corner plain here and
                    // marks it for a clip cut after insertion.
                    cp3T = new TSM.ContourPoint(tp3T, null);
                    bCutTopClip = true;
                }
                else
                {
                    // Close enough to square: the clip is a chamfer on the corner point itself.
                    cp3T = new TSM.ContourPoint(tp3T, chTopClip);
                }
            }
            else
            {
                // An unshaped top keeps the nominal support-side corner.
                cp3T = new TSM.ContourPoint(lrPointTop, null);
            }

            // A full-depth length also reshapes the bottom in Beam connections, even without a
            // bottom weld.
            if ((cBottomWeld != null || dFullDepthLength > 0.0) && connection.eConnectionType == ConnType.Beam || (cBottomStiffener != null || cBottomSidePlate != null))
            {
                if (bBottomLogic == true)
                {
                    cp2B = new TSM.ContourPoint(tp2B, chBottomCorner2);
                    cp1B = new TSM.ContourPoint(tp1B, chBottomCorner1);
                }
                if (cBottomStiffener != null && cBottomStiffener.cWebWeld == null)
                {
                    cp3B = new TSM.ContourPoint(tp3B, null);
                    bStabilizer = true;
                }
                else if (dAngleCorrect > 0.1)
                {
                    cp3B = new TSM.ContourPoint(tp3B, null);
                    bCutBottomClip = true;
                }
                else
                {
                    cp3B = new TSM.ContourPoint(tp3B, chBottomClip);
                }
            }
            else
            {
                cp3B = new TSM.ContourPoint(lrPointBottom, null);
            }

            // Points are added outer bottom, outer top, top step points, support top, support
            // bottom, then bottom step points; the outline follows the set's enumeration of them.
            HashSet<TSM.ContourPoint> contourPoints = new HashSet<TSM.ContourPoint>();
            contourPoints.Add(cpBottomEdge);
            contourPoints.Add(cpTopEdge);
            if (bTopLogic == true)
            {
                T3DGeometry.LineSegment topSegment = new T3DGeometry.LineSegment((T3DGeometry.Point)cp3T, (T3DGeometry.Point)cpTopEdge);
                // The first top step point is kept only when it lies more than the fitting gap
                // (rounded to whole units) off the straight top edge, which drops a vertex that
                // would sit on the line.
                if (Math.Round(T3DGeometry.Distance.PointToLineSegment((T3DGeometry.Point)cp1T, topSegment), 0) > connection.cInputVars.dFittingGap)
                {
                    contourPoints.Add(cp1T);
                }

                // The second step point is kept only when it is at least the fitting gap from the
                // first.
                if (new T3DGeometry.Vector((T3DGeometry.Point)cp1T - (T3DGeometry.Point)cp2T).GetLength() >= connection.cInputVars.dFittingGap)
                {
                    contourPoints.Add(cp2T);
                }
            }
            contourPoints.Add(cp3T);
            contourPoints.Add(cp3B);
            if (bBottomLogic == true)
            {
                T3DGeometry.LineSegment bottomSegment = new T3DGeometry.LineSegment((T3DGeometry.Point)cp3B, (T3DGeometry.Point)cpBottomEdge);
                if (Math.Round(T3DGeometry.Distance.PointToLineSegment((T3DGeometry.Point)cp2B, bottomSegment), 0) > connection.cInputVars.dFittingGap)
                {
                    contourPoints.Add(cp2B);
                }

                if (new T3DGeometry.Vector((T3DGeometry.Point)cp1B - (T3DGeometry.Point)cp2B).GetLength() >= connection.cInputVars.dFittingGap)
                {
                    contourPoints.Add(cp1B);
                }
            }

            foreach (TSM.ContourPoint contourPoint in contourPoints)
            {
                shearPlate.AddContourPoint(contourPoint);
            }

            // E.g. "PL10" for 10.0 or "PL12.7", formatted with the invariant culture so the
            // decimal mark is always a dot.
            shearPlate.Profile.ProfileString = "PL" + Math.Round(dPlateThickness, 3).ToString(CultureInfo.InvariantCulture);
            // Centring the plate on its contour puts the contour on the mid-plane built from
            // faceOfFiller.
            shearPlate.Position.Plane = TSM.Position.PlaneEnum.MIDDLE;
            shearPlate.Position.Rotation = TSM.Position.RotationEnum.FRONT;
            shearPlate.Position.Depth = TSM.Position.DepthEnum.MIDDLE;
            shearPlate.Material.MaterialString = sMaterialGrade;

            if (!string.IsNullOrEmpty(sPlateName))
            {
                shearPlate.Name = sPlateName;
            }
            // The label uses the counter's value before it is incremented.
            shearPlate.SetLabel("ShearPlate" + ShearNumber);
            ShearNumber = ShearNumber + 1;

            shearPlate.Insert();

            TSM.Phase cPhase = new TSM.Phase();
            int iPhase = 1;
            // Phase, part prefix and start number follow the main beam's phase when it has one;
            // the Modify after writes these to the already inserted part.
            if (connection.mainBeam.Part.GetPhase(out cPhase))
            {
                iPhase = cPhase.PhaseNumber;
                shearPlate.SetPhase(cPhase);
                shearPlate.PartNumber.Prefix = connection.cInputVars.GetPartPrefix(iPhase);
                shearPlate.PartNumber.StartNumber = connection.cInputVars.GetPartStartNumber(iPhase);
            }

            shearPlate.Modify();

            // Now we can weld the shear to the beam
            if (cWeld != null)
            {
                // The web weld's end clips use size L only at ends that also carry an edge weld;
                // an unwelded end gets 0.
                double clipMiddleR = dSizeL;
                double clipMiddleL = dSizeL;
                if (cBottomWeld == null) { clipMiddleR = 0.0; }
                if (cTopWeld == null) { clipMiddleL = 0.0; }
                // Welds to effectiveMainBeam, so the doubler plate receives the weld when one was
                // selected.
                cWeld.WeldPlate(effectiveMainBeam.Part, shearPlate, lineWebWeld, cIntersectionPlane, oldPlate.GetNormal(), dPlateThickness, clipMiddleR, clipMiddleL, null);
            }

            TSM.BaseWeld vl = null;
            TSM.BaseWeld vt = null;

            // Dot of the reference face normal and the top weld plane normal. Its sign decides
            // which edge weld is also shifted by a plate thickness; it stays 0 unless the top was
            // welded to the main beam flange.
            double dFlush = 0.0;
            if (oldPlate != null && planeTopPlateA != null)
            {
                dFlush = oldPlate.Normal.Dot(planeTopPlateA.Normal);
            }
            if (cTopWeld != null)
            {
                if (connection.eConnectionType == ConnType.Beam)
                {
                    // Beam connections weld the top edge to the main beam part; the other cases
                    // weld to the stiffener or side plate across a plane through the weld start
                    // with normal meT.
                    vl = cTopWeld.WeldPlate(connection.mainBeam.Part, shearPlate, lineTopWeld, planeTopPlateA, oldPlate.GetNormal(), dPlateThickness, dSizeR, 0.0, null);
                }
                else if (cTopStiffener != null)
                {
                    vl = cTopWeld.WeldPlateSimple(connection.model.cModel, cTopStiffener.cPlate, shearPlate, WeldPos.TopFlange, lineTopWeld, new T3DGeometry.GeometricPlane(lineTopWeld.Point1, meT), oldPlate.GetNormal(), dPlateThickness, dSizeR, 0.0, null);
                }
                else if (cTopSidePlate != null)
                {
                    vl = cTopWeld.WeldPlateSimple(connection.model.cModel, cTopSidePlate.cPlate, shearPlate, WeldPos.TopFlange, lineTopWeld, new T3DGeometry.GeometricPlane(lineTopWeld.Point1, meT), oldPlate.GetNormal(), dPlateThickness, dSizeR, 0.0, null);
                }
            }
            if (cBottomWeld != null)
            {
                if (connection.eConnectionType == ConnType.Beam)
                {
                    vt = cBottomWeld.WeldPlate(connection.mainBeam.Part, shearPlate, lineBottomWeld, planeBottomPlateA, oldPlate.GetNormal(), dPlateThickness, 0.0, dSizeR, null);
                }
                else if (cBottomStiffener != null)
                {
                    vt = cBottomWeld.WeldPlateSimple(connection.model.cModel, cBottomStiffener.cPlate, shearPlate, WeldPos.BottomFlange, lineBottomWeld, new T3DGeometry.GeometricPlane(lineBottomWeld.Point1, meB), oldPlate.GetNormal(), dPlateThickness, 0.0, dSizeR, null);
                }
                else if (cBottomSidePlate != null)
                {
                    vt = cBottomWeld.WeldPlateSimple(connection.model.cModel, cBottomSidePlate.cPlate, shearPlate, WeldPos.BottomFlange, lineBottomWeld, new T3DGeometry.GeometricPlane(lineBottomWeld.Point1, meB), oldPlate.GetNormal(), dPlateThickness, 0.0, dSizeR, null);
                }
            }

            // Positive: the top weld moves level with the top support-side corner and across by
            // one plate thickness opposite dPlateRef; the bottom weld only moves level with its
            // corner.
            if(System.Math.Round(dFlush, 3) > 0.0 && vl != null)
            { 
                T3DGeometry.GeometricPlane workPlaneMoveUp = new T3DGeometry.GeometricPlane((T3DGeometry.Point)cp3T, connection.fillerBeam.UpVector);
                T3DGeometry.Vector moveUp = new T3DGeometry.Vector(T3DGeometry.Projection.PointToPlane(lineTopWeld.Point1, workPlaneMoveUp) - lineTopWeld.Point1);
                T3DGeometry.Vector moveUp2 = new T3DGeometry.Vector((T3DGeometry.Point)(-1.0 * dPlateRef * connection.fillerBeam.RightVector * dPlateThickness) + (T3DGeometry.Point)moveUp);
                TSM.Operations.Operation.MoveObject(vl, moveUp2);
                
                if (vt != null)
                {
                    T3DGeometry.GeometricPlane workPlaneMoveDown = new T3DGeometry.GeometricPlane((T3DGeometry.Point)cp3B, connection.fillerBeam.UpVector);
                    T3DGeometry.Vector moveDown = new T3DGeometry.Vector(T3DGeometry.Projection.PointToPlane(lineBottomWeld.Point1, workPlaneMoveDown) - lineBottomWeld.Point1);
                    TSM.Operations.Operation.MoveObject(vt, moveDown);
                }
            }
            else if (System.Math.Round(dFlush, 3) < 0.0 && vt != null)
            {
                // Negative: the roles swap, so the bottom weld takes the thickness shift and the
                // top weld only the level move.
                T3DGeometry.GeometricPlane workPlaneMoveDown = new T3DGeometry.GeometricPlane((T3DGeometry.Point)cp3B, connection.fillerBeam.UpVector);
                T3DGeometry.Vector moveDown = new T3DGeometry.Vector(T3DGeometry.Projection.PointToPlane(lineBottomWeld.Point1, workPlaneMoveDown) - lineBottomWeld.Point1);
                T3DGeometry.Vector moveDown2 = new T3DGeometry.Vector((T3DGeometry.Point)(-1.0 * dPlateRef * connection.fillerBeam.RightVector * dPlateThickness) + (T3DGeometry.Point)moveDown);
                TSM.Operations.Operation.MoveObject(vt, moveDown2);

                T3DGeometry.GeometricPlane workPlaneMoveUp = new T3DGeometry.GeometricPlane((T3DGeometry.Point)cp3T, connection.fillerBeam.UpVector);
                T3DGeometry.Vector moveUp = new T3DGeometry.Vector(T3DGeometry.Projection.PointToPlane(lineTopWeld.Point1, workPlaneMoveUp) - lineTopWeld.Point1);
                TSM.Operations.Operation.MoveObject(vl, moveUp);
            }

            if (cDoubler != null)
            {
                // The doubler goes on the other side of the secondary web from the plate, centred
                // half of web plus doubler effective thickness off the web centre.
                T3DGeometry.Point doublerBaseCenter = connection.fillerBeam.StartPoint + (T3DGeometry.Point)(-dSign * (connection.fillerBeam.WebThickness + cDoubler.dEffectivePlateThickness) * 0.5 * connection.fillerBeam.RightVector);
                T3DGeometry.GeometricPlane cSetbackPlane = connection.cBeamPreps.GetSetbackPlane();

                // If the beam preparations give no setback plane, no doubler part is made.
                if (cSetbackPlane != null)
                {
                    cDoubler.MakeBeamDoubler(connection.fillerBeam, cSetbackPlane, doublerBaseCenter, cOutPerpVector, cUpPlateVector, dSign * cDoubler.dThickness * 0.5 * connection.fillerBeam.RightVector);
                }
            }

            // Skewed corners are cut after insertion because their clip chamfer was left off the
            // contour point.
            if (bCutTopClip == true)
            {
                VelnotoConnUtils.CutContourPart(connection.model.cModel, shearPlate, chTopClip, dSizeR, dSizeL, true);
            }

            // The bottom cut also needs a chamfer, which the full-depth case and unwelded plates
            // lack.
            if (bCutBottomClip == true && chBottomClip != null)
            {
                VelnotoConnUtils.CutContourPart(connection.model.cModel, shearPlate, chBottomClip, dSizeR, dSizeL, false);
            }
        }

        /// <summary>
        /// Gusset-path build: a four-corner plate on the gusset, inserted and phased, optionally
        /// notched around stiffeners that are then created, and finally welded to the support and
        /// to any top or bottom stiffener. cPartToConnectTo and cPlateToConnect must be set.
        /// </summary>
        private void MakeGussetShearPlate()
        {
            T3DGeometry.LineSegment isT = null;
            T3DGeometry.LineSegment isB = null;
            T3DGeometry.Vector meT = null;
            T3DGeometry.Vector meB = null;

            // First we Determine the side of the column/beam we want to connect to:
            GetIntersectionPlane(cPartToConnectTo, cPlateToConnect, eConnType);
            cShearPlate = new TSM.ContourPlate();

            // Plays the role of dThetaLocal in CreateShearPlate, using the gusset plate's side
            // vector.
            double slope = cPlateToConnect.RightVector.GetAngleBetween(cIntersectionPlane.Normal);
            double dSign;
            if (bPlateOnRight)
            {
                dSign = 1.0;
            }
            else
            {
                dSign = -1.0;
            }

            // A gusset centre with negative global X flips both the side sign and the side vector
            // used for cOutPerpVector.
            T3DGeometry.Vector normDir = cPlateToConnect.RightVector;
            if (cPlateToConnect.CenterPoint.X < 0)
            {
                dSign = -1 * dSign; normDir = -1 * normDir;
            }
            // The connection plate begins at the inner edge of the flange of secondary beam

            T3DGeometry.GeometricPlane faceOfFiller = new T3DGeometry.GeometricPlane(cPlateToConnect.CenterPoint + (T3DGeometry.Point)(dSign * ((cPlateToConnect.Thickness + dEffectivePlateThickness) * 0.5) * cPlateToConnect.RightVector), -dSign * cPlateToConnect.RightVector);
            T3DGeometry.GeometricPlane planeThroughSecondBottomBolt;
            // The other end of the shear plate depends on how we want it to attach to secondary beam
            if (Math.Abs(slope) - (Math.PI * 0.5) < 0.0) // Not parallel so we will end at a plate edge
            {
                // Reference face with the same offsets as in CreateShearPlate.
                planeThroughSecondBottomBolt = new T3DGeometry.GeometricPlane(cPlateToConnect.CenterPoint + (T3DGeometry.Point)(dSign * (0.5 * (cPlateToConnect.Thickness + dEffectivePlateThickness - dSign * dPlateThickness)) * cPlateToConnect.RightVector), cPlateToConnect.RightVector);
            }
            else // We extend past the edge for fillet welds for shear connections with Opposite welds
            {
                planeThroughSecondBottomBolt = new T3DGeometry.GeometricPlane(cPlateToConnect.CenterPoint + (T3DGeometry.Point)(dSign * (0.5 * (cPlateToConnect.Thickness + dEffectivePlateThickness + dSign * dPlateThickness)) * cPlateToConnect.RightVector), -1.0 * cPlateToConnect.RightVector);
            }

            T3DGeometry.Line lineIntWeb = T3DGeometry.Intersection.PlaneToPlane(faceOfFiller, cIntersectionPlane);
            T3DGeometry.Line lineIntBottom = T3DGeometry.Intersection.PlaneToPlane(planeThroughSecondBottomBolt, cIntersectionPlane);

            cUpPlateVector = lineIntWeb.Direction.GetNormal();
            // Here the plate's up direction is made to agree with the supporting part's OutVector.
            if (cUpPlateVector.GetAngleBetween(cPartToConnectTo.OutVector) > Math.PI * 0.5)
            {
                cUpPlateVector.Normalize(-1.0);
            }

            cOutPerpVector = cUpPlateVector.Cross(normDir).GetNormal();

            // Skew correction and bolt-line distance computed exactly as in CreateShearPlate.
            double dAngleCorrect = Math.Abs(Math.Tan(slope - (Math.PI * 0.5)));
            double dDiStg = dHorizToFirstHole + dAngleCorrect * 0.5 * dPlateThickness;
            T3DGeometry.GeometricPlane planeThroughStg = new T3DGeometry.GeometricPlane((T3DGeometry.Point)lineIntWeb.Origin + (T3DGeometry.Point)(cOutPerpVector * dDiStg), cOutPerpVector);

            // Gage line dDownToFirstHole along cUpPlateVector from the connection's reference
            // point; for Unknown connections the reference is where the secondary beam's centre
            // line crosses the support face.
            T3DGeometry.GeometricPlane planeHorizGageLine = new T3DGeometry.GeometricPlane((T3DGeometry.Point)connection.GetIntersectRefPoint() + (T3DGeometry.Point)(dDownToFirstHole * cUpPlateVector), cUpPlateVector);
            if (eConnType == ConnType.Unknown)
            {
                planeHorizGageLine = new T3DGeometry.GeometricPlane((T3DGeometry.Point)T3DGeometry.Intersection.LineToPlane(connection.fillerBeam.CenterLine, cIntersectionPlane) + (T3DGeometry.Point)(dDownToFirstHole * cUpPlateVector), cUpPlateVector);
            }
            T3DGeometry.Line lineBoltPoints = T3DGeometry.Intersection.PlaneToPlane(planeThroughStg, faceOfFiller);

            cFirstBoltPoint = T3DGeometry.Intersection.LineToPlane(lineBoltPoints, planeHorizGageLine);

            T3DGeometry.GeometricPlane planeThroughFirstBolt_TopPlateEdge = new T3DGeometry.GeometricPlane((T3DGeometry.Point)cFirstBoltPoint + (T3DGeometry.Point)(dBoltToVerticalEdge * cUpPlateVector), cUpPlateVector);
            // Edge planes built exactly as in CreateShearPlate, from the first bolt and the bolt
            // layout.
            T3DGeometry.GeometricPlane planeThroughSecondRow_BottomPlateEdge = new T3DGeometry.GeometricPlane((T3DGeometry.Point)cFirstBoltPoint - (T3DGeometry.Point)((((double)(iBoltRows - 1) * dVerticalBoltSpacing) + dDistBoltsToPlateBottom) * cUpPlateVector), cUpPlateVector);
            T3DGeometry.GeometricPlane planeThroughSecondCol_RightPlateEdge = new T3DGeometry.GeometricPlane((T3DGeometry.Point)cFirstBoltPoint + (T3DGeometry.Point)((dBoltToHorizontalEdge + (double)(iBoltColumns - 1) * dHorizBoltSpacing) * cOutPerpVector), cOutPerpVector);
            T3DGeometry.GeometricPlane outPlateFaceRef = new T3DGeometry.GeometricPlane((T3DGeometry.Point)cFirstBoltPoint - (T3DGeometry.Point)((dDiStg + dAngleCorrect * dEffectivePlateThickness * 0.5) * cOutPerpVector), cOutPerpVector);

            T3DGeometry.Line lineTopPlate = T3DGeometry.Intersection.PlaneToPlane(faceOfFiller, planeThroughFirstBolt_TopPlateEdge);
            T3DGeometry.Line lineBottomPlate = T3DGeometry.Intersection.PlaneToPlane(faceOfFiller, planeThroughSecondRow_BottomPlateEdge);

            T3DGeometry.Point lrPointTop = T3DGeometry.Intersection.LineToPlane(lineTopPlate, outPlateFaceRef);
            T3DGeometry.Point llPointTop = T3DGeometry.Intersection.LineToPlane(lineTopPlate, planeThroughSecondCol_RightPlateEdge);

            T3DGeometry.Point lrPointBottom = T3DGeometry.Intersection.LineToPlane(lineBottomPlate, outPlateFaceRef);
            T3DGeometry.Point llPointBottom = T3DGeometry.Intersection.LineToPlane(lineBottomPlate, planeThroughSecondCol_RightPlateEdge);

            T3DGeometry.LineSegment lineWebWeld = new T3DGeometry.LineSegment();
            TSM.Chamfer chTopClip = null;
            TSM.Chamfer chBottomClip = null;
            TSM.Chamfer chInCorners = null;
            double dSizeR = dClippingSize1;
            double dSizeL = dClippingSize2;
            // Tests the enum rather than the clipping text, so round clipping takes effect here
            // for objects from either constructor.
            if (eClippingType == TSM.Chamfer.ChamferTypeEnum.CHAMFER_ROUNDING)
            {
                dSizeR = dChamferRadiusOut;
                dSizeL = dChamferRadiusOut;
            }
            if (cTopWeld != null || cBottomWeld != null)
            {

                // With an edge weld, clip sizes grow with skew: width + half the correction ×
                // (thickness + effective thickness), with the height scaled in proportion.
                // Example: a 20 × 10 clip on a 10 plate with correction 0.577 becomes 25.78 ×
                // 12.89; when square it stays 20 × 10.
                if (dClippingSize1 > 0.0)
                {
                    dSizeR = dClippingSize1 + 0.5 * dAngleCorrect * (dPlateThickness + dEffectivePlateThickness);
                    if (dClippingSize2 > 0.0)
                    {
                        dSizeL = (dClippingSize2 * dSizeR) / dClippingSize1;
                    }
                }
                if (eClippingType == TSM.Chamfer.ChamferTypeEnum.CHAMFER_ROUNDING)
                {
                    chTopClip = new TSM.Chamfer(dSizeR, dSizeL, TSM.Chamfer.ChamferTypeEnum.CHAMFER_ARC);
                    chBottomClip = new TSM.Chamfer(dSizeL, dSizeR, TSM.Chamfer.ChamferTypeEnum.CHAMFER_ARC);
                }
                else
                {
                    chTopClip = new TSM.Chamfer(dSizeR, dSizeL, eClippingType);
                    chBottomClip = new TSM.Chamfer(dSizeL, dSizeR, eClippingType);
                }
                if (dChamferRadiusIn > 0.0)
                {
                    chInCorners = new TSM.Chamfer(dChamferRadiusIn, dChamferRadiusIn, TSM.Chamfer.ChamferTypeEnum.CHAMFER_ROUNDING);
                }
                else { chInCorners = null; }
            }

            double cosAngle = Math.Cos(slope - (Math.PI * 0.5));
            // Not rounded here, unlike in CreateShearPlate.
            double webPlateDist = T3DGeometry.Distance.PointToPlane(llPointTop, cIntersectionPlane);
            double webDoublerThickness = 0.0;
            if (iDoublerToWeldTo > 0)
            {
                webDoublerThickness = effectiveMainBeam.BeamWidth;
            }
            double webMeDist = 0.0;
            if (dFullDepthTopWidth <= 0.0 && cosAngle > 0.0)
            {
                // The default width uses the supporting part's flange and web dimensions.
                dFullDepthTopWidth = (((cPartToConnectTo.BeamWidth - cPartToConnectTo.WebThickness) * 0.5) - webDoublerThickness) / cosAngle - (dPlateThickness * dAngleCorrect);
                dFullDepthTopWidth = VelnotoConnUtils.RoundDown(dFullDepthTopWidth, Constants.SHEAR_PLATES.PLATE_ROUND_VALUE);
            }
            webMeDist = cosAngle * (dFullDepthTopWidth + (dPlateThickness * 0.5 * dAngleCorrect));

            // The web weld spans the top to the bottom edge until stiffeners shorten it below.
            lineWebWeld.Point2 = T3DGeometry.Intersection.LineToPlane(lineIntBottom, planeThroughFirstBolt_TopPlateEdge);
            T3DGeometry.Point baseTopPoint = T3DGeometry.Intersection.LineToPlane(lineIntBottom, planeThroughSecondRow_BottomPlateEdge);
            lineWebWeld.Point1 = baseTopPoint;

            TSM.ContourPoint cpTopEdge = new TSM.ContourPoint(llPointTop, null);
            TSM.ContourPoint cpBottomEdge = new TSM.ContourPoint(llPointBottom, null);
            // The support-side corners carry the clip chamfers; the outer corners stay square.
            TSM.ContourPoint cpTop = new TSM.ContourPoint(lrPointTop, chTopClip);
            TSM.ContourPoint cpBottom = new TSM.ContourPoint(lrPointBottom, chBottomClip);
            cShearPlate.AddContourPoint(cpBottomEdge);
            cShearPlate.AddContourPoint(cpTopEdge);
            cShearPlate.AddContourPoint(cpTop);
            cShearPlate.AddContourPoint(cpBottom);

            cShearPlate.Profile.ProfileString = "PL" + Math.Round(dPlateThickness, 3).ToString(CultureInfo.InvariantCulture);
            cShearPlate.Position.Plane = TSM.Position.PlaneEnum.MIDDLE;
            cShearPlate.Position.Rotation = TSM.Position.RotationEnum.FRONT;
            cShearPlate.Position.Depth = TSM.Position.DepthEnum.MIDDLE;
            cShearPlate.Material.MaterialString = sMaterialGrade;

            if (!string.IsNullOrEmpty(sPlateName))
            {
                cShearPlate.Name = sPlateName;
            }
            cShearPlate.SetLabel("ShearPlate" + ShearNumber);
            ShearNumber = ShearNumber + 1;

            cShearPlate.Insert();

            TSM.Phase cPhase = new TSM.Phase();
            int iPhase = 1;
            // Phase is taken from the supporting part rather than the main beam.
            if (cPartToConnectTo.Part.GetPhase(out cPhase))
            {
                iPhase = cPhase.PhaseNumber;
                cShearPlate.SetPhase(cPhase);
                cShearPlate.PartNumber.Prefix = connection.cInputVars.GetPartPrefix(iPhase);
                cShearPlate.PartNumber.StartNumber = connection.cInputVars.GetPartStartNumber(iPhase);
            }

            cShearPlate.Modify();

            if (stiffenerGroupS != null)
            {
                // Notches the contour around the stiffeners and creates them; this needs the
                // inserted part and its current contour.
                InsertConnection(cShearPlate, chInCorners);
            }

            if (cTopStiffener != null)
            {
                // The stiffener part is looked up by id in VelnotoConnection.stiffeners. The web
                // weld's top moves to the plane through the solid's minimum point, and the centre
                // plane origin is rebuilt from the box's maximum X and Z and its middle Y.
                TSM.Solid topStiffenerSolid = ((TSM.Part)VelnotoConnection.stiffeners[cTopStiffener.iId]).GetSolid();
                planeThroughFirstBolt_TopPlateEdge = new T3DGeometry.GeometricPlane(topStiffenerSolid.MinimumPoint, cUpPlateVector);
                lineWebWeld.Point2 = T3DGeometry.Intersection.LineToPlane(lineIntBottom, planeThroughFirstBolt_TopPlateEdge);
                cTopStiffener.cCenterPlane.Origin = new T3DGeometry.Point(topStiffenerSolid.MaximumPoint.X, (topStiffenerSolid.MaximumPoint.Y + topStiffenerSolid.MinimumPoint.Y) / 2.0, topStiffenerSolid.MaximumPoint.Z);
            }
            if (cBottomStiffener != null)
            {
                // Bottom mirror: the weld's bottom moves to the plane through the solid's maximum
                // point, and the centre origin uses the box's minimum X and Z.
                TSM.Solid bottomStiffenerSolid = ((TSM.Part)VelnotoConnection.stiffeners[cBottomStiffener.iId]).GetSolid();
                planeThroughSecondRow_BottomPlateEdge = new T3DGeometry.GeometricPlane(bottomStiffenerSolid.MaximumPoint, cUpPlateVector);
                lineWebWeld.Point1 = T3DGeometry.Intersection.LineToPlane(lineIntBottom, planeThroughSecondRow_BottomPlateEdge);
                cBottomStiffener.cCenterPlane.Origin = new T3DGeometry.Point(bottomStiffenerSolid.MinimumPoint.X, (bottomStiffenerSolid.MaximumPoint.Y + bottomStiffenerSolid.MinimumPoint.Y) / 2.0, bottomStiffenerSolid.MinimumPoint.Z);
            }

            if (cWeld != null)
            {
                // Web weld to effectiveMainBeam, with both end clips set to the clip height.
                cWeld.WeldPlateSimple(connection.model.cModel, effectiveMainBeam.Part, cShearPlate, WeldPos.Web, lineWebWeld, cIntersectionPlane, planeThroughSecondBottomBolt.GetNormal(), dPlateThickness, dClippingSize2, dClippingSize2, null);
            }

            if (cTopWeld != null && cTopStiffener != null)
            {
                T3DGeometry.Point tp2T = null;
                T3DGeometry.Point tp3T = null;
                isT = new T3DGeometry.LineSegment();
                // meT is turned to face down toward the plate, as in CreateShearPlate.
                meT = cTopStiffener.cCenterPlane.GetNormal();
                if (meT.Dot(cUpPlateVector) > 0.0)
                {
                    meT.Normalize(-1.0);
                }
                T3DGeometry.GeometricPlane planeThroughTopStiffener = new T3DGeometry.GeometricPlane(cTopStiffener.cCenterPlane.Origin + (T3DGeometry.Point)(0.5 * cTopStiffener.dThickness * meT), meT);
                lineWebWeld.Point2 = T3DGeometry.Intersection.LineToPlane(lineIntBottom, planeThroughTopStiffener);
                tp3T = T3DGeometry.Intersection.LineToPlane(lineIntWeb, planeThroughTopStiffener) + (T3DGeometry.Point)(-dAngleCorrect * dEffectivePlateThickness * 0.5 * cOutPerpVector);
                T3DGeometry.Line springWebLine = T3DGeometry.Intersection.PlaneToPlane(faceOfFiller, planeThroughTopStiffener);
                T3DGeometry.Line springFlangeLine = T3DGeometry.Intersection.PlaneToPlane(planeThroughSecondBottomBolt, planeThroughTopStiffener);
                if (cTopStiffener.cWebWeld == null)
                {
                    T3DGeometry.GeometricPlane stiffenerEdgePlane = new T3DGeometry.GeometricPlane(connection.mainBeam.StartPoint + (T3DGeometry.Point)((0.5 * connection.mainBeam.BeamWidth - cTopStiffener.dWidth) * cIntersectionPlane.GetNormal()), cIntersectionPlane.Normal);
                    isT.Point1 = T3DGeometry.Intersection.LineToPlane(springFlangeLine, stiffenerEdgePlane);
                }
                else
                {
                    isT.Point1 = lineWebWeld.Point2;
                }
                // Plain comparison without rounding; the weld ends at the plate's edge plane, or
                // at the stiffener's outer plane or belt plane.
                if (webPlateDist <= cTopStiffener.dWidth)
                {
                    T3DGeometry.GeometricPlane plateEdgePlane = new T3DGeometry.GeometricPlane(cIntersectionPlane.Origin + (T3DGeometry.Point)(webPlateDist * cIntersectionPlane.GetNormal()), cIntersectionPlane.Normal);
                    llPointTop = T3DGeometry.Intersection.LineToPlane(springWebLine, plateEdgePlane);
                    isT.Point2 = T3DGeometry.Intersection.LineToPlane(springFlangeLine, plateEdgePlane);
                }
                else
                {
                    T3DGeometry.Point webOuterPoint = T3DGeometry.Intersection.LineToPlane(springWebLine, cTopStiffener.cOuterPlane);
                    T3DGeometry.Point flangeOuterPoint = T3DGeometry.Intersection.LineToPlane(springFlangeLine, cTopStiffener.cOuterPlane);
                    T3DGeometry.Vector me = new T3DGeometry.Vector(lrPointTop - tp3T);
                    if (me.Dot(connection.fillerBeam.UpVector) > 0.0)
                    {
                        tp2T = webOuterPoint + (T3DGeometry.Point)((dChamferRadiusIn + dEffectivePlateThickness * 0.5 * dAngleCorrect) * cOutPerpVector);
                        T3DGeometry.Point ptPlate2 = flangeOuterPoint + (T3DGeometry.Point)((dChamferRadiusIn + dEffectivePlateThickness * 0.5 * dAngleCorrect) * cOutPerpVector);
                        isT.Point2 = ptPlate2 + (T3DGeometry.Point)(-dChamferRadiusIn * cOutPerpVector);
                    }
                    else
                    {
                        double belt = dFullDepthTopWidth + dPlateThickness * 0.5 * dAngleCorrect;
                        if (connection.mainBeam.FlangeSlope > 0.0)
                        {
                            tp2T = tp3T + (T3DGeometry.Point)(belt * cOutPerpVector) + (T3DGeometry.Point)(webMeDist * connection.mainBeam.FlangeSlope * connection.mainBeam.UpVector);
                        }
                        else
                        {
                            tp2T = tp3T + (T3DGeometry.Point)(belt * cOutPerpVector);
                        }
                        T3DGeometry.GeometricPlane beltPlane = new T3DGeometry.GeometricPlane(tp2T, cOutPerpVector);
                        isT.Point2 = T3DGeometry.Intersection.LineToPlane(springFlangeLine, beltPlane);
                    }
                }
                // Only the weld is made here, because the contour was shaped earlier; the clip
                // width is applied at the weld's start.
                cTopWeld.WeldPlateSimple(connection.model.cModel, cTopStiffener.cPlate, cShearPlate, WeldPos.TopFlange, isT, new T3DGeometry.GeometricPlane(isT.Point1, meT), planeThroughSecondBottomBolt.GetNormal(), dPlateThickness, dClippingSize1, 0.0, null);
            }

            if (cBottomWeld != null && cBottomStiffener != null)
            {
                T3DGeometry.Point tp2B = null;
                T3DGeometry.Point tp3B = null;
                isB = new T3DGeometry.LineSegment();
                meB = cBottomStiffener.cCenterPlane.GetNormal();
                if (meB.Dot(cUpPlateVector) < 0.0)
                {
                    meB.Normalize(-1.0);
                }
                T3DGeometry.GeometricPlane planeThroughBottomStiffener = new T3DGeometry.GeometricPlane(cBottomStiffener.cCenterPlane.Origin + (T3DGeometry.Point)(0.5 * cBottomStiffener.dThickness * meB), meB);
                lineWebWeld.Point1 = T3DGeometry.Intersection.LineToPlane(lineIntBottom, planeThroughBottomStiffener);
                tp3B = T3DGeometry.Intersection.LineToPlane(lineIntWeb, planeThroughBottomStiffener) + (T3DGeometry.Point)(-dAngleCorrect * dEffectivePlateThickness * 0.5 * cOutPerpVector);
                T3DGeometry.Line springWebLine = T3DGeometry.Intersection.PlaneToPlane(faceOfFiller, planeThroughBottomStiffener);
                T3DGeometry.Line springFlangeLine = T3DGeometry.Intersection.PlaneToPlane(planeThroughSecondBottomBolt, planeThroughBottomStiffener);
                if (cBottomStiffener.cWebWeld == null)
                {
                    T3DGeometry.GeometricPlane stiffenerEdgePlane = new T3DGeometry.GeometricPlane(connection.mainBeam.StartPoint + (T3DGeometry.Point)((0.5 * connection.mainBeam.BeamWidth - cBottomStiffener.dWidth) * cIntersectionPlane.GetNormal()), cIntersectionPlane.Normal);
                    isB.Point2 = T3DGeometry.Intersection.LineToPlane(springFlangeLine, stiffenerEdgePlane);
                }
                else
                {
                    isB.Point2 = lineWebWeld.Point1;
                }
                webMeDist = 0.0;
                // The default bottom width uses the main beam's dimensions, unlike the top width
                // in this method.
                if (dFullDepthBottomWidth <= 0.0 && cosAngle > 0.0)
                {
                    dFullDepthBottomWidth = (((connection.mainBeam.BeamWidth - connection.mainBeam.WebThickness) * 0.5) - webDoublerThickness) / cosAngle - (dPlateThickness * dAngleCorrect);
                    dFullDepthBottomWidth = VelnotoConnUtils.RoundDown(dFullDepthBottomWidth, Constants.SHEAR_PLATES.PLATE_ROUND_VALUE);
                }
                webMeDist = cosAngle * (dFullDepthBottomWidth + dPlateThickness * 0.5 * dAngleCorrect);
                if (webPlateDist <= cBottomStiffener.dWidth)
                {
                    T3DGeometry.GeometricPlane plateEdgePlane = new T3DGeometry.GeometricPlane(cIntersectionPlane.Origin + (T3DGeometry.Point)(webPlateDist * cIntersectionPlane.GetNormal()), cIntersectionPlane.Normal);
                    T3DGeometry.Point op = llPointBottom;
                    llPointBottom = T3DGeometry.Intersection.LineToPlane(springWebLine, plateEdgePlane);
                    dDistBoltsToPlateBottom = dDistBoltsToPlateBottom + T3DGeometry.Distance.PointToPoint(op, llPointBottom);
                    isB.Point1 = T3DGeometry.Intersection.LineToPlane(springFlangeLine, plateEdgePlane);
                }
                else
                {
                    T3DGeometry.Point webOuterPoint = T3DGeometry.Intersection.LineToPlane(springWebLine, cBottomStiffener.cOuterPlane);
                    T3DGeometry.Point flangeOuterPoint = T3DGeometry.Intersection.LineToPlane(springFlangeLine, cBottomStiffener.cOuterPlane);
                    T3DGeometry.Vector me = new T3DGeometry.Vector(lrPointBottom - tp3B);
                    if (me.Dot(connection.fillerBeam.UpVector) < 0.0)
                    {
                        tp2B = webOuterPoint + (T3DGeometry.Point)((dChamferRadiusIn + dEffectivePlateThickness * 0.5 * dAngleCorrect) * cOutPerpVector);
                        T3DGeometry.Point ptPlate2 = flangeOuterPoint + (T3DGeometry.Point)((dChamferRadiusIn + dEffectivePlateThickness * 0.5 * dAngleCorrect) * cOutPerpVector);
                        isB.Point1 = ptPlate2 + (T3DGeometry.Point)(-dChamferRadiusIn * cOutPerpVector);
                    }
                    else
                    {
                        double belt = dFullDepthBottomWidth + dPlateThickness * 0.5 * dAngleCorrect;
                        if (connection.mainBeam.FlangeSlope > 0.0)
                        {
                            tp2B = tp3B + (T3DGeometry.Point)(belt * cOutPerpVector) + (T3DGeometry.Point)(-webMeDist * connection.mainBeam.FlangeSlope * connection.mainBeam.UpVector);
                        }
                        else
                        {
                            tp2B = tp3B + (T3DGeometry.Point)(belt * cOutPerpVector);
                        }
                        T3DGeometry.GeometricPlane beltPlane = new T3DGeometry.GeometricPlane(tp2B, cOutPerpVector);
                        isB.Point1 = T3DGeometry.Intersection.LineToPlane(springFlangeLine, beltPlane);
                    }
                }
                // The bottom weld applies the clip width at its end instead of its start.
                cBottomWeld.WeldPlateSimple(connection.model.cModel, cBottomStiffener.cPlate, cShearPlate, WeldPos.BottomFlange, isB, new T3DGeometry.GeometricPlane(isB.Point1, meB), planeThroughSecondBottomBolt.GetNormal(), dPlateThickness, 0.0, dClippingSize1, null);
            }
        }

        /// <summary>
        /// Target of connection.GetOuterSecondaryPlane. It returns the plate's outer face when the
        /// plate is on the named side, otherwise the doubler's outer face, otherwise the secondary
        /// web face, with the normal always pointing away from the web. Any text other than "RIGHT"
        /// counts as left, and reading cShearPlate needs an inserted plate.
        /// </summary>
        public T3DGeometry.GeometricPlane GetOuterSecondaryPlane(string side)
        {
            if (side == "RIGHT")
            {
                if (bPlateOnRight)
                {
                    // Plate origin plus half its thickness along RightVector, e.g. 5 for a 10
                    // plate.
                    return new T3DGeometry.GeometricPlane(cShearPlate.GetCoordinateSystem().Origin + (T3DGeometry.Point)(dPlateThickness * 0.5 * connection.fillerBeam.RightVector), connection.fillerBeam.RightVector);
                }
                if (cDoubler != null)
                {
                    // With the plate on the left, any doubler sits on the right, so its outer face
                    // is returned.
                    return new T3DGeometry.GeometricPlane(cDoubler.cDoublerPlate.GetCoordinateSystem().Origin + (T3DGeometry.Point)(cDoubler.dThickness * 0.5 * connection.fillerBeam.RightVector), connection.fillerBeam.RightVector);
                }
                return new T3DGeometry.GeometricPlane(connection.fillerBeam.StartPoint + (T3DGeometry.Point)(connection.fillerBeam.WebThickness * 0.5 * connection.fillerBeam.RightVector), connection.fillerBeam.RightVector);
            }
            else
            {
                if (!bPlateOnRight)
                {
                    return new T3DGeometry.GeometricPlane(cShearPlate.GetCoordinateSystem().Origin + (T3DGeometry.Point)(-dPlateThickness * 0.5 * connection.fillerBeam.RightVector), -1.0 * connection.fillerBeam.RightVector);
                }
                if (cDoubler != null)
                {
                    return new T3DGeometry.GeometricPlane(cDoubler.cDoublerPlate.GetCoordinateSystem().Origin + (T3DGeometry.Point)(-cDoubler.dThickness * 0.5 * connection.fillerBeam.RightVector), -1.0 * connection.fillerBeam.RightVector);
                }
                return new T3DGeometry.GeometricPlane(connection.fillerBeam.StartPoint + (T3DGeometry.Point)(-connection.fillerBeam.WebThickness * 0.5 * connection.fillerBeam.RightVector), -1.0 * connection.fillerBeam.RightVector);
            }
        }

        private void PrepShearPlate(ref TSM.ContourPlate shearPlate)
        {
        }

        /// <summary>
        /// Prepares the secondary beam against the support plane in a fixed order: cut-off; coping
        /// and a direct weld (Beam) or the direct weld alone; then burn flush, flange clipping and
        /// flange coping. Finally it flags the preparations as done.
        /// </summary>
        private void PrepFillerBeam()
        {
            connection.cBeamPreps.CutOffBeam(connection.fillerBeam, cIntersectionPlane, 0.0);

            if (connection.eConnectionType == ConnType.Beam)
            {
                double dWebWidth = 0.0;
                if (iDoublerToWeldTo > 0)
                {
                    dWebWidth = effectiveMainBeam.BeamWidth;
                }
                connection.cBeamPreps.DoCoping(connection.fillerBeam, cIntersectionPlane, false);
                // The direct weld plane is moved out to the flange tip, (B − tw) / 2 − doubler,
                // e.g. 96 for a 200 flange and an 8 web.
                connection.cBeamPreps.DoDirectWeld(connection.mainBeam.Part, connection.fillerBeam, new T3DGeometry.GeometricPlane(cIntersectionPlane.Origin + (T3DGeometry.Point)(cIntersectionPlane.GetNormal() * (((connection.mainBeam.BeamWidth - connection.mainBeam.WebThickness) * 0.5) - dWebWidth)), cIntersectionPlane.GetNormal()));
            }
            else
            {
                connection.cBeamPreps.DoDirectWeld(effectiveMainBeam.Part, connection.fillerBeam, cIntersectionPlane);
            }

            connection.cBeamPreps.BurnFlush(connection.fillerBeam, cIntersectionPlane);
            connection.cBeamPreps.ClipFlanges(connection.fillerBeam, connection.mainBeam);
            connection.cBeamPreps.CopeFlanges(connection.fillerBeam, cIntersectionPlane);
            connection.cBeamPreps.bBeamPrepsDone = true;
        }


        /// <summary>
        /// Gusset-path stiffener step, allowed only for VBDiagonalBracingToGussetPlate; other types
        /// log and throw. Stiffeners 0 to 3 are paired by the secondary beam's side. Each present
        /// stiffener first notches the plate outline; then all get flange, web, outer and centre
        /// planes and are created.
        /// </summary>
        public void InsertConnection(TSM.ContourPlate shearplate, TSM.Chamfer chamfer)
        {
            // Bounding box of the plate before any notching; the level-case centre planes are
            // measured from its maximum point.
            TSM.Solid opA = shearplate.GetSolid();
            Stiffener rightUp;
            Stiffener rightDown;
            Stiffener leftUp;
            Stiffener leftDown;
            if (connection.eConnectionType == ConnType.VBDiagonalBracingToGussetPlate)
            {
                // With the secondary beam to the right, indices 0 and 1 are the right pair and 2
                // and 3 the left pair; otherwise the pairs swap.
                if (connection.mainBeam.FillerBeamToRight(connection.fillerBeam) == true)
                {
                    leftUp = stiffenerGroupS.GetStiffener(2);
                    rightUp = stiffenerGroupS.GetStiffener(0);
                    leftDown = stiffenerGroupS.GetStiffener(3);
                    rightDown = stiffenerGroupS.GetStiffener(1);
                }                
                else
                {
                    leftUp = stiffenerGroupS.GetStiffener(0);
                    rightUp = stiffenerGroupS.GetStiffener(2);
                    leftDown = stiffenerGroupS.GetStiffener(1);
                    rightDown = stiffenerGroupS.GetStiffener(3);
                }

                // Each block below reads points 0 to 3 of the plate's current contour and replaces
                // the contour with six points.
                if (leftDown != null && VelnotoConnection.stiffeners.ContainsKey(leftDown.iId))
                {
                    TSM.Solid leftDownSolid = ((TSM.Part)VelnotoConnection.stiffeners[leftDown.iId]).GetSolid();

                    TSM.Contour plateContour = new TSM.Contour();
                    var listB = shearplate.Contour.ContourPoints;
                    // Direction from point 3 to point 0, along the bottom edge away from the
                    // support in the plate's original four-point order.
                    T3DGeometry.Vector pa = new T3DGeometry.Vector((T3DGeometry.Point)(TSM.ContourPoint)listB[0] - (T3DGeometry.Point)(TSM.ContourPoint)listB[3]).GetNormal();
                    var p = listB[0] as TSM.ContourPoint;
                    var p1 = listB[1] as TSM.ContourPoint;
                    var p2 = listB[2] as TSM.ContourPoint;
                    var p5 = listB[3] as TSM.ContourPoint;
                    // Contour points are edited in place: the support-side bottom corner's global
                    // Y is set to the stiffener's top.
                    p5.Y = leftDownSolid.MaximumPoint.Y;
                    // A new corner dFullDepthBottomWidth along the bottom edge, then a point at
                    // its X back at the original Y that carries the inner chamfer.
                    TSM.ContourPoint p11 = new TSM.ContourPoint((T3DGeometry.Point)p5 + (T3DGeometry.Point)(pa * dFullDepthBottomWidth), null);
                    TSM.ContourPoint pB = new TSM.ContourPoint(new T3DGeometry.Point(p11.X, p.Y, p.Z), chamfer);
                    plateContour.AddContourPoint(p);
                    plateContour.AddContourPoint(p1);
                    plateContour.AddContourPoint(p2);
                    plateContour.AddContourPoint(p5);
                    plateContour.AddContourPoint(p11);
                    plateContour.AddContourPoint(pB);
                    shearplate.Contour = plateContour;
                    shearplate.Modify();
                }

                if (leftUp != null && VelnotoConnection.stiffeners.ContainsKey(leftUp.iId))
                {
                    TSM.Solid leftUpSolid = ((TSM.Part)VelnotoConnection.stiffeners[leftUp.iId]).GetSolid();

                    TSM.Contour plateContour = new TSM.Contour();
                    var listA = shearplate.Contour.ContourPoints;
                    T3DGeometry.Vector pa = new T3DGeometry.Vector((T3DGeometry.Point)(TSM.ContourPoint)listA[1] - (T3DGeometry.Point)(TSM.ContourPoint)listA[2]).GetNormal();
                    var p3 = listA[0] as TSM.ContourPoint;
                    var p4 = listA[1] as TSM.ContourPoint;
                    TSM.ContourPoint pA = new TSM.ContourPoint((T3DGeometry.Point)(TSM.ContourPoint)listA[2] + (T3DGeometry.Point)(pa * dFullDepthTopWidth), chamfer);
                    TSM.ContourPoint p10 = new TSM.ContourPoint(new T3DGeometry.Point(pA.X, leftUpSolid.MinimumPoint.Y, pA.Z), null);
                    var p6 = listA[2] as TSM.ContourPoint;
                    p6.Y = p10.Y;
                    var p8 = listA[3] as TSM.ContourPoint;
                    plateContour.AddContourPoint(p3);
                    plateContour.AddContourPoint(p4);
                    plateContour.AddContourPoint(pA);
                    plateContour.AddContourPoint(p10);
                    plateContour.AddContourPoint(p6);
                    plateContour.AddContourPoint(p8);
                    shearplate.Contour = plateContour;
                    shearplate.Modify();
                    // leftDown's offset is reduced by the Y distance between the new corner and
                    // point 1.
                    if (leftDown != null) leftDown.dOffset = leftDown.dOffset - (p10.Y - p4.Y);
                }

                if (rightDown != null && VelnotoConnection.stiffeners.ContainsKey(rightDown.iId))
                {
                    TSM.Solid rightDownSolid = ((TSM.Part)VelnotoConnection.stiffeners[rightDown.iId]).GetSolid();
                    TSM.Contour plateContour = new TSM.Contour();
                    var listA = shearplate.Contour.ContourPoints;
                    T3DGeometry.Vector pa = new T3DGeometry.Vector((T3DGeometry.Point)(TSM.ContourPoint)listA[0] - (T3DGeometry.Point)(TSM.ContourPoint)listA[3]).GetNormal();
                    var p3 = listA[0] as TSM.ContourPoint;
                    var p4 = listA[1] as TSM.ContourPoint;
                    var p9a = listA[2] as TSM.ContourPoint;
                    var p9b = listA[3] as TSM.ContourPoint;
                    p9b.Y = rightDownSolid.MaximumPoint.Y;
                    TSM.ContourPoint p8 = new TSM.ContourPoint((T3DGeometry.Point)p9b + (T3DGeometry.Point)(pa * dFullDepthBottomWidth), null);
                    TSM.ContourPoint p9 = new TSM.ContourPoint(new T3DGeometry.Point(p8.X, p3.Y, p3.Z), chamfer);
                    plateContour.AddContourPoint(p3);
                    plateContour.AddContourPoint(p4);
                    plateContour.AddContourPoint(p9a);
                    plateContour.AddContourPoint(p9b);
                    plateContour.AddContourPoint(p8);
                    plateContour.AddContourPoint(p9);
                    shearplate.Contour = plateContour;
                    shearplate.Modify();
                }

                if (rightUp != null && VelnotoConnection.stiffeners.ContainsKey(rightUp.iId))
                {
                    TSM.Solid rightUpSolid = ((TSM.Part)VelnotoConnection.stiffeners[rightUp.iId]).GetSolid();
                    TSM.Contour plateContour = new TSM.Contour();
                    var listA = shearplate.Contour.ContourPoints;
                    T3DGeometry.Vector pa = new T3DGeometry.Vector((T3DGeometry.Point)(TSM.ContourPoint)listA[1] - (T3DGeometry.Point)(TSM.ContourPoint)listA[2]).GetNormal();
                    var p5 = listA[0] as TSM.ContourPoint;
                    var p6 = listA[1] as TSM.ContourPoint;
                    TSM.ContourPoint p7 = new TSM.ContourPoint((T3DGeometry.Point)(TSM.ContourPoint)listA[2] + (T3DGeometry.Point)(pa * dFullDepthTopWidth), chamfer);
                    TSM.ContourPoint p9 = new TSM.ContourPoint(new T3DGeometry.Point(p7.X, rightUpSolid.MinimumPoint.Y, p7.Z), null);
                    var p10 = listA[2] as TSM.ContourPoint;
                    p10.Y = p9.Y;
                    var p8 = listA[3] as TSM.ContourPoint;
                    plateContour.AddContourPoint(p5);
                    plateContour.AddContourPoint(p6);
                    plateContour.AddContourPoint(p7);
                    plateContour.AddContourPoint(p9);
                    plateContour.AddContourPoint(p10);
                    plateContour.AddContourPoint(p8);
                    shearplate.Contour = plateContour;
                    shearplate.Modify();
                    if (rightDown != null) rightDown.dOffset = rightDown.dOffset - (p9.Y - p6.Y);
                }
            }
            else
            {
                string sMessage = string.Format(CultureInfo.InvariantCulture, "Wrong connection type! {0} connection cannot have stiffeners.", connection.eConnectionType);
                connection.LogError(sMessage, Log.ErrLevel.Error, Log.PartType.StiffenerGroup, iId);
                throw new VelnotoException();
            }

            // Below we make the stiffeners
            if (leftDown == null && rightUp == null && leftUp == null && rightDown == null)
            {
                // Only a warning; the plate keeps its shape and nothing else is made.
                connection.LogError("Stiffener group defined with no actual stiffeners.", Log.ErrLevel.Warning, Log.PartType.StiffenerGroup, iId);
                return;
            }

            if (rightUp != null || rightDown != null)
            {
                // Inner flange planes set back by the fitting gap; when the clear distance exceeds
                // the stiffener length, both move inward so the stiffener is centred.
                T3DGeometry.GeometricPlane cBaseFlange1 = connection.mainBeam.GetInnerFlangePlane(true, true, connection.cInputVars.dFittingGap);
                T3DGeometry.GeometricPlane cBaseFlange2 = connection.mainBeam.GetInnerFlangePlane(false, true, connection.cInputVars.dFittingGap);
                double nl = T3DGeometry.Distance.PointToPoint(cBaseFlange1.Origin, cBaseFlange2.Origin);
                double dEquip;
                if (rightUp != null)
                {
                    dEquip = rightUp.dLength;
                }
                else
                {
                    dEquip = rightDown.dLength;
                }

                if (nl > dEquip)
                {
                    // E.g. origins 400 apart, a 380 stiffener and a gap of 2 move each plane to 2
                    // + 10 = 12.
                    var wl = connection.cInputVars.dFittingGap + (nl - dEquip) / 2;
                    cBaseFlange1 = connection.mainBeam.GetInnerFlangePlane(true, true, wl);
                    cBaseFlange2 = connection.mainBeam.GetInnerFlangePlane(false, true, wl);
                }
                if (rightUp != null) rightUp.cRightFlangePlane = cBaseFlange1;
                if (rightDown != null) rightDown.cRightFlangePlane = cBaseFlange1;
                if (rightUp != null) rightUp.cLeftFlangePlane = cBaseFlange2;
                if (rightDown != null) rightDown.cLeftFlangePlane = cBaseFlange2;
            }
            if (leftDown != null || leftUp != null)
            {
                // Same centring for the left pair, with the flange planes requested for the other
                // side.
                T3DGeometry.GeometricPlane cFar1 = connection.mainBeam.GetInnerFlangePlane(true, false, connection.cInputVars.dFittingGap);
                T3DGeometry.GeometricPlane cFar2 = connection.mainBeam.GetInnerFlangePlane(false, false, connection.cInputVars.dFittingGap);
                double ml = T3DGeometry.Distance.PointToPoint(cFar1.Origin, cFar2.Origin);
                double stretch;
                if (leftUp != null)
                {
                    stretch = leftUp.dLength;
                }
                else
                {
                    stretch = leftDown.dLength;
                }
                if (ml > stretch)
                {
                    var wl = connection.cInputVars.dFittingGap + (ml - stretch) / 2;
                    cFar1 = connection.mainBeam.GetInnerFlangePlane(true, false, wl);
                    cFar2 = connection.mainBeam.GetInnerFlangePlane(false, false, wl);
                }
                if (leftUp != null) leftUp.cLeftFlangePlane = cFar1;
                if (leftDown != null) leftDown.cLeftFlangePlane = cFar1;
                if (leftUp != null) leftUp.cRightFlangePlane = cFar2;
                if (leftDown != null) leftDown.cRightFlangePlane = cFar2;
            }
            if (rightUp != null)
            {
                // Web-side plane at half the web plus the doubler thickness. Without a web weld it
                // is at least half the flange width minus the stiffener width, e.g. max(4, 100 −
                // 80) = 20.
                double stretch = 0.5 * connection.mainBeam.WebThickness + rightUp.DoublerThickness();
                if (rightUp.cWebWeld == null)
                {
                    stretch = Math.Max(stretch, connection.mainBeam.BeamWidth * 0.5 - rightUp.dWidth);
                }
                rightUp.cWebPlane = new T3DGeometry.GeometricPlane((T3DGeometry.Point)connection.mainBeam.StartPoint + (T3DGeometry.Point)(stretch * connection.mainBeam.RightVector), connection.mainBeam.RightVector);
            }
            if (rightDown != null)
            {
                double stretch = 0.5 * connection.mainBeam.WebThickness + rightDown.DoublerThickness();
                if (rightDown.cWebWeld == null)
                {
                    stretch = Math.Max(stretch, connection.mainBeam.BeamWidth * 0.5 - rightDown.dWidth);
                }
                rightDown.cWebPlane = new T3DGeometry.GeometricPlane((T3DGeometry.Point)connection.mainBeam.StartPoint + (T3DGeometry.Point)(stretch * connection.mainBeam.RightVector), connection.mainBeam.RightVector);
            }
            if (leftDown != null)
            {
                double stretch = 0.5 * connection.mainBeam.WebThickness + leftDown.DoublerThickness();
                if (leftDown.cWebWeld == null)
                {
                    stretch = Math.Max(stretch, connection.mainBeam.BeamWidth * 0.5 - leftDown.dWidth);
                }
                leftDown.cWebPlane = new T3DGeometry.GeometricPlane((T3DGeometry.Point)connection.mainBeam.StartPoint + (T3DGeometry.Point)(-stretch * connection.mainBeam.RightVector), -1.0 * connection.mainBeam.RightVector);
            }
            if (leftUp != null)
            {
                double stretch = 0.5 * connection.mainBeam.WebThickness + leftUp.DoublerThickness();
                if (leftUp.cWebWeld == null)
                {
                    stretch = Math.Max(stretch, connection.mainBeam.BeamWidth * 0.5 - leftUp.dWidth);
                }
                leftUp.cWebPlane = new T3DGeometry.GeometricPlane((T3DGeometry.Point)connection.mainBeam.StartPoint + (T3DGeometry.Point)(-stretch * connection.mainBeam.RightVector), -1.0 * connection.mainBeam.RightVector);
            }

            // Sloped groups place each centre plane from its alignment and measure the outer edge
            // along the centre line; level groups offset the outer plane from the web plane and
            // the centre plane from the plate's box.
            if (stiffenerGroupS.bSSloped)
            {
                T3DGeometry.GeometricPlane cBasePlaneOfStiffener = new T3DGeometry.GeometricPlane(connection.mainBeam.StartPoint, connection.mainBeam.UpVector);
                if (rightUp != null)
                {
                    T3DGeometry.Point webPoint;
                    T3DGeometry.Vector outDir;
                    // With a flange plate, the base point and normal come from that plate;
                    // otherwise they come from the secondary beam's top or bottom, by alignment.
                    if (rightUp.cFlangePlate != null)
                    {
                        T3DGeometry.Point basePoint;
                        switch (rightUp.cAlignment)
                        {
                            case Stiffener.StiffenerAlignment.FlushWithBottom:
                                basePoint = rightUp.cFlangePlate.StartBottomPoint + (T3DGeometry.Point)(0.5 * rightUp.dThickness * rightUp.cFlangePlate.UpVector);
                                break;

                            case Stiffener.StiffenerAlignment.FlushWithTop:
                            case Stiffener.StiffenerAlignment.MeasureFromTop:
                                basePoint = rightUp.cFlangePlate.StartTopPoint + (T3DGeometry.Point)(-0.5 * rightUp.dThickness * rightUp.cFlangePlate.UpVector);
                                break;

                            default:
                                basePoint = rightUp.cFlangePlate.StartPoint;
                                break;
                        }
                        rightUp.cCenterPlane = new T3DGeometry.GeometricPlane(basePoint + (T3DGeometry.Point)(rightUp.dOffset * connection.mainBeam.OutVector), rightUp.cFlangePlate.UpVector);
                    }
                    else
                    {
                        T3DGeometry.Point basePoint;
                        switch (rightUp.cAlignment)
                        {
                            case Stiffener.StiffenerAlignment.FlushWithBottom:
                                basePoint = connection.fillerBeam.StartTopPoint + (T3DGeometry.Point)((0.5 * rightUp.dThickness - connection.fillerBeam.FlangeThickness) * connection.fillerBeam.UpVector);
                                break;

                            case Stiffener.StiffenerAlignment.FlushWithTop:
                            case Stiffener.StiffenerAlignment.MeasureFromTop:
                                basePoint = connection.fillerBeam.StartTopPoint + (T3DGeometry.Point)(-0.5 * rightUp.dThickness * connection.fillerBeam.UpVector);
                                break;

                            default:
                                basePoint = connection.fillerBeam.StartTopPoint + (T3DGeometry.Point)(-0.5 * connection.fillerBeam.FlangeThickness * connection.fillerBeam.UpVector);
                                break;
                        }
                        rightUp.cCenterPlane = new T3DGeometry.GeometricPlane(basePoint + (T3DGeometry.Point)(rightUp.dOffset * connection.mainBeam.OutVector), connection.fillerBeam.UpVector);
                    }
                    T3DGeometry.Line centerLine = T3DGeometry.Intersection.PlaneToPlane(rightUp.cCenterPlane, cBasePlaneOfStiffener);
                    webPoint = T3DGeometry.Intersection.LineToPlane(centerLine, rightUp.cWebPlane);
                    outDir = centerLine.Direction;
                    // outDir is turned to point along +RightVector for right stiffeners
                    // (−RightVector for left ones), so the outer plane lies dWidth out from the
                    // web point.
                    if (outDir.Dot(connection.mainBeam.RightVector) < 0.0)
                    {
                        outDir.Normalize(-1.0);
                    }
                    else
                    {
                        outDir.Normalize();
                    }

                    rightUp.cOuterPlane = new T3DGeometry.GeometricPlane((T3DGeometry.Point)webPoint + (T3DGeometry.Point)(rightUp.dWidth * outDir), connection.mainBeam.RightVector);
                }
                if (leftUp != null)
                {
                    T3DGeometry.Point webPoint;
                    T3DGeometry.Vector outDir;
                    if (leftUp.cFlangePlate != null)
                    {
                        T3DGeometry.Point basePoint;
                        switch (leftUp.cAlignment)
                        {
                            case Stiffener.StiffenerAlignment.FlushWithBottom:
                                basePoint = leftUp.cFlangePlate.StartBottomPoint + (T3DGeometry.Point)(0.5 * leftUp.dThickness * leftUp.cFlangePlate.UpVector);
                                break;

                            case Stiffener.StiffenerAlignment.FlushWithTop:
                                basePoint = leftUp.cFlangePlate.StartTopPoint + (T3DGeometry.Point)(-0.5 * leftUp.dThickness * leftUp.cFlangePlate.UpVector);
                                break;

                            case Stiffener.StiffenerAlignment.MeasureFromTop:
                                basePoint = connection.fillerBeam.StartTopPoint + (T3DGeometry.Point)(-0.5 * leftUp.dThickness * connection.fillerBeam.UpVector);
                                break;

                            default:
                                basePoint = leftUp.cFlangePlate.StartPoint;
                                break;
                        }
                        leftUp.cCenterPlane = new T3DGeometry.GeometricPlane(basePoint + (T3DGeometry.Point)(leftUp.dOffset * connection.mainBeam.OutVector), leftUp.cFlangePlate.UpVector);
                    }
                    else
                    {
                        T3DGeometry.Point basePoint;
                        switch (leftUp.cAlignment)
                        {
                            case Stiffener.StiffenerAlignment.FlushWithBottom:
                                basePoint = connection.fillerBeam.StartTopPoint + (T3DGeometry.Point)((0.5 * leftUp.dThickness - connection.fillerBeam.FlangeThickness) * connection.fillerBeam.UpVector);
                                break;

                            case Stiffener.StiffenerAlignment.FlushWithTop:
                            case Stiffener.StiffenerAlignment.MeasureFromTop:
                                basePoint = connection.fillerBeam.StartTopPoint + (T3DGeometry.Point)(-0.5 * leftUp.dThickness * connection.fillerBeam.UpVector);
                                break;

                            default:
                                basePoint = connection.fillerBeam.StartTopPoint + (T3DGeometry.Point)(-0.5 * connection.fillerBeam.FlangeThickness * connection.fillerBeam.UpVector);
                                break;
                        }
                        leftUp.cCenterPlane = new T3DGeometry.GeometricPlane(basePoint + (T3DGeometry.Point)(leftUp.dOffset * connection.mainBeam.OutVector), connection.fillerBeam.UpVector);
                    }
                    T3DGeometry.Line centerLine = T3DGeometry.Intersection.PlaneToPlane(leftUp.cCenterPlane, cBasePlaneOfStiffener);
                    webPoint = T3DGeometry.Intersection.LineToPlane(centerLine, leftUp.cWebPlane);
                    outDir = centerLine.Direction;
                    if (outDir.Dot(connection.mainBeam.RightVector) > 0.0)
                    {
                        outDir.Normalize(-1.0);
                    }
                    else
                    {
                        outDir.Normalize();
                    }

                    leftUp.cOuterPlane = new T3DGeometry.GeometricPlane((T3DGeometry.Point)webPoint + (T3DGeometry.Point)(leftUp.dWidth * outDir), -1.0 * connection.mainBeam.RightVector);
                }
                if (rightDown != null)
                {
                    T3DGeometry.Point webPoint;
                    T3DGeometry.Vector outDir;
                    if (rightDown.cFlangePlate != null)
                    {
                        T3DGeometry.Point basePoint;
                        switch (rightDown.cAlignment)
                        {
                            case Stiffener.StiffenerAlignment.FlushWithBottom:
                                basePoint = rightDown.cFlangePlate.StartBottomPoint + (T3DGeometry.Point)(0.5 * rightDown.dThickness * rightDown.cFlangePlate.UpVector);
                                break;

                            case Stiffener.StiffenerAlignment.FlushWithTop:
                                basePoint = rightDown.cFlangePlate.StartTopPoint + (T3DGeometry.Point)(-0.5 * rightDown.dThickness * rightDown.cFlangePlate.UpVector);
                                break;

                            case Stiffener.StiffenerAlignment.MeasureFromTop:
                                basePoint = connection.fillerBeam.StartTopPoint + (T3DGeometry.Point)(-0.5 * rightDown.dThickness * connection.fillerBeam.UpVector);
                                break;

                            default:
                                basePoint = rightDown.cFlangePlate.StartPoint;
                                break;
                        }
                        rightDown.cCenterPlane = new T3DGeometry.GeometricPlane(basePoint + (T3DGeometry.Point)(rightDown.dOffset * connection.mainBeam.OutVector), rightDown.cFlangePlate.UpVector);
                    }
                    else
                    {
                        T3DGeometry.Point basePoint;
                        switch (rightDown.cAlignment)
                        {
                            case Stiffener.StiffenerAlignment.FlushWithBottom:
                                basePoint = connection.fillerBeam.StartBottomPoint + (T3DGeometry.Point)(0.5 * rightDown.dThickness * connection.fillerBeam.UpVector);
                                break;

                            case Stiffener.StiffenerAlignment.FlushWithTop:
                                basePoint = connection.fillerBeam.StartBottomPoint + (T3DGeometry.Point)((connection.fillerBeam.FlangeThickness - 0.5 * rightDown.dThickness) * connection.fillerBeam.UpVector);
                                break;

                            case Stiffener.StiffenerAlignment.MeasureFromTop:
                                basePoint = connection.fillerBeam.StartTopPoint + (T3DGeometry.Point)(-0.5 * rightDown.dThickness * connection.fillerBeam.UpVector);
                                break;

                            default:
                                basePoint = connection.fillerBeam.StartBottomPoint + (T3DGeometry.Point)(0.5 * connection.fillerBeam.FlangeThickness * connection.fillerBeam.UpVector);
                                break;
                        }
                        rightDown.cCenterPlane = new T3DGeometry.GeometricPlane(basePoint + (T3DGeometry.Point)(rightDown.dOffset * connection.mainBeam.OutVector), connection.fillerBeam.UpVector);
                    }
                    T3DGeometry.Line centerLine = T3DGeometry.Intersection.PlaneToPlane(rightDown.cCenterPlane, cBasePlaneOfStiffener);
                    webPoint = T3DGeometry.Intersection.LineToPlane(centerLine, rightDown.cWebPlane);
                    outDir = centerLine.Direction;
                    if (outDir.Dot(connection.mainBeam.RightVector) < 0.0)
                    {
                        outDir.Normalize(-1.0);
                    }
                    else
                    {
                        outDir.Normalize();
                    }

                    rightDown.cOuterPlane = new T3DGeometry.GeometricPlane((T3DGeometry.Point)webPoint + (T3DGeometry.Point)(rightDown.dWidth * outDir), connection.mainBeam.RightVector);
                }
                if (leftDown != null)
                {
                    T3DGeometry.Point webPoint;
                    T3DGeometry.Vector outDir;
                    if (leftDown.cFlangePlate != null)
                    {
                        T3DGeometry.Point basePoint;
                        switch (leftDown.cAlignment)
                        {
                            case Stiffener.StiffenerAlignment.FlushWithBottom:
                                basePoint = leftDown.cFlangePlate.StartBottomPoint + (T3DGeometry.Point)(0.5 * leftDown.dThickness * leftDown.cFlangePlate.UpVector);
                                break;

                            case Stiffener.StiffenerAlignment.FlushWithTop:
                                basePoint = leftDown.cFlangePlate.StartTopPoint + (T3DGeometry.Point)(-0.5 * leftDown.dThickness * leftDown.cFlangePlate.UpVector);
                                break;

                            case Stiffener.StiffenerAlignment.MeasureFromTop:
                                basePoint = connection.fillerBeam.StartTopPoint + (T3DGeometry.Point)(-0.5 * leftDown.dThickness * connection.fillerBeam.UpVector);
                                break;

                            default:
                                basePoint = leftDown.cFlangePlate.StartPoint;
                                break;
                        }
                        leftDown.cCenterPlane = new T3DGeometry.GeometricPlane(basePoint + (T3DGeometry.Point)(leftDown.dOffset * connection.mainBeam.OutVector), leftDown.cFlangePlate.UpVector);
                    }
                    else
                    {
                        T3DGeometry.Point basePoint;
                        switch (leftDown.cAlignment)
                        {
                            case Stiffener.StiffenerAlignment.FlushWithBottom:
                                basePoint = connection.fillerBeam.StartBottomPoint + (T3DGeometry.Point)(0.5 * leftDown.dThickness * connection.fillerBeam.UpVector);
                                break;

                            case Stiffener.StiffenerAlignment.FlushWithTop:
                                basePoint = connection.fillerBeam.StartBottomPoint + (T3DGeometry.Point)((connection.fillerBeam.FlangeThickness - 0.5 * leftDown.dThickness) * connection.fillerBeam.UpVector);
                                break;

                            case Stiffener.StiffenerAlignment.MeasureFromTop:
                                basePoint = connection.fillerBeam.StartTopPoint + (T3DGeometry.Point)(-0.5 * leftDown.dThickness * connection.fillerBeam.UpVector);
                                break;

                            default:
                                basePoint = connection.fillerBeam.StartBottomPoint + (T3DGeometry.Point)(0.5 * connection.fillerBeam.FlangeThickness * connection.fillerBeam.UpVector);
                                break;
                        }
                        leftDown.cCenterPlane = new T3DGeometry.GeometricPlane(basePoint + (T3DGeometry.Point)(leftDown.dOffset * connection.mainBeam.OutVector), connection.fillerBeam.UpVector);
                    }
                    T3DGeometry.Line centerLine = T3DGeometry.Intersection.PlaneToPlane(leftDown.cCenterPlane, cBasePlaneOfStiffener);
                    webPoint = T3DGeometry.Intersection.LineToPlane(centerLine, leftDown.cWebPlane);
                    outDir = centerLine.Direction;
                    if (outDir.Dot(connection.mainBeam.RightVector) > 0.0)
                    {
                        outDir.Normalize(-1.0);
                    }
                    else
                    {
                        outDir.Normalize();
                    }

                    leftDown.cOuterPlane = new T3DGeometry.GeometricPlane((T3DGeometry.Point)webPoint + (T3DGeometry.Point)(leftDown.dWidth * outDir), -1.0 * connection.mainBeam.RightVector);
                }
            }
            else
            {
                if (rightUp != null)
                {
                    // Level case: the outer plane lies dWidth beyond the web plane, with its
                    // normal pointing away from the web.
                    rightUp.cOuterPlane = new T3DGeometry.GeometricPlane(rightUp.cWebPlane.Origin + (T3DGeometry.Point)(rightUp.dWidth * connection.mainBeam.RightVector), connection.mainBeam.RightVector);
                }
                if (rightDown != null)
                {
                    rightDown.cOuterPlane = new T3DGeometry.GeometricPlane(rightDown.cWebPlane.Origin + (T3DGeometry.Point)(rightDown.dWidth * connection.mainBeam.RightVector), connection.mainBeam.RightVector);
                }
                if (leftUp != null)
                {
                    leftUp.cOuterPlane = new T3DGeometry.GeometricPlane(leftUp.cWebPlane.Origin + (T3DGeometry.Point)(-1.0 * leftUp.dWidth * connection.mainBeam.RightVector), -1.0 * connection.mainBeam.RightVector);
                }
                if (leftDown != null)
                {
                    leftDown.cOuterPlane = new T3DGeometry.GeometricPlane(leftDown.cWebPlane.Origin + (T3DGeometry.Point)(-1.0 * leftDown.dWidth * connection.mainBeam.RightVector), -1.0 * connection.mainBeam.RightVector);
                }
                T3DGeometry.GeometricPlane cBasePlaneOfStiffener = new T3DGeometry.GeometricPlane(connection.mainBeam.StartPoint, connection.mainBeam.UpVector);

                if (rightUp != null)
                {
                    // Plane through the plate box's maximum point; crossing it with an outer plane
                    // and the horizontal base plane gives the stiffener's edge point.
                    T3DGeometry.GeometricPlane planeThroughBoundingBox = new T3DGeometry.GeometricPlane(opA.MaximumPoint, connection.mainBeam.OutVector);
                    T3DGeometry.Line edgeLine;
                    // An upper far-left stiffener takes its edge from the other upper stiffener's
                    // outer plane, or from the web face when that one is absent.
                    if (rightUp.ePosition == StiffenerGroup.StiffenerPos.UpperFarLeft)
                    {
                        if (leftUp != null)
                        {
                            edgeLine = T3DGeometry.Intersection.PlaneToPlane(leftUp.cOuterPlane, planeThroughBoundingBox);
                        }
                        else
                        {
                            edgeLine = T3DGeometry.Intersection.PlaneToPlane(new T3DGeometry.GeometricPlane(connection.mainBeam.StartPoint + (T3DGeometry.Point)(0.5 * connection.mainBeam.WebThickness * connection.mainBeam.RightVector), connection.mainBeam.RightVector), planeThroughBoundingBox);
                        }
                    }
                    else
                    {
                        edgeLine = T3DGeometry.Intersection.PlaneToPlane(rightUp.cOuterPlane, planeThroughBoundingBox);
                    }
                    T3DGeometry.Point basePoint = T3DGeometry.Intersection.LineToPlane(edgeLine, cBasePlaneOfStiffener);
                    // Upper stiffeners are centred half a thickness plus dOffset along OutVector
                    // from the edge point; lower ones use minus half a thickness.
                    rightUp.cCenterPlane = new T3DGeometry.GeometricPlane(basePoint + (T3DGeometry.Point)((0.5 * rightUp.dThickness + rightUp.dOffset) * connection.mainBeam.OutVector), connection.mainBeam.OutVector);
                }
                if (leftUp != null)
                {
                    T3DGeometry.GeometricPlane planeThroughBoundingBox = new T3DGeometry.GeometricPlane(opA.MaximumPoint, connection.mainBeam.OutVector);
                    T3DGeometry.Line edgeLine;
                    if (leftUp.ePosition == StiffenerGroup.StiffenerPos.UpperFarLeft)
                    {
                        if (rightUp != null)
                        {
                            edgeLine = T3DGeometry.Intersection.PlaneToPlane(rightUp.cOuterPlane, planeThroughBoundingBox);
                        }
                        else
                        {
                            edgeLine = T3DGeometry.Intersection.PlaneToPlane(new T3DGeometry.GeometricPlane(connection.mainBeam.StartPoint + (T3DGeometry.Point)(0.5 * connection.mainBeam.WebThickness * connection.mainBeam.RightVector), connection.mainBeam.RightVector), planeThroughBoundingBox);
                        }
                    }
                    else
                    {
                        edgeLine = T3DGeometry.Intersection.PlaneToPlane(leftUp.cOuterPlane, planeThroughBoundingBox);
                    }
                    T3DGeometry.Point basePoint = T3DGeometry.Intersection.LineToPlane(edgeLine, cBasePlaneOfStiffener);
                    leftUp.cCenterPlane = new T3DGeometry.GeometricPlane(basePoint + (T3DGeometry.Point)((0.5 * leftUp.dThickness + leftUp.dOffset) * connection.mainBeam.OutVector), connection.mainBeam.OutVector);
                }
                if (rightDown != null)
                {
                    T3DGeometry.GeometricPlane planeThroughBoundingBox = new T3DGeometry.GeometricPlane(opA.MaximumPoint, connection.mainBeam.OutVector);
                    T3DGeometry.Line edgeLine;
                    if (rightDown.ePosition == StiffenerGroup.StiffenerPos.LowerFarLeft)
                    {
                        if (leftDown != null)
                        {
                            edgeLine = T3DGeometry.Intersection.PlaneToPlane(leftDown.cOuterPlane, planeThroughBoundingBox);
                        }
                        else
                        {
                            edgeLine = T3DGeometry.Intersection.PlaneToPlane(new T3DGeometry.GeometricPlane(connection.mainBeam.StartPoint + (T3DGeometry.Point)(-0.5 * connection.mainBeam.WebThickness * connection.mainBeam.RightVector), connection.mainBeam.RightVector), planeThroughBoundingBox);
                        }
                    }
                    else
                    {
                        edgeLine = T3DGeometry.Intersection.PlaneToPlane(rightDown.cOuterPlane, planeThroughBoundingBox);
                    }
                    T3DGeometry.Point basePoint = T3DGeometry.Intersection.LineToPlane(edgeLine, cBasePlaneOfStiffener);
                    rightDown.cCenterPlane = new T3DGeometry.GeometricPlane(basePoint + (T3DGeometry.Point)((-0.5 * rightDown.dThickness + rightDown.dOffset) * connection.mainBeam.OutVector), connection.mainBeam.OutVector);
                }
                if (leftDown != null)
                {
                    T3DGeometry.GeometricPlane planeThroughBoundingBox = new T3DGeometry.GeometricPlane(opA.MaximumPoint, connection.mainBeam.OutVector);
                    T3DGeometry.Line edgeLine;
                    if (leftDown.ePosition == StiffenerGroup.StiffenerPos.LowerFarLeft)
                    {
                        if (rightDown != null)
                        {
                            edgeLine = T3DGeometry.Intersection.PlaneToPlane(rightDown.cOuterPlane, planeThroughBoundingBox);
                        }
                        else
                        {
                            edgeLine = T3DGeometry.Intersection.PlaneToPlane(new T3DGeometry.GeometricPlane(connection.mainBeam.StartPoint + (T3DGeometry.Point)(-0.5 * connection.mainBeam.WebThickness * connection.mainBeam.RightVector), connection.mainBeam.RightVector), planeThroughBoundingBox);
                        }
                    }
                    else
                    {
                        edgeLine = T3DGeometry.Intersection.PlaneToPlane(leftDown.cOuterPlane, planeThroughBoundingBox);
                    }
                    T3DGeometry.Point basePoint = T3DGeometry.Intersection.LineToPlane(edgeLine, cBasePlaneOfStiffener);
                    leftDown.cCenterPlane = new T3DGeometry.GeometricPlane(basePoint + (T3DGeometry.Point)((-0.5 * leftDown.dThickness + leftDown.dOffset) * connection.mainBeam.OutVector), connection.mainBeam.OutVector);
                }
            }
            if (rightUp != null)
            {
                // Stiffener parts are created last, after all their planes are set, each with the
                // group's clips.
                rightUp.MakeStiffener(stiffenerGroupS.cLeftClip, stiffenerGroupS.cRightClip);
            }
            if (leftUp != null)
            {
                leftUp.MakeStiffener(stiffenerGroupS.cLeftClip, stiffenerGroupS.cRightClip);
            }
            if (rightDown != null)
            {
                rightDown.MakeStiffener(stiffenerGroupS.cLeftClip, stiffenerGroupS.cRightClip);
            }
            if (leftDown != null)
            {
                leftDown.MakeStiffener(stiffenerGroupS.cLeftClip, stiffenerGroupS.cRightClip);
            }
        }
    }
}
