// Stand-in for Tekla Structures' Open API (Tekla.Structures.Model): components, and the hosting of their plug-ins.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Tekla.Structures.Plugins;

namespace Tekla.Structures.Model
{
    /// <summary>A component: a named plug-in with attributes, whose objects are its children.</summary>
    public abstract class BaseComponent : ModelObject
    {
        private Dictionary<string, object> attributes = new Dictionary<string, object>();

        public string Name { get; set; } = string.Empty;

        public int Number { get; set; }

        internal IDictionary<string, object> Attributes => attributes;

        public bool SetAttribute(string name, string value)
        {
            attributes[name] = value ?? string.Empty;
            return true;
        }

        public bool SetAttribute(string name, int value)
        {
            attributes[name] = value;
            return true;
        }

        public bool SetAttribute(string name, double value)
        {
            attributes[name] = value;
            return true;
        }

        private bool GetAttribute<T>(string name, ref T value)
        {
            if (!attributes.TryGetValue(name, out var v) || !(v is T t)) return false;
            value = t;
            return true;
        }

        public bool GetAttribute(string name, ref string value) => GetAttribute<string>(name, ref value);

        public bool GetAttribute(string name, ref int value) => GetAttribute<int>(name, ref value);

        public bool GetAttribute(string name, ref double value) => GetAttribute<double>(name, ref value);

        /// <summary>Sets the attributes saved in the file attributes/&lt;file&gt;.&lt;Name&gt; of the model folder (name=value lines); false when there is none.</summary>
        public bool LoadAttributesFromFile(string file)
        {
            var path = ModelStore.Connected ? Path.Combine(ModelStore.ModelPath, "attributes", file + "." + Name) : null;
            if (path == null || !File.Exists(path)) return false;
            foreach (var line in File.ReadAllLines(path).Where(l => l.Contains("=")))
                attributes[line.Substring(0, line.IndexOf('=')).Trim()] = line.Substring(line.IndexOf('=') + 1).Trim();
            return true;
        }

        internal override void Save(Bag b, Frame wp)
        {
            base.Save(b, wp);
            var a = b.Sub("Attribute");
            foreach (var p in attributes)
                a.Set(p.Key, p.Value is int i ? "i:" + i.ToString(CultureInfo.InvariantCulture) : p.Value is double d ? "d:" + d.ToString("R", CultureInfo.InvariantCulture) : "s:" + p.Value);
        }

        internal override void Load(Bag b, Frame wp)
        {
            base.Load(b, wp);
            attributes = new Dictionary<string, object>();
            foreach (var key in b.Keys("Attribute."))
            {
                var text = b.Get("Attribute." + key);
                var v = text.Substring(2);
                attributes[key] = text[0] == 'i' ? int.Parse(v, CultureInfo.InvariantCulture)
                    : text[0] == 'd' ? double.Parse(v, CultureInfo.InvariantCulture) : (object)v;
            }
        }
    }

    /// <summary>
    /// A connection component. Insert and Modify run the plug-in named Name from the folder TEKLA_PLUGIN_PATH:
    /// objects inserted while it runs become the component's children (removed again before a Modify re-runs it),
    /// and Status follows Run's result.
    /// </summary>
    public class Connection : BaseComponent
    {
        private ModelObject primary;
        private ArrayList secondaries = new ArrayList();

        public int Class { get; set; }

        public ConnectionStatusEnum Status { get; private set; } = ConnectionStatusEnum.STATUS_UNKNOWN;

        public bool SetPrimaryObject(ModelObject part)
        {
            primary = part;
            return part?.Stored != null;
        }

        public bool SetSecondaryObjects(ArrayList parts)
        {
            secondaries = new ArrayList(parts ?? new ArrayList());
            return secondaries.Cast<ModelObject>().All(p => p?.Stored != null);
        }

        public ModelObject GetPrimaryObject() => primary?.Stored == null ? null : ModelStore.Instantiate(primary.Stored);

        public ArrayList GetSecondaryObjects() =>
            new ArrayList(secondaries.Cast<ModelObject>().Where(s => s?.Stored != null).Select(s => ModelStore.Instantiate(s.Stored)).ToList());

        /// <summary>A plug-in from the plug-in folder, or a system component (a positive Number), which Tekla itself runs.</summary>
        internal override bool CanInsert() => !string.IsNullOrEmpty(Name) && primary?.Stored != null && (Number > 0 || PluginHost.Find(Name) != null);

        internal override void Save(Bag b, Frame wp)
        {
            base.Save(b, wp);
            b.Set("Status", Status.ToString());
            b.Set("@Primary", primary?.Stored?.Id ?? 0);
            b.SetIds("@Secondaries", secondaries.Cast<ModelObject>().Select(s => s?.Stored?.Id ?? 0).Where(id => id != 0));
        }

        internal override void Load(Bag b, Frame wp)
        {
            base.Load(b, wp);
            Status = b.Has("Status") ? (ConnectionStatusEnum)Enum.Parse(typeof(ConnectionStatusEnum), b.Get("Status")) : ConnectionStatusEnum.STATUS_UNKNOWN;
            primary = ModelStore.Instantiate(b.Int("@Primary"), wp);
            secondaries = new ArrayList(b.Ids("@Secondaries").Select(id => ModelStore.Instantiate(id, wp)).Where(o => o != null).ToList());
        }

        /// <summary>Stores the component (true even when its plug-in fails, as Tekla keeps a failed component) and runs it.</summary>
        public override bool Insert()
        {
            Status = ConnectionStatusEnum.STATUS_UNKNOWN;
            if (!base.Insert()) return false;
            if (Number > 0) SetStatus(ConnectionStatusEnum.STATUS_OK);
            else PluginHost.Run(this);
            return true;
        }

        /// <summary>Stores the changes and runs the plug-in again in place of the old children.</summary>
        public override bool Modify()
        {
            var r = Stored;
            if (r == null || r.Type != nameof(Connection) || !CanInsert()) return false;
            Write(r);
            if (Number <= 0) PluginHost.Run(this);
            return true;
        }

        internal void SetStatus(ConnectionStatusEnum status)
        {
            Status = status;
            var r = Stored;
            if (r == null) return;
            r.Bag.Set("Status", status.ToString());
            ModelStore.Touch();
        }

        public bool SetSecondaryObject(ModelObject part) => SetSecondaryObjects(new ArrayList { part });

        internal override object Report(string name)
        {
            if (name == "PRIMARY.GUID") return primary?.Stored == null ? null : "ID" + primary.Stored.Guid.ToString().ToUpperInvariant();
            return base.Report(name);
        }

        /// <summary>The component's coordinate system (the plane its plug-in runs in), in the current work plane.</summary>
        public override Geometry3d.CoordinateSystem GetCoordinateSystem()
        {
            var wp = ModelStore.Plane;
            ModelStore.Plane = Frame.Global;
            try
            {
                var f = PluginHost.ComponentFrame(this);
                return new Geometry3d.CoordinateSystem(wp.ToLocal(f.O), wp.DirToLocal(f.X), wp.DirToLocal(f.Y));
            }
            finally
            {
                ModelStore.Plane = wp;
            }
        }
    }

    /// <summary>Finds plug-ins in the folder TEKLA_PLUGIN_PATH and runs them for their components.</summary>
    internal static class PluginHost
    {
        private static readonly Dictionary<string, System.Reflection.Assembly> Loaded = new Dictionary<string, System.Reflection.Assembly>(StringComparer.OrdinalIgnoreCase);
        private static readonly Queue<int> Deferred = new Queue<int>();
        private static readonly HashSet<int> Done = new HashSet<int>();

        static PluginHost()
        {
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
            {
                var name = new AssemblyName(e.Name).Name;
                var loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name);
                if (loaded != null) return loaded;
                var file = Files(name + ".dll").FirstOrDefault();
                return file == null ? null : System.Reflection.Assembly.LoadFrom(file);
            };
        }

        /// <summary>The files of the plug-in folders (TEKLA_PLUGIN_PATH, folders separated by the path separator) and their subfolders.</summary>
        private static IEnumerable<string> Files(string pattern) =>
            (Environment.GetEnvironmentVariable("TEKLA_PLUGIN_PATH") ?? "").Split(Path.PathSeparator).Where(f => f.Length > 0 && Directory.Exists(f))
                .SelectMany(f => Directory.GetFiles(f, pattern, SearchOption.AllDirectories));

        /// <summary>The class marked [Plugin(name)] among the plug-in folder's assemblies, or null.</summary>
        public static Type Find(string name)
        {
            foreach (var file in Files("*.dll"))
            {
                if (Path.GetFileNameWithoutExtension(file) == typeof(PluginHost).Assembly.GetName().Name) continue;
                if (!Loaded.TryGetValue(file, out var assembly))
                {
                    // an assembly of that name already loaded, else the file's bytes: Mono keeps a file's bindings for every
                    // application domain, so a LoadFrom could bind the plug-in to a copy of the stand-in another domain loaded
                    var named = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == Path.GetFileNameWithoutExtension(file));
                    try { assembly = named ?? System.Reflection.Assembly.Load(File.ReadAllBytes(file)); }
                    catch (BadImageFormatException) { assembly = null; }
                    Loaded[file] = assembly;
                }
                if (assembly == null) continue;
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(t => t != null).ToArray(); }
                var found = types.FirstOrDefault(t => t.GetCustomAttributes(typeof(PluginAttribute), false).Cast<PluginAttribute>().Any(a => a.Name == name));
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>
        /// Runs the component's plug-in now or, when called from inside a running plug-in, after that one ends;
        /// a component runs at most once for one outside Insert/Modify (so components modifying each other stop).
        /// </summary>
        public static void Run(Connection connection)
        {
            var id = connection.Identifier.ID;
            if (ModelStore.Running.Count > 0)
            {
                if (!ModelStore.Running.Contains(id) && !Done.Contains(id) && !Deferred.Contains(id)) Deferred.Enqueue(id);
                return;
            }
            Done.Clear();
            RunNow(connection);
            while (Deferred.Count > 0)
                if (ModelStore.Instantiate(Deferred.Dequeue(), Frame.Global) is Connection next) RunNow(next);
        }

        /// <summary>Removes the component's old children and runs its plug-in.</summary>
        private static void RunNow(Connection connection)
        {
            Done.Add(connection.Identifier.ID);
            foreach (var child in ModelStore.All.Where(o => o.Component == connection.Identifier.ID)) ModelStore.Delete(child.Id);
            var ok = false;
            var plane = ModelStore.Plane;
            ModelStore.Plane = Frame.Global;
            ModelStore.Running.Push(connection.Identifier.ID);
            try
            {
                var type = Find(connection.Name);
                ModelStore.Plane = ComponentFrame((Connection)ModelStore.Instantiate(connection.Stored, Frame.Global));
                var ctor = type.GetConstructors().First(c => c.GetParameters().Length == 1);
                var data = Activator.CreateInstance(ctor.GetParameters()[0].ParameterType);
                Fill(data, connection.Attributes);
                var plugin = ctor.Invoke(new[] { data });
                if (plugin is ConnectionBase cb)
                {
                    var stored = (Connection)ModelStore.Instantiate(connection.Stored, Frame.Global);
                    cb.Identifier = new Identifier(connection.Identifier.ID) { GUID = connection.Identifier.GUID };
                    cb.Primary = stored.GetPrimaryObject()?.Identifier;
                    cb.Secondaries = new ArrayList(stored.GetSecondaryObjects().Cast<ModelObject>().Select(o => o.Identifier).ToList());
                    ok = cb.Run();
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Component {0} ({1}) failed: {2}", connection.Name, connection.Identifier.ID, (ex as TargetInvocationException)?.InnerException ?? ex);
            }
            finally
            {
                ModelStore.Running.Pop();
                ModelStore.Plane = plane;
            }
            connection.SetStatus(ok ? ConnectionStatusEnum.STATUS_OK : ConnectionStatusEnum.STATUS_ERROR);
        }

        /// <summary>
        /// The component's coordinate system, the work plane Tekla runs a connection plug-in in (PositionType
        /// COLLISION_PLANE, AutoDirectionType AUTODIR_GLOBAL_Z): Y up (global Z), X level, in the plan direction of the
        /// secondary away from the primary, Z across; the origin on the secondary's centre line where it meets the
        /// primary's face (the primary's extent along X). A vertical secondary takes X along itself and its own Y.
        /// Without a secondary: the global plane.
        /// </summary>
        internal static Frame ComponentFrame(Connection connection)
        {
            var main = connection.GetPrimaryObject() as Part;
            var secondary = connection.GetSecondaryObjects().OfType<Part>().FirstOrDefault();
            if (main == null || secondary == null) return Frame.Global;
            var mainLine = main.CenterLine(false);
            var line = secondary.CenterLine(false);
            V3 Nearest(V3 p)
            {
                var d = mainLine[mainLine.Count - 1] - mainLine[0];
                var t = d.Dot(d) < 1e-12 ? 0 : (p - mainLine[0]).Dot(d) / d.Dot(d);
                return mainLine[0] + d * t;
            }
            V3 near = line[0], far = line[line.Count - 1];
            if ((far - Nearest(far)).Length < (near - Nearest(near)).Length) { var n = near; near = far; far = n; }
            V3 along = (far - near).Unit(), x = new V3(along.X, along.Y, 0), y = new V3(0, 0, 1);
            if (along.Length < 0.5) return Frame.Global;
            if (x.Length < 1e-6)
            {
                x = along;
                y = V3.Of(secondary.GetCoordinateSystem().AxisY);
            }
            x = x.Unit();
            var origin = near + along * (main.Corners().Max(c => (c - near).Dot(x)) / along.Dot(x));
            return new Frame(origin, x, y);
        }

        /// <summary>Fills each [StructuresField("x")] field from attribute "x"; unset ones get Tekla's empty values ("", int.MinValue).</summary>
        private static void Fill(object data, IDictionary<string, object> attributes)
        {
            foreach (var field in data.GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                var mark = field.GetCustomAttributes(typeof(StructuresFieldAttribute), false).Cast<StructuresFieldAttribute>().FirstOrDefault();
                if (mark == null) continue;
                var t = field.FieldType;
                object value;
                if (attributes.TryGetValue(mark.AttributeName, out var v) && v != null)
                    value = t == typeof(string) ? Convert.ToString(v, CultureInfo.InvariantCulture) : Convert.ChangeType(v, t, CultureInfo.InvariantCulture);
                else
                    value = t == typeof(string) ? string.Empty : t == typeof(int) ? int.MinValue : t == typeof(double) ? (object)(double)int.MinValue : null;
                if (value != null) field.SetValue(data, value);
            }
        }
    }

    /// <summary>A seam: a component joining parts along a line (none are made here; the type is tested for).</summary>
    public class Seam : Connection
    {
    }
}
