/*
 * End-to-end tests that write the install, component and uninstall records, then start
 * uninstaller.exe under Mono from a folder that holds only that file. Each component's Remote
 * value points to a shell script that saves its arguments into <name>.args. The test then checks
 * the arguments that each module's uninstaller received. DeleteRecords clears the records before
 * and after each test. Parallel runs are disabled for the assembly because the tests share the
 * registry, the static PublicConstants and child processes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using SharedSources;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Uninstaller.Tests
{
    /// <summary>
    /// Runs uninstaller.exe as the installer does: copied alone into an empty folder and started
    /// under Mono. Mono keeps registry keys it has opened in memory, so what the other process
    /// removed is read through GetSubKeyNames, which looks at the store itself.
    /// </summary>
    public class UninstallerTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "EvreRixUninstall" + Guid.NewGuid().ToString("N"));

        public UninstallerTests()
        {
            Directory.CreateDirectory(folder);
            // Loads the manifest embedded in the program, so PublicConstants holds the same key
            // and distribution names that the uninstaller uses.
            using (var manifest = new StreamReader(typeof(Program).Assembly.GetManifestResourceStream("InstallerManifest.ini")))
            {
                PublicConstants.LoadManifestParams(manifest.ReadToEnd());
            }
            PublicConstants.InstallationFolder = folder;
            // Removes records left by an earlier run, so each test starts with none.
            DeleteRecords();
        }

        public void Dispose()
        {
            DeleteRecords();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void UninstallerRunsEachModuleUninstallerAndRemovesTheRecords()
        {
            Assert.True(RegistryHelper.WriteInstallInfo());
            foreach (var name in new[] { "kernel", "help" })
            {
                var module = new RemoteModule { Name = name, Version = "16.0." + name.Length, TimeStamp = "20261214" };
                Assert.True(RegistryHelper.WriteComponentInfo(module, folder, InstallerTechnologies.InstallerTechnology.NSIS));
                // Remote is replaced by the recording script, so the uninstaller runs that script
                // for the component.
                using (var key = Registry.LocalMachine.OpenSubKey(PublicConstants.MainRegkey + "\\Components\\" + name, true))
                {
                    key.SetValue("Remote", WriteRecordingScript(name));
                    // Flushed so that the child process sees the value, because Mono keeps keys it
                    // has opened in memory.
                    key.Flush();
                }
            }
            Assert.True(RegistryHelper.WriteUninstallInfo());
            // The parent keys are flushed as well before the other process starts.
            Flush(PublicConstants.MainRegkey);
            Flush(PublicConstants.UninstallRegKey + "\\" + PublicConstants.DistribName);

            // Runs the uninstaller with /s and expects exit code 0.
            Assert.Equal(0, RunUninstallerAlone("/s"));

            // The script writes one argument per line. Joining the lines with spaces and stripping
            // the quotes from the expected string compares the arguments as the shell split them.
            string expectedArgs = RegistryHelper.GetUninstallParam(folder).Replace("\"", "");
            Assert.Equal(expectedArgs, string.Join(" ", File.ReadAllLines(Path.Combine(folder, "kernel.args"))));
            Assert.Equal(expectedArgs, string.Join(" ", File.ReadAllLines(Path.Combine(folder, "help.args"))));
            // Checked through GetSubKeyNames, because keys cached in this process could still show
            // the removed records.
            Assert.False(SubKeyExists(PublicConstants.BasicRegKey, PublicConstants.DistribName));
            Assert.False(SubKeyExists(PublicConstants.UninstallRegKey, PublicConstants.DistribName));
        }

        [Fact]
        public void UninstallerEndsAtOnceWhenNothingIsInstalled()
        {
            var watch = Stopwatch.StartNew();
            Assert.Equal(0, RunUninstallerAlone("/s"));
            // Without records, the run must finish well within 30 seconds.
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30));
            Assert.False(SubKeyExists(PublicConstants.BasicRegKey, PublicConstants.DistribName));
        }

        private int RunUninstallerAlone(string args)
        {
            // The alone folder holds only the copied executable, so nothing else sits next to the
            // uninstaller when it runs.
            string alone = Path.Combine(folder, "alone");
            Directory.CreateDirectory(alone);
            File.Copy(typeof(Program).Assembly.Location, Path.Combine(alone, "uninstaller.exe"), true);
            // UseShellExecute false lets the process start mono directly, with the given working
            // directory.
            var psi = new ProcessStartInfo("mono", "uninstaller.exe " + args) { WorkingDirectory = alone, UseShellExecute = false };
            using (var process = Process.Start(psi))
            {
                // The two-minute limit makes a hang fail the test and keeps it from blocking the
                // run.
                Assert.True(process.WaitForExit(120000));
                return process.ExitCode;
            }
        }

        private string WriteRecordingScript(string name)
        {
            string script = Path.Combine(folder, name + "-uninstall.sh");
            // printf '%s\n' writes each argument the script receives on its own line.
            File.WriteAllText(script, "#!/bin/sh\nprintf '%s\\n' \"$@\" > '" + Path.Combine(folder, name + ".args") + "'\n");
            // Made executable so that it can be started directly by its path.
            Process.Start("chmod", "+x \"" + script + "\"").WaitForExit();
            return script;
        }

        private static void Flush(string path)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(path))
            {
                key.Flush();
            }
        }

        private static bool SubKeyExists(string parent, string name)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(parent))
            {
                // OrdinalIgnoreCase is used because Mono stores key names in lower case.
                return key != null && key.GetSubKeyNames().Any(n => n.Equals(name, StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// Removes the distribution key under both parents, then removes the company key only when
        /// no subkeys remain under it.
        /// </summary>
        private static void DeleteRecords()
        {
            foreach (var parent in new[] { PublicConstants.BasicRegKey, PublicConstants.UninstallRegKey })
            {
                if (SubKeyExists(parent, PublicConstants.DistribName))
                {
                    using (var key = Registry.LocalMachine.OpenSubKey(parent, true))
                    {
                        key.DeleteSubKeyTree(PublicConstants.DistribName, false);
                    }
                }
            }
            using (var software = Registry.LocalMachine.OpenSubKey("SOFTWARE", true))
            using (var company = software.OpenSubKey(PublicConstants.CompanyName))
            {
                if (company != null && company.GetSubKeyNames().Length == 0)
                {
                    software.DeleteSubKeyTree(PublicConstants.CompanyName, false);
                }
            }
        }
    }
}
