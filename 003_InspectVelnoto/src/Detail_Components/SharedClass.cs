/*
 * Detects how connection components and their beams, plates, bolts, welds and boolean cuts have
 * drifted from values stamped earlier into Velnoto-prefixed user-defined attributes (UDAs), and
 * queues UDA edits that revert or remove those stamps. Most members are static and share the
 * static model field, so the constructor, Reset or GetComponent must set it before other helpers
 * run. Each check reads a stamp, compares it with the live property, usually within a tolerance,
 * and returns two strings: a compact change key and a readable log text, where an empty key means
 * nothing changed. UDA writes are not made on the object here: SetUDA and the Clear*UDA helpers
 * append UDAmod entries to SharedClass.udaList. Shared sets in SharedClass collect checked part
 * GUIDs, connections to delete and components to reengineer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using Tekla.Structures;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using InspectVelnoto;
using Point = Tekla.Structures.Geometry3d.Point;
using Line = Tekla.Structures.Geometry3d.Line;
namespace SharedClass
{
    /// <summary>
    /// Creating an instance assigns the static model and iPapaPID, so a second instance replaces
    /// the connection that every static helper uses.
    /// </summary>
    public class ModelHandler
    {
        /// <summary>
        /// Tolerance used by ValueChanged, ValueChangedStringDouble and the contour plate plane
        /// test; a difference of exactly 0.1 or less counts as unchanged.
        /// </summary>
        const double MAX_ROUNDING = 0.1;
        /// <summary>
        /// Default tolerance for Equal and the fallback when VelnotoMaxOffset is missing; because
        /// Equal uses strict less-than, 3.0 and 3.9 are equal but 3.0 and 4.0 are not.
        /// </summary>
        const double NOT_EQUAL = 1;

        /// <summary>
        /// Filled by SetMacros with the full file path of the generated script; stays empty when
        /// the macro directory cannot be resolved or written.
        /// </summary>
        public static string explodeMacroPath = string.Empty;
        public static string undoMacroPath = string.Empty;
        public static string redoMacroPath = string.Empty;

        public const string FilterName = "VelnotoComponents";
        public static uint iPapaPID = 0;
        /// <summary>
        /// Shared connection read by every static helper; assigned by the constructor and by Reset,
        /// and created on demand by GetComponent when still null.
        /// </summary>
        public static Model model = null;
        static ProjectInfo _projectInfo = null;
        /// <summary>
        /// Fetched on the first read and cached; it stays null while the model is disconnected and
        /// is fetched again after Reset clears it. model must be assigned before the first read.
        /// </summary>
        public static ProjectInfo projectInfo { get { if (_projectInfo == null && model.GetConnectionStatus()) { _projectInfo = model.GetProjectInfo(); } return _projectInfo; } set { _projectInfo = value; } }
        /// <summary>
        /// Holds the work plane saved by SetGlobalPlane until SetOriginalPlane puts it back and
        /// clears it.
        /// </summary>
        public static TransformationPlane originalPlane;
        public static int iCurrentCommit = 0;
        public static int iLastCommit = 0;

        /// <summary>
        /// Opens a new model connection and generates the macro scripts only when that connection
        /// is live; a disconnected start leaves the three macro paths empty.
        /// </summary>
        public ModelHandler(uint papaPID)
        {
            iPapaPID = papaPID;
            model = new Tekla.Structures.Model.Model();
            if (!model.GetConnectionStatus()) return;
            SetMacros();
        }
        /// <summary>
        /// Drops the cached project info and commit counters and opens a fresh Model, returning its
        /// connection status. Macros are not regenerated here, so paths from an earlier successful
        /// construction keep their values.
        /// </summary>
        public bool Reset()
        {
            _projectInfo = null;
            iCurrentCommit = 0;
            iLastCommit = 0;
            model = new Tekla.Structures.Model.Model();
            if (!model.GetConnectionStatus())
                return false;
            return true;
        }
        public bool CheckConnection()
        {
            return model.GetConnectionStatus();
        }

        /// <summary>
        /// Makes sure three one-line scripts, for exploding selected joints, undo and redo, exist
        /// in the modeling subfolder of the first macro directory, and records their paths.
        /// Existing files are left untouched. Any exception is swallowed, so paths set before the
        /// failure keep their new values and later ones keep their old values.
        /// </summary>
        public static void SetMacros()
        {
            string macroDir = null;

            string explodeFileName = "VelnotoExplode.cs";
            string undoFileName = "VelnotoUndo.cs";
            string redoFileName = "VelnotoRedo.cs";

            try
            {
                // A false return or an empty value is turned into an exception so the catch below
                // abandons the whole setup instead of writing into an unknown location.
                if (!TeklaStructuresSettings.GetAdvancedOption("XS_MACRO_DIRECTORY", ref macroDir) || string.IsNullOrEmpty(macroDir))
                    throw new Exception("Could not get the macro directory for TeklaStructures.");

                // The setting may list several directories separated by semicolons; only the first
                // entry is used, e.g. for "A;B" the scripts go under A.
                macroDir = macroDir.Split(';')[0];
                // The trailing separator makes the combined value a folder path, to which the
                // later Path.Combine calls append each file name.
                macroDir = Path.Combine(macroDir, @"modeling\");

                // The modeling subfolder is created when missing so that the file writes below do
                // not fail.
                if (!Directory.Exists(macroDir))
                    Directory.CreateDirectory(macroDir);

                // Explode
                string explodeFullPath = Path.Combine(macroDir, explodeFileName);
                // Written only when absent, so an existing file, edited or not, is kept as it is.
                if (!File.Exists(explodeFullPath))
                {
                    // Verbatim string: each doubled quote becomes one quote in the written script,
                    // which makes a single callback to a UI command on the main frame.
                    string csContent = @"namespace Tekla.Technology.Akit.UserScript
{
    public class Script
    {
        public static void Run(Tekla.Technology.Akit.IScript akit)
        {
            akit.Callback(""acmd_explode_selected_joints"", """", ""main_frame"");
        }
    }
}";
                    File.WriteAllText(explodeFullPath, csContent);
                }
                // Recorded whether the file was created now or already existed.
                explodeMacroPath = explodeFullPath;

                // Undo
                string undoFullPath = Path.Combine(macroDir, undoFileName);
                // Same create-if-missing rule as the explode script, with the undo command.
                if (!File.Exists(undoFullPath))
                {
                    string csContent = @"namespace Tekla.Technology.Akit.UserScript
{
    public class Script
    {
        public static void Run(Tekla.Technology.Akit.IScript akit)
        {
            akit.Callback(""acmd_undo"", """", ""main_frame"");
        }
    }
}";
                    File.WriteAllText(undoFullPath, csContent);
                }
                // Set only after the undo file is confirmed or written; an exception before this
                // point leaves the previous value.
                undoMacroPath = undoFullPath;

                // Redo
                string redoFullPath = Path.Combine(macroDir, redoFileName);
                // Same create-if-missing rule, with the redo command.
                if (!File.Exists(redoFullPath))
                {
                    string csContent = @"namespace Tekla.Technology.Akit.UserScript
{
    public class Script
    {
        public static void Run(Tekla.Technology.Akit.IScript akit)
        {
            akit.Callback(""acmd_redo"", """", ""main_frame"");
        }
    }
}";
                    File.WriteAllText(redoFullPath, csContent);
                }
                redoMacroPath = redoFullPath;
            }
            catch { }
        }

        /// <summary>
        /// Saves the current work plane and switches to a default TransformationPlane, so
        /// coordinates read afterwards are in the global system. Pair each call with
        /// SetOriginalPlane; a second call before restoring overwrites the saved plane with the
        /// global one.
        /// </summary>
        public static void SetGlobalPlane()
        {
            // The current plane must be captured before the switch; after it, this call would
            // return the global plane.
            originalPlane = model.GetWorkPlaneHandler().GetCurrentTransformationPlane();

            TransformationPlane newWorkPlane = new TransformationPlane();
            model.GetWorkPlaneHandler().SetCurrentTransformationPlane(newWorkPlane);

        }

        /// <summary>
        /// Restores the saved plane when there is one and then clears it, so a repeated call
        /// changes nothing.
        /// </summary>
        public static void SetOriginalPlane()
        {
            if (originalPlane != null)
                model.GetWorkPlaneHandler().SetCurrentTransformationPlane(originalPlane);
            originalPlane = null;
        }

        /// <summary>
        /// Resolves a GUID to a model object; a null identifier or an ID of zero or less returns
        /// null without asking the model to select anything.
        /// </summary>
        public static ModelObject GetModelObject(string guid)
        {
            Tekla.Structures.Identifier id = model.GetIdentifierByGUID(guid);
            if (id == null || id.ID <= 0) return null;
            return model.SelectModelObject(id);
        }

        /// <summary>
        /// Returns a selected Connection for the GUID, or null when the GUID is null or empty,
        /// unknown, or Select fails. Unlike the other helpers it creates the model when null, so it
        /// also works before construction.
        /// </summary>
        public static Connection GetComponent(string guid)
        {
            if (!string.IsNullOrEmpty(guid))
            {
                if (model == null)
                {
                    model = new Model();
                }
                Tekla.Structures.Identifier id = model.GetIdentifierByGUID(guid);
                if (id == null || id.ID == 0)
                    return null;

                // A Connection holding only an Identifier is filled from the model by Select; a
                // false return means no connection could be read for that id, and null is
                // returned.
                Connection tempComp = new Connection();
                tempComp.Identifier = id;

                Connection comp = tempComp;
                if (comp.Select()) return comp;
            }
            return null;
        }

        /// <summary>
        /// Starts IxleVia.exe from the entry assembly's folder with the given arguments and does
        /// not wait for it to finish. Returns false when the file is missing or starting throws,
        /// true once the process has been started.
        /// </summary>
        public static bool DoImportExportMacro(string executable_args = "listener_export")
        {
            // CodeBase is a file URI, not a plain path, so it is converted below.
            string assembly_exe = System.Reflection.Assembly.GetEntryAssembly().GetName().CodeBase;
            // AbsolutePath gives the path part of the URI, but characters such as spaces are still
            // escaped.
            string fileLocation = new Uri(assembly_exe).AbsolutePath;
            // Only %20 is turned back into a space before the executable name is appended to the
            // folder.
            string executable = Path.Combine(new FileInfo(fileLocation).Directory.FullName.Replace("%20", " "), "IxleVia.exe");

            try
            {
                if (File.Exists(executable))
                {
                    Process.Start(executable, executable_args);
                }
                else return false;
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }


        public static int GetCurrCommit()
        {
            int cCommit = 0;

            return cCommit;
        }


        public static void GetCurrStamps()
        {
            iCurrentCommit = GetCurrCommit();
        }

        public static void SetCurrStamps()
        {
            iCurrentCommit = GetCurrCommit();
        }

        /// <summary>
        /// Commits pending model changes with s as the commit message; the returned 0 is a constant
        /// and says nothing about success.
        /// </summary>
        public static int Commit(string s)
        {
            model.CommitChanges(s);
            return 0;
        }

        /// <summary>
        /// Returns the object's GUID in upper case, or an empty string for null. Other methods
        /// compare this result with stored GUID strings using ordinal equality, so the upper case
        /// is what makes those comparisons match.
        /// </summary>
        public static string GetGUID(Tekla.Structures.Model.Object mo)
        {
            if (mo == null) return string.Empty;
            return model.GetGUIDByIdentifier(mo.Identifier).ToUpperInvariant();
        }
        /// <summary>
        /// Walks the component's VelnotoPart0, VelnotoPart1, ... attributes in order and returns
        /// true at the first stored part GUID that no longer resolves to an object with a positive
        /// ID. The walk stops at the first missing index, so with parts stored at 0, 1 and 3 only 0
        /// and 1 are checked. False when every listed part resolves or no VelnotoPart0 exists.
        /// </summary>
        public bool ComponentChanged(ModelObject component, Dictionary<string, bool> alreadyCheckedComps, bool logchanges)
        {
            string guid = GetGUID(component);
            int iPartIndex = 0;
            string connPartGUID = string.Empty;

            while (component.GetUserProperty("VelnotoPart" + iPartIndex, ref connPartGUID))
            {
                Tekla.Structures.Identifier id = model.GetIdentifierByGUID(connPartGUID);
                if (id == null || id.ID <= 0)
                    return true;
                iPartIndex++;
            }
            return false;
        }
        /// <summary>
        /// Runs SharedClass.CheckUserPropsChanged on the primary beam, each secondary Beam and its
        /// booleans, and each child of the component, appending findings to localString and adding
        /// every visited GUID to SharedClass.partsChecked. When the primary object is not a Beam,
        /// for example a ContourPlate, nothing at all is checked.
        /// </summary>
        public void ComponentBeamsChanged(Connection component, Dictionary<string, bool> alreadyCheckedComps, bool logchanges, ref string localString)
        {
            Beam primary = component.GetPrimaryObject() as Beam;
            if (primary != null)
            {
                SharedClass.CheckUserPropsChanged(primary, alreadyCheckedComps, logchanges, ref localString);
                SharedClass.partsChecked.Add(GetGUID(primary));
                // Secondaries that are not Beam objects are skipped together with their booleans.
                foreach (var part in component.GetSecondaryObjects())
                {
                    Beam beam = part as Beam;
                    if (beam != null)
                    {
                        SharedClass.CheckUserPropsChanged(beam, alreadyCheckedComps, logchanges, ref localString);
                        SharedClass.partsChecked.Add(GetGUID(beam));

                        // Booleans attached to each secondary beam are checked too, so edits to
                        // its cuts are reported alongside the beam.
                        ModelObjectEnumerator mo = beam.GetBooleans();
                        while (mo.MoveNext())
                        {
                            SharedClass.CheckUserPropsChanged(mo.Current, alreadyCheckedComps, logchanges, ref localString);
                            SharedClass.partsChecked.Add(GetGUID(mo.Current));
                        }
                    }
                }
                // Children of the component, such as its plates, bolts and welds, are checked
                // after all secondaries.
                ModelObjectEnumerator children = component.GetChildren();
                while (children.MoveNext())
                {
                    SharedClass.CheckUserPropsChanged(children.Current, alreadyCheckedComps, logchanges, ref localString);
                    SharedClass.partsChecked.Add(GetGUID(children.Current));
                }
            }
        }

        /// <summary>
        /// Decides whether the connection sits far enough from both ends of its main beam. In the
        /// main beam's local system the connection origin must exceed the left bolt reach plus a
        /// margin, and the beam length minus the origin must exceed the right bolt reach plus the
        /// margin. The margin is 101.6, or 508 when a secondary carries a stamped moment of at
        /// least 0.01 for this connection. Returns false for a non-Beam primary or on any
        /// exception, and restores the work plane it changed.
        /// </summary>
        public bool SetComponentQuar(Connection conn)
        {
            double setBolt = 101.6;
            // Largest distance along local X that a bolt-line edge reaches to the left of the
            // connection origin.
            double maxLBolt = 0; //**If bolts goes past web on left
            // Largest distance along local X that a bolt-line edge reaches to the right of the
            // connection origin.
            double maxRBolt = 0; //**if bolts goes past web on right

            Beam mainmo = conn.GetPrimaryObject() as Beam;
            // Declared outside the try so the finally block can reach the handler and the saved
            // plane.
            WorkPlaneHandler wo = null;
            TransformationPlane origPlane = null;

            if (mainmo != null)
            {
                wo = model.GetWorkPlaneHandler();
                origPlane = wo.GetCurrentTransformationPlane();
                // In the main beam's own coordinate system X runs along the beam from its start,
                // so the solid extents and connection origin below are measured along the beam.
                TransformationPlane workPlane = new TransformationPlane(mainmo.GetCoordinateSystem());
                wo.SetCurrentTransformationPlane(workPlane);

                try
                {
                    // The solid's box corners are read in the current plane; the X difference is
                    // the length along the beam that is used as the far-end limit.
                    Solid mainsolid = mainmo.GetSolid(Solid.SolidCreationTypeEnum.HIGH_ACCURACY); //*Get width values for main beam, in local
                    // Read after the plane switch, so the origin is in main-beam local coordinates
                    // and directly comparable with the beam length.
                    Point ConnOrigin = conn.GetCoordinateSystem().Origin; //*Get orign location of angle connection, in local                
                    double beamLength = mainsolid.MaximumPoint.X - mainsolid.MinimumPoint.X; //*compare length of main beam to prevent corner conflicts   

                    // Secondaries are scanned only to decide the margin; they do not affect the
                    // bolt reach.
                    ArrayList allSecs = conn.GetSecondaryObjects();
                    if (allSecs != null)
                    {
                        foreach (ModelObject mo in allSecs)
                        {
                            if (mo != null && mo is Beam && mo != null)
                            {
                                string str = string.Empty;
                                double moment = 0;
                                // A secondary records which component each of its ends belongs to;
                                // a moment is only taken from the end whose stamped GUID equals
                                // this connection's GUID.
                                if (mo.GetUserProperty("Velnoto1CompGUID", ref str) && GetGUID(conn) == str)
                                    mo.GetUserProperty("moment1", ref moment);
                                // End 2 is consulted only when end 1 gave no moment, so a nonzero
                                // end 1 moment for this connection takes precedence.
                                if (moment == 0 && mo.GetUserProperty("Velnoto2CompGUID", ref str) && GetGUID(conn) == str)
                                    mo.GetUserProperty("moment2", ref moment);

                                // A moment of 0.01 or more in either sign selects the larger
                                // margin, and the first such beam ends the scan.
                                if (Math.Abs(moment) >= 0.01)
                                {
                                    setBolt = 508;
                                    break;
                                }
                            }
                        }
                    }

                    // Every child Part's solid edges are scanned; only edges parallel to the
                    // connection line below widen the bolt reach.
                    foreach (ModelObject item in conn.GetChildren()) //*Loops through connection parts, to look for the bolt holes
                    {
                        if (item is Part)
                        {
                            Tekla.Structures.Solid.EdgeEnumerator edges = (item as Part).GetSolid().GetEdgeEnumerator();
                            // A line through the connection origin along local X; only parallelism
                            // with it is tested, not distance from it.
                            Line linex = new Line(ConnOrigin, new Vector(1, 0, 0));
                            while (edges.MoveNext()) //*Loops through every edge of the part, to test for specific examples of bolt holes                     
                            {
                                if (edges.Current is Tekla.Structures.Solid.Edge)
                                {
                                    Tekla.Structures.Solid.Edge edge = edges.Current as Tekla.Structures.Solid.Edge;
                                    if (Parallel.LineToLine(new Line(edge.StartPoint, edge.EndPoint), linex)) //*Formula to find bolt lines, by identifying any edge parallel to the connection's local x-Axis
                                    {
                                        Point maxbolts = new Point(edge.EndPoint);
                                        Point minbolts = new Point(edge.StartPoint);
                                        // Endpoints are swapped when needed so maxbolts always
                                        // holds the larger X and minbolts the smaller.
                                        if (minbolts.X > maxbolts.X)
                                        {
                                            maxbolts = new Point(edge.StartPoint);
                                            minbolts = new Point(edge.EndPoint);
                                        }
                                        // Keeps the largest reach on each side; negative reaches
                                        // never replace the starting 0. E.g. origin X 3000 and an
                                        // edge from X 2950 to 3080 give a right reach of 80 and a
                                        // left reach of 50.
                                        maxRBolt = (maxbolts.X - ConnOrigin.X) > maxRBolt ? (maxbolts.X - ConnOrigin.X) : maxRBolt;
                                        maxLBolt = (ConnOrigin.X - minbolts.X) > maxLBolt ? (ConnOrigin.X - minbolts.X) : maxLBolt;
                                    }
                                }
                            }
                        }
                    }

                    // With beam length 6000, origin X 3000, left reach 50, right reach 60 and
                    // margin 101.6: 3000 > 151.6 and 3000 > 161.6, so true; with origin X 100 the
                    // first test fails and false is returned.
                    if (ConnOrigin.X > (maxLBolt + setBolt) && (beamLength - ConnOrigin.X) > (maxRBolt + setBolt))
                    {
                        return true;
                    }
                }
                catch
                {
                }

                finally 
                {
                    // Runs on the true return, on the fall-through and after a swallowed
                    // exception, so the caller always gets back the plane that was current on
                    // entry.
                    wo.SetCurrentTransformationPlane(origPlane);

                }
            }

            return false;
        }

        /// <summary>
        /// Dispatches on the exact runtime class name to the matching check; any type not listed
        /// returns two empty strings. A non-empty result is wrapped: the key gets a trailing line
        /// break and the log text is prefixed with a line naming the object's GUID.
        /// </summary>
        public static string[] PartChanged(ModelObject mo, bool logchanges)
        {
            // Select reloads the object's properties from the model before any comparison, so
            // values edited since it was fetched are seen.
            mo.Select();

            string[] reply = new string[] { string.Empty, string.Empty };

            switch (mo.GetType().Name)
            {
                case "Beam":
                    // Beams get the full check: profile, material, position and origin.
                    reply = BeamChanged(mo as Part, true, true, logchanges);
                    break;
                case "ContourPlate":
                    reply = ContourPlateChanged(mo as ContourPlate, logchanges);
                    break;
                case "BoltArray":
                    {
                        reply = BoltChanged(mo as BoltArray, logchanges);

                        break;
                    }
                case "BoltXYList":
                    {
                        reply = BoltChanged(mo as BoltXYList, logchanges);

                        break;
                    }
                case "Weld":
                    reply = WeldChanged(mo as BaseWeld, logchanges);
                    break;
                case "PolygonWeld":
                    reply = WeldChanged(mo as BaseWeld, logchanges);
                    break;
                case "BooleanPart":
                    reply = BooleanPartChanged(mo as BooleanPart, logchanges);
                    break;
                // Fittings only have their position compared, and a change key gets the FI prefix.
                case "Fitting":
                    string[] p = PositionChanged(mo, true);
                    if (!string.IsNullOrEmpty(p[0])) reply = new string[] { "FI" + p[0], p[1] };
                    break;
            }

            if (!string.IsNullOrEmpty(reply[0]))
            {
                // The key is used as a compact fingerprint of the change, the second string as
                // human-readable log text.
                return new string[] { reply[0] + "\r\n", "Object " + GetGUID(mo) + " was modified:\r\n" + reply[1] };
            }

            return new string[] { string.Empty, string.Empty };
        }

        /// <summary>
        /// Strict less-than with a default tolerance of 1: Equal(10, 10.5) is true and Equal(10,
        /// 11) is false. Nearly every numeric comparison with a stamp goes through here.
        /// </summary>
        public static bool Equal(double x, double y, double max_offset = NOT_EQUAL) { return Math.Abs(y - x) < max_offset; }

        /// <summary>
        /// Returns true when any stamped Y-axis component is missing or when the current Y axis is
        /// not parallel to the vector built from the stamps. Only direction is tested, so a move
        /// that keeps the Y axis parallel is not reported.
        /// </summary>
        public static bool PositionBeamRotationChanged(ModelObject mo)
        {
            CoordinateSystem current;
            Beam curbeam = mo as Beam;
            if (curbeam != null)
            {
                // Beams are re-selected so the coordinate system reflects the current model state.
                curbeam.Select();
                current = curbeam.GetCoordinateSystem();
            }
            else current = mo.GetCoordinateSystem();

            // The starting value is replaced on success; on failure the method returns before it
            // is used.
            double ox = -2147483648;
            if (!mo.GetUserProperty("VelnotoAxisY_X", ref ox)) return true;

            double oy = -2147483648;
            if (!mo.GetUserProperty("VelnotoAxisY_Y", ref oy)) return true;

            double oz = -2147483648;
            if (!mo.GetUserProperty("VelnotoAxisY_Z", ref oz)) return true;

            Vector V2 = new Vector(ox, oy, oz);
            if (!Parallel.VectorToVector(current.AxisY, V2))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Tests whether the object still lies on its stamped axis line: both the current origin
        /// and the origin plus AxisX, which this class elsewhere treats as the beam's end point,
        /// must lie within VelnotoMaxOffset of the line through the stamped origin along the
        /// stamped X axis. On success the ref points receive the stamped start and end. Any missing
        /// stamp returns false.
        /// </summary>
        public static bool CheckOnlyLengthChanged(ModelObject mo, ref Point startMovedOnBeam, ref Point endMovedOnBeam)
        {
            CoordinateSystem current;
            Beam curbeam = mo as Beam;
            if (curbeam != null)
            {
                curbeam.Select();
                current = curbeam.GetCoordinateSystem();
            }
            else current = mo.GetCoordinateSystem();

            double ox = -2147483648;
            if (!mo.GetUserProperty("VelnotoOrigin_X", ref ox)) return false;

            double oy = -2147483648;
            if (!mo.GetUserProperty("VelnotoOrigin_Y", ref oy)) return false;

            double oz = -2147483648;
            if (!mo.GetUserProperty("VelnotoOrigin_Z", ref oz)) return false;

            // Stamped origin; with the stamped axis it defines the reference line the current
            // placement must stay on.
            Point P1 = new Point(ox, oy, oz);

            double ax = -2147483648;
            if (!mo.GetUserProperty("VelnotoAxisX_X", ref ax)) return false;

            double ay = -2147483648;
            if (!mo.GetUserProperty("VelnotoAxisX_Y", ref ay)) return false;

            double az = -2147483648;
            if (!mo.GetUserProperty("VelnotoAxisX_Z", ref az)) return false;

            Vector V1 = new Vector(ax, ay, az);

            // A missing VelnotoMaxOffset keeps the default of 1.
            double max_offset = NOT_EQUAL; mo.GetUserProperty("VelnotoMaxOffset", ref max_offset);

            Line orig = new Line(P1, V1);
            // E.g. stamped line along global X through (0,0,0); a beam now from (500,0,0) to
            // (4500,0.4,0) passes both tests with offset 1, so only its length or placement along
            // the line differs.
            if (!Equal(Distance.PointToLine(current.Origin, orig), 0, max_offset))
            {
                return false;
            }

            if (!Equal(Distance.PointToLine(current.Origin + current.AxisX, orig), 0, max_offset))
            {
                return false;
            }

            // The ref points are written only on the success path; on every false return they keep
            // the caller's values.
            startMovedOnBeam = P1;
            endMovedOnBeam = P1 + V1;

            return true;
        }

        /// <summary>
        /// Compares stamped profile and material with the part's current ones and, when asked, its
        /// position, returning concatenated key and log text. Missing stamps count as unchanged.
        /// </summary>
        public static string[] BeamChanged(Part beam, bool checkposition, bool checkOrigin, bool logchanges)
        {
            beam.Select();

            string reply = string.Empty;
            string reply1 = string.Empty;

            string str = string.Empty;

            // The key carries the stamped profile text rather than the new one.
            if (beam.GetUserProperty("VelnotoProfile", ref str) && str != beam.Profile.ProfileString)
            {
                reply += str;
                reply1 += "Beam " + GetGUID(beam) + " profile changed from " + str + " to " + beam.Profile.ProfileString + "\r\n";
            }

            // A profile change turns the position check off, so a resized part is reported through
            // its profile alone.
            if (!string.IsNullOrEmpty(reply))
                checkposition = false;

            // str is reused; when VelnotoMaterial is missing the condition stops at the failed
            // read, so the old profile text is never compared with the material.
            if (beam.GetUserProperty("VelnotoMaterial", ref str) && str != beam.Material.MaterialString)
            {
                reply += str;
                reply1 += "Beam " + GetGUID(beam) + " material changed from " + str + " to " + beam.Material.MaterialString + "\r\n";
            }

            if (checkposition)
            {
                // checkOrigin is forwarded, so callers can limit the position check to the axes.
                string[] p = PositionChanged(beam, checkOrigin);
                if (!string.IsNullOrEmpty(p[0]))
                {
                    reply += p[0];
                    reply1 += p[1];
                }
            }

            return new string[] { reply, reply1 };
        }

        /// <summary>
        /// Switches the job reference of one end of part. When GetPreviousPref returns Key true,
        /// the current job name is moved into VelnotoPrevJobName, VelnotoPrevPref is set to 0 and
        /// the job name cleared; with Key false a stored previous name is moved back into
        /// VelnotoJobName and both previous stamps are cleared. The same switch is queued for each
        /// entry found through the end's component tree. Returns empty strings when GetPreviousPref
        /// returns null.
        /// </summary>
        public string[] PrevPrefChanged(Connection connection, ModelObject part, bool side1, bool logchange = false)
        {
            string reply = string.Empty;
            string reply1 = string.Empty;
            string side = (side1 ? "1" : "2");

            var result = GetPreviousPref(part, side);

            if (result != null)
            {
                // The part itself is always listed under the requested side; entries found through
                // components are added with the side recorded on them, so the same part can appear
                // more than once.
                List<Tuple<ModelObject, string>> partList = new List<Tuple<ModelObject, string>>();
                partList.Add(new Tuple<ModelObject, string>(part, side));

                string parentComp = GetGUID(connection);
                HashSet<string> ChildrenComponents = new HashSet<string>();
                // Collects the nested VelnotoCompChild components of the connection before adding
                // the connection itself, so ends linked through child components are switched as
                // well.
                getChildrenComponents(parentComp, ChildrenComponents);
                ChildrenComponents.Add(parentComp);

                foreach (string componentRep in ChildrenComponents)
                {
                    Connection component = GetComponent(componentRep);
                    if (component != null)
                    {
                        foreach (var part2 in component.GetSecondaryObjects())
                        {
                            Beam beam2 = part2 as Beam;
                            // Only secondaries that are this same part qualify; the side comes
                            // from whichever end stamp names the component being scanned, end 1
                            // first.
                            if (beam2 != null && beam2.Identifier.Equals(part.Identifier))
                            {
                                string str = string.Empty;
                                if (beam2.GetUserProperty("Velnoto1CompGUID", ref str) && str == componentRep)
                                {
                                    partList.Add(new Tuple<ModelObject, string>(beam2, "1"));
                                }
                                else if (beam2.GetUserProperty("Velnoto2CompGUID", ref str) && str == componentRep)
                                {
                                    partList.Add(new Tuple<ModelObject, string>(beam2, "2"));
                                }
                            }
                        }
                    }
                }

                // Key true: the current job name becomes the previous one.
                if (result.Value.Key)
                {
                    foreach (var part3 in partList)
                    {
                        string pop = string.Empty;
                        part3.Item1.GetUserProperty(String.Format("VelnotoJobName{0}", part3.Item2), ref pop);

                        string ppop = string.Empty;
                        part3.Item1.GetUserProperty(String.Format("VelnotoPrevJobName{0}", part3.Item2), ref ppop);
                        // Skipped when a previous name is already stored, so an existing saved
                        // name is not replaced.
                        if (string.IsNullOrEmpty(ppop))
                        {
                            SetUDA(part3.Item1, string.Format(CultureInfo.InvariantCulture, "VelnotoPrevJobName{0}", part3.Item2), pop);
                            SetUDA(part3.Item1, string.Format(CultureInfo.InvariantCulture, "VelnotoPrevPref{0}", part3.Item2), 0);
                            ClearStringUDA(part3.Item1, String.Format("VelnotoJobName{0}", part3.Item2));
                        }
                    }
                    // The key and log text are added once per call, however many entries were
                    // switched.
                    reply += "PrevJob" + side;
                    reply1 += "PrevJob" + side + " changed";
                }
                else
                {
                    // Key false: the previous job name is restored as the current one.
                    foreach (var part3 in partList)
                    {
                        string ppop = string.Empty;
                        part3.Item1.GetUserProperty(String.Format("VelnotoPrevJobName{0}", part3.Item2), ref ppop);

                        string pop = string.Empty;
                        part3.Item1.GetUserProperty(String.Format("VelnotoJobName{0}", part3.Item2), ref pop);

                        // Restores only when the current job name is empty, so a job name set
                        // since then is kept.
                        if (string.IsNullOrEmpty(pop))
                        {
                            SetUDA(part3.Item1, string.Format(CultureInfo.InvariantCulture, "VelnotoJobName{0}", part3.Item2), ppop);

                            ClearIntUDA(part3.Item1, string.Format(CultureInfo.InvariantCulture, "VelnotoPrevPref{0}", part3.Item2));
                            ClearStringUDA(part3.Item1, String.Format("VelnotoPrevJobName{0}", part3.Item2));
                        }
                    }
                    reply += "PrevJob" + side;
                    reply1 += "PrevJob" + side + " changed";
                }
            }
            return new string[] { reply, reply1 };
        }

        /// <summary>
        /// Compares the live end forces, moments and connection settings of one end of part with
        /// the copies stamped under the Velnoto1 or Velnoto2 prefix, building key and log text for
        /// every difference. It also checks whether the reengineer flag disagrees with the
        /// component's status and queues the component and its children into
        /// SharedClass.dReengComponentsY or dReengComponentsN. isJobID is only ever set to true
        /// here, so callers must initialise it.
        /// </summary>
        public string[] ForcesChanged(ModelObject part, ref bool isJobID, bool side1, bool logchange = false)
        {
            string reply = string.Empty;
            string reply1 = string.Empty;

            string side = string.Empty;
            string prefix = string.Empty;
            if (side1)
            {
                prefix = "Velnoto1";
                side = "1";
            }
            else
            {
                prefix = "Velnoto2";
                side = "2";
            }

            // Reengineered connections
            // Engineered connections aren't checked
            int i = 0;
            string guid = string.Empty;
            Connection component = null;
            // A missing flag leaves i at 0, which is handled as flag off.
            part.GetUserProperty("VelnotoReengineer" + side, ref i);
            if (part.GetUserProperty(string.Format("Velnoto{0}CompGUID", side), ref guid))
            {
                component = ModelHandler.GetComponent(guid);
                if (component != null)
                {
                    bool doCheck = false;
                    int goto_dict_num = 0;
                    // Flag 1 while the component's status is OK or warning selects the Y
                    // dictionary; flag 0 while it is in error selects the N dictionary; every
                    // other pairing queues nothing.
                    if (i == 1)
                    {
                        if (component.Status == ConnectionStatusEnum.STATUS_OK ||
                            component.Status == ConnectionStatusEnum.STATUS_WARNING)
                        {
                            doCheck = true;
                            goto_dict_num = 1;
                            reply += ("VelnotoReengineer" + i + side);
                            reply1 += "VelnotoReengineer" + side + " changed from No to Yes\r\n";
                        }
                    }
                    else if (i == 0)
                    {
                        if (component.Status == ConnectionStatusEnum.STATUS_ERROR)
                        {
                            doCheck = true;
                            // int.MinValue marks the N dictionary as the target for the loop
                            // below.
                            goto_dict_num = int.MinValue;
                            reply += ("VelnotoReengineer" + i + side);
                            reply1 += "VelnotoReengineer" + side + " changed from Yes to No\r\n";
                        }
                    }
                    if (doCheck)
                    {
                        HashSet<string> ChildrenComponents = new HashSet<string>();
                        // The component's nested children are queued with it, each under its own
                        // GUID.
                        getChildrenComponents(guid, ChildrenComponents);
                        ChildrenComponents.Add(guid);
                        foreach (string componentRep in ChildrenComponents)
                        {
                            Connection childComponent = GetComponent(componentRep);
                            if (childComponent != null)
                            {
                                if (goto_dict_num == 1)
                                {
                                    // Indexer assignment, so a component queued earlier is
                                    // replaced rather than duplicated.
                                    SharedClass.dReengComponentsY[componentRep] = childComponent;
                                }
                                else if (goto_dict_num == int.MinValue)
                                {
                                    SharedClass.dReengComponentsN[componentRep] = childComponent;
                                }
                            }
                        }
                    }
                }
            }

            double[] d = null;
            // Each force compares the current attribute, e.g. shear1, with its stamp, e.g.
            // Velnoto1shear, using the unit-dependent force tolerance; d holds the stamped value
            // then the current one.
            d = ForceChanged(part, "shear" + side, prefix + "shear", logchange);
            if (d != null)
            {
                reply += "shear" + d[1] + side;
                // Only the shear log line is prefixed with the part's GUID and a percent sign.
                reply1 += part.Identifier.GUID.ToString().ToUpper() + "%" + "shear" + side + " changed from " + d[0] + " to " + d[1] + "\r\n";
            }

            d = ForceChanged(part, "shearZ" + side, prefix + "shearZ", logchange);
            if (d != null)
            {
                reply += "shearZ" + d[1] + side;
                reply1 += "shearZ" + side + " changed from " + d[0] + " to " + d[1] + "\r\n";
            }

            d = ForceChanged(part, "axial" + side, prefix + "axial", logchange);
            if (d != null)
            {
                reply += "axial" + d[1] + side;
                reply1 += "axial" + side + " changed from " + d[0] + " to " + d[1] + "\r\n";
            }

            d = ForceChanged(part, "axialcomp" + side, prefix + "axialcomp", logchange);
            if (d != null)
            {
                reply += "axialcomp" + d[1] + side;
                reply1 += "axialcomp" + side + " changed from " + d[0] + " to " + d[1] + "\r\n";
            }

            // Moments use the separate moment tolerance from UnitHandler.
            d = MomentChanged(part, "moment" + side, prefix + "moment", logchange);
            if (d != null)
            {
                reply += "moment" + d[1] + side;
                reply1 += "moment" + side + " changed from " + d[0] + " to " + d[1] + "\r\n";
            }

            d = MomentChanged(part, "momentY" + side, prefix + "momentY", logchange);
            if (d != null)
            {
                reply += "momentY" + d[1] + side;
                reply1 += "momentY" + side + " changed from " + d[0] + " to " + d[1] + "\r\n";
            }

            // Live-load and dead-load moments live on the part as VelnotoLLMoment and
            // VelnotoDLMoment but are stamped as momentLL and momentDL.
            d = MomentChanged(part, "VelnotoLLMoment" + side, prefix + "momentLL", logchange);
            if (d != null)
            {
                reply += "VelnotoLLMoment" + d[1] + side;
                reply1 += "VelnotoLLMoment" + side + " changed from " + d[0] + " to " + d[1] + "\r\n";
            }

            d = MomentChanged(part, "VelnotoDLMoment" + side, prefix + "momentDL", logchange);
            if (d != null)
            {
                reply += "VelnotoDLMoment" + d[1] + side;
                reply1 += "VelnotoDLMoment" + side + " changed from " + d[0] + " to " + d[1] + "\r\n";
            }

            // Column load and fatigue values are compared as forces.
            d = ForceChanged(part, "VelnotoColumnPrLoad" + side, prefix + "ColumnPrLoad", logchange);
            if (d != null)
            {
                reply += "VelnotoColumnPrLoad" + d[1] + side;
                reply1 += "VelnotoColumnPrLoad" + side + " changed from " + d[0] + " to " + d[1] + "\r\n";
            }

            d = ForceChanged(part, "VelnotoFatigueL" + side, prefix + "FatigueL", logchange);
            if (d != null)
            {
                reply += "VelnotoFatigueL" + d[1] + side;
                reply1 += "VelnotoFatigueL" + side + " changed from " + d[0] + " to " + d[1] + "\r\n";
            }

            // Integer side option: reported only when both values are present, non-negative and
            // different.
            d = IntValueChanged(part, "VelnotoSPSide" + side, prefix + "SPSide", logchange);
            if (d != null)
            {
                reply += "VelnotoSPSide" + d[1] + side;
                reply1 += "VelnotoSPSide" + side + " changed from " + d[0] + " to " + d[1] + "\r\n";
            }

            string[] p;
            // stringChanged returns the stamped and current codes; a change is only counted when
            // the stamped ConnTypeId exists, so an end that was never stamped is not reported.
            p = stringChanged(part, "CONN_CODE_END" + side, prefix + "ConnTypeId", logchange);
            string CONN_CODE_END = "";
            if (part.GetUserProperty(prefix + "ConnTypeId", ref CONN_CODE_END) && !string.IsNullOrEmpty(p[0]))
            {
                reply += "CONN_CODE_END" + p[1] + side;
                reply1 += "CONN_CODE_END" + side + " changed from " + p[0] + " to " + p[1] + "\r\n";
            }

            string decksuppStr = string.Empty;
            part.GetUserProperty(prefix + "decksupport", ref decksuppStr);
            // GetDeckSupport maps the live integer option to both, near, far or None; both strings
            // are compared case-insensitively.
            string decksupp = GetDeckSupport(part, side);
            if (decksuppStr.ToUpper() != decksupp.ToUpper())
            {
                reply += "decksupport" + decksupp + side;
                reply1 += "decksupport" + side + " changed from " + decksuppStr + " to " + decksupp + "\r\n";
            }

            string topColumnStr = string.Empty;
            part.GetUserProperty(prefix + "topofcolumn", ref topColumnStr);
            // GetTopColumn maps option 0 to Yes and any other or missing value to No before the
            // case-insensitive comparison.
            string topColumn = GetTopColumn(part, side);
            if (topColumnStr.ToUpper() != topColumn.ToUpper())
            {
                reply += "topofcolumn" + topColumn + side;
                reply1 += "topofcolumn" + side + " changed from " + topColumnStr + " to " + topColumn + "\r\n";
            }

            // Capacities are compared as 3-decimal rounded numbers or as text; here the key
            // carries the stamped value.
            p = connCapChanged(part, "CONN_CAP_END" + side, prefix + "CONN_CAP_END", logchange);
            if (!string.IsNullOrEmpty(p[0]))
            {
                reply += "CONN_CAP_END" + p[0] + side;
                reply1 += "CONN_CAP_END" + side + " changed from " + p[0] + " to " + p[1] + "\r\n";
            }

            double ADUtilityRatio = 0.0;
            // Reported only when the stamped ratio exists and the values differ by more than 0.1.
            d = ValueChanged(part, "ADUtilityRatio" + side, prefix + "ADUtilityRati", logchange);
            if (part.GetUserProperty(prefix + "ADUtilityRati", ref ADUtilityRatio) && d != null)
            {
                reply += "ADUtilityRati" + d[0] + side;
                reply1 += "ADUtilityRatio" + side + " changed from " + d[0] + " to " + d[1] + "\r\n";
            }

            // Moment-connection check: a stamped MC on end 1 pairs with START_MOMENT_CONN, on end
            // 2 with END_MOMENT_CONN. With the stamp present, an option now missing or -1 is
            // reported as Yes to No; without the stamp, an option now 0 or more is reported as No
            // to Yes.
            if (side1)
            {
                int monoCon = -1;
                if (part.GetUserProperty(prefix + "MC", ref monoCon))
                {
                    int startMono = -1;
                    if (!part.GetUserProperty("START_MOMENT_CONN", ref startMono) || startMono == -1)
                    {
                        reply += "START_MOMENT_CONN10" + side;
                        reply1 += "START_MOMENT_CONN" + side + " changed from Yes to No\r\n";
                    }
                }
                else
                {
                    int startMono = -1;
                    if (part.GetUserProperty("START_MOMENT_CONN", ref startMono) && startMono >= 0)
                    {
                        reply += "START_MOMENT_CONN11" + side;
                        reply1 += "START_MOMENT_CONN" + side + " changed from No to Yes\r\n";
                    }
                }
            }
            else
            {
                int monoCon = -1;
                if (part.GetUserProperty(prefix + "MC", ref monoCon))
                {
                    int endMono = -1;
                    if (!part.GetUserProperty("END_MOMENT_CONN", ref endMono) || endMono == -1)
                    {
                        reply += "END_MOMENT_CONN20" + side;
                        reply1 += "END_MOMENT_CONN" + side + " changed from Yes to No\r\n";
                    }
                }
                else
                {
                    int endMono = -1;
                    if (part.GetUserProperty("END_MOMENT_CONN", ref endMono) && endMono >= 0)
                    {
                        reply += "END_MOMENT_CONN21" + side;
                        reply1 += "END_MOMENT_CONN" + side + " changed from No to Yes\r\n";
                    }
                }
            }

            // Torsion is compared with the moment tolerance.
            d = MomentChanged(part, "torsion" + side, prefix + "torsion", logchange);
            if (d != null)
            {
                reply += "torsion" + d[0] + side;
                reply1 += "torsion" + side + " changed from " + d[0] + " to " + d[1] + "\r\n";
            }

            // The current UDL is text parsed with invariant culture; an absent or unparsable value
            // reports nothing.
            d = UDLValueChangedStringDouble(part, "UDL_CODE_VALUE" + side, prefix + "udl", logchange);
            if (d != null)
            {
                reply += "UDL_CODE_VALUE" + d[0] + side;
                reply1 += "UDL_CODE_VALUE" + side + " changed from " + d[0] + " to " + d[1] + "\r\n";
            }

            // The current job id is text and the stamp an integer; see IntJobValueChanged for when
            // that counts as a change.
            d = IntJobValueChanged(part, "VelnotoJobId" + side, prefix + "JobId", logchange);
            if (d != null)
            {
                isJobID = true;

                reply += "VelnotoJobId" + d[0] + side;
                reply1 += "VelnotoJobId" + side + " changed from " + d[0] + " to " + d[1] + "\r\n";
            }

            // A stamp of None is treated as empty so it matches the empty string GetEndSkewCut
            // returns for unset or unknown options.
            string endSkewCut = string.Empty;
            part.GetUserProperty(prefix + "endSkewCut", ref endSkewCut);
            if (endSkewCut == "None")
                endSkewCut = string.Empty;
            string endSkewCut2 = GetEndSkewCut(part, side);
            if (endSkewCut != endSkewCut2)
            {
                reply += "VelnotoJobId" + endSkewCut2 + side;
                reply1 += "QEnd_skew_cut" + side + " changed from " + endSkewCut + " to " + endSkewCut2 + "\r\n";
            }

            // Same normalisation for the cope skew cut stamp against GetCopeSkewCut.
            string copeSkewCut = string.Empty;
            part.GetUserProperty(prefix + "copeSkewCut", ref copeSkewCut);
            if (copeSkewCut == "None")
                copeSkewCut = string.Empty;
            string copeSkewCut2 = GetCopeSkewCut(part, side);
            if (copeSkewCut != copeSkewCut2)
            {
                reply += "VelnotoJobId" + copeSkewCut2 + side;
                reply1 += "QEnd_skew_cut" + side + " changed from " + copeSkewCut + " to " + copeSkewCut2 + "\r\n";
            }

            // Same normalisation for the connection type preference, compared with the display
            // name from GetConnTypePref.
            string connTypePref = string.Empty;
            part.GetUserProperty(prefix + "connTypePref", ref connTypePref);
            if (connTypePref == "None")
                connTypePref = string.Empty;
            string connTypePref2 = GetConnTypePref(part, side);
            if (connTypePref != connTypePref2)
            {
                reply += "VelnotoJobId" + connTypePref2 + side;
                reply1 += "connTypePref" + side + " changed from " + connTypePref + " to " + connTypePref2 + "\r\n";
            }            

            return new string[] { reply, reply1 };
        }

        /// <summary>
        /// A smaller form of ForcesChanged covering only the side option, the two skew cuts and the
        /// connection type preference of one end, with the same None-to-empty handling; it changes
        /// no shared state and touches no component.
        /// </summary>
        public string[] VelnotoAttChanged(ModelObject part, bool side1, bool logchange = false)
        {
            string reply = string.Empty;
            string reply1 = string.Empty;

            string side = string.Empty;
            string prefix = string.Empty;
            if (side1)
            {
                prefix = "Velnoto1";
                side = "1";
            }
            else
            {
                prefix = "Velnoto2";
                side = "2";
            }

            double[] d;

            // Unlike ForcesChanged, the key here carries the stamped value rather than the current
            // one.
            d = IntValueChanged(part, "VelnotoSPSide" + side, prefix + "SPSide", logchange);
            if (d != null)
            {
                reply += "VelnotoSPSide" + d[0] + side;
                reply1 += "VelnotoSPSide" + side + " changed from " + d[0] + " to " + d[1] + "\r\n";
            }

            // A stamp of None is read as empty before comparison with the mapped live option.
            string endSkewCut = string.Empty;
            part.GetUserProperty(prefix + "endSkewCut", ref endSkewCut);
            if (endSkewCut == "None")
                endSkewCut = string.Empty;
            string endSkewCut2 = GetEndSkewCut(part, side);
            if (endSkewCut != endSkewCut2)
            {
                reply += "VelnotoJobId" + endSkewCut2 + side;
                reply1 += "QEnd_skew_cut" + side + " changed from " + endSkewCut + " to " + endSkewCut2 + "\r\n";
            }

            string copeSkewCut = string.Empty;
            part.GetUserProperty(prefix + "copeSkewCut", ref copeSkewCut);
            if (copeSkewCut == "None")
                copeSkewCut = string.Empty;
            string copeSkewCut2 = GetCopeSkewCut(part, side);
            if (copeSkewCut != copeSkewCut2)
            {
                reply += "VelnotoJobId" + copeSkewCut2 + side;
                reply1 += "QEnd_skew_cut" + side + " changed from " + copeSkewCut + " to " + copeSkewCut2 + "\r\n";
            }

            string connTypePref = string.Empty;
            part.GetUserProperty(prefix + "connTypePref", ref connTypePref);
            if (connTypePref == "None")
                connTypePref = string.Empty;
            string connTypePref2 = GetConnTypePref(part, side);
            if (connTypePref != connTypePref2)
            {
                reply += "VelnotoJobId" + connTypePref2 + side;
                reply1 += "VelnotoJobId" + side + " changed from " + connTypePref + " to " + connTypePref2 + "\r\n";
            }

            return new string[] { reply, reply1 };
        }

        /// <summary>
        /// Checks a main beam: profile, material and position through BeamChanged, then horizontal
        /// shear, both moments and torsion at each end, and the moment-connection flags. Each stamp
        /// name is chosen by checkNames from two possible names.
        /// </summary>
        public static string[] MainBeamChanged(Part part, bool logchange = false)
        {
            string reply = string.Empty;
            string reply1 = string.Empty;

            string[] p = BeamChanged(part, true, true, logchange);
            if (!string.IsNullOrEmpty(p[0]))
            {
                reply += p[0];
                reply1 += p[1];
            }

            double[] d = null;
            // checkNames picks Velnoto1shearZ when the part carries it, otherwise Velnoto1HShear.
            d = ForceChanged(part, "shearZ1", checkNames(part, "Velnoto1shearZ", "Velnoto1HShear"), logchange);
            if (d != null)
            {
                reply += "shearZ1" + d;
                reply1 += "shearZ1 changed from " + d[0] + " to " + d[1] + "\r\n";
            }

            d = MomentChanged(part, "moment1", checkNames(part, "Velnoto1moment", "Velnoto1XXMoment"), logchange);
            if (d != null)
            {
                reply += "moment1" + d;
                reply1 += "moment1 changed from " + d[0] + " to " + d[1] + "\r\n";
            }

            d = MomentChanged(part, "momentY1", checkNames(part, "Velnoto1momentY", "Velnoto1YYMoment"), logchange);
            if (d != null)
            {
                reply += "momentY1" + d;
                reply1 += "momentY1 changed from " + d[0] + " to " + d[1] + "\r\n";
            }

            d = MomentChanged(part, "torsion1", checkNames(part, "Velnoto1torsion", "Velnoto1Torsion"), logchange);
            if (d != null)
            {
                reply += "torsion1" + d;
                reply1 += "torsion1 changed from " + d[0] + " to " + d[1] + "\r\n";
            }

            // End 1 moment-connection flag, with the same Yes/No rules as in ForcesChanged.
            int monoCon = -1;
            if (part.GetUserProperty("Velnoto1MC", ref monoCon))
            {
                int startMono = -1;
                if (!part.GetUserProperty("START_MOMENT_CONN", ref startMono) || startMono == -1)
                {
                    reply += "START_MOMENT_CONN101";
                    reply1 += "START_MOMENT_CONN changed from Yes to No\r\n";
                }
            }
            else
            {
                int startMono = -1;
                if (part.GetUserProperty("START_MOMENT_CONN", ref startMono) && startMono >= 0)
                {
                    reply += "START_MOMENT_CONN111";
                    reply1 += "START_MOMENT_CONN changed from No to Yes\r\n";
                }
            }

            // End 2 repeats the end 1 checks with the Velnoto2 stamps.
            d = ForceChanged(part, "shearZ2", checkNames(part, "Velnoto2shearZ", "Velnoto2HShear"), logchange);
            if (d != null)
            {
                reply += "shearZ2" + d;
                reply1 += "shearZ2 changed from " + d[0] + " to " + d[1] + "\r\n";
            }

            d = MomentChanged(part, "moment2", checkNames(part, "Velnoto2moment", "Velnoto2XXMoment"), logchange);
            if (d != null)
            {
                reply += "moment2" + d;
                reply1 += "moment2 changed from " + d[0] + " to " + d[1] + "\r\n";
            }

            d = MomentChanged(part, "momentY2", checkNames(part, "Velnoto2momentY", "Velnoto2YYMoment"), logchange);
            if (d != null)
            {
                reply += "momentY2" + d;
                reply1 += "momentY2 changed from " + d[0] + " to " + d[1] + "\r\n";
            }

            d = MomentChanged(part, "torsion2", checkNames(part, "Velnoto2torsion", "Velnoto2Torsion"), logchange);
            if (d != null)
            {
                reply += "torsion2" + d;
                reply1 += "torsion2 changed from " + d[0] + " to " + d[1] + "\r\n";
            }

            // monoCon is reset before the end 2 read; only the presence of the stamp matters, not
            // its value.
            monoCon = -1;
            if (part.GetUserProperty("Velnoto2MC", ref monoCon))
            {
                int endMono = -1;
                if (!part.GetUserProperty("END_MOMENT_CONN", ref endMono) || endMono == -1)
                {
                    reply += "END_MOMENT_CONN102";
                    reply1 += "END_MOMENT_CONN changed from Yes to No\r\n";
                }
            }
            else
            {
                int endMono = -1;
                if (part.GetUserProperty("END_MOMENT_CONN", ref endMono) && endMono >= 0)
                {
                    reply += "END_MOMENT_CONN112";
                    reply1 += "END_MOMENT_CONN changed from No to Yes\r\n";
                }
            }

            return new string[] { reply, reply1 };
        }

        /// <summary>
        /// Returns s1 when the part carries it as a number, otherwise s2 without checking s2; a
        /// missing s2 then reads as 0 in the comparison.
        /// </summary>
        static string checkNames(ModelObject part, string s1, string s2)
        {
            double calc1 = 0;
            if (part.GetUserProperty(s1, ref calc1)) return s1;
            return s2;
        }

        /// <summary>
        /// Same pattern as MainBeamChanged for tension and compression axial forces at both ends,
        /// falling back to caxial1, caxialcomp1, caxial2 and caxialcomp2 when the Velnoto stamps
        /// are absent.
        /// </summary>
        public static string[] AxialForcesChanged(Part part, bool logchange = false)
        {
            string reply = string.Empty;
            string reply1 = string.Empty;

            string[] p = BeamChanged(part, true, true, logchange);
            if (!string.IsNullOrEmpty(p[0]))
            {
                reply += p[0];
                reply1 += p[1];
            }

            double[] d = null;
            d = ForceChanged(part, "axial1", checkNames(part, "Velnoto1axial", "caxial1"), logchange);
            if (d != null)
            {
                reply += "axial1" + d;
                reply1 += "axial1 changed from " + d[0] + " to " + d[1] + "\r\n";
            }

            d = ForceChanged(part, "axialcomp1", checkNames(part, "Velnoto1axialcomp", "caxialcomp1"), logchange);
            if (d != null)
            {
                reply += "axialcomp1" + d;
                reply1 += "axialcomp1 changed from " + d[0] + " to " + d[1] + "\r\n";
            }

            d = ForceChanged(part, "axial2", checkNames(part, "Velnoto2axial", "caxial2"), logchange);
            if (d != null)
            {
                reply += "axial2" + d;
                reply1 += "axial2 changed from " + d[0] + " to " + d[1] + "\r\n";
            }

            d = ForceChanged(part, "axialcomp2", checkNames(part, "Velnoto2axialcomp", "caxialcomp2"), logchange);
            if (d != null)
            {
                reply += "axialcomp2" + d;
                reply1 += "axialcomp2 changed from " + d[0] + " to " + d[1] + "\r\n";
            }

            return new string[] { reply, reply1 };
        }

        /// <summary>
        /// Maps QEnd_skew_cut1 or QEnd_skew_cut2: 0 gives SquareToFiller, 1 FollowMainBeforeWeb, 2
        /// FollowMain; any other value or a missing attribute gives an empty string.
        /// </summary>
        public string GetEndSkewCut(ModelObject part, string side)
        {
            int endSkewCut = -1;

            string endSkewCutStr = string.Empty;
            string str = String.Format("QEnd_skew_cut{0}", side);
            if (part.GetUserProperty(str, ref endSkewCut))
            {
                if (endSkewCut == 0)
                {
                    endSkewCutStr = "SquareToFiller";
                }
                else if (endSkewCut == 1)
                {
                    endSkewCutStr = "FollowMainBeforeWeb";
                }
                else if (endSkewCut == 2)
                {
                    endSkewCutStr = "FollowMain";
                }
                else
                {
                    endSkewCutStr = string.Empty;
                }
            }
            else
            {
                endSkewCutStr = string.Empty;
            }

            return endSkewCutStr;
        }

        /// <summary>
        /// Same mapping as GetEndSkewCut, read from QCope_skew_cut1 or QCope_skew_cut2.
        /// </summary>
        public string GetCopeSkewCut(ModelObject part, string side)
        {
            int copeSkewCut = -1;

            string copeSkewCutStr = string.Empty;
            string str = String.Format("QCope_skew_cut{0}", side);
            if (part.GetUserProperty(str, ref copeSkewCut))
            {
                if (copeSkewCut == 0)
                {
                    copeSkewCutStr = "SquareToFiller";
                }
                else if (copeSkewCut == 1)
                {
                    copeSkewCutStr = "FollowMainBeforeWeb";
                }
                else if (copeSkewCut == 2)
                {
                    copeSkewCutStr = "FollowMain";
                }
                else
                {
                    copeSkewCutStr = string.Empty;
                }
            }
            else
            {
                copeSkewCutStr = string.Empty;
            }

            return copeSkewCutStr;
        }

        /// <summary>
        /// Maps ConnectionType1 or ConnectionType2 values 0 to 12 to display names; other values or
        /// absence give an empty string. Callers compare these names with the stamped connTypePref
        /// as exact strings, so the spelling must match the stamps.
        /// </summary>
        public string GetConnTypePref(ModelObject part, string side)
        {
            int connType = -1;

            string connTypeStr = string.Empty;
            string str = String.Format("ConnectionType{0}", side);
            if (part.GetUserProperty(str, ref connType))
            {
                if (connType == 0)
                {
                    connTypeStr = "Shear Plate";
                }
                else if (connType == 1)
                {
                    connTypeStr = "Extended Shear Plate";
                }
                else if (connType == 2)
                {
                    connTypeStr = "Full Depth Shear Plate";
                }
                else if (connType == 3)
                {
                    connTypeStr = "Double Angles Bolted Bolted";
                }
                else if (connType == 4)
                {
                    connTypeStr = "Double Angles Welded Bolted";
                }
                else if (connType == 5)
                {
                    connTypeStr = "Double Angles Bolted Welded";
                }
                else if (connType == 6)
                {
                    connTypeStr = "Single Angle Bolted Bolted";
                }
                else if (connType == 7)
                {
                    connTypeStr = "Single Angle Welded Bolted";
                }
                else if (connType == 8)
                {
                    connTypeStr = "Single Angle Bolted Welded";
                }
                else if (connType == 9)
                {
                    connTypeStr = "Extended Full Depth Shear Plate";
                }
                else if (connType == 10)
                {
                    connTypeStr = "Full Depth Shear Plate with Backside Stiffener";
                }
                else if (connType == 11)
                {
                    connTypeStr = "Extended Full Depth Shear Plate with Backside Stiffener";
                }
                else if (connType == 12)
                {
                    connTypeStr = "End Plate";
                }
                else
                {
                    connTypeStr = string.Empty;
                }
            }
            else
            {
                connTypeStr = string.Empty;
            }

            return connTypeStr;
        }

        /// <summary>
        /// Maps qnectdecksupport1 or 2: 0 both, 1 near, 2 far; any other value or absence gives
        /// None.
        /// </summary>
        public string GetDeckSupport(ModelObject part, string side)
        {
            int deckSupp = -1;

            string deckSuppStr;
            string str = String.Format("qnectdecksupport{0}", side);
            if (part.GetUserProperty(str, ref deckSupp))
            {
                if (deckSupp == 0)
                {
                    deckSuppStr = "both";
                }
                else if (deckSupp == 1)
                {
                    deckSuppStr = "near";
                }
                else if (deckSupp == 2)
                {
                    deckSuppStr = "far";
                }
                else
                {
                    deckSuppStr = "None";
                }
            }
            else
            {
                deckSuppStr = "None";
            }

            return deckSuppStr;
        }

        /// <summary>
        /// Option 0 maps to Yes; every other value and a missing attribute map to No.
        /// </summary>
        public string GetTopColumn(ModelObject part, string side)
        {
            int topColumn = -1;

            string topColumnStr;
            string str = String.Format("qnecttopofcolumn{0}", side);
            if (part.GetUserProperty(str, ref topColumn))
            {
                if (topColumn == 0)
                {
                    topColumnStr = "Yes";
                }
                else
                {
                    topColumnStr = "No";
                }
            }
            else
            {
                topColumnStr = "No";
            }

            return topColumnStr;
        }

        /// <summary>
        /// Returns (true, current job name) when VelnotoPrevPref exists and the job name is
        /// non-empty; (false, previous job name) when VelnotoPrevPref is absent and a non-empty
        /// previous name is stored; null otherwise. When VelnotoPrevPref exists but the job name is
        /// empty, null is returned without looking at the previous name.
        /// </summary>
        public KeyValuePair<bool, string>? GetPreviousPref(ModelObject part, string side)
        {
            int pref = -1;

            string str = String.Format("VelnotoPrevPref{0}", side);
            if (part.GetUserProperty(str, ref pref))
            {
                string prevStr = string.Empty;
                if (part.GetUserProperty(String.Format("VelnotoJobName{0}", side), ref prevStr) && !string.IsNullOrEmpty(prevStr))
                {
                    return new KeyValuePair<bool, string>(true, prevStr);
                }
            }
            else
            {
                
                string Newpref = string.Empty;
                if (part.GetUserProperty(String.Format("VelnotoPrevJobName{0}", side), ref Newpref) && !string.IsNullOrEmpty(Newpref))
                {
                    return new KeyValuePair<bool, string>(false, Newpref);
                }
            }
            return null;
        }

        /// <summary>
        /// Missing attributes read as empty strings; returns stamped then current text when they
        /// differ, and two empty strings when equal.
        /// </summary>
        public static string[] stringChanged(ModelObject part, string currproperty, string oldproperty, bool logchange = false)
        {
            string curr = "";
            string old = "";

            part.GetUserProperty(oldproperty, ref old);
            part.GetUserProperty(currproperty, ref curr);

            if (curr == old)
                return new string[] { string.Empty, string.Empty };

            return new string[] { old, curr };
        }

        /// <summary>
        /// The capacity may be stored as a number or as text. A nonzero number is rounded to 3
        /// decimals and formatted in the current culture; zero or a missing number falls back to
        /// the text form. E.g. 12.34567 and 12.3457 both become 12.346 and count as equal.
        /// </summary>
        public static string[] connCapChanged(ModelObject part, string currproperty, string oldproperty, bool logchange = false)
        {
            double curr = 0.0;
            double old = 0.0;
            string currStr = "";
            string oldStr = "";

            if (part.GetUserProperty(oldproperty, ref old) && old != 0)
            {
                oldStr = Math.Round(old, 3).ToString();
            }
            if (part.GetUserProperty(currproperty, ref curr) && curr != 0)
            {
                currStr = Math.Round(curr, 3).ToString();
            }
            // The text read runs only when no nonzero number was found, so a numeric value takes
            // precedence.
            if (string.IsNullOrEmpty(oldStr))
            {
                part.GetUserProperty(oldproperty, ref oldStr);
            }
            if (string.IsNullOrEmpty(currStr))
            {
                part.GetUserProperty(currproperty, ref currStr);
            }
            if (currStr != oldStr)
                return new string[] { oldStr, currStr };
            return new string[] { string.Empty, string.Empty };
        }

        /// <summary>
        /// Missing values read as 0 and a difference must exceed 0.1: 1.00 against 1.05 returns
        /// null, 1.00 against 1.2 returns {1.00, 1.2}.
        /// </summary>
        public static double[] ValueChanged(ModelObject part, string currproperty, string oldproperty, bool logchange = false)
        {
            double curr = 0.0;
            double old = 0.0;

            part.GetUserProperty(oldproperty, ref old);
            part.GetUserProperty(currproperty, ref curr);

            if (curr == old)
                return null;

            if (Math.Abs(curr - old) > MAX_ROUNDING)
                return new double[] { old, curr };

            return null;
        }

        /// <summary>
        /// Returns null when the current text is missing, the integer stamp is missing or negative,
        /// or the text equals the stamp's decimal form. Otherwise returns {stamp, parsed text},
        /// with unparsable text becoming 0; e.g. stamp 42 with text 57 gives {42, 57}, and text 043
        /// gives {42, 43} because the strings differ.
        /// </summary>
        public static double[] IntJobValueChanged(ModelObject part, string currproperty, string oldproperty, bool logchange = false)
        {
            string curr = string.Empty;
            int old = -1;

            part.GetUserProperty(oldproperty, ref old);

            if (!part.GetUserProperty(currproperty, ref curr)) return null;

            if (old < 0)
                return null;

            if (curr == old.ToString())
                return null;

            int currInt;
            int.TryParse(curr, out currInt);

            return new double[] { old, currInt };
        }

        /// <summary>
        /// Both values start at -1, so an integer present on only one side, or a negative one, is
        /// never reported.
        /// </summary>
        public static double[] IntValueChanged(ModelObject part, string currproperty, string oldproperty, bool logchange = false)
        {
            int curr = -1;
            int old = -1;

            part.GetUserProperty(oldproperty, ref old);
            part.GetUserProperty(currproperty, ref curr);

            if (curr < 0) return null;

            if (old < 0)
                return null;

            if (curr == old)
                return null;

            return new double[] { old, curr };
        }

        /// <summary>
        /// The current value is text parsed with invariant culture. Present but unparsable text is
        /// reported at once as {stamp, 0}; absent text leaves 0 and the numeric rule of
        /// ValueChanged applies.
        /// </summary>
        public static double[] ValueChangedStringDouble(ModelObject part, string currproperty, string oldproperty, bool logchange = false)
        {
            double curr = 0.0;
            double old = 0.0;
            string currStr = string.Empty;

            part.GetUserProperty(oldproperty, ref old);

            if (part.GetUserProperty(currproperty, ref currStr) == true && !double.TryParse(currStr, NumberStyles.Any, CultureInfo.InvariantCulture, out curr))
            {
                return new double[] { old, curr };
            }

            if (curr == old)
                return null;

            if (Math.Abs(curr - old) > MAX_ROUNDING)
                return new double[] { old, curr };

            return null;
        }

        /// <summary>
        /// Like ValueChangedStringDouble except that absent or unparsable text reports nothing and
        /// the tolerance is 0.001: 2.5 against 2.5005 is unchanged, 2.5 against 2.502 is reported.
        /// </summary>
        public static double[] UDLValueChangedStringDouble(ModelObject part, string currproperty, string oldproperty, bool logchange = false)
        {
            double curr = 0.0;
            double old = 0.0;
            string currStr = string.Empty;

            part.GetUserProperty(oldproperty, ref old);

            if (part.GetUserProperty(currproperty, ref currStr) == true)
            {
                if (!double.TryParse(currStr, NumberStyles.Any, CultureInfo.InvariantCulture, out curr))
                {
                    return null;
                }
            }
            else
            {
                return null;
            }

            if (curr == old)
                return null;

            if (Math.Abs(curr - old) > 0.001)
                return new double[] { old, curr };

            return null;
        }

        /// <summary>
        /// Runs BeamChanged without the position check, then compares each contour point, and its
        /// chamfer when VelnotoVer is 1 or more, with the VelnotoCPoint&lt;i&gt; stamps, and tests
        /// that contour point 0 still lies in the plate's plane. A non-empty result gets the CP
        /// prefix.
        /// </summary>
        public static string[] ContourPlateChanged(ContourPlate plate, bool logchanges)
        {
            string reply = string.Empty;
            string reply1 = string.Empty;

            plate.Select();

            // Plate position is judged from the contour points and the plane test below rather
            // than from the coordinate system stamps.
            string[] p = BeamChanged(plate, false, true, logchanges);
            if (!string.IsNullOrEmpty(p[0]))
            {
                reply += p[0];
                reply1 += p[1];
            }


            double op = 0;

            for (int i = 0; i < plate.Contour.ContourPoints.Count; i++)
            {
                ContourPoint cont = plate.Contour.ContourPoints[i] as ContourPoint;
                // Each coordinate is compared only when its stamp exists, using Equal with the
                // default tolerance of 1.
                if (plate.GetUserProperty(String.Format(CultureInfo.InvariantCulture, "VelnotoCPoint{0}X", i), ref op)
                    && !Equal(op, cont.X))
                {
                    reply += cont.X;
                    reply1 += "point X value changed from " + op + " to " + cont.X + "\r\n";
                }

                op = 0;
                if (plate.GetUserProperty(String.Format(CultureInfo.InvariantCulture, "VelnotoCPoint{0}Y", i), ref op)
                    && !Equal(op, cont.Y))
                {
                    reply += cont.Y;
                    reply1 += "point Y value changed from " + op + " to " + cont.Y + "\r\n";
                }

                op = 0;
                if (plate.GetUserProperty(String.Format(CultureInfo.InvariantCulture, "VelnotoCPoint{0}Z", i), ref op)
                    && !Equal(op, cont.Z))
                {
                    reply += cont.Z;
                    reply1 += "point Z value changed from " + op + " to " + cont.Z + "\r\n";
                }

                // The distance from contour point 0 to the plane of the plate's coordinate system
                // must stay within 0.1; otherwise the plate is reported as moved and the loop
                // ends.
                GeometricPlane setOrigin = new GeometricPlane(plate.GetCoordinateSystem());
                if (Distance.PointToPlane((ContourPoint)plate.Contour.ContourPoints[0], setOrigin) > MAX_ROUNDING)
                {
                    reply += "ContourPlate moved";
                    reply1 += "ContourPlate moved\r\n";
                    break;
                }

                int ver = 0;
                // Chamfers are compared only for stamps written with VelnotoVer 1 or more.
                if (plate.GetUserProperty("VelnotoVer", ref ver) && ver >= 1)
                {
                    Chamfer originCham = cont.Chamfer;
                    string cStr = string.Empty;
                    // A stamped chamfer type with no chamfer now on the point, or a differing type
                    // name, is reported; coordinates and the two depths are compared only when a
                    // chamfer exists.
                    if (plate.GetUserProperty(String.Format(CultureInfo.InvariantCulture, "VelnotoCPoint{0}CT", i), ref cStr))
                    {
                        if (originCham == null)
                        {
                            reply += cStr;
                            reply1 += "Chamfer changed" + "\r\n";
                        }
                        else
                        {
                            if (cStr != originCham.Type.ToString())
                            {
                                reply += cStr;
                                reply1 += "Chamfer changed" + "\r\n";
                            }
                            op = 0;
                            if (plate.GetUserProperty(String.Format(CultureInfo.InvariantCulture, "VelnotoCPoint{0}CX", i), ref op)
                                && !Equal(op, originCham.X))
                            {
                                reply += originCham.X;
                                reply1 += "chamfer point X value changed from " + op + " to " + originCham.X + "\r\n";
                            }

                            op = 0;
                            if (plate.GetUserProperty(String.Format(CultureInfo.InvariantCulture, "VelnotoCPoint{0}CY", i), ref op)
                                && !Equal(op, originCham.Y))
                            {
                                reply += originCham.Y;
                                reply1 += "chamfer point Y value changed from " + op + " to " + originCham.Y + "\r\n";
                            }

                            op = 0;
                            if (plate.GetUserProperty(String.Format(CultureInfo.InvariantCulture, "VelnotoCPoint{0}CZ1", i), ref op)
                                && !Equal(op, originCham.DZ1))
                            {
                                reply += originCham.DZ1;
                                reply1 += "chamfer point Dz1 value changed from " + op + " to " + originCham.DZ1 + "\r\n";
                            }

                            op = 0;
                            if (plate.GetUserProperty(String.Format(CultureInfo.InvariantCulture, "VelnotoCPoint{0}CZ2", i), ref op)
                                && !Equal(op, originCham.DZ2))
                            {
                                reply += originCham.DZ2;
                                reply1 += "chamfer point Dz2 value changed from " + op + " to " + originCham.DZ2 + "\r\n";
                            }
                        }
                    }
                    else if (originCham != null)
                    {
                        reply += originCham.Type.ToString();
                        reply1 += "Chamfer changed" + "\r\n";
                    }
                }

            }
            if (!string.IsNullOrEmpty(reply))
            {
                return new string[] { "CP" + reply, reply1 };
            }
            else
            {
                return new string[] { string.Empty, string.Empty };
            }
        }

        /// <summary>
        /// Checks a bolt group. Its position from PositionChanged is always included. With
        /// VelnotoVer 1 or more every stamped bolt property, hole, nut and washer flag and the
        /// first and last bolt positions are compared, with missing stamps read as defaults;
        /// otherwise a smaller set is compared for BoltArray and BoltXYList, each value only when
        /// its stamp exists. A non-empty result gets the BA prefix.
        /// </summary>
        public static string[] BoltChanged(BoltGroup bolts, bool logchanges)
        {
            string guid = ModelHandler.GetGUID(bolts);

            string reply = string.Empty;
            string reply1 = string.Empty;

            string[] p = PositionChanged(bolts, true);
            if (!string.IsNullOrEmpty(p[0]))
            {
                reply += p[0];
                reply1 += p[1];
            }


            int ver = 0;
            if (bolts.GetUserProperty("VelnotoVer", ref ver) && ver >= 1)
            {
                string b_org = "false";
                bolts.GetUserProperty("VelnotoBoltTrue", ref b_org);
                // Flags are compared as upper-case text, so True and TRUE match; size and standard
                // are compared only when both the stamp and the live group say a bolt exists.
                if (bolts.Bolt.ToString().ToUpper() == b_org.ToUpper())
                {
                    if (bolts.Bolt == true)
                    {
                        double origStr = 0.0;
                        bolts.GetUserProperty("VelnotoBoltSize", ref origStr);
                        if (!Equal(origStr, bolts.BoltSize))
                        {
                            reply += bolts.BoltSize;
                            reply1 += "BoltGroup boltsize changed from " + origStr + " to " + bolts.BoltSize + "\r\n";
                        }
                        string origString = string.Empty;
                        bolts.GetUserProperty("VelnotoBoltStandard", ref origString);
                        if (bolts.BoltStandard != origString)
                        {
                            reply += bolts.BoltStandard;
                            reply1 += "BoltGroup BoltStandard changed from " + origString + " to " + bolts.BoltStandard + "\r\n";
                        }
                    }
                }
                else
                {
                    // When the bolt flag itself differs, size and standard are not compared.
                    reply += bolts.Bolt.ToString();
                    reply1 += "BoltGroup bolt changed from " + b_org + " to " + bolts.Bolt.ToString() + "\r\n";
                }

                // Tolerance and slotted-hole sizes use Equal with the default tolerance of 1.
                double tolOrig = 0.0;
                bolts.GetUserProperty("VelnotoHoleTolerance", ref tolOrig);
                if (!Equal(tolOrig, bolts.Tolerance))
                {
                    reply += bolts.Tolerance;
                    reply1 += "BoltGroup Tolerance changed from " + tolOrig + " to " + bolts.Tolerance + "\r\n";
                }

                double shXOrig = 0.0;
                bolts.GetUserProperty("VelnotoSlottedHoleX", ref shXOrig);
                if (!Equal(shXOrig, bolts.SlottedHoleX))
                {
                    reply += bolts.SlottedHoleX;
                    reply1 += "BoltGroup SlottedHoleX changed from " + shXOrig + " to " + bolts.SlottedHoleX + "\r\n";
                }

                double shYOrig = 0.0;
                bolts.GetUserProperty("VelnotoSlottedHoleY", ref shYOrig);
                if (!Equal(shYOrig, bolts.SlottedHoleY))
                {
                    reply += bolts.SlottedHoleY;
                    reply1 += "BoltGroup SlottedHoleY changed from " + shYOrig + " to " + bolts.SlottedHoleY + "\r\n";
                }

                string retStringOrig = string.Empty;
                bolts.GetUserProperty("VelnotoRotateSlots", ref retStringOrig);
                if (bolts.RotateSlots.ToString() != retStringOrig)
                {
                    reply += bolts.RotateSlots;
                    reply1 += "BoltGroup RotateSlots changed from " + retStringOrig + " to " + bolts.RotateSlots + "\r\n";
                }

                int boltTypeOrig = -1;
                bolts.GetUserProperty("VelnotoType", ref boltTypeOrig);
                // Enum values are compared as integers with the stamped integer; a missing stamp
                // leaves -1 for the comparison.
                if (Convert.ToInt16(bolts.BoltType) != boltTypeOrig)
                {
                    reply += bolts.BoltType;
                    // The stamped integer is cast back to the enum only to print a readable name
                    // in the log text.
                    reply1 += "BoltGroup bolt type changed from " + (BoltGroup.BoltTypeEnum)boltTypeOrig + " to " + bolts.BoltType + "\r\n";
                }

                int holeTypeOrig = -1;
                bolts.GetUserProperty("VelnotoHoleType", ref holeTypeOrig);
                if (Convert.ToInt16(bolts.HoleType) != holeTypeOrig)
                {
                    reply += bolts.HoleType;
                    reply1 += "BoltGroup bolt hole type changed from " + (BoltGroup.BoltHoleTypeEnum)holeTypeOrig + " to " + bolts.HoleType + "\r\n";
                }

                int theadInMatOrig = -1;
                bolts.GetUserProperty("VelnotoThread", ref theadInMatOrig);
                if (Convert.ToInt16(bolts.ThreadInMaterial) != theadInMatOrig)
                {
                    reply += bolts.ThreadInMaterial;
                    reply1 += "BoltGroup thread in material changed from " + (BoltGroup.BoltThreadInMaterialEnum)theadInMatOrig + " to " + bolts.ThreadInMaterial + "\r\n";
                }

                string connAsOrig = "false";
                bolts.GetUserProperty("VelnotoConnectAs", ref connAsOrig);
                // Booleans stamped as text default to false when missing, so a live false matches
                // an absent stamp.
                if (bolts.ConnectAssemblies.ToString().ToUpper() != connAsOrig.ToUpper())
                {
                    reply += bolts.Hole1.ToString();
                    reply1 += "BoltGroup Connected changed from " + connAsOrig + " to " + bolts.ConnectAssemblies.ToString() + "\r\n";
                }

                double cutOrig = 0.0;
                bolts.GetUserProperty("VelnotoCutL", ref cutOrig);
                if (!Equal(cutOrig, bolts.CutLength))
                {
                    reply += bolts.Hole1.ToString();
                    reply1 += "BoltGroup Cut Length changed from " + cutOrig + " to " + bolts.CutLength + "\r\n";
                }

                double extraOrig = 0.0;
                bolts.GetUserProperty("VelnotoExtraL", ref extraOrig);
                if (!Equal(extraOrig, bolts.ExtraLength))
                {
                    reply += bolts.Hole1.ToString();
                    reply1 += "BoltGroup Extra Length changed from " + extraOrig + " to " + bolts.ExtraLength + "\r\n";
                }

                // Hole, nut and washer flags follow the same case-insensitive text comparison, one
                // stamp each.
                string h1Orig = "false";
                bolts.GetUserProperty("VelnotoHole1", ref h1Orig);
                if (bolts.Hole1.ToString().ToUpper() != h1Orig.ToUpper())
                {
                    reply += bolts.Hole1.ToString();
                    reply1 += "BoltGroup hole 1 changed from " + h1Orig + " to " + bolts.Hole1.ToString() + "\r\n";
                }

                string h2Orig = "false";
                bolts.GetUserProperty("VelnotoHole2", ref h2Orig);
                if (bolts.Hole2.ToString().ToUpper() != h2Orig.ToUpper())
                {
                    reply += bolts.Hole2.ToString();
                    reply1 += "BoltGroup hole 2 changed from " + h2Orig + " to " + bolts.Hole2.ToString() + "\r\n";
                }

                string h3Orig = "false";
                bolts.GetUserProperty("VelnotoHole3", ref h3Orig);
                if (bolts.Hole3.ToString().ToUpper() != h3Orig.ToUpper())
                {
                    reply += bolts.Hole3.ToString();
                    reply1 += "BoltGroup hole 3 changed from " + h3Orig + " to " + bolts.Hole3.ToString() + "\r\n";
                }

                string h4Orig = "false";
                bolts.GetUserProperty("VelnotoHole4", ref h4Orig);
                if (bolts.Hole4.ToString().ToUpper() != h4Orig.ToUpper())
                {
                    reply += bolts.Hole4.ToString();
                    reply1 += "BoltGroup hole 4 changed from " + h4Orig + " to " + bolts.Hole4.ToString() + "\r\n";
                }
                string h5Orig = "false";
                bolts.GetUserProperty("VelnotoHole5", ref h5Orig);
                if (bolts.Hole5.ToString().ToUpper() != h5Orig.ToUpper())
                {
                    reply += bolts.Hole5.ToString();
                    reply1 += "BoltGroup hole 5 changed from " + h5Orig + " to " + bolts.Hole5.ToString() + "\r\n";
                }

                string nut1Orig = "false";
                bolts.GetUserProperty("VelnotoNut1", ref nut1Orig);
                if (bolts.Nut1.ToString().ToUpper() != nut1Orig.ToUpper())
                {
                    reply += bolts.Nut1.ToString();
                    reply1 += "BoltGroup Nut 1 changed from " + nut1Orig + " to " + bolts.Nut1.ToString() + "\r\n";
                }

                string nut2Orig = "false";
                bolts.GetUserProperty("VelnotoNut2", ref nut2Orig);
                if (bolts.Nut2.ToString().ToUpper() != nut2Orig.ToUpper())
                {
                    reply += bolts.Nut2.ToString();
                    reply1 += "BoltGroup Nut 2 changed from " + nut2Orig + " to " + bolts.Nut2.ToString() + "\r\n";
                }


                string wash1Orig = "false";
                bolts.GetUserProperty("VelnotoWasher1", ref wash1Orig);
                if (bolts.Washer1.ToString().ToUpper() != wash1Orig.ToUpper())
                {
                    reply += bolts.Washer1.ToString();
                    reply1 += "BoltGroup Washer 1 changed from " + wash1Orig + " to " + bolts.Washer1.ToString() + "\r\n";
                }

                string wash2Orig = "false";
                bolts.GetUserProperty("VelnotoWasher2", ref wash2Orig);
                if (bolts.Washer2.ToString().ToUpper() != wash2Orig.ToUpper())
                {
                    reply += bolts.Washer2.ToString();
                    reply1 += "BoltGroup Washer 2 changed from " + wash2Orig + " to " + bolts.Washer2.ToString() + "\r\n";
                }

                string wash3Orig = "false";
                bolts.GetUserProperty("VelnotoWasher3", ref wash3Orig);
                if (bolts.Washer3.ToString().ToUpper() != wash3Orig.ToUpper())
                {
                    reply += bolts.Washer3.ToString();
                    reply1 += "BoltGroup Washer 3 changed from " + wash3Orig + " to " + bolts.Washer3.ToString() + "\r\n";
                }

                // Positions are read in the bolted part's coordinate system so they can be
                // compared with text stamped in that system; the finally block then sets the
                // global plane.
                Part plate = bolts.PartToBoltTo;
                try
                {
                    TransformationPlane workPlane = new TransformationPlane(plate.GetCoordinateSystem());
                    model.GetWorkPlaneHandler().SetCurrentTransformationPlane(workPlane);

                    // Only the first and last positions are joined as text and compared exactly
                    // with VelnotoPositions, together with the bolt count stamped in VelnotoTotal.
                    string a1 = bolts.BoltPositions[0].ToString() + bolts.BoltPositions[bolts.BoltPositions.Count - 1].ToString();
                    string a2 = string.Empty;
                    bolts.GetUserProperty("VelnotoPositions", ref a2);
                    int a3 = 0;
                    bolts.GetUserProperty("VelnotoTotal", ref a3);
                    if (a3 != bolts.BoltPositions.Count || a1 != a2)
                    {
                        reply += bolts.BoltPositions.Count;
                        reply1 += "BoltGroup number/position of bolts changed" + "\r\n";
                    }
                }
                catch
                { }
                finally
                {
                    model.GetWorkPlaneHandler().SetCurrentTransformationPlane(new TransformationPlane());
                }


            }
            else if (bolts is BoltArray)
            {
                // Without VelnotoVer only a BoltArray or BoltXYList gets further checks; any other
                // group type is checked for position only.
                BoltArray b = bolts as BoltArray;

                double setOrigin = 0.0;

                string str = string.Empty;
                if (b.Bolt == true)
                {
                    if (b.GetUserProperty("VelnotoBoltSize", ref setOrigin) && !Equal(setOrigin, b.BoltSize))
                    {
                        reply += b.BoltSize;
                        reply1 += "BoltGroup boltsize changed from " + setOrigin + " to " + b.BoltSize + "\r\n";
                    }
                    if (b.GetUserProperty("VelnotoBoltStandard", ref str) && b.BoltStandard != str)
                    {
                        reply += b.BoltStandard;
                        reply1 += "BoltGroup BoltStandard changed from " + str + " to " + b.BoltStandard + "\r\n";
                    }
                }

                int rows = 0;
                // The X distance count is compared with VelnotoRows and the Y count with
                // VelnotoColumns; rows is reused for both.
                if (b.GetUserProperty("VelnotoRows", ref rows) && b.GetBoltDistXCount() != rows)
                {
                    reply += b.GetBoltDistXCount();
                    reply1 += "BoltGroup GetBoltDistXCount() changed from " + rows + " to " + b.GetBoltDistXCount() + "\r\n";
                }

                // Spacing is compared only for the first distance and only when more than one
                // distance is defined.
                if (b.GetBoltDistXCount() > 1 && b.GetUserProperty("VelnotoRowSpacing", ref setOrigin) && !Equal(setOrigin, b.GetBoltDistX(0)))
                {
                    reply += b.GetBoltDistX(0);
                    reply1 += "BoltGroup GetBoltDistX(0) changed from " + setOrigin + " to " + b.GetBoltDistX(0) + "\r\n";
                }

                if (b.GetUserProperty("VelnotoColumns", ref rows) && b.GetBoltDistYCount() != rows)
                {
                    reply += b.GetBoltDistYCount();
                    reply1 += "BoltGroup GetBoltDistYCount() changed from " + rows + " to " + b.GetBoltDistYCount() + "\r\n";
                }

                if (b.GetBoltDistYCount() > 1 && b.GetUserProperty("VelnotoColumnSpacing", ref setOrigin) && !Equal(setOrigin, b.GetBoltDistY(0)))
                {
                    reply += b.GetBoltDistY(0);
                    reply1 += "BoltGroup GetBoltDistY(0) changed from " + setOrigin + " to " + b.GetBoltDistY(0) + "\r\n";
                }

                if (b.GetUserProperty("VelnotoHoleTolerance", ref setOrigin) && !Equal(setOrigin, b.Tolerance))
                {
                    reply += b.Tolerance;
                    reply1 += "BoltGroup Tolerance changed from " + setOrigin + " to " + b.Tolerance + "\r\n";
                }

                if (b.GetUserProperty("VelnotoSlottedHoleX", ref setOrigin) && !Equal(setOrigin, b.SlottedHoleX))
                {
                    reply += b.SlottedHoleX;
                    reply1 += "BoltGroup SlottedHoleX changed from " + setOrigin + " to " + b.SlottedHoleX + "\r\n";
                }

                if (b.GetUserProperty("VelnotoSlottedHoleY", ref setOrigin) && !Equal(setOrigin, b.SlottedHoleY))
                {
                    reply += b.SlottedHoleY;
                    reply1 += "BoltGroup SlottedHoleY changed from " + setOrigin + " to " + b.SlottedHoleY + "\r\n";
                }

                // Slot rotation is compared as the enum's text against the stamp.
                if (b.GetUserProperty("VelnotoRotateSlots", ref str))
                {
                    if (b.RotateSlots.ToString() != str)
                    {
                        reply += b.RotateSlots;
                        reply1 += "BoltGroup RotateSlots changed from " + str + " to " + b.RotateSlots + "\r\n";
                    }
                }


            }

            else if (bolts is BoltXYList)
            {
                // Same checks as the BoltArray branch, applied to an XY list group.
                BoltXYList xyBolts = bolts as BoltXYList;

                double setOrigin = 0.0;

                string str = string.Empty;
                if (xyBolts.Bolt == true)
                {
                    if (xyBolts.GetUserProperty("VelnotoBoltSize", ref setOrigin) && !Equal(setOrigin, xyBolts.BoltSize))
                    {
                        reply += xyBolts.BoltSize;
                        reply1 += "BoltGroup boltsize changed from " + setOrigin + " to " + xyBolts.BoltSize + "\r\n";
                    }
                    if (xyBolts.GetUserProperty("VelnotoBoltStandard", ref str) && xyBolts.BoltStandard != str)
                    {
                        reply += xyBolts.BoltStandard;
                        reply1 += "BoltGroup BoltStandard changed from " + str + " to " + xyBolts.BoltStandard + "\r\n";
                    }
                }

                int rows = 0;
                if (xyBolts.GetUserProperty("VelnotoRows", ref rows) && xyBolts.GetBoltDistXCount() != rows)
                {
                    reply += xyBolts.GetBoltDistXCount();
                    reply1 += "BoltGroup GetBoltDistXCount() changed from " + rows + " to " + xyBolts.GetBoltDistXCount() + "\r\n";
                }

                if (xyBolts.GetBoltDistXCount() > 1 && xyBolts.GetUserProperty("VelnotoRowSpacing", ref setOrigin) && !Equal(setOrigin, xyBolts.GetBoltDistX(0)))
                {
                    reply += xyBolts.GetBoltDistX(0);
                    reply1 += "BoltGroup GetBoltDistX(0) changed from " + setOrigin + " to " + xyBolts.GetBoltDistX(0) + "\r\n";
                }

                if (xyBolts.GetUserProperty("VelnotoColumns", ref rows) && xyBolts.GetBoltDistYCount() != rows)
                {
                    reply += xyBolts.GetBoltDistYCount();
                    reply1 += "BoltGroup GetBoltDistYCount() changed from " + rows + " to " + xyBolts.GetBoltDistYCount() + "\r\n";
                }

                if (xyBolts.GetBoltDistYCount() > 1 && xyBolts.GetUserProperty("VelnotoColumnSpacing", ref setOrigin) && !Equal(setOrigin, xyBolts.GetBoltDistY(0)))
                {
                    reply += xyBolts.GetBoltDistY(0);
                    reply1 += "BoltGroup GetBoltDistY(0) changed from " + setOrigin + " to " + xyBolts.GetBoltDistY(0) + "\r\n";
                }

                if (xyBolts.GetUserProperty("VelnotoHoleTolerance", ref setOrigin) && !Equal(setOrigin, xyBolts.Tolerance))
                {
                    reply += xyBolts.Tolerance;
                    reply1 += "BoltGroup Tolerance changed from " + setOrigin + " to " + xyBolts.Tolerance + "\r\n";
                }

                if (xyBolts.GetUserProperty("VelnotoSlottedHoleX", ref setOrigin) && !Equal(setOrigin, xyBolts.SlottedHoleX))
                {
                    reply += xyBolts.SlottedHoleX;
                    reply1 += "BoltGroup SlottedHoleX changed from " + setOrigin + " to " + xyBolts.SlottedHoleX + "\r\n";
                }

                if (xyBolts.GetUserProperty("VelnotoSlottedHoleY", ref setOrigin) && !Equal(setOrigin, xyBolts.SlottedHoleY))
                {
                    reply += xyBolts.SlottedHoleY;
                    reply1 += "BoltGroup SlottedHoleY changed from " + setOrigin + " to " + xyBolts.SlottedHoleY + "\r\n";
                }

                if (xyBolts.GetUserProperty("VelnotoRotateSlots", ref str))
                {
                    if (xyBolts.RotateSlots.ToString() != str)
                    {
                        reply += xyBolts.RotateSlots;
                        reply1 += "BoltGroup RotateSlots changed from " + str + " to " + xyBolts.RotateSlots + "\r\n";
                    }
                }
            }

            if (!string.IsNullOrEmpty(reply))
            {
                return new string[] { "BA" + reply, reply1 };
            }
            else
            {
                return new string[] { string.Empty, string.Empty };
            }
        }

        /// <summary>
        /// Checks a weld. With VelnotoVer 1 or more every stamped property and a text fingerprint
        /// of the weld geometry are compared, missing stamps reading as empty or 0. Otherwise only
        /// those type, size, angle, length, root and throat values that have stamps are compared,
        /// plus the around-weld flag, and position is added only for a PolygonWeld. A non-empty
        /// result gets the WE prefix.
        /// </summary>
        public static string[] WeldChanged(BaseWeld weld, bool logchanges)
        {
            string guid = ModelHandler.GetGUID(weld);
            string reply = string.Empty;
            string reply1 = string.Empty;

            // The position result is consulted only in the branch for stamps without VelnotoVer.
            string[] p = PositionChanged(weld, true);

            int ver = 0;
            if (weld.GetUserProperty("VelnotoVer", ref ver) && ver >= 1)
            {
                string str = "false";
                weld.GetUserProperty("VelnotoAroundWeld", ref str);
                // The around-weld flag is compared as case-insensitive text.
                if (weld.AroundWeld.ToString().ToUpper() != str.ToUpper())
                {
                    reply += "WE01";
                    reply1 += "Weld AroundWeld changed from " + str + " to " + weld.AroundWeld.ToString() + "\r\n";
                }

                string shapeOrig = string.Empty;
                weld.GetUserProperty("VelnotoShape", ref shapeOrig);
                if (weld.IntermittentType.ToString().ToUpper() != shapeOrig.ToUpper())
                {
                    reply += weld.IntermittentType;
                    reply1 += "Weld Shape changed from " + shapeOrig + " to " + weld.IntermittentType + "\r\n";
                }

                string connectAsOrig = string.Empty;
                weld.GetUserProperty("VelnotoConnectAs", ref connectAsOrig);
                if (weld.ConnectAssemblies.ToString().ToUpper() != connectAsOrig.ToUpper())
                {
                    reply += weld.ConnectAssemblies.ToString();
                    reply1 += "Weld Connect changed from " + connectAsOrig + " to " + weld.ConnectAssemblies.ToString() + "\r\n";
                }

                string placementOrig = string.Empty;
                weld.GetUserProperty("VelnotoPlacement", ref placementOrig);
                if (weld.Placement.ToString().ToUpper() != placementOrig.ToUpper())
                {
                    reply += weld.Placement;
                    reply1 += "Weld Placement changed from " + placementOrig + " to " + weld.Placement + "\r\n";
                }

                string preparationOrig = string.Empty;
                weld.GetUserProperty("VelnotoPreparation", ref preparationOrig);
                if (weld.Preparation.ToString().ToUpper() != preparationOrig.ToUpper())
                {
                    reply += weld.Preparation;
                    reply1 += "Weld Preparation changed from " + preparationOrig + " to " + weld.Preparation + "\r\n";
                }

                string prefixAboveOrig = string.Empty;
                weld.GetUserProperty("VelnotoPrefixAbove", ref prefixAboveOrig);
                // Prefixes, types and contours are compared as exact enum or text forms against
                // their stamps.
                if (weld.PrefixAboveLine.ToString() != prefixAboveOrig)
                {
                    reply += weld.PrefixAboveLine;
                    reply1 += "Weld PrefixAbove changed from " + prefixAboveOrig + " to " + weld.PrefixAboveLine + "\r\n";
                }

                string prefixBelowOrig = string.Empty;
                weld.GetUserProperty("VelnotoPrefixBelow", ref prefixBelowOrig);
                if (weld.PrefixBelowLine.ToString() != prefixBelowOrig)
                {
                    reply += weld.PrefixBelowLine;
                    reply1 += "Weld PrefixBelow changed from " + prefixBelowOrig + " to " + weld.PrefixBelowLine + "\r\n";
                }

                string typeAboveOrig = string.Empty;
                weld.GetUserProperty("VelnotoTypeAbove", ref typeAboveOrig);
                if (weld.TypeAbove.ToString() != typeAboveOrig)
                {
                    reply += weld.TypeAbove;
                    reply1 += "Weld TypeAbove changed from " + typeAboveOrig + " to " + weld.TypeAbove + "\r\n";
                }

                string typeBelowOrig = string.Empty;
                weld.GetUserProperty("VelnotoTypeBelow", ref typeBelowOrig);
                if (weld.TypeBelow.ToString() != typeBelowOrig)
                {
                    reply += weld.TypeBelow;
                    reply1 += "Weld TypeBelow changed from " + typeBelowOrig + " to " + weld.TypeBelow + "\r\n";
                }

                // Numeric weld values use Equal with the default tolerance of 1.
                double refItemFlt = 0.0;
                double originItemFlt = 0;
                weld.GetUserProperty("VelnotoSizeAbove", ref originItemFlt);
                if (!Equal(originItemFlt, weld.SizeAbove))
                {
                    reply += weld.SizeAbove;
                    reply1 += "Weld SizeAbove changed from " + originItemFlt + " to " + weld.SizeAbove + "\r\n";
                }

                refItemFlt = 0;
                weld.GetUserProperty("VelnotoSizeBelow", ref refItemFlt);
                if (!Equal(refItemFlt, weld.SizeBelow))
                {
                    reply += weld.SizeBelow;
                    reply1 += "Weld SizeBelow changed from " + refItemFlt + " to " + weld.SizeBelow + "\r\n";
                }

                refItemFlt = 0;
                weld.GetUserProperty("VelnotoAngleAbove", ref refItemFlt);
                if (!Equal(refItemFlt, weld.AngleAbove))
                {
                    reply += weld.AngleAbove;
                    reply1 += "Weld AngleAbove changed from " + refItemFlt + " to " + weld.AngleAbove + "\r\n";
                }

                refItemFlt = 0;
                weld.GetUserProperty("VelnotoAngleBelow", ref refItemFlt);
                if (!Equal(refItemFlt, weld.AngleBelow))
                {
                    reply += weld.AngleBelow;
                    reply1 += "Weld AngleBelow changed from " + refItemFlt + " to " + weld.AngleBelow + "\r\n";
                }

                string contourAboveOrig = string.Empty;
                weld.GetUserProperty("VelnotoContourAbove", ref contourAboveOrig);
                if (weld.ContourAbove.ToString() != contourAboveOrig)
                {
                    reply += weld.ContourAbove;
                    reply1 += "Weld VelnotoContourAbove changed from " + contourAboveOrig + " to " + weld.ContourAbove + "\r\n";
                }

                string contourBelowOrig = string.Empty;
                weld.GetUserProperty("VelnotoContourBelow", ref contourBelowOrig);
                if (weld.ContourBelow.ToString() != contourBelowOrig)
                {
                    reply += weld.ContourBelow;
                    reply1 += "Weld VelnotoContourBelow changed from " + contourBelowOrig + " to " + weld.ContourBelow + "\r\n";
                }

                refItemFlt = 0;
                weld.GetUserProperty("VelnotoRootFaceAbove", ref refItemFlt);
                if (!Equal(refItemFlt, weld.RootFaceAbove))
                {
                    reply += weld.RootFaceAbove;
                    reply1 += "Weld RootFaceAbove changed from " + refItemFlt + " to " + weld.RootFaceAbove + "\r\n";
                }

                refItemFlt = 0;
                weld.GetUserProperty("VelnotoRootFaceBelow", ref refItemFlt);
                if (!Equal(refItemFlt, weld.RootFaceBelow))
                {
                    reply += weld.RootFaceBelow;
                    reply1 += "Weld RootFaceBelow changed from " + refItemFlt + " to " + weld.RootFaceBelow + "\r\n";
                }

                refItemFlt = 0;
                weld.GetUserProperty("VelnotoEffThroatAbove", ref refItemFlt);
                if (!Equal(refItemFlt, weld.EffectiveThroatAbove))
                {
                    reply += weld.EffectiveThroatAbove;
                    reply1 += "Weld EffectiveThroatAbove changed from " + refItemFlt + " to " + weld.EffectiveThroatAbove + "\r\n";
                }

                refItemFlt = 0;
                weld.GetUserProperty("VelnotoEffThroatBelow", ref refItemFlt);
                if (!Equal(refItemFlt, weld.EffectiveThroatBelow))
                {
                    reply += weld.EffectiveThroatBelow;
                    reply1 += "Weld EffectiveThroatBelow changed from " + refItemFlt + " to " + weld.EffectiveThroatBelow + "\r\n";
                }

                refItemFlt = 0;
                weld.GetUserProperty("VelnotoRootSizeAbove", ref refItemFlt);
                if (!Equal(refItemFlt, weld.RootOpeningAbove))
                {
                    reply += weld.RootOpeningAbove;
                    reply1 += "Weld RootSizeAbove changed from " + refItemFlt + " to " + weld.RootOpeningAbove + "\r\n";
                }

                refItemFlt = 0;
                weld.GetUserProperty("VelnotoRootSizeBelow", ref refItemFlt);
                if (!Equal(refItemFlt, weld.RootOpeningBelow))
                {
                    reply += weld.RootOpeningBelow;
                    reply1 += "Weld RootSizeBelow changed from " + refItemFlt + " to " + weld.RootOpeningBelow + "\r\n";
                }

                // Integer increment stamps are compared through the double overload of Equal.
                int intItemFlt = 0;
                weld.GetUserProperty("VelnotoIncrAbove", ref intItemFlt);
                if (!Equal(intItemFlt, weld.IncrementAmountAbove))
                {
                    reply += weld.IncrementAmountAbove;
                    reply1 += "Weld IncrementAmountAbove changed from " + intItemFlt + " to " + weld.IncrementAmountAbove + "\r\n";
                }

                int intValue2 = 0;
                weld.GetUserProperty("VelnotoIncrBelow", ref intValue2);
                if (!Equal(intValue2, weld.IncrementAmountBelow))
                {
                    reply += weld.IncrementAmountBelow;
                    reply1 += "Weld IncrementAmountBelow changed from " + intValue2 + " to " + weld.IncrementAmountBelow + "\r\n";
                }

                double doubleValue = 0.0;
                double setBolt = 0.0;
                weld.GetUserProperty("VelnotoLengthAbove", ref doubleValue);
                if (!Equal(doubleValue, weld.LengthAbove))
                {
                    reply += weld.LengthAbove;
                    reply1 += "Weld LengthAbove changed from " + doubleValue + " to " + weld.LengthAbove + "\r\n";
                }

                setBolt = 0;
                weld.GetUserProperty("VelnotoLengthBelow", ref setBolt);
                if (!Equal(setBolt, weld.LengthBelow))
                {
                    reply += weld.LengthBelow;
                    reply1 += "Weld LengthBelow changed from " + setBolt + " to " + weld.LengthBelow + "\r\n";
                }

                double pitchAboveOrig = 0.0;
                double setHole = 0.0;
                weld.GetUserProperty("VelnotoPitchAbove", ref pitchAboveOrig);
                if (!Equal(pitchAboveOrig, weld.PitchAbove))
                {
                    reply += weld.PitchAbove;
                    reply1 += "Weld PitchAbove changed from " + pitchAboveOrig + " to " + weld.PitchAbove + "\r\n";
                }

                setHole = 0;
                weld.GetUserProperty("VelnotoPitchBelow", ref setHole);
                if (!Equal(setHole, weld.PitchBelow))
                {
                    reply += weld.PitchBelow;
                    reply1 += "Weld PitchBelow changed from " + setHole + " to " + weld.PitchBelow + "\r\n";
                }

                string electClassOrig = string.Empty;
                weld.GetUserProperty("VelnotoElectClass", ref electClassOrig);
                if (weld.ElectrodeClassification.ToString() != electClassOrig)
                {
                    reply += weld.ElectrodeClassification;
                    reply1 += "Weld Electrode Classification changed from " + electClassOrig + " to " + weld.ElectrodeClassification + "\r\n";
                }

                double electStrenOrig = 0.0;
                double electCoefOrig = 0.0;
                weld.GetUserProperty("VelnotoElectStren", ref electStrenOrig);
                if (!Equal(electStrenOrig, weld.ElectrodeStrength))
                {
                    reply += weld.ElectrodeStrength;
                    reply1 += "Weld Electrode Strength changed from " + electStrenOrig + " to " + weld.ElectrodeStrength + "\r\n";
                }

                electCoefOrig = 0;
                weld.GetUserProperty("VelnotoElectCoef", ref electCoefOrig);
                if (!Equal(electCoefOrig, weld.ElectrodeCoefficient))
                {
                    reply += weld.ElectrodeCoefficient;
                    reply1 += "Weld Electrode Coefficient changed from " + electCoefOrig + " to " + weld.ElectrodeCoefficient + "\r\n";
                }

                string electProcOrig = string.Empty;
                weld.GetUserProperty("VelnotoElectProc", ref electProcOrig);
                if (weld.ProcessType.ToString() != electProcOrig)
                {
                    reply += weld.ProcessType;
                    reply1 += "Weld Electrode Process Type changed from " + electProcOrig + " to " + weld.ProcessType + "\r\n";
                }

                string refTextOrig = string.Empty;
                weld.GetUserProperty("VelnotoElectRefT", ref refTextOrig);

                // Reference text counts as changed when a value appears where none was stamped, or
                // when the live text no longer starts with the stamped text; text added after the
                // stamped part is accepted.
                if ((string.IsNullOrEmpty(refTextOrig) && !string.IsNullOrEmpty(weld.ReferenceText))
                    || (!string.IsNullOrEmpty(refTextOrig) && !weld.ReferenceText.StartsWith(refTextOrig)))
                {
                    reply += weld.ReferenceText;
                    reply1 += "Weld Electrode Reference Text changed from " + refTextOrig + " to " + weld.ReferenceText + "\r\n";
                }


                // The fingerprint joins, for each polygon with at least two points, a running
                // index and its first, last and second-last points, while point counts are summed;
                // e.g. polygons of 4 and 3 points give a total of 7.
                ArrayList weldGeoms = weld.GetWeldGeometries();
                string geom = string.Empty;
                int totalgeom = 0;
                foreach (Tekla.Structures.Model.Welding.WeldGeometry geometry in weldGeoms)
                {
                    if (geometry != null)
                    {
                        int pl = 1;
                        foreach (Polygon poly in geometry.Polygons)
                        {
                            if (poly != null && poly.Points != null && poly.Points.Count > 1)
                            {
                                geom += pl.ToString() + poly.Points[0].ToString() + poly.Points[poly.Points.Count - 1].ToString() + poly.Points[poly.Points.Count - 2].ToString();
                                totalgeom += poly.Points.Count;
                                pl++;
                            }
                        }
                    }
                }
                string geomOrig = string.Empty;
                int totalgeomOrig = 0;
                weld.GetUserProperty("VelnotoGeom", ref geomOrig);
                weld.GetUserProperty("VelnotoGeomTotal", ref totalgeomOrig);
                // Reported when the point total differs or the fingerprint no longer starts with
                // the stamped one.
                if (totalgeomOrig != totalgeom || !geom.StartsWith(geomOrig))
                {
                    reply += totalgeom;
                    reply1 += "Weld geometry changed" + "\r\n";
                }
            }
            else
            {
                // Without VelnotoVer only a PolygonWeld contributes its position change.
                if (weld.GetType().Name == "PolygonWeld" && !string.IsNullOrEmpty(p[0]))
                {
                    reply += p[0];
                    reply1 += p[1];
                }


                // origInfo is reused for every value, but each comparison runs only after its own
                // successful read.
                double origInfo = 0;


                string originItem = string.Empty;
                if (weld.GetUserProperty("VelnotoTypeAbove", ref originItem))
                {
                    if (weld.TypeAbove.ToString() != originItem)
                    {
                        reply += weld.TypeAbove;
                        reply1 += "Weld TypeAbove changed from " + originItem + " to " + weld.TypeAbove + "\r\n";
                    }
                }
                if (weld.GetUserProperty("VelnotoSizeAbove", ref origInfo) && !Equal(origInfo, weld.SizeAbove))
                {
                    reply += weld.SizeAbove;
                    reply1 += "Weld SizeAbove changed from " + origInfo + " to " + weld.SizeAbove + "\r\n";
                }
                if (weld.GetUserProperty("VelnotoAngleAbove", ref origInfo) && !Equal(origInfo, weld.AngleAbove))
                {
                    reply += weld.AngleAbove;
                    reply1 += "Weld AngleAbove changed from " + origInfo + " to " + weld.AngleAbove + "\r\n";
                }
                if (weld.GetUserProperty("VelnotoLengthAbove", ref origInfo) && !Equal(origInfo, weld.LengthAbove))
                {
                    reply += weld.LengthAbove;
                    reply1 += "Weld LengthAbove changed from " + origInfo + " to " + weld.LengthAbove + "\r\n";
                }
                if (weld.GetUserProperty("VelnotoRootSizeAbove", ref origInfo) && !Equal(origInfo, weld.RootOpeningAbove))
                {
                    reply += weld.RootOpeningAbove;
                    reply1 += "Weld RootOpeningAbove changed from " + origInfo + " to " + weld.RootOpeningAbove + "\r\n";
                }
                if (weld.GetUserProperty("VelnotoRootFaceAbove", ref origInfo) && !Equal(origInfo, weld.RootFaceAbove))
                {
                    reply += weld.RootFaceAbove;
                    reply1 += "Weld RootFaceAbove changed from " + origInfo + " to " + weld.RootFaceAbove + "\r\n";
                }
                if (weld.GetUserProperty("VelnotoEffThroatAbove", ref origInfo) && !Equal(origInfo, weld.EffectiveThroatAbove))
                {
                    reply += weld.EffectiveThroatAbove;
                    reply1 += "Weld EffectiveThroatAbove changed from " + origInfo + " to " + weld.EffectiveThroatAbove + "\r\n";
                }

                if (weld.GetUserProperty("VelnotoTypeBelow", ref originItem))
                {
                    if (weld.TypeBelow.ToString() != originItem)
                    {
                        reply += weld.TypeBelow;
                        reply1 += "Weld TypeBelow changed from " + originItem + " to " + weld.TypeBelow + "\r\n";
                    }
                }
                if (weld.GetUserProperty("VelnotoSizeBelow", ref origInfo) && !Equal(origInfo, weld.SizeBelow))
                {
                    reply += weld.SizeBelow;
                    reply1 += "Weld SizeBelow changed from " + origInfo + " to " + weld.SizeBelow + "\r\n";
                }
                if (weld.GetUserProperty("VelnotoAngleBelow", ref origInfo) && !Equal(origInfo, weld.AngleBelow))
                {
                    reply += weld.AngleBelow;
                    reply1 += "Weld AngleBelow changed from " + origInfo + " to " + weld.AngleBelow + "\r\n";
                }
                if (weld.GetUserProperty("VelnotoLengthBelow", ref origInfo) && !Equal(origInfo, weld.LengthBelow))
                {
                    reply += weld.LengthBelow;
                    reply1 += "Weld LengthBelow changed from " + origInfo + " to " + weld.LengthBelow + "\r\n";
                }
                if (weld.GetUserProperty("VelnotoRootSizeBelow", ref origInfo) && !Equal(origInfo, weld.RootOpeningBelow))
                {
                    reply += weld.RootOpeningBelow;
                    reply1 += "Weld RootOpeningBelow changed from " + origInfo + " to " + weld.RootOpeningBelow + "\r\n";
                }
                if (weld.GetUserProperty("VelnotoRootFaceBelow", ref origInfo) && !Equal(origInfo, weld.RootFaceBelow))
                {
                    reply += weld.RootFaceBelow;
                    reply1 += "Weld RootFaceBelow changed from " + origInfo + " to " + weld.RootFaceBelow + "\r\n";
                }
                if (weld.GetUserProperty("VelnotoEffThroatBelow", ref origInfo) && !Equal(origInfo, weld.EffectiveThroatBelow))
                {
                    reply += weld.EffectiveThroatBelow;
                    reply1 += "Weld EffectiveThroatBelow changed from " + origInfo + " to " + weld.EffectiveThroatBelow + "\r\n";
                }

                // With a stamp, only a change from true to false is reported; without a stamp, a
                // live around weld is reported.
                if (weld.GetUserProperty("VelnotoAroundWeld", ref originItem))
                {
                    if (originItem == "true" && weld.AroundWeld != true)
                    {
                        reply += "WE01";
                        reply1 += "Weld AroundWeld changed from " + originItem + " to " + weld.AroundWeld.ToString() + "\r\n";
                    }
                }
                else
                {
                    if (weld.AroundWeld == true)
                    {
                        reply += "WE02";
                        reply1 += "Weld AroundWeld changed from " + originItem + " to " + weld.AroundWeld.ToString() + "\r\n";
                    }
                }
            }

            if (!string.IsNullOrEmpty(reply))
            {
                return new string[] { "WE" + reply, reply1 };
            }
            else
            {
                return new string[] { string.Empty, string.Empty };
            }
        }

        /// <summary>
        /// Compares the operative part's profile and material, the boolean's position, the contour
        /// points when the operative part is a ContourPlate, and the position of children carrying
        /// VelnotoComponent. A non-empty result gets the BO prefix.
        /// </summary>
        public static string[] BooleanPartChanged(BooleanPart boolPart, bool logchanges)
        {
            string reply = string.Empty;
            string reply1 = string.Empty;

            string str = string.Empty;
            // The key carries the live profile text, unlike BeamChanged, which adds the stamped
            // one.
            if (boolPart.GetUserProperty("VelnotoProfile", ref str) && str != boolPart.OperativePart.Profile.ProfileString)
            {
                reply += boolPart.OperativePart.Profile.ProfileString;
                reply1 += "Boolean part profile changed from " + str + " to " + boolPart.OperativePart.Profile.ProfileString + "\r\n";
            }
            if (boolPart.GetUserProperty("VelnotoMaterial", ref str) && str != boolPart.OperativePart.Material.MaterialString)
            {
                reply += boolPart.OperativePart.Material.MaterialString;
                reply1 += "Boolean part material changed from " + str + " to " + boolPart.OperativePart.Material.MaterialString + "\r\n";
            }

            // Position is taken from the boolean's own coordinate system and its own stamps.
            string[] s = PositionChanged(boolPart, true);
            if (!string.IsNullOrEmpty(s[0]))
            {
                reply += s;
                reply1 += "Boolean part moved\r\n" + s[1];
            }

            if (boolPart.OperativePart.GetType().Name == "ContourPlate")
            {
                ContourPlate plate = boolPart.OperativePart as ContourPlate;

                double op = 0;
                int indx = 0;
                // The point index prefixes each value in the key, so the same coordinate change on
                // different points yields different keys.
                for (int y = 0; y < plate.Contour.ContourPoints.Count; y++)
                {
                    var v = plate.Contour.ContourPoints[y] as ContourPoint;

                    if (boolPart.GetUserProperty(String.Format(CultureInfo.InvariantCulture, "VelnotoCPoint{0}X", y), ref op) && !Equal(op, v.X))
                    {
                        reply += indx.ToString() + v.X;
                        reply1 += "point X value changed from " + op + " to " + v.X + "\r\n";
                    }
                    if (boolPart.GetUserProperty(String.Format(CultureInfo.InvariantCulture, "VelnotoCPoint{0}Y", y), ref op) && !Equal(op, v.Y))
                    {
                        reply += indx.ToString() + v.Y;
                        reply1 += "point Y value changed from " + op + " to " + v.Y + "\r\n";
                    }
                    if (boolPart.GetUserProperty(String.Format(CultureInfo.InvariantCulture, "VelnotoCPoint{0}Z", y), ref op) && !Equal(op, v.Z))
                    {
                        reply += indx.ToString() + v.Z;
                        reply1 += "point Z value changed from " + op + " to " + v.Z + "\r\n";
                    }
                    indx++;
                }
            }

            ModelObjectEnumerator child = boolPart.GetChildren();
            int y2 = 0;
            // y2 counts every child, stamped or not, so the index follows the child's place in the
            // enumeration.
            foreach (ModelObject item in child)
            {
                string strItem = string.Empty;
                if (item.GetUserProperty("VelnotoComponent", ref strItem))
                {
                    string[] p = PositionChanged(item, true);
                    if (!string.IsNullOrEmpty(p[0]))
                    {
                        reply += y2.ToString() + p[0];
                        reply1 += "BooleanPart.child moved\r\n" + p[1];
                    }
                }
                y2++;
            }

            if (!string.IsNullOrEmpty(reply))
            {
                return new string[] { "BO" + reply, reply1 };
            }
            else
            {
                return new string[] { string.Empty, string.Empty };
            }
        }

        /// <summary>
        /// Initialises UnitHandler's rounding from the shared model on first use, then reports when
        /// current and stamped values differ by more than UnitHandler.dForceRound. Missing values
        /// read as 0, so a force present on only one side is reported when it exceeds the
        /// tolerance.
        /// </summary>
        public static double[] ForceChanged(ModelObject part, string currproperty, string oldproperty, bool logchange = false)
        {
            if (!UnitHandler.initialized)
            {
                UnitHandler.InitializeRoundValues(model);
            }

            double curr = 0.0;
            double old = 0.0;

            part.GetUserProperty(oldproperty, ref old);
            part.GetUserProperty(currproperty, ref curr);

            if (Math.Abs(curr - old) > UnitHandler.dForceRound)
                return new double[] { old, curr };

            return null;
        }

        /// <summary>
        /// Same rule as ForceChanged, with the moment tolerance UnitHandler.dMomentRound.
        /// </summary>
        public static double[] MomentChanged(ModelObject part, string currproperty, string oldproperty, bool logchange = false)
        {
            if (!UnitHandler.initialized)
            {
                UnitHandler.InitializeRoundValues(model);
            }

            double curr = 0.0;
            double old = 0.0;

            part.GetUserProperty(oldproperty, ref old);
            part.GetUserProperty(currproperty, ref curr);

            if (Math.Abs(curr - old) > UnitHandler.dMomentRound)
                return new double[] { old, curr };

            return null;
        }

        /// <summary>
        /// Compares the stamped Y axis with the default tolerance and the stamped X axis and, when
        /// checkOrigin is true, origin with the VelnotoMaxOffset tolerance against the current
        /// coordinate system. Each missing stamp adds a pch marker, so an object without stamps is
        /// always reported. The log text always starts with a header line, so callers test only the
        /// key for emptiness.
        /// </summary>
        public static string[] PositionChanged(ModelObject mo, bool checkOrigin)
        {
            string reply = string.Empty;
            string reply1 = string.Empty;

            CoordinateSystem current;
            Beam curbeam = mo as Beam;
            if (curbeam != null)
            {
                // Beams are re-selected so the coordinate system reflects the current model state.
                curbeam.Select();
                current = curbeam.GetCoordinateSystem();
            }
            else current = mo.GetCoordinateSystem();

            // Y-axis components use the fixed tolerance of 1, unlike the X axis and origin below.
            double ox = -2147483648;
            if (mo.GetUserProperty("VelnotoAxisY_X", ref ox))
            {
                if (!Equal(ox, current.AxisY.X))
                {
                    reply += current.AxisY.X;
                    reply1 += "VelnotoAxisY_X changed from " + ox + " to " + current.AxisY.X + "\r\n";
                }
            }
            else { reply += "pch1"; reply1 += "VelnotoAxisY_X missing\r\n"; }

            double oy = -2147483648;
            if (mo.GetUserProperty("VelnotoAxisY_Y", ref oy))
            {
                if (!Equal(oy, current.AxisY.Y))
                {
                    reply += current.AxisY.Y;
                    reply1 += "VelnotoAxisY_Y changed from " + oy + " to " + current.AxisY.Y + "\r\n";
                }
            }
            else { reply += "pch2"; reply1 += "VelnotoAxisY_Y missing\r\n"; }

            double oz = -2147483648;
            if (mo.GetUserProperty("VelnotoAxisY_Z", ref oz))
            {
                if (!Equal(oz, current.AxisY.Z))
                {
                    reply += current.AxisY.Z;
                    reply1 += "VelnotoAxisY_Z changed from " + oz + " to " + current.AxisY.Z + "\r\n";
                }
            }
            else { reply += "pch3"; reply1 += "VelnotoAxisY_Z missing\r\n"; }

            // A missing origin or X-axis stamp adds its marker and leaves 0, so the comparison
            // below may also report the live value.
            double ox1 = 0.0;
            double oy1 = 0.0;
            double oz1 = 0.0;
            if (!mo.GetUserProperty("VelnotoOrigin_X", ref ox1)) { reply += "pch4"; reply1 += "VelnotoOrigin_X missing\r\n"; }
            if (!mo.GetUserProperty("VelnotoOrigin_Y", ref oy1)) { reply += "pch5"; reply1 += "VelnotoOrigin_Y missing\r\n"; }
            if (!mo.GetUserProperty("VelnotoOrigin_Z", ref oz1)) { reply += "pch6"; reply1 += "VelnotoOrigin_Z missing\r\n"; }

            double ax1 = 0.0;
            double ay1 = 0.0;
            double az1 = 0.0;
            if (!mo.GetUserProperty("VelnotoAxisX_X", ref ax1)) { reply += "pch7"; reply1 += "VelnotoAxisX_X missing\r\n"; }
            if (!mo.GetUserProperty("VelnotoAxisX_Y", ref ay1)) { reply += "pch8"; reply1 += "VelnotoAxisX_Y missing\r\n"; }
            if (!mo.GetUserProperty("VelnotoAxisX_Z", ref az1)) { reply += "pch9"; reply1 += "VelnotoAxisX_Z missing\r\n"; }

            // A missing VelnotoMaxOffset keeps the default of 1.
            double max_offset = NOT_EQUAL; mo.GetUserProperty("VelnotoMaxOffset", ref max_offset);

            bool b = true;

            if (b && !Equal(ax1, current.AxisX.X, max_offset))
            {
                reply += current.AxisX.X;
                reply1 += "VelnotoAxisX_X changed from " + ax1 + " to " + current.AxisX.X + "\r\n";
            }
            if (b && !Equal(ay1, current.AxisX.Y, max_offset))
            {
                reply += current.AxisX.Y;
                reply1 += "VelnotoAxisX_Y changed from " + ay1 + " to " + current.AxisX.Y + "\r\n";
            }
            if (b && !Equal(az1, current.AxisX.Z, max_offset))
            {
                reply += current.AxisX.Z;
                reply1 += "VelnotoAxisX_Z changed from " + az1 + " to " + current.AxisX.Z + "\r\n";
            }

            // With checkOrigin false only the axes are compared, so a pure translation is not
            // reported, but missing origin stamps still are.
            if (checkOrigin)
            {
                if (b && !Equal(ox1, current.Origin.X, max_offset))
                {
                    reply += current.Origin.X;
                    reply1 += "VelnotoOrigin_X changed from " + ox1 + " to " + current.Origin.X + "\r\n";
                }
                if (b && !Equal(oy1, current.Origin.Y, max_offset))
                {
                    reply += current.Origin.Y;
                    reply1 += "VelnotoOrigin_Y changed from " + oy1 + " to " + current.Origin.Y + "\r\n";
                }
                if (b && !Equal(oz1, current.Origin.Z, max_offset))
                {
                    reply += current.Origin.Z;
                    reply1 += "VelnotoOrigin_Z changed from " + oz1 + " to " + current.Origin.Z + "\r\n";
                }
            }


            return new string[] { reply, "Object " + GetGUID(mo) + " was moved:\r\n" + reply1 };
        }

        /// <summary>
        /// True when the part carries a VelnotoConnection component; with ignoreEnds true only
        /// components whose primary object is this part count, so connections where it is a
        /// secondary are skipped. Objects that are not parts give false.
        /// </summary>
        public static bool HasVelnotoConnection(ModelObject mo, bool ignoreEnds = true)
        {
            var beam = mo as Part;
            if (beam == null)
                return false;
            beam.Select();

            foreach (var item in beam.GetComponents())
            {
                var component = item as ModelObject as Connection;
                if (component != null && component.Name == "VelnotoConnection")
                {
                    if (ignoreEnds)
                    {
                        if (!component.GetPrimaryObject().Identifier.Equals(mo.Identifier))
                            continue;
                        return true;
                    }
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same filter as HasVelnotoConnection, returning the matching components; null for an
        /// object that is not a part and an empty list when none match.
        /// </summary>
        public static List<Connection> GetVelnotoConnection(ModelObject mo, bool ignoreEnds = true)
        {
            var conList = new List<Connection>();
            var beam = mo as Part;
            if (beam == null)
                return null;
            beam.Select();

            foreach (var item in beam.GetComponents())
            {
                var component = item as ModelObject as Connection;
                if (component != null && component.Name == "VelnotoConnection")
                {
                    if (ignoreEnds)
                    {
                        if (component.GetPrimaryObject().Identifier.Equals(mo.Identifier))
                            conList.Add(component);
                    }
                    else
                        conList.Add(component);
                }
            }

            return conList;
        }
        /// <summary>
        /// Strips the stamps of one end of mo, end 1 when start is true. When the other end has no
        /// live component and mo is not the primary of any VelnotoConnection, the beam's general
        /// stamps are removed too. Unless leaveforces is set, forces saved under
        /// Velnoto&lt;side&gt;orig names are copied back into the working attributes. Job names are
        /// restored or cleared, and VelnotoReengineer&lt;side&gt; ends at 0. Every change is
        /// queued, so reads here still see the values from before the call.
        /// </summary>
        public void RevertBeam(ModelObject mo, bool start, bool leaveforces)
        {
            string side = string.Empty;
            if (start)
            {
                side = "1";
                string str = string.Empty;
                mo.GetUserProperty("Velnoto2CompGUID", ref str);
                // For end 1 the other end is end 2; its GUID must be missing or unresolvable
                // before the beam is unstamped.
                if ((string.IsNullOrEmpty(str) || ModelHandler.GetComponent(str) == null) && !HasVelnotoConnection(mo))
                {
                    Part part = mo as Part;
                    if (part != null)
                    {
                        UnStampBeam(part);
                        ModelHandler.ClearStringUDA(mo, "VelnotoEnvironment");
                    }
                }
            }
            else
            {
                side = "2";
                string str = string.Empty;
                mo.GetUserProperty("Velnoto1CompGUID", ref str);
                // For end 2 the same test runs against the end 1 component.
                if (string.IsNullOrEmpty(str) || ModelHandler.GetComponent(str) == null)
                {
                    if (!HasVelnotoConnection(mo))
                    {
                        Part part = mo as Part;
                        if (part != null)
                        {
                            UnStampBeam(part);
                            ModelHandler.ClearStringUDA(mo, "VelnotoEnvironment");
                        }
                    }
                }
            }

            // The connection code and session id of this end are cleared in every case.
            ModelHandler.ClearStringUDA(mo, string.Format("CONN_CODE_END{0}", side));
            ModelHandler.ClearIntUDA(mo, string.Format("Velnoto{0}SessionId", side));

            // retrieve forces back
            if (!leaveforces)
            {
                // A saved original of 0 or the cleared value -2147483648 clears the working
                // attribute; any other value is written back, e.g. Velnoto1origVShear 35.5 sets
                // shear1 to 35.5. The saved copy is cleared either way.
                double forc = -2147483648;
                string str;
                str = string.Format("Velnoto{0}origVShear", side);
                if (mo.GetUserProperty(str, ref forc))
                {
                    if (forc == -2147483648 || forc == 0)
                        ModelHandler.ClearDoubleUDA(mo, string.Format("shear{0}", side));
                    else
                        ModelHandler.SetUDA(mo, string.Format("shear{0}", side), forc);
                }
                ModelHandler.ClearDoubleUDA(mo, str);

                forc = -2147483648;
                str = string.Format("Velnoto{0}origHShear", side);
                if (mo.GetUserProperty(str, ref forc))
                {
                    if (forc == -2147483648 || forc == 0)
                        ModelHandler.ClearDoubleUDA(mo, string.Format("shearZ{0}", side));
                    else
                        ModelHandler.SetUDA(mo, string.Format("shearZ{0}", side), forc);
                }
                ModelHandler.ClearDoubleUDA(mo, str);

                forc = -2147483648;
                str = string.Format("Velnoto{0}origAxialT", side);
                if (mo.GetUserProperty(str, ref forc))
                {
                    if (forc == -2147483648 || forc == 0)
                        ModelHandler.ClearDoubleUDA(mo, string.Format("axial{0}", side));
                    else
                        ModelHandler.SetUDA(mo, string.Format("axial{0}", side), forc);
                }
                ModelHandler.ClearDoubleUDA(mo, str);

                forc = -2147483648;
                str = string.Format("Velnoto{0}origAxialC", side);
                if (mo.GetUserProperty(str, ref forc))
                {
                    if (forc == -2147483648 || forc == 0)
                        ModelHandler.ClearDoubleUDA(mo, string.Format("axialcomp{0}", side));
                    else
                        ModelHandler.SetUDA(mo, string.Format("axialcomp{0}", side), forc);
                }
                ModelHandler.ClearDoubleUDA(mo, str);

                forc = -2147483648;
                str = string.Format("Velnoto{0}origXXMoment", side);
                if (mo.GetUserProperty(str, ref forc))
                {
                    if (forc == -2147483648 || forc == 0)
                        ModelHandler.ClearDoubleUDA(mo, string.Format("moment{0}", side));
                    else
                        ModelHandler.SetUDA(mo, string.Format("moment{0}", side), forc);
                }
                ModelHandler.ClearDoubleUDA(mo, str);

                forc = -2147483648;
                str = string.Format("Velnoto{0}origYYMoment", side);
                if (mo.GetUserProperty(str, ref forc))
                {
                    if (forc == -2147483648 || forc == 0)
                        ModelHandler.ClearDoubleUDA(mo, string.Format("momentY{0}", side));
                    else
                        ModelHandler.SetUDA(mo, string.Format("momentY{0}", side), forc);
                }
                ModelHandler.ClearDoubleUDA(mo, str);

                forc = -2147483648;
                str = string.Format("Velnoto{0}origTorsion", side);
                if (mo.GetUserProperty(str, ref forc))
                {
                    if (forc == -2147483648 || forc == 0)
                        ModelHandler.ClearDoubleUDA(mo, string.Format("torsion{0}", side));
                    else
                        ModelHandler.SetUDA(mo, string.Format("torsion{0}", side), forc);
                }
                ModelHandler.ClearDoubleUDA(mo, str);

                // UDL is a text attribute: it is rewritten only when the current text parses as a
                // number, and a zero or cleared original is written as empty text.
                forc = -2147483648;
                str = string.Format("Velnoto{0}origUDL", side);
                if (mo.GetUserProperty(str, ref forc))
                {
                    string UDL = string.Empty;
                    mo.GetUserProperty("UDL_CODE_VALUE" + side, ref UDL);
                    double UDLnum = 0.0;
                    if (Double.TryParse(UDL, out UDLnum))
                    {
                        string val = string.Empty;
                        if (forc != -2147483648 && forc != 0)
                            val = forc.ToString();
                        ModelHandler.SetUDA(mo, string.Format("UDL_CODE_VALUE{0}", side), val);
                    }
                }
                ModelHandler.ClearDoubleUDA(mo, str);
            }

            string strjob = string.Empty;
            // Without a job id the job name is cleared; with one, an empty job name is refilled
            // from the previous name when one is stored.
            if (!mo.GetUserProperty(String.Format("VelnotoJobId{0}", side), ref strjob) || string.IsNullOrEmpty(strjob))
            {
                ClearStringUDA(mo, String.Format("VelnotoJobName{0}", side));
            }
            else
            {
                string pop = string.Empty;
                mo.GetUserProperty(String.Format("VelnotoJobName{0}", side), ref pop);
                if (string.IsNullOrEmpty(pop))
                {
                    string ppop = string.Empty;
                    mo.GetUserProperty(String.Format("VelnotoPrevJobName{0}", side), ref ppop);
                    if (!string.IsNullOrEmpty(ppop))
                    {
                        SetUDA(mo, String.Format("VelnotoJobName{0}", side), ppop);
                    }
                }
            }
            ModelHandler.ClearIntUDA(mo, String.Format("VelnotoPrevPref{0}", side));
            ModelHandler.ClearStringUDA(mo, String.Format("VelnotoPrevJobName{0}", side));

            ModelHandler.ClearDoubleUDA(mo, string.Format("ADUtilityRatio{0}", side));
            ModelHandler.ClearDoubleUDA(mo, string.Format("Velnoto{0}ADUtilityRati", side));

            // CONN_CAP_END may exist as a number or as text; each form that is found is cleared
            // with the matching type.
            double forc1 = 0.0;
            string forc2 = String.Empty;
            if (mo.GetUserProperty(string.Format("CONN_CAP_END{0}", side), ref forc1))
            {
                ModelHandler.ClearDoubleUDA(mo, string.Format("CONN_CAP_END{0}", side));
            }
            if (mo.GetUserProperty(string.Format("CONN_CAP_END{0}", side), ref forc2))
            {
                ModelHandler.ClearStringUDA(mo, string.Format("CONN_CAP_END{0}", side));
            }
            ModelHandler.ClearDoubleUDA(mo, string.Format("Velnoto{0}CONN_CAP_END", side));

            ModelHandler.ClearStringUDA(mo, string.Format("Velnoto{0}CompGUID", side));
            ModelHandler.ClearStringUDA(mo, string.Format("Velnoto{0}Revised", side));

            ModelHandler.ClearDoubleUDA(mo, string.Format("Velnoto{0}shear", side));
            ModelHandler.ClearDoubleUDA(mo, string.Format("Velnoto{0}shearZ", side));
            ModelHandler.ClearDoubleUDA(mo, string.Format("Velnoto{0}axial", side));
            ModelHandler.ClearDoubleUDA(mo, string.Format("Velnoto{0}axialcomp", side));
            ModelHandler.ClearDoubleUDA(mo, string.Format("Velnoto{0}moment", side));
            ModelHandler.ClearDoubleUDA(mo, string.Format("Velnoto{0}momentY", side));
            ModelHandler.ClearDoubleUDA(mo, string.Format("Velnoto{0}torsion", side));
            ModelHandler.ClearDoubleUDA(mo, string.Format("Velnoto{0}udl", side));

            ModelHandler.ClearStringUDA(mo, string.Format("VelnotoOrigGUID{0}", side));
            ModelHandler.ClearIntUDA(mo, string.Format("VelnotoSecDoubler{0}", side));
            ModelHandler.ClearIntUDA(mo, string.Format("Velnoto{0}SPSide", side));
            ModelHandler.ClearStringUDA(mo, string.Format("VelnotoConnectionId{0}", side));
            ModelHandler.ClearStringUDA(mo, string.Format("Velnoto{0}endSkewCut", side));
            ModelHandler.ClearStringUDA(mo, string.Format("Velnoto{0}copeSkewCut", side));
            ModelHandler.ClearStringUDA(mo, string.Format("Velnoto{0}connTypePref", side));
            ModelHandler.ClearStringUDA(mo, string.Format("Velnoto{0}ConnTypeId", side));
            ModelHandler.ClearStringUDA(mo, string.Format("Velnoto{0}GroupId", side));
            ModelHandler.ClearStringUDA(mo, string.Format("Velnoto{0}ConnType", side));
            ModelHandler.ClearStringUDA(mo, string.Format("Velnoto{0}NoDoubProf1", side));
            ModelHandler.ClearDoubleUDA(mo, string.Format("Velnoto{0}NoDoubCap1", side));
            ModelHandler.ClearStringUDA(mo, string.Format("Velnoto{0}NoDoubProf2", side));
            ModelHandler.ClearDoubleUDA(mo, string.Format("Velnoto{0}NoDoubCap2", side));
            ModelHandler.ClearStringUDA(mo, string.Format("Velnoto{0}NoDoColPrf1", side));
            ModelHandler.ClearStringUDA(mo, string.Format("Velnoto{0}NoDoColPrf2", side));
            ModelHandler.ClearStringUDA(mo, string.Format("Velnoto{0}NoDoColPrf3", side));
            ModelHandler.ClearStringUDA(mo, string.Format("Velnoto{0}NoDoColPrf4", side));
            ModelHandler.ClearStringUDA(mo, string.Format("Velnoto{0}NoDoColPrf5", side));
            ModelHandler.ClearStringUDA(mo, string.Format("Velnoto{0}NoDoColPrf6", side));
            ModelHandler.ClearIntUDA(mo, string.Format("Velnoto{0}Stabilizer", side));
            ModelHandler.ClearIntUDA(mo, string.Format("Velnoto{0}Stiffeners", side));
            ModelHandler.ClearIntUDA(mo, string.Format("Velnoto{0}MainDoubler", side));
            ModelHandler.ClearIntUDA(mo, string.Format("Velnoto{0}SecDoubler", side));
            ModelHandler.ClearIntUDA(mo, string.Format("Velnoto{0}decksupport", side));
            ModelHandler.ClearIntUDA(mo, string.Format("Velnoto{0}QFiller", side));
            ModelHandler.ClearIntUDA(mo, string.Format("Velnoto{0}PlateWasher", side));
            ModelHandler.ClearIntUDA(mo, string.Format("Velnoto{0}FieldWeld", side));
            ModelHandler.ClearIntUDA(mo, string.Format("Velnoto{0}Stiffeners", side));
            ModelHandler.ClearIntUDA(mo, string.Format("Velnoto{0}GussetPlate", side));
            ModelHandler.ClearIntUDA(mo, string.Format("Velnoto{0}JobId", side));
            ModelHandler.ClearStringUDA(mo, string.Format("VelnotoSessionName{0}", side));
            // Written as 0 rather than cleared, so ForcesChanged later reads the flag as off.
            ModelHandler.SetUDA(mo, string.Format("VelnotoReengineer{0}", side), 0);
        }

        /// <summary>
        /// Does the force part of RevertBeam for one end: clears the connection code, the utility
        /// ratio and CONN_CAP_END, and the saved originals. With leaveforces true the originals are
        /// cleared without being copied back, so the working forces keep their current values.
        /// </summary>
        public void RevertForces(ModelObject mo, bool start, bool leaveforces)
        {
            string side = string.Empty;
            if (start)
            {
                side = "1";
            }
            else
            {
                side = "2";
            }
            

            ModelHandler.ClearStringUDA(mo, string.Format("CONN_CODE_END{0}", side));

            // retrieve forces back
            double forc = -2147483648;
            string str;
            str = string.Format("Velnoto{0}origVShear", side);
            // leaveforces is tested before the read, so the saved value is never fetched when
            // forces are kept.
            if (!leaveforces && mo.GetUserProperty(str, ref forc))
            {
                if (forc == -2147483648 || forc == 0)
                    ModelHandler.ClearDoubleUDA(mo, string.Format("shear{0}", side));
                else
                    ModelHandler.SetUDA(mo, string.Format("shear{0}", side), forc);
            }
            ModelHandler.ClearDoubleUDA(mo, str);

            forc = -2147483648;
            str = string.Format("Velnoto{0}origHShear", side);
            if (!leaveforces && mo.GetUserProperty(str, ref forc))
            {
                if (forc == -2147483648 || forc == 0)
                    ModelHandler.ClearDoubleUDA(mo, string.Format("shearZ{0}", side));
                else
                    ModelHandler.SetUDA(mo, string.Format("shearZ{0}", side), forc);
            }
            ModelHandler.ClearDoubleUDA(mo, str);

            forc = -2147483648;
            str = string.Format("Velnoto{0}origAxialT", side);
            if (!leaveforces && mo.GetUserProperty(str, ref forc))
            {
                if (forc == -2147483648 || forc == 0)
                    ModelHandler.ClearDoubleUDA(mo, string.Format("axial{0}", side));
                else
                    ModelHandler.SetUDA(mo, string.Format("axial{0}", side), forc);
            }
            ModelHandler.ClearDoubleUDA(mo, str);

            forc = -2147483648;
            str = string.Format("Velnoto{0}origAxialC", side);
            if (!leaveforces && mo.GetUserProperty(str, ref forc))
            {
                if (forc == -2147483648 || forc == 0)
                    ModelHandler.ClearDoubleUDA(mo, string.Format("axialcomp{0}", side));
                else
                    ModelHandler.SetUDA(mo, string.Format("axialcomp{0}", side), forc);
            }
            ModelHandler.ClearDoubleUDA(mo, str);

            forc = -2147483648;
            str = string.Format("Velnoto{0}origXXMoment", side);
            if (!leaveforces && mo.GetUserProperty(str, ref forc))
            {
                if (forc == -2147483648 || forc == 0)
                    ModelHandler.ClearDoubleUDA(mo, string.Format("moment{0}", side));
                else
                    ModelHandler.SetUDA(mo, string.Format("moment{0}", side), forc);
            }
            ModelHandler.ClearDoubleUDA(mo, str);

            forc = -2147483648;
            str = string.Format("Velnoto{0}origYYMoment", side);
            if (!leaveforces && mo.GetUserProperty(str, ref forc))
            {
                if (forc == -2147483648 || forc == 0)
                    ModelHandler.ClearDoubleUDA(mo, string.Format("momentY{0}", side));
                else
                    ModelHandler.SetUDA(mo, string.Format("momentY{0}", side), forc);
            }
            ModelHandler.ClearDoubleUDA(mo, str);

            forc = -2147483648;
            str = string.Format("Velnoto{0}origTorsion", side);
            if (!leaveforces && mo.GetUserProperty(str, ref forc))
            {
                if (forc == -2147483648 || forc == 0)
                    ModelHandler.ClearDoubleUDA(mo, string.Format("torsion{0}", side));
                else
                    ModelHandler.SetUDA(mo, string.Format("torsion{0}", side), forc);
            }
            ModelHandler.ClearDoubleUDA(mo, str);

            forc = -2147483648;
            str = string.Format("Velnoto{0}origUDL", side);
            if (!leaveforces && mo.GetUserProperty(str, ref forc))
            {
                string UDL = string.Empty;
                mo.GetUserProperty("UDL_CODE_VALUE" + side, ref UDL);
                double UDLnum = 0.0;
                if (Double.TryParse(UDL, out UDLnum))
                {
                    string val = string.Empty;
                    if (forc != -2147483648 && forc != 0)
                        val = forc.ToString();
                    ModelHandler.SetUDA(mo, string.Format("UDL_CODE_VALUE{0}", side), val);
                }
            }
            ModelHandler.ClearDoubleUDA(mo, str);

            ModelHandler.ClearDoubleUDA(mo, string.Format("ADUtilityRatio{0}", side));

            double conCap = 0.0;
            string conCapStr = String.Empty;
            if (mo.GetUserProperty(string.Format("CONN_CAP_END{0}", side), ref conCap))
            {
                ModelHandler.ClearDoubleUDA(mo, string.Format("CONN_CAP_END{0}", side));
            }
            if (mo.GetUserProperty(string.Format("CONN_CAP_END{0}", side), ref conCapStr))
            {
                ModelHandler.ClearStringUDA(mo, string.Format("CONN_CAP_END{0}", side));
            }
        }

        /// <summary>
        /// For each VelnotoConnection on the part that has a BaseCompGuid, looks up that base
        /// component; when it exists and CompareTo with this connection is nonzero, the connection
        /// is added to SharedClass.conntoDelete, its children are marked as checked, and
        /// CheckOtherRevised runs on its primary part.
        /// </summary>
        public void RemoveBadConnections(Part mo)
        {
            foreach (var component in mo.GetComponents())
            {
                Connection thiscomp = (component as ModelObject) as Connection;

                if (thiscomp != null && thiscomp.Name == "VelnotoConnection")
                {
                    string origGuid = string.Empty;
                    if (thiscomp.GetUserProperty("BaseCompGuid", ref origGuid))
                    {
                        // Upper-cased to match the form GetGUID produces before the lookup.
                        origGuid = origGuid.ToUpperInvariant();
                        Identifier orgId = ModelHandler.model.GetIdentifierByGUID(origGuid);
                        var dbComp = ModelHandler.model.SelectModelObject(orgId) as Connection;
                        if (dbComp != null && dbComp.CompareTo(thiscomp) != 0)
                        {
                            // Identifier equality keeps the same connection from being queued
                            // twice across calls.
                            if (SharedClass.conntoDelete.Where(x => x.Identifier.Equals(thiscomp.Identifier)).FirstOrDefault() == null)
                            {
                                SharedClass.conntoDelete.Add(thiscomp);
                                foreach (var item in thiscomp.GetChildren())
                                {
                                    SharedClass.partsChecked.Add(ModelHandler.GetGUID(item as ModelObject));
                                }
                            }
                            ModelObject beamObj = thiscomp.GetPrimaryObject();
                            if (beamObj != null && beamObj.Select())
                            {
                                Part beam = beamObj as Part;
                                if (beam != null)
                                    CheckOtherRevised(beam);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns without any change as soon as it finds a VelnotoConnection on the beam that is
        /// not one of the two end components stamped on it. Otherwise VelnotoSpandrelUsed is
        /// cleared, and when no VelnotoConnection is on the beam the beam is unstamped.
        /// </summary>
        public void RevertMainBeam(Part beam)
        {
            string comp1 = string.Empty;
            // Upper-cased so the comparison with GetGUID's upper-case result matches.
            if (beam.GetUserProperty("Velnoto1CompGUID", ref comp1))
                comp1 = comp1.ToUpperInvariant();
            string comp2 = string.Empty;
            if (beam.GetUserProperty("Velnoto2CompGUID", ref comp2))
                comp2 = comp2.ToUpperInvariant();
            var children = beam.GetComponents();
            bool hasVelnoto = false;
            foreach (var component in children)
            {
                Connection thiscomp = (component as ModelObject) as Connection;
                if (thiscomp != null && thiscomp.Name == "VelnotoConnection")
                {
                    string compGuid = GetGUID(thiscomp);
                    if (compGuid == comp1 || compGuid == comp2)
                    {
                        hasVelnoto = true;
                    }
                    else
                    {
                        return;
                    }
                }
            }
            ModelHandler.ClearIntUDA(beam, "VelnotoSpandrelUsed");
            if (!hasVelnoto)
            {
                UnStampBeam(beam);
            }
        }

        public static void CheckOtherRevised(Part mainBeam)
        {
            foreach (var item in mainBeam.GetComponents())
            {
                Connection thiscomp = (item as ModelObject) as Connection;
                if (thiscomp != null && thiscomp.Name == "VelnotoConnection"
                     && ModelHandler.GetGUID(thiscomp.GetPrimaryObject())
                     == ModelHandler.GetGUID(mainBeam))
                {
                    string revised = string.Empty;
                    if (thiscomp.GetUserProperty("VelnotoRevised", ref revised) && revised == "True")
                        return;
                }
            }
        }

        /// <summary>
        /// Queues clearing of the four usage flags, the profile, material and offset stamps, and
        /// every position stamp.
        /// </summary>
        public static void UnStampBeam(ModelObject part)
        {
            ClearIntUDA(part, "VelnotoSpandrelUsed");
            ClearIntUDA(part, "VelnotoConcToppUsed");
            ClearIntUDA(part, "VelnotoGalvanizedUsed");
            ClearIntUDA(part, "VelnotoExistingdUsed");

            ClearStringUDA(part, "VelnotoProfile");
            ClearStringUDA(part, "VelnotoMaterial");
            ClearDoubleUDA(part, "VelnotoMaxOffset");
            UnStampPosition(part);
        }

        /// <summary>
        /// Queues clearing of the nine stamps read by PositionChanged and CheckOnlyLengthChanged.
        /// </summary>
        public static void UnStampPosition(ModelObject mo)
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
        /// Queues clearing of every string, integer and double user property whose name starts with
        /// Velnoto, using the clear that matches each type; names such as shear1 or CONN_CODE_END1
        /// are kept. The prefix test is case-sensitive.
        /// </summary>
        public static void CleanVelnotoObject(ModelObject obj)
        {
            Hashtable udas = new Hashtable();
            obj.GetStringUserProperties(ref udas);
            foreach (DictionaryEntry entry in udas)
            {
                string key = (string)entry.Key;
                if (key.StartsWith("Velnoto", StringComparison.InvariantCulture))
                {
                    ClearStringUDA(obj, key);
                }
            }
            // The same table is cleared and refilled for each attribute type.
            udas.Clear();
            obj.GetIntegerUserProperties(ref udas);
            foreach (DictionaryEntry entry in udas)
            {
                string key = (string)entry.Key;
                if (key.StartsWith("Velnoto", StringComparison.InvariantCulture))
                {
                    ClearIntUDA(obj, key);
                }
            }
            udas.Clear();
            obj.GetDoubleUserProperties(ref udas);
            foreach (DictionaryEntry entry in udas)
            {
                string key = (string)entry.Key;
                if (key.StartsWith("Velnoto", StringComparison.InvariantCulture))
                {
                    ClearDoubleUDA(obj, key);
                }
            }
        }
        /// <summary>
        /// Reconciles each end's stamped component GUID with the components actually on the part.
        /// An end whose component no longer resolves is relinked to the nearest VelnotoConnection
        /// listing a matching original GUID, or reverted with RevertBeam. An end whose component
        /// resolves but is not on this part is reverted. Spandrel and topping flags are then
        /// cleared when no other VelnotoConnection remains, and the beam is unstamped when both
        /// ends are empty and none remains.
        /// </summary>
        public void CleanVelnotoBeam(ModelObject mo, bool leaveforces= true)
        {
            if (mo is Part)
            {
                Part beam = mo as Part;
                // The component list is read once and reused by all three scans below.
                List<ModelObject> children = beam.GetComponents().Cast<ModelObject>().ToList();
                // Check Velnoto1CompGUID
                string str1 = string.Empty;

                if (mo.GetUserProperty("Velnoto1CompGUID", ref str1))
                {
                    if (GetComponent(str1) == null)
                    {
                        // unstamp and later revert back to original component
                        int stampedEnd = 0;
                        // Only a positive END1_CODE report value leads to the nearest-component
                        // search; 0 or a missing value reverts end 1 directly.
                        beam.GetReportProperty("END1_CODE", ref stampedEnd);
                        if (stampedEnd > 0)
                        {
                            //check what component end1 of beam is attached to
                            Point beamStart = beam.GetCoordinateSystem().Origin;
                            Connection attachedTo = null;

                            // A start value larger than any model distance; the connection whose
                            // origin is nearest the beam start wins.
                            double diff = 10000000000000;
                            foreach (ModelObject child in children)
                            {
                                if (child is Connection)
                                {
                                    Connection childconn = child as Connection;
                                    if (childconn != null)
                                    {
                                        double dist = Tekla.Structures.Geometry3d.Distance.PointToPoint(child.GetCoordinateSystem().Origin, beamStart);
                                        if (dist < diff)
                                        {
                                            diff = dist;
                                            attachedTo = childconn;
                                        }
                                    }
                                }
                            }

                            if (attachedTo != null)
                            {
                                // Only a VelnotoConnection can take over the end; any other
                                // nearest component reverts it.
                                if (attachedTo.Name == "VelnotoConnection")
                                {
                                    string origGuidb = string.Empty;
                                    beam.GetUserProperty("VelnotoOrigGUID1", ref origGuidb);
                                    origGuidb = origGuidb.ToUpperInvariant();
                                    string compGuid = string.Empty;
                                    int num = 0;
                                    // Scans Velnoto0OrigGUID, Velnoto1OrigGUID, ... until one is
                                    // missing; on a match end 1 is relinked and nothing is
                                    // reverted. With no match str1 keeps its stamped GUID.
                                    while (attachedTo.GetUserProperty(String.Format("Velnoto{0}OrigGUID", num), ref compGuid))
                                    {
                                        compGuid = compGuid.ToUpperInvariant();
                                        if (origGuidb == compGuid)
                                        {
                                            // str1 takes the new GUID so the later scan for other
                                            // connections skips this component.
                                            str1 = ModelHandler.GetGUID(attachedTo);
                                            SetUDA(mo, "Velnoto1CompGUID", str1);
                                            break;
                                        }
                                        num++;
                                    }
                                }
                                else
                                {
                                    ClearStringUDA(mo, "Velnoto1CompGUID");
                                    str1 = string.Empty;
                                    RevertBeam(mo, true, leaveforces);
                                }
                            }
                            else
                            {
                                ClearStringUDA(mo, "Velnoto1CompGUID");
                                str1 = string.Empty;
                                RevertBeam(mo, true, leaveforces);
                            }
                        }
                        else
                        {
                            ClearStringUDA(mo, "Velnoto1CompGUID");
                            str1 = string.Empty;
                            RevertBeam(mo, true, leaveforces);
                        }
                    }
                    else
                    {
                        // The component still resolves, so it only has to be among this part's
                        // components.
                        bool hasComp = false;
                        foreach (ModelObject item in children)
                        {
                            if (item is Connection && GetGUID(item) == str1)
                            {
                                hasComp = true;
                                break;
                            }
                        }
                        if (!hasComp)
                        {
                            ClearStringUDA(mo, "Velnoto1CompGUID");
                            str1 = string.Empty;
                            RevertBeam(mo, true, leaveforces);
                        }
                    }
                }
                // Check Velnoto2CompGUID
                string str2 = string.Empty;
                if (mo.GetUserProperty("Velnoto2CompGUID", ref str2))
                {
                    if (GetComponent(str2) == null)
                    {
                        // unstamp and later revert back to original component
                        int stampedEnd = 0;
                        // End 2 repeats the end 1 logic with END2_CODE and VelnotoOrigGUID2.
                        beam.GetReportProperty("END2_CODE", ref stampedEnd);
                        if (stampedEnd > 0)
                        {
                            //check what component end2 of beam is attached to
                            Point beamEnd = beam.GetCoordinateSystem().Origin + beam.GetCoordinateSystem().AxisX;
                            Connection attachedTo = null;
                            double diff = 10000000000000;
                            foreach (ModelObject child in children)
                            {
                                if (child is Connection)
                                {
                                    Connection childconn = child as Connection;
                                    if (childconn != null)
                                    {
                                        double dist = Tekla.Structures.Geometry3d.Distance.PointToPoint(child.GetCoordinateSystem().Origin, beamEnd);
                                        if (dist < diff)
                                        {
                                            diff = dist;
                                            attachedTo = childconn;
                                        }
                                    }
                                }
                            }

                            if (attachedTo != null)
                            {
                                if (attachedTo.Name == "VelnotoConnection")
                                {
                                    string origGuidb = string.Empty;
                                    beam.GetUserProperty("VelnotoOrigGUID2", ref origGuidb);
                                    origGuidb = origGuidb.ToUpperInvariant();
                                    string compGuid = string.Empty;
                                    int num = 0;
                                    while (attachedTo.GetUserProperty(String.Format("Velnoto{0}OrigGUID", num), ref compGuid))
                                    {
                                        compGuid = compGuid.ToUpperInvariant();
                                        if (origGuidb == compGuid)
                                        {
                                            str2 = ModelHandler.GetGUID(attachedTo);
                                            SetUDA(mo, "Velnoto2CompGUID", str2);
                                            break;
                                        }
                                        num++;
                                    }
                                }
                                else
                                {
                                    ClearStringUDA(mo, "Velnoto2CompGUID");
                                    str2 = string.Empty;
                                    RevertBeam(mo, false, leaveforces);
                                }
                            }
                            else
                            {
                                ClearStringUDA(mo, "Velnoto2CompGUID");
                                str2 = string.Empty;
                                RevertBeam(mo, false, leaveforces);
                            }
                        }
                        else
                        {
                            ClearStringUDA(mo, "Velnoto2CompGUID");
                            str2 = string.Empty;
                            RevertBeam(mo, false, leaveforces);
                        }
                    }
                    else
                    {
                        bool hasComp = false;
                        foreach (ModelObject item in children)
                        {
                            if (item is Connection && GetGUID(item) == str2)
                            {
                                hasComp = true;
                                break;
                            }
                        }
                        if (!hasComp)
                        {
                            ClearStringUDA(mo, "Velnoto2CompGUID");
                            str2 = string.Empty;
                            RevertBeam(mo, false, leaveforces);
                        }
                    }
                }
                // check all other connections
                bool hasSpandrel = false;
                // Any VelnotoConnection other than the two end components marks the beam as still
                // in use.
                foreach (ModelObject item in children)
                {
                    if (item is Connection)
                    {
                        string compGuid = GetGUID(item);
                        if (compGuid == str1 || compGuid == str2) continue;
                        Connection thiscomp = item as Connection;
                        if (thiscomp != null && thiscomp.Name == "VelnotoConnection")
                        {
                            hasSpandrel = true;
                            break;
                        }
                    }
                }
                if (!hasSpandrel)
                {
                    ClearIntUDA(mo, "VelnotoSpandrelUsed");
                    ClearIntUDA(mo, "VelnotoConcToppUsed");
                }
                // Both ends empty and no other connection: every general stamp of the beam is
                // removed.
                if (str1 == string.Empty && str2 == string.Empty && !hasSpandrel)
                {
                    UnStampBeam(beam);
                }
            }
        }

        /// <summary>
        /// Reads Velnoto&lt;end&gt;SessionId, e.g. Velnoto2SessionId for end 2; 0 when missing.
        /// </summary>
        public static int GetSession(ModelObject secbeam, int end)
        {
            int session = 0;
            secbeam.GetUserProperty(String.Format(CultureInfo.InvariantCulture, "Velnoto{0}SessionId", end), ref session);

            return session;
        }

        #region modifyUDA_SetValues
        /// <summary>
        /// Queues an integer write keyed by the object's GUID; an entry equal to it by UDAmod's
        /// equality that is already in SharedClass.udaList is not added again.
        /// </summary>
        public static void SetUDA(ModelObject mo, string name, int val)
        {
            UDAmod temp = new UDAmod(mo.Identifier.GUID.ToString(), name, 'i', val);
            if (!SharedClass.udaList.Contains(temp))
                SharedClass.udaList.Add(temp);
        }
        /// <summary>
        /// Double write, queued the same way.
        /// </summary>
        public static void SetUDA(ModelObject mo, string name, double val)
        {
            UDAmod temp = new UDAmod(mo.Identifier.GUID.ToString(), name, 'd', val);
            if (!SharedClass.udaList.Contains(temp))
                SharedClass.udaList.Add(temp);
        }
        /// <summary>
        /// String write, queued the same way.
        /// </summary>
        public static void SetUDA(ModelObject mo, string name, string val)
        {
            UDAmod temp = new UDAmod(mo.Identifier.GUID.ToString(), name, 's', val);
            if (!SharedClass.udaList.Contains(temp))
                SharedClass.udaList.Add(temp);
        }
        /// <summary>
        /// Clearing an integer is queued as a write of int.MinValue.
        /// </summary>
        public static void ClearIntUDA(ModelObject mo, string name)
        {
            UDAmod temp = new UDAmod(mo.Identifier.GUID.ToString(), name, 'i', int.MinValue);
            if (!SharedClass.udaList.Contains(temp))
                SharedClass.udaList.Add(temp);
        }
        /// <summary>
        /// The double clear value is the same -2147483648 that RevertBeam and RevertForces test for
        /// when reading saved forces.
        /// </summary>
        public static void ClearDoubleUDA(ModelObject mo, string name)
        {
            UDAmod temp = new UDAmod(mo.Identifier.GUID.ToString(), name, 'd', -2147483648.0);
            if (!SharedClass.udaList.Contains(temp))
                SharedClass.udaList.Add(temp);
        }
        /// <summary>
        /// Clearing a string is queued as a write of an empty string.
        /// </summary>
        public static void ClearStringUDA(ModelObject mo, string name)
        {
            UDAmod temp = new UDAmod(mo.Identifier.GUID.ToString(), name, 's', string.Empty);
            if (!SharedClass.udaList.Contains(temp))
                SharedClass.udaList.Add(temp);
        }
        #endregion

        public static object GetModifiedObjectsLock = new object();
        public static List<string> udachanges = new List<string>();

        /// <summary>
        /// Depth-first collection of components listed on each component as VelnotoCompChild1,
        /// VelnotoCompChild2, ..., stopping at the first missing index. A child is added and
        /// followed only when it resolves and is not yet in the set, which also ends any cycle. The
        /// starting GUID is not added here; callers add it.
        /// </summary>
        private void getChildrenComponents(string compGuid, HashSet<string> ChildrenComponents)
        {
            Connection comp = (GetModelObject(compGuid) as Connection);
            if (comp != null)
            {
                int i = 1;
                string childComp = string.Empty;
                while (comp.GetUserProperty(string.Format("VelnotoCompChild{0}", i), ref childComp))
                {
                    if (GetComponent(childComp) != null)
                    {
                        if (!ChildrenComponents.Contains(childComp))
                        {
                            ChildrenComponents.Add(childComp);
                            getChildrenComponents(childComp, ChildrenComponents);
                        }
                    }
                    i++;
                }
            }
        }
    }
}
