// Stand-in for Tekla Structures' Open API: namespaces that Velnoto's files import but use nothing from.
namespace Tekla.Structures.Model.UI
{
    internal static class NamespacePlaceholder { }

    /// <summary>The selection in the model view; macros act on it.</summary>
    public class ModelObjectSelector
    {
        internal static System.Collections.Generic.List<int> Selected = new System.Collections.Generic.List<int>();

        public bool Select(System.Collections.ArrayList objects)
        {
            Selected = new System.Collections.Generic.List<int>();
            foreach (var o in objects ?? new System.Collections.ArrayList())
                if (o is ModelObject mo && mo.Stored != null) Selected.Add(mo.Stored.Id);
            return true;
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
