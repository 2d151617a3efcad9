/*
 * Builds lists of modules from an INI main manifest whose "Modules_<build>" section maps module
 * keys to module manifest locations. A location is either a full http(s) URL or a cloud path
 * turned into a temporary link by SimpleLinkGenerator. The public list methods prepare a fresh
 * manifests folder under the temp folder and obtain the main manifest by download or local copy.
 * They then hand it to LoadModulesFromMainManifest or LoadModulesWithX64, which fetch each module
 * manifest and parse it with RemoteModule.FromManifestFile. Release builds with the App office
 * flag set make a second Release_Cadidat pass into App.RCModules. GetTotalBytesToDownload later
 * sizes the chosen modules with HTTP HEAD requests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using SharedSources;
using EvreRix.Helpers.Web;
using EvreRix.Models;

namespace EvreRix.Helpers.Modules
{
    public class RemoteModulesManager
    {
        /// <summary>
        /// Folder holding the per-Duid copy "manifest.install" of the main manifest; every
        /// LoadModulesWithX64 call sets it, and it stays null until the first one.
        /// </summary>
        public static string OfflineInstallerTempFolder { get; set; }

        /// <summary>
        /// Picks the manifest section for build and returns its key names, which callers use as
        /// module keys in that section; buildStr receives the section suffix for value lookups. For
        /// Release_Cadidat each name from Builds.GetRCStringNames is tried in order and the first
        /// section with keys wins, so with names A and B and only "Modules_b" filled, buildStr
        /// becomes "B". If no section has keys, the last lookup's result is returned and buildStr
        /// stays the lower-cased build name.
        /// </summary>
        private static string[] GetModuleManifestLinks(INIFile file, Builds.Types build, string mainManifestFn, out string buildStr)
        {
            var modules = new string[] { };

            buildStr = build.ToString().ToLower();

            if (build == Builds.Types.Release_Cadidat)
            {
                
                foreach (var rcName in Builds.GetRCStringNames())
                {
                    modules = file.GetPrivateProfileString("Modules_" + rcName.ToLower(), null, null, mainManifestFn);
                    if (modules != null && modules.Length > 0)
                    {
                        buildStr = rcName;
                        break;
                    }
                }
               
            }
            else
            {
                modules = file.GetPrivateProfileString("Modules_" + build.ToString().ToLower(), null, null, mainManifestFn);
            }

            return modules;
        }

        /// <summary>
        /// Loads one RemoteModule per distinct module key. Every module manifest goes to the same
        /// temporary file in manifestsFolder, which is parsed and deleted before the next key, so
        /// separate passes need separate folders. The main manifest itself is left in place for a
        /// later pass to reread. A missing main manifest gives an empty list, and per-module
        /// download or parse errors only skip that module.
        /// </summary>
        private static List<RemoteModule> LoadModulesFromMainManifest(string mainManifestFn, string manifestsFolder, Builds.Types build)
        {
            var remoteModules = new List<RemoteModule>();
            var manifestFn = manifestsFolder + "\\tempManifest.ini";
   
            if (File.Exists(mainManifestFn))
            {
                var file = new INIFile(mainManifestFn);
                string buildStr;
                var modules = GetModuleManifestLinks(file, build, mainManifestFn, out buildStr);
                

                foreach (var module in modules)
                {
                    Logger.Log("Found " + module, Logger.LogMessageLevel.Info);

                    // Mirror keys load under the base name, so "X_Mirror" is stored as "X" and
                    // skipped when "X" already loaded; if "X" failed, the mirror still gets its
                    // turn.
                    string moduleName = module.Replace("_Mirror", "");
                    moduleName = moduleName.Replace("_mirror", "");
                    Logger.Log("ModuleName is " + moduleName, Logger.LogMessageLevel.Info);

                    var found = false;
                    foreach (var rem in remoteModules)
                    {
                         if (rem.Name.ToLower().Equals(moduleName.ToLower()))
                         {
                             Logger.Log("Found remote module for " + moduleName, Logger.LogMessageLevel.Info);

                             found = true;
                             break;
                         }
                    }

                    if (found)
                    {
                        Logger.Log("Skip " + moduleName, Logger.LogMessageLevel.Info);
                        continue;
                    }

                    // The key's value is the module manifest location, read from the section
                    // chosen above; a missing or blank value skips the module with no download and
                    // no temp file.
                    var manifestRemoteUrl = file["Modules_" + buildStr, module];
                    Logger.Log("URL for " + moduleName + " is " + manifestRemoteUrl, Logger.LogMessageLevel.Info);

                    string redirectedLink = null;
                    if (manifestRemoteUrl != null && manifestRemoteUrl.Trim().Length > 0)
                    {
                        try
                        {
                            // A full http or https URL is downloaded as is; anything else is a
                            // path under the modules folder of the cloud container and needs a
                            // temporary link first.
                            if (manifestRemoteUrl.Contains("http://") || manifestRemoteUrl.Contains("https://"))
                            {
                                try
                                {
                                    using (var wc = new CustomWebClient())
                                    {
                                        Logger.Log("Downloading " + manifestRemoteUrl + " to " + manifestFn, Logger.LogMessageLevel.Info);
                                        // Each manifest download gets five seconds; a timeout
                                        // lands in the catch and only affects this module.
                                        wc.Timeout = new TimeSpan(0, 0, 5);
                                        wc.DownloadFile(manifestRemoteUrl, manifestFn);
                                    }
                                }
                                catch (Exception fx)
                                {
                                    App.ExceptErrorDebug(fx);
                                }
                            }
                            else
                            {
                                try
                                {
                                    Logger.Log("Request temp link from cloud " + manifestRemoteUrl, Logger.LogMessageLevel.Info);
                                    redirectedLink = SimpleLinkGenerator.GenerateSimpleLink(PublicConstants.ContainerName, "download/sprutcam/" + PublicConstants.VersionsFolder + "/modules/" + manifestRemoteUrl);
                                    Logger.Log("Got temp link " + redirectedLink, Logger.LogMessageLevel.Info);

                                    // A null or empty link leaves no temp file, so the finally
                                    // block loads nothing for this key.
                                    if (redirectedLink != null && redirectedLink.Length > 0)
                                    {
                                        using (var wc = new CustomWebClient())
                                        {
                                            Logger.Log("Downloading " + redirectedLink + " to " + manifestFn, Logger.LogMessageLevel.Info);
                                            wc.Timeout = new TimeSpan(0, 0, 5);
                                            wc.DownloadFile(redirectedLink, manifestFn);
                                        }

                                    }
                                 }
                                catch (Exception fx)
                                {
                                    App.ExceptErrorDebug(fx);
                                }
                            }
                        }
                        finally
                        {
                            // Runs after either branch whether or not the download worked; since
                            // the inner catches swallow errors, the outcome is judged only by
                            // whether the temp file exists.
                            Logger.Log("Reading " + manifestFn, Logger.LogMessageLevel.Info);


                            if (File.Exists(manifestFn))
                            {
                                try
                                {
                                    var remoteModule = RemoteModule.FromManifestFile(moduleName, manifestFn);
                                    if (remoteModule != null)
                                    {
                                        remoteModules.Add(remoteModule);
                                    }
                                    else
                                    {
                                        Logger.Log("Failed to load module from "+manifestFn, Logger.LogMessageLevel.Info);
                                    }
                                }
                                catch (Exception ex1)
                                {
                                  App.ExceptErrorDebug(ex1);
                                }
                            }
                            // Deleting after every key keeps a failed download for the next key
                            // from rereading this module's manifest under another name;
                            // File.Delete does not throw when the file is already absent.
                            File.Delete(manifestFn);
                            Logger.Log("Delete temp file " + manifestFn, Logger.LogMessageLevel.Info);
                        }
                    }

                }
            }

            return remoteModules;
        }


        /// <summary>
        /// Builds the module list from a local main manifest with no downloads. Each key's value is
        /// a path relative to the current directory, so "mods/x.ini" becomes
        /// "&lt;cwd&gt;\mods\x.ini". Any exception ends the loop and returns the modules collected
        /// so far.
        /// </summary>
        public static List<RemoteModule> GetOfflineModulesListByManifest(string mainManifestFn, Builds.Types build)
        {
            var ofModules = new List<RemoteModule>();
            try
            {
                var file = new INIFile(mainManifestFn);
                string buildStr;
                var modNames = GetModuleManifestLinks(file, build, mainManifestFn, out buildStr);

                foreach (var module in modNames)
                {
                    // An empty value array skips the key; only the first entry is used as the
                    // manifest path.
                    var remoteModStr = file.GetPrivateProfileString("Modules_" + buildStr, module, null, mainManifestFn);
                    if (remoteModStr.Length > 0)
                    {
                        var manifestFn2 = Directory.GetCurrentDirectory() + "\\" + remoteModStr[0].Replace("/", "\\");

                        var remoteModule = RemoteModule.FromManifestFile(module, manifestFn2);
                        if (remoteModule != null)
                        {
                            // Filename is resolved from the first URL in the same way, so a
                            // manifest with no URLs throws into the outer catch.
                            remoteModule.Filename = Directory.GetCurrentDirectory() + "\\" + remoteModule.Urls[0].Replace("/", "\\");
                            ofModules.Add(remoteModule);
                        }
                    }
                }

            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
            return ofModules;
            
        }


        /// <summary>
        /// Downloads the main manifest stored under duid and loads its modules for build. The
        /// result is an empty list when no temporary link is issued, when the link is empty, or
        /// when the download fails, because the load then finds no file.
        /// </summary>
        public static List<RemoteModule> GetRemoteModulesList(string duid, Builds.Types build)
        {
            var remoteModules = new List<RemoteModule>();

            // Failure here is only logged; the manifests folder creation below is outside any try,
            // so an error there propagates to the caller.
            if (!Directory.Exists(PublicConstants.TempFolder))
            {
                try
                {
                    Directory.CreateDirectory(PublicConstants.TempFolder);
                    Logger.Log("Created " + PublicConstants.TempFolder, Logger.LogMessageLevel.Info);
                }
                catch (Exception ex)
                {
                    Logger.Log(ex.Message, Logger.LogMessageLevel.Info);
                }
            }

            var manifestsFolder = PublicConstants.TempFolder + "\\manifests";

            // Wiping drops manifests from an earlier call so stale files are not read; if deletion
            // fails the old folder is reused, since CreateDirectory on an existing folder does
            // nothing.
            if (Directory.Exists(manifestsFolder))
            {
                try
                {
                    Directory.Delete(manifestsFolder, true);
                    Logger.Log("Deleted " + manifestsFolder, Logger.LogMessageLevel.Info);
                }
                catch (Exception x)
                {
                    App.ExceptErrorDebug(x);
                }
            }

            Directory.CreateDirectory(manifestsFolder);
            // Registers the folder with App for later removal; each call adds it again.
            App.FoldersToDeletion.Add(manifestsFolder);

            Logger.Log("Created " + manifestsFolder, Logger.LogMessageLevel.Info);

            try
            {
                string remotePath = "download/sprutcam/" + PublicConstants.VersionsFolder + "/modules/" + duid + "/" + PublicConstants.MainManifestsName;

                Logger.Log("Request temp link " + remotePath, Logger.LogMessageLevel.Info);
                string redirectedLink = SimpleLinkGenerator.GenerateSimpleLink(PublicConstants.ContainerName, remotePath);
                // No link means nothing can be fetched, so an empty list is returned at once.
                if (redirectedLink == null)
                {
                   return remoteModules;
                }
                Logger.Log("Got temp link " + redirectedLink, Logger.LogMessageLevel.Info);

                if (redirectedLink != null && redirectedLink.Length > 0)
                {
                    var mainManifestFn = manifestsFolder + "\\mainManifest.ini";

                    using (var wc = new CustomWebClient())
                    {
                        Logger.Log("Download " + redirectedLink + " to " + mainManifestFn, Logger.LogMessageLevel.Info);

                        // A failed download is only logged; the load below still runs and returns
                        // nothing because the main manifest file is absent.
                        try
                        {
                            wc.Timeout = new TimeSpan(0, 0, 5);
                            wc.DownloadFile(redirectedLink, mainManifestFn);
                            Logger.Log("Downloaded " + redirectedLink + " to " + mainManifestFn, Logger.LogMessageLevel.Info);
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex);
                        }
                        // This load leaves the main manifest on disk, which the RC pass below
                        // depends on to reread it.
                        remoteModules.AddRange(LoadModulesFromMainManifest(mainManifestFn, manifestsFolder, build));
                        //Если запускались на ПКшке в офисе, то грузим RC
                        if (PublicConstants.Build == Builds.Types.Release && App.InsideDornezoTechOffice)
                        {
                            // The RC pass uses its own RC subfolder for its temporary module
                            // manifests, and its result goes to App.RCModules rather than into the
                            // returned list.
                            var path = Path.GetDirectoryName(mainManifestFn);
                            var rcPath = path + "\\RC";
                            if(!Directory.Exists(rcPath))
                                Directory.CreateDirectory(rcPath);
                            App.RCModules = LoadModulesFromMainManifest(mainManifestFn, rcPath, Builds.Types.Release_Cadidat);
                        }
                    }


                }
            }
            catch (Exception x)
            {
                App.ExceptErrorDebug(x);
            }
            return remoteModules;
        }


        /// <summary>
        /// Same flow as GetRemoteModulesList but starts from a local main manifest, copied into the
        /// fresh manifests folder instead of downloaded. File.Copy here does not overwrite, so a
        /// copy left behind by a failed folder wipe makes it throw, and the method returns an empty
        /// list.
        /// </summary>
        public static List<RemoteModule> GetRemoteModulesListFromManifest(string manifestFn, Builds.Types build)
        {
            var remoteModules = new List<RemoteModule>();

            string tmpFolder = PublicConstants.TempFolder;

            if (!Directory.Exists(tmpFolder))
            {
                try
                {
                    Directory.CreateDirectory(tmpFolder);
                    Logger.Log("Created " + tmpFolder, Logger.LogMessageLevel.Info);
                }
                catch (Exception ex)
                {
                    Logger.Log(ex.Message, Logger.LogMessageLevel.Info);
                }
            }

            var manifestsFolder = tmpFolder + "\\manifests";

            if (Directory.Exists(manifestsFolder))
            {
                try
                {
                    Directory.Delete(manifestsFolder, true);
                    Logger.Log("Deleted " + manifestsFolder, Logger.LogMessageLevel.Info);
                }
                catch (Exception x)
                {
                    App.ExceptErrorDebug(x);
                }
            }

            Directory.CreateDirectory(manifestsFolder);
            App.FoldersToDeletion.Add(manifestsFolder);

            Logger.Log("Created " + manifestsFolder, Logger.LogMessageLevel.Info);

            try
            {

                var mainManifestFn = manifestsFolder + "\\mainManifest.ini";
                File.Copy(manifestFn, mainManifestFn);

                remoteModules.AddRange(LoadModulesFromMainManifest(mainManifestFn, manifestsFolder, build));
                // Same RC pass as in GetRemoteModulesList, rereading the copied main manifest.
                if (PublicConstants.Build == Builds.Types.Release && App.InsideDornezoTechOffice)
                {
                    var path = Path.GetDirectoryName(mainManifestFn);
                    var rcPath = path + "\\RC";
                    if(!Directory.Exists(rcPath))
                        Directory.CreateDirectory(rcPath);
                    App.RCModules = LoadModulesFromMainManifest(mainManifestFn, rcPath, Builds.Types.Release_Cadidat);
                }

            }
            catch (Exception x)
            {
                App.ExceptErrorDebug(x);
            }
            return remoteModules;
        }

        /// <summary>
        /// Variant of GetRemoteModulesList that loads through LoadModulesWithX64, so module
        /// manifests stay on disk and OfflineInstallerTempFolder is set. Errors are logged with
        /// Logger.Error instead of the debug handler.
        /// </summary>
        public static List<RemoteModule> GetRemoteModulesListWithX64(string duid, Builds.Types build)
        {
            var remoteModules = new List<RemoteModule>();

            if (!Directory.Exists(PublicConstants.TempFolder))
            {
                try
                {
                    Directory.CreateDirectory(PublicConstants.TempFolder);
                    Logger.Log("Created " + PublicConstants.TempFolder, Logger.LogMessageLevel.Info);
                }
                catch (Exception ex)
                {
                    Logger.Log(ex.Message, Logger.LogMessageLevel.Info);
                }
            }

            var manifestsFolder = PublicConstants.TempFolder + "\\manifests";

            if (Directory.Exists(manifestsFolder))
            {
                try
                {
                    Directory.Delete(manifestsFolder, true);
                    Logger.Log("Deleted " + manifestsFolder, Logger.LogMessageLevel.Info);
                }
                catch (Exception x)
                {
                    App.ExceptErrorDebug(x);
                }
            }

            Directory.CreateDirectory(manifestsFolder);
            App.FoldersToDeletion.Add(manifestsFolder);

            Logger.Log("Created " + manifestsFolder, Logger.LogMessageLevel.Info);

            try
            {
                string remotePath = "download/sprutcam/" + PublicConstants.VersionsFolder + "/modules/" + duid + "/" + PublicConstants.MainManifestsName;

                Logger.Log("Request temp link " + remotePath, Logger.LogMessageLevel.Info);
                string redirectedLink = SimpleLinkGenerator.GenerateSimpleLink(PublicConstants.ContainerName, remotePath);
                if (redirectedLink == null)
                {
                    return remoteModules;
                }
                Logger.Log("Got temp link " + redirectedLink, Logger.LogMessageLevel.Info);

                if (redirectedLink != null && redirectedLink.Length > 0)
                {
                    var mainManifestFn = manifestsFolder + "\\mainManifest.ini";

                    using (var wc = new CustomWebClient())
                    {
                        Logger.Log("Download " + redirectedLink + " to " + mainManifestFn, Logger.LogMessageLevel.Info);

                        try
                        {
                            wc.Timeout = new TimeSpan(0, 0, 5);
                            wc.DownloadFile(redirectedLink, mainManifestFn);
                            Logger.Log("Downloaded " + redirectedLink + " to " + mainManifestFn, Logger.LogMessageLevel.Info);
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex);
                        }
                        // Must run before the RC pass: it sets OfflineInstallerTempFolder, which
                        // the restore below reads.
                        remoteModules.AddRange(LoadModulesWithX64(mainManifestFn, build));
                        //Если запускались на ПКшке в офисе, то грузим RC
                        if (PublicConstants.Build == Builds.Types.Release && App.InsideDornezoTechOffice)
                        {
                            var path = Path.GetDirectoryName(mainManifestFn);
                            var rcPath = path + "\\RC";
                            if (!Directory.Exists(rcPath))
                                Directory.CreateDirectory(rcPath);
                            // Outside creation mode the release pass deleted the main manifest; its
                            // kept copy brings it back for the RC pass.
                            File.Copy(OfflineInstallerTempFolder + "\\manifest.install", mainManifestFn, true);
                            App.RCModules = LoadModulesWithX64(mainManifestFn, Builds.Types.Release_Cadidat);
                        }
                    }


                }
            }
            catch (Exception x)
            {
                Logger.Error(x);
            }
            return remoteModules;
        }



        /// <summary>
        /// Loads modules like LoadModulesFromMainManifest but keeps every module manifest on disk
        /// under saveManifestsFolder instead of deleting it. Modules are created with their raw
        /// key, mirror suffix included. The main manifest is first copied to "manifest.install" in
        /// the Duid subfolder; outside creation mode the original is deleted at the end.
        /// </summary>
        public static List<RemoteModule> LoadModulesWithX64(string mainManifestFn, Builds.Types build)
        {
            var remoteModules = new List<RemoteModule>();

            var saveManifestsFolder = Path.GetDirectoryName(mainManifestFn) + "\\";
            // In creation mode files go to a fixed folder in the system temp path instead of
            // beside the main manifest.
            if (App.CreationModeEnabled)
            {
                saveManifestsFolder = Path.GetTempPath() + "DornezoCAMOffline\\";
            }

            if (!Directory.Exists(saveManifestsFolder +PublicConstants.Duid))
                Directory.CreateDirectory(saveManifestsFolder + PublicConstants.Duid);

            OfflineInstallerTempFolder = saveManifestsFolder +PublicConstants.Duid;

            // Copied before parsing and with overwrite, so the copy survives the deletion at the
            // end; this copy throws if mainManifestFn does not exist.
            File.Copy(mainManifestFn, OfflineInstallerTempFolder + "\\manifest.install", true);

            if (File.Exists(mainManifestFn))
            {
                var file = new INIFile(mainManifestFn);
               
                
                string buildStr;
                var modules = GetModuleManifestLinks(file, build, mainManifestFn, out buildStr);


                

                foreach (var module in modules)
                {
                    // "X" and "X_Mirror" describe the same module: only the first one loaded is kept.
                    var moduleName = module.Replace("_Mirror", "").Replace("_mirror", "");
                    // Stored names are stripped of the suffix too, because modules here keep their
                    // raw key as the name.
                    if (remoteModules.Exists(m => m.Name.Replace("_Mirror", "").Replace("_mirror", "").Equals(moduleName, StringComparison.OrdinalIgnoreCase)))
                        continue;
                    string redirectedLink = null;

                    // For key "X" this gives "<folder>X/X.ini"; Path.GetDirectoryName then yields
                    // the per-key subfolder created next.
                    var offlineFn = saveManifestsFolder + module + "/" + module + ".ini";
                    var subFolder = Path.GetDirectoryName(offlineFn);
                    if (!Directory.Exists(subFolder))
                        Directory.CreateDirectory(subFolder);

                    var manifestRemoteUrl = file["Modules_" + buildStr, module];

                    if (manifestRemoteUrl != null && manifestRemoteUrl.Trim().Length > 0)
                    {
                        try
                        {
                            if (manifestRemoteUrl.Contains("http://") || manifestRemoteUrl.Contains("https://"))
                            {
                                try
                                {
                                    using (var wc = new CustomWebClient())
                                    {
                                        Logger.Log("Downloading " + manifestRemoteUrl + " to " + offlineFn, Logger.LogMessageLevel.Info);
                                        wc.Timeout = new TimeSpan(0, 0, 5);
                                        wc.DownloadFile(manifestRemoteUrl, offlineFn);
                                    }
                                }
                                catch (Exception fx)
                                {
                                    App.ExceptErrorDebug(fx);
                                }
                            }
                            else
                            {
                                try
                                {
                                    Logger.Log("Request temp link from cloud " + manifestRemoteUrl, Logger.LogMessageLevel.Info);
                                    redirectedLink = SimpleLinkGenerator.GenerateSimpleLink(PublicConstants.ContainerName, "download/sprutcam/" + PublicConstants.VersionsFolder + "/modules/" + manifestRemoteUrl);
                                    Logger.Log("Got temp link " + redirectedLink, Logger.LogMessageLevel.Info);

                                    if (redirectedLink != null && redirectedLink.Length > 0)
                                    {
                                        using (var wc = new CustomWebClient())
                                        {
                                            Logger.Log("Downloading " + redirectedLink + " to " + offlineFn, Logger.LogMessageLevel.Info);
                                            wc.Timeout = new TimeSpan(0, 0, 5);
                                            wc.DownloadFile(redirectedLink, offlineFn);
                                        }

                                    }
                                }
                                catch (Exception fx)
                                {
                                    App.ExceptErrorDebug(fx);
                                }
                            }
                        }
                        finally
                        {
                            // Runs whether or not the download succeeded, so whatever file already
                            // sits at offlineFn is what gets parsed.
                            var remModule = RemoteModule.FromManifestFile(module, offlineFn);
                            if (remModule != null)
                                remoteModules.Add(remModule);
                            else
                                Logger.Log("Failed to load module from " + offlineFn, Logger.LogMessageLevel.Info);
                        }
                    }

                }

                // Outside creation mode the main manifest is removed; the "manifest.install" copy
                // remains.
                if (!App.CreationModeEnabled)
                {
                    File.Delete(mainManifestFn);
                }

            }

            return remoteModules;
        }

        /// <summary>
        /// Sums the sizes of modules flagged NeedInstall and stores each one's size in its
        /// DownloadSize; other modules keep their DownloadSize. In creation mode the x64 URL list
        /// is sized too, e.g. 10 MB from Urls plus 4 MB from UrlsX64 gives 14 MB. A module whose
        /// URLs all fail counts as 0.
        /// </summary>
        public static long GetTotalBytesToDownload(List<RemoteModule> remoteModules)
         {
             Logger.Log("Calculate total downloads size", Logger.LogMessageLevel.Info);
             var totalbytes = 0L;
             foreach (var remModule in remoteModules)
             {
                 var downloadSize = 0L;
                 if (remModule.NeedInstall)
                 {
                     bool dwSuccessfully = false;
                     downloadSize += GetModuleDownloadSizeFromUrls(remModule.Urls, ref dwSuccessfully);
                     if (App.CreationModeEnabled)
                     {
                         // Reset so the x64 list gets its own lookup; left true, the call would
                         // return 0 without any request.
                         dwSuccessfully = false;
                         downloadSize += GetModuleDownloadSizeFromUrls(remModule.UrlsX64, ref dwSuccessfully);
                     }
                        
                     remModule.DownloadSize = downloadSize;
                     totalbytes += downloadSize;
                 }
             }
             return totalbytes;
         }

        /// <summary>
        /// Returns the size reported by HTTP HEAD for the first URL that answers. downloadedSuccess
        /// stops both loops once a size is found, so mirrors are never counted twice. A missing
        /// Content-Length (-1) counts as no answer.
        /// </summary>
        private static long GetModuleDownloadSizeFromUrls(List<string> urls, ref bool downloadedSuccess)
        {
            Int64 result = 0;

            try
            {
                foreach (var baseUrl in urls)
                {
                    if (downloadedSuccess)
                        break;

                    foreach (var url in urls)
                    {
                        if (downloadedSuccess)
                            break;

                        string redirectedLink = null;

                        if (url.Contains("http://") || url.Contains("https://"))
                        {
                            try
                            {
                                // For an http entry the HEAD request goes to the outer loop's
                                // baseUrl, not the inner url. With [A, B] and A failing, the first
                                // outer pass tries A once per inner entry, and B is reached on the
                                // second pass. A baseUrl without "http" skips the request.
                                if (baseUrl.Contains("http"))
                                {
                                    Logger.Log("Request size of:", Logger.LogMessageLevel.Info);

                                    var req = (HttpWebRequest)WebRequest.Create(baseUrl);
                                    req.Method = WebRequestMethods.Http.Head;
                                    using (var response = (HttpWebResponse)req.GetResponse())
                                    {
                                        if (response.ContentLength >= 0)
                                        {
                                            result += response.ContentLength;
                                            downloadedSuccess = true;
                                        }
                                        Logger.Log("Got size:" + response.ContentLength, Logger.LogMessageLevel.Info);
                                    }
                                }
                            }
                            catch (Exception x)
                            {
                                Logger.Log("Failed " + x.Message, Logger.LogMessageLevel.Info);
                            }
                        }
                        else
                        {
                            try
                            {
                                // Non-URL entries are cloud paths under the modules folder, turned
                                // into a temporary link before the HEAD request.
                                Logger.Log("Request temp link from cloud " + url, Logger.LogMessageLevel.Info);
                                redirectedLink = SimpleLinkGenerator.GenerateSimpleLink(PublicConstants.ContainerName, "download/sprutcam/" + PublicConstants.VersionsFolder + "/modules/" + url);
                                Logger.Log("Got temp link " + redirectedLink, Logger.LogMessageLevel.Info);

                                if (redirectedLink != null && redirectedLink.Length > 0)
                                {
                                    try
                                    {
                                        var req = (HttpWebRequest)WebRequest.Create(redirectedLink);
                                        req.Method = WebRequestMethods.Http.Head;
                                        using (var response = (HttpWebResponse)req.GetResponse())
                                        {
                                            if (response.ContentLength >= 0)
                                            {
                                                result += response.ContentLength;
                                                downloadedSuccess = true;
                                            }
                                            Logger.Log("Got size:" + response.ContentLength, Logger.LogMessageLevel.Info);
                                        }
                                    }
                                    catch (Exception fy)
                                    {
                                        App.ExceptErrorDebug(fy);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                App.ExceptErrorDebug(ex);
                            }
                        }
                    }
                }
                
            }
            catch (Exception ex2)
            {
                App.ExceptErrorDebug(ex2);
            }
            return result;
        }
    }
}
