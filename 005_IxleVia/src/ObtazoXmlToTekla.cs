/*
 * Holds one structural part's description, either a beam with two ends or a contour plate with a
 * point list, and writes it as a JSON object through a JsonFile writer; it also defines plain data
 * classes for import and export replies. The TPart constructor fixes the Type string and creates
 * only the members that type needs. WriteJson later branches on the same string to decide which of
 * those members to write. Optional settings are handed to the writer together with the same
 * default values the constructor assigns. The response classes have no logic beyond the starting
 * values set in their constructors.
 */
using System;
using System.Collections.Generic;

using System.Windows.Forms;

using System.Drawing;
using Tekla.Structures.Model;
using Tekla.Structures.Model.UI;
using Tekla.Structures.Catalogs;
using System.Xml.Schema;


using Velnoto;

using Tekla.Structures.Geometry3d;


using TSM = Tekla.Structures.Model;
using TSMUI = Tekla.Structures.Model.UI;

namespace IxleVia {
    public class TPart {
        /// <summary>
        /// Type is compared with ordinal, case-sensitive equality, so only the exact strings "Beam"
        /// and "ContourPlate" get end objects or a contour list; any other value, such as "beam",
        /// leaves cEnd1, cEnd2 and ContourPoints null. The three coordinate-system points are
        /// created for every type, because WriteJson calls them without a null check.
        /// </summary>
        public TPart(string type) {
            Type = type;
            // These values repeat the field initializers and must stay equal to the defaults that
            // WriteJson passes to WriteIfNotDefault for the same fields.
            PositionDepth = "BEHIND";
            PositionDepthOffset = 0;
            PositionPlane = "MIDDLE";
            PositionPlaneOffset = 0;
            PositionRotation = "TOP";
            PositionRotationOffset = 0;
            iShearStuds = 0;
            bSpandrel = false;
            // The three nullable flags start as null, which is a state of its own, separate from
            // false.
            biswithconcretetopping = null;
            bisgalvanized = null;
            bisexisting = null;
            dRadius = 0;

            CoordinateSystemOrigin = new IxleVia.TPoint();
            CoordinateSystemAxisX = new IxleVia.TPoint();
            CoordinateSystemAxisY = new IxleVia.TPoint();

            // A HashSet keeps a connected id only once, even if it is added repeatedly.
            listConnectedIds = new System.Collections.Generic.HashSet<string>();

            if (type == "Beam") {
                cEnd1 = new TEnd();
                cEnd2 = new TEnd();
            } else if (type == "ContourPlate") {
                ContourPoints = new System.Collections.Generic.List<TPoint>();
            }


        }
        public string Material;
        public string Name;
        public int PartID;
        public string PartProfile;
        public string Type;
        /// <summary>
        /// The starting value 1 is the same value WriteJson passes as the PhaseNumber default.
        /// </summary>
        public int iPhaseNum = 1;
        public string PositionDepth = "BEHIND";
        public double PositionDepthOffset;
        public string PositionPlane = "MIDDLE";
        public double PositionPlaneOffset;
        public string PositionRotation = "TOP";
        public double PositionRotationOffset;
        public int iShearStuds= 0;
        public bool bSpandrel;
        public bool? biswithconcretetopping;
        public bool? bisgalvanized;
        public bool? bisexisting;

        public bool bFlipped;
        public bool bPartHasCuts;

        public TPoint CoordinateSystemOrigin;
        public TPoint CoordinateSystemAxisX;
        public TPoint CoordinateSystemAxisY;
        public TEnd cEnd1;
        public TEnd cEnd2;

        public double dRadius;

        //if this is a contour
        public System.Collections.Generic.List<TPoint> ContourPoints;

        /// <summary>
        /// Connected ids are written as OtherEndConnections, and only for beams and contour plates.
        /// </summary>
        public System.Collections.Generic.HashSet<string> listConnectedIds;

        public string GUID;
        /// <summary>
        /// Writes the identity fields unconditionally, then the optional settings, then the
        /// coordinate system, then the members specific to the type, in that fixed order. Type must
        /// still hold the string given to the constructor, or the branch below reaches members that
        /// were never created.
        /// </summary>
        public void WriteJson(JsonFile file) {
            file.StartObject("");
            file.WriteValue("Name", this.Name);
            file.WriteValue("PartID", this.PartID);
            file.WriteValue("GUID", this.GUID);
            file.WriteValue("Material", this.Material);
            file.WriteValue("PartProfile", this.PartProfile);
            file.WriteValue("Type", this.Type);
            // Each default argument equals the constructor's starting value. For example, a part
            // whose iPhaseNum is still 1 passes 1 against a default of 1.
            file.WriteIfNotDefault("ShearStuds", this.iShearStuds, 0);

            file.WriteIfNotDefault("PositionDepth", this.PositionDepth, "BEHIND");
            file.WriteIfNotDefault("PositionDepthOffset", this.PositionDepthOffset, 0);
            file.WriteIfNotDefault("PositionPlane", this.PositionPlane, "MIDDLE");
            file.WriteIfNotDefault("PositionPlaneOffset", this.PositionPlaneOffset, 0);
            file.WriteIfNotDefault("PositionRotation", this.PositionRotation, "TOP");
            file.WriteIfNotDefault("PositionRotationOffset", this.PositionRotationOffset, 0);
            file.WriteIfNotDefault("PhaseNumber", this.iPhaseNum, 1);

            file.WriteIfNotDefault("Spandrel", this.bSpandrel, false);

            // Null is the default passed for the nullable flags, matching the constructor, which
            // leaves them null.
            file.WriteIfNotDefault("iswithconcretetopping", this.biswithconcretetopping, null);
            file.WriteIfNotDefault("IsGalvanized", this.bisgalvanized, null);
            file.WriteIfNotDefault("IsExisting", this.bisexisting, null);

            file.WriteIfNotDefault("Flipped", this.bFlipped, false);
            file.WriteIfNotDefault("PartIsModifiedWithCuts", this.bPartHasCuts, false);

            // The coordinate-system points are written for every type. This is why the constructor
            // always creates them.
            this.CoordinateSystemOrigin.WriteJson(file, "CoordSysOrigin");
            this.CoordinateSystemAxisX.WriteJson(file, "CoordSysAxisX");
            this.CoordinateSystemAxisY.WriteJson(file, "CoordSysAxisY");


            // This branch depends on the constructor having created both ends for the same Type.
            // The part's GUID is passed along to each end's writer.
            if (Type == "Beam") {
                cEnd1.WriteJson(file, "End1", GUID);
                cEnd2.WriteJson(file, "End2", GUID);

                // The array is left out when there are no connected ids. Ids come out in the set's
                // enumeration order, which HashSet does not tie to insertion order.
                if (listConnectedIds.Count > 0) {
                    file.StartArray("OtherEndConnections");
                    foreach (String Id in this.listConnectedIds) {
                        file.WriteValue(Id);
                    }
                    file.EndArray();
                }
            } else if (Type == "ContourPlate") {
                // The array is always started, so an empty ContourPoints list produces an empty
                // array rather than no entry.
                file.StartArray("ContourPoints");
                foreach (TPoint loPoint in this.ContourPoints) {
                    loPoint.WriteJson(file, ""); ;
                }
                file.EndArray();

                if (listConnectedIds.Count > 0) {
                    file.StartArray("OtherEndConnections");
                    foreach (String Id in this.listConnectedIds) {
                        file.WriteValue(Id);
                    }
                    file.EndArray();
                }
            }
            // This closes the object opened at the start of the method, after whichever branch
            // ran.
            file.EndObject();
        }
    }


    #region Responses





    public class ImportResponse
    {
        /// <summary>
        /// Code starts at -1 until it is assigned. MinimumObtazoVersion, ModelName, Info and
        /// Version are not set here and stay null.
        /// </summary>
        public ImportResponse()
        {
            Code = -1;
            Msg = String.Empty;
            User = String.Empty;
        }

        public Int32 Code { get; set; }
        public String Msg { get; set; }
        public String User { get; set; }
        public String MinimumObtazoVersion { get; set; }
        public String ModelName { get; set; }
        public ImportResponseElement[] Info { get; set; }
        public String Version { get; set; }
    }

    public class ImportResponseElement
    {
        /// <summary>
        /// Every string property starts as an empty string rather than null.
        /// </summary>
        public ImportResponseElement()
        {
            JobID = String.Empty;
            ProjectName = String.Empty;
            CompanyID = String.Empty;
            CompanyTitle = String.Empty;
            SessionTitle = String.Empty;
            FileName = String.Empty;
            DesktopModelName = String.Empty;
            SessionID = String.Empty;
            Size = String.Empty;
            Digest = String.Empty;
            ObtazoVersion = String.Empty;
        }

        public String JobID { get; set; }
        public String ProjectName { get; set; }
        public String CompanyID { get; set; }
        public String CompanyTitle { get; set; }
        public String SessionTitle { get; set; }
        public String FileName { get; set; }
        public String DesktopModelName { get; set; }
        public String SessionID { get; set; }
        public String Size { get; set; }
        public String Digest { get; set; }
        public String ObtazoVersion { get; set; }
    }

    public class ExportResponse
    {
        public ExportResponse()
        {
            // Code starts at -1 and Info is left null. Msg, Version and User start empty.
            Code = -1;
            Msg = String.Empty;
            Version = String.Empty;
            User = String.Empty;
        }

        public Int32 Code { get; set; }
        public String Msg { get; set; }
        public String Version { get; set; }
        public String User { get; set; }
        public ExportResponseElement[] Info { get; set; }
    }

    public class ExportResponseElement
    {
        public ExportResponseElement()
        {
            JobID = String.Empty;
            ProjectName = String.Empty;
            CompanyID = String.Empty;
            CompanyTitle = String.Empty;
            // PrefComplete starts at 0 and IsAuthorized at 1, while all string properties start
            // empty.
            PrefComplete = 0;
            ProfileCatalog = String.Empty;
            IsAuthorized = 1;
        }

        public String JobID { get; set; }
        public String ProjectName { get; set; }
        public String CompanyID { get; set; }
        public String CompanyTitle { get; set; }
        public Int32 PrefComplete { get; set; }
        public String ProfileCatalog { get; set; }
        public Int32 IsAuthorized { get; set; }
    }
    #endregion
}
