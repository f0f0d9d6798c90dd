/*
 * Two threads share the static state: Main polls the model while the pipe thread answers pause and
 * continue requests. The pipe thread changes paused, the stamp and the re-engineering sets only
 * under ModelHandler.GetModifiedObjectsLock, which each poll holds while it checks. A poll
 * compares modification stamps and passes each changed object to CheckUserPropsChanged, which
 * recurses between components and their members and fills the static queues. ApplyChanges then
 * drains them: deletions, property writes, one commit when anything was queued, and one
 * listener_export macro for components newly listed for re-engineering.
 */
global using InspectVelnoto;    // 003's UnitHandler.cs is compiled into TorroVel; ModelHandler calls it by its plain name
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading;
using Tekla.Structures.Model;
using Tekla.Structures.Model.History;

namespace TorroVel {
    // The Velnoto listener. WelviRix starts it as "TorroVel.exe <teklaPid>". It watches the model for changes of
    // Velnoto-stamped objects (ModelHistory, from its last stamp), runs ModelHandler's checks on them, applies what
    // they queue (udaList, conntoDelete), commits, and ends with 0 when Tekla Structures (the pid) is gone.
    // Velnoto Connect pauses it over the pipe "TorroVel" while an import runs (ListenerHandler).
    public class TorroVel {

        /// <summary>
        /// Keyed by component GUID. ApplyChanges drops every key of dReengComponentsN from
        /// dReengComponentsY and clears N, so an entry in N cancels one in Y. Y keeps its entries
        /// across polls until its component is deleted or a CONTINUE clears it.
        /// </summary>
        public static Dictionary<string, Connection> dReengComponentsY = new Dictionary<string, Connection>();
        public static Dictionary<string, Connection> dReengComponentsN = new Dictionary<string, Connection>();
        /// <summary>
        /// DeleteComponent adds each component once, matched by Identifier; ApplyChanges empties
        /// the list every poll.
        /// </summary>
        public static List<Connection> conntoDelete = new List<Connection>();
        /// <summary>
        /// ApplyChanges only logs each offset's length and clears the dictionary.
        /// </summary>
        public static Dictionary<string, Tekla.Structures.Geometry3d.Vector> beamsToMove = new Dictionary<string, Tekla.Structures.Geometry3d.Vector>();
        public static List<UDAmod> udaList = new List<UDAmod>();

        public const string PipeName = "TorroVel";
        /// <summary>
        /// Milliseconds slept between polls.
        /// </summary>
        public static int PollTime = 500;
        public static ModelHandler handler;
        public static ModificationStamp stamp;
        public static volatile bool paused;
        /// <summary>
        /// GUIDs already handed to listener_export; they are not sent again until a CONTINUE clears
        /// the set.
        /// </summary>
        private static readonly HashSet<string> exportedReeng = new HashSet<string>();

        // A user property write queued by ModelHandler: type 'i' int, 'd' double, 's' string.
        public class UDAmod {
            public readonly string guid;
            public readonly string name;
            public readonly char type;
            public readonly object value;

            public UDAmod(string guid, string name, char type, object value) {
                this.guid = guid;
                this.name = name;
                this.type = type;
                this.value = value;
            }

            /// <summary>
            /// The boxed value must be of the type its char names: an 'i' holding a boxed double
            /// throws InvalidCastException. Any char other than 'i' or 'd' is written as a string.
            /// Returns false when the GUID finds no object.
            /// </summary>
            public bool Apply() {
                var mo = ModelHandler.GetModelObject(guid);
                if (mo == null)
                    return false;
                if (type == 'i')
                    return mo.SetUserProperty(name, (int)value);
                if (type == 'd')
                    return mo.SetUserProperty(name, (double)value);
                return mo.SetUserProperty(name, (string)value);
            }

            public override bool Equals(object obj) {
                var other = obj as UDAmod;
                // Values are compared with object.Equals, so a boxed 3 and a boxed 3.0 differ.
                // GetHashCode uses guid and name only, which equal instances share.
                return other != null && other.guid == guid && other.name == name && other.type == type && Equals(other.value, value);
            }

            public override int GetHashCode() {
                return (guid + name).GetHashCode();
            }
        }

        public static int Main(string[] args) {
            uint pid;
            // Exit codes: 2 for a missing or non-numeric pid such as "abc"; 1 when no model is
            // open while Tekla still runs, or on any exception; 0 once Tekla is gone.
            if (args.Length < 1 || !uint.TryParse(args[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out pid)) {
                ListenerLog.WriteData("TorroVel expects the Tekla Structures process id as argument.");
                return 2;
            }
            ListenerLog.WriteData(String.Format(CultureInfo.InvariantCulture, "TorroVel started, Tekla PID: {0}", pid));
            try {
                handler = new ModelHandler(pid);
                if (!handler.CheckConnection()) {
                    ListenerLog.WriteData("No model open in Tekla Structures.");
                    return TeklaRunning() ? 1 : 0;
                }
                // A new TransformationPlane is the global plane, so the coordinates the checks
                // read are global.
                ModelHandler.model.GetWorkPlaneHandler().SetCurrentTransformationPlane(new TransformationPlane());
                // The baseline is taken before the pipe opens, so only later changes are checked.
                stamp = ModelHistory.GetCurrentModificationStamp();
                StartPipe();
                handler.WriteStamps("Listening");

                while (TeklaRunning()) {
                    Thread.Sleep(PollTime);
                    // The lock is taken even while paused, so a PAUSE request waits for a running
                    // check to finish before it is answered.
                    lock (ModelHandler.GetModifiedObjectsLock) {
                        if (!paused)
                            CheckModel();
                    }
                }
                ListenerLog.WriteData("Tekla no longer running. Quitting.");
                return 0;
            }
            catch (Exception ex) {
                ListenerLog.WriteData("Exception thrown, quitting: " + ex);
                return 1;
            }
        }

        public static bool TeklaRunning() {
            try {
                // Any failure, such as a process id that no longer exists, counts as not running.
                return !Process.GetProcessById((int)ModelHandler.iPapaPID).HasExited;
            }
            catch {
                return false;
            }
        }

        public static void DoLog(string message) {
            ListenerLog.WriteData(message);
        }

        // Checks the objects changed since the last stamp, then applies and commits what the checks queued.
        public static void CheckModel() {
            var current = ModelHistory.GetCurrentModificationStamp();
            // Equal local and server stamps mean nothing changed since the last poll.
            if (current.LocalStamp == stamp.LocalStamp && current.ServerStamp == stamp.ServerStamp)
                return;
            var modified = ModelHistory.GetModifiedObjects(stamp);
            // The stamp read before the query becomes the new baseline, so changes made after that
            // read come up again on the next poll.
            stamp = current;

            // Per poll, partsChecked holds every GUID visited, so each object is checked once and
            // the recursion between components and members ends. alreadyCheckedComps keeps each
            // component's lost result.
            var alreadyCheckedComps = new Dictionary<string, bool>();
            var partsChecked = new SortedSet<string>();
            string localString = String.Empty;
            while (modified.MoveNext()) {
                if (modified.Current != null)
                    CheckUserPropsChanged(modified.Current, alreadyCheckedComps, true, ref localString, ref partsChecked, true, false);
            }
            if (!String.IsNullOrEmpty(localString))
                ListenerLog.WriteData("Changes found:\r\n" + localString);
            ApplyChanges();
        }

        public static void ApplyChanges() {
            var beams = new List<ModelObject>();
            foreach (var conn in conntoDelete) {
                // A component that can no longer be selected is skipped and not deleted, but it
                // still leaves the queue below.
                if (!conn.Select())
                    continue;
                // Members are read before Delete, as they are cleaned after the components are
                // gone.
                beams.Add(conn.GetPrimaryObject());
                foreach (ModelObject secondary in conn.GetSecondaryObjects())
                    beams.Add(secondary);
                ListenerLog.WriteData(String.Format("Deleting component: {0}", ModelHandler.GetGUID(conn)));
                dReengComponentsY.Remove(ModelHandler.GetGUID(conn));
                conn.Delete();
            }
            // the members of a deleted component lose the stamps of its end
            foreach (var beam in beams)
                if (beam != null && beam.Select())
                    handler.CleanVelnotoBeam(beam);
            bool commit = conntoDelete.Count > 0;
            conntoDelete.Clear();

            foreach (var move in beamsToMove)
                ListenerLog.WriteData(String.Format(CultureInfo.InvariantCulture, "Beam {0} is off its stamped origin by {1:0.##}", move.Key, move.Value.GetLength()));
            beamsToMove.Clear();

            foreach (var mod in udaList) {
                // A write that fails or finds no object is not logged and does not by itself cause
                // a commit.
                if (mod.Apply()) {
                    ListenerLog.WriteData(String.Format(CultureInfo.InvariantCulture, "UDA set: GUID: {0}, {1} = {2}", mod.guid, mod.name, mod.value));
                    commit = true;
                }
            }
            udaList.Clear();

            if (commit) {
                ModelHandler.Commit("TorroVel");
                // Re-reading the stamp after the commit puts the listener's own changes behind the
                // baseline, so the next poll does not check them.
                stamp = ModelHistory.GetCurrentModificationStamp();
                handler.WriteStamps("Changes committed");
            }

            foreach (var guid in dReengComponentsN.Keys)
                dReengComponentsY.Remove(guid);
            dReengComponentsN.Clear();
            // Only GUIDs not yet exported are taken: with Y {A, B} and exported {A}, B alone is
            // selected and exported becomes {A, B}. They are marked before the macro starts, so a
            // failed start is not retried until a CONTINUE.
            var reengineer = dReengComponentsY.Keys.Where(g => !exportedReeng.Contains(g)).ToList();
            if (reengineer.Count > 0) {
                ListenerLog.WriteData("Components to re-engineer: " + String.Join(";", reengineer));
                exportedReeng.UnionWith(reengineer);
                bool started = false;
                try {
                    // listener_export exports the selected components (IxleVia's Reengineer export)
                    new Tekla.Structures.Model.UI.ModelObjectSelector().Select(new System.Collections.ArrayList(reengineer.Select(g => dReengComponentsY[g]).ToList()));
                    // Any exception from the selection or the macro is swallowed, and a failed
                    // start shows only as the log line below.
                    started = ModelHandler.DoImportExportMacro("listener_export");
                }
                catch (Exception) {
                }
                if (!started)
                    ListenerLog.WriteData("Couldn't start IxleVia listener_export.");
            }
        }

        // Checks one changed object: a Velnoto component, a part a Velnoto component made (stamped VelnotoComponent),
        // or a member whose ends carry Velnoto connections (Velnoto1CompGUID, Velnoto2CompGUID) or no-connection markers.
        public static bool CheckUserPropsChanged(ModelObject mo, Dictionary<string, bool> alreadyCheckedComps, bool logchanges, ref string localString, ref SortedSet<string> partsChecked, bool checkComponents, bool fromComponent) {
            string guid = ModelHandler.GetGUID(mo);
            // An object without a GUID, or one already visited this poll, returns false at once.
            if (String.IsNullOrEmpty(guid) || partsChecked.Contains(guid))
                return false;
            partsChecked.Add(guid);

            var component = mo as Connection;
            if (component != null) {
                // Only components named VelnotoConnection are checked. One already checked returns
                // false here, even if it was found lost.
                if (component.Name != "VelnotoConnection" || alreadyCheckedComps.ContainsKey(guid))
                    return false;
                // True means the component lost parts and is queued for deletion; otherwise its
                // members are checked in turn.
                bool lost = handler.ComponentChanged(component, alreadyCheckedComps, logchanges);
                alreadyCheckedComps[guid] = lost;
                if (lost)
                    DeleteComponent(component, ref localString, "parts of it were deleted");
                else
                    handler.ComponentBeamsChanged(component, alreadyCheckedComps, logchanges, ref localString, ref partsChecked, true);
                return lost;
            }

            string compGuid = String.Empty;
            if (mo.GetUserProperty("VelnotoComponent", ref compGuid) && !String.IsNullOrEmpty(compGuid)) {
                var comp = handler.GetComponent(compGuid);
                if (checkComponents && comp != null)
                    CheckUserPropsChanged(comp, alreadyCheckedComps, logchanges, ref localString, ref partsChecked, false, false);
                var ret = ModelHandler.PartChanged(mo, logchanges);
                // An empty first entry from PartChanged ends the check with false. Otherwise its
                // second entry is logged, and the component, if still selectable, is marked
                // revised.
                if (String.IsNullOrEmpty(ret[0]))
                    return false;
                localString += ret[1];
                if (comp != null && comp.Select())
                    FlagRevised(comp);
                return true;
            }

            var part = mo as Part;
            if (part == null)
                return false;
            bool changed = false;
            if (checkComponents)
                handler.RemoveBadConnections(part);
            // Each end reads its own properties, e.g. Velnoto2CompGUID and Velnoto2NoCompGUID for
            // end 2.
            for (int end = 1; end <= 2; end++) {
                string side = end.ToString(CultureInfo.InvariantCulture);
                compGuid = String.Empty;
                if (!part.GetUserProperty("Velnoto" + side + "CompGUID", ref compGuid) || String.IsNullOrEmpty(compGuid)) {
                    string noComp = String.Empty;
                    // An end without a component GUID is reverted only when its no-connection
                    // marker names a component that no longer exists.
                    if (part.GetUserProperty("Velnoto" + side + "NoCompGUID", ref noComp) && !String.IsNullOrEmpty(noComp) && handler.GetComponent(noComp) == null) {
                        localString += "No-connection marker of end " + side + " of " + guid + " was deleted\r\n";
                        handler.RevertNoConnectionBeam(part, end);
                        changed = true;
                    }
                    continue;
                }

                var comp = handler.GetComponent(compGuid);
                if (comp == null) {
                    localString += "Component " + compGuid + " of end " + side + " of " + guid + " was deleted\r\n";
                    handler.CleanVelnotoBeam(part);
                    changed = true;
                    continue;
                }
                if (checkComponents)
                    CheckUserPropsChanged(comp, alreadyCheckedComps, logchanges, ref localString, ref partsChecked, false, false);

                // A moved member invalidates the end's component: it is queued for deletion, the
                // end is reverted, and the forces check is skipped for this end.
                var moved = ModelHandler.BeamChanged(part, true, true, logchanges);
                if (!String.IsNullOrEmpty(moved[0])) {
                    localString += moved[1];
                    DeleteComponent(comp, ref localString, "its member " + guid + " changed");
                    handler.RevertBeam(part, end == 1, true);
                    changed = true;
                    continue;
                }

                bool isJobID = false;
                var forces = handler.ForcesChanged(part, ref isJobID, end == 1, logchanges);
                if (!String.IsNullOrEmpty(forces[0])) {
                    // the end's design results no longer hold; ForcesChanged lists the component to re-engineer when the end is set to
                    localString += forces[1];
                    handler.RevertForces(part, end == 1, true);
                    changed = true;
                }
            }
            return changed;
        }

        /// <summary>
        /// A component reached from several members is queued and logged once, matched by
        /// Identifier.
        /// </summary>
        public static void DeleteComponent(Connection component, ref string localString, string reason) {
            if (conntoDelete.Any(c => c.Identifier.Equals(component.Identifier)))
                return;
            localString += "Component " + ModelHandler.GetGUID(component) + " is deleted: " + reason + "\r\n";
            conntoDelete.Add(component);
        }

        // A Velnoto component whose parts were edited by hand: it and the ends of its members are marked revised.
        public static void FlagRevised(Connection component) {
            var compGuid = ModelHandler.GetGUID(component);
            ListenerLog.WriteData(String.Format("Component revised by hand: {0}", compGuid));
            ModelHandler.SetUDA(component, "VelnotoRevised", "True");
            foreach (ModelObject secondary in component.GetSecondaryObjects()) {
                for (int end = 1; end <= 2; end++) {
                    string guid = String.Empty;
                    // The stored GUID is upper-cased before it is compared with GetGUID's result,
                    // so only ends pointing to this component are flagged. An end of another
                    // component on the same member is left as it is.
                    if (secondary.GetUserProperty(String.Format(CultureInfo.InvariantCulture, "Velnoto{0}CompGUID", end), ref guid) && guid.ToUpperInvariant() == compGuid)
                        ModelHandler.SetUDA(secondary, String.Format(CultureInfo.InvariantCulture, "Velnoto{0}Revised", end), "True");
                }
            }
        }

        // The pipe Velnoto Connect's ListenerHandler calls: "PAUSE <serverStamp> <localStamp> <n>" and
        // "CONTINUE <modNum> <guid>;<guid>;...", each answered with one line.
        public static void StartPipe() {
            // A background thread does not keep the process alive once Main returns.
            var thread = new Thread(ServePipe) { IsBackground = true };
            // One server instance, so clients are served one at a time.
            thread.Start(new NamedPipeServerStream(PipeName, PipeDirection.InOut, 1));
        }

        // One server end serves the clients one after another.
        public static void ServePipe(object server) {
            var pipe = (NamedPipeServerStream)server;
            while (true) {
                try {
                    pipe.WaitForConnection();
                    // Reader and writer are not disposed, since disposing them would close the
                    // pipe needed for later clients. AutoFlush sends each answer at once.
                    var reader = new StreamReader(pipe, new UTF8Encoding(false));
                    var writer = new StreamWriter(pipe, new UTF8Encoding(false)) { AutoFlush = true };
                    string line;
                    // Lines are answered until the client closes its end.
                    while ((line = reader.ReadLine()) != null)
                        writer.WriteLine(Answer(line));
                }
                catch (ThreadAbortException) {
                    return;
                }
                catch (Exception ex) {
                    ListenerLog.WriteData("Pipe: " + ex.Message);
                }
                try {
                    // Disconnect frees the pipe so WaitForConnection can accept the next client; a
                    // failure here is ignored and the loop goes on.
                    pipe.Disconnect();
                }
                catch (Exception) {
                }
            }
        }

        public static string Answer(string message) {
            // The split gives at most three words, so the third keeps the rest: "CONTINUE 42
            // a;b;c" gives CONTINUE, 42 and a;b;c. Commands are case-sensitive, so "pause" gets
            // NO.
            var words = message.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return "NO";
            // The numbers after PAUSE are only logged.
            if (words[0] == "PAUSE") {
                lock (ModelHandler.GetModifiedObjectsLock) {
                    paused = true;
                }
                ListenerLog.WriteData("Listener paused: " + message);
                return "OK";
            }
            if (words[0] == "CONTINUE") {
                int modNum;
                // Without a valid number the answer is NO and the listener stays paused.
                if (words.Length < 2 || !int.TryParse(words[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out modNum))
                    return "NO";
                lock (ModelHandler.GetModifiedObjectsLock) {
                    // the import answers what was sent to re-engineer: a component flagged after it is listed again
                    exportedReeng.Clear();
                    dReengComponentsY.Clear();
                    ModelHandler.iLastCommit = modNum;
                    // The import's own changes fall behind this new baseline, so they are not
                    // checked when polling resumes.
                    stamp = ModelHistory.GetCurrentModificationStamp();
                    paused = false;
                }
                // Only the count of non-empty GUIDs is logged: "a;;b" counts 2.
                handler.WriteStamps(String.Format(CultureInfo.InvariantCulture, "Listener continued, {0} components of the import", words.Length > 2 ? words[2].Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Length : 0));
                return "OK";
            }
            return "NO";
        }
    }
}
