/*
 * Acts as a single-instance watchdog. It asks WMI for its own parent process, and only if that
 * parent has the expected process name does it launch the listener executable named by the
 * TorroVel app setting, passing the parent's ID as the only argument. Main then waits on the
 * listener and relaunches it after any nonzero exit, as long as the parent can still be looked up.
 * Each relaunch waits a delay that grows by 500 ms, while a background thread shrinks that delay
 * over time. Once past the instance check, the paths that quit also delete IxleVia.txt from the
 * temp folder.
 */
using System;
using System.Management;
using System.Diagnostics;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace WelviRix
{
    class Program
    {
        /// <summary>
        /// Keeps SetPause looping while true.
        /// </summary>
        public static bool running = true;
        public static Thread worker;
        /// <summary>
        /// Delay in milliseconds before the next listener restart; Main adds 500 after each
        /// restart, and SetPause takes 500 off every 15 seconds with a floor of 500.
        /// </summary>
        public static int pause = 500;

        static void Main(string[] args)
        {
            uint iTeklaPID = 0;
            try
            {
                // The result includes this process, so more than one match means another copy is
                // already running, and this one quits before logging anything.
                Process[] instances = Process.GetProcessesByName("WelviRix");
                if (instances.Length > 1)
                {
                    Application.Exit();
                    return;
                }
                int pid = Process.GetCurrentProcess().Id;
                WelviRixLog.Initialize();
                WelviRixLog.pid = pid;
                WelviRixLog.Log("WelviRix started.");
                // Asks WMI for this process's parent ID; any failure in this lookup is caught
                // below and leaves iTeklaPID at 0.
                string query = string.Format(CultureInfo.InvariantCulture, "SELECT ParentProcessId FROM Win32_Process WHERE ProcessId = {0}", pid);
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", query);
                ManagementObjectCollection.ManagementObjectEnumerator enumerator = searcher.Get().GetEnumerator();
                enumerator.MoveNext();
                uint parentId = (uint)(enumerator.Current["ParentProcessId"]);
                WelviRixLog.Log(string.Format(CultureInfo.InvariantCulture, "parentId(Tekla PID): {0}", parentId));

                // GetProcessById throws when no process has that ID, which the catch turns into
                // the zero case; only a parent whose process name matches exactly is accepted.
                Process parent = Process.GetProcessById((int)parentId);
                if (parent != null && parent.ProcessName == "TeklaStructures")
                    iTeklaPID = parentId;

            }
            catch (Exception ex)
            {
                WelviRixLog.Log(string.Format(CultureInfo.InvariantCulture, "Exception thrown while getting Tekla pid: {0}", ex.Message));
            }

            // Zero means no matching parent was found, so no listener is started.
            if (iTeklaPID == 0)
            {
                ClearIxleViaLoginSession();
                WelviRixLog.Log("Couldn't get Tekla PID: iTeklaPID == 0, quitting.");
                return;
            }

            ClearIxleViaLoginSession();
            WelviRixLog.Log(string.Format(CultureInfo.InvariantCulture, "Got Tekla PID: {0}, Starting Listener.", iTeklaPID));

            Process proc = new Process();
            string ListenerPath = ConfigurationManager.AppSettings["TorroVel"];
            WelviRixLog.Log(string.Format(CultureInfo.InvariantCulture, "Listener path: '{0}'", ListenerPath));

            // Shell execution is turned off so that CreateNoWindow takes effect and the listener
            // runs hidden.
            proc.StartInfo = new ProcessStartInfo(ListenerPath, iTeklaPID.ToString(CultureInfo.InvariantCulture));
            proc.StartInfo.UseShellExecute = false;
            proc.StartInfo.CreateNoWindow = true;

            try
            {
                proc.Start();
            }
            catch (Exception ex)
            {
                ClearIxleViaLoginSession();
                WelviRixLog.Log(string.Format(CultureInfo.InvariantCulture, "Exception thrown while trying to start listener: {0}", ex.Message));
                return; 
            }

            // Resets the restart delay before the thread that lowers it starts.
            pause = 500;
            StartWorker();

            int count = 1;
            // Each pass waits for the listener to exit. Exit code 0 ends the loop; any other code,
            // or a failed wait, falls through to a restart.
            while (true)
            {
                try
                {
                    WelviRixLog.Log("Listener appears to have started.");
                    proc.WaitForExit();
                    WelviRixLog.Log(string.Format(CultureInfo.InvariantCulture, "Listener has exited with code: {0}.", proc.ExitCode));
                    if (proc.ExitCode == 0)
                    {
                        ClearIxleViaLoginSession();
                        WelviRixLog.Log("Listener exited okay. Not restarting. Quitting");
                        break;
                    }
                }
                catch (Exception ex)
                {
                    WelviRixLog.Log(string.Format(CultureInfo.InvariantCulture, "Exception thrown while waiting for listener to end: {0}", ex.Message));
                }

                // Stays null when the parent ID no longer resolves, which ends the watchdog.
                Process parent = null;
                try
                {
                    parent = Process.GetProcessById((int)iTeklaPID);
                }
                catch (Exception ex)
                {
                    WelviRixLog.Log(string.Format(CultureInfo.InvariantCulture, "Exception thrown while trying to see if Tekla is still running: {0}", ex.Message));
                }

                if (parent == null)
                {
                    ClearIxleViaLoginSession();
                    WelviRixLog.Log("Tekla no longer running. Quitting.");
                    return;
                }

                try
                {
                    count++;
                    WelviRixLog.Log(string.Format(CultureInfo.InvariantCulture, "Starting Listener. Try #{0}.", count));
                    // Restarts through the same Process object and StartInfo, so the listener gets
                    // the same argument again.
                    proc.Start();
                }
                catch (Exception ex)
                {
                    ClearIxleViaLoginSession();
                    WelviRixLog.Log(string.Format(CultureInfo.InvariantCulture, "Exception thrown while trying to start listener: {0}", ex.Message));
                    break;
                }
                // Example: the first restart sleeps 500 ms and raises pause to 1000; a second
                // restart sleeps 1000 and raises it to 1500, unless SetPause has lowered it in
                // between.
                System.Threading.Thread.Sleep(pause);
                pause += 500;
            }


        }

        /// <summary>
        /// Every 15 seconds lowers pause by 500, stopping at 500: 2000 becomes 1500, 750 becomes
        /// 500, and 500 is left as is.
        /// </summary>
        public static void SetPause()
        {
            while (running)
            {
                System.Threading.Thread.Sleep(15000);
                if (pause > 500)
                    pause = pause >= 1000 ? pause - 500 : 500;
            }
        }

        public static void StartWorker()
        {
            // A background thread, so it does not keep the process alive after Main returns.
            worker = new System.Threading.Thread(SetPause);
            worker.IsBackground = true;
            worker.SetApartmentState(System.Threading.ApartmentState.STA);
            worker.Start();
        }

        /// <summary>
        /// Deletes the temp-folder file if present. Any I/O failure is only logged, so callers can
        /// run it on any exit path without risking an exception.
        /// </summary>
        public static void ClearIxleViaLoginSession()
        {
            try
            {
                WelviRixLog.Log("ClearIxleViaLoginSession started.");
                string LoginData = Path.Combine(Path.GetTempPath(), "IxleVia.txt");
                if (File.Exists(LoginData))
                    File.Delete(LoginData);
                WelviRixLog.Log("ClearIxleViaLoginSession done.");
            }
            catch (Exception ex)
            {
                WelviRixLog.Log(string.Format(CultureInfo.InvariantCulture, "Exception thrown while trying to start ClearIxleViaLoginSession: {0}", ex.Message));
            }
        }


    }
}
