// Stand-in for the Velnoto server: the bolt catalog download Velnoto Connect (004) sends when a Velnoto bolt type
// is missing from the model's catalog. The catalog files are those put in <data>/bass/.
using System.IO;

namespace VelnotoServer
{
    public static partial class Routes
    {
        // GET cgi-bin/InitiateDBImport/Download.cgi?action=bass_md5&ID=<standard>.bass
        [Route("/cgi-bin/InitiateDBImport/Download.cgi")]
        public static void BassDownload(Request r)
        {
            string id = Path.GetFileName(r.Query("ID") ?? string.Empty);
            string file = Path.Combine(r.DataDir, "bass", id);
            if (r.Query("action") != "bass_md5" || id.Length == 0 || !File.Exists(file))
            {
                r.Status = 404;
                r.Text("no bolt catalog file: " + id);
                return;
            }
            r.Reply = File.ReadAllBytes(file);
            r.ContentType = "application/octet-stream";
        }
    }
}
