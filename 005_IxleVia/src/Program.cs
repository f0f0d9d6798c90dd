/*
 * Entry point that checks the run-mode argument, can point the app at another config file, starts
 * logging and carries user settings over from an earlier version. Update mode only runs the update
 * check and stops. Export, import and session modes first check for an update and stop if the
 * check returns true. The remaining path registers model event listeners, passes the log and
 * listener object to AppMgr, runs it and then unregisters. The mode is args[1]; a third argument
 * is a config path, while four arguments carry a company id and a job id.
 */
using Velnoto;
using System;
using Tekla.Structures.Filtering;
using Tekla.Structures.Filtering.Categories;
using Tekla.Structures.Model;
using Tekla.Structures.Model.UI;
using System.Windows.Forms;
using System.Configuration;
using System.IO;
using IxleVia.Properties;

namespace IxleVia
{
    static class Program
    {
        /// <summary>
        /// Both ids stay empty strings unless exactly four arguments are given.
        /// </summary>
        internal static string companyId;
        internal static string jobId;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
             companyId = string.Empty;
             jobId = string.Empty;

            // Index 0 holds the executable path, so the run mode is at index 1 and at least two
            // entries are required.
            string[] args = Environment.GetCommandLineArgs();
           
            if(args == null || args.Length < 2)
            {
                MessageBox.Show("This app expects 'import' or 'export' or 'listener_export' or 'update' as argument!");
                Application.Exit();
                return;

            }
            else
            {
                string arg = args[1].Trim();
                if(!AppMgr.Instance.IsValidArgs(arg))
                {
                    MessageBox.Show("This app expects 'import' or 'export' or 'listener_export' or 'update' as argument!");
                    Application.Exit();
                    return;
                    
                }                    
            }

            // SET CONFIG FILE BEFORE ANY SETTINGS ARE READ!
            if (args.Length == 3 && File.Exists(args[2].Trim()))
            {
                // This has to run before ConfigurationManager or Settings are first read, since
                // the config is loaded on first access. A third argument that is not an existing
                // file, such as a company id, is ignored here.
                AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", args[2].Trim());
            }

            // The log is declared outside the try so the catch block and the final log line can
            // use it.
            TraceLog log = null;
            try
            {
                log = new TraceLog();
                log.SetUsing(ConfigurationManager.AppSettings["UseLogfile"]);
                log.Initialize();
                log.Log(string.Format("{0} started.", String.Join(" ", Environment.GetCommandLineArgs())));

                try
                {
                    // CHECK FOR UPGRADE!
                    if (Settings.Default.UpgradeRequired)
                    {
                        log.Log("UpgradeRequired!");
                        Settings.Default.Upgrade();
                        Settings.Default.UpgradeRequired = false;
                        Settings.Default.Save();
                    }
                }
                catch (Exception e)
                {
                    // A failed upgrade is only logged, and startup continues with the current
                    // settings.
                    log.Log(string.Format("Exception thrown while doing upgrade: {0}", e.Message));
                }

                // LOG THE ALTERNATIVE CONFIG, SET BEFORE ANY SETTINGS WERE READ
                if (args.Length == 3)
                {
                    string alternativeConfig = args[2].Trim();
                    if (File.Exists(alternativeConfig))
                    {
                        log.Log(string.Format("Trying to set config file: {0}", alternativeConfig));
                    }
                }

                // Four arguments mean args[2] is a company id, not a config path, so the ids and
                // the config redirect never both apply.
                if (args.Length == 4)
                {
                    companyId = args[2].Trim();
                    jobId = args[3].Trim();
                }

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                // Update mode returns here and never registers listeners.
                if (AppMgr.Instance.RunOption == RunOptionEnum.UPDATE)
                {
                    if (Settings.Default.UpdateOnModelOpen)
                    {
                        VelnotoUpdateManager.CheckUpdate(log, false);
                    }
                    return;
                }
                else if (AppMgr.Instance.RunOption == RunOptionEnum.EXPORT || AppMgr.Instance.RunOption == RunOptionEnum.IMPORT || AppMgr.Instance.RunOption == RunOptionEnum.GETSESSION)
                {
                    if (VelnotoUpdateManager.CheckUpdate(log, true))
                    {
                        // VelnotoUpdateManager is already running...
                        // IMPORT/EXPORT is already canceled. So we have to exit!
                        return;                    
                    }
                }

                TeklaEventManager tekEvent = new TeklaEventManager(log);

                // Run depends on these listeners, so a failure ends the program without running.
                if(!tekEvent.SetListeners())
                {
                    log.Log("Couldn't set TeklaEventManager listeners. Exiting.");
                    return;
                }
                
                AppMgr.Instance.SetParam(log, tekEvent);
                AppMgr.Instance.Run();
                    
                // This is reached only when Run returns normally, because an exception jumps
                // straight to the catch.
                tekEvent.Unregister();
              

            }
            catch (Exception e)
            {
                // The error is both logged and shown, and execution then falls through to the
                // final log line.
                log.Log(String.Format("Whoa! Exception thrown: {0}", e.Message));
                MessageBox.Show("Velnoto is currently experiencing an issue with their system. Please try again later or contact our technical support at support@vendor.example. Thank you for your patience.\nError: " + e.Message);
            }
            finally
            {
            }

            // The early returns inside the try skip this line, so it is written only after a
            // normal finish or a caught exception.
            log.Log("All done. Exiting.");

        }
    }
}
