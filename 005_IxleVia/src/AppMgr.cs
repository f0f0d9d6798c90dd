/*
 * Carries out one run chosen by the command-line argument: IsValidArgs sets RunOption, SetParam
 * must then supply the log and event manager, and Run logs in before exporting or importing. Every
 * server exchange except the session download goes through Post, which form-posts an action, the
 * current user and name/value pairs to the configured URL and returns the reply as UTF-8 text for
 * Deserialize. The export fills CompanyJobDetails before writing and uploading the file. Both
 * export and import pause the model listener around their model work and resume it in a finally
 * block.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Tekla.Structures;
using Tekla.Structures.Model;
using IxleVia.Properties;

namespace IxleVia {
    using Velnoto;

    public enum RunOptionEnum {
        UPDATE,
        EXPORT,
        LISTENER_EXPORT,
        IMPORT,
        GETSESSION
    }

    /// <summary>
    /// Runs the job Program.Main was started for. export / listener_export: export the selected model objects for
    /// the job the server authorises and send the file (listener_export, started by the listener, asks nothing).
    /// import / getsession: fetch the model's latest design session (.qnt) from the server and check its digest;
    /// import then applies it with Velnoto Connect. The server login is skipped while LoginManager's session holds.
    /// </summary>
    internal class AppMgr {
        private static AppMgr instance;
        private TraceLog traceLog;
        private TeklaEventManager tekEvent;

        public static AppMgr Instance {
            get {
                if (instance == null) {
                    instance = new AppMgr();
                }
                return instance;
            }
        }

        public RunOptionEnum RunOption { get; private set; }

        /// <summary>
        /// Matching ignores case, so "Export" selects EXPORT. An unknown argument returns false and
        /// leaves RunOption as it was, which is UPDATE (the enum's zero value) if nothing set it.
        /// </summary>
        public bool IsValidArgs(string arg) {
            switch (arg.ToLowerInvariant()) {
                case "update": RunOption = RunOptionEnum.UPDATE; return true;
                case "export": RunOption = RunOptionEnum.EXPORT; return true;
                case "listener_export": RunOption = RunOptionEnum.LISTENER_EXPORT; return true;
                case "import": RunOption = RunOptionEnum.IMPORT; return true;
                case "getsession": RunOption = RunOptionEnum.GETSESSION; return true;
                default: return false;
            }
        }

        public void SetParam(TraceLog log, TeklaEventManager tekEvent) {
            this.traceLog = log;
            this.tekEvent = tekEvent;
        }

        public void Run() {
            traceLog.Log(string.Format("AppMgr.Run: {0}", RunOption));
            string modelName = tekEvent.GetModelName();
            if (!Login(modelName)) {
                return;
            }

            switch (RunOption) {
                case RunOptionEnum.EXPORT:
                case RunOptionEnum.LISTENER_EXPORT:
                    RunExport(modelName);
                    break;
                case RunOptionEnum.IMPORT:
                case RunOptionEnum.GETSESSION:
                    RunImport(modelName);
                    break;
            }
        }

        /// <summary>
        /// True when a held session lets the login be skipped or the server answers Code 1. Only a
        /// real login starts a new session and stores the model name as LastModel in the user
        /// settings; any other code is shown and ends the run.
        /// </summary>
        private bool Login(string modelName) {
            if (LoginManager.SkipLogin(traceLog, modelName)) {
                traceLog.Log("AppMgr: login session found, login skipped.");
                return true;
            }

            ExportResponse login = Deserialize<ExportResponse>(Post("login", "model", modelName));
            if (login.Code != 1) {
                Tell(login.Msg);
                return false;
            }
            traceLog.Log(string.Format("AppMgr: logged in as {0}.", login.User));
            LoginManager.StartLoginSession(traceLog);
            Settings.Default.LastModel = modelName;
            Settings.Default.Save();
            return true;
        }

        private void RunExport(string modelName) {
            ExportResponse jobList = Deserialize<ExportResponse>(Post("jobs", "model", modelName));
            if (jobList.Code != 1) {
                Tell(jobList.Msg);
                return;
            }

            // Rebuilt on each export: only elements with IsAuthorized 1 are kept, and for a
            // repeated JobID the first one wins.
            CompanyJobDetails.jobs = new Dictionary<string, ExportResponseElement>();
            foreach (ExportResponseElement element in jobList.Info ?? new ExportResponseElement[0]) {
                if (element.IsAuthorized == 1 && !CompanyJobDetails.jobs.ContainsKey(element.JobID)) {
                    CompanyJobDetails.jobs.Add(element.JobID, element);
                }
            }

            ExportResponseElement job = null;
            // Without a job id, the first authorised job the dictionary yields is taken. With an
            // id, an unknown one leaves job null through TryGetValue. A known job is refused when
            // a company id was given and differs: job J7 of company C1, asked for with company C2,
            // gives the refusal below.
            if (string.IsNullOrEmpty(Program.jobId)) {
                job = CompanyJobDetails.jobs.Values.FirstOrDefault();
            }
            else if (CompanyJobDetails.jobs.TryGetValue(Program.jobId, out job) && !string.IsNullOrEmpty(Program.companyId) && job.CompanyID != Program.companyId) {
                job = null;
            }
            if (job == null) {
                Tell(string.Format("You are not authorized to export to job {0}.", Program.jobId));
                return;
            }
            CompanyJobDetails.selectedJobId = job.JobID;
            CompanyJobDetails.selectedEnvironment = job.ProfileCatalog;

            Export export = new Export();
            export.sCompanyId = job.CompanyID;
            export.sJobId = job.JobID;
            export.sVelnotoServer = Convert.ToString(ConfigurationManager.AppSettings["velnoto"]);
            // listener_export: the components the listener selected, to re-engineer
            export.whatExport = RunOption == RunOptionEnum.LISTENER_EXPORT ? 1 : 0;

            // ContinueListener sits in finally so the listener resumes even when ExportTeklaModel
            // throws.
            tekEvent.PauseListener();
            try {
                export.ExportTeklaModel(null);
            }
            finally {
                tekEvent.ContinueListener();
            }

            // Per-object errors are only logged; whether the run goes on depends on
            // ExportSuccessful.
            foreach (string error in export.PerObjectErrors ?? new List<string>()) {
                traceLog.Log("Export: " + error);
            }
            if (!export.ExportSuccessful) {
                Tell(export.ErrorMessage);
                return;
            }
            traceLog.Log(string.Format("Export: written {0}", export.ExportedFilePath));

            // Only an interactive EXPORT asks for confirmation. In every other case, including a
            // listener_export whose result asks for one, the run goes on to the upload. Each
            // warning then goes through Tell, which for listener_export only logs it.
            if (export.RequiresUserConfirmation && RunOption == RunOptionEnum.EXPORT) {
                if (MessageBox.Show(export.ConfirmationMessage, "Velnoto", MessageBoxButtons.YesNo) != DialogResult.Yes) {
                    traceLog.Log("Export: canceled by the user.");
                    return;
                }
            }
            else {
                foreach (string warning in export.ExportWarnings) {
                    Tell(warning);
                }
            }

            // The whole exported file is read into memory and sent as the "data" field. Stamps and
            // north direction use the invariant culture, so their decimal separator is '.'.
            ExportResponse upload = Deserialize<ExportResponse>(Post("upload",
                "company", export.sCompanyId,
                "job", export.sJobId,
                "model", export.ModelName,
                "filename", Path.GetFileName(export.ExportedFilePath),
                "local_stamp", export.LocalStamp.ToString(CultureInfo.InvariantCulture),
                "server_stamp", export.ServerStamp.ToString(CultureInfo.InvariantCulture),
                "north", export.NorthDirection.ToString(CultureInfo.InvariantCulture),
                "data", File.ReadAllText(export.ExportedFilePath)));
            if (upload.Code != 1) {
                Tell(upload.Msg);
                return;
            }
            Tell(string.Format("The selected parts were sent to Velnoto, job {0} ({1}).", job.JobID, job.ProjectName));
        }

        private void RunImport(string modelName) {
            ImportResponse sessions = Deserialize<ImportResponse>(Post("sessions", "model", modelName));
            if (sessions.Code != 1) {
                Tell(sessions.Msg);
                return;
            }

            // Among the sessions for this model (names compared ignoring case), the highest
            // numeric SessionID wins and a non-numeric id counts as 0. For example, ids "9", "12"
            // and "x" sort as x, 9, 12, so 12 is taken. OrderBy is stable, so among equal ids the
            // one listed last wins.
            ImportResponseElement session = (sessions.Info ?? new ImportResponseElement[0])
                .Where(s => string.Compare(s.DesktopModelName, modelName, true) == 0)
                .OrderBy(s => int.TryParse(s.SessionID, out int id) ? id : 0)
                .LastOrDefault();
            if (session == null) {
                Tell(string.Format("There is no Velnoto session for the model {0}.", modelName));
                return;
            }

            byte[] data;
            using (WebClient wc = new WebClient()) {
                // The reply is kept as raw bytes rather than decoded like Post's, so the digest
                // and the saved file cover exactly what the server sent.
                data = wc.UploadValues(ServerUrl(), "POST", Values("download", "session", session.SessionID));
            }
            string digest;
            using (MD5 md5 = MD5.Create()) {
                // Lower-case hex MD5 of the bytes, compared with the server's digest ignoring
                // case.
                digest = string.Concat(md5.ComputeHash(data).Select(b => b.ToString("x2")));
            }
            if (string.Compare(digest, session.Digest, true) != 0) {
                Tell(string.Format("The session {0} was not downloaded correctly. Please try again.", session.SessionTitle));
                return;
            }

            // Saved in the model's folder under the server's file name; File.WriteAllBytes
            // replaces an existing file of that name.
            string file = Path.Combine(new Model().GetInfo().ModelPath, session.FileName);
            File.WriteAllBytes(file, data);
            traceLog.Log(string.Format("Session {0} saved to {1}.", session.SessionID, file));

            if (RunOption == RunOptionEnum.GETSESSION) {
                Tell(string.Format("The session {0} ({1}) is saved as {2}.", session.SessionTitle, session.ProjectName, file));
                return;
            }

            tekEvent.PauseListener();
            try {
                // The static settings are set before Connect is called, and the listener is
                // resumed in finally even when Connect throws.
                Velnoto.logger = traceLog;
                Velnoto.sServerUrl = Convert.ToString(ConfigurationManager.AppSettings["velnoto"]);
                Velnoto.Username = sessions.User;
                Velnoto.VelnotoVersion = Application.ProductVersion;
                Velnoto.Filename = file;
                Velnoto.Connect();
            }
            finally {
                tekEvent.ContinueListener();
            }
            traceLog.Log(string.Format("Session {0} applied.", session.SessionID));
        }

        // A message for the user; listener_export, which the listener starts, only logs it.
        private void Tell(string message) {
            traceLog.Log(message);
            if (RunOption != RunOptionEnum.LISTENER_EXPORT) {
                MessageBox.Show(message, "Velnoto");
            }
        }

        /// <summary>
        /// The two settings are joined with no separator; a missing key adds nothing.
        /// </summary>
        private static string ServerUrl() {
            return Convert.ToString(ConfigurationManager.AppSettings["velnoto"]) + Convert.ToString(ConfigurationManager.AppSettings["api"]);
        }

        /// <summary>
        /// Pairs are read as name, value, and an odd last item is ignored, so ("model", "M1", "x")
        /// adds only model=M1. The action and the current Tekla user are always added first.
        /// </summary>
        private static NameValueCollection Values(string action, params string[] pairs) {
            NameValueCollection values = new NameValueCollection();
            values.Add("action", action);
            values.Add("user", TeklaStructuresInfo.GetCurrentUser());
            for (int i = 0; i + 1 < pairs.Length; i += 2) {
                values.Add(pairs[i], pairs[i + 1]);
            }
            return values;
        }

        /// <summary>
        /// Network and HTTP errors from UploadValues are not caught here and pass to the caller.
        /// </summary>
        private static string Post(string action, params string[] pairs) {
            using (WebClient wc = new WebClient()) {
                return Encoding.UTF8.GetString(wc.UploadValues(ServerUrl(), "POST", Values(action, pairs)));
            }
        }

        private static T Deserialize<T>(string json) {
            return new JavaScriptSerializer().Deserialize<T>(json);
        }
    }
}
