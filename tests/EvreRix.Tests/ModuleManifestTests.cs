/*
 * Writes module manifests as INI text into a per-instance temporary folder and checks what
 * RemoteModule.FromManifestFile reads from them on a 64-bit platform. The constructor sets the
 * platform flags and creates the folder before each test runs. Dispose deletes the folder and
 * every manifest written into it. One test reads a full manifest that has a mirror and an MSI
 * file; the other reads a minimal manifest that falls back to defaults, and one that lacks the
 * 64-bit section.
 */
using System;
using System.IO;
using SharedSources;
using Xunit;

namespace EvreRix.Tests
{
    /// <summary>
    /// One module's manifest, as the online installer downloads it, read by
    /// RemoteModule.FromManifestFile.
    /// </summary>
    public class ModuleManifestTests : IDisposable
    {
        /// <summary>
        /// A new GUID for each test instance keeps the manifests of separate tests apart.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "EvreRixManifest" + Guid.NewGuid().ToString("N"));

        public ModuleManifestTests()
        {
            // With a 64-bit system and no forced 32-bit mode, the tests expect the bin64 section
            // to be the one read.
            PublicConstants.Is64BitOperatingSystem = true;
            PublicConstants.Force32Enabled = false;
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private string WriteManifest(string text)
        {
            // Each call gets its own file name, so one test can write several manifests, or a
            // stand-alone module file, into the same folder.
            string file = Path.Combine(folder, Guid.NewGuid().ToString("N") + ".ini");
            File.WriteAllText(file, text);
            return file;
        }

        [Fact]
        public void ManifestWithMirrorAndMsiGivesBothUrlsAndTheMsiTechnology()
        {
            var module = RemoteModule.FromManifestFile("help", WriteManifest(
                "[common]\nversion=16.0.7\nhotfix=2\n[build]\nTimestamp=20261214\n" +
                "[bin64]\nfile=https://a.example/help64.MSI\nfile_mirror=https://b.example/help64.msi\nmd5=0123abcd\nsize=4096\n"));

            // Urls keep the main file first and the mirror second, in the order they are written.
            Assert.Equal(new[] { "https://a.example/help64.MSI", "https://b.example/help64.msi" }, module.Urls);
            // The file name is built from the module name plus a lower-case extension, even though
            // the URL ends in upper-case .MSI.
            Assert.Equal("help.msi", module.Filename);
            Assert.Equal(InstallerTechnologies.InstallerTechnology.MSI, module.InstallerTechnology);
            Assert.Equal("0123abcd", module.Md5);
            Assert.Equal(4096, module.Size);
            Assert.Equal("16.0.7", module.Version);
            Assert.Equal("20261214", module.TimeStamp);
            Assert.Equal("2", module.HotFix);
        }

        [Fact]
        public void MinimalManifestFallsBackToDefaultsAndOneWithoutThisPlatformsFileIsRejected()
        {
            var module = RemoteModule.FromManifestFile("kernel", WriteManifest(
                "[bin32]\nfile=https://a.example/kernel32.msi\n[bin64]\nfile=https://a.example/kernel64.exe\n[common]\nversion=16.0.1\n"));

            // Without file_mirror, the main URL is expected in both places.
            Assert.Equal(new[] { "https://a.example/kernel64.exe", "https://a.example/kernel64.exe" }, module.Urls);
            Assert.Equal("kernel.exe", module.Filename);
            // An .exe file is expected to map to NSIS.
            Assert.Equal(InstallerTechnologies.InstallerTechnology.NSIS, module.InstallerTechnology);
            // A missing md5, size or build timestamp falls back to "0", 0 and an empty string.
            Assert.Equal("0", module.Md5);
            Assert.Equal(0, module.Size);
            Assert.Equal("", module.TimeStamp);
            // Filename points at a file of arbitrary content, and with Md5 "0" IsValidMD5 is still
            // expected to pass.
            module.Filename = WriteManifest("any content");
            Assert.True(module.IsValidMD5());

            // A manifest with only a bin32 section offers nothing for this 64-bit platform, so
            // null is expected.
            Assert.Null(RemoteModule.FromManifestFile("broken", WriteManifest("[bin32]\nfile=https://a.example/kernel32.exe\n")));
        }
    }
}
