/*
 * Writes JSON straight to the file as calls arrive. Open pushes a first-member flag and the
 * matching closer onto two parallel stacks, WriteName swaps the flag to decide on a comma, and
 * Close pops both. A caller starts with StartFileObject, pairs each Start with its End or finishes
 * with EndJson, and calls Close to flush and release the file. EndObject and EndArray write their
 * bracket whatever is open, so keeping the order is up to the caller.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace IxleVia {
    /// <summary>
    /// Streaming JSON writer used by the export (Export, TPart, TEnd, TPoint): objects and arrays are opened and
    /// closed in order, commas and escaping are handled here, numbers are written in the invariant culture.
    /// </summary>
    public class JsonFile {
        private StreamWriter writer;
        private Stack<bool> firstInLevel = new Stack<bool>();
        private Stack<char> closers = new Stack<char>();

        public JsonFile(string path) {
            // Replaces any existing file and writes UTF-8 without a byte-order mark.
            writer = new StreamWriter(path, false, new UTF8Encoding(false));
        }

        public void StartFileObject() {
            Open('{', '}');
        }

        public void StartObject(string name) {
            WriteName(name);
            Open('{', '}');
        }

        public void EndObject() {
            Close('}');
        }

        public void StartArray(string name) {
            WriteName(name);
            Open('[', ']');
        }

        public void EndArray() {
            Close(']');
        }

        public void WriteValue(string name, string value) {
            WriteName(name);
            writer.Write(Quote(value));
        }

        public void WriteValue(string name, int value) {
            WriteName(name);
            writer.Write(value.ToString(CultureInfo.InvariantCulture));
        }

        public void WriteValue(string name, double value) {
            WriteName(name);
            writer.Write(Number(value));
        }

        /// <summary>An item of the array that is open.</summary>
        public void WriteValue(string value) {
            // An empty name still gets the comma but writes no name, which suits an array item.
            WriteName(string.Empty);
            writer.Write(Quote(value));
        }

        public void WriteIfNotDefault(string name, int value, int defaultValue) {
            if (value != defaultValue) WriteValue(name, value);
        }

        /// <summary>
        /// The comparison is exact. NaN never equals the default, so a NaN is always written, and
        /// Number writes it as null.
        /// </summary>
        public void WriteIfNotDefault(string name, double value, double defaultValue) {
            if (value != defaultValue) WriteValue(name, value);
        }

        public void WriteIfNotDefault(string name, string value, string defaultValue) {
            // A null string is never written, even when the default is null too.
            if (value != null && value != defaultValue) WriteValue(name, value);
        }

        public void WriteIfNotDefault(string name, bool value, bool defaultValue) {
            if (value != defaultValue) {
                WriteName(name);
                writer.Write(value ? "true" : "false");
            }
        }

        /// <summary>
        /// Lifted comparison: null against null is skipped, and null against a value writes null.
        /// </summary>
        public void WriteIfNotDefault(string name, bool? value, bool? defaultValue) {
            if (value != defaultValue) {
                WriteName(name);
                writer.Write(value.HasValue ? (value.Value ? "true" : "false") : "null");
            }
        }

        /// <summary>Closes every object and array still open.</summary>
        public void EndJson() {
            while (closers.Count > 0) Close(closers.Peek());
        }

        /// <summary>
        /// Flushes and closes only; brackets still open stay unwritten unless EndJson ran first.
        /// </summary>
        public void Close() {
            writer.Close();
        }

        private void Open(char opener, char closer) {
            writer.Write(opener);
            firstInLevel.Push(true);
            closers.Push(closer);
        }

        /// <summary>
        /// With nothing open, Stack.Pop throws InvalidOperationException.
        /// </summary>
        private void Close(char closer) {
            firstInLevel.Pop();
            closers.Pop();
            writer.Write(closer);
        }

        // Comma before every member but the first of its level, then the quoted name (none inside arrays).
        private void WriteName(string name) {
            // Outside any level (before StartFileObject) no comma is written. For {"a":1,"b":2},
            // the first name pops true and writes no comma, and the second pops false and writes
            // it.
            if (firstInLevel.Count > 0) {
                if (!firstInLevel.Pop()) writer.Write(",");
                firstInLevel.Push(false);
            }
            if (!string.IsNullOrEmpty(name)) writer.Write(Quote(name) + ":");
        }

        private static string Number(double value) {
            if (double.IsNaN(value) || double.IsInfinity(value)) return "null";
            // "R" writes a value that parses back to the same double, e.g. 0.1 as 0.1. NaN and
            // infinities have no JSON form, hence null.
            return value.ToString("R", CultureInfo.InvariantCulture);
        }

        private static string Quote(string value) {
            if (value == null) return "null";
            StringBuilder sb = new StringBuilder("\"");
            foreach (char c in value) {
                switch (c) {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < ' ') sb.AppendFormat("\\u{0:x4}", (int)c);
                        else sb.Append(c);
                        break;
                }
            }
            return sb.Append('"').ToString();
        }
    }
}
