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
            if (ModelStore.Connected) System.IO.File.WriteAllLines(SelectionFile, Selected.ConvertAll(id => id.ToString()));
            return true;
        }

        /// <summary>The selection is also selection.txt of the model folder (IDs or GUIDs, one a line), as other programs see it.</summary>
        private static string SelectionFile => System.IO.Path.Combine(ModelStore.ModelPath, "selection.txt");

        public ModelObjectEnumerator GetSelectedObjects()
        {
            var lines = ModelStore.Connected && System.IO.File.Exists(SelectionFile) ? System.IO.File.ReadAllLines(SelectionFile) : new string[0];
            var records = System.Linq.Enumerable.Select(lines, l => int.TryParse(l.Trim(), out var id) ? ModelStore.Get(id) : System.Guid.TryParse(l.Trim(), out var g) ? ModelStore.Find(g) : null);
            return new ModelObjectEnumerator(System.Linq.Enumerable.Where(records, r => r != null));
        }
    }
}

namespace Tekla.Structures.ModelInternal
{
    internal static class NamespacePlaceholder { }
}

namespace Tekla.Structures.Solid
{
    /// <summary>An edge of a solid, in the work plane current when the solid was made.</summary>
    public class Edge
    {
        public Edge(Tekla.Structures.Geometry3d.Point start, Tekla.Structures.Geometry3d.Point end)
        {
            StartPoint = start;
            EndPoint = end;
        }

        public Tekla.Structures.Geometry3d.Point StartPoint { get; }

        public Tekla.Structures.Geometry3d.Point EndPoint { get; }
    }
}

namespace Tekla.Structures.Filtering.Categories
{
    internal static class NamespacePlaceholder { }
}

namespace Tekla.Structures.Drawing
{
    internal static class NamespacePlaceholder { }
}

namespace Tekla.Structures.Datatype
{
    internal static class NamespacePlaceholder { }
}

namespace Tekla.Structures.Dialog.UIControls
{
    internal static class NamespacePlaceholder { }
}

namespace Tekla.Structures.Filtering
{
    internal static class NamespacePlaceholder { }
}
