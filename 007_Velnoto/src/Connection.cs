/*
 * Holds one steel connection read from a JSON record: ids, the GUIDs and profiles of the main
 * member and the secondary (filler) member, loads, and a connection type taken from the record's
 * type string. The two members are wrapped in QBeam objects built lazily from their GUIDs.
 * Geometry methods pick a face or plane of the main member by connection type and by the side the
 * filler approaches from, then intersect the filler's lines with it. Results such as the reference
 * point and plane, the intersect plane, the connection vectors and skew/slope are cached until
 * Update clears them. Outer-plane lookups and bolted-part collection go through replaceable
 * delegate fields, and static helpers classify Tekla parts by name or profile prefix.
 */
using System;
using System.Collections.Generic;
using QConst = Velnoto.Constants;
using Velnoto.json;
using Tekla.Structures.Geometry3d;
using TSM = Tekla.Structures.Model;
using System.Linq;
using System.Text;
using Tekla.Structures.Model;
using System.Windows.Forms;
using System.Globalization;
using Vector=Tekla.Structures.Geometry3d.Vector;

namespace Velnoto
{
    /// <summary>
    /// Parameterless callback returning a model object; the Part field of Connection has this type.
    /// </summary>
    public delegate ModelObject GetPart();

    #region MISC DEFINITIONS
    
    /// <summary>
    /// The JSON constructor parses the record and fixes member directions; the copy constructor
    /// duplicates the parsed data without re-running direction detection or copying cached
    /// geometry.
    /// </summary>
    public class Connection
    {
        /// <summary>
        /// Must be non-null before fillerBeam or mainBeam is read: both lazy getters return null
        /// without it, and the constructors dereference them.
        /// </summary>
        public ModelT model;
        public InputVariables cInputVars;

        /// <summary>
        /// The three ids are passed to the log by LogError; iConnectionID comes from the JSON
        /// record's name and is 0 when that name is not numeric.
        /// </summary>
        public int iComponentTypeConnId;
        public int iComponentID;
        public int iConnectionID;
        public JsonNamedValue jConnObj;

        public AngleGroup angleGroup;
        public ClawAngleGroup clawAngleGroup;
        public SidePlateGroup sidePlateGroup;
        public ShearPlate shearPlate;
        public EndPlate endPlate;
        public GussetPlate gussetPlate;
        public Doubler doubler;
        public KnifePlate knifePlate;

        /// <summary>
        /// Filled by GetRefPoint and GetIntersectRefPoint and reset to null by Update; GetRefPoint
        /// sets cReferencePlane together with cReferencePoint, and GetSecondaryUpOnIntersectPlane
        /// relies on that.
        /// </summary>
        private Point cReferencePoint = null;
        private Point cIntersectRefPoint = null;
        private GeometricPlane cReferencePlane = null;

        /// <summary>
        /// The JSON constructor stores both GUIDs upper-cased, so comparisons against them should
        /// use upper case too.
        /// </summary>
        public string sSecondaryGuid = string.Empty;
        public string sMainGuid = string.Empty;
        public string sConnTypeID = string.Empty;
        public ConnType eConnectionType = ConnType.Unknown;
        /// <summary>
        /// Shared by every instance; each JSON-constructed connection overwrites it with its own
        /// type, so it holds the type of the most recently parsed record, and the copy constructor
        /// leaves it unchanged.
        /// </summary>
        public static ConnType eauxConnectionType = ConnType.Unknown;

        public string sFillerBeamProfile = string.Empty;
        public string sMainBeamProfile = string.Empty;

        /// <summary>
        /// Backing fields for the lazy QBeam wrappers; once created they are kept and only
        /// refreshed by Update, never rebuilt from a changed GUID.
        /// </summary>
        private QBeam _fillerBeam;
        private QBeam _mainBeam;

        public BeamPreps cBeamPreps;
        public HSSBeamPreps cHSSBeamPreps;
        public AngleBeamPreps cAngleBeamPreps;

        /// <summary>
        /// dAxial is net axial load, tension minus compression: 50 tension and 20 compression give
        /// 30, so positive means net tension.
        /// </summary>
        public double dReaction;
        public double dAxial;
        public double dMoment;
        public double dMainSpace;
        /// <summary>
        /// Written by DetermineConnEnd through the intersection test and copied by the copy
        /// constructor.
        /// </summary>
        public Point pIntersection;

        /// <summary>
        /// Skew and slope cache; _bSkewSlopeSet marks that GetSkewSlope has filled the four values,
        /// and Update clears it to force a recompute.
        /// </summary>
        private bool _bSkewed = false;
        private bool _bSkewSlopeSet = false;
        private bool _bSloped = false;
        private double _dSlope = 0;
        private double _dSkew = 0;
        public double dMainOffsetTolerance;
        /// <summary>
        /// The three vectors and the plane are filled together by SetConnectionVectors; any getter
        /// finding its own field null triggers that fill.
        /// </summary>
        private Vector _outFromMain = null;
        private Vector _upMain = null;
        private Vector _rightOnMain = null;
        private GeometricPlane _intersectPlane = null;

        /// <summary>
        /// Both constructors point each pair at the same original method; the Base fields keep a
        /// reference to that method even when the primary field is reassigned by other code.
        /// </summary>
        public GetOuterPlaneDelegate GetOuterSecondaryPlane;
        public GetOuterPlaneDelegate GetOuterSecondaryPlaneBase;
        public GetOuterPlaneDelegate GetOuterMainPlane;
        public GetOuterPlaneDelegate GetOuterMainPlaneBase;
        public GetPart Part;
        /// <summary>
        /// Callbacks run in list order by GetBoltedParts; both constructors start it empty.
        /// </summary>
        public List<GetBoltedPartsDelegate> lGetBoltedParts;
        public GetOuterAnyPlaneDelegate GetOuterPlane;

        // -----------------------------------------
        public ConnType StringToConnType(string stype)
        {
            // Matching is exact and case-sensitive, and several strings share one type: the three
            // vertical-brace strings all give VBDiagonalBracingToGussetPlate, and each HSS Beam
            // string gives the same type as its wide-flange counterpart; anything else gives
            // Unknown.
            switch (stype)
            {
                case "Beam to Column Web": return ConnType.ColumnWeb;
                case "Beam to Column Flange": return ConnType.ColumnFlange;
                case "Beam to Beam": return ConnType.Beam;
                case "Beam to Embed Plate": return ConnType.Embed;
                case "Beam to Built Up Column Plate": return ConnType.BeamToBuiltUpColumnPlate;
                case "Beam to HSS Column": return ConnType.BeamToHSSColumn;
                case "Beam to HSS Beam": return ConnType.BeamToHSSBeam;
                case "VB - HSS Vertical Brace to Gusset Plate":
                case "VB - Single Angle Vertical Brace to Gusset Plate":
                case "VB - Wide Flange Vertical Brace to Gusset Plate":
                    return ConnType.VBDiagonalBracingToGussetPlate;
                case "Wide Flange Column Splice":
                    return ConnType.ColumnSplice;
                case "HSS Beam to Column Web": return ConnType.ColumnWeb;
                case "HSS Beam to Column Flange": return ConnType.ColumnFlange;
                case "HSS Beam to Beam": return ConnType.Beam;
                default: return ConnType.Unknown;
            }
        }

        // -----------------------------------------
        public QBeam fillerBeam
        {
            get
            {
                // Built on first read with the secondary GUID, so sSecondaryGuid must be set
                // first; while model is null the getter keeps returning null and retries on later
                // reads.
                if (_fillerBeam == null && model != null)
                {
                    _fillerBeam = new QBeam(model.cModel, sSecondaryGuid, null, true);
                }
                return _fillerBeam;
            }
        }

        public QBeam mainBeam
        {
            get
            {
                // The filler QBeam is passed in, so the first read of mainBeam also creates
                // fillerBeam; this getter additionally requires model.cModel.
                if (_mainBeam == null && model != null && model.cModel != null)
                {
                    _mainBeam = new QBeam(model.cModel, sMainGuid, fillerBeam, true);
                }
                return _mainBeam;
            }
            // Replaces the cached wrapper; the next Update refreshes whatever object is assigned
            // here.
            set { _mainBeam = value; }
        }

        // -----------------------------------------
        public bool bSkewed
        {
            get
            {
                // The first read of any of the four skew/slope properties computes all four at
                // once; with a null model the defaults false and 0 are returned and the flag stays
                // unset, so a later read still computes.
                if (!_bSkewSlopeSet && model != null)
                {
                    GetSkewSlope();
                    _bSkewSlopeSet = true;
                }
                return _bSkewed;
            }
        }

        // -----------------------------------------
        public bool bSloped
        {
            get
            {
                if (!_bSkewSlopeSet && model != null)
                {
                    GetSkewSlope();
                    _bSkewSlopeSet = true;
                }
                return _bSloped;
            }
        }

        // -----------------------------------------
        public double dSlope
        {
            get
            {
                if (!_bSkewSlopeSet && model != null)
                {
                    GetSkewSlope();
                    _bSkewSlopeSet = true;
                }
                return _dSlope;
            }
        }

        // -----------------------------------------
        public double dSkew
        {
            get
            {
                if (!_bSkewSlopeSet && model != null)
                {
                    GetSkewSlope();
                    _bSkewSlopeSet = true;
                }
                return _dSkew;
            }
        }

        // -----------------------------------------
        private void GetSkewSlope()
        {
            // GetIntersectPlane throws for unsupported connection types, so reading any skew/slope
            // property can raise VelnotoException.
            GeometricPlane plane = GetIntersectPlane();
            _dSlope = VelnotoConnUtils.BeamSlope(fillerBeam, plane);
            // Tests use the absolute angle, so the sign survives only in _dSlope and _dSkew; a
            // slope exactly equal to the tolerance is not counted as sloped.
            _bSloped = Math.Abs(_dSlope) > QConst.BEAMS_SLOPED_ANGLE_TOLERANCE;

            _dSkew = VelnotoConnUtils.BeamSkew(fillerBeam, plane);
            _bSkewed = Math.Abs(_dSkew) > QConst.BEAMS_SKEWED_ANGLE_TOLERANCE;
        }

        // -----------------------------------------
        public Vector OutFromMain
        {
            get
            {
                // SetConnectionVectors fills _upMain, _rightOnMain and _intersectPlane as well, so
                // one null check here refreshes the whole frame.
                if (_outFromMain == null)
                {
                    SetConnectionVectors();
                }
                return _outFromMain;
            }
        }

 
        // -----------------------------------------
        public Vector UpMain
        {
            get
            {
                if (_upMain == null)
                {
                    SetConnectionVectors();
                }
                return _upMain;
            }
        }

        // -----------------------------------------
        public Vector RightOnMain
        {
            get
            {
                if (_rightOnMain == null)
                {
                    SetConnectionVectors();
                }
                return _rightOnMain;
            }
        }

        // -----------------------------------------
        public GeometricPlane IntersectPlane
        {
            get
            {
                if (_intersectPlane == null)
                {
                    SetConnectionVectors();
                }
                return _intersectPlane;
            }
            // Assigning a plane does not recompute OutFromMain, UpMain or RightOnMain, which stay
            // as they were derived from the previous plane.
            set
            {
                _intersectPlane = value;
            }
        }

        // -----------------------------------------
        public Connection(ModelT modelt,
                          int componentid,
                          InputVariables inputvars, 
                          JsonNamedValue jObj)
        {
            // Field order matters: model and sSecondaryGuid must be set before fillerBeam is
            // touched below, and eConnectionType must be set before DetermineConnEnd runs at the
            // end.
            model = modelt;
            iComponentID = componentid;
            cInputVars = inputvars;
            jConnObj = jObj;

            lGetBoltedParts = new List<GetBoltedPartsDelegate>();

            // TryParse writes 0 into iConnectionID when the name does not parse, and the failure
            // is ignored.
            Int32.TryParse(jObj.sName, NumberStyles.Any, CultureInfo.InvariantCulture, out iConnectionID);
            
            iComponentTypeConnId = jObj.GetInt("component_type_conn_id", 0, 1);


            sConnTypeID = jObj.GetString("conn_type_ident", string.Empty, 1);
            sSecondaryGuid = jObj.GetString("secondary_guid", string.Empty, 1);
            sSecondaryGuid = sSecondaryGuid.ToUpperInvariant();
            sFillerBeamProfile = jObj.GetString("secondary_profile", string.Empty, 1);
            dMainSpace = jObj.GetDouble("angle_main_space", 0, -1);

            string sConnEnd = jObj.GetString("connection_end", string.Empty, 1);
            // Marks the filler as running reversed when the record names its end 2;
            // DetermineConnEnd may override this when the intersection test finds a beam end.
            if (sConnEnd == "CONN_CODE_END2")
            {
                fillerBeam.TrueDirection = false;
            }

            sMainGuid = jObj.GetString("main_guid", string.Empty, 1);
            sMainGuid = sMainGuid.ToUpperInvariant();
            sMainBeamProfile = jObj.GetString("main_profile", string.Empty, 1);

            dReaction = jObj.GetDouble("vertical_shear_load", 0, 1);
            double dAxialTens = jObj.GetDouble("axial_tension_load", 0, 1);
            double dAxialComp = jObj.GetDouble("axial_compression_load", 0, 1);
            // Example: tension 40 and compression 15 give dAxial 25; tension 0 and compression 15
            // give -15.
            dAxial = dAxialTens - dAxialComp;
            string sConnType = jObj.GetString("type", string.Empty, 1);
            eConnectionType = StringToConnType(sConnType);
            Connection.eauxConnectionType = eConnectionType;

            // The delegates must exist before any outer-plane lookup, since GetOuterPlaneOrig
            // calls through them rather than calling the Orig methods directly.
            GetOuterSecondaryPlane = new GetOuterPlaneDelegate(GetOuterSecondaryPlaneOrig);
            GetOuterSecondaryPlaneBase = new GetOuterPlaneDelegate(GetOuterSecondaryPlaneOrig);
            GetOuterMainPlane = new GetOuterPlaneDelegate(GetOuterMainPlaneOrig);
            GetOuterMainPlaneBase = new GetOuterPlaneDelegate(GetOuterMainPlaneOrig);
            GetOuterPlane = new GetOuterAnyPlaneDelegate(GetOuterPlaneOrig);
            // Its bool result is ignored here, so a connection whose end cannot be determined is
            // still constructed.
            this.DetermineConnEnd();
        }

        // -----------------------------------------
        public Connection(Connection conn)
        {
            // Model and GUIDs are assigned before fillerBeam and mainBeam are first read, so fresh
            // QBeam wrappers are built from the copied GUIDs; the source's model must be non-null
            // for those reads.
            model = conn.model;
            iComponentID = conn.iComponentID;
            cInputVars = conn.cInputVars;
            iConnectionID = conn.iConnectionID;

            iComponentTypeConnId = conn.iComponentTypeConnId;

            sConnTypeID = conn.sConnTypeID;
            sSecondaryGuid = conn.sSecondaryGuid;
            sFillerBeamProfile = conn.sFillerBeamProfile;
            // Direction flags are copied instead of recomputed, so the copy keeps the source's
            // DetermineConnEnd outcome.
            fillerBeam.TrueDirection = conn.fillerBeam.TrueDirection;
            dMainSpace = conn.dMainSpace;

            sMainGuid = conn.sMainGuid;
            sMainBeamProfile = conn.sMainBeamProfile;
            mainBeam.TrueDirection = conn.mainBeam.TrueDirection;

            dReaction = conn.dReaction;
            dAxial = conn.dAxial;
            
            eConnectionType = conn.eConnectionType;

            // Cached points and planes, jConnObj, dMoment, the part groups and preps are not
            // copied; the copy recomputes geometry on demand and starts with the original
            // delegates and an empty bolted-parts list.
            pIntersection = conn.pIntersection;

            lGetBoltedParts = new List<GetBoltedPartsDelegate>();
            GetOuterSecondaryPlane = new GetOuterPlaneDelegate(GetOuterSecondaryPlaneOrig);
            GetOuterSecondaryPlaneBase = new GetOuterPlaneDelegate(GetOuterSecondaryPlaneOrig);
            GetOuterMainPlane = new GetOuterPlaneDelegate(GetOuterMainPlaneOrig);
            GetOuterMainPlaneBase = new GetOuterPlaneDelegate(GetOuterMainPlaneOrig);
            GetOuterPlane = new GetOuterAnyPlaneDelegate(GetOuterPlaneOrig);
        }

        // -----------------------------------------
        public void Update()
        {
            // Refreshes both wrappers, then clears every cache so the next reads of the reference
            // point, planes, vectors and skew/slope recompute from the refreshed members.
            fillerBeam.Refresh();
            mainBeam.Refresh();
            cReferencePoint = null;
            cIntersectRefPoint = null;
            cReferencePlane = null;
            _intersectPlane = null;
            _outFromMain = null;
            _upMain = null;
            _rightOnMain = null;
            _bSkewSlopeSet = false;
        }

        // -----------------------------------------
        public void LogError(string errmessage, Log.ErrLevel level, Log.PartType parttype, object id)
        {
            // Every error carries this connection's ids and both GUIDs, so callers pass only the
            // message, level and part identification.
            Log.Instance.WriteError(iComponentID, iConnectionID, sMainGuid, sSecondaryGuid, parttype, id, errmessage, level);
        }

        // -----------------------------------------
        public static bool COLUMNTYPE(Beam obj)
        {
            // Name tests are exact and case-sensitive; any part EMBEDTYPE accepts is also treated
            // as a column.
            return (obj.Name == "COLUMN" || 
                    obj.Name == "POST" || 
                    obj.Name == "HANGER" || 
                    obj.Name == "STUB_COLUMN" ||
                    obj.Name == "VERT" ||
                    obj.Name == "STUB" || 
                    Connection.EMBEDTYPE(obj));
        }

        // -----------------------------------------
        public static bool BEAMTYPE(Beam obj)
        {
            // Joist and chord names count as beams, as do plates that BEAMPLTYPE accepts.
            return (obj.Name == "BEAM" || Connection.CHORDTYPE(obj) || Connection.BEAMPLTYPE(obj));
        }

        // -----------------------------------------
        public static bool BEAMPLTYPE(Beam obj)
        {
            // && binds tighter than ||, so this reads as a plate with rotation BELOW or a plate
            // with rotation TOP.
            return (Connection.PLATETYPE(obj) && (obj.Position.Rotation == Position.RotationEnum.BELOW) || Connection.PLATETYPE(obj) && (obj.Position.Rotation == Position.RotationEnum.TOP));
        }

        // -----------------------------------------
        public static bool BRACETYPE(Part obj)
        {
            return (obj.Name == "VBRACE" || obj.Name == "BRACE" || obj.Name == "V_BRACE");
        }

        // -----------------------------------------
        public static bool PLATETYPE(Part obj)
        {
            // The name test is case-sensitive, while the profile prefix test ignores case, so a
            // profile such as pl12 matches.
            return (obj.Name == "PL" || obj.Name == "PLATE" || obj.Profile.ProfileString.StartsWith("PL", StringComparison.OrdinalIgnoreCase));
        }

        // -----------------------------------------
        public static bool COLPROFTYPE(Part obj)
        {
            // Case-insensitive prefix tests; since W and M are tested, WT and MC profiles already
            // pass there, and any profile beginning with P, plates included, passes the last test.
            return (obj.Profile.ProfileString.StartsWith("W", StringComparison.OrdinalIgnoreCase) ||	// wide flange
                    obj.Profile.ProfileString.StartsWith("M", StringComparison.OrdinalIgnoreCase) ||	// miscellaneous shape
                    obj.Profile.ProfileString.StartsWith("S", StringComparison.OrdinalIgnoreCase) ||	// S beam
                    obj.Profile.ProfileString.StartsWith("MC", StringComparison.OrdinalIgnoreCase) ||	// miscellaneous channel
                    obj.Profile.ProfileString.StartsWith("C", StringComparison.OrdinalIgnoreCase) ||		// C channel
                    obj.Profile.ProfileString.StartsWith("HSS", StringComparison.OrdinalIgnoreCase) ||	// HSS shape
                    obj.Profile.ProfileString.StartsWith("WT", StringComparison.OrdinalIgnoreCase) ||	// wide flange shape
                    obj.Profile.ProfileString.StartsWith("P", StringComparison.OrdinalIgnoreCase));	// pipe
        }

        // -----------------------------------------
        public static bool BEAMPROFTYPE(Part obj)
        {
            // Same prefixes as COLPROFTYPE without HSS, WT and P; a WT profile still passes
            // through the W test.
            return (obj.Profile.ProfileString.StartsWith("W", StringComparison.OrdinalIgnoreCase) ||	// wide flange
                    obj.Profile.ProfileString.StartsWith("M", StringComparison.OrdinalIgnoreCase) ||	// miscellaneous shape
                    obj.Profile.ProfileString.StartsWith("S", StringComparison.OrdinalIgnoreCase) ||	// S beam
                    obj.Profile.ProfileString.StartsWith("MC", StringComparison.OrdinalIgnoreCase) ||	// miscellaneous channel
                    obj.Profile.ProfileString.StartsWith("C", StringComparison.OrdinalIgnoreCase));	// C channel
        }

        // -----------------------------------------
        public static bool CHANNELPROFTYPE(Part obj)
        {
            return (obj.Profile.ProfileString.StartsWith("MC", StringComparison.OrdinalIgnoreCase) || obj.Profile.ProfileString.StartsWith("C", StringComparison.OrdinalIgnoreCase));
        }

        // -----------------------------------------
        public static bool CHORDTYPE(Part obj)
        {
            // Exact, case-sensitive names; BEAMTYPE counts each of these as a beam.
            return (obj.Name == "JOIST" || obj.Name == "TOP_CHORD" || obj.Name == "TRUSSCHORD" || obj.Name == "BTM_CHORD");
        }

        /*****************************************************************************************/
        public static bool CONTOURPLTYPE(Beam obj)
        {
            // Compares only the runtime class name of the object, not its inheritance chain.
            return obj.GetType().Name == "ContourPlate";
        }

        /*****************************************************************************************/
        public static bool EMBEDTYPE(Part obj)
        {
            return (obj.Name == "Embed" || obj.Name == "EMBED" || obj.Name == "EMBED_PL");
        }

        /*****************************************************************************************/
        public static bool SHORTBEAM(Part obj, double minL)
        {
            // dL starts at 0, so if the report property leaves it unchanged the part counts as
            // short for any positive minL; equal length is not short.
            double dL = 0;
            obj.GetReportProperty("LENGTH_GROSS", ref dL);
            return dL < minL;
        }

        /*****************************************************************************************/

        // Get work plane for angle intersection

        public GeometricPlane GetWorkPlane()
        {
            // for normal beam
            if (eConnectionType == ConnType.Beam || eConnectionType == ConnType.Unknown)
            {
                // The main member's center plane, through its start point with RightVector as
                // normal; the filler's center line meets it at intPt and the returned plane faces
                // the filler's side.
                GeometricPlane mainPlane = new GeometricPlane(mainBeam.StartPoint, mainBeam.RightVector);
                Point intPt = Intersection.LineToPlane(fillerBeam.CenterLine, mainPlane);
                if (mainBeam.FillerBeamToRight(fillerBeam) == true)
                {
                    return new GeometricPlane(intPt, mainBeam.RightVector);
                }
                else
                {
                    return new GeometricPlane(intPt, (-1) * mainBeam.RightVector);
                }
            }
            // for Column Flange connections
            else if (eConnectionType == ConnType.ColumnFlange)
            {
                Vector normal;
                Point position;
                // Column flange case: top face with normal up when the filler is above, otherwise
                // bottom face with normal down, moved to where the filler center line crosses it.
                if (mainBeam.FillerBeamAbove(fillerBeam) == true)
                {        
                    normal = mainBeam.UpVector;
                    position = mainBeam.StartTopPoint;
                }
                else
                {
                    normal = (-1) * mainBeam.UpVector;
                    position = mainBeam.StartBottomPoint;
                }
                GeometricPlane mainPlane = new GeometricPlane(position, normal);
                Point intPt = Intersection.LineToPlane(fillerBeam.CenterLine, mainPlane);
                return new GeometricPlane(intPt, normal);
            }
            else if (eConnectionType == ConnType.Embed)
            {
                Vector normal;
                Point position;
                if (mainBeam.FillerBeamAbove(fillerBeam) == true)
                {
                    normal = mainBeam.UpVector;
                    position = mainBeam.StartTopPoint;
                }
                else
                {
                    normal = (-1) * mainBeam.UpVector;
                    position = mainBeam.StartBottomPoint;
                }
                GeometricPlane mainPlane = new GeometricPlane(position, normal);
                // Same face choice as the column flange case, but the intersection uses the
                // filler's top line rather than its center line.
                Point intPt = Intersection.LineToPlane(fillerBeam.TopLine, mainPlane);
                return new GeometricPlane(intPt, normal);
            }
            //for HSS and VB connections
            else if (eConnectionType == ConnType.BeamToHSSBeam)
            {
                GeometricPlane plane = null;
                // The face is taken directly at the main member's start right or left point, with
                // no intersection with the filler.
                if (mainBeam.FillerBeamToRight(fillerBeam) == true)
                {
                    plane = new GeometricPlane(mainBeam.StartRightPoint, mainBeam.RightVector);
                }
                else
                {
                    plane = new GeometricPlane(mainBeam.StartLeftPoint, (-1) * mainBeam.RightVector);
                }
                return plane;
            }
            else if (eConnectionType == ConnType.BeamToHSSColumn || eConnectionType == ConnType.VBDiagonalBracingToGussetPlate)
            {
                GeometricPlane plane = null;
                // The larger projection of the filler's out direction picks the axis: rightDot 0.2
                // and upDot -0.9 give |upDot| larger and negative, so the bottom face with normal
                // -UpVector; a tie goes to the up/down faces.
                double rightDot = mainBeam.RightVector.Dot(fillerBeam.OutVector);
                double upDot = mainBeam.UpVector.Dot(fillerBeam.OutVector);

                if (Math.Abs(rightDot) > Math.Abs(upDot))
                {
                    if (rightDot > 0)
                    {
                        plane = new GeometricPlane(mainBeam.StartRightPoint, mainBeam.RightVector);
                    }
                    else
                    {
                        plane = new GeometricPlane(mainBeam.StartLeftPoint, (-1) * mainBeam.RightVector);
                    }
                }
                else
                {
                    if (upDot > 0)
                    {
                        plane = new GeometricPlane(mainBeam.StartTopPoint, mainBeam.UpVector);
                    }
                    else
                    {
                        plane = new GeometricPlane(mainBeam.StartBottomPoint, (-1) * mainBeam.UpVector);
                    }
                }
                return plane;
            }
            // ColumnWeb, ColumnSplice and BeamToBuiltUpColumnPlate reach here and get null.
            return null;
        }

        // -----------------------------------------
        public Point GetIntersectRefPoint()
        {
            // Cached after the first call until Update; a null intersection is not cached and is
            // recomputed next call.
            if(cIntersectRefPoint != null)
            {
        
                return cIntersectRefPoint;
             
            }
            // GetIntersectPlane throws for unsupported types, so this can raise VelnotoException.
            GeometricPlane mainPlane = this.GetIntersectPlane();
            cIntersectRefPoint = Intersection.LineToPlane(fillerBeam.CenterLine, mainPlane);
            return cIntersectRefPoint;
}

        // -----------------------------------------
        public Point GetTopIntersectRefPoint()
        {
            // Not cached: recomputed on every call from the filler's top line.
            GeometricPlane mainPlane = this.GetIntersectPlane();
            Point topIntersectionPoint = Intersection.LineToPlane(fillerBeam.TopLine, mainPlane);

            return topIntersectionPoint;
        }

        // -----------------------------------------
        public Point GetRefPoint()
        {
            // A cached point is returned without rebuilding cReferencePlane, which was set
            // alongside it.
            if (cReferencePoint != null)
            {
                return cReferencePoint;
            }

            // Plane through the main member's center with RightVector normal; unlike
            // GetIntersectPlane it is not offset to the web face.
            if (eConnectionType == ConnType.Beam || eConnectionType == ConnType.Unknown)
            {
                cReferencePlane = new GeometricPlane(mainBeam.StartPoint, mainBeam.RightVector);
                cReferencePoint = Intersection.LineToPlane(fillerBeam.CenterLine, cReferencePlane);
            }
            else if (eConnectionType == ConnType.ColumnFlange)
            {
                // Both faces keep UpVector as the normal, so the bottom reference plane points
                // into the member, unlike the flipped normal GetIntersectPlane uses.
                if (mainBeam.FillerBeamAbove(fillerBeam)==true)
                {
                    cReferencePlane = new GeometricPlane(mainBeam.StartTopPoint, mainBeam.UpVector);
                }
                else
                {
                    cReferencePlane = new GeometricPlane(mainBeam.StartBottomPoint, mainBeam.UpVector);
                }
                cReferencePoint = Intersection.LineToPlane(fillerBeam.CenterLine, cReferencePlane);
            }
            else if (eConnectionType == ConnType.ColumnSplice)
            {
                // Splice: the point is the main member's end point itself and the plane is normal
                // to its axis there.
                cReferencePoint = mainBeam.EndPoint;
                cReferencePlane = new GeometricPlane(mainBeam.EndPoint, mainBeam.OutVector);
            }           
            else if (eConnectionType == ConnType.Embed || eConnectionType == ConnType.BeamToBuiltUpColumnPlate)
            {
                Vector n;
                // The main axis is flipped when needed so it points the same general way as the
                // filler's out direction, and the plane sits half the beam width from the start
                // point along it.
                if (((mainBeam.OutVector).Dot(fillerBeam.OutVector)) > 0)
                {
                    n = mainBeam.OutVector;
                }
                else
                {
                    n = (-1) * mainBeam.OutVector;
                }
                Point p = mainBeam.StartPoint + mainBeam.BeamWidth * 0.5 * n;
                cReferencePlane = new GeometricPlane(p, n);
                cReferencePoint = Intersection.LineToPlane(fillerBeam.CenterLine, cReferencePlane);
            }
            //for HSS and VB connections:
            else if (eConnectionType == ConnType.BeamToHSSBeam)
            {
                // Picks the face whose axis has the largest projection of the filler's out
                // direction, by quadrant of (rightVal, upVal).
                double rightVal = mainBeam.RightVector.Dot(fillerBeam.OutVector);
                double upVal = mainBeam.UpVector.Dot(fillerBeam.OutVector);

                Vector normal;
                Point position;
                if (rightVal >= 0)
                {
                    if (upVal >= 0)
                    {
                        // Strict comparison: with rightVal and upVal both 0.7 the top face wins.
                        if (rightVal > upVal)
                        {
                            normal = mainBeam.RightVector;
                            position = mainBeam.StartRightPoint;
                        }
                        else
                        {
                            normal = mainBeam.UpVector;
                            position = mainBeam.StartTopPoint;
                        }
                    }
                    else
                    {
                        // Example: rightVal 0.6 and upVal -0.8 give 0.6 not greater than 0.8, so
                        // the bottom face with normal -UpVector.
                        if (rightVal > (-1) * upVal)
                        {
                            normal = mainBeam.RightVector;
                            position = mainBeam.StartRightPoint;
                        }
                        else
                        {
                            normal = (-1) * mainBeam.UpVector;
                            position = mainBeam.StartBottomPoint;
                        }
                    }
                }
                else
                {
                    if (upVal >= 0)
                    {
                        if ((-1) * rightVal > upVal)
                        {
                            normal = (-1) * mainBeam.RightVector;
                            position = mainBeam.StartLeftPoint;
                        }
                        else
                        {
                            normal = mainBeam.UpVector;
                            position = mainBeam.StartTopPoint;
                        }
                    }
                    else
                    {
                        // Both negative: rightVal <= upVal means the right projection is at least
                        // as large in size, e.g. -0.9 and -0.3 give the left face.
                        if (rightVal <= upVal)
                        {
                            normal = (-1) * mainBeam.RightVector;
                            position = mainBeam.StartLeftPoint;
                        }
                        else
                        {
                            normal = (-1) * mainBeam.UpVector;
                            position = mainBeam.StartBottomPoint;
                        }
                    }
                }
                cReferencePlane = new GeometricPlane(position, normal);
                cReferencePoint = Intersection.LineToPlane(fillerBeam.CenterLine, cReferencePlane);
            }
            else if (eConnectionType == ConnType.BeamToHSSColumn)
            {
                // Same dominant-axis rule as GetWorkPlane, applied to the reference plane.
                double rightDot = mainBeam.RightVector.Dot(fillerBeam.OutVector);
                double upDot = mainBeam.UpVector.Dot(fillerBeam.OutVector);

                if (Math.Abs(rightDot) > Math.Abs(upDot))
                {
                    if (rightDot > 0)
                    {
                        cReferencePlane = new GeometricPlane(mainBeam.StartRightPoint, mainBeam.RightVector);
                    }
                    else
                    {
                        cReferencePlane = new GeometricPlane(mainBeam.StartLeftPoint, (-1) * mainBeam.RightVector);
                    }
                }
                else
                {
                    if (upDot > 0)
                    {
                        cReferencePlane = new GeometricPlane(mainBeam.StartTopPoint, mainBeam.UpVector);
                    }
                    else
                    {
                        cReferencePlane = new GeometricPlane(mainBeam.StartBottomPoint, (-1) * mainBeam.UpVector);
                    }
                }
                cReferencePoint = Intersection.LineToPlane(fillerBeam.CenterLine, cReferencePlane);
            }
            //for VB connections:
            else if (eConnectionType == ConnType.VBDiagonalBracingToGussetPlate)
            {
                double rightDot = mainBeam.RightVector.Dot(fillerBeam.OutVector);
                double upDot = mainBeam.UpVector.Dot(fillerBeam.OutVector);

                if (Math.Abs(rightDot) > Math.Abs(upDot))
                {
                    if (rightDot > 0)
                    {
                        cReferencePlane = new GeometricPlane(mainBeam.StartRightPoint, mainBeam.RightVector);
                    }
                    else
                    {
                        cReferencePlane = new GeometricPlane(mainBeam.StartLeftPoint, (-1) * mainBeam.RightVector);
                    }
                }
                else
                {
                    if (upDot > 0)
                    {
                        cReferencePlane = new GeometricPlane(mainBeam.StartTopPoint, mainBeam.UpVector);
                    }
                    else
                    {
                        cReferencePlane = new GeometricPlane(mainBeam.StartBottomPoint, (-1) * mainBeam.UpVector);
                    }
                }
                cReferencePoint = Intersection.LineToPlane(fillerBeam.CenterLine, cReferencePlane);
            }
            // Types without a branch here, ColumnWeb included, leave both caches null and return
            // null, so the work is repeated on each call.
            return cReferencePoint;
        }

        // -----------------------------------------
        public Vector GetSecondaryUpOnIntersectPlane()
        {
            // Called for its side effect of filling cReferencePlane; the point itself is not used.
            Point refPt = this.GetRefPoint();

            // Direction of the line where the reference plane meets the filler's web plane,
            // flipped below so it points along the filler's up vector rather than against it.
            Vector up = Intersection.PlaneToPlane(cReferencePlane, fillerBeam.GetWebPlane()).Direction;
            if (up.Dot(fillerBeam.UpVector) < 0)
            {
                up = (-1) * up;
            }
            return up;
        }

        // -----------------------------------------
        public bool DetermineConnEnd()
        {
            // Converts the main member's end points to global coordinates through the current work
            // plane and marks the main member reversed when its end is lower, so its direction
            // runs upward; the branch then falls through to the intersection test below.
            if (eConnectionType == ConnType.ColumnFlange || eConnectionType == ConnType.Unknown || eConnectionType == ConnType.BeamToHSSColumn)
            {
                TransformationPlane tPlane = model.cModel.GetWorkPlaneHandler().GetCurrentTransformationPlane();
                Matrix m = tPlane.TransformationMatrixToGlobal;

                // The main member's underlying part must be a Beam for this cast.
                Point gf_endPoint = m.Transform(((Beam)mainBeam.Part).EndPoint);
                Point gf_startPoint = m.Transform(((Beam)mainBeam.Part).StartPoint);
                if (gf_endPoint.Z < gf_startPoint.Z)
                {
                    mainBeam.TrueDirection = false;
                }
            }
            else if (eConnectionType == ConnType.Embed)
            {
                // Embed case returns without the intersection test: the filler's center line is
                // cut by the plane normal to the main member's axis at its start.
                GeometricPlane endPlane = new GeometricPlane(mainBeam.StartPoint, mainBeam.OutVector);
                Point isectPoint = Intersection.LineToPlane(fillerBeam.CenterLine, endPlane);
                if (isectPoint == null)
                {                    
                    return false;
                }
                // If the filler's start is farther from that point than its end, its direction is
                // toggled, relative to whatever flag it already had.
                if (Distance.PointToPoint(fillerBeam.StartPoint, isectPoint) > Distance.PointToPoint(fillerBeam.EndPoint, isectPoint))
                {
                    fillerBeam.TrueDirection = !fillerBeam.TrueDirection;
                }
                // The main member's direction is toggled when its axis and the filler's axis are
                // more than 90 degrees apart.
                double ang = mainBeam.OutVector.GetAngleBetween(fillerBeam.OutVector);
                if (ang > (Math.PI / 2))
                {
                    mainBeam.TrueDirection = !mainBeam.TrueDirection;
                }
                return true;
            }
            Point temp = new Point();
            pIntersection = new Point();
            // The filler's direction is set from which of its ends meets the main member;
            // pIntersection receives the point computed by the test.
            eIntersect result = VelnotoConnUtils.BeamsIntersect(fillerBeam, mainBeam, mainBeam.BeamHeight, ref temp, ref pIntersection);
            if (result == eIntersect.BeamEnd)
            {
                fillerBeam.TrueDirection = false;
                return true;
            }
            else if (result == eIntersect.BeamStart)
            {
                fillerBeam.TrueDirection = true;
                return true;
            }
            // Any other outcome leaves the filler's direction unchanged and reports false.
            return false;
        }

        // -----------------------------------------
        public Vector GetFBeamUpVector(Part FB)
        {
            // Uses only the given part, not this connection; the Y axis of the part's coordinate
            // system is normalized before it is returned.
            Vector vUp = ((ModelObject)FB).GetCoordinateSystem().AxisY;
            vUp.Normalize();
            return vUp;
        }

        // -----------------------------------------

        public GeometricPlane GetOuterPlaneOrig(bool bSecondary, string side)
        {
            // Dispatches through the delegate fields, so replacements of GetOuterSecondaryPlane or
            // GetOuterMainPlane take effect here.
            if (bSecondary == true)
            {
                return GetOuterSecondaryPlane(side);
            }
            else
            {
                return GetOuterMainPlane(side);
            }
        }

        // -----------------------------------------

        public GeometricPlane GetOuterSecondaryPlaneOrig(string side)
        {
            // Side names are exact and case-sensitive; any other string returns null.
            if (side == "RIGHT")
            {
                // Left and right planes are set a full web thickness from the original start
                // point, with normals pointing away from the web.
                return new GeometricPlane(fillerBeam.OrigStartPoint + fillerBeam.WebThickness * fillerBeam.RightVector, fillerBeam.RightVector);
            }
            else if (side == "LEFT")
            {
                return new GeometricPlane(fillerBeam.OrigStartPoint + (-fillerBeam.WebThickness) * fillerBeam.RightVector, (-1) * fillerBeam.RightVector);
            }
            else if (side == "TOP")
            {
                return new GeometricPlane(this.fillerBeam.StartTopPoint, this.fillerBeam.UpVector);
            }
            else if (side == "BOTTOM")
            {
                return new GeometricPlane(this.fillerBeam.StartBottomPoint, (-1) * this.fillerBeam.UpVector);
            }
            return null;
        }

        // -----------------------------------------
        public bool FillerBeamToRight()
        {
            return mainBeam.FillerBeamToRight(fillerBeam);
        }

        // -----------------------------------------
        public GeometricPlane GetOuterMainPlaneOrig(string side)
        {
            // The side argument is ignored: every side of the main member resolves to the
            // intersect plane.
            return GetIntersectionPlane();
        }

        // -----------------------------------------
        public Point GetCenterIntersectPoint()
        {
            // Recomputed on each call and independent of connection type: the main member's center
            // plane cut by the filler's center line.
            GeometricPlane plane = new GeometricPlane(mainBeam.StartPoint, mainBeam.RightVector);
            return Intersection.LineToPlane(fillerBeam.CenterLine, plane);
        }

        // -----------------------------------------
        public GeometricPlane GetIntersectionPlane()
        {
            return GetIntersectPlane();
        }

        //-----------------------------------------
        public GeometricPlane GetIntersectPlane()
        {
            // for normal beam
            if (eConnectionType == ConnType.Beam || eConnectionType == ConnType.Unknown)
            {
                // Web face on the filler's side: plane offset by half the web thickness, e.g. a 10
                // mm web puts it 5 mm from the start point along RightVector.
                if (mainBeam.FillerBeamToRight(fillerBeam) == true)
                {
                    return new GeometricPlane(mainBeam.StartPoint + (0.5 * mainBeam.WebThickness) * mainBeam.RightVector, mainBeam.RightVector);
                }
                else
                {
                    return new GeometricPlane(mainBeam.StartPoint + (-0.5) * mainBeam.WebThickness * mainBeam.RightVector, (-1) * mainBeam.RightVector);
                }
            }
            // for Column Flange connections
            else if (eConnectionType == ConnType.ColumnFlange)
            {
                if (mainBeam.FillerBeamAbove(fillerBeam) == true)
                {                    
                    return new GeometricPlane(mainBeam.StartTopPoint, mainBeam.UpVector);
                }
                else
                {                   
                    return new GeometricPlane(mainBeam.StartBottomPoint, (-1) * mainBeam.UpVector);
                }
            }
            else if (eConnectionType == ConnType.Embed || eConnectionType == ConnType.BeamToBuiltUpColumnPlate)
            {
                // Offset half the beam width along OutVector without flipping toward the filler,
                // unlike the Embed branch of GetRefPoint.
                return new GeometricPlane(mainBeam.StartPoint + (0.5 * mainBeam.BeamWidth) * mainBeam.OutVector, mainBeam.OutVector);
            }
            //for HSS connections
            else if (eConnectionType == ConnType.BeamToHSSColumn || eConnectionType == ConnType.BeamToHSSBeam)
            {
                // HSS and VB cases delegate the face choice to the main member, passing the
                // filler's start-to-end line.
                Line line = new Line(fillerBeam.StartPoint, fillerBeam.EndPoint);
                return this.mainBeam.GetHSSIntersectionPlane(line);
            }
            //for VB connections
            else if (eConnectionType == ConnType.VBDiagonalBracingToGussetPlate)
            {
                Line line = new Line(fillerBeam.StartPoint, fillerBeam.EndPoint);
                return this.mainBeam.GetHSSIntersectionPlane(line);
            }
            else if (eConnectionType == ConnType.ColumnSplice)
            {
                return new GeometricPlane(mainBeam.EndPoint, mainBeam.OutVector);
            }
            // Any type not handled above, ColumnWeb included, is logged and raises
            // VelnotoException, and that exception reaches callers such as the lazy skew and
            // vector properties.
            string txt = string.Format(CultureInfo.InvariantCulture, "Connection type: {0} is not yet supported.", eConnectionType);
            LogError(txt, Log.ErrLevel.Error, Log.PartType.Connection, iConnectionID);
            throw new VelnotoException();
        }

        // -----------------------------------------
        public GeometricPlane GetIntersectionPlane(QBeam cPartToConnectTo, Vector fillerVector, ConnType eConnType)
        {
            // Uses only the arguments, not this connection's members; with ColumnFlange the plane
            // is half the height above or below the start point, on the side fillerVector points
            // to.
            if (eConnType == ConnType.ColumnFlange)
            {
                double upDist = cPartToConnectTo.BeamHeight * 0.5;
                if (cPartToConnectTo.UpVector.Dot(fillerVector) >= 0)
                {
                    return new GeometricPlane(cPartToConnectTo.StartPoint + cPartToConnectTo.UpVector * upDist, cPartToConnectTo.UpVector);
                }
                return new GeometricPlane(cPartToConnectTo.StartPoint + cPartToConnectTo.UpVector * (-1.0 * upDist), (-1) * cPartToConnectTo.UpVector);
            }
            // for 'normal' connections
            double rightDist;
            // I-beams use half the web thickness and other beam types half the width, e.g. a 200
            // mm wide member gives a 100 mm offset.
            if (cPartToConnectTo.eBeamType == QBeam.BeamType.I_BEAM)
            {
                rightDist = cPartToConnectTo.WebThickness * 0.5;
            }
            else
            {
                rightDist = cPartToConnectTo.BeamWidth * 0.5;
            }

            // A zero dot product counts as the positive side.
            if (cPartToConnectTo.RightVector.Dot(fillerVector) >= 0)
            {
                return new GeometricPlane(cPartToConnectTo.StartPoint + cPartToConnectTo.RightVector * rightDist, cPartToConnectTo.RightVector);
            }
            return new GeometricPlane(cPartToConnectTo.StartPoint + cPartToConnectTo.RightVector * (-1.0 * rightDist), (-1) * cPartToConnectTo.RightVector);
        }

        // -----------------------------------------
        public void SetConnectionVectors()
        {
            // The ref arguments write straight into the cache fields; the start point is
            // discarded.
            Point pStart = null;
            _outFromMain = null;
            _upMain = null;
            // If GetIntersectPlane throws, the vector fields stay null and the next property read
            // retries.
            this.GetIntersectVectors(ref pStart, ref _outFromMain, ref _upMain, ref _rightOnMain);
        }

        // -----------------------------------------
        public bool GetIntersectVectors(ref Point startpoint, ref Vector outvector, ref Vector upvector, ref Vector rightvector)
        {
            // Also refreshes the cached _intersectPlane as a side effect.
            _intersectPlane = this.GetIntersectPlane();
            if (_intersectPlane == null)
            {
                return false;
            }

            startpoint = _intersectPlane.Origin;
            outvector = _intersectPlane.GetNormal();
            // Builds a frame: out is the plane normal, up = filler right × out, right = out × up.
            // With out (1,0,0) and filler right (0,1,0), up is (0,0,-1) and right is (0,1,0).
            upvector = (fillerBeam.RightVector.Cross(outvector)).GetNormal();
            rightvector = (outvector.Cross(upvector)).GetNormal();

            return true;
        }

        /*****************************************************************************************/
        public void GetBoltedParts(ref List<BoltedPart> partsList, BeamBolts beambolts, QBolts qBolts, string partType, string beamType, bool isMainPart)
        {
            // Each callback receives the same list by reference and runs in registration order;
            // with no callbacks the list is left untouched.
            foreach (GetBoltedPartsDelegate del in this.lGetBoltedParts)
            {
                del(ref partsList, beambolts, qBolts, partType, beamType, isMainPart);
            }
        }

    }

    #endregion
}
