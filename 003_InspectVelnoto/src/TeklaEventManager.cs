/*
 * Wraps a connection to a running Tekla Structures model. GetModelName gives the open model's
 * name, or an empty string when no connection exists. SetListeners attaches a handler that exits
 * this WinForms application when Tekla exits, and Unregister detaches it. Both share the events
 * field, so Unregister only has an effect after SetListeners has succeeded.
 */
using System.Windows.Forms;
using Tekla.Structures.Model;

namespace InspectVelnoto
{
    class TeklaEventManager
    {
        private Events events;
        public TraceLog traceLog;

        public TeklaEventManager()
        {
        }

        public TeklaEventManager(TraceLog tracelog)
        {
            traceLog = tracelog;
        }

        public string GetModelName()
        {
            Model teklaModel = new Model();
            string modelName = string.Empty;

            if (teklaModel.GetConnectionStatus())
            {
                modelName = teklaModel.GetInfo().ModelName;
            }
            return modelName;
        }

        public bool SetListeners()
        {
            Model model = new Model();
            if (model.GetConnectionStatus() == false)
            {
                MessageBox.Show("Oops! Could not connect to Tekla.");
                return false;
            }

            events = new Events();
            events.UnRegister();
            events = new Events();

            // The handler is attached before Register so that it is included when registration
            // happens.
            events.TeklaStructuresExit += new Events.TeklaStructuresExitDelegate(eventsTeklaExit);
            events.Register();

            return true;
        }


        private void eventsTeklaExit()
        {
            Application.Exit();
        }

        public void Unregister()
        {
            if (events != null)
            {
                // UnRegister is only called while Tekla is still reachable; the field is cleared
                // either way, so a second call does nothing.
                if (new Model().GetConnectionStatus())
                {
                    events.UnRegister();
                }
                events = null;
            }
        }

    }
}
