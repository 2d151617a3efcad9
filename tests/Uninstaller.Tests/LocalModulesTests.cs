/*
 * Writes component records through RegistryHelper.WriteComponentInfo and reads them back with
 * LocalModulesManager.GetLocalModules, checking names, command lines, versions and installer
 * technologies. The constructor points PublicConstants at a test company name, a Duid and a
 * folder. Dispose deletes that company's whole key under HKLM\SOFTWARE. The other tests cover the
 * Duid rewrite that happens while modules are read, and which modules NeedCheckUninstallTime
 * selects.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using SharedSources;
using Xunit;

namespace Uninstaller.Tests
{
    /// <summary>
    /// The records the uninstaller reads, under a company name of their own so that they never
    /// meet the keys of the end-to-end run. Mono stores key names in lower case.
    /// </summary>
    public class LocalModulesTests : IDisposable
    {
        /// <summary>
        /// This folder only appears as a path inside the records and is not created.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "EvreRixModules");

        public LocalModulesTests()
        {
            PublicConstants.CompanyName = "EvreRix Tests";
            PublicConstants.Duid = "En";
            PublicConstants.InstallationFolder = folder;
        }

        public void Dispose()
        {
            using (var key = Registry.LocalMachine.OpenSubKey("SOFTWARE", true))
            {
                // The false argument means no exception is thrown when a test never created the
                // key.
                key.DeleteSubKeyTree(PublicConstants.CompanyName, false);
            }
        }

        [Fact]
        public void ComponentRecordsAreReadBackAsLocalModules()
        {
            // The record written for main is expected to come back under the name Kernel.
            Assert.True(RegistryHelper.WriteComponentInfo(new RemoteModule { Name = "main", Version = "16.0.1", TimeStamp = "20261214" }, folder, InstallerTechnologies.InstallerTechnology.NSIS));
            Assert.True(RegistryHelper.WriteComponentInfo(new RemoteModule { Name = "help", Version = "16.0.2", TimeStamp = "20261215" }, folder, InstallerTechnologies.InstallerTechnology.MSI));

            var modules = LocalModulesManager.GetLocalModules(PublicConstants.MainRegistryKey);

            // Ordinal ordering puts the upper-case Kernel ahead of help.
            Assert.Equal(new[] { "Kernel", "help" }, modules.Select(m => m.Name).OrderBy(n => n, StringComparer.Ordinal));
            var kernel = modules.Single(m => m.Name == "Kernel");
            // The install and uninstall command lines are compared with what RegistryHelper itself
            // builds for the same folder, technology and Duid.
            Assert.Equal(RegistryHelper.GetCommandLine(folder, InstallerTechnologies.InstallerTechnology.NSIS, "En"), kernel.CmdLnInst);
            Assert.Equal(RegistryHelper.GetUninstallParam(folder), kernel.CmdLnUninst);
            Assert.Equal("16.0.1", kernel.Version);
            Assert.Equal("20261214", kernel.Timestamp);
            Assert.Equal(InstallerTechnologies.InstallerTechnology.NSIS, kernel.InstallerTechnology);
            var help = modules.Single(m => m.Name == "help");
            Assert.Equal(InstallerTechnologies.InstallerTechnology.MSI, help.InstallerTechnology);
            // The MSI module is expected to have an empty uninstall file name.
            Assert.Equal("", help.FilenameUninst);
        }

        [Fact]
        public void SharedDealerIdIsRewrittenWhenModulesAreRead()
        {
            PublicConstants.Duid = "RU_Dornezo";
            // No modules are found under SOFTWARE here, yet the call is still expected to rewrite
            // the Duid RU_Dornezo to Ru.
            Assert.Empty(LocalModulesManager.GetLocalModules(Registry.LocalMachine.OpenSubKey("SOFTWARE")));
            Assert.Equal("Ru", PublicConstants.Duid);
        }

        [Fact]
        public void OnlyTheRuLocalizationModuleHasItsUninstallTimed()
        {
            // Mono reports neither Windows 7 nor a virtual machine, which time every module.
            PublicConstants.Duid = "Ru";
            // Under Ru the Localization module is timed and kernel is not; under En even the
            // localization module is not timed.
            Assert.True(new LocalModule { Name = "Localization" }.NeedCheckUninstallTime());
            Assert.False(new LocalModule { Name = "kernel" }.NeedCheckUninstallTime());
            PublicConstants.Duid = "En";
            Assert.False(new LocalModule { Name = "localization" }.NeedCheckUninstallTime());
        }
    }
}
