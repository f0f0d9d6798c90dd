/*
 * Reads the session JSON file named by Filename and turns each session in it into connection
 * components in the open Tekla model; the async operation is used only to receive progress
 * reports. For each session the desktop listener is paused, and the session's part lists are
 * cross-linked through ReplaceObject so that connections carry their nested plates, welds and
 * bolts. Then one VelnotoConnection component is inserted or modified per JSON component, after
 * its beams, earlier connections and bolt catalog entries pass their checks. Errors go to the
 * per-session Log.Instance; once that log is closed, its Error rows are read back, the affected
 * components are deleted and the messages are gathered in VelnotoErrors. Each session ends by
 * updating project-info counters, deleting superseded components, committing and resuming the
 * listener with the GUIDs in lComponentList. The static lists, counters, Progress and Finished are
 * shared state that stays readable after the call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Tekla.Structures;
using Tekla.Structures.Model;
using Tekla.Structures.Model.History;

namespace Velnoto
{
    public partial class Velnoto
    {
        /// <summary>
        /// Runs the whole import on the calling thread and uses async only to pass progress values
        /// to NotifyProgress. An early return for a missing file name, an unreachable model, an
        /// unreadable file, a failed listener connection or a failed pause leaves the lists created
        /// below as far as they had been filled at that moment.
        /// </summary>
        private static void Connect(System.ComponentModel.AsyncOperation async)
        {
            // If an error occured the id is added in VelnotoNoCon list
            VelnotoNoCon = new List<string>();
            // List of ids that are being added by the current session over an existing connection.
            VelnotoConnNew = new List<string>();
            // List of ids that have been modified by the current session over an existing connection
            VelnotoConnMod = new List<string>();
            // List of ids that have been modified by the current session because they were reinserted
            VelnotoConnModAlias = new List<string>();
            // List of error to show to user at the end of the proccess
            VelnotoErrors = new List<string>();
            // List of parts which could not be identified
            VelnotoUnidentifiedParts = new List<Tuple<int, string, string, string>>();
            // hashset to store main beams
            mainBeams = new HashSet<string>();

            // No connections, new connects, modified connection, modified new connections, and error lists are being created.
            logger.Log("Connect: Started Connect().");
            // Progress state is reset before any check, so a run that returns early still reports
            // zero rather than the figures of a previous run. lComponentList is renewed here
            // because it is handed to the listener at the end of each session.
            Finished = false;
            Progress = 0;
            lComponentList = new SortedSet<string>();
            NotifyProgress(async, Progress);

            // A missing file name ends the run after a log entry only, with no message box, unlike
            // the model and file errors below.
            if (string.IsNullOrEmpty(Filename))
            {
                logger.Log("Connect: qnt filename Missing!");
                return;
            }

            // GetConnectionStatus reports whether the Model API can reach a running model. Every
            // later model call depends on that, so the user is told and the run stops.
            if (!model.GetConnectionStatus())
            {
                logger.Log("Connect: Could not connect to Tekla model!");
                MessageBox.Show("Could not connect to Tekla model!\n\nIs the model open in Tekla?\nAre you running the proper version of Tekla?", "No Tekla model!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            StreamReader file;
            TextReader tr;
            json.JsonObject jIn;
            // reinsert is overwritten for each connection read. When a component is finished, it
            // holds the value of that component's last connection, and that value decides which
            // modified list the component's GUID joins.
            bool reinsert = false;
            try
            {
                // SetExplodeSubMacro sits inside the try, so any exception from it is reported to
                // the user as a file error, the same as a failure to open or parse the file.
                SetExplodeSubMacro();
                logger.Log(string.Format(CultureInfo.InvariantCulture, "Connect: Opening file: {0}", Filename));
                // The reader stays open through the session loop and is closed after the first
                // session's components have been processed.
                file = new StreamReader(Filename);
                tr = file;
                // ReadObject parses the whole file into one JSON object through the TextReader
                // reference. Any exception raised while reading is shown to the user by the catch
                // below, and the run stops.
                jIn = json.JsonObject.ReadObject(ref tr);
            }
            catch (Exception e)
            {
                logger.Log(string.Format(CultureInfo.InvariantCulture, "Connect: Exception thrown while trying to read qnt file: {0}", e.Message));
                MessageBox.Show("Error opening qnt file. Error: " + e.Message, "File error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Backwards compatible with old data json object.
            List<json.JsonNamedValue> backendSessions;
            {
                // Newer files list their sessions under BackendSessions, while older files hold
                // one session's keys directly at the root. In the older case each root item is
                // copied into a single wrapper named sess, so the loop below sees one session in
                // the same shape either way.
                json.JsonNamedValue bEn = jIn.GetNamedValue("BackendSessions");
                if (bEn != null)
                {
                    backendSessions = bEn.GetObjectList();
                }
                else
                {
                    backendSessions = new List<json.JsonNamedValue>();
                    json.JsonNamedValue retValS = new json.JsonNamedValue("sess", new json.JsonObject(), json.JValueType.jobject);
                    foreach (json.JsonNamedValue val in jIn.lItems)
                    {
                        // Name, value and type are copied as they are, so a root item such as
                        // Components keeps its name and content inside the wrapper.
                        retValS.AddNamedValue(val.sName, val.GetObject(), val.Type);
                    }

                    backendSessions.Add(retValS);
                }
            }

            // Guards against GetObjectList yielding null for a BackendSessions entry that holds no
            // object list; in that case no session is processed and nothing further happens.
            if (backendSessions != null)
            {
                // Each session is processed to completion, including commit and listener resume,
                // before the next one starts. A return inside this loop also skips every session
                // not yet processed.
                foreach (json.JsonNamedValue jsess in backendSessions)
                {
                    // The model's current modification stamp is read before anything in this
                    // session changes, and its server and local parts are passed to PauseListener.
                    ModificationStamp ms = ModelHistory.GetCurrentModificationStamp();
                    logger.Log("Connect: Trying to pause listener.");
                    ListenerHandler handler;
                    try
                    {
                        // A new ListenerHandler is made for every session. If it cannot be
                        // created, the exception details are logged, a message box is shown and
                        // the whole run stops.
                        handler = new ListenerHandler(logger);
                    }
                    catch (Exception e)
                    {
                        logger.Log(string.Format(CultureInfo.InvariantCulture, "ListenerHandler: Exception thrown while connecting to pipe: {0}", e.Message));
                        logger.Log(string.Format(CultureInfo.InvariantCulture, "ListenerHandler: Exception Stack trace: {0}, TargetSite: {1}", e.StackTrace, e.TargetSite.Name));
                        if (e.InnerException != null)
                        {
                            logger.Log(string.Format(CultureInfo.InvariantCulture, "ListenerHandler: InnerException: {0}", e.InnerException.Message));
                        }
                        System.Windows.Forms.MessageBox.Show("Could not connect to Velnoto Desktop Listener : " + e.Message, "Security Issue", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                        return;
                    }
                    // If pausing fails, the run stops after a log entry only. No component of this
                    // session has been created at that point.
                    if (!handler.PauseListener(ms.ServerStamp, ms.LocalStamp, 0))
                    {
                        logger.Log("Connect: Couldn't pause listener! Exiting.");
                        return;
                    }
                    // The session is wrapped in a fresh JsonObject, and every lookup by key below,
                    // from UnidentifiedParts and Session to Components and the part lists, is made
                    // on this wrapper.
                    json.JsonObject currObj = new json.JsonObject();
                    currObj.Add(jsess);

                    // Err info
                    var currSeldParts = currObj.GetList("UnidentifiedParts");
                    if (currSeldParts != null)
                    {
                        foreach (var currSel in currSeldParts)
                        {
                            // Missing keys fall back to -1 for the id and to empty strings for the
                            // rest. The list was created once at the start of the run, so entries
                            // from all sessions accumulate in it.
                            int id = currSel.GetInt("id", -1);
                            string strGuid = currSel.GetString("part_guid", "");
                            string strType = currSel.GetString("part_name", "");
                            string strProf = currSel.GetString("part_profile", "");
                            VelnotoUnidentifiedParts.Add(new Tuple<int, string, string, string>(id, strGuid, strType, strProf));
                        }
                    }

                    // Session Info
                    json.JsonNamedValue sessionInfo = currObj.GetNamedValue("Session");
                    // Session fields fall back to -1, or to an empty title, when absent. The id,
                    // title and three code values are copied onto every component below as
                    // attributes, so a missing code shows up there as -1.
                    int sessionId = sessionInfo.GetInt("id", -1);
                    string sessionName = sessionInfo.GetString("title", "");
                    int nycCode = sessionInfo.GetInt("nyc_code_4", -1);
                    int aiscCode = sessionInfo.GetInt("aisc15_B39c_code", -1);
                    double bcAxial = sessionInfo.GetDouble("beam_column_axial_percent_axial", -1);
                    // The extraction time is read from the session value itself rather than from
                    // the Session object, and it is used only when inserting the independent
                    // no-connections.
                    string extractTime = jsess.GetString("date_time_stamp", "");
                    // Independent connections are inserted as no-connections.
                    List<json.JsonNamedValue> independentConnections = currObj.GetList("NoConnect");
                    // Get components list from json
                    int jobId = sessionInfo.GetInt("job_id");
                    // Without a Components entry, the whole component stage is skipped. Only the
                    // independent no-connections, the log read-back, registration and the commit
                    // run for this session.
                    json.JsonNamedValue componentsValue = currObj.GetNamedValue("Components");
                    if (componentsValue != null)
                    {
                        List<json.JsonNamedValue> components = componentsValue.GetObjectList();
                        json.JsonNamedValue beamsObj = currObj.GetNamedValue("Beams");
                        foreach (json.JsonNamedValue component in components)
                        {
                            // Main beam GUIDs are gathered as read, without upper-casing, into
                            // mainBeams, which was created once for the run and so spans every
                            // session.
                            string main_guid = component.GetString("main_guid");
                            mainBeams.Add(main_guid);
                        }
                        // The work plane is switched here and switched back by SetOriginalPlane
                        // after the component loop, so all geometry work on components happens
                        // under the plane set here.
                        SetGlobalPlane(model);

                        // The mapped file is named after the session, for example Velnoto42 for
                        // session id 42. It is reset before each component, read after that
                        // component is inserted or modified, and disposed once all components are
                        // done.
                        memMappedFile = new MemMappedFile("Velnoto" + sessionId);

                        // Create lists
                        aLists = new AssemblyLists();

                        // Get json lists
                        List<json.JsonNamedValue> beamPreps = currObj.GetList("BeamPreps");
                        // Each of these lists is null-checked before use, so a session without one
                        // of these keys just skips the resolution steps that need it.
                        List<json.JsonNamedValue> hssBeamPreps = currObj.GetList("HSSBeamPreps");
                        List<json.JsonNamedValue> angleBeamPreps = currObj.GetList("AngleBeamPreps");
                        List<json.JsonNamedValue> directWelds = currObj.GetList("DirectWelds");
                        List<json.JsonNamedValue> doublers = currObj.GetList("Doublers");
                        List<json.JsonNamedValue> stiffeners = currObj.GetList("Stiffeners");
                        List<json.JsonNamedValue> stiffenerGroups = currObj.GetList("StiffenerGroups");
                        List<json.JsonNamedValue> welds = currObj.GetList("Welds");
                        List<json.JsonNamedValue> bolts = currObj.GetList("Bolts");
                        List<json.JsonNamedValue> boltArrangements = currObj.GetList("BoltsArrangements");
                        List<json.JsonNamedValue> clippings = currObj.GetList("Clippings");
                        List<json.JsonNamedValue> shearPlates = currObj.GetList("ShearPlates");
                        List<json.JsonNamedValue> knifePlates = currObj.GetList("KnifePlates");
                        List<json.JsonNamedValue> gussetPlates = currObj.GetList("GussetPlates");
                        List<json.JsonNamedValue> angles = currObj.GetList("Angles");
                        List<json.JsonNamedValue> angleGroups = currObj.GetList("AngleGroups");
                        List<json.JsonNamedValue> clawAngleGroups = currObj.GetList("ClawAnglesGroups");
                        List<json.JsonNamedValue> endPlates = currObj.GetList("EndPlates");
                        List<json.JsonNamedValue> sidePlates = currObj.GetList("SidePlates");
                        List<json.JsonNamedValue> sidePlateGroups = currObj.GetList("SidePlatesGroups");
                        List<json.JsonNamedValue> fillerPlates = currObj.GetList("FillerPlates");
                        List<json.JsonNamedValue> contourPoints = currObj.GetList("ContourPoints");
                        List<json.JsonNamedValue> specialHoles = currObj.GetList("SpecialHolesAtRowColumn");
                        json.JsonNamedValue subConns = currObj.GetNamedValue("SubConnections");

                        // Sub Connections
                        List<json.JsonNamedValue> subConn = null;
                        // Sub-connections may be stored with an array under one name. The array is
                        // flattened so that each element becomes its own object entry carrying
                        // that same name; a name holding an array of two objects becomes two
                        // entries with that name. Gussets later find their sub-connections by
                        // matching this shared name.
                        if (subConns != null)
                        {
                            json.JsonObject subConnsNoArr = new json.JsonObject();
                            foreach (json.JsonNamedValue nameVal in subConns.GetObjectList())
                            {
                                if (nameVal.Type == json.JValueType.jarray)
                                {
                                    foreach (json.JsonValue item in nameVal.GetArrayList())
                                    {
                                        subConnsNoArr.Add(new json.JsonNamedValue(nameVal.sName, item.item, json.JValueType.jobject));
                                    }
                                }
                                else
                                {
                                    subConnsNoArr.Add(nameVal);
                                }
                            }
                            // The flattened object replaces the original value in place, so
                            // GetList reads every entry and the array form is no longer reachable
                            // through subConns.
                            subConns.jValue.item = subConnsNoArr;
                            subConn = subConns.GetList("SubConnections");
                        }
                        // Check if the plate contour stuff if available and get it.      
                        Dictionary<int, json.JsonObject> contourPointsGroups = new Dictionary<int, json.JsonObject>();
                        // Contour points are grouped by group_id into one JsonObject per group.
                        // Each group is later attached as contour to the angle, filler, side,
                        // knife or end plate whose contour_points_group_id matches it.
                        if (contourPoints != null)
                        {
                            foreach (var itm in contourPoints)
                            {
                                // ReplaceObject is used throughout with one pattern: a named key
                                // of the target is resolved against a source list. As the later
                                // reads of gusset_id, column_conn and bolt_arrangement_id show,
                                // the key afterwards holds the referenced entry, whose own nested
                                // fields can then be read. Here a point's clipping_id is resolved
                                // before grouping.
                                ReplaceObject(string.Empty, string.Empty, itm, Log.PartType.Unknown, clippings, "clipping_id", false, false);
                                // Organize the contour points by contour plate id
                                int groupId = itm.GetInt("group_id");
                                // The first point of a group creates its JsonObject, and later
                                // points with the same group_id are appended to it in file order.
                                if (!contourPointsGroups.ContainsKey(groupId))
                                {
                                    contourPointsGroups[groupId] = new json.JsonObject();
                                }
                                contourPointsGroups[groupId].Add(itm);
                            }
                        }
                        // Check if the gusset plate contour stuff if available and get it
                        List<json.JsonNamedValue> gussetPts = currObj.GetList("GussetPoints");
                        // Organize the gusset contour points by gusset id
                        Dictionary<int, json.JsonObject> gussetPtsGroups = new Dictionary<int, json.JsonObject>();
                        // Gusset contour points are grouped by group_id in the same way, but kept
                        // apart from the plate contours. They are attached only to gusset plates,
                        // and their resolution errors are logged under the gusset plate type.
                        if (gussetPts != null)
                        {
                            foreach (var itm in gussetPts)
                            {
                                ReplaceObject(string.Empty, string.Empty, itm, Log.PartType.GussetPlate, clippings, "clipping_id", false, false);
                                int groupId = itm.GetInt("group_id");
                                if (!gussetPtsGroups.ContainsKey(groupId))
                                {
                                    gussetPtsGroups[groupId] = new json.JsonObject();
                                }
                                gussetPtsGroups[groupId].Add(itm);
                            }
                        }
                        // Check if the weld group stuff is available
                        List<json.JsonNamedValue> weldGroups = currObj.GetList("WeldGroups");
                        // Organize the weld groups by weld group id
                        Dictionary<int, json.JsonObject> weldGroupsGroups = new Dictionary<int, json.JsonObject>();
                        // Weld groups are grouped by group_id after their weld_id is resolved. A
                        // gusset whose weld_group_id matches a group receives that group as
                        // weld_group.
                        if (weldGroups != null)
                        {
                            foreach (var itm in weldGroups)
                            {
                                ReplaceObject(string.Empty, string.Empty, itm, Log.PartType.GussetPlate, welds, "weld_id", false, false);
                                int groupId = itm.GetInt("group_id");
                                if (!weldGroupsGroups.ContainsKey(groupId))
                                {
                                    weldGroupsGroups[groupId] = new json.JsonObject();
                                }
                                weldGroupsGroups[groupId].Add(itm);
                            }
                        }
                        // Filler plates used in side plate confgiurations
                        List<json.JsonNamedValue> fPlates = currObj.GetList("FillerPlates");
                        // Side plate group filler config
                        Dictionary<int, json.JsonObject> sidePlateFillerGroupConfig = new Dictionary<int, json.JsonObject>();
                        // Angle group filler config
                        Dictionary<int, json.JsonObject> angleGroupFillerGroupConfig = new Dictionary<int, json.JsonObject>();
                        // A filler plate can be listed under a side plate group, a claw angle
                        // group, or both. Only ids above zero count as membership, so 0 or a
                        // negative id leaves the filler out of that grouping. Each grouping
                        // becomes one JsonObject per group id and is attached later as
                        // fillerPlates.
                        if (fPlates != null)
                        {
                            foreach (json.JsonNamedValue filler in fPlates)
                            {
                                int spGroupId = filler.GetInt("side_connection_plates_group_id");
                                if (spGroupId > 0)
                                {
                                    if (!sidePlateFillerGroupConfig.ContainsKey(spGroupId))
                                    {
                                        sidePlateFillerGroupConfig[spGroupId] = new json.JsonObject();
                                    }
                                    sidePlateFillerGroupConfig[spGroupId].Add(filler);
                                }
                                // The same filler is checked again under the claw angle key, so a
                                // filler with both ids set ends up in both dictionaries.
                                spGroupId = filler.GetInt("claw_angles_group_id");
                                if (spGroupId > 0)
                                {
                                    if (!angleGroupFillerGroupConfig.ContainsKey(spGroupId))
                                    {
                                        angleGroupFillerGroupConfig[spGroupId] = new json.JsonObject();
                                    }
                                    angleGroupFillerGroupConfig[spGroupId].Add(filler);
                                }
                            }
                        }
                        // Get the list of slots
                        List<json.JsonNamedValue> slots = currObj.GetList("Slots");
                        // Get the intial list of named bolt arrays
                        json.JsonNamedValue boltArrays = currObj.GetNamedValue("BoltArrays");
                        // Get the initial list of named bolted parts
                        json.JsonNamedValue boltedParts = currObj.GetNamedValue("BoltedParts");
                        // Get list of auxiliary beams
                        json.JsonNamedValue auxBeams = currObj.GetNamedValue("AuxBeams");
                        // Get bolt washer information
                        json.JsonNamedValue plateWashers = currObj.GetNamedValue("PlateWashers");

                        // Forces are flagged for insertion only when nomodel_forces_from is
                        // exactly Table or UDL, case-sensitive. Every other value, including a
                        // missing one, yields false. The flag is stored on each component as the
                        // string true or false.
                        string strNomodelInsertForces = sessionInfo.GetString("nomodel_forces_from");
                        string strLogInsertForces = "false";
                        if (strNomodelInsertForces == "Table" || strNomodelInsertForces == "UDL")
                        {
                            strLogInsertForces = "true";
                        }

                        // Each session writes its own log file, named from its id, and the shared
                        // Log.Instance is pointed at it before any error is written. The same file
                        // is closed after the components are processed and then read back to
                        // remove failed components.
                        LogFilename = GetLogFileName(sessionId.ToString(CultureInfo.InvariantCulture));
                        logger.Log(string.Format(CultureInfo.InvariantCulture, "Connect: LogFilename: {0}.", LogFilename));
                        Log.Instance.SetFilename(LogFilename);
                        Log.Instance.SessionId = sessionId;

                        logger.Log("Connect: Checking bolts.");
                        // The finder is built from the model's current bolt catalog, and it
                        // answers every bolt type check in this session.
                        BoltAssemblyFinder bFinder = new BoltAssemblyFinder(model);
                        // First we check the bolts which are Velnoto defined and do not miss aliases. If they are not in the catalog we get their bass files.
                        if (bolts != null && bolts.Count > 0)
                        {
                            foreach (json.JsonNamedValue boltGrp in bolts)
                            {
                                string strBoltType = boltGrp.GetString("bolts_type", "");
                                bool blMissingAlias = boltGrp.GetBool("is_missing_alias", false, 1);
                                // Only Q- prefixed types are fetched. Types flagged
                                // is_missing_alias are left to the per-component check below,
                                // which reports them as errors.
                                if (strBoltType.StartsWith("Q-") && !blMissingAlias && !bFinder.GetBoltType(strBoltType))
                                {
                                    // Get the bass file
                                    if (GetBassFile(strBoltType))
                                    {
                                        // Rebuilding the finder after a successful fetch makes the
                                        // imported type visible to every later GetBoltType check,
                                        // including the per-component ones.
                                        bFinder = new BoltAssemblyFinder(model);
                                    }
                                }
                            }
                            // Check if proper bolts are in catalog.
                            foreach (json.JsonNamedValue boltGrp in bolts)
                            {
                                // This pass covers every bolt group, whatever its prefix. Its
                                // return value is discarded; the hard failure for a missing type
                                // happens per component, where that component is skipped with an
                                // error.
                                bFinder.GetBoltType(boltGrp);
                            }
                        }
                        int history_stamp = sessionInfo.GetInt("local_history_stamp", -1);
                        int server_history_stamp = sessionInfo.GetInt("server_history_stamp", 0);
                        logger.Log("Connect: Getting ModificationStamps from model.");
                        ModificationStamp modStamp = new ModificationStamp(history_stamp, server_history_stamp);

                        logger.Log("Connect: GetModifiedObjects.");
                        logger.Log("Connect: Doing replacements.");
                        // This stage must finish before the component loop, because connections
                        // embed beam preps, plates and groups that must already hold their nested
                        // welds, bolts and arrangements. Within this stage, inner parts are
                        // resolved before the containers that embed them, for example stiffeners
                        // before stiffener groups and angles before angle groups.
                        try
                        {
                            // Do the replacing of guids to IDs. This does not need to be done for every part of the connection, only the parts that are referenced by other parts. This must be done before we process the connections because some connections make use of things like beam preps and they must already contain the final IDs when they are passed to the connection afterwards.
                            if (directWelds != null)
                            {
                                // Weld IDs are based on the value set by front end. Not part of beams.
                                foreach (json.JsonNamedValue dw in directWelds)
                                {
                                    // Each direct weld resolves both its top and its bottom weld
                                    // id. This must come before the beam preps, which embed direct
                                    // welds.
                                    ReplaceObject(string.Empty, string.Empty, dw, Log.PartType.DirectWeld, welds, "top_weld_id", false, false);
                                    ReplaceObject(string.Empty, string.Empty, dw, Log.PartType.DirectWeld, welds, "bottom_weld_id", false, false);
                                }
                            }
                            // Runs only when both lists exist. A beam prep resolves
                            // direct_weld_id_ against direct welds that already hold their welds.
                            if (beamPreps != null && directWelds != null)
                            {
                                // If a beam contains a direct weld we must update the direct weld ids.
                                foreach (json.JsonNamedValue bp in beamPreps)
                                {
                                    ReplaceObject(string.Empty, string.Empty, bp, Log.PartType.BeamPrep, directWelds, "direct_weld_id_", false, false);
                                }
                            }
                            if (beamPreps != null && slots != null)
                            {
                                // If a beam contains a lifting hole we must update the slots
                                foreach (json.JsonNamedValue bp in beamPreps)
                                {
                                    // Lifting holes in the web refer to slots through
                                    // lifting_hole_in_web_slots_id, which is resolved here against
                                    // the slots list.
                                    ReplaceObject(string.Empty, string.Empty, bp, Log.PartType.BeamPrep, slots, "lifting_hole_in_web_slots_id", false, false);
                                }
                            }
                            if (beamPreps != null && clippings != null)
                            {
                                // If a beam contains a clipping we must update the clippings
                                foreach (json.JsonNamedValue bp in beamPreps)
                                {
                                    // Each of the four flange corners of a prep, top or bottom and
                                    // right or left, can refer to its own clipping.
                                    ReplaceObject(string.Empty, string.Empty, bp, Log.PartType.BeamPrep, clippings, "top_right_flange_clipping_id", false, false);
                                    ReplaceObject(string.Empty, string.Empty, bp, Log.PartType.BeamPrep, clippings, "top_left_flange_clipping_id", false, false);
                                    ReplaceObject(string.Empty, string.Empty, bp, Log.PartType.BeamPrep, clippings, "bottom_right_flange_clipping_id", false, false);
                                    ReplaceObject(string.Empty, string.Empty, bp, Log.PartType.BeamPrep, clippings, "bottom_left_flange_clipping_id", false, false);
                                }
                            }
                            // Doubler Plates
                            if (doublers != null)
                            {
                                foreach (json.JsonNamedValue doubler in doublers)
                                {
                                    // Doublers resolve their web and flange weld ids before angle
                                    // groups, claw angle groups, shear plates and connections
                                    // embed them.
                                    ReplaceObject(string.Empty, string.Empty, doubler, Log.PartType.Doubler, welds, "web_weld_id_", false, false);
                                    ReplaceObject(string.Empty, string.Empty, doubler, Log.PartType.Doubler, welds, "flange_weld_id_", false, false);
                                    ReplaceObject(string.Empty, string.Empty, doubler, Log.PartType.Doubler, welds, "flange_top_weld_id_", false, false);
                                    ReplaceObject(string.Empty, string.Empty, doubler, Log.PartType.Doubler, welds, "flange_bottom_weld_id_", false, false);
                                }
                            }
                            // Stiffener Plates
                            if (stiffeners != null)
                            {
                                foreach (json.JsonNamedValue stiffener in stiffeners)
                                {
                                    // Stiffeners resolve their welds before the groups below embed
                                    // them, so an embedded stiffener carries its welds.
                                    ReplaceObject(string.Empty, string.Empty, stiffener, Log.PartType.Stiffener, welds, "web_weld_id", false, false);
                                    ReplaceObject(string.Empty, string.Empty, stiffener, Log.PartType.Stiffener, welds, "flange_weld_id", false, false);
                                }
                            }
                            // Stiffener Plate Groups
                            if (stiffenerGroups != null)
                            {
                                foreach (json.JsonNamedValue grp in stiffenerGroups)
                                {
                                    // A stiffener group refers to up to four stiffeners, through
                                    // slots 0 to 3, and each embedded stiffener already carries
                                    // its welds.
                                    ReplaceObject(string.Empty, string.Empty, grp, Log.PartType.StiffenerGroup, stiffeners, "stiffener_0_id", false, false);
                                    ReplaceObject(string.Empty, string.Empty, grp, Log.PartType.StiffenerGroup, stiffeners, "stiffener_1_id", false, false);
                                    ReplaceObject(string.Empty, string.Empty, grp, Log.PartType.StiffenerGroup, stiffeners, "stiffener_2_id", false, false);
                                    ReplaceObject(string.Empty, string.Empty, grp, Log.PartType.StiffenerGroup, stiffeners, "stiffener_3_id", false, false);
                                }
                            }
                            // Replace bolt arrangements special holes (by id only)
                            Dictionary<int, json.JsonObject> boltArrSpHoles = new Dictionary<int, json.JsonObject>();
                            // Special holes are grouped by their bolt_arrangements_id, with -1
                            // when the key is absent, after each hole's bolts_id has been
                            // resolved.
                            if (specialHoles != null)
                            {
                                foreach (json.JsonNamedValue spHole in specialHoles)
                                {
                                    ReplaceObject(string.Empty, string.Empty, spHole, Log.PartType.BoltArrangement, bolts, "bolts_id", false, false);

                                    // Holes without an arrangement id all fall into group -1,
                                    // which is attached only to an arrangement whose own id reads
                                    // as -1.
                                    int idGroup = spHole.GetInt("bolt_arrangements_id", -1);
                                    if (!boltArrSpHoles.ContainsKey(idGroup))
                                    {
                                        boltArrSpHoles[idGroup] = new json.JsonObject();
                                    }
                                    boltArrSpHoles[idGroup].Add(spHole);
                                }
                            }
                            if (boltArrangements != null)
                            {
                                foreach (json.JsonNamedValue boltArr in boltArrangements)
                                {
                                    ReplaceObject(string.Empty, string.Empty, boltArr, Log.PartType.BoltArrangement, bolts, "bolt_id", false, false);
                                    // An arrangement receives specialHoles when its id has a
                                    // group. The erection aid branch below is reached only when
                                    // the session has no special holes at all.
                                    if (boltArrSpHoles.Count > 0)
                                    {
                                        // Then we need to add the relevent special holes for each bolt arrangement
                                        int id = boltArr.GetInt("id", -1);
                                        if (boltArrSpHoles.ContainsKey(id))
                                        {
                                            // The hole group is added as a nested object, so the
                                            // arrangement, and every plate that later embeds it,
                                            // carries its holes.
                                            boltArr.AddNamedValue("specialHoles", boltArrSpHoles[id], json.JValueType.jobject);
                                        }
                                    }
                                    // If Special holes not available then we need to get a possible erection bolt arrangements
                                    else if (boltArr.GetInt("erection_aid_bolts_id", -1) != -1)
                                    {
                                        ReplaceObject(string.Empty, string.Empty, boltArr, Log.PartType.BoltArrangement, bolts, "erection_aid_bolts_id", false, false);
                                    }
                                }
                            }
                            if (angles != null)
                            {
                                foreach (json.JsonNamedValue angle in angles)
                                {
                                    // An angle resolves its main and secondary welds and takes its
                                    // contour group. Angles have to be complete here because the
                                    // angle groups and claw angle groups below embed them.
                                    ReplaceObject(string.Empty, string.Empty, angle, Log.PartType.Angle, welds, "main_weld_id", false, false);
                                    ReplaceObject(string.Empty, string.Empty, angle, Log.PartType.Angle, welds, "secondary_weld_id", false, false);
                                    ReplaceObject(string.Empty, string.Empty, angle, Log.PartType.Angle, welds, "secondary_weld_id", false, false);
                                    int angleId = angle.GetInt("contour_points_group_id", -1);
                                    if (contourPointsGroups.ContainsKey(angleId))
                                    {
                                        angle.AddNamedValue("contour", contourPointsGroups[angleId], json.JValueType.jobject);
                                    }
                                }
                            }
                            if (fillerPlates != null)
                            {
                                foreach (json.JsonNamedValue filler in fillerPlates)
                                {
                                    // Contour points are independent of wider groupings
                                    int grpId = filler.GetInt("contour_points_group_id", -1);
                                    if (contourPointsGroups.ContainsKey(grpId))
                                    {
                                        filler.AddNamedValue("contour", contourPointsGroups[grpId], json.JValueType.jobject);
                                    }
                                }
                            }
                            if (angleGroups != null)
                            {
                                foreach (json.JsonNamedValue angleGroup in angleGroups)
                                {
                                    // An angle group refers to up to four angles by position, and
                                    // it also embeds a secondary doubler when the session has
                                    // doublers.
                                    ReplaceObject(string.Empty, string.Empty, angleGroup, Log.PartType.AngleGroup, angles, "right_angle_id", false, false);
                                    ReplaceObject(string.Empty, string.Empty, angleGroup, Log.PartType.AngleGroup, angles, "left_angle_id", false, false);
                                    ReplaceObject(string.Empty, string.Empty, angleGroup, Log.PartType.AngleGroup, angles, "upper_angle_id", false, false);
                                    ReplaceObject(string.Empty, string.Empty, angleGroup, Log.PartType.AngleGroup, angles, "lower_angle_id", false, false);
                                    if (doublers != null)
                                    {
                                        ReplaceObject(string.Empty, string.Empty, angleGroup, Log.PartType.AngleGroup, doublers, "secondary_doubler_id", false, false);
                                    }
                                }
                            }
                            if (clawAngleGroups != null)
                            {
                                foreach (json.JsonNamedValue clawAngleGroup in clawAngleGroups)
                                {
                                    // Claw angle groups embed up to four angles and an optional
                                    // secondary doubler. When the group's id has fillers, they
                                    // also receive the fillerPlates configuration built earlier.
                                    ReplaceObject(string.Empty, string.Empty, clawAngleGroup, Log.PartType.ClawAnglesGroup, angles, "angle_id_1", false, false);
                                    ReplaceObject(string.Empty, string.Empty, clawAngleGroup, Log.PartType.ClawAnglesGroup, angles, "angle_id_2", false, false);
                                    ReplaceObject(string.Empty, string.Empty, clawAngleGroup, Log.PartType.ClawAnglesGroup, angles, "angle_id_3", false, false);
                                    ReplaceObject(string.Empty, string.Empty, clawAngleGroup, Log.PartType.ClawAnglesGroup, angles, "angle_id_4", false, false);
                                    if (doublers != null)
                                    {
                                        ReplaceObject(string.Empty, string.Empty, clawAngleGroup, Log.PartType.ClawAnglesGroup, doublers, "secondary_doubler_id", false, false);
                                    }
                                    if (fillerPlates != null)
                                    {
                                        int id = clawAngleGroup.GetInt("id", -1);
                                        // Add the filler configuration
                                        if (angleGroupFillerGroupConfig.ContainsKey(id))
                                        {
                                            clawAngleGroup.AddNamedValue("fillerPlates", angleGroupFillerGroupConfig[id], json.JValueType.jobject);
                                        }
                                    }
                                }
                            }
                            if (sidePlates != null)
                            {
                                foreach (json.JsonNamedValue sidePlate in sidePlates)
                                {
                                    // A side plate resolves its four welds, takes its contour and
                                    // embeds its two bolt arrangements, which already hold their
                                    // bolts and special holes.
                                    ReplaceObject(string.Empty, string.Empty, sidePlate, Log.PartType.SidePlate, welds, "secondary_flange_weld_id", false, false);
                                    ReplaceObject(string.Empty, string.Empty, sidePlate, Log.PartType.SidePlate, welds, "main_flange_weld_id", false, false);
                                    ReplaceObject(string.Empty, string.Empty, sidePlate, Log.PartType.SidePlate, welds, "secondary_web_weld_id", false, false);
                                    ReplaceObject(string.Empty, string.Empty, sidePlate, Log.PartType.SidePlate, welds, "main_web_weld_id", false, false);
                                    // Contour for side plates
                                    int spId = sidePlate.GetInt("contour_points_group_id", -1);
                                    if (contourPointsGroups.ContainsKey(spId))
                                    {
                                        sidePlate.AddNamedValue("contour", contourPointsGroups[spId], json.JValueType.jobject);
                                    }
                                    ReplaceObject(string.Empty, string.Empty, sidePlate, Log.PartType.SidePlate, boltArrangements, "secondary_left_side_bolt_arrangement_id", false, false);
                                    ReplaceObject(string.Empty, string.Empty, sidePlate, Log.PartType.SidePlate, boltArrangements, "main_left_side_bolt_arrangement_id", false, false);
                                }
                            }
                            if (sidePlateGroups != null)
                            {
                                foreach (json.JsonNamedValue spGroup in sidePlateGroups)
                                {
                                    // A side plate group resolves all nine of its plate slots
                                    // against the side plates list, so each slot embeds a side
                                    // plate that already carries its welds, contour and bolt
                                    // arrangements. Fillers are then attached by group id.
                                    ReplaceObject(string.Empty, string.Empty, spGroup, Log.PartType.SidePlateGroup, sidePlates, "top_flange_side_connection_plate_id", false, false);
                                    ReplaceObject(string.Empty, string.Empty, spGroup, Log.PartType.SidePlateGroup, sidePlates, "bottom_flange_side_connection_plate_id", false, false);
                                    ReplaceObject(string.Empty, string.Empty, spGroup, Log.PartType.SidePlateGroup, sidePlates, "near_web_side_connection_plate_id", false, false);
                                    ReplaceObject(string.Empty, string.Empty, spGroup, Log.PartType.SidePlateGroup, sidePlates, "far_web_side_connection_plate_id", false, false);
                                    ReplaceObject(string.Empty, string.Empty, spGroup, Log.PartType.SidePlateGroup, sidePlates, "top_flange_filler_plate_id", false, false);
                                    ReplaceObject(string.Empty, string.Empty, spGroup, Log.PartType.SidePlateGroup, sidePlates, "bottom_flange_filler_plate_id", false, false);
                                    ReplaceObject(string.Empty, string.Empty, spGroup, Log.PartType.SidePlateGroup, sidePlates, "near_web_filler_plate_id", false, false);
                                    ReplaceObject(string.Empty, string.Empty, spGroup, Log.PartType.SidePlateGroup, sidePlates, "far_web_filler_plate_id", false, false);
                                    ReplaceObject(string.Empty, string.Empty, spGroup, Log.PartType.SidePlateGroup, sidePlates, "top_deck_support_plate_id", false, false);
                                    if (fillerPlates != null)
                                    {
                                        int id = spGroup.GetInt("id", -1);
                                        // Add the filler configuration
                                        if (sidePlateFillerGroupConfig.ContainsKey(id))
                                        {
                                            spGroup.AddNamedValue("fillerPlates", sidePlateFillerGroupConfig[id], json.JValueType.jobject);
                                        }
                                    }
                                }
                            }
                            if (shearPlates != null)
                            {
                                foreach (json.JsonNamedValue shearPlate in shearPlates)
                                {
                                    // Shear plates resolve their arrangement, their bolts and
                                    // three weld ids, plus a doubler when doublers exist. This has
                                    // to come before the gusset step, where sub-connections embed
                                    // shear plates.
                                    ReplaceObject(string.Empty, string.Empty, shearPlate, Log.PartType.ShearPlate, boltArrangements, "bolt_arrangement_id", false, false);
                                    ReplaceObject(string.Empty, string.Empty, shearPlate, Log.PartType.ShearPlate, bolts, "bolts_id", false, false);
                                    ReplaceObject(string.Empty, string.Empty, shearPlate, Log.PartType.ShearPlate, welds, "weld_id_", false, false);
                                    ReplaceObject(string.Empty, string.Empty, shearPlate, Log.PartType.ShearPlate, welds, "top_weld_id_", false, false);
                                    ReplaceObject(string.Empty, string.Empty, shearPlate, Log.PartType.ShearPlate, welds, "bottom_weld_id_", false, false);
                                    if (doublers != null)
                                    {
                                        ReplaceObject(string.Empty, string.Empty, shearPlate, Log.PartType.ShearPlate, doublers, "doubler_id_", false, false);
                                    }
                                }
                            }
                            if (knifePlates != null)
                            {
                                foreach (json.JsonNamedValue knifePlate in knifePlates)
                                {
                                    // Knife plates take their bolt arrangement and contour, and
                                    // they are embedded into connections during the component
                                    // loop.
                                    ReplaceObject(string.Empty, string.Empty, knifePlate, Log.PartType.KnifePlate, boltArrangements, "bolt_arrangement_id", false, false);
                                    int knifePlateId = knifePlate.GetInt("contour_points_group_id", -1);
                                    if (contourPointsGroups.ContainsKey(knifePlateId))
                                    {
                                        knifePlate.AddNamedValue("contour", contourPointsGroups[knifePlateId], json.JValueType.jobject);
                                    }
                                }
                            }
                            if (endPlates != null)
                            {
                                foreach (json.JsonNamedValue endPlate in endPlates)
                                {
                                    // End plates resolve their web weld and both flange welds and
                                    // take their contour.
                                    ReplaceObject(string.Empty, string.Empty, endPlate, Log.PartType.EndPlate, welds, "secondary_web_weld_id", false, false);
                                    ReplaceObject(string.Empty, string.Empty, endPlate, Log.PartType.EndPlate, welds, "secondary_top_flange_weld_id", false, false);
                                    ReplaceObject(string.Empty, string.Empty, endPlate, Log.PartType.EndPlate, welds, "secondary_bot_flange_weld_id", false, false);
                                    int endPlateId = endPlate.GetInt("contour_points_group_id", -1);
                                    if (contourPointsGroups.ContainsKey(endPlateId))
                                    {
                                        endPlate.AddNamedValue("contour", contourPointsGroups[endPlateId], json.JValueType.jobject);
                                    }
                                }
                            }
                            if (hssBeamPreps != null)
                            {
                                foreach (json.JsonNamedValue hss in hssBeamPreps)
                                {
                                    // HSS preps refer to a top and a bottom slot and to a weld for
                                    // each of them.
                                    ReplaceObject(string.Empty, string.Empty, hss, Log.PartType.HSSBeamPrep, slots, "top_slot_id", false, false);
                                    ReplaceObject(string.Empty, string.Empty, hss, Log.PartType.HSSBeamPrep, slots, "bottom_slot_id", false, false);
                                    ReplaceObject(string.Empty, string.Empty, hss, Log.PartType.HSSBeamPrep, welds, "top_slot_weld_id", false, false);
                                    ReplaceObject(string.Empty, string.Empty, hss, Log.PartType.HSSBeamPrep, welds, "bottom_slot_weld_id", false, false);
                                }
                            }
                            if (gussetPlates != null)
                            {
                                foreach (json.JsonNamedValue gusset in gussetPlates)
                                {
                                    // A gusset embeds its diagonal edge bolt arrangement, its two
                                    // erection arrangements, its weld group and its contour.
                                    ReplaceObject(string.Empty, string.Empty, gusset, Log.PartType.GussetPlate, boltArrangements, "diagonal_edge_bolt_arrangements_id", false, false);
                                    ReplaceObject(string.Empty, string.Empty, gusset, Log.PartType.GussetPlate, boltArrangements, "diagonal_edge_erection_bolt_arrangements_id_1", false, false);
                                    ReplaceObject(string.Empty, string.Empty, gusset, Log.PartType.GussetPlate, boltArrangements, "diagonal_edge_erection_bolt_arrangements_id_2", false, false);
                                    // Gusset Plate weld group
                                    int wGrpId = gusset.GetInt("weld_group_id");
                                    if (weldGroupsGroups.ContainsKey(wGrpId))
                                    {
                                        gusset.AddNamedValue("weld_group", weldGroupsGroups[wGrpId], json.JValueType.jobject);
                                    }
                                    // Gusset Plate contour
                                    int gpId = gusset.GetInt("contour_points_group_id");
                                    if (gussetPtsGroups.ContainsKey(gpId))
                                    {
                                        gusset.AddNamedValue("contour", gussetPtsGroups[gpId], json.JValueType.jobject);
                                    }
                                    // Do the shear plates after because gussets connected to the column flange and web have shear plates.
                                    if (subConn != null)
                                    {
                                        // Sub-connections are matched to a gusset by name. Each
                                        // match gets its shear plate resolved and is attached as
                                        // column_conn for the two column types or as girder_conn
                                        // for the beam type. A match of any other type is resolved
                                        // but attached to nothing.
                                        foreach (json.JsonNamedValue conn in subConn)
                                        {
                                            if (conn.sName == gusset.sName)
                                            {
                                                if (shearPlates != null)
                                                {
                                                    ReplaceObject(string.Empty, string.Empty, conn, Log.PartType.GussetPlate, shearPlates, "shear_plate_id", false, false);
                                                }
                                                // Keep track of where to insert this in the conn
                                                string gConnType = conn.GetString("type");
                                                if (gConnType == "VB - Gusset Plate to Column Flange" || gConnType == "VB - Gusset Plate to Column Web")
                                                {
                                                    gusset.AddNamedValue("column_conn", conn.GetObject(), json.JValueType.jobject);
                                                }
                                                else if (gConnType == "VB - Gusset Plate to Beam")
                                                {
                                                    gusset.AddNamedValue("girder_conn", conn.GetObject(), json.JValueType.jobject);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // Any exception during resolution is logged once against the session
                            // and turned into a VelnotoException. No catch in this method handles
                            // it, so it ends the whole run before any component is built.
                            Log.Instance.WriteError(0, 0, string.Empty, string.Empty, Log.PartType.Session, sessionId, e.Message, Log.ErrLevel.Error);
                            throw new VelnotoException();
                        }

                        // Progress is the share of components handled, rounded with Math.Round.
                        // After 3 of 8 components it is 37.5, which rounds to 38.
                        int totalComps = components.Count;
                        int totalCompsDist = 0;
                        if (components != null)
                        {
                            totalCompsDist += components.Count;
                        }
                        // Both counters are reset per session, so CompletedConnections, which
                        // later decides commit and session registration, covers this session only.
                        TotalConnections = 0;
                        CompletedConnections = 0;
                        int numComps = 0;
                        logger.Log("Connect: Starting components.");
                        // The Beams object is needed for each secondary's max_offset, so without
                        // it the component list is emptied and no component is processed.
                        if (beamsObj == null && components.Count > 0)
                        {
                            components = new List<json.JsonNamedValue>();
                        }
                        // Check if modified beam is part of current session components
                        if (beamsObj != null && components.Count > 0)
                        {
                            // Runs once before the loop. The loop then rejects any component whose
                            // main or secondary GUID appears in ModifiedBeams.
                            CheckAllBeamChanged(beamsObj, sessionId);
                        }

                        // Holds existing components that a newer component supersedes on the same
                        // main and secondary beams. They are deleted only after every component of
                        // the session is done.
                        connToDelete = new HashSet<Connection>();
                        foreach (json.JsonNamedValue comp in components)
                        {
                            SortedSet<string> connParents = new SortedSet<string>();
                            int componentId = comp.GetInt("component_id", 0, 1);
                            Part mainPart = null;
                            ArrayList secondaries = null;
                            try
                            {
                                // Reset before each component, so the assembly lists read back
                                // after insert or modify belong to this component alone.
                                memMappedFile.Reset();
                                bool hasPrevPref = false;
                                List<json.JsonNamedValue> connections = comp.GetList("Connections");
                                List<json.JsonNamedValue> interferingConnections = comp.GetList("InterferingConnections");
                                // A fresh Connection has Identifier.ID 0. The ID stays 0 for a new
                                // component, and it takes the existing identifier when a previous
                                // component on the same secondary end is reused. That difference
                                // later chooses between Insert and Modify.
                                Connection velnotoConn = new Connection();
                                velnotoConn.Name = "VelnotoConnection";
                                velnotoConn.Number = -200000;
                                // Attributes start from the standard attribute file and are then
                                // overwritten with the session's job, id, name and code values.
                                velnotoConn.LoadAttributesFromFile("standard");
                                velnotoConn.SetAttribute("JobId", jobId.ToString(CultureInfo.InvariantCulture));
                                velnotoConn.SetAttribute("SessionId", sessionId.ToString(CultureInfo.InvariantCulture));
                                velnotoConn.SetAttribute("VelnotoSessionName", sessionName);
                                velnotoConn.SetAttribute("nyc_code_4", nycCode);
                                velnotoConn.SetAttribute("aisc15_B39c_code", aiscCode);
                                velnotoConn.SetAttribute("beam_column_axial_percent_axial", bcAxial);
                                // GUIDs are upper-cased throughout, so comparisons with model
                                // GUIDs, which are also upper-cased, match regardless of case.
                                string mainGuid = comp.GetString("main_guid", string.Empty, 1).ToUpperInvariant();

                                // Connections of previous sessions used in the engineering of this component must still be valid
                                if (interferingConnections != null)
                                {
                                    // Each interfering connection must still exist as it was. The
                                    // beam at that GUID must carry VelnotoConnectionId plus the
                                    // end number, equal to the expected id; end 2 with id 57 needs
                                    // VelnotoConnectionId2 set to 57. Velnoto2CompGUID must then
                                    // point to a VelnotoConnection whose status is OK or warning.
                                    // Any failure logs an error and skips the whole component.
                                    foreach (json.JsonNamedValue interfering in interferingConnections)
                                    {
                                        string intSecGuid = interfering.GetString("secondary_guid", "").ToUpperInvariant();
                                        int intConnEnd = interfering.GetInt("connection_end", -1);
                                        int endConnId = interfering.GetInt("velnoto_end_connection_id", -1);
                                        Identifier intId = model.GetIdentifierByGUID(intSecGuid);
                                        bool found = false;
                                        if (intId != null)
                                        {
                                            Beam intBeam = model.SelectModelObject(intId) as Beam;
                                            if (intBeam != null)
                                            {
                                                string connIdProp = string.Empty;
                                                intBeam.GetUserProperty("VelnotoConnectionId" + intConnEnd, ref connIdProp);
                                                if (intBeam.GetUserProperty("VelnotoConnectionId" + intConnEnd, ref connIdProp) && connIdProp == endConnId.ToString())
                                                {
                                                    string parentGuid = string.Empty;
                                                    if (intBeam.GetUserProperty("Velnoto" + intConnEnd + "CompGUID", ref parentGuid))
                                                    {
                                                        Identifier parentId = model.GetIdentifierByGUID(parentGuid);
                                                        if (parentId != null)
                                                        {
                                                            Connection parentConn = model.SelectModelObject(parentId) as Connection;
                                                            if (parentConn != null && parentConn.Name == "VelnotoConnection")
                                                            {
                                                                if (parentConn.Status == ConnectionStatusEnum.STATUS_OK || parentConn.Status == ConnectionStatusEnum.STATUS_WARNING)
                                                                {
                                                                    // Parent GUIDs go into a sorted set, so duplicates
                                                                    // collapse and the comma-joined connParents value
                                                                    // has a stable order.
                                                                    connParents.Add(parentGuid);
                                                                    found = true;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        if (!found)
                                        {
                                            string msg = "Connection(s) from previous Velnoto session(s) which were included in the engineering of this component have been changed or are missing since the data was uploaded.";
                                            Log.Instance.WriteError(componentId, endConnId, string.Empty, string.Empty, Log.PartType.Component, componentId, msg, Log.ErrLevel.Error);
                                            throw new VelnotoException();
                                        }
                                    }
                                }
                                // connParents is written into the component data only when at
                                // least one parent was found.
                                if (connParents.Count > 0)
                                {
                                    comp.AddNamedValue("connParents", string.Join(",", connParents), json.JValueType.jstring);
                                }
                                // A component without connections is logged and counted for
                                // progress here, and continue skips the shared progress update at
                                // the end of the loop, so the component is counted once.
                                if (connections.Count <= 0)
                                {
                                    string msg = " No Connections in component.";
                                    Log.Instance.WriteError(componentId, 0, mainGuid, string.Empty, Log.PartType.Component, componentId, msg, Log.ErrLevel.Error);
                                    numComps++;
                                    Progress = (int)Math.Round((double)(numComps * 100) / (double)totalCompsDist);
                                    NotifyProgress(async, Progress);
                                    continue;
                                }

                                // The first connection's secondary GUID labels errors for the
                                // whole component. If it is empty, the first non-empty one met in
                                // the loop below takes its place.
                                string secondaryGuid = connections[0].GetString("secondary_guid", "").ToUpperInvariant();
                                // Bolt arrays of the component
                                json.JsonNamedValue compBoltArrays = null;
                                if (boltArrays != null)
                                {
                                    // Bolt arrays and bolted parts are keyed by the component id
                                    // written as a string, so component 15 reads the entry named
                                    // 15.
                                    compBoltArrays = boltArrays.GetNamedValue(componentId.ToString(CultureInfo.InvariantCulture), 1);
                                    if (compBoltArrays != null)
                                    {
                                        try
                                        {
                                            // The far bolt and then the bolt arrangement are
                                            // resolved for this component's arrays. A failure in
                                            // either is logged, and continue leaves the rest of
                                            // this component undone.
                                            ReplaceObject(string.Empty, string.Empty, compBoltArrays, Log.PartType.BoltArray, bolts, "far_bolt_id", true, false);
                                        }
                                        catch (Exception boltEx)
                                        {
                                            Log.Instance.WriteError(componentId, 0, mainGuid, secondaryGuid, Log.PartType.BoltArray, 0, boltEx.Message, Log.ErrLevel.Error);
                                            continue;
                                        }
                                        try
                                        {
                                            if (boltArrangements != null)
                                            {
                                                ReplaceObject(mainGuid, secondaryGuid, compBoltArrays, Log.PartType.BoltArrangement, boltArrangements, "bolt_arrangement_id", true, false);
                                            }
                                        }
                                        catch (Exception arrEx)
                                        {
                                            Log.Instance.WriteError(componentId, 0, mainGuid, secondaryGuid, Log.PartType.BoltArrangement, 0, arrEx.Message, Log.ErrLevel.Error);
                                            continue;
                                        }
                                        foreach (json.JsonNamedValue compBoltArr in compBoltArrays.GetObjectList())
                                        {
                                            // Each array's bolt type must be usable. A missing
                                            // alias, or a type the catalog lacks, logs an error
                                            // and skips the component, and the message depends on
                                            // whether the type is Q- prefixed.
                                            bool isMissingAlias = compBoltArr.GetBool("is_missing_alias", false, 3);
                                            string boltType = compBoltArr.GetString("bolts_type", string.Empty, 3);
                                            if (isMissingAlias)
                                            {
                                                string msg = string.Format(CultureInfo.InvariantCulture, "Bolt assembly catalog is missing equivalent for {0}. Please add bolt assembly to alias map on preferences and re-run connection.", boltType);
                                                Log.Instance.WriteError(componentId, 0, mainGuid, secondaryGuid, Log.PartType.BoltArrangement, 0, msg, Log.ErrLevel.Error);
                                                throw new VelnotoException();
                                            }
                                            if (!bFinder.GetBoltType(boltType))
                                            {
                                                string msg = string.Empty;
                                                if (boltType.StartsWith("Q-"))
                                                {
                                                    msg = string.Format(CultureInfo.InvariantCulture, "Velnoto defined bolt assembly catalog is missing entry for {0}. Please contact Velnoto team.", boltType);
                                                }
                                                else
                                                {
                                                    msg = string.Format(CultureInfo.InvariantCulture, "User defined bolt assembly catalog is missing entry for {0}. Please add to user defined bolt assembly catalog in Tekla OR update alias map on preferences and re-run session.", boltType);
                                                }
                                                Log.Instance.WriteError(componentId, 0, mainGuid, secondaryGuid, Log.PartType.BoltArrangement, 0, msg, Log.ErrLevel.Error);
                                                throw new VelnotoException();
                                            }
                                        }
                                    }
                                }
                                // Bolted parts of the component
                                json.JsonNamedValue compBoltedParts = null;
                                // Bolted parts are read only when this component has bolt arrays.
                                // Array-valued entries are flattened the same way as the
                                // sub-connections, one object entry per element under the shared
                                // name.
                                if (boltedParts != null && compBoltArrays != null)
                                {
                                    compBoltedParts = boltedParts.GetNamedValue(componentId.ToString(CultureInfo.InvariantCulture), 1);
                                    json.JsonObject boltedPartsNoArr = new json.JsonObject();
                                    if (compBoltedParts != null)
                                    {
                                        foreach (json.JsonNamedValue nameVal in compBoltedParts.GetObjectList())
                                        {
                                            if (nameVal.Type == json.JValueType.jarray)
                                            {
                                                foreach (json.JsonValue item in nameVal.GetArrayList())
                                                {
                                                    boltedPartsNoArr.Add(new json.JsonNamedValue(nameVal.sName, item.item, json.JValueType.jobject));
                                                }
                                            }
                                            else
                                            {
                                                boltedPartsNoArr.Add(nameVal);
                                            }
                                        }
                                        compBoltedParts.jValue.item = boltedPartsNoArr;

                                        // Mark the main bolted part of each bolt array
                                        List<json.JsonNamedValue> arrays = compBoltArrays.GetObjectList();
                                        // For each bolt array, the parts sharing its name decide
                                        // which one becomes main_bolted_part. A single part is
                                        // marked directly; with several, the array's beam_type
                                        // decides.
                                        if (arrays != null)
                                        {
                                            foreach (json.JsonNamedValue arr in arrays)
                                            {
                                                List<json.JsonNamedValue> arrParts = compBoltedParts.GetAllNamedValues(arr.sName, 1);
                                                if (arrParts != null && arrParts.Count > 0)
                                                {
                                                    if (arrParts.Count == 1)
                                                    {
                                                        arrParts[0].AddNamedValue("main_bolted_part", true, json.JValueType.jbool);
                                                    }
                                                    else
                                                    {
                                                        // On a MAIN array, parts with the array's
                                                        // connection_id and a type of RightAngle, LeftAngle,
                                                        // BentPlate or EndPlate are marked, so both angles
                                                        // can end up marked.
                                                        string beamType = arr.GetString("beam_type", "");
                                                        if (beamType == "MAIN")
                                                        {
                                                            int arrConnId = arr.GetInt("connection_id", -1);
                                                            foreach (json.JsonNamedValue arrPart in arrParts)
                                                            {
                                                                if (arrPart.GetInt("connection_id", -1) == arrConnId)
                                                                {
                                                                    string partType = arrPart.GetString("part_type", "");
                                                                    if (partType == "RightAngle" || partType == "LeftAngle" || partType == "BentPlate" || partType == "EndPlate")
                                                                    {
                                                                        arrPart.AddNamedValue("main_bolted_part", true, json.JValueType.jbool);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        else if (beamType == "SECONDARY")
                                                        {
                                                            // On a SECONDARY array, every listed plate type is
                                                            // marked, but only one angle is: the right angle, or
                                                            // the left angle when there is no right one. Parts
                                                            // RightAngle and LeftAngle mark only RightAngle. Any
                                                            // other beam_type marks nothing.
                                                            json.JsonNamedValue rightAngle = null;
                                                            json.JsonNamedValue leftAngle = null;
                                                            foreach (json.JsonNamedValue arrPart in arrParts)
                                                            {
                                                                string partType = arrPart.GetString("part_type", "");
                                                                if (!string.IsNullOrWhiteSpace(partType))
                                                                {
                                                                    if (partType == "ShearPlate" || partType == "UpperFlangePlate" || partType == "LowerFlangePlate" || partType == "BentPlate" || partType == "EndPlate")
                                                                    {
                                                                        arrPart.AddNamedValue("main_bolted_part", true, json.JValueType.jbool);
                                                                    }
                                                                    else if (partType == "RightAngle")
                                                                    {
                                                                        rightAngle = arrPart;
                                                                    }
                                                                    else if (partType == "LeftAngle")
                                                                    {
                                                                        leftAngle = arrPart;
                                                                    }
                                                                }
                                                            }
                                                            if (rightAngle != null)
                                                            {
                                                                rightAngle.AddNamedValue("main_bolted_part", true, json.JValueType.jbool);
                                                            }
                                                            else if (leftAngle != null)
                                                            {
                                                                leftAngle.AddNamedValue("main_bolted_part", true, json.JValueType.jbool);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                // Up to ten connection slots are written as Ctgi_n and ConnId_n,
                                // where n is component_type_conn_id minus one, so the default of 1
                                // gives slot 0. An id above 10 indexes past connTypeIds, and the
                                // resulting exception is logged for that connection.
                                int numConnAttrs = 0;
                                List<int> secondaryIds = new List<int>();
                                secondaries = new ArrayList();
                                string[] connTypeIds = new string[10];
                                foreach (json.JsonNamedValue conn in connections)
                                {
                                    string connTypeId = conn.GetString("connection_type_id", "");
                                    int connIndex = conn.GetInt("component_type_conn_id", 1) - 1;
                                    string connMainGuid = conn.GetString("main_guid", "").ToUpperInvariant();
                                    string connSecGuid = conn.GetString("secondary_guid", "").ToUpperInvariant();
                                    string connTypeGroup = conn.GetString("conn_type_group_ident", "");
                                    // Fills the label GUID from the first connection that has a
                                    // secondary GUID, when the first connection had none.
                                    if (string.IsNullOrEmpty(secondaryGuid))
                                    {
                                        secondaryGuid = connSecGuid;
                                    }
                                    string connEnd = conn.GetString("connection_end", "");
                                    reinsert = conn.GetBool("reinsert", false, 1);
                                    try
                                    {
                                        // Each connection embeds its plates, groups and preps from
                                        // the lists completed before the loop, with main and
                                        // secondary GUIDs passed for error reporting.
                                        if (shearPlates != null)
                                        {
                                            ReplaceObject(connMainGuid, connSecGuid, conn, Log.PartType.Connection, shearPlates, "shear_plate_id", false, false);
                                        }
                                        if (endPlates != null)
                                        {
                                            ReplaceObject(connMainGuid, connSecGuid, conn, Log.PartType.Connection, endPlates, "end_plate_id", false, false);
                                        }
                                        if (sidePlateGroups != null)
                                        {
                                            ReplaceObject(connMainGuid, connSecGuid, conn, Log.PartType.Connection, sidePlateGroups, "flange_plate_id", false, false);
                                        }
                                        if (doublers != null)
                                        {
                                            ReplaceObject(connMainGuid, connSecGuid, conn, Log.PartType.Connection, doublers, "doubler_id", false, false);
                                        }
                                        if (stiffenerGroups != null)
                                        {
                                            ReplaceObject(connMainGuid, connSecGuid, conn, Log.PartType.Connection, stiffenerGroups, "stiffener_group_id", false, false);
                                        }
                                        if (angleGroups != null)
                                        {
                                            ReplaceObject(connMainGuid, connSecGuid, conn, Log.PartType.Connection, angleGroups, "angle_group_id", false, false);
                                        }
                                        if (clawAngleGroups != null)
                                        {
                                            ReplaceObject(connMainGuid, connSecGuid, conn, Log.PartType.Connection, clawAngleGroups, "claw_angles_group_id", false, false);
                                        }
                                        if (beamPreps != null)
                                        {
                                            ReplaceObject(connMainGuid, connSecGuid, conn, Log.PartType.Connection, beamPreps, "beam_preps_id", false, false);
                                        }
                                        if (hssBeamPreps != null)
                                        {
                                            ReplaceObject(connMainGuid, connSecGuid, conn, Log.PartType.HSSBeamPrep, hssBeamPreps, "hss_beam_preps_id", false, false);
                                        }
                                        if (angleBeamPreps != null)
                                        {
                                            ReplaceObject(connMainGuid, connSecGuid, conn, Log.PartType.AngleBeamPrep, angleBeamPreps, "angle_beam_preps_id", false, false);
                                        }
                                        if (gussetPlates != null)
                                        {
                                            // After the gusset is embedded, the shear plates of
                                            // its column_conn and girder_conn, when they have a
                                            // bolt arrangement, become synthetic bolt array and
                                            // bolted part entries. These are named GC_ plus the
                                            // gusset id, for example GC_9 for gusset 9, and carry
                                            // beam_type GUSSET.
                                            ReplaceObject(connMainGuid, connSecGuid, conn, Log.PartType.Connection, gussetPlates, "gusset_id", false, false);
                                            json.JsonNamedValue gussetVal = conn.GetNamedValue("gusset_id");
                                            if (gussetVal != null)
                                            {
                                                int gussetId = gussetVal.GetInt("id", -1);
                                                // Shear plate of the gusset to column connection
                                                json.JsonNamedValue columnConn = gussetVal.GetNamedValue("column_conn");
                                                if (columnConn != null)
                                                {
                                                    json.JsonNamedValue colShearPlate = columnConn.GetNamedValue("shear_plate_id");
                                                    if (colShearPlate != null)
                                                    {
                                                        json.JsonNamedValue colBoltArr = colShearPlate.GetNamedValue("bolt_arrangement_id");
                                                        if (colBoltArr != null)
                                                        {
                                                            // The connection id is parsed from the connection's
                                                            // name and stays 0 when the name is not a number.
                                                            // Only the column side's bolted part is marked
                                                            // main_bolted_part; the girder side below is not.
                                                            int gConnId = 0;
                                                            int.TryParse(conn.sName, out gConnId);
                                                            json.JsonObject partObj = new json.JsonObject();
                                                            json.JsonNamedValue connIdVal = new json.JsonNamedValue("connection_id", gConnId, json.JValueType.jint);
                                                            partObj.Add(connIdVal);
                                                            partObj.Add(new json.JsonNamedValue("main_bolted_part", true, json.JValueType.jbool));
                                                            partObj.Add(new json.JsonNamedValue("part_type", "ShearPlate", json.JValueType.jstring));
                                                            string gcName = string.Format("GC_{0}", gussetId);
                                                            // When the component had no bolted parts, a new
                                                            // named value is created under the component's name
                                                            // holding just this entry. Otherwise the entry is
                                                            // added to the existing value, and the bolt arrays
                                                            // below follow the same rule.
                                                            if (compBoltedParts == null)
                                                            {
                                                                json.JsonNamedValue gcVal = new json.JsonNamedValue(gcName, partObj, json.JValueType.jobject);
                                                                compBoltedParts = new json.JsonNamedValue(comp.sName, gcVal, json.JValueType.jobject);
                                                            }
                                                            else
                                                            {
                                                                compBoltedParts.AddNamedValue(gcName, partObj, json.JValueType.jobject);
                                                            }
                                                            json.JsonObject arrObj = new json.JsonObject();
                                                            arrObj.Add(connIdVal);
                                                            arrObj.Add(colBoltArr);
                                                            arrObj.Add(new json.JsonNamedValue("beam_type", "GUSSET", json.JValueType.jstring));
                                                            // Offsets are the shear plate's distances from the
                                                            // first bolt to the main beam and to the top of the
                                                            // secondary, with -1 when absent. The angle defaults
                                                            // to 0.
                                                            double hOffset = colShearPlate.GetDouble("dist_bolt1_to_main_beam", -1);
                                                            arrObj.Add(new json.JsonNamedValue("horizontal_offset", hOffset, json.JValueType.jdouble));
                                                            double vOffset = colShearPlate.GetDouble("dist_bolt1_to_secondary_top", -1);
                                                            arrObj.Add(new json.JsonNamedValue("vertical_offset", vOffset, json.JValueType.jdouble));
                                                            double arrAngle = colBoltArr.GetDouble("angle", 0);
                                                            arrObj.Add(new json.JsonNamedValue("angle", arrAngle, json.JValueType.jdouble));
                                                            if (compBoltArrays == null)
                                                            {
                                                                json.JsonNamedValue gcArr = new json.JsonNamedValue(gcName, arrObj, json.JValueType.jobject);
                                                                compBoltArrays = new json.JsonNamedValue(comp.sName, gcArr, json.JValueType.jobject);
                                                            }
                                                            else
                                                            {
                                                                compBoltArrays.AddNamedValue(gcName, arrObj, json.JValueType.jobject);
                                                            }
                                                        }
                                                    }
                                                }
                                                // Shear plate of the gusset to girder connection
                                                json.JsonNamedValue girderConn = gussetVal.GetNamedValue("girder_conn");
                                                if (girderConn != null)
                                                {
                                                    json.JsonNamedValue girShearPlate = girderConn.GetNamedValue("shear_plate_id");
                                                    if (girShearPlate != null)
                                                    {
                                                        json.JsonNamedValue girBoltArr = girShearPlate.GetNamedValue("bolt_arrangement_id");
                                                        if (girBoltArr != null)
                                                        {
                                                            int gConnId = 0;
                                                            int.TryParse(conn.sName, out gConnId);
                                                            json.JsonObject partObj = new json.JsonObject();
                                                            json.JsonNamedValue connIdVal = new json.JsonNamedValue("connection_id", gConnId, json.JValueType.jint);
                                                            partObj.Add(connIdVal);
                                                            partObj.Add(new json.JsonNamedValue("part_type", "ShearPlate", json.JValueType.jstring));
                                                            string gcName = string.Format("GC_{0}", gussetId);
                                                            if (compBoltedParts == null)
                                                            {
                                                                json.JsonNamedValue gcVal = new json.JsonNamedValue(gcName, partObj, json.JValueType.jobject);
                                                                compBoltedParts = new json.JsonNamedValue(comp.sName, gcVal, json.JValueType.jobject);
                                                            }
                                                            else
                                                            {
                                                                compBoltedParts.AddNamedValue(gcName, partObj, json.JValueType.jobject);
                                                            }
                                                            json.JsonObject arrObj = new json.JsonObject();
                                                            arrObj.Add(connIdVal);
                                                            arrObj.Add(girBoltArr);
                                                            arrObj.Add(new json.JsonNamedValue("beam_type", "GUSSET", json.JValueType.jstring));
                                                            double hOffset = girShearPlate.GetDouble("dist_bolt1_to_main_beam", -1);
                                                            arrObj.Add(new json.JsonNamedValue("horizontal_offset", hOffset, json.JValueType.jdouble));
                                                            double vOffset = girShearPlate.GetDouble("dist_bolt1_to_secondary_top", -1);
                                                            arrObj.Add(new json.JsonNamedValue("vertical_offset", vOffset, json.JValueType.jdouble));
                                                            double arrAngle = girBoltArr.GetDouble("angle", 0);
                                                            arrObj.Add(new json.JsonNamedValue("angle", arrAngle, json.JValueType.jdouble));
                                                            if (compBoltArrays == null)
                                                            {
                                                                json.JsonNamedValue gcArr = new json.JsonNamedValue(gcName, arrObj, json.JValueType.jobject);
                                                                compBoltArrays = new json.JsonNamedValue(comp.sName, gcArr, json.JValueType.jobject);
                                                            }
                                                            else
                                                            {
                                                                compBoltArrays.AddNamedValue(gcName, arrObj, json.JValueType.jobject);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        if (knifePlates != null)
                                        {
                                            ReplaceObject(connMainGuid, connSecGuid, conn, Log.PartType.Connection, knifePlates, "knife_plate_id", false, false);
                                        }
                                        // This runs once per connection, after any gusset entries
                                        // of that connection have been added.
                                        if (compBoltArrays != null)
                                        {
                                            comp.AddNamedValue("BoltArrays", compBoltArrays.GetObject(), json.JValueType.jobject);
                                        }
                                        if (compBoltedParts != null)
                                        {
                                            comp.AddNamedValue("BoltedParts", compBoltedParts.GetObject(), json.JValueType.jobject);
                                        }
                                        if (numConnAttrs < 10)
                                        {
                                            velnotoConn.SetAttribute("Ctgi_" + connIndex.ToString(CultureInfo.InvariantCulture), connTypeGroup);
                                            velnotoConn.SetAttribute("ConnId_" + connIndex.ToString(CultureInfo.InvariantCulture), connTypeId);
                                            connTypeIds[connIndex] = connTypeId;
                                            numConnAttrs++;
                                        }
                                        // A GetId result of zero or less means the secondary GUID
                                        // resolved to nothing, which ends the component with an
                                        // error.
                                        int secondaryId = GetId(model, connSecGuid);
                                        if (secondaryId <= 0)
                                        {
                                            string msg = string.Format(CultureInfo.InvariantCulture, "The GUID of the secondary beam ({0}) for component {1} was not valid.", connSecGuid, comp.sName);
                                            Log.Instance.WriteError(componentId, 0, mainGuid, connSecGuid, Log.PartType.Component, componentId, msg, Log.ErrLevel.Error);
                                            throw new VelnotoException();
                                        }
                                        Beam secondary = new Beam();
                                        secondary.Identifier = new Identifier(secondaryId);
                                        if (!secondary.Select())
                                        {
                                            string msg = string.Format(CultureInfo.InvariantCulture, "Secondary beam with GUID = {0} for component: {1} was missing.", connSecGuid, comp.sName);
                                            Log.Instance.WriteError(componentId, 0, mainGuid, connSecGuid, Log.PartType.Component, componentId, msg, Log.ErrLevel.Error);
                                            throw new VelnotoException();
                                        }
                                        // Remove no-connections between the secondary and the main beam
                                        int hasConnections = -1;
                                        // Only secondaries that report connections are scanned.
                                        // The primary GUID of a GarleRix component loses a leading
                                        // ID prefix, matched in any case, and is upper-cased
                                        // before it is compared with this component's main GUID.
                                        if (secondary.GetReportProperty("HAS_CONNECTIONS", ref hasConnections) && hasConnections > 0)
                                        {
                                            foreach (ModelObject child in secondary.GetComponents())
                                            {
                                                Connection noConn = child as Connection;
                                                if (noConn != null && noConn.Name == "GarleRix")
                                                {
                                                    string primaryGuid = string.Empty;
                                                    noConn.GetReportProperty("PRIMARY.GUID", ref primaryGuid);
                                                    if (primaryGuid.StartsWith("ID", true, CultureInfo.InvariantCulture))
                                                    {
                                                        primaryGuid = primaryGuid.Substring(2);
                                                    }
                                                    primaryGuid = primaryGuid.ToUpperInvariant();
                                                    if (primaryGuid == mainGuid)
                                                    {
                                                        noConn.Delete();
                                                    }
                                                }
                                            }
                                        }
                                        // END1_CODE or END2_CODE shows whether that end of the
                                        // secondary is already connected. A connection_end other
                                        // than the two codes leaves gotEndCode false and fails the
                                        // component.
                                        int endCode = 0;
                                        bool gotEndCode = false;
                                        if (connEnd == "CONN_CODE_END1")
                                        {
                                            gotEndCode = secondary.GetReportProperty("END1_CODE", ref endCode);
                                        }
                                        else if (connEnd == "CONN_CODE_END2")
                                        {
                                            gotEndCode = secondary.GetReportProperty("END2_CODE", ref endCode);
                                        }
                                        if (!gotEndCode)
                                        {
                                            string msg = string.Format(CultureInfo.InvariantCulture, "Could not check if secondary: {0} for component: {1} was already connected.", connSecGuid, comp.sName);
                                            Log.Instance.WriteError(componentId, 0, mainGuid, connSecGuid, Log.PartType.Component, componentId, msg, Log.ErrLevel.Error);
                                            throw new VelnotoException();
                                        }
                                        // A nonzero code means the end is taken. If the connection
                                        // id stored at that end equals this connection's name, the
                                        // stored component is reused; otherwise every
                                        // VelnotoConnection on the secondary whose primary is this
                                        // main beam is searched. Reuse is allowed only when the
                                        // component is marked revised, the end is flagged for
                                        // re-engineering, the connection is a reinsert or previous
                                        // preferences exist.
                                        if (endCode != 0)
                                        {
                                            string connIdProp = string.Empty;
                                            string compGuid = string.Empty;
                                            int reengineer = 0;
                                            if (connEnd == "CONN_CODE_END1")
                                            {
                                                secondary.GetUserProperty("VelnotoConnectionId1", ref connIdProp);
                                                secondary.GetUserProperty("Velnoto1CompGUID", ref compGuid);
                                                secondary.GetUserProperty("VelnotoReengineer1", ref reengineer);
                                                // Previous preferences count only when both
                                                // properties exist and the job name is non-empty.
                                                // hasPrevPref is set only to true within a
                                                // component, so once set it also applies to that
                                                // component's later connections.
                                                int prevPref = 0;
                                                string prevJobName = string.Empty;
                                                if (secondary.GetUserProperty("VelnotoPrevPref1", ref prevPref) && secondary.GetUserProperty("VelnotoPrevJobName1", ref prevJobName) && !string.IsNullOrEmpty(prevJobName))
                                                {
                                                    hasPrevPref = true;
                                                }
                                            }
                                            else if (connEnd == "CONN_CODE_END2")
                                            {
                                                secondary.GetUserProperty("VelnotoConnectionId2", ref connIdProp);
                                                secondary.GetUserProperty("Velnoto2CompGUID", ref compGuid);
                                                secondary.GetUserProperty("VelnotoReengineer2", ref reengineer);
                                                int prevPref = 0;
                                                string prevJobName = string.Empty;
                                                if (secondary.GetUserProperty("VelnotoPrevPref2", ref prevPref) && secondary.GetUserProperty("VelnotoPrevJobName2", ref prevJobName) && !string.IsNullOrEmpty(prevJobName))
                                                {
                                                    hasPrevPref = true;
                                                }
                                            }
                                            if (conn.sName == connIdProp)
                                            {
                                                // The component GUID stored on the beam is looked
                                                // up. When no object is returned, nothing is reused
                                                // and the new component is inserted later.
                                                ModelObject existing = model.SelectModelObject(model.GetIdentifierByGUID(compGuid));
                                                if (existing != null)
                                                {
                                                    string revised = string.Empty;
                                                    existing.GetUserProperty("VelnotoRevised", ref revised);
                                                    if ((revised == "True" || reengineer == 1) || reinsert || hasPrevPref)
                                                    {
                                                        velnotoConn.Identifier = existing.Identifier;
                                                    }
                                                    else
                                                    {
                                                        string msg = string.Format(CultureInfo.InvariantCulture, "Secondary: {0} for component: {1} was already connected.", connSecGuid, comp.sName);
                                                        Log.Instance.WriteError(componentId, 0, mainGuid, connSecGuid, Log.PartType.Component, componentId, msg, Log.ErrLevel.Error);
                                                        throw new VelnotoException();
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                bool foundExisting = false;
                                                foreach (ModelObject child in secondary.GetComponents())
                                                {
                                                    Connection existingConn = child as Connection;
                                                    if (existingConn != null && existingConn.Name == "VelnotoConnection")
                                                    {
                                                        if (existingConn.GetPrimaryObject().Identifier.GUID.ToString().ToUpper() == connMainGuid)
                                                        {
                                                            string revised = string.Empty;
                                                            existingConn.GetUserProperty("VelnotoRevised", ref revised);
                                                            if ((revised == "True" || reengineer == 1) || reinsert || hasPrevPref)
                                                            {
                                                                // The first qualifying existing component becomes
                                                                // the target. Any other qualifying one with a
                                                                // different identifier is queued in connToDelete and
                                                                // removed after the loop.
                                                                if (velnotoConn.Identifier.ID == 0)
                                                                {
                                                                    velnotoConn.Identifier = existingConn.Identifier;
                                                                }
                                                                else if (!velnotoConn.Identifier.Equals(existingConn.Identifier))
                                                                {
                                                                    connToDelete.Add(existingConn);
                                                                }
                                                                foundExisting = true;
                                                            }
                                                        }
                                                    }
                                                }
                                                // An end that is taken without a qualifying
                                                // VelnotoConnection fails the component, as in the
                                                // matched-id case.
                                                if (!foundExisting)
                                                {
                                                    string msg = string.Format(CultureInfo.InvariantCulture, "Secondary: {0} for component: {1} was already connected.", connSecGuid, comp.sName);
                                                    Log.Instance.WriteError(componentId, 0, mainGuid, connSecGuid, Log.PartType.Component, componentId, msg, Log.ErrLevel.Error);
                                                    throw new VelnotoException();
                                                }
                                            }
                                        }
                                        // A secondary changed since extraction fails the
                                        // component, because the engineered data no longer matches
                                        // the model.
                                        if (ModifiedBeams.Contains(connSecGuid))
                                        {
                                            string msg = string.Format(CultureInfo.InvariantCulture, "The secondary beam with GUID: {0} for component {1} was found to have been modified since the data was extracted.", connSecGuid, comp.sName);
                                            Log.Instance.WriteError(componentId, 0, mainGuid, connSecGuid, Log.PartType.Component, componentId, msg, Log.ErrLevel.Error);
                                            throw new VelnotoException();
                                        }
                                        // The stored offset is the beam's max_offset plus
                                        // defaultMaxErr, with -1 used when max_offset is absent.
                                        // An offset of 12.5 is stored as 12.5 plus defaultMaxErr.
                                        double maxOffset = beamsObj.GetNamedValue(connSecGuid, 1).GetDouble("max_offset", -1) + defaultMaxErr;
                                        secondary.SetUserProperty("VelnotoMaxOffset", maxOffset);
                                        secondaryIds.Add(secondaryId);
                                        secondaries.Add(secondary);
                                    }
                                    catch (VelnotoException)
                                    {
                                        throw new VelnotoException();
                                    }
                                    catch (Exception connEx)
                                    {
                                        int errConnId = 0;
                                        int.TryParse(conn.sName, NumberStyles.Any, CultureInfo.InvariantCulture, out errConnId);
                                        Log.Instance.WriteError(componentId, errConnId, connMainGuid, connSecGuid, Log.PartType.Connection, errConnId, connEx.Message, Log.ErrLevel.Error);
                                        throw new VelnotoException();
                                    }
                                    // Counts connections that passed every check, across all
                                    // components of the session.
                                    TotalConnections++;
                                }
                                // Clear the unused connection attributes
                                for (int idx = numConnAttrs; idx < 10; idx++)
                                {
                                    velnotoConn.SetAttribute("ConnId_" + idx.ToString(CultureInfo.InvariantCulture), string.Empty);
                                    velnotoConn.SetAttribute("Ctgi_" + idx.ToString(CultureInfo.InvariantCulture), string.Empty);
                                }

                                // Failures of the main beam are logged and counted for progress
                                // here, and continue skips the shared update at the end of the
                                // loop.
                                int mainId = GetId(model, mainGuid);
                                if (mainId <= 0)
                                {
                                    string msg = string.Format(CultureInfo.InvariantCulture, "The GUID of the main beam ({0}) for component {1} was not valid.", mainGuid, comp.sName);
                                    Log.Instance.WriteError(componentId, 0, mainGuid, string.Empty, Log.PartType.Component, componentId, msg, Log.ErrLevel.Error);
                                    numComps++;
                                    Progress = (int)Math.Round((double)(numComps * 100) / (double)totalCompsDist);
                                    Finished = numComps >= totalComps;
                                    NotifyProgress(async, Progress);
                                    continue;
                                }
                                mainPart = model.SelectModelObject(new Identifier(mainId)) as Part;
                                if (mainPart == null)
                                {
                                    string msg = string.Format(CultureInfo.InvariantCulture, "The main beam with GUID: {0} for component {1} was missing.", mainGuid, comp.sName);
                                    Log.Instance.WriteError(componentId, 0, mainGuid, string.Empty, Log.PartType.Component, componentId, msg, Log.ErrLevel.Error);
                                    numComps++;
                                    Progress = (int)Math.Round((double)(numComps * 100) / (double)totalCompsDist);
                                    NotifyProgress(async, Progress);
                                    continue;
                                }
                                // CheckBeamsCollide gives the GUID of a secondary that does not
                                // collide with the main beam, or an empty string when all of them
                                // collide.
                                string nonCollidingGuid = CheckBeamsCollide(model, mainPart, secondaries);
                                if (!string.IsNullOrEmpty(nonCollidingGuid))
                                {
                                    string msg = string.Format(CultureInfo.InvariantCulture, "The secondary beam with GUID: {0} for component {1} was found not to collide with the main beam.", nonCollidingGuid, comp.sName);
                                    Log.Instance.WriteError(componentId, 0, mainGuid, nonCollidingGuid, Log.PartType.Component, componentId, msg, Log.ErrLevel.Error);
                                    numComps++;
                                    Progress = (int)Math.Round((double)(numComps * 100) / (double)totalCompsDist);
                                    NotifyProgress(async, Progress);
                                    continue;
                                }
                                if (ModifiedBeams.Contains(mainGuid))
                                {
                                    string msg = string.Format(CultureInfo.InvariantCulture, "The main beam with GUID: {0} for component {1} was found to have been modified since the data was extracted.", mainGuid, comp.sName);
                                    Log.Instance.WriteError(componentId, 0, mainGuid, string.Empty, Log.PartType.Component, componentId, msg, Log.ErrLevel.Error);
                                    numComps++;
                                    Progress = (int)Math.Round((double)(numComps * 100) / (double)totalCompsDist);
                                    NotifyProgress(async, Progress);
                                    continue;
                                }
                                // The component data is extended with the log file name and the
                                // insert_forces flag. Plate washers are added only when present
                                // and non-empty, and auxiliary beams when present.
                                comp.AddNamedValue("error_log", LogFilename, json.JValueType.jstring);
                                comp.AddNamedValue("insert_forces", strLogInsertForces, json.JValueType.jstring);
                                if (plateWashers != null)
                                {
                                    json.JsonNamedValue compWashers = plateWashers.GetNamedValue(componentId.ToString(CultureInfo.InvariantCulture), 2);
                                    if (compWashers != null)
                                    {
                                        json.JsonObject washersObj = compWashers.GetObject();
                                        if (washersObj != null && washersObj.lItems.Count > 0)
                                        {
                                            comp.AddNamedValue("PlateWashers", washersObj, json.JValueType.jobject);
                                        }
                                    }
                                }
                                if (auxBeams != null)
                                {
                                    json.JsonNamedValue compAuxBeams = auxBeams.GetNamedValue(componentId.ToString(CultureInfo.InvariantCulture), 1);
                                    if (compAuxBeams != null)
                                    {
                                        comp.AddNamedValue("AuxBeams", compAuxBeams.GetArrayList(), json.JValueType.jarray);
                                    }
                                }

                                // Component data is the session info together with the component
                                StringBuilder sb = new StringBuilder();
                                TextWriter writer = new StringWriter(sb, CultureInfo.InvariantCulture);
                                writer.Write('{');
                                sessionInfo.WriteJson(ref writer);
                                writer.Write(',');
                                comp.WriteJson(ref writer);
                                writer.Write('}');
                                string data = sb.ToString();
                                // The same string is also stored on the component itself further
                                // down, either as a dynamic property or in a file.
                                SetData(mainPart, data, comp.sName);
                                velnotoConn.SetAttribute("Name", comp.sName);
                                velnotoConn.SetAttribute("VelnotoUrl", sServerUrl);
                                velnotoConn.SetAttribute("Username", Username);
                                velnotoConn.SetAttribute("VelnotoVersion", VelnotoVersion);
                                velnotoConn.SetAttribute("BaseCompGuid", "");
                                velnotoConn.SetAttribute("MainBeam", GetGUID(model, mainPart));
                                // SecondBeam records only the first secondary, while all
                                // secondaries are set as secondary objects.
                                velnotoConn.SetAttribute("SecondBeam", GetGUID(model, (Part)secondaries[0]));
                                velnotoConn.SetPrimaryObject(mainPart);
                                velnotoConn.SetSecondaryObjects(secondaries);
                                velnotoConn.Class = comp.GetInt("class", 0, 1);

                                // An identifier of 0 means no existing component was chosen, so a
                                // new one is inserted; otherwise the chosen one is modified in
                                // place. A failed Insert or Modify logs an error and skips the
                                // component.
                                if (velnotoConn.Identifier.ID == 0)
                                {
                                    if (!velnotoConn.Insert())
                                    {
                                        Log.Instance.WriteError(componentId, 0, mainGuid, secondaryGuid, Log.PartType.Component, componentId, "Could not insert component!", Log.ErrLevel.Error);
                                        continue;
                                    }
                                    AsignChildToMaster(model, connParents, velnotoConn.Identifier.GUID.ToString().ToUpper());
                                    VelnotoConnNew.Add(velnotoConn.Identifier.GUID.ToString().ToUpper());
                                    // VelnotoCheckRevised is set to 2 after insertion. For a
                                    // modified component it is first set to 0 before Modify and
                                    // back to 2 after it.
                                    velnotoConn.SetUserProperty("VelnotoCheckRevised", 2);
                                }
                                else
                                {
                                    // Clear the part list of the existing component
                                    int partIdx = 0;
                                    // The stored part GUIDs VelnotoPart0, VelnotoPart1 and onward
                                    // are blanked until the first index whose read fails. With
                                    // five stored parts, indices 0 to 4 are blanked and the read
                                    // of index 5 ends the loop; the list is rewritten below.
                                    while (true)
                                    {
                                        string partGuid = string.Empty;
                                        if (!velnotoConn.GetUserProperty("VelnotoPart" + partIdx, ref partGuid))
                                        {
                                            break;
                                        }
                                        velnotoConn.SetUserProperty("VelnotoPart" + partIdx, string.Empty);
                                        partIdx++;
                                    }
                                    velnotoConn.SetUserProperty("VelnotoCheckRevised", 0);
                                    velnotoConn.SetUserProperty("VelnotoSharedParent", string.Empty);
                                    velnotoConn.SetUserProperty("VelnotoSharedChild", string.Empty);
                                    if (!velnotoConn.Modify())
                                    {
                                        Log.Instance.WriteError(componentId, 0, mainGuid, secondaryGuid, Log.PartType.Component, componentId, "Could not modify component!", Log.ErrLevel.Error);
                                        continue;
                                    }
                                    cleanChilds(velnotoConn);
                                    string wrongRequest = string.Empty;
                                    // A stored wrong request is replaced with a single space
                                    // whenever the property can be read.
                                    if (velnotoConn.GetDynamicStringProperty("VelnotoWrongRequest", ref wrongRequest))
                                    {
                                        velnotoConn.SetDynamicStringProperty("VelnotoWrongRequest", " ");
                                    }
                                    AsignChildToMaster(model, connParents, velnotoConn.Identifier.GUID.ToString().ToUpper());
                                    velnotoConn.SetUserProperty("VelnotoCheckRevised", 2);
                                    // The reinsert value comes from the last connection, so a
                                    // reinsert flag on the final connection moves the whole
                                    // component to the alias list.
                                    if (reinsert)
                                    {
                                        VelnotoConnModAlias.Add(velnotoConn.Identifier.GUID.ToString().ToUpper());
                                    }
                                    else
                                    {
                                        VelnotoConnMod.Add(velnotoConn.Identifier.GUID.ToString().ToUpper());
                                    }
                                }
                                // Read after insert or modify, and merged into the session's
                                // aLists at the end of this component.
                                AssemblyLists compAssemblyLists = memMappedFile.ReadAssemblyLists();
                                connParents.Clear();

                                // Mark the parts created by the component
                                ModelObjectEnumerator children = velnotoConn.GetChildren();
                                List<ModelObject> childObjects = new List<ModelObject>();
                                foreach (ModelObject childObj in children)
                                {
                                    if (childObj is BaseWeld || childObj is BoltGroup || childObj is Part || childObj is Tekla.Structures.Model.Boolean)
                                    {
                                        childObjects.Add(childObj);
                                    }
                                }
                                // partIndex counts only recorded objects, so indices stay
                                // contiguous: three parts and one skipped weld give VelnotoPart0
                                // to VelnotoPart2, which the clearing loop above depends on next
                                // time.
                                int partIndex = 0;
                                foreach (ModelObject childObj in childObjects)
                                {
                                    if (childObj is BaseWeld)
                                    {
                                        BaseWeld weld = (BaseWeld)childObj;
                                        string sharedParent = string.Empty;
                                        velnotoConn.GetUserProperty("VelnotoSharedParent", ref sharedParent);
                                        // Welds to plates of the shared parent component are not ours
                                        if (weld.MainObject is ContourPlate && !childObjects.Contains(weld.MainObject))
                                        {
                                            ModelObject father = weld.MainObject.GetFatherComponent();
                                            if (father != null && father.Identifier.GUID.ToString().ToUpper() == sharedParent)
                                            {
                                                continue;
                                            }
                                        }
                                    }
                                    MarkPart(childObj, velnotoConn.Identifier.GUID.ToString().ToUpperInvariant());
                                    velnotoConn.SetUserProperty("VelnotoPart" + partIndex, model.GetGUIDByIdentifier(childObj.Identifier).ToUpperInvariant());
                                    partIndex++;
                                }
                                // Every secondary gets StampPositionOrig once the component is in
                                // place.
                                for (int sec = 0; sec <= secondaries.Count - 1; sec++)
                                {
                                    StampPositionOrig((Part)secondaries[sec]);
                                }
                                // When dynamic properties can be used, the data is stored on the
                                // component directly. Otherwise it goes to a .qnt file in the
                                // model's Velnoto folder, named by local time to the millisecond
                                // in the form yyyyMMdd_HHmmssfff, and only that file name is
                                // stored in VelnotoData.
                                if (isDynamicValid())
                                {
                                    velnotoConn.SetDynamicStringProperty("VelnotoDinData", data);
                                }
                                else
                                {
                                    // Store the data in a file in the model folder
                                    DirectoryInfo dataDir = Directory.CreateDirectory(model.GetInfo().ModelPath + "\\Velnoto\\");
                                    string dataName = DateTime.Now.ToString("yyyyMMdd_HHmmssfff");
                                    using (FileStream fs = File.Create(Path.Combine(dataDir.FullName, dataName + ".qnt")))
                                    {
                                        using (StreamWriter sw = new StreamWriter(fs))
                                        {
                                            sw.WriteLine(data);
                                        }
                                    }
                                    velnotoConn.SetUserProperty("VelnotoData", dataName + ".qnt");
                                }
                                // Only components that reach this point are added to
                                // lComponentList and counted as completed. Components deleted
                                // after the log read-back are removed from the list and uncounted
                                // again.
                                aLists.ConcatLists(compAssemblyLists);
                                lComponentList.Add(model.GetGUIDByIdentifier(velnotoConn.Identifier).ToUpperInvariant());
                                CompletedConnections++;
                            }
                            catch (VelnotoException)
                            {
                            }
                            catch (Exception compEx)
                            {
                                string errMsg = string.Format(CultureInfo.InvariantCulture, "Unhandled exception was thrown while creating component: {0}. Exception:", componentId);
                                errMsg += compEx.ToString();
                                logger.Log(string.Format(CultureInfo.InvariantCulture, "Connect: {0}.", errMsg));
                                if (!Log.Instance.WriteError(componentId, 0, string.Empty, string.Empty, Log.PartType.Component, componentId, errMsg, Log.ErrLevel.Error))
                                {
                                    MessageBox.Show("Could not open/find log file. Error Message: " + errMsg, "Error Creating Component", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                }
                            }
                            // Reached after a success and after caught exceptions. The continue
                            // paths that count a component advance progress themselves, and
                            // Finished turns true once numComps reaches the component count.
                            numComps++;
                            Progress = (int)Math.Round((double)(numComps * 100) / (double)totalCompsDist);
                            Finished = numComps >= totalComps;
                            NotifyProgress(async, Progress);
                        }
                        // After the last component, the work plane is restored, the mapped file is
                        // released and assemblies are built for the session.
                        SetOriginalPlane(model);
                        memMappedFile.Dispose();
                        memMappedFile = null;
                        AssembleAssemblies(model);
                    }
                    // Independent connections are set up as no-connections whether or not the
                    // session had components.
                    if (independentConnections != null)
                    {
                        foreach (json.JsonNamedValue noConn in independentConnections)
                        {
                            SetNoConn(model, noConn, sessionId, sessionName, jobId, extractTime, "");
                        }
                    }
                    // The reader is closed after the first session; later sessions call Close
                    // again on the same reader.
                    file.Close();
                    NotifyProgress(async, 100);
                    // The log is closed before ErrorTable reads it back below.
                    Log.Instance.Close();

                    ErrorTable errList = new ErrorTable(Log.Instance);
                    if (errList.cTable != null)
                    {
                        // Only rows at level Error count, and each one adds a line to
                        // VelnotoErrors. When a row names a component GUID, that GUID leaves
                        // lComponentList and the first of the new, modified or alias lists that
                        // holds it, and the component, when it is found, is deleted and uncounted.
                        foreach (DataRow row in errList.cTable.Rows)
                        {
                            if ((string)row["error_level"] == "Error")
                            {
                                VelnotoErrors.Add("Component ID: " + (string)row["component_id"] + ", Main GUID:" + (string)row["main_guid"] + ", Secondary GUID:" + (string)row["secondary_guid"]
                                             + " --> " + (string)row["message"]);
                                if (!string.IsNullOrEmpty((string)row["component_guid"]))
                                {
                                    string guid = (string)row["component_guid"];
                                    guid = guid.ToUpperInvariant();
                                    Identifier id = model.GetIdentifierByGUID(guid);
                                    lComponentList.Remove(guid);
                                    if (id != null)
                                    {
                                        ModelObject obj = model.SelectModelObject(id);
                                        if (obj != null)
                                        {
                                            string guid2 = obj.Identifier.GUID.ToString().ToUpper();
                                            if (VelnotoConnNew.Contains(guid2))
                                            {
                                                VelnotoConnNew.Remove(guid2);
                                            }
                                            else if (VelnotoConnMod.Contains(guid2))
                                            {
                                                VelnotoConnMod.Remove(guid2);
                                            }
                                            else if (VelnotoConnModAlias.Contains(guid2))
                                            {
                                                VelnotoConnModAlias.Remove(guid2);
                                            }
                                            obj.Delete();
                                            CompletedConnections--;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    logger.Log(string.Format(CultureInfo.InvariantCulture, "Connect: CompletedConnections: {0}.", CompletedConnections));
                    // A session is registered only if at least one component survived.
                    // VelnotoNumSessions is incremented, starting from 0 when absent, and the
                    // session id is stored under the new number, so with two sessions already
                    // recorded this one goes into VelnotoSession_3.
                    if (CompletedConnections > 0)
                    {
                        ProjectInfo info = model.GetProjectInfo();
                        int iSessNum = 0;
                        if (!info.GetUserProperty("VelnotoNumSessions", ref iSessNum))
                        {
                            iSessNum = 0;
                        }
                        iSessNum++;
                        info.SetUserProperty("VelnotoNumSessions", iSessNum);
                        string sPropName = "VelnotoSession_" + iSessNum;
                        info.SetUserProperty(sPropName, sessionId);
                        info.SetUserProperty("JobId", jobId);
                        updatePref();
                    }
                    // The next modification number is one above the larger of the stored iModNum,
                    // which is -1 when absent, and ListenerNumConn: 4 and 6 give 7. The same value
                    // is handed to the listener when it resumes.
                    int fileModNum = -1;
                    model.GetProjectInfo().GetUserProperty("iModNum", ref fileModNum);
                    int iHigherModNum = Math.Max(fileModNum, ListenerNumConn);
                    model.GetProjectInfo().SetUserProperty("iModNum", iHigherModNum + 1);
                    // Superseded components are deleted only after all new and modified ones are
                    // in place.
                    foreach (Connection con in connToDelete)
                    {
                        con.Delete();
                    }

                    // Changes are committed only when something was created, modified or removed
                    // in this session.
                    if (VelnotoNoCon.Count > 0 || connToDelete.Count > 0 || CompletedConnections > 0)
                    {
                        model.CommitChanges("VelnotoConnection");
                    }
                    ms = ModelHistory.GetCurrentModificationStamp();
                    logger.Log("Connect: Continuing listener.");
                    // The listener resumes with the GUIDs of this session's surviving components
                    // and the new modification number.
                    handler.ContinueListener(lComponentList, iHigherModNum + 1);
                    // The thread then waits one second before the next session starts or the
                    // method returns.
                    System.Threading.Thread.Sleep(1000);
                }
            }
        }
    }
}
