// Stand-in for Tekla Structures' Open API (Tekla.Structures.Model): cuts and fittings of parts.
using Tekla.Structures.Geometry3d;

namespace Tekla.Structures.Model
{
    /// <summary>A plane given by an origin and two axes; its normal is AxisX x AxisY.</summary>
    public class Plane
    {
        public Point Origin { get; set; } = new Point();

        public Vector AxisX { get; set; } = new Vector(1, 0, 0);

        public Vector AxisY { get; set; } = new Vector(0, 1, 0);

        internal void Save(Bag b, Frame wp)
        {
            b.Set("Origin", wp.ToGlobal(Origin));
            b.Set("AxisX", wp.DirToGlobal(V3.Of(AxisX)));
            b.Set("AxisY", wp.DirToGlobal(V3.Of(AxisY)));
        }

        internal void Load(Bag b, Frame wp)
        {
            Origin = wp.ToLocal(b.Vec("Origin"));
            AxisX = wp.DirToLocal(b.Vec("AxisX"));
            AxisY = wp.DirToLocal(b.Vec("AxisY"));
        }
    }

    /// <summary>Base of the objects that change the shape of their father part.</summary>
    public abstract class Boolean : ModelObject
    {
        public ModelObject Father { get; set; }

        internal override bool CanInsert() => Father?.Stored != null;

        internal override void Save(Bag b, Frame wp)
        {
            base.Save(b, wp);
            b.Set("@Father", Father?.Stored?.Id ?? 0);
        }

        internal override void Load(Bag b, Frame wp)
        {
            base.Load(b, wp);
            Father = ModelStore.Instantiate(b.Int("@Father"), wp);
        }
    }

    /// <summary>Cuts its father with a copy of the operative part, which may be deleted afterwards.</summary>
    public class BooleanPart : Boolean
    {
        public enum BooleanTypeEnum { BOOLEAN_CUT }

        public static readonly string BooleanOperativeClassName = "BlOpCl";

        public Part OperativePart { get; set; }

        public BooleanTypeEnum Type { get; set; } = BooleanTypeEnum.BOOLEAN_CUT;

        public bool SetOperativePart(Part part)
        {
            OperativePart = part;
            return part != null;
        }

        internal override bool CanInsert() => base.CanInsert() && OperativePart != null;

        internal override void Save(Bag b, Frame wp)
        {
            base.Save(b, wp);
            if (OperativePart == null) return;
            b.Set("OperativeType", OperativePart.GetType().Name);
            OperativePart.Save(b.Sub("Operative"), wp);
        }

        internal override void Load(Bag b, Frame wp)
        {
            base.Load(b, wp);
            var type = b.Get("OperativeType");
            if (type == null) return;
            OperativePart = (Part)System.Activator.CreateInstance(typeof(Part).Assembly.GetType("Tekla.Structures.Model." + type, true));
            OperativePart.Load(b.Sub("Operative"), wp);
        }
    }

    /// <summary>A boolean of its father part by a plane (the stand-in's common part of Fitting and CutPlane).</summary>
    public abstract class PlaneBoolean : Boolean
    {
        public Plane Plane { get; set; } = new Plane();

        internal override void Save(Bag b, Frame wp)
        {
            base.Save(b, wp);
            Plane.Save(b.Sub("Plane"), wp);
        }

        internal override void Load(Bag b, Frame wp)
        {
            base.Load(b, wp);
            Plane = new Plane();
            Plane.Load(b.Sub("Plane"), wp);
        }
    }

    /// <summary>Fits the nearer end of its father part to the plane (shortening or lengthening it).</summary>
    public class Fitting : PlaneBoolean
    {
    }

    /// <summary>Cuts its father part with a plane.</summary>
    public class CutPlane : PlaneBoolean
    {
    }
}
