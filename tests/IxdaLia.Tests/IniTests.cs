/*
 * Checks the INI helper in two forms: static calls that take the file path each time, and
 * instances bound to a path given to the constructor. Each test uses its own temp file, which
 * Dispose deletes.
 */
using System;
using System.IO;
using IxdaLia.Pure.Utils.Files;
using Xunit;

namespace IxdaLia.Tests
{
    public class IniTests : IDisposable
    {
        private readonly string _path = Path.Combine(Path.GetTempPath(), $"ini-{Guid.NewGuid():N}.ini");

        public void Dispose() => File.Delete(_path);

        [Fact]
        public void BoundHelper_WritesReadsListsAndDeletes()
        {
            // Binding to a file that does not exist yet throws ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => new IniHelper(_path));
            Assert.NotEqual(0, IniHelper.Write("App", "Name", "值 one", _path)); // creates the file
            var ini = new IniHelper(_path);
            ini.Write("App", "Port", "80");
            ini.Write("Db", "Host", "h");
            ini.Write("App", "Port", "81");
            // Writing Port again replaces its value in place, sections keep the order they were
            // first written in, and lines end in CRLF.
            Assert.Equal("[App]\r\nName=值 one\r\nPort=81\r\n[Db]\r\nHost=h\r\n", File.ReadAllText(_path));
            Assert.Equal("值 one", ini.Read("App", "Name", "d"));
            Assert.Equal("d", ini.Read("App", "Missing", "d"));
            Assert.Equal(new[] { "App", "Db" }, ini.GetSections());
            Assert.Equal(new[] { "Name", "Port" }, ini.GetKeys("App"));
            Assert.Equal(new[] { "Name=值 one", "Port=81" }, ini.GetKeyPairs("App"));
            Assert.Empty(ini.GetKeyPairs("None"));
            Assert.Empty(ini.GetKeys("None"));
            Assert.NotEqual(0, ini.DeleteKey("App", "Name"));
            Assert.NotEqual(0, ini.DeleteSection("Db"));
            Assert.Equal("[App]\r\nPort=81\r\n", File.ReadAllText(_path));
        }

        [Fact]
        public void ExistingFile_MatchesWithoutCase_TrimsAndKeepsLayout()
        {
            // The file mixes a comment, a padded section name, padded and quoted values and a
            // blank line, all with LF endings.
            File.WriteAllText(_path, "; top\n[ Main ]\n  Key = \"quoted \" \nOther='x'\n\n[Next]\nA=1\n");
            // Section and key names match regardless of case and padding; the quotes around a
            // value are stripped but the space inside them stays.
            Assert.Equal("quoted ", IniHelper.Read("MAIN", "key", "", _path));
            Assert.Equal("x", IniHelper.Read("main", "OTHER", "", _path));
            Assert.Equal(new[] { "Key=\"quoted \"", "Other='x'" }, IniHelper.GetKeyPairs(_path, "main"));
            IniHelper.Write("main", "New", "v", _path);
            IniHelper.Write("MAIN", "KEY", "k", _path);
            // An existing key is rewritten under the caller's spelling of its name, a new key goes
            // after the last key of its section, and the LF endings and other lines stay as they
            // were.
            Assert.Equal("; top\n[ Main ]\nKEY=k\nOther='x'\nNew=v\n\n[Next]\nA=1\n", File.ReadAllText(_path));
            new IniHelper(_path).DeleteSection("MAIN");
            // Deleting a section removes its header, its keys and the blank line after it.
            Assert.Equal("; top\n[Next]\nA=1\n", File.ReadAllText(_path));
        }

        [Fact]
        public void Read_CutsLongValuesTo1023Chars()
        {
            IniHelper.Write("S", "K", new string('x', 2000), _path);
            // Of the 2000 characters written, only the first 1023 are read back.
            Assert.Equal(new string('x', 1023), IniHelper.Read("S", "K", "", _path));
        }
    }
}
