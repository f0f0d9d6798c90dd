using Velnoto;
using System;
using System.IO;

namespace IxleVia {
    internal class LoginManager {
        public static bool SkipLogin(TraceLog traceLog, string modelName) {
            try {
                if (File.Exists(autoLoginPath) && !string.IsNullOrEmpty(Properties.Settings.Default.LastModel)) {
                    if (0 != String.Compare(Properties.Settings.Default.LastModel, modelName, true)) {
                        return false;
                    }

                    return true;
                }
            }
            catch (Exception e) {
                traceLog.Log(String.Format("Hey! Exception thrown in LoginManager.SkipLogin(): {0}", e.Message));
            }

            return false;
        }

        public static void StartLoginSession(TraceLog traceLog) {
            try {
                if (File.Exists(autoLoginPath)) {
                    File.Delete(autoLoginPath);
                }
                    
                using (FileStream fs = File.Create(autoLoginPath)) {
                }
            }
            catch (Exception e) {
                traceLog.Log(String.Format("Hey! Exception thrown in LoginManager.StartLoginSession(): {0}", e.Message));
            }
        }

        private static string autoLoginPath = Path.Combine(Path.GetTempPath(), "IxleVia.txt");
    }
}
