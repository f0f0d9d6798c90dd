/*
 * Removes and writes the plugin's user-defined attributes (UDAs) on Tekla model objects, keeping
 * per-end connection data (suffix "1" for start, "2" for end) apart from whole-part stamps.
 * CleanBeam reverts whichever beam ends are linked to a given component GUID through RevertBeam.
 * RevertBeam then clears that end's attributes and can restore the forces saved before design.
 * Whole-part stamps (flags, profile, material, position) are cleared only once nothing
 * Velnoto-related still refers to the part. MarkPart goes the other way: it tags a part and all
 * its children with a component GUID and stamps position and type-specific properties. Clearing
 * never deletes an attribute; it writes int.MinValue or an empty string, and readers treat those
 * values as "not set". Lookups and GUID conversion go through the shared static model.
 */
using global::Velnoto.TeklaDB;

using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Formatters;


using Tekla.Structures.Model;
using T3 = Tekla.Structures.Geometry3d;
using TSM = Tekla.Structures.Model;
using Tekla.Structures.Catalogs;
using System.Windows.Forms;
using Tekla.Structures.Model.UI;
using Tekla.Structures.Model.Operations;
using Tekla.Structures.Geometry3d;
using System.Diagnostics.Eventing.Reader;
using System.IO.Compression;
using System.Collections.Concurrent;
using System.Linq;
using System.Data;
using System.Collections.Generic;
using Microsoft.Win32;

using System.Xml.Serialization;
using System.Runtime.CompilerServices;

namespace Velnoto
{
    public partial class Velnoto
    {
        /// <summary>
        /// The start end uses suffix "1" and the end uses "2". Before the per-end clean-up, it
        /// reads the other end's component GUID. If that attribute can't be read and no
        /// VelnotoConnection has this part as its primary object, the beam-wide flags and stamps
        /// are also removed. They are cleared for every end revert, not only for the last one.
        /// </summary>
        public static void RevertBeam(TSM.ModelObject mo, bool start, bool leaveforces)
        {
            string endtype;
            string s;
            double dN_Over, dD_Over;
            string sD_Over;
            if (start)
            {
                endtype = "1";
                s = string.Empty;
                if (!mo.GetUserProperty("Velnoto2CompGUID", ref s))
                {
                    if (HasVelnotoConnection(mo) == false)
                    {
                        TSM.Part part = mo as TSM.Part;
                        if (part != null)
                        {
                            UnStampBeam(part);
                            ClearIntUDA(mo, "VelnotoSpandrelUsed");
                            ClearIntUDA(mo, "VelnotoConcToppUsed");
                            ClearIntUDA(mo, "VelnotoGalvanizedUsed");
                            ClearIntUDA(mo, "VelnotoExistingUsed");
                            ClearStringUDA(mo, "VelnotoEnvironment");
                        }
                    }
                }
            }
            else
            {
                endtype = "2";
                s = string.Empty;
                if (!mo.GetUserProperty("Velnoto1CompGUID", ref s))
                {
                    if (HasVelnotoConnection(mo) == false)
                    {
                        TSM.Part part = mo as TSM.Part;
                        if (part != null)
                        {
                            UnStampBeam(part);
                            ClearIntUDA(mo, "VelnotoSpandrelUsed");
                            ClearIntUDA(mo, "VelnotoConcToppUsed");
                            ClearIntUDA(mo, "VelnotoGalvanizedUsed");
                            ClearIntUDA(mo, "VelnotoExistingUsed");
                            ClearStringUDA(mo, "VelnotoEnvironment");
                        }
                    }
                }
            }

            {
                ClearStringUDA(mo, "CONN_CODE_END" + endtype);
                ClearIntUDA(mo, "Velnoto" + endtype + "SessionId");

                // The read is seeded with the int.MinValue sentinel. A saved original that is the
                // sentinel or 0 clears the live force attribute; anything else restores it.
                // Example: Velnoto1origVShear = 45.0 sets shear1 to 45.0, while 0 clears shear1.
                // The same pattern repeats for each force below.
                dN_Over = int.MinValue;
                s = "Velnoto" + endtype + "origVShear";
                // With leaveforces true, the live force attributes keep whatever value design
                // wrote. Only the saved originals are wiped, by the unconditional clear after each
                // block.
                if (leaveforces == false && mo.GetUserProperty(s, ref dN_Over))
                {
                    if (dN_Over == int.MinValue || dN_Over == 0)
                    {
                        ClearDoubleUDA(mo, "shear" + endtype);
                    }
                    else
                    {
                        SetUDA(mo, "shear" + endtype, dN_Over);
                    }
                }
                ClearDoubleUDA(mo, s);

                dN_Over = int.MinValue;
                s = "Velnoto" + endtype + "origHShear";
                if (leaveforces == false && mo.GetUserProperty(s, ref dN_Over))
                {
                    if (dN_Over == int.MinValue || dN_Over == 0)
                    {
                        ClearDoubleUDA(mo, "shearZ" + endtype);
                    }
                    else
                    {
                        SetUDA(mo, "shearZ" + endtype, dN_Over);
                    }
                }
                ClearDoubleUDA(mo, s);

                dN_Over = int.MinValue;
                s = "Velnoto" + endtype + "origAxialT";
                if (leaveforces == false && mo.GetUserProperty(s, ref dN_Over))
                {
                    if (dN_Over == int.MinValue || dN_Over == 0)
                    {
                        ClearDoubleUDA(mo, "axial" + endtype);
                    }
                    else
                    {
                        SetUDA(mo, "axial" + endtype, dN_Over);
                    }
                }
                ClearDoubleUDA(mo, s);

                dN_Over = int.MinValue;
                s = "Velnoto" + endtype + "origAxialC";
                if (leaveforces == false && mo.GetUserProperty(s, ref dN_Over))
                {
                    if (dN_Over == int.MinValue || dN_Over == 0)
                    {
                        ClearDoubleUDA(mo, "axialcomp" + endtype);
                    }
                    else
                    {
                        SetUDA(mo, "axialcomp" + endtype, dN_Over);
                    }
                }
                ClearDoubleUDA(mo, s);

                dN_Over = int.MinValue;
                s = "Velnoto" + endtype + "origXXMoment";
                if (leaveforces == false && mo.GetUserProperty(s, ref dN_Over))
                {
                    if (dN_Over == int.MinValue || dN_Over == 0)
                    {
                        ClearDoubleUDA(mo, "moment" + endtype);
                    }
                    else
                    {
                        SetUDA(mo, "moment" + endtype, dN_Over);
                    }
                }
                ClearDoubleUDA(mo, s);

                dN_Over = int.MinValue;
                s = "Velnoto" + endtype + "origYYMoment";
                if (leaveforces == false && mo.GetUserProperty(s, ref dN_Over))
                {
                    if (dN_Over == int.MinValue || dN_Over == 0)
                    {
                        ClearDoubleUDA(mo, "momentY" + endtype);
                    }
                    else
                    {
                        SetUDA(mo, "momentY" + endtype, dN_Over);
                    }
                }
                ClearDoubleUDA(mo, s);

                dN_Over = int.MinValue;
                s = "Velnoto" + endtype + "origTorsion";
                if (leaveforces == false && mo.GetUserProperty(s, ref dN_Over))
                {
                    if (dN_Over == int.MinValue || dN_Over == 0)
                    {
                        ClearDoubleUDA(mo, "torsion" + endtype);
                    }
                    else
                    {
                        SetUDA(mo, "torsion" + endtype, dN_Over);
                    }
                }
                ClearDoubleUDA(mo, s);

                dN_Over = int.MinValue;
                // The distributed load is restored into a string attribute rather than a double. A
                // sentinel or zero original becomes "", and a value such as 12.5 becomes its
                // ToString text, which follows the current culture.
                s = "Velnoto" + endtype + "origUDL";
                if (leaveforces == false && mo.GetUserProperty(s, ref dN_Over))
                {
                    string sValue = string.Empty;
                    if (dN_Over != int.MinValue && dN_Over != 0)
                    {
                        sValue = dN_Over.ToString();
                    }
                    SetUDA(mo, "UDL_CODE_VALUE" + endtype, sValue);
                }
                ClearDoubleUDA(mo, s);

                // A job name survives only while a job id is present. An empty name is refilled
                // from the previous job name. Without a job id, the job name is cleared.
                string sJobId = string.Empty;
                if (mo.GetUserProperty("VelnotoJobId" + endtype, ref sJobId) && !string.IsNullOrEmpty(sJobId))
                {
                    string sJobName = string.Empty;
                    mo.GetUserProperty("VelnotoJobName" + endtype, ref sJobName);
                    if (string.IsNullOrEmpty(sJobName))
                    {
                        string sPrevJobName = string.Empty;
                        mo.GetUserProperty("VelnotoPrevJobName" + endtype, ref sPrevJobName);
                        if (!string.IsNullOrEmpty(sPrevJobName))
                        {
                            SetUDA(mo, "VelnotoJobName" + endtype, sPrevJobName);
                        }
                    }
                }
                else
                {
                    ClearStringUDA(mo, "VelnotoJobName" + endtype);
                }
                // s still holds the "Velnoto{end}origUDL" name here, so this clears the string
                // form of the same attribute that was just cleared as a double.
                ClearStringUDA(mo, s);
                ClearIntUDA(mo, "VelnotoPrevPref" + endtype);
                ClearStringUDA(mo, "VelnotoPrevJobName" + endtype);
                ClearDoubleUDA(mo, "ADUtilityRatio" + endtype);
                ClearDoubleUDA(mo, "Velnoto" + endtype + "ADUtilityRati");

                // CONN_CAP_END may be stored as either a double or a string. Each typed read is
                // tried, and only a successful read leads to clearing that form.
                dD_Over = 0.0;
                sD_Over = string.Empty;
                if (mo.GetUserProperty("CONN_CAP_END" + endtype, ref dD_Over))
                {
                    ClearDoubleUDA(mo, "CONN_CAP_END" + endtype);
                }
                if (mo.GetUserProperty("CONN_CAP_END" + endtype, ref sD_Over))
                {
                    ClearStringUDA(mo, "CONN_CAP_END" + endtype);
                }

                // These remaining per-end design results, options and identifiers are cleared
                // whether or not they were ever set.
                ClearDoubleUDA(mo, "Velnoto" + endtype + "CONN_CAP_END");
                ClearStringUDA(mo, "Velnoto" + endtype + "CompGUID");
                ClearStringUDA(mo, "Velnoto" + endtype + "Revised");
                ClearStringUDA(mo, "Velnoto" + endtype + "EstimatDet");
                ClearDoubleUDA(mo, "Velnoto" + endtype + "shear");
                ClearDoubleUDA(mo, "Velnoto" + endtype + "shearZ");
                ClearDoubleUDA(mo, "Velnoto" + endtype + "axial");
                ClearDoubleUDA(mo, "Velnoto" + endtype + "axialcomp");
                ClearDoubleUDA(mo, "Velnoto" + endtype + "moment");
                ClearDoubleUDA(mo, "Velnoto" + endtype + "momentY");
                ClearDoubleUDA(mo, "Velnoto" + endtype + "torsion");
                ClearDoubleUDA(mo, "Velnoto" + endtype + "udl");
                ClearStringUDA(mo, "VelnotoOrigGUID" + endtype);
                ClearIntUDA(mo, "VelnotoSecDoubler" + endtype);
                ClearIntUDA(mo, "Velnoto" + endtype + "SPSide");
                ClearStringUDA(mo, "VelnotoConnectionId" + endtype);
                ClearStringUDA(mo, "Velnoto" + endtype + "endSkewCut");
                ClearStringUDA(mo, "Velnoto" + endtype + "copeSkewCut");
                ClearStringUDA(mo, "Velnoto" + endtype + "connTypePref");
                ClearStringUDA(mo, "Velnoto" + endtype + "ConnTypeId");
                ClearStringUDA(mo, "Velnoto" + endtype + "GroupId");
                ClearStringUDA(mo, "Velnoto" + endtype + "ConnType");
                ClearStringUDA(mo, "Velnoto" + endtype + "NoDoubProf1");
                ClearDoubleUDA(mo, "Velnoto" + endtype + "NoDoubCap1");
                ClearStringUDA(mo, "Velnoto" + endtype + "NoDoubProf2");
                ClearDoubleUDA(mo, "Velnoto" + endtype + "NoDoubCap2");
                ClearStringUDA(mo, "Velnoto" + endtype + "NoDoColPrf1");
                ClearStringUDA(mo, "Velnoto" + endtype + "NoDoColPrf2");
                ClearStringUDA(mo, "Velnoto" + endtype + "NoDoColPrf3");
                ClearStringUDA(mo, "Velnoto" + endtype + "NoDoColPrf4");
                ClearStringUDA(mo, "Velnoto" + endtype + "NoDoColPrf5");
                ClearStringUDA(mo, "Velnoto" + endtype + "NoDoColPrf6");
                ClearIntUDA(mo, "Velnoto" + endtype + "MCStabilizer");
                ClearIntUDA(mo, "Velnoto" + endtype + "MCMoment");
                ClearIntUDA(mo, "Velnoto" + endtype + "MCStiffener");
                ClearIntUDA(mo, "Velnoto" + endtype + "MGStiffener");
                ClearIntUDA(mo, "Velnoto" + endtype + "MainDoubler");
                ClearIntUDA(mo, "Velnoto" + endtype + "SecDoubler");
                ClearIntUDA(mo, "Velnoto" + endtype + "decksupport");
                ClearIntUDA(mo, "Velnoto" + endtype + "QFiller");
                ClearIntUDA(mo, "Velnoto" + endtype + "PlateWasher");
                ClearIntUDA(mo, "Velnoto" + endtype + "Stiffeners");
                ClearIntUDA(mo, "Velnoto" + endtype + "Stabilizer");
                ClearStringUDA(mo, "VelnotoSessionName" + endtype);
            }
            // The re-engineer flag is set to 0 rather than the int.MinValue sentinel, so after a
            // revert it reads as an explicit zero.
            SetUDA(mo, "VelnotoReengineer" + endtype, 0);
        }

        /// <summary>
        /// Only ends whose stored component GUID exactly equals guidComp are reverted. The
        /// comparison is case-sensitive, and GetGUID returns upper case. leaveforces defaults to
        /// true here, so design forces are kept unless the caller passes false. Non-part objects
        /// are ignored.
        /// </summary>
        public static void CleanBeam(string guidComp, TSM.ModelObject mo, bool leaveforces = true)
        {
            TSM.Part part = mo as TSM.Part;
            if (part == null)
            {
                return;
            }

            // The component enumerator is taken before either end is reverted. The loop below
            // walks this set.
            TSM.ModelObjectEnumerator mc = part.GetComponents();

            string startGUID = string.Empty;
            if (mo.GetUserProperty("Velnoto1CompGUID", ref startGUID))
            {
                if (startGUID == guidComp)
                {
                    ClearStringUDA(mo, "Velnoto1CompGUID");
                    // Emptying the local GUID marks the end as free for the checks below. A
                    // still-linked end keeps its GUID so that its own connection is skipped in the
                    // loop.
                    startGUID = string.Empty;
                    RevertBeam(mo, start:true, leaveforces);
                }
            }

            string endGUID = string.Empty;
            if (mo.GetUserProperty("Velnoto2CompGUID", ref endGUID))
            {
                if (endGUID == guidComp)
                {
                    ClearStringUDA(mo, "Velnoto2CompGUID");
                    endGUID = string.Empty;
                    RevertBeam(mo, start:false, leaveforces);
                }
            }

            bool spandrelUsed = false;
            // Looks for any VelnotoConnection on the part other than the components still linked
            // at either end. One such connection is enough to treat the spandrel as in use and to
            // stop the search.
            while (mc.MoveNext())
            {
                TSM.ModelObject component = mc.Current;
                if (component is Connection)
                {
                    string gd = GetGUID(component as Connection);
                    if (gd == startGUID)
                    {
                        continue;
                    }
                    if (gd == endGUID)
                    {
                        continue;
                    }
                    Connection conn = component as Connection;
                    if (conn != null && conn.Name == "VelnotoConnection")
                    {
                        spandrelUsed = true;
                        break;
                    }
                }
            }
            // Without another Velnoto connection, the spandrel flag is cleared even when an end is
            // still linked.
            if (spandrelUsed == false)
            {
                ClearIntUDA(mo, "VelnotoSpandrelUsed");
            }

            // Beam-wide stamps are removed only when both ends are unlinked and no other Velnoto
            // connection remains. Example: reverting the start while the end still holds another
            // component's GUID leaves the stamps in place.
            if (startGUID == string.Empty && endGUID == string.Empty && spandrelUsed == false)
            {
                // Look at the beam connections before unStamping
                UnStampBeam(mo);
            }
        }

        /// <summary>
        /// Undoes the beam-level stamps, that is, the usage flags, the profile and material written
        /// by StampBeam, and the max offset. It then undoes the coordinate stamp through
        /// UnStampPosition.
        /// </summary>
        public static void UnStampBeam(TSM.ModelObject part)
        {
            ClearIntUDA(part, "VelnotoSpandrelUsed");
            ClearIntUDA(part, "VelnotoConcToppUsed");
            ClearIntUDA(part, "VelnotoGalvanizedUsed");
            ClearIntUDA(part, "VelnotoExistingUsed");
            ClearStringUDA(part, "VelnotoProfile");
            ClearStringUDA(part, "VelnotoMaterial");
            ClearDoubleUDA(part, "VelnotoMaxOffset");
            UnStampPosition(part);
        }

        /// <summary>
        /// Clears the nine axis and origin values that StampPosition and StampPositionOrig write.
        /// </summary>
        public static void UnStampPosition(TSM.ModelObject mo)
        {
            ClearDoubleUDA(mo, "VelnotoAxisX_X");
            ClearDoubleUDA(mo, "VelnotoAxisX_Y");
            ClearDoubleUDA(mo, "VelnotoAxisX_Z");
            ClearDoubleUDA(mo, "VelnotoAxisY_X");
            ClearDoubleUDA(mo, "VelnotoAxisY_Y");
            ClearDoubleUDA(mo, "VelnotoAxisY_Z");
            ClearDoubleUDA(mo, "VelnotoOrigin_X");
            ClearDoubleUDA(mo, "VelnotoOrigin_Y");
            ClearDoubleUDA(mo, "VelnotoOrigin_Z");
        }

        /// <summary>
        /// Clearing an integer attribute writes int.MinValue instead of removing it. Code reading
        /// it back must treat that value as unset.
        /// </summary>
        public static void ClearIntUDA(TSM.ModelObject mo, string name)
        {
            {
                if (mo.SetUserProperty(name, int.MinValue))
                {
                    string sVal = string.Format("{0},{1},{2}", GetGUID(mo), name, int.MinValue);
                }
            }
        }

        /// <summary>
        /// The double sentinel is int.MinValue cast to double (-2147483648.0). RevertBeam compares
        /// its double reads against exactly this value.
        /// </summary>
        public static void ClearDoubleUDA(TSM.ModelObject mo, string name)
        {
            {
                if (mo.SetUserProperty(name, (double)int.MinValue))
                {
                    string sVal = string.Format("{0},{1},{2}", GetGUID(mo), name, (double)int.MinValue);
                }
            }
        }

        /// <summary>
        /// String attributes are cleared by writing an empty string, which RevertBeam's
        /// IsNullOrEmpty checks treat as unset.
        /// </summary>
        public static void ClearStringUDA(TSM.ModelObject mo, string name)
        {
            if (mo.SetUserProperty(name, string.Empty))
            {
                string sVal = string.Format("{0},{1},{2}", GetGUID(mo), name, "_empty_");
            }
        }

        /// <summary>
        /// The overload is picked by the argument's static type. For example, SetUDA(mo, name, 0)
        /// binds to the int version, and a double variable binds here.
        /// </summary>
        public static void SetUDA(TSM.ModelObject mo, string name, double val)
        {
            if (mo.SetUserProperty(name, val))
            {
                string sVal = string.Format("{0},{1},{2}", GetGUID(mo), name, val);
            }
        }

        public static void SetUDA(TSM.ModelObject mo, string name, int val)
        {
            if (mo.SetUserProperty(name, val))
            {
                string sVal = string.Format("{0},{1},{2}", GetGUID(mo), name, val);
            }
        }

        public static void SetUDA(TSM.ModelObject mo, string name, string val)
        {
            if (mo.SetUserProperty(name, val))
            {
                string sVal = string.Format("{0},{1},{2}", GetGUID(mo), name, val);
            }
        }

        /// <summary>
        /// With ignoreEnds true (the default), only a VelnotoConnection whose primary object is
        /// this part counts. With false, any VelnotoConnection among the part's components counts.
        /// Non-parts return false.
        /// </summary>
        public static bool HasVelnotoConnection(TSM.ModelObject mo, bool ignoreEnds = true)
        {
            TSM.Part part = mo as TSM.Part;
            if (part == null)
            {
                return false;
            }

            // Reloads the part from the model before its components are enumerated.
            part.Select();
            ModelObjectEnumerator moc = part.GetComponents();
            while (moc.MoveNext())
            {
                TSM.Connection conn = moc.Current as TSM.Connection;
                if (conn != null && conn.Name == "VelnotoConnection")
                {
                    if (ignoreEnds)
                    {
                        if (conn.GetPrimaryObject().Identifier.Equals(mo.Identifier))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Resolves a GUID through the shared model. Returns null when no identifier comes back or
        /// its ID isn't positive.
        /// </summary>
        public static TSM.ModelObject GetModelObject(string guid)
        {
            Tekla.Structures.Identifier idf = model.GetIdentifierByGUID(guid);
            if (idf == null || idf.ID <= 0)
            {
                return null;
            }
            return model.SelectModelObject(idf);
        }

        /// <summary>
        /// Builds a Connection around the resolved identifier and loads it with Select. Returns
        /// null when the ID is 0 or the select fails.
        /// </summary>
        public static Connection GetComponent(string guid)
        {
            Tekla.Structures.Identifier idf = model.GetIdentifierByGUID(guid);
            if (idf == null || idf.ID == 0)
            {
                return null;
            }

            Connection cmp = new Connection();
            cmp.Identifier = idf;
            if (cmp.Select())
            {
                return cmp;
            }
            return null;
        }

        /// <summary>
        /// Upper-cases the GUID so that comparisons such as those in CleanBeam see one consistent
        /// form.
        /// </summary>
        public static string GetGUID(TSM.Object mo)
        {
            return model.GetGUIDByIdentifier(mo.Identifier).ToUpperInvariant();
        }

        /// <summary>
        /// Returns true only when the model connection is up, the download finishes and the bolt
        /// catalog import reports success. Any exception is logged and yields false. The name is
        /// normalized through DBFile first. The local model variable here hides the shared static
        /// one.
        /// </summary>
        internal static bool GetBassFile(string name)
        {
            bool success = false;
            try
            {
                name = DBFile.GetStandardName(name);

                TSM.Model model =new TSM.Model();
                if (model.GetConnectionStatus())
                {
                    string sUrl = sServerUrl;
                    // A server URL without "app" in it is rewritten to the app host before the
                    // download path is appended.
                    if (!sUrl.Contains("app"))
                    {
                        sUrl = sUrl.Replace(".designservice.example", ".app.designservice.example");
                    }
                    WebClient client = new WebClient();
                    string dir = System.IO.Path.GetTempPath() + "Bass";
                    System.IO.Directory.CreateDirectory(dir);
                    CatalogHandler handler = new CatalogHandler();
                    // The requested ID is the normalized name plus ".bass". The file is always
                    // saved as common.bass in the temp "Bass" folder, replacing any earlier
                    // download, and the import reads that folder.
                    client.DownloadFile(sUrl + "cgi-bin/InitiateDBImport/Download.cgi?action=bass_md5&ID=" + name + ".bass", dir + "\\common.bass");

                    handler.GetBoltItems();
                    if (handler.ImportBoltItems(dir))
                    {
                        success = true;
                        logger.Log(string.Format("downloaded bass file: {0}", name));
                    }
                }
                return success;
            }
            catch (Exception ex)
            {
                logger.Log(string.Format("Exception error downloading bass file: {0}", ex));
                return false;
            }
        }

        // Mark the part with a link to its component
        public static void MarkPart(TSM.ModelObject mo, string componentGuid)
        {
            // The link is written before stamping so that every object in the tree carries the
            // same component GUID. Recursion then repeats this for each child returned by
            // GetChildren.
            mo.SetUserProperty("VelnotoComponent", componentGuid);

            StampPosition(mo);
            StampProperties(mo);

            foreach (object child in mo.GetChildren())
            {
                MarkPart((TSM.ModelObject)child, componentGuid);
            }
        }

        public static void StampPosition(TSM.ModelObject mo)
        {
            // Stores the object's current coordinate system as nine doubles (X axis, Y axis,
            // origin), which UnStampPosition later clears.
            T3.CoordinateSystem cs = mo.GetCoordinateSystem();
            mo.SetUserProperty("VelnotoAxisX_X", cs.AxisX.X);
            mo.SetUserProperty("VelnotoAxisX_Y", cs.AxisX.Y);
            mo.SetUserProperty("VelnotoAxisX_Z", cs.AxisX.Z);
            mo.SetUserProperty("VelnotoAxisY_X", cs.AxisY.X);
            mo.SetUserProperty("VelnotoAxisY_Y", cs.AxisY.Y);
            mo.SetUserProperty("VelnotoAxisY_Z", cs.AxisY.Z);
            mo.SetUserProperty("VelnotoOrigin_X", cs.Origin.X);
            mo.SetUserProperty("VelnotoOrigin_Y", cs.Origin.Y);
            mo.SetUserProperty("VelnotoOrigin_Z", cs.Origin.Z);
        }

        /// <summary>
        /// Writes the saved coordinates for objects that have an entry in initialOrigins, keyed by
        /// the upper-cased GUID. Other objects are left untouched. The list is read as origin XYZ,
        /// then X axis XYZ, then Y axis XYZ, so it needs at least nine entries.
        /// </summary>
        public static void StampPositionOrig(TSM.ModelObject mo)
        {
            if (initialOrigins.ContainsKey(mo.Identifier.GUID.ToString().ToUpper()))
            {
                List<double> coords = initialOrigins[mo.Identifier.GUID.ToString().ToUpper()];
                mo.SetUserProperty("VelnotoOrigin_X", coords[0]);
                mo.SetUserProperty("VelnotoOrigin_Y", coords[1]);
                mo.SetUserProperty("VelnotoOrigin_Z", coords[2]);
                mo.SetUserProperty("VelnotoAxisX_X", coords[3]);
                mo.SetUserProperty("VelnotoAxisX_Y", coords[4]);
                mo.SetUserProperty("VelnotoAxisX_Z", coords[5]);
                mo.SetUserProperty("VelnotoAxisY_X", coords[6]);
                mo.SetUserProperty("VelnotoAxisY_Y", coords[7]);
                mo.SetUserProperty("VelnotoAxisY_Z", coords[8]);
            }
        }
        public static void StampProperties(TSM.ModelObject mo)
        {
            // Dispatch uses the exact runtime type name. A type whose name isn't listed gets no
            // property stamp. Weld and PolygonWeld share one handler.
            string type = mo.GetType().Name;
            switch (type)
            {
                case "Beam":
                    StampBeam(mo as TSM.Beam);
                    break;
                case "ContourPlate":
                    StampContourPlate(mo as TSM.ContourPlate);
                    break;
                case "BoltArray":
                    StampBoltArray(mo as TSM.BoltArray);
                    break;
                case "BoltXYList":
                    StampBoltXY(mo as TSM.BoltXYList);
                    break;
                case "Weld":
                case "PolygonWeld":
                    StampWeld(mo as TSM.BaseWeld);
                    break;
                case "BooleanPart":
                    StampBooleanPart(mo as TSM.BooleanPart);
                    break;
            }
        }

        /// <summary>
        /// Records the profile and material strings so they can be compared later and cleared by
        /// UnStampBeam.
        /// </summary>
        public static void StampBeam(TSM.Part beam)
        {
            beam.SetUserProperty("VelnotoProfile", beam.Profile.ProfileString);
            beam.SetUserProperty("VelnotoMaterial", beam.Material.MaterialString);
        }

        public static void StampContourPlate(TSM.ContourPlate plate)
        {
            // Writes a version marker, then one attribute set per contour point index. Example:
            // point 2 writes VelnotoCPoint2X, VelnotoCPoint2Y and VelnotoCPoint2Z, plus CT, CX,
            // CY, CZ1 and CZ2 when it has a chamfer.
            plate.SetUserProperty("VelnotoVer", 1);
            plate.SetUserProperty("VelnotoProfile", plate.Profile.ProfileString);
            plate.SetUserProperty("VelnotoMaterial", plate.Material.MaterialString);

            for (int i = 0; i < plate.Contour.ContourPoints.Count; ++i)
            {
                ContourPoint cp = plate.Contour.ContourPoints[i] as ContourPoint;
                plate.SetUserProperty("VelnotoCPoint" + i + "X", cp.X);
                plate.SetUserProperty("VelnotoCPoint" + i + "Y", cp.Y);
                plate.SetUserProperty("VelnotoCPoint" + i + "Z", cp.Z);

                Chamfer chamfer = cp.Chamfer;
                if (chamfer != null)
                {
                    plate.SetUserProperty("VelnotoCPoint" + i + "CT", chamfer.Type.ToString());
                    plate.SetUserProperty("VelnotoCPoint" + i + "CX", chamfer.X);
                    plate.SetUserProperty("VelnotoCPoint" + i + "CY", chamfer.Y);
                    plate.SetUserProperty("VelnotoCPoint" + i + "CZ1", chamfer.DZ1);
                    plate.SetUserProperty("VelnotoCPoint" + i + "CZ2", chamfer.DZ2);
                }
            }
        }

        public static void StampBoltArray(TSM.BoltArray bolts)
        {
            // The X distance count is stored as rows, and the first X distance as row spacing,
            // only when the count exceeds one. Example: three X distances give VelnotoRows 3 and
            // VelnotoRowSpacing = GetBoltDistX(0). Columns follow the same pattern with the Y
            // distances, and StampBolt then stamps the shared bolt data.
            bolts.SetUserProperty("VelnotoRows", bolts.GetBoltDistXCount());
            if (bolts.GetBoltDistXCount() > 1)
            {
                bolts.SetUserProperty("VelnotoRowSpacing", bolts.GetBoltDistX(0));
            }
            bolts.SetUserProperty("VelnotoColumns", bolts.GetBoltDistYCount());
            if (bolts.GetBoltDistYCount() > 1)
            {
                bolts.SetUserProperty("VelnotoColumnSpacing", bolts.GetBoltDistY(0));
            }
            StampBolt(bolts);
        }

        public static void StampBoltXY(TSM.BoltXYList bolts)
        {
            // Uses the same row and column rules as StampBoltArray, applied to an XY bolt list,
            // and finishes through StampBolt.
            bolts.SetUserProperty("VelnotoRows", bolts.GetBoltDistXCount());
            if (bolts.GetBoltDistXCount() > 1)
            {
                bolts.SetUserProperty("VelnotoRowSpacing", bolts.GetBoltDistX(0));
            }
            bolts.SetUserProperty("VelnotoColumns", bolts.GetBoltDistYCount());
            if (bolts.GetBoltDistYCount() > 1)
            {
                bolts.SetUserProperty("VelnotoColumnSpacing", bolts.GetBoltDistY(0));
            }
            StampBolt(bolts);
        }
    }
}
