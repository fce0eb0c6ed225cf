using System;
using System.IO;
using System.Linq;
using System.Xml;
using PSCreateDefaultProfile;
using Xunit;

namespace PSCreateDefaultProfile.Tests
{
    public class MacroFileTests
    {
        // The code joins paths with "\\"; on Linux that backslash is part of the file name
        // (the files land beside dir, not in it), so each is read through the same string.
        private static string[] KeyValues(string file)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            return doc.SelectNodes("/ROOT/KEY/KEYVALUE").Cast<XmlElement>()
                .Select(e => e.GetAttribute("state") + " " + e.InnerText).ToArray();
        }

        [Fact]
        public void ProfileMacrosPressAndReleaseTheirKeysInReverseOrder()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            try
            {
                Startup.newMacro_Game_Bar(dir);
                Startup.newMacro_Win_D(dir);

                Assert.Equal(new[] { "down 0x5b", "down 0x47", "up 0x47", "up 0x5b" }, KeyValues(dir + "\\Game Bar.xml"));
                Assert.Equal(new[] { "down 0x5b", "down 0x44", "up 0x44", "up 0x5b" }, KeyValues(dir + "\\Win + D.xml"));
            }
            finally
            {
                File.Delete(dir + "\\Game Bar.xml");
                File.Delete(dir + "\\Win + D.xml");
            }
        }
    }
}
