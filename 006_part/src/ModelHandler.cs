/*
 * Detects changes to Tekla Structures model objects by comparing live properties with snapshot
 * values stored on them as Velnoto user-defined attributes (UDAs), and queues the attribute edits
 * that undo those snapshots. One static Model connection, opened by the constructor or by Reset,
 * backs every query; the constructor also writes helper macro scripts and a selection filter file
 * when they are absent. The detectors (BeamChanged, BoltChanged, WeldChanged, ForcesChanged and
 * the rest) return a string pair: slot 0 is a compact change signature that is empty when nothing
 * differs, and slot 1 holds readable change lines. PartChanged routes an object to the right
 * detector by its runtime type name. The revert, clean and unstamp methods change UDAs only
 * through SetUDA and the Clear*UDA helpers, which append to TorroVel.udaList. They record moves,
 * deletions and re-engineering targets in other TorroVel collections for later processing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

using ModelOb = Tekla.Structures.Model.ModelObject;

namespace TorroVel {
    /// <summary>
    /// Mixes process-wide static state (model connection, counters, macro paths) with instance
    /// methods. Each construction or Reset replaces the static model, so every static helper works
    /// against whichever connection was opened last.
    /// </summary>
    public class ModelHandler {

        /// <summary>
        /// Process id handed to the constructor; it is overwritten each time an instance is
        /// created.
        /// </summary>
        public static uint iPapaPID = 0;
        /// <summary>
        /// Shared model connection used by every method here. It stays null until the first
        /// constructor or Reset runs, so static helpers such as GetGUID or GetModelObject throw
        /// NullReferenceException if they are called before that.
        /// </summary>
        public static Tekla.Structures.Model.Model model = null;
        /// <summary>
        /// Backing cache for projectInfo; Reset clears it so the next read fetches fresh data from
        /// the model.
        /// </summary>
        private static Tekla.Structures.Model.ProjectInfo _projectInfo = null;
        /// <summary>
        /// Tolerance used by ValueChanged, ValueChangedStringDouble and the contour plate plane
        /// test: differences of 0.1 or less count as unchanged, so 0.85 against 0.92 is equal while
        /// 0.85 against 0.97 is a change.
        /// </summary>
        private const double MAX_ROUNDING = 0.1;
        /// <summary>
        /// Default tolerance of Equal and of the position checks when an object carries no
        /// VelnotoMaxOffset stamp. Values closer than 1.0 compare equal, so 100.0 and 100.9 match
        /// but 100.0 and 101.0 do not.
        /// </summary>
        private const double NOT_EQUAL = 1.0;
        /// <summary>
        /// Base name of the selection filter file that SetFilter writes; the .SObjGrp extension is
        /// appended there.
        /// </summary>
        public const string FilterName = "VelnotoComponents";

        /// <summary>
        /// Commit counters reported by WriteStamps; Reset sets both back to 0 and GetCurrStamps and
        /// SetCurrStamps assign iCurrentCommit from GetCurrCommit.
        /// </summary>
        public static int iCurrentCommit;
        public static int iLastCommit;

        //UNDO Support
        public static string explodeMacroPath = String.Empty;
        /// <summary>
        /// Like explodeMacroPath, these hold the full paths of the undo and redo macro scripts that
        /// SetMacros makes sure exist. They stay at their previous value, initially empty, when the
        /// macro directory cannot be resolved.
        /// </summary>
        public static string undoMacroPath = String.Empty;
        public static string redoMacroPath = String.Empty;
        public static Tekla.Structures.Model.TransformationPlane originalPlane = null;
        public static object GetModifiedObjectsLock = new object();

        public static List<string> udachanges = new List<string>();

        /// <summary>
        /// Loads project info lazily. The getter asks the model only while the cache is null and
        /// the connection is up, so while Tekla Structures is unreachable it returns null and tries
        /// again on the next read. The setter replaces the cache, and assigning null forces a
        /// reload on the next read.
        /// </summary>
        public static Tekla.Structures.Model.ProjectInfo projectInfo {
            set { _projectInfo = value; }
            get {
                if (_projectInfo == null)
                    if (model.GetConnectionStatus())
                        _projectInfo = model.GetProjectInfo();
                return _projectInfo;
            }
        }

        /// <summary>
        /// Stores the process id and opens the shared model connection. Only when Tekla Structures
        /// answers does it make sure the helper macros and the selection filter exist on disk. If
        /// there is no connection, the macro paths keep their previous values and no filter file is
        /// written.
        /// </summary>
        public ModelHandler(uint papaPID) {
            iPapaPID = papaPID;
            model = new Tekla.Structures.Model.Model();
            if (!model.GetConnectionStatus())
                return;
            SetMacros();
            SetFilter();
        }

        /// <summary>
        /// Drops the cached project info, zeroes both counters and opens a fresh model connection,
        /// returning whether that connection is live. Unlike the constructor, it does not re-create
        /// the macros or the filter.
        /// </summary>
        public bool Reset() {
            _projectInfo = null;
            iCurrentCommit = 0;
            iLastCommit = 0;
            model = new Tekla.Structures.Model.Model();
            return model.GetConnectionStatus();
        }

        /// <summary>
        /// Logs the message with both counters, formatted with the invariant culture so output does
        /// not vary with locale; for example, message 'Start' with last 3 and current 5 becomes
        /// 'Start: Commits: last: 3 curr::5'.
        /// </summary>
        public void WriteStamps(string message) {
            var text = String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}: Commits: last: {1} curr::{2}", message, iLastCommit, iCurrentCommit);
            ListenerLog.WriteData(text);
        }

        /// <summary>
        /// Thin wrapper over the shared connection status; SetFilter uses it to stop early when
        /// Tekla Structures is not reachable.
        /// </summary>
        public bool CheckConnection() {
            return model.GetConnectionStatus();
        }
        //UNDO Support
        //REDO Support
        public static void SetMacros() {
            String sMacroDir = null;
            String sExplodeMacroFile = "VelnotoExplode.cs";
            String sUndoMacroFile = "VelnotoUndo.cs";
            String sRedoMacroFile = "VelnotoRedo.cs";
            try {
                // GetAdvancedOption returns false for an unknown option. Both that case and an
                // empty value throw into the catch below, so no file is written and no path is
                // set.
                if (!Tekla.Structures.TeklaStructuresSettings.GetAdvancedOption("XS_MACRO_DIRECTORY", ref sMacroDir) ||
                    String.IsNullOrEmpty(sMacroDir))
                    throw new Exception("Could not get the macro directory for TeklaStructures.");
                // The option may list several folders separated by semicolons, and only the first
                // is used; for example 'dirA;dirB' becomes 'dirA'.
                sMacroDir = sMacroDir.Split(';')[0];    // if there are multiple use the first one

                // create modeling folder if it doesnt exist
                sMacroDir = System.IO.Path.Combine(sMacroDir, "modeling\\");
                // CreateDirectory also builds any missing parent folders, so a fresh macro
                // directory without a modeling subfolder works on the first run.
                if (!System.IO.Directory.Exists(sMacroDir))
                    System.IO.Directory.CreateDirectory(sMacroDir);

                var sEMPath = System.IO.Path.Combine(sMacroDir, sExplodeMacroFile);
                // Each macro is a tiny script whose Run method issues one command callback to the
                // main frame. Writing it only when absent makes every call after the first a cheap
                // existence check.
                if (!System.IO.File.Exists(sEMPath)) {

                    // Create a very dummy macro, use a callback to acmd_explode_selected_joints
                    var explodeSource = "namespace Tekla.Technology.Akit.UserScript\r\n" +
                                "{\r\n" +
                                "    public class Script\r\n" +
                                "    {\r\n" +
                                "        public static void Run(Tekla.Technology.Akit.IScript akit)\r\n" +
                                "        {\r\n" +
                                "            akit.Callback(\"acmd_explode_selected_joints\", \"\", \"main_frame\");\r\n" +
                                "        }\r\n" +
                                "    }\r\n" +
                                "}";
                    System.IO.File.WriteAllText(sEMPath, explodeSource);
                }
                // The path is recorded whether the file was just written or already existed, so
                // callers always get a usable path once this point is reached.
                explodeMacroPath = sEMPath;


                // Same create-if-absent pattern for the undo macro; its only difference is the
                // callback command it issues.
                var sUMPath = System.IO.Path.Combine(sMacroDir, sUndoMacroFile);
                if (!System.IO.File.Exists(sUMPath)) {

                    // Create a very dummy macro, use a callback to acmd_undo
                    var undoSource = "namespace Tekla.Technology.Akit.UserScript\r\n" +
                                "{\r\n" +
                                "    public class Script\r\n" +
                                "    {\r\n" +
                                "        public static void Run(Tekla.Technology.Akit.IScript akit)\r\n" +
                                "        {\r\n" +
                                "            akit.Callback(\"acmd_undo\", \"\", \"main_frame\");\r\n" +
                                "        }\r\n" +
                                "    }\r\n" +
                                "}";
                    System.IO.File.WriteAllText(sUMPath, undoSource);
                }
                undoMacroPath = sUMPath;

                // Same pattern again for the redo macro. Because all three paths are set inside
                // one try, a failure while writing one file leaves the later paths unset.
                var sRMPath = System.IO.Path.Combine(sMacroDir, sRedoMacroFile);
                if (!System.IO.File.Exists(sRMPath)) {

                    // Create a very dummy macro, use a callback to acmd_redo
                    var redoSource = "namespace Tekla.Technology.Akit.UserScript\r\n" +
                                "{\r\n" +
                                "    public class Script\r\n" +
                                "    {\r\n" +
                                "        public static void Run(Tekla.Technology.Akit.IScript akit)\r\n" +
                                "        {\r\n" +
                                "            akit.Callback(\"acmd_redo\", \"\", \"main_frame\");\r\n" +
                                "        }\r\n" +
                                "    }\r\n" +
                                "}";
                    System.IO.File.WriteAllText(sRMPath, redoSource);
                }
                redoMacroPath = sRMPath;
            }
            catch { }
        }
        //REDO Support

        public bool SetFilter() {
            // Writes the embedded selection filter into the first XS_SYSTEM folder unless a file
            // with that name is already there. Returns true whenever the folder option resolves,
            // even if the file already existed, and false when disconnected, when the option is
            // unknown, or on any IO error caught below.
            try {
                if (!CheckConnection())
                    return false;

                string filterfolder = string.Empty;
                if (Tekla.Structures.TeklaStructuresSettings.GetAdvancedOption("XS_SYSTEM", ref filterfolder)) {
                    // The path is built by plain concatenation with a backslash; for example
                    // XS_SYSTEM 'sysA;sysB' gives 'sysA\VelnotoComponents.SObjGrp'.
                    var filterpath = filterfolder.Split(';')[0] + "\\" + ModelHandler.FilterName + ".SObjGrp";
                    if (!System.IO.File.Exists(filterpath))
                        System.IO.File.WriteAllText(filterpath, Properties.Resources.VelnotoComponents);
                    return true;
                }
                return false;
            }
            catch {
                return false;
            }
        }

        /// <summary>
        /// Resolves a GUID to a model object through its identifier. An ID of zero or below means
        /// the GUID is not in the model, so null is returned instead of calling SelectModelObject.
        /// getChildrenComponents and getSharedComponents cast the result to Connection, and that
        /// cast yields null for any other object type.
        /// </summary>
        public static ModelOb GetModelObject(string guid) {
            Tekla.Structures.Identifier gid = model.GetIdentifierByGUID(guid);
            if (gid != null && gid.ID > 0)
                return model.SelectModelObject(gid);
            return null;
        }

        /// <summary>
        /// Returns the connection with the given GUID, loaded from the model. It returns null for a
        /// null or empty GUID, an unknown GUID, or an identifier that Select cannot load as a
        /// connection. Many revert and clean paths use a null result as the sign that a component
        /// no longer exists.
        /// </summary>
        public Tekla.Structures.Model.Connection GetComponent(string guid) {

            if (!String.IsNullOrEmpty(guid)) {
                Tekla.Structures.Identifier gid = model.GetIdentifierByGUID(guid);
                if (gid == null || gid.ID == 0)
                    return null;

                // A Connection with only its identifier set is filled in from the model by Select;
                // a false result means nothing could be loaded for that identifier.
                Tekla.Structures.Model.Connection ret = new Tekla.Structures.Model.Connection() { Identifier = gid };
                if (ret.Select())
                    return ret;
            }
            return null;
        }


        /// <summary>
        /// Starts IxleVia.exe from the entry assembly's folder with the given arguments and does
        /// not wait for it. Returns false when the executable is absent or Process.Start throws,
        /// true once the process has been started.
        /// </summary>
        public static bool DoImportExportMacro(string executable_args = "listener_export") {
            var ImportExportMacroPath = string.Empty;

            // CodeBase is a file URI whose AbsolutePath keeps spaces escaped as %20, which is why
            // they are replaced after the directory is taken; a folder named 'my tools' would
            // otherwise become 'my%20tools' and the existence check would fail.
            Uri codeBase = new System.Uri(Assembly.GetEntryAssembly().GetName().CodeBase);
            ImportExportMacroPath = System.IO.Path.Combine(new System.IO.FileInfo(codeBase.AbsolutePath).Directory.FullName.Replace("%20"," "), "IxleVia.exe");

            try {
                // launch the standalone executable process
                if (System.IO.File.Exists(ImportExportMacroPath))
                    Process.Start(ImportExportMacroPath, executable_args);
                else
                    return false;
            }
            catch (Exception) {
                return false;
            }
            return true;

        }

        public static int GetCurrCommit() {
            return 0;
        }

        public static void GetCurrStamps() {
            iCurrentCommit = GetCurrCommit();
        }

        public static void SetCurrStamps() {
            iCurrentCommit = GetCurrCommit();
        }

        /// <summary>
        /// Pushes the model's pending changes to Tekla Structures through CommitChanges, with the
        /// given text as the commit description.
        /// </summary>
        public static int Commit(String s) {
            model.CommitChanges(s);
            return 0;
        }




        public static String getCurrentCommit(String prop) {
            return String.Empty;
        }


        public static void setCurrentCommit(String prop, String s) {
        }




        /// <summary>
        /// Upper-cases the GUID with the invariant culture so that comparisons with stored GUID
        /// strings, such as component GUIDs or VelnotoCurrGUID, do not depend on case. Throws
        /// NullReferenceException if the shared model is not yet created.
        /// </summary>
        public static string GetGUID(Tekla.Structures.Model.Object mo) {
            return model.GetGUIDByIdentifier(mo.Identifier).ToUpperInvariant();
        }

        /// <summary>
        /// Reports a component as changed when any part listed in its VelnotoPart0, VelnotoPart1,
        /// ... attributes no longer resolves in the model. The loop walks consecutive indexes and
        /// stops at the first missing attribute, so with parts stamped at 0, 1 and 3, only 0 and 1
        /// are checked. Returns false when all listed parts exist or when none are listed.
        /// </summary>
        public bool ComponentChanged(Tekla.Structures.Model.ModelObject component, Dictionary<string, bool> alreadyCheckedComps, bool logchanges) {

            string guid = GetGUID(component);
            String ChildPart = string.Empty;
            // GetUserProperty returns false once the next index is not stamped, which ends the
            // loop; ChildPart is overwritten only on a successful read.
            for (int i = 0; component.GetUserProperty("VelnotoPart" + i, ref ChildPart); i++) {
                Tekla.Structures.Identifier gid = model.GetIdentifierByGUID(ChildPart);
                if (gid == null || gid.ID <= 0) {
                    if (logchanges)
                        TorroVel.DoLog(string.Format("GUID: {0}, Component changed: couldn't find child part: {1}", guid, ChildPart));
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Runs TorroVel.CheckUserPropsChanged on the connection's primary beam, on each secondary
        /// and, when checkChildren is set, on every child that is not a control point. Results
        /// accumulate in localString, and every visited GUID is added to partsChecked. Nothing at
        /// all happens when the primary object is not a Beam, so connections whose primary is a
        /// plate or another part type are skipped.
        /// </summary>
        public void ComponentBeamsChanged(Tekla.Structures.Model.Connection component, Dictionary<string, Boolean> alreadyCheckedComps, bool logchanges, ref string localString, ref SortedSet<string> partsChecked, bool checkChildren) {
            var prim = component.GetPrimaryObject() as Tekla.Structures.Model.Beam;
            if (prim != null) {
                TorroVel.CheckUserPropsChanged(prim, alreadyCheckedComps, logchanges, ref localString, ref partsChecked, false, true);
                // The GUID goes into the sorted set after the check; SortedSet ignores duplicates,
                // so a part shared by several connections appears once.
                partsChecked.Add(GetGUID(prim));

                // let same be true for secondaries
                foreach (ModelOb mo in component.GetSecondaryObjects()) {
                    TorroVel.CheckUserPropsChanged(mo, alreadyCheckedComps, logchanges, ref localString, ref partsChecked, false, true);
                    partsChecked.Add(GetGUID(mo));
                }

                if (checkChildren) {
                    var children = component.GetChildren();
                    while (children.MoveNext()) {

                        // Control points are not inspected, but their GUID is still added to
                        // partsChecked so callers treat them as already seen.
                        if (!(children.Current is Tekla.Structures.Model.ControlPoint))
                            TorroVel.CheckUserPropsChanged(children.Current, alreadyCheckedComps, logchanges, ref localString, ref partsChecked, false, true);

                        partsChecked.Add(GetGUID(children.Current));
                    }
                }
            }

        }

        /// <summary>
        /// Decides whether a connection lies far enough from both ends of its primary beam. In the
        /// beam's local system it measures how far the connection's child parts reach along local X
        /// on each side of the connection origin. It then requires the origin to clear the beam
        /// start by left plus margin and the beam end by right plus margin. Returns false when the
        /// primary is not a Beam, on any exception, or when either clearance fails.
        /// </summary>
        public bool SetComponentQuar(Tekla.Structures.Model.Connection conn) {
            // Clearance margin added to each side's reach; it is raised to 508 below when any
            // secondary carries a moment for this connection.
            var modif = 101.6;
            var right = 0.0;
            var left = 0.0;
            var prim = conn.GetPrimaryObject() as Tekla.Structures.Model.Beam;
            if (prim == null)
                return false;

            // The work plane is switched to the primary beam's coordinate system so that solid
            // extents, the connection origin and child edges are all measured along the beam axis.
            // The caller's plane is saved first and restored in finally, even on early return or
            // exception.
            var wph = model.GetWorkPlaneHandler();
            var original = wph.GetCurrentTransformationPlane();
            var current = new Tekla.Structures.Model.TransformationPlane(prim.GetCoordinateSystem());
            wph.SetCurrentTransformationPlane(current);
            try {
                // The solid is read after the plane switch, so its minimum and maximum points are
                // in beam-local coordinates.
                var mainSolid = prim.GetSolid(Tekla.Structures.Model.Solid.SolidCreationTypeEnum.HIGH_ACCURACY);
                var orig = conn.GetCoordinateSystem().Origin;
                // Beam length is the bounding box extent along local X, for example maximum X 6000
                // minus minimum X 0 gives 6000. The end clearance test below measures from this
                // length.
                var beamlength = mainSolid.MaximumPoint.X - mainSolid.MinimumPoint.X;
                var secondaries = conn.GetSecondaryObjects();

                if (secondaries != null) {
                    foreach (Tekla.Structures.Model.ModelObject secondary in secondaries) {
                        if (secondary != null && secondary is Tekla.Structures.Model.Beam && secondary != null) {
                            var compGuid = String.Empty;
                            var moment = 0.0;
                            // A secondary can be attached to this connection at either end, so the
                            // moment is taken only from the end whose stored component GUID
                            // matches this connection. End 1 is tried first, and end 2 only if end
                            // 1 gave 0.
                            if (secondary.GetUserProperty("Velnoto1CompGUID", ref compGuid) && (GetGUID(conn) == compGuid))
                                secondary.GetUserProperty("moment1", ref moment);

                            if (moment == 0.0 && secondary.GetUserProperty("Velnoto2CompGUID", ref compGuid) && (GetGUID(conn) == compGuid))
                                secondary.GetUserProperty("moment2", ref moment);


                            // Moments under 0.01 in absolute value are ignored. One secondary with
                            // a larger moment is enough to switch to the larger margin and stop
                            // scanning.
                            if (Math.Abs(moment) >= 0.01) {
                                modif = 508;
                                break;
                            }

                        }
                    }
                }

                // Only solid edges parallel to local X are used, because those edges give each
                // child part's extent along the beam axis.
                foreach (var child in conn.GetChildren()) {
                    if (child is Tekla.Structures.Model.Part) {
                        var edges = (child as Tekla.Structures.Model.Part).GetSolid().GetEdgeEnumerator();

                        // Reference line along local X through the connection origin; only its
                        // direction matters for the parallel test.
                        var line = new Tekla.Structures.Geometry3d.Line(orig, new Tekla.Structures.Geometry3d.Vector(1.0, 0.0, 0.0));
                        while (edges.MoveNext()) {
                            var edge = edges.Current as Tekla.Structures.Solid.Edge;
                            if (edge != null) {
                                var edgeLine = new Tekla.Structures.Geometry3d.Line(edge.StartPoint, edge.EndPoint);
                                if (Tekla.Structures.Geometry3d.Parallel.LineToLine(edgeLine, line)) {
                                    var p1 = new Tekla.Structures.Geometry3d.Point(edge.EndPoint);
                                    var p0 = new Tekla.Structures.Geometry3d.Point(edge.StartPoint);
                                    // Orders the edge endpoints so that p0 has the smaller X,
                                    // whichever direction the edge runs.
                                    if (p0.X > p1.X) {
                                        p1 = new Tekla.Structures.Geometry3d.Point(edge.StartPoint);
                                        p0 = new Tekla.Structures.Geometry3d.Point(edge.EndPoint);
                                    }
                                    // right and left keep the largest reach after and before the
                                    // origin. Both start at 0, so parts lying entirely on one side
                                    // add nothing to the other side. Example: origin X 1000 and an
                                    // edge from 900 to 1150 give left 100 and right 150.
                                    right = ((p1.X - orig.X) > right ? (p1.X - orig.X) : right);
                                    left  = ((orig.X - p0.X)  > left ? (orig.X - p0.X)  : left);
                                }
                            }
                        }
                    }
                }

                var same = prim.GetCoordinateSystem();
                // Example with margin 101.6: beam length 6000, origin X 1000, left 100 and right
                // 150 give 1000 > 201.6 and 5000 > 251.6, so the method returns true. With the 508
                // margin, 1000 > 608 still holds.
                if ((orig.X > (left + modif)) && ((beamlength - orig.X) > (right + modif)))
                    return true;
            }
            catch   {
            }
            finally {
                // Restores the caller's work plane; without this, every later coordinate read in
                // the process would still be in this beam's local system.
                wph.SetCurrentTransformationPlane(original);
            }

            return false;
        }


        /// <summary>
        /// Reloads the object with Select, then routes it to the detector matching its exact
        /// runtime type name. Types not listed report no change. A non-empty signature gets a
        /// trailing line break, and the description is prefixed with a header naming the object, so
        /// results for several objects can be concatenated.
        /// </summary>
        public static string[] PartChanged(Tekla.Structures.Model.ModelObject mo, bool logchanges) {
            mo.Select();

            var ret = new string[] { string.Empty, string.Empty };

            // Matching on GetType().Name compares exact class names, not inheritance, which is why
            // PolygonWeld needs its own case even though it goes to the same WeldChanged.
            String type = mo.GetType().Name;
            switch (type) {
                case "Beam":
                    // Beams are checked for profile, material, position and origin.
                    ret = BeamChanged(mo as Tekla.Structures.Model.Part, true, true, logchanges);
                    break;

                case "ContourPlate":
                    ret = ContourPlateChanged(mo as Tekla.Structures.Model.ContourPlate, logchanges);
                    break;

                case "BoltArray":
                    ret = BoltChanged(mo as Tekla.Structures.Model.BoltArray, logchanges);
                    break;

                case "BoltXYList":
                    ret = BoltChanged(mo as Tekla.Structures.Model.BoltXYList, logchanges);
                    break;

                case "Weld":
                    ret = WeldChanged(mo as Tekla.Structures.Model.BaseWeld, logchanges);
                    break;

                case "PolygonWeld":
                    ret = WeldChanged(mo as Tekla.Structures.Model.BaseWeld, logchanges);
                    break;

                case "BooleanPart":
                    ret = BooleanPartChanged(mo as Tekla.Structures.Model.BooleanPart, logchanges);
                    break;

                case "Fitting":
                    // Fittings only have their stamped position checked, with the origin included;
                    // their signature is prefixed with FI so it cannot collide with other
                    // detectors' signatures.
                    var position = PositionChanged(mo, true);
                    if (!String.IsNullOrEmpty(position[0])) {
                        if (logchanges)
                            ListenerLog.WriteData(String.Format("Fitting moved: GUID: {0}", GetGUID(mo)));
                        ret = new string[] { "FI" + position[0], position[1] };
                    }
                    break;

                default:
                    break;
            }

            // Slot 0 decides whether anything changed; when it is empty, both slots are returned
            // empty even if a detector produced description text.
            if (!String.IsNullOrEmpty(ret[0]))
                return new string[] { ret[0] + "\r\n", "Object " + GetGUID(mo) + " was modified:\r\n" + ret[1] };
            return new string[] { String.Empty, String.Empty };
        }


        /// <summary>
        /// Uses a strict bound: with the default 1.0, Equal(10, 10.99) is true and Equal(10, 11) is
        /// false. With max_offset 0, even identical values are unequal. The test is symmetric in x
        /// and y.
        /// </summary>
        public static Boolean Equal(double x, double y, double max_offset = NOT_EQUAL) {
            return Math.Abs(y - x) < max_offset;
        }

        /// <summary>
        /// Returns true when the object's local Y axis is no longer parallel to the stamped
        /// VelnotoAxisY vector, or when any of the three stamp components is missing. A pure
        /// translation keeps the axis and returns false.
        /// </summary>
        public static bool PositionBeamRotationChanged(Tekla.Structures.Model.ModelObject mo) {
            Tekla.Structures.Geometry3d.CoordinateSystem same;
            var beam = mo as Tekla.Structures.Model.Beam;
            if (beam != null) {
                // Select reloads the beam from the model before its coordinate system is read, so
                // the comparison uses the current geometry.
                beam.Select();
                same = beam.GetCoordinateSystem();
            }
            else
                same = mo.GetCoordinateSystem();

            double val = Double.MinValue;
            // Each stamp component is read separately; the first one missing returns true at once,
            // treating an unstamped object as rotated.
            if (!mo.GetUserProperty("VelnotoAxisY_X", ref val))
                return true;
            double val1 = Double.MinValue;
            if (!mo.GetUserProperty("VelnotoAxisY_Y", ref val1))
                return true;
            double val2 = Double.MinValue;
            if (!mo.GetUserProperty("VelnotoAxisY_Z", ref val2))
                return true;

            // no change in the local axis, but the origin might have changed. Revert position.
            if (Tekla.Structures.Geometry3d.Parallel.VectorToVector(same.AxisY, new Tekla.Structures.Geometry3d.Vector(val, val1, val2)))
                return false;


            // changed local axis, don't even attempt to maintain connection.
            return true;
        }


        /// <summary>
        /// Tests whether an object was only moved along its stamped axis, for example lengthened or
        /// shortened. Both the current origin and the point one current X-axis vector further must
        /// lie within VelnotoMaxOffset, default 1.0, of the stamped axis line. On success the two
        /// ref points receive the stamped start and end; on failure or a missing stamp they are
        /// left as passed.
        /// </summary>
        public static bool CheckOnlyLengthChanged(Tekla.Structures.Model.ModelObject mo, ref Tekla.Structures.Geometry3d.Point startMovedOnBeam, ref Tekla.Structures.Geometry3d.Point endMovedOnBeam) {

            Tekla.Structures.Geometry3d.CoordinateSystem same;
            var beam = mo as Tekla.Structures.Model.Beam;
            if (beam != null) {
                beam.Select();
                same = beam.GetCoordinateSystem();
            }
            else
                same = mo.GetCoordinateSystem();

            var orix = 0.0;
            var oriy = 0.0;
            var oriz = 0.0;
            // A missing origin or axis stamp returns false, meaning 'not only a length change',
            // without touching the ref points.
            if (!mo.GetUserProperty("VelnotoOrigin_X", ref orix))
                return false;
            if (!mo.GetUserProperty("VelnotoOrigin_Y", ref oriy))
                return false;
            if (!mo.GetUserProperty("VelnotoOrigin_Z", ref oriz))
                return false;

            var origin = new Tekla.Structures.Geometry3d.Point(orix, oriy, oriz);

            var valx = 0.0;
            var valy = 0.0;
            var valz = 0.0;
            if (!mo.GetUserProperty("VelnotoAxisX_X", ref valx))
                return false;
            if (!mo.GetUserProperty("VelnotoAxisX_Y", ref valy))
                return false;
            if (!mo.GetUserProperty("VelnotoAxisX_Z", ref valz))
                return false;

            var axisX = new Tekla.Structures.Geometry3d.Vector(valx, valy, valz);

            var maxOffset = NOT_EQUAL;
            // VelnotoMaxOffset overrides the 1.0 tolerance per object when it is stamped;
            // otherwise maxOffset keeps NOT_EQUAL.
            mo.GetUserProperty("VelnotoMaxOffset", ref maxOffset);

            // Line through the stamped origin along the stamped X axis. Distances to it measure
            // only sideways movement, so sliding along the axis passes. Example: stamped origin
            // (0,0,0), axis (1,0,0) and current origin (250,0.4,0) give distance 0.4, which passes
            // with offset 1.0.
            var axisLine = new Tekla.Structures.Geometry3d.Line(origin, axisX);

            // point on axis.x not on original line, global axis not changed. Changed only x.
            if (!Equal(Tekla.Structures.Geometry3d.Distance.PointToLine(same.Origin, axisLine), 0.0, maxOffset))
                return false;

            // end point on axis.x not on original line, global axis not changed. Changed x.
            if (!Equal(Tekla.Structures.Geometry3d.Distance.PointToLine(same.Origin + same.AxisX, axisLine), 0.0, maxOffset))
                return false;

            startMovedOnBeam = origin;
            // The end point is the stamped origin offset by the stamped X-axis vector exactly as
            // stored, without normalising its length.
            endMovedOnBeam = origin + axisX;

            return true;
        }


        /// <summary>
        /// Compares the stamped profile and material with the part's current values, then
        /// optionally its position through PositionChanged. The signature collects the old profile
        /// and material strings and the position signature; the description lists each change.
        /// Stamps that are absent are skipped rather than reported.
        /// </summary>
        public static string[] BeamChanged(Tekla.Structures.Model.Part beam, bool checkposition, bool checkOrigin, bool logchanges) {
            // Refreshes the part from the model so its profile, material and position reflect the
            // current state.
            beam.Select();

            string original = string.Empty;
            string special  = string.Empty;
            string descript = string.Empty;
            string diagnosis = string.Empty;

            // original is reused for the material read below; the comparison there runs only when
            // VelnotoMaterial exists, and the read then replaces the profile text.
            if (beam.GetUserProperty("VelnotoProfile", ref original)) {
                if (original != beam.Profile.ProfileString) {
                    if (logchanges) {
                        var gid = GetGUID(beam);
                        TorroVel.DoLog(String.Format("GUID: {0}, Beam changed: profile different: {1} != {2}", gid, beam.Profile.ProfileString, original));
                    }
                    special += original;
                    descript += "Beam " + GetGUID(beam) + " profile changed from " + original + " to " + beam.Profile.ProfileString + "\r\n";
                }
            }

            // special is non-empty only if the profile differed. A profile change therefore turns
            // off the position check, and a resized part is reported for its profile and material
            // only.
            if (!String.IsNullOrEmpty(special))
                checkposition = false;

            if (beam.GetUserProperty("VelnotoMaterial", ref original)) {
                if (original != beam.Material.MaterialString) {
                    if (logchanges) {
                        var gid = GetGUID(beam);
                        TorroVel.DoLog(String.Format("GUID: {0}, Beam changed: Material different: {1} != {2}", gid, beam.Material.MaterialString, original));
                    }
                    special += original;
                    descript += "Beam " + GetGUID(beam) + " material changed from " + original + " to " + beam.Material.MaterialString + "\r\n";
                }
            }

            if (checkposition) {
                // checkOrigin is passed through, so callers can ignore origin movement.
                // ContourPlateChanged passes checkposition false because it compares contour
                // points itself.
                var ret = PositionChanged(beam, checkOrigin);

                if (!String.IsNullOrEmpty(ret[0])) {
                    if (logchanges) {
                        var gid = GetGUID(beam);
                        TorroVel.DoLog(String.Format("GUID: {0}, Beam moved", gid));
                    }
                    special += ret[0];
                    descript += ret[1];
                }
            }
            return new string[] { special, descript };
        }

        /// <summary>
        /// When an end has a pending previous-job preference, applies the same save-or-restore of
        /// job names to every secondary of the connection, its nested child components and its
        /// shared components. Each secondary is handled at the end that points to the component it
        /// was found in. The returned signature names only the side, for example 'PrevJob1'.
        /// </summary>
        public string[] PrevPrefChanged(Tekla.Structures.Model.Connection connection, Tekla.Structures.Model.ModelObject part, bool side1, bool logchange = false) {
            string special = string.Empty;
            string descript = string.Empty;
            string side;
            if (side1)
                side = "1";
            else
                side = "2";

            // null means neither state applies to this end, and the method returns empty strings
            // without touching anything.
            var prefJob = GetPreviousPref(part, side);
            if (prefJob != null) {
                // The part itself is listed first so it is updated together with the related
                // secondaries.
                var beamsToChange = new List<Tuple<ModelOb, string>>() { new Tuple<ModelOb, string>(part, side) };

                string compGuid = GetGUID(connection);
                HashSet<string> ChildrenComponents = new HashSet<string>();
                // Gathers nested child components, then shared components, then the connection
                // itself. The HashSet drops duplicates, so each component is visited once.
                getChildrenComponents(compGuid, ChildrenComponents);
                string[] partsChecked = null;
                // getSharedComponents may also queue the removal of this GUID from a shared
                // parent's VelnotoSharedChild list, so merely gathering the set can change the
                // parent.
                getSharedComponents(compGuid, ref partsChecked);
                if (partsChecked != null)
                    foreach (var v in partsChecked)
                        ChildrenComponents.Add(v);
                ChildrenComponents.Add(compGuid);

                foreach (var childcompGuid in ChildrenComponents) {
                    var childComponent = GetComponent(childcompGuid);
                    if (childComponent != null) {
                        foreach (ModelOb beam in childComponent.GetSecondaryObjects()) {
                            // The part already listed is skipped. Any other secondary is added for
                            // the end whose stored component GUID names this component, with end 1
                            // taking precedence. Secondaries stamped for neither end are ignored.
                            if (!beam.Identifier.Equals(part.Identifier)) {
                                string beamCompGuid = string.Empty;
                                if (beam.GetUserProperty("Velnoto1CompGUID", ref beamCompGuid) && beamCompGuid == childcompGuid)
                                    beamsToChange.Add(new Tuple<ModelOb, string>(beam, "1"));
                                else if (beam.GetUserProperty("Velnoto2CompGUID", ref beamCompGuid) && beamCompGuid == childcompGuid)
                                    beamsToChange.Add(new Tuple<ModelOb, string>(beam, "2"));
                            }
                        }
                    }
                }

                // Key true means VelnotoPrevPref exists and a current job name is set. The job
                // name is moved into VelnotoPrevJobName, VelnotoPrevPref is set to 0 and the job
                // name is cleared. This happens only on beams whose previous slot is still empty,
                // so running it again does not overwrite a saved name.
                if (prefJob.Value.Key) {
                    foreach (var beamPref in beamsToChange) {
                        string jobName = string.Empty;
                        // Attribute names are built from the end number, for example
                        // VelnotoJobName2 for end 2; a missing name reads as empty.
                        beamPref.Item1.GetUserProperty(String.Format("VelnotoJobName{0}", beamPref.Item2), ref jobName);

                        string prevjobname = string.Empty;
                        beamPref.Item1.GetUserProperty(String.Format("VelnotoPrevJobName{0}", beamPref.Item2), ref prevjobname);
                        if (string.IsNullOrEmpty(prevjobname)) {
                            SetUDA(beamPref.Item1, String.Format("VelnotoPrevJobName{0}", beamPref.Item2), jobName);
                            SetUDA(beamPref.Item1, String.Format("VelnotoPrevPref{0}", beamPref.Item2), 0);
                            ClearStringUDA(beamPref.Item1, String.Format("VelnotoJobName{0}", beamPref.Item2));
                        }
                    }
                }
                else {
                    // Key false means there is no VelnotoPrevPref but a saved previous name. The
                    // saved name is restored into VelnotoJobName and both previous attributes are
                    // cleared, only on beams whose current job name is empty.
                    foreach (var beamPref in beamsToChange) {
                        string prevjobname = string.Empty;
                        beamPref.Item1.GetUserProperty(String.Format("VelnotoPrevJobName{0}", beamPref.Item2), ref prevjobname);
                        string jobName = string.Empty;
                        beamPref.Item1.GetUserProperty(String.Format("VelnotoJobName{0}", beamPref.Item2), ref jobName);
                        if (string.IsNullOrEmpty(jobName)) {
                            SetUDA(beamPref.Item1, String.Format("VelnotoJobName{0}", beamPref.Item2), prevjobname);
                            ClearIntUDA(beamPref.Item1, String.Format("VelnotoPrevPref{0}", beamPref.Item2));
                            ClearStringUDA(beamPref.Item1, String.Format("VelnotoPrevJobName{0}", beamPref.Item2));
                        }
                    }
                }

                // The signature records only that a job preference changed on this side, not the
                // job names involved.
                special += "PrevJob" + side;
                descript += "PrevJob" + side + " changed";
            }
            return new string[] { special, descript };
        }

        /// <summary>
        /// Compares every per-end connection input of a part (forces, moments, codes, deck and
        /// column flags, utility ratio, moment-connection flags, torsion, UDL, job id, skew cuts
        /// and connection type) with the copy stamped under the Velnoto1 or Velnoto2 prefix. It
        /// appends a signature token and a description line for each difference. It also decides
        /// whether the attached component must be re-engineered and records it, with its related
        /// components, in TorroVel.dReengComponentsY or dReengComponentsN. isJobID is only ever set
        /// to true, so callers must initialise it.
        /// </summary>
        public string[] ForcesChanged(Tekla.Structures.Model.ModelObject part, ref bool isJobID, bool side1, bool logchange = false) {


            string special = string.Empty;
            string descript = string.Empty;

            string propertyPrefix;
            string side;
            // propertyPrefix selects the stamp names and side selects the live names; for end 1,
            // shear1 is compared with Velnoto1shear.
            if (side1) {
                propertyPrefix = "Velnoto1";
                side = "1";
            }
            else {
                propertyPrefix = "Velnoto2";
                side = "2";
            }

            // check reengineer
            {
                // Missing attributes leave reengineer at 0 and the revised flag empty, which
                // counts as 'not revised'.
                int reengineer = 0;
                string compGuid = string.Empty;
                Tekla.Structures.Model.Connection component = null;
                part.GetUserProperty("VelnotoReengineer" + side, ref reengineer);
                string VelnotoRevised = string.Empty;
                part.GetUserProperty("Velnoto" + side + "Revised", ref VelnotoRevised);
                // it will reengineer the connection
                if (part.GetUserProperty("Velnoto" + side + "CompGUID", ref compGuid)) {
                    // Nothing about re-engineering is recorded when the part has no component GUID
                    // for this end or when that component no longer exists.
                    component = GetComponent(compGuid);
                    if (component != null) {
                        bool changedReeng = false;
                        Int32 dictId = 0;
                        // Re-engineering requested (1) while the component is in error status is
                        // reported as a change from No to Yes, and dictId 1 routes the component
                        // set to dReengComponentsY.
                        if (reengineer == 1 && component.Status == Tekla.Structures.ConnectionStatusEnum.STATUS_ERROR) {
                            changedReeng = true;
                            dictId = 1;
                            special += "VelnotoReengineer" + reengineer + side;
                            descript += "VelnotoReengineer" + side + " changed from No to Yes\r\n";
                        }
                        else if (reengineer == 0 && component.Status == Tekla.Structures.ConnectionStatusEnum.STATUS_OK && VelnotoRevised != "True") {
                            changedReeng = true;
                            dictId = Int32.MinValue;
                            special += "VelnotoReengineer" + reengineer + side;
                            descript += "VelnotoReengineer" + side + " changed from Yes to No\r\n";
                        }
                        // this is the logic about only changing the reeng but not the revised ones
                        // while reeng... is false, user can keep his revised connections and still make changes to the forces on the beams.

                        if (changedReeng) {
                            // Same component set as in PrevPrefChanged: nested children, the
                            // component itself and shared components, each resolved once. GUIDs
                            // that no longer resolve are skipped.
                            HashSet<string> ChildrenComponents = new HashSet<string>();
                            getChildrenComponents(compGuid, ChildrenComponents);
                            ChildrenComponents.Add(compGuid);
                            string[] partsChecked = null;
                            getSharedComponents(compGuid, ref partsChecked);
                            if (partsChecked != null)
                                foreach (var v in partsChecked)
                                    ChildrenComponents.Add(v);
                            foreach (var childcompGuid in ChildrenComponents) {
                                var childComponent = GetComponent(childcompGuid);
                                if (childComponent != null) {
                                    // Indexer assignment replaces an existing entry for the same
                                    // GUID instead of throwing as Add would, so overlapping sets
                                    // from several parts are safe.
                                    if (dictId == 1)
                                        TorroVel.dReengComponentsY[childcompGuid] = childComponent;
                                    else if (dictId == Int32.MinValue)
                                        TorroVel.dReengComponentsN[childcompGuid] = childComponent;
                                }
                            }
                        }
                    }
                }
            }


            // ForceChanged and MomentChanged return {old, new} or null. Each token appends the new
            // value and the side; for example shear going from 10 to 12 on side 1 adds 'shear121'.
            double[] ret = ForceChanged(part, "shear" + side, propertyPrefix + "shear", logchange);
            // no else necessary, when changes default values take place
            if (ret != null) {
                special += "shear" + ret[1] + side;
                // Only this description line starts with the part GUID and a percent sign; the
                // other lines start with the attribute name.
                descript += "" + part.Identifier.GUID.ToString().ToUpper() + "%shear" + side + " changed from " + ret[0] + " to " + ret[1] + "\r\n";
            }

            // Shear in the other plane, axial tension and axial compression follow the same
            // pattern, with UnitHandler's force tolerance.
            ret = ForceChanged(part, "shearZ" + side, propertyPrefix + "shearZ", logchange);
            // no else necessary, when changes default values take place
            if (ret != null) {
                special += "shearZ" + ret[1] + side;
                descript += "shearZ" + side + " changed from " + ret[0] + " to " + ret[1] + "\r\n";
            }

            ret = ForceChanged(part, "axial" + side, propertyPrefix + "axial", logchange);
            // no else necessary, when changes default values take place
            if (ret != null) {
                special += "axial" + ret[1] + side;
                descript += "axial" + side + " changed from " + ret[0] + " to " + ret[1] + "\r\n";
            }

            ret = ForceChanged(part, "axialcomp" + side, propertyPrefix + "axialcomp", logchange);
            // no else necessary, when changes default values take place
            if (ret != null) {
                special += "axialcomp" + ret[1] + side;
                descript += "axialcomp" + side + " changed from " + ret[0] + " to " + ret[1] + "\r\n";
            }

            // Moments use UnitHandler's moment tolerance, which is separate from the force
            // tolerance, so small moment drifts are filtered on their own scale.
            ret = MomentChanged(part, "moment" + side, propertyPrefix + "moment", logchange);
            // no else necessary, when changes default values take place
            if (ret != null) {
                special += "moment" + ret[1] + side;
                descript += "moment" + side + " changed from " + ret[0] + " to " + ret[1] + "\r\n";
            }

            ret = MomentChanged(part, "momentY" + side, propertyPrefix + "momentY", logchange);
            if (ret != null) {
                special += "momentY" + ret[1] + side;
                descript += "momentY" + side + " changed from " + ret[0] + " to " + ret[1] + "\r\n";
            }

            // Live-load and dead-load moments are read from VelnotoLLMoment and VelnotoDLMoment
            // and compared with the momentLL and momentDL stamps.
            ret = MomentChanged(part, "VelnotoLLMoment" + side, propertyPrefix + "momentLL", logchange);
            if (ret != null) {
                special += "VelnotoLLMoment" + ret[1] + side;
                descript += "VelnotoLLMoment" + side + " changed from " + ret[0] + " to " + ret[1] + "\r\n";
            }

            ret = MomentChanged(part, "VelnotoDLMoment" + side, propertyPrefix + "momentDL", logchange);
            if (ret != null) {
                special += "VelnotoDLMoment" + ret[1] + side;
                descript += "VelnotoDLMoment" + side + " changed from " + ret[0] + " to " + ret[1] + "\r\n";
            }

            // Column point load and fatigue load are compared with the force tolerance.
            ret = ForceChanged(part, "VelnotoColumnPrLoad" + side, propertyPrefix + "ColumnPrLoad", logchange);
            if (ret != null) {
                special += "VelnotoColumnPrLoad" + ret[1] + side;
                descript += "VelnotoColumnPrLoad" + side + " changed from " + ret[0] + " to " + ret[1] + "\r\n";
            }

            ret = ForceChanged(part, "VelnotoFatigueL" + side, propertyPrefix + "FatigueL", logchange);
            if (ret != null) {
                special += "VelnotoFatigueL" + ret[1] + side;
                descript += "VelnotoFatigueL" + side + " changed from " + ret[0] + " to " + ret[1] + "\r\n";
            }

            // IntValueChanged skips the comparison when either value is missing or negative, since
            // both default to -1.
            ret = IntValueChanged(part, "VelnotoSPSide" + side, propertyPrefix + "SPSide", logchange);
            if (ret != null) {
                special += "VelnotoSPSide" + ret[1] + side;
                descript += "VelnotoSPSide" + side + " changed from " + ret[0] + " to " + ret[1] + "\r\n";
            }

            var connTypeId = "";
            // stringChanged compares the live connection code with the stamped ConnTypeId. The
            // change counts only when the stamp exists and its stored text is non-empty, so a code
            // set for the first time is not reported.
            var ret2 = stringChanged(part, "CONN_CODE_END" + side, propertyPrefix + "ConnTypeId", logchange);
            if (part.GetUserProperty(propertyPrefix + "ConnTypeId", ref connTypeId) && !string.IsNullOrEmpty(ret2[0])) {
                special += "CONN_CODE_END" + ret2[1] + side;
                descript += "CONN_CODE_END" + side + " changed from " + ret2[0] + " to " + ret2[1] + "\r\n";
            }

            var propName = propertyPrefix + "decksupport";
            var storedValue = String.Empty;
            // Deck support and top of column are compared as text, ignoring case, against the
            // labels that GetDeckSupport and GetTopColumn derive from the live codes. A missing
            // stamp reads as an empty string, which never equals the 'None' or 'No' labels, so a
            // part without the stamp is always reported.
            part.GetUserProperty(propName, ref storedValue);
            var currentValue = GetDeckSupport(part, side);
            if (storedValue.ToUpper() != currentValue.ToUpper()) {
                special += "decksupport" + currentValue + side;
                descript += "decksupport" + side + " changed from " + storedValue + " to " + currentValue + "\r\n";
            }

            // storedValue is reset before the second read because GetUserProperty leaves it
            // untouched when the attribute is missing.
            propName = propertyPrefix + "topofcolumn";
            storedValue = String.Empty;
            part.GetUserProperty(propName, ref storedValue);
            currentValue = GetTopColumn(part, side);
            if (storedValue.ToUpper() != currentValue.ToUpper()) {
                special += "topofcolumn" + currentValue + side;
                descript += "topofcolumn" + side + " changed from " + storedValue + " to " + currentValue + "\r\n";
            }



            // connCapChanged returns empty strings when the capacities match. The token here
            // carries the old value, while the description shows both values.
            ret2 = connCapChanged(part, "CONN_CAP_END" + side, propertyPrefix + "CONN_CAP_END", logchange);
            if (!string.IsNullOrEmpty(ret2[0])) {
                special += "CONN_CAP_END" + ret2[0] + side;
                descript += "CONN_CAP_END" + side + " changed from " + ret2[0] + " to " + ret2[1] + "\r\n";
            }


            var ratio = 0.0;
            // Utility ratio uses the 0.1 tolerance of ValueChanged and counts only when the stamp
            // exists. The stamp is named ADUtilityRati under the prefix, while the live attribute
            // is ADUtilityRatio.
            ret = ValueChanged(part, "ADUtilityRatio" + side, propertyPrefix + "ADUtilityRati", logchange);
            if (part.GetUserProperty(propertyPrefix + "ADUtilityRati", ref ratio) && ret != null) {
                special += "ADUtilityRati" + ret[0] + side;
                descript += "ADUtilityRatio" + side + " changed from " + ret[0] + " to " + ret[1] + "\r\n";
            }

            // A Velnoto1MC stamp marks end 1 as a moment connection. If START_MOMENT_CONN is now
            // missing or -1, that is reported as Yes to No. Without the stamp, a START_MOMENT_CONN
            // of 0 or more is reported as No to Yes.
            if (side1) {
                int momentConn = -1;
                if (part.GetUserProperty(propertyPrefix + "MC", ref momentConn)) {
                    int startMoConn = -1;
                    if (!part.GetUserProperty("START_MOMENT_CONN", ref startMoConn) || startMoConn == -1) {
                        // These transitions are always written to the listener log, whatever
                        // logchange says.
                        ListenerLog.WriteData(string.Format("ValueChanged: part GUID: {0} START_MOMENT_CONN was Yes, is now No", GetGUID(part)));
                        special += "START_MOMENT_CONN10" + side;
                        descript += "START_MOMENT_CONN" + side + " changed from Yes to No\r\n";
                    }
                }
                else {
                    int startMoConn = -1;
                    if (part.GetUserProperty("START_MOMENT_CONN", ref startMoConn) && startMoConn >= 0) {
                        ListenerLog.WriteData(string.Format("ValueChanged: part GUID: {0} START_MOMENT_CONN was No, is now Yes", GetGUID(part)));
                        special += "START_MOMENT_CONN11" + side;
                        descript += "START_MOMENT_CONN" + side + " changed from No to Yes\r\n";
                    }
                }
            }
            else {
                // End 2 applies the same rule with Velnoto2MC and END_MOMENT_CONN.
                int momentConn = -1;
                if (part.GetUserProperty(propertyPrefix + "MC", ref momentConn)) {
                    int endMoConn = -1;
                    if (!part.GetUserProperty("END_MOMENT_CONN", ref endMoConn) || endMoConn == -1) {
                        ListenerLog.WriteData(string.Format("ValueChanged: part GUID: {0} END_MOMENT_CONN was Yes, is now No", GetGUID(part)));
                        special += "END_MOMENT_CONN20" + side;
                        descript += "END_MOMENT_CONN" + side + " changed from Yes to No\r\n";
                    }
                }
                else {
                    int endMoConn = -1;
                    if (part.GetUserProperty("END_MOMENT_CONN", ref endMoConn) && endMoConn >= 0) {
                        ListenerLog.WriteData(string.Format("ValueChanged: part GUID: {0} END_MOMENT_CONN was No, is now Yes", GetGUID(part)));
                        special += "END_MOMENT_CONN21" + side;
                        descript += "END_MOMENT_CONN" + side + " changed from No to Yes\r\n";
                    }
                }
            }

            // Torsion is compared with the moment tolerance; its token carries the old value.
            ret = MomentChanged(part, "torsion" + side, propertyPrefix + "torsion", logchange);
            // no else necessary, when changes default values take place
            if (ret != null) {
                special += "torsion" + ret[0] + side;
                descript += "torsion" + side + " changed from " + ret[0] + " to " + ret[1] + "\r\n";
            }

            // The UDL code is text on the part and a number in the stamp. Missing or unparsable
            // text counts as no change, and differences up to 0.001 are ignored.
            ret = UDLValueChangedStringDouble(part, "UDL_CODE_VALUE" + side, propertyPrefix + "udl", logchange);
            if (ret != null) {
                special += "UDL_CODE_VALUE" + ret[0] + side;
                descript += "UDL_CODE_VALUE" + side + " changed from " + ret[0] + " to " + ret[1] + "\r\n";
            }

            // The job id is text on the part and an integer in the stamp. A change also sets
            // isJobID so the caller can react to a job switch.
            ret = IntJobValueChanged(part, "VelnotoJobId" + side, propertyPrefix + "JobId", logchange);
            if (ret != null) {
                isJobID = true;

                special += "VelnotoJobId" + ret[0] + side;
                descript += "VelnotoJobId" + side + " changed from " + ret[0] + " to " + ret[1] + "\r\n";
            }

            string prevprop = String.Empty;
            // The stamps hold labels, with 'None' normalised to empty, so they compare with the
            // empty string the getters return for unset or unknown codes.
            part.GetUserProperty(propertyPrefix + "endSkewCut", ref prevprop);
            if (prevprop == "None")
                prevprop = String.Empty;
            // For example, QEnd_skew_cut1 = 2 with a stamp of 'FollowMain' is unchanged, while
            // code 1 against the same stamp reports 'FollowMain' to 'FollowMainBeforeWeb'.
            var currendskew = GetEndSkewCut(part, side);
            if (prevprop != currendskew) {
                special += "VelnotoJobId" + currendskew + side;
                descript += "QEnd_skew_cut" + side + " changed from " + prevprop + " to " + currendskew + "\r\n";
            }



            prevprop = String.Empty;
            part.GetUserProperty(propertyPrefix + "copeSkewCut", ref prevprop);
            if (prevprop == "None")
                prevprop = String.Empty;
            // The cope skew cut follows the same rule, reading the QCope_skew_cut code and the
            // copeSkewCut stamp.
            var currenccskew = GetCopeSkewCut(part, side);
            if (prevprop != currenccskew) {
                special += "VelnotoJobId" + currenccskew + side;
                descript += "QEnd_skew_cut" + side + " changed from " + prevprop + " to " + currenccskew + "\r\n";
            }

            prevprop = String.Empty;
            part.GetUserProperty(propertyPrefix + "connTypePref", ref prevprop);
            if (prevprop == "None")
                prevprop = String.Empty;
            // The connection type preference is compared by label, so renumbering the codes in
            // GetConnTypePref would make every stamped part report a change.
            var currenconnTypePref = GetConnTypePref(part, side);
            if (prevprop != currenconnTypePref) {
                special += "VelnotoJobId" + currenconnTypePref + side;
                descript += "connTypePref" + side + " changed from " + prevprop + " to " + currenconnTypePref + "\r\n";
            }

            return new string[] { special, descript };
        }

        /// <summary>
        /// Smaller version of ForcesChanged limited to the plate-side code, the skew cuts and the
        /// connection type preference. It does not touch re-engineering state or isJobID, and
        /// returns the usual signature and description pair, empty when nothing differs.
        /// </summary>
        public string[] VelnotoAttChanged(Tekla.Structures.Model.ModelObject part, bool side1, bool logchange = false) {


            string special = string.Empty;
            string descript = string.Empty;

            string propertyPrefix;
            string side;
            if (side1) {
                propertyPrefix = "Velnoto1";
                side = "1";
            }
            else {
                propertyPrefix = "Velnoto2";
                side = "2";
            }

            // Unlike ForcesChanged, the plate-side token carries the old value.
            double[] ret = IntValueChanged(part, "VelnotoSPSide" + side, propertyPrefix + "SPSide", logchange);
            if (ret != null) {
                special += "VelnotoSPSide" + ret[0] + side;
                descript += "VelnotoSPSide" + side + " changed from " + ret[0] + " to " + ret[1] + "\r\n";
            }


            string prevprop = String.Empty;
            part.GetUserProperty(propertyPrefix + "endSkewCut", ref prevprop);
            if (prevprop == "None")
                prevprop = String.Empty;
            // The skew cut and connection type comparisons match ForcesChanged exactly, including
            // the 'None' normalisation.
            var currendskew = GetEndSkewCut(part, side);
            if (prevprop != currendskew) {
                special += "VelnotoJobId" + currendskew + side;
                descript += "QEnd_skew_cut" + side + " changed from " + prevprop + " to " + currendskew + "\r\n";
            }



            prevprop = String.Empty;
            part.GetUserProperty(propertyPrefix + "copeSkewCut", ref prevprop);
            if (prevprop == "None")
                prevprop = String.Empty;
            var currenccskew = GetCopeSkewCut(part, side);
            if (prevprop != currenccskew) {
                special += "VelnotoJobId" + currenccskew + side;
                descript += "QEnd_skew_cut" + side + " changed from " + prevprop + " to " + currenccskew + "\r\n";
            }

            prevprop = String.Empty;
            part.GetUserProperty(propertyPrefix + "connTypePref", ref prevprop);
            if (prevprop == "None")
                prevprop = String.Empty;
            var currenconnTypePref = GetConnTypePref(part, side);
            if (prevprop != currenconnTypePref) {
                special += "VelnotoJobId" + currenconnTypePref + side;
                descript += "VelnotoJobId" + side + " changed from " + prevprop + " to " + currenconnTypePref + "\r\n";
            }
            return new string[] { special, descript };
        }

        /// <summary>
        /// Checks a beam as a whole: profile, material and position through BeamChanged, then shear
        /// in the other plane, both moments and torsion at each end, and the moment-connection
        /// flags. Each stamp name is chosen by checkNames, which uses the first name when it is
        /// present and otherwise the second.
        /// </summary>
        public static string[] MainBeamChanged(Tekla.Structures.Model.Part part, bool logchange = false) {


            string special = string.Empty;
            string descript = string.Empty;

            // Position here includes the origin, unlike callers that pass checkOrigin false.
            var pos = BeamChanged(part, true, true, logchange);
            if (!String.IsNullOrEmpty(pos[0])) {
                special += pos[0];
                descript += pos[1];
            }

            // The force and moment tolerances come from UnitHandler through ForceChanged and
            // MomentChanged.
            var ret = ForceChanged(part, "shearZ1", checkNames(part, "Velnoto1shearZ", "Velnoto1HShear"), logchange);
            if (ret != null) {
                special += "shearZ1" + ret;
                descript += "shearZ1 changed from " + ret[0] + " to " + ret[1] + "\r\n";
            }
            ret = MomentChanged(part, "moment1", checkNames(part, "Velnoto1moment", "Velnoto1XXMoment"), logchange);
            if (ret != null) {
                special += "moment1" + ret;
                descript += "moment1 changed from " + ret[0] + " to " + ret[1] + "\r\n";
            }
            ret = MomentChanged(part, "momentY1", checkNames(part, "Velnoto1momentY", "Velnoto1YYMoment"), logchange);
            if (ret != null) {
                special += "momentY1" + ret;
                descript += "momentY1 changed from " + ret[0] + " to " + ret[1] + "\r\n";
            }
            ret = MomentChanged(part, "torsion1", checkNames(part, "Velnoto1torsion", "Velnoto1Torsion"), logchange);
            if (ret != null) {
                special += "torsion1" + ret;
                descript += "torsion1 changed from " + ret[0] + " to " + ret[1] + "\r\n";
            }

            // Same moment-connection rule as ForcesChanged for end 1, but nothing is written to
            // the log.
            int momentConn = -1;
            if (part.GetUserProperty("Velnoto1MC", ref momentConn)) {
                int startMoConn = -1;
                if (!part.GetUserProperty("START_MOMENT_CONN", ref startMoConn) || startMoConn == -1) {
                    special += "START_MOMENT_CONN101";
                    descript += "START_MOMENT_CONN changed from Yes to No\r\n";
                }
            }
            else {
                int startMoConn = -1;
                if (part.GetUserProperty("START_MOMENT_CONN", ref startMoConn) && startMoConn >= 0) {
                    special += "START_MOMENT_CONN111";
                    descript += "START_MOMENT_CONN changed from No to Yes\r\n";
                }
            }


            // End 2 repeats the end 1 checks with the Velnoto2 stamp names.
            ret = ForceChanged(part, "shearZ2", checkNames(part, "Velnoto2shearZ", "Velnoto2HShear"), logchange);
            if (ret != null) {
                special += "shearZ2" + ret;
                descript += "shearZ2 changed from " + ret[0] + " to " + ret[1] + "\r\n";
            }
            ret = MomentChanged(part, "moment2", checkNames(part, "Velnoto2moment", "Velnoto2XXMoment"), logchange);
            if (ret != null) {
                special += "moment2" + ret;
                descript += "moment2 changed from " + ret[0] + " to " + ret[1] + "\r\n";
            }
            ret = MomentChanged(part, "momentY2", checkNames(part, "Velnoto2momentY", "Velnoto2YYMoment"), logchange);
            if (ret != null) {
                special += "momentY2" + ret;
                descript += "momentY2 changed from " + ret[0] + " to " + ret[1] + "\r\n";
            }
            ret = MomentChanged(part, "torsion2", checkNames(part, "Velnoto2torsion", "Velnoto2Torsion"), logchange);
            if (ret != null) {
                special += "torsion2" + ret;
                descript += "torsion2 changed from " + ret[0] + " to " + ret[1] + "\r\n";
            }

            // momentConn is reset before the end 2 read, though only the success of the read is
            // used.
            momentConn = -1;
            if (part.GetUserProperty("Velnoto2MC", ref momentConn)) {
                int endMoConn = -1;
                if (!part.GetUserProperty("END_MOMENT_CONN", ref endMoConn) || endMoConn == -1) {
                    special += "END_MOMENT_CONN102";
                    descript += "END_MOMENT_CONN changed from Yes to No\r\n";
                }
            }
            else {
                int endMoConn = -1;
                if (part.GetUserProperty("END_MOMENT_CONN", ref endMoConn) && endMoConn >= 0) {
                    special += "END_MOMENT_CONN112";
                    descript += "END_MOMENT_CONN changed from No to Yes\r\n";
                }
            }

            return new string[] { special, descript };
        }

        /// <summary>
        /// Returns s1 when the part has a double attribute named s1, otherwise s2; the value read
        /// is discarded. Example: a part stamped with Velnoto1shearZ is compared against it,
        /// otherwise against Velnoto1HShear.
        /// </summary>
        private static string checkNames(Tekla.Structures.Model.ModelObject part, string s1, string s2) {
            var value = 0.0;
            if (part.GetUserProperty(s1, ref value))
                return s1;
            return s2;
        }

        /// <summary>
        /// Like MainBeamChanged, but for axial tension and compression at both ends, choosing the
        /// stamp names between the Velnoto-prefixed and the c-prefixed forms through checkNames.
        /// </summary>
        public static string[] AxialForcesChanged(Tekla.Structures.Model.Part part, bool logchange = false) {


            string special = string.Empty;
            string descript = string.Empty;

            var pos = BeamChanged(part, true, true, logchange);
            if (!String.IsNullOrEmpty(pos[0])) {
                special += pos[0];
                descript += pos[1];
            }

            // All four axial checks use the force tolerance.
            var ret = ForceChanged(part, "axial1", checkNames(part, "Velnoto1axial", "caxial1"), logchange);
            if (ret != null) {
                special += "axial1" + ret;
                descript += "axial1 changed from " + ret[0] + " to " + ret[1] + "\r\n";
            }
            ret = ForceChanged(part, "axialcomp1", checkNames(part, "Velnoto1axialcomp", "caxialcomp1"), logchange);
            if (ret != null) {
                special += "axialcomp1" + ret;
                descript += "axialcomp1 changed from " + ret[0] + " to " + ret[1] + "\r\n";
            }


            ret = ForceChanged(part, "axial2", checkNames(part, "Velnoto2axial", "caxial2"), logchange);
            if (ret != null) {
                special += "axial2" + ret;
                descript += "axial2 changed from " + ret[0] + " to " + ret[1] + "\r\n";
            }
            ret = ForceChanged(part, "axialcomp2", checkNames(part, "Velnoto2axialcomp", "caxialcomp2"), logchange);
            if (ret != null) {
                special += "axialcomp2" + ret;
                descript += "axialcomp2 changed from " + ret[0] + " to " + ret[1] + "\r\n";
            }

            return new string[] { special, descript };
        }

        /// <summary>
        /// Maps the side's integer QEnd_skew_cut code to the label stored in the endSkewCut stamps:
        /// 0, 1 and 2 give three labels. Any other value or a missing attribute gives empty, which
        /// is what a 'None' stamp is normalised to.
        /// </summary>
        public string GetEndSkewCut(Tekla.Structures.Model.ModelObject part, String side) {
            var current = -1;
            string endSkewCut = string.Empty;
            var property = String.Format("QEnd_skew_cut{0}", side);
            if (part.GetUserProperty(property, ref current)) {
                if (current == 0)
                    endSkewCut = "SquareToFiller";
                else if (current == 1)
                    endSkewCut = "FollowMainBeforeWeb";
                else if (current == 2)
                    endSkewCut = "FollowMain";
                else
                    endSkewCut = String.Empty;
            }
            else
                endSkewCut = String.Empty;

            return endSkewCut;
        }

        /// <summary>
        /// Same mapping as GetEndSkewCut, applied to the QCope_skew_cut attribute.
        /// </summary>
        public string GetCopeSkewCut(Tekla.Structures.Model.ModelObject part, String side) {
            var current = -1;
            string copeSkewCut = string.Empty;
            var property = String.Format("QCope_skew_cut{0}", side);
            if (part.GetUserProperty(property, ref current)) {
                if (current == 0)
                    copeSkewCut = "SquareToFiller";
                else if (current == 1)
                    copeSkewCut = "FollowMainBeforeWeb";
                else if (current == 2)
                    copeSkewCut = "FollowMain";
                else
                    copeSkewCut = String.Empty;
            }
            else
                copeSkewCut = String.Empty;

            return copeSkewCut;
        }

        /// <summary>
        /// Maps the side's ConnectionType code, 0 through 12, to a connection type label; for
        /// example 3 gives 'Double Angles Bolted Bolted'. Other codes and a missing attribute give
        /// empty.
        /// </summary>
        public string GetConnTypePref(Tekla.Structures.Model.ModelObject part, String side) {
            var current = -1;
            string connTypePref = string.Empty;
            var property = String.Format("ConnectionType{0}", side);
            if (part.GetUserProperty(property, ref current)) {
                if (current == 0)
                    connTypePref = "Shear Plate";
                else if (current == 1)
                    connTypePref = "Extended Shear Plate";
                else if (current == 2)
                    connTypePref = "Full Depth Shear Plate";
                else if (current == 3)
                    connTypePref = "Double Angles Bolted Bolted";
                else if (current == 4)
                    connTypePref = "Double Angles Welded Bolted";
                else if (current == 5)
                    connTypePref = "Double Angles Bolted Welded";
                else if (current == 6)
                    connTypePref = "Single Angle Bolted Bolted";
                else if (current == 7)
                    connTypePref = "Single Angle Welded Bolted";
                else if (current == 8)
                    connTypePref = "Single Angle Bolted Welded";
                else if (current == 9)
                    connTypePref = "Extended Full Depth Shear Plate";
                else if (current == 10)
                    connTypePref = "Full Depth Shear Plate with Backside Stiffener";
                else if (current == 11)
                    connTypePref = "Extended Full Depth Shear Plate with Backside Stiffener";
                else if (current == 12)
                    connTypePref = "End Plate";
                else
                    connTypePref = String.Empty;
            }
            else
                connTypePref = String.Empty;

            return connTypePref;
        }

        /// <summary>
        /// Maps the deck support code: 0 is 'both', 1 'near', 2 'far', and anything else or a
        /// missing attribute 'None'.
        /// </summary>
        public string GetDeckSupport(Tekla.Structures.Model.ModelObject part, String side) {
            var current = -1;
            string deckSupport;
            var property = String.Format("qnectdecksupport{0}", side);
            if (part.GetUserProperty(property, ref current)) {
                if (current == 0)
                    deckSupport = "both";
                else if (current == 1)
                    deckSupport = "near";
                else if (current == 2)
                    deckSupport = "far";
                else
                    deckSupport = "None";
            }
            else
                deckSupport = "None";

            return deckSupport;
        }

        /// <summary>
        /// Only code 0 means 'Yes'; any other value or a missing attribute is 'No'.
        /// </summary>
        public string GetTopColumn(Tekla.Structures.Model.ModelObject part, String side) {
            var current = -1;
            string topColumn;
            var property = String.Format("qnecttopofcolumn{0}", side);
            if (part.GetUserProperty(property, ref current)) {
                if (current == 0)
                    topColumn = "Yes";
                else
                    topColumn = "No";
            }
            else
                topColumn = "No";

            return topColumn;
        }

        /// <summary>
        /// Reports which job-preference state an end is in. If VelnotoPrevPref is present and the
        /// current job name is non-empty, it returns (true, job name). If VelnotoPrevPref is absent
        /// and the saved previous job name is non-empty, it returns (false, saved name). Otherwise
        /// it returns null. PrevPrefChanged uses the Key to choose between saving and restoring.
        /// </summary>
        public KeyValuePair<bool, string>? GetPreviousPref(Tekla.Structures.Model.ModelObject part, String side) {
            var current = -1;
            var property = String.Format("VelnotoPrevPref{0}", side);
            if (part.GetUserProperty(property, ref current)) {
                string jobName = string.Empty;
                if (part.GetUserProperty(String.Format("VelnotoJobName{0}", side), ref jobName) && !String.IsNullOrEmpty(jobName))
                    return new KeyValuePair<bool, string>(true, jobName);
            }
            else {
                string jobName = string.Empty;
                if (part.GetUserProperty(String.Format("VelnotoPrevJobName{0}", side), ref jobName) && !String.IsNullOrEmpty(jobName))
                    return new KeyValuePair<bool, string>(false, jobName);
            }

            return null;
        }

        /// <summary>
        /// Compares two string attributes; a missing attribute reads as empty, so two missing
        /// attributes count as equal. Returns empty strings when they are equal, otherwise {old,
        /// current}, logging the difference when asked.
        /// </summary>
        public static string[] stringChanged(Tekla.Structures.Model.ModelObject part, String currproperty, String oldproperty, bool logchange = false) {
            var currnt = "";
            var oldnew = "";
            part.GetUserProperty(oldproperty, ref oldnew);
            part.GetUserProperty(currproperty, ref currnt);

            if (currnt == oldnew) {
                return new string[2] { String.Empty, String.Empty };
            }
            else {
                if (logchange)
                    ListenerLog.WriteData(String.Format("StringChanged: PartGUID: {0}, Value: {1}, old value: {2}, new value: {3}", GetGUID(part), currproperty, oldnew, currnt));
                return new string[2] { oldnew, currnt };
            }
        }


        /// <summary>
        /// Compares capacities that may be stored either as doubles or as text. Nonzero doubles are
        /// rounded to 3 decimals and formatted with the current culture. Zero or missing doubles
        /// fall back to reading the attribute as a string. Returns empty strings when they match,
        /// otherwise {old, current}.
        /// </summary>
        public static string[] connCapChanged(Tekla.Structures.Model.ModelObject part, String currproperty, String oldproperty, bool logchange = false) {
            var currnt = 0.0;
            var oldnew = 0.0;
            var currnt_str = "";
            var oldnew_str = "";
            // Example: a stamp of 12.3456 and a live value of 12.3459 both become '12.346' and
            // compare equal.
            if (part.GetUserProperty(oldproperty, ref oldnew) && oldnew != 0.0)
                oldnew_str = Math.Round(oldnew, 3).ToString();

            if (part.GetUserProperty(currproperty, ref currnt) && currnt != 0.0)
                currnt_str = Math.Round(currnt, 3).ToString();

            // The text fallback lets values saved as strings compare with each other; an attribute
            // that is missing under both types stays empty.
            if (string.IsNullOrEmpty(oldnew_str))
                part.GetUserProperty(oldproperty, ref oldnew_str);
            if (string.IsNullOrEmpty(currnt_str))
                part.GetUserProperty(currproperty, ref currnt_str);


            if (currnt_str != oldnew_str) {
                return new string[2] { oldnew_str, currnt_str };
            }
            else {
                return new string[2] { string.Empty, string.Empty };
            }
        }

        /// <summary>
        /// Returns {old, new} only when the two double attributes differ by more than MAX_ROUNDING;
        /// missing values read as 0. Example: 0.85 to 0.92 is ignored, 0.85 to 0.97 is reported.
        /// </summary>
        public static double[] ValueChanged(Tekla.Structures.Model.ModelObject part, String currproperty, String oldproperty, bool logchange = false) {
            var currnt = 0.0;
            var oldnew = 0.0;
            part.GetUserProperty(oldproperty, ref oldnew);
            part.GetUserProperty(currproperty, ref currnt);

            // The exact equality test is a shortcut; the tolerance test below alone would give the
            // same result.
            if (currnt == oldnew) {
                return null;
            }
            else {
                if (Math.Abs(currnt - oldnew) > MAX_ROUNDING) {
                    if (logchange)
                        ListenerLog.WriteData(String.Format("ValueChanged: PartGUID: {0}, Value: {1}, old value: {2}, new value: {3}", GetGUID(part), currproperty, oldnew, currnt));
                    return new double[2] { oldnew, currnt };
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// Compares a text job id on the part with an integer stamp. Returns null when the live
        /// attribute is missing, or when the stamp is missing or negative, since its default is -1.
        /// Otherwise the text is compared with the stamp's decimal string, so '007' differs from 7.
        /// Non-numeric live text becomes 0 in the result.
        /// </summary>
        public static double[] IntJobValueChanged(Tekla.Structures.Model.ModelObject part, String currproperty, String oldproperty, bool logchange = false) {
            string currnt_str = string.Empty;
            var oldnew = -1;
            part.GetUserProperty(oldproperty, ref oldnew);
            if (!part.GetUserProperty(currproperty, ref currnt_str))
                return null;
            if (oldnew < 0)
                return null;

            if (currnt_str == oldnew.ToString()) {
                return null;
            }
            else {
                if (logchange)
                    ListenerLog.WriteData(String.Format("ValueChanged: PartGUID: {0}, Value: {1}, old value: {2}, new value: {3}", GetGUID(part), currproperty, oldnew, currnt_str));
                int currentValue;
                int.TryParse(currnt_str, out currentValue);
                return new double[2] { (double)oldnew, (double)currentValue };
            }
        }

        /// <summary>
        /// Both integers default to -1, and any negative value, stored or live, skips the
        /// comparison; this keeps missing attributes from being reported. Otherwise any difference
        /// is returned as {old, new}.
        /// </summary>
        public static double[] IntValueChanged(Tekla.Structures.Model.ModelObject part, String currproperty, String oldproperty, bool logchange = false) {
            var currnt = -1;
            var oldnew = -1;
            part.GetUserProperty(oldproperty, ref oldnew);
            part.GetUserProperty(currproperty, ref currnt);
            if (currnt < 0)
                return null;
            if (oldnew < 0)
                return null;

            if (currnt == oldnew) {
                return null;
            }
            else {
                if (logchange)
                    ListenerLog.WriteData(String.Format("ValueChanged: PartGUID: {0}, Value: {1}, old value: {2}, new value: {3}", GetGUID(part), currproperty, oldnew, currnt));
                return new double[2] { (double)oldnew, (double)currnt };
            }
        }

        /// <summary>
        /// Parses the live text with the invariant culture and any number style. Unparsable text is
        /// reported at once as {old, 0}. Missing live text leaves the new value at 0. Differences
        /// above 0.1 are reported.
        /// </summary>
        public static double[] ValueChangedStringDouble(Tekla.Structures.Model.ModelObject part, String currproperty, String oldproperty, bool logchange = false) {
            var currnt = 0.0;
            var oldnew = 0.0;
            var currnt_str = string.Empty;
            part.GetUserProperty(oldproperty, ref oldnew);
            if (part.GetUserProperty(currproperty, ref currnt_str)) {
                if (!double.TryParse(currnt_str, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out currnt)) {
                    if (logchange)
                        ListenerLog.WriteData(String.Format("ValueChanged: PartGUID: {0}, Value: {1}, old value: {2}, new value: {3}", GetGUID(part), currproperty, oldnew, currnt_str));
                    return new double[2] { oldnew, currnt };
                }
            }


            if (currnt == oldnew) {
                return null;
            }
            else {
                if (Math.Abs(currnt - oldnew) > MAX_ROUNDING) {
                    if (logchange)
                        ListenerLog.WriteData(String.Format("ValueChanged: PartGUID: {0}, Value: {1}, old value: {2}, new value: {3}", GetGUID(part), currproperty, oldnew, currnt));
                    return new double[2] { oldnew, currnt };
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// Like ValueChangedStringDouble, but missing or unparsable text means no change, and the
        /// tolerance is 0.001 instead of 0.1. Nothing is logged.
        /// </summary>
        public static double[] UDLValueChangedStringDouble(Tekla.Structures.Model.ModelObject part, String currproperty, String oldproperty, bool logchange = false) {
            var currnt = 0.0;
            var oldnew = 0.0;
            var currnt_str = string.Empty;
            part.GetUserProperty(oldproperty, ref oldnew);
            if (part.GetUserProperty(currproperty, ref currnt_str)) {
                if (!double.TryParse(currnt_str, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out currnt))
                    return null;
            }
            else
                return null;


            if (currnt == oldnew) {
                return null;
            }
            else {
                if (Math.Abs(currnt - oldnew) > 0.001) {
                    return new double[2] { oldnew, currnt };
                }
                else
                    return null;
            }
        }


        /// <summary>
        /// Checks a contour plate: profile and material through BeamChanged with position skipped,
        /// and each contour point against its VelnotoCPoint{i}X, Y and Z stamps within 1.0. It also
        /// checks whether the first contour point has left the plate's own plane and, from stamp
        /// version 1, each point's chamfer. A non-empty signature is prefixed with CP.
        /// </summary>
        public static string[] ContourPlateChanged(Tekla.Structures.Model.ContourPlate plate, bool logchanges) {
            string special = string.Empty;
            string descript = string.Empty;
            plate.Select();

            var pos = BeamChanged(plate, false, true, logchanges);
            if (!String.IsNullOrEmpty(pos[0])) {
                special += pos[0];
                descript += pos[1];
            }

            var origValue = 0.0;
            // Stamps are keyed by contour point index, so inserting or removing a point shifts
            // later stamps onto different points and reports them as moved.
            for (int i = 0; i < plate.Contour.ContourPoints.Count; i++) {

                var contourPoint = plate.Contour.ContourPoints[i] as Tekla.Structures.Model.ContourPoint;
                // Example: a stamped X of 500 against a live 500.6 matches, while 501.2 reports a
                // change and appends 501.2 to the signature.
                if (plate.GetUserProperty(String.Format(System.Globalization.CultureInfo.InvariantCulture, "VelnotoCPoint{0}X", i), ref origValue) && !Equal(origValue, contourPoint.X)) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("ContourPlate moved: GUID: {0}, new X Value: {1}, old X value: {2}", ModelHandler.GetGUID(plate), contourPoint.X, origValue));
                    special += contourPoint.X;
                    descript += "point X value changed from " + origValue + " to " + contourPoint.X + "\r\n";
                }
                origValue = 0.0;
                if (plate.GetUserProperty(String.Format(System.Globalization.CultureInfo.InvariantCulture, "VelnotoCPoint{0}Y", i), ref origValue) && !Equal(origValue, contourPoint.Y)) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("ContourPlate moved: GUID: {0}, new Y Value: {1}, old Y value: {2}", ModelHandler.GetGUID(plate), contourPoint.Y, origValue));
                    special += contourPoint.Y;
                    descript += "point Y value changed from " + origValue + " to " + contourPoint.Y + "\r\n";
                }
                origValue = 0.0;
                if (plate.GetUserProperty(String.Format(System.Globalization.CultureInfo.InvariantCulture, "VelnotoCPoint{0}Z", i), ref origValue) && !Equal(origValue, contourPoint.Z)) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("ContourPlate moved: GUID: {0}, new Z Value: {1}, old Z value: {2}", ModelHandler.GetGUID(plate), contourPoint.Z, origValue));
                    special += contourPoint.Z;
                    descript += "point Z value changed from " + origValue + " to " + contourPoint.Z + "\r\n";
                }


                // Plane built from the plate's current coordinate system; the test below measures
                // contour point 0 against it.
                var planeContPla = new Tekla.Structures.Geometry3d.GeometricPlane(plate.GetCoordinateSystem());
                // first condition is for square plates, meaning, cannot move the contour
                var ifPlatMoved = (Tekla.Structures.Geometry3d.Distance.PointToPlane(plate.Contour.ContourPoints[0] as Tekla.Structures.Model.ContourPoint, planeContPla) > MAX_ROUNDING);
                // The first out-of-plane result ends the loop, so later points and chamfers are
                // not checked. Since the test always uses point 0, it gives the same answer at
                // every index.
                if (ifPlatMoved) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("ContourPlate moved: GUID: {0}", ModelHandler.GetGUID(plate)));
                    special += "ContourPlate moved";
                    descript += "ContourPlate moved\r\n";
                    break;
                }

                int ver = 0;
                // Chamfer stamps are compared only from stamp version 1. A stamped type with no
                // chamfer now, or a chamfer where none was stamped, both count as changes.
                if (plate.GetUserProperty("VelnotoVer", ref ver) && ver >= 1) {

                    var cham = contourPoint.Chamfer;
                    string chamfer = string.Empty;
                    if (plate.GetUserProperty(String.Format(System.Globalization.CultureInfo.InvariantCulture, "VelnotoCPoint{0}CT", i), ref chamfer)) {
                        if (cham == null) {
                            special += chamfer;
                            descript += "Chamfer changed\r\n";
                        }
                        else {
                            // The type is compared by its enum name; X, Y, DZ1 and DZ2 are then
                            // compared within 1.0, each only when its stamp exists.
                            if (chamfer != cham.Type.ToString()) {
                                if (logchanges)
                                    ListenerLog.WriteData(String.Format("ContourPlate chamfer changed: GUID: {0}", ModelHandler.GetGUID(plate)));
                                special += chamfer;
                                descript += "Chamfer changed\r\n";
                            }
                            chamfer = string.Empty;
                            origValue = 0.0;
                            if (plate.GetUserProperty(String.Format(System.Globalization.CultureInfo.InvariantCulture, "VelnotoCPoint{0}CX", i), ref origValue) && !Equal(origValue, cham.X)) {
                                if (logchanges)
                                    ListenerLog.WriteData(String.Format("ContourPlate chamfer point X changed: GUID: {0}, new Value: {1}, old value: {2}", ModelHandler.GetGUID(plate), cham.X, origValue));
                                special += cham.X;
                                descript += "chamfer point X value changed from " + origValue + " to " + cham.X + "\r\n";
                            }
                            origValue = 0.0;
                            if (plate.GetUserProperty(String.Format(System.Globalization.CultureInfo.InvariantCulture, "VelnotoCPoint{0}CY", i), ref origValue) && !Equal(origValue, cham.Y)) {
                                if (logchanges)
                                    ListenerLog.WriteData(String.Format("ContourPlate chamfer point Y changed: GUID: {0}, new Value: {1}, old value: {2}", ModelHandler.GetGUID(plate), cham.Y, origValue));
                                special += cham.Y;
                                descript += "chamfer point Y value changed from " + origValue + " to " + cham.Y + "\r\n";
                            }
                            origValue = 0.0;
                            if (plate.GetUserProperty(String.Format(System.Globalization.CultureInfo.InvariantCulture, "VelnotoCPoint{0}CZ1", i), ref origValue) && !Equal(origValue, cham.DZ1)) {
                                if (logchanges)
                                    ListenerLog.WriteData(String.Format("ContourPlate chamfer point Dz1 changed: GUID: {0}, new Value: {1}, old value: {2}", ModelHandler.GetGUID(plate), cham.DZ1, origValue));
                                special += cham.DZ1;
                                descript += "chamfer point Dz1 value changed from " + origValue + " to " + cham.DZ1 + "\r\n";
                            }
                            origValue = 0.0;
                            if (plate.GetUserProperty(String.Format(System.Globalization.CultureInfo.InvariantCulture, "VelnotoCPoint{0}CZ2", i), ref origValue) && !Equal(origValue, cham.DZ2)) {
                                if (logchanges)
                                    ListenerLog.WriteData(String.Format("ContourPlate chamfer point Dz2 changed: GUID: {0}, new Value: {1}, old value: {2}", ModelHandler.GetGUID(plate), cham.DZ2, origValue));
                                special += cham.DZ2;
                                descript += "chamfer point Dz2 value changed from " + origValue + " to " + cham.DZ2 + "\r\n";
                            }
                        }
                    }
                    else if (cham != null) {
                        special += cham.Type.ToString();
                        descript += "Chamfer changed\r\n";
                    }
                }
            }

            // The CP prefix keeps plate signatures apart from those of the other detectors.
            if (!String.IsNullOrEmpty(special))
                return new string[] { "CP" + special, descript };

            return new string[] { String.Empty, String.Empty };
        }

        /// <summary>
        /// Checks a bolt group. The stamped position, including the origin, is checked first. From
        /// stamp version 1 the full property set is compared, together with the bolt count and the
        /// first and last bolt positions. Older stamps compare a smaller set, and only for
        /// BoltArray and BoltXYList. A non-empty signature is prefixed with BA.
        /// </summary>
        public static string[] BoltChanged(Tekla.Structures.Model.BoltGroup bolts, bool logchanges) {
            var bname = ModelHandler.GetGUID(bolts);
            string special = string.Empty;
            string descript = string.Empty;
            var result = PositionChanged(bolts, true);
            if (!String.IsNullOrEmpty(result[0])) {
                if (logchanges)
                    ListenerLog.WriteData(String.Format("BoltGroup moved: GUID: {0}", bname));
                special += result[0];
                descript += result[1];
            }
            var ver = 0;
            // The version gate decides which stamp layout to expect; a missing VelnotoVer counts
            // as the older layout.
            if (bolts.GetUserProperty("VelnotoVer", ref ver) && ver >= 1) {
                var boltTrueOrig = "false";
                bolts.GetUserProperty("VelnotoBoltTrue", ref boltTrueOrig);
                // Booleans are stored as text and compared ignoring case, so 'True' and 'TRUE'
                // match, and a missing stamp defaults to 'false'. Size and standard are compared
                // only while bolts are on and the on/off state is unchanged.
                if (bolts.Bolt.ToString().ToUpper() == boltTrueOrig.ToUpper()) {
                    if (bolts.Bolt) {
                        var boltSizeOrig = 0.0;
                        bolts.GetUserProperty("VelnotoBoltSize", ref boltSizeOrig);
                        if (!Equal(boltSizeOrig, bolts.BoltSize)) {
                            if (logchanges)
                                ListenerLog.WriteData(String.Format("BoltGroup boltsize changed: GUID: {0}, new value: {1}, old value: {2}", bname, bolts.BoltSize, boltSizeOrig));
                            special += bolts.BoltSize;
                            descript += "BoltGroup boltsize changed from " + boltSizeOrig + " to " + bolts.BoltSize + "\r\n";
                        }
                        var standardOrig = String.Empty;
                        bolts.GetUserProperty("VelnotoBoltStandard", ref standardOrig);
                        if (bolts.BoltStandard != standardOrig) {
                            if (logchanges)
                                ListenerLog.WriteData(String.Format("BoltGroup BoltStandard changed: GUID: {0}, new value: {1}, old value: {2}", bname, bolts.BoltStandard, standardOrig));
                            special += bolts.BoltStandard;
                            descript += "BoltGroup BoltStandard changed from " + standardOrig + " to " + bolts.BoltStandard + "\r\n";
                        }
                    }
                }
                else {
                    // The on/off state itself changed; size and standard are not compared in that
                    // case.
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("BoltGroup bolt changed: GUID: {0}, new value: {1}, old value: {2}", bname, bolts.Bolt, boltTrueOrig));
                    special += bolts.Bolt.ToString();
                    descript += "BoltGroup bolt changed from " + boltTrueOrig + " to " + bolts.Bolt.ToString() + "\r\n";
                }
                // Numeric bolt properties use Equal with the 1.0 default, so a tolerance change
                // from 2.0 to 2.5 is not reported.
                var toleranceOrig = 0.0;
                bolts.GetUserProperty("VelnotoHoleTolerance", ref toleranceOrig);
                if (!Equal(toleranceOrig, bolts.Tolerance)) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("BoltGroup Tolerance changed: GUID: {0}, new value: {1}, old value: {2}", bname, bolts.Tolerance, toleranceOrig));
                    special += bolts.Tolerance;
                    descript += "BoltGroup Tolerance changed from " + toleranceOrig + " to " + bolts.Tolerance + "\r\n";
                }
                var slotXOrig = 0.0;
                bolts.GetUserProperty("VelnotoSlottedHoleX", ref slotXOrig);
                if (!Equal(slotXOrig, bolts.SlottedHoleX)) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("BoltGroup SlottedHoleX changed: GUID: {0}, new value: {1}, old value: {2}", bname, bolts.SlottedHoleX, slotXOrig));
                    special += bolts.SlottedHoleX;
                    descript += "BoltGroup SlottedHoleX changed from " + slotXOrig + " to " + bolts.SlottedHoleX + "\r\n";
                }
                var slotYOrig = 0.0;
                bolts.GetUserProperty("VelnotoSlottedHoleY", ref slotYOrig);
                if (!Equal(slotYOrig, bolts.SlottedHoleY)) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("BoltGroup SlottedHoleY changed: GUID: {0}, new value: {1}, old value: {2}", bname, bolts.SlottedHoleY, slotYOrig));
                    special += bolts.SlottedHoleY;
                    descript += "BoltGroup SlottedHoleY changed from " + slotYOrig + " to " + bolts.SlottedHoleY + "\r\n";
                }
                // RotateSlots is compared by its text form, case-sensitively, against the stamp.
                var rotateSlotsOrig = String.Empty;
                bolts.GetUserProperty("VelnotoRotateSlots", ref rotateSlotsOrig);
                if (bolts.RotateSlots.ToString() != rotateSlotsOrig) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("BoltGroup RotateSlots changed: GUID: {0}, new value: {1}, old value: {2}", bname, bolts.RotateSlots, rotateSlotsOrig));
                    special += bolts.RotateSlots;
                    descript += "BoltGroup RotateSlots changed from " + rotateSlotsOrig + " to " + bolts.RotateSlots + "\r\n";
                }

                var boltTypeOrig = -1;
                bolts.GetUserProperty("VelnotoType", ref boltTypeOrig);
                // Enum stamps are stored as integers and compared with the enum's numeric value; a
                // missing stamp keeps -1.
                if (Convert.ToInt16(bolts.BoltType) != boltTypeOrig) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("BoltGroup bolt type changed: GUID: {0}, new value: {1}, old value: {2}", bname, bolts.BoltType, boltTypeOrig));
                    special += bolts.BoltType;
                    descript += "BoltGroup bolt type changed from " + (Tekla.Structures.Model.BoltGroup.BoltTypeEnum)boltTypeOrig + " to " + bolts.BoltType + "\r\n";
                }
                var holeTypeOrig = -1;
                bolts.GetUserProperty("VelnotoHoleType", ref holeTypeOrig);
                if (Convert.ToInt16(bolts.HoleType) != holeTypeOrig) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("BoltGroup bolt hole type changed: GUID: {0}, new value: {1}, old value: {2}", bname, bolts.HoleType, holeTypeOrig));
                    special += bolts.HoleType;
                    descript += "BoltGroup bolt hole type changed from " + (Tekla.Structures.Model.BoltGroup.BoltHoleTypeEnum)holeTypeOrig + " to " + bolts.HoleType + "\r\n";
                }
                var threadOrig = -1;
                bolts.GetUserProperty("VelnotoThread", ref threadOrig);
                if (Convert.ToInt16(bolts.ThreadInMaterial) != threadOrig) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("BoltGroup thread in material changed: GUID: {0}, new value: {1}, old value: {2}", bname, bolts.ThreadInMaterial, threadOrig));
                    special += bolts.ThreadInMaterial;
                    descript += "BoltGroup thread in material changed from " + (Tekla.Structures.Model.BoltGroup.BoltThreadInMaterialEnum)threadOrig + " to " + bolts.ThreadInMaterial + "\r\n";
                }
                // Connect-assemblies, hole, nut and washer flags all use the same text comparison
                // that ignores case, with 'false' as the default for a missing stamp.
                var connectAsOrig = "false";
                bolts.GetUserProperty("VelnotoConnectAs", ref connectAsOrig);
                if (bolts.ConnectAssemblies.ToString().ToUpper() != connectAsOrig.ToUpper()) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("BoltGroup Connected changed: GUID: {0}, new value: {1}, old value: {2}", bname, bolts.ConnectAssemblies, connectAsOrig));
                    special += bolts.Hole1;
                    descript += "BoltGroup Connected changed from " + connectAsOrig + " to " + bolts.ConnectAssemblies + "\r\n";
                }
                // Cut length and extra length are compared within 1.0.
                var cutLengthOrig = 0.0;
                bolts.GetUserProperty("VelnotoCutL", ref cutLengthOrig);
                if (!Equal(cutLengthOrig, bolts.CutLength)) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("BoltGroup Cut Length changed: GUID: {0}, new value: {1}, old value: {2}", bname, bolts.CutLength, cutLengthOrig));
                    special += bolts.Hole1;
                    descript += "BoltGroup Cut Length changed from " + cutLengthOrig + " to " + bolts.CutLength + "\r\n";
                }
                var extraLengthOrig = 0.0;
                bolts.GetUserProperty("VelnotoExtraL", ref extraLengthOrig);
                if (!Equal(extraLengthOrig, bolts.ExtraLength)) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("BoltGroup Extra Length changed: GUID: {0}, new value: {1}, old value: {2}", bname, bolts.ExtraLength, extraLengthOrig));
                    special += bolts.Hole1;
                    descript += "BoltGroup Extra Length changed from " + extraLengthOrig + " to " + bolts.ExtraLength + "\r\n";
                }
                var hole1Orig = "false";
                bolts.GetUserProperty("VelnotoHole1", ref hole1Orig);
                if (bolts.Hole1.ToString().ToUpper() != hole1Orig.ToUpper()) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("BoltGroup hole 1 changed: GUID: {0}, new value: {1}, old value: {2}", bname, bolts.Hole1, hole1Orig));
                    special += bolts.Hole1;
                    descript += "BoltGroup hole 1 changed from " + hole1Orig + " to " + bolts.Hole1 + "\r\n";
                }
                var hole2Orig = "false";
                bolts.GetUserProperty("VelnotoHole2", ref hole2Orig);
                if (bolts.Hole2.ToString().ToUpper() != hole2Orig.ToUpper()) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("BoltGroup hole 2 changed: GUID: {0}, new value: {1}, old value: {2}", bname, bolts.Hole2, hole2Orig));
                    special += bolts.Hole2;
                    descript += "BoltGroup hole 2 changed from " + hole2Orig + " to " + bolts.Hole2 + "\r\n";
                }
                var hole3Orig = "false";
                bolts.GetUserProperty("VelnotoHole3", ref hole3Orig);
                if (bolts.Hole3.ToString().ToUpper() != hole3Orig.ToUpper()) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("BoltGroup hole 3 changed: GUID: {0}, new value: {1}, old value: {2}", bname, bolts.Hole3, hole3Orig));
                    special += bolts.Hole3;
                    descript += "BoltGroup hole 3 changed from " + hole3Orig + " to " + bolts.Hole3 + "\r\n";
                }
                var hole4Orig = "false";
                bolts.GetUserProperty("VelnotoHole4", ref hole4Orig);
                if (bolts.Hole4.ToString().ToUpper() != hole4Orig.ToUpper()) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("BoltGroup hole 4 changed: GUID: {0}, new value: {1}, old value: {2}", bname, bolts.Hole4, hole4Orig));
                    special += bolts.Hole4;
                    descript += "BoltGroup hole 4 changed from " + hole4Orig + " to " + bolts.Hole4 + "\r\n";
                }
                var hole5Orig = "false";
                bolts.GetUserProperty("VelnotoHole5", ref hole5Orig);
                if (bolts.Hole5.ToString().ToUpper() != hole5Orig.ToUpper()) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("BoltGroup hole 5 changed: GUID: {0}, new value: {1}, old value: {2}", bname, bolts.Hole5, hole5Orig));
                    special += bolts.Hole5;
                    descript += "BoltGroup hole 5 changed from " + hole5Orig + " to " + bolts.Hole5 + "\r\n";
                }
                var nut1Orig = "false";
                bolts.GetUserProperty("VelnotoNut1", ref nut1Orig);
                if (bolts.Nut1.ToString().ToUpper() != nut1Orig.ToUpper()) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("BoltGroup Nut 1 changed: GUID: {0}, new value: {1}, old value: {2}", bname, bolts.Nut1, nut1Orig));
                    special += bolts.Nut1;
                    descript += "BoltGroup Nut 1 changed from " + nut1Orig + " to " + bolts.Nut1 + "\r\n";
                }
                var nut2Orig = "false";
                bolts.GetUserProperty("VelnotoNut2", ref nut2Orig);
                if (bolts.Nut2.ToString().ToUpper() != nut2Orig.ToUpper()) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("BoltGroup Nut 2 changed: GUID: {0}, new value: {1}, old value: {2}", bname, bolts.Nut2, nut2Orig));
                    special += bolts.Nut2;
                    descript += "BoltGroup Nut 2 changed from " + nut2Orig + " to " + bolts.Nut2 + "\r\n";
                }
                var washer1Orig = "false";
                bolts.GetUserProperty("VelnotoWasher1", ref washer1Orig);
                if (bolts.Washer1.ToString().ToUpper() != washer1Orig.ToUpper()) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("BoltGroup Washer 1 changed: GUID: {0}, new value: {1}, old value: {2}", bname, bolts.Washer1, washer1Orig));
                    special += bolts.Washer1;
                    descript += "BoltGroup Washer 1 changed from " + washer1Orig + " to " + bolts.Washer1 + "\r\n";
                }
                var washer2Orig = "false";
                bolts.GetUserProperty("VelnotoWasher2", ref washer2Orig);
                if (bolts.Washer2.ToString().ToUpper() != washer2Orig.ToUpper()) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("BoltGroup Washer 2 changed: GUID: {0}, new value: {1}, old value: {2}", bname, bolts.Washer2, washer2Orig));
                    special += bolts.Washer2;
                    descript += "BoltGroup Washer 2 changed from " + washer2Orig + " to " + bolts.Washer2 + "\r\n";
                }
                var washer3Orig = "false";
                bolts.GetUserProperty("VelnotoWasher3", ref washer3Orig);
                if (bolts.Washer3.ToString().ToUpper() != washer3Orig.ToUpper()) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("BoltGroup Washer 3 changed: GUID: {0}, new value: {1}, old value: {2}", bname, bolts.Washer3, washer3Orig));
                    special += bolts.Washer3;
                    descript += "BoltGroup Washer 3 changed from " + washer3Orig + " to " + bolts.Washer3 + "\r\n";
                }
                var part = bolts.PartToBoltTo;

                // The work plane is switched to the bolted part's coordinate system before
                // BoltPositions is read, so positions are compared relative to that part.
                try {
                    var coordi = new Tekla.Structures.Model.TransformationPlane(part.GetCoordinateSystem());
                    model.GetWorkPlaneHandler().SetCurrentTransformationPlane(coordi);

                    // Position fingerprint: the text of the first bolt position followed by the
                    // last. An empty list throws here, the catch swallows it, and the count and
                    // position comparison is skipped.
                    var ret1 = bolts.BoltPositions[0].ToString() + bolts.BoltPositions[bolts.BoltPositions.Count - 1].ToString();

                    String strpos = String.Empty;
                    bolts.GetUserProperty("VelnotoPositions", ref strpos);
                    int total = 0;
                    bolts.GetUserProperty("VelnotoTotal", ref total);

                    // A different bolt count or a different first or last position counts as one
                    // change.
                    if (total != bolts.BoltPositions.Count || ret1 != strpos) {
                        if (logchanges)
                            ListenerLog.WriteData(String.Format("BoltGroup number/position of bolts changed: GUID: {0}", bname));
                        special += bolts.BoltPositions.Count;
                        descript += "BoltGroup number/position of bolts changed\r\n";
                    }
                }
                catch {
                }
                finally {
                    // Resets to the global plane, a default TransformationPlane, rather than to
                    // the plane that was current before the call.
                    model.GetWorkPlaneHandler().SetCurrentTransformationPlane(new Tekla.Structures.Model.TransformationPlane());
                }

            }
            else if (bolts is Tekla.Structures.Model.BoltArray) {
                var boltArray = (Tekla.Structures.Model.BoltArray)bolts;
                var origValue = 0.0;
                var origText = String.Empty;
                if (boltArray.Bolt) {
                    if (boltArray.GetUserProperty("VelnotoBoltSize", ref origValue) && !Equal(origValue, boltArray.BoltSize)) {
                        if (logchanges)
                            ListenerLog.WriteData(String.Format("BoltGroup boltsize changed: GUID: {0}, new value: {1}, old value: {2}", bname, boltArray.BoltSize, origValue));
                        special += boltArray.BoltSize;
                        descript += "BoltGroup boltsize changed from " + origValue + " to " + boltArray.BoltSize + "\r\n";
                    }
                    if (boltArray.GetUserProperty("VelnotoBoltStandard", ref origText) && boltArray.BoltStandard != origText) {
                        if (logchanges)
                            ListenerLog.WriteData(String.Format("BoltGroup BoltStandard changed: GUID: {0}, new value: {1}, old value: {2}", bname, boltArray.BoltStandard, origText));
                        special += boltArray.BoltStandard;
                        descript += "BoltGroup BoltStandard changed from " + origText + " to " + boltArray.BoltStandard + "\r\n";
                    }
                }
                // Rows and columns compare the number of X and Y distances with the stamped
                // counts.
                int origCount = 0;
                if (boltArray.GetUserProperty("VelnotoRows", ref origCount) && boltArray.GetBoltDistXCount() != origCount) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("BoltGroup GetBoltDistXCount() changed: GUID: {0}, new value: {1}, old value: {2}", bname, boltArray.GetBoltDistXCount(), origCount));
                    special += boltArray.GetBoltDistXCount();
                    descript += "BoltGroup GetBoltDistXCount() changed from " + origCount + " to " + boltArray.GetBoltDistXCount() + "\r\n";
                }
                // Spacing is compared only when there are at least two distances, with the first
                // distance standing for the whole row.
                if (boltArray.GetBoltDistXCount() > 1 && boltArray.GetUserProperty("VelnotoRowSpacing", ref origValue) && !Equal(origValue, boltArray.GetBoltDistX(0))) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("BoltGroup GetBoltDistX(0) changed: GUID: {0}, new value: {1}, old value: {2}", bname, boltArray.GetBoltDistX(0), origValue));
                    special += boltArray.GetBoltDistX(0);
                    descript += "BoltGroup GetBoltDistX(0) changed from " + origValue + " to " + boltArray.GetBoltDistX(0) + "\r\n";
                }
                if (boltArray.GetUserProperty("VelnotoColumns", ref origCount) && boltArray.GetBoltDistYCount() != origCount) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("BoltGroup GetBoltDistYCount() changed: GUID: {0}, new value: {1}, old value: {2}", bname, boltArray.GetBoltDistYCount(), origCount));
                    special += boltArray.GetBoltDistYCount();
                    descript += "BoltGroup GetBoltDistYCount() changed from " + origCount + " to " + boltArray.GetBoltDistYCount() + "\r\n";
                }
                if (boltArray.GetBoltDistYCount() > 1 && boltArray.GetUserProperty("VelnotoColumnSpacing", ref origValue) && !Equal(origValue, boltArray.GetBoltDistY(0))) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("BoltGroup GetBoltDistY(0) changed: GUID: {0}, new value: {1}, old value: {2}", bname, boltArray.GetBoltDistY(0), origValue));
                    special += boltArray.GetBoltDistY(0);
                    descript += "BoltGroup GetBoltDistY(0) changed from " + origValue + " to " + boltArray.GetBoltDistY(0) + "\r\n";
                }
                if (boltArray.GetUserProperty("VelnotoHoleTolerance", ref origValue) && !Equal(origValue, boltArray.Tolerance)) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("BoltGroup Tolerance changed: GUID: {0}, new value: {1}, old value: {2}", bname, boltArray.Tolerance, origValue));
                    special += boltArray.Tolerance;
                    descript += "BoltGroup Tolerance changed from " + origValue + " to " + boltArray.Tolerance + "\r\n";
                }
                if (boltArray.GetUserProperty("VelnotoSlottedHoleX", ref origValue) && !Equal(origValue, boltArray.SlottedHoleX)) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("BoltGroup SlottedHoleX changed: GUID: {0}, new value: {1}, old value: {2}", bname, boltArray.SlottedHoleX, origValue));
                    special += boltArray.SlottedHoleX;
                    descript += "BoltGroup SlottedHoleX changed from " + origValue + " to " + boltArray.SlottedHoleX + "\r\n";
                }
                if (boltArray.GetUserProperty("VelnotoSlottedHoleY", ref origValue) && !Equal(origValue, boltArray.SlottedHoleY)) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("BoltGroup SlottedHoleY changed: GUID: {0}, new value: {1}, old value: {2}", bname, boltArray.SlottedHoleY, origValue));
                    special += boltArray.SlottedHoleY;
                    descript += "BoltGroup SlottedHoleY changed from " + origValue + " to " + boltArray.SlottedHoleY + "\r\n";
                }
                if (boltArray.GetUserProperty("VelnotoRotateSlots", ref origText)) {
                    if (boltArray.RotateSlots.ToString() != origText) {
                        if (logchanges)
                            ListenerLog.WriteData(String.Format("BoltGroup RotateSlots changed: GUID: {0}, new value: {1}, old value: {2}", bname, boltArray.RotateSlots, origText));
                        special += boltArray.RotateSlots;
                        descript += "BoltGroup RotateSlots changed from " + origText + " to " + boltArray.RotateSlots + "\r\n";
                    }
                }
            }
            else if (bolts is Tekla.Structures.Model.BoltXYList) {
                // BoltXYList gets the same property checks as BoltArray, through the same distance
                // accessors.
                var xyBolts = (Tekla.Structures.Model.BoltXYList)bolts;
                var origValue = 0.0;
                var origText = String.Empty;
                if (xyBolts.Bolt) {
                    if (xyBolts.GetUserProperty("VelnotoBoltSize", ref origValue) && !Equal(origValue, xyBolts.BoltSize)) {
                        if (logchanges)
                            ListenerLog.WriteData(String.Format("BoltGroup boltsize changed: GUID: {0}, new value: {1}, old value: {2}", bname, xyBolts.BoltSize, origValue));
                        special += xyBolts.BoltSize;
                        descript += "BoltGroup boltsize changed from " + origValue + " to " + xyBolts.BoltSize + "\r\n";
                    }
                    if (xyBolts.GetUserProperty("VelnotoBoltStandard", ref origText) && xyBolts.BoltStandard != origText) {
                        if (logchanges)
                            ListenerLog.WriteData(String.Format("BoltGroup BoltStandard changed: GUID: {0}, new value: {1}, old value: {2}", bname, xyBolts.BoltStandard, origText));
                        special += xyBolts.BoltStandard;
                        descript += "BoltGroup BoltStandard changed from " + origText + " to " + xyBolts.BoltStandard + "\r\n";
                    }
                }
                int origCount = 0;
                if (xyBolts.GetUserProperty("VelnotoRows", ref origCount) && xyBolts.GetBoltDistXCount() != origCount) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("BoltGroup GetBoltDistXCount() changed: GUID: {0}, new value: {1}, old value: {2}", bname, xyBolts.GetBoltDistXCount(), origCount));
                    special += xyBolts.GetBoltDistXCount();
                    descript += "BoltGroup GetBoltDistXCount() changed from " + origCount + " to " + xyBolts.GetBoltDistXCount() + "\r\n";
                }
                if (xyBolts.GetBoltDistXCount() > 1 && xyBolts.GetUserProperty("VelnotoRowSpacing", ref origValue) && !Equal(origValue, xyBolts.GetBoltDistX(0))) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("BoltGroup GetBoltDistX(0) changed: GUID: {0}, new value: {1}, old value: {2}", bname, xyBolts.GetBoltDistX(0), origValue));
                    special += xyBolts.GetBoltDistX(0);
                    descript += "BoltGroup GetBoltDistX(0) changed from " + origValue + " to " + xyBolts.GetBoltDistX(0) + "\r\n";
                }
                if (xyBolts.GetUserProperty("VelnotoColumns", ref origCount) && xyBolts.GetBoltDistYCount() != origCount) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("BoltGroup GetBoltDistYCount() changed: GUID: {0}, new value: {1}, old value: {2}", bname, xyBolts.GetBoltDistYCount(), origCount));
                    special += xyBolts.GetBoltDistYCount();
                    descript += "BoltGroup GetBoltDistYCount() changed from " + origCount + " to " + xyBolts.GetBoltDistYCount() + "\r\n";
                }
                if (xyBolts.GetBoltDistYCount() > 1 && xyBolts.GetUserProperty("VelnotoColumnSpacing", ref origValue) && !Equal(origValue, xyBolts.GetBoltDistY(0))) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("BoltGroup GetBoltDistY(0) changed: GUID: {0}, new value: {1}, old value: {2}", bname, xyBolts.GetBoltDistY(0), origValue));
                    special += xyBolts.GetBoltDistY(0);
                    descript += "BoltGroup GetBoltDistY(0) changed from " + origValue + " to " + xyBolts.GetBoltDistY(0) + "\r\n";
                }
                if (xyBolts.GetUserProperty("VelnotoHoleTolerance", ref origValue) && !Equal(origValue, xyBolts.Tolerance)) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("BoltGroup Tolerance changed: GUID: {0}, new value: {1}, old value: {2}", bname, xyBolts.Tolerance, origValue));
                    special += xyBolts.Tolerance;
                    descript += "BoltGroup Tolerance changed from " + origValue + " to " + xyBolts.Tolerance + "\r\n";
                }
                if (xyBolts.GetUserProperty("VelnotoSlottedHoleX", ref origValue) && !Equal(origValue, xyBolts.SlottedHoleX)) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("BoltGroup SlottedHoleX changed: GUID: {0}, new value: {1}, old value: {2}", bname, xyBolts.SlottedHoleX, origValue));
                    special += xyBolts.SlottedHoleX;
                    descript += "BoltGroup SlottedHoleX changed from " + origValue + " to " + xyBolts.SlottedHoleX + "\r\n";
                }
                if (xyBolts.GetUserProperty("VelnotoSlottedHoleY", ref origValue) && !Equal(origValue, xyBolts.SlottedHoleY)) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("BoltGroup SlottedHoleY changed: GUID: {0}, new value: {1}, old value: {2}", bname, xyBolts.SlottedHoleY, origValue));
                    special += xyBolts.SlottedHoleY;
                    descript += "BoltGroup SlottedHoleY changed from " + origValue + " to " + xyBolts.SlottedHoleY + "\r\n";
                }
                if (xyBolts.GetUserProperty("VelnotoRotateSlots", ref origText)) {
                    if (xyBolts.RotateSlots.ToString() != origText) {
                        if (logchanges)
                            ListenerLog.WriteData(String.Format("BoltGroup RotateSlots changed: GUID: {0}, new value: {1}, old value: {2}", bname, xyBolts.RotateSlots, origText));
                        special += xyBolts.RotateSlots;
                        descript += "BoltGroup RotateSlots changed from " + origText + " to " + xyBolts.RotateSlots + "\r\n";
                    }
                }
            }
            // The BA prefix marks bolt signatures; when nothing changed, both slots are empty.
            if (!String.IsNullOrEmpty(special))
                return new string[] { "BA" + special, descript };

            return new string[] { String.Empty, String.Empty };
        }



        /// <summary>
        /// Checks a weld. From stamp version 1 every weld property is compared, including the
        /// reference text prefix and a geometry fingerprint. Older stamps compare the above and
        /// below type, size, angle, length, root and throat values only where stamps exist, plus
        /// the around-weld flag. A non-empty signature is prefixed with WE.
        /// </summary>
        public static string[] WeldChanged(Tekla.Structures.Model.BaseWeld weld, bool logchanges) {
            var wname = ModelHandler.GetGUID(weld);
            string special = string.Empty;
            string descript = string.Empty;

            // position wont be checked for boltgroup, index array or point list. Weld alignment doesnt correspond to the weld position
            // at this level. If positions changed, TorroVel will trigger the component move method later.

            var result = PositionChanged(weld, true);

            // Position is reported only under the older stamp layout and only for polygon welds;
            // with version 1 stamps the geometry fingerprint stands in for it.
            var ver = 0;
            if (weld.GetUserProperty("VelnotoVer", ref ver) && ver >= 1) {
                // Booleans and enums are compared by text, ignoring case, against the stamps; a
                // missing around-weld stamp defaults to 'false'.
                var aroundWeldOrig = "false";
                weld.GetUserProperty("VelnotoAroundWeld", ref aroundWeldOrig);
                if (weld.AroundWeld.ToString().ToUpper() != aroundWeldOrig.ToUpper()) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("Weld AroundWeld changed: GUID: {0}, new value: {1}, old value: {2}", wname, weld.AroundWeld, aroundWeldOrig));
                    special += "WE01";
                    descript += "Weld AroundWeld changed from " + aroundWeldOrig + " to " + weld.AroundWeld.ToString() + "\r\n";
                }
                var shapeOrig = String.Empty;
                weld.GetUserProperty("VelnotoShape", ref shapeOrig);
                if (weld.IntermittentType.ToString().ToUpper() != shapeOrig.ToUpper()) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("Weld Shape changed: GUID: {0}, new value: {1}, old value: {2}", wname, weld.IntermittentType, shapeOrig));
                    special += weld.IntermittentType;
                    descript += "Weld Shape changed from " + shapeOrig + " to " + weld.IntermittentType + "\r\n";
                }
                var connectAsOrig = String.Empty;
                weld.GetUserProperty("VelnotoConnectAs", ref connectAsOrig);
                if (weld.ConnectAssemblies.ToString().ToUpper() != connectAsOrig.ToUpper()) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("Weld Connect changed: GUID: {0}, new value: {1}, old value: {2}", wname, weld.ConnectAssemblies, connectAsOrig));
                    special += weld.ConnectAssemblies.ToString();
                    descript += "Weld Connect changed from " + connectAsOrig + " to " + weld.ConnectAssemblies.ToString() + "\r\n";
                }
                var placementOrig = String.Empty;
                weld.GetUserProperty("VelnotoPlacement", ref placementOrig);
                if (weld.Placement.ToString().ToUpper() != placementOrig.ToUpper()) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("Weld Placement changed: GUID: {0}, new value: {1}, old value: {2}", wname, weld.Placement, placementOrig));
                    special += weld.Placement;
                    descript += "Weld Placement changed from " + placementOrig + " to " + weld.Placement + "\r\n";
                }
                var preparationOrig = String.Empty;
                weld.GetUserProperty("VelnotoPreparation", ref preparationOrig);
                if (weld.Preparation.ToString().ToUpper() != preparationOrig.ToUpper()) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("Weld Preparation changed: GUID: {0}, new value: {1}, old value: {2}", wname, weld.Preparation, preparationOrig));
                    special += weld.Preparation;
                    descript += "Weld Preparation changed from " + preparationOrig + " to " + weld.Preparation + "\r\n";
                }
                // Prefixes and weld types are compared by their exact text.
                var prefixAboveOrig = String.Empty;
                weld.GetUserProperty("VelnotoPrefixAbove", ref prefixAboveOrig);
                if (weld.PrefixAboveLine.ToString() != prefixAboveOrig) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("Weld PrefixAbove changed: GUID: {0}, new value: {1}, old value: {2}", wname, weld.PrefixAboveLine, prefixAboveOrig));
                    special += weld.PrefixAboveLine;
                    descript += "Weld PrefixAbove changed from " + prefixAboveOrig + " to " + weld.PrefixAboveLine + "\r\n";
                }
                var prefixBelowOrig = String.Empty;
                weld.GetUserProperty("VelnotoPrefixBelow", ref prefixBelowOrig);
                if (weld.PrefixBelowLine.ToString() != prefixBelowOrig) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("Weld PrefixBelow changed: GUID: {0}, new value: {1}, old value: {2}", wname, weld.PrefixBelowLine, prefixBelowOrig));
                    special += weld.PrefixBelowLine;
                    descript += "Weld PrefixBelow changed from " + prefixBelowOrig + " to " + weld.PrefixBelowLine + "\r\n";
                }
                var typeAboveOrig = String.Empty;
                weld.GetUserProperty("VelnotoTypeAbove", ref typeAboveOrig);
                if (weld.TypeAbove.ToString() != typeAboveOrig) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("Weld TypeAbove changed: GUID: {0}, new value: {1}, old value: {2}", wname, weld.TypeAbove, typeAboveOrig));
                    special += weld.TypeAbove;
                    descript += "Weld TypeAbove changed from " + typeAboveOrig + " to " + weld.TypeAbove + "\r\n";
                }
                var typeBelowOrig = String.Empty;
                weld.GetUserProperty("VelnotoTypeBelow", ref typeBelowOrig);
                if (weld.TypeBelow.ToString() != typeBelowOrig) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("Weld TypeBelow changed: GUID: {0}, new value: {1}, old value: {2}", wname, weld.TypeBelow, typeBelowOrig));
                    special += weld.TypeBelow;
                    descript += "Weld TypeBelow changed from " + typeBelowOrig + " to " + weld.TypeBelow + "\r\n";
                }
                // Sizes, angles, root and throat values and lengths are compared within 1.0.
                var sizeAboveOrig = 0.0;
                weld.GetUserProperty("VelnotoSizeAbove", ref sizeAboveOrig);
                if (!Equal(sizeAboveOrig, weld.SizeAbove)) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("Weld SizeAbove changed: GUID: {0}, new value: {1}, old value: {2}", wname, weld.SizeAbove, sizeAboveOrig));
                    special += weld.SizeAbove;
                    descript += "Weld SizeAbove changed from " + sizeAboveOrig + " to " + weld.SizeAbove + "\r\n";
                }
                var sizeBelowOrig = 0.0;
                weld.GetUserProperty("VelnotoSizeBelow", ref sizeBelowOrig);
                if (!Equal(sizeBelowOrig, weld.SizeBelow)) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("Weld SizeBelow changed: GUID: {0}, new value: {1}, old value: {2}", wname, weld.SizeBelow, sizeBelowOrig));
                    special += weld.SizeBelow;
                    descript += "Weld SizeBelow changed from " + sizeBelowOrig + " to " + weld.SizeBelow + "\r\n";
                }
                var angleAboveOrig = 0.0;
                weld.GetUserProperty("VelnotoAngleAbove", ref angleAboveOrig);
                if (!Equal(angleAboveOrig, weld.AngleAbove)) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("Weld AngleAbove changed: GUID: {0}, new value: {1}, old value: {2}", wname, weld.AngleAbove, angleAboveOrig));
                    special += weld.AngleAbove;
                    descript += "Weld AngleAbove changed from " + angleAboveOrig + " to " + weld.AngleAbove + "\r\n";
                }
                var angleBelowOrig = 0.0;
                weld.GetUserProperty("VelnotoAngleBelow", ref angleBelowOrig);
                if (!Equal(angleBelowOrig, weld.AngleBelow)) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("Weld AngleBelow changed: GUID: {0}, new value: {1}, old value: {2}", wname, weld.AngleBelow, angleBelowOrig));
                    special += weld.AngleBelow;
                    descript += "Weld AngleBelow changed from " + angleBelowOrig + " to " + weld.AngleBelow + "\r\n";
                }
                var contourAboveOrig = String.Empty;
                weld.GetUserProperty("VelnotoContourAbove", ref contourAboveOrig);
                if (weld.ContourAbove.ToString() != contourAboveOrig) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("Weld VelnotoContourAbove changed: GUID: {0}, new value: {1}, old value: {2}", wname, weld.ContourAbove, contourAboveOrig));
                    special += weld.ContourAbove;
                    descript += "Weld VelnotoContourAbove changed from " + contourAboveOrig + " to " + weld.ContourAbove + "\r\n";
                }
                var contourBelowOrig = String.Empty;
                weld.GetUserProperty("VelnotoContourBelow", ref contourBelowOrig);
                if (weld.ContourBelow.ToString() != contourBelowOrig) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("Weld VelnotoContourBelow changed: GUID: {0}, new value: {1}, old value: {2}", wname, weld.ContourBelow, contourBelowOrig));
                    special += weld.ContourBelow;
                    descript += "Weld VelnotoContourBelow changed from " + contourBelowOrig + " to " + weld.ContourBelow + "\r\n";
                }
                var rootFaceAboveOrig = 0.0;
                weld.GetUserProperty("VelnotoRootFaceAbove", ref rootFaceAboveOrig);
                if (!Equal(rootFaceAboveOrig, weld.RootFaceAbove)) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("Weld RootFaceAbove changed: GUID: {0}, new value: {1}, old value: {2}", wname, weld.RootFaceAbove, rootFaceAboveOrig));
                    special += weld.RootFaceAbove;
                    descript += "Weld RootFaceAbove changed from " + rootFaceAboveOrig + " to " + weld.RootFaceAbove + "\r\n";
                }
                var rootFaceBelowOrig = 0.0;
                weld.GetUserProperty("VelnotoRootFaceBelow", ref rootFaceBelowOrig);
                if (!Equal(rootFaceBelowOrig, weld.RootFaceBelow)) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("Weld RootFaceBelow changed: GUID: {0}, new value: {1}, old value: {2}", wname, weld.RootFaceBelow, rootFaceBelowOrig));
                    special += weld.RootFaceBelow;
                    descript += "Weld RootFaceBelow changed from " + rootFaceBelowOrig + " to " + weld.RootFaceBelow + "\r\n";
                }
                var effThroatAboveOrig = 0.0;
                weld.GetUserProperty("VelnotoEffThroatAbove", ref effThroatAboveOrig);
                if (!Equal(effThroatAboveOrig, weld.EffectiveThroatAbove)) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("Weld EffectiveThroatAbove changed: GUID: {0}, new value: {1}, old value: {2}", wname, weld.EffectiveThroatAbove, effThroatAboveOrig));
                    special += weld.EffectiveThroatAbove;
                    descript += "Weld EffectiveThroatAbove changed from " + effThroatAboveOrig + " to " + weld.EffectiveThroatAbove + "\r\n";
                }
                var effThroatBelowOrig = 0.0;
                weld.GetUserProperty("VelnotoEffThroatBelow", ref effThroatBelowOrig);
                if (!Equal(effThroatBelowOrig, weld.EffectiveThroatBelow)) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("Weld EffectiveThroatBelow changed: GUID: {0}, new value: {1}, old value: {2}", wname, weld.EffectiveThroatBelow, effThroatBelowOrig));
                    special += weld.EffectiveThroatBelow;
                    descript += "Weld EffectiveThroatBelow changed from " + effThroatBelowOrig + " to " + weld.EffectiveThroatBelow + "\r\n";
                }
                var rootSizeAboveOrig = 0.0;
                weld.GetUserProperty("VelnotoRootSizeAbove", ref rootSizeAboveOrig);
                if (!Equal(rootSizeAboveOrig, weld.RootOpeningAbove)) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("Weld RootSizeAbove changed: GUID: {0}, new value: {1}, old value: {2}", wname, weld.RootOpeningAbove, rootSizeAboveOrig));
                    special += weld.RootOpeningAbove;
                    descript += "Weld RootSizeAbove changed from " + rootSizeAboveOrig + " to " + weld.RootOpeningAbove + "\r\n";
                }
                var rootSizeBelowOrig = 0.0;
                weld.GetUserProperty("VelnotoRootSizeBelow", ref rootSizeBelowOrig);
                if (!Equal(rootSizeBelowOrig, weld.RootOpeningBelow)) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("Weld RootSizeBelow changed: GUID: {0}, new value: {1}, old value: {2}", wname, weld.RootOpeningBelow, rootSizeBelowOrig));
                    special += weld.RootOpeningBelow;
                    descript += "Weld RootSizeBelow changed from " + rootSizeBelowOrig + " to " + weld.RootOpeningBelow + "\r\n";
                }
                // The increment amounts are integers widened to double for Equal, so a difference
                // of 1 already counts as changed.
                var incrAboveOrig = 0;
                weld.GetUserProperty("VelnotoIncrAbove", ref incrAboveOrig);
                if (!Equal(incrAboveOrig, weld.IncrementAmountAbove)) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("Weld IncrementAmountAbove changed: GUID: {0}, new value: {1}, old value: {2}", wname, weld.IncrementAmountAbove, incrAboveOrig));
                    special += weld.IncrementAmountAbove;
                    descript += "Weld IncrementAmountAbove changed from " + incrAboveOrig + " to " + weld.IncrementAmountAbove + "\r\n";
                }
                var incrBelowOrig = 0;
                weld.GetUserProperty("VelnotoIncrBelow", ref incrBelowOrig);
                if (!Equal(incrBelowOrig, weld.IncrementAmountBelow)) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("Weld IncrementAmountBelow changed: GUID: {0}, new value: {1}, old value: {2}", wname, weld.IncrementAmountBelow, incrBelowOrig));
                    special += weld.IncrementAmountBelow;
                    descript += "Weld IncrementAmountBelow changed from " + incrBelowOrig + " to " + weld.IncrementAmountBelow + "\r\n";
                }
                var lengthAboveOrig = 0.0;
                weld.GetUserProperty("VelnotoLengthAbove", ref lengthAboveOrig);
                if (!Equal(lengthAboveOrig, weld.LengthAbove)) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("Weld LengthAbove changed: GUID: {0}, new value: {1}, old value: {2}", wname, weld.LengthAbove, lengthAboveOrig));
                    special += weld.LengthAbove;
                    descript += "Weld LengthAbove changed from " + lengthAboveOrig + " to " + weld.LengthAbove + "\r\n";
                }
                var lengthBelowOrig = 0.0;
                weld.GetUserProperty("VelnotoLengthBelow", ref lengthBelowOrig);
                if (!Equal(lengthBelowOrig, weld.LengthBelow)) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("Weld LengthBelow changed: GUID: {0}, new value: {1}, old value: {2}", wname, weld.LengthBelow, lengthBelowOrig));
                    special += weld.LengthBelow;
                    descript += "Weld LengthBelow changed from " + lengthBelowOrig + " to " + weld.LengthBelow + "\r\n";
                }
                var pitchAboveOrig = 0.0;
                weld.GetUserProperty("VelnotoPitchAbove", ref pitchAboveOrig);
                if (!Equal(pitchAboveOrig, weld.PitchAbove)) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("Weld PitchAbove changed: GUID: {0}, new value: {1}, old value: {2}", wname, weld.PitchAbove, pitchAboveOrig));
                    special += weld.PitchAbove;
                    descript += "Weld PitchAbove changed from " + pitchAboveOrig + " to " + weld.PitchAbove + "\r\n";
                }
                var pitchBelowOrig = 0.0;
                weld.GetUserProperty("VelnotoPitchBelow", ref pitchBelowOrig);
                if (!Equal(pitchBelowOrig, weld.PitchBelow)) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("Weld PitchBelow changed: GUID: {0}, new value: {1}, old value: {2}", wname, weld.PitchBelow, pitchBelowOrig));
                    special += weld.PitchBelow;
                    descript += "Weld PitchBelow changed from " + pitchBelowOrig + " to " + weld.PitchBelow + "\r\n";
                }
                // Electrode classification and process type are compared by text; strength and
                // coefficient within 1.0.
                var eCla = String.Empty;
                weld.GetUserProperty("VelnotoElectClass", ref eCla);
                if (weld.ElectrodeClassification.ToString() != eCla) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("Weld Electrode Classification changed: GUID: {0}, new value: {1}, old value: {2}", wname, weld.ElectrodeClassification, eCla));
                    special += weld.ElectrodeClassification;
                    descript += "Weld Electrode Classification changed from " + eCla + " to " + weld.ElectrodeClassification + "\r\n";
                }
                var eSt = 0.0;
                weld.GetUserProperty("VelnotoElectStren", ref eSt);
                if (!Equal(eSt, weld.ElectrodeStrength)) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("Weld Electrode Strength changed: GUID: {0}, new value: {1}, old value: {2}", wname, weld.ElectrodeStrength, eSt));
                    special += weld.ElectrodeStrength;
                    descript += "Weld Electrode Strength changed from " + eSt + " to " + weld.ElectrodeStrength + "\r\n";
                }
                var eCo = 0.0;
                weld.GetUserProperty("VelnotoElectCoef", ref eCo);
                if (!Equal(eCo, weld.ElectrodeCoefficient)) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("Weld Electrode Coefficient changed: GUID: {0}, new value: {1}, old value: {2}", wname, weld.ElectrodeCoefficient, eCo));
                    special += weld.ElectrodeCoefficient;
                    descript += "Weld Electrode Coefficient changed from " + eCo + " to " + weld.ElectrodeCoefficient + "\r\n";
                }
                var eProc = string.Empty;
                weld.GetUserProperty("VelnotoElectProc", ref eProc);
                if (weld.ProcessType.ToString() != eProc) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("Weld Electrode Process Type changed: GUID: {0}, new value: {1}, old value: {2}", wname, weld.ProcessType, eProc));
                    special += weld.ProcessType;
                    descript += "Weld Electrode Process Type changed from " + eProc + " to " + weld.ProcessType + "\r\n";
                }

                // The reference text counts as unchanged while it still starts with the stamped
                // text. Example: stamp 'ABC' with live 'ABC-12' is unchanged, live 'XY' is a
                // change, and an empty stamp matches only an empty live text.
                var eRefT = string.Empty;
                weld.GetUserProperty("VelnotoElectRefT", ref eRefT);
                if ((string.IsNullOrEmpty(eRefT) && !string.IsNullOrEmpty(weld.ReferenceText))  // check for null value
                  ||
                    (!string.IsNullOrEmpty(eRefT) && !weld.ReferenceText.StartsWith(eRefT)))    // or the prefix got changed, because this should start with something
                {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("Weld Electrode Reference Text changed: GUID: {0}, new value: {1}, old value: {2}", wname, weld.ReferenceText, eRefT));
                    special += weld.ReferenceText;
                    descript += "Weld Electrode Reference Text changed from " + eRefT + " to " + weld.ReferenceText + "\r\n";
                }

                // Builds a geometry fingerprint. For each polygon with at least two points it
                // appends a running number and the first, last and second-to-last points, and it
                // counts all those points. Polygons with fewer than two points are neither
                // numbered nor counted.
                var geom = weld.GetWeldGeometries();
                string resgeom = String.Empty;
                int points = 0;
                foreach (Tekla.Structures.Model.Welding.WeldGeometry override_geometry in geom) {
                    if (override_geometry != null) {
                        var polygonNumber = 1;
                        foreach (Tekla.Structures.Model.Polygon polygon in override_geometry.Polygons) {
                            if (polygon != null && polygon.Points != null && polygon.Points.Count > 1) {
                                resgeom += polygonNumber + polygon.Points[0].ToString() + polygon.Points[polygon.Points.Count - 1].ToString() + polygon.Points[polygon.Points.Count - 2].ToString();
                                points += polygon.Points.Count;
                                polygonNumber++;
                            }
                        }
                    }
                }
                var geomProp = String.Empty;
                var totalGeomOrig = 0;
                weld.GetUserProperty("VelnotoGeom", ref geomProp);
                weld.GetUserProperty("VelnotoGeomTotal", ref totalGeomOrig);
                // Changed when the point total differs or the fingerprint no longer starts with
                // the stamped one. Because the test is on the prefix, extra text after the stamped
                // part does not count as a change as long as the totals match.
                if (points != totalGeomOrig || !resgeom.StartsWith(geomProp.ToString())) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("weld geometry changed: GUID: {0}", wname));
                    special += points;
                    descript += "Weld geometry changed\r\n";
                }
            }
            else {
                // Under the older layout, position changes are reported only for polygon welds.
                if (weld.GetType().Name == "PolygonWeld" && !String.IsNullOrEmpty(result[0])) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("Weld moved: GUID: {0}", wname));
                    special += result[0];
                    descript += result[1];
                }

                // Each older-layout property is compared only when its stamp exists, so partly
                // stamped welds report only what was stamped.
                var origValue = 0.0;
                var origText = String.Empty;
                if (weld.GetUserProperty("VelnotoTypeAbove", ref origText)) {
                    if (weld.TypeAbove.ToString() != origText) {
                        if (logchanges)
                            ListenerLog.WriteData(String.Format("Weld TypeAbove changed: GUID: {0}, new value: {1}, old value: {2}", wname, weld.TypeAbove, origText));
                        special += weld.TypeAbove;
                        descript += "Weld TypeAbove changed from " + origText + " to " + weld.TypeAbove + "\r\n";
                    }
                }
                if (weld.GetUserProperty("VelnotoSizeAbove", ref origValue) && !Equal(origValue, weld.SizeAbove)) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("Weld SizeAbove changed: GUID: {0}, new value: {1}, old value: {2}", wname, weld.SizeAbove, origValue));
                    special += weld.SizeAbove;
                    descript += "Weld SizeAbove changed from " + origValue + " to " + weld.SizeAbove + "\r\n";
                }
                if (weld.GetUserProperty("VelnotoAngleAbove", ref origValue) && !Equal(origValue, weld.AngleAbove)) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("Weld AngleAbove changed: GUID: {0}, new value: {1}, old value: {2}", wname, weld.AngleAbove, origValue));
                    special += weld.AngleAbove;
                    descript += "Weld AngleAbove changed from " + origValue + " to " + weld.AngleAbove + "\r\n";
                }
                if (weld.GetUserProperty("VelnotoLengthAbove", ref origValue) && !Equal(origValue, weld.LengthAbove)) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("Weld LengthAbove changed: GUID: {0}, new value: {1}, old value: {2}", wname, weld.LengthAbove, origValue));
                    special += weld.LengthAbove;
                    descript += "Weld LengthAbove changed from " + origValue + " to " + weld.LengthAbove + "\r\n";
                }
                if (weld.GetUserProperty("VelnotoRootSizeAbove", ref origValue) && !Equal(origValue, weld.RootOpeningAbove)) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("Weld RootOpeningAbove changed: GUID: {0}, new value: {1}, old value: {2}", wname, weld.RootOpeningAbove, origValue));
                    special += weld.RootOpeningAbove;
                    descript += "Weld RootOpeningAbove changed from " + origValue + " to " + weld.RootOpeningAbove + "\r\n";
                }
                if (weld.GetUserProperty("VelnotoRootFaceAbove", ref origValue) && !Equal(origValue, weld.RootFaceAbove)) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("Weld RootFaceAbove changed: GUID: {0}, new value: {1}, old value: {2}", wname, weld.RootFaceAbove, origValue));
                    special += weld.RootFaceAbove;
                    descript += "Weld RootFaceAbove changed from " + origValue + " to " + weld.RootFaceAbove + "\r\n";
                }
                if (weld.GetUserProperty("VelnotoEffThroatAbove", ref origValue) && !Equal(origValue, weld.EffectiveThroatAbove)) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("Weld EffectiveThroatAbove changed: GUID: {0}, new value: {1}, old value: {2}", wname, weld.EffectiveThroatAbove, origValue));
                    special += weld.EffectiveThroatAbove;
                    descript += "Weld EffectiveThroatAbove changed from " + origValue + " to " + weld.EffectiveThroatAbove + "\r\n";
                }
                if (weld.GetUserProperty("VelnotoTypeBelow", ref origText)) {
                    if (weld.TypeBelow.ToString() != origText) {
                        if (logchanges)
                            ListenerLog.WriteData(String.Format("Weld TypeBelow changed: GUID: {0}, new value: {1}, old value: {2}", wname, weld.TypeBelow, origText));
                        special += weld.TypeBelow;
                        descript += "Weld TypeBelow changed from " + origText + " to " + weld.TypeBelow + "\r\n";
                    }
                }
                if (weld.GetUserProperty("VelnotoSizeBelow", ref origValue) && !Equal(origValue, weld.SizeBelow)) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("Weld SizeBelow changed: GUID: {0}, new value: {1}, old value: {2}", wname, weld.SizeBelow, origValue));
                    special += weld.SizeBelow;
                    descript += "Weld SizeBelow changed from " + origValue + " to " + weld.SizeBelow + "\r\n";
                }
                if (weld.GetUserProperty("VelnotoAngleBelow", ref origValue) && !Equal(origValue, weld.AngleBelow)) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("Weld AngleBelow changed: GUID: {0}, new value: {1}, old value: {2}", wname, weld.AngleBelow, origValue));
                    special += weld.AngleBelow;
                    descript += "Weld AngleBelow changed from " + origValue + " to " + weld.AngleBelow + "\r\n";
                }
                if (weld.GetUserProperty("VelnotoLengthBelow", ref origValue) && !Equal(origValue, weld.LengthBelow)) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("Weld LengthBelow changed: GUID: {0}, new value: {1}, old value: {2}", wname, weld.LengthBelow, origValue));
                    special += weld.LengthBelow;
                    descript += "Weld LengthBelow changed from " + origValue + " to " + weld.LengthBelow + "\r\n";
                }
                if (weld.GetUserProperty("VelnotoRootSizeBelow", ref origValue) && !Equal(origValue, weld.RootOpeningBelow)) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("Weld RootOpeningBelow changed: GUID: {0}, new value: {1}, old value: {2}", wname, weld.RootOpeningBelow, origValue));
                    special += weld.RootOpeningBelow;
                    descript += "Weld RootOpeningBelow changed from " + origValue + " to " + weld.RootOpeningBelow + "\r\n";
                }
                if (weld.GetUserProperty("VelnotoRootFaceBelow", ref origValue) && !Equal(origValue, weld.RootFaceBelow)) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("Weld RootFaceBelow changed: GUID: {0}, new value: {1}, old value: {2}", wname, weld.RootFaceBelow, origValue));
                    special += weld.RootFaceBelow;
                    descript += "Weld RootFaceBelow changed from " + origValue + " to " + weld.RootFaceBelow + "\r\n";
                }
                if (weld.GetUserProperty("VelnotoEffThroatBelow", ref origValue) && !Equal(origValue, weld.EffectiveThroatBelow)) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("Weld EffectiveThroatBelow changed: GUID: {0}, new value: {1}, old value: {2}", wname, weld.EffectiveThroatBelow, origValue));
                    special += weld.EffectiveThroatBelow;
                    descript += "Weld EffectiveThroatBelow changed from " + origValue + " to " + weld.EffectiveThroatBelow + "\r\n";
                }
                // A stamp of exactly 'true' with around-weld now off gives WE01. No stamp with
                // around-weld now on gives WE02. Any other combination is unchanged.
                if (weld.GetUserProperty("VelnotoAroundWeld", ref origText)) {
                    if (origText == "true" && !weld.AroundWeld) {
                        if (logchanges)
                            ListenerLog.WriteData(String.Format("Weld AroundWeld changed: GUID: {0}, new value: {1}, old value: {2}", wname, weld.AroundWeld, origText));
                        special += "WE01";
                        descript += "Weld AroundWeld changed from " + origText + " to " + weld.AroundWeld + "\r\n";
                    }
                }
                else if (weld.AroundWeld) {
                    if (logchanges)
                        ListenerLog.WriteData(String.Format("Weld AroundWeld changed: GUID: {0}, new value: {1}, old value: {2}", wname, weld.AroundWeld, origText));
                    special += "WE02";
                    descript += "Weld AroundWeld changed from " + origText + " to " + weld.AroundWeld + "\r\n";
                }
            }

            // The WE prefix marks weld signatures; when nothing changed, both slots are empty.
            if (!String.IsNullOrEmpty(special))
                return new string[] { "WE" + special, descript };

            return new string[] { String.Empty, String.Empty };
        }


        /// <summary>
        /// Checks a boolean part through its operative part: profile and material stamps, position,
        /// the operative contour plate's points when it is a ContourPlate, and the position of
        /// children stamped with VelnotoComponent. A non-empty signature is prefixed with BO.
        /// </summary>
        public static string[] BooleanPartChanged(Tekla.Structures.Model.BooleanPart boolPart, bool logchanges) {
            string special = string.Empty;
            string descript = string.Empty;
            string original = string.Empty;
            // Profile and material stamps sit on the boolean part, but the live values come from
            // its operative part.
            if (boolPart.GetUserProperty("VelnotoProfile", ref original)) {
                if (original != boolPart.OperativePart.Profile.ProfileString) {
                    if (logchanges) {
                        var gid = GetGUID(boolPart);
                        TorroVel.DoLog(String.Format("GUID: {0}, Boolean part changed: profile different: {1} != {2}", gid, boolPart.OperativePart.Profile.ProfileString, original));
                    }
                    special += boolPart.OperativePart.Profile.ProfileString;
                    descript += "Boolean part profile changed from " + original + " to " + boolPart.OperativePart.Profile.ProfileString + "\r\n";
                }
            }

            if (boolPart.GetUserProperty("VelnotoMaterial", ref original)) {
                if (original != boolPart.OperativePart.Material.MaterialString) {
                    if (logchanges) {
                        var gid = GetGUID(boolPart);
                        TorroVel.DoLog(String.Format("GUID: {0}, Boolean part changed: Material different: {1} != {2}", gid, boolPart.OperativePart.Material.MaterialString, original));
                    }
                    special += boolPart.OperativePart.Material.MaterialString;
                    descript += "Boolean part material changed from " + original + " to " + boolPart.OperativePart.Material.MaterialString + "\r\n";
                }
            }

            // The position check includes the origin.
            var ret = PositionChanged(boolPart, true);

            if (!String.IsNullOrEmpty(ret[0])) {
                if (logchanges)
                    ListenerLog.WriteData(String.Format("BooleanPart moved: GUID: {0}", GetGUID(boolPart)));
                special += ret;
                descript += "Boolean part moved\r\n" + ret[1];
            }

            if ((boolPart.OperativePart).GetType().Name == "ContourPlate") {
                var plate = boolPart.OperativePart as Tekla.Structures.Model.ContourPlate;
                var origValue = 0.0;
                int chamferCount = 0;
                // Each point token is preceded by the point's index, so identical coordinates at
                // different corners give different signatures.
                for (int i = 0; i < plate.Contour.ContourPoints.Count; i++) {

                    var contourPoint = plate.Contour.ContourPoints[i] as Tekla.Structures.Model.ContourPoint;
                    if (boolPart.GetUserProperty(String.Format(System.Globalization.CultureInfo.InvariantCulture, "VelnotoCPoint{0}X", i), ref origValue) && !Equal(origValue, contourPoint.X)) {
                        if (logchanges)
                            ListenerLog.WriteData(String.Format("ContourPlate moved: GUID: {0}, new X Value: {1}, old X value: {2}", ModelHandler.GetGUID(boolPart), contourPoint.X, origValue));
                        special += chamferCount.ToString();
                        special += contourPoint.X;
                        descript += "point X value changed from " + origValue + " to " + contourPoint.X + "\r\n";
                    }
                    if (boolPart.GetUserProperty(String.Format(System.Globalization.CultureInfo.InvariantCulture, "VelnotoCPoint{0}Y", i), ref origValue) && !Equal(origValue, contourPoint.Y)) {
                        if (logchanges)
                            ListenerLog.WriteData(String.Format("ContourPlate moved: GUID: {0}, new Y Value: {1}, old Y value: {2}", ModelHandler.GetGUID(boolPart), contourPoint.Y, origValue));
                        special += chamferCount.ToString();
                        special += contourPoint.Y;
                        descript += "point Y value changed from " + origValue + " to " + contourPoint.Y + "\r\n";
                    }
                    if (boolPart.GetUserProperty(String.Format(System.Globalization.CultureInfo.InvariantCulture, "VelnotoCPoint{0}Z", i), ref origValue) && !Equal(origValue, contourPoint.Z)) {
                        if (logchanges)
                            ListenerLog.WriteData(String.Format("ContourPlate moved: GUID: {0}, new Z Value: {1}, old Z value: {2}", ModelHandler.GetGUID(boolPart), contourPoint.Z, origValue));
                        special += chamferCount.ToString();
                        special += contourPoint.Z;
                        descript += "point Z value changed from " + origValue + " to " + contourPoint.Z + "\r\n";
                    }

                    chamferCount++;
                }
            }

            // Children are numbered by their order in the enumeration. Only those carrying a
            // VelnotoComponent attribute are position-checked, but every child advances the index.
            var children = (boolPart as Tekla.Structures.Model.ModelObject).GetChildren();

            var childIndex = 0;

            foreach (Tekla.Structures.Model.ModelObject mo in children) {
                var guid = string.Empty;
                if (mo.GetUserProperty("VelnotoComponent", ref guid)) {
                    var re2 = PositionChanged(mo, true);

                    if (!String.IsNullOrEmpty(re2[0])) {
                        if (logchanges)
                            ListenerLog.WriteData(String.Format("BooleanPart.child moved: GUID: {0}", GetGUID(mo)));
                        special += childIndex + re2[0];
                        descript += "BooleanPart.child moved\r\n" + re2[1];
                    }
                }

                childIndex++;
            }

            if (!String.IsNullOrEmpty(special))
                return new string[] { "BO" + special, descript };

            return new string[] { string.Empty, String.Empty };
        }

        /// <summary>
        /// Returns {old, new} when the stamped and live forces differ by more than
        /// UnitHandler.dForceRound, loading UnitHandler's rounding values from the model on first
        /// use. Missing attributes read as 0, so a force stamped on only one side is reported once
        /// it exceeds the rounding.
        /// </summary>
        public static Double[] ForceChanged(Tekla.Structures.Model.ModelObject part, String currproperty, String oldproperty, bool logchange = false) {
            if (!UnitHandler.initialized)
                UnitHandler.InitializeRoundValues(model);

            var currnt = 0.0;
            var oldnew = 0.0;
            part.GetUserProperty(oldproperty, ref oldnew);
            part.GetUserProperty(currproperty, ref currnt);

            if (Math.Abs(currnt - oldnew) > UnitHandler.dForceRound) {
                if (logchange)
                    ListenerLog.WriteData(String.Format("ForceChanged: PartGUID: {0}, Value: {1}, old value: {2}, new value: {3}", GetGUID(part), currproperty, oldnew, currnt));
                return new double[2] { oldnew, currnt };
            }
            else
                return null;
        }

        /// <summary>
        /// Same as ForceChanged, using UnitHandler.dMomentRound as the tolerance; ForcesChanged
        /// also uses it for torsion and the live-load and dead-load moments.
        /// </summary>
        public static Double[] MomentChanged(Tekla.Structures.Model.ModelObject part, String currproperty, String oldproperty, bool logchange = false) {
            if (!UnitHandler.initialized)
                UnitHandler.InitializeRoundValues(model);

            var currnt = 0.0;
            var oldnew = 0.0;
            part.GetUserProperty(oldproperty, ref oldnew);
            part.GetUserProperty(currproperty, ref currnt);

            if (Math.Abs(currnt - oldnew) > UnitHandler.dMomentRound) {
                if (logchange)
                    ListenerLog.WriteData(String.Format("MomentChanged: PartGUID: {0}, Value: {1}, old value: {2}, new value: {3}", ModelHandler.GetGUID(part), currproperty, oldnew, currnt));
                return new double[2] { oldnew, currnt };
            }
            else
                return null;
        }

        /// <summary>
        /// Compares the object's current coordinate system with the stamped Y axis, origin and X
        /// axis. The Y axis components use the fixed 1.0 tolerance; the X axis and origin use
        /// VelnotoMaxOffset when it is stamped. Each missing stamp adds a pchN token, so an
        /// unstamped object always reports a change. With checkOrigin false the origin comparison
        /// is skipped.
        /// </summary>
        public static string[] PositionChanged(Tekla.Structures.Model.ModelObject mo, bool checkOrigin) {
            string special = string.Empty;
            string description = string.Empty;
            Tekla.Structures.Geometry3d.CoordinateSystem same;
            var beam = mo as Tekla.Structures.Model.Beam;
            // Beams are reloaded with Select before their coordinate system is read; other objects
            // use the instance as given.
            if (beam != null) {
                beam.Select();
                same = beam.GetCoordinateSystem();
            }
            else
                same = mo.GetCoordinateSystem();

            // The start value is far from any coordinate, but it is only compared after a
            // successful read; the missing branch skips the comparison.
            var origValue = -(Double.MaxValue);
            if (mo.GetUserProperty("VelnotoAxisY_X", ref origValue)) {
                if (!Equal(origValue, same.AxisY.X)) {
                    special += same.AxisY.X;
                    description += "VelnotoAxisY_X changed from " + origValue + " to " + same.AxisY.X + "\r\n";
                }
            }
            else {
                special += "pch1";
                description += "VelnotoAxisY_X missing\r\n";
            }

            if (mo.GetUserProperty("VelnotoAxisY_Y", ref origValue)) {
                if (!Equal(origValue, same.AxisY.Y)) {
                    special += same.AxisY.Y;
                    description += "VelnotoAxisY_Y changed from " + origValue + " to " + same.AxisY.Y + "\r\n";
                }
            }
            else {
                special += "pch2";
                description += "VelnotoAxisY_Y missing\r\n";
            }

            if (mo.GetUserProperty("VelnotoAxisY_Z", ref origValue)) {
                if (!Equal(origValue, same.AxisY.Z)) {
                    special += same.AxisY.Z;
                    description += "VelnotoAxisY_Z changed from " + origValue + " to " + same.AxisY.Z + "\r\n";
                }
            }
            else {
                special += "pch3";
                description += "VelnotoAxisY_Z missing\r\n";
            }

            // Missing origin or X-axis components are flagged and then compared as 0, so they also
            // show up as moved.
            double or1 = 0.0;
            double or2 = 0.0;
            double or3 = 0.0;
            if (!mo.GetUserProperty("VelnotoOrigin_X", ref or1)) {
                special += "pch4";
                description += "VelnotoOrigin_X missing\r\n";
            }
            if (!mo.GetUserProperty("VelnotoOrigin_Y", ref or2)) {
                special += "pch5";
                description += "VelnotoOrigin_Y missing\r\n";
            }
            if (!mo.GetUserProperty("VelnotoOrigin_Z", ref or3)) {
                special += "pch6";
                description += "VelnotoOrigin_Z missing\r\n";
            }
            var original_origin = new Tekla.Structures.Geometry3d.Point(or1, or2, or3);
            double val = 0.0;
            double val1 = 0.0;
            double val2 = 0.0;
            if (!mo.GetUserProperty("VelnotoAxisX_X", ref val)) {
                special += "pch7";
                description += "VelnotoAxisX_X missing\r\n";
            }
            if (!mo.GetUserProperty("VelnotoAxisX_Y", ref val1)) {
                special += "pch8";
                description += "VelnotoAxisX_Y missing\r\n";
            }
            if (!mo.GetUserProperty("VelnotoAxisX_Z", ref val2)) {
                special += "pch9";
                description += "VelnotoAxisX_Z missing\r\n";
            }
            var original = new Tekla.Structures.Geometry3d.Vector(val, val1, val2);

            // The per-object offset loosens or tightens the axis and origin checks; for example,
            // with offset 1.0 a stamped 5999.5 against a live 6000.2 differs by 0.7 and matches.
            var maxOffset = NOT_EQUAL;
            mo.GetUserProperty("VelnotoMaxOffset", ref maxOffset);

            var check = true;
            if (!Equal(val, same.AxisX.X, maxOffset)) {
                special += same.AxisX.X;
                description += "VelnotoAxisX_X changed from " + val + " to " + same.AxisX.X + "\r\n";
            }
            if (check && !Equal(val1, same.AxisX.Y, maxOffset)) {
                special += same.AxisX.Y;
                description += "VelnotoAxisX_Y changed from " + val1 + " to " + same.AxisX.Y + "\r\n";
            }
            if (check && !Equal(val2, same.AxisX.Z, maxOffset)) {
                special += same.AxisX.Z;
                description += "VelnotoAxisX_Z changed from " + val2 + " to " + same.AxisX.Z + "\r\n";
            }

            if (checkOrigin) {
                if (check && !Equal(or1, same.Origin.X, maxOffset)) {
                    special += same.Origin.X;
                    description += "VelnotoOrigin_X changed from " + or1 + " to " + same.Origin.X + "\r\n";
                }
                if (check && !Equal(or2, same.Origin.Y, maxOffset)) {
                    special += same.Origin.Y;
                    description += "VelnotoOrigin_Y changed from " + or2 + " to " + same.Origin.Y + "\r\n";
                }
                if (check && !Equal(or3, same.Origin.Z, maxOffset)) {
                    special += same.Origin.Z;
                    description += "VelnotoOrigin_Z changed from " + or3 + " to " + same.Origin.Z + "\r\n";
                }
            }

            // The description always carries a header line, so callers must test slot 0, not slot
            // 1, to know whether anything moved.
            return new string[2] { special, "Object " + GetGUID(mo) + " was moved:\r\n" + description };
        }


        /// <summary>
        /// True when the part has a component named VelnotoConnection. With ignoreEnds the
        /// component must also have this part as its primary object, so connections where the part
        /// is only a secondary do not count. Returns false for anything that is not a Part.
        /// </summary>
        public static bool HasVelnotoConnection(Tekla.Structures.Model.ModelObject mo, bool ignoreEnds = true) {
            var part = mo as Tekla.Structures.Model.Part;
            if (part == null)
                return false;

            part.Select();

            foreach (var comp in part.GetComponents()) {
                var cc = (comp as Tekla.Structures.Model.ModelObject) as Tekla.Structures.Model.Connection;
                if (cc != null && cc.Name == "VelnotoConnection") {
                    if (ignoreEnds) {
                        if (cc.GetPrimaryObject().Identifier.Equals(mo.Identifier))
                            return true;
                    }
                    else
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same filter as HasVelnotoConnection, but collects every match. Returns null for
        /// non-parts and an empty list when nothing matches, so callers must handle both.
        /// </summary>
        public static List<Tekla.Structures.Model.Connection> GetVelnotoConnection(Tekla.Structures.Model.ModelObject mo, bool ignoreEnds = true) {
            var ret = new List<Tekla.Structures.Model.Connection>();

            var part = mo as Tekla.Structures.Model.Part;
            if (part == null)
                return null;

            part.Select();

            foreach (var comp in part.GetComponents()) {
                var cc = (comp as Tekla.Structures.Model.ModelObject) as Tekla.Structures.Model.Connection;
                if (cc != null && cc.Name == "VelnotoConnection") {
                    if (ignoreEnds) {
                        if (cc.GetPrimaryObject().Identifier.Equals(mo.Identifier))
                            ret.Add(cc);
                    }
                    else
                        ret.Add(cc);
                }
            }

            return ret;
        }


        /// <summary>
        /// Queues the edits that detach one end (start means end 1) of a beam from its Velnoto
        /// connection. If the opposite end has no live component and the part is not the primary of
        /// any Velnoto connection, the whole beam is unstamped first. Unless leaveforces is set,
        /// each force, moment, torsion and UDL value is restored from its orig backup. The job name
        /// is then restored or cleared, every per-end Velnoto attribute is cleared, and
        /// VelnotoReengineer is set to 0.
        /// </summary>
        public void RevertBeam(Tekla.Structures.Model.ModelObject mo, bool start, bool leaveforces) {
            string side;
            string dom;
            if (start) {
                side = "1";
                dom = String.Empty;
                // The opposite end's component decides whether the whole beam can be unstamped;
                // for end 1 that is Velnoto2CompGUID.
                mo.GetUserProperty("Velnoto2CompGUID", ref dom);
                if ((string.IsNullOrEmpty(dom) || GetComponent(dom) == null) && !HasVelnotoConnection(mo)) {
                    var part = mo as Tekla.Structures.Model.Part;
                    if (part != null) {
                        UnStampBeam(part);
                        ClearStringUDA(mo, "VelnotoEnvironment");
                    }
                }
            }
            else {
                side = "2";
                dom = String.Empty;
                mo.GetUserProperty("Velnoto1CompGUID", ref dom);
                // End 2 applies the same rule, reading Velnoto1CompGUID.
                if (string.IsNullOrEmpty(dom) || GetComponent(dom) == null) {
                    if (!HasVelnotoConnection(mo)) {
                        var part = mo as Tekla.Structures.Model.Part;
                        if (part != null) {
                            UnStampBeam(part);
                            ClearStringUDA(mo, "VelnotoEnvironment");
                        }
                    }
                }
            }

            // The connection code and session id of this end are cleared whatever happens with the
            // forces.
            ClearStringUDA(mo, String.Format("CONN_CODE_END{0}", side));
            ClearIntUDA(mo, String.Format("Velnoto{0}SessionId", side));

            if (!leaveforces) {

                // The backup is read into Int32.MinValue, so both a missing backup and a stored 0
                // mean 'no original force', and the live value is cleared instead of restored.
                // Example: backup 45.5 restores shear to 45.5; backup 0 clears it. The backup
                // attribute itself is cleared in every case.
                double origValue = Int32.MinValue;
                var pro = String.Format("Velnoto{0}origVShear", side);
                if (mo.GetUserProperty(pro, ref origValue)) {
                    if (origValue == Int32.MinValue || origValue == 0)
                        ClearDoubleUDA(mo, "shear" + side);
                    else
                        SetUDA(mo, "shear" + side, origValue);
                }
                ClearDoubleUDA(mo, pro);

                origValue = Int32.MinValue;
                pro = String.Format("Velnoto{0}origHShear", side);
                if (mo.GetUserProperty(pro, ref origValue)) {
                    if (origValue == Int32.MinValue || origValue == 0)
                        ClearDoubleUDA(mo, "shearZ" + side);
                    else
                        SetUDA(mo, "shearZ" + side, origValue);
                }
                ClearDoubleUDA(mo, pro);

                origValue = Int32.MinValue;
                pro = String.Format("Velnoto{0}origAxialT", side);
                if (mo.GetUserProperty(pro, ref origValue)) {
                    if (origValue == Int32.MinValue || origValue == 0)
                        ClearDoubleUDA(mo, "axial" + side);
                    else
                        SetUDA(mo, "axial" + side, origValue);
                }
                ClearDoubleUDA(mo, pro);

                origValue = Int32.MinValue;
                pro = String.Format("Velnoto{0}origAxialC", side);
                if (mo.GetUserProperty(pro, ref origValue)) {
                    if (origValue == Int32.MinValue || origValue == 0)
                        ClearDoubleUDA(mo, "axialcomp" + side);
                    else
                        SetUDA(mo, "axialcomp" + side, origValue);
                }
                ClearDoubleUDA(mo, pro);

                origValue = Int32.MinValue;
                pro = String.Format("Velnoto{0}origXXMoment", side);
                if (mo.GetUserProperty(pro, ref origValue)) {
                    if (origValue == Int32.MinValue || origValue == 0)
                        ClearDoubleUDA(mo, "moment" + side);
                    else
                        SetUDA(mo, "moment" + side, origValue);
                }
                ClearDoubleUDA(mo, pro);

                origValue = Int32.MinValue;
                pro = String.Format("Velnoto{0}origYYMoment", side);
                if (mo.GetUserProperty(pro, ref origValue)) {
                    if (origValue == Int32.MinValue || origValue == 0)
                        ClearDoubleUDA(mo, "momentY" + side);
                    else
                        SetUDA(mo, "momentY" + side, origValue);
                }
                ClearDoubleUDA(mo, pro);

                origValue = Int32.MinValue;
                pro = String.Format("Velnoto{0}origTorsion", side);
                if (mo.GetUserProperty(pro, ref origValue)) {
                    if (origValue == Int32.MinValue || origValue == 0)
                        ClearDoubleUDA(mo, "torsion" + side);
                    else
                        SetUDA(mo, "torsion" + side, origValue);
                }
                ClearDoubleUDA(mo, pro);

                origValue = Int32.MinValue;
                pro = String.Format("Velnoto{0}origUDL", side);
                if (mo.GetUserProperty(pro, ref origValue)) {
                    string udlCode = string.Empty;
                    mo.GetUserProperty("UDL_CODE_VALUE" + side, ref udlCode);

                    double nonBlockingVar = 0.0;
                    // The UDL is restored only when the current code text parses as a number with
                    // the current culture, so a non-numeric code is left as it is. A zero or
                    // sentinel backup writes an empty string.
                    if (double.TryParse(udlCode, out nonBlockingVar)) {
                        string setto = String.Empty;
                        if (origValue != Int32.MinValue && origValue != 0)
                            setto = origValue.ToString();
                        SetUDA(mo, String.Format("UDL_CODE_VALUE{0}", side), setto);
                    }
                }
                ClearDoubleUDA(mo, pro);
            }

            dom = String.Empty;
            // Without a job id, the job name is cleared. With one, an empty job name is refilled
            // from VelnotoPrevJobName when that is set. Both previous-preference attributes are
            // cleared afterwards either way.
            if (!mo.GetUserProperty(String.Format("VelnotoJobId{0}", side), ref dom) || String.IsNullOrEmpty(dom))
                ClearStringUDA(mo, String.Format("VelnotoJobName{0}", side));
            else {
                string jobName = string.Empty;
                mo.GetUserProperty(String.Format("VelnotoJobName{0}", side), ref jobName);
                if (String.IsNullOrEmpty(jobName)) {
                    string prevJobName = string.Empty;
                    mo.GetUserProperty(String.Format("VelnotoPrevJobName{0}", side), ref prevJobName);
                    if (!String.IsNullOrEmpty(prevJobName)) {
                        SetUDA(mo, String.Format("VelnotoJobName{0}", side), prevJobName);
                    }
                }
            }
            ClearIntUDA(mo, String.Format("VelnotoPrevPref{0}", side));
            ClearStringUDA(mo, String.Format("VelnotoPrevJobName{0}", side));

            ClearDoubleUDA(mo, String.Format("ADUtilityRatio{0}", side));
            ClearDoubleUDA(mo, String.Format("Velnoto{0}ADUtilityRati", side));

            Double ph1 = 0.0;
            string ph2 = string.Empty;
            // CONN_CAP_END may be stored as a double or as text, and each type that reads
            // successfully gets its own clear entry.
            if (mo.GetUserProperty(String.Format("CONN_CAP_END{0}", side), ref ph1))
                ClearDoubleUDA(mo, String.Format("CONN_CAP_END{0}", side));
            if (mo.GetUserProperty(String.Format("CONN_CAP_END{0}", side), ref ph2))
                ClearStringUDA(mo, String.Format("CONN_CAP_END{0}", side));
            ClearDoubleUDA(mo, String.Format("Velnoto{0}CONN_CAP_END", side));

            // These attributes link the end to its component and describe the chosen connection;
            // once they are cleared, the detectors treat the end as unconnected.
            ClearStringUDA(mo, String.Format("Velnoto{0}CompGUID", side));
            ClearStringUDA(mo, String.Format("Velnoto{0}Revised", side));
            ClearStringUDA(mo, String.Format("Velnoto{0}EstimatDet", side));

            ClearDoubleUDA(mo, String.Format("Velnoto{0}shear", side));
            ClearDoubleUDA(mo, String.Format("Velnoto{0}shearZ", side));
            ClearDoubleUDA(mo, String.Format("Velnoto{0}axial", side));
            ClearDoubleUDA(mo, String.Format("Velnoto{0}axialcomp", side));
            ClearDoubleUDA(mo, String.Format("Velnoto{0}moment", side));
            ClearDoubleUDA(mo, String.Format("Velnoto{0}momentY", side));
            ClearDoubleUDA(mo, String.Format("Velnoto{0}torsion", side));
            ClearDoubleUDA(mo, String.Format("Velnoto{0}udl", side));

            ClearStringUDA(mo, String.Format("VelnotoOrigGUID{0}", side));
            ClearIntUDA(mo, String.Format("VelnotoSecDoubler{0}", side));

            ClearIntUDA(mo, String.Format("Velnoto{0}SPSide", side));

            ClearStringUDA(mo, String.Format("VelnotoConnectionId{0}", side));
            ClearStringUDA(mo, String.Format("Velnoto{0}endSkewCut", side));
            ClearStringUDA(mo, String.Format("Velnoto{0}copeSkewCut", side));
            ClearStringUDA(mo, String.Format("Velnoto{0}connTypePref", side));

            ClearStringUDA(mo, String.Format("Velnoto{0}ConnTypeId", side));
            ClearStringUDA(mo, String.Format("Velnoto{0}GroupId", side));
            ClearStringUDA(mo, String.Format("Velnoto{0}ConnType", side));
            ClearStringUDA(mo, String.Format("Velnoto{0}NoDoubProf1", side));
            ClearDoubleUDA(mo, String.Format("Velnoto{0}NoDoubCap1", side));
            ClearStringUDA(mo, String.Format("Velnoto{0}NoDoubProf2", side));
            ClearDoubleUDA(mo, String.Format("Velnoto{0}NoDoubCap2", side));
            ClearStringUDA(mo, String.Format("Velnoto{0}NoDoColPrf1", side));
            ClearStringUDA(mo, String.Format("Velnoto{0}NoDoColPrf2", side));
            ClearStringUDA(mo, String.Format("Velnoto{0}NoDoColPrf3", side));
            ClearStringUDA(mo, String.Format("Velnoto{0}NoDoColPrf4", side));
            ClearStringUDA(mo, String.Format("Velnoto{0}NoDoColPrf5", side));
            ClearStringUDA(mo, String.Format("Velnoto{0}NoDoColPrf6", side));
            ClearIntUDA(mo, String.Format("Velnoto{0}MCStabilizer", side));
            ClearIntUDA(mo, String.Format("Velnoto{0}MCMoment", side));
            ClearIntUDA(mo, String.Format("Velnoto{0}MCStiffener", side));
            ClearIntUDA(mo, String.Format("Velnoto{0}MGStiffener", side));
            ClearIntUDA(mo, String.Format("Velnoto{0}MainDoubler", side));
            ClearIntUDA(mo, String.Format("Velnoto{0}SecDoubler", side));
            ClearIntUDA(mo, String.Format("Velnoto{0}decksupport", side));
            ClearIntUDA(mo, String.Format("Velnoto{0}QFiller", side));
            ClearIntUDA(mo, String.Format("Velnoto{0}PlateWasher", side));
            ClearIntUDA(mo, String.Format("Velnoto{0}FieldWeld", side));
            ClearIntUDA(mo, String.Format("Velnoto{0}GussetPlate", side));
            ClearIntUDA(mo, String.Format("Velnoto{0}Stiffeners", side));
            ClearIntUDA(mo, String.Format("Velnoto{0}Stabilizer", side));
            ClearIntUDA(mo, String.Format("Velnoto{0}JobId", side));

            ClearIntUDA(mo, String.Format("Velnoto{0}MC", side));

            ClearStringUDA(mo, String.Format("VelnotoSessionName{0}", side));
            ClearStringUDA(mo, String.Format("Velnoto{0}ConnectionUrl", side));

            // Re-engineering is set to 0 rather than cleared, so ForcesChanged later reads it as
            // 'off'.
            SetUDA(mo, String.Format("VelnotoReengineer{0}", side), 0);
        }

        /// <summary>
        /// Force-only subset of RevertBeam. It clears the connection code and, unless leaveforces
        /// is set, restores forces from their orig backups. The backups, the utility ratio and the
        /// capacity attributes are always cleared. Component links, job data and position stamps
        /// are left in place.
        /// </summary>
        public void RevertForces(Tekla.Structures.Model.ModelObject mo, bool start, bool leaveforces) {
            string side;
            string dom;
            if (start) {
                side = "1";
                dom = String.Empty;
            }
            else {
                side = "2";
                dom = String.Empty;
            }

            ClearStringUDA(mo, String.Format("CONN_CODE_END{0}", side));

            double origValue = Int32.MinValue;
            var pro = String.Format("Velnoto{0}origVShear", side);
            // With leaveforces set, the live force is kept but its backup is still cleared below,
            // so a later revert has nothing left to restore.
            if (!leaveforces && mo.GetUserProperty(pro, ref origValue)) {
                if (origValue == Int32.MinValue || origValue == 0)
                    ClearDoubleUDA(mo, "shear" + side);
                else
                    SetUDA(mo, "shear" + side, origValue);
            }
            ClearDoubleUDA(mo, pro);

            origValue = Int32.MinValue;
            pro = String.Format("Velnoto{0}origHShear", side);
            if (!leaveforces && mo.GetUserProperty(pro, ref origValue)) {
                if (origValue == Int32.MinValue || origValue == 0)
                    ClearDoubleUDA(mo, "shearZ" + side);
                else
                    SetUDA(mo, "shearZ" + side, origValue);
            }
            ClearDoubleUDA(mo, pro);

            origValue = Int32.MinValue;
            pro = String.Format("Velnoto{0}origAxialT", side);
            if (!leaveforces && mo.GetUserProperty(pro, ref origValue)) {
                if (origValue == Int32.MinValue || origValue == 0)
                    ClearDoubleUDA(mo, "axial" + side);
                else
                    SetUDA(mo, "axial" + side, origValue);
            }
            ClearDoubleUDA(mo, pro);

            origValue = Int32.MinValue;
            pro = String.Format("Velnoto{0}origAxialC", side);
            if (!leaveforces && mo.GetUserProperty(pro, ref origValue)) {
                if (origValue == Int32.MinValue || origValue == 0)
                    ClearDoubleUDA(mo, "axialcomp" + side);
                else
                    SetUDA(mo, "axialcomp" + side, origValue);
            }
            ClearDoubleUDA(mo, pro);

            origValue = Int32.MinValue;
            pro = String.Format("Velnoto{0}origXXMoment", side);
            if (!leaveforces && mo.GetUserProperty(pro, ref origValue)) {
                if (origValue == Int32.MinValue || origValue == 0)
                    ClearDoubleUDA(mo, "moment" + side);
                else
                    SetUDA(mo, "moment" + side, origValue);
            }
            ClearDoubleUDA(mo, pro);

            origValue = Int32.MinValue;
            pro = String.Format("Velnoto{0}origYYMoment", side);
            if (!leaveforces && mo.GetUserProperty(pro, ref origValue)) {
                if (origValue == Int32.MinValue || origValue == 0)
                    ClearDoubleUDA(mo, "momentY" + side);
                else
                    SetUDA(mo, "momentY" + side, origValue);
            }
            ClearDoubleUDA(mo, pro);

            origValue = Int32.MinValue;
            pro = String.Format("Velnoto{0}origTorsion", side);
            if (!leaveforces && mo.GetUserProperty(pro, ref origValue)) {
                if (origValue == Int32.MinValue || origValue == 0)
                    ClearDoubleUDA(mo, "torsion" + side);
                else
                    SetUDA(mo, "torsion" + side, origValue);
            }
            ClearDoubleUDA(mo, pro);

            origValue = Int32.MinValue;
            pro = String.Format("Velnoto{0}origUDL", side);
            if (!leaveforces && mo.GetUserProperty(pro, ref origValue)) {
                string udlCode = string.Empty;
                mo.GetUserProperty("UDL_CODE_VALUE" + side, ref udlCode);

                double nonBlockingVar = 0.0;
                if (double.TryParse(udlCode, out nonBlockingVar)) {
                    string setto = String.Empty;
                    if (origValue != Int32.MinValue && origValue != 0)
                        setto = origValue.ToString();
                    SetUDA(mo, String.Format("UDL_CODE_VALUE{0}", side), setto);
                }
            }
            ClearDoubleUDA(mo, pro);


            ClearDoubleUDA(mo, String.Format("ADUtilityRatio{0}", side));
            ClearDoubleUDA(mo, String.Format("Velnoto{0}ADUtilityRati", side));

            Double ph1 = 0.0;
            string ph2 = string.Empty;
            // Unlike in RevertBeam, the Velnoto-prefixed capacity stamp is cleared only when the
            // live capacity reads as the same type.
            if (mo.GetUserProperty(String.Format("CONN_CAP_END{0}", side), ref ph1)) {
                ClearDoubleUDA(mo, String.Format("CONN_CAP_END{0}", side));
                ClearDoubleUDA(mo, String.Format("Velnoto{0}CONN_CAP_END", side));
            }
            if (mo.GetUserProperty(String.Format("CONN_CAP_END{0}", side), ref ph2)) {
                ClearStringUDA(mo, String.Format("CONN_CAP_END{0}", side));
                ClearStringUDA(mo, String.Format("Velnoto{0}CONN_CAP_END", side));
            }
        }

        /// <summary>
        /// For each Velnoto connection on the part that carries a BaseCompGuid, looks up that base
        /// connection. When the base exists and is a different connection, this one is queued once
        /// in TorroVel.conntoDelete and its primary part is passed to CheckOtherRevised.
        /// </summary>
        public void RemoveBadConnections(Tekla.Structures.Model.Part mo) {

            foreach (var comp in mo.GetComponents()) {
                var thiscomp = (comp as Tekla.Structures.Model.ModelObject) as Tekla.Structures.Model.Connection;
                if (thiscomp != null && thiscomp.Name == "VelnotoConnection") {
                    var baseGUID = String.Empty;

                    if (thiscomp.GetUserProperty("BaseCompGuid", ref baseGUID)) {
                        baseGUID = baseGUID.ToUpperInvariant();

                        var conid = model.GetIdentifierByGUID(baseGUID);
                        // The as cast yields null unless the looked-up object is a connection, so
                        // only existing base connections are compared.
                        var conMod = model.SelectModelObject(conid) as Tekla.Structures.Model.Connection;

                        if (conMod != null && conMod.CompareTo(thiscomp) != 0) {
                            // Deduplicates by identifier, since the same connection can be reached
                            // through several parts.
                            if (TorroVel.conntoDelete.Where(x => (x as Tekla.Structures.Model.ModelObject).Identifier.Equals(thiscomp.Identifier)).FirstOrDefault() == null)
                                TorroVel.conntoDelete.Add(thiscomp);

                            var parent = thiscomp.GetPrimaryObject();
                            if (parent != null && parent.Select() && (parent is Tekla.Structures.Model.Part))
                                CheckOtherRevised(parent as Tekla.Structures.Model.Part);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears VelnotoSpandrelUsed and, when the beam carries no Velnoto connection matching
        /// either stamped end GUID, unstamps the beam. If any Velnoto connection on the beam
        /// matches neither end GUID, the method returns at once with nothing queued.
        /// </summary>
        public void RevertMainBeam(Tekla.Structures.Model.Part beam) {
            String Velnoto1CompGUID = String.Empty;
            if (beam.GetUserProperty("Velnoto1CompGUID", ref Velnoto1CompGUID))
                Velnoto1CompGUID.ToUpperInvariant();

            String Velnoto2CompGUID = String.Empty;
            if (beam.GetUserProperty("Velnoto2CompGUID", ref Velnoto2CompGUID))
                Velnoto2CompGUID.ToUpperInvariant();

            var comps = beam.GetComponents();
            bool foundComp = false;

            // foundComp becomes true as soon as one Velnoto connection matches an end GUID; the
            // loop keeps going so an unrelated Velnoto connection can still stop the whole revert.
            foreach (var comp in comps) {
                var thiscomp = (comp as Tekla.Structures.Model.ModelObject) as Tekla.Structures.Model.Connection;
                if (thiscomp != null && thiscomp.Name == "VelnotoConnection") {
                    var comphandle = GetGUID(thiscomp);
                    if (comphandle == Velnoto1CompGUID || comphandle == Velnoto2CompGUID)
                        foundComp = true;
                    else
                        return;
                }
            }

            ClearIntUDA(beam, "VelnotoSpandrelUsed");
            if (!foundComp) {
                UnStampBeam(beam);
            }
        }


        public static void CheckOtherRevised(Tekla.Structures.Model.Part mainBeam) {
            foreach (var und in mainBeam.GetComponents()) {
                var thiscomp = (und as Tekla.Structures.Model.ModelObject) as Tekla.Structures.Model.Connection;
                if (thiscomp != null && thiscomp.Name == "VelnotoConnection") {
                    if (GetGUID(thiscomp.GetPrimaryObject() as Tekla.Structures.Model.ModelObject) == GetGUID(mainBeam)) {
                        var revised = String.Empty;
                        if (thiscomp.GetUserProperty("VelnotoRevised", ref revised) && revised == "True")
                            return;
                    }
                }
            }
        }

        /// <summary>
        /// Queues clears for the usage flags, the profile, material and offset stamps, then removes
        /// the position stamps through UnStampPosition, which may also schedule moving the part
        /// back.
        /// </summary>
        public static void UnStampBeam(Tekla.Structures.Model.ModelObject part) {
            ClearIntUDA(part, "VelnotoSpandrelUsed");
            ClearIntUDA(part, "VelnotoConcToppUsed");
            ClearIntUDA(part, "VelnotoGalvanizedUsed");
            ClearIntUDA(part, "VelnotoExistingdUsed");

            ClearStringUDA(part, "VelnotoProfile");
            ClearStringUDA(part, "VelnotoMaterial");
            ClearDoubleUDA(part, "VelnotoMaxOffset");
            // Position is handled last so that UnStampPosition can still read the origin stamps
            // before they are cleared.
            UnStampPosition(part);
        }

        /// <summary>
        /// Before clearing the axis and origin stamps, decides whether to move the object back to
        /// its stamped origin. A part is not moved when VelnotoCurrGUID names another object, when
        /// one of its Velnoto connections is queued for deletion, or when an end connection type is
        /// a single-angle type mentioning a gusset. Non-parts are always candidates.
        /// </summary>
        public static void UnStampPosition(Tekla.Structures.Model.ModelObject mo) {
            var moveBack = true;
            if (mo is Tekla.Structures.Model.Part) {
                var part = mo as Tekla.Structures.Model.Part;
                var currGuid = String.Empty;

                var components = part.GetComponents();
                // A VelnotoCurrGUID that differs from the part's own GUID keeps the part where it
                // is, and the component scan is skipped.
                if (part.GetUserProperty("VelnotoCurrGUID", ref currGuid) && !String.IsNullOrEmpty(currGuid) && currGuid != GetGUID(part))
                    moveBack = false;
                else {
                    foreach (var comp in components) {
                        if (comp is Tekla.Structures.Model.Connection) {
                            var thisComp = comp as Tekla.Structures.Model.Connection;
                            if (thisComp.Name == "VelnotoConnection") {
                                // A connection already queued for deletion leaves the part in
                                // place; the first blocking reason found ends the scan.
                                if (TorroVel.conntoDelete.Where(p => (p as Tekla.Structures.Model.ModelObject).Identifier.Equals(thisComp.Identifier)).Count() > 0) {
                                    moveBack = false;
                                    break;
                                }

                                string connType = String.Empty;

                                thisComp.GetUserProperty("Velnoto1ConnType", ref connType);
                                if (!String.IsNullOrEmpty(connType)) {
                                    // StartsWith with ignoreCase true and Contains on the
                                    // upper-cased text make both tests ignore case; for example
                                    // 'single angle with Gusset' matches.
                                    if (connType.StartsWith("Single Angle", true, System.Globalization.CultureInfo.InvariantCulture)) {
                                        if (connType.ToUpper().Contains("GUSSET")) {
                                            moveBack = false;
                                            break;
                                        }
                                    }
                                }

                                thisComp.GetUserProperty("Velnoto2ConnType", ref connType);
                                if (!String.IsNullOrEmpty(connType)) {
                                    if (connType.StartsWith("Single Angle", true, System.Globalization.CultureInfo.InvariantCulture)) {
                                        if (connType.ToUpper().Contains("GUSSET")) {
                                            moveBack = false;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (moveBack) {
                var cor = mo.GetCoordinateSystem();

                var onex = 0.0;
                var oney = 0.0;
                var onez = 0.0;

                // The move is considered only when all three origin stamps exist.
                if (mo.GetUserProperty("VelnotoOrigin_X", ref onex) && mo.GetUserProperty("VelnotoOrigin_Y", ref oney) && mo.GetUserProperty("VelnotoOrigin_Z", ref onez)) {
                    var point = new Tekla.Structures.Geometry3d.Point(onex, oney, onez);
                    // Vector from the current origin to the stamped one; for example stamped
                    // (100,0,0) and current (100,0.3,0.3) give a length of about 0.42, below 0.5,
                    // so no move is queued.
                    var vec = new Tekla.Structures.Geometry3d.Vector(point - cor.Origin);
                    if (vec.GetLength() > 0.5) {
                        // The first request for a GUID wins; later requests for the same part in
                        // the same pass are ignored.
                        if (!TorroVel.beamsToMove.ContainsKey(mo.Identifier.GUID.ToString()))
                            TorroVel.beamsToMove.Add(mo.Identifier.GUID.ToString(), vec);
                    }
                }
            }

            // The stamps are cleared whether or not a move was queued.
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
        /// Queues clears for every string, integer and double attribute whose name starts with
        /// Velnoto, compared case-sensitively. Each kind is read separately into the same
        /// Hashtable, which is emptied between kinds. Attributes without the prefix, such as shear1
        /// or CONN_CODE_END1, are left alone.
        /// </summary>
        public static void CleanVelnotoObject(Tekla.Structures.Model.ModelObject obj) {
            Hashtable local = new Hashtable();
            obj.GetStringUserProperties(ref local);
            foreach (DictionaryEntry entry in local) {
                string key = (string)entry.Key;
                if (key.StartsWith("Velnoto", StringComparison.InvariantCulture))
                    ClearStringUDA(obj, key);
            }
            local.Clear();
            obj.GetIntegerUserProperties(ref local);
            foreach (DictionaryEntry entry in local) {
                string key = (string)entry.Key;
                if (key.StartsWith("Velnoto", StringComparison.InvariantCulture))
                    ClearIntUDA(obj, key);
            }
            local.Clear();
            obj.GetDoubleUserProperties(ref local);
            foreach (DictionaryEntry entry in local) {
                string key = (string)entry.Key;
                if (key.StartsWith("Velnoto", StringComparison.InvariantCulture))
                    ClearDoubleUDA(obj, key);
            }
        }

        /// <summary>
        /// Repairs or removes a part's end-to-component links. For each end with a stamped
        /// component GUID, a missing component with a positive end code leads to relinking through
        /// the connection nearest that end. A non-Velnoto nearest connection, no connection at all,
        /// or no end code reverts the end. A Velnoto connection without a matching original GUID
        /// leaves the link as it is. A component that exists but is not among the part's components
        /// also reverts the end. Non-parts are ignored.
        /// </summary>
        public void CleanVelnotoBeam(Tekla.Structures.Model.ModelObject mo, bool leaveforces = true) {
            if (mo is Tekla.Structures.Model.Part) {
                var part = mo as Tekla.Structures.Model.Part;
                // The component list is read once and reused for the nearest-connection searches
                // and the final check.
                var comps = part.GetComponents().Cast<Tekla.Structures.Model.ModelObject>().ToList();
                var compGuid = String.Empty;
                var comp2Guid = String.Empty;

                if (mo.GetUserProperty(String.Format("Velnoto1CompGUID"), ref compGuid)) {
                    if (GetComponent(compGuid) == null) {
                        int endnum = 0;
                        // END1_CODE above 0 is taken as the end still having a connection code; 0
                        // or a missing value leads straight to reverting the end.
                        part.GetReportProperty("END1_CODE", ref endnum);
                        if (endnum > 0) {

                            Tekla.Structures.Geometry3d.Point start = part.GetCoordinateSystem().Origin;
                            Tekla.Structures.Model.Connection closeComp = null;
                            // The start distance is larger than any model distance, so the first
                            // connection found always becomes the initial candidate.
                            double distance = 10000000000000;
                            foreach (Tekla.Structures.Model.ModelObject comp in comps) {
                                if (comp is Tekla.Structures.Model.Connection) {
                                    var otherComp = comp as Tekla.Structures.Model.Connection;
                                    if (otherComp != null) {
                                        var dist = Tekla.Structures.Geometry3d.Distance.PointToPoint(comp.GetCoordinateSystem().Origin, start);
                                        if (dist < distance) {
                                            distance = dist;
                                            closeComp = otherComp;
                                        }
                                    }
                                }
                            }

                            if (closeComp != null) {
                                // Only a Velnoto connection can take over the link; any other
                                // connection at that end reverts it.
                                if (closeComp.Name == "VelnotoConnection") {
                                    string origbase = string.Empty;
                                    part.GetUserProperty(String.Format("VelnotoOrigGUID1"), ref origbase);
                                    origbase = origbase.ToUpperInvariant();
                                    string orig = string.Empty;
                                    int i = 0;
                                    bool wasFound = false;
                                    // Walks Velnoto0OrigGUID, Velnoto1OrigGUID and so on until the
                                    // first missing index, comparing each with the part's
                                    // VelnotoOrigGUID1 without regard to case; a match relinks end
                                    // 1 to this connection.
                                    while (closeComp.GetUserProperty(String.Format("Velnoto{0}OrigGUID", i), ref orig)) {
                                        orig = orig.ToUpperInvariant();
                                        if (origbase == orig) {
                                            compGuid = GetGUID(closeComp);
                                            ModelHandler.SetUDA(mo, "Velnoto1CompGUID", compGuid);
                                            wasFound = true;
                                            break;
                                        }
                                        i++;
                                    }
                                }
                                else {
                                    ModelHandler.ClearStringUDA(mo, "Velnoto1CompGUID");
                                    compGuid = String.Empty;
                                    RevertBeam(mo, true, leaveforces);
                                }
                            }
                            else {
                                ModelHandler.ClearStringUDA(mo, "Velnoto1CompGUID");
                                compGuid = String.Empty;
                                RevertBeam(mo, true, leaveforces);
                            }
                        }
                        else {
                            ModelHandler.ClearStringUDA(mo, "Velnoto1CompGUID");
                            compGuid = String.Empty;
                            RevertBeam(mo, true, leaveforces);
                        }
                    }
                    else {
                        // The component still exists; the link is kept only if it is among this
                        // part's own components.
                        bool found = false;
                        foreach (Tekla.Structures.Model.ModelObject comp in comps) {
                            if (comp is Tekla.Structures.Model.Connection && GetGUID(comp) == compGuid) {
                                found = true;
                                break;
                            }
                        }
                        if (!found) {
                            ModelHandler.ClearStringUDA(mo, "Velnoto1CompGUID");
                            compGuid = String.Empty;
                            RevertBeam(mo, true, leaveforces);
                        }
                    }
                }


                comp2Guid = string.Empty;
                // End 2 repeats the same steps with END2_CODE, VelnotoOrigGUID2 and the end point
                // at origin plus the X axis.
                if (mo.GetUserProperty("Velnoto2CompGUID", ref comp2Guid)) {
                    if (GetComponent(comp2Guid) == null) {
                        int endnum = 0;
                        part.GetReportProperty("END2_CODE", ref endnum);
                        if (endnum > 0) {

                            // End 2 is located at the part's origin plus its X-axis vector.
                            Tekla.Structures.Geometry3d.Point end = part.GetCoordinateSystem().Origin + part.GetCoordinateSystem().AxisX;
                            Tekla.Structures.Model.Connection closeComp = null;
                            double distance = 10000000000000;
                            foreach (Tekla.Structures.Model.ModelObject comp in comps) {
                                if (comp is Tekla.Structures.Model.Connection) {
                                    var otherComp = comp as Tekla.Structures.Model.Connection;
                                    if (otherComp != null) {
                                        var dist = Tekla.Structures.Geometry3d.Distance.PointToPoint(comp.GetCoordinateSystem().Origin, end);
                                        if (dist < distance) {
                                            distance = dist;
                                            closeComp = otherComp;
                                        }
                                    }
                                }
                            }

                            if (closeComp != null) {
                                if (closeComp.Name == "VelnotoConnection") {
                                    string origbase = string.Empty;
                                    part.GetUserProperty(String.Format("VelnotoOrigGUID2"), ref origbase);
                                    origbase = origbase.ToUpperInvariant();
                                    string orig = string.Empty;
                                    int i = 0;
                                    bool wasFound = false;
                                    while (closeComp.GetUserProperty(String.Format("Velnoto{0}OrigGUID", i), ref orig)) {
                                        orig = orig.ToUpperInvariant();
                                        if (origbase == orig) {
                                            comp2Guid = GetGUID(closeComp);
                                            ModelHandler.SetUDA(mo, "Velnoto2CompGUID", comp2Guid);
                                            wasFound = true;
                                            break;
                                        }
                                        i++;
                                    }
                                }
                                else {
                                    ModelHandler.ClearStringUDA(mo, "Velnoto2CompGUID");
                                    comp2Guid = String.Empty;
                                    RevertBeam(mo, false, leaveforces);
                                }
                            }
                            else {
                                ModelHandler.ClearStringUDA(mo, "Velnoto2CompGUID");
                                comp2Guid = String.Empty;
                                RevertBeam(mo, false, leaveforces);
                            }
                        }
                        else {
                            ModelHandler.ClearStringUDA(mo, "Velnoto2CompGUID");
                            comp2Guid = String.Empty;
                            RevertBeam(mo, false, leaveforces);
                        }
                    }
                    else {
                        bool found = false;
                        foreach (Tekla.Structures.Model.ModelObject comp in comps) {
                            if (comp is Tekla.Structures.Model.Connection && GetGUID(comp) == comp2Guid) {
                                found = true;
                                break;
                            }
                        }
                        if (!found) {
                            ModelHandler.ClearStringUDA(mo, "Velnoto2CompGUID");
                            comp2Guid = String.Empty;
                            RevertBeam(mo, false, leaveforces);
                        }
                    }
                }


                // Any Velnoto connection other than the ones kept in compGuid and comp2Guid means
                // the beam is still used elsewhere.
                var hasOtherVelnotoConnection = false;
                foreach (Tekla.Structures.Model.ModelObject comp in comps) {
                    if (comp is Tekla.Structures.Model.Connection) {
                        var thiscompguid = GetGUID(comp);
                        if (thiscompguid != compGuid && thiscompguid != comp2Guid) {
                            var con = comp as Tekla.Structures.Model.Connection;
                            if (con != null && con.Name == "VelnotoConnection") {
                                hasOtherVelnotoConnection = true;
                                break;
                            }
                        }
                    }
                }

                if (!hasOtherVelnotoConnection) {
                    ModelHandler.ClearIntUDA(mo, "VelnotoSpandrelUsed");
                    ModelHandler.ClearIntUDA(mo, "VelnotoConcToppUsed");
                }

                // A surviving link keeps its GUID in compGuid or comp2Guid; the beam is fully
                // unstamped only when both are empty and no other Velnoto connection exists.
                if (compGuid == String.Empty && comp2Guid == String.Empty && !hasOtherVelnotoConnection)
                    UnStampBeam(mo);
            }
        }

        /// <summary>
        /// Returns the session id stamped for the given end, or 0 when it is missing; for example
        /// end 2 reads Velnoto2SessionId.
        /// </summary>
        public static int GetSession(Tekla.Structures.Model.ModelObject secbeam, int end) {
            var sessionId = 0;
            secbeam.GetUserProperty(String.Format(System.Globalization.CultureInfo.InvariantCulture, "Velnoto{0}SessionId", end), ref sessionId);
            return sessionId;
        }


        /// <summary>
        /// No UDA is written here. Each call wraps the object GUID, attribute name, a type code and
        /// the value in a TorroVel.UDAmod and appends it to TorroVel.udaList unless an equal entry
        /// is already queued, where equality is whatever UDAmod defines. Repeated identical calls
        /// therefore queue one entry.
        /// </summary>
        public static void SetUDA(Tekla.Structures.Model.ModelObject mo, string name, int val) {
            TorroVel.UDAmod mod = new TorroVel.UDAmod(mo.Identifier.GUID.ToString(), name, 'i', val);
            if (!TorroVel.udaList.Contains(mod))
                TorroVel.udaList.Add(mod);
        }
        /// <summary>
        /// Double variant, queued with type code 'd'.
        /// </summary>
        public static void SetUDA(Tekla.Structures.Model.ModelObject mo, string name, double val) {
            TorroVel.UDAmod mod = new TorroVel.UDAmod(mo.Identifier.GUID.ToString(), name, 'd', val);
            if (!TorroVel.udaList.Contains(mod))
                TorroVel.udaList.Add(mod);
        }
        /// <summary>
        /// String variant, queued with type code 's'.
        /// </summary>
        public static void SetUDA(Tekla.Structures.Model.ModelObject mo, string name, string val) {
            TorroVel.UDAmod mod = new TorroVel.UDAmod(mo.Identifier.GUID.ToString(), name, 's', val);
            if (!TorroVel.udaList.Contains(mod))
                TorroVel.udaList.Add(mod);
        }
        /// <summary>
        /// Clearing is a queued write of Int32.MinValue with type 'i'. ClearDoubleUDA uses the same
        /// number as a double and ClearStringUDA the empty string. These are the values the revert
        /// methods here treat as 'no value'.
        /// </summary>
        public static void ClearIntUDA(Tekla.Structures.Model.ModelObject mo, string name) {
            TorroVel.UDAmod mod = new TorroVel.UDAmod(mo.Identifier.GUID.ToString(), name, 'i', Int32.MinValue);
            if (!TorroVel.udaList.Contains(mod))
                TorroVel.udaList.Add(mod);
        }

        public static void ClearDoubleUDA(Tekla.Structures.Model.ModelObject mo, string name) {
            // The double clear marker is Int32.MinValue, which is why RevertBeam compares restored
            // backups with Int32.MinValue.
            TorroVel.UDAmod mod = new TorroVel.UDAmod(mo.Identifier.GUID.ToString(), name, 'd', (double)Int32.MinValue);
            if (!TorroVel.udaList.Contains(mod))
                TorroVel.udaList.Add(mod);
        }
        public static void ClearStringUDA(Tekla.Structures.Model.ModelObject mo, string name) {
            TorroVel.UDAmod mod = new TorroVel.UDAmod(mo.Identifier.GUID.ToString(), name, 's', String.Empty);
            if (!TorroVel.udaList.Contains(mod))
                TorroVel.udaList.Add(mod);
        }

        /// <summary>
        /// Collects nested child components depth-first. It reads VelnotoCompChild1, 2, ... from
        /// the connection until the first missing index, adds each child that still resolves, and
        /// recurses into it. The Contains check before recursing prevents cycles, so with A listing
        /// B and B listing A, each is visited once.
        /// </summary>
        private void getChildrenComponents(string compGuid, HashSet<string> ChildrenComponents) {

            var mObj = GetModelObject(compGuid) as Tekla.Structures.Model.Connection;

            if (mObj != null) {
                // Child indexes start at 1, unlike the Velnoto{i}OrigGUID walk in
                // CleanVelnotoBeam, which starts at 0.
                int i = 1;
                string sGuid = string.Empty;
                while (mObj.GetUserProperty(string.Format("VelnotoCompChild{0}", i), ref sGuid)) {
                    // Children that no longer resolve are skipped but do not stop the loop; only a
                    // missing index ends it.
                    if (GetComponent(sGuid) != null && !ChildrenComponents.Contains(sGuid)) {
                        ChildrenComponents.Add(sGuid);
                        getChildrenComponents(sGuid, ChildrenComponents);
                    }
                    i++;
                }
            }
        }

        /// <summary>
        /// Queues the clears for an end marked as having no connection, then writes its forces back
        /// from the VelnotoNC backups. A zero or missing backup ends up as Int32.MinValue, the
        /// clear marker, so the live force is cleared. Any other backup value is written back as
        /// the live force, and the backup attribute is cleared in every case.
        /// </summary>
        public void RevertNoConnectionBeam(Tekla.Structures.Model.ModelObject mo, int endnum) {

            // Both the Velnoto{n}SessionId and VelnotoSessionId{n} forms are cleared, so either
            // naming is removed.
            ClearIntUDA(mo, String.Format("Velnoto{0}SessionId", endnum));
            ClearStringUDA(mo, String.Format("VelnotoNoConnect{0}", endnum));
            ClearIntUDA(mo, String.Format("VelnotoNoConnectId{0}", endnum));
            ClearStringUDA(mo, String.Format("VelnotoNoConnect{0}Txt", endnum));
            ClearStringUDA(mo, String.Format("VelnotoFraming{0}", endnum));
            ClearStringUDA(mo, String.Format("VelnotoMainGUID{0}", endnum));

            ClearIntUDA(mo, String.Format("VelnotoSessionId{0}", endnum));
            ClearStringUDA(mo, String.Format("VelnotoSessionName{0}", endnum));

            ClearStringUDA(mo, String.Format("VelnotoNoConnCat{0}", endnum));
            ClearStringUDA(mo, String.Format("Velnoto{0}NoCompGUID", endnum));

            // value starts at the sentinel so a missing backup writes the clear marker instead of
            // 0.
            double value = Int32.MinValue;
            string propname = String.Format("VelnotoNCshear{0}", endnum);
            mo.GetUserProperty(propname, ref value);
            if (value == -(double)Int32.MinValue || value == 0)
                value = Int32.MinValue;
            ClearDoubleUDA(mo, propname);
            // Unlike RevertBeam, the live force is always written, with either the backup value or
            // the clear marker.
            SetUDA(mo, String.Format("shear{0}", endnum), value);

            value = Int32.MinValue;
            propname = String.Format("VelnotoNCshearZ{0}", endnum);
            mo.GetUserProperty(propname, ref value);
            if (value == -(double)Int32.MinValue || value == 0)
                value = Int32.MinValue;
            ClearDoubleUDA(mo, propname);
            SetUDA(mo, String.Format("shearZ{0}", endnum), value);

            value = Int32.MinValue;
            propname = String.Format("VelnotoNCaxialT{0}", endnum);
            mo.GetUserProperty(propname, ref value);
            if (value == -(double)Int32.MinValue || value == 0)
                value = Int32.MinValue;
            ClearDoubleUDA(mo, propname);
            SetUDA(mo, String.Format("axial{0}", endnum), value);

            value = Int32.MinValue;
            propname = String.Format("VelnotoNCaxialC{0}", endnum);
            mo.GetUserProperty(propname, ref value);
            if (value == -(double)Int32.MinValue || value == 0)
                value = Int32.MinValue;
            ClearDoubleUDA(mo, propname);
            SetUDA(mo, String.Format("axialcomp{0}", endnum), value);

            value = Int32.MinValue;
            propname = String.Format("VelnotoNCMomentXX{0}", endnum);
            mo.GetUserProperty(propname, ref value);
            if (value == -(double)Int32.MinValue || value == 0)
                value = Int32.MinValue;
            ClearDoubleUDA(mo, propname);
            SetUDA(mo, String.Format("moment{0}", endnum), value);

            value = Int32.MinValue;
            propname = String.Format("VelnotoNCMomentYY{0}", endnum);
            mo.GetUserProperty(propname, ref value);
            if (value == -(double)Int32.MinValue || value == 0)
                value = Int32.MinValue;
            ClearDoubleUDA(mo, propname);
            SetUDA(mo, String.Format("momentY{0}", endnum), value);

            value = Int32.MinValue;
            propname = String.Format("VelnotoNCTorsion{0}", endnum);
            mo.GetUserProperty(propname, ref value);
            if (value == -(double)Int32.MinValue || value == 0)
                value = Int32.MinValue;
            ClearDoubleUDA(mo, propname);
            SetUDA(mo, String.Format("torsion{0}", endnum), value);
        }

        /// <summary>
        /// Fills ChildrenComponents with the semicolon-separated GUIDs in the connection's
        /// VelnotoSharedChild, dropping empty entries. The array stays as passed when the attribute
        /// is missing or the connection does not resolve. When the connection names a
        /// VelnotoSharedParent that still resolves, this also queues removing this GUID from the
        /// parent's shared-child list, so callers change the parent just by gathering.
        /// </summary>
        public static void getSharedComponents(string compGuid, ref string[] ChildrenComponents) {

            var mObj = GetModelObject(compGuid) as Tekla.Structures.Model.Connection;

            if (mObj != null) {
                string sSharedChild = string.Empty;
                if (mObj.GetUserProperty("VelnotoSharedChild", ref sSharedChild)) {
                    ChildrenComponents = sSharedChild.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                }
                string sSharedParent = string.Empty;
                if (mObj.GetUserProperty("VelnotoSharedParent", ref sSharedParent)) {
                    var parenComp = GetModelObject(sSharedParent) as Tekla.Structures.Model.Connection;
                    if (parenComp != null) {
                        sSharedChild = string.Empty;
                        if (parenComp.GetUserProperty("VelnotoSharedChild", ref sSharedChild)) {
                            if (sSharedChild.Contains(compGuid)) {

                                // Example: a parent list 'A;B;C;' with compGuid 'B' becomes
                                // 'A;C;'. Only an occurrence followed by a semicolon is removed,
                                // so a final entry without one stays.
                                var after = sSharedChild.Replace(compGuid + ";", string.Empty);
                                SetUDA(parenComp, "VelnotoSharedChild", after);
                            }
                        }
                    }
                }
            }
        }
    }
}
