/*
 * Resets PublicConstants to a fixed 64-bit release setup before each test, with a company name
 * used only by this suite. The tests check the ExecuteCommand value that WriteInstallInfo stores
 * under the main registry key, and the command lines GetCommandLine builds for NSIS and MSI
 * installers. PublicConstants is static, so the constructor's reset stops one test's
 * Force32Enabled or folder change from carrying into the next. Dispose removes the company's keys
 * from both the native and WOW6432Node views.
 */
using System;
using System.IO;
using Microsoft.Win32;
using SharedSources;
using Xunit;

namespace EvreRix.Tests
{
    /// <summary>
    /// The install record in the registry and the command lines handed to module installers.
    /// Keys go under a company name of this suite's own, removed afterwards; Mono keeps the
    /// registry under /etc/mono/registry.
    /// </summary>
    public class InstallRecordsTests : IDisposable
    {
        /// <summary>
        /// A name of its own means Dispose's DeleteSubKeyTree touches only keys this suite wrote.
        /// </summary>
        private const string Company = "EvreRix Installer Tests";
        private readonly string folder = Path.Combine(Path.GetTempPath(), "EvreRix Records");

        public InstallRecordsTests()
        {
            PublicConstants.CompanyName = Company;
            PublicConstants.ShortName = "EvreRix";
            PublicConstants.CamVersion = "16";
            PublicConstants.ExeName = "EvreRixCAM";
            PublicConstants.Duid = "En";
            PublicConstants.Build = Builds.Types.Release;
            PublicConstants.Is64BitOperatingSystem = true;
            PublicConstants.Force32Enabled = false;
            PublicConstants.InstallationFolder = folder;
        }

        public void Dispose()
        {
            using (var software = Registry.LocalMachine.OpenSubKey("SOFTWARE", true))
            {
                // False for throwOnMissingSubKey, because the command-line tests write no keys and
                // the company key may not exist.
                software.DeleteSubKeyTree(Company, false);
                using (var wow = software.OpenSubKey("WOW6432Node", true))
                {
                    wow?.DeleteSubKeyTree(Company, false);
                    // An empty WOW6432Node is removed so the suite leaves none behind; one that
                    // still holds other keys or values is kept.
                    if (wow != null && wow.SubKeyCount == 0 && wow.ValueCount == 0)
                    {
                        software.DeleteSubKey("WOW6432Node", false);
                    }
                }
            }
        }

        private static string ReadExecuteCommand()
        {
            // The key is disposed after one read. If WriteInstallInfo wrote no key, GetValue fails
            // and the test fails with it.
            using (var key = PublicConstants.MainRegistryKey)
            {
                return (string)key.GetValue("ExecuteCommand");
            }
        }

        [Fact]
        public void InstallInfoPointsAtThe64BitExecutable()
        {
            Assert.True(RegistryHelper.WriteInstallInfo());

            // The expected value is the folder, then "\Bin64\", then ExeName plus ".exe", joined
            // with backslashes. GetCAMExeFileName must give the same path as the one written.
            Assert.Equal(folder + "\\Bin64\\EvreRixCAM.exe", ReadExecuteCommand());
            Assert.Equal(RegistryHelper.GetCAMExeFileName(), ReadExecuteCommand());

            // Choosing the default folder again after a custom one installs there.
            string defaultFolder = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\" + Company + "\\" + PublicConstants.DistribName;
            // Writing again for the default Program Files folder must replace the earlier
            // ExecuteCommand.
            PublicConstants.InstallationFolder = defaultFolder;
            Assert.True(RegistryHelper.WriteInstallInfo());
            Assert.Equal(defaultFolder + "\\Bin64\\EvreRixCAM.exe", ReadExecuteCommand());
        }

        [Fact]
        public void Forced32BitInstallInfoGoesUnderWow6432NodeAndPointsAtBin32()
        {
            PublicConstants.Force32Enabled = true;

            Assert.True(RegistryHelper.WriteInstallInfo());

            Assert.Equal(folder + "\\Bin32\\EvreRixCAM.exe", ReadExecuteCommand());
            Assert.Equal(RegistryHelper.GetCAMExeFileName(), ReadExecuteCommand());
            // With Force32Enabled, the key named ShortName + " " + CamVersion ("EvreRix 16")
            // exists only under WOW6432Node and not in the native view.
            using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\" + Company + @"\EvreRix 16"))
            {
                Assert.NotNull(key);
            }
            using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\" + Company + @"\EvreRix 16"))
            {
                Assert.Null(key);
            }
        }

        [Fact]
        public void NsisCommandLineIsSilentEndsWithTheFolderAndForces32BitWhenAsked()
        {
            string cmd = RegistryHelper.GetCommandLine(folder, InstallerTechnologies.InstallerTechnology.NSIS, "En");

            // Silent NSIS flags come first and "En" maps to /lang=1033. The folder goes unquoted
            // as the last argument, after "/D=".
            Assert.StartsWith("/NCRC /S ", cmd);
            Assert.Contains(" /lang=1033 ", cmd);
            Assert.EndsWith(" /D=" + folder, cmd);

            PublicConstants.Force32Enabled = true;
            // Force32 only adds "/Force32 " in front of an otherwise identical command line.
            Assert.Equal("/Force32 " + cmd, RegistryHelper.GetCommandLine(folder, InstallerTechnologies.InstallerTechnology.NSIS, "En"));
        }

        [Fact]
        public void MsiCommandLineLogsOnlyWithALogFileAndHidesOnlyNonSystemComponents()
        {
            // Only the non-system call passes a log file; the system-component call passes true
            // and no log path.
            string visible = RegistryHelper.GetCommandLine(folder, InstallerTechnologies.InstallerTechnology.MSI, "De", false, "/tmp/msi.log");
            string system = RegistryHelper.GetCommandLine(folder, InstallerTechnologies.InstallerTechnology.MSI, "De", true);

            foreach (var cmd in new[] { visible, system })
            {
                Assert.Contains(" INSTALLPATH=\"" + folder + "\" ", cmd);
                Assert.Contains(" TRANSFORMS=\":De\"", cmd);
            }
            // The log switch appears only when a log file is given, and ARPSYSTEMCOMPONENT=1 only
            // for the non-system component.
            Assert.Contains(" /lv \"/tmp/msi.log\" ", visible);
            Assert.Contains(" ARPSYSTEMCOMPONENT=1", visible);
            Assert.DoesNotContain("/lv", system);
            Assert.DoesNotContain("ARPSYSTEMCOMPONENT", system);
        }
    }
}
