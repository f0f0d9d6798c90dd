// Stand-in for WMI (System.Management), which Mono does not implement: the Win32_Process queries the Velnoto
// programs send ("SELECT <properties> FROM Win32_Process [WHERE <property> = <value>]"), answered from /proc.
// Properties: ProcessId and ParentProcessId (uint), Name (the process name with ".exe", as Windows gives it).
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementBaseObject
    {
        private readonly Dictionary<string, object> properties;

        internal ManagementBaseObject(Dictionary<string, object> properties) { this.properties = properties; }

        public object this[string propertyName] =>
            properties.TryGetValue(propertyName, out var v) ? v : throw new ManagementException("Not found: " + propertyName);
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(Dictionary<string, object> properties) : base(properties) { }
    }

    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message) { }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects) { this.objects = objects; }

        public int Count => objects.Count;

        public ManagementObjectEnumerator GetEnumerator() => new ManagementObjectEnumerator(objects);

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public class ManagementObjectEnumerator : IEnumerator
        {
            private readonly List<ManagementObject> objects;
            private int index = -1;

            internal ManagementObjectEnumerator(List<ManagementObject> objects) { this.objects = objects; }

            public ManagementBaseObject Current => index >= 0 && index < objects.Count ? objects[index] : throw new InvalidOperationException();

            object IEnumerator.Current => Current;

            public bool MoveNext() => ++index < objects.Count;

            public void Reset() => index = -1;
        }
    }

    public class ManagementObjectSearcher
    {
        /// <summary>
        /// Only one property = value condition is parsed after WHERE, where real WQL also has AND,
        /// OR, LIKE and other operators. The value is compared as text, ignoring case.
        /// </summary>
        private static readonly Regex Wql = new Regex(@"^\s*SELECT\s+(?<props>.+?)\s+FROM\s+(?<class>\w+)(\s+WHERE\s+(?<key>\w+)\s*=\s*'?(?<value>[^']*?)'?)?\s*$", RegexOptions.IgnoreCase);
        private readonly string query;

        /// <summary>
        /// The scope argument is ignored here, unlike System.Management, which uses it as the WMI
        /// namespace to query. Every query is answered from /proc whatever scope is given.
        /// </summary>
        public ManagementObjectSearcher(string scope, string queryString) { query = queryString; }

        public ManagementObjectSearcher(string queryString) : this("root\\CIMV2", queryString) { }

        public ManagementObjectCollection Get()
        {
            var m = Wql.Match(query ?? "");
            if (!m.Success || !m.Groups["class"].Value.Equals("Win32_Process", StringComparison.OrdinalIgnoreCase))
                throw new ManagementException("Invalid query: " + query);
            var names = m.Groups["props"].Value.Split(',').Select(p => p.Trim()).ToList();
            var found = new List<ManagementObject>();
            var byId = m.Groups["key"].Value.Equals("ProcessId", StringComparison.OrdinalIgnoreCase);
            foreach (var dir in byId ? new[] { "/proc/" + m.Groups["value"].Value } : Directory.GetDirectories("/proc"))
            {
                if (!uint.TryParse(Path.GetFileName(dir), NumberStyles.None, CultureInfo.InvariantCulture, out var pid)) continue;
                var process = Read(pid);
                if (process == null) continue;
                if (m.Groups["key"].Success && !Matches(process, m.Groups["key"].Value, m.Groups["value"].Value)) continue;
                found.Add(new ManagementObject(names.Contains("*") ? process
                    : names.ToDictionary(n => n, n => process.TryGetValue(n, out var v) ? v : throw new ManagementException("Invalid property: " + n), StringComparer.OrdinalIgnoreCase)));
            }
            return new ManagementObjectCollection(found);
        }

        private static bool Matches(Dictionary<string, object> process, string key, string value) =>
            process.TryGetValue(key, out var v) && string.Equals(Convert.ToString(v, CultureInfo.InvariantCulture), value, StringComparison.OrdinalIgnoreCase);

        /// <summary>The properties of a running process from /proc/[pid]/stat, or null when it is gone.</summary>
        private static Dictionary<string, object> Read(uint pid)
        {
            try
            {
                var stat = File.ReadAllText("/proc/" + pid + "/stat");
                var fields = stat.Substring(stat.LastIndexOf(')') + 2).Split(' ');
                string name;
                try { name = Process.GetProcessById((int)pid).ProcessName + ".exe"; }
                catch { name = stat.Substring(stat.IndexOf('(') + 1, stat.LastIndexOf(')') - stat.IndexOf('(') - 1) + ".exe"; }
                return new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
                {
                    ["ProcessId"] = pid,
                    ["ParentProcessId"] = uint.Parse(fields[1], CultureInfo.InvariantCulture),
                    ["Name"] = name,
                };
            }
            catch (IOException) { return null; }
            catch (UnauthorizedAccessException) { return null; }
        }
    }
}
