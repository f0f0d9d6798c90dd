// Stand-in for Tekla Structures' Open API (Tekla.Structures.Catalogs): the bolt assembly catalog and profile items.
// Bolt assemblies are "standard;size" lines: bolts.txt beside the stand-in (the shipped catalog) and bolts.txt in the
// model folder (what was imported into the model). A .bass file, as the stand-in imports it, holds such lines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Tekla.Structures.Model;

namespace Tekla.Structures.Catalogs
{
    public class BoltItem
    {
        public string Standard { get; set; } = string.Empty;

        public double Size { get; set; }
    }

    public class BoltItemEnumerator : IEnumerator, IEnumerable
    {
        private readonly List<BoltItem> items;
        private int index = -1;

        internal BoltItemEnumerator(List<BoltItem> items) { this.items = items; }

        public BoltItem Current => index >= 0 && index < items.Count ? items[index] : null;

        object IEnumerator.Current => Current;

        public int GetSize() => items.Count;

        public bool MoveNext() => ++index < items.Count;

        public void Reset() => index = -1;

        public IEnumerator GetEnumerator() => this;
    }

    public class CatalogHandler
    {
        private static string ModelCatalog => ModelStore.Connected ? Path.Combine(ModelStore.ModelPath, "bolts.txt") : null;

        private static IEnumerable<BoltItem> Read(string file) =>
            file == null || !File.Exists(file) ? Enumerable.Empty<BoltItem>() :
            File.ReadAllLines(file).Select(l => l.Split(';')).Where(c => c.Length >= 2 && c[0].Trim().Length > 0 && !c[0].StartsWith("#"))
                .Select(c => new BoltItem { Standard = c[0].Trim(), Size = double.Parse(c[1].Trim(), CultureInfo.InvariantCulture) });

        public BoltItemEnumerator GetBoltItems() => new BoltItemEnumerator(Read(ModelStore.DataFile("bolts.txt")).Concat(Read(ModelCatalog)).ToList());

        /// <summary>Imports the bolt assemblies of every .bass file in the folder into the model's catalog.</summary>
        public bool ImportBoltItems(string directory)
        {
            if (ModelCatalog == null || !Directory.Exists(directory)) return false;
            // a Windows path "<directory>\x.bass" names a file beside the folder here
            var parent = Path.GetDirectoryName(Path.GetFullPath(directory).TrimEnd('/'));
            var windowsNamed = Directory.GetFiles(parent).Where(f => Path.GetFileName(f).StartsWith(Path.GetFileName(directory.TrimEnd('/')) + "\\") && f.EndsWith(".bass"));
            var lines = Directory.GetFiles(directory, "*.bass").Concat(windowsNamed).SelectMany(f => Read(f))
                .Select(b => b.Standard + ";" + b.Size.ToString(CultureInfo.InvariantCulture)).ToList();
            if (lines.Count == 0) return false;
            File.AppendAllLines(ModelCatalog, lines);
            return true;
        }
    }

    public abstract class ProfileItem
    {
        public enum ProfileItemTypeEnum { PROFILE_UNKNOWN, PROFILE_I, PROFILE_L, PROFILE_U, PROFILE_PL, PROFILE_D, PROFILE_P, PROFILE_M }

        public ProfileItemTypeEnum ProfileItemType { get; protected set; } = ProfileItemTypeEnum.PROFILE_UNKNOWN;

        protected static ProfileItemTypeEnum TypeOf(string type)
        {
            switch (type)
            {
                case "I": return ProfileItemTypeEnum.PROFILE_I;
                case "L": return ProfileItemTypeEnum.PROFILE_L;
                case "U": return ProfileItemTypeEnum.PROFILE_U;
                case "B": return ProfileItemTypeEnum.PROFILE_PL;
                case "RO": return ProfileItemTypeEnum.PROFILE_D;
                case "M": return ProfileItemTypeEnum.PROFILE_P;
                default: return ProfileItemTypeEnum.PROFILE_UNKNOWN;
            }
        }
    }

    /// <summary>A profile of the library (profiles.csv).</summary>
    public class LibraryProfileItem : ProfileItem
    {
        public bool Select(string profileName)
        {
            var p = ProfileData.Get(profileName);
            ProfileItemType = p == null || ProfileData.IsParametric(profileName) ? ProfileItemTypeEnum.PROFILE_UNKNOWN : TypeOf(p.Type);
            return ProfileItemType != ProfileItemTypeEnum.PROFILE_UNKNOWN;
        }

        /// <summary>The profile's user-defined parameters: none, profiles.csv holds none.</summary>
        public ArrayList aProfileItemUserParameters { get; } = new ArrayList();
    }

    public class ProfileItemParameter
    {
        public string Property { get; set; } = string.Empty;
    }

    /// <summary>A parametric profile (plates "PL10*200", "BL...").</summary>
    public class ParametricProfileItem : ProfileItem
    {
        public bool Select(string profileName)
        {
            ProfileItemType = ProfileData.IsParametric(profileName) ? TypeOf(ProfileData.Get(profileName).Type) : ProfileItemTypeEnum.PROFILE_UNKNOWN;
            return ProfileItemType != ProfileItemTypeEnum.PROFILE_UNKNOWN;
        }
    }
}
