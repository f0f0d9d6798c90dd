/*
 * Both sides open the same named mapping, and every write overwrites the int32 length and the text
 * from offset 0, so the newest write replaces the previous one. The reader trusts that length, so
 * bytes left over from an earlier, longer write are never read. Reset writes a zero length, after
 * which ReadAssemblyLists returns no lists.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Text;

namespace Velnoto
{
    // The mapping "Velnoto<SessionId>" through which the plug-in hands its assembly lists to Velnoto Connect.
    // Layout: an int32 byte count, then UTF-8 lines "beamId;explodeSubs;partId,partId,...".
    public class MemMappedFile : IDisposable
    {
        /// <summary>
        /// 1 &lt;&lt; 20 is 1,048,576 bytes, the 4-byte length prefix included.
        /// </summary>
        private const long Capacity = 1 << 20;
        private readonly MemoryMappedFile file;

        public MemMappedFile(string name)
        {
            // CreateOrOpen lets either process come first; the second one with the same name gets
            // the same memory.
            file = MemoryMappedFile.CreateOrOpen(name, Capacity);
        }

        public void Reset()
        {
            Write(string.Empty);
        }

        public void WriteAssemblyLists(Dictionary<int, Tuple<bool, List<int>>> assemblyLists)
        {
            // Key 12 with (true, [3, 5]) gives "12;True;3,5"; bool.ToString writes "True" or
            // "False", which bool.Parse reads back.
            Write(string.Join("\n", assemblyLists.Select(a => string.Format(CultureInfo.InvariantCulture, "{0};{1};{2}",
                a.Key, a.Value.Item1, string.Join(",", a.Value.Item2)))));
        }

        public AssemblyLists ReadAssemblyLists()
        {
            AssemblyLists lists = new AssemblyLists();
            using (MemoryMappedViewAccessor view = file.CreateViewAccessor())
            {
                byte[] bytes = new byte[view.ReadInt32(0)];
                view.ReadArray(4, bytes, 0, bytes.Length);
                foreach (string line in Encoding.UTF8.GetString(bytes).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] fields = line.Split(';');
                    lists.lAssemblyLists.Add(new AssemblyList
                    {
                        iBeamId = int.Parse(fields[0], CultureInfo.InvariantCulture),
                        bExplodeSubs = bool.Parse(fields[1]),
                        lPartIds = fields[2].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(id => int.Parse(id, CultureInfo.InvariantCulture)).ToList()
                    });
                }
            }
            return lists;
        }

        private void Write(string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            // The 4 extra bytes are the length prefix.
            if (bytes.Length + 4 > Capacity)
                throw new InvalidDataException("Assembly lists do not fit the mapped file.");
            using (MemoryMappedViewAccessor view = file.CreateViewAccessor())
            {
                view.Write(0, bytes.Length);
                view.WriteArray(4, bytes, 0, bytes.Length);
            }
        }

        public void Dispose()
        {
            file.Dispose();
        }
    }
}
