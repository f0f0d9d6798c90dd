using System;
using System.Collections;
using System.IO;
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

        // A design file of tests/data with the main and secondary parts and the error log filled in.
        public static string Design(string file, ModelObject main, ModelObject secondary, string errorLog, Func<string, string> edit = null) =>
            (edit ?? (s => s))(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", file)))
                .Replace("@MAIN@", main.Identifier.GUID.ToString()).Replace("@SECONDARY@", secondary.Identifier.GUID.ToString())
                .Replace("@ERRORLOG@", errorLog);

        // As Velnoto Connect does it: serve the design on the pipe, then insert the component (id 7, session 55).
        public static TSM.Connection InsertVelnotoConnection(string design, ModelObject main, ModelObject secondary)
        {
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
