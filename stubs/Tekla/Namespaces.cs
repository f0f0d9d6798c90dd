// Stand-in for Tekla Structures' Open API: namespaces that Velnoto's files import but use nothing from.
namespace Tekla.Structures.Model.UI
{
    internal static class NamespacePlaceholder { }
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
