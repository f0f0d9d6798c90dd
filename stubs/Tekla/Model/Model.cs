// Stand-in for Tekla Structures' Open API (Tekla.Structures.Model): the model, work planes and the model object base.
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Tekla.Structures.Geometry3d;

namespace Tekla.Structures.Model
{
    /// <summary>The model in the folder named by TEKLA_MODEL_PATH; every instance shares one store.</summary>
    public class Model
    {
        private readonly WorkPlaneHandler workPlaneHandler = new WorkPlaneHandler();

        public Model() { ModelStore.Open(); }

        public bool GetConnectionStatus() => ModelStore.Connected;

        public WorkPlaneHandler GetWorkPlaneHandler() => workPlaneHandler;

        public bool CommitChanges(string comment) => ModelStore.Commit();

        public ModelObject SelectModelObject(Identifier id) => ModelStore.Instantiate(ModelStore.Find(id));

        public Identifier GetIdentifierByGUID(string guid)
        {
            var text = (guid ?? "").Trim();
            if (text.StartsWith("ID", StringComparison.OrdinalIgnoreCase)) text = text.Substring(2);
            var r = Guid.TryParse(text, out var g) ? ModelStore.Find(g) : null;
            return r == null ? new Identifier() : new Identifier(r.Id) { GUID = r.Guid };
        }

        public string GetGUIDByIdentifier(Identifier id) => ModelStore.Find(id)?.Guid.ToString() ?? string.Empty;

        public ModelInfo GetInfo() => new ModelInfo { ModelPath = ModelStore.ModelPath, ModelName = Path.GetFileName(ModelStore.ModelPath) };

        public ModelObjectSelector GetModelObjectSelector() => new ModelObjectSelector();

        public ProjectInfo GetProjectInfo() => new ProjectInfo();
    }

    public class ModelInfo
    {
        public string ModelPath { get; set; }

        public string ModelName { get; set; }

        public double NorthDirection { get; set; }
    }

    public class WorkPlaneHandler
    {
        public TransformationPlane GetCurrentTransformationPlane() => new TransformationPlane(ModelStore.Plane);

        public bool SetCurrentTransformationPlane(TransformationPlane plane)
        {
            if (plane == null) return false;
            ModelStore.Plane = plane.Frame;
            return true;
        }
    }

    /// <summary>
    /// A work plane: a coordinate system held in global coordinates. The empty one is the global plane; a coordinate
    /// system or origin and axes are given in the current work plane (as read there, e.g. a part's GetCoordinateSystem()).
    /// </summary>
    public class TransformationPlane
    {
        internal readonly Frame Frame;

        public TransformationPlane() : this(Frame.Global) { }

        public TransformationPlane(CoordinateSystem coordinateSystem) : this(coordinateSystem.Origin, coordinateSystem.AxisX, coordinateSystem.AxisY) { }

        public TransformationPlane(Point origin, Vector xAxis, Vector yAxis)
            : this(new Frame(ModelStore.Plane.ToGlobal(origin), ModelStore.Plane.DirToGlobal(V3.Of(xAxis)), ModelStore.Plane.DirToGlobal(V3.Of(yAxis)))) { }

        internal TransformationPlane(Frame frame) { Frame = frame; }

        public Matrix TransformationMatrixToGlobal => MatrixFactory.FromCoordinateSystem(Frame.ToCoordinateSystem());

        public Matrix TransformationMatrixToLocal => MatrixFactory.ToCoordinateSystem(Frame.ToCoordinateSystem());
    }

    public class Phase
    {
        public int PhaseNumber { get; set; }

        public Phase() { }

        public Phase(int phaseNumber) { PhaseNumber = phaseNumber; }
    }

    /// <summary>Base of everything stored in the model. Coordinates are read and written in the current work plane.</summary>
    public abstract class ModelObject : Object
    {
        private readonly Rec pending = new Rec();

        /// <summary>The stored record of this object, or null when it is not in the model.</summary>
        internal Rec Stored => ModelStore.Find(Identifier);

        /// <summary>The model ID of this object, or 0 when it is not in the model.</summary>
        internal int StoredId => Stored?.Id ?? 0;

        /// <summary>The record that user properties, phase and label go to: the stored one, or a pending one until Insert.</summary>
        private Rec Target => Stored ?? pending;

        internal virtual bool CanInsert() => true;

        internal virtual void Save(Bag b, Frame wp) => Plain.Save(b, this);

        internal virtual void Load(Bag b, Frame wp) => Plain.Load(b, this);

        internal void Write(Rec r)
        {
            r.Values.Clear();
            Save(r.Bag, ModelStore.Plane);
            ModelStore.Touch();
        }

        internal void Read(Rec r, Frame frame)
        {
            Identifier = new Identifier(r.Id) { GUID = r.Guid };
            Load(r.Bag, frame);
        }

        /// <summary>This object as stored, read in the given frame (or this object itself, taken as given in the current plane).</summary>
        internal ModelObject InFrame(Frame frame)
        {
            var r = Stored;
            if (r != null && r.Type == GetType().Name) return ModelStore.Instantiate(r, frame);
            var bag = new Bag();
            Save(bag, ModelStore.Plane);
            var copy = (ModelObject)Activator.CreateInstance(GetType());
            copy.Load(bag, frame);
            copy.Identifier = Identifier;
            return copy;
        }

        public virtual bool Insert()
        {
            if (!CanInsert()) return false;
            var r = ModelStore.Create(GetType().Name);
            Identifier = new Identifier(r.Id) { GUID = r.Guid };
            Write(r);
            r.Label = pending.Label;
            r.Phase = pending.Phase == 0 ? 1 : pending.Phase;
            foreach (var p in pending.IntProperties) r.IntProperties[p.Key] = p.Value;
            foreach (var p in pending.DoubleProperties) r.DoubleProperties[p.Key] = p.Value;
            foreach (var p in pending.StringProperties) r.StringProperties[p.Key] = p.Value;
            foreach (var p in pending.DynamicProperties) r.DynamicProperties[p.Key] = p.Value;
            return true;
        }

        public virtual bool Select()
        {
            var r = Stored;
            if (r == null || r.Type != GetType().Name) return false;
            Read(r, ModelStore.Plane);
            return true;
        }

        public virtual bool Modify()
        {
            var r = Stored;
            if (r == null || r.Type != GetType().Name || !CanInsert()) return false;
            Write(r);
            return true;
        }

        public virtual bool Delete()
        {
            var r = Stored;
            if (r == null) return false;
            ModelStore.Delete(r.Id);
            return true;
        }

        public virtual CoordinateSystem GetCoordinateSystem() => new CoordinateSystem();

        public ModelObjectEnumerator GetChildren() =>
            new ModelObjectEnumerator(Stored == null ? new List<Rec>() : ModelStore.All.Where(o => o.Component == Stored.Id));

        public ModelObject GetFatherComponent()
        {
            var r = Stored;
            return r == null || r.Component == 0 ? null : ModelStore.Instantiate(r.Component);
        }

        public bool SetLabel(string label)
        {
            Target.Label = label;
            ModelStore.Touch();
            return true;
        }

        public bool GetPhase(out Phase phase)
        {
            phase = new Phase(Target.Phase == 0 ? 1 : Target.Phase);
            return true;
        }

        public bool SetPhase(Phase phase)
        {
            if (phase == null) return false;
            Target.Phase = phase.PhaseNumber;
            ModelStore.Touch();
            return true;
        }

        private static bool Get<T>(Dictionary<string, T> d, string name, ref T value)
        {
            if (!d.TryGetValue(name, out var v)) return false;
            value = v;
            return true;
        }

        private bool Set<T>(Func<Rec, Dictionary<string, T>> pick, string name, T value)
        {
            var r = Target;
            r.IntProperties.Remove(name);
            r.DoubleProperties.Remove(name);
            r.StringProperties.Remove(name);
            // as in Tekla, an empty text, int.MinValue or (double)int.MinValue empties the property
            if (!(value is string s && s.Length == 0 || value is int i && i == int.MinValue || value is double d && d == int.MinValue))
                pick(r)[name] = value;
            ModelStore.Touch();
            return true;
        }

        public bool GetUserProperty(string name, ref int value) => Get(Target.IntProperties, name, ref value);

        public bool GetUserProperty(string name, ref double value) => Get(Target.DoubleProperties, name, ref value);

        /// <summary>A text user property; on a component, its attribute of that name when it has no such property.</summary>
        public bool GetUserProperty(string name, ref string value) =>
            Get(Target.StringProperties, name, ref value) || this is BaseComponent component && component.GetAttribute(name, ref value);

        public bool SetUserProperty(string name, int value) => Set(r => r.IntProperties, name, value);

        public bool SetUserProperty(string name, double value) => Set(r => r.DoubleProperties, name, value);

        public bool SetUserProperty(string name, string value) => Set(r => r.StringProperties, name, value ?? string.Empty);

        public bool GetDynamicStringProperty(string name, ref string value) => Get(Target.DynamicProperties, name, ref value);

        public bool SetDynamicStringProperty(string name, string value)
        {
            Target.DynamicProperties[name] = value ?? string.Empty;
            ModelStore.Touch();
            return true;
        }

        /// <summary>A report property computed from the object: an int, double or string, or null when unknown.</summary>
        internal virtual object Report(string name) => null;

        public bool GetReportProperty(string name, ref int value)
        {
            if (!(Report(name) is int v)) return false;
            value = v;
            return true;
        }

        public bool GetReportProperty(string name, ref double value)
        {
            var v = Report(name);
            if (!(v is double || v is int)) return false;
            value = Convert.ToDouble(v);
            return true;
        }

        public bool GetReportProperty(string name, ref string value)
        {
            if (!(Report(name) is string v)) return false;
            value = v;
            return true;
        }

        /// <summary>Two objects are equal when they are the same model object (same identifier); an object not in the model equals only itself.</summary>
        public override bool Equals(object obj) =>
            obj is ModelObject other && (ReferenceEquals(this, other) || (Identifier.ID != 0 || Identifier.GUID != Guid.Empty) && Identifier.Equals(other.Identifier));

        public override int GetHashCode() => Identifier.ID != 0 ? Identifier.ID : System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);

        /// <summary>0 when the other is the same model object, else the order of their IDs.</summary>
        public int CompareTo(object obj) => obj is ModelObject other ? Identifier.ID.CompareTo(other.Identifier.ID) : 1;

        public bool GetStringUserProperties(ref Hashtable values) => Fill(Target.StringProperties, values);

        public bool GetIntegerUserProperties(ref Hashtable values) => Fill(Target.IntProperties, values);

        public bool GetDoubleUserProperties(ref Hashtable values) => Fill(Target.DoubleProperties, values);

        private static bool Fill<T>(Dictionary<string, T> from, Hashtable values)
        {
            foreach (var p in from) values[p.Key] = p.Value;
            return true;
        }
    }

    /// <summary>A control point of the model.</summary>
    public class ControlPoint : ModelObject
    {
    }

    /// <summary>Enumerates model objects, each read in the work plane current when it is reached.</summary>
    public class ModelObjectEnumerator : IEnumerator, IEnumerable
    {
        private readonly List<int> ids;
        private int index = -1;

        internal ModelObjectEnumerator(IEnumerable<Rec> records) { ids = records.Select(r => r.Id).ToList(); }

        public ModelObject Current { get; private set; }

        object IEnumerator.Current => Current;

        public bool MoveNext()
        {
            while (++index < ids.Count)
            {
                Current = ModelStore.Instantiate(ids[index]);
                if (Current != null) return true;
            }
            Current = null;
            return false;
        }

        public void Reset()
        {
            index = -1;
            Current = null;
        }


        public IEnumerator GetEnumerator() => this;
    }

    /// <summary>Selects model objects from the whole model.</summary>
    public class ModelObjectSelector
    {
        /// <summary>Every object of the given types (a type also takes its subclasses), in ID order.</summary>
        public ModelObjectEnumerator GetAllObjectsWithType(Type[] types) =>
            new ModelObjectEnumerator(ModelStore.All.Where(r =>
            {
                var t = typeof(ModelObject).Assembly.GetType("Tekla.Structures.Model." + r.Type);
                return t != null && types.Any(wanted => wanted.IsAssignableFrom(t));
            }));
    }

    /// <summary>Base of every Open API object that has an identifier.</summary>
    public abstract class Object
    {
        public Identifier Identifier { get; set; } = new Identifier();
    }

    /// <summary>The project properties: one record of the model, holding the project's user properties.</summary>
    public class ProjectInfo : ModelObject
    {
        public ProjectInfo()
        {
            var r = ModelStore.All.FirstOrDefault(o => o.Type == nameof(ProjectInfo)) ?? ModelStore.Create(nameof(ProjectInfo));
            Identifier = new Identifier(r.Id) { GUID = r.Guid };
        }
    }
}
