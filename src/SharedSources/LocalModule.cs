/*
 * Describes one installed component as recorded under a registry key: install and uninstall
 * command lines, version, timestamp, product code and installer technology.
 */
using System;
using Microsoft.Win32;

namespace SharedSources
{
    public class LocalModule
    {
        public string Name { get; set; } = "";
        public string FilenameUninst { get; set; } = "";
        public string CmdLnInst { get; set; } = "";
        public string CmdLnUninst { get; set; } = "";
        public string Timestamp { get; set; } = "";
        public string Version { get; set; } = "";
        public string RegistryKey { get; set; } = "";

        public string ProductCode { get; set; } = "";


        public LocalModule()
        {
        }

        /// <summary>
        /// Reads the values written by RegistryHelper.WriteComponentInfo; a missing value converts
        /// to an empty string. Name is not read here; the caller sets it from the subkey name. Any
        /// exception is swallowed and leaves the remaining properties at their defaults.
        /// </summary>
        public LocalModule(RegistryKey rk)
        {
            try
            {
                CmdLnInst = Convert.ToString(rk.GetValue("CmdLine"));
                CmdLnUninst = Convert.ToString(rk.GetValue("uninstallParameters"));
                FilenameUninst = Convert.ToString(rk.GetValue("Remote"));
                Timestamp = Convert.ToString(rk.GetValue("timestamp"));
                Version = Convert.ToString(rk.GetValue("version"));
                ProductCode = Convert.ToString(rk.GetValue("ProductCode"));
                InstallerTechnology = InstallerTechnologies.FromString(Convert.ToString(rk.GetValue("technology")));
                RegistryKey = rk.Name;
                Logger.Log("Loaded " + ToString(), Logger.LogMessageLevel.Info);
            }
            catch (Exception)
            {
            }
        }

        public InstallerTechnologies.InstallerTechnology InstallerTechnology { get; set; }

        public bool NeedCheckUninstallTime()
        {
            // && binds tighter than ||, so this is true for the "localization" module with dealer
            // id "ru", or for any module on Windows 7 or a virtual machine.
            if (PublicConstants.Duid.ToLower().Equals("ru") && 
                Name.ToLower().Equals("localization") ||
                (OSHelper.IsWindows7() ||
                OSHelper.IsVirtualMachine()))
                return true;
            return false;
        }

        public override string ToString()
        {
            return "name=" + Name + "; filenameUninst=" + FilenameUninst + "; cmdLnInst=" + CmdLnInst + "; CmdLnUninst=" + CmdLnUninst + "; TimeStamp=" + Timestamp + "; version=" + Version + "; registryKey=" + RegistryKey;
        }
    }
}
