/*
 * Tests the dialog that a GarleRix connection component opens. Each test instance starts a
 * separate server process under mono, on a free loopback port, with its own data folder seeded
 * with report 4711. It then inserts a marker component whose attributes carry that server's URL
 * and the job values. Drive runs the dialog's message loop and calls step functions from a
 * WinForms timer, so every step, lookup and click runs on the UI thread. The tests check what the
 * page showed, the server's request log and the report files the server writes under its data
 * folder.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Tekla.Structures.Dialog;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using Xunit;
using TSM = Tekla.Structures.Model;

namespace Velnoto.Tests
{
    // The GarleRix dialog as Tekla opens it for a GarleRix component, against the Velnoto server stand-in.
    public class GarleRixTests : IDisposable
    {
        /// <summary>
        /// Three folders above the test binaries' folder; the plug-in path and the server
        /// executable path are built from it.
        /// </summary>
        static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../.."));
        /// <summary>
        /// The GUID suffix gives each test instance its own model and server folders, so tests
        /// never read each other's data.
        /// </summary>
        readonly string modelDir = Path.Combine(Path.GetTempPath(), "velnoto-model-" + Guid.NewGuid().ToString("N"));
        readonly string dataDir = Path.Combine(Path.GetTempPath(), "velnoto-server-" + Guid.NewGuid().ToString("N"));
        readonly int port;
        readonly Process server;
        Beam column, beam;

        public GarleRixTests()
        {
            Directory.CreateDirectory(modelDir);
            Directory.CreateDirectory(Path.Combine(dataDir, "reports", "noconnections"));
            // The copied 4711.html sits under reports/noconnections, and the first test expects
            // the server to answer a request for cs_id=4711 with status 200.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data/garlerix/4711.html"), Path.Combine(dataDir, "reports", "noconnections", "4711.html"));
            // Environment variables are process-wide, and they are set before the first Model is
            // made in InsertGarleRix. A process started without shell execute inherits them, so
            // the server sees them as well.
            Environment.SetEnvironmentVariable("TEKLA_MODEL_PATH", modelDir);
            Environment.SetEnvironmentVariable("TEKLA_PLUGIN_PATH", Path.Combine(Root, "001_VelnotoPlugin/bin/Debug"));
            Environment.SetEnvironmentVariable("MONO_BROWSER_ENGINE", "webkit");
            // Binding port 0 lets the OS choose a free port; the listener is stopped again so the
            // server can bind that port.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            server = Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}\" {1} \"{2}\"", Path.Combine(Root, "stubs/VelnotoServer/bin/Debug/VelnotoServer.exe"), port, dataDir))
                { UseShellExecute = false, RedirectStandardOutput = true });
            // Reading one line of output blocks until the server prints, and the tests take that
            // as the sign that it has started before any request is made.
            server.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            // The HasExited check keeps Kill from being called on a process that has already
            // ended.
            if (!server.HasExited) server.Kill();
        }

        // As Velnoto Connect's SetNoConn inserts it for a NoConnect entry; the plug-in runs through the stand-in host.
        TSM.Connection InsertGarleRix(string url)
        {
            // Each call inserts a fresh column and beam and stores them in the fields, so after a
            // second call the fields refer to the newest pair.
            Model model = new Model();
            column = TestModel.Insert("COLUMN", "W14X90", new Point(0, 0, 0), new Point(0, 0, 4000));
            beam = TestModel.Insert("BEAM", "W18X35", new Point(0, 0, 3000), new Point(6000, 0, 3000));
            TSM.Connection marker = new TSM.Connection { Name = "GarleRix", Number = -200000 };
            marker.SetPrimaryObject(column);
            marker.SetSecondaryObjects(new ArrayList { beam });
            // These are the values that the help-desk report carries: the NotifyHelpDesk test
            // expects JobId as job_id, SessionId as session_id, ConnId as cs_id, and so on.
            marker.SetAttribute("JobId", 12);
            marker.SetAttribute("SessionId", 55);
            marker.SetAttribute("ConnId", "4711");
            marker.SetAttribute("ConnType", string.Empty);
            marker.SetAttribute("VelnotoUrl", url);
            marker.SetAttribute("Reason", "too shallow");
            marker.SetAttribute("Username", "ann");
            marker.SetAttribute("VelnotoVersion", "3.2.1");
            // The GUIDs are upper-cased to match the main_beam and second_beam lines expected in
            // the sent report.
            marker.SetAttribute("MainBeam", column.Identifier.GUID.ToString().ToUpper());
            marker.SetAttribute("SecondBeam", beam.Identifier.GUID.ToString().ToUpper());
            Assert.True(marker.Insert());
            Assert.True(model.CommitChanges("Velnoto"));
            // Returns the component as read back through a new Model after the commit, so Status
            // is the value the model holds.
            return (TSM.Connection)new Model().SelectModelObject(marker.Identifier);
        }

        /// <summary>
        /// The running server's base address with a trailing slash;
        /// ReportIsNotSentWhenEmptyOrUnreachable builds the same form on a port nothing listens on.
        /// </summary>
        string Url => "http://127.0.0.1:" + port + "/";

        // Shows the component's dialog as Tekla does and takes the steps, each once it returns true, then closes it.
        static void Drive(PluginFormBase dialog, params Func<bool>[] steps)
        {
            // Steps run one per timer tick, every 100 ms, inside the dialog's own message loop. A
            // step that returns false is retried on the next tick, and the 20 s deadline ends the
            // retries so a step that never succeeds closes the dialog instead of hanging.
            int step = 0;
            var deadline = DateTime.Now.AddSeconds(20);
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                if (step < steps.Length && DateTime.Now < deadline && steps[step]()) step++;
                // Keeps ticking until every step has passed or the deadline is reached.
                if (step < steps.Length && DateTime.Now < deadline) return;
                // Any other open form, such as a modal form a step opened, is closed first. The
                // dialog itself is closed on a later tick, once no other form is left.
                Form[] modal = Application.OpenForms.Cast<Form>().Where(f => f != dialog).ToArray();
                foreach (Form f in modal) f.Close();
                if (modal.Length > 0) return; // the dialog closes once its modal form has
                timer.Stop();
                dialog.Close();
            };
            timer.Start();
            Application.Run(dialog);
            // Application.Run returns when the dialog closes; if the deadline stopped the run, the
            // message names the step that never returned true.
            Assert.True(step == steps.Length, "stopped at step " + step);
        }

        /// <summary>
        /// Searches every open form recursively, so controls on a modal form opened by the dialog
        /// are found too; returns null when no form has a control of that name.
        /// </summary>
        static Control Find(string name) =>
            Application.OpenForms.Cast<Form>().Select(f => f.Controls.Find(name, true).FirstOrDefault()).FirstOrDefault(c => c != null);

        /// <summary>
        /// Gives "" when the browser or its page child is missing, so steps can poll it before the
        /// page has loaded.
        /// </summary>
        static string Page() => Find("webBrowser")?.Controls.Find("page", false).FirstOrDefault()?.Text ?? "";

        static bool Click(string button)
        {
            var b = (Button)Find(button);
            // BeginInvoke queues the click instead of running it inside the timer tick, so a click
            // that opens a modal form does not block the tick. A missing button makes b null and
            // this call throws.
            b.BeginInvoke((Action)b.PerformClick);
            // Always true, so a click can end a step's && chain.
            return true;
        }

        [Fact]
        public void DialogShowsTheServersNoConnectionReport()
        {
            TSM.Connection marker = InsertGarleRix(Url);
            Assert.Equal(Tekla.Structures.ConnectionStatusEnum.STATUS_ERROR, marker.Status); // Run models nothing

            string shown = null;
            // shown keeps the last page text that was read, so the assertion below sees exactly
            // the text that made the step pass.
            Drive(PluginFormBase.ForComponent(marker), () => (shown = Page()).Contains("Reason"));

            // The expected CRLF is turned into the platform's newline so the comparison matches on
            // each operating system.
            Assert.Equal("No connection: 4711\r\nMain beam W14X90\r\nSecondary beam W18X35\r\nReason: the beam is too shallow for a shear plate & no other connection type fits.".Replace("\r\n", Environment.NewLine), shown);
            // The server logs method, path and status separated by tabs; this line shows the
            // dialog fetched the report for ConnId 4711.
            Assert.Contains("GET\t/VelnotoReports/ReportSummaries/NoConnections.php?cs_id=4711\t200", File.ReadAllText(Path.Combine(dataDir, "server.log")));

            // a component without the server's address opens and shows no report
            Drive(PluginFormBase.ForComponent(InsertGarleRix("")), () => Page() == "");
        }

        [Fact]
        public void NotifyHelpDeskSendsTheReportWithTheComponentsValues()
        {
            TSM.Connection marker = InsertGarleRix(Url);

            // The assignment inside the second step is compared with null only so that the step
            // stays one boolean expression. The last step passes once the message box is gone,
            // which the test takes as the report form having closed after sending.
            Drive(PluginFormBase.ForComponent(marker),
                () => Page().Contains("Reason") && Click("buttonReportError"),
                () => Find("messageTextBox") is TextBox t && (t.Text = "Please connect this beam.") != null && Click("buttonSend"),
                () => Find("messageTextBox") == null);

            // With a fresh data folder, the server's first error report is 1.txt, one key=value
            // line per field in the order asserted below.
            string[] report = File.ReadAllLines(Path.Combine(dataDir, "reports", "errors", "1.txt"));
            Assert.Equal(new[]
            {
                "message=Please connect this beam.", "cs_id=4711", "job_id=12", "session_id=55", "velnoto_url=" + Url, "username=ann",
                "velnoto_version=3.2.1", "main_beam=" + column.Identifier.GUID.ToString().ToUpper(), "second_beam=" + beam.Identifier.GUID.ToString().ToUpper(),
            }, report);
        }

        // An empty message is refused; a report the server does not take (none listens at the component's URL) keeps the form open with the reason.
        [Fact]
        public void ReportIsNotSentWhenEmptyOrUnreachable()
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            string nowhere = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            TSM.Connection marker = InsertGarleRix(nowhere);
            string status = null, failed = null;

            // The second step sends whitespace only, and the third step captures the refusal from
            // the status label. The fourth step sends a real message, and the last waits until the
            // label changes while the message box is still open.
            Drive(PluginFormBase.ForComponent(marker),
                () => Page() != "" && Click("buttonReportError"),
                () => Find("messageTextBox") is TextBox t && (t.Text = "  ") != null && Click("buttonSend"),
                () => (status = Find("statusLabel")?.Text) != "",
                () => { ((TextBox)Find("messageTextBox")).Text = "Please connect this beam."; return Click("buttonSend"); },
                () => (failed = Find("statusLabel").Text) != status && Find("messageTextBox") != null);

            Assert.Equal("Please describe the problem: an empty message is not sent.", status);
            // Only the prefix is fixed; the rest of the text is the reason the send failed.
            Assert.StartsWith("The report could not be sent: ", failed);
        }
    }
}
