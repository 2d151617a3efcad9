/*
 * Holds the installer's shared settings as mutable statics: product identity, version and build
 * values, plus the paths, registry keys and names derived from them. Derived properties are
 * recomputed on each read. After LoadManifestParams overwrites the identity values from a
 * manifest, or Enable32Installing sets Force32Enabled, DistribName, TempFolder, MainRegkey and the
 * default install folder all follow. WindowsVersion and ExeDir are instead cached on first
 * success, and Updated_ExeName is fixed when the class initializes. CommonUtils adds named-mutex
 * checks and revision parsing.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Microsoft.Win32;

namespace SharedSources
{
    public class PublicConstants
    {
        /// <summary>
        /// Defaults for the identity values; LoadManifestParams replaces each with the manifest's
        /// value, passing the current one as the fallback.
        /// </summary>
        public static string Vis_ProductName = "DornezoCAM";
        public static string Vis_Version = "16";
        public static string Vis_Edition = "beta";
        /// <summary>
        /// Feeds LogFn, so changing it moves logging to a different file.
        /// </summary>
        public static int InstallerVers { get; set; } = 16;
        public static string InnerDornezoCAMVersion = "16";

        public static string CompanyName = "Dornezo Technology";
        public static string CamVersion = "16";
        public static string Duid = "En";
        public static Builds.Types Build = Builds.Types.Night;

        public static string ShortName = "DornezoCAM";
        public static string ExeName = "DornezoCAM";
        public static string PrivacyPolicyUrl = "https://www.vendor.example/privacy-policy/";
        public static string UpdateUrl = "https://download.vendor.example/links/Beta16Setup.exe";

        public static string Dornezo_ServerApi_URL = "https://api.vendor.example/ServerApi/ApiPublic";

        public static readonly string INSTALLATOR_USAGE_STATS_FLAG_TEMP_FILE = "SCUsageStatsFlag.txt";

        public static string DistribName
        {
            get
            {
                // For example, ShortName "X NB" and CamVersion "16" give "X NB 16"; this name
                // appears in the temp folder, the registry key and the install folder.
                return ShortName + " " + CamVersion;
            }
        }

        public static string VersionTimeStamp
        {
            get
            {
                // Uses the build time stamped into the entry executable's header, converted from
                // UTC to local time.
                DateTime dt = GetLinkerTimestampUtc(Assembly.GetEntryAssembly());
                dt = dt.ToLocalTime();
                return dt.ToString("dd-MM-yy HH:mm") ?? "";
            }
        }

        public static string VersionsFolder
        {
            get
            {
                return "version-" + InnerDornezoCAMVersion;
            }
        }

        public static string TempFolder
        {
            get
            {
                return (Path.GetTempPath() + DistribName + " Installator");
            }
        }

        public static string LogFn
        {
            get
            {
                // For example, InstallerVers 16 names the file SCInstaller_16.log in the system
                // temp folder.
                return Path.GetTempPath() + "\\SCInstaller_" + InstallerVers + ".log";
            }
        }

        public static string LicenseAgreementFileName
        {
            get
            {
                return TempFolder + "\\LicenseAgreement.rtf";
            }
        }

        static public string windowsVersion;
        public static string WindowsVersion
        {
            get
            {
                // Cached after the first successful read; if the registry read fails, the field
                // stays null and the next get tries again.
                if (windowsVersion == null)
                {
                    try
                    {
                        // On a 64-bit OS the value is read from the Wow6432Node copy of the key; a
                        // missing key or value throws into the catch.
                        string subkey = Is64BitOperatingSystem ? @"SOFTWARE\Wow6432Node\Microsoft\Windows NT\CurrentVersion" : @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
                        var key = Registry.LocalMachine.OpenSubKey(subkey);
                        windowsVersion = key.GetValue("ProductName").ToString();
                        key.Close();
                    }
                    catch
                    {
                    }
                }

                return windowsVersion;
            }
            set
            {
                windowsVersion = value;
            }
        }

        static string exeDir;
        public static string ExeDir
        {
            get
            {
                if (exeDir == null)
                {
                    try
                    {
                        // Cached like WindowsVersion, so a failure leaves the field null for a
                        // retry; the setter can override the detected directory.
                        exeDir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
                    }
                    catch
                    {
                    }
                }

                return exeDir;
            }
            set
            {
                exeDir = value;
            }
        }

        public static string ExternalLibsPath
        {
            get
            {
                return TempFolder + "\\Libs\\";
            }
        }

        public static bool Is64BitOperatingSystem { get; set; } = Environment.Is64BitOperatingSystem;
        public static bool Force32Enabled { get; set; } = false;

        public static string MainRegkey
        {
            get
            {
                // A forced 32-bit install on a 64-bit OS uses
                // SOFTWARE\WOW6432Node\<CompanyName>\<DistribName>; every other case uses
                // SOFTWARE\<CompanyName>\<DistribName>.
                if (Is64BitOperatingSystem && Force32Enabled)
                {
                    return @"SOFTWARE\WOW6432Node\" + CompanyName + "\\" + DistribName;
                }

                return BasicRegKey + DistribName;
            }
        }

        public static string BasicRegKey
        {
            get
            {
                return @"SOFTWARE\" + CompanyName + "\\";
            }
        }

        public static string UninstallRegKey
        {
            get
            {
                return @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
            }
        }

        private static string ChangedInstallFolder { get; set; } = "";

        public static string InstallationFolder
        {
            get
            {
                // An empty ChangedInstallFolder means no custom folder is set, so the default is
                // computed afresh on each read.
                if (ChangedInstallFolder.Equals(""))
                {
                    return BasicInstallFolder;
                }

                return ChangedInstallFolder;
            }
            // Assigning the default folder clears an earlier custom one, so the default then
            // follows the 32/64-bit choice.
            set
            {
                // The comparison is case-sensitive, so the default path written in different
                // letter case is kept as a custom folder; a null value throws.
                if (!value.Equals(BasicInstallFolder))
                {
                    ChangedInstallFolder = value;
                }
                else
                {
                    ChangedInstallFolder = "";
                }
            }
        }

        private static string BasicInstallFolder
        {
            get
            {
                // Only a forced 32-bit install on a 64-bit OS goes under Program Files (x86).
                // 32-bit systems and normal 64-bit installs use Program Files; each is followed by
                // <CompanyName>\<DistribName>.
                if (Is64BitOperatingSystem && !Force32Enabled)
                {
                    return Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\" + CompanyName + "\\" + DistribName;
                }
                else if (Is64BitOperatingSystem && Force32Enabled)
                {
                    return Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + "\\" + CompanyName + "\\" + DistribName;
                }

                return Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\" + CompanyName + "\\" + DistribName;
            }
        }

        public static RegistryKey MainRegistryKey
        {
            get
            {
                // Opens the key for writing under HKEY_LOCAL_MACHINE; OpenSubKey returns null when
                // the key does not exist, and the caller must dispose the returned key.
                return Registry.LocalMachine.OpenSubKey(MainRegkey, true);
            }
        }

        static DateTime GetLinkerTimestampUtc(Assembly assembly)
        {
            return GetLinkerTimestampUtc(assembly.Location);
        }

        static DateTime GetLinkerTimestampUtc(string filePath)
        {
            var buffer = new byte[2048];

            // Only the first 2048 bytes are read, and they must cover the PE header; ReadWrite
            // sharing lets a file that is in use still be read.
            using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                stream.Read(buffer, 0, buffer.Length);

            // In the PE layout, the 32-bit value at byte 60 is the offset of the PE header, and
            // the linker time stamp sits 8 bytes past it as seconds since 1970 UTC; for example,
            // offset 128 reads the stamp at byte 136.
            var offset = BitConverter.ToInt32(buffer, 60);
            var secondsSince1970 = BitConverter.ToInt32(buffer, offset + 8);
            var dt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            return dt.AddSeconds(secondsSince1970);
        }

        public static readonly string MAIN_MANIFEST_EXTENSION = "install";
        public static string MainManifestsName
        {
            get
            {
                return "manifest." + MAIN_MANIFEST_EXTENSION;
            }
        }

        public static string ContainerName { get; set; } = "private";
        public static readonly string API_KEY_GET_SIMPLE_LINK = "<API_KEY_GET_SIMPLE_LINK>";

        public static string DornezoCAMExeFn { get; set; } = "";

        public static readonly string camMutex = "DornezoCAM16_[8C5B4352-015D-4C8B-885D-22EBB81FBFA9]";
        public static readonly string camMutex1 = "Global/DornezoCAM16_[8C5B4352-015D-4C8B-885D-22EBB81FBFA9]";
        public static readonly string camMutex2 = @"Global\DornezoCAM16_[8C5B4352-015D-4C8B-885D-22EBB81FBFA9]";

        public static string IsInsideDornezoOfficeURL
        {
            get;
        } = "http://builder.office.vendor.example/checkinternal.html?nocache";

        public static string IsInsideDornezoOfficeURLControlValue
        {
            get;
        } = "{D19D01D9-F823-444E-A24D-035140AD7823}";

        public static void Enable32Installing()
        {
            try
            {
                // On a 32-bit OS nothing changes; otherwise Force32Enabled moves the default
                // install folder to Program Files (x86) and the registry key under WOW6432Node.
                if (!Environment.Is64BitOperatingSystem)
                {
                    return;
                }

                Logger.Log("OS is x64. Change install dir to 'Program Files (x86)'");
                Force32Enabled = true;
            }
            catch (Exception er)
            {
                Logger.Error(er);
            }
        }

        public static class CommonUtils
        {
            /// <summary>
            /// Returns true when a mutex with this name exists at all, whether or not this process
            /// holds it; a missing name, denied access or any other failure gives false.
            /// </summary>
            public static bool IsMutexOwned(string key)
            {
                try
                {
                    Mutex mutex = Mutex.OpenExisting(key);
                    mutex.Close();
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }

            public static int ExtractRevision(string versionStr)
            {
                string preparedString = versionStr;

                try
                {
                    preparedString = preparedString.Substring(preparedString.LastIndexOf(".") + 1);
                }
                catch (Exception)
                {
                }

                int result;
                if (!int.TryParse(preparedString, out result)) result = -1;

                return result;
            }
        }

        public static void LoadManifestParams(string manifestContent)
        {
            try
            {
                InstallerManifestHelper.SetManifestContent(manifestContent);
                ExeName = InstallerManifestHelper.LoadParamFromManifest(InstallerManifestHelper.HeaderSection, "ExeName", ExeName);

                CompanyName = InstallerManifestHelper.LoadParamFromManifest(InstallerManifestHelper.HeaderSection, "CompanyName", CompanyName);
                CamVersion = InstallerManifestHelper.LoadParamFromManifest(InstallerManifestHelper.HeaderSection, "CamVersion", CamVersion);

                // Build is loaded before ShortName so the night-build check below sees the
                // manifest's build; the current build's string serves as the fallback.
                Build = Builds.GetBuildByString(InstallerManifestHelper.LoadParamFromManifest(InstallerManifestHelper.HeaderSection, "Build", GetBuildString()));

                ShortName = InstallerManifestHelper.LoadParamFromManifest(InstallerManifestHelper.HeaderSection, "ShortName", ShortName);
                // For night builds, ShortName "X" becomes "X NB", which flows into DistribName and
                // every path and key built from it.
                if (Build == Builds.Types.Night)
                {
                    ShortName += " NB";
                }

                Duid = InstallerManifestHelper.LoadParamFromManifest(InstallerManifestHelper.HeaderSection, "Duid", Duid);
                UpdateUrl = InstallerManifestHelper.LoadParamFromManifest(InstallerManifestHelper.HeaderSection, "UpdateURL", UpdateUrl);

                Vis_ProductName = InstallerManifestHelper.LoadParamFromManifest(InstallerManifestHelper.VisualizationSection, "ProductName", Vis_ProductName);
                Vis_Version = InstallerManifestHelper.LoadParamFromManifest(InstallerManifestHelper.VisualizationSection, "Version", Vis_Version);
                Vis_Edition = InstallerManifestHelper.LoadParamFromManifest(InstallerManifestHelper.VisualizationSection, "Edition", Vis_Edition);
            }
            catch (Exception er)
            {
                // A failure stops at that parameter: values assigned before it stay changed, and
                // later ones keep their previous values.
                Logger.Error(er);
            }
        }

        /// <summary>
        /// Static initializers run once, in textual order, so this is built from the initial
        /// ExeName, Duid and CamVersion and does not follow later LoadManifestParams changes.
        /// </summary>
        public static string Updated_ExeName = ExeName + "_" + Duid + "_" + CamVersion + "_Install";

        public static string GetBuildString()
        {
            return Builds.GetStringValueByBuild(Build);
        }

        /// <summary>
        /// Entries are lowercase because DisableModuleConverter compares them against lowercased
        /// module names.
        /// </summary>
        public static readonly string[] UNDISABABLE_MODULES = new string[] { "kernel", "kerneldeps", "author", "localization" };
    }
}
