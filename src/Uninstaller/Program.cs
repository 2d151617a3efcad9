/*
 * Loads the embedded manifest into PublicConstants, opens the main registry key and asks for
 * confirmation unless silent. It then waits for the CAM program to close and uninstalls each
 * locally registered module, deleting that module's component keys after each one. Last, it
 * deletes the main key and the uninstall entry. The exit code is 0 when nothing is installed, the
 * user declines, or the run finishes, and 1 when any exception reaches Main. A module whose
 * uninstall fails does not stop the run, because UninstallModule logs and returns.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using SharedSources;

namespace Uninstaller
{
    /// <summary>
    /// Removes what the installer registered: each module through its own uninstaller, then the
    /// component keys, the main key and the Programs and Features entry.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// "/s" asks no questions and shows no message boxes; "/enablewarnings" shows warnings even
        /// with "/s". Started with no arguments (Programs and Features) it asks once and shows
        /// warnings.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            // The log source is set first, so every later message is tagged as coming from the
            // uninstaller.
            Logger.MsgSource = Logger.MessageSource.Unins;
            try
            {
                Logger.Log("Uninstaller started with args: " + string.Join(" ", args), Logger.LogMessageLevel.Info);
                bool silent = args.Any(a => a.Equals("/s", StringComparison.OrdinalIgnoreCase));
                // For example: no arguments gives silent false and showWarnings true; "/s" alone
                // gives false and false; "/s /enablewarnings" gives true and true. The
                // confirmation question depends only on silent.
                bool showWarnings = !silent || args.Any(a => a.Equals("/enablewarnings", StringComparison.OrdinalIgnoreCase));

                // The manifest is loaded before MainRegistryKey or DistribName is read. A missing
                // resource makes the StreamReader constructor throw, which ends the run with exit
                // code 1.
                using (var manifest = new StreamReader(typeof(Program).Assembly.GetManifestResourceStream("InstallerManifest.ini")))
                {
                    PublicConstants.LoadManifestParams(manifest.ReadToEnd());
                }

                RegistryKey mainKey = PublicConstants.MainRegistryKey;
                // With no main key there is nothing to remove, so the uninstaller exits with 0
                // without asking.
                if (mainKey == null)
                {
                    Logger.Log(PublicConstants.DistribName + " is not installed", Logger.LogMessageLevel.Info);
                    return 0;
                }

                if (!silent && MessageBox.Show(ConvertReservedName(Localizer.Properties.Strings.MsgConfirmUninstall), PublicConstants.DistribName,
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                {
                    Logger.Log("Uninstall declined", Logger.LogMessageLevel.Info);
                    return 0;
                }

                // If INSTDIR is absent, GetValue returns null and Convert.ToString turns it into
                // "".
                PublicConstants.InstallationFolder = Convert.ToString(mainKey.GetValue("INSTDIR"));
                Logger.Log("Installation folder: " + PublicConstants.InstallationFolder, Logger.LogMessageLevel.Info);

                bool warned = false;
                // The check repeats every second with no time limit. The log line and warning
                // appear only on the first pass, so at most one message box is shown, and it
                // blocks until dismissed.
                while (ProcessScaner.CamIsLaunched(RegistryHelper.GetCAMExeFileName()))
                {
                    if (!warned)
                    {
                        warned = true;
                        Logger.Log("Wait for CAM to close", Logger.LogMessageLevel.Info);
                        if (showWarnings)
                        {
                            MessageBox.Show(ConvertReservedName(Localizer.Properties.Strings.TbPleaseCloseCAM), PublicConstants.DistribName,
                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                    }
                    Thread.Sleep(1000);
                }

                foreach (var module in LocalModulesManager.GetLocalModules(mainKey))
                {
                    UninstallModule(module);
                    Logger.Log("Delete registry keys of " + module.Name, Logger.LogMessageLevel.Info);
                    // Component keys are deleted even when the module's uninstaller was missing or
                    // failed, since UninstallModule does not report the outcome.
                    RegistryHelper.DeleteComponentInfo(module);
                }
                // The handle is closed before DeleteMainRegistry removes the key it refers to.
                mainKey.Close();

                RegistryHelper.DeleteMainRegistry();
                RegistryHelper.DeleteUninstallInfo();
                Logger.Log(PublicConstants.DistribName + " successfully uninstalled", Logger.LogMessageLevel.Info);
                return 0;
            }
            catch (Exception e)
            {
                Logger.Error(e);
                return 1;
            }
        }

        /// <summary>
        /// An MSI module with a product code goes through msiexec; any other runs the uninstaller
        /// its own installer registered, when that file exists. The wait follows the installer's
        /// rule for installs: killed after 5 minutes when NeedCheckUninstallTime.
        /// </summary>
        private static void UninstallModule(LocalModule module)
        {
            ProcessStartInfo psi;
            // An MSI module with an empty ProductCode falls through to the registered uninstaller
            // file.
            if (module.InstallerTechnology == InstallerTechnologies.InstallerTechnology.MSI && module.ProductCode.Length > 0)
            {
                // The "/x <product code> /quiet" arguments make msiexec remove the product without
                // UI; it is started through the shell.
                psi = new ProcessStartInfo { FileName = "msiexec.exe", Arguments = "/x " + module.ProductCode + " /quiet", UseShellExecute = true };
            }
            else if (File.Exists(module.FilenameUninst))
            {
                // The registered uninstaller runs directly, without the shell and with no window,
                // using its recorded CmdLnUninst arguments.
                psi = new ProcessStartInfo { FileName = module.FilenameUninst, Arguments = module.CmdLnUninst, UseShellExecute = false, CreateNoWindow = true };
            }
            else
            {
                Logger.Log("Uninstaller of " + module.Name + " not found: " + module.FilenameUninst, Logger.LogMessageLevel.Info);
                return;
            }

            try
            {
                Logger.Log("Execute " + psi.FileName, Logger.LogMessageLevel.Info);
                Logger.Log("Args " + psi.Arguments, Logger.LogMessageLevel.Info);
                using (var process = Process.Start(psi))
                {
                    if (module.NeedCheckUninstallTime())
                    {
                        // The limit is 5 * 60 * 1000 = 300000 ms. On timeout the process is killed
                        // and the loop moves on to the next module.
                        if (!process.WaitForExit(5 * 60 * 1000))
                        {
                            Logger.Log("Uninstall of " + module.Name + " took too long, killed", Logger.LogMessageLevel.Info);
                            process.Kill();
                        }
                    }
                    else
                    {
                        process.WaitForExit();
                    }
                }
                Logger.Log("Module " + module.Name + " uninstalled", Logger.LogMessageLevel.Info);
            }
            catch (Exception e)
            {
                // Start and wait failures are logged at Info and swallowed, so Main continues with
                // the module's registry cleanup.
                Logger.Log("Failed uninstall of " + module.Name + ": " + e.Message, Logger.LogMessageLevel.Info);
            }
        }

        private static string ConvertReservedName(string s)
        {
            // Substitutes DistribName for the distribution-name patterns in the localized message.
            return ReservedNameConverter.ConvertReservedName(s, PublicConstants.DistribName, ReservedNameConverter.DistNamePatterns);
        }
    }
}
