using System.IO;
using System.Linq;

namespace Velnoto.TeklaDB
{
    // Names of the bolt catalog files (.bass) that the Velnoto server gives for a bolt type.
    public static class DBFile
    {
        // The standard name of a bolt type as a file name: trimmed, upper case, no blanks or characters a file name cannot hold.
        public static string GetStandardName(string boltType)
        {
            char[] invalid = Path.GetInvalidFileNameChars().Concat(new[] { ' ', '\\', '/' }).ToArray();
            return new string((boltType ?? string.Empty).Trim().ToUpperInvariant().Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        }
    }
}
