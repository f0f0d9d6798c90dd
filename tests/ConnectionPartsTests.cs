using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using Xunit;
using TSM = Tekla.Structures.Model;

namespace Velnoto.Tests
{
    // The parts of each connection kind, built by the VelnotoConnection plug-in that the Tekla stand-in runs when
    // Velnoto Connect inserts the component. Main members: a W24X55 girder along Y (top at 3000) or a W14X90 column
    // (flange faces at X = +-177.8); the W18X35 beam runs along +X with its top at 3000 (web centred on Y = 0).
    public class ConnectionPartsTests
    {
        /// <summary>
        /// The W18X35 is 449.58 deep, so its bottom is at 2550.42 and its centre at 2775.21.
        /// BeamWeb is its web thickness, halved wherever a web face is meant.
        /// </summary>
        const double BeamTop = 3000, BeamBottom = 3000 - 449.58, BeamCentre = 3000 - 449.58 / 2, BeamWeb = 7.62;
        /// <summary>
        /// xUnit makes a new instance for each test, so each test opens its own empty model
        /// directory.
        /// </summary>
        readonly string modelDir = Path.Combine(Path.GetTempPath(), "velnoto-parts-" + Guid.NewGuid().ToString("N"));

        public ConnectionPartsTests()
        {
            TestModel.Open(modelDir);
        }

        /// <summary>
        /// BEHIND puts the reference line on the section's top, which gives the beam and girder
        /// tops at 3000 that the constants assume. The column and the braces pass MIDDLE to centre
        /// the section on their axis.
        /// </summary>
        static Beam Member(string profile, Point start, Point end, Position.DepthEnum depth = Position.DepthEnum.BEHIND) =>
            TestModel.Insert("BEAM", profile, start, end, depth);

        static Beam Girder() => Member("W24X55", new Point(0, -3000, 3000), new Point(0, 3000, 3000));

        static Beam Column() => Member("W14X90", new Point(0, 0, 0), new Point(0, 0, 4000), Position.DepthEnum.MIDDLE);

        /// <summary>
        /// A nonzero y sets a second beam beside the first on the girder, as the stiffener test
        /// does at 1500.
        /// </summary>
        static Beam Secondary(double y = 0) => Member("W18X35", new Point(0, y, 3000), new Point(6000, y, 3000));

        /// <summary>
        /// The edit is a plain string replace on the design text. If the searched text is not there
        /// word for word, the design builds unchanged and the test checks the unedited parts.
        /// </summary>
        ModelObject[] Build(string design, Part main, Part secondary, Func<string, string> edit = null) =>
            TestModel.Build(Path.Combine("parts", design), main, secondary, modelDir, edit);

        /// <summary>
        /// ContourPoints is not generic, so its items are cast; the corners come back in contour
        /// order.
        /// </summary>
        static Point[] Corners(ContourPlate plate) => plate.Contour.ContourPoints.Cast<Point>().ToArray();

        // The extent of the points: "minX maxX minY maxY minZ maxZ", to 0.1 mm.
        static string Box(IEnumerable<Point> points) =>
            string.Join(" ", new Func<Point, double>[] { p => p.X, p => p.Y, p => p.Z }
                .SelectMany(c => new[] { points.Min(c), points.Max(c) })
                .Select(d => Math.Round(d, 1).ToString("0.0", CultureInfo.InvariantCulture)));

        /// <summary>
        /// Same format as the point overload, so an expected extent can be compared with a measured
        /// one as strings. Give the values as minX maxX minY maxY minZ maxZ. The invariant culture
        /// keeps the output unchanged under the de-DE test.
        /// </summary>
        static string Box(params double[] extent) => string.Join(" ", extent.Select(d => Math.Round(d, 1).ToString("0.0", CultureInfo.InvariantCulture)));

        // The cutting bodies of the boolean cuts made in the part.
        static Point[][] Cuts(ModelObject[] children, Part part) =>
            children.OfType<BooleanPart>().Where(b => b.Father.Identifier.ID == part.Identifier.ID)
                .Select(b => Corners((ContourPlate)b.OperativePart)).ToArray();

        /// <summary>
        /// Single throws when no plate, or more than one, has the name, so each name asked for must
        /// be unique among the children.
        /// </summary>
        static ContourPlate Plate(ModelObject[] children, string name) => children.OfType<ContourPlate>().Single(p => p.Name == name);

        /// <summary>
        /// Direction matters: only welds with main as MainObject and secondary as SecondaryObject
        /// are counted.
        /// </summary>
        static void AssertWelded(ModelObject[] children, Part main, Part secondary, int count = 1) =>
            Assert.Equal(count, children.OfType<BaseWeld>().Count(w => w.MainObject.Identifier.ID == main.Identifier.ID && w.SecondaryObject.Identifier.ID == secondary.Identifier.ID));

        // Each weld of the stiffener runs along one of its edges (its ends differ in one coordinate) on the stiffener
        // (within its corners and half its 12.7 thickness).
        static void AssertWeldsAlongEdges(ModelObject[] children, ContourPlate stiffener)
        {
            Func<Point, double>[] axes = { p => p.X, p => p.Y, p => p.Z };
            Point[] corners = Corners(stiffener);
            // Only polygon welds that have the stiffener as their secondary object are checked.
            foreach (Point[] ends in children.OfType<PolygonWeld>().Where(w => w.SecondaryObject.Identifier.ID == stiffener.Identifier.ID).Select(w => w.Polygon.Points.Cast<Point>().ToArray()))
            {
                // Exactly one axis may change by more than 0.1, so a diagonal or zero-length weld
                // fails.
                Assert.Single(axes, a => Math.Abs(a(ends[0]) - a(ends[1])) > 0.1);
                // 6.4 is half the 12.7 thickness rounded up, so a weld end on either face passes.
                Assert.All(ends, p => Assert.All(axes, a => Assert.InRange(a(p), corners.Min(a) - 6.4, corners.Max(a) + 6.4)));
            }
        }

        [Fact]
        public void TopAndBottomCopesAreCutFromTheBeamEnd()
        {
            Beam girder = Girder();
            // square: web face of the girder at 10.033 / 2, set back 12.7; cuts reach 1 mm past the beam's edges
            Beam square = Secondary();
            ModelObject[] children = Build("copes.json", girder, square);
            // Half the girder web plus the setback: 5.0165 + 12.7 = 17.7165.
            double setback = 10.033 / 2 + 12.7;
            Assert.Equal(setback, children.OfType<Fitting>().Single().Plane.Origin.X, 1);
            string[] cuts = Cuts(children, square).Select(c => Box(c)).ToArray();
            Assert.Equal(2, cuts.Length);
            // Y extent 0 0: the cutting bodies are flat in the beam's web plane. The top cope is
            // 101.6 long and 38.1 deep; the bottom one below is 76.2 long and 50.8 deep.
            Assert.Contains(Box(setback - 1, setback + 101.6, 0, 0, BeamTop - 38.1, BeamTop + 1), cuts);
            Assert.Contains(Box(setback - 1, setback + 76.2, 0, 0, BeamBottom - 1, BeamBottom + 50.8), cuts);
            // the shear plate's bolts through plate and beam, dist_bolt1_to_main_beam 76.2 from the web face, inside the plate
            BoltArray bolts = children.OfType<BoltArray>().Single();
            ContourPlate plate = children.OfType<ContourPlate>().Single();
            // Order matters: the plate is the part bolted to, the beam the part bolted.
            Assert.Equal(new[] { plate.Identifier.ID, square.Identifier.ID }, new[] { bolts.PartToBoltTo.Identifier.ID, bolts.PartToBeBolted.Identifier.ID });
            Assert.All(bolts.BoltPositions.Cast<Point>(), p => Assert.Equal(10.033 / 2 + 76.2, p.X, 2));
            // The plate ends 38.1 past the bolt line: 81.2165 + 38.1 = 119.3165.
            Assert.Equal(10.033 / 2 + 76.2 + 38.1, Corners(plate).Max(p => p.X), 2);

            // sloped 1 in 10, top cope square to the main member: its edges upright and level, 38.1 below the top at its end
            Beam sloped = Member("W18X35", new Point(0, -1500, 3000), new Point(6000, -1500, 3600));
            children = Build("copes.json", girder, sloped, s => s.Replace("\"top_cope_sloped\": \"SquareToFiller\"", "\"top_cope_sloped\": \"SquareToMain\""));
            Point[] top = Cuts(children, sloped).Single(c => c.Max(p => p.Z) > BeamTop);
            double end = setback + 101.6;
            Assert.Equal(end, top.Max(p => p.X), 1);
            // At the cope end, X = 119.3165, the top has risen to 3011.93, so the cope bottom is
            // at 2973.83.
            Assert.Equal(BeamTop + 0.1 * end - 38.1, top.Min(p => p.Z), 1);
            // Every corner lies on the end line or behind the setback, which leaves no sloped
            // edge.
            Assert.All(top, p => Assert.True(Math.Abs(p.X - end) < 0.01 || p.X < setback, "edge not upright"));

            // skewed 30 degrees in plan, cut-off and top cope following the main member: the setback and the cope
            // length measured along the beam, the cope's end parallel to the girder's web
            Beam skewed = Member("W18X35", new Point(0, 1500, 3000), new Point(6000 * Math.Cos(Math.PI / 6), 1500 + 6000 * Math.Sin(Math.PI / 6), 3000));
            children = Build("copes.json", girder, skewed, s => s.Replace("\"top_cope_skewed\": \"SquareToFiller\"", "\"top_cope_skewed\": \"FollowMain\"")
                .Replace("\"skew_cut\": \"SquareToFiller\"", "\"skew_cut\": \"FollowMain\""));
            Fitting fitting = children.OfType<Fitting>().Single();
            double cos = Math.Cos(Math.PI / 6);
            // The 12.7 setback runs along the 30 degree beam, so only 12.7 * 0.866 = 11.0 of it
            // shows in X, giving 16.0.
            Assert.Equal(10.033 / 2 + 12.7 * cos, fitting.Plane.Origin.X, 1);
            // With neither axis having an X part, the fitting plane is parallel to the girder's
            // web.
            Assert.Equal(0.0, fitting.Plane.AxisX.X, 3);
            Assert.Equal(0.0, fitting.Plane.AxisY.X, 3);
            top = Cuts(children, skewed).Single(c => c.Max(p => p.Z) > BeamTop);
            // 114.3 along the beam is 99.0 in X, so the cope ends at X = 104.0.
            Assert.Equal(10.033 / 2 + (12.7 + 101.6) * cos, top.Max(p => p.X), 1);
            Assert.All(top, p => Assert.Equal(top[0].Y, p.Y, 3));
        }

        // a shear plate welded to the top flange only of a sloped girder, on a machine writing decimal commas
        [Fact]
        public void AShearPlateWeldedToASlopedGirdersTopFlangeOnly()
        {
            Beam girder = Member("W24X55", new Point(0, -3000, 3000), new Point(0, 3000, 3600));
            // At Y = 1500 the girder's top has risen 450, so the beam top at 3450 is flush with
            // it.
            Beam beam = Member("W18X35", new Point(0, 1500, 3450), new Point(6000, 1500, 3450));
            CultureInfo culture = CultureInfo.CurrentCulture;
            // Under de-DE, 9.525 is written 9,525. The profile must still come out as PL9.525.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // The edit brings in decimal weld sizes (6.35) that must be read the same under
                // the comma culture.
                ModelObject[] children = Build("copes.json", girder, beam, s => s.Replace("\"weld_top\": \"None\"",
                    "\"weld_top\": \"Flange\", \"top_weld_id_\": {\"id\": 3, \"weld_type_1\": \"FILLET\", \"weld_type_2\": \"FILLET\", \"size_1\": 6.35, \"size_2\": 6.35, \"electrode_class\": \"E70XX\"}"));
                Assert.Equal("PL9.525", children.OfType<ContourPlate>().Single().Profile.ProfileString);
            }
            finally
            {
                // Restored in finally, so a failing assertion does not leave the thread in de-DE
                // for later tests.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void FlangesAreBurnedFlushCopedAndClippedAndTheWebSlotted()
        {
            Beam column = Column(), beam = Secondary();
            ModelObject[] children = Build("preps.json", column, beam);

            // set back 12.7 from the column flange; the flange cuts reach 1 mm behind the setback and past the flange
            // edge (152.4 / 2 + 1), the right side of the beam is -Y
            double setback = 177.8 + 12.7, edge = 152.4 / 2 + 1, web = BeamWeb / 2;
            Assert.Equal(setback, children.OfType<Fitting>().Single().Plane.Origin.X, 1);
            Point[][] cuts = Cuts(children, beam);
            // Cuts are flattened to plan and tagged top or bottom by their mean Z against the
            // beam's centre, so the four boxes differ only in X and Y.
            string[] flangeCuts = cuts.Where(c => c.Min(p => p.X) < setback).Select(c => Box(c.Select(p => new Point(p.X, p.Y, 0))) + (c.Average(p => p.Z) > BeamCentre ? " top" : " bottom")).ToArray();
            Assert.Equal(4, flangeCuts.Length);
            Assert.Contains(Box(setback - 1, setback + 25.4, -edge, -web, 0, 0) + " top", flangeCuts);            // burned flush top right
            Assert.Contains(Box(setback - 1, setback + 19.05, web, edge, 0, 0) + " bottom", flangeCuts);            // burned flush bottom left
            // The cope runs from 31.75 (76.2 - 44.45) out past the flange edge.
            Assert.Contains(Box(setback - 1, setback + 63.5, 76.2 - 44.45, edge, 0, 0) + " top", flangeCuts);    // flange cope top left
            Assert.Contains(Box(setback - 1, setback + 22.225, -edge, -76.2 + 31.75, 0, 0) + " top", flangeCuts); // square clip top right

            // the lifting-hole slot in the web, 76.2 long and 31.75 high, centred 150 from the column flange and 120 below the beam's centre
            Point[] slot = cuts.Single(c => c.Min(p => p.X) > setback + 50);
            // Centre X 327.8, so 289.7 to 365.9; centre Z 2655.21, plus or minus 15.875.
            Assert.Equal(Box(177.8 + 150 - 38.1, 177.8 + 150 + 38.1, 0, 0, BeamCentre - 120 - 31.75 / 2, BeamCentre - 120 + 31.75 / 2), Box(slot));
        }

        [Fact]
        public void StiffenersAreWeldedBetweenTheMainMembersFlanges()
        {
            // a stiffener group in the column at the beam's flanges: 12.7 thick, 165.1 wide from the web (11.176 / 2),
            // between the inner flange faces (177.8 - 18.034) less the fitting gap 1.5875, flush with the beam top / bottom
            Beam column = Column(), beam = Secondary();
            ModelObject[] children = Build("stiff.json", column, beam);
            // Sorted by height, so [0] is the stiffener at the beam top.
            ContourPlate[] stiffeners = children.OfType<ContourPlate>().Where(p => p.Name == "STIFF").OrderByDescending(p => Corners(p)[0].Z).ToArray();
            Assert.Equal(2, stiffeners.Length);
            // 177.8 - 18.034 - 1.5875 = 158.1785 each side of the web.
            double inner = 177.8 - 18.034 - 1.5875;
            // Half the 12.7 thickness below the top puts the stiffener's top face flush with the
            // beam top. Y runs from -170.688 to -5.588.
            Assert.Equal(Box(-inner, inner, -11.176 / 2 - 165.1, -11.176 / 2, BeamTop - 6.35, BeamTop - 6.35), Box(Corners(stiffeners[0])));
            Assert.Equal(Box(-inner, inner, -11.176 / 2 - 165.1, -11.176 / 2, BeamBottom + 6.35, BeamBottom + 6.35), Box(Corners(stiffeners[1])));
            Assert.All(stiffeners, p => Assert.Equal("PL12.7", p.Profile.ProfileString));
            Assert.All(stiffeners, p => AssertWelded(children, column, p, 3));
            Assert.All(stiffeners, p => AssertWeldsAlongEdges(children, p));

            // beam to girder: the group's first stiffener stands opposite the shear plate, square to the beam, across the girder's web
            // (10.033 / 2), 317.5 long centred between the girder's flanges
            Beam girder = Girder(), second = Secondary(1500);
            // The edits turn the design into beam to beam with the stiffener centred. As plain
            // replaces they must match the design text exactly.
            children = Build("stiff.json", girder, second, s => s.Replace("Beam to Column Flange", "Beam to Beam").Replace("\"fitting_gap\": 1.5875", "\"fitting_gap\": 1.5875, \"stiffeners_at_spandrel_position\": \"SquareToFiller\"")
                .Replace("\"offset\": 0.0, \"placement\": \"FlushWithTop\"", "\"offset\": 0.0, \"placement\": \"Centered\""));
            ContourPlate opposite = Plate(children, "STIFF");
            // Centre 2700.28, plus or minus 158.75, gives 2541.53 to 2859.03. X stays on the side
            // away from the shear plate.
            Assert.Equal(Box(-10.033 / 2 - 165.1, -10.033 / 2, 1500, 1500, 2700.28 - 317.5 / 2, 2700.28 + 317.5 / 2), Box(Corners(opposite)));
            AssertWelded(children, girder, opposite, 3);
            AssertWeldsAlongEdges(children, opposite);
            Assert.True(Plate(children, "SHEAR PLATE").Contour.ContourPoints.Cast<Point>().All(p => p.X > 0));
        }

        [Fact]
        public void DoublersAreWeldedToTheColumnWebAndTheBeamWeb()
        {
            Beam column = Column(), beam = Secondary();
            ModelObject[] children = Build("doubler.json", column, beam);

            // on the column web's right (-Y) side, 0.75 clear, from the beam top 609.6 down, 304.8 wide; welded all round
            ContourPlate main = Plate(children, "DOUBLER");
            Assert.Equal("PL9.525", main.Profile.ProfileString);
            // Half the web, half the plate and the 0.75 clearance: -(5.588 + 4.7625 + 0.75) =
            // -11.1005, the plate's mid-plane.
            double y = -(11.176 + 9.525 + 1.5) / 2;
            // Z from 2390.4 up to the beam top.
            Assert.Equal(Box(-152.4, 152.4, y, y, BeamTop - 609.6, BeamTop), Box(Corners(main)));
            AssertWelded(children, column, main, 4);

            // on the beam web, opposite the shear plate, from the setback 152.4 long and 203.2 high about the beam's centre
            ContourPlate second = Plate(children, "BEAM DOUBLER");
            Assert.Equal("PL6.35", second.Profile.ProfileString);
            // 3.81 + 3.175 + 0.75 = 7.735, on +Y, while the shear plate is checked on -Y below.
            y = (BeamWeb + 6.35 + 1.5) / 2;
            // X starts at the setback, 177.8 + 12.7 = 190.5. Z runs from 2673.61 to 2876.81.
            Assert.Equal(Box(190.5, 190.5 + 152.4, y, y, BeamCentre - 101.6, BeamCentre + 101.6), Box(Corners(second)));
            AssertWelded(children, beam, second);
            Assert.True(Corners(Plate(children, "SHEAR PLATE")).All(p => p.Y < 0));
        }

        [Fact]
        public void SideFillerAndDeckSupportPlatesAreBuiltFromTheirContours()
        {
            // contour points are given from the beam top at the column flange (177.8, 0, 3000): x to the beam's
            // right (-Y), y out from the column (+X), z up
            Beam column = Column(), beam = Secondary();
            ModelObject[] children = Build("sideplates.json", column, beam);

            ContourPlate flange = Plate(children, "FLANGE PLATE");
            Assert.Equal("PL19.05", flange.Profile.ProfileString);
            Assert.Equal("A572-50", flange.Material.MaterialString);
            // The mid-plane is half the 19.05 plate above the beam top, so the plate sits on it.
            Assert.Equal(Box(177.8, 177.8 + 304.8, -88.9, 88.9, BeamTop + 9.525, BeamTop + 9.525), Box(Corners(flange)));
            AssertWelded(children, column, flange);

            ContourPlate web = Plate(children, "WEB PLATE");
            Assert.Equal(Box(177.8 + 12.7, 177.8 + 152.4, 8.573, 8.573, BeamTop - 381, BeamTop - 76.2), Box(Corners(web)));

            ContourPlate filler = Plate(children, "FILLER");
            Assert.Equal("A36", filler.Material.MaterialString);
            Assert.Equal(Box(177.8 + 50.8, 177.8 + 254, -76.2, 76.2, BeamTop + 3.175, BeamTop + 3.175), Box(Corners(filler)));

            // the deck support on the beam top beyond the flange plate, tack welded to the beam
            ContourPlate deck = Plate(children, "DECK SUPPORT");
            Assert.Equal(Box(177.8 + 330.2, 177.8 + 431.8, -88.9, 88.9, BeamTop + 3.175, BeamTop + 3.175), Box(Corners(deck)));
            AssertWelded(children, beam, deck);

            // no shear plate or end plate prepares the beam: the beam preps cut it off at the setback
            Assert.Equal(177.8 + 12.7, children.OfType<Fitting>().Single(f => f.Father.Identifier.ID == beam.Identifier.ID).Plane.Origin.X, 1);
        }

        [Fact]
        public void DirectlyWeldedFlangesGetWeldAccessHoles()
        {
            // beam flanges CJP welded to the column flange: the beam reaches the flange face, its web is cut back by the
            // setback 12.7, and each flange gets a weld-access hole 19.05 high under it
            Beam column = Column(), beam = Secondary();
            ModelObject[] children = Build("directweld.json", column, beam);

            AssertWelded(children, column, beam, 2);
            // Every fitting sits on the flange face, with no setback.
            Assert.All(children.OfType<Fitting>(), f => Assert.Equal(177.8, f.Plane.Origin.X, 1));
            Point[][] cuts = Cuts(children, beam);
            // The web cut is the only body lying flat at the beam's centre.
            Point[] webCut = cuts.Single(c => c.All(p => Math.Abs(p.Z - BeamCentre) < 0.1));
            Assert.Equal(Box(177.8, 177.8 + 12.7, -6.35, 6.35, BeamCentre, BeamCentre), Box(webCut));

            // The weld-access hole bodies are told apart from the other cuts by a profile starting
            // "BL".
            ContourPlate[] holes = children.OfType<BooleanPart>().Where(b => b.OperativePart.Profile.ProfileString.StartsWith("BL"))
                .Select(b => (ContourPlate)b.OperativePart).ToArray();
            Assert.Equal(2, holes.Length);
            // 2989.205 and 2561.215.
            double top = BeamTop - 10.795, bottom = BeamBottom + 10.795;
            Assert.Contains(holes, h => HasPoint(h, 177.8, top) && HasPoint(h, 177.8 + 12.7, top - 19.05));
            Assert.Contains(holes, h => HasPoint(h, 177.8, bottom) && HasPoint(h, 177.8 + 12.7, bottom + 19.05));
        }

        [Fact]
        public void AnHssBraceIsCutOffAndSlottedOverItsGusset()
        {
            // an HSS6X6X3/8 brace rising at 45 degrees in the column's web plane (X = 0) from the column axis at 2000
            Beam column = Column();
            // It rises 3000 over 3000, 45 degrees.
            Beam brace = Member("HSS6X6X3/8", new Point(0, 0, 2000), new Point(0, 3000, 5000), Position.DepthEnum.MIDDLE);
            ModelObject[] children = Build("hssbrace.json", column, brace);

            // the gusset, from the point where the brace's axis meets the web face (11.176 / 2): along the brace's
            // plan direction 0..450, up -150..450, 12.7 thick about X = 0
            double face = 11.176 / 2, r = Math.Sqrt(0.5);
            ContourPlate gusset = Plate(children, "GUSSET");
            Assert.Equal(Box(0, 0, face, face + 450, 2000 + face - 150, 2000 + face + 450), Box(Corners(gusset)));

            // cut off square to the brace 254 along it from the web face
            Fitting fitting = children.OfType<Fitting>().Single();
            // 254 * r = 179.6, so the origin is at Y 185.19 and Z 2185.19.
            Assert.Equal(face + 254 * r, fitting.Plane.Origin.Y, 1);
            Assert.Equal(2000 + face + 254 * r, fitting.Plane.Origin.Z, 1);
            // The plane's normal must lie along the brace, (0, r, r). Abs accepts either sign.
            Assert.Equal(1.0, Math.Abs(new Vector(fitting.Plane.AxisX).Cross(fitting.Plane.AxisY).GetNormal().Dot(new Vector(0, r, r))), 3);

            // a slot 228.6 long from the cut-off and 15.875 wide across the gusset in each wall the gusset passes,
            // in the wall's middle (76.2 - 8.865 / 2 from the axis); each slot's edges welded to the gusset
            Point[][] slots = Cuts(children, brace);
            Assert.Equal(2, slots.Length);
            foreach (Point[] slot in slots)
            {
                // The slot's width shows in X, across the gusset's thickness.
                Assert.Equal(15.875, slot.Max(p => p.X) - slot.Min(p => p.X), 1);
                // Each corner projected onto the brace's axis, measured from where that axis meets
                // the web face.
                double[] along = slot.Select(p => (p.Y - face + p.Z - 2000 - face) * r).ToArray();
                Assert.Equal(254, along.Min(), 1);
                Assert.Equal(254 + 228.6, along.Max(), 1);
                // Distance from the axis line Z = 2000 + Y: 76.2 - 4.4325 = 71.7675.
                Assert.All(slot, p => Assert.Equal(76.2 - 8.865 / 2, Math.Abs(p.Z - 2000 - p.Y) * r, 1));
            }
            AssertWelded(children, brace, gusset, 4);
        }

        [Fact]
        public void ASingleAngleBraceIsCutOffAndSetOnItsGusset()
        {
            // an L4X4X3/8 brace rising at 45 degrees in the column's web plane (X = 0), its gusset as the HSS brace's above
            Beam column = Column();
            Beam brace = Member("L4X4X3/8", new Point(0, 0, 2000), new Point(0, 3000, 5000), Position.DepthEnum.MIDDLE);
            ModelObject[] children = Build("anglebrace.json", column, brace);
            double face = 11.176 / 2, r = Math.Sqrt(0.5);
            Assert.Equal(Box(0, 0, face, face + 450, 2000 + face - 150, 2000 + face + 450), Box(Corners(Plate(children, "GUSSET"))));

            // the angle moved across onto the gusset's face (X = 12.7 / 2), its cut-off moved with it: square to the
            // brace, 254 along it from the web face
            Solid solid = brace.GetSolid();
            // The 101.6 leg runs from the gusset face at 6.35 to 107.95.
            Assert.Equal(Box(6.35, 6.35 + 101.6), Box(solid.MinimumPoint.X, solid.MaximumPoint.X));
            Fitting fitting = children.OfType<Fitting>().Single();
            // The fitting moved with the angle to its leg's middle: 6.35 + 50.8 = 57.15.
            Assert.Equal(6.35 + 101.6 / 2, fitting.Plane.Origin.X, 1);
            Assert.Equal(face + 254 * r, fitting.Plane.Origin.Y, 1);
            Assert.Equal(2000 + face + 254 * r, fitting.Plane.Origin.Z, 1);
            Assert.Equal(1.0, Math.Abs(new Vector(fitting.Plane.AxisX).Cross(fitting.Plane.AxisY).GetNormal().Dot(new Vector(0, r, r))), 3);
        }

        /// <summary>
        /// Only corners in the Y = 0 plane count, within 0.1 in each coordinate.
        /// </summary>
        static bool HasPoint(ContourPlate plate, double x, double z) => Corners(plate).Any(p => Math.Abs(p.X - x) < 0.1 && Math.Abs(p.Y) < 0.1 && Math.Abs(p.Z - z) < 0.1);
    }
}
