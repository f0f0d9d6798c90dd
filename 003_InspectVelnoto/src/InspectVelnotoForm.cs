/*
 * Builds the main window and runs the audit on a worker task. When the task ends, a continuation
 * switches back to the UI thread, and ShowResults reads the static ModelData collections to
 * rebuild the tree and the counts text. Each leaf node stores its beam GUID and end flag in Tag.
 * Inspectinator reads that back and passes it to a ViewHandler that is made on first use and kept.
 * The Sync button is enabled only after results show at least one green or red end. The view
 * preferences are loaded when the form is built and saved when it closes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace InspectVelnoto
{
    // The main form: runs the audit (ModelData) on all or the selected beams, lists the beam ends by category with
    // their counts and force combinations, syncs the connection ids to the server, and aims the Velnoto views at the
    // chosen end (Inspectinator).
    public class InspectVelnotoForm : Form
    {
        /// <summary>
        /// One static model connection shared by every form. EndText, ShowResults and Inspectinator
        /// use it to turn GUIDs into ids.
        /// </summary>
        public static Tekla.Structures.Model.Model model = new Tekla.Structures.Model.Model();

        public string sModelName;
        public CheckBox chkSelected = new CheckBox { Text = "Selected beams only", AutoSize = true };
        public Button btnInspect = new Button { Text = "Inspect", AutoSize = true };
        public ProgressBar progress = new ProgressBar { Width = 200, Minimum = 0, Maximum = 100 };
        public Label lblStatus = new Label { AutoSize = true };
        public TreeView treeEnds = new TreeView { Dock = DockStyle.Fill, HideSelection = false };
        public TextBox txtCounts = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false };
        public TextBox txtSyncName = new TextBox { Width = 160 };
        public CheckBox chkBaseline = new CheckBox { Text = "Baseline", AutoSize = true };
        public Button btnSync = new Button { Text = "Sync", AutoSize = true, Enabled = false };
        public Button btnInspectinator = new Button { Text = "Inspectinator", AutoSize = true };
        public Label lblAnswer = new Label { AutoSize = true };

        /// <summary>
        /// Null until the first audit. Each RunAudit makes a new one, and FormClosing cancels only
        /// the latest.
        /// </summary>
        private CancellationTokenSource cancelAudit;
        /// <summary>
        /// Made on the first Inspectinator call and reused afterwards, so the Tekla process id is
        /// looked up only once.
        /// </summary>
        private ViewHandler viewHandler;
        /// <summary>
        /// Read from the per-user application data folder when the form is built, and written back
        /// in FormClosing.
        /// </summary>
        private Preferences preferences = new Preferences(Path.Combine(Application.UserAppDataPath, "InspectVelnotoPreferences.xml"));

        public InspectVelnotoForm(string modelName)
        {
            sModelName = modelName;
            Text = "InspectVelnoto - " + modelName;
            Size = new Size(1000, 640);

            FlowLayoutPanel top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, Padding = new Padding(4) };
            top.Controls.AddRange(new Control[] { chkSelected, btnInspect, progress, lblStatus });
            FlowLayoutPanel bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, Padding = new Padding(4) };
            bottom.Controls.AddRange(new Control[] { new Label { Text = "Sync name", AutoSize = true }, txtSyncName, chkBaseline, btnSync, btnInspectinator, lblAnswer });
            SplitContainer split = new SplitContainer { Dock = DockStyle.Fill };
            split.Panel1.Controls.Add(treeEnds);
            split.Panel2.Controls.Add(txtCounts);
            // Added before the Top and Bottom panels because WinForms docks controls in reverse
            // order of addition. The Fill control is therefore laid out last and takes only the
            // space the two panels leave.
            Controls.Add(split);
            Controls.Add(top);
            Controls.Add(bottom);

            // Set on Load, when ClientSize has its real width, so the tree and the counts each get
            // half of it.
            Load += (s, e) => split.SplitterDistance = ClientSize.Width / 2;
            btnInspect.Click += (s, e) => RunAudit();
            btnSync.Click += (s, e) => Sync();
            btnInspectinator.Click += (s, e) => Inspectinator();
            // Runs on every close: stops a running audit through its token, then writes the
            // preferences file.
            FormClosing += (s, e) =>
            {
                cancelAudit?.Cancel();
                preferences.Save();
            };
        }

        public void SetProgress(int percent)
        {
            // ProgressBar.Value throws outside Minimum..Maximum, so the value is clamped first;
            // 130 becomes 100 and -5 becomes 0.
            progress.Value = Math.Max(0, Math.Min(100, percent));
        }

        // Runs the audit on a task; the lists are filled when it ends.
        public Task RunAudit()
        {
            // Both buttons stay off until the continuation runs, so a second audit cannot start
            // over the first and Sync cannot run while ModelData is being filled.
            btnInspect.Enabled = false;
            btnSync.Enabled = false;
            lblStatus.Text = "Inspecting...";
            // ModelData reads this static flag during the audit, so it has to be set before the
            // task starts.
            ModelData.UseSelectedBeams = chkSelected.Checked;
            cancelAudit = new CancellationTokenSource();
            CancellationToken token = cancelAudit.Token;
            // This completes only after the UI continuation has run. A caller awaiting RunAudit
            // therefore sees the tree filled or the error shown, not just the audit finished.
            TaskCompletionSource<bool> shown = new TaskCompletionSource<bool>();
            // BeginInvoke moves the continuation onto the form's thread, because controls may only
            // be touched there. A false result from GetConnectionData leaves the tree as it was.
            Task.Run(() => ModelData.GetConnectionData(token)).ContinueWith(t => BeginInvoke((Action)(() =>
            {
                btnInspect.Enabled = true;
                if (t.IsFaulted)
                {
                    // The label shows the innermost exception's message, and the log gets the
                    // whole aggregate with its stack traces.
                    lblStatus.Text = "The inspection failed: " + t.Exception.GetBaseException().Message;
                    Program.traceLog.Log(t.Exception.ToString());
                }
                else if (t.Result)
                {
                    ShowResults();
                }
                shown.SetResult(true);
            })));
            return shown.Task;
        }

        private string EndText(string beamGUID, bool end1)
        {
            // Example: a beam with model id 1234 and end1 true gives "Beam 1234 end 1".
            return string.Format("Beam {0} end {1}", model.GetIdentifierByGUID(beamGUID).ID, end1 ? 1 : 2);
        }

        private TreeNode EndNode(string text, string beamGUID, bool end1)
        {
            // Inspectinator reads this (beam GUID, is end 1) tuple back. Category nodes have no
            // Tag, so selecting one yields no end.
            return new TreeNode(text) { Tag = Tuple.Create(beamGUID, end1) };
        }

        private void ShowResults()
        {
            // Stops repainting while the whole tree is rebuilt; EndUpdate below turns it back on.
            treeEnds.BeginUpdate();
            treeEnds.Nodes.Clear();

            TreeNode green = treeEnds.Nodes.Add("Velnoto OK/Warning (" + ModelData.greendata.connData.Count + ")");
            foreach (ConnectionData cd in ModelData.greendata.connData.Values)
                green.Nodes.Add(EndNode(string.Format("{0}: {1}, {2} - connection {3}, session {4}", EndText(cd.sSecBeamGUID, cd.bConnStart), cd.eFramingCondition, cd.sConnectionBas, cd.iConnectionId, cd.sSessionName), cd.sSecBeamGUID, cd.bConnStart));

            TreeNode red = treeEnds.Nodes.Add("Velnoto Error (" + ModelData.reddata.connData.Count + ")");
            foreach (ConnectionData cd in ModelData.reddata.connData.Values)
                red.Nodes.Add(EndNode(string.Format("{0}: {1}, {2} - connection {3}, session {4} {5}", EndText(cd.sSecBeamGUID, cd.bConnStart), cd.eFramingCondition, cd.sConnectionBas, cd.iConnectionId, cd.sSessionName, cd.wrongCause).TrimEnd(), cd.sSecBeamGUID, cd.bConnStart));

            // The header counts every no-connection end. Leaves appear only under a reason from
            // noConnReasons whose key equals the end's sNoConnReason, so an end with any other
            // reason is counted but not listed.
            TreeNode noConn = treeEnds.Nodes.Add("No Connection (" + ModelData.QnoConnData.Count + ")");
            foreach (KeyValuePair<int, noconnection> reason in ModelData.noConnReasons)
            {
                TreeNode reasonNode = noConn.Nodes.Add(string.Format("Reason {0}: {1} - {2} ({3})", reason.Key, reason.Value.category, reason.Value.reason, reason.Value.number));
                foreach (NoConnectionData ncd in ModelData.QnoConnData.Values.Where(n => n.sNoConnReason == reason.Key))
                    reasonNode.Nodes.Add(EndNode(string.Format("{0}: connection {1}, session {2}", EndText(ncd.sSecBeamGUID, ncd.bConnStart), ncd.sVelnotoComponentId, ncd.sSessionName), ncd.sSecBeamGUID, ncd.bConnStart));
            }

            TreeNode other = treeEnds.Nodes.Add("Other Component (" + ModelData.OtherConnData.Count + ")");
            foreach (OtherConnectionData ocd in ModelData.OtherConnData.Values)
            {
                // Looked up only to show the component's name; if it is not found, the stored GUID
                // is shown instead.
                Tekla.Structures.Model.Connection conn = ModelData.GetConnection(model, ocd.sComponentGUID);
                other.Nodes.Add(EndNode(string.Format("{0}: {1}", EndText(ocd.sSecBeamGUID, ocd.bConnStart), conn == null ? ocd.sComponentGUID : conn.Name), ocd.sSecBeamGUID, ocd.bConnStart));
            }

            TreeNode free = treeEnds.Nodes.Add("Free End (" + ModelData.FreeEndsData.Count + ")");
            foreach (Tuple<string, bool> end in ModelData.FreeEndsData)
                free.Nodes.Add(EndNode(EndText(end.Item1, end.Item2), end.Item1, end.Item2));

            treeEnds.ExpandAll();
            treeEnds.EndUpdate();

            StringBuilder sb = new StringBuilder();
            AddCounts(sb, "Velnoto OK/Warning", ModelData.greendata);
            AddCounts(sb, "Velnoto Error", ModelData.reddata);
            AddCounts(sb, "No Connection", ModelData.noConndata);
            // Names the beams reported in BeamsNotStored, and only when there are any.
            if (ModelData.BeamsNotStored.Count > 0)
                sb.AppendLine("Velnoto data not stored for beams: " + string.Join(", ", ModelData.BeamsNotStored));
            txtCounts.Text = sb.ToString();

            // The total sums all five categories. For example, 10 green, 2 red, 3 no connection, 1
            // other and 4 free ends give "20 beam ends inspected".
            int ends = ModelData.greendata.connData.Count + ModelData.reddata.connData.Count + ModelData.QnoConnData.Count + ModelData.OtherConnData.Count + ModelData.FreeEndsData.Count;
            lblStatus.Text = ends + " beam ends inspected";
            // Sync is offered only when there is at least one green or red end.
            btnSync.Enabled = ModelData.greendata.connData.Count + ModelData.reddata.connData.Count > 0;
        }

        private static void AddGroup(StringBuilder sb, string title, Dictionary<string, int> counts)
        {
            // Empty groups write nothing. An empty key is printed as "(none)" so the line is still
            // readable.
            if (counts.Count == 0)
                return;
            sb.AppendLine("  " + title + ":");
            foreach (KeyValuePair<string, int> c in counts)
                sb.AppendLine(string.Format("    {0}: {1}", string.IsNullOrEmpty(c.Key) ? "(none)" : c.Key, c.Value));
        }

        private static void AddCounts(StringBuilder sb, string title, ConnDataClass data)
        {
            sb.AppendLine(title + ": " + data.connData.Count + " ends");
            AddGroup(sb, "Sessions", data.QConnSessions);
            AddGroup(sb, "Framing conditions", data.QFramingCond);
            AddGroup(sb, "Connection types", data.QConnTypes);
            AddGroup(sb, "Parts", data.QParts);
            AddGroup(sb, "Result types", data.QResultTypes);

            // Lists each force type that at least one end of this category carries; no line is
            // written when none does.
            List<string> present = new List<string>();
            if (data.QshearVexist) present.Add("vertical shear");
            if (data.QshearHexist) present.Add("horizontal shear");
            if (data.QaxialTexist) present.Add("axial tension");
            if (data.QaxialCexist) present.Add("axial compression");
            if (data.QmomentXXexist) present.Add("moment XX");
            if (data.QmomentYYexist) present.Add("moment YY");
            if (data.Qtorsionexist) present.Add("torsion");
            if (data.Qfatigueexist) present.Add("fatigue");
            if (present.Count > 0)
                sb.AppendLine("  Forces: " + string.Join(", ", present));

            // All sixteen combination counters go in, but zero counts are filtered out first. If
            // every count is zero, AddGroup skips the whole section.
            AddGroup(sb, "Force combinations", new Dictionary<string, int>
            {
                { "Shear", data.Qshearnum }, { "Axial", data.Qaxialnum }, { "Moment", data.Qmomentnum }, { "Fatigue", data.Qfatiguenum },
                { "Shear + Axial", data.Qshearaxialnum }, { "Shear + Moment", data.Qshearmomentnum }, { "Shear + Fatigue", data.Qshearfatiguenum },
                { "Axial + Moment", data.Qaxialmomentnum }, { "Axial + Fatigue", data.Qaxialfatiguenum }, { "Moment + Fatigue", data.Qmomentfatiguenum },
                { "Shear + Axial + Moment", data.Qshearaxialmomentnum }, { "Shear + Axial + Fatigue", data.Qshearaxialfatiguenum },
                { "Shear + Moment + Fatigue", data.Qshearmomentfatiguenum }, { "Axial + Moment + Fatigue", data.Qaxialmomentfatiguenum },
                { "Shear + Axial + Moment + Fatigue", data.Qshearaxialmomentfatiguenum }, { "No forces", data.QNoForcesnum },
            }.Where(c => c.Value > 0).ToDictionary(c => c.Key, c => c.Value));
            sb.AppendLine();
        }

        // Sends the ids of the Velnoto connections found to the server and shows its answer.
        public string Sync()
        {
            // Entries with a null value are dropped, so only ends that carry connection data are
            // sent.
            Dictionary<string, ConnectionData> velnotoEnds = ModelData.connData.Where(c => c.Value != null).ToDictionary(c => c.Key, c => c.Value);
            string answer = new SyncRequest(sModelName, txtSyncName.Text, velnotoEnds, chkBaseline.Checked).Post();
            // A null or empty answer from Post is treated as no reply, and nothing is parsed.
            if (string.IsNullOrEmpty(answer))
            {
                lblAnswer.Text = "No answer from the Velnoto server.";
                return answer;
            }
            TextReader reader = new StringReader(answer);
            json.JsonObject reply = json.JsonObject.ReadObject(ref reader);
            // Code falls back to -1 and Msg to an empty string when the reply lacks them.
            sSync sync = new sSync { Code = reply.GetInt("Code", -1, 1), Msg = reply.GetString("Msg", string.Empty, 1) };
            lblAnswer.Text = string.Format("Server ({0}): {1}", sync.Code, sync.Msg);
            return answer;
        }

        // Aims the two Velnoto views at the chosen beam end.
        public void Inspectinator()
        {
            // Only leaves made by EndNode have a tuple Tag, so end is null when nothing or a
            // category node is selected.
            Tuple<string, bool> end = treeEnds.SelectedNode?.Tag as Tuple<string, bool>;
            if (end == null)
            {
                lblAnswer.Text = "Choose a beam end first.";
                return;
            }
            if (viewHandler == null)
            {
                uint teklaPid = 0;
                try
                {
                    // If no Tekla process is found, the error is logged and pid 0 is passed on, so
                    // the handler is still made.
                    teklaPid = ViewHandler.GetTeklaPid();
                }
                catch (Exception e)
                {
                    Program.traceLog.Log("No Tekla Structures process found: " + e.Message);
                }
                viewHandler = new ViewHandler(teklaPid, model, preferences);
            }
            // ShowViewData takes the model id rather than the GUID.
            int beamId = model.GetIdentifierByGUID(end.Item1).ID;
            viewHandler.ShowViewData(beamId, end.Item2);
            // Failure is reported only when neither view has a Tekla view after ShowViewData.
            lblAnswer.Text = viewHandler.cTopView.cTeklaView == null && viewHandler.cFrontView.cTeklaView == null
                ? "The Velnoto views could not be found or made."
                : EndText(end.Item1, end.Item2) + " shown in the Velnoto views.";
        }
    }
}
