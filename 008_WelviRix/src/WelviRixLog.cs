/*
 * Writes timestamped lines tagged with the process ID through System.Diagnostics.Trace to
 * QnectRunner.log in the roaming application data folder. This only happens when the UseLogfile
 * app setting reads TRUE in any letter case. Initialize must run first to attach the file
 * listener, and Log checks the setting again on every call.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace WelviRix
{
    public static class WelviRixLog
    {

        /// <summary>
        /// Set by the caller after Initialize; lines logged before that show 0.
        /// </summary>
        public static int pid = 0;

        //***********************************************************************************************************
        public static void Initialize()
        {
            // Upper-casing makes the check case-insensitive, so true, True and TRUE all enable the
            // file.
            string sUseLogFile = ConfigurationManager.AppSettings["UseLogfile"].ToUpperInvariant();
            if (sUseLogFile != "TRUE")
                return;

            string logFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\QnectRunner";
            if (!Directory.Exists(logFolder))
                Directory.CreateDirectory(logFolder);

            // Append mode keeps lines from earlier runs, and AutoFlush pushes each line to the
            // file as soon as it is written.
            var fs = new FileStream(logFolder + @"\QnectRunner.log", System.IO.FileMode.Append);

            Trace.AutoFlush = true;
            TextWriterTraceListener asr = new TextWriterTraceListener(fs, "WelviRix");
            Trace.Listeners.Add(asr);
        }

        //***********************************************************************************************************
        public static void Log(string message)
        {
            // Format is "PID: <id>, yyyy-MM-dd HH:mm:ss :: <message>" in local time; the line is
            // built even when file logging is off.
            string logMessage = string.Format(CultureInfo.InvariantCulture, "PID: {0}, {1} :: {2}", pid, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture), message);

            string sUseLogFile = ConfigurationManager.AppSettings["UseLogfile"].ToUpperInvariant();
            if (sUseLogFile != "TRUE")
                return;
            Trace.WriteLine(logMessage);
        }

    } // class
} // namespace
