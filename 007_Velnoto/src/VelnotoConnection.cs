/*
 * Runs one Velnoto component in Tekla from a JSON design. The design is read from a named pipe, or
 * else from data stored with the component. The code resets the static state that helper code
 * shares during a run, then builds each connection and inserts its parts. After that it inserts
 * plate washers and then bolt arrays, which can refer to both, and writes the resulting assembly
 * lists to a memory-mapped file named by session. Every exit path closes the log, and the result
 * is false on any failure.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Tekla.Structures;
using Tekla.Structures.Model;
using Tekla.Structures.Plugins;
using Velnoto.json;

namespace Velnoto
{
    // The "VelnotoConnection" component that Velnoto Connect (004) inserts for each designed connection.
    [Plugin("VelnotoConnection")]
    [AutoDirectionType(AutoDirectionTypeEnum.AUTODIR_GLOBAL_Z)]
    [PositionType(PositionTypeEnum.COLLISION_PLANE)]
    public class VelnotoConnection : ConnectionBase
    {
        // Stiffener plates made in this run, by stiffener id (shared between the connections of a component).
        public static Dictionary<int, ContourPlate> stiffeners = new Dictionary<int, ContourPlate>();
        // The Tekla component being run.
        public static Tekla.Structures.Model.Connection currentConn;
        // GUIDs of earlier Velnoto components this one was designed with (comp "connParents").
        public static string[] connParents;
        // True while an angle brace is moved onto its gusset (AngleBeamPreps).
        public static bool angleMoved;
        // Result of the run; false marks the component as revised.
        public static bool Connresult;

        /// <summary>
        /// Plugin input: name keys the pipe, sessionid names the log session and the mapped file,
        /// and MainBeam/SecondBeam go into the error log.
        /// </summary>
        private readonly StructuresData data;

        public VelnotoConnection(StructuresData data)
        {
            this.data = data;
        }

        public override bool Run()
        {
            Model model = new Model();
            // This is null when the identifier does not select a connection; GetStoredData then
            // returns null.
            currentConn = model.SelectModelObject(Identifier) as Tekla.Structures.Model.Connection;
            // These fields are static, so they are reset at the start of every run; otherwise
            // values from an earlier component would leak into this one.
            stiffeners = new Dictionary<int, ContourPlate>();
            connParents = new string[0];
            angleMoved = false;
            Connresult = true;
            int componentId = 0;
            try
            {
                // Velnoto Connect serves the design on the pipe; a component run again by Tekla has it stored.
                string text = VelnotoPipe.Read("VelnotoPipe_" + data.name) ?? GetStoredData(model);
                // An empty design ends the run as a failure without a log entry, but the finally
                // block still closes the log.
                if (string.IsNullOrEmpty(text))
                {
                    return false;
                }
                TextReader reader = new StringReader(text.Trim());
                JsonObject root = JsonObject.ReadObject(ref reader);
                // First throws when no item matches. This falls to the general catch and is logged
                // with componentId still 0.
                JsonNamedValue session = root.lItems.First(item => item.sName == "Session");
                JsonNamedValue comp = root.lItems.First(item => item.sName != "Session");
                // The component id is the name of the non-session item; a name that does not parse
                // leaves it 0.
                int.TryParse(comp.sName, NumberStyles.Any, CultureInfo.InvariantCulture, out componentId);

                // The log file is set early so that errors from every later step land in it.
                Log.Instance.SetFilename(comp.GetString("error_log", string.Empty, Prec.INVARIANT));
                int.TryParse(data.sessionid, NumberStyles.Any, CultureInfo.InvariantCulture, out int sessionId);
                Log.Instance.SessionId = sessionId;
                bool imperial = false;
                TeklaStructuresSettings.GetAdvancedOption("XS_IMPERIAL", ref imperial);
                // Constants must be set for the unit system before any geometry code reads them;
                // RoundUp, for example, divides by Constants.ROUND_VALUE.
                Constants.Initialize(imperial);
                QWeld.GetAISCWeldMark();
                ModelT modelt = new ModelT(model);
                InputVariables inputVars = new InputVariables(session);
                // Empty entries are dropped, so an empty or missing string gives an empty array.
                // For example, "a,,b" gives two GUIDs.
                connParents = comp.GetString("connParents", string.Empty, Prec.INVARIANT).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                Dictionary<int, Connection> connectionMap = new Dictionary<int, Connection>();
                foreach (JsonNamedValue jConn in comp.GetList("Connections", Prec.INVARIANT) ?? new List<JsonNamedValue>())
                {
                    Connection conn = new Connection(modelt, componentId, inputVars, jConn);
                    // Connections with the same id overwrite each other; only the last one stays
                    // in the map used by plate washers and bolts.
                    connectionMap[conn.iConnectionID] = conn;
                    // Parts are inserted per connection before any bolts, because the bolts are
                    // placed through them afterwards.
                    InsertParts(conn, jConn, componentId, comp.GetList("BoltArrays", Prec.INVARIANT));
                }

                Dictionary<int, BoltedPart> plateWasherMap = new Dictionary<int, BoltedPart>();
                foreach (JsonNamedValue jPW in comp.GetList("PlateWashers", Prec.INVARIANT) ?? new List<JsonNamedValue>())
                {
                    // int.Parse throws on a non-numeric name, which the general catch turns into a
                    // logged failure.
                    plateWasherMap[int.Parse(jPW.sName, CultureInfo.InvariantCulture)] = new PlateWasher(modelt, componentId, jPW, connectionMap).Insert();
                }

                Dictionary<int, Tuple<bool, List<int>>> assemblyLists = new Dictionary<int, Tuple<bool, List<int>>>();
                JsonNamedValue boltedParts = comp.GetNamedValue("BoltedParts", Prec.INVARIANT);
                foreach (JsonNamedValue jBA in comp.GetList("BoltArrays", Prec.INVARIANT) ?? new List<JsonNamedValue>())
                {
                    // Each bolt array adds its entries to the shared assemblyLists, which are
                    // written once after all arrays are done.
                    new BeamBolts(modelt, componentId, jBA, boltedParts, plateWasherMap, connectionMap).BoltBeam(assemblyLists);
                }
                using (MemMappedFile memMappedFile = new MemMappedFile("Velnoto" + data.sessionid))
                {
                    memMappedFile.WriteAssemblyLists(assemblyLists);
                }
                // Connresult starts true but is static, so code called during the run can set it
                // to false and mark the component as revised.
                return Connresult;
            }
            catch (VelnotoException)
            {
                // No log entry is written at this point.
                return false;
            }
            catch (Exception e)
            {
                Log.Instance.WriteError(componentId, 0, data.MainBeam, data.SecondBeam, Log.PartType.Component, componentId,
                    "Unhandled exception was thrown while creating component: " + e);
                return false;
            }
            finally
            {
                Log.Instance.Close();
            }
        }

        // The design stored with the component: the dynamic string, else the .qnt file in the model's Velnoto folder.
        private string GetStoredData(Model model)
        {
            // Returns null when nothing is stored, which Run treats as an empty design.
            string text = string.Empty;
            string dataName = string.Empty;
            if (currentConn == null)
            {
                return null;
            }
            // A non-blank dynamic string wins over the file.
            if (currentConn.GetDynamicStringProperty("VelnotoDinData", ref text) && !string.IsNullOrWhiteSpace(text))
            {
                return text;
            }
            if (!currentConn.GetUserProperty("VelnotoData", ref dataName) || string.IsNullOrEmpty(dataName))
            {
                return null;
            }
            // The user property holds a file name under the model folder's Velnoto subfolder; a
            // missing file gives null.
            string file = Path.Combine(model.GetInfo().ModelPath, "Velnoto", dataName);
            return File.Exists(file) ? File.ReadAllText(file) : null;
        }

        // Builds the parts of one connection from the objects that Velnoto Connect put under its keys.
        private static void InsertParts(Connection conn, JsonNamedValue jConn, int componentId, List<JsonNamedValue> boltArrays)
        {
            // This holds at most the one doubler of this connection. It is passed to stiffeners,
            // side plates, shear plates and angle groups.
            Dictionary<int, Doubler> doublers = new Dictionary<int, Doubler>();
            JsonNamedValue jObj = GetObject(jConn, "doubler_id");
            if (jObj != null)
            {
                Doubler doubler = new Doubler(conn, jObj);
                doublers[doubler.iId] = doubler;
                doubler.InsertConnection();
            }
            StiffenerGroup stiffenerGroup = null;
            // jObj is reused: each test both fetches the next key's object and checks it.
            if ((jObj = GetObject(jConn, "stiffener_group_id")) != null)
            {
                stiffenerGroup = new StiffenerGroup(conn, jObj, doublers);
                stiffenerGroup.InsertConnection();
            }
            if ((jObj = GetObject(jConn, "flange_plate_id")) != null)
            {
                conn.sidePlateGroup = new SidePlateGroup(conn, jObj, doublers);
                conn.sidePlateGroup.InsertSidePlates();
            }
            if ((jObj = GetObject(jConn, "beam_preps_id")) != null)
            {
                conn.cBeamPreps = new BeamPreps(conn, jObj);
                // stiffenerGroup is null here when the connection has no stiffener group, so the
                // stiffener group has to be inserted before this step.
                conn.cBeamPreps.LoadDirectWeld(stiffenerGroup);
            }
            if ((jObj = GetObject(jConn, "hss_beam_preps_id")) != null)
            {
                conn.cHSSBeamPreps = new HSSBeamPreps(conn, jObj);
            }
            if ((jObj = GetObject(jConn, "angle_beam_preps_id")) != null)
            {
                conn.cAngleBeamPreps = new AngleBeamPreps(conn, jObj);
            }
            if ((jObj = GetObject(jConn, "shear_plate_id")) != null)
            {
                new ShearPlate(conn, jObj, doublers, stiffenerGroup).InsertConnection();
            }
            if ((jObj = GetObject(jConn, "angle_group_id")) != null)
            {
                new AngleGroup(conn, jObj, doublers, stiffenerGroup).InsertConnection();
            }
            if ((jObj = GetObject(jConn, "end_plate_id")) != null)
            {
                new EndPlate(conn, jObj, componentId, boltArrays, stiffenerGroup).Insert();
            }
            if ((jObj = GetObject(jConn, "gusset_id")) != null)
            {
                GussetPlate gusset = new GussetPlate(conn, jObj);
                JsonNamedValue jKnife = GetObject(jConn, "knife_plate_id");
                if (jKnife != null)
                {
                    // A knife plate, when present, is inserted together with the gusset.
                    gusset.Insert(new KnifePlate(conn, jKnife));
                }
                else
                {
                    // Tells the gusset whether an angle brace will be cut off against it.
                    gusset.Insert(conn.cAngleBeamPreps != null);
                }
                if (conn.cHSSBeamPreps != null)
                {
                    conn.cHSSBeamPreps.CutOffHSSBeam();
                    // The slots go into the knife plate when there is one, else into the gusset
                    // plate.
                    conn.cHSSBeamPreps.DoSlots(jKnife != null ? conn.knifePlate.cContourPlate : gusset.cPlate);
                }
                // Angle braces are cut off only in the gusset branch, after the gusset exists.
                conn.cAngleBeamPreps?.CutOffAngleBeam(gusset);
            }
            if (GetObject(jConn, "claw_angles_group_id") != null)
            {
                // With claw angles, the I-beam end is cut off here; beam preps may be absent,
                // hence the null check.
                conn.cBeamPreps?.CutOffIBeam();
            }
            // No part of the connection prepared the secondary member's end (e.g. flange plates, direct welds).
            if (conn.cBeamPreps != null && !conn.cBeamPreps.bBeamPrepsDone)
            {
                // This step runs last, after every part above had its chance to prepare the member
                // end.
                conn.cBeamPreps.DoBeamPreps(conn);
            }
        }

        // The object under the key; a key that Velnoto Connect did not resolve to an object holds no part.
        private static JsonNamedValue GetObject(JsonNamedValue jConn, string key)
        {
            JsonNamedValue value = jConn.GetNamedValue(key, Prec.INVARIANT);
            // A key that is missing, or that holds a non-object value such as a plain number,
            // yields null, so that part is skipped.
            return value != null && value.Type == JValueType.jobject ? value : null;
        }
    }
}
