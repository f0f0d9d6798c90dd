using System;
using System.Collections.Generic;
using System.Globalization;
using Tekla.Structures.Catalogs;
using Tekla.Structures.Model;

namespace Velnoto
{
    // The bolt assemblies of the model's catalog, to check the bolt types a session uses.
    public class BoltAssemblyFinder
    {
        private readonly List<BoltItem> items = new List<BoltItem>();

        /// <summary>
        /// Reads the whole bolt catalog once. An entry added to the catalog afterwards is seen only
        /// by a new instance, so the import builds a new finder after fetching a bass file.
        /// </summary>
        public BoltAssemblyFinder(Model model)
        {
            BoltItemEnumerator boltItems = new CatalogHandler().GetBoltItems();
            while (boltItems.MoveNext())
            {
                items.Add(boltItems.Current);
            }
        }

        // True when the catalog has bolt assemblies of this standard.
        public bool GetBoltType(string boltType)
        {
            return items.Exists(b => string.Equals(b.Standard, boltType, StringComparison.OrdinalIgnoreCase));
        }

        // True when the catalog has the bolt group's standard in its diameter.
        public bool GetBoltType(json.JsonNamedValue boltGroup)
        {
            string boltType = boltGroup.GetString("bolts_type", string.Empty);
            double diameter = boltGroup.GetDouble("bolt_diameter", -1);
            // A negative diameter, the default when the group has none, matches any size of the
            // standard. Otherwise sizes within 0.01 count as equal: 19.05 matches 19.045 but not
            // 19.08.
            return items.Exists(b => string.Equals(b.Standard, boltType, StringComparison.OrdinalIgnoreCase) && (diameter < 0 || Math.Abs(b.Size - diameter) < 0.01));
        }
    }
}
