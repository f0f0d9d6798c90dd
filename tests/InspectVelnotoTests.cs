/*
 * Drives InspectVelnoto's form and ModelData against a small model built through the Tekla API.
 * The model has a column with two Velnoto shear plates, a girder carrying another component, and a
 * beam end with a GarleRix no-connection marker, each with the component attributes and beam UDAs
 * the audit reads. RunProgram starts Program.Main on its own STA thread, and On marshals every
 * form call to that thread and waits for it. The sync test starts the server process and runs the
 * program in a separate application domain whose config points at that server. The other tests
 * call ModelData.GetConnectionData directly and check its static collections.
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
using System.Xml.Linq;
using InspectVelnoto;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using Xunit;
using TSM = Tekla.Structures.Model;

namespace Velnoto.Tests
{
    // InspectVelnoto (003) started by its Program.Main on a model with Velnoto connections made through the Tekla
    // stand-in as Velnoto Connect writes them: the audit, the sync to the server stand-in and the Inspectinator.
    public class InspectVelnotoTests : IDisposable
    {
        /// <summary>
        /// A unique model folder per test instance. Dispose deletes it with all its contents,
        /// including the server data folder that StartServer places inside it.
        /// </summary>
        readonly string modelDir = Path.Combine(Path.GetTempPath(), "velnoto-inspect-" + Guid.NewGuid().ToString("N"));
        readonly string bin = AppDomain.CurrentDomain.BaseDirectory;
        readonly Model model;
        Beam column, beam1, beam2, girder, beam3;
        Process server;

        public InspectVelnotoTests()
        {
            Directory.CreateDirectory(modelDir);
            Environment.SetEnvironmentVariable("TEKLA_MODEL_PATH", modelDir);
            // Two plug-in folders joined with the platform's path separator.
            Environment.SetEnvironmentVariable("TEKLA_PLUGIN_PATH", Path.GetFullPath(Path.Combine(bin, "../../../007_Velnoto/bin/Debug")) + Path.PathSeparator + Path.GetFullPath(Path.Combine(bin, "../../../001_VelnotoPlugin/bin/Debug")));
            model = new Model();
            // Resets the work plane to the global one, so the points given to Insert are global
            // coordinates; the view coordinates asserted later depend on this.
            model.GetWorkPlaneHandler().SetCurrentTransformationPlane(new TransformationPlane());
            // UseSelectedBeams is static and shared by all tests; it is reset here because
            // EndsAreSortedByTheirComponentAndUDAs sets it to true.
            ModelData.UseSelectedBeams = false;
        }

        public void Dispose()
        {
            // server is set only by StartServer, so it is null in most tests.
            if (server != null && !server.HasExited)
                server.Kill();
            Directory.Delete(modelDir, true);
        }

        /// <summary>
        /// Upper-cased GUID, the form stored in the UDAs; the tests compare dictionary keys after
        /// ToUpperInvariant.
        /// </summary>
        static string G(ModelObject o) => o.Identifier.GUID.ToString().ToUpperInvariant();

        Beam Insert(string name, string profile, Point start, Point end)
        {
            Beam part = new Beam { Name = name, StartPoint = start, EndPoint = end };
            part.Profile.ProfileString = profile;
            part.Material.MaterialString = "A992";
            Assert.True(part.Insert());
            return part;
        }

        // A VelnotoConnection as Velnoto Connect inserts it (design on the pipe, then stored with the component),
        // with the UDAs the audit reads on the component and on the beam's end 1.
        TSM.Connection Velnoto(string componentId, string connectionId, Beam main, Beam secondary, Func<string, string> edit, string typeId)
        {
            // edit changes the JSON template first; the placeholders are then filled with both
            // beams' GUIDs and an error log path inside the model folder.
            string design = edit(File.ReadAllText(Path.Combine(bin, "data/shear_plate_design.json")))
                .Replace("@MAIN@", G(main)).Replace("@SECONDARY@", G(secondary)).Replace("@ERRORLOG@", Path.Combine(modelDir, "errors.log"));
            // The pipe is set up before Insert, and its name uses the same componentId that
            // becomes the Name attribute below.
            new VelnotoPipe("VelnotoPipe_" + componentId, design).WaitForConnection();
            TSM.Connection component = new TSM.Connection { Name = "VelnotoConnection", Number = -200000 };
            component.SetAttribute("Name", componentId);
            component.SetAttribute("SessionId", "55");
            component.SetAttribute("VelnotoSessionName", "Session 55");
            component.SetAttribute("ConnId_0", connectionId);
            component.SetPrimaryObject(main);
            component.SetSecondaryObjects(new ArrayList { secondary });
            Assert.True(component.Insert());
            // These calls come after Insert because they act on the inserted object; G(component)
            // below also needs the GUID that Insert assigns.
            component.SetDynamicStringProperty("VelnotoDinData", design);
            // EndsAreSortedByTheirComponentAndUDAs shows that the audit drops the end when this
            // value names a different beam.
            component.SetUserProperty("Velnoto0GUID", G(secondary));
            component.SetUserProperty("Velnoto0FramingCond", "Beam to Column Flange");
            // The beam's end-1 UDAs point back to the component and record the connection id and
            // the type id. In the audit text, BCF.S shows as Shear Plate and BCF.SE as Extended
            // Shear Plate.
            secondary.SetUserProperty("Velnoto1CompGUID", G(component));
            secondary.SetUserProperty("VelnotoConnectionId1", connectionId);
            secondary.SetUserProperty("Velnoto1ConnTypeId", typeId);
            return component;
        }

        // Column with a Velnoto shear plate on each flange (one built, one failing on its bolt array), a girder with
        // another (system) component on beam 1's end 2, and beam 3 whose end 1 got no connection.
        void MakeModel()
        {
            // Beam 1 spans from the column at x = 0 to the girder at x = 6000, beam 2 runs the
            // other way at z = 2000, and beam 3 continues from the girder to x = 9000. Five
            // members with two ends each give the 10 ends inspected. The free ends are the
            // column's 2, the girder's 2, beam 2's far end and beam 3's far end: 6 in all.
            column = Insert("COLUMN", "W14X90", new Point(0, 0, 0), new Point(0, 0, 4000));
            beam1 = Insert("BEAM", "W18X35", new Point(0, 0, 3000), new Point(6000, 0, 3000));
            beam2 = Insert("BEAM", "W18X35", new Point(0, 0, 2000), new Point(-6000, 0, 2000));
            girder = Insert("GIRDER", "W21X44", new Point(6000, -3000, 3000), new Point(6000, 3000, 3000));
            beam3 = Insert("BEAM", "W12X26", new Point(6000, 0, 3000), new Point(9000, 0, 3000));

            Velnoto("7", "12", column, beam1, s => s, "BCF.S");
            // The force UDAs give one end per combination: beam 1 has shear only, beam 2 has shear
            // and axial, and beam 3 has shear and fatigue.
            beam1.SetUserProperty("shear1", 120000.0);
            // The top-level key becomes "8" and the "connection_id": 12 entry is removed. The
            // audit lists this end under Velnoto Error with the VelnotoWrongRequest text appended.
            Velnoto("8", "13", column, beam2, s => s.Replace("\"7\": {", "\"8\": {").Replace("\"connection_id\": 12, \"beam_type\"", "\"beam_type\""), "BCF.SE")
                .SetDynamicStringProperty("VelnotoWrongRequest", "bolt array without connection");
            beam2.SetUserProperty("shear1", 90000.0);
            beam2.SetUserProperty("axial1", 40000.0);

            // A non-Velnoto component on the girder with beam 1 as secondary, which lists beam 1's
            // end 2 under Other Component.
            TSM.Connection other = new TSM.Connection { Name = "Shear plate simple", Number = 146 };
            other.SetPrimaryObject(girder);
            other.SetSecondaryObjects(new ArrayList { beam1 });
            Assert.True(other.Insert());

            // The audit groups no-connection ends by reason as "Reason 5: category - text
            // (count)".
            NoConnection(girder, beam3, 1, "21", 5, "Not supported", "Moment connections to a girder web are not designed.");
            beam3.SetUserProperty("shear1", 50000.0);
            beam3.SetUserProperty("VelnotoFatigueL1", 10000.0);
            // One commit after all inserts and UDAs.
            Assert.True(model.CommitChanges("Velnoto"));
        }

        // A no-connection as Velnoto Connect's SetNoConn makes it: a GarleRix marker and the UDAs on the secondary beam.
        static void NoConnection(Beam main, Beam beam, int end, string connectionId, int reasonId, string category, string reason)
        {
            TSM.Connection marker = new TSM.Connection { Name = "GarleRix", Number = -200000 };
            marker.SetPrimaryObject(main);
            marker.SetSecondaryObjects(new ArrayList { beam });
            marker.SetAttribute("ConnId", connectionId);
            Assert.True(marker.Insert());
            // Every UDA name carries the end number, so end 2 writes VelnotoNoConnect2,
            // VelnotoNoConnectId2 and so on; EndsAreSortedByTheirComponentAndUDAs uses this to
            // mark beam 3's second end.
            beam.SetUserProperty("VelnotoNoConnect" + end, connectionId);
            beam.SetUserProperty("VelnotoNoConnectId" + end, reasonId);
            beam.SetUserProperty("VelnotoNoConnect" + end + "Txt", reason);
            beam.SetUserProperty("VelnotoNoConnCat" + end, category);
            beam.SetUserProperty("VelnotoSessionName" + end, "Session 55");
            beam.SetUserProperty("Velnoto" + end + "NoCompGUID", G(marker));
        }

        // Program.Main on its own UI thread; the test works the form on that thread and closes it.
        static void RunProgram(Action<InspectVelnotoForm> work)
        {
            // -1 makes the final assertion fail if Main never returns.
            int exitCode = -1;
            // mainForm is static; clearing it makes the wait loop below see this run's form and
            // not one left from an earlier test.
            Program.mainForm = null;
            Thread ui = new Thread(() => exitCode = Program.Main(new string[0]));
            // WinForms needs a single-threaded apartment for its UI thread.
            ui.SetApartmentState(ApartmentState.STA);
            // A background thread cannot keep the test process alive if the form hangs.
            ui.IsBackground = true;
            ui.Start();
            // Waits up to 200 × 50 ms = 10 s for the form and its handle, since BeginInvoke and
            // Invoke need a created handle.
            for (int i = 0; i < 200 && (Program.mainForm == null || !Program.mainForm.IsHandleCreated); i++)
                Thread.Sleep(50);
            InspectVelnotoForm form = Program.mainForm;
            Assert.NotNull(form);
            try
            {
                work(form);
            }
            finally
            {
                // Closing the form on its own thread ends Main's message loop, so the thread can
                // be joined within 10 s.
                form.Invoke((Action)form.Close);
                Assert.True(ui.Join(10000));
            }
            Assert.Equal(0, exitCode);
        }

        static T On<T>(InspectVelnotoForm form, Func<T> f)
        {
            // BeginInvoke plus a 60 s wait, in place of Invoke, turns a form that never answers
            // into a failed test. EndInvoke returns f's result or rethrows what f threw.
            IAsyncResult call = form.BeginInvoke(f);
            Assert.True(call.AsyncWaitHandle.WaitOne(60000), "the form did not answer");
            return (T)form.EndInvoke(call);
        }

        static void Audit(InspectVelnotoForm form)
        {
            // RunAudit is called on the UI thread; the test thread then waits up to 30 s on the
            // task it returned.
            Assert.True(On(form, form.RunAudit).Wait(30000));
        }

        static string[] Nodes(InspectVelnotoForm form) =>
            On(form, () => Flatten(form.treeEnds.Nodes).Select(n => n.Text).ToArray());

        static TreeNode[] Flatten(TreeNodeCollection nodes) =>
            nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(Flatten(n.Nodes))).ToArray();

        [Fact]
        public void TheAuditListsTheEndsByCategoryWithTheirCountsAndForces()
        {
            MakeModel();
            RunProgram(form =>
            {
                Audit(form);
                string[] nodes = Nodes(form);
                Assert.Contains("Velnoto OK/Warning (1)", nodes);
                Assert.Contains(string.Format("Beam {0} end 1: Beam to Column Flange, Shear Plate - connection 12, session Session 55", beam1.Identifier.ID), nodes);
                Assert.Contains("Velnoto Error (1)", nodes);
                Assert.Contains(string.Format("Beam {0} end 1: Beam to Column Flange, Extended Shear Plate - connection 13, session Session 55 bolt array without connection", beam2.Identifier.ID), nodes);
                Assert.Contains("No Connection (1)", nodes);
                Assert.Contains("Reason 5: Not supported - Moment connections to a girder web are not designed. (1)", nodes);
                Assert.Contains("Other Component (1)", nodes);
                Assert.Contains(string.Format("Beam {0} end 2: Shear plate simple", beam1.Identifier.ID), nodes);
                // both column ends, both girder ends, beam 2's far end, beam 3's far end
                Assert.Contains("Free End (6)", nodes);

                string counts = On(form, () => form.txtCounts.Text);
                Assert.Contains("Shear: 1", counts);
                Assert.Contains("Shear + Axial: 1", counts);
                Assert.Contains("Shear + Fatigue: 1", counts);
                // Ten ends: five members, two ends each.
                Assert.Equal("10 beam ends inspected", On(form, () => form.lblStatus.Text));

                // inspecting again gives the same counts
                Audit(form);
                // A second audit must give the same counts, not add to those of the first.
                Assert.Equal(counts, On(form, () => form.txtCounts.Text));
            });
        }

        static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        // The server stand-in on a free port with a data folder of its own.
        string StartServer(out int port)
        {
            port = FreePort();
            string data = Path.Combine(modelDir, "server-data");
            // The server runs by relative name from its own bin folder. Its data folder lies
            // inside the model folder, so Dispose removes it.
            server = Process.Start(new ProcessStartInfo("mono", string.Format("VelnotoServer.exe {0} \"{1}\"", port, data)) { WorkingDirectory = Path.Combine(bin, "../../../stubs/VelnotoServer/bin/Debug"), UseShellExecute = false, RedirectStandardOutput = true });
            server.StandardOutput.ReadLine();
            return data;
        }

        // Runs the program in an application domain of its own whose configuration is InspectVelnoto.exe.config
        // pointing at the test's server, as the program would run with its own settings.
        public class SyncRun : MarshalByRefObject
        {
            /// <summary>
            /// Runs inside the other domain: RunProgram, Program and ModelData there are that
            /// domain's own, so the program reads that domain's configuration. Each name is synced
            /// in turn, and only the first is marked as baseline.
            /// </summary>
            public string[] Sync(params string[] names)
            {
                string[] answers = new string[names.Length];
                RunProgram(form =>
                {
                    Audit(form);
                    for (int i = 0; i < names.Length; i++)
                    {
                        // The lambdas run synchronously through On, so each one sees the loop's
                        // current i.
                        On(form, () => form.txtSyncName.Text = names[i]);
                        On(form, () => form.chkBaseline.Checked = i == 0);
                        On(form, form.Sync);
                        answers[i] = On(form, () => form.lblAnswer.Text);
                    }
                });
                return answers;
            }
        }

        [Fact]
        public void SyncSendsTheVelnotoConnectionIdsAndShowsTheServersAnswer()
        {
            string data = StartServer(out int port);
            MakeModel();
            string config = Path.Combine(modelDir, "InspectVelnoto.exe.config");
            // A copy of the program's config with its default server address replaced by the test
            // server's port.
            File.WriteAllText(config, File.ReadAllText(Path.Combine(bin, "InspectVelnoto.exe.config")).Replace("127.0.0.1:8765", "127.0.0.1:" + port));
            AppDomain domain = AppDomain.CreateDomain("InspectVelnoto", null, new AppDomainSetup { ApplicationBase = bin, ConfigurationFile = config });
            string[] answers;
            try
            {
                // SyncRun derives from MarshalByRefObject, so this call runs in the new domain
                // through a proxy, and the string array is copied back.
                answers = ((SyncRun)domain.CreateInstanceAndUnwrap(typeof(SyncRun).Assembly.FullName, typeof(SyncRun).FullName)).Sync("first", "second");
            }
            finally
            {
                // Unloaded even when Sync throws, so a failed run leaves no extra domain.
                AppDomain.Unload(domain);
            }

            // The server keys sync data by the model folder's name.
            string modelName = Path.GetFileName(modelDir);
            // The two connection ids are 12 and 13. The second sync finds the same two in the
            // baseline, so none is new or gone.
            Assert.Equal("Server (0): Baseline \"first\" of model " + modelName + " kept: 2 connection ids.", answers[0]);
            Assert.Equal("Server (0): Sync \"second\" of model " + modelName + ": 2 connection ids, 2 as in the baseline \"first\", 0 new, 0 gone.", answers[1]);
            string baseline = File.ReadAllText(Path.Combine(data, "sync", modelName, "baseline.json"));
            Assert.Contains("\"SPECS\":[\"12\", \"13\"]", baseline);
            Assert.Contains("\"BASELINE\":\"True\"", baseline);
            Assert.Equal(3, Directory.GetFiles(Path.Combine(data, "sync", modelName)).Length);
        }

        [Fact]
        public void InspectinatorSetsTheTwoVelnotoViewsOnTheChosenBeamEnd()
        {
            MakeModel();
            // Two named views that the Inspectinator fills with a camera and a work area.
            File.WriteAllText(Path.Combine(modelDir, "views.xml"), "<Views><View Name=\"Velnoto Top View\"/><View Name=\"Velnoto Front View\"/></Views>");
            RunProgram(form =>
            {
                Audit(form);
                string end = string.Format("Beam {0} end 2: Shear plate simple", beam1.Identifier.ID);
                On(form, () => form.treeEnds.SelectedNode = Flatten(form.treeEnds.Nodes).Single(n => n.Text == end));
                // Returns 0 only because On needs a result type.
                On(form, () => { form.Inspectinator(); return 0; });
                Assert.Equal(string.Format("Beam {0} end 2 shown in the Velnoto views.", beam1.Identifier.ID), On(form, () => form.lblAnswer.Text));
            });

            XElement[] views = XDocument.Load(Path.Combine(modelDir, "views.xml")).Root.Elements("View").ToArray();
            // both look at beam 1's end 2 (x = 6000) from 180 in (457.2 mm) inside the beam: the top view down, the front view across
            Assert.All(views, v => Assert.Equal("5542.8 0 3000", (string)v.Attribute("CameraLocation")));
            Assert.Equal("0 0 -1", (string)views[0].Attribute("CameraDirection"));
            Assert.Equal("0 1 0", (string)views[1].Attribute("CameraDirection"));
            // the work area is the beam's box grown by 60 in and the profile
            Assert.All(views, v => Assert.Equal("-152.4 -304.8 2398.02", (string)v.Attribute("WorkAreaMin")));
            Assert.All(views, v => Assert.Equal("6152.4 304.8 3601.98", (string)v.Attribute("WorkAreaMax")));
        }

        [Fact]
        public void EndsAreSortedByTheirComponentAndUDAs()
        {
            // an empty model gives empty lists
            Assert.True(ModelData.GetConnectionData(CancellationToken.None));
            Assert.Empty(ModelData.connData);
            Assert.Empty(ModelData.FreeEndsData);

            MakeModel();
            // a second end with the same reason adds to its count; the category is taken from the first end that has one
            NoConnection(girder, beam3, 2, "22", 5, "", "");
            Assert.True(ModelData.GetConnectionData(CancellationToken.None));
            // Keys are the beam GUID plus "_" and the end number; only beam 1's end 1 is in the
            // OK/warning set.
            Assert.Equal(new[] { G(beam1) + "_1" }, ModelData.greendata.connData.Keys.Select(k => k.ToUpperInvariant()));
            Assert.Equal(12, ModelData.greendata.connData.Values.Single().iConnectionId);
            Assert.Equal(new[] { G(beam2) + "_1" }, ModelData.reddata.connData.Keys.Select(k => k.ToUpperInvariant()));
            // Beam 3's ends 1 and 2 both have a no-connection marker now.
            Assert.Equal(2, ModelData.QnoConnData.Count);
            noconnection reason = ModelData.noConnReasons.Single().Value;
            Assert.Equal(new object[] { "Not supported", "Moment connections to a girder web are not designed.", 2 }, new object[] { reason.category, reason.reason, reason.number });
            Assert.Equal(G(beam1) + "_2", ModelData.OtherConnData.Keys.Single().ToUpperInvariant());
            // the Velnoto ends and the no-connection/other ends are all in connData, the latter without data (sync leaves them out)
            Assert.Equal(5, ModelData.connData.Count);
            Assert.Equal(2, ModelData.connData.Values.Count(c => c != null));
            // Beam 3's end 2 now has a marker, so the six free ends of the audit test drop to
            // five.
            Assert.Equal(5, ModelData.FreeEndsData.Count);

            // a Velnoto component that does not name the beam among its connections gives no entry for that end
            TSM.Connection green = (TSM.Connection)model.SelectModelObject(model.GetIdentifierByGUID(ModelData.greendata.connData.Values.Single().sComponentGUID));
            green.SetUserProperty("Velnoto0GUID", G(beam2));
            Assert.True(ModelData.GetConnectionData(CancellationToken.None));
            Assert.Empty(ModelData.greendata.connData);
            Assert.DoesNotContain(G(beam1) + "_1", ModelData.connData.Keys.Select(k => k.ToUpperInvariant()));
            // The dropped end is not counted as free either: the count stays 5.
            Assert.Equal(5, ModelData.FreeEndsData.Count);

            // only the selected beams
            File.WriteAllText(Path.Combine(modelDir, "selection.txt"), beam3.Identifier.ID + "\n");
            ModelData.UseSelectedBeams = true;
            Assert.True(ModelData.GetConnectionData(CancellationToken.None));
            Assert.Equal(2, ModelData.QnoConnData.Count);
            Assert.Empty(ModelData.FreeEndsData);
            Assert.Empty(ModelData.OtherConnData);
        }

        [Fact]
        public void PartsResultTypesAndForceCombinationsAreCounted()
        {
            MakeModel();
            // stored parts data (VelnotoPartsVer 2): part flags and result type from the beam's UDAs
            string redGuid = string.Empty;
            beam2.GetUserProperty("Velnoto1CompGUID", ref redGuid);
            TSM.Connection red = (TSM.Connection)model.SelectModelObject(model.GetIdentifierByGUID(redGuid));
            // VelnotoPartsVer 2 makes the audit read parts and result type from the beam's UDAs
            // instead of the design JSON.
            red.SetUserProperty("VelnotoPartsVer", 2);
            // The lower-case value is counted under the key "Mandated".
            beam2.SetUserProperty("Velnoto1ResultType", "mandated");
            beam2.SetUserProperty("Velnoto1PlateWasher", 1);
            beam2.SetUserProperty("Velnoto1SecDoubler", 1);
            beam2.SetUserProperty("moment1", 2.0e7);
            // no stored parts data: read from the design JSON (a field weld on the shear plate)
            string greenGuid = string.Empty;
            beam1.GetUserProperty("Velnoto1CompGUID", ref greenGuid);
            TSM.Connection green = (TSM.Connection)model.SelectModelObject(model.GetIdentifierByGUID(greenGuid));
            string design = string.Empty;
            green.GetDynamicStringProperty("VelnotoDinData", ref design);
            // Without stored parts data, the weld type in the design JSON decides the part:
            // FIELD_WELD is counted as Field Welds.
            green.SetDynamicStringProperty("VelnotoDinData", design.Replace("SHOP_WELD", "FIELD_WELD"));

            Assert.True(ModelData.GetConnectionData(CancellationToken.None));
            Assert.Equal(1, ModelData.reddata.QResultTypes["Mandated"]);
            Assert.Equal(new[] { "Plate Washers", "Secondary Beam Doubler Plate" }, ModelData.reddata.QParts.Keys.OrderBy(k => k));
            Assert.Equal(new[] { "Field Welds" }, ModelData.greendata.QParts.Keys);
            Assert.Empty(ModelData.greendata.QResultTypes);

            // shear, shear + axial + moment, shear + fatigue (a missing torsion stays unset)
            Assert.Equal(1, ModelData.greendata.Qshearnum);
            Assert.Equal(1, ModelData.reddata.Qshearaxialmomentnum);
            Assert.True(ModelData.reddata.QmomentXXexist);
            Assert.Equal(1, ModelData.noConndata.Qshearfatiguenum);
            Assert.False(ModelData.noConndata.Qtorsionexist);
            Assert.Equal(0, ModelData.noConndata.QNoForcesnum);
        }
    }
}
