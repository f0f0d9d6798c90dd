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
