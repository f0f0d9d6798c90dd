/*
 * Xunit tests that open a new model in a temporary directory for each test instance and insert a
 * column and a beam. They write a design text from shear_plate_design.json and insert the Velnoto
 * connection between the two members. Some tests check the component's status, its parts or the
 * error log. Others parse the design themselves, build a Connection directly, and read its type,
 * direction, skew and slope as the beam geometry changes.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using Velnoto.json;
using Xunit;
using TSM = Tekla.Structures.Model;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Velnoto.Tests
{
    // The VelnotoConnection plug-in run by the Tekla stand-in as Velnoto Connect inserts it.
    public class VelnotoConnectionTests
    {
        /// <summary>
        /// xUnit creates a fresh instance for each test, so each test gets its own model directory
        /// and errors.log.
        /// </summary>
        readonly string modelDir = Path.Combine(Path.GetTempPath(), "velnoto-model-" + Guid.NewGuid().ToString("N"));
        readonly Model model;
        readonly Beam column, beam;

        public VelnotoConnectionTests()
        {
            model = TestModel.Open(modelDir);
            column = TestModel.Insert("COLUMN", "W14X90", new Point(0, 0, 0), new Point(0, 0, 4000), Position.DepthEnum.MIDDLE);
            // The test's numbers treat z = 3000 as the beam top: the first bolt at 2923.8 is 76.2
            // below it.
            beam = TestModel.Insert("BEAM", "W18X35", new Point(0, 0, 3000), new Point(6000, 0, 3000), Position.DepthEnum.BEHIND);
        }

        /// <summary>
        /// The optional edit rewrites the design text before use, and errors.log sits beside the
        /// model so the failure test can read it.
        /// </summary>
        string Design(Func<string, string> edit = null) =>
            TestModel.Design("shear_plate_design.json", column, beam, Path.Combine(modelDir, "errors.log"), edit);

        TSM.Connection InsertComponent(string design)
        {
            TSM.Connection component = TestModel.InsertVelnotoConnection(design, column, beam);
            // Insertion alone is not enough; the commit must succeed before the status and
            // children are read.
            Assert.True(model.CommitChanges("Velnoto"));
            return component;
        }

        [Fact]
        public void BuildsTheDesignedShearPlateConnection()
        {
            TSM.Connection component = InsertComponent(Design());

            Assert.Equal(Tekla.Structures.ConnectionStatusEnum.STATUS_OK, component.Status);
            Assert.True(File.Exists(Path.Combine(modelDir, "model.xml")));
            ModelObject[] children = component.GetChildren().Cast<ModelObject>().ToArray();

            // the plate at the column flange (W14X90: 177.8 from the centre), 38.1 + 2 x 76.2 + 38.1 high, 76.2 + 38.1 wide
            ContourPlate plate = children.OfType<ContourPlate>().Single();
            Assert.Equal("PL9.525", plate.Profile.ProfileString);
            double[] xs = plate.Contour.ContourPoints.Cast<Point>().Select(p => p.X).ToArray();
            double[] zs = plate.Contour.ContourPoints.Cast<Point>().Select(p => p.Z).ToArray();
            // The plate starts at the column flange face, 177.8 from the column centre line.
            Assert.Equal(177.8, xs.Min(), 1);
            // The width is 76.2 + 38.1 = 114.3; the height is 38.1 + 2 x 76.2 + 38.1 = 228.6.
            Assert.Equal(114.3, xs.Max() - xs.Min(), 1);
            Assert.Equal(228.6, zs.Max() - zs.Min(), 1);
            Assert.Equal(3000 - 38.1, zs.Max(), 1);

            // three bolts through plate and beam web, 76.2 apart, the first 76.2 below the beam top, 76.2 from the column
            BoltArray bolts = children.OfType<BoltArray>().Single();
            // Both ID pairs are sorted, so either part may be the one bolted to.
            Assert.Equal(new[] { plate.Identifier.ID, beam.Identifier.ID }.OrderBy(i => i), new[] { bolts.PartToBoltTo.Identifier.ID, bolts.PartToBeBolted.Identifier.ID }.OrderBy(i => i));
            Point[] positions = bolts.BoltPositions.Cast<Point>().OrderByDescending(p => p.Z).ToArray();
            Assert.Equal(3, positions.Length);
            // 177.8 + 76.2 = 254.0 from the column centre.
            Assert.All(positions, p => Assert.Equal(254.0, p.X, 1));
            // The highest bolt is at 3000 - 76.2 = 2923.8, and each following bolt is 76.2 lower.
            Assert.Equal(new[] { 2923.8, 2847.6, 2771.4 }, positions.Select(p => Math.Round(p.Z, 1)));

            // the plate welded to the column, and the beam cut off 12.7 from the flange
            BaseWeld weld = children.OfType<BaseWeld>().Single();
            Assert.Equal(column.Identifier.ID, weld.MainObject.Identifier.ID);
            Assert.Equal(plate.Identifier.ID, weld.SecondaryObject.Identifier.ID);
            Fitting fitting = children.OfType<Fitting>().Single();
            Assert.Equal(beam.Identifier.ID, fitting.Father.Identifier.ID);
            // The cut plane is at 177.8 + 12.7 = 190.5.
            Assert.Equal(190.5, fitting.Plane.Origin.X, 1);
        }

        [Fact]
        public void AMissingDesignValueIsLoggedAndTheComponentFails()
        {
            // Only the connection_id entry is removed, and the expected log line reports the
            // connection as -1.
            TSM.Connection component = InsertComponent(Design(s => s.Replace("\"connection_id\": 12, \"beam_type\"", "\"beam_type\"")));

            Assert.Equal(Tekla.Structures.ConnectionStatusEnum.STATUS_ERROR, component.Status);
            Assert.Contains("Couldn't find connection: -1 in component for BoltArray.", File.ReadAllText(Path.Combine(modelDir, "errors.log")));
        }

        Connection Connect(string type)
        {
            // ReadObject takes the reader by ref, so it needs a variable rather than an
            // expression.
            TextReader reader = new StringReader(Design().Replace("Beam to Column Flange", type));
            JsonObject root = JsonObject.ReadObject(ref reader);
            // The first root item feeds InputVariables, and the first entry of the second item's
            // Connections list describes the connection.
            return new Connection(new ModelT(model), 7, new InputVariables(root.lItems[0]), root.lItems[1].GetList("Connections", 1)[0]);
        }

        [Fact]
        public void ConnectionTypeBeamEndSkewAndSlopeComeFromTheDesignAndTheModel()
        {
            Assert.Equal(ConnType.ColumnFlange, Connect("Beam to Column Flange").eConnectionType);
            Assert.Equal(ConnType.Beam, Connect("HSS Beam to Beam").eConnectionType);
            // An unrecognised type string yields Unknown rather than an exception.
            Assert.Equal(ConnType.Unknown, Connect("Beam to Something").eConnectionType);

            Connection square = Connect("Beam to Column Flange");
            Assert.True(square.fillerBeam.TrueDirection);
            Assert.False(square.bSkewed || square.bSloped);

            // drawn from the far end towards the column: the connection is at the beam's end
            beam.StartPoint = new Point(6000, 0, 3000);
            beam.EndPoint = new Point(0, 0, 3000);
            beam.Modify();
            Assert.False(Connect("Beam to Column Flange").fillerBeam.TrueDirection);

            // 30 degrees in plan
            beam.StartPoint = new Point(0, 0, 3000);
            beam.EndPoint = new Point(6000 * Math.Cos(Math.PI / 6), 6000 * Math.Sin(Math.PI / 6), 3000);
            beam.Modify();
            Connection skewed = Connect("Beam to Column Flange");
            Assert.True(skewed.bSkewed);
            Assert.False(skewed.bSloped);
            // Only the magnitude is compared, so the sign of dSkew is left open.
            Assert.Equal(Math.PI / 6, Math.Abs(skewed.dSkew), 3);

            // rising 1 in 10
            beam.EndPoint = new Point(6000, 0, 3600);
            beam.Modify();
            Connection sloped = Connect("Beam to Column Flange");
            Assert.True(sloped.bSloped);
            Assert.False(sloped.bSkewed);
            Assert.Equal(Math.Atan(0.1), Math.Abs(sloped.dSlope), 3);
        }
    }
}
