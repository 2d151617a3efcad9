/*
 * Detects the host environment: a Windows 7 check based on a stored version string, and a virtual
 * machine check through a WMI query. Both methods return false on any exception.
 */
using System;
using System.Linq;
using System.Management;

namespace SharedSources
{
    public class OSHelper
    {
        public static bool IsWindows7()
        {
            try
            {
                // This is a trimmed, lower-cased prefix match, so " Windows 7 Professional" counts
                // as Windows 7.
                if (PublicConstants.WindowsVersion.Trim().ToLower().StartsWith("windows 7"))
                {
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
        public static bool IsVirtualMachine()
        {
            try
            {
                // Each Win32_ComputerSystem instance is checked, and the first one that matches
                // returns true.
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select * from Win32_ComputerSystem"))
                {
                    using (ManagementObjectCollection items = searcher.Get())
                    {
                        foreach (ManagementBaseObject item in items)
                        {
                            // A missing Manufacturer or Model value throws here, lands in the
                            // catch and returns false.
                            string manufacturer = item["Manufacturer"].ToString().ToLower();
                            // True for a Microsoft-made model containing VIRTUAL, for a
                            // manufacturer containing vmware, or for a model exactly equal to
                            // VirtualBox.
                            if ((manufacturer == "microsoft corporation" && item["Model"].ToString().ToUpperInvariant().Contains("VIRTUAL"))
                                || manufacturer.Contains("vmware") || item["Model"].ToString() == "VirtualBox")
                            {
                                return true;
                            }
                        }
                    }
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
