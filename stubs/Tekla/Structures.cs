// Stand-in for Tekla Structures' Open API (Tekla.Structures): identifiers, enums, advanced options and user info.
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Tekla.Structures
{
    /// <summary>Identifies a model object by its ID in the model and its GUID.</summary>
    public class Identifier
    {
        public int ID;

        public Guid GUID { get; set; }

        public Identifier() { }

        public Identifier(int id) { ID = id; }

        public override bool Equals(object obj)
        {
            if (!(obj is Identifier other)) return false;
            if (ID != 0 && other.ID != 0) return ID == other.ID;
            if (GUID != Guid.Empty && other.GUID != Guid.Empty) return GUID == other.GUID;
            return ID == other.ID && GUID == other.GUID;
        }

        public override int GetHashCode() => ID;

        public bool IsValid() => ID > 0;
    }

    public enum ConnectionStatusEnum
    {
        STATUS_UNKNOWN,
        STATUS_OK,
        STATUS_WARNING,
        STATUS_ERROR,
    }

    public enum AutoDirectionTypeEnum
    {
        AUTODIR_GLOBAL_Z,
    }

    public enum PositionTypeEnum
    {
        COLLISION_PLANE,
    }

    /// <summary>Advanced options, read from NAME=value lines of options.ini in the model folder.</summary>
    public static class TeklaStructuresSettings
    {
        /// <summary>
        /// The folder comes from the TEKLA_MODEL_PATH environment variable, not from a running
        /// Tekla Structures session as in the real API. If the variable is unset or options.ini is
        /// missing, every GetAdvancedOption overload returns false and leaves value unchanged.
        /// </summary>
        private static string Read(string name)
        {
            var folder = Environment.GetEnvironmentVariable("TEKLA_MODEL_PATH");
            var file = string.IsNullOrEmpty(folder) ? null : Path.Combine(folder, "options.ini");
            if (file == null || !File.Exists(file)) return null;
            foreach (var raw in File.ReadAllLines(file))
            {
                var line = raw.Trim();
                if (line.StartsWith("set ", StringComparison.OrdinalIgnoreCase)) line = line.Substring(4).Trim();
                var eq = line.IndexOf('=');
                if (eq > 0 && line.Substring(0, eq).Trim().Equals(name, StringComparison.OrdinalIgnoreCase)) return line.Substring(eq + 1).Trim();
            }
            return null;
        }

        public static bool GetAdvancedOption(string name, ref string value)
        {
            var v = Read(name);
            if (v == null) return false;
            value = v;
            return true;
        }

        public static bool GetAdvancedOption(string name, ref bool value)
        {
            var v = Read(name)?.ToUpperInvariant();
            if (new[] { "TRUE", "YES", "ON", "1" }.Contains(v)) value = true;
            else if (new[] { "FALSE", "NO", "OFF", "0", "" }.Contains(v)) value = false;
            else return false;
            return true;
        }

        public static bool GetAdvancedOption(string name, ref int value)
        {
            if (!int.TryParse(Read(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out var v)) return false;
            value = v;
            return true;
        }

        public static bool GetAdvancedOption(string name, ref double value)
        {
            if (!double.TryParse(Read(name), NumberStyles.Float, CultureInfo.InvariantCulture, out var v)) return false;
            value = v;
            return true;
        }
    }

    public static class TeklaStructuresInfo
    {
        public static string GetCurrentUser() => Environment.UserName;

        /// <summary>The version of this stand-in.</summary>
        public static string GetCurrentProgramVersion() => typeof(TeklaStructuresInfo).Assembly.GetName().Version.ToString();
    }
}
