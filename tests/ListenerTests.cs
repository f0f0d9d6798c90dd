/*
 * Drives the TorroVel listener and its WelviRix launcher against a model that MakeStampedModel
 * fills with a column, a beam and a designed VelnotoConnection bearing Velnoto stamps. Two tests
 * start them as separate mono processes, with TEKLA_MODEL_PATH, XDG_CONFIG_HOME and TMPDIR
 * pointing into a per-test folder so that their logs, the pipe socket and IxleVia.txt land there,
 * and talk to them through Send and the log files. The other tests run the listener in this
 * process: Listen resets TorroVel's static state, and Commit saves and runs one CheckModel pass.
 * Results are read back as user properties through Get and as lines of the listener's log.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Linq;
using System.Text;
using System.Threading;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using Tekla.Structures.Model.History;
using Velnoto.json;
using Xunit;
using TSM = Tekla.Structures.Model;
using Listener = TorroVel.TorroVel;

namespace Velnoto.Tests
{
    // The listener TorroVel (006) and its launcher WelviRix (008), on a model stamped as Velnoto Connect stamps an import.
    public class ListenerTests : IDisposable
    {
        static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../.."));
        readonly string dir = Path.Combine(Path.GetTempPath(), "velnoto-listener-" + Guid.NewGuid().ToString("N"));
        readonly string modelDir, logFile;
        readonly List<Process> started = new List<Process>();
        Beam column, beam;
        ContourPlate plate;
        TSM.Connection component;

        public ListenerTests()
        {
            modelDir = Path.Combine(dir, "model");
            // The listener log sits under cfg because Start points XDG_CONFIG_HOME there for child
            // processes.
            logFile = Path.Combine(dir, "cfg", "TorroVel", "TorroVel.log");
            Directory.CreateDirectory(modelDir);
            Directory.CreateDirectory(Path.Combine(dir, "tmp"));
            // XS_SYSTEM gives the model its own system folder, where the listener is expected to
            // write VelnotoComponents.SObjGrp.
            File.WriteAllText(Path.Combine(modelDir, "options.ini"), "XS_SYSTEM=" + Path.Combine(modelDir, "system") + "\n");
            Environment.SetEnvironmentVariable("TEKLA_MODEL_PATH", modelDir);
            Environment.SetEnvironmentVariable("TEKLA_PLUGIN_PATH", Path.Combine(Root, "007_Velnoto/bin/Debug"));
        }

        public void Dispose()
        {
            // Kills only the processes still running, so no listener or host outlives a test.
            foreach (var p in started.Where(p => !p.HasExited))
                p.Kill();
        }

        // A column and a beam joined by a VelnotoConnection the plug-in built, stamped as Velnoto Connect does after an import.
        void MakeStampedModel()
        {
            var model = new Model();
            model.GetWorkPlaneHandler().SetCurrentTransformationPlane(new TransformationPlane());
            column = TestModel.Insert("COLUMN", "W14X90", new Point(0, 0, 0), new Point(0, 0, 4000), Position.DepthEnum.MIDDLE);
            beam = TestModel.Insert("BEAM", "W18X35", new Point(0, 0, 3000), new Point(6000, 0, 3000), Position.DepthEnum.BEHIND);
            component = TestModel.InsertVelnotoConnection(TestModel.Design("shear_plate_design.json", column, beam, Path.Combine(modelDir, "errors.log")), column, beam);

            string compGuid = component.Identifier.GUID.ToString().ToUpperInvariant();
            int index = 0;
            // Snapshot of the children; index numbers VelnotoPart0, VelnotoPart1 and so on in
            // GetChildren order.
            foreach (ModelObject child in component.GetChildren().Cast<ModelObject>().ToList())
            {
                child.SetUserProperty("VelnotoComponent", compGuid);
                global::Velnoto.Velnoto.StampPosition(child);
                if (child is ContourPlate cp)
                {
                    global::Velnoto.Velnoto.StampContourPlate(cp);
                    plate = cp;
                }
                component.SetUserProperty("VelnotoPart" + index++, child.Identifier.GUID.ToString().ToUpperInvariant());
            }
            global::Velnoto.Velnoto.StampPosition(beam);
            // Each Velnoto1 property copies the live value beside it (shear1 50 and Velnoto1shear
            // 50, cap 120 and ratio 0.42), so a later change to a live value shows up as a
            // difference.
            beam.SetUserProperty("Velnoto1CompGUID", compGuid);
            beam.SetUserProperty("Velnoto1SessionId", 55);
            beam.SetUserProperty("shear1", 50.0);
            beam.SetUserProperty("Velnoto1shear", 50.0);
            beam.SetUserProperty("Velnoto1decksupport", "None");
            beam.SetUserProperty("Velnoto1topofcolumn", "No");
            beam.SetUserProperty("VelnotoReengineer1", 1);
            beam.SetUserProperty("CONN_CODE_END1", "SP");
            beam.SetUserProperty("Velnoto1ConnTypeId", "SP");
            beam.SetUserProperty("CONN_CAP_END1", 120.0);
            beam.SetUserProperty("Velnoto1CONN_CAP_END", 120.0);
            beam.SetUserProperty("ADUtilityRatio1", 0.42);
            beam.SetUserProperty("Velnoto1ADUtilityRati", 0.42);
            Assert.True(model.CommitChanges("Velnoto import"));
        }

        // Edits in Tekla: the plate moved 50 sideways, the beam's end shear set; saved.
        void MovePlateAndChangeForce(double shear)
        {
            var model = new Model();
            Assert.True(plate.Select());
            // Every contour point moves 50 in Y, which moves the whole plate sideways.
            foreach (TSM.ContourPoint p in plate.Contour.ContourPoints)
                p.Y += 50;
            Assert.True(plate.Modify());
            Assert.True(beam.Select());
            beam.SetUserProperty("shear1", shear);
            Assert.True(model.CommitChanges("user"));
        }

        /// <summary>
        /// Selects the object again to read its current property; returns none when the property is
        /// not set. T must be int, double or string.
        /// </summary>
        static T Get<T>(ModelObject mo, string name, T none)
        {
            new Model();
            Assert.True(mo.Select());
            if (typeof(T) == typeof(int)) { int v = 0; return mo.GetUserProperty(name, ref v) ? (T)(object)v : none; }
            if (typeof(T) == typeof(double)) { double v = 0; return mo.GetUserProperty(name, ref v) ? (T)(object)v : none; }
            string s = string.Empty;
            return mo.GetUserProperty(name, ref s) ? (T)(object)s : none;
        }

        // TMPDIR (where IxleVia.txt is, and Mono keeps the pipe) of the test's own.
        Process Start(string program, string args)
        {
            // stdin is redirected so a test can type into the host process; the working directory
            // is the test folder.
            var info = new ProcessStartInfo(program, args) { UseShellExecute = false, RedirectStandardInput = true, WorkingDirectory = dir };
            info.EnvironmentVariables["TEKLA_MODEL_PATH"] = modelDir;
            info.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(dir, "cfg");
            info.EnvironmentVariables["TMPDIR"] = Path.Combine(dir, "tmp");
            var p = Process.Start(info);
            started.Add(p);
            return p;
        }

        static void WaitFor(Func<bool> condition, string what)
        {
            // Polls every 200 ms and fails the test with the description after 30 seconds.
            var end = DateTime.Now.AddSeconds(30);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out waiting for: " + what);
                Thread.Sleep(200);
            }
        }

        /// <summary>
        /// Empty until the listener has written its log.
        /// </summary>
        string Log() => File.Exists(logFile) ? File.ReadAllText(logFile) : string.Empty;

        // As 004's ListenerHandler: one line per message on the pipe "TorroVel", one line back. Under Mono the pipe is the
        // Unix socket CoreFxPipe_TorroVel in the listener's TMPDIR, here the test's own folder.
        string Send(string message)
        {
            using (var socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified))
            {
                socket.Connect(new UnixEndPoint(Path.Combine(dir, "tmp", "CoreFxPipe_TorroVel")));
                using (var stream = new NetworkStream(socket))
                {
                    // UTF-8 without a BOM keeps stray bytes off the message; AutoFlush sends the
                    // line before the reply is read.
                    var writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true };
                    writer.WriteLine(message);
                    // The reply is one line; ReadLine gives null if the listener closes without
                    // answering.
                    return new StreamReader(stream, new UTF8Encoding(false)).ReadLine();
                }
            }
        }

        /// <summary>
        /// Lets Socket.Connect take a Unix socket path.
        /// </summary>
        class UnixEndPoint : EndPoint
        {
            readonly string path;

            public UnixEndPoint(string path) { this.path = path; }

            public override AddressFamily AddressFamily => AddressFamily.Unix;

            public override SocketAddress Serialize()
            {
                byte[] bytes = Encoding.UTF8.GetBytes(path);
                // Two bytes for the address family, then the path bytes, then one extra byte left
                // zero after the path.
                var address = new SocketAddress(AddressFamily.Unix, 2 + bytes.Length + 1);
                for (int i = 0; i < bytes.Length; i++)
                    address[2 + i] = bytes[i];
                return address;
            }

            /// <summary>
            /// Returns itself whatever address it is given.
            /// </summary>
            public override EndPoint Create(SocketAddress address) => this;
        }

        [Fact]
        public void TorroVelHandlesEditsOfStampedObjectsAndEndsWithTekla()
        {
            MakeStampedModel();
            // a member whose Velnoto component failed (no design: in error, no parts), its end stamped as an import stamps it
            Beam other = TestModel.Insert("BEAM", "W18X35", new Point(0, 0, 2000), new Point(0, 6000, 2000), Position.DepthEnum.BEHIND);
            var failed = new TSM.Connection { Name = "VelnotoConnection", Number = -200000 };
            failed.SetPrimaryObject(column);
            failed.SetSecondaryObjects(new ArrayList { other });
            Assert.True(failed.Insert());
            other.SetUserProperty("Velnoto1CompGUID", failed.Identifier.GUID.ToString().ToUpperInvariant());
            global::Velnoto.Velnoto.StampPosition(other);
            Assert.True(new Model().CommitChanges("import"));
            // A sleep process serves as the Tekla PID that the listener watches; killing it later
            // ends the listener.
            Process tekla = Start("sleep", "120");
            Process listener = Start("mono", Path.Combine(Root, "006_part/bin/Debug/TorroVel.exe") + " " + tekla.Id);
            WaitFor(() => Log().Contains("Listening"), "the listener to start");
            // The listener writes VelnotoComponents.SObjGrp into the model's system folder before
            // it starts listening.
            Assert.True(File.Exists(Path.Combine(modelDir, "system\\VelnotoComponents.SObjGrp")));

            // paused while an import runs: what changes meanwhile is the import's, not looked at
            Assert.Equal("OK", Send("PAUSE 0 1 0"));
            MovePlateAndChangeForce(80);
            Thread.Sleep(1500);
            Assert.Equal("NO", Send("HELLO"));
            Assert.Equal("OK", Send("CONTINUE 3 " + component.Identifier.GUID.ToString().ToUpperInvariant()));
            Thread.Sleep(1500);
            // The log serves as the failure message, to show what the listener saw.
            Assert.True(Get(component, "VelnotoRevised", string.Empty) == "", Log());

            // the user's edits: the component and the beam's end are marked revised, the end's design results go
            MovePlateAndChangeForce(100);
            WaitFor(() => Log().Contains("Changes committed"), "the listener to commit");
            Assert.Equal("True", Get(component, "VelnotoRevised", string.Empty));
            Assert.Equal("True", Get(beam, "Velnoto1Revised", string.Empty));
            // Changing shear1 from 50 to 100 clears the end's capacity to -1.
            Assert.Equal(-1.0, Get(beam, "CONN_CAP_END1", -1.0));
            Assert.Contains("ContourPlate moved: GUID: " + plate.Identifier.GUID.ToString().ToUpperInvariant(), Log());
            Assert.Contains("Value: shear1, old value: 50, new value: 100", Log());
            // an end set to re-engineer whose component is in error: the listener selects the component for the
            // listener_export it starts (which exports it through the Reengineer branch); after the next import, again
            void Reengineer(int value)
            {
                // Commits the flag and waits a second so that each change lands in its own check.
                other.SetUserProperty("VelnotoReengineer1", value);
                Assert.True(new Model().CommitChanges("user"));
                Thread.Sleep(1000);
            }
            string reengineer = "Components to re-engineer: " + failed.Identifier.GUID.ToString().ToUpperInvariant();
            Reengineer(1);
            WaitFor(() => Log().Contains(reengineer), "the component to be listed");
            Assert.DoesNotContain("Couldn't start IxleVia listener_export.", Log());
            // The listener writes the failed component's integer ID into selection.txt for the
            // listener_export it starts.
            Assert.Equal(new[] { failed.Identifier.ID.ToString() }, File.ReadAllLines(Path.Combine(modelDir, "selection.txt")));
            // A pause and continue, as around an import, lets the same component be listed again
            // after its flag goes 0 and back to 1.
            Assert.Equal("OK", Send("PAUSE 0 1 0"));
            Assert.Equal("OK", Send("CONTINUE 4 " + component.Identifier.GUID.ToString().ToUpperInvariant()));
            Reengineer(0);
            Reengineer(1);
            WaitFor(() => Log().Split('\n').Count(l => l.Contains(reengineer)) == 2, "the component to be listed again");

            tekla.Kill();
            Assert.True(listener.WaitForExit(10000));
            // The listener quits with exit code 0 once the watched process is gone.
            Assert.Equal(0, listener.ExitCode);
        }

        [Fact]
        public void WelviRixStartedByTeklaStartsTorroVelAndRestartsIt()
        {
            // Lies in the listener's TMPDIR; WelviRix removing it is one of the checks.
            string ixleVia = Path.Combine(dir, "tmp", "IxleVia.txt");
            File.WriteAllText(ixleVia, "login");
            string hostDir = Path.Combine(Root, "stubs/TeklaStructures/bin/Debug");
            string welviRixLog = Path.Combine(dir, "cfg") + "\\QnectRunner\\QnectRunner.log";
            Func<string> launcherLog = () => File.Exists(welviRixLog) ? File.ReadAllText(welviRixLog) : string.Empty;

            // Starts the TeklaStructures program in hostDir with its exe path and the model
            // folder; its PID is the one WelviRix and TorroVel report.
            Process tekla = Start(Path.Combine(hostDir, "TeklaStructures"), Path.Combine(hostDir, "TeklaStructures.exe") + " " + modelDir);
            string started = "TorroVel started, Tekla PID: " + tekla.Id;
            WaitFor(() => Log().Contains(started), "WelviRix to start the listener");
            Assert.Contains("Got Tekla PID: " + tekla.Id + ", Starting Listener.", launcherLog());
            Assert.False(File.Exists(ixleVia));

            // a listener that ends badly is started again while Tekla runs
            int first = int.Parse(Log().Split('\n').First(l => l.Contains(started)).Split(',')[0].Substring(5));
            Process.GetProcessById(first).Kill();
            WaitFor(() => Log().Split('\n').Count(l => l.Contains(started)) == 2, "the listener to start again");
            Assert.Contains("Starting Listener. Try #2.", launcherLog());

            // Tekla ends: the listener ends with 0, and WelviRix after it
            tekla.StandardInput.WriteLine("exit");
            Assert.True(tekla.WaitForExit(10000));
            WaitFor(() => launcherLog().Contains("Listener exited okay. Not restarting. Quitting"), "WelviRix to end");
            Assert.Contains("Tekla no longer running. Quitting.", Log());
            // The launcher's PID is read the same way from the start of its log.
            int launcher = int.Parse(launcherLog().Split(',')[0].Substring(5));
            WaitFor(() => Process.GetProcesses().All(p => p.Id != launcher), "the WelviRix process to end");
        }

        // The listener in this process, watching the stamped model from now on.
        void Listen()
        {
            MakeStampedModel();
            // TorroVel keeps its state in statics, so each test sets the log, the handler and the
            // stamp and clears the re-engineer lists left by earlier tests.
            TorroVel.ListenerLog.LogFile = logFile;
            Listener.handler = new TorroVel.ModelHandler((uint)Process.GetCurrentProcess().Id);
            // Starting from the current modification stamp means only changes made after this call
            // are examined.
            Listener.stamp = ModelHistory.GetCurrentModificationStamp();
            Listener.dReengComponentsY.Clear();
            Listener.dReengComponentsN.Clear();
        }

        void Commit()
        {
            Assert.True(new Model().CommitChanges("user"));
            // One CheckModel pass runs right after the save, without a timer.
            Listener.CheckModel();
        }

        [Fact]
        public void EditedVelnotoPartsMarkTheirComponentRevised()
        {
            Listen();
            // A user field change alone on a stamped part does not mark the component revised.
            plate.SetUserProperty("USER_FIELD_1", "checked");
            Commit();
            Assert.Equal(string.Empty, Get(component, "VelnotoRevised", string.Empty));

            // 50 equals shear1's current value, so only the plate move counts, and CONN_CAP_END1
            // stays 120.
            MovePlateAndChangeForce(50);
            Listener.CheckModel();
            Assert.Equal("True", Get(component, "VelnotoRevised", string.Empty));
            Assert.Equal("True", Get(beam, "Velnoto1Revised", string.Empty));
            Assert.Equal(120.0, Get(beam, "CONN_CAP_END1", -1.0));
            Assert.Contains("Component revised by hand: " + component.Identifier.GUID.ToString().ToUpperInvariant(), Log());
        }

        [Fact]
        public void ChangedForcesFlagTheEndAndAMovedMemberLosesItsConnection()
        {
            Listen();
            string compGuid = component.Identifier.GUID.ToString().ToUpperInvariant();
            // 70 against the stored Velnoto1shear of 50 counts as a changed force.
            beam.SetUserProperty("shear1", 70.0);
            Commit();
            Assert.Equal(string.Empty, Get(beam, "CONN_CODE_END1", string.Empty));
            Assert.Equal(-1.0, Get(beam, "ADUtilityRatio1", -1.0));
            Assert.Equal(-1.0, Get(beam, "Velnoto1CONN_CAP_END", -1.0));
            // The stored value keeps 50 while the end's code, ratio and capacity stamps are
            // cleared.
            Assert.Equal(50.0, Get(beam, "Velnoto1shear", 0.0));
            Assert.Equal(string.Empty, Get(component, "VelnotoRevised", string.Empty));

            Assert.True(beam.Select());
            // Moving the beam 300 in Y takes it off its stamped position.
            beam.StartPoint = new Point(0, 300, 3000);
            beam.EndPoint = new Point(6000, 300, 3000);
            Assert.True(beam.Modify());
            Commit();
            // Select fails because the listener deleted the component.
            Assert.False(new TSM.Connection { Identifier = component.Identifier }.Select());
            Assert.Equal(string.Empty, Get(beam, "Velnoto1CompGUID", string.Empty));
            Assert.Equal(-1.0, Get(beam, "VelnotoOrigin_Y", -1.0));
            Assert.Equal(0, Get(beam, "VelnotoReengineer1", -1));
            // The user's own force, 70, is kept while the Velnoto stamps are removed.
            Assert.Equal(70.0, Get(beam, "shear1", 0.0));
            Assert.Contains("Beam moved", Log());
            Assert.Contains("Deleting component: " + compGuid, Log());
        }

        [Fact]
        public void ComponentsAndNoConnectionMarkersThatAreGoneRevertTheirEnds()
        {
            Listen();
            // end 2 without a connection, as Velnoto Connect marks it (SetNoConn); its GarleRix marker is gone
            beam.SetUserProperty("VelnotoNoConnect2", "NoConn");
            beam.SetUserProperty("VelnotoNoConnectId2", 4);
            beam.SetUserProperty("VelnotoNCshear2", 35.0);
            beam.SetUserProperty("shear2", 60.0);
            // A fresh GUID names no object, so the end's no-connection marker counts as gone.
            beam.SetUserProperty("Velnoto2NoCompGUID", Guid.NewGuid().ToString().ToUpperInvariant());
            Commit();
            Assert.Equal(string.Empty, Get(beam, "VelnotoNoConnect2", string.Empty));
            Assert.Equal(-1, Get(beam, "VelnotoNoConnectId2", -1));
            // shear2 goes back from 60 to the 35 saved in VelnotoNCshear2, and the saved copy is
            // removed.
            Assert.Equal(35.0, Get(beam, "shear2", 0.0));
            Assert.Equal(-1.0, Get(beam, "VelnotoNCshear2", -1.0));

            // a part of the component deleted by hand: the component goes, the beam's end loses its stamps
            new Model();
            // Deleting one bolt array leaves the component without a child listed in its
            // VelnotoPart stamps.
            component.GetChildren().Cast<ModelObject>().OfType<BoltArray>().Single().Delete();
            // Editing the component as well makes the listener look at it and find the missing
            // child.
            component.SetUserProperty("USER_FIELD_1", "edited");
            Commit();
            Assert.False(new TSM.Connection { Identifier = component.Identifier }.Select());
            Assert.Equal(string.Empty, Get(beam, "Velnoto1CompGUID", string.Empty));
            Assert.Contains("Component changed: couldn't find child part", Log());
        }
    }
}
