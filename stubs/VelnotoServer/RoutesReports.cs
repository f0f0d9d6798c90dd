// Stand-in for the Velnoto server's report pages (the GarleRix dialog): the no-connection report of a connection
// id, served from the file <data>/reports/noconnections/<cs_id>.html put there, and the help-desk error reports
// that ReportErrorForm sends, kept as <data>/reports/errors/<n>.txt (one "field=value" line per form field).
using System;
using System.IO;
using System.Linq;

namespace VelnotoServer
{
    public static partial class Routes
    {
        [Route("/VelnotoReports/ReportSummaries/NoConnections.php")]
        public static void NoConnections(Request r)
        {
            string id = r.Query("cs_id") ?? "";
            string file = r.DataPath("reports", "noconnections", Path.GetFileName(id) + ".html");
            if (id.Length == 0 || !File.Exists(file))
            {
                r.Status = 404;
                r.Text("<html><body>No report for connection " + id + ".</body></html>", "text/html; charset=utf-8");
                return;
            }
            r.Text(File.ReadAllText(file), "text/html; charset=utf-8");
        }

        [Route("/VelnotoReports/ReportError.php")]
        public static void ReportError(Request r)
        {
            string[] fields = { "message", "cs_id", "job_id", "session_id", "velnoto_url", "username", "velnoto_version", "main_beam", "second_beam" };
            string dir = Path.GetDirectoryName(r.DataPath("reports", "errors", "x"));
            string file = Path.Combine(dir, (Directory.GetFiles(dir, "*.txt").Length + 1) + ".txt");
            File.WriteAllLines(file, fields.Select(f => f + "=" + (r.Form(f) ?? "").Replace("\r", "").Replace("\n", "\\n")));
            r.Text("OK");
        }
    }
}
