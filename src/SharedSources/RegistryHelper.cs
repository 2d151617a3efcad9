/*
 * Reads and writes the product's registry entries under HKEY_LOCAL_MACHINE: the main product key,
 * one subkey per component under "Components", and the Windows uninstall entry named after the
 * distribution. It also builds the silent command lines stored for each component, in NSIS or MSI
 * form, and the NSIS uninstall arguments. WriteInstallInfo and WriteComponentInfo create the main
 * and Components keys when missing before writing through PublicConstants.MainRegistryKey; the
 * values they write are the ones LocalModule reads back. Write and delete methods log failures and
 * return false instead of throwing.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace SharedSources
{
    public class RegistryHelper
    {
        /// <summary>
        /// Returns the system default locale id, passed to installers as their language number.
        /// </summary>
        [DllImport("kernel32.dll")]
        static extern uint GetSystemDefaultLCID();

        /// <summary>
        /// Opens for writing only to test existence; creates the main key when absent and closes
        /// whichever key it got.
        /// </summary>
        private static void CreateRegistryMainValue()
        {
            var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(PublicConstants.MainRegkey, true);
            if (key == null)
            {
                Microsoft.Win32.Registry.LocalMachine.CreateSubKey(PublicConstants.MainRegkey).Close();
            }
            key?.Close();
        }

        public static void CreateComponentsKey()
        {
            string regStr = PublicConstants.MainRegkey + "\\Components";
            // Same pattern for the Components subkey; the read-only open is used just to test
            // existence.
            var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(regStr);
            if (key == null)
            {
                Microsoft.Win32.Registry.LocalMachine.CreateSubKey(regStr).Close();
            }
            key?.Close();
        }

        /// <summary>
        /// Writable handle, or null when the key is missing; the caller closes it.
        /// </summary>
        public static Microsoft.Win32.RegistryKey GetComponentsKey()
        {
            string regStr = PublicConstants.MainRegkey + "\\Components";
            return Microsoft.Win32.Registry.LocalMachine.OpenSubKey(regStr, true);
        }

        public static Microsoft.Win32.RegistryKey GetComponentKeyByModule(RemoteModule module)
        {
            // The result is non-null only when the component key could not be opened through
            // MainRegistryKey, in which case it is created under HKEY_LOCAL_MACHINE; a null module
            // or an existing key gives null.
            RegistryKey registryKey = null;
            if(module!=null)
            {
                var key = PublicConstants.MainRegistryKey.OpenSubKey(PublicConstants.MainRegkey + "\\Components\\" + module.Name, true);
                if (key == null)
                {
                    registryKey = Registry.LocalMachine.CreateSubKey(PublicConstants.MainRegkey + "\\Components\\" + module.Name);
                }
            }
            return registryKey;
        }

        /// <summary>
        /// Returns a writable uninstall entry, opening or creating it; the caller must close it.
        /// </summary>
        public static RegistryKey GetUninstallKey()
        {
            var key = Registry.LocalMachine.OpenSubKey(PublicConstants.UninstallRegKey + "\\" + PublicConstants.DistribName, true);
            if (key == null)
            {
                key = Registry.LocalMachine.CreateSubKey(PublicConstants.UninstallRegKey + "\\" + PublicConstants.DistribName);
            }
            return key;
        }

        public static string GetCommandLine(string installFolder, InstallerTechnologies.InstallerTechnology installerTechnology, string DUID, bool IsSystemComponent = false, string LogFn = null)
        {
            // NSIS takes /S for a silent run and /D as the install folder; /D must come last and
            // unquoted, which is why it ends the string.
            if (installerTechnology == InstallerTechnologies.InstallerTechnology.NSIS)
            {
                string cmdLn = "/NCRC /S " + "\"/StartMenuGroup=" + PublicConstants.DistribName + "\" \"/UnKey=Remote\" \"/UnDir=" + installFolder + "\\Uninstallers\\Remote\"" + " /lang=" + GetSystemDefaultLCID().ToString() + " \"/CompanyName=" + PublicConstants.CompanyName + "\" \"/ProductName=" + PublicConstants.ShortName + "\" \"/Version=" + PublicConstants.CamVersion + "\" \"/EXEName=" + PublicConstants.ExeName + "\" \"/DealerID=" + PublicConstants.Duid + "\"" + " /D=" + installFolder;
                // /Force32 goes first whenever the system is 32-bit or 32-bit mode is forced, the
                // same rule that picks Bin32 in WriteInstallInfo.
                if(!PublicConstants.Is64BitOperatingSystem || PublicConstants.Force32Enabled)
                {
                    cmdLn = "/Force32 " + cmdLn;
                }
                return cmdLn;
            }
            else if (installerTechnology == InstallerTechnologies.InstallerTechnology.MSI)
            {
                string logStr = "";
                if (LogFn != null)
                {
                    // /lv writes a verbose msiexec log to the given file.
                    logStr = "/lv \""+LogFn+"\"";
                }
                string cmdLn = "STARTMENUGROUP=\"" + PublicConstants.DistribName + "\"" + " LANG=" + GetSystemDefaultLCID().ToString() + " COMPANYNAME=\"" + PublicConstants.CompanyName + "\" PRODUCTNAME=\"" + PublicConstants.ShortName + "\" VERSION=" + PublicConstants.CamVersion + " EXENAME=\"" + PublicConstants.ExeName + "\" DealerID=\"" + PublicConstants.Duid + "\"" + " INSTALLPATH=\"" + installFolder + "\" " + logStr + " /quiet";
                // ARPSYSTEMCOMPONENT=1 hides the product from the installed programs list, and is
                // added when IsSystemComponent is false.
                if (!IsSystemComponent)
                {
                    cmdLn = cmdLn + " ARPSYSTEMCOMPONENT=1";
                }
                // MSINEWINSTANCE=1 with an embedded transform named ":" plus the dealer id
                // installs a separate instance of the package; REINSTALLMODE=maus rewrites machine
                // and user registry data, all files and shortcuts.
                cmdLn = cmdLn + " MSINEWINSTANCE=1 TRANSFORMS=\":" + DUID+"\"";
                cmdLn = cmdLn + " REINSTALLMODE=maus";
                return cmdLn;
            }
            else
            {
                // Any other technology gets no arguments.
                return "";
            }
        }

        public static string GetUninstallParam(string installFolder)
        {
            // _?= names the folder to uninstall from and must come last; the child uninstaller
            // logs to un_child.log in that folder.
            return "\"/S\" \"/StartMenuGroup="+ PublicConstants.DistribName + "\" \"/LogFile=" + installFolder + "\\un_child.log\" \"/UnKey=Remote\" \"/CompanyName="+ PublicConstants.CompanyName + "\" \"/ProductName="+ PublicConstants.ShortName + "\" \"/Version="+ PublicConstants.CamVersion + "\" \"/EXEName="+ PublicConstants.ExeName + "\" \"/DealerID="+ PublicConstants.Duid + "\" _?="+ installFolder;
        }

        public static bool WriteInstallInfo()
        {
            bool res;
            try
            {
                // When the main key is missing, both it and its Components subkey are created
                // before MainRegistryKey is written.
                var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(PublicConstants.MainRegkey, true);
                if (key == null)
                {
                    CreateRegistryMainValue();
                    CreateComponentsKey();
                }
                key?.Close();
                PublicConstants.MainRegistryKey.SetValue("DealerID", PublicConstants.Duid);
                PublicConstants.MainRegistryKey.SetValue("SelectedBuild", Builds.GetStringValueByBuild(PublicConstants.Build));
                // 64-bit systems use Bin64 unless 32-bit mode is forced; the same rule drives
                // GetCAMExeFileName and the /Force32 switch.
                if (PublicConstants.Is64BitOperatingSystem && !PublicConstants.Force32Enabled)
                {
                    PublicConstants.MainRegistryKey.SetValue("ExecutablePath", PublicConstants.InstallationFolder + "\\Bin64");
                    PublicConstants.MainRegistryKey.SetValue("ExecuteCommand", PublicConstants.InstallationFolder + "\\Bin64\\" + PublicConstants.ExeName + ".exe");
                }
                else
                {
                    PublicConstants.MainRegistryKey.SetValue("ExecutablePath", PublicConstants.InstallationFolder + "\\Bin32");
                    PublicConstants.MainRegistryKey.SetValue("ExecuteCommand", PublicConstants.InstallationFolder + "\\Bin32\\" + PublicConstants.ExeName + ".exe");
                }
                PublicConstants.MainRegistryKey.SetValue("InstallerLanguage", GetSystemDefaultLCID().ToString());
                PublicConstants.MainRegistryKey.SetValue("INSTDIR", PublicConstants.InstallationFolder);
                PublicConstants.MainRegistryKey.SetValue("Path", PublicConstants.InstallationFolder);
                PublicConstants.MainRegistryKey.SetValue("StartMenuGroup", PublicConstants.DistribName);
                res = true;
            }
            catch (Exception e)
            {
                Logger.Error(e);
                res = false;
            }
            return res;
        }

        public static string GetCAMExeFileName()
        {
            // For example, a 64-bit system with no forcing, install folder "C:\Cam" and exe name
            // "cam" gives "C:\Cam\Bin64\cam.exe".
            if (PublicConstants.Is64BitOperatingSystem && !PublicConstants.Force32Enabled)
            {
                return PublicConstants.InstallationFolder + "\\Bin64\\" + PublicConstants.ExeName + ".exe";
            }
            else
            {
                return PublicConstants.InstallationFolder + "\\Bin32\\" + PublicConstants.ExeName + ".exe";
            }
        }

        public static bool WriteComponentInfo(RemoteModule module, string installFolder, InstallerTechnologies.InstallerTechnology installerTechnology, bool IsSystemComponent = false)
        {
            try
            {
                if (PublicConstants.MainRegistryKey == null)
                {
                    CreateRegistryMainValue();
                    CreateComponentsKey();
                }
                // A null key from GetComponentKeyByModule makes SetValue throw, which ends in the
                // catch and returns false.
                var key = GetComponentKeyByModule(module);
                // The key's default value is set to "1"; the named values are those the
                // LocalModule constructor reads back, and the command line uses the current dealer
                // id.
                key.SetValue("", "1");
                key.SetValue("CmdLine", GetCommandLine(installFolder, installerTechnology, PublicConstants.Duid, IsSystemComponent,null));
                key.SetValue("version", module.Version);
                key.SetValue("timestamp", module.TimeStamp);
                key.SetValue("uninstallParameters", GetUninstallParam(installFolder));
                key.SetValue("technology", InstallerTechnologies.ToString(installerTechnology));
                key.Close();
                return true;
            }
            catch (Exception e)
            {
                Logger.Error(e);
                return false;
            }
        }

        public static bool WriteUninstallInfo()
        {
            try
            {
                var key = GetUninstallKey();
                // These are the standard values Windows reads for an installed programs entry;
                // both the icon and the uninstall command point at uninstaller.exe in the install
                // folder.
                key.SetValue("DisplayIcon", PublicConstants.InstallationFolder + "\\uninstaller.exe");
                key.SetValue("DisplayName", PublicConstants.DistribName);
                key.SetValue("DisplayVersion", PublicConstants.CamVersion);
                key.SetValue("InstallLocation", PublicConstants.InstallationFolder);
                // An int is stored as a DWORD; these two hide the modify and repair options.
                key.SetValue("NoModify", 1);
                key.SetValue("NoRepair", 1);
                key.SetValue("Publisher", PublicConstants.CompanyName);
                key.SetValue("UninstallString", PublicConstants.InstallationFolder + "\\uninstaller.exe");
                key.SetValue("URLInfoAbout", "http://www.cam-vendor.example");
                key.SetValue("VersionMajor", PublicConstants.CamVersion);
                key.SetValue("VersionMinor", "0");
                key.Close();
                return true;
            }
            catch (Exception e)
            {
                Logger.Error(e);
                return false;
            }
        }

        public static bool DeleteMainRegistry()
        {
            bool res = false;
            try
            {
                // Removes the whole distribution subtree under the basic key; a missing basic key
                // returns false without logging, and a missing subtree throws into the catch.
                var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(PublicConstants.BasicRegKey, true);
                if (key != null)
                {
                    key.DeleteSubKeyTree(PublicConstants.DistribName);
                    key.Close();
                    res = true;
                    Logger.Log("Delete main key. Success: " + res.ToString(), Logger.LogMessageLevel.Info);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
                res=false;
            }
            return res;
        }

        public static bool DeleteComponentInfo(LocalModule module)
        {
            bool res = false;
            try
            {
                var componentsKey = GetComponentsKey();
                if (componentsKey != null)
                {
                    // Passing false means a missing component key is not an error, so the result
                    // is true whenever the Components key exists.
                    componentsKey.DeleteSubKey(module.Name, false);
                    componentsKey.Close();
                    res = true;
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
                res = false;
            }
            return res;
        }

        public static bool DeleteUninstallInfo()
        {
            bool res = false;
            try
            {
                var uninstall = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(PublicConstants.UninstallRegKey, true);
                if (uninstall != null)
                {
                    // Without a flag, DeleteSubKey throws when the entry is missing or has
                    // subkeys, giving false.
                    uninstall.DeleteSubKey(PublicConstants.DistribName);
                    uninstall.Close();
                    res = true;
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
                res = false;
            }
            return res;
        }
    }
}
