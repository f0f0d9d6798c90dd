using System;
using System.Collections;
using System.IO;
using System.Linq;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using Xunit;
using TSM = Tekla.Structures.Model;

namespace Velnoto.Tests
{
    // End plates, knife and gusset plates, claw and clip angles, plate washers, weld and hole kinds, each built
    // from its design by the VelnotoConnection plug-in as the Tekla stand-in runs it when Velnoto Connect inserts it.
    public class ConnectionPartsBTests
    {
        readonly string modelDir = Path.Combine(Path.GetTempPath(), "velnoto-partsb-" + Guid.NewGuid().ToString("N"));
        readonly Model model;

        public ConnectionPartsBTests()
        {
            Directory.CreateDirectory(modelDir);
            Environment.SetEnvironmentVariable("TEKLA_MODEL_PATH", modelDir);
            Environment.SetEnvironmentVariable("TEKLA_PLUGIN_PATH", Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../007_Velnoto/bin/Debug")));
            model = new Model();
            model.GetWorkPlaneHandler().SetCurrentTransformationPlane(new TransformationPlane());
        }

        static Beam Member(string name, string profile, Point start, Point end, Position.DepthEnum depth = Position.DepthEnum.MIDDLE)
        {
            Beam part = new Beam { Name = name, StartPoint = start, EndPoint = end };
            part.Profile.ProfileString = profile;
            part.Material.MaterialString = "A992";
            part.Position.Depth = depth;
            Assert.True(part.Insert());
            return part;
        }

        // Serves the design on the pipe and inserts the component, as Velnoto Connect does; the run must succeed.
        ModelObject[] Run(string design, Beam main, Beam secondary, Func<string, string> edit = null)
        {
            string text = (edit ?? (s => s))(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data/partsb", design)))
                .Replace("@MAIN@", main.Identifier.GUID.ToString()).Replace("@SECONDARY@", secondary.Identifier.GUID.ToString())
                .Replace("@ERRORLOG@", Path.Combine(modelDir, "errors.log"));
            new VelnotoPipe("VelnotoPipe_7", text).WaitForConnection();
            TSM.Connection component = new TSM.Connection { Name = "VelnotoConnection", Number = -200000 };
            component.SetAttribute("Name", "7");
            component.SetAttribute("SessionId", "55");
            component.SetPrimaryObject(main);
            component.SetSecondaryObjects(new ArrayList { secondary });
            Assert.True(component.Insert());
            Assert.True(model.CommitChanges("Velnoto"));
            string log = Path.Combine(modelDir, "errors.log");
            Assert.True(component.Status == Tekla.Structures.ConnectionStatusEnum.STATUS_OK, File.Exists(log) ? File.ReadAllText(log) : "no error log");
            Assert.True(File.Exists(Path.Combine(modelDir, "model.xml")));
            return component.GetChildren().Cast<ModelObject>().ToArray();
        }

        static string P(Point p) => p == null ? "null" : string.Format("({0:0.##},{1:0.##},{2:0.##})", p.X, p.Y, p.Z);
        static void Dump(ModelObject[] children)
        {
            foreach (ModelObject c in children)
            {
                string s = c.GetType().Name + " " + c.Identifier.ID;
                if (c is ContourPlate cp) s += " " + cp.Name + " " + cp.Profile.ProfileString + " " + cp.Material.MaterialString + " " + string.Join(" ", Contour(cp).Select(P));
                if (c is Beam b) s += " " + b.Name + " " + b.Profile.ProfileString + " " + P(b.StartPoint) + P(b.EndPoint) + " " + b.Position.Plane + "/" + b.Position.Rotation + "/" + b.Position.Depth + " " + b.Class;
                if (c is Fitting f) s += " father " + f.Father.Identifier.ID + " " + P(f.Plane.Origin) + " x" + P(new Point(f.Plane.AxisX)) + " y" + P(new Point(f.Plane.AxisY));
                if (c is BooleanPart bp) { s += " father " + bp.Father.Identifier.ID; if (bp.OperativePart is ContourPlate op) s += " op " + op.Profile.ProfileString + " " + string.Join(" ", Contour(op).Select(P)); else if (bp.OperativePart is Beam ob) s += " opbeam " + ob.Profile.ProfileString + P(ob.StartPoint) + P(ob.EndPoint); }
                if (c is CutPlane cpl) s += " father " + cpl.Father.Identifier.ID + " " + P(cpl.Plane.Origin);
                if (c is BaseWeld w) s += " " + w.MainObject?.Identifier.ID + "->" + w.SecondaryObject?.Identifier.ID + " " + w.TypeAbove + "/" + w.SizeAbove + " " + w.TypeBelow + "/" + w.SizeBelow + " ang " + w.AngleAbove + "/" + w.AngleBelow + " root " + w.RootOpeningBelow + " shop " + w.ShopWeld;
                if (c is PolygonWeld pw) s += " " + string.Join(" ", pw.Polygon.Points.Cast<Point>().Select(P));
                if (c is Weld wd) s += " pos " + wd.Position;
                if (c is BoltGroup bg) s += " " + bg.BoltStandard + " " + bg.BoltSize + " " + bg.PartToBoltTo?.Identifier.ID + "/" + bg.PartToBeBolted?.Identifier.ID + " holetype " + bg.HoleType + " slx " + bg.SlottedHoleX + " sly " + bg.SlottedHoleY + " tol " + bg.Tolerance + " h " + string.Join(",", new[] { bg.Hole1, bg.Hole2, bg.Hole3, bg.Hole4, bg.Hole5 }) + " pos " + string.Join(" ", bg.BoltPositions.Cast<Point>().Select(P));
                Console.WriteLine(s);
            }
        }

        static Point[] Contour(ContourPlate plate) => plate.Contour.ContourPoints.Cast<Point>().ToArray();

        [Fact]
        public void EndPlatesAreWeldedToTheBeamEndAndBoltedToTheColumn()
        {
            // W18X35 to a W14X90 flange (177.8 from the column centre): the plate 12.7 thick against the flange,
            // 152.4 wide and 500 high about the beam centre, the beam cut off at the plate's outer face
            Beam column = Member("COLUMN", "W14X90", new Point(0, 0, 0), new Point(0, 0, 4000));
            Beam beam = Member("BEAM", "W18X35", new Point(0, 0, 3000), new Point(6000, 0, 3000), Position.DepthEnum.BEHIND);
            ModelObject[] children = Run("end_plate_wf.json", column, beam);
            double centre = 3000 - 449.58 / 2;
            ContourPlate plate = children.OfType<ContourPlate>().Single();
            Assert.Equal(new[] { "END PLATE", "PL12.7", "A36" }, new[] { plate.Name, plate.Profile.ProfileString, plate.Material.MaterialString });
            Assert.All(Contour(plate), p => Assert.Equal(177.8 + 6.35, p.X, 2));
            Assert.Equal(new[] { -76.2, 76.2 }, new[] { Contour(plate).Min(p => p.Y), Contour(plate).Max(p => p.Y) });
            Assert.Equal(centre - 250, Contour(plate).Min(p => p.Z), 2);
            Assert.Equal(centre + 250, Contour(plate).Max(p => p.Z), 2);
            Assert.Equal(190.5, children.OfType<Fitting>().Single().Plane.Origin.X, 2);

            // the web weld up the web, 300 long about the centre; the flange welds across the flanges
            PolygonWeld[] welds = children.OfType<PolygonWeld>().ToArray();
            Assert.Equal(3, welds.Length);
            Assert.All(welds, w => Assert.Equal(new[] { beam.Identifier.ID, plate.Identifier.ID }, new[] { w.MainObject.Identifier.ID, w.SecondaryObject.Identifier.ID }));
            Point[] web = welds[0].Polygon.Points.Cast<Point>().ToArray();
            Assert.All(web, p => Assert.Equal(7.62 / 2, Math.Abs(p.Y), 2));
            Assert.Equal(new[] { -150.0, 150.0 }, web.Select(p => Math.Round(p.Z - centre, 2)).OrderBy(z => z));
            Assert.Equal(6.35, welds[0].SizeBelow);
            Assert.Equal(new[] { 3000.0, 3000 - 449.58 }, welds.Skip(1).Select(w => Math.Round(((Point)w.Polygon.Points[0]).Z, 2)));
            Assert.All(welds.Skip(1), w => Assert.Equal(152.4, Distance.PointToPoint((Point)w.Polygon.Points[0], (Point)w.Polygon.Points[1]), 2));

            // 2 x 4 bolts through the plate and the column flange, 101.6 and 76.2 apart about the beam centre
            BoltArray bolts = children.OfType<BoltArray>().Single();
            Assert.Equal(new[] { column.Identifier.ID, plate.Identifier.ID }, new[] { bolts.PartToBoltTo.Identifier.ID, bolts.PartToBeBolted.Identifier.ID });
            Point[] positions = bolts.BoltPositions.Cast<Point>().ToArray();
            Assert.Equal(8, positions.Length);
            Assert.All(positions, p => Assert.Equal(177.8, p.X, 2));
            Assert.Equal(new[] { -50.8, 50.8 }, positions.Select(p => Math.Round(p.Y, 2)).Distinct().OrderBy(y => y));
            Assert.Equal(new[] { -114.3, -38.1, 38.1, 114.3 }, positions.Select(p => Math.Round(p.Z - centre, 2)).Distinct().OrderBy(z => z));

            // an HSS8X4X1/4 end: the plate about the tube centre, the two side welds up the tube walls
            Beam column2 = Member("COLUMN", "W14X90", new Point(0, 10000, 0), new Point(0, 10000, 4000));
            Beam tube = Member("BEAM", "HSS8X4X1/4", new Point(0, 10000, 3000), new Point(6000, 10000, 3000), Position.DepthEnum.BEHIND);
            children = Run("end_plate_hss.json", column2, tube);
            centre = 3000 - 203.2 / 2;
            plate = children.OfType<ContourPlate>().Single();
            Assert.Equal(centre - 152.4, Contour(plate).Min(p => p.Z), 2);
            Assert.Equal(centre + 152.4, Contour(plate).Max(p => p.Z), 2);
            Fitting fitting = children.OfType<Fitting>().Single();
            Assert.Equal(190.5, fitting.Plane.Origin.X, 2);
            Assert.Equal(centre, fitting.Plane.Origin.Z, 2);
            welds = children.OfType<PolygonWeld>().ToArray();
            Assert.Equal(4, welds.Length);
            foreach (PolygonWeld side in welds.Take(2))
            {
                Point[] ends = side.Polygon.Points.Cast<Point>().ToArray();
                Assert.All(ends, p => Assert.Equal(101.6 / 2, Math.Abs(p.Y - 10000), 2));
                Assert.Equal(new[] { -75.0, 75.0 }, ends.Select(p => Math.Round(p.Z - centre, 2)).OrderBy(z => z));
            }
            Assert.Equal(new[] { -114.3, 114.3 }, children.OfType<BoltArray>().Single().BoltPositions.Cast<Point>().Select(p => Math.Round(p.Z - centre, 2)).Distinct().OrderBy(z => z));
        }
    }
}
