/*
 * Tests for three shared pieces, each run without a model. The JSON reader and writer parse a
 * nested document and write it back out, the Log singleton writes tab-separated error lines to a
 * file, and assembly lists pass through a named memory-mapped file and are then merged per beam.
 * Each test builds its own input and checks the results directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Velnoto.json;
using Xunit;

namespace Velnoto.Tests
{
    public class SharedLibraryTests
    {
        [Fact]
        public void JsonReadsTypesEscapesAndNestedValuesAndWritesThemBack()
        {
            string text = "{\"Session\":{\"units\":\"in\\\"\\u0041\\n\",\"gap\":0.5},\"7\":{\"Connections\":{\"12\":{\"id\":3,\"big\":-2e3,\"flag\":true,\"none\":null,\"holes\":[]}}}}";
            TextReader reader = new StringReader(text);
            JsonObject root = JsonObject.ReadObject(ref reader);
            JsonNamedValue comp = root.lItems[1];
            JsonNamedValue conn = comp.GetNamedValue("Connections").GetObjectList()[0];

            Assert.Equal("in\"A\n", root.lItems[0].GetString("units"));
            Assert.Equal(JValueType.jint, conn.GetNamedValue("id").Type);
            Assert.Equal(JValueType.jdouble, conn.GetNamedValue("big").Type);
            Assert.Equal(-2000.0, conn.GetDouble("big"));
            // comp holds "id" only inside Connections/"12", yet GetInt still returns 3. With the
            // extra arguments -1 and 1, the same lookup returns -1.
            Assert.Equal(3, comp.GetInt("id"));
            Assert.Equal(-1, comp.GetInt("id", -1, 1));
            Assert.True(conn.GetBool("flag", false));
            Assert.Equal(JValueType.jnull, conn.GetNamedValue("none").Type);
            Assert.Equal(JValueType.jarray, conn.GetNamedValue("holes").Type);
            Assert.Equal(text.Replace("-2e3", "-2000").Replace("\\u0041", "A"), root.ToString());
        }

        [Fact]
        public void LogWritesOneLinePerErrorAndSaysWhenItHasNoFile()
        {
            // With no filename set, WriteError returns false.
            Log.Instance.SetFilename(null);
            Assert.False(Log.Instance.WriteError(1, 2, "M", "S", Log.PartType.ShearPlate, 5, "lost"));

            string file = Path.GetTempFileName();
            Log.Instance.SetFilename(file);
            // The tab inside the message is written as a space (see the expected lines), so each
            // record stays one tab-separated line. Error is the level when none is passed.
            Assert.True(Log.Instance.WriteError(7, 12, "MAIN", "SEC", Log.PartType.ShearPlate, 3, "bad\tvalue"));
            Assert.True(Log.Instance.WriteError(7, 12, "MAIN", "SEC", Log.PartType.BeamPrep, 4, "check", Log.ErrLevel.Warning));
            // The log is closed before the file is read back.
            Log.Instance.Close();

            Assert.Equal(new[] { "Error\t7\t12\tMAIN\tSEC\tShear Plate\t3\tbad value", "Warning\t7\t12\tMAIN\tSEC\tBeam Prep\t4\tcheck" },
                File.ReadAllLines(file));
        }

        [Fact]
        public void AssemblyListsGoThroughTheMappedFileAndMergePerBeam()
        {
            // A fresh name per run keeps this mapping apart from any other.
            using (MemMappedFile plugin = new MemMappedFile("Velnoto" + Guid.NewGuid().ToString("N")))
            {
                plugin.WriteAssemblyLists(new Dictionary<int, Tuple<bool, List<int>>> { { 10, Tuple.Create(true, new List<int> { 11, 12 }) } });
                AssemblyLists all = plugin.ReadAssemblyLists();
                // Beam 10's ids merge into 11, 12, 13 with the duplicate 12 dropped, and its
                // bExplodeSubs flag from the written entry survives. Beam 20 is appended as a new
                // list.
                all.ConcatLists(new AssemblyLists { lAssemblyLists = { new AssemblyList { iBeamId = 10, lPartIds = { 12, 13 } }, new AssemblyList { iBeamId = 20, lPartIds = { 21 } } } });

                Assert.Equal(new[] { 10, 20 }, all.lAssemblyLists.Select(l => l.iBeamId));
                Assert.Equal(new[] { 11, 12, 13 }, all.lAssemblyLists[0].lPartIds);
                Assert.True(all.lAssemblyLists[0].bExplodeSubs);

                // After Reset, reading the mapping yields no lists.
                plugin.Reset();
                Assert.Empty(plugin.ReadAssemblyLists().lAssemblyLists);
            }
        }
    }
}
