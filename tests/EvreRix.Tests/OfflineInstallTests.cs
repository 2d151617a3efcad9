/*
 * Builds an offline package in a temporary folder the way Install writes it. Each module gets its
 * installer under Modules/<name>, its own INI record, and a line in the build sections of the main
 * manifest. The tests then move the current directory into the package and read the modules back
 * with RemoteModulesManager.GetOfflineModulesListByManifest, comparing hashes, sizes, versions and
 * timestamps. The tests change the process-wide current directory and static PublicConstants, so
 * parallel test runs are disabled for the assembly. Dispose restores the directory before it
 * deletes the package.
 */
using System;
using System.IO;
using System.Linq;
using SharedSources;
using EvreRix.Helpers.Modules;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EvreRix.Tests
{
    /// <summary>
    /// An offline package laid out as the "dist" mode writes it (Install.DownloadProcess in
    /// creation mode) and read back as the offline installer reads it, from its own folder.
    /// </summary>
    public class OfflineInstallTests : IDisposable
    {
        private readonly string package = Path.Combine(Path.GetTempPath(), "EvreRixOffline" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Saved before any test moves into the package, so that Dispose can return here before the
        /// package is deleted.
        /// </summary>
        private readonly string startDirectory = Directory.GetCurrentDirectory();

        public OfflineInstallTests()
        {
            PublicConstants.Is64BitOperatingSystem = true;
            PublicConstants.Force32Enabled = false;
            // Duid selects the Modules/<Duid> folder that holds manifest.install.
            PublicConstants.Duid = "En";
            PublicConstants.InstallationFolder = package;
            Directory.CreateDirectory(Path.Combine(package, "Modules", "En"));
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(startDirectory);
            Directory.Delete(package, true);
        }

        private string ManifestPath
        {
            // Built with backslashes; where a path read back is compared, the test turns
            // backslashes into slashes first.
            get { return PublicConstants.InstallationFolder + "\\Modules\\" + PublicConstants.Duid + "\\manifest.install"; }
        }

        /// <summary>
        /// Writes the module file and its records as Install does; by default into all three
        /// build sections of the main manifest.
        /// </summary>
        private RemoteModule AddModule(string name, string content, params string[] sections)
        {
            Directory.CreateDirectory(Path.Combine(package, "Modules", name));
            string file = Path.Combine(package, "Modules", name, name + ".exe");
            File.WriteAllText(file, content);
            // Md5 is stored in upper case. Version and TimeStamp come from the name length, so
            // "kernel" gives 16.0.6 and 20261216 and "help" gives 16.0.4 and 20261214, and each
            // module gets distinct values.
            var module = new RemoteModule
            {
                Name = name,
                Filename = file,
                Md5 = Md5Checker.GetHash(file).ToUpperInvariant(),
                Size = new FileInfo(file).Length,
                Version = "16.0." + name.Length,
                TimeStamp = "2026121" + name.Length
            };

            // The records hold paths relative to the package with forward slashes, so they resolve
            // only while the current directory is the package.
            var relPath = "Modules/" + module.Name + "/" + module.Name + ".ini";
            var exePath = "Modules/" + module.Name + "/" + module.Name + ".exe";
            // When no sections are given, the module is listed under the night, release and
            // release-candidate builds.
            foreach (var section in sections.Length > 0 ? sections : new[] { "Modules_night", "Modules_release", "Modules_release_candidat" })
            {
                INIFile.IniWriteValue(section, module.Name, relPath, ManifestPath);
            }
            // The module's own INI holds the bin64 file, size and MD5, plus the version and
            // timestamp that are read back later.
            INIFile.IniWriteValue("bin64", "file", exePath, PublicConstants.InstallationFolder + "/" + relPath);
            INIFile.IniWriteValue("bin64", "size", module.Size.ToString(), PublicConstants.InstallationFolder + "/" + relPath);
            INIFile.IniWriteValue("bin64", "MD5", module.Md5, PublicConstants.InstallationFolder + "/" + relPath);
            INIFile.IniWriteValue("common", "version", module.Version, PublicConstants.InstallationFolder + "/" + relPath);
            INIFile.IniWriteValue("build", "Timestamp", module.TimeStamp, PublicConstants.InstallationFolder + "/" + relPath);
            return module;
        }

        [Fact]
        public void OfflinePackageModulesAreReadFromTheFolderTheInstallerRunsIn()
        {
            var kernel = AddModule("kernel", "kernel installer");
            AddModule("help", "help installer");
            // The relative paths in the records resolve against the current directory, so the read
            // happens from inside the package.
            Directory.SetCurrentDirectory(package);

            var modules = RemoteModulesManager.GetOfflineModulesListByManifest(ManifestPath, Builds.Types.Release);

            // The release section is expected to list the modules in the order they were added.
            Assert.Equal(new[] { "kernel", "help" }, modules.Select(m => m.Name));
            var read = modules[0];
            // Filename may contain backslashes; they become slashes so that GetFullPath resolves
            // it to the file AddModule wrote.
            Assert.Equal(Path.Combine(package, "Modules", "kernel", "kernel.exe"), Path.GetFullPath(read.Filename.Replace('\\', '/')));
            Assert.True(File.Exists(read.Filename));
            Assert.Equal(kernel.Md5, read.Md5);
            Assert.Equal(kernel.Size, read.Size);
            Assert.Equal(kernel.Version, read.Version);
            Assert.Equal(kernel.TimeStamp, read.TimeStamp);
            Assert.True(read.IsValidMD5());

            // Changing the file after the read makes IsValidMD5 fail, which shows that it hashes
            // the file as it is now on disk.
            File.AppendAllText(kernel.Filename, " changed");
            Assert.False(read.IsValidMD5());
        }

        [Fact]
        public void ReleaseCandidateReadsItsOwnSectionOfTheOfflinePackage()
        {
            AddModule("kernel", "kernel installer");
            // hotfix is listed only in the release-candidate section.
            AddModule("hotfix", "hotfix installer", "Modules_release_candidat");
            Directory.SetCurrentDirectory(package);

            var release = RemoteModulesManager.GetOfflineModulesListByManifest(ManifestPath, Builds.Types.Release);
            // Release reads only the Modules_release section, while the candidate build is
            // expected to list kernel and then hotfix.
            var candidate = RemoteModulesManager.GetOfflineModulesListByManifest(ManifestPath, Builds.Types.Release_Cadidat);

            Assert.Equal(new[] { "kernel" }, release.Select(m => m.Name));
            Assert.Equal(new[] { "kernel", "hotfix" }, candidate.Select(m => m.Name));
            Assert.True(File.Exists(candidate[1].Filename));
        }
    }
}
