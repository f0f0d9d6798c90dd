/*
 * Writes timestamped trace lines to a log file in the user's application data folder, but only
 * when enabled. SetUsing must be called first, because the flag defaults to false and Initialize
 * and Log do nothing until it is set.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace InspectVelnoto
{
    public class TraceLog : ILogger
    {
        private bool bUseLog;

        public TraceLog() { }

        public void SetUsing(string uselog)
        {
            // The comparison ignores case, so "TRUE" enables logging; any other text disables it.
            bUseLog = (uselog.ToLower() == "true");
        }

        public void Initialize()
        {
            if (!bUseLog)
                return;

            if (!Directory.Exists(Application.UserAppDataPath))
            {
                Directory.CreateDirectory(Application.UserAppDataPath);
            }

            // The file is appended to, and the listener holds the stream open for the life of the
            // process.
            FileStream logfile = new FileStream(Application.UserAppDataPath + @"\QnectTrace.log", FileMode.Append);
            // Each line is flushed right away, so entries survive a crash.
            Trace.AutoFlush = true;
            TextWriterTraceListener TWTL = new TextWriterTraceListener(logfile, "VelnotoTrace");
            Trace.Listeners.Add(TWTL);
        }

        public void Log(string message)
        {
            // Each message is prefixed with the local time in 24-hour year-month-day form.
            if (bUseLog)
                Trace.WriteLine(string.Format("{0} :: {1}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), message));
        }
    }
}
