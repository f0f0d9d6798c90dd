/*
 * Enumerates none plus two numbered web and flange choices.
 */
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using Tekla.Structures.Filtering.Categories;

namespace Velnoto
{
    public enum eWebFlange
    {
        /// <summary>
        /// None is zero, so it is the default value.
        /// </summary>
        None, Web1, Flange1, Web2, Flange2
    }
}
