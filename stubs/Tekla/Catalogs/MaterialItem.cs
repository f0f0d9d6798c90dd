// Stand-in for Tekla Structures' Open API (Tekla.Structures.Catalogs): the material catalog, read from materials.txt.
using System;
using System.Collections;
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

    /// <summary>A profile of the catalog (profiles.csv); the table holds no user-defined profile parameters.</summary>
    public class LibraryProfileItem
    {
        public ArrayList aProfileItemUserParameters { get; } = new ArrayList();

        public bool Select(string name) => ProfileData.Get(name) != null;
    }

    public class ProfileItemParameter
    {
        public string Property { get; set; } = string.Empty;
    }
}
