/*
 * Appends one line per call to a per-user file, creating the folder when needed. The lock keeps
 * this process's threads from writing at once, and write failures are swallowed.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace TorroVel {
    // The listener's log: "<ApplicationData>/TorroVel/TorroVel.log", one dated line per entry with the listener's pid.
    public static class ListenerLog {

        /// <summary>
        /// Public and settable, so the path can be changed before the first write.
        /// </summary>
        public static string LogFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TorroVel", "TorroVel.log");
        private static readonly object fileLock = new object();

        public static void WriteData(string message) {
            var line = String.Format(CultureInfo.InvariantCulture, "PID: {0}, {1} :: {2}", Process.GetCurrentProcess().Id, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture), message);
            try {
                lock (fileLock) {
                    Directory.CreateDirectory(Path.GetDirectoryName(LogFile));
                    File.AppendAllText(LogFile, line + Environment.NewLine);
                }
            }
            catch { }
        }
    }
}
