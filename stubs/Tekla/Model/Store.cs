// Stand-in for Tekla Structures' Open API (Tekla.Structures.Model): the object store behind Model, kept in the model folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;
using Tekla.Structures.Geometry3d;

namespace Tekla.Structures.Model
{
    /// <summary>A plain 3D vector used inside the stand-in (global coordinates).</summary>
    internal struct V3
    {
        public readonly double X, Y, Z;
        public V3(double x, double y, double z) { X = x; Y = y; Z = z; }
        public static V3 Of(Point p) => p == null ? new V3() : new V3(p.X, p.Y, p.Z);
        public static V3 operator +(V3 a, V3 b) => new V3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static V3 operator -(V3 a, V3 b) => new V3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static V3 operator -(V3 a) => new V3(-a.X, -a.Y, -a.Z);
        public static V3 operator *(V3 a, double d) => new V3(a.X * d, a.Y * d, a.Z * d);
        public double Dot(V3 b) => X * b.X + Y * b.Y + Z * b.Z;
        public V3 Cross(V3 b) => new V3(Y * b.Z - Z * b.Y, Z * b.X - X * b.Z, X * b.Y - Y * b.X);
        public double Length => Math.Sqrt(Dot(this));
        public V3 Unit() { var l = Length; return l < 1e-12 ? this : this * (1 / l); }
        public Point ToPoint() => new Point(X, Y, Z);
        public Vector ToVector() => new Vector(X, Y, Z);
        public override string ToString() => string.Join(" ", new[] { X, Y, Z }.Select(d => d.ToString("R", CultureInfo.InvariantCulture)));
        public static V3 Parse(string s)
        {
            var v = (s ?? "0 0 0").Split(' ').Select(t => double.Parse(t, CultureInfo.InvariantCulture)).ToArray();
            return new V3(v[0], v[1], v[2]);
        }
    }

    /// <summary>An orthonormal frame: a work plane or an object's own axes, given in global coordinates.</summary>
    internal sealed class Frame
    {
        public static readonly Frame Global = new Frame(new V3(), new V3(1, 0, 0), new V3(0, 1, 0));
        public readonly V3 O, X, Y, Z;

        public Frame(V3 origin, V3 axisX, V3 axisY)
        {
            O = origin;
            X = axisX.Unit();
            Z = X.Cross(axisY).Unit();
            Y = Z.Cross(X);
        }

        public static Frame Of(CoordinateSystem cs) => new Frame(V3.Of(cs.Origin), V3.Of(cs.AxisX), V3.Of(cs.AxisY));
        public CoordinateSystem ToCoordinateSystem() => new CoordinateSystem(O.ToPoint(), X.ToVector(), Y.ToVector());
        public V3 ToGlobal(V3 p) => O + X * p.X + Y * p.Y + Z * p.Z;
        public V3 ToGlobal(Point p) => ToGlobal(V3.Of(p));
        public V3 DirToGlobal(V3 d) => X * d.X + Y * d.Y + Z * d.Z;
        public V3 ToLocalV(V3 g) { var d = g - O; return new V3(d.Dot(X), d.Dot(Y), d.Dot(Z)); }
        public Point ToLocal(V3 g) => ToLocalV(g).ToPoint();
        public Vector DirToLocal(V3 d) => new Vector(d.Dot(X), d.Dot(Y), d.Dot(Z));
    }

    /// <summary>A view on an object's stored values (invariant text), optionally under a key prefix.</summary>
    internal sealed class Bag
    {
        private readonly Dictionary<string, string> values;
        private readonly string prefix;

        public Bag(Dictionary<string, string> values = null, string prefix = "")
        {
            this.values = values ?? new Dictionary<string, string>();
            this.prefix = prefix;
        }

        public Bag Sub(string name) => new Bag(values, prefix + name + ".");
        public bool Has(string key) => values.ContainsKey(prefix + key);
        public string Get(string key) => values.TryGetValue(prefix + key, out var v) ? v : null;

        public void Set(string key, string value)
        {
            if (value == null) values.Remove(prefix + key);
            else values[prefix + key] = value;
        }

        public void Set(string key, double v) => Set(key, v.ToString("R", CultureInfo.InvariantCulture));
        public void Set(string key, int v) => Set(key, v.ToString(CultureInfo.InvariantCulture));
        public void Set(string key, V3 v) => Set(key, v.ToString());
        public double Double(string key) => Has(key) ? double.Parse(Get(key), CultureInfo.InvariantCulture) : 0;
        public int Int(string key) => Has(key) ? int.Parse(Get(key), CultureInfo.InvariantCulture) : 0;
        public V3 Vec(string key) => V3.Parse(Get(key));

        /// <summary>The keys under this view that start with the given text, without it.</summary>
        public List<string> Keys(string start) =>
            values.Keys.Where(k => k.StartsWith(prefix + start, StringComparison.Ordinal)).Select(k => k.Substring(prefix.Length + start.Length)).ToList();

        public void SetIds(string key, IEnumerable<int> ids) => Set(key, string.Join(",", ids));

        public List<int> Ids(string key) =>
            (Get(key) ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();
    }

    /// <summary>Stores and reads back the plain public properties (text, numbers, flags, enums) of an object.</summary>
    internal static class Plain
    {
        private static readonly HashSet<Type> Nested = new HashSet<Type> { typeof(Position), typeof(Profile), typeof(Material), typeof(PartNumber) };

        private static IEnumerable<PropertyInfo> Props(Type t) =>
            t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
             .Where(p => p.GetIndexParameters().Length == 0 && p.GetGetMethod() != null && p.GetSetMethod() != null);

        private static bool IsSimple(Type t) => t == typeof(string) || t == typeof(int) || t == typeof(double) || t == typeof(bool) || t.IsEnum;

        public static void Save(Bag b, object o)
        {
            foreach (var p in Props(o.GetType()))
            {
                var v = p.GetValue(o, null);
                if (v is double d) b.Set(p.Name, d);
                else if (IsSimple(p.PropertyType)) b.Set(p.Name, v == null ? null : Convert.ToString(v, CultureInfo.InvariantCulture));
                else if (Nested.Contains(p.PropertyType) && v != null) Save(b.Sub(p.Name), v);
            }
        }

        public static void Load(Bag b, object o)
        {
            foreach (var p in Props(o.GetType()))
            {
                var t = p.PropertyType;
                if (IsSimple(t) && b.Has(p.Name))
                {
                    var s = b.Get(p.Name);
                    p.SetValue(o, t == typeof(string) ? s : t.IsEnum ? Enum.Parse(t, s) : Convert.ChangeType(s, t, CultureInfo.InvariantCulture), null);
                }
                else if (Nested.Contains(t))
                {
                    var v = p.GetValue(o, null) ?? Activator.CreateInstance(t);
                    Load(b.Sub(p.Name), v);
                    p.SetValue(o, v, null);
                }
            }
        }
    }

    /// <summary>One stored model object. Values hold its data in global coordinates; "@" keys hold ids of other objects.</summary>
    [DataContract(Name = "Object", Namespace = "")]
    internal sealed class Rec
    {
        [DataMember(Order = 1)] public int Id;
        [DataMember(Order = 2)] public Guid Guid;
        [DataMember(Order = 3)] public string Type;
        [DataMember(Order = 4)] public int Component;
        [DataMember(Order = 5)] public string Label;
        [DataMember(Order = 6)] public int Phase;
        [DataMember(Order = 7)] public Dictionary<string, string> Values;
        [DataMember(Order = 8)] public Dictionary<string, int> IntProperties;
        [DataMember(Order = 9)] public Dictionary<string, double> DoubleProperties;
        [DataMember(Order = 10)] public Dictionary<string, string> StringProperties;
        [DataMember(Order = 11)] public Dictionary<string, string> DynamicProperties;
        [DataMember(Order = 12)] public int Modified;

        public Rec() { Init(default); }

        [OnDeserialized]
        private void Init(StreamingContext context)
        {
            Values = Values ?? new Dictionary<string, string>();
            IntProperties = IntProperties ?? new Dictionary<string, int>();
            DoubleProperties = DoubleProperties ?? new Dictionary<string, double>();
            StringProperties = StringProperties ?? new Dictionary<string, string>();
            DynamicProperties = DynamicProperties ?? new Dictionary<string, string>();
        }

        public Bag Bag => new Bag(Values);
        public IEnumerable<int> Refs(string key) => Bag.Ids(key);
    }

    [DataContract(Name = "Model", Namespace = "")]
    internal sealed class StoreFile
    {
        [DataMember(Order = 1)] public int NextId;
        [DataMember(Order = 2)] public List<Rec> Objects;
        [DataMember(Order = 3)] public int Stamp;
    }

    /// <summary>The one model of the process: all Model instances share it, as in Tekla.</summary>
    internal static class ModelStore
    {
        public const string FileName = "model.xml";
        private static readonly Dictionary<int, Rec> Objects = new Dictionary<int, Rec>();
        private static readonly Dictionary<Guid, int> ByGuid = new Dictionary<Guid, int>();
        private static int nextId = 1;
        private static string loadedPath;
        private static DateTime loadedStamp;
        private static bool dirty;

        /// <summary>The model's modification stamp: raised by each commit that changes something (ModelHistory).</summary>
        public static int Stamp;
        private static Dictionary<int, string> saved = new Dictionary<int, string>();

        /// <summary>The current work plane.</summary>
        public static Frame Plane = Frame.Global;

        /// <summary>Components whose plug-in is running now (innermost last); new objects become children of the innermost.</summary>
        public static readonly Stack<int> Running = new Stack<int>();

        /// <summary>
        /// The model counts as connected only when the TEKLA_MODEL_PATH environment variable names
        /// an existing folder, and its objects live in model.xml there; Tekla's Open API instead
        /// connects to a running Tekla Structures process and works on that process's model.
        /// </summary>
        public static string ModelPath => Environment.GetEnvironmentVariable("TEKLA_MODEL_PATH");
        public static bool Connected => !string.IsNullOrEmpty(ModelPath) && Directory.Exists(ModelPath);
        private static string FilePath => Path.Combine(ModelPath, FileName);

        /// <summary>Loads the model folder on first use, or again when another program committed and nothing is pending here.</summary>
        public static void Open()
        {
            if (!Connected) return;
            var full = Path.GetFullPath(ModelPath);
            var stamp = File.Exists(FilePath) ? File.GetLastWriteTimeUtc(FilePath) : DateTime.MinValue;
            if (full == loadedPath && (dirty || stamp == loadedStamp)) return;
            Objects.Clear();
            ByGuid.Clear();
            nextId = 1;
            if (File.Exists(FilePath))
            {
                using (var reader = XmlReader.Create(FilePath))
                {
                    var file = (StoreFile)new DataContractSerializer(typeof(StoreFile)).ReadObject(reader);
                    nextId = file.NextId;
                    Stamp = file.Stamp;
                    foreach (var r in file.Objects ?? new List<Rec>()) Index(r);
                }
            }
            else Stamp = 0;
            saved = Objects.Values.ToDictionary(r => r.Id, Text);
            loadedPath = full;
            loadedStamp = stamp;
            dirty = false;
        }

        /// <summary>
        /// Commit writes every stored object to model.xml through a temporary file, then replaces
        /// the old file. Tekla's CommitChanges instead sends the pending changes to the running
        /// Tekla Structures process. Here the result is false only when no model folder is
        /// connected.
        /// </summary>
        public static bool Commit()
        {
            if (!Connected) return false;
            var changed = Objects.Values.Where(r => !saved.TryGetValue(r.Id, out var t) || t != Text(r)).ToList();
            if (changed.Count > 0 || saved.Keys.Any(id => !Objects.ContainsKey(id))) Stamp++;
            foreach (var r in changed) r.Modified = Stamp;
            saved = Objects.Values.ToDictionary(r => r.Id, Text);
            var file = new StoreFile { NextId = nextId, Objects = Objects.Values.OrderBy(r => r.Id).ToList(), Stamp = Stamp };
            var temp = FilePath + ".tmp";
            using (var writer = XmlWriter.Create(temp, new XmlWriterSettings { Indent = true }))
                new DataContractSerializer(typeof(StoreFile)).WriteObject(writer, file);
            if (File.Exists(FilePath)) File.Replace(temp, FilePath, null);
            else File.Move(temp, FilePath);
            loadedPath = Path.GetFullPath(ModelPath);
            loadedStamp = File.GetLastWriteTimeUtc(FilePath);
            dirty = false;
            return true;
        }

        /// <summary>A record as saved, to see at commit which records changed.</summary>
        private static string Text(Rec r)
        {
            var text = new System.Text.StringBuilder();
            using (var writer = XmlWriter.Create(text)) new DataContractSerializer(typeof(Rec)).WriteObject(writer, r);
            return text.ToString();
        }

        private static void Index(Rec r)
        {
            Objects[r.Id] = r;
            ByGuid[r.Guid] = r.Id;
        }

        public static void Touch() => dirty = true;

        public static Rec Create(string type)
        {
            var r = new Rec { Id = nextId++, Guid = Guid.NewGuid(), Type = type, Phase = 1 };
            if (Running.Count > 0) r.Component = Running.Peek();
            Index(r);
            Touch();
            return r;
        }

        public static Rec Get(int id) => Objects.TryGetValue(id, out var r) ? r : null;

        public static Rec Find(Identifier id)
        {
            if (id == null) return null;
            if (id.ID != 0) return Get(id.ID);
            return id.GUID != Guid.Empty && ByGuid.TryGetValue(id.GUID, out var n) ? Get(n) : null;
        }

        public static Rec Find(Guid guid) => ByGuid.TryGetValue(guid, out var n) ? Get(n) : null;

        public static IEnumerable<Rec> All => Objects.Values.OrderBy(r => r.Id).ToList();

        private static readonly string[] HardRefs = { "@Father", "@Main", "@Secondary", "@BoltTo", "@Bolted", "@Primary" };
        private static readonly string[] SoftRefs = { "@Others", "@Secondaries" };

        /// <summary>Deletes an object with its component children, its cuts, and the welds and bolts that need it.</summary>
        public static void Delete(int id)
        {
            var r = Get(id);
            if (r == null) return;
            Objects.Remove(id);
            ByGuid.Remove(r.Guid);
            Touch();
            foreach (var o in All)
            {
                if (!Objects.ContainsKey(o.Id)) continue;
                if (o.Component == id || HardRefs.Any(k => o.Refs(k).Contains(id))) Delete(o.Id);
                else foreach (var k in SoftRefs.Where(k => o.Refs(k).Contains(id))) o.Bag.SetIds(k, o.Refs(k).Where(n => n != id));
            }
        }

        /// <summary>Creates a stand-in object of the stored type, read in the given frame (null: the current work plane).</summary>
        public static ModelObject Instantiate(Rec r, Frame frame = null)
        {
            if (r == null) return null;
            var o = (ModelObject)Activator.CreateInstance(typeof(ModelObject).Assembly.GetType("Tekla.Structures.Model." + r.Type, true));
            o.Read(r, frame ?? Plane);
            return o;
        }

        public static ModelObject Instantiate(int id, Frame frame = null) => Instantiate(Get(id), frame);

        /// <summary>A data file shipped beside this assembly (profiles, materials).</summary>
        public static string DataFile(string name) => Path.Combine(Path.GetDirectoryName(new Uri(typeof(ModelStore).Assembly.CodeBase).LocalPath) ?? ".", name);
    }

    /// <summary>Dimensions of a profile (mm) from profiles.csv, or parsed from a plate profile string.</summary>
    internal sealed class ProfileData
    {
        public string Type;
        public double Height, Width, WebThickness, FlangeThickness, RoundingRadius, FlangeSlopeRatio, PlateThickness;
        private static Dictionary<string, ProfileData> table;

        private static double Num(string s) => double.Parse(s.Replace(',', '.'), CultureInfo.InvariantCulture);

        public static ProfileData Get(string profile)
        {
            profile = (profile ?? "").Trim().ToUpperInvariant();
            var plate = System.Text.RegularExpressions.Regex.Match(profile, @"^(PL|BL)\s*(\d+(?:[.,]\d+)?)\s*(?:[*X]\s*(\d+(?:[.,]\d+)?))?$");
            if (plate.Success)
            {
                // a parametric profile gives its height first, then its width (PL t X w on a beam: t high, w wide)
                double a = Num(plate.Groups[2].Value), b = plate.Groups[3].Success ? Num(plate.Groups[3].Value) : a;
                double t = Math.Min(a, b);
                return new ProfileData { Type = "B", Height = a, Width = b, WebThickness = t, FlangeThickness = t, PlateThickness = t };
            }
            if (table == null)
            {
                var t = new Dictionary<string, ProfileData>();
                // Profile dimensions come only from profiles.csv, which sits beside this assembly,
                // plus the PL/BL plate strings parsed above. A name missing from that file gives
                // null, whereas Tekla looks profiles up in its own profile catalog.
                foreach (var line in File.ReadAllLines(ModelStore.DataFile("profiles.csv")).Where(l => l.Trim().Length > 0 && !l.StartsWith("#") && !l.StartsWith("Name;")))
                {
                    var c = line.Split(';').Select(s => s.Trim()).ToArray();
                    t[c[0].ToUpperInvariant()] = new ProfileData
                    {
                        Type = c[1], Height = Num(c[2]), Width = Num(c[3]), WebThickness = Num(c[4]), FlangeThickness = Num(c[5]),
                        RoundingRadius = Num(c[6]), FlangeSlopeRatio = Num(c[7]), PlateThickness = Num(c[8]),
                    };
                }
                table = t;
            }
            return table.TryGetValue(profile, out var p) ? p : null;
        }

        /// <summary>True for a parametric (plate) profile string, which is not in the library table.</summary>
        public static bool IsParametric(string profile) =>
            System.Text.RegularExpressions.Regex.IsMatch((profile ?? "").Trim().ToUpperInvariant(), @"^(PL|BL)\s*\d");

        /// <summary>The value of a PROFILE.* report property, or null.</summary>
        public object Report(string name)
        {
            switch (name)
            {
                case "PROFILE.HEIGHT": return Height;
                case "PROFILE.WIDTH": return Width;
                case "PROFILE.WEB_THICKNESS": return WebThickness;
                case "PROFILE.FLANGE_THICKNESS":
                case "PROFILE.FLANGE_THICKNESS_1":
                case "PROFILE.FLANGE_THICKNESS_2": return FlangeThickness;
                case "PROFILE.ROUNDING_RADIUS_1": return RoundingRadius;
                case "PROFILE.FLANGE_SLOPE_RATIO": return FlangeSlopeRatio;
                case "PROFILE.PLATE_THICKNESS": return PlateThickness;
                case "PROFILE_TYPE": return Type;
                default: return null;
            }
        }
    }

    /// <summary>Convex solids given as half-spaces n·p ≤ d; their corners are found by intersecting every three planes.</summary>
    internal static class Convex
    {
        public struct HalfSpace
        {
            public V3 N;
            public double D;
            public HalfSpace(V3 n, V3 through) { N = n; D = n.Dot(through); }
        }

        public static List<V3> Corners(IList<HalfSpace> hs)
        {
            var result = new List<V3>();
            for (int i = 0; i < hs.Count; i++)
                for (int j = i + 1; j < hs.Count; j++)
                    for (int k = j + 1; k < hs.Count; k++)
                    {
                        V3 a = hs[i].N, b = hs[j].N, c = hs[k].N;
                        var det = a.Dot(b.Cross(c));
                        if (Math.Abs(det) < 1e-9) continue;
                        var p = (b.Cross(c) * hs[i].D + c.Cross(a) * hs[j].D + a.Cross(b) * hs[k].D) * (1 / det);
                        if (hs.All(h => h.N.Dot(p) <= h.D + 1e-6 * Math.Max(1, Math.Abs(h.D)))) result.Add(p);
                    }
            return result;
        }
    }
}
