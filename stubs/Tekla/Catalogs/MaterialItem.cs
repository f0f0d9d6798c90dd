// Stand-in for Tekla Structures' Open API (Tekla.Structures.Catalogs): the material catalog, read from materials.txt.
using System;
using System.IO;
using System.Linq;
using Tekla.Structures.Model;

namespace Tekla.Structures.Catalogs
{
    public class MaterialItem
    {
        /// <summary>True when the material is in the catalog (materials.txt beside the stand-in, one name a line).</summary>
        public bool Select(string name) =>
            File.ReadAllLines(ModelStore.DataFile("materials.txt")).Any(l => l.Trim().Equals((name ?? "").Trim(), StringComparison.OrdinalIgnoreCase));
    }
}
