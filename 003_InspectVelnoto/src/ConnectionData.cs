/*
 * Holds one connection's record: its identifiers, type codes, result text, no-connection reason
 * and a set of flags for extra parts, with load values inherited from forcesData. Two static
 * helpers turn either a short code or a long descriptive phrase into a display label.
 * StringToFramingCondition handles framing conditions and StringToConnectionTypes handles
 * connection types. Both uppercase their input first, so matching ignores case, and both return an
 * empty string when nothing matches. The constructor fills only the identity fields and the end
 * flag; every other field keeps its initializer or the type default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using Tekla.Structures;
using Tekla.Structures.Model;
using Tekla.Structures.Model.UI;
using Tekla.Structures.Drawing;
using Tekla.Structures.Datatype;
using Tekla.Structures.Solid;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Catalogs;
using Tekla.Structures.Dialog.UIControls;
using TSDC = Tekla.Structures.Dialog.UIControls;
using System.Web;

namespace InspectVelnoto
{
    public class ConnectionData : forcesData
    {
        public string sId;
        public int iId;
        public int iSessionId;
        //Connection Results
        public string connResult = string.Empty;
        public string sComponentGUID = string.Empty;
        public string sTimeStamp = string.Empty;
        public string sResultItType = string.Empty;
        public string sMainBeamGUID = string.Empty;
        public string sSecBeamGUID = string.Empty;
        public string sVelnotoComponentId = string.Empty;
        public string sVelnotoConnTypeId = string.Empty;
        public string sVelnotoConnType = string.Empty;
        public string sVelnotoFramingCondition = string.Empty;
        public string sFillerType = string.Empty;
        /// <summary>
        /// Starts at one, so a record counts a single secondary beam until something assigns
        /// another number.
        /// </summary>
        public int numSecBeams = 1;

        public string sSessionName = string.Empty;
        public string eFramingCondition = string.Empty;
        public string sConnectionTypeId = string.Empty;

        public string sConnectionBas = string.Empty;
        public string sConnectionType = string.Empty;
        public string sResultType = string.Empty;
        ///NoCon Results Categories
        public int sNoConnReason = -1;
        public string sNoConnCategory = string.Empty;
        public string sNoConnReasonTxt = string.Empty;
        public string wrongCause = string.Empty;
        public bool bNoconnectFlag;
        public bool bEstimateDetail;
        public bool bSecondaryDoubler;
        public bool bMainDoubler;
        public bool bDeckSupport;
        public bool bFiller;
        public bool bDirect_Weld;
        public bool bMainColumnStabilizer;
        public bool bMainColumnMoment;
        public bool bMainColumnStiffener;
        public bool bMainGirderStiffener;
        public bool bPlateWasher;
        public bool bFieldWelds;
        public bool bGussetPlate;

        public int iConnectionId;
        public bool Selected;

        /// <summary>
        /// Static, so one dictionary is shared by every instance; it has no initializer and stays
        /// null until some code assigns it.
        /// </summary>
        public static Dictionary<string, ConnectionData> localData;


        /// <summary>
        /// The end1 argument is stored in the inherited bConnStart field. The remaining strings
        /// stay empty, the flags stay false, and the forces stay at 0.
        /// </summary>
        public ConnectionData(string id, string componentGUID, string beamGUID, bool end1)
        {
            this.sId = id;
            this.sComponentGUID = componentGUID;
            this.sSecBeamGUID = beamGUID;
            this.bConnStart = end1;
        }

        /// <summary>
        /// The caller must pass non-null fcstring and mainpartname, because ToUpper is called on
        /// both. ProfileType is not uppercased, so it must already be "HSS", "ANGLE" or "WF"
        /// exactly. isFlange matters only on the brace path. Any input that matches no case returns
        /// an empty string.
        /// </summary>
        public static string StringToFramingCondition(string fcstring, string mainpartname, bool isFlange, string ProfileType)
        {
            fcstring = fcstring.ToUpper();
            mainpartname = mainpartname.ToUpper();
            string sFC = string.Empty;
            switch (fcstring)
            {
                case "BCW":
                    sFC = "Beam to Column Web";
                    break;
                case "BCF":
                    sFC = "Beam to Column Flange";
                    break;
                case "BHSS":
                    sFC = "Beam to HSS Column";
                    break;
                // BUP is the only code whose label depends on the main part name. For example,
                // "bup" with "BuiltUpColumn" gives Beam to Builtup Column, and any other name
                // gives Beam to Cover Plate.
                case "BUP":
                    if (mainpartname == "BUILTUPCOLUMN")
                    {
                        sFC = "Beam to Builtup Column";
                    }
                    else
                    {
                        sFC = "Beam to Cover Plate";
                    }
                    break;
                case "BB":
                    sFC = "Beam to Beam";
                    break;
                case "BHSB":
                    sFC = "Beam to HSS Beam";
                    break;
                // Both HSSBB and HSBB produce the same label.
                case "HSSBB":
                    sFC = "HSS Beam to Beam";
                    break;
                case "HSBB":
                    sFC = "HSS Beam to Beam";
                    break;
                case "HSSBCF":
                    sFC = "HSS Beam to Column Flange";
                    break;
                case "HSSBCW":
                    sFC = "HSS Beam to Column Web";
                    break;
                case "BEPL":
                    sFC = "Beam to Embed Plate";
                    break;
                case "WFCS":
                    sFC = "Wide Flange Column Splice";
                    break;
                default:
                    // Longer phrases fall through to keyword checks, and BRACE is tested before
                    // COLUMN. A phrase such as "BRACE AT COLUMN" therefore takes the brace path.
                    // If ProfileType is none of the three handled values, the result stays empty.
                    if (fcstring.ToUpper().Contains("BRACE"))
                    {
                        if (ProfileType == "HSS")
                        {
                            if (isFlange)
                            {
                                sFC = "HSS Vertical Bracing at Column Flange";
                            }
                            else
                            {
                                sFC = "HSS Vertical Bracing at Column Web";
                            }
                        }
                        else if (ProfileType == "ANGLE")
                        {
                            if (isFlange)
                            {
                                sFC = "Single Angle Vertical Bracing at Column Flange";
                            }
                            else
                            {
                                sFC = "Single Angle Vertical Bracing at Column Web";
                            }
                        }
                        else if (ProfileType == "WF")
                        {
                            if (isFlange)
                            {
                                sFC = "Wide Flange Vertical Bracing at Column Flange";
                            }
                            else
                            {
                                sFC = "Wide Flange Vertical Bracing at Column Web";
                            }
                        }
                    }
                    else if (fcstring.ToUpper().Contains("COLUMN"))
                    {
                        if (fcstring.ToUpper().Contains("WEB"))
                        {
                            sFC = "Beam to Column Web";
                        }
                        else if (fcstring.ToUpper().Contains("FLANGE"))
                        {
                            sFC = "Beam to Column Flange";
                        }
                        else if (fcstring.ToUpper().Contains("HSS"))
                        {
                            sFC = "Beam to HSS Column";
                        }
                    }
                    break;
            }
            return sFC;
        }

        /// <summary>
        /// Matching runs in three stages. Exact short codes are tried first, then exact full
        /// phrases, and then keyword checks for shear plate, single angle and double angle. Because
        /// the input is uppercased, "se" and "SE" both give Extended Shear Plate.
        /// </summary>
        public static string StringToConnectionTypes(string fcstring)
        {
            fcstring = fcstring.ToUpper();
            string sFC = string.Empty;
            if (fcstring == "S")
            {
                sFC = "Shear Plate";
            }
            else if (fcstring == "SE")
            {
                sFC = "Extended Shear Plate";
            }
            else if (fcstring == "SF")
            {
                sFC = "Full Depth Shear Plate";
            }
            else if (fcstring == "SFS")
            {
                sFC = "Full Depth Shear Plate";
            }
            else if (fcstring == "SEF")
            {
                sFC = "Extended Full Depth Shear Plate";
            }
            else if (fcstring == "SEFS")
            {
                sFC = "Extended Full Depth Shear Plate";
            }
            else if (fcstring == "2BB")
            {
                sFC = "Double Angles Bolted Bolted";
            }
            else if (fcstring == "2BW")
            {
                sFC = "Double Angles Bolted Welded - Knifed";
            }
            else if (fcstring == "2WB")
            {
                sFC = "Double Angles Welded Bolted";
            }
            else if (fcstring == "1BB")
            {
                sFC = "Single Angle Bolted Bolted";
            }
            else if (fcstring == "1BW")
            {
                sFC = "Single Angle Bolted Welded";
            }
            else if (fcstring == "1WB")
            {
                sFC = "Single Angle Welded Bolted";
            }
            else if (fcstring == "E")
            {
                sFC = "End Plate";
            }
            else if (fcstring == "DW")
            {
                sFC = "MC: Directly Welded Flanges";
            }
            else if (fcstring == "BFMP")
            {
                sFC = "MC: Bolted Flange Moment Plates";
            }
            else if (fcstring == "BCSP")
            {
                sFC = "Bolted Bolted Column Splice Plate";
            }
            else if (fcstring == "SINGLE ANGLE BRACE FIELD BOLTED TO GUSSET PLATE")
            {
                sFC = "VB: Single Angle Brace Field Bolted to Gusset Plate";
            }
            else if (fcstring == "HSS BRACE FIELD WELDED TO GUSSET PLATE")
            {
                sFC = "VB: HSS Brace Field Welded to Gusset Plate";
            }
            else if (fcstring == "Claw Angles Shop Bolted to the flanges of a WF Brace and Field Bolted to Gusset Plate".ToUpper())
            {
                sFC = "VB: Wide Flange Vertical Brace to Gusset Plate";
            }
            else if (fcstring == "GUSSET PLATE SHOP WELDED TO BEAM FLANGE")
            {
                sFC = "Gusset Plate Shop Welded to Beam Flange";
            }
            else if (fcstring == "BOLTED BOLTED COLUMN SPLICE PLATE")
            {
                sFC = "Bolted Bolted Column Splice Plate";
            }
            else if (fcstring.Contains("SHEAR PLATE"))
            {
                if (fcstring.Contains("FULL") && fcstring.Contains("EXTENDED"))
                {
                    sFC = "Extended Full Depth Shear Plate";
                }
                else if (fcstring.Contains("FULL"))
                {
                    sFC = "Full Depth Shear Plate";
                }
                else if (fcstring.Contains("EXTENDED"))
                {
                    sFC = "Extended Shear Plate";
                }
                else
                {
                    sFC = "Shear Plate";
                }
            }
            else if (fcstring.Contains("SINGLE ANGLE"))
            {
                if (fcstring.Contains("BOLTED BOLTED"))
                {
                    sFC = "Single Angle Bolted Bolted";
                }
                else if (fcstring.Contains("BOLTED WELDED"))
                {
                    sFC = "Single Angle Bolted Welded";
                }
                else if (fcstring.Contains("WELDED BOLTED"))
                {
                    sFC = "Single Angle Welded Bolted";
                }
            }
            else if (fcstring.Contains("DOUBLE ANGLE"))
            {
                if (fcstring.Contains("BOLTED BOLTED"))
                {
                    sFC = "Double Angles Bolted Bolted";
                }
                else if (fcstring.Contains("BOLTED WELDED"))
                {
                    sFC = "Double Angles Bolted Welded - Knifed";
                }
                else if (fcstring.Contains("WELDED BOLTED"))
                {
                    sFC = "Double Angles Welded Bolted";
                }
            }
            // The result is empty when no exact code, phrase or keyword pattern matched.
            return sFC;
        }
    }
}
