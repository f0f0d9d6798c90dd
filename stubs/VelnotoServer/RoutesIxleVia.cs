// Stand-in for the Velnoto server's page for IxleVia (005): velnoto + api in IxleVia.exe.config, one POST form
// field "action" per request. Every answer comes from the data folder:
//   version.txt            the latest IxleVia version (action=version); installer/<file> is the installer
//   users.txt              the users who may log in, one a line (every other action checks the sender's "user")
//   jobs.json              the jobs, [{"JobID","ProjectName","CompanyID","CompanyTitle","ProfileCatalog","IsAuthorized"}]
//   exports/<filename>     the export files received (action=upload)
//   sessions/<model>/*.qnt the design sessions of each model, {"BackendSessions": {"<id>": {"Session": {"id", "title",
//                          "job_id", ...}, ...}}} (action=sessions lists them, action=download sends one)
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Web.Script.Serialization;

namespace VelnotoServer
{
    public static partial class Routes
    {
        [Route("/ixlevia")]
        public static void IxleVia(Request r)
        {
            var json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
            string action = r.Form("action") ?? string.Empty;
            string user = r.Form("user") ?? string.Empty;
            Func<object, string> reply = o => json.Serialize(o);

            if (action == "version")
            {
                string file = Path.Combine(r.DataDir, "version.txt");
                r.Text(File.Exists(file)
                    ? reply(new { Code = 1, Msg = "", Version = File.ReadAllText(file).Trim() })
                    : reply(new { Code = 0, Msg = "No version is published.", Version = "" }), "application/json");
                return;
            }
            if (action == "installer")
            {
                string dir = Path.Combine(r.DataDir, "installer");
                string file = Directory.Exists(dir) ? Directory.GetFiles(dir).OrderBy(f => f).FirstOrDefault() : null;
                if (file == null) { r.Status = 404; r.Text("no installer"); return; }
                r.Reply = File.ReadAllBytes(file);
                r.ContentType = "application/octet-stream";
                return;
            }

            string usersFile = Path.Combine(r.DataDir, "users.txt");
            bool known = File.Exists(usersFile) && File.ReadAllLines(usersFile).Any(u => u.Trim().Length > 0 && string.Equals(u.Trim(), user, StringComparison.OrdinalIgnoreCase));
            if (!known)
            {
                r.Text(reply(new { Code = 0, Msg = string.Format("The user {0} is not allowed to use Velnoto. Please contact Velnoto support.", user), User = user }), "application/json");
                return;
            }

            string jobsFile = Path.Combine(r.DataDir, "jobs.json");
            var jobs = File.Exists(jobsFile) ? json.Deserialize<List<Dictionary<string, object>>>(File.ReadAllText(jobsFile)) : new List<Dictionary<string, object>>();
            Func<string, Dictionary<string, object>> job = id => jobs.FirstOrDefault(j => Convert.ToString(j["JobID"]) == id);
            string model = r.Form("model") ?? string.Empty;

            switch (action)
            {
                case "login":
                    r.Text(reply(new { Code = 1, Msg = "", User = user }), "application/json");
                    break;
                case "jobs":
                    r.Text(reply(new { Code = 1, Msg = "", User = user, Info = jobs }), "application/json");
                    break;
                case "upload":
                {
                    var j = job(r.Form("job"));
                    if (j == null || Convert.ToInt32(j["IsAuthorized"]) != 1 || Convert.ToString(j["CompanyID"]) != r.Form("company"))
                    {
                        r.Text(reply(new { Code = 0, Msg = string.Format("You are not authorized to send parts to job {0}.", r.Form("job")), User = user }), "application/json");
                        break;
                    }
                    string name = Path.GetFileName(r.Form("filename") ?? "export.json");
                    File.WriteAllText(r.DataPath("exports", name), r.Form("data") ?? string.Empty);
                    r.Text(reply(new { Code = 1, Msg = "Export received: " + name, User = user }), "application/json");
                    break;
                }
                case "sessions":
                {
                    var info = Sessions(r.DataDir, model).Select(s => new
                    {
                        JobID = s.JobId,
                        ProjectName = job(s.JobId) == null ? "" : Convert.ToString(job(s.JobId)["ProjectName"]),
                        CompanyID = job(s.JobId) == null ? "" : Convert.ToString(job(s.JobId)["CompanyID"]),
                        CompanyTitle = job(s.JobId) == null ? "" : Convert.ToString(job(s.JobId)["CompanyTitle"]),
                        SessionTitle = s.Title,
                        FileName = Path.GetFileName(s.File),
                        DesktopModelName = model,
                        SessionID = s.Id,
                        Size = new FileInfo(s.File).Length.ToString(),
                        Digest = Md5(File.ReadAllBytes(s.File)),
                    }).ToList();
                    r.Text(reply(new { Code = 1, Msg = "", User = user, ModelName = model, Info = info }), "application/json");
                    break;
                }
                case "download":
                {
                    var session = Directory.Exists(Path.Combine(r.DataDir, "sessions"))
                        ? Directory.GetDirectories(Path.Combine(r.DataDir, "sessions")).SelectMany(d => Sessions(r.DataDir, Path.GetFileName(d))).FirstOrDefault(s => s.Id == r.Form("session"))
                        : null;
                    if (session == null) { r.Status = 404; r.Text("no such session: " + r.Form("session")); break; }
                    r.Reply = File.ReadAllBytes(session.File);
                    r.ContentType = "application/octet-stream";
                    break;
                }
                default:
                    r.Status = 400;
                    r.Text("unknown action: " + action);
                    break;
            }
        }

        private class SessionFile
        {
            public string File, Id, Title, JobId;
        }

        // The .qnt files of a model; id, title and job from the "Session" of each file's "BackendSessions" entry (the id falls back to the file name).
        private static IEnumerable<SessionFile> Sessions(string dataDir, string model)
        {
            string dir = Path.Combine(dataDir, "sessions", Path.GetFileName(model ?? ""));
            if (string.IsNullOrEmpty(model) || !Directory.Exists(dir)) yield break;
            var json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
            foreach (string file in Directory.GetFiles(dir, "*.qnt").OrderBy(f => f))
            {
                Func<object, string, IDictionary<string, object>> member = (o, k) =>
                    o is IDictionary<string, object> d && d.TryGetValue(k, out object v) ? v as IDictionary<string, object> : null;
                var backend = member(json.DeserializeObject(File.ReadAllText(file)), "BackendSessions");
                var session = backend?.Values.Select(b => member(b, "Session")).FirstOrDefault(b => b != null);
                Func<string, string> get = k => session != null && session.ContainsKey(k) ? Convert.ToString(session[k], System.Globalization.CultureInfo.InvariantCulture) : "";
                string id = get("id");
                yield return new SessionFile { File = file, Id = id.Length > 0 ? id : Path.GetFileNameWithoutExtension(file), Title = get("title"), JobId = get("job_id") };
            }
        }

        private static string Md5(byte[] data)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(data).Select(b => b.ToString("x2")));
        }
    }
}
