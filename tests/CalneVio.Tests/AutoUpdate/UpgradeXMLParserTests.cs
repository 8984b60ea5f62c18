using System.Collections.Generic;
using System.IO;
using CalneVio.AutoUpdate;
using Xunit;

namespace CalneVio.Tests.AutoUpdate
{
    public class UpgradeXMLParserTests
    {
        /// <summary>
        /// The GUID texts are literal braces, not format slots: the string is written out
        /// unchanged, and the first test expects "{2}" back.
        /// </summary>
        private const string Manifest = @"<Updates>
  <Update><Name>Old</Name><Version>6.0.0.1</Version><GUID>{0}</GUID><Language>1033</Language></Update>
  <Update><Name>French</Name><Version>6.0.1.4</Version><GUID>{1}</GUID><Language>1036</Language></Update>
  <Update>
    <Name>Desktop 6.0.1</Name><Version>6.0.1.4</Version><GUID>{2}</GUID>
    <FormattedDescription>{\rtf1 New}</FormattedDescription><Billboard>http://h/b.png</Billboard>
    <ReleaseNotesUrl>http://h/notes</ReleaseNotesUrl><Language>1036</Language><Language>1033</Language>
    <File><RemotePath>http://h/desktop.msi</RemotePath><LocalName>desktop.msi</LocalName>
      <Execute Type='MSI' Install='true' Params='REBOOT=ReallySuppress' />
      <Execute Type='EXE' Install='false' Path='tools\cleanup.exe' />
    </File>
  </Update>
</Updates>";

        private static List<UpgradeXMLParser._UpdateInfo> Parse(string xml, string language, out bool found)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, xml);
            var updates = new List<UpgradeXMLParser._UpdateInfo>();
            using (var parser = new UpgradeXMLParser())
                found = parser.ParseUpgradeXML(path, updates, "6.0.0.1", language, true);
            File.Delete(path);
            return updates;
        }

        [Fact]
        public void ReadsNewerEntryForTheLanguageWithItsFilesAndSteps()
        {
            var updates = Parse(Manifest, "1033", out bool found);

            Assert.True(found);
            // Old lists 1033 but carries the current version, and French lists only 1036, so the
            // third entry is the only one that may be returned.
            var update = Assert.Single(updates);
            Assert.Equal("Desktop 6.0.1", update.Name);
            Assert.Equal("6.0.1.4", update.Version);
            Assert.Equal("{2}", update.GUID);
            Assert.Equal(@"{\rtf1 New}", update.FormattedDescription);
            Assert.Equal("http://h/notes", update.ReleaseNotesUrl);
            Assert.True(update.LanguageMatched);

            var file = Assert.Single(update._ListInfo);
            Assert.Equal("desktop.msi", file.LocalName);
            Assert.Equal(2, file._ListExeAttr.Count);
            Assert.Equal(UpgradeXMLParser._UpdateType.Msi, file._ListExeAttr[0].UpdateType);
            Assert.True(file._ListExeAttr[0].Install);
            // The MSI step has no Path attribute and is expected to come back as an empty string,
            // not null.
            Assert.Equal("", file._ListExeAttr[0].Path);
            Assert.Equal("REBOOT=ReallySuppress", file._ListExeAttr[0].Params);
            Assert.Equal(UpgradeXMLParser._UpdateType.Process, file._ListExeAttr[1].UpdateType);
            Assert.False(file._ListExeAttr[1].Install);
            Assert.Equal(@"tools\cleanup.exe", file._ListExeAttr[1].Path);
        }

        [Fact]
        public void EntriesForNoMatchingLanguageComeBackUnmatched()
        {
            var updates = Parse(Manifest, "1041", out bool found);

            Assert.True(found);
            Assert.Equal(2, updates.Count);
            Assert.All(updates, u => Assert.False(u.LanguageMatched));
        }

        [Fact]
        public void BrokenManifestIsLoggedAndGivesFalse()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "<Updates><Update>");
            var lines = new List<string>();
            var parser = new UpgradeXMLParser();
            parser.LogLineAvailable += lines.Add;

            Assert.False(parser.ParseUpgradeXML(path, new List<UpgradeXMLParser._UpdateInfo>(), "6.0.0.1", "1033", true));
            Assert.Single(lines);
            File.Delete(path);
        }
    }
}
