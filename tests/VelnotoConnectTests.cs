/*
 * Integration tests that run Velnoto.Connect and its helpers against a model holding a column,
 * three beams and a brace. xUnit builds a new instance for each test, so the constructor gives
 * every test its own model folder, bolt catalog folder and server process on a free port, and
 * Dispose stops that server. The listener thread is static and started once per process, and its
 * messages are cleared per test. The Velnoto class keeps its settings and result lists in static
 * members, so each test sets Filename before calling Connect and reads the lists afterwards.
 * Session fills the session template with this model's GUIDs and coordinate systems. The small
 * lookup helpers return null, NaN or int.MinValue when a value is absent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using Xunit;
using TSM = Tekla.Structures.Model;

namespace Velnoto.Tests
{
    // Velnoto Connect: a design session applied to a model through the Tekla stand-in, with the VelnotoConnection
    // and GarleRix plug-ins, the Velnoto server stand-in for the bolt catalog and a TorroVel listener on its pipe.
    public class VelnotoConnectTests : IDisposable
    {
        /// <summary>
        /// Three levels above the test output folder; the plug-in and server paths below are built
        /// from it.
        /// </summary>
        static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../.."));
        /// <summary>
        /// Shared between the listener thread and the tests, so every access locks on the list
        /// itself.
        /// </summary>
        static readonly List<string> listenerMessages = new List<string>();
        /// <summary>
        /// Static so that later constructors see it set and do not start a second thread on the
        /// same pipe name.
        /// </summary>
        static Thread listener;
        /// <summary>
        /// The random suffix keeps each test's model and server data apart.
        /// </summary>
        readonly string modelDir = Path.Combine(Path.GetTempPath(), "velnoto-model-" + Guid.NewGuid().ToString("N"));
        readonly string dataDir = Path.Combine(Path.GetTempPath(), "velnoto-server-" + Guid.NewGuid().ToString("N"));
        readonly Process server;
        readonly Beam column, beam1, beam2, beam3, brace;

        public VelnotoConnectTests()
        {
            Directory.CreateDirectory(modelDir);
            // Points the macro directory at the model folder's macros subfolder, with a trailing
            // slash.
            File.WriteAllText(Path.Combine(modelDir, "options.ini"), "XS_MACRO_DIRECTORY=" + Path.Combine(modelDir, "macros") + "/\n");
            Directory.CreateDirectory(Path.Combine(dataDir, "bass"));
            // Catalog file for the Q-A325N standard with two diameters; the server offers it for
            // download.
            File.WriteAllText(Path.Combine(dataDir, "bass", "Q-A325N.bass"), "Q-A325N;19.05\nQ-A325N;22.225\n");
            Environment.SetEnvironmentVariable("TEKLA_MODEL_PATH", modelDir);
            // Both plug-in build folders are searched, joined with the platform's path separator.
            Environment.SetEnvironmentVariable("TEKLA_PLUGIN_PATH", Path.Combine(Root, "007_Velnoto/bin/Debug") + Path.PathSeparator + Path.Combine(Root, "001_VelnotoPlugin/bin/Debug"));
            StartListener();

            // Binding to port 0 lets the OS pick a free port, which is read and released for the
            // server to take.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            // Starts the server executable under mono with the quoted path, the port and the
            // quoted data folder.
            server = Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}\" {1} \"{2}\"", Path.Combine(Root, "stubs/VelnotoServer/bin/Debug/VelnotoServer.exe"), port, dataDir))
                { UseShellExecute = false, RedirectStandardOutput = true });
            // Blocks until the server prints its first line, taken as ready, so no request is sent
            // before it listens.
            server.StandardOutput.ReadLine();

            // The global plane makes the points below global coordinates.
            Velnoto.model = new Model();
            Velnoto.model.GetWorkPlaneHandler().SetCurrentTransformationPlane(new TransformationPlane());
            // The column runs 0 to 4000 along Z. beam1 and beam2 leave its axis at 3000 in
            // opposite X directions, beam3 at 1500, and the brace rises diagonally from the column
            // base.
            column = TestModel.Insert("COLUMN", "W14X90", new Point(0, 0, 0), new Point(0, 0, 4000), Position.DepthEnum.MIDDLE);
            beam1 = TestModel.Insert("BEAM", "W18X35", new Point(0, 0, 3000), new Point(6000, 0, 3000), Position.DepthEnum.BEHIND);
            beam2 = TestModel.Insert("BEAM", "W18X35", new Point(0, 0, 3000), new Point(-6000, 0, 3000), Position.DepthEnum.FRONT);
            beam3 = TestModel.Insert("BEAM", "W18X35", new Point(0, 0, 1500), new Point(6000, 0, 1500), Position.DepthEnum.BEHIND);
            brace = TestModel.Insert("BRACE", "L4X4X1/2", new Point(0, 0, 0), new Point(3000, 0, 3000), Position.DepthEnum.MIDDLE);
            // Committed so the members exist in the saved model before a session refers to them.
            Velnoto.model.CommitChanges("model");

            // Each component's VelnotoUrl attribute is later compared with this exact string,
            // trailing slash included.
            Velnoto.sServerUrl = "http://127.0.0.1:" + port + "/";
            Velnoto.Username = "tester";
            Velnoto.VelnotoVersion = "1.0";
            Velnoto.LogFilepath = modelDir;
            // Cleared so each test sees only the listener lines its own runs produced.
            lock (listenerMessages) listenerMessages.Clear();
        }

        public void Dispose()
        {
            // Each test started its own server, so it is stopped here unless it already exited.
            if (!server.HasExited) server.Kill();
        }

        // A TorroVel listener on its pipe: every line is answered "OK".
        static void StartListener()
        {
            // Only the first constructor starts the thread.
            if (listener != null) return;
            listener = new Thread(() =>
            {
                // one server end for every client, as TorroVel keeps it (a new one per client fails every other connection under Mono)
                NamedPipeServerStream pipe = new NamedPipeServerStream("TorroVel", PipeDirection.InOut, 1);
                while (true)
                {
                    // Each connection is served in full. Lines are read until the client closes
                    // (ReadLine returns null) or the pipe fails, then Disconnect frees the same
                    // server end for the next client.
                    pipe.WaitForConnection();
                    StreamReader reader = new StreamReader(pipe, new UTF8Encoding(false));
                    // AutoFlush sends each "OK" at once so the client's read does not wait; lines
                    // end with "\n" alone.
                    StreamWriter writer = new StreamWriter(pipe, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
                    try
                    {
                        for (string line = reader.ReadLine(); line != null; line = reader.ReadLine())
                        {
                            lock (listenerMessages) listenerMessages.Add(line);
                            writer.WriteLine("OK");
                        }
                    }
                    catch (IOException) { }
                    pipe.Disconnect();
                }
            }) { IsBackground = true };
            listener.Start();
        }

        /// <summary>
        /// Upper-case GUID text, the form the tests compare with session fields, attributes and
        /// Velnoto's lists.
        /// </summary>
        static string GuidOf(ModelObject mo) => mo.Identifier.GUID.ToString().ToUpperInvariant();

        // The beams' coordinate systems as the export wrote them.
        static string CS(Beam beam)
        {
            CoordinateSystem cs = beam.GetCoordinateSystem();
            // Invariant culture keeps '.' as the decimal separator, so the fields stay valid JSON
            // numbers in any locale.
            return string.Format(CultureInfo.InvariantCulture,
                "\"cs_originx\": {0}, \"cs_originy\": {1}, \"cs_originz\": {2}, \"cs_axisxx\": {3}, \"cs_axisxy\": {4}, \"cs_axisxz\": {5}, \"cs_axisyx\": {6}, \"cs_axisyy\": {7}, \"cs_axisyz\": {8}",
                cs.Origin.X, cs.Origin.Y, cs.Origin.Z, cs.AxisX.X, cs.AxisX.Y, cs.AxisX.Z, cs.AxisY.X, cs.AxisY.Y, cs.AxisY.Z);
        }

        // The session file as the server gives it for this model.
        string Session(Func<string, string> edit = null)
        {
            string text = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data/connect/session.qnt"));
            // For each member, "@C.CS@" style tokens become its coordinate-system fields and "@C@"
            // tokens its GUID, for C, B1, B2, B3 and X.
            foreach (var b in new[] { ("C", column), ("B1", beam1), ("B2", beam2), ("B3", beam3), ("X", brace) })
                text = text.Replace("@" + b.Item1 + ".CS@", CS(b.Item2)).Replace("@" + b.Item1 + "@", GuidOf(b.Item2));
            // A new file per call, so one test can hold several sessions. Reusing a returned path
            // runs the same file again.
            string file = Path.Combine(modelDir, "session_" + System.Guid.NewGuid().ToString("N") + ".qnt");
            File.WriteAllText(file, (edit ?? (s => s))(text));
            return file;
        }

        static TSM.Connection Component(ModelObject part, string name, string number)
        {
            foreach (ModelObject mo in ((Part)part).GetComponents())
            {
                string value = string.Empty;
                // A null number matches the first component with that name. Otherwise GetAttribute
                // is called, and its "Name" value must equal the number; Connect sets it to the
                // component id.
                if (mo is TSM.Connection c && c.Name == name && (number == null || c.GetAttribute("Name", ref value) && value == number))
                    return c;
            }
            return null;
        }

        static string Str(ModelObject mo, string name)
        {
            string value = null;
            // Null when the property is not set.
            return mo.GetUserProperty(name, ref value) ? value : null;
        }

        static double Dbl(ModelObject mo, string name)
        {
            // NaN stays when the property is absent, which lets tests assert that a value was
            // cleared.
            double value = double.NaN;
            mo.GetUserProperty(name, ref value);
            return value;
        }

        static int Int(ModelObject mo, string name)
        {
            // int.MinValue is the absent marker.
            int value = int.MinValue;
            mo.GetUserProperty(name, ref value);
            return value;
        }

        static string Attr(TSM.Connection c, string name)
        {
            string value = null;
            return c.GetAttribute(name, ref value) ? value : null;
        }

        static List<string> Listened()
        {
            // A copy taken under the lock, so the caller can enumerate while the thread keeps
            // adding.
            lock (listenerMessages) return listenerMessages.ToList();
        }

        [Fact]
        public void ConnectAppliesTheSessionToTheModel()
        {
            Velnoto.Filename = Session();
            Velnoto.Connect();

            Assert.Empty(Velnoto.VelnotoErrors);
            // The brace matches no component in the session and is reported as an index, GUID,
            // name and profile tuple.
            Assert.Equal(new Tuple<int, string, string, string>(1, GuidOf(brace), "BRACE", "L4X4X1/2"), Velnoto.VelnotoUnidentifiedParts.Single());

            // each component inserted as VelnotoConnection with its attributes; the plug-in built it
            TSM.Connection comp7 = Component(column, "VelnotoConnection", "7");
            TSM.Connection comp8 = Component(column, "VelnotoConnection", "8");
            // New components are listed in session order, 7 before 8.
            Assert.Equal(new[] { GuidOf(comp7), GuidOf(comp8) }, Velnoto.VelnotoConnNew);
            foreach (TSM.Connection comp in new[] { comp7, comp8 })
            {
                Assert.Equal(Tekla.Structures.ConnectionStatusEnum.STATUS_OK, comp.Status);
                Assert.Equal(99, comp.Class);
                Assert.Equal("55", Attr(comp, "SessionId"));
                Assert.Equal("9", Attr(comp, "JobId"));
                Assert.Equal("Level 3 framing", Attr(comp, "VelnotoSessionName"));
                Assert.Equal("101", Attr(comp, "ConnId_0"));
                Assert.Equal(Velnoto.sServerUrl, Attr(comp, "VelnotoUrl"));
                Assert.Equal(GuidOf(column), Attr(comp, "MainBeam"));
            }
            Assert.Equal(GuidOf(beam1), Attr(comp7, "SecondBeam"));
            Assert.Equal("SP", Attr(comp8, "Ctgi_1"));
            // comp7 has no Ctgi_1 value, or only an empty one.
            Assert.Null(Attr(comp7, "Ctgi_1") is string c1 && c1.Length > 0 ? c1 : null);
            // comp8 joins two secondaries, beam2 then beam3, to the column.
            Assert.Equal(new[] { beam2.Identifier.ID, beam3.Identifier.ID }, comp8.GetSecondaryObjects().Cast<ModelObject>().Select(b => b.Identifier.ID));

            // the parts, bolts and welds it made carry their stamps and are listed on the component
            List<ModelObject> children = comp7.GetChildren().Cast<ModelObject>().ToList();
            ContourPlate plate = children.OfType<ContourPlate>().Single();
            BoltArray bolts = children.OfType<BoltArray>().Single();
            BaseWeld weld = children.OfType<BaseWeld>().Single();
            BooleanPart cut = children.OfType<BooleanPart>().Single();
            Assert.All(children, child => Assert.Equal(GuidOf(comp7), Str(child, "VelnotoComponent")));
            // Each child's GUID appears once among VelnotoPart0 to VelnotoPart(n-1); order is
            // ignored.
            Assert.Equal(children.Select(GuidOf).OrderBy(g => g), Enumerable.Range(0, children.Count).Select(i => Str(comp7, "VelnotoPart" + i)).OrderBy(g => g));
            // The trailing 3 compares to three decimal places.
            Assert.Equal(plate.GetCoordinateSystem().Origin.X, Dbl(plate, "VelnotoOrigin_X"), 3);
            Assert.Equal("PL9.525", Str(plate, "VelnotoProfile"));
            Assert.Equal(((ContourPoint)plate.Contour.ContourPoints[2]).Z, Dbl(plate, "VelnotoCPoint2Z"), 3);
            Assert.Equal("Q-A325N", Str(bolts, "VelnotoBoltStandard"));
            Assert.Equal(3, Int(bolts, "VelnotoTotal"));
            Assert.Equal(76.2, Dbl(bolts, "VelnotoRowSpacing"), 3);
            Assert.Equal(1, Int(weld, "VelnotoVer"));
            Assert.Equal(weld.SizeAbove, Dbl(weld, "VelnotoSizeAbove"), 3);
            Assert.Equal(cut.OperativePart.Profile.ProfileString, Str(cut, "VelnotoProfile"));

            // the beams carry their stamps: the extracted position and the offset allowed
            Assert.Equal(3.1, Dbl(beam1, "VelnotoMaxOffset"), 3);
            // The stored origin Z is each beam's elevation: 3000 for beam1, 1500 for beam3.
            Assert.Equal(3000, Dbl(beam1, "VelnotoOrigin_Z"), 3);
            Assert.Equal(1500, Dbl(beam3, "VelnotoOrigin_Z"), 3);

            // the design is stored with the component, for the plug-in's later runs
            string data = null;
            Assert.True(comp8.GetDynamicStringProperty("VelnotoDinData", ref data));
            // Spaces are removed first, so the prefix check ignores formatting.
            Assert.StartsWith("{\"Session\":", data.Replace(" ", ""));
            Assert.Contains("\"PlateWashers\"", data);

            // the Velnoto bolt type missing from the catalog came from the server and was imported
            Assert.Contains("/cgi-bin/InitiateDBImport/Download.cgi?action=bass_md5&ID=Q-A325N.bass\t200", File.ReadAllText(Path.Combine(dataDir, "server.log")));
            Assert.Contains("Q-A325N;19.05", File.ReadAllLines(Path.Combine(modelDir, "bolts.txt")));

            // the shop-bolted plate washer's assembly list came back from component 8's own run: beam 3's assembly,
            // its sub-assemblies exploded by the macro
            Assert.Equal(beam3.Identifier.ID, beam3.GetAssembly().GetMainPart().Identifier.ID);
            // Exactly one macro run was logged.
            Assert.Equal(new[] { "VelnotoExplodeSub.cs" }, File.ReadAllLines(Path.Combine(modelDir, "macros.log")));

            // the NoConnect entry: a GarleRix component, and the no-connection UDAs and forces on the secondary's end
            TSM.Connection marker = Component(beam3, "GarleRix", null);
            Assert.Equal(GuidOf(marker), Velnoto.VelnotoNoCon.Single());
            Assert.Equal("77", Attr(marker, "ConnId"));
            Assert.Equal(GuidOf(beam3), Attr(marker, "SecondBeam"));
            Assert.Equal("2026-12-10 05:00:00", Attr(marker, "sSessionTimeStamp"));
            Assert.Equal("77", Str(beam3, "VelnotoNoConnect2"));
            Assert.Equal(12, Int(beam3, "VelnotoNoConnectId2"));
            Assert.Equal("Beam to Column Flange", Str(beam3, "VelnotoFraming2"));
            Assert.Equal(GuidOf(marker), Str(beam3, "Velnoto2NoCompGUID"));
            Assert.Equal(45.5, Dbl(beam3, "shear2"));
            Assert.Equal(12.0, Dbl(beam3, "axial2"));
            // No old shear was set aside on this end.
            Assert.Equal(double.NaN, Dbl(beam3, "VelnotoNCshear2"));

            // project UDAs, the commit, and the listener paused and given the components
            ProjectInfo info = Velnoto.model.GetProjectInfo();
            Assert.Equal(1, Int(info, "VelnotoNumSessions"));
            Assert.Equal(55, Int(info, "VelnotoSession_1"));
            Assert.Equal(9, Int(info, "JobId"));
            Assert.Equal(1, Int(info, "iModNum"));
            string saved = File.ReadAllText(Path.Combine(modelDir, "model.xml"));
            // The saved model writes GUIDs in lower case.
            Assert.Contains(GuidOf(comp8).ToLowerInvariant(), saved);
            Assert.Contains("VelnotoDinData", saved);
            List<string> heard = Listened();
            // The first listener line is a PAUSE with a number in its middle field.
            Assert.Matches(@"^PAUSE 0 \d+ 0$", heard[0]);
            // CONTINUE lists the new components' GUIDs, sorted and joined by ';'.
            Assert.Contains("CONTINUE 1 " + string.Join(";", new SortedSet<string> { GuidOf(comp7), GuidOf(comp8) }), heard);
        }
    
        // The listener is continued after a session without beam data (its components are skipped, its no-connections
        // applied) and after one holding an angle without contour points.
        [Fact]
        public void ASessionWithoutBeamDataOrContourIsStillContinued()
        {
            // The lazy match with Singleline removes the "Beams" block up to its first "}},",
            // newlines included. Without beam data, component 7 is not inserted.
            Velnoto.Filename = Session(s => Regex.Replace(s, "\"Beams\": \\{.*?\\}\\},", "", RegexOptions.Singleline));
            Velnoto.Connect();
            Assert.Null(Component(column, "VelnotoConnection", "7"));
            Assert.NotNull(Component(beam3, "GarleRix", null));
            // The listener still received exactly one CONTINUE.
            Assert.Single(Listened(), l => l.StartsWith("CONTINUE"));

            // Adds an Angles entry with only an id, no contour points, before BeamPreps.
            Velnoto.Filename = Session(s => s.Replace(" \"BeamPreps\":", " \"Angles\": {\"30\": {\"id\": 30}},\n \"BeamPreps\":"));
            Velnoto.Connect();
            Assert.NotNull(Component(column, "VelnotoConnection", "7"));
            // Listener messages pile up within a test, so two CONTINUE lines mean the second run
            // continued too.
            Assert.Equal(2, Listened().Count(l => l.StartsWith("CONTINUE")));
        }

        // A second run of the same file after one beam moved: that beam is reported as modified and its component is
        // left as it was; the other component is run again in place (its connections are to be reinserted).
        // The check itself: profile, material and position against the extracted beams.
        [Fact]
        public void AMovedBeamIsReportedInsteadOfBuiltOn()
        {
            string session = Session();
            Velnoto.Filename = session;
            Velnoto.Connect();
            TSM.Connection comp7 = Component(column, "VelnotoConnection", "7");
            TSM.Connection comp8 = Component(column, "VelnotoConnection", "8");
            // Child ids recorded so the second run can be shown to leave them untouched.
            int[] parts7 = comp7.GetChildren().Cast<ModelObject>().Select(o => o.Identifier.ID).ToArray();

            // beam1 is moved 200 in Y and committed, so it no longer matches the extracted
            // position in the reused session file.
            beam1.StartPoint = new Point(0, 200, 3000);
            beam1.EndPoint = new Point(6000, 200, 3000);
            Assert.True(beam1.Modify());
            Velnoto.model.CommitChanges("moved");
            Velnoto.Filename = session;
            Velnoto.Connect();

            Assert.Equal(new[] { GuidOf(beam1) }, Velnoto.ModifiedBeams);
            Assert.Contains(Velnoto.VelnotoErrors, e => e.StartsWith("Component ID: 7,") &&
                e.EndsWith("The secondary beam with GUID: " + GuidOf(beam1) + " for component 7 was found to have been modified since the data was extracted."));
            Assert.Equal(parts7, Component(column, "VelnotoConnection", "7").GetChildren().Cast<ModelObject>().Select(o => o.Identifier.ID));
            // Nothing is new on the second run. comp8 is listed as run again in place.
            Assert.Empty(Velnoto.VelnotoConnNew);
            Assert.Equal(new[] { GuidOf(comp8) }, Velnoto.VelnotoConnModAlias);
            // Running the same session file a second time raises the session count to 2.
            Assert.Equal(2, Int(Velnoto.model.GetProjectInfo(), "VelnotoNumSessions"));

            // the extracted beams against the model
            beam2.Profile.ProfileString = "W18X40";
            Assert.True(beam2.Modify());
            beam3.Material.MaterialString = "A36";
            Assert.True(beam3.Modify());
            TextReader reader = new StringReader(File.ReadAllText(session));
            json.JsonNamedValue beams = json.JsonObject.ReadObject(ref reader).GetNamedValue("Beams");
            // The check runs in the global plane and the original plane is restored after it.
            Velnoto.SetGlobalPlane(Velnoto.model);
            Velnoto.CheckAllBeamChanged(beams, 55);
            Velnoto.SetOriginalPlane(Velnoto.model);
            // beam1 for position, beam2 for profile and beam3 for material are all reported.
            Assert.Equal(new[] { beam1, beam2, beam3 }.Select(GuidOf).OrderBy(g => g), Velnoto.ModifiedBeams.OrderBy(g => g));
            // Nine values for the column in CS order: origin, X axis, Y axis. Rounding to six
            // places drops floating-point noise.
            Assert.Equal(new[] { 0.0, 0, 0, 0, 0, 4000, -1, 0, 0 }, Velnoto.initialOrigins[GuidOf(column)].Select(d => Math.Round(d, 6)));
        }

        // A component whose design holds an error is reported from the error log and removed; ConnectAsync reports
        // its progress and completion.
        [Fact]
        public void AComponentLoggingAnErrorIsReportedAndRemoved()
        {
            // Dropping connection_id from entry 33 produces the "connection: -1" error logged for
            // component 8.
            Velnoto.Filename = Session(s => s.Replace("\"33\": {\"connection_id\": 14, \"beam_type\"", "\"33\": {\"beam_type\""));
            List<int> progress = new List<int>();
            ManualResetEvent completed = new ManualResetEvent(false);
            EventHandler<System.ComponentModel.ProgressChangedEventArgs> onProgress = (sender, e) => { lock (progress) progress.Add(e.ProgressPercentage); };
            System.ComponentModel.AsyncCompletedEventHandler onCompleted = (sender, e) => completed.Set();
            Velnoto.ConnectProgressChanged += onProgress;
            Velnoto.ConnectCompleted += onCompleted;
            try
            {
                // Waits up to 60 seconds for the completion event.
                Velnoto.ConnectAsync(null);
                Assert.True(completed.WaitOne(60000));
            }
            finally
            {
                // The events are static, so the handlers are removed or they would fire in later
                // tests.
                Velnoto.ConnectProgressChanged -= onProgress;
                Velnoto.ConnectCompleted -= onCompleted;
            }

            // Main and secondary GUIDs are empty in this message.
            Assert.Contains("Component ID: 8, Main GUID:, Secondary GUID: --> Couldn't find connection: -1 in component for BoltArray.", Velnoto.VelnotoErrors);
            Assert.Null(Component(column, "VelnotoConnection", "8"));
            Assert.Null(Component(beam2, "VelnotoConnection", null));
            TSM.Connection comp7 = Component(column, "VelnotoConnection", "7");
            Assert.Equal(new[] { GuidOf(comp7) }, Velnoto.VelnotoConnNew);
            // Only component 7 survives, so one connection completed.
            Assert.Equal(1, Velnoto.CompletedConnections);
            Assert.True(Velnoto.Finished);
            lock (progress)
            {
                // With two components, progress reports 0, then 50, then 100 twice.
                Assert.Equal(new[] { 0, 50, 100, 100 }, progress);
            }
        }
    
        // Secondaries must reach the main part: the nearer end of each within the main part's length.
        [Fact]
        public void SecondariesMustReachTheMainPart()
        {
            // above sits at 4500, over the column's 4000 top. reversed reaches the column with its
            // end point rather than its start.
            Beam above = TestModel.Insert("BEAM", "W18X35", new Point(0, 0, 4500), new Point(6000, 0, 4500), Position.DepthEnum.BEHIND);
            Beam reversed = TestModel.Insert("BEAM", "W18X35", new Point(-6000, 0, 2000), new Point(0, 0, 2000), Position.DepthEnum.BEHIND);
            // A three-point contour plate used as a non-beam main part.
            ContourPlate plate = new ContourPlate();
            foreach (Point p in new[] { new Point(0, 0, 0), new Point(500, 0, 0), new Point(500, 500, 0) })
                plate.AddContourPoint(new ContourPoint(p, null));
            plate.Profile.ProfileString = "PL20";
            plate.Material.MaterialString = "A36";
            Assert.True(plate.Insert());

            // An empty string means every secondary reaches the main part; reversed passes through
            // its nearer end.
            Assert.Equal(string.Empty, Velnoto.CheckBeamsCollide(Velnoto.model, column, new ArrayList { beam1, beam2, reversed }));
            // The GUID of the secondary that fails is returned.
            Assert.Equal(GuidOf(above), Velnoto.CheckBeamsCollide(Velnoto.model, column, new ArrayList { beam1, above }));
            // With the plate or the PL20*300 beam as the main part, the same out-of-reach beam
            // gives an empty string.
            Assert.Equal(string.Empty, Velnoto.CheckBeamsCollide(Velnoto.model, plate, new ArrayList { above }));
            TSM.Beam flat = TestModel.Insert("PLATE", "PL20*300", new Point(0, 0, 0), new Point(0, 0, 4000), Position.DepthEnum.MIDDLE);
            Assert.Equal(string.Empty, Velnoto.CheckBeamsCollide(Velnoto.model, flat, new ArrayList { above }));
        }

        static json.JsonNamedValue NoConnect(string text)
        {
            TextReader reader = new StringReader(text);
            // The single named entry of the parsed object.
            return json.JsonObject.ReadObject(ref reader).lItems[0];
        }

        // A no-connection on a beam end: an existing Velnoto component there is deleted when it was revised or the reason
        // is 440 and kept otherwise; the old forces are kept aside and the reported ones written; unknown beams are skipped.
        [Fact]
        public void ANoConnectionReplacesOnlyARevisedComponent()
        {
            Velnoto.Filename = Session();
            Velnoto.Connect();
            TSM.Connection comp7 = Component(column, "VelnotoConnection", "7");
            TSM.Connection comp8 = Component(column, "VelnotoConnection", "8");
            // the links the listener keeps on the beams
            beam1.SetUserProperty("Velnoto1CompGUID", GuidOf(comp7));
            beam1.SetUserProperty("shear1", 120.0);
            beam1.SetUserProperty("momentY1", 30.0);
            beam2.SetUserProperty("Velnoto1CompGUID", GuidOf(comp8));
            // @S@ takes the secondary GUID and @R@ the reason id. CONN_CODE_END1 puts the UDAs on
            // end 1.
            string entry = "{\"90\": {\"main_guid\": \"" + GuidOf(column) + "\", \"secondary_guid\": \"@S@\", \"connection_end\": \"CONN_CODE_END1\", " +
                "\"noconnect_reason_id\": @R@, \"sub_group_type\": \"BEAM_TO_COLUMN\", \"connecting_area\": \"WEB\", \"noconnect_category\": \"Design\", " +
                "\"noconnect_reason\": \"No design found.\", \"vertical_shear\": 75.0, \"horizontal_shear\": 5.0, \"moment_yy\": 8.0}}";
            // Cleared so the counts below cover only these calls.
            Velnoto.VelnotoNoCon.Clear();

            // Reason 12 on beam2 keeps comp8, adds a marker on beam2 and stores that marker's GUID
            // in Velnoto1NoCompGUID.
            Velnoto.SetNoConn(Velnoto.model, NoConnect(entry.Replace("@S@", GuidOf(beam2)).Replace("@R@", "12")), 56, "Next", 9, "t");
            Assert.NotNull(Component(column, "VelnotoConnection", "8"));
            Assert.Equal(GuidOf(Component(beam2, "GarleRix", null)), Str(beam2, "Velnoto1NoCompGUID"));

            // Reason 440 on beam1 deletes comp7 and its children.
            Velnoto.SetNoConn(Velnoto.model, NoConnect(entry.Replace("@S@", GuidOf(beam1)).Replace("@R@", "440")), 56, "Next", 9, "t");
            Assert.Null(Component(column, "VelnotoConnection", "7"));
            Assert.Empty(comp7.GetChildren().Cast<ModelObject>());
            TSM.Connection marker = Component(beam1, "GarleRix", null);
            Assert.Equal("90", Attr(marker, "ConnId"));
            Assert.Equal("Beam to Column Web", Str(beam1, "VelnotoFraming1"));
            Assert.Equal(440, Int(beam1, "VelnotoNoConnectId1"));
            Assert.Equal("Next", Str(beam1, "VelnotoSessionName1"));
            // The old shear of 120 is set aside as VelnotoNCshear1, and the reported 75 becomes
            // shear1.
            Assert.Equal(120.0, Dbl(beam1, "VelnotoNCshear1"));
            Assert.Equal(75.0, Dbl(beam1, "shear1"));
            // horizontal_shear is written as shearZ1.
            Assert.Equal(5.0, Dbl(beam1, "shearZ1"));
            // No axial was reported, so axial1 stays unset.
            Assert.Equal(double.NaN, Dbl(beam1, "axial1"));
            Assert.Equal(30.0, Dbl(beam1, "VelnotoNCMomentYY1"));
            Assert.Equal(8.0, Dbl(beam1, "momentY1"));
            // A marker for each of the two calls.
            Assert.Equal(2, Velnoto.VelnotoNoCon.Count);

            // A secondary GUID that matches no beam is skipped, so the count stays 2.
            Velnoto.SetNoConn(Velnoto.model, NoConnect(entry.Replace("@S@", System.Guid.NewGuid().ToString()).Replace("@R@", "12")), 56, "Next", 9, "t");
            Assert.Equal(2, Velnoto.VelnotoNoCon.Count);
        }

        // Deleting a component reverts it: the secondary's engineered forces go back to the originals (unless they are
        // to be left), its Velnoto stamps are cleared, and the main beam keeps its stamps while it has components it does
        // not refer to.
        [Fact]
        public void DeletingAComponentRevertsItsBeams()
        {
            Velnoto.Filename = Session();
            Velnoto.Connect();
            TSM.Connection comp7 = Component(column, "VelnotoConnection", "7");
            TSM.Connection comp8 = Component(column, "VelnotoConnection", "8");
            // The links, origins and forces a run leaves on the beams are set by hand.
            beam1.SetUserProperty("Velnoto1CompGUID", GuidOf(comp7));
            beam1.SetUserProperty("VelnotoConnectionId1", "12");
            beam1.SetUserProperty("Velnoto1origVShear", 80.0);
            beam1.SetUserProperty("shear1", 120.0);
            beam2.SetUserProperty("Velnoto1CompGUID", GuidOf(comp8));
            beam2.SetUserProperty("Velnoto1origVShear", 50.0);
            beam2.SetUserProperty("shear1", 90.0);
            column.SetUserProperty("VelnotoGalvanizedUsed", 1);

            Velnoto.DeleteComponent(comp7);
            Assert.Null(Component(column, "VelnotoConnection", "7"));
            // shear1 goes back from the engineered 120 to the original 80.
            Assert.Equal(80.0, Dbl(beam1, "shear1"));
            Assert.Null(Str(beam1, "Velnoto1CompGUID"));
            Assert.Null(Str(beam1, "VelnotoConnectionId1"));
            Assert.Equal(double.NaN, Dbl(beam1, "Velnoto1origVShear"));
            Assert.Equal(double.NaN, Dbl(beam1, "VelnotoMaxOffset"));
            Assert.Equal(double.NaN, Dbl(beam1, "VelnotoOrigin_Z"));
            Assert.Equal(0, Int(beam1, "VelnotoReengineer1"));
            // The column keeps its stamps because comp8 remains and the column does not refer to
            // it.
            Assert.Equal(1, Int(column, "VelnotoGalvanizedUsed"));

            // Now the column refers to comp8, the last component on it.
            column.SetUserProperty("Velnoto1CompGUID", GuidOf(comp8));
            Velnoto.DeleteComponent(comp8, true);
            // With true, the engineered 90 is left in place instead of reverting to the original
            // 50.
            Assert.Equal(90.0, Dbl(beam2, "shear1"));
            Assert.Null(Str(beam2, "Velnoto1CompGUID"));
            // The column's stamps are cleared once it refers to the deleted component.
            Assert.Equal(int.MinValue, Int(column, "VelnotoGalvanizedUsed"));
        }
    }
}
