// Stand-in for Tekla Structures' Open API (Tekla.Structures.Dialog): the WinForms dialog of a plug-in, bound to the
// component's attributes, and the host's opening of it for a component.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Tekla.Structures.Model;
using Tekla.Structures.Plugins;

namespace Tekla.Structures.Dialog
{
    /// <summary>Binds dialog controls to component attributes (name and type, "String", "Integer" or "Double").</summary>
    public class StructuresExtender : Component
    {
        internal readonly Dictionary<Control, string> Names = new Dictionary<Control, string>();

        public void SetAttributeName(Control control, string value)
        {
            if (string.IsNullOrEmpty(value)) Names.Remove(control);
            else Names[control] = value;
        }

        public void SetAttributeTypeName(Control control, string value) { }

        public void SetBindPropertyName(Control control, string value) { }
    }

    /// <summary>
    /// A plug-in's dialog. When Tekla shows it for a component it loads the component's attributes into the bound
    /// controls (Text; unset attributes leave them empty) and raises AttributesLoadedFromModel.
    /// </summary>
    public class PluginFormBase : Form
    {
        protected StructuresExtender structuresExtender = new StructuresExtender();

        private BaseComponent component;

        public event EventHandler AttributesLoadedFromModel;

        /// <summary>The value of the control bound to the attribute, as T (default when none or empty).</summary>
        public T GetAttributeValue<T>(string attributeName)
        {
            var control = structuresExtender.Names.FirstOrDefault(p => p.Value == attributeName).Key;
            if (control == null || string.IsNullOrEmpty(control.Text)) return default(T);
            return (T)Convert.ChangeType(control.Text, typeof(T), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The host's part (Tekla opening a component's dialog): the form named by the [PluginUserInterface] of the
        /// component's plug-in, from the plug-in's assembly, to be shown for this component.
        /// </summary>
        public static PluginFormBase ForComponent(BaseComponent component)
        {
            var plugin = PluginHost.Find(component.Name) ?? throw new ArgumentException("No plug-in named " + component.Name);
            var ui = plugin.GetCustomAttributes(typeof(PluginUserInterfaceAttribute), false).Cast<PluginUserInterfaceAttribute>().First();
            var form = (PluginFormBase)Activator.CreateInstance(plugin.Assembly.GetType(ui.Description, true));
            form.component = component;
            return form;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (component == null) return;
            foreach (var p in structuresExtender.Names)
                p.Key.Text = component.Attributes.TryGetValue(p.Value, out var v) && !(v is int i && i == int.MinValue)
                    ? Convert.ToString(v, CultureInfo.InvariantCulture) : string.Empty;
            AttributesLoadedFromModel?.Invoke(this, EventArgs.Empty);
        }
    }
}
