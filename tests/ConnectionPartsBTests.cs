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
    public class ConnectionPartsBTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own model folder,
        /// which Dispose then removes.
        /// </summary>
        readonly string modelDir = Path.Combine(Path.GetTempPath(), "velnoto-partsb-" + Guid.NewGuid().ToString("N"));
        readonly Model model;

        public ConnectionPartsBTests()
        {
            model = TestModel.Open(modelDir);
        }

        public void Dispose() => Directory.Delete(modelDir, true);

        /// <summary>
        /// BEHIND, as the beams here use it, puts the beam below its reference line: the tests take
        /// its centre as the line's z less half the depth.
        /// </summary>
        static Beam Member(string name, string profile, Point start, Point end, Position.DepthEnum depth = Position.DepthEnum.MIDDLE) =>
            TestModel.Insert(name, profile, start, end, depth);

        ModelObject[] Run(string design, Part main, Part secondary, Func<string, string> edit = null) =>
            TestModel.Build(Path.Combine("partsb", design), main, secondary, modelDir, edit);

        static Point[] Contour(ContourPlate plate) => plate.Contour.ContourPoints.Cast<Point>().ToArray();

        [Fact]
        public void EndPlatesAreWeldedToTheBeamEndAndBoltedToTheColumn()
        {
            // W18X35 to a W14X90 flange (177.8 from the column centre): the plate 12.7 thick against the flange,
            // 152.4 wide and 500 high about the beam centre, the beam cut off at the plate's outer face
            Beam column = Member("COLUMN", "W14X90", new Point(0, 0, 0), new Point(0, 0, 4000));
            Beam beam = Member("BEAM", "W18X35", new Point(0, 0, 3000), new Point(6000, 0, 3000), Position.DepthEnum.BEHIND);
            ModelObject[] children = Run("end_plate_wf.json", column, beam);
            // The W18X35 is 449.58 deep with its top at z = 3000, so its centre is at 2775.21.
            double centre = 3000 - 449.58 / 2;
            ContourPlate plate = children.OfType<ContourPlate>().Single();
            Assert.Equal(new[] { "END PLATE", "PL12.7", "A36" }, new[] { plate.Name, plate.Profile.ProfileString, plate.Material.MaterialString });
            // The contour lies in the plate's mid-plane: the flange face 177.8 plus half the 12.7
            // thickness, 184.15.
            Assert.All(Contour(plate), p => Assert.Equal(177.8 + 6.35, p.X, 2));
            Assert.Equal(new[] { -76.2, 76.2 }, new[] { Contour(plate).Min(p => p.Y), Contour(plate).Max(p => p.Y) });
            Assert.Equal(centre - 250, Contour(plate).Min(p => p.Z), 2);
            Assert.Equal(centre + 250, Contour(plate).Max(p => p.Z), 2);
            // The cut plane lies on the plate's outer face, 177.8 + 12.7 = 190.5.
            Assert.Equal(190.5, children.OfType<Fitting>().Single().Plane.Origin.X, 2);

            // the web weld up the web, 300 long about the centre; the flange welds across the flanges
            PolygonWeld[] welds = children.OfType<PolygonWeld>().ToArray();
            Assert.Equal(3, welds.Length);
            Assert.All(welds, w => Assert.Equal(new[] { beam.Identifier.ID, plate.Identifier.ID }, new[] { w.MainObject.Identifier.ID, w.SecondaryObject.Identifier.ID }));
            Point[] web = welds[0].Polygon.Points.Cast<Point>().ToArray();
            // The 7.62 web has its faces at +-3.81; the web weld is the first of the three.
            Assert.All(web, p => Assert.Equal(7.62 / 2, Math.Abs(p.Y), 2));
            Assert.Equal(new[] { -150.0, 150.0 }, web.Select(p => Math.Round(p.Z - centre, 2)).OrderBy(z => z));
            Assert.Equal(6.35, welds[0].SizeBelow);
            // Then comes the top flange weld at the beam's top, 3000, and the bottom one at 3000 -
            // 449.58 = 2550.42, in that order.
            Assert.Equal(new[] { 3000.0, 3000 - 449.58 }, welds.Skip(1).Select(w => Math.Round(((Point)w.Polygon.Points[0]).Z, 2)));
            Assert.All(welds.Skip(1), w => Assert.Equal(152.4, Distance.PointToPoint((Point)w.Polygon.Points[0], (Point)w.Polygon.Points[1]), 2));

            // 2 x 4 bolts through the plate and the column flange, 101.6 and 76.2 apart about the beam centre
            BoltArray bolts = children.OfType<BoltArray>().Single();
            Assert.Equal(new[] { column.Identifier.ID, plate.Identifier.ID }, new[] { bolts.PartToBoltTo.Identifier.ID, bolts.PartToBeBolted.Identifier.ID });
            Point[] positions = bolts.BoltPositions.Cast<Point>().ToArray();
            Assert.Equal(8, positions.Length);
            // Bolt points lie on the flange face, in columns 101.6 apart and rows 76.2 apart:
            // +-38.1 and +-114.3.
            Assert.All(positions, p => Assert.Equal(177.8, p.X, 2));
            Assert.Equal(new[] { -50.8, 50.8 }, positions.Select(p => Math.Round(p.Y, 2)).Distinct().OrderBy(y => y));
            Assert.Equal(new[] { -114.3, -38.1, 38.1, 114.3 }, positions.Select(p => Math.Round(p.Z - centre, 2)).Distinct().OrderBy(z => z));

            // an HSS8X4X1/4 end: the plate about the tube centre, the two side welds up the tube walls
            Beam column2 = Member("COLUMN", "W14X90", new Point(0, 10000, 0), new Point(0, 10000, 4000));
            Beam tube = Member("BEAM", "HSS8X4X1/4", new Point(0, 10000, 3000), new Point(6000, 10000, 3000), Position.DepthEnum.BEHIND);
            children = Run("end_plate_hss.json", column2, tube);
            // The HSS8X4X1/4 is 203.2 deep, so its centre is at 2898.4; the plate spans 304.8
            // about it.
            centre = 3000 - 203.2 / 2;
            plate = children.OfType<ContourPlate>().Single();
            Assert.Equal(centre - 152.4, Contour(plate).Min(p => p.Z), 2);
            Assert.Equal(centre + 152.4, Contour(plate).Max(p => p.Z), 2);
            Fitting fitting = children.OfType<Fitting>().Single();
            Assert.Equal(190.5, fitting.Plane.Origin.X, 2);
            Assert.Equal(centre, fitting.Plane.Origin.Z, 2);
            welds = children.OfType<PolygonWeld>().ToArray();
            Assert.Equal(4, welds.Length);
            // The first two welds are the side welds, on the walls at +-50.8 from the tube's axis,
            // each 150 long.
            foreach (PolygonWeld side in welds.Take(2))
            {
                Point[] ends = side.Polygon.Points.Cast<Point>().ToArray();
                Assert.All(ends, p => Assert.Equal(101.6 / 2, Math.Abs(p.Y - 10000), 2));
                Assert.Equal(new[] { -75.0, 75.0 }, ends.Select(p => Math.Round(p.Z - centre, 2)).OrderBy(z => z));
            }
            // Two rows here, 228.6 apart.
            Assert.Equal(new[] { -114.3, 114.3 }, children.OfType<BoltArray>().Single().BoltPositions.Cast<Point>().Select(p => Math.Round(p.Z - centre, 2)).Distinct().OrderBy(z => z));
        }

        [Fact]
        public void KnifeAndGussetPlatesWithTheirWeldsSlotsAndErectionBolts()
        {
            // the bracing frame in the X-Z plane: a W14X90 column, flanges facing X, an HSS brace rising at 45 degrees
            // meeting the flange face (x = 177.8) at z = 1777.8
            Point face = new Point(177.8, 0, 1777.8);
            // Projections on these unit vectors measure along and across the brace from where its
            // axis meets the flange face. The axis passes (400, 2000) with slope 1, so at x =
            // 177.8 it is at z = 2000 - 222.2 = 1777.8.
            Vector along = new Vector(1, 0, 1).GetNormal(), across = new Vector(1, 0, -1).GetNormal();
            Beam column = Member("COLUMN", "W14X90", new Point(0, 0, 0), new Point(0, 0, 4000));
            Beam brace = Member("BRACE", "HSS6X6X3/8", new Point(400, 0, 2000), new Point(3400, 0, 5000));
            ModelObject[] children = Run("knife_plate.json", column, brace);

            // the gusset 400 out from the flange and 800 up it, beside the knife plate; the knife plate with its own
            // size, material and name, 250 to 650 along the brace and 127 wide
            ContourPlate[] plates = children.OfType<ContourPlate>().ToArray();
            // The gusset comes first among the plates and the knife plate second; plates[0] and
            // plates[1] below rely on that order.
            Assert.Equal(new[] { "GUSSET PL12.7 A572-50", "KNIFE PLATE PL19.05 A36" }, plates.Select(p => p.Name + " " + p.Profile.ProfileString + " " + p.Material.MaterialString));
            Point[] gusset = Contour(plates[0]);
            // The gusset's plane is at y = 6.35 + 9.525 = 15.875, half of each plate's thickness,
            // so it lies against the knife plate. It spans 1577.8 to 2377.8, which is 800 about z
            // = 1977.8.
            Assert.Equal(new[] { 177.8, 577.8, 1577.8, 2377.8, 15.875 }, new[] { gusset.Min(p => p.X), gusset.Max(p => p.X), gusset.Min(p => p.Z), gusset.Max(p => p.Z), gusset[0].Y }.Select(v => Math.Round(v, 3)));
            Point[] knife = Contour(plates[1]);
            Assert.Equal(new[] { 250.0, 650.0 }, new[] { knife.Min(p => new Vector(p - face).Dot(along)), knife.Max(p => new Vector(p - face).Dot(along)) }.Select(v => Math.Round(v, 2)));
            Assert.Equal(new[] { -63.5, 63.5 }, new[] { knife.Min(p => new Vector(p - face).Dot(across)), knife.Max(p => new Vector(p - face).Dot(across)) }.Select(v => Math.Round(v, 2)));

            // the weld group welds the gusset's edge on the flange face to the column
            PolygonWeld edgeWeld = children.OfType<PolygonWeld>().Single(w => w.MainObject.Identifier.ID == column.Identifier.ID);
            Assert.Equal(plates[0].Identifier.ID, edgeWeld.SecondaryObject.Identifier.ID);
            Assert.Equal(new[] { 177.8, 1577.8, 177.8, 2377.8 }, edgeWeld.Polygon.Points.Cast<Point>().SelectMany(p => new[] { Math.Round(p.X, 2), Math.Round(p.Z, 2) }));
            Assert.Equal(7.9375, edgeWeld.SizeBelow);

            // the brace cut off 350 along it, two 310 x 22.225 slots through its walls (76.2 to either side), each welded to the knife plate twice
            Assert.Equal(350, new Vector(children.OfType<Fitting>().Single().Plane.Origin - face).Dot(along), 2);
            BooleanPart[] slots = children.OfType<BooleanPart>().Where(b => b.Father.Identifier.ID == brace.Identifier.ID).ToArray();
            Assert.Equal(2, slots.Length);
            foreach (BooleanPart slot in slots)
            {
                Point[] corners = Contour((ContourPlate)slot.OperativePart);
                Assert.Equal(310, corners.Max(p => new Vector(p - face).Dot(along)) - corners.Min(p => new Vector(p - face).Dot(along)), 2);
                // Each slot is 3.175 wider than the 19.05 knife plate it takes.
                Assert.Equal(22.225, corners.Max(p => p.Y) - corners.Min(p => p.Y), 2);
                // The first corner lies 76.2 - 4.4325 = 71.7675 across from the brace axis.
                Assert.Equal(76.2 - 8.865 / 2, Math.Abs(new Vector(corners[0] - face).Dot(across)), 2);
            }
            PolygonWeld[] slotWelds = children.OfType<PolygonWeld>().Where(w => w.MainObject.Identifier.ID == brace.Identifier.ID).ToArray();
            // Two welds per slot, each 250 long.
            Assert.Equal(4, slotWelds.Length);
            Assert.All(slotWelds, w => Assert.Equal(plates[1].Identifier.ID, w.SecondaryObject.Identifier.ID));
            Assert.All(slotWelds, w => Assert.Equal(250, Distance.PointToPoint((Point)w.Polygon.Points[0], (Point)w.Polygon.Points[1]), 2));

            // the knife plate bolted to the gusset: two bolts through both on the brace's axis, the first 200, 200 from
            // where the brace meets the flange (283 along it, in both plates), the second 76.2 further along
            BoltArray knifeBolts = children.OfType<BoltArray>().Single();
            // Which plate is bolted to which is left open. Sorting by ID makes the check hold only
            // while the gusset's ID is the lower.
            Assert.Equal(new[] { plates[0].Identifier.ID, plates[1].Identifier.ID }, new[] { knifeBolts.PartToBoltTo.Identifier.ID, knifeBolts.PartToBeBolted.Identifier.ID }.OrderBy(i => i));
            Point[] knifeHoles = knifeBolts.BoltPositions.Cast<Point>().ToArray();
            // Going 200, 200 from (177.8, 1777.8) gives (377.8, 1977.8), which is 282.8 along the
            // brace.
            Assert.Equal(new[] { 377.8, 0, 1977.8 }, new[] { knifeHoles[0].X, knifeHoles[0].Y, knifeHoles[0].Z }.Select(v => Math.Round(v, 2)));
            Assert.Equal(76.2, Distance.PointToPoint(knifeHoles[0], knifeHoles[1]), 2);
            Assert.All(knifeHoles, p => Assert.Equal(0, Distance.PointToLine(p, new Line(brace.StartPoint, brace.EndPoint)), 2));

            // the brace slotted straight onto the gusset: two erection bolts 300, 300 from where the brace meets the flange,
            // 76.2 apart along the brace, and one hole of the second arrangement at 400, 400
            column = Member("COLUMN", "W14X90", new Point(0, 10000, 0), new Point(0, 10000, 4000));
            brace = Member("BRACE", "HSS6X6X3/8", new Point(400, 10000, 2000), new Point(3400, 10000, 5000));
            children = Run("gusset_plate.json", column, brace);
            ContourPlate plate = children.OfType<ContourPlate>().Single();
            BoltArray[] bolts = children.OfType<BoltArray>().ToArray();
            Assert.Equal(2, bolts.Length);
            Assert.All(bolts, b => Assert.Equal(new[] { brace.Identifier.ID, plate.Identifier.ID }, new[] { b.PartToBoltTo.Identifier.ID, b.PartToBeBolted.Identifier.ID }));
            // The first array holds real erection bolts; the second is only a hole (Bolt is
            // false).
            Assert.Equal(new[] { true, false }, bolts.Select(b => b.Bolt));
            Point[] erection = bolts[0].BoltPositions.Cast<Point>().ToArray();
            // Going 300, 300 from the meeting point gives (477.8, 2077.8); the hole below is at
            // 400, 400, giving (577.8, 2177.8).
            Assert.Equal(new[] { 477.8, 10000, 2077.8 }, new[] { erection[0].X, erection[0].Y, erection[0].Z }.Select(v => Math.Round(v, 2)));
            Assert.Equal(76.2, Distance.PointToPoint(erection[0], erection[1]), 2);
            Assert.Equal(0, Distance.PointToLine(erection[1], new Line(brace.StartPoint, brace.EndPoint)), 2);
            Point hole = bolts[1].BoltPositions.Cast<Point>().Single();
            Assert.Equal(new[] { 577.8, 2177.8 }, new[] { hole.X, hole.Z }.Select(v => Math.Round(v, 2)));
            Assert.Equal(2, children.OfType<BooleanPart>().Count(b => b.Father.Identifier.ID == brace.Identifier.ID));
            Assert.Equal(4, children.OfType<PolygonWeld>().Count(w => w.SecondaryObject.Identifier.ID == plate.Identifier.ID && w.MainObject.Identifier.ID == brace.Identifier.ID));
        }

        [Fact]
        public void ClawAnglesWithFillerPlatesHoldTheBraceFlangesToTheGusset()
        {
            // a W8X31 brace rising at 45 degrees in the X-Z plane, its web in the gusset's plane, meeting the column flange at (177.8, 0, 1777.8)
            Beam column = Member("COLUMN", "W14X90", new Point(0, 0, 0), new Point(0, 0, 4000));
            Beam brace = Member("BRACE", "W8X31", new Point(400, 0, 2000), new Point(3400, 0, 5000));
            ModelObject[] children = Run("claw_angles.json", column, brace);
            Assert.Single(children.OfType<ContourPlate>(), p => p.Name == "GUSSET");
            Assert.Equal(350, new Vector(children.OfType<Fitting>().Single().Plane.Origin - new Point(177.8, 0, 1777.8)).Dot(new Vector(1, 0, 1).GetNormal()), 2);

            // read in the brace's frame: x along the brace from the flange face, y up its web, z across (the gusset's faces at +-6.35)
            model.GetWorkPlaneHandler().SetCurrentTransformationPlane(new TransformationPlane(new Point(177.8, 0, 1777.8), new Vector(1, 0, 1), new Vector(-1, 0, 1)));
            Beam[] angles = children.OfType<Beam>().ToArray();
            ContourPlate[] fillers = children.OfType<ContourPlate>().Where(p => p.Name == "FILLER").ToArray();
            string[] boxes = angles.Cast<Part>().Concat(fillers).Select(part =>
            {
                // Select reloads the part so that its solid is reported in the work plane just
                // set.
                part.Select();
                Solid solid = part.GetSolid();
                // Box order: min and max X, then Y, then Z.
                return string.Join(" ", new[] { solid.MinimumPoint.X, solid.MaximumPoint.X, solid.MinimumPoint.Y, solid.MaximumPoint.Y, solid.MinimumPoint.Z, solid.MaximumPoint.Z }.Select(v => Math.Round(v, 2)));
            }).ToArray();
            model.GetWorkPlaneHandler().SetCurrentTransformationPlane(new TransformationPlane());

            // four 300 long L3-1/2X3-1/2X3/8 angles, 400 to 700 along, on the 6.35 fillers outside the flanges (101.6 from the
            // brace axis), each with a leg against a face of the gusset; fillers of the column-flange material
            Assert.All(angles, a => Assert.Equal("ANGLE L3-1/2X3-1/2X3/8 A36", a.Name + " " + a.Profile.ProfileString + " " + a.Material.MaterialString));
            // For the angles, the flange face is 101.6 out; past the 6.35 filler is 107.95, and an
            // 88.9 leg reaches 196.85. Across, they run from the gusset face at 6.35 out 88.9 to
            // 95.25. The fillers are 6.35 thick and 180 wide.
            Assert.Equal(new[]
            {
                "400 700 107.95 196.85 6.35 95.25", "400 700 107.95 196.85 -95.25 -6.35", "400 700 -196.85 -107.95 6.35 95.25", "400 700 -196.85 -107.95 -95.25 -6.35",
                "400 700 101.6 107.95 -90 90", "400 700 -107.95 -101.6 -90 90"
            }, boxes);
            Assert.All(fillers, f => Assert.Equal("PL6.35 A572-50", f.Profile.ProfileString + " " + f.Material.MaterialString));

            // 2 x 2 bolts through the top angles, the top filler and the top flange, the first 500 along the brace
            BoltArray bolts = children.OfType<BoltArray>().Single();
            int[] bolted = angles.Take(2).Select(a => a.Identifier.ID).Concat(new[] { fillers[0].Identifier.ID, brace.Identifier.ID }).ToArray();
            Assert.Contains(bolts.PartToBoltTo.Identifier.ID, bolted);
            Assert.Contains(bolts.PartToBeBolted.Identifier.ID, bolted);
            Point[] positions = bolts.BoltPositions.Cast<Point>().ToArray();
            // The first bolt is ((459.51 - 177.8) + (2203.2 - 1777.8)) / sqrt 2 = 500 along and
            // 101.6 up the web, at the top flange's outer face. The second is 76.2 further along,
            // and global Y carries the +-63.5 across the brace.
            Assert.Equal(new[] { "459.51 63.5 2203.2", "513.39 63.5 2257.08", "459.51 -63.5 2203.2", "513.39 -63.5 2257.08" }, positions.Select(p => string.Join(" ", new[] { p.X, p.Y, p.Z }.Select(v => Math.Round(v, 2)))));
        }

        [Fact]
        public void ClipAngleGroupsAreWeldedToTheBeamWebAndBoltedToTheColumn()
        {
            // two L4X4X3/8 angles 228.6 long about the W18X35's centre, heels at the column face (x = 177.8) and the web faces
            Beam column = Member("COLUMN", "W14X90", new Point(0, 0, 0), new Point(0, 0, 4000));
            Beam beam = Member("BEAM", "W18X35", new Point(0, 0, 3000), new Point(6000, 0, 3000), Position.DepthEnum.BEHIND);
            ModelObject[] children = Run("clip_angles.json", column, beam);
            double centre = 3000 - 449.58 / 2;
            Beam[] angles = children.OfType<Beam>().ToArray();
            Assert.Equal(2, angles.Length);
            Assert.All(angles, a => Assert.Equal("ANGLE L4X4X3/8 A36", a.Name + " " + a.Profile.ProfileString + " " + a.Material.MaterialString));
            string[] boxes = angles.Select(a =>
            {
                Solid solid = a.GetSolid();
                return string.Join(" ", new[] { solid.MinimumPoint.X, solid.MaximumPoint.X, solid.MinimumPoint.Y, solid.MaximumPoint.Y, solid.MinimumPoint.Z - centre, solid.MaximumPoint.Z - centre }.Select(v => Math.Round(v, 2)));
            }).ToArray();
            // Each angle spans x 177.8 to 279.4 (a 101.6 leg) and runs from the web face at 3.81
            // out to 105.41, 228.6 long about the centre.
            Assert.Equal(new[] { "177.8 279.4 -105.41 -3.81 -114.3 114.3", "177.8 279.4 3.81 105.41 -114.3 114.3" }, boxes);

            // each welded in the shop to the web along its toe (101.6 out from the column face) and across its top end
            foreach (Beam angle in angles)
            {
                PolygonWeld[] welds = children.OfType<PolygonWeld>().Where(w => w.SecondaryObject.Identifier.ID == angle.Identifier.ID).ToArray();
                Assert.Equal(2, welds.Length);
                Assert.All(welds, w => Assert.True(w.MainObject.Identifier.ID == beam.Identifier.ID && w.ShopWeld && w.SizeBelow == 6.35));
                // The first weld runs along the toe at x = 279.4 and the second across the top
                // end; these checks depend on that order.
                Point[] toe = welds[0].Polygon.Points.Cast<Point>().ToArray();
                Assert.All(toe, p => Assert.Equal(new[] { 279.4, 3.81 }, new[] { Math.Round(p.X, 2), Math.Round(Math.Abs(p.Y), 2) }));
                Assert.Equal(new[] { -114.3, 114.3 }, toe.Select(p => Math.Round(p.Z - centre, 2)).OrderBy(z => z));
                Assert.All(welds[1].Polygon.Points.Cast<Point>(), p => Assert.Equal(114.3, p.Z - centre, 2));
            }

            // three bolts through each angle's outstanding leg and the column flange, 69.85 to either side of the web
            foreach (BoltArray bolts in children.OfType<BoltArray>())
            {
                Beam angle = angles.Single(a => a.Identifier.ID == bolts.PartToBeBolted.Identifier.ID);
                Assert.Equal(column.Identifier.ID, bolts.PartToBoltTo.Identifier.ID);
                Point[] positions = bolts.BoltPositions.Cast<Point>().ToArray();
                // The bolts lie on the same side of the web as their angle, given by the sign of
                // its start point's Y.
                Assert.All(positions, p => Assert.Equal(new[] { 177.8, 69.85 * Math.Sign(angle.StartPoint.Y) }, new[] { Math.Round(p.X, 2), Math.Round(p.Y, 2) }));
                // Positions are checked in the order given, bottom to top, without sorting.
                Assert.Equal(new[] { -76.2, 0, 76.2 }, positions.Select(p => Math.Round(p.Z - centre, 2)));
            }
        }

        [Fact]
        public void PlateWashersAreBoltedWithTheRest()
        {
            // the clip angles of the test above with a 76.2 square plate washer on the right angle's outstanding leg
            // (x = 177.8 + 9.525, and the 0.75 plate offset), centred 69.85 right of the beam's centre, where the right angle's bolts are
            Beam column = Member("COLUMN", "W14X90", new Point(0, 0, 0), new Point(0, 0, 4000));
            Beam beam = Member("BEAM", "W18X35", new Point(0, 0, 3000), new Point(6000, 0, 3000), Position.DepthEnum.BEHIND);
            ModelObject[] children = Run("plate_washer.json", column, beam);
            double centre = 3000 - 449.58 / 2;
            Beam washer = children.OfType<Beam>().Single(b => b.Name == "PLATE WASHER");
            Assert.Equal("PL7.938X76.2 A36", washer.Profile.ProfileString + " " + washer.Material.MaterialString);
            Solid solid = washer.GetSolid();
            // 177.8 + 9.525 + 0.75 = 188.075 is the leg's outer face plus the plate offset; it is
            // checked to one decimal.
            Assert.Equal(177.8 + 9.525 + 0.75, solid.MinimumPoint.X, 1);
            Assert.Equal(7.9375, solid.MaximumPoint.X - solid.MinimumPoint.X, 1);
            // The washer is 76.2 square about the bolt line at y = -69.85: -107.95 to -31.75
            // across and +-38.1 about the centre.
            Assert.Equal(new[] { -107.95, -31.75, -38.1, 38.1 }, new[] { solid.MinimumPoint.Y, solid.MaximumPoint.Y, solid.MinimumPoint.Z - centre, solid.MaximumPoint.Z - centre }.Select(v => Math.Round(v, 2)));

            // the right angle's bolts take the washer with the column
            BoltArray bolts = children.OfType<BoltArray>().Single(b => b.BoltPositions.Cast<Point>().All(p => p.Y < 0));
            Assert.Equal(new[] { column.Identifier.ID, washer.Identifier.ID }, new[] { bolts.PartToBoltTo.Identifier.ID, bolts.PartToBeBolted.Identifier.ID });

            // a washer on the beam's top side, where the group has no upper angle, lies on the top flange
            Beam column2 = Member("COLUMN", "W14X90", new Point(0, 10000, 0), new Point(0, 10000, 4000));
            Beam beam2 = Member("BEAM", "W18X35", new Point(0, 10000, 3000), new Point(6000, 10000, 3000), Position.DepthEnum.BEHIND);
            // If the design's text differs from this string, Replace changes nothing and this
            // builds the right-side washer again.
            Solid top = Run("plate_washer.json", column2, beam2, s => s.Replace("\"secondary\": 0, \"side\": \"RIGHT\"", "\"secondary\": 1, \"side\": \"TOP\"")).OfType<Beam>().Single(b => b.Name == "PLATE WASHER").GetSolid();
            // 3000 + 0.75 + 7.9375 / 2 = 3004.72: the washer sits on the top flange at z = 3000,
            // raised by the offset.
            Assert.Equal(3000 + 0.75 + 7.9375 / 2, (top.MinimumPoint.Z + top.MaximumPoint.Z) / 2, 1);
        }

        // True when the point lies on a side of the polygon.
        static bool OnSide(Point[] polygon, Point point) =>
            polygon.Where((p, i) => Distance.PointToLineSegment(point, new LineSegment(p, polygon[(i + 1) % polygon.Length])) < 0.01).Any();

        [Fact]
        public void WeldKindsAndTheirPreparations()
        {
            // the gusset's weld group welds its 19.05 thick edge to the column flange (x = 177.8) with each kind of weld;
            // the edge is given on the gusset's face z = -9.525 (points below are x, 0, z in the connection's plane: z is
            // across the X-Z bracing frame, -Y), the preparations are cut from the gusset
            const double t = 19.05, face = 177.8;
            // Types reads TypeAbove, SizeAbove, AngleAbove, TypeBelow, SizeBelow, AngleBelow,
            // RootOpeningBelow and ShopWeld; the first case's sizes show a design's _1 weld below
            // and its _2 above. Line is a point on the weld and Sides the preparation's edges,
            // both as (x, 0, z). In the second case the line is at 177.8 + 3.175 + (19.05 - 3.175)
            // / 2 = 188.9125.
            var cases = new[]
            {
                // double fillet, shop welded: no preparation cuts into the plate
                new { Weld = "\"weld_type_1\": \"FILLET\", \"weld_type_2\": \"FILLET\", \"size_1\": 7.9375, \"size_2\": 6.35, \"suppl_weld_symbol_1\": \"SHOP_WELD\", \"root_face_cutoff\": \"square\"",
                      Types = "WELD_TYPE_FILLET 6.35 0 WELD_TYPE_FILLET 7.9375 0 0 True", Line = new Point(face, 0, -t / 2), Sides = new Point[0][] },
                // CJP both sides: the 3.175 root face set back by the 3.175 root opening, 45 degree bevels to both faces
                new { Weld = "\"weld_type_1\": \"CJP\", \"weld_type_2\": \"CJP\", \"groove_angle_1\": 45.0, \"root_opening\": 3.175, \"root_face\": 3.175",
                      Types = "WELD_TYPE_BEVEL_GROOVE_SINGLE_BEVEL_BUTT 0 45 WELD_TYPE_BEVEL_GROOVE_SINGLE_BEVEL_BUTT 0 45 3.175 False", Line = new Point(face + 3.175 + (t - 3.175) / 2, 0, -t / 2),
                      Sides = new[] { new[] { new Point(face, 0, -1.5875), new Point(face + 3.175, 0, 1.5875) }, new[] { new Point(face + 3.175, 0, -1.5875), new Point(face + 3.175 + (t - 3.175) / 2, 0, -t / 2) }, new[] { new Point(face + 3.175, 0, 1.5875), new Point(face + 3.175 + (t - 3.175) / 2, 0, t / 2) } } },
                // CJP with a fillet behind: the edge set back by the 6.35 root opening, one 45 degree bevel through the thickness
                new { Weld = "\"weld_type_1\": \"CJP\", \"weld_type_2\": \"FILLET\", \"size_2\": 6.35, \"groove_angle_1\": 45.0, \"root_opening\": 6.35, \"root_face\": 0.0, \"root_face_cutoff\": \"square\"",
                      Types = "WELD_TYPE_FILLET 6.35 0 WELD_TYPE_BEVEL_GROOVE_SINGLE_BEVEL_BUTT 0 45 6.35 False", Line = new Point(face + 6.35 + t, 0, t / 2),
                      Sides = new[] { new[] { new Point(face + 6.35, 0, -t / 2), new Point(face + 6.35, 0, t / 2) }, new[] { new Point(face + 6.35, 0, -t / 2), new Point(face + 6.35 + t, 0, t / 2) } } },
                // PJP with a fillet behind, beveled: a 45 degree bevel from the 3.175 root face to the other face
                new { Weld = "\"weld_type_1\": \"PJP\", \"weld_type_2\": \"FILLET\", \"size_1\": 9.525, \"size_2\": 6.35, \"effective_size_1\": 6.35, \"groove_angle_1\": 45.0, \"root_opening\": 0.0, \"root_face\": 3.175, \"root_face_cutoff\": \"beveled\"",
                      Types = "WELD_TYPE_FILLET 6.35 0 WELD_TYPE_BEVEL_GROOVE_SINGLE_BEVEL_BUTT 9.525 45 0 False", Line = new Point(face + t - 3.175, 0, t / 2),
                      Sides = new[] { new[] { new Point(face, 0, -t / 2 + 3.175), new Point(face + t - 3.175, 0, t / 2) } } },
                // a single fillet with a convex contour shown on the other side
                new { Weld = "\"weld_type_1\": \"FILLET\", \"weld_type_2\": \"\", \"size_1\": 7.9375, \"suppl_weld_symbol_2\": \"CONTOUR_CONVEX\", \"root_face_cutoff\": \"square\"",
                      Types = "WELD_TYPE_BEVEL_BACKING 0 0 WELD_TYPE_FILLET 7.9375 0 0 False", Line = new Point(face, 0, -t / 2), Sides = new Point[0][] },
            };
            int n = 0;
            foreach (var c in cases)
            {
                // Each case lies 10000 further along Y, so its members stay clear of earlier ones
                // in the shared model.
                double y = 10000 * n++;
                Beam column = Member("COLUMN", "W14X90", new Point(0, y, 0), new Point(0, y, 4000));
                Beam brace = Member("BRACE", "HSS6X6X3/8", new Point(400, y, 2000), new Point(3400, y, 5000));
                // @WELD@ is replaced by a whole weld object with id 9.
                ModelObject[] children = Run("weld_kinds.json", column, brace, s => s.Replace("@WELD@", "{\"id\": 9, " + c.Weld + ", \"electrode_class\": \"E70XX\"}"));
                ContourPlate gusset = children.OfType<ContourPlate>().Single();
                PolygonWeld weld = children.OfType<PolygonWeld>().Single();
                Assert.Equal(new[] { column.Identifier.ID, gusset.Identifier.ID }, new[] { weld.MainObject.Identifier.ID, weld.SecondaryObject.Identifier.ID });
                Assert.Equal(c.Types, string.Join(" ", weld.TypeAbove, weld.SizeAbove, weld.AngleAbove, weld.TypeBelow, weld.SizeBelow, weld.AngleBelow, weld.RootOpeningBelow, weld.ShopWeld));
                Assert.Equal(BaseWeld.WeldElectrodeClassificationEnum.WELD_ELECTRODE_CLASSIFICATION_E70XX, weld.ElectrodeClassification);
                // along the whole 800 edge, where the design puts the weld
                Assert.All(weld.Polygon.Points.Cast<Point>(), p => Assert.Equal(new[] { c.Line.X, c.Line.Z }, new[] { Math.Round(p.X, 2), Math.Round(y - p.Y, 2) }.Select(v => v).ToArray(), new RoundedComparer()));
                Assert.Equal(800, Distance.PointToPoint((Point)weld.Polygon.Points[0], (Point)weld.Polygon.Points[1]), 2);
                // each side of the preparation is a side of a cut from the gusset (the middle of the edge is at z = 1977.8)
                Point[][] cuts = children.OfType<BooleanPart>().Where(b => b.Father.Identifier.ID == gusset.Identifier.ID).Select(b => Contour((ContourPlate)b.OperativePart)).ToArray();
                foreach (Point[] side in c.Sides)
                {
                    // A side point (x, 0, z) maps to the global (x, y - z, 1977.8), the middle of
                    // the edge, before it is sought on a cut's sides.
                    Assert.Contains(cuts, cut => side.All(p => OnSide(cut, new Point(p.X, y - p.Z, 1977.8))));
                }
                // and nothing else is cut from the plate
                Assert.All(cuts, cut => Assert.True(cut.All(p => p.X <= face + 1e-6) || c.Sides.Length > 0));
            }

            // a fillet with CJP behind has no preparation: the gusset is made without that weld
            Beam column2 = Member("COLUMN", "W14X90", new Point(0, 10000 * n, 0), new Point(0, 10000 * n, 4000));
            Beam brace2 = Member("BRACE", "HSS6X6X3/8", new Point(400, 10000 * n, 2000), new Point(3400, 10000 * n, 5000));
            ModelObject[] built = Run("weld_kinds.json", column2, brace2, s => s.Replace("@WELD@", "{\"id\": 9, \"weld_type_1\": \"FILLET\", \"weld_type_2\": \"CJP\", \"size_1\": 7.9375, \"electrode_class\": \"E70XX\"}"));
            Assert.Single(built.OfType<ContourPlate>());
            Assert.Empty(built.OfType<PolygonWeld>());
        }

        /// <summary>
        /// Values within 0.01 count as equal. The hash is constant because a tolerance cannot be
        /// hashed consistently, so every value falls in one bucket.
        /// </summary>
        class RoundedComparer : System.Collections.Generic.IEqualityComparer<double>
        {
            public bool Equals(double a, double b) => Math.Abs(a - b) < 0.01;
            public int GetHashCode(double a) => 0;
        }

        [Fact]
        public void HoleKindsInThePartAndTheBeam()
        {
            // the end plate's 8 bolts (M19.05) through the column flange (the first part on the bolt, Hole1) and the
            // end plate (the second, Hole2): hole type, tolerance, slot sizes and which parts get them
            const string std = "\"hole_type_in_beam\": \"STD\", \"hole_width_in_beam\": 20.6375, \"hole_length_in_beam\": 20.6375";
            // Result reads HoleType, Tolerance, SlottedHoleX, SlottedHoleY, Hole1, Hole2. Standard
            // holes give 20.6375 - 19.05 = 1.5875; OVS adds 23.8125 - 20.6375 = 3.175. SSL adds
            // 25.4 - 20.6375 = 4.7625 in Y, and LSL adds 47.625 - 20.6375 = 26.9875 in X, turned
            // by slot_with_columns_in_part. With slots in both parts the tolerance is 0, X takes
            // 1.5875 and Y takes 25.4 - 19.05 = 6.35.
            var cases = new[]
            {
                // standard holes in both: round, 1.5875 over the bolt
                new { Holes = "\"hole_type_in_part\": \"STD\", \"hole_width_in_part\": 20.6375, \"hole_length_in_part\": 20.6375, " + std,
                      Result = "HOLE_TYPE_OVERSIZED 1.5875 0 0 False False" },
                // an oversized 23.8125 hole in the plate: round, 3.175 more in the plate only
                new { Holes = "\"hole_type_in_part\": \"OVS\", \"hole_width_in_part\": 23.8125, \"hole_length_in_part\": 23.8125, " + std,
                      Result = "HOLE_TYPE_OVERSIZED 1.5875 3.175 0 False True" },
                // a short slot 25.4 long in the plate, along the rows (Y)
                new { Holes = "\"hole_type_in_part\": \"SSL\", \"hole_width_in_part\": 20.6375, \"hole_length_in_part\": 25.4, " + std,
                      Result = "HOLE_TYPE_SLOTTED 1.5875 0 4.7625 False True" },
                // a long slot 47.625 long in the plate, along the columns (X)
                new { Holes = "\"hole_type_in_part\": \"LSL\", \"hole_width_in_part\": 20.6375, \"hole_length_in_part\": 47.625, \"slot_with_columns_in_part\": true, " + std,
                      Result = "HOLE_TYPE_SLOTTED 1.5875 26.9875 0 False True" },
                // the same short slots in both parts
                new { Holes = "\"hole_type_in_part\": \"SSL\", \"hole_width_in_part\": 20.6375, \"hole_length_in_part\": 25.4, \"hole_type_in_beam\": \"SSL\", \"hole_width_in_beam\": 20.6375, \"hole_length_in_beam\": 25.4",
                      Result = "HOLE_TYPE_SLOTTED 0 1.5875 6.35 True True" },
            };
            int n = 0;
            foreach (var c in cases)
            {
                // Each case lies 10000 further along Y so its members stay clear of earlier ones.
                double y = 10000 * n++;
                Beam column = Member("COLUMN", "W14X90", new Point(0, y, 0), new Point(0, y, 4000));
                Beam beam = Member("BEAM", "W18X35", new Point(0, y, 3000), new Point(6000, y, 3000), Position.DepthEnum.BEHIND);
                ModelObject[] children = Run("hole_kinds.json", column, beam, s => s.Replace("@HOLES@", c.Holes));
                BoltArray bolts = children.OfType<BoltArray>().Single();
                Assert.Equal(new[] { column.Identifier.ID, children.OfType<ContourPlate>().Single().Identifier.ID }, new[] { bolts.PartToBoltTo.Identifier.ID, bolts.PartToBeBolted.Identifier.ID });
                Assert.Equal(c.Result, string.Join(" ", bolts.HoleType, Math.Round(bolts.Tolerance, 4), Math.Round(bolts.SlottedHoleX, 4), Math.Round(bolts.SlottedHoleY, 4), bolts.Hole1, bolts.Hole2));
                // Only the first two parts on the bolt ever get holes.
                Assert.False(bolts.Hole3 || bolts.Hole4 || bolts.Hole5);
                Assert.Equal(BoltGroup.BoltRotateSlotsEnum.ROTATE_SLOTS_PARALLEL, bolts.RotateSlots);
                Assert.Equal(8, bolts.BoltPositions.Count);
            }
        }
    }
}
