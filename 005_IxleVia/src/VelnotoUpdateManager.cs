using System;
using System.Net;
using System.Text;
using Velnoto;
using System.Configuration;
using System.Web.Script.Serialization;

namespace IxleVia {
    internal class VelnotoUpdateManager {
        private class VersionResponse {
            public VersionResponse() {
                Code = -1;
                Msg = string.Empty;
                Version = string.Empty;
            }

            public int Code { get; set; }
            public string Msg { get; set; }
            public string Version { get; set; }
        }

        public static bool CheckUpdate(Velnoto.TraceLog traceLog, bool updateThrough1or2) {
            traceLog.Log("CheckUpdate.");

            string url = Convert.ToString(ConfigurationManager.AppSettings["velnoto"]) + Convert.ToString(ConfigurationManager.AppSettings["api"]);

            VersionResponse response = null;
            UTF8Encoding encoding = new UTF8Encoding();

            using (WebClient wc = new WebClient()) {
                wc.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
                byte[] responseInBytes = wc.UploadData(url, "POST", encoding.GetBytes("action=version"));
                string responseInString = encoding.GetString(responseInBytes);
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                response = serializer.Deserialize<VersionResponse>(responseInString);
            }

            if (response.Code != 1) {
                traceLog.Log("CheckUpdate. Failed to get latest version from server. error: " + response.Msg);
                return false;
            }

            Version current = new Version(System.Windows.Forms.Application.ProductVersion);
            Version latest = new Version(response.Version);

            if (current.CompareTo(latest) < 0) {
                traceLog.Log("CheckUpdate: New version needed.");

                if (updateThrough1or2) {
                    UpdateConfirm updateConfirm = new UpdateConfirm(true);
                    updateConfirm.ShowDialog();

                    RunUpdater(traceLog);
                }
                else {
                    UpdateConfirm updateConfirm = new UpdateConfirm(false);
                    var result = updateConfirm.ShowDialog();

                    if (result == System.Windows.Forms.DialogResult.Yes) {
                        RunUpdater(traceLog);
                        return true;
                    }
                    else if (result == System.Windows.Forms.DialogResult.No) {
                        traceLog.Log("CheckUpdate: New version needed. But user " +
                            "pressed not now.");
                        return false;
                    }
                    return false;
                }
                return true;
            }
            return false;
        }

        private static void RunUpdater(TraceLog traceLog) {
            Updater u = new Updater();
            if (u.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                try {
                    System.Diagnostics.Process.Start(u.LocalInstallerPath);
                }
                catch (System.Exception e) {
                    traceLog.Log(string.Format("CheckUpdate: Exception: {0}", e.Message));
                }
            }
        }
    }
}
