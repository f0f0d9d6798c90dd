// Stand-in for Tekla Structures' Open API (Tekla.Structures.Model): parts (beams, contour plates) and their solids.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Tekla.Structures.Geometry3d;

namespace Tekla.Structures.Model
{
    public class Profile
    {
        public string ProfileString { get; set; } = string.Empty;
    }

    public class Material
    {
        public string MaterialString { get; set; } = string.Empty;
    }

    public class PartNumber
    {
        public string Prefix { get; set; } = string.Empty;

        public int StartNumber { get; set; } = 1;
    }

    /// <summary>Where a part lies around its reference line (beam) or contour plane (plate).</summary>
    public class Position
    {
        public enum PlaneEnum { MIDDLE, LEFT, RIGHT }

        public enum RotationEnum { FRONT, TOP, BACK, BELOW }

        public enum DepthEnum { MIDDLE, FRONT, BEHIND }

        public PlaneEnum Plane { get; set; }

        public double PlaneOffset { get; set; }

        public RotationEnum Rotation { get; set; }

        public double RotationOffset { get; set; }

        public DepthEnum Depth { get; set; }

        public double DepthOffset { get; set; }
    }

    /// <summary>The shape of a part: here its bounding box in the current work plane.</summary>
    public class Solid
    {
        public enum SolidCreationTypeEnum { NORMAL, HIGH_ACCURACY }

        internal Solid(IEnumerable<V3> globalCorners)
        {
            var local = globalCorners.Select(c => ModelStore.Plane.ToLocalV(c)).DefaultIfEmpty(new V3()).ToList();
            MinimumPoint = new Point(local.Min(p => p.X), local.Min(p => p.Y), local.Min(p => p.Z));
            MaximumPoint = new Point(local.Max(p => p.X), local.Max(p => p.Y), local.Max(p => p.Z));
        }

        public Point MinimumPoint { get; }

        public Point MaximumPoint { get; }

        /// <summary>The twelve edges of the solid's box in the current work plane.</summary>
        public IEnumerator GetEdgeEnumerator()
        {
            Point a = MinimumPoint, b = MaximumPoint;
            var corners = Enumerable.Range(0, 8).Select(i => new Point((i & 1) == 0 ? a.X : b.X, (i & 2) == 0 ? a.Y : b.Y, (i & 4) == 0 ? a.Z : b.Z)).ToList();
            var edges = new List<Tekla.Structures.Solid.Edge>();
            for (int i = 0; i < 8; i++)
                foreach (var bit in new[] { 1, 2, 4 })
                    if ((i & bit) == 0) edges.Add(new Tekla.Structures.Solid.Edge(corners[i], corners[i | bit]));
            return edges.GetEnumerator();
        }
    }

    public abstract class Part : ModelObject
    {
        public Profile Profile { get; set; } = new Profile();

        public Material Material { get; set; } = new Material();

        public string Name { get; set; } = string.Empty;

        public string Class { get; set; } = string.Empty;

        public Position Position { get; set; } = new Position();

        public PartNumber PartNumber { get; set; } = new PartNumber();

        /// <summary>The corners of the part's solid in global coordinates (called on a copy read in the global frame).</summary>
        internal abstract List<V3> Corners();

        /// <summary>The centre line of the part in global coordinates (called on a copy read in the global frame).</summary>
        internal abstract List<V3> CenterLine(bool withCutsFittings);

        public ArrayList GetCenterLine(bool withCutsFittings) =>
            new ArrayList(((Part)InFrame(Frame.Global)).CenterLine(withCutsFittings).Select(p => ModelStore.Plane.ToLocal(p)).ToList());

        public Solid GetSolid() => GetSolid(Solid.SolidCreationTypeEnum.NORMAL);

        public Solid GetSolid(Solid.SolidCreationTypeEnum type) => new Solid(((Part)InFrame(Frame.Global)).Corners());

        public ModelObjectEnumerator GetBolts()
        {
            var id = StoredId;
            return new ModelObjectEnumerator(ModelStore.All.Where(r =>
                (r.Type == nameof(BoltArray) || r.Type == nameof(BoltXYList)) && new[] { "@BoltTo", "@Bolted", "@Others" }.Any(k => r.Refs(k).Contains(id))));
        }

        public ModelObjectEnumerator GetWelds()
        {
            var id = StoredId;
            return new ModelObjectEnumerator(ModelStore.All.Where(r =>
                (r.Type == nameof(Weld) || r.Type == nameof(PolygonWeld)) && (r.Refs("@Main").Contains(id) || r.Refs("@Secondary").Contains(id))));
        }

        /// <summary>Extents of the solid along the given global axes.</summary>
        internal static double[] Extents(List<V3> corners, params V3[] axes) =>
            axes.Select(a => corners.Count == 0 ? 0 : corners.Max(c => c.Dot(a)) - corners.Min(c => c.Dot(a))).ToArray();

        internal override object Report(string name)
        {
            var profile = ProfileData.Get(Profile.ProfileString);
            var value = profile?.Report(name);
            if (value != null) return value;
            if (name == "HAS_CONNECTIONS")
            {
                var id = StoredId;
                return ModelStore.All.Count(r => r.Type == nameof(Connection) && (r.Refs("@Primary").Contains(id) || r.Refs("@Secondaries").Contains(id)));
            }
            if (name == "END1_CODE" || name == "END2_CODE") return EndCode(name == "END1_CODE");
            return base.Report(name);
        }

        /// <summary>
        /// END1_CODE/END2_CODE: the number of components that have this part as a secondary at that end (the end
        /// nearer to the component's primary part); a component that failed and built nothing is not counted.
        /// </summary>
        private int EndCode(bool start)
        {
            var id = StoredId;
            var line = ((Part)InFrame(Frame.Global)).CenterLine(false);
            if (id == 0 || line.Count < 2) return 0;
            V3 end = start ? line[0] : line[line.Count - 1], other = start ? line[line.Count - 1] : line[0];
            double Dist(V3 p, List<V3> seg)
            {
                var d = seg[seg.Count - 1] - seg[0];
                var t = d.Dot(d) < 1e-12 ? 0 : Math.Max(0, Math.Min(1, (p - seg[0]).Dot(d) / d.Dot(d)));
                return (p - (seg[0] + d * t)).Length;
            }
            return ModelStore.All.Where(r => r.Type == nameof(Connection) && r.Refs("@Secondaries").Contains(id)).Count(r =>
            {
                // a component that failed and built nothing (a marker such as GarleRix) connects nothing
                if (r.Bag.Get("Status") == nameof(ConnectionStatusEnum.STATUS_ERROR) && !ModelStore.All.Any(o => o.Component == r.Id)) return false;
                var main = ModelStore.Instantiate(r.Bag.Int("@Primary"), Frame.Global) as Part;
                var mainLine = main?.CenterLine(false);
                return mainLine != null && mainLine.Count >= 2 && Dist(end, mainLine) <= Dist(other, mainLine);
            });
        }

        /// <summary>The components that have this part as primary or secondary.</summary>
        public ModelObjectEnumerator GetComponents()
        {
            var id = StoredId;
            return new ModelObjectEnumerator(ModelStore.All.Where(r => r.Type == nameof(Connection) && (r.Refs("@Primary").Contains(id) || r.Refs("@Secondaries").Contains(id))));
        }

        /// <summary>The assembly the part is the main part or a secondary of; a part on its own is the main part of its own assembly.</summary>
        public Assembly GetAssembly()
        {
            var id = StoredId;
            if (id == 0) return null;
            var r = ModelStore.All.FirstOrDefault(o => o.Type == nameof(Assembly) && (o.Refs("@Main").Contains(id) || o.Refs("@Secondaries").Contains(id)));
            if (r == null)
            {
                r = ModelStore.Create(nameof(Assembly));
                r.Component = 0;
                r.Bag.Set("@Main", id);
            }
            return (Assembly)ModelStore.Instantiate(r);
        }
    }

    public class Beam : Part
    {
        public Point StartPoint { get; set; } = new Point();

        public Point EndPoint { get; set; } = new Point();

        /// <summary>The Z and Y axes (global) of the work plane the beam was inserted in: Tekla orients a part by that plane.</summary>
        private V3? planeZ, planeY;

        internal override void Save(Bag b, Frame wp)
        {
            base.Save(b, wp);
            b.Set("Start", wp.ToGlobal(StartPoint));
            b.Set("End", wp.ToGlobal(EndPoint));
            b.Set("PlaneZ", planeZ ?? wp.Z);
            b.Set("PlaneY", planeY ?? wp.Y);
        }

        internal override void Load(Bag b, Frame wp)
        {
            base.Load(b, wp);
            StartPoint = wp.ToLocal(b.Vec("Start"));
            EndPoint = wp.ToLocal(b.Vec("End"));
            planeZ = b.Has("PlaneZ") ? b.Vec("PlaneZ") : (V3?)null;
            planeY = b.Has("PlaneY") ? b.Vec("PlaneY") : (V3?)null;
        }

        /// <summary>The profile's turn about X in radians: FRONT, TOP, BACK, BELOW are 0, -90, -180, -270 degrees, RotationOffset turns on the same way.</summary>
        private double RotationAngle => -(90 * (int)Position.Rotation + Position.RotationOffset) * Math.PI / 180;

        /// <summary>
        /// The beam's axes (call on a global copy): X from start to end; the default Y is the Z of the work plane it was
        /// inserted in made square to X (for a beam along that Z: Z is minus the plane's Y); yRotated and zRotated are the profile's height and width directions
        /// after Position.Rotation.
        /// </summary>
        internal void Axes(out V3 x, out V3 yDefault, out V3 zDefault, out V3 yRotated, out V3 zRotated)
        {
            x = (V3.Of(EndPoint) - V3.Of(StartPoint)).Unit();
            if (x.Length < 0.5) x = new V3(1, 0, 0);
            V3 up = planeZ ?? new V3(0, 0, 1), side = planeY ?? new V3(0, 1, 0);
            zDefault = Math.Abs(x.Dot(up)) > 1 - 1e-9 ? -side : x.Cross(up).Unit();
            yDefault = zDefault.Cross(x);
            var a = RotationAngle;
            yRotated = yDefault * Math.Cos(a) + zDefault * Math.Sin(a);
            zRotated = yDefault * -Math.Sin(a) + zDefault * Math.Cos(a);
        }

        /// <summary>
        /// The profile's size and the offset of its centre from the reference line (call on a global copy):
        /// Depth FRONT/BEHIND puts the profile on the +Y/-Y side of the line, Plane LEFT/RIGHT on the -Z/+Z side,
        /// DepthOffset and PlaneOffset move it along +Y/+Z (default axes).
        /// </summary>
        internal V3 Section(out double height, out double width)
        {
            Axes(out _, out var yd, out var zd, out _, out _);
            var p = ProfileData.Get(Profile.ProfileString);
            height = p?.Height ?? 0;
            width = p?.Width ?? 0;
            var a = RotationAngle;
            double ey = (height * Math.Abs(Math.Cos(a)) + width * Math.Abs(Math.Sin(a))) / 2, ez = (height * Math.Abs(Math.Sin(a)) + width * Math.Abs(Math.Cos(a))) / 2;
            double depth = Position.Depth == Position.DepthEnum.FRONT ? ey : Position.Depth == Position.DepthEnum.BEHIND ? -ey : 0;
            double side = Position.Plane == Position.PlaneEnum.LEFT ? -ez : Position.Plane == Position.PlaneEnum.RIGHT ? ez : 0;
            return yd * (depth + Position.DepthOffset) + zd * (side + Position.PlaneOffset);
        }

        /// <summary>The profile box swept from start to end (call on a global copy); fittings replace the nearer end.</summary>
        internal List<V3> Corners(bool withFittings)
        {
            Axes(out var x, out _, out _, out var yr, out var zr);
            V3 s = V3.Of(StartPoint), e = V3.Of(EndPoint), c = s + Section(out var h, out var w);
            var hs = new List<Convex.HalfSpace>
            {
                new Convex.HalfSpace(yr, c + yr * (h / 2)), new Convex.HalfSpace(-yr, c - yr * (h / 2)),
                new Convex.HalfSpace(zr, c + zr * (w / 2)), new Convex.HalfSpace(-zr, c - zr * (w / 2)),
            };
            bool startFitted = false, endFitted = false;
            var id = StoredId;
            foreach (var f in withFittings ? ModelStore.All.Where(r => r.Type == nameof(Fitting) && r.Refs("@Father").Contains(id)) : new Rec[0])
            {
                var plane = ((Fitting)ModelStore.Instantiate(f, Frame.Global)).Plane;
                V3 o = V3.Of(plane.Origin), m = V3.Of(plane.AxisX).Cross(V3.Of(plane.AxisY)).Unit();
                bool atStart = Math.Abs(m.Dot(s - o)) <= Math.Abs(m.Dot(e - o));
                var keep = m.Dot((atStart ? e : s) - o) >= 0 ? m : -m;
                hs.Add(new Convex.HalfSpace(-keep, o));
                if (atStart) startFitted = true;
                else endFitted = true;
            }
            if (!startFitted) hs.Add(new Convex.HalfSpace(-x, s));
            if (!endFitted) hs.Add(new Convex.HalfSpace(x, e));
            var corners = Convex.Corners(hs);
            return corners.Count > 0 ? corners : new List<V3> { s, e };
        }

        internal override List<V3> Corners() => Corners(true);

        internal override List<V3> CenterLine(bool withCutsFittings)
        {
            Axes(out var x, out _, out _, out _, out _);
            var offset = Section(out _, out _);
            V3 s = V3.Of(StartPoint) + offset, e = V3.Of(EndPoint) + offset;
            if (!withCutsFittings) return new List<V3> { s, e };
            var along = Corners(true).Select(c => (c - s).Dot(x)).ToList();
            return new List<V3> { s + x * along.Min(), s + x * along.Max() };
        }

        public override CoordinateSystem GetCoordinateSystem()
        {
            var g = (Beam)InFrame(Frame.Global);
            g.Axes(out var x, out _, out _, out var yr, out _);
            var wp = ModelStore.Plane;
            // as in Tekla, AxisX runs from the start point to the end point (Origin + AxisX is the end)
            var length = (V3.Of(g.EndPoint) - V3.Of(g.StartPoint)).Length;
            return new CoordinateSystem(wp.ToLocal(V3.Of(g.StartPoint)), wp.DirToLocal(x * length), wp.DirToLocal(yr));
        }

        internal override object Report(string name)
        {
            if (name == "LENGTH" || name == "LENGTH_GROSS" || name == "WIDTH" || name == "HEIGHT")
            {
                var g = (Beam)InFrame(Frame.Global);
                var p = ProfileData.Get(Profile.ProfileString);
                if (name == "WIDTH") return p?.Width ?? 0.0;
                if (name == "HEIGHT") return p?.Height ?? 0.0;
                g.Axes(out var x, out _, out _, out _, out _);
                return Extents(g.Corners(), x)[0];
            }
            return base.Report(name);
        }

        public Offset StartPointOffset { get; set; } = new Offset();

        public Offset EndPointOffset { get; set; } = new Offset();
    }

    public class Chamfer
    {
        public enum ChamferTypeEnum { CHAMFER_NONE, CHAMFER_LINE, CHAMFER_ROUNDING, CHAMFER_ARC, CHAMFER_ARC_POINT, CHAMFER_SQUARE }

        public Chamfer() { }

        public Chamfer(double x, double y, ChamferTypeEnum type)
        {
            X = x;
            Y = y;
            Type = type;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public ChamferTypeEnum Type { get; set; }

        public double DZ1 { get; set; }

        public double DZ2 { get; set; }
    }

    public class ContourPoint : Point
    {
        public ContourPoint() { }

        public ContourPoint(Point point, Chamfer chamfer) : base(point.X, point.Y, point.Z) { Chamfer = chamfer ?? new Chamfer(); }

        public Chamfer Chamfer { get; set; } = new Chamfer();
    }

    public class Contour
    {
        public ArrayList ContourPoints { get; set; } = new ArrayList();

        public void AddContourPoint(ContourPoint point) => ContourPoints.Add(point);

        internal void Save(Bag b, Frame wp)
        {
            b.Set("Count", ContourPoints.Count);
            for (int i = 0; i < ContourPoints.Count; i++)
            {
                var p = (Point)ContourPoints[i];
                b.Set(i.ToString(), wp.ToGlobal(p));
                if (p is ContourPoint cp && cp.Chamfer != null) Plain.Save(b.Sub("Chamfer" + i), cp.Chamfer);
            }
        }

        internal void Load(Bag b, Frame wp)
        {
            ContourPoints = new ArrayList();
            for (int i = 0; i < b.Int("Count"); i++)
            {
                var chamfer = new Chamfer();
                Plain.Load(b.Sub("Chamfer" + i), chamfer);
                ContourPoints.Add(new ContourPoint(wp.ToLocal(b.Vec(i.ToString())), chamfer));
            }
        }
    }

    public class ContourPlate : Part
    {
        public Contour Contour { get; set; } = new Contour();

        public bool AddContourPoint(ContourPoint point)
        {
            Contour.AddContourPoint(point);
            return true;
        }

        internal override bool CanInsert() => Contour.ContourPoints.Count >= 3;

        internal override void Save(Bag b, Frame wp)
        {
            base.Save(b, wp);
            Contour.Save(b.Sub("Contour"), wp);
        }

        internal override void Load(Bag b, Frame wp)
        {
            base.Load(b, wp);
            Contour = new Contour();
            Contour.Load(b.Sub("Contour"), wp);
        }

        private List<V3> Points => Contour.ContourPoints.Cast<Point>().Select(V3.Of).ToList();

        /// <summary>The plate's axes in the frame it was read in: origin at the first point, X along the first edge, Z by the right-hand turn of the contour.</summary>
        internal Frame Axes()
        {
            var pts = Points;
            var n = new V3();
            for (int i = 0; i < pts.Count; i++) n = n + pts[i].Cross(pts[(i + 1) % pts.Count]);
            n = n.Length < 1e-9 ? new V3(0, 0, 1) : n.Unit();
            var x = pts.Count > 1 ? pts[1] - pts[0] : new V3(1, 0, 0);
            return new Frame(pts.Count > 0 ? pts[0] : new V3(), x, n.Cross(x.Unit()));
        }

        /// <summary>The contour extruded by the thickness: Depth FRONT on the +Z side, BEHIND on the -Z side, MIDDLE centred; DepthOffset along +Z.</summary>
        internal override List<V3> Corners()
        {
            var t = ProfileData.Get(Profile.ProfileString)?.PlateThickness ?? 0;
            var lo = (Position.Depth == Position.DepthEnum.FRONT ? 0 : Position.Depth == Position.DepthEnum.BEHIND ? -t : -t / 2) + Position.DepthOffset;
            var z = Axes().Z;
            return Points.SelectMany(p => new[] { p + z * lo, p + z * (lo + t) }).ToList();
        }

        /// <summary>The middle of the plate's thickness, along its X axis across the contour, at the middle of its Y extent.</summary>
        internal override List<V3> CenterLine(bool withCutsFittings)
        {
            var axes = Axes();
            var corners = Corners().Select(axes.ToLocalV).ToList();
            double y = (corners.Min(p => p.Y) + corners.Max(p => p.Y)) / 2, z = (corners.Min(p => p.Z) + corners.Max(p => p.Z)) / 2;
            return new List<V3> { axes.ToGlobal(new V3(corners.Min(p => p.X), y, z)), axes.ToGlobal(new V3(corners.Max(p => p.X), y, z)) };
        }

        public override CoordinateSystem GetCoordinateSystem() => ((ContourPlate)InFrame(ModelStore.Plane)).Axes().ToCoordinateSystem();

        internal override object Report(string name)
        {
            if (name == "LENGTH" || name == "LENGTH_GROSS" || name == "WIDTH" || name == "HEIGHT")
            {
                var g = (ContourPlate)InFrame(Frame.Global);
                var axes = g.Axes();
                var e = Extents(g.Points, axes.X, axes.Y);
                if (name == "WIDTH") return ProfileData.Get(Profile.ProfileString)?.PlateThickness ?? 0.0;
                return name == "HEIGHT" ? Math.Min(e[0], e[1]) : Math.Max(e[0], e[1]);
            }
            return base.Report(name);
        }
    }

    /// <summary>An assembly: a main part, its secondary parts and its sub-assemblies (Add then Modify makes one a sub-assembly).</summary>
    public class Assembly : ModelObject
    {
        private int main;
        private List<int> secondaries = new List<int>();
        private List<int> subAssemblies = new List<int>();

        public bool Add(Assembly assembly)
        {
            var id = assembly?.StoredId ?? 0;
            if (id == 0 || id == StoredId) return false;
            if (!subAssemblies.Contains(id)) subAssemblies.Add(id);
            return true;
        }

        public ModelObject GetMainPart() => ModelStore.Instantiate(main);

        public ArrayList GetSecondaries() => new ArrayList(secondaries.Select(id => ModelStore.Instantiate(id)).Where(o => o != null).ToList());

        public ArrayList GetSubAssemblies() => new ArrayList(subAssemblies.Select(id => ModelStore.Instantiate(id)).Where(o => o != null).ToList());

        internal override void Save(Bag b, Frame wp)
        {
            b.Set("@Main", main);
            b.SetIds("@Secondaries", secondaries);
            b.SetIds("@SubAssemblies", subAssemblies.Where(id => ModelStore.Get(id) != null));
        }

        internal override void Load(Bag b, Frame wp)
        {
            main = b.Int("@Main");
            secondaries = b.Ids("@Secondaries");
            subAssemblies = b.Ids("@SubAssemblies");
        }

        /// <summary>Moves the parts and sub-assemblies of this sub-assembly into its parent assembly and removes it.</summary>
        internal bool Explode()
        {
            var r = Stored;
            var parent = r == null ? null : ModelStore.All.FirstOrDefault(o => o.Type == nameof(Assembly) && o.Refs("@SubAssemblies").Contains(r.Id));
            if (parent == null) return false;
            var p = parent.Bag;
            p.SetIds("@Secondaries", p.Ids("@Secondaries").Concat(new[] { main }).Concat(secondaries).Distinct());
            p.SetIds("@SubAssemblies", p.Ids("@SubAssemblies").Where(id => id != r.Id).Concat(subAssemblies).Distinct());
            ModelStore.Delete(r.Id);
            return true;
        }
    }
}
