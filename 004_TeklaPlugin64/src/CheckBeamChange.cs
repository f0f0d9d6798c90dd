/*
 * Compares the live model against a stored JSON description of beams and collects the GUIDs of
 * parts whose profile, material, placement, flag properties or, for main beams, stored end forces
 * no longer match. Unchanged beams have their nine stored coordinate values cached by GUID. The
 * other methods are helpers around this check: switching the work plane to global and back,
 * testing whether secondary beams lie within a main beam's length, comparing with a tolerance,
 * naming connection types, classifying parts as columns by name, and reverting or deleting
 * connections by clearing user properties. State is shared through the class's static fields, and
 * SetGlobalPlane must be called before SetOriginalPlane for the restore to do anything.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Management;
using System.Text;
using System.Globalization;

using Tekla.Structures.Model;
using Tekla.Structures.Model.UI;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Filtering;
using Tekla.Structures.Filtering.Categories;

using Velnoto.json;

namespace Velnoto
{
    public partial class Velnoto
    {

        /// <summary>
        /// Saves the current plane in the shared originalPlane field, then installs a default
        /// TransformationPlane, which is the global system. Calling it twice before a restore
        /// overwrites the saved plane with the global one, so the first plane is lost.
        /// </summary>
        public static void SetGlobalPlane(Model model)
        {
            originalPlane = model.GetWorkPlaneHandler().GetCurrentTransformationPlane();
            TransformationPlane t = new TransformationPlane();
            model.GetWorkPlaneHandler().SetCurrentTransformationPlane(t);
        }
        public static void SetOriginalPlane(Model model)
        {
            // The saved plane is restored only once: it is cleared afterwards, so a second call
            // without a new SetGlobalPlane leaves the current plane untouched.
            if (originalPlane != null)
            {
                model.GetWorkPlaneHandler().SetCurrentTransformationPlane(originalPlane);
            }
            originalPlane = null;
        }



        /// <summary>
        /// Both result collections are rebuilt on every call. Each named entry of beamsObj goes
        /// through a chain of checks, and the first mismatch adds its GUID to ModifiedBeams and
        /// moves to the next entry. Only entries that pass every check reach initialOrigins. A
        /// VelnotoException is thrown if beamsObj is null, if a GUID does not resolve to a Part, or
        /// if the part cannot be selected.
        /// </summary>
        public static void CheckAllBeamChanged(JsonNamedValue beamsObj, int sessionId)
        {
            // The collections are reset before the null check, so a thrown exception still leaves
            // them empty rather than holding results from a previous call.
            initialOrigins = new Dictionary<string, List<double>>();
            ModifiedBeams = new HashSet<string>();

            if (beamsObj == null)
            {
                throw new VelnotoException();
            }
            foreach (var beamObj in beamsObj.GetObjectList())
            {
                // The null-conditional read gives a null GUID for a null entry, and that null is
                // added to the HashSet as a modified beam.
                String guid = beamObj?.sName;

                if (beamObj == null)
                {
                    ModifiedBeams.Add(guid);
                    continue;
                }

                model.SelectModelObject(model.GetIdentifierByGUID(guid));
                // The "as Part" cast yields null for any resolved object that is not a Part, which
                // leads to the exception below.
                Part beam = model.SelectModelObject(model.GetIdentifierByGUID(guid)) as Part;

                if (beam == null)
                {
                    String.Format(CultureInfo.InvariantCulture,
                       "Secondary beam with GUID = {0} is not a part.", guid);
                    throw new VelnotoException();
                }
                if (!beam.Select())
                {
                    String.Format(CultureInfo.InvariantCulture,
                       "Secondary beam with GUID = {0} was missing.", guid);
                    throw new VelnotoException();
                }

                // Profile and material are compared as exact, case-sensitive strings, with no
                // tolerance.
                if (beamObj.GetString("part_profile") != beam.Profile.ProfileString)
                {
                    ModifiedBeams.Add(guid);
                    continue;
                }

                if (beamObj.GetString("part_material") != beam.Material.MaterialString)
                {
                    ModifiedBeams.Add(guid);
                    continue;
                }

                CoordinateSystem secBeamCoord = beam.GetCoordinateSystem();

                // Positional tolerance is the stored max_offset plus defaultMaxErr. For example, a
                // max_offset of 5 lets each origin coordinate differ by up to 5 plus
                // defaultMaxErr. The axis components further down use defaultMaxErr alone.
                double maxOff = beamObj.GetDouble("max_offset");
                maxOff += defaultMaxErr;

                // For column, we need to account the point to be consistent
                if (IsColumnType(beam))
                {
                    // Each stored contour point must match one of the live points after the live
                    // point is shifted by vecDiff, which is the origin minus the first contour
                    // point. For example, with origin (100,0,0) and first point (0,0,0), a live
                    // point (50,20,0) is compared as (150,20,0).
                    if (beam is ContourPlate plate)
                    {
                        var pointArr = beamObj.GetList("ContourPoints");
                        ArrayList plateCont = plate.Contour.ContourPoints;

                        // get "0" point
                        ContourPoint cp0 = (ContourPoint)plateCont[0];
                        Point cp0_pt = new Point(cp0.X, cp0.Y, cp0.Z);
                        Vector vecDiff = new Vector(secBeamCoord.Origin - cp0_pt);

                        // Every stored point is checked against whatever live points are still
                        // left, so the order of the stored points decides which live point each
                        // one consumes.
                        foreach (var pointValue in pointArr)
                        {
                            bool holeFound = false;
                            foreach (ContourPoint cp in plateCont)
                            {
                                if (Equal(pointValue.GetDouble("x"), cp.X + vecDiff.X, maxOff)
                                  && Equal(pointValue.GetDouble("y"), cp.Y + vecDiff.Y, maxOff)
                                  && Equal(pointValue.GetDouble("z"), cp.Z + vecDiff.Z, maxOff))
                                {
                                    holeFound = true;
                                    // A matched point is removed so one live point cannot satisfy
                                    // two stored points. The removal is safe only because break
                                    // leaves the enumeration at once; changing an ArrayList and
                                    // then continuing its foreach throws
                                    // InvalidOperationException.
                                    plateCont.Remove(cp);
                                    break;
                                }
                            }
                            // An unmatched point adds the GUID but does not skip to the next
                            // entry, so the remaining checks still run for this plate. The HashSet
                            // keeps a single entry even if several points miss.
                            if (!holeFound)
                            {
                                ModifiedBeams.Add(guid);
                            }
                        }
                    }
                    else if (secBeamCoord.AxisX.Z < 0)
                    {
                        secBeamCoord.Origin += secBeamCoord.AxisX;
                        secBeamCoord.AxisX *= -1;
                    }
                }

                // All coordinate system values are saved in here to avoid repetitive reading.
                List<double> origins = new List<double>();

                // The list receives the stored values, not the live ones, in the order origin
                // X/Y/Z, AxisX X/Y/Z, AxisY X/Y/Z. It only becomes complete when all nine checks
                // pass.
                double localValue = beamObj.GetDouble("cs_originx");
                if (!Equal(localValue, secBeamCoord.Origin.X, maxOff))
                {
                    ModifiedBeams.Add(guid);
                    continue;
                }
                origins.Add(localValue);
                localValue = beamObj.GetDouble("cs_originy");
                if (!Equal(localValue, secBeamCoord.Origin.Y, maxOff))
                {
                    ModifiedBeams.Add(guid);
                    continue;
                }

                origins.Add(localValue);
                localValue = beamObj.GetDouble("cs_originz");

                if (!Equal(localValue, secBeamCoord.Origin.Z, maxOff))
                {
                    ModifiedBeams.Add(guid);
                    continue;
                }

                origins.Add(localValue);
                localValue = beamObj.GetDouble("cs_axisxx");

                // Axis components are compared with defaultMaxErr only; max_offset widens the
                // origin checks and nothing else.
                if (!Equal(localValue, secBeamCoord.AxisX.X, defaultMaxErr))
                {
                    ModifiedBeams.Add(guid);
                    continue;
                }
                origins.Add(localValue);
                localValue = beamObj.GetDouble("cs_axisxy");

                if (!Equal(localValue, secBeamCoord.AxisX.Y, defaultMaxErr))
                {
                    ModifiedBeams.Add(guid);
                    continue;
                }

                origins.Add(localValue);
                localValue = beamObj.GetDouble("cs_axisxz");

                if (!Equal(localValue, secBeamCoord.AxisX.Z, defaultMaxErr))
                {
                    ModifiedBeams.Add(guid);
                    continue;
                }

                origins.Add(localValue);
                localValue = beamObj.GetDouble("cs_axisyx");

                if (!Equal(localValue, secBeamCoord.AxisY.X, defaultMaxErr))
                {
                    ModifiedBeams.Add(guid);
                    continue;
                }

                origins.Add(localValue);
                localValue = beamObj.GetDouble("cs_axisyy");

                if (!Equal(localValue, secBeamCoord.AxisY.Y, defaultMaxErr))
                {
                    ModifiedBeams.Add(guid);
                    continue;
                }

                origins.Add(localValue);
                localValue = beamObj.GetDouble("cs_axisyz");

                if (!Equal(localValue, secBeamCoord.AxisY.Z, defaultMaxErr))
                {
                    ModifiedBeams.Add(guid);
                    continue;
                }

                origins.Add(localValue);
                // The stored flag is mapped to three states: true gives 1, false gives 0, and
                // missing gives -1. A live value of int.MinValue is also treated as -1, so a flag
                // missing on both sides still compares equal.
                bool? concToppNullable = beamObj.GetBool("orig_iswithconcretetopping", (bool?)null);
                int concToppVal = -1;
                if (concToppNullable == true) concToppVal = 1;
                else if (concToppNullable == false) concToppVal = 0;

                int tmpVal = -1;
                beam.GetUserProperty("VelnotoConcTopp", ref tmpVal);
                if (tmpVal == int.MinValue) tmpVal = -1;
                // Equal on two ints converts both to double and applies the default tolerance.
                if (!Equal(concToppVal, tmpVal))
                {
                    ModifiedBeams.Add(guid);
                    continue;
                }

                bool? galvNullable = beamObj.GetBool("VelnotoGalvanizedUsed", (bool?)null);
                int galvVal = -1;
                if (galvNullable == true) galvVal = 1;
                else if (galvNullable == false) galvVal = 0;

                tmpVal = -1;
                beam.GetUserProperty("VelnotoGalvanized", ref tmpVal);
                if (tmpVal == int.MinValue) tmpVal = -1;
                if (!Equal(galvVal, tmpVal))
                {
                    ModifiedBeams.Add(guid);
                    continue;
                }

                // Unlike the two flags above, only true maps to a value (0). Both false and
                // missing give -1, so the EXISTING property must read -1 or int.MinValue unless
                // the stored flag is true.
                bool? existUsedNullable = beamObj.GetBool("IsExistingUsed", (bool?)null);
                int existUsedVal = -1;
                if (existUsedNullable == true) existUsedVal = 0;

                tmpVal = -1;
                beam.GetUserProperty("EXISTING", ref tmpVal);
                if (tmpVal == int.MinValue) tmpVal = -1;
                if (!Equal(existUsedVal, tmpVal))
                {
                    ModifiedBeams.Add(guid);
                    continue;
                }


                // Force checks run only for GUIDs listed in mainBeams and only when sessionId is
                // at least the given threshold. Each stored force defaults to 0.0 when absent.
                if (mainBeams.Contains(guid) && sessionId >= 237168)
                {
                    // compare stored force information
                    localValue = beamObj.GetDouble("orig_end1_vshear", 0.0);
                    // int.MinValue serves as the "not set" sentinel for the double property and is
                    // mapped to 0, so a force missing on both sides compares equal. For example,
                    // stored 0.0 against an unset shear1 passes.
                    double beamVal = int.MinValue;
                    beam.GetUserProperty("shear1", ref beamVal);
                    if (beamVal == int.MinValue) beamVal = 0;
                    if (!Equal(localValue, beamVal))
                    {
                        ModifiedBeams.Add(guid);
                        continue;
                    }

                    localValue = beamObj.GetDouble("orig_end1_taxial", 0.0);
                    beamVal = int.MinValue;
                    beam.GetUserProperty("axial1", ref beamVal);
                    if (beamVal == int.MinValue) beamVal = 0;
                    if (!Equal(localValue, beamVal))
                    {
                        ModifiedBeams.Add(guid);
                        continue;
                    }

                    localValue = beamObj.GetDouble("orig_end1_caxial", 0.0);
                    beamVal = int.MinValue;
                    beam.GetUserProperty("axialcomp1", ref beamVal);
                    if (beamVal == int.MinValue) beamVal = 0;
                    if (!Equal(localValue, beamVal))
                    {
                        ModifiedBeams.Add(guid);
                        continue;
                    }

                    localValue = beamObj.GetDouble("orig_end1_hshear", 0.0);
                    beamVal = int.MinValue;
                    beam.GetUserProperty("shearZ1", ref beamVal);
                    if (beamVal == int.MinValue) beamVal = 0;
                    if (!Equal(localValue, beamVal))
                    {
                        ModifiedBeams.Add(guid);
                        continue;
                    }

                    localValue = beamObj.GetDouble("orig_end1_momentxx", 0.0);
                    beamVal = int.MinValue;
                    beam.GetUserProperty("moment1", ref beamVal);
                    if (beamVal == int.MinValue) beamVal = 0;
                    if (!Equal(localValue, beamVal))
                    {
                        ModifiedBeams.Add(guid);
                        continue;
                    }

                    localValue = beamObj.GetDouble("orig_end1_momentyy", 0.0);
                    beamVal = int.MinValue;
                    beam.GetUserProperty("momentY1", ref beamVal);
                    if (beamVal == int.MinValue) beamVal = 0;
                    if (!Equal(localValue, beamVal))
                    {
                        ModifiedBeams.Add(guid);
                        continue;
                    }

                    localValue = beamObj.GetDouble("orig_end1_torsion", 0.0);
                    beamVal = int.MinValue;
                    beam.GetUserProperty("torsion1", ref beamVal);
                    if (beamVal == int.MinValue) beamVal = 0;
                    if (!Equal(localValue, beamVal))
                    {
                        ModifiedBeams.Add(guid);
                        continue;
                    }

                    // Any casing of "YES" maps to 0 and every other value, including null, maps to
                    // -1. The START_MOMENT_CONN property uses the same -1 for unset.
                    string connVal = beamObj.GetString("orig_end1_moment_connection_symbol");
                    int connIntVal = -1;
                    if (connVal != null && connVal.ToUpper() == "YES") connIntVal = 0;

                    tmpVal = int.MinValue;
                    beam.GetUserProperty("START_MOMENT_CONN", ref tmpVal);
                    if (tmpVal == int.MinValue) tmpVal = -1;
                    if (!Equal(connIntVal, tmpVal))
                    {
                        ModifiedBeams.Add(guid);
                        continue;
                    }

                    // End 2 repeats the end 1 checks field for field, using the properties
                    // suffixed with 2.
                    localValue = beamObj.GetDouble("orig_end2_vshear", 0.0);
                    beamVal = int.MinValue;
                    beam.GetUserProperty("shear2", ref beamVal);
                    if (beamVal == int.MinValue) beamVal = 0;
                    if (!Equal(localValue, beamVal))
                    {
                        ModifiedBeams.Add(guid);
                        continue;
                    }

                    localValue = beamObj.GetDouble("orig_end2_taxial", 0.0);
                    beamVal = int.MinValue;
                    beam.GetUserProperty("axial2", ref beamVal);
                    if (beamVal == int.MinValue) beamVal = 0;
                    if (!Equal(localValue, beamVal))
                    {
                        ModifiedBeams.Add(guid);
                        continue;
                    }
                    localValue = beamObj.GetDouble("orig_end2_caxial", 0.0);
                    beamVal = int.MinValue;
                    beam.GetUserProperty("axialcomp2", ref beamVal);
                    if (beamVal == int.MinValue) beamVal = 0;
                    if (!Equal(localValue, beamVal))
                    {
                        ModifiedBeams.Add(guid);
                        continue;
                    }

                    localValue = beamObj.GetDouble("orig_end2_hshear", 0.0);
                    beamVal = int.MinValue;
                    beam.GetUserProperty("shearZ2", ref beamVal);
                    if (beamVal == int.MinValue) beamVal = 0;
                    if (!Equal(localValue, beamVal))
                    {
                        ModifiedBeams.Add(guid);
                        continue;
                    }

                    localValue = beamObj.GetDouble("orig_end2_momentxx", 0.0);
                    beamVal = int.MinValue;
                    beam.GetUserProperty("moment2", ref beamVal);
                    if (beamVal == int.MinValue) beamVal = 0;
                    if (!Equal(localValue, beamVal))
                    {
                        ModifiedBeams.Add(guid);
                        continue;
                    }

                    localValue = beamObj.GetDouble("orig_end2_momentyy", 0.0);
                    beamVal = int.MinValue;
                    beam.GetUserProperty("momentY2", ref beamVal);
                    if (beamVal == int.MinValue) beamVal = 0;
                    if (!Equal(localValue, beamVal))
                    {
                        ModifiedBeams.Add(guid);
                        continue;
                    }

                    localValue = beamObj.GetDouble("orig_end2_torsion", 0.0);
                    beamVal = int.MinValue;
                    beam.GetUserProperty("torsion2", ref beamVal);
                    if (beamVal == int.MinValue) beamVal = 0;
                    if (!Equal(localValue, beamVal))
                    {
                        ModifiedBeams.Add(guid);
                        continue;
                    }

                    connVal = beamObj.GetString("orig_end2_moment_connection_symbol");
                    connIntVal = -1;
                    if (connVal != null && connVal.ToUpper() == "YES") connIntVal = 0;

                    tmpVal = int.MinValue;
                    beam.GetUserProperty("END_MOMENT_CONN", ref tmpVal);
                    if (tmpVal == int.MinValue) tmpVal = -1;
                    if (!Equal(connIntVal, tmpVal))
                    {
                        ModifiedBeams.Add(guid);
                        continue;
                    }
                }

                // Dictionary.Add throws ArgumentException if the same GUID passes every check
                // twice in one call.
                initialOrigins.Add(guid, origins);
            }
        }


        /// <summary>
        /// Returns the GUID of the first secondary beam whose nearer end falls outside the X extent
        /// of the main beam's centerline, measured in the main beam's local plane. It returns an
        /// empty string when none does, when beam is null, when beam is a contour plate or has a
        /// plate profile, or when any exception occurs.
        /// </summary>
        public static string CheckBeamsCollide(Tekla.Structures.Model.Model model, Part beam, ArrayList secBeams)
        {
            var tmpStr = string.Empty;


            if (beam != null)
            {
                if (beam is ContourPlate)
                {
                    return tmpStr;
                }

                var profileString = beam.Profile.ProfileString;
                // The profile is looked up in the library first and, if the library reports it as
                // unknown, as a parametric profile.
                var libraryItem = new Tekla.Structures.Catalogs.LibraryProfileItem();
                libraryItem.Select(profileString);
                Tekla.Structures.Catalogs.ProfileItem profileItem = libraryItem;
                if (profileItem.ProfileItemType == Tekla.Structures.Catalogs.ProfileItem.ProfileItemTypeEnum.PROFILE_UNKNOWN)
                {
                    var parametricItem = new Tekla.Structures.Catalogs.ParametricProfileItem();
                    parametricItem.Select(profileString);
                    profileItem = parametricItem;
                }

                //skip coordinate check for plate profiles
                if (profileItem.ProfileItemType == Tekla.Structures.Catalogs.ProfileItem.ProfileItemTypeEnum.PROFILE_PL)
                {
                    return tmpStr;
                }

                //cache plane and switch to one where main beam x-coord lies horizontally
                var wph = model.GetWorkPlaneHandler();
                // The current plane is captured before the try block, so the finally block
                // restores it on every path out, including the early return from inside the loop.
                var currPlane = wph.GetCurrentTransformationPlane();

                try
                {
                    // Working in the main beam's own coordinate system makes its centerline run
                    // along local X, so a single X range describes its length.
                    var plane = new TransformationPlane(beam.GetCoordinateSystem());
                    wph.SetCurrentTransformationPlane(plane);

                    beam.GetSolid(Solid.SolidCreationTypeEnum.HIGH_ACCURACY); //force TSM to update main beam coordinate system
                    var cl = beam.GetCenterLine(true);
                    var centerline = new LineSegment(cl[0] as Point, cl[1] as Point);

                    // The typed foreach casts each element to Beam; any other element throws
                    // InvalidCastException, which the catch turns into an empty result.
                    foreach (Beam b in secBeams)
                    {
                        var secBeamSys = b.GetCoordinateSystem();
                        var secBeamReference = secBeamSys.Origin;

                        // Whichever of the secondary beam's origin or origin + AxisX lies closer
                        // to the main centerline is used, which picks the end nearer the main
                        // beam.
                        if (Distance.PointToLineSegment(secBeamReference, centerline) >
                            Distance.PointToLineSegment(secBeamSys.Origin + secBeamSys.AxisX, centerline))
                        {
                            secBeamReference = secBeamSys.Origin + secBeamSys.AxisX;
                        }

                        // Values are rounded to two decimals before comparing. With a centerline
                        // spanning X 0 to 6000, a reference at 6000.004 rounds to 6000.00 and
                        // counts as inside, while 6000.01 counts as outside and returns that
                        // beam's GUID.
                        if (Math.Round(secBeamReference.X, 2) < Math.Round(Math.Min(centerline.Point1.X, centerline.Point2.X), 2) ||
                            Math.Round(secBeamReference.X, 2) > Math.Round(Math.Max(centerline.Point1.X, centerline.Point2.X), 2))
                        {
                            GetGUID(beam);
                            tmpStr = GetGUID(b);
                            return tmpStr;
                        }
                    }
                }
                catch
                {
                    //couldn't test, let things keep going and fail in some other way if there is a problem
                    return tmpStr;
                }
                finally
                {
                    wph.SetCurrentTransformationPlane(currPlane);
                }
            }

            return tmpStr;
        }


        /// <summary>
        /// The tolerance bound is inclusive, and the default is defaultMaxErr. For example,
        /// Equal(10.0, 10.5, 0.5) is true, while Equal(10.0, 10.6, 0.5) is false.
        /// </summary>
        public static bool Equal(double in1, double in2, double errfactor = Velnoto.defaultMaxErr)
        {
            return Math.Abs(in1 - in2) <= errfactor;
        }


        /// <summary>
        /// connectingArea is consulted only for BEAM_TO_BEAM and BEAM_TO_COLUMN. All matches are
        /// exact and case-sensitive, and a null or unlisted subGroupType falls to "Unknown". For
        /// example, ("BEAM_TO_COLUMN", "FLANGE_TOP") gives "Beam to Column Flange".
        /// </summary>
        public static String GetConnType(String subGroupType, String connectingArea)
        {
            switch (subGroupType)
            {
                case "BEAM_TO_BEAM":
                    switch (connectingArea)
                    {
                        case "HSS": return "Beam to HSS Beam";
                        case "SPLICE": return "Beam Splice";
                        default: return "Beam to Beam";
                    }
                case "BEAM_TO_COLUMN":
                    switch (connectingArea)
                    {
                        case "WEB":
                        case "WEB_TOP":
                        case "WEB_BOTTOM":
                            return "Beam to Column Web";
                        case "FLANGE":
                        case "FLANGE_TOP":
                        case "FLANGE_BOTTOM":
                            return "Beam to Column Flange";
                        case "HSS":
                        case "HSS_TOP":
                        case "HSS_BOTTOM":
                            return "Beam to HSS Column";
                        default: return "Beam to Column";
                    }
                case "BEAM_SPLICE": return "Beam Splice";
                case "COLUMN_TO_BEAM": return "Column to Beam";
                case "BEAM_TO_EMBED": return "Beam to Embed Plate";
                case "COLUMN_SPLICE": return "Column Splice";
                case "VERTICAL_BRACING": return "Vertical Bracing";
                case "HORIZONTAL_BRACING": return "Horizontal Bracing";
                default: return "Unknown";
            }
        }

        /// <summary>
        /// Matching is by substring on the upper-cased name. For example, "VERT STRUT" and "STUB
        /// COL" are columns.
        /// </summary>
        public static bool IsColumnType(Part beam)
        {
            String[] keyWordArr = { "COLUMN", "POST", "HANGER", "VERT", "STUB" };
            String questStr = beam.Name.ToUpper();

            // This exclusion runs before the keyword scan, so "VERTICAL BRACE" returns false even
            // though it contains "VERT". Any V anywhere in the name triggers it together with
            // "BRACE".
            if (questStr.Contains("V") && questStr.Contains("BRACE"))
            {
                return false;
            }

            foreach(var key in  keyWordArr)
            {
                if (questStr.Contains(key))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The primary object is read before the connection is reverted and deleted, and is
        /// selected again afterwards. The Select result is ignored.
        /// </summary>
        public static void DeleteComponent(Connection comp, bool leaveforces = false)
        {
            var componentPart = comp.GetPrimaryObject(); //store so we can reselect it later
            RevertComponent(comp, leaveforces);
            comp.Delete();
            if (componentPart != null && componentPart.Select()) { }
        }

        /// <summary>
        /// The main beam is reverted first. Each secondary part is then cleaned using the
        /// connection's upper-cased GUID, and leaveforces is passed through unchanged.
        /// </summary>
        public static void RevertComponent(Connection comp, bool leaveforces = false)
        {
            var compGUID = GetGUID(comp);

            var mainBeam = comp.GetPrimaryObject();
            //Unstamp main beam only when it does not have another component
            if (mainBeam != null)
            {
                var mainBeamPart = mainBeam as Part;
                if (mainBeamPart != null) RevertMainBeam(mainBeamPart);
            }

            // The typed foreach casts each secondary object to Part; an element of another type
            // throws InvalidCastException.
            foreach (Part secPart in comp.GetSecondaryObjects())
            {
                if (secPart != null)
                {
                    CleanBeam(comp.Identifier.GUID.ToString().ToUpper(), secPart, leaveforces);
                }
            }

        }

        /// <summary>
        /// Reads the two stored component GUIDs from the beam and walks its components. If any
        /// VelnotoConnection on the beam matches neither GUID, the method returns without changing
        /// anything. Otherwise it clears four integer properties, and it unstamps the beam only
        /// when no VelnotoConnection matched at all.
        /// </summary>
        public static void RevertMainBeam(Part beam)
        {
            // code flow:
            // identify the beam's references in its component GUID properties
            // fetch beam's base components using GetComponents() call
            String beam1CompGUID = string.Empty;
            if (beam.GetUserProperty("Velnoto1CompGUID", ref beam1CompGUID))
            {
                beam1CompGUID.ToUpperInvariant();
            }

            String beam2CompGUID = string.Empty;
            if (beam.GetUserProperty("Velnoto2CompGUID", ref beam2CompGUID))
            {
                beam2CompGUID.ToUpperInvariant();
            }

            // for every component, if the key1/key2 saved in the beam's property is equal to the connection property-value, then continue
            // else if there is a match not found, indicate that there are more references, don't reset the columns and exit the function.
            ModelObjectEnumerator cmpls = beam.GetComponents();
            bool match1_2 = false;
            foreach (var cmp in cmpls)
            {
                var qComp = cmp as Connection;
                // Components that are not connections, or connections with any other name, are
                // skipped and do not affect the outcome.
                if (qComp != null && qComp.Name == "VelnotoConnection")
                {
                    String tmpCompGUID = GetGUID(qComp);
                    // The GUID comparison is exact and case-sensitive against the values stored in
                    // the beam's properties.
                    if (tmpCompGUID == beam1CompGUID || tmpCompGUID == beam2CompGUID)
                    {
                        match1_2 = true;
                    }
                    else
                    {
                        return;
                    }
                }
            }

            // This point is reached only when every VelnotoConnection found matches one of the two
            // stored GUIDs, or when there are none.
            ClearIntUDA(beam, "VelnotoSpandrelUsed");
            ClearIntUDA(beam, "VelnotoConcToppUsed");
            ClearIntUDA(beam, "VelnotoGalvanizedUsed");
            ClearIntUDA(beam, "VelnotoExistingUsed");

            if (!match1_2)
            {
                UnStampBeam(beam);
            }
        }
    }


}
