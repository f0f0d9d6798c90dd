/*
 * Runs IxleVia's option handling end to end against a Tekla model built in the constructor and a
 * local VelnotoServer.exe process that serves files from serverDir and logs each request to
 * server.log. Each test calls Run, which creates a fresh application domain bound to the generated
 * IxleVia.exe.config and drives IxleViaRunner there. The runner's dialog texts come back into the
 * shared dialogs list, and its errors come back as strings that Run rebuilds into exceptions.
 * Assertions then read server.log, the JSON files under serverDir/exports, files in the model
 * folder and the model itself. Two tests skip Run and call Export and EndConnected directly in
 * this process.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using IxleVia;
using Tekla.Structures;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using Xunit;
using TSM = Tekla.Structures.Model;

namespace Velnoto.Tests
{
    // IxleVia (005) as Program.Main runs it: AppMgr takes the option, then come the update check, the Tekla events
    // and AppMgr.Run, on a model made here (model "Tower") and the server stand-in on a port of its own. Dialogs are
    // answered "No"/closed and their texts kept.
    public class IxleViaTests : IDisposable
    {
        /// <summary>
        /// A GUID in the folder name gives each test instance its own tree for the model, the
        /// server files and the config; Dispose deletes it.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), "ixlevia-" + Guid.NewGuid().ToString("N"));
        readonly string modelDir, serverDir, config;
        readonly Process server;
        readonly Model model;
        readonly Beam column, beam1, beam2, beamWest, beamLow, brace;
        readonly TSM.Connection component;
        /// <summary>
        /// Collects dialog texts across every Run in a test, so a test that checks a later step
        /// clears it first.
        /// </summary>
        readonly List<string> dialogs = new List<string>();
        /// <summary>
        /// A fixed path in the shared temp folder rather than under root, so the constructor and
        /// Dispose both delete it and each test starts without a login marker.
        /// </summary>
        static readonly string loginMarker = Path.Combine(Path.GetTempPath(), "IxleVia.txt");

        public IxleViaTests()
        {
            modelDir = Path.Combine(root, "Tower");
            serverDir = Path.Combine(root, "server");
            Directory.CreateDirectory(modelDir);
            Directory.CreateDirectory(serverDir);
            // The repository root sits three folders above the test binaries; the plug-in folders
            // and the server executable are found from it.
            string repo = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../.."));
            Environment.SetEnvironmentVariable("TEKLA_MODEL_PATH", modelDir);
            Environment.SetEnvironmentVariable("TEKLA_PLUGIN_PATH", Path.Combine(repo, "007_Velnoto/bin/Debug") + Path.PathSeparator + Path.Combine(repo, "001_VelnotoPlugin/bin/Debug"));
            File.WriteAllText(Path.Combine(modelDir, "options.ini"), "XS_MACRO_DIRECTORY=" + Path.Combine(modelDir, "macros") + "/\n");

            // Binding to port 0 lets the OS pick a free port; the listener is stopped at once so
            // the server process can bind that same port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // IxleVia.exe.config pointing at this test's server
            config = Path.Combine(root, "IxleVia.exe.config");
            // ConfigurationManager in the domain that Run creates reads this file: log file off,
            // the velnoto URL on this test's port, and the api name that shows up in request paths
            // such as /ixlevia.
            File.WriteAllText(config, "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><appSettings><add key=\"UseLogfile\" value=\"false\" />" +
                "<add key=\"velnoto\" value=\"http://127.0.0.1:" + port + "/\" /><add key=\"api\" value=\"ixlevia\" /></appSettings></configuration>");

            // The served version equals this process's product version, so the update check finds
            // nothing newer until a test overwrites the file.
            File.WriteAllText(Path.Combine(serverDir, "version.txt"), Application.ProductVersion);
            // The server accepts only users listed here; the current Tekla user is written so that
            // logins succeed.
            File.WriteAllText(Path.Combine(serverDir, "users.txt"), TeklaStructuresInfo.GetCurrentUser() + "\n");
            // Two jobs of company 7: 101 for project Tower (the model folder's name) is
            // authorized, and 102 for Annex is not, which the export-stops test relies on.
            File.WriteAllText(Path.Combine(serverDir, "jobs.json"),
                "[{\"JobID\":\"101\",\"ProjectName\":\"Tower\",\"CompanyID\":\"7\",\"CompanyTitle\":\"Steel Co\",\"ProfileCatalog\":\"ASTM Imperial\",\"IsAuthorized\":1}," +
                " {\"JobID\":\"102\",\"ProjectName\":\"Annex\",\"CompanyID\":\"7\",\"CompanyTitle\":\"Steel Co\",\"ProfileCatalog\":\"ASTM Imperial\",\"IsAuthorized\":0}]");
            // The server gets its port and its data folder as arguments; stdout is redirected so
            // it does not write into the test output.
            server = Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}\" {1} \"{2}\"", Path.Combine(repo, "stubs/VelnotoServer/bin/Debug/VelnotoServer.exe"), port, serverDir))
            { UseShellExecute = false, RedirectStandardOutput = true });
            // Polls up to 100 times at 50 ms, about 5 seconds; if the server never answers, the
            // constructor carries on and the first request fails.
            for (int i = 0; i < 100 && !Answers(port); i++) Thread.Sleep(50);
            File.Delete(loginMarker);

            model = new Model();
            // An identity work plane makes every point below a global model coordinate.
            model.GetWorkPlaneHandler().SetCurrentTransformationPlane(new TransformationPlane());
            // The column is drawn top to bottom, from Z 4000 down to 0; the flip test expects the
            // export to turn it upward.
            column = TestModel.Insert("COLUMN", "W14X90", new Point(0, 0, 4000), new Point(0, 0, 0), Position.DepthEnum.MIDDLE);
            beam1 = TestModel.Insert("BEAM", "W18X35", new Point(0, 0, 3000), new Point(6000, 0, 3000), Position.DepthEnum.BEHIND);
            beam2 = TestModel.Insert("BEAM", "W18X35", new Point(6000, 0, 3000), new Point(6000, 5000, 3000), Position.DepthEnum.BEHIND);
            beamWest = TestModel.Insert("BEAM", "W18X35", new Point(0, 0, 3000), new Point(-6000, 0, 3000), Position.DepthEnum.FRONT);
            beamLow = TestModel.Insert("BEAM", "W18X35", new Point(0, 0, 1500), new Point(6000, 0, 1500), Position.DepthEnum.BEHIND);
            brace = TestModel.Insert("BRACE", "L4X4X1/2", new Point(0, 0, 0), new Point(3000, 0, 3000), Position.DepthEnum.MIDDLE);
            // Forces are user properties named by force and end number; the export tests expect
            // them on End1 or End2 of the matching part.
            beam1.SetUserProperty("shear1", 120.5);
            beam1.SetUserProperty("axial1", 30.0);
            beam1.SetUserProperty("shear2", 80.0);
            beam2.SetUserProperty("moment2", 15.0);
            column.SetUserProperty("shear1", 5.0);

            // a Velnoto component at beam 1's first end (its plug-in finds no design: it stays, in error)
            component = new TSM.Connection { Name = "VelnotoConnection", Number = -200000 };
            component.SetPrimaryObject(column);
            component.SetSecondaryObjects(new ArrayList { beam1 });
            Assert.True(component.Insert());
            // The GUID is stored in upper case, the form that the export and later assertions
            // compare against.
            beam1.SetUserProperty("Velnoto1CompGUID", component.Identifier.GUID.ToString().ToUpper());
            // The id 12 stored here is what the export reports as End1's Connected value.
            beam1.SetUserProperty("VelnotoConnectionId1", "12");
            // Committed before selecting so the saved model holds the parts and the stamps.
            Assert.True(model.CommitChanges("test model"));
            // The default selection of three parts is what the export tests count on.
            Select(column, beam1, beam2);
        }

        public void Dispose()
        {
            // WaitForExit after Kill lets the server release its files before root is deleted.
            if (!server.HasExited) server.Kill();
            server.WaitForExit();
            File.Delete(loginMarker);
            // A failed folder delete is ignored so cleanup cannot fail a test.
            try { Directory.Delete(root, true); } catch (IOException) { }
        }

        /// <summary>
        /// The server counts as ready as soon as a TCP connect to the port succeeds.
        /// </summary>
        static bool Answers(int port)
        {
            try { using (new TcpClient("127.0.0.1", port)) return true; }
            catch (SocketException) { return false; }
        }

        /// <summary>
        /// selection.txt holds one integer ID per line; the re-engineer test writes a GUID into it
        /// instead.
        /// </summary>
        void Select(params ModelObject[] objects) =>
            File.WriteAllLines(Path.Combine(modelDir, "selection.txt"), objects.Select(o => o.Identifier.ID.ToString()));

        // Program.Main from the option on, in an application domain with IxleVia's config; returns what was thrown.
        Exception Run(string option, string companyId = "", string jobId = "")
        {
            // Each Run gets a new domain, so IxleVia's statics such as AppMgr.Instance and
            // Program.companyId start fresh, and ConfigurationManager reads this test's config
            // file.
            AppDomain domain = AppDomain.CreateDomain("IxleVia", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            try
            {
                // IxleViaRunner is a MarshalByRefObject, so this call runs inside the new domain
                // and only strings come back.
                var runner = (IxleViaRunner)domain.CreateInstanceAndUnwrap(typeof(IxleViaRunner).Assembly.FullName, typeof(IxleViaRunner).FullName);
                string[] error = runner.Run(option, companyId, jobId, out string[] texts);
                dialogs.AddRange(texts);
                if (error == null) return null;
                // Only WebException is rebuilt by type, so Assert.IsType works for it; any other
                // error, including the runner's timeout, becomes a plain Exception with text such
                // as "timeout: export".
                return error[0] == typeof(WebException).FullName ? new WebException(error[1]) : new Exception(error[0] + ": " + error[1]);
            }
            finally
            {
                // Unloading in finally discards the domain even when the call throws.
                AppDomain.Unload(domain);
            }
        }

        string[] ServerLog() => File.ReadAllLines(Path.Combine(serverDir, "server.log"));

        /// <summary>
        /// Returns an empty array until the server has made its exports folder, so Assert.Empty
        /// holds before any upload.
        /// </summary>
        string[] Exports() =>
            Directory.Exists(Path.Combine(serverDir, "exports")) ? Directory.GetFiles(Path.Combine(serverDir, "exports")) : new string[0];

        static Dictionary<string, object> Json(string file) =>
            new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(File.ReadAllText(file));

        /// <summary>
        /// Single throws unless exactly one part in the export has that PartID.
        /// </summary>
        static Dictionary<string, object> Part(Dictionary<string, object> export, int id) =>
            ((ArrayList)export["Parts"]).Cast<Dictionary<string, object>>().Single(p => (int)p["PartID"] == id);

        /// <summary>
        /// Walks nested objects key by key: Obj(beam, "End1", "EndPoint") is
        /// beam["End1"]["EndPoint"].
        /// </summary>
        static Dictionary<string, object> Obj(Dictionary<string, object> o, params string[] path) =>
            path.Aggregate(o, (d, k) => (Dictionary<string, object>)d[k]);

        /// <summary>
        /// Converts whatever numeric type the serializer produced, so comparisons are made as
        /// doubles.
        /// </summary>
        static double Num(object value) => Convert.ToDouble(value);

        [Fact]
        public void UpdateShowsUpdateConfirmOnlyWhenTheServerNamesANewerVersion()
        {
            // First run: the served version equals the running one, so no dialog appears.
            Assert.Null(Run("update"));
            Assert.Empty(dialogs);

            File.WriteAllText(Path.Combine(serverDir, "version.txt"), "99.0.0.0");
            Assert.Null(Run("update"));
            Assert.Equal(new[] { "UpdateConfirm: A new version of Velnoto is available. Do you want to update now?" }, dialogs);
            // Both runs ask the server for its version, and each request is logged as a line
            // ending in a tab and action=version.
            Assert.Equal(2, ServerLog().Count(l => l.EndsWith("\taction=version")));
        }

        [Fact]
        public void ExportSendsTheSelectedPartsWithTheirEndsAndForces()
        {
            // Company 7 and job 101 are passed as Program.Main would get them.
            Assert.Null(Run("export", "7", "101"));

            Assert.Equal(new[] { "The selected parts were sent to Velnoto, job 101 (Tower)." }, dialogs);
            var export = Json(Exports().Single());
            Assert.Equal("101", Obj(export, "SessionData")["JobId"]);
            Assert.Equal("Tower", Obj(export, "SessionData")["ModelName"]);
            Assert.Equal(3, ((ArrayList)export["Parts"]).Count);

            // beam 1: its end points half the profile's height (W18X35: 449.58) above its axis, forces from its UDAs,
            // the first end connected by component 12
            var beam = Part(export, beam1.Identifier.ID);
            // Worked number: the axis lies at Z 3000 and half of W18X35's 449.58 is 224.79, so the
            // end point is at 3224.79.
            Assert.Equal(3224.79, Num(Obj(beam, "End1", "EndPoint")["Z"]), 2);
            Assert.Equal(6000, Num(Obj(beam, "End2", "EndPoint")["X"]), 2);
            // The X axis spans the beam's full length, from X 0 to 6000, rather than being a unit
            // vector.
            Assert.Equal(6000, Num(Obj(beam, "CoordSysAxisX")["X"]), 2);
            Assert.Equal(120.5, Num(Obj(beam, "End1")["VShearLoad"]));
            Assert.Equal(30, Num(Obj(beam, "End1")["AxialTLoad"]));
            Assert.Equal(80, Num(Obj(beam, "End2")["VShearLoad"]));
            // The "12" from VelnotoConnectionId1 comes out as Connected, because a component joins
            // end 1.
            Assert.Equal(12, Num(Obj(beam, "End1")["Connected"]));
            Assert.Equal(component.Identifier.GUID.ToString().ToUpper(), Obj(beam, "End1")["velnoto_end_component_guid"]);
            Assert.Equal(15, Num(Obj(Part(export, beam2.Identifier.ID), "End2")["MomentXXLoad"]));
            // The upload request names the company, the job and the model folder.
            Assert.Contains(ServerLog(), l => l.Contains("action=upload&user=") && l.Contains("&company=7&job=101&model=Tower&"));
        }

        // As TorroVel starts it: the components it selected, whose member end is set to re-engineer, go through
        // the Reengineer export, without asking.
        [Fact]
        public void ListenerExportSendsTheSelectedComponentsToReEngineerWithoutAsking()
        {
            beam1.SetUserProperty("VelnotoReengineer1", 1);
            Assert.True(model.CommitChanges("reengineer"));
            Select(component);
            // No company or job is passed, yet SessionData has JobId 101, the job in jobs.json
            // whose ProjectName matches the model Tower.
            Assert.Null(Run("listener_export"));

            Assert.Empty(dialogs);
            var export = Json(Exports().Single());
            Assert.Equal("101", Obj(export, "SessionData")["JobId"]);
            // Sorted by ID so the check ignores part order; only the component's primary and
            // secondary parts are present.
            Assert.Equal(new[] { column.Identifier.ID, beam1.Identifier.ID }, ((ArrayList)export["Parts"]).Cast<Dictionary<string, object>>().Select(p => (int)p["PartID"]).OrderBy(i => i));
            // Under re-engineering, End1 reports -1 in place of the connection id 12.
            Assert.Equal(-1, Num(Obj(Part(export, beam1.Identifier.ID), "End1")["Connected"]));
        }

        // The design session as the server keeps it for model Tower: Velnoto Connect's test session on this model's parts.
        string PutSession(string name, int id, string title)
        {
            // Fixture keys map to parts: B2 is beamWest and B3 is beamLow, not beam2.
            var parts = new[] { ("C", column), ("B1", beam1), ("B2", beamWest), ("B3", beamLow), ("X", brace) };
            // The fixture's session header is replaced so the session carries the given id and
            // title and belongs to job 101.
            string text = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data/connect/session.qnt"))
                .Replace("\"id\": 55, \"title\": \"Level 3 framing\", \"job_id\": 9", "\"id\": " + id + ", \"title\": \"" + title + "\", \"job_id\": 101");
            foreach (var (key, part) in parts)
            {
                CoordinateSystem cs = part.GetCoordinateSystem();
                // Invariant culture keeps a dot as the decimal separator in the numbers written
                // into the JSON text.
                text = text.Replace("@" + key + ".CS@", string.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "\"cs_originx\": {0}, \"cs_originy\": {1}, \"cs_originz\": {2}, \"cs_axisxx\": {3}, \"cs_axisxy\": {4}, \"cs_axisxz\": {5}, \"cs_axisyx\": {6}, \"cs_axisyy\": {7}, \"cs_axisyz\": {8}",
                    cs.Origin.X, cs.Origin.Y, cs.Origin.Z, cs.AxisX.X, cs.AxisX.Y, cs.AxisX.Z, cs.AxisY.X, cs.AxisY.Y, cs.AxisY.Z))
                    .Replace("@" + key + "@", part.Identifier.GUID.ToString().ToUpperInvariant());
            }
            // Sessions are filed under the model's name, so the server finds them for model Tower.
            string file = Path.Combine(serverDir, "sessions", "Tower", name);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
            return file;
        }

        [Fact]
        public void GetSessionDownloadsTheModelsLatestSession()
        {
            PutSession("a.qnt", 54, "First");
            // Written second and with the higher id, 56, this is the session getsession is
            // expected to fetch.
            string latest = PutSession("b.qnt", 56, "Second");

            Assert.Null(Run("getsession"));

            // The download is saved into the model folder under the server's file name, with
            // identical content.
            Assert.Equal(File.ReadAllText(latest), File.ReadAllText(Path.Combine(modelDir, "b.qnt")));
            Assert.False(File.Exists(Path.Combine(modelDir, "a.qnt")));
            Assert.Equal(new[] { "The session Second (Tower) is saved as " + Path.Combine(modelDir, "b.qnt") + "." }, dialogs);
            // getsession only saves the file; no VelnotoConnection with id 7 appears on the
            // column.
            Assert.Empty(Component(column, "7"));
        }

        [Fact]
        public void ImportAppliesTheSessionWithVelnotoConnect()
        {
            // StartListener is private and static in another test class, so it is called through
            // reflection.
            typeof(VelnotoConnectTests).GetMethod("StartListener", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            Directory.CreateDirectory(Path.Combine(serverDir, "bass"));
            File.WriteAllText(Path.Combine(serverDir, "bass", "Q-A325N.bass"), "Q-A325N;19.05\nQ-A325N;22.225\n");
            // Removing the constructor's component lets the import build its own components at
            // these ends.
            Assert.True(component.Delete());
            // The column is redrawn bottom to top before PutSession, so the session carries the
            // coordinate system of the upward column.
            column.StartPoint = new Point(0, 0, 0);
            column.EndPoint = new Point(0, 0, 4000);
            Assert.True(column.Modify());
            PutSession("s55.qnt", 55, "Level 3 framing");
            Assert.True(model.CommitChanges("no component yet"));

            Assert.Null(Run("import"));

            Assert.Empty(dialogs);
            new Model();
            foreach (string id in new[] { "7", "8" })
            {
                // Exactly one component per id, 7 and 8, must exist on the column, each built with
                // no error and with plates and bolts.
                TSM.Connection made = Component(column, id).Single();
                Assert.Equal(ConnectionStatusEnum.STATUS_OK, made.Status);
                Assert.NotEmpty(made.GetChildren().OfType<ContourPlate>());
                Assert.NotEmpty(made.GetChildren().OfType<BoltArray>());
            }
            // The no-connection end on beamLow gets a GarleRix component.
            Assert.Single(beamLow.GetComponents().OfType<TSM.Connection>().Where(c => c.Name == "GarleRix"));
            Assert.Contains("action=download&user=", ServerLog().Last(l => l.Contains("/ixlevia")));

            // exported again: the forces Velnoto Connect cleared at the no-connection end are sent as none
            Select(column, beamLow);
            Assert.Null(Run("export", "7", "101"));
            // No int.MinValue appears anywhere in the export file.
            Assert.DoesNotContain(int.MinValue.ToString(), File.ReadAllText(Exports().Single()));
        }

        // The VelnotoConnection components Velnoto Connect made on a part, by their id.
        static List<TSM.Connection> Component(Part part, string id) =>
            part.GetComponents().OfType<TSM.Connection>().Where(c =>
            {
                // GetAttribute fills name by reference; the && keeps it from being read on
                // components with another Name.
                string name = null;
                return c.Name == "VelnotoConnection" && c.GetAttribute("Name", ref name) && name == id;
            }).ToList();

        [Fact]
        public void ExportStopsOnTooFewPartsAnUnknownUserAndAnUnreachableServer()
        {
            // one part selected: the export's own message, nothing sent
            Select(beam1);
            // One selected part is too few: the export shows its resource message and uploads
            // nothing.
            Assert.Null(Run("export", "7", "101"));
            Assert.Equal(new[] { IxleVia.Properties.Resources.NotEnoughPartsSelected }, dialogs);
            Assert.Empty(Exports());

            // a job the user may not run
            Select(column, beam1, beam2);
            dialogs.Clear();
            // Job 102 has IsAuthorized 0 in jobs.json.
            Assert.Null(Run("export", "7", "102"));
            Assert.Equal(new[] { "You are not authorized to export to job 102." }, dialogs);

            // no login session and a user the server does not know: the server's refusal, nothing asked further
            File.Delete(loginMarker);
            // With the marker gone and the current user no longer listed, login fails.
            File.WriteAllText(Path.Combine(serverDir, "users.txt"), "someone-else\n");
            dialogs.Clear();
            Assert.Null(Run("export", "7", "101"));
            Assert.Single(dialogs);
            Assert.StartsWith("The user ", dialogs[0]);
            // The last request logged is not the job list, so nothing is asked after the refusal.
            Assert.False(ServerLog().Last().Contains("action=jobs"));
            Assert.Empty(Exports());

            // no server: the update check fails and Program.Main shows its error for what is thrown
            server.Kill();
            server.WaitForExit();
            // With the server gone, the WebException from the update check comes back through
            // Run's mapping.
            Assert.IsType<WebException>(Run("export", "7", "101"));
        }

        // The export rules: a column drawn downwards is turned to run upwards with its ends swapped; an end is
        // connected when a component joins it there, and then carries its Velnoto connection id.
        [Fact]
        public void ExportFlipsDownwardColumnsAndFindsConnectedEnds()
        {
            // Runs the export in this process on the constructor's selection; whatExport 0 is the
            // plain export, while the re-engineer test uses 1.
            var export = new Export { sJobId = "101", whatExport = 0 };
            export.ExportTeklaModel(null);
            Assert.True(export.ExportSuccessful, export.ErrorMessage);
            var json = Json(export.ExportedFilePath);
            // The file is read and then deleted so it does not pile up.
            File.Delete(export.ExportedFilePath);

            var col = Part(json, column.Identifier.ID);
            // Trace: the column was drawn from Z 4000 to 0; exported, its origin sits at Z 0 and
            // its X axis points up 4000, so End2 is the top.
            Assert.Equal(0, Num(Obj(col, "CoordSysOrigin")["Z"]), 2);
            Assert.Equal(4000, Num(Obj(col, "CoordSysAxisX")["Z"]), 2);
            Assert.Equal(4000, Num(Obj(col, "End2", "EndPoint")["Z"]), 2);
            // shear1 (5) was set for the drawn first end, the top; after the swap it appears on
            // End2, and End1 has no shear.
            Assert.Equal(5, Num(Obj(col, "End2")["VShearLoad"]));
            Assert.False(Obj(col, "End1").ContainsKey("VShearLoad"));

            // 12 comes from the component at beam1's end 1 together with VelnotoConnectionId1;
            // ends without a component give 0.
            Assert.Equal(12, EndConnected.GetConnType(model, beam1, 1, export));
            Assert.Equal(0, EndConnected.GetConnType(model, beam1, 2, export));
            Assert.Equal(0, EndConnected.GetConnType(model, beam2, 1, export));
            Assert.Equal(1, EndConnected.DetEndConnected(beam1, "CONN_CODE_END1"));
            Assert.Equal(0, EndConnected.DetEndConnected(beam1, "CONN_CODE_END2"));
            // Once the component's upper-case GUID is in reEngineerConn, the same end gives -1
            // instead of 12.
            export.reEngineerConn.Add(component.Identifier.GUID.ToString().ToUpper());
            Assert.Equal(-1, EndConnected.GetConnType(model, beam1, 1, export));
        }

        // Revision data: a re-engineer export of a revised Velnoto shear plate whose plate was changed in the model
        // reports the plate as it now is.
        [Fact]
        public void ReEngineerExportReportsTheRevisedShearPlate()
        {
            // Upward column, as in the import test, before the design is made against it.
            column.StartPoint = new Point(0, 0, 0);
            column.EndPoint = new Point(0, 0, 4000);
            Assert.True(column.Modify());
            var designed = TestModel.InsertVelnotoConnection(TestModel.Design("shear_plate_design.json", column, beam1, Path.Combine(modelDir, "errors.log")), column, beam1);
            Assert.Equal(ConnectionStatusEnum.STATUS_OK, designed.Status);
            string guid = designed.Identifier.GUID.ToString().ToUpper();
            // The component is marked revised and tied to beam1's end 1 through the GUID property.
            designed.SetUserProperty("VelnotoRevised", "True");
            beam1.SetUserProperty("Velnoto1CompGUID", guid);
            beam1.SetUserProperty("ConnectionType1", 0);
            // stamped as Velnoto Connect stamps what it made, then the plate's profile changed in the model
            foreach (BaseWeld weld in designed.GetChildren().OfType<BaseWeld>())
            {
                // Welds are stamped with their current sizes, so they count as unchanged and
                // report nothing.
                weld.SetUserProperty("VelnotoSizeAbove", weld.SizeAbove);
                weld.SetUserProperty("VelnotoSizeBelow", weld.SizeBelow);
            }
            ContourPlate plate = designed.GetChildren().OfType<ContourPlate>().Single();
            // The stamped profile differs from the plate's current one, which makes the plate
            // count as changed.
            plate.SetUserProperty("VelnotoProfile", "PL12.7");
            // The selection names the component by GUID instead of by integer ID.
            File.WriteAllLines(Path.Combine(modelDir, "selection.txt"), new[] { guid });

            var export = new Export { sJobId = "101", whatExport = 1 };
            export.ExportTeklaModel(null);
            Assert.True(export.ExportSuccessful, export.ErrorMessage);
            var json = Json(export.ExportedFilePath);
            File.Delete(export.ExportedFilePath);

            // The revised component's GUID is collected in revisedConn.
            Assert.Contains(guid, export.revisedConn);
            var end = Obj(Part(json, beam1.Identifier.ID), "End1");
            // A revised end under re-engineering reports -2.
            Assert.Equal(-2, Num(end["Connected"]));
            var revision = Obj(end, "ShearPlateRevisionData");
            // The thickness reported is that of the plate's current profile, checked to three
            // decimals.
            Assert.Equal(9.525, Num(revision["plate_thickness"]), 3);
            Assert.False(revision.ContainsKey("fillet_weld_size_1"));

            // the plate as Velnoto made it: nothing to report
            plate.SetUserProperty("VelnotoProfile", plate.Profile.ProfileString);
            export.ExportTeklaModel(null);
            json = Json(export.ExportedFilePath);
            File.Delete(export.ExportedFilePath);
            Assert.False(Obj(Part(json, beam1.Identifier.ID), "End1").ContainsKey("ShearPlateRevisionData"));
        }
    }

    // Runs in the domain Run makes: Program.Main's steps after the argument check, on a UI thread whose timer
    // answers every dialog "No" (or closes it) and keeps its text.
    public class IxleViaRunner : MarshalByRefObject
    {
        /// <summary>
        /// Runs on a new STA thread, which Windows Forms needs; dialog texts go out through texts,
        /// and an error comes back as its type name and full text, or null.
        /// </summary>
        public string[] Run(string option, string companyId, string jobId, out string[] texts)
        {
            var dialogs = new List<string>();
            string[] error = null;
            var thread = new Thread(() =>
            {
                var seen = new HashSet<Form>();
                // A Windows Forms timer ticks only through its thread's message loop, which runs
                // here while a modal dialog is open, so every 100 ms it handles any dialog then
                // shown.
                var timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += (s, e) =>
                {
                    // seen.Add is true only the first time a form is met; ToList takes a snapshot
                    // because closing forms changes OpenForms.
                    foreach (Form form in Application.OpenForms.Cast<Form>().Where(seen.Add).ToList())
                    {
                        // Prefers the form's private msgbox_text field; other forms are recorded
                        // as their type name followed by their label texts.
                        dialogs.Add(form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(form) as string
                            ?? form.GetType().Name + ": " + string.Join(" ", form.Controls.OfType<Label>().Select(l => l.Text)));
                        form.DialogResult = DialogResult.No;
                        form.Close();
                    }
                };
                timer.Start();
                try
                {
                    // The company and job are set before the option is checked, as Program.Main
                    // receives them.
                    IxleVia.Program.companyId = companyId;
                    IxleVia.Program.jobId = jobId;
                    if (!AppMgr.Instance.IsValidArgs(option)) throw new ArgumentException(option);
                    var log = new TraceLog();
                    log.SetUsing(ConfigurationManager.AppSettings["UseLogfile"]);
                    RunOptionEnum run = AppMgr.Instance.RunOption;
                    // The update option ends after the check whatever it finds; the other options
                    // stop when the check returns true.
                    if (run == RunOptionEnum.UPDATE)
                    {
                        VelnotoUpdateManager.CheckUpdate(log, false);
                        return;
                    }
                    // listener_export runs without any update check.
                    if (run != RunOptionEnum.LISTENER_EXPORT && VelnotoUpdateManager.CheckUpdate(log, true))
                        return;
                    var tekEvent = new TeklaEventManager(log);
                    if (!tekEvent.SetListeners()) throw new InvalidOperationException("no model");
                    AppMgr.Instance.SetParam(log, tekEvent);
                    AppMgr.Instance.Run();
                    // Listeners are unregistered once Run returns.
                    tekEvent.Unregister();
                }
                catch (Exception ex) { error = new[] { ex.GetType().FullName, ex.ToString() }; }
                finally { timer.Stop(); }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // After 60 seconds the run is reported as a timeout, and texts holds the dialogs seen
            // so far.
            if (!thread.Join(60000)) error = new[] { "timeout", option };
            texts = dialogs.ToArray();
            return error;
        }
    }
}
