// Stand-in for the Velnoto design server: the "sync" request of InspectVelnoto (003 SyncRequest), which sends the
// ids of the Velnoto connections found in a model. Every sync is kept in <data>/sync/<model>/; a baseline sync
// also becomes <data>/sync/<model>/baseline.json, and later syncs are answered by comparing with it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace VelnotoServer
{
    public static partial class Routes
    {
        [Route("/sync")]
        public static void Sync(Request r)
        {
            string model = Field(r.Body, "MN"), name = Field(r.Body, "SNM"), baseline = Field(r.Body, "BASELINE");
            Match specs = Regex.Match(r.Body ?? "", "\"SPECS\"\\s*:\\s*\\[([^\\]]*)\\]");
            if (string.IsNullOrEmpty(model) || !specs.Success)
            {
                r.Status = 400;
                r.Text("{\"Code\":1, \"Msg\":\"A sync needs the model name (MN) and the connection ids (SPECS).\"}", "application/json");
                return;
            }
            List<string> ids = Regex.Matches(specs.Groups[1].Value, "\"([^\"]*)\"").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
            string folder = Path.Combine(r.DataDir, "sync", Safe(model));
            string file = r.DataPath("sync", Safe(model), DateTime.Now.ToString("yyyyMMdd_HHmmssfff") + "_" + Safe(name) + ".json");
            string baselineFile = Path.Combine(folder, "baseline.json");

            string msg;
            if (string.Equals(baseline, "True", StringComparison.OrdinalIgnoreCase))
            {
                msg = string.Format("Baseline \"{0}\" of model {1} kept: {2} connection ids.", name, model, ids.Count);
                File.WriteAllText(baselineFile, r.Body);
            }
            else if (File.Exists(baselineFile))
            {
                Match old = Regex.Match(File.ReadAllText(baselineFile), "\"SPECS\"\\s*:\\s*\\[([^\\]]*)\\]");
                List<string> before = Regex.Matches(old.Groups[1].Value, "\"([^\"]*)\"").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
                msg = string.Format("Sync \"{0}\" of model {1}: {2} connection ids, {3} as in the baseline \"{4}\", {5} new, {6} gone.",
                    name, model, ids.Count, ids.Count(before.Contains), Field(File.ReadAllText(baselineFile), "SNM"), ids.Count(i => !before.Contains(i)), before.Count(i => !ids.Contains(i)));
            }
            else
            {
                msg = string.Format("Sync \"{0}\" of model {1}: {2} connection ids kept; the model has no baseline yet.", name, model, ids.Count);
            }
            File.WriteAllText(file, r.Body);
            r.Text("{\"Code\":0, \"Msg\":\"" + msg.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"}", "application/json");
        }

        private static string Field(string body, string key)
        {
            Match m = Regex.Match(body ?? "", "\"" + key + "\"\\s*:\\s*\"([^\"]*)\"");
            return m.Success ? m.Groups[1].Value : null;
        }

        private static string Safe(string name) => string.Concat((name ?? "").Select(c => Path.GetInvalidFileNameChars().Contains(c) || c == '/' || c == '\\' ? '_' : c));
    }
}
