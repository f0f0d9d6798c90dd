/*
 * Runs CleanRibbon.exe on temporary ribbon XML files. It checks that the program removes both
 * Velnoto dropdowns, including the one inside a Group, while keeping the other dropdown and the
 * Group, and that it writes no UTF-8 byte order mark. It also checks the return codes: 100 without
 * an argument, 200 for a missing file and 500 for XML that does not parse.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Velnoto.Tests
{
    public class CleanRibbonTests
    {
        /// <summary>
        /// ExecuteAssembly runs the program's Main in this process and returns its return value, so
        /// CleanRibbon.exe must sit beside the test assembly.
        /// </summary>
        static int Run(params string[] args) =>
            AppDomain.CurrentDomain.ExecuteAssembly(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CleanRibbon.exe"), args);

        [Fact]
        public void RemovesEveryVelnotoDropdownAndKeepsTheRest()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "<Ribbon><Tab><DropdownButton Text=\"Velnoto\"><Button Text=\"Export\"/></DropdownButton>" +
                "<Group><DropdownButton Text=\"Velnoto\"/><DropdownButton Text=\"Other\"/></Group></Tab></Ribbon>");

            Assert.Equal(0, Run(file));

            byte[] bytes = File.ReadAllBytes(file);
            // 0xEF is the first byte of a UTF-8 byte order mark.
            Assert.NotEqual(0xEF, bytes[0]);
            var left = XDocument.Load(file).Descendants("DropdownButton").Select(d => (string)d.Attribute("Text"));
            Assert.Equal(new[] { "Other" }, left);
            Assert.Single(XDocument.Load(file).Descendants("Group"));
        }

        [Fact]
        public void ErrorCodes()
        {
            Assert.Equal(100, Run());
            Assert.Equal(200, Run(Path.Combine(Path.GetTempPath(), "no-such-ribbon.xml")));
            string bad = Path.GetTempFileName();
            File.WriteAllText(bad, "<Ribbon><Tab>");
            Assert.Equal(500, Run(bad));
        }
    }
}
