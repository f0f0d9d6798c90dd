using System;
using System.Collections;
using System.IO;
using System.Linq;
using Tekla.Structures;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using Xunit;
using TSM = Tekla.Structures.Model;

namespace Velnoto.Tests
{
    // What the tests do as Tekla's user and as Velnoto Connect: draw members, and insert a VelnotoConnection
    // whose design is served on its pipe.
    static class TestModel
    {
        public static Beam Insert(string name, string profile, Point start, Point end, Position.DepthEnum depth = Position.DepthEnum.MIDDLE)
        {
            Beam part = new Beam { Name = name, StartPoint = start, EndPoint = end };
            part.Profile.ProfileString = profile;
            part.Material.MaterialString = "A992";
            part.Position.Depth = depth;
            Assert.True(part.Insert());
            return part;
        }

        // A new model folder, open in the global plane, with 007's build as the plug-in folder.
        public static Model Open(string modelDir)
        {
            Directory.CreateDirectory(modelDir);
            Environment.SetEnvironmentVariable("TEKLA_MODEL_PATH", modelDir);
            // The path is resolved from the test binary's folder three levels up, so it depends on
            // the build output layout. A different layout leaves the plug-in folder pointing
            // nowhere.
            Environment.SetEnvironmentVariable("TEKLA_PLUGIN_PATH", Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../007_Velnoto/bin/Debug")));
            Model model = new Model();
            model.GetWorkPlaneHandler().SetCurrentTransformationPlane(new TransformationPlane());
            return model;
        }

        // A design of tests/data run as Velnoto Connect runs it, and the model saved; the run must succeed. The parts
        // it made are the component's children in the saved model.
        public static ModelObject[] Build(string design, Part main, Part secondary, string modelDir, Func<string, string> edit = null)
        {
            string log = Path.Combine(modelDir, "errors.log");
            TSM.Connection component = InsertVelnotoConnection(Design(design, main, secondary, log, edit), main, secondary);
            // The commit comes before the status check and before model.xml is read below. Reading
            // the file earlier would miss the children this run made.
            Assert.True(new Model().CommitChanges("Velnoto"));
            // On failure the message shows the component's own error log, so a failing design can
            // be diagnosed without rerunning.
            Assert.True(component.Status == ConnectionStatusEnum.STATUS_OK, File.Exists(log) ? File.ReadAllText(log) : "no error log");
            ModelObject[] children = component.GetChildren().Cast<ModelObject>().ToArray();
            string saved = File.ReadAllText(Path.Combine(modelDir, "model.xml"));
            // Each child's GUID must appear as a <Guid> element in the saved file. A child that
            // was made but never saved fails here.
            Assert.All(children, c => Assert.Contains("<Guid>" + c.Identifier.GUID + "</Guid>", saved));
            return children;
        }

        // A design file of tests/data with the main and secondary parts and the error log filled in.
        public static string Design(string file, ModelObject main, ModelObject secondary, string errorLog, Func<string, string> edit = null) =>
            (edit ?? (s => s))(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", file)))
                .Replace("@MAIN@", main.Identifier.GUID.ToString()).Replace("@SECONDARY@", secondary.Identifier.GUID.ToString())
                .Replace("@ERRORLOG@", errorLog);

        // As Velnoto Connect does it: serve the design on the pipe, then insert the component (id 7, session 55).
        public static TSM.Connection InsertVelnotoConnection(string design, ModelObject main, ModelObject secondary)
        {
            // The pipe's suffix matches the Name attribute "7" set below. The design is served
            // before Insert, so the plug-in's run can read it.
            new VelnotoPipe("VelnotoPipe_7", design).WaitForConnection();
            TSM.Connection component = new TSM.Connection { Name = "VelnotoConnection", Number = -200000 };
            component.SetAttribute("Name", "7");
            component.SetAttribute("SessionId", "55");
            component.SetPrimaryObject(main);
            component.SetSecondaryObjects(new ArrayList { secondary });
            Assert.True(component.Insert());
            return component;
        }
    }
}
