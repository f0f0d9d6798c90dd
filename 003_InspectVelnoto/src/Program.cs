// The shared library's names as this program's files use them.
global using ILogger = Velnoto.ILogger;
global using json = Velnoto.json;
using System;
using System.Configuration;
using System.Windows.Forms;

namespace InspectVelnoto
{
    public static class Program
    {
        public static TraceLog traceLog = new TraceLog();
        public static InspectVelnotoForm mainForm;

        [STAThread]
        public static int Main(string[] args)
        {
            // A missing UseLogfile setting counts as "false".
            traceLog.SetUsing(ConfigurationManager.AppSettings["UseLogfile"] ?? "false");
            traceLog.Initialize();

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // Quit with Tekla Structures
            TeklaEventManager eventManager = new TeklaEventManager(traceLog);
            // Exits with code 1 without showing the form when the Tekla listeners cannot be set.
            if (!eventManager.SetListeners())
                return 1;

            // Formats are loaded only when none are loaded yet.
            if (UnitFormater.cFormats.Count == 0)
                UnitFormater.InitializeFormats();
            mainForm = new InspectVelnotoForm(eventManager.GetModelName());
            traceLog.Log("InspectVelnoto started on model " + mainForm.sModelName);
            // Blocks until the main form closes; only then are the event listeners removed.
            Application.Run(mainForm);
            eventManager.Unregister();
            return 0;
        }

        // Called from the audit's task: shows the progress (percent) on the form's thread.
        public static void UpdateProgress(int percent)
        {
            // The static field is copied once, so the null check and the call act on the same
            // form. The handle check avoids BeginInvoke before the window exists, and BeginInvoke
            // posts to the UI thread without waiting.
            InspectVelnotoForm form = mainForm;
            if (form != null && form.IsHandleCreated)
                form.BeginInvoke((Action)(() => form.SetProgress(percent)));
        }
    }
}
