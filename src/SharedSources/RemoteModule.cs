/*
 * Describes a downloadable module and builds it from an INI manifest. FromManifestFile picks the
 * architecture section, then fills in the URLs, local filename, version, hash, size, timestamp and
 * hotfix, and returns null if reading fails. The Filename it sets then drives both the
 * InstallerTechnology property and the hash check in IsValidMD5. In that check, an empty or "0"
 * expected hash turns verification off.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SharedSources
{
    public class RemoteModule
    {

        public bool NeedInstall { get; set; } = true;
        public string Name { get; set; } = "";
        public string Version { get; set; } = "";
        /// <summary>
        /// An empty or "0" value makes IsValidMD5 accept any file.
        /// </summary>
        public string Md5 { get; set; } = "";
        public string Md5X64 { get; set; } = "";
        public long Size { get; set; } = 0;
        public long SizeX64 { get; set; } = 0;
        public long DownloadSize { get; set; } = 0;
        public List<string> Urls { get; set; } = new List<string>();
        public List<string> UrlsX64 { get; set; } = new List<string>();
        public string Filename { get; set; } = "";
        public string FilenameX64 { get; set; } = "";
        public string TimeStamp { get; set; } = "";
        public string HotFix { get; set; } = "";
        /// <summary>
        /// The type is derived from the local Filename, not from the URL: a case-insensitive .msi
        /// suffix means MSI, and anything else, including a null name, means NSIS.
        /// </summary>
        public InstallerTechnologies.InstallerTechnology InstallerTechnology
        {
            get
            {
                if (Filename!=null&&Filename.ToLower().EndsWith(".msi"))
                {
                    return InstallerTechnologies.InstallerTechnology.MSI;
                }
                else
                {
                    return InstallerTechnologies.InstallerTechnology.NSIS;
                }
            }
        }
        /// <summary>
        /// Returns true only when Duid is "ru" and the module is named "localization", with both
        /// compared case-insensitively.
        /// </summary>
        public bool NeedCheckInstallTime()
        {
            if (PublicConstants.Duid.ToLower().Equals("ru")&&Name.ToLower().Equals("localization"))
            {
                return true;
            }
            return false;
        }



        /// <summary>
        /// Any exception during hashing or logging returns false instead of propagating.
        /// </summary>
        public bool IsValidMD5()
        {
            try
            {
                string fileMd5 = Md5Checker.GetHash(Filename).ToLower();
                Logger.Log("Server: " + fileMd5, Logger.LogMessageLevel.Info);
                Logger.Log("Downloaded: " + Md5.ToLower(), Logger.LogMessageLevel.Info);

                string expected = Md5.Trim().ToLower();
                // With no expected hash, such as the "0" that FromManifestFile writes when md5 is
                // absent, verification is skipped.
                if (expected.Length == 0 || expected == "0")
                {
                    return true;
                }
                // Both sides are trimmed and compared ignoring case, so "ABC " matches "abc".
                return string.Equals(fileMd5.Trim(), expected, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns null when any read inside the try fails, so callers must check the result.
        /// </summary>
        public static RemoteModule FromManifestFile(string moduleName, string manifestFn)
        {

            Logger.Log("Loading module from " + manifestFn, Logger.LogMessageLevel.Info);
            INIFile Ini = new INIFile(manifestFn);


            string section = "bin";
            // 64-bit systems read [bin64] unless Force32Enabled is set; every other case reads
            // [bin32].
            if (PublicConstants.Is64BitOperatingSystem && !PublicConstants.Force32Enabled)
            {
                section = section + "64";
                Logger.Log("x64 mode", Logger.LogMessageLevel.Info);
            }
            else
            {
                section = section + "32";
            }

            // Only the non-X64 fields are filled in here. Md5X64, SizeX64, UrlsX64, FilenameX64
            // and DownloadSize keep their defaults, and the section choice decides which
            // architecture's values land in the plain fields.
            RemoteModule module = new RemoteModule();

            module.Name = moduleName;
            Logger.Log("Filename " + module.Name, Logger.LogMessageLevel.Info);
            try
            {

                string file = Ini[section, "file"];

                module.Urls.Add(file);
                Logger.Log("URL " + Ini[section, "file"], Logger.LogMessageLevel.Info);

                string ex = ".exe";
                // The local name is the module name plus the URL's extension. For example, module
                // "core" with a URL ending "Setup.MSI" becomes "core.msi", and any other URL gives
                // "core.exe".
                if (file.ToLower().EndsWith(".msi"))
				{
                    ex = ".msi";
                }

                module.Filename = moduleName + ex;
                Logger.Log("Filename " + module.Filename, Logger.LogMessageLevel.Info);

                // Urls always ends up with two entries, primary then mirror; without file_mirror,
                // the primary URL is repeated.
                if (Ini.DoesParameterExist(section, "file_mirror"))
                {
                    module.Urls.Add(Ini[section, "file_mirror"]);
                    Logger.Log("URL " + Ini[section, "file_mirror"], Logger.LogMessageLevel.Info);
                }
                else
                {
                    module.Urls.Add(module.Urls[0]);
                }

                // The version comes from [common], which both architectures share.
                module.Version = Ini["common", "version"];

                Logger.Log("Version is " + module.Version, Logger.LogMessageLevel.Info);
                if (Ini.DoesParameterExist(section, "md5"))
                {
                    module.Md5 = Ini[section, "md5"];
                }
                else
                {
                    module.Md5 = "0";
                }
                Logger.Log("md5 is " + module.Md5, Logger.LogMessageLevel.Info);

                if (Ini.DoesParameterExist(section, "size"))
                {
                    try
                    {
                        // A non-numeric size is only logged, and Size stays at 0.
                        module.Size = Int64.Parse(Ini[section, "size"]);
                    }
                    catch (Exception e)
                    {
                        Logger.Log(moduleName + " get size error " + e.Message, Logger.LogMessageLevel.Info);
                    }
                }

                Logger.Log(moduleName+ " size is " + module.Size.ToString(), Logger.LogMessageLevel.Info);

                // Timestamp and hotfix fall back to empty strings when they are absent.
                if (Ini.DoesParameterExist("build", "Timestamp"))
                {
                    module.TimeStamp = Ini["build", "Timestamp"];
                }
				else
				{
                    module.TimeStamp = "";
				}

                Logger.Log("TimeStamp is " + module.TimeStamp, Logger.LogMessageLevel.Info);

                if (Ini.DoesParameterExist("common", "hotfix"))
                {
                    module.HotFix = Ini["common", "hotfix"];
                }
                else
                {
                    module.HotFix = "";
                }

                Logger.Log("HotFix is " + module.HotFix, Logger.LogMessageLevel.Info);

                return module;
            }
            catch (Exception e)
            {
                Logger.Error(e);
                return null;
            }
        }
    }
}
