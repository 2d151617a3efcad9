/*
 * Each test gets a fresh temp folder holding a small manifest written by the constructor, and
 * Dispose deletes the folder with everything in it; xUnit builds a new instance for every test.
 * The tests check case-insensitive lookups, null for missing entries, profile API reads of key
 * names and values, and that values written through the API are read back by a new INIFile.
 */
using System;
using System.IO;
using SharedSources;
using Xunit;

namespace EvreRix.Tests
{
    /// <summary>
    /// INI files as the installer reads and writes its manifests: in memory through INIFile and
    /// through the Windows profile API (the kernel32 stand-in under Mono).
    /// </summary>
    public class IniFileTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "EvreRixIni" + Guid.NewGuid().ToString("N"));
        private readonly string file;

        public IniFileTests()
        {
            Directory.CreateDirectory(folder);
            file = Path.Combine(folder, "manifest.ini");
            // The manifest has a leading comment line, a key with spaces around '=' (Kernel), one
            // without (help), and a section with no keys.
            File.WriteAllText(file, "; modules\n[Modules_Release]\nKernel = Modules/kernel/kernel.ini\nhelp=Modules/help/help.ini\n[Empty]\n");
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void LookupIgnoresCaseAndGivesNullForWhatIsMissing()
        {
            var ini = new INIFile(file);

            // The spaces around '=' must not reach the value, and the section and key case must
            // not matter.
            Assert.Equal("Modules/kernel/kernel.ini", ini["modules_release", "KERNEL"]);
            Assert.Null(ini["Modules_Night", "kernel"]);
            Assert.Null(ini["Modules_Release", "author"]);
            // A section that exists but has no keys still answers false.
            Assert.False(ini.DoesParameterExist("Empty", "kernel"));
            // A missing file leaves no sections instead of throwing.
            Assert.Empty(new INIFile(Path.Combine(folder, "missing.ini"))._sections);
        }

        [Fact]
        public void ProfileStringListsKeyNamesWithoutAKeyAndTheValueWithOne()
        {
            var ini = new INIFile(file);

            // Key names keep their case as written and come back in file order.
            Assert.Equal(new[] { "Kernel", "help" }, ini.GetPrivateProfileString("Modules_Release", null, null, file));
            Assert.Equal(new[] { "Modules/help/help.ini" }, ini.GetPrivateProfileString("modules_release", "HELP", null, file));
            Assert.Empty(ini.GetPrivateProfileString("Empty", null, null, file));
        }

        [Fact]
        public void WrittenValuesAreReadBack()
        {
            string written = Path.Combine(folder, "written.ini");

            INIFile.IniWriteValue("bin64", "file", "Modules/kernel/kernel.exe", written);
            INIFile.IniWriteValue("bin64", "size", "100", written);
            INIFile.IniWriteValue("common", "version", "16.0.1", written);
            // Writing bin64/size a second time replaces 100 with 200 rather than adding a
            // duplicate key.
            INIFile.IniWriteValue("bin64", "size", "200", written);

            var ini = new INIFile(written);
            Assert.Equal("Modules/kernel/kernel.exe", ini["bin64", "file"]);
            Assert.Equal("200", ini["bin64", "size"]);
            Assert.Equal("16.0.1", ini["common", "version"]);
        }
    }
}
