// Stand-in for Tekla Structures' Open API (Tekla.Structures.Model): bolt groups (arrays and x/y lists).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Tekla.Structures.Geometry3d;

namespace Tekla.Structures.Model
{
    public class Offset
    {
        public double Dx { get; set; }

        public double Dy { get; set; }

        public double Dz { get; set; }
    }

    /// <summary>
    /// Bolts from FirstPosition toward SecondPosition. The group's X axis runs from first to second position, its
    /// Y axis lies in the work plane current at Insert/Modify (work-plane Z x X), and the bolts run along its Z axis;
    /// Position.Rotation turns Y and Z about X as for beams. Bolt, hole, nut and washer settings are kept as given.
    /// </summary>
    public abstract class BoltGroup : ModelObject
    {
        public enum BoltTypeEnum { BOLT_TYPE_SITE, BOLT_TYPE_WORKSHOP }

        public enum BoltThreadInMaterialEnum { THREAD_IN_MATERIAL_YES, THREAD_IN_MATERIAL_NO }

        public enum BoltHoleTypeEnum { HOLE_TYPE_OVERSIZED, HOLE_TYPE_SLOTTED }

        public enum BoltRotateSlotsEnum { ROTATE_SLOTS_EVEN, ROTATE_SLOTS_PARALLEL }

        private ArrayList otherParts = new ArrayList();
        private Vector axisY;

        public Part PartToBoltTo { get; set; }

        public Part PartToBeBolted { get; set; }

        public Point FirstPosition { get; set; } = new Point();

        public Point SecondPosition { get; set; } = new Point();

        public Offset StartPointOffset { get; set; } = new Offset();

        public Offset EndPointOffset { get; set; } = new Offset();

        public Position Position { get; set; } = new Position();

        public double BoltSize { get; set; }

        public string BoltStandard { get; set; } = string.Empty;

        public BoltTypeEnum BoltType { get; set; }

        public double CutLength { get; set; }

        public double Length { get; set; }

        public double ExtraLength { get; set; }

        public BoltThreadInMaterialEnum ThreadInMaterial { get; set; }

        public bool Bolt { get; set; } = true;

        public bool Nut1 { get; set; }

        public bool Nut2 { get; set; }

        public bool Washer1 { get; set; }

        public bool Washer2 { get; set; }

        public bool Washer3 { get; set; }

        public bool Hole1 { get; set; }

        public bool Hole2 { get; set; }

        public bool Hole3 { get; set; }

        public bool Hole4 { get; set; }

        public bool Hole5 { get; set; }

        public BoltHoleTypeEnum HoleType { get; set; }

        public double Tolerance { get; set; }

        public double SlottedHoleX { get; set; }

        public double SlottedHoleY { get; set; }

        public BoltRotateSlotsEnum RotateSlots { get; set; }

        public bool ConnectAssemblies { get; set; }

        public bool AddOtherPartToBolt(Part part)
        {
            if (part == null) return false;
            otherParts.Add(part);
            return true;
        }

        /// <summary>The bolt positions (x along the group, y across it) relative to FirstPosition, offsets included.</summary>
        internal abstract IEnumerable<KeyValuePair<double, double>> Pattern();

        /// <summary>The group's axes (X, Y, Z) in the current work plane.</summary>
        private void Axes(out V3 x, out V3 y, out V3 z)
        {
            x = (V3.Of(SecondPosition) - V3.Of(FirstPosition)).Unit();
            if (axisY != null)
                y = V3.Of(axisY).Unit();
            else
            {
                var up = new V3(0, 0, 1);
                y = Math.Abs(x.Dot(up)) > 1 - 1e-9 ? x.Cross(new V3(0, 1, 0)).Unit() : up.Cross(x).Unit();
                var a = -(90 * (int)Position.Rotation + Position.RotationOffset) * Math.PI / 180;
                y = y * Math.Cos(a) + x.Cross(y) * Math.Sin(a);
            }
            z = x.Cross(y);
        }

        /// <summary>
        /// In this stub the positions are worked out from the group's current properties each time
        /// this is read, and they are given in the current work plane. In Tekla the list holds the
        /// positions that Tekla computed when the bolt group was last inserted, modified or
        /// selected.
        /// </summary>
        public ArrayList BoltPositions
        {
            get
            {
                var b = (BoltGroup)InFrame(ModelStore.Plane);
                b.Axes(out var x, out var y, out var z);
                var first = V3.Of(b.FirstPosition) + z * b.StartPointOffset.Dz;
                return new ArrayList(b.Pattern().Select(p => (first + x * p.Key + y * p.Value).ToPoint()).ToList());
            }
        }

        public override CoordinateSystem GetCoordinateSystem()
        {
            var b = (BoltGroup)InFrame(ModelStore.Plane);
            b.Axes(out var x, out var y, out _);
            return new CoordinateSystem(new Point(b.FirstPosition.X, b.FirstPosition.Y, b.FirstPosition.Z), x.ToVector(), y.ToVector());
        }

        internal override bool CanInsert() =>
            PartToBoltTo?.Stored != null && PartToBeBolted?.Stored != null && (V3.Of(SecondPosition) - V3.Of(FirstPosition)).Length > 1e-6;

        internal override void Save(Bag b, Frame wp)
        {
            base.Save(b, wp);
            b.Set("@BoltTo", PartToBoltTo?.Stored?.Id ?? 0);
            b.Set("@Bolted", PartToBeBolted?.Stored?.Id ?? 0);
            b.SetIds("@Others", otherParts.OfType<Part>().Select(p => p.Stored?.Id ?? 0).Where(id => id != 0));
            b.Set("First", wp.ToGlobal(FirstPosition));
            b.Set("Second", wp.ToGlobal(SecondPosition));
            axisY = null;
            Axes(out _, out var y, out _);
            b.Set("AxisY", wp.DirToGlobal(y));
            Plain.Save(b.Sub("StartPointOffset"), StartPointOffset);
            Plain.Save(b.Sub("EndPointOffset"), EndPointOffset);
        }

        internal override void Load(Bag b, Frame wp)
        {
            base.Load(b, wp);
            PartToBoltTo = ModelStore.Instantiate(b.Int("@BoltTo"), wp) as Part;
            PartToBeBolted = ModelStore.Instantiate(b.Int("@Bolted"), wp) as Part;
            otherParts = new ArrayList(b.Ids("@Others").Select(id => ModelStore.Instantiate(id, wp)).Where(o => o != null).ToList());
            FirstPosition = wp.ToLocal(b.Vec("First"));
            SecondPosition = wp.ToLocal(b.Vec("Second"));
            axisY = wp.DirToLocal(b.Vec("AxisY"));
            Plain.Load(b.Sub("StartPointOffset"), StartPointOffset = new Offset());
            Plain.Load(b.Sub("EndPointOffset"), EndPointOffset = new Offset());
        }

        internal static string Join(List<double> values) => string.Join(" ", values.Select(v => v.ToString("R", CultureInfo.InvariantCulture)));

        internal static List<double> Split(string text) =>
            (text ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToList();
    }

    /// <summary>Bolts in rows and columns: each X distance adds a bolt further along the group (0 = a single bolt); Y distances likewise across it, centred on the line.</summary>
    public class BoltArray : BoltGroup
    {
        private List<double> distX = new List<double>(), distY = new List<double>();

        public bool AddBoltDistX(double distance)
        {
            distX.Add(distance);
            return true;
        }

        public bool AddBoltDistY(double distance)
        {
            distY.Add(distance);
            return true;
        }

        public double GetBoltDistX(int index) => distX[index];

        public double GetBoltDistY(int index) => distY[index];

        public int GetBoltDistXCount() => distX.Count;

        public int GetBoltDistYCount() => distY.Count;

        private static List<double> Steps(List<double> distances)
        {
            var result = new List<double> { 0 };
            foreach (var d in distances)
                if (Math.Abs(d) > 1e-9) result.Add(result[result.Count - 1] + d);
            return result;
        }

        internal override IEnumerable<KeyValuePair<double, double>> Pattern()
        {
            var xs = Steps(distX);
            var ys = Steps(distY);
            var mid = ys[ys.Count - 1] / 2;
            return ys.SelectMany(y => xs.Select(x => new KeyValuePair<double, double>(x + StartPointOffset.Dx, y - mid + StartPointOffset.Dy)));
        }

        internal override void Save(Bag b, Frame wp)
        {
            base.Save(b, wp);
            b.Set("DistX", Join(distX));
            b.Set("DistY", Join(distY));
        }

        internal override void Load(Bag b, Frame wp)
        {
            base.Load(b, wp);
            distX = Split(b.Get("DistX"));
            distY = Split(b.Get("DistY"));
        }
    }

    /// <summary>Bolts at the listed (x, y) pairs, x along the group from its first position and y across it.</summary>
    public class BoltXYList : BoltGroup
    {
        private List<double> listX = new List<double>(), listY = new List<double>();

        public bool AddBoltDistX(double x)
        {
            listX.Add(x);
            return true;
        }

        public bool AddBoltDistY(double y)
        {
            listY.Add(y);
            return true;
        }

        public double GetBoltDistX(int index) => listX[index];

        public double GetBoltDistY(int index) => listY[index];

        public int GetBoltDistXCount() => listX.Count;

        public int GetBoltDistYCount() => listY.Count;

        internal override IEnumerable<KeyValuePair<double, double>> Pattern() =>
            listX.Zip(listY, (x, y) => new KeyValuePair<double, double>(x + StartPointOffset.Dx, y + StartPointOffset.Dy));

        internal override void Save(Bag b, Frame wp)
        {
            base.Save(b, wp);
            b.Set("ListX", Join(listX));
            b.Set("ListY", Join(listY));
        }

        internal override void Load(Bag b, Frame wp)
        {
            base.Load(b, wp);
            listX = Split(b.Get("ListX"));
            listY = Split(b.Get("ListY"));
        }
    }
}
