// Stand-in for Tekla Structures' Open API: namespaces that Velnoto's files import but use nothing from.
namespace Tekla.Structures.Model.UI
{
    internal static class NamespacePlaceholder { }

    /// <summary>
    /// The selection in the model view; macros act on it. The stand-in has no view to pick objects in: the
    /// selection is the IDs or GUIDs listed in selection.txt in the model folder, one a line (Select writes it).
    /// </summary>
    public class ModelObjectSelector
    {
        internal static System.Collections.Generic.List<int> Selected = new System.Collections.Generic.List<int>();

        public bool Select(System.Collections.ArrayList objects)
        {
            Selected = new System.Collections.Generic.List<int>();
            foreach (var o in objects ?? new System.Collections.ArrayList())
                if (o is ModelObject mo && mo.Stored != null) Selected.Add(mo.Stored.Id);
            if (ModelStore.Connected) System.IO.File.WriteAllLines(System.IO.Path.Combine(ModelStore.ModelPath, "selection.txt"), Selected.ConvertAll(id => id.ToString()));
            return true;
        }

        public ModelObjectEnumerator GetSelectedObjects()
        {
            var file = ModelStore.Connected ? System.IO.Path.Combine(ModelStore.ModelPath, "selection.txt") : null;
            var lines = file != null && System.IO.File.Exists(file) ? System.IO.File.ReadAllLines(file) : new string[0];
            var records = new System.Collections.Generic.List<Rec>();
            foreach (var line in lines)
            {
                var text = line.Trim();
                var r = int.TryParse(text, out var id) ? ModelStore.Get(id) : System.Guid.TryParse(text, out var guid) ? ModelStore.Find(guid) : null;
                if (r != null) records.Add(r);
            }
            return new ModelObjectEnumerator(records);
        }
    }
}

namespace Tekla.Structures.ModelInternal
{
    internal static class NamespacePlaceholder { }
}

namespace Tekla.Structures.Solid
{
    internal static class NamespacePlaceholder { }
}

namespace Tekla.Structures.Filtering.Categories
{
    internal static class NamespacePlaceholder { }
}

namespace Tekla.Structures.Filtering
{
    internal static class NamespacePlaceholder { }
}
