// Stand-in for Tekla Structures' part in opening a component's dialog (the user double-clicks a component): it opens
// the model (TEKLA_MODEL_PATH), picks the component with the GUID given, and shows the dialog of its plug-in, found
// in TEKLA_PLUGIN_PATH, for it. Start: mono TeklaDialog.exe <component GUID>
using System;
using System.Windows.Forms;
using Tekla.Structures.Dialog;
using Tekla.Structures.Model;

namespace TeklaDialog
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            var model = new Model();
            var component = args.Length == 1 ? model.SelectModelObject(model.GetIdentifierByGUID(args[0])) as BaseComponent : null;
            if (component == null)
            {
                Console.Error.WriteLine("usage: TeklaDialog.exe <GUID of a component in the model at TEKLA_MODEL_PATH>");
                return 1;
            }
            Application.Run(PluginFormBase.ForComponent(component));
            return 0;
        }
    }
}
