/*
 * Drives the installer's progress page. A background task first waits for the running CAM
 * executable to close and runs the embedded uninstaller if needed. It then downloads or locates
 * each module and queues those whose MD5 matches, while a second task started by InstallProcess
 * takes modules off that shared queue one at a time, runs each installer hidden, records it in the
 * registry, and finishes the installation once the installed count reaches the expected total. In
 * creation mode the same download loop instead fills the installation folder with module files,
 * INI manifests and a copy of this executable to build an offline installer. Cancel and discard,
 * the progress bars and a timed image slider share the flags held in the fields, and worker
 * threads reach the UI only through the Dispatcher, with most view updates skipped in silent mode.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using SharedSources;
using EvreRix.Helpers;
using EvreRix.Helpers.FileSystem;
using EvreRix.Helpers.Modules;
using EvreRix.Helpers.View;
using EvreRix.Helpers.Web;
using EvreRix.Models;
using EvreRix.Models.Slider;
using EvreRix.View;

namespace EvreRix.Pages
{
    /// <summary>
    /// Логика взаимодействия для Install.xaml
    /// </summary>
    public partial class Install : Page
    {
        /// <summary>
        /// Static, so every Install page shares one slider; PrepareInstall binds its slides to the
        /// selector and drives it with TimerImageChange_Tick.
        /// </summary>
        public static CustomSlider customSlider = new CustomSlider();
        /// <summary>
        /// Queue between the download loop in DownloadProcess, which appends modules whose file
        /// passed the MD5 check, and the install task in InstallProcess, which installs element 0
        /// and then removes it; adds and removes lock the list itself, so any new access should
        /// take the same lock.
        /// </summary>
        private readonly List<RemoteModule> ModulesToInstall = new List<RemoteModule>();
        /// <summary>
        /// Keeps the install task's loop alive; set true before InstallProcess starts it, and
        /// cleared when every expected module is installed, when the download progress handler sees
        /// cancel, or by a discard.
        /// </summary>
        private bool NeedInstallModules;
        /// <summary>
        /// Only NeedUninstall gets the initializer, so the previous installation is removed unless
        /// a caller clears it; CancelPressed and InstallProcessWorking start false.
        /// InstallProcessWorking is true while the install task handles a module, which lets a
        /// discard wait for that module.
        /// </summary>
        public bool CancelPressed, InstallProcessWorking, NeedUninstall = true;
        /// <summary>
        /// CurInstalledModules counts modules installed so far; TotalModulesCountToInstall starts
        /// as the number of modules needing install and is lowered for each one skipped or failed,
        /// and the install task finishes when the two become equal.
        /// </summary>
        private int CurInstalledModules, TotalModulesCountToInstall;
        /// <summary>
        /// When set and the App holds RC modules, DownloadProcess replaces the remote module list
        /// with them before anything else is read from it.
        /// </summary>
        public bool InstallRCModules;
        /// <summary>
        /// Raised by StartDiscardChangesProcess in creation mode to mark that building the offline
        /// installer was cancelled.
        /// </summary>
        public bool CreatingOfflineInstallerCanceled = false;
        /// <summary>
        /// Starts true and is false only while DownloadProcess builds an offline installer,
        /// returning to true once the module files and the setup copy are in place.
        /// </summary>
        public bool CreatingOfflineInstallerCompleted = true;


        public Install()
        {
            InitializeComponent();
            // The read-more link is hidden when the App reports no internet connection.
            readMoreLink.Visibility = (App.HaveInternetConnection ? Visibility.Visible : Visibility.Hidden);
        }

        /// <summary>
        /// Entry point of the page: rewinds the slider to its first slide, attaches the tick
        /// handler, starts the timer and shows the slide, makes the window's cancel button visible,
        /// then hands the install work to a background task so the UI and slider keep running.
        /// </summary>
        public void PrepareInstall()
        {
            sliderSelector.ItemsSource = customSlider.Slides;
            customSlider.CurrentSlide = 0;
            customSlider.SetTimerEventHandler(TimerImageChange_Tick);
            customSlider.StartTimer();
            PlaySlideShow();
            App.MainAppWindow.SetButtonCancelVisible();
            StartInstallTask();
        }

        public void StartInstallTask()
        {
            if (App.CreationModeEnabled)
            {
                // Creation mode installs nothing, so the install label and bar are hidden and only
                // the download step runs.
                installingStateLabel.Visibility =
                    installingPBar.Visibility = Visibility.Hidden;
                Task.Factory.StartNew(delegate { DownloadProcess(); });
            }
            else
            {
                // The whole sequence runs off the UI thread in a fixed order: wait for the CAM
                // program to close, uninstall the previous installation, then download and
                // install.
                Task.Factory.StartNew(delegate
                {
                    Logger.Log("Check for runned SpruCAM", Logger.LogMessageLevel.Info);

                    // Silent mode skips this check entirely, even when the program is running.
                    if (!App.SilentMode && !App.CreationModeEnabled &&
                        ProcessScaner.CamIsLaunched(RegistryHelper.GetCAMExeFileName()))
                    {
                        ShowCloseCAMGrid();
                        App.TaskBarInfo.ShowPauseInstall();
                        // Polls once a second with no timeout, so the task stays here for as long
                        // as the program stays open.
                        while (ProcessScaner.CamIsLaunched(RegistryHelper.GetCAMExeFileName()))
                            Thread.Sleep(1000);
                        HideCloseCAMGrid();
                    }

                    // The uninstall view is only shown outside silent mode, but the uninstall
                    // itself runs whenever NeedUninstall is set.
                    if (NeedUninstall)
                    {
                        if(!App.SilentMode)
                        ShowUninsGrid();
                        StartUninstallProcess();
                    }

                    DownloadProcess();
                });
            }
        }

        /// <summary>
        /// Runs on a background thread. It prepares the installation folder and branches: creation
        /// mode writes manifests, while a normal run orders modules, records install info, takes
        /// the three named mutexes and starts the install task. It then fills ModulesToInstall,
        /// from local offline files or by downloading each module needing install, and finally
        /// releases the mutexes or, in creation mode, finishes or deletes the offline installer
        /// folder. It returns when downloading ends; installation may still be running on the task
        /// InstallProcess started.
        /// </summary>
        public void DownloadProcess()
        {
            Logger.Log("Runned processes: " + ProcessScaner.GetProcessListJson(), Logger.LogMessageLevel.Info);

            ShowInstallGrid();
            // The RC list takes the place of the remote module list only when it is not empty.
            if (InstallRCModules && App.RCModules.Count > 0)
            {
                App.RemoteModules.Clear();
                App.RemoteModules.AddRange(App.RCModules);
            }

            // These locals are captured by the WebClient event handlers below, which set them from
            // the client's callbacks while this thread polls them.
            var errorInDownload = false;

            var isDownloading = false;

            // allBytesToDownload is the denominator of the progress percentage; curBytesDownloaded
            // accumulates across all modules; lastBytesReceived is the running count of the
            // current file, reset to 0 when a file completes so the next file's deltas start
            // fresh.
            long allBytesToDownload = 0;
            long curBytesDownloaded = 0;
            long lastBytesReceived = 0;

            // Named system mutexes held during the download phase of a normal run; they stay null
            // in creation mode.
            Mutex mutex = null, CamMutex1 = null, CamMutex2 = null;

            // Both modes write into the installation folder, so it must exist before either
            // branch.
            if (!Directory.Exists(PublicConstants.InstallationFolder))
                Directory.CreateDirectory(PublicConstants.InstallationFolder);

            if (App.CreationModeEnabled)
            {
                // Stays false until the module files and setup copy are done, and only returns to
                // true on that path.
                CreatingOfflineInstallerCompleted = false;

                // No install task runs in creation mode; this keeps NeedInstallModules false for
                // anything that reads it.
                NeedInstallModules = false;

                // In creation mode the total comes from App.RequiredSize instead of being summed
                // from the remote list.
                allBytesToDownload = App.RequiredSize;

                // When an offline-installer temp folder exists, everything under its parent is
                // copied into the new Modules folder, which is then given full-control permissions
                // for everyone.
                if (Directory.Exists(RemoteModulesManager.OfflineInstallerTempFolder))
                {
                    var modDir = PublicConstants.InstallationFolder + "\\Modules";

                    if (!Directory.Exists(modDir))
                        Directory.CreateDirectory(modDir);

                    FilesDirectoryHelper.CopyFilesRecursively(Directory.GetParent(RemoteModulesManager.OfflineInstallerTempFolder).FullName, modDir);

                    SCModifierHelper.SetFullControlPermissionsToEveryone(modDir);
                }

                // The manifest sits in Modules\<Duid>\manifest.install; each module gets one entry
                // in each of three sections, all pointing to the module's own INI file.
                var manifestPath = PublicConstants.InstallationFolder + "\\Modules\\" + PublicConstants.Duid +
                                   "\\manifest.install";
                foreach (var remoteModule in App.RemoteModules)
                {
                    // Paths are relative to the installation folder and use forward slashes, e.g.
                    // a module named kernel with an .msi file gives Modules/kernel/kernel.ini and
                    // Modules/kernel/kernel.msi.
                    var relPath = "Modules/" + remoteModule.Name +"/" + remoteModule.Name + ".ini";
                    var exeExt = ".exe";
                    // Here the extension comes from the Filename suffix, whereas the download
                    // below names the file by InstallerTechnology.
                    if (remoteModule.Filename.ToLower().EndsWith(".msi")) exeExt = ".msi";
                    var exePath = "Modules/" + remoteModule.Name + "/" + remoteModule.Name + exeExt;

                    INIFile.IniWriteValue("Modules_night", remoteModule.Name, relPath, manifestPath);
                    INIFile.IniWriteValue("Modules_release", remoteModule.Name, relPath, manifestPath);
                    INIFile.IniWriteValue("Modules_release_candidat", remoteModule.Name, relPath, manifestPath);

                    // The bin64 keys describe the installer file and go into the module's INI, not
                    // the manifest, alongside its version and build timestamp.
                    INIFile.IniWriteValue("bin64", "file", exePath, PublicConstants.InstallationFolder + "/" + relPath);
                    INIFile.IniWriteValue("bin64", "size",
                        remoteModule.Size.ToString(), PublicConstants.InstallationFolder + "/" + relPath);
                    INIFile.IniWriteValue("bin64", "MD5", remoteModule.Md5, PublicConstants.InstallationFolder + "/" + relPath);
                    INIFile.IniWriteValue("common", "version", remoteModule.Version, PublicConstants.InstallationFolder + "/" + relPath);
                    INIFile.IniWriteValue("build", "Timestamp", remoteModule.TimeStamp, PublicConstants.InstallationFolder + "/" + relPath);
                }
            }
            else
            {
                // Must be true before InstallProcess starts the install task, or that task's loop
                // would exit at once.
                NeedInstallModules = true;

                // The percentage denominator is the manager's sum over the remote module list.
                allBytesToDownload = RemoteModulesManager.GetTotalBytesToDownload(App.RemoteModules);

                Logger.Log("Install new modules: " + App.RemoteModules.Count, Logger.LogMessageLevel.Info);

                // Puts author and kernel at the head of the list (see PrepareForInstall);
                // downloads, and so installs, then follow list order.
                PrepareForInstall(App.OfflineInstall);

                RegistryHelper.WriteInstallInfo();

                // Polls every second, with no timeout, until none of the three named mutexes is
                // held, then creates all three as initially owned so this thread holds them while
                // downloading.
                while (PublicConstants.CommonUtils.IsMutexOwned(PublicConstants.camMutex) ||
                       PublicConstants.CommonUtils.IsMutexOwned(PublicConstants.camMutex1) ||
                       PublicConstants.CommonUtils.IsMutexOwned(PublicConstants.camMutex2))
                    Thread.Sleep(1000);

                // If creating any mutex throws, the later ones stay null and the run continues;
                // the release code below skips null mutexes.
                try
                {
                    mutex = new Mutex(true, PublicConstants.camMutex);
                    CamMutex1 = new Mutex(true, PublicConstants.camMutex1);
                    CamMutex2 = new Mutex(true, PublicConstants.camMutex2);
                }
                catch (Exception)
                {
                    //ignore
                }

                // Starts the install task now, before any module is queued; it polls the queue
                // while downloads go on, so installing overlaps downloading.
                InstallProcess();
            }

            if (App.OfflineInstall)
            {
                // Offline: only listed files that exist and pass the MD5 check are queued; every
                // module needing install that is missing or fails the check lowers the total, so
                // the total ends equal to the number queued. E.g. five modules needing install,
                // one file missing and one bad checksum: total 3, three modules queued.
                TotalModulesCountToInstall = App.GetTotalModulesCountToInstall(App.OfflineModules);

                // Nothing is downloaded offline, so the download bar is greyed out.
                SwitchDownloadPBarEnabled(false);

                // double.MaxValue is clamped to 100 by GetCorrectDownloadValue, filling the bar at
                // once.
                ChangeDownloadProgress(double.MaxValue, false);

                ChangeDownloadProgressLabel(Localizer.Properties.Strings.MsgOfflineModulesChecked);

                foreach (var offl in App.OfflineModules)
                {
                    if (File.Exists(offl.Filename) && offl.NeedInstall)
                    {
                        Logger.Log("Found " + offl.Filename, Logger.LogMessageLevel.Info);
                        Logger.Log("Check md5 " + offl.Filename,
                            Logger.LogMessageLevel.Info);

                        if (offl.IsValidMD5())
                        {
                            Logger.Log("MD5 is valid ", Logger.LogMessageLevel.Info);
                            lock (ModulesToInstall) ModulesToInstall.Add(offl);
                        }
                        else TotalModulesCountToInstall--;
                    }
                    else if (offl.NeedInstall) TotalModulesCountToInstall--;
                }
            }
            else
            {
                // Online: the total starts at the number of modules needing install and is lowered
                // below for each module that ends up skipped.
                TotalModulesCountToInstall = App.GetTotalModulesCountToInstall(App.RemoteModules);

                SwitchDownloadPBarEnabled(true);

                ChangeDownloadProgressLabel("Init");
                foreach (var curRm in App.RemoteModules)
                {
                    if (!curRm.NeedInstall) continue;

                    // On cancel the queue is emptied so the install task has nothing further to
                    // take, and no later module is downloaded.
                    if (CancelPressed)
                    {
                        lock (ModulesToInstall) ModulesToInstall.Clear();
                        break;
                    }
                    // A new client per module, disposed at the end of its iteration; the handlers
                    // below capture this iteration's curRm for logging.
                    var wcl = new WebClient();

                    // Runs on the client's callback, not on this thread; it is where a cancel
                    // reaches a download in progress, by stopping the install loop and cancelling
                    // the client.
                    wcl.DownloadProgressChanged += (s, e) =>
                    {
                        App.MainAppWindow.HideErrorInForm();
                        if (CancelPressed)
                        {
                            NeedInstallModules = false;
                            wcl.CancelAsync();
                        }

                        // Adds the change since the previous event, e.g. events at 100 000 and 250
                        // 000 bytes add 100 000 then 150 000; Math.Abs keeps the sum from falling
                        // if a count arrives lower than the last one.
                        curBytesDownloaded += Math.Abs(e.BytesReceived - lastBytesReceived);
                        lastBytesReceived = e.BytesReceived;

                        var percentage = 0D;
                        if (allBytesToDownload > 0)
                        {
                            // Percent across all modules, capped at 100; with a zero total it
                            // stays 0 instead of dividing by zero. E.g. 536 870 912 of 2 147 483
                            // 648 bytes gives 25.
                            percentage = 1D * curBytesDownloaded * 100 / allBytesToDownload;
                            if (percentage > 100) percentage = 100;
                        }

                        App.TaskBarInfo.ChangeDownloadProgress(percentage);
                        ChangeDownloadProgress(percentage, false);

                        // Bytes are shown in GiB, dividing by 1024 three times, so 536 870 912
                        // bytes shows 0.50; the current figure is capped at the total.
                        var curGb = curBytesDownloaded / 1024.0f / 1024.0f / 1024.0f;
                        var allGb = allBytesToDownload / 1024.0f / 1024.0f / 1024.0f;
                        if (curGb > allGb)
                            curGb = allGb;

                        // The current amount is put into the localized template's number
                        // placeholder by ConvertNumberPercentReservedName, then the total and unit
                        // are appended.
                        ChangeDownloadProgressLabel(
                            ConvertNumberPercentReservedName(
                                Localizer.Properties.Strings.MsgDownloadingOf,
                                curGb.ToString("0.00") + " " +
                                Localizer.Properties.Strings.LabelGbyte)
                            + " " + allGb.ToString("0.00") + " " + Localizer.Properties.Strings.LabelGbyte);
                    };

                    // On error this flags errorInDownload but leaves isDownloading set, and the
                    // polling loop below gives up on that address; on success it clears
                    // isDownloading, which ends the polling.
                    wcl.DownloadFileCompleted += (s, e) =>
                    {
                        if (e.Error != null)
                        {
                            errorInDownload = true;
                            lastBytesReceived = 0;
                            Logger.Log("Error download " + curRm.Name + ". Error message: " + e.Error.Message,
                                Logger.LogMessageLevel.Info);
                        }
                        else
                        {
                            App.MainAppWindow.HideErrorInForm();
                            errorInDownload = false;
                            isDownloading = false;
                            lastBytesReceived = 0;
                        }
                    };

                    // Creation mode keeps files in the installation folder's Modules\<Name>,
                    // created if missing and never cleared; a normal run uses a fresh temp folder
                    // per module, deleted first and listed in App.FoldersToDeletion.
                    var tempFolder = "";

                    if (App.CreationModeEnabled)
                    {
                        tempFolder = PublicConstants.InstallationFolder + "\\Modules\\" + curRm.Name;

                        if (!Directory.Exists(tempFolder))
                        {
                            Directory.CreateDirectory(tempFolder);
                            Logger.Log("Created: " + tempFolder, Logger.LogMessageLevel.Info);
                        }
                    }
                    else
                    {
                        tempFolder = PublicConstants.TempFolder + "\\" + curRm.Name;
                        if (Directory.Exists(tempFolder))
                        {
                            Directory.Delete(tempFolder, true);
                            Logger.Log("Deleted: " + tempFolder, Logger.LogMessageLevel.Info);
                        }

                        Directory.CreateDirectory(tempFolder);

                        App.FoldersToDeletion.Add(tempFolder);

                        Logger.Log("Created: " + tempFolder, Logger.LogMessageLevel.Info);
                    }

                    var ext = ".exe";

                    // MSI installers are saved with .msi so the install task can start them
                    // through the shell; all others get .exe.
                    if (curRm.InstallerTechnology == InstallerTechnologies.InstallerTechnology.MSI)
                        ext = ".msi";

                    // E.g. a temp folder ending in kernel with MSI technology gives
                    // kernel\kernel.msi; this path ends up in curRm.Filename and is what the
                    // install task runs.
                    var moduleFilename = tempFolder + "\\" + curRm.Name + ext;
                    var fix64Filename = "";
                    var fileNames = new[] { moduleFilename };
                    // Only creation mode also fetches a 64-bit file, named by FilenameX64 under
                    // Modules.
                    if (App.CreationModeEnabled)
                    {
                        if (curRm.FilenameX64 != null && curRm.FilenameX64.Length>0)
                        {
                            fix64Filename = PublicConstants.InstallationFolder + "\\Modules\\"+curRm.FilenameX64;
                            fileNames = new[] { moduleFilename, fix64Filename };
                        }
                        else
                        {
                            fileNames = new[] { moduleFilename };
                        }
                    }

                    //загружаем все фалы, которые нужны для работы программы, тоесть может содержать адреса для x64
                    foreach (var filename in fileNames)
                    {
                        var fileDownloaded = false;
                        if (filename != null && filename.Length != 0)
                        {
                            List<string> urls = new List<string>();
                            // The second entry, when present, is the 64-bit file and is fetched
                            // from UrlsX64; the first uses Urls.
                            if (fileNames.Length == 2 && filename.Equals(fileNames[1]))
                            {
                                urls = curRm.UrlsX64;
                            }
                            else
                            {
                                urls = curRm.Urls;
                            }
                            string current_url = null;
                            var urlIndex = 0;
                            // Each pass consumes one address; the loop ends when the file is
                            // found, the module is marked as skipped, cancel is pressed or the
                            // addresses run out.
                            while (!fileDownloaded && !CancelPressed)
                            {
                                // Each address is tried once, in order.
                                current_url = urlIndex < urls.Count ? urls[urlIndex++] : null;

                                // Addresses on one internal host are passed over, neither
                                // downloaded nor checked, unless an App flag allows them; the loop
                                // then simply moves to the next address.
                                if (current_url != null)
                                {
                                    //Пропускаем закрытые ресурсы builder

                                    if (!current_url.Contains("builder.office.example") || App.InsideDornezoTechOffice)
                                    {
                                        // Filled only in the cloud branch below with the resolved
                                        // download address.
                                        string link = null;
                                        // Full http or https addresses are downloaded directly;
                                        // anything else is treated as a name to be resolved
                                        // through the cloud.
                                        if (current_url.Contains("http://") || current_url.Contains("https://"))
                                        {
                                            //для некоторых модулей есть ссылки не с облака, а просто куда угодно. Например
                                            //с гугл диска для ancgen
                                            var downloadFailed = false;
                                            try
                                            {
                                                Logger.Log("Download " + current_url + " to " + filename,
                                                    Logger.LogMessageLevel.Info);

                                                // The flags are reset before each attempt so a
                                                // failure left by an earlier address is not read as
                                                // this one's.
                                                isDownloading = true;
                                                errorInDownload = false;

                                                // The download runs asynchronously; this thread
                                                // polls every 100 ms until the completion handler
                                                // clears isDownloading or cancel is pressed, and on
                                                // an error waits 5 seconds before leaving the loop.
                                                wcl.DownloadFileAsync(new Uri(current_url), filename);
                                                while (isDownloading && !CancelPressed)
                                                {
                                                    if (errorInDownload)
                                                    {
                                                        Thread.Sleep(5000);
                                                        Logger.Log("restart download",
                                                            Logger.LogMessageLevel.Info);
                                                        break;
                                                    }

                                                    Thread.Sleep(100);
                                                }

                                                // Only a reported download error sends the loop on
                                                // to the next address below.
                                                downloadFailed = errorInDownload;
                                            }
                                            catch(Exception ex)
                                            {
                                                // An exception here, e.g. from new Uri on a
                                                // malformed address, is only logged and the file
                                                // check below then decides.
                                                Logger.Log("Failed " + ex.Message, Logger.LogMessageLevel.Info);
                                            }

                                            // A failed download moves on to the next address
                                            // without the file check.
                                            if (downloadFailed)
                                                continue;
                                        }
                                        else
                                        {
                                            try
                                            {
                                                //если это не ссылка то юадем в облако за ссылкой. Однако и тут ссылка может быть неверная.
                                                //если не верная то пробуем взять следующую ссылку. Если верная - качаем.
                                                Logger.Log("Request temp link from cloud " + current_url,
                                                    Logger.LogMessageLevel.Info);

                                                // Asks for a temporary link to the file in the
                                                // container, under the modules folder of
                                                // PublicConstants.VersionsFolder, ending with the
                                                // address text as the file name.
                                                link = SimpleLinkGenerator.GenerateSimpleLink(
                                                    PublicConstants.ContainerName,
                                                    "download/sprutcam/" + PublicConstants.VersionsFolder + "/modules/" +
                                                    current_url);

                                                Logger.Log("Got temp link",
                                                    Logger.LogMessageLevel.Info);

                                                // Only a reply starting with http is treated as a
                                                // usable link; the same polling as for direct
                                                // addresses follows.
                                                if (link != null && link.Length > 0 && link.ToLower().StartsWith("http"))
                                                {
                                                    Logger.Log("Download temp link to " + filename,
                                                        Logger.LogMessageLevel.Info);

                                                    isDownloading = true;
                                                    errorInDownload = false;

                                                    wcl.DownloadFileAsync(new Uri(link), filename);
                                                    while (isDownloading && !CancelPressed)
                                                    {
                                                        if (errorInDownload)
                                                        {
                                                            Thread.Sleep(5000);
                                                            Logger.Log("restart download",
                                                                Logger.LogMessageLevel.Info);
                                                            break;
                                                        }

                                                        Thread.Sleep(100);
                                                    }

                                                    // After a failed download the file check is skipped
                                                    // and the next address is tried.
                                                    if (errorInDownload)
                                                    {
                                                        current_url = null;
                                                        continue;
                                                    }
                                                }
                                                else if (link != null && link.ToLower().Contains("file not found"))
                                                {
                                                    // A reply reporting the file as not found marks the
                                                    // module as handled and lowers the total, which ends
                                                    // the address loop without queuing it; any other
                                                    // reply falls through to the file check.
                                                    Logger.Log(link + " : " + curRm.Name,
                                                        Logger.LogMessageLevel.Error);
                                                    Logger.Log("Skip install module: " + curRm.Name,
                                                        Logger.LogMessageLevel.Info);

                                                    fileDownloaded = true;
                                                    TotalModulesCountToInstall--;
                                                }
                                            }
                                            catch(Exception ex)
                                            {
                                                // Failures while resolving or downloading are logged
                                                // and the file check below still runs.
                                                Logger.Log("Failed " + ex.Message, Logger.LogMessageLevel.Info);
                                            }
                                        }

                                        //в любом случае проверяем файл на наличие. Идея в том, что если какой то файл успешно скачался из 
                                        //предыдущих url'ов, то нет смысла скачивать по всем остальным url
                                        Logger.Log("Search " + filename, Logger.LogMessageLevel.Info);

                                        // Whichever path ran, an existing file ends the search for
                                        // this file name, and the path is stored in curRm.Filename
                                        // for the installer.
                                        if (File.Exists(filename))
                                        {
                                            fileDownloaded = true;
                                            Logger.Log("Found " + filename, Logger.LogMessageLevel.Info);
                                            curRm.Filename = filename;
                                            Logger.Log("Check md5 " + filename,
                                                Logger.LogMessageLevel.Info);

                                            // Creation mode keeps the file without checksum or
                                            // queuing; a normal run queues it for the install task
                                            // only if the MD5 matches, otherwise the module is
                                            // dropped from the total.
                                            if (!App.CreationModeEnabled)
                                            {
                                                if (curRm.IsValidMD5())
                                                {
                                                    Logger.Log("MD5 is valid ", Logger.LogMessageLevel.Info);
                                                    lock (ModulesToInstall) ModulesToInstall.Add(curRm);
                                                }
                                                else
                                                {
                                                    Logger.Log("Skip install module: " + curRm.Name,
                                                        Logger.LogMessageLevel.Info);
                                                    TotalModulesCountToInstall--;
                                                }
                                            }
                                        }
                                    }


                                }
                                else
                                {
                                    // All addresses used up: the module is counted out and its
                                    // file loop ends.
                                    Logger.Log("No address left. Skip install module: " + curRm.Name,
                                        Logger.LogMessageLevel.Info);
                                    TotalModulesCountToInstall--;
                                    break;
                                }
                            }
                        }
                    }
                    // Disposed once every file of this module is handled, whatever the outcome.
                    wcl.Dispose();
                }

                // All modules are handled, so the download bar jumps to 100.
                ChangeDownloadProgress(double.MaxValue, true);

                ChangeDownloadProgressLabel(Localizer.Properties.Strings.LabelFinishedDownloadingModules);
            }

            // Normal run: the three mutexes are released and closed on the same thread that
            // created them, as Mutex ownership requires; any failure is ignored. This happens when
            // downloading ends, while the install task may still be running.
            if (!App.CreationModeEnabled)
                try
                {
                    if (mutex != null)
                    {
                        mutex.ReleaseMutex();
                        mutex.Close();
                    }

                    if (CamMutex2 != null)
                    {
                        CamMutex2.ReleaseMutex();
                        CamMutex2.Close();
                    }

                    if (CamMutex1 != null)
                    {
                        CamMutex1.ReleaseMutex();
                        CamMutex1.Close();
                    }
                }
                catch (Exception)
                {
                    //ignore
                }
            else
            {
                // A cancelled creation removes the whole installation folder, clears
                // CancelPressed, shows the cancelled view and returns before the setup copy,
                // leaving CreatingOfflineInstallerCompleted false.
                if (CancelPressed)
                {
                    try
                    {
                        Directory.Delete(PublicConstants.InstallationFolder, true);
                        CancelPressed = false;
                    }
                    catch (Exception ex)
                    {
                        App.ExceptErrorDebug(ex);
                    }

                    ShowCompletedCancelCreatingDist();

                    return;
                }

                try
                {
                    // The running executable is copied into the folder beside Modules as its setup
                    // program; a failure is reported but the build still counts as completed.
                    File.Copy(Assembly.GetEntryAssembly().Location,
                        PublicConstants.InstallationFolder + "\\DornezoCAMSetup.exe");
                }
                catch (Exception ex)
                {
                    App.ExceptErrorDebug(ex);
                }

                CreatingOfflineInstallerCompleted = true;

                Logger.Log("All modules downloaded", Logger.LogMessageLevel.Info);

                ShowInstallCompletedGrid();
            }
        }

        /// <summary>
        /// Starts the consumer task and returns at once. The task polls every 100 ms while
        /// NeedInstallModules is set, takes element 0 without removing it, runs its installer
        /// hidden with a command line from RegistryHelper and a fresh temp log file, and advances
        /// the install bar while waiting. It then records the module in the registry, counts it and
        /// removes it from the queue, and once the count reaches the total it finishes the whole
        /// installation.
        /// </summary>
        private void InstallProcess()
        {
            if (!App.SilentMode)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // The bar's scale is App.RequiredSize in thousands of bytes, matching the Size
                    // / 1000 share each module adds below.
                    installingPBar.Maximum = App.RequiredSize / 1000.0;
                }));
            }

            // Captured by the task: currentMaxInstallProgress is the bar position where the
            // current module's share ends, currentInstallProgress the simulated position.
            var currentMaxInstallProgress = 0.0;
            var currentInstallProgress = 0.0;
            Task.Factory.StartNew(() =>
            {
                while (NeedInstallModules)
                {
                    Thread.Sleep(100);
                    // Count is read without the lock; the element is then fetched under the lock,
                    // and a null result goes back to polling.
                    if (ModulesToInstall.Count > 0)
                    {
                        InstallProcessWorking = true;
                        {
                            RemoteModule rModule;
                            lock (ModulesToInstall) rModule = ModulesToInstall.Count > 0 ? ModulesToInstall[0] : null;
                            if (rModule == null)
                            {
                                InstallProcessWorking = false;
                                continue;
                            }
                            // Each run gets a unique temp log file, passed to the installer in its
                            // arguments and merged into this program's log afterwards.
                            var logFile = Path.GetTempPath() + Guid.NewGuid().ToString() + ".txt";
                            var psi = new ProcessStartInfo
                            {
                                FileName = rModule.Filename,
                                Arguments =
                                    RegistryHelper.GetCommandLine(PublicConstants.InstallationFolder, rModule.InstallerTechnology,
                                        PublicConstants.Duid, false, logFile),
                                UseShellExecute = false,
                                CreateNoWindow = true
                            };

                            // MSI packages are started through the shell; other installers are
                            // started directly with no window.
                            if (rModule.InstallerTechnology == InstallerTechnologies.InstallerTechnology.MSI)
                            {
                                psi.UseShellExecute = true;
                            }



                            var installProcess = new Process { StartInfo = psi };
                            try
                            {
                                ChangeInstallProgressLabel(Localizer.Properties.Strings.LabelInstalling + " " +
                                                           ModulesLocalizationConverter.GetModuleCaption(rModule.Name));

                                var finished = false;

                                installProcess.EnableRaisingEvents = true;

                                // Exited fires only because EnableRaisingEvents is set above;
                                // without it the wait loop below would never see finished.
                                installProcess.Exited += delegate { finished = true; };
                                Logger.Log("Execute " + psi.FileName, Logger.LogMessageLevel.Info);
                                Logger.Log("Args " + psi.Arguments, Logger.LogMessageLevel.Info);
                                installProcess.Start();
                                // Progress is simulated: the module's share is Size / 1000 bar
                                // units, advanced by Size / 60000 per tick, one sixtieth of it.
                                // Ticks are 1500 to 2499 ms apart (1000 plus Random.Next(500,
                                // 1500)), so a share fills in 60 ticks, about 1.5 to 2.5 minutes,
                                // then holds until the process exits. E.g. Size 60 000 000 gives
                                // 60 000 units in steps of 1 000.
                                currentMaxInstallProgress += rModule.Size / 1000.0;
                                var prc = rModule.Size / 60000.0;
                                var totalSpendedTime = 0;
                                while (!finished)
                                {
                                    int timeIntBetweenIssue = 1000 + new Random().Next(500, 1500);
                                    totalSpendedTime += timeIntBetweenIssue;
                                    Thread.Sleep(timeIntBetweenIssue);
                                    if (currentInstallProgress < currentMaxInstallProgress)
                                    {
                                        currentInstallProgress += prc;
                                        ChangeInstallProgress(currentInstallProgress);
                                    }

                                    // For modules that ask for it, the installer is killed once
                                    // the summed sleep time reaches 5 minutes (300 000 ms) and is
                                    // then handled as finished.
                                    if (rModule.NeedCheckInstallTime())
                                        if (totalSpendedTime >= (5 * 60 * 1000))
                                        {
                                            installProcess.Kill();
                                            finished = true;
                                        }
                                }
                                installProcess.Dispose();

                                // The log is merged and deleted if it exists; failures here are
                                // logged and do not stop the install.
                                try
                                {
                                    if (File.Exists(logFile))
                                    {
                                        Logger.IncludeLogFile(logFile, Logger.LogMessageLevel.Info);
                                        File.Delete(logFile);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Logger.Error(ex);
                                }

                                ChangeInstallProgressLabel(Localizer.Properties.Strings.LabelModule 
                                    + ": " + ModulesLocalizationConverter.GetModuleCaption(rModule.Name)
                                    + " " + Localizer.Properties.Strings.LabelInstalled);
                                Logger.Log("Write registry keys ", Logger.LogMessageLevel.Info);
                                // After the process ends, whether it exited or was killed, the
                                // component is recorded in the registry and counted.
                                RegistryHelper.WriteComponentInfo(rModule, PublicConstants.InstallationFolder,
                                    rModule.InstallerTechnology, false);
                                CurInstalledModules++;
                                // The bar jumps to the end of this module's share even if the
                                // simulation had not reached it.
                                currentInstallProgress = currentMaxInstallProgress;
                                ChangeInstallProgress(currentMaxInstallProgress);

                                // The taskbar shows modules done as a percentage, e.g. 3 of 4
                                // gives 75.
                                App.TaskBarInfo.ChangeInstallProgress(CurInstalledModules * 100.0 /
                                                                      TotalModulesCountToInstall);

                                // Only now is the module removed, so it stays in the queue, and
                                // counts in Count, while it installs.
                                lock (ModulesToInstall) ModulesToInstall.Remove(rModule);

                                // A module still downloading may yet be skipped, which lowers the
                                // total, so the check waits for the next module or for the total.
                                while (ModulesToInstall.Count == 0 && CurInstalledModules < TotalModulesCountToInstall && NeedInstallModules && !CancelPressed)
                                    Thread.Sleep(100);

                                // Reached once every module still counted is installed; the
                                // install loop stops after this pass.
                                if (CurInstalledModules == TotalModulesCountToInstall)
                                {
                                    NeedInstallModules = false;
                                    try
                                    {
                                        // If the ExecuteCommand value is missing, the install info
                                        // is written again before it is read; the value becomes
                                        // the program path used for the shortcut and the Run
                                        // button.
                                        if (PublicConstants.MainRegistryKey.GetValue("ExecuteCommand") == null)
                                            RegistryHelper.WriteInstallInfo();

                                        PublicConstants.DornezoCAMExeFn =
                                            PublicConstants.MainRegistryKey.GetValue("ExecuteCommand").ToString();
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Log("Error in get ExecuteCommand " + ex.Message,
                                            Logger.LogMessageLevel.Info);
                                    }

                                    // Finishing waits, polling every second, while the feedback
                                    // window is open.
                                    while (App.FeedbackWindow.IsShowing)
                                    {
                                        Thread.Sleep(1000);
                                    }

                                    // A cancel at this point skips every finishing step.
                                    if (!CancelPressed)
                                    {
                                        Logger.Log("Start Modify", Logger.LogMessageLevel.Info);
                                        // The modifier's result is only logged; finishing
                                        // continues either way.
                                        if (SCModifierHelper.StartModify())
                                        {
                                            Logger.Log("Running Modifier Successfully", Logger.LogMessageLevel.Info);
                                        }
                                        else
                                        {
                                            Logger.Log("Running Modifier Error", Logger.LogMessageLevel.Info);
                                        }

                                        // Finishing order: license and config files, uninstaller
                                        // with its registry info, EULA, completed view, install
                                        // event, desktop shortcut when chosen, and in silent mode
                                        // shutdown with code 0.
                                        CopyPreinstallFilesFromInstallDir();
                                        CreateUninstaller();
                                        SaveEULA();
                                        Logger.Log(PublicConstants.DistribName + " successfully installed",
                                            Logger.LogMessageLevel.Info);
                                        App.TaskBarInfo.ShowCompletedInstall();
                                        ShowInstallCompletedGrid();

                                        Logger.Log("Make Install Event", Logger.LogMessageLevel.Info);
                                        EventsLog.MakeInstallEvent();
                                        if (!App.CreationModeEnabled && App.CreateShortcutOnDesktop)
                                        {
                                            CreateShortcut(PublicConstants.DornezoCAMExeFn, PublicConstants.DistribName);

                                        }

                                        if (App.SilentMode)
                                        {
                                            Logger.Log("Shutdown installator.", Logger.LogMessageLevel.Info);
                                            App.MainAppWindow.AppShutdown(0);
                                        }

                                    }
                                }
                                InstallProcessWorking = false;
                            }
                            catch (Exception ex)
                            {
                                // Any exception while starting or tracking a module drops it: if
                                // it is still queued it is removed and the total lowered, so the
                                // finish check can still be met.
                                Logger.Log("Failed install: " + ex.Message, Logger.LogMessageLevel.Info);
                                lock (ModulesToInstall)
                                    if (ModulesToInstall.Remove(rModule)) TotalModulesCountToInstall--;
                                InstallProcessWorking = false;
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Returns without doing anything when the target file is missing. Uses the Windows Script
        /// Host COM object through dynamic to find the Desktop folder and save &lt;name&gt;.lnk
        /// there, with the executable's folder as working directory; errors are logged.
        /// </summary>
        private void CreateShortcut(string camFn, string name)
        {
            try
            {
                if (camFn == null || camFn.Length==0 || !File.Exists(camFn))
                    return;

                object shDesktop = "Desktop";
                dynamic shell = new IWshRuntimeLibrary.WshShell();
                string shortcutAddress = (string) shell.SpecialFolders.Item(ref shDesktop) + @"\" + name + ".lnk";
                dynamic shortcut = shell.CreateShortcut(shortcutAddress);
                shortcut.Description = name;
                shortcut.WorkingDirectory = Path.GetDirectoryName(camFn);
                shortcut.TargetPath = camFn;
                shortcut.Save();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Moves kernel and then author to index 0 of the chosen list, so author ends first and
        /// kernel second, e.g. [a, kernel, b, author] becomes [author, kernel, a, b]. A module that
        /// is not found leaves its place unchanged; errors are logged.
        /// </summary>
        public void PrepareForInstall(bool offlineInstall = false)
        {
            try
            {
                if (offlineInstall)
                {
                    var kernel = App.GetOfflineModuleByName("kernel");
                    var author = App.GetOfflineModuleByName("author");

                    if (kernel != null)
                    {
                        App.OfflineModules.Remove(kernel);
                        App.OfflineModules.Insert(0, kernel);
                    }

                    if (author != null)
                    {
                        App.OfflineModules.Remove(author);
                        App.OfflineModules.Insert(0, author);
                    }
                }
                else
                {
                    var kernel = App.GetRemoteModuleByName("kernel");
                    var author = App.GetRemoteModuleByName("author");

                    if (kernel != null)
                    {
                        App.RemoteModules.Remove(kernel);
                        App.RemoteModules.Insert(0, kernel);
                    }

                    if (author != null)
                    {
                        App.RemoteModules.Remove(author);
                        App.RemoteModules.Insert(0, author);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Copies files matching searchPattern from folder into destinationFolder and returns how
        /// many were copied. Throws if folder is missing; errors on single files are logged and the
        /// loop goes on.
        /// </summary>
        public int CopyFiles(string folder, string searchPattern, string destinationFolder, string strictExt = null,
            bool overwrite = false, bool overwriteRights = true)
        {
            var filesCopied = 0;
            Logger.Log("Searching for " + searchPattern + " files at " + folder, Logger.LogMessageLevel.Info);
            foreach (var filename in Directory.GetFiles(folder, searchPattern))
            {
                try
                {
                    var fi = new FileInfo(filename);
                    Logger.Log("Found " + fi.FullName, Logger.LogMessageLevel.Info);

                    // strictExt, when given, must end the trimmed lowercased name:
                    // Directory.GetFiles with a three-letter extension pattern also matches longer
                    // extensions, so "*.stj" also finds "a.stjc", and strictExt "stj" drops it.
                    if (strictExt == null || filename.Trim().ToLower().EndsWith(strictExt))
                    {
                        var destinationFile = destinationFolder + "\\" + fi.Name;
                        // With overwrite an existing target is deleted so the copy below runs;
                        // without it the file is skipped and not counted.
                        if (File.Exists(destinationFile) & overwrite)
                        {
                            Logger.Log("File alreaady exists. Delete old file " + destinationFile,
                                Logger.LogMessageLevel.Info);
                            File.Delete(destinationFile);
                        }

                        if (!File.Exists(destinationFile))
                        {
                            Logger.Log("Copy " + fi.FullName + " to " + destinationFile, Logger.LogMessageLevel.Info);
                            File.Copy(filename, destinationFile);
                            Logger.Log("Copied " + fi.FullName + " to " + destinationFile, Logger.LogMessageLevel.Info);

                            var destFi = new FileInfo(destinationFile);
                            // The source file's access rules are copied onto the new file when
                            // overwriteRights is set.
                            if (overwriteRights)
                            {
                                Logger.Log("Copy rights for " + destinationFile, Logger.LogMessageLevel.Info);
                                destFi.SetAccessControl(fi.GetAccessControl());
                            }

                            filesCopied++;
                        }
                        else
                        {
                            Logger.Log("File alreaady exists. Skip " + destinationFile, Logger.LogMessageLevel.Info);
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Log("Failed " + e.Message, Logger.LogMessageLevel.Info);
                }
            }

            return filesCopied;
        }

        /// <summary>
        /// License files (.stj and .stjc) go to their alias folders only when absent, as does
        /// rname.dll to the installation folder, while stnlc.ini replaces existing copies in the
        /// installation folder and program data. An exception escaping CopyFiles, such as a missing
        /// source folder, skips the remaining copies through the single catch.
        /// </summary>
        public void CopyPreinstallFilesFromInstallDir()
        {
            try
            {
                CopyFiles(PublicConstants.ExeDir, "*.stj", AliasesHelper.INSTANCE.GetPathByAliasName("LICENCE_COMMON_APPDATA"), "stj", false, true);
                CopyFiles(PublicConstants.ExeDir, "*.stjc", AliasesHelper.INSTANCE.GetPathByAliasName("CONTAINERS_LIC_FOLDER"), "stjc", false,
                    true);

                CopyFiles(PublicConstants.ExeDir, "rname.dll", PublicConstants.InstallationFolder, null, false, true);
                CopyFiles(PublicConstants.ExeDir, "stnlc.ini", PublicConstants.InstallationFolder, null, true, true);
                CopyFiles(PublicConstants.ExeDir, "stnlc.ini", AliasesHelper.INSTANCE.GetPathByAliasName("PROGRAM_APPDATA"), null, true, true);
            }
            catch (Exception e)
            {
                App.ExceptErrorDebug(e);
            }
        }

        /// <summary>
        /// Registers the uninstall information, then, if the installation folder exists, writes the
        /// embedded uninstaller there: the x86 build on a 32-bit system or when 32-bit is forced,
        /// else the x64 build.
        /// </summary>
        public void CreateUninstaller()
        {
            try
            {
                RegistryHelper.WriteUninstallInfo();
                if (Directory.Exists(PublicConstants.InstallationFolder))
                {
                    if (!PublicConstants.Is64BitOperatingSystem || (PublicConstants.Is64BitOperatingSystem && PublicConstants.Force32Enabled))
                        File.WriteAllBytes(PublicConstants.InstallationFolder + "\\uninstaller.exe",
                            Properties.Resources.uninstallerx86);
                    else
                        File.WriteAllBytes(PublicConstants.InstallationFolder + "\\uninstaller.exe",
                            Properties.Resources.uninstallerx64);

                    Logger.Log("Created uninstaller", Logger.LogMessageLevel.Info);
                }
            }
            catch (Exception e)
            {
                App.ExceptErrorDebug(e);
            }
        }

        /// <summary>
        /// Writes the license agreement resource as EULA.rtf, only when the installation folder
        /// exists.
        /// </summary>
        public void SaveEULA()
        {
            try
            {
                if (Directory.Exists(PublicConstants.InstallationFolder))
                {
                    var fnEULA = PublicConstants.InstallationFolder + "\\EULA.rtf";
                    File.WriteAllText(fnEULA, Properties.Resources.LicenceAgreement);
                    Logger.Log("Saved " + fnEULA, Logger.LogMessageLevel.Info);
                }
            }
            catch (Exception e)
            {
                App.ExceptErrorDebug(e);
            }
        }

        /// <summary>
        /// Writes the embedded uninstaller to the temp folder, with the same bitness choice as
        /// CreateUninstaller, runs it with /s in silent mode or /s /enablewarnings otherwise, and
        /// blocks until it exits. CancelPressed is held true meanwhile and set back to its earlier
        /// value on success and on exception.
        /// </summary>
        public void StartUninstallProcess()
        {
            // A discard sets CancelPressed before it calls this; it stays set afterwards.
            var cancelPressedBefore = CancelPressed;
            try
            {
                App.TaskBarInfo.ShowCompletedInstall();
                CancelPressed = true;
                var uninstExe = Path.GetTempPath() + "uninstaller.exe";

                Logger.Log("Search for already runned uninstallers", Logger.LogMessageLevel.Info);

                // Runs the App's check for uninstallers that are already running before a new one
                // is started.
                App.CheckForRunnedUninstaller();

                if (!PublicConstants.Is64BitOperatingSystem || (PublicConstants.Is64BitOperatingSystem && PublicConstants.Force32Enabled))
                    File.WriteAllBytes(uninstExe, Properties.Resources.uninstallerx86);
                else
                    File.WriteAllBytes(uninstExe, Properties.Resources.uninstallerx64);

                if (File.Exists(uninstExe))
                {
                    var param = App.SilentMode ? "/s" : "/s /enablewarnings";
                    var psi = new ProcessStartInfo {FileName = uninstExe, Arguments = param};
                    var uninstallProcess = new Process {StartInfo = psi};
                    Logger.Log("Started " + uninstExe + " with param " + param, Logger.LogMessageLevel.Info);

                    uninstallProcess.Start();

                    // Waits while ProcessScaner still reports the process id, then pauses a second
                    // and enables the window's Cancel button again.
                    while (ProcessScaner.IsProcessWorking(uninstallProcess.Id))
                        uninstallProcess.WaitForExit();
                    Thread.Sleep(1000);
                    App.MainAppWindow.SetEnabledCancelButton(true);
                }

                CancelPressed = cancelPressedBefore;
            }
            catch (Exception e)
            {
                CancelPressed = cancelPressedBefore;
                App.ExceptErrorDebug(e);
            }
        }

        /// <summary>
        /// Runs on a background task. Creation mode only raises the flags; DownloadProcess sees
        /// CancelPressed, deletes the folder and shows the cancelled view. Otherwise the install
        /// loop is stopped, the discard view shown, and the module being installed is waited for;
        /// the uninstaller then runs unless the program was already installed and no uninstall was
        /// planned, and both cases end on the discard-completed view.
        /// </summary>
        public void StartDiscardChangesProcess()
        {
            Task.Factory.StartNew(delegate
            {
                CancelPressed = true;

                if (App.CreationModeEnabled)
                {
                    CreatingOfflineInstallerCanceled = true;
                    return;
                }

                if (!App.DornezoCAMInstalled || (App.DornezoCAMInstalled && NeedUninstall))
                {
                    NeedInstallModules = false;
                    ShowDiscardChangesGrid();

                    while (InstallProcessWorking)
                        Thread.Sleep(100);

                    Logger.Log("Discard changes", Logger.LogMessageLevel.Info);

                    StartUninstallProcess();
                }
                else if (App.DornezoCAMInstalled && !NeedUninstall)
                {
                    NeedInstallModules = false;
                    ShowDiscardChangesGrid();

                    while (InstallProcessWorking)
                        Thread.Sleep(100);
                }

                ShowDiscardChangesCompletedGrid();
            });
        }

        #region slider

        /// <summary>
        /// Shows the current slide in the PNG image or the SVG control, hides the other, fades it
        /// in with the slider's animation and sets header and text. Does nothing with no slides;
        /// exceptions are ignored.
        /// </summary>
        private void PlaySlideShow()
        {
            try
            {
                if (customSlider.SlidesCount == 0) return;
                if (customSlider.GetCurrentSlide().SlideFormat == Slide.ImageFormat.png)
                {
                    //img
                    SliderPng.Visibility = Visibility.Visible;
                    SliderSvg.Visibility = Visibility.Collapsed;
                    SliderPng.Source = new BitmapImage(customSlider.GetCurrentSlide().ImageUri);
                    //https://msdn.microsoft.com/en-us/library/system.windows.media.stretch(v=vs.110).aspx
                    SliderPng.Stretch = Stretch.Uniform;
                    SliderPng.BeginAnimation(OpacityProperty, customSlider.SliderAnimation);
                }
                else
                {
                    SliderPng.Visibility = Visibility.Collapsed;
                    SliderSvg.Visibility = Visibility.Visible;
                    SliderSvg.Source = customSlider.GetCurrentSlide().ImageUri;
                    SliderSvg.BeginAnimation(OpacityProperty, customSlider.SliderAnimation);
                }

                var curSlide = customSlider.GetCurrentSlide();
                SliderHeader.Text = curSlide == null ? "" : curSlide.Header;
                SliderText.Text = curSlide == null ? "" : curSlide.Description;
            }
            catch (Exception)
            {
                //ignore
            }
        }

        /// <summary>
        /// Wraps at the end, e.g. with 3 slides index 2 goes back to 0 and others advance by one.
        /// </summary>
        private void TimerImageChange_Tick(object sender, EventArgs e)
        {
            if (customSlider.CurrentSlide + 1 > customSlider.SlidesCount - 1) customSlider.CurrentSlide = 0;

            else customSlider.CurrentSlide = customSlider.CurrentSlide + 1;

            PlaySlideShow();
        }

        /// <summary>
        /// Finds the clicked slide's index by Equals and jumps to it, stopping the timer before the
        /// switch and starting it again after.
        /// </summary>
        private void BtnSelectSlide_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var o = ((Button) e.OriginalSource).DataContext;
                if (o is Slide)
                {
                    var index = customSlider.Slides.FindIndex(s => s.Equals((Slide) o));

                    if (index >= 0)
                    {
                        customSlider.StopTimer();
                        customSlider.CurrentSlide = index;
                        PlaySlideShow();
                        customSlider.StartTimer();
                    }
                }
            }
            catch (Exception ex)
            {
                App.ExceptErrorDebug(ex);
            }
        }

        #endregion

        #region internal functions

        /// <summary>
        /// Shows the completed view and hides every other grid; in creation mode the button opens
        /// the folder and the label reports the offline installer instead. Skipped in silent mode.
        /// </summary>
        private void ShowInstallCompletedGrid()
        {
            if (App.SilentMode) return;
            Logger.Log("ShowInstallCompletedGrid start", Logger.LogMessageLevel.Info);
            App.MainAppWindow.HideAllButtons();
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (App.CreationModeEnabled)
                {
                    btnRunCam.Content = Localizer.Properties.Strings.BtnOpenFolder;
                    installCompletedLabel.Text = Localizer.Properties.Strings.TbCreatingOfflineInstallerCompletedSuccessfully;
                }
                else
                    btnRunCam.Content = DistNameConverter.ConvertReservedName(Localizer.Properties.Strings.BtnRunCam);
                // Update UI here.
                App.MainAppWindow.Activate();
                InstallCompletedGrid.Visibility = Visibility.Visible;
                InstallGrid.Visibility = Visibility.Hidden;
                UninsGrid.Visibility = Visibility.Hidden;
                DiscardCreatingDistrGrid.Visibility = Visibility.Hidden;
                closeCAMGrid.Visibility = Visibility.Hidden;
            }));
            Logger.Log("ShowInstallCompletedGrid end", Logger.LogMessageLevel.Info);
        }

        /// <summary>
        /// Enables or disables the download label and bar, greying them to half opacity when
        /// disabled.
        /// </summary>
        private void SwitchDownloadPBarEnabled(bool Value)
        {
            if (App.SilentMode) return;
            Logger.Log("SwitchDownloadPBarEnabled start", Logger.LogMessageLevel.Info);
            Dispatcher.BeginInvoke(new Action(() =>
            {
                downloadingStateLabel.IsEnabled = Value;
                downloadingPBar.IsEnabled = Value;

                if (!Value)
                {
                    downloadingStateLabel.Opacity = downloadingPBar.Opacity = 0.5;
                }
                else
                {
                    downloadingStateLabel.Opacity = downloadingPBar.Opacity = 1;
                }
            }));
            Logger.Log("SwitchDownloadPBarEnabled end", Logger.LogMessageLevel.Info);
        }

        /// <summary>
        /// Shows the uninstall view with its deleting text and disables the window's Cancel button,
        /// which StartUninstallProcess enables again after the uninstaller exits.
        /// </summary>
        private void ShowUninsGrid()
        {
            if (App.SilentMode) return;
            Logger.Log("ShowUninsGrid start", Logger.LogMessageLevel.Info);
            App.MainAppWindow.HideErrorInForm();
            App.MainAppWindow.SetEnabledCancelButton(false);
            Dispatcher.BeginInvoke(new Action(() =>
            {
                closeCAMGrid.Visibility = Visibility.Hidden;
                longProcessLabel.Text = Localizer.Properties.Strings.TbDeletingPreviousInstall;
                UninsGrid.Visibility = Visibility.Visible;
                InstallGrid.Visibility = Visibility.Hidden;
                DiscardCreatingDistrGrid.Visibility = Visibility.Hidden;
            }));
            Logger.Log("ShowUninsGrid end", Logger.LogMessageLevel.Info);
        }

        /// <summary>
        /// Reuses the uninstall grid with the discard text and hides all window buttons.
        /// </summary>
        private void ShowDiscardChangesGrid()
        {
            if (App.SilentMode) return;
            Logger.Log("ShowDiscardChangesGrid start", Logger.LogMessageLevel.Info);
            App.MainAppWindow.HideErrorInForm();
            App.MainAppWindow.HideAllButtons();
            Dispatcher.BeginInvoke(new Action(() =>
            {
                closeCAMGrid.Visibility = Visibility.Hidden;
                longProcessLabel.Text = Localizer.Properties.Strings.TbDiscardChanges;
                UninsGrid.Visibility = Visibility.Visible;
                InstallGrid.Visibility = Visibility.Hidden;
                DiscardCreatingDistrGrid.Visibility = Visibility.Hidden;
            }));
            Logger.Log("ShowDiscardChangesGrid end", Logger.LogMessageLevel.Info);
        }

        /// <summary>
        /// Shows the discard-completed view and hides the other grids.
        /// </summary>
        private void ShowDiscardChangesCompletedGrid()
        {
            if (App.SilentMode) return;
            Logger.Log("ShowDiscardChangesCompletedGrid start", Logger.LogMessageLevel.Info);
            App.MainAppWindow.HideErrorInForm();
            Dispatcher.BeginInvoke(new Action(() =>
            {
                closeCAMGrid.Visibility = Visibility.Hidden;
                App.MainAppWindow.Activate();
                DiscardChangesCompleted.Visibility = Visibility.Visible;
                UninsGrid.Visibility = Visibility.Hidden;
                InstallGrid.Visibility = Visibility.Hidden;
                InstallCompletedGrid.Visibility = Visibility.Hidden;
                DiscardCreatingDistrGrid.Visibility = Visibility.Hidden;
            }));
            Logger.Log("ShowDiscardChangesCompletedGrid end", Logger.LogMessageLevel.Info);
        }

        /// <summary>
        /// Shows the view for a cancelled offline-installer build and hides the other grids and
        /// window buttons.
        /// </summary>
        private void ShowCompletedCancelCreatingDist()
        {
            if (App.SilentMode) return;
            Logger.Log("ShowCompletedCancelCreatingDist start", Logger.LogMessageLevel.Info);
            App.MainAppWindow.HideErrorInForm();
            App.MainAppWindow.HideAllButtons();
            Dispatcher.BeginInvoke(new Action(() =>
            {
                closeCAMGrid.Visibility = Visibility.Hidden;
                App.MainAppWindow.Activate();
                DiscardChangesCompleted.Visibility = Visibility.Hidden;
                UninsGrid.Visibility = Visibility.Hidden;
                InstallGrid.Visibility = Visibility.Hidden;
                InstallCompletedGrid.Visibility = Visibility.Hidden;
                DiscardCreatingDistrGrid.Visibility = Visibility.Visible;
            }));
            Logger.Log("ShowCompletedCancelCreatingDist end", Logger.LogMessageLevel.Info);
        }

        /// <summary>
        /// Shows the request to close the CAM program over hidden grids and brings the window to
        /// the front.
        /// </summary>
        private void ShowCloseCAMGrid()
        {
            if (App.SilentMode) return;
            Logger.Log("ShowCloseCAMGrid start", Logger.LogMessageLevel.Info);
            Dispatcher.BeginInvoke(new Action(() =>
            {
                UninsGrid.Visibility = Visibility.Hidden;
                InstallGrid.Visibility =Visibility.Hidden;
                InstallCompletedGrid.Visibility = Visibility.Hidden;
                DiscardCreatingDistrGrid.Visibility = Visibility.Hidden;

                closeCAMLabel.Text = DistNameConverter.ConvertReservedName(Localizer.Properties.Strings.TbPleaseCloseCAM);
                closeCAMGrid.Visibility = Visibility.Visible;
                App.MainAppWindow.Activate();
            }));
            Logger.Log("ShowCloseCAMGrid end", Logger.LogMessageLevel.Info);
        }

        private void HideCloseCAMGrid()
        {
            if (App.SilentMode) return;
            Logger.Log("HideCloseCAMGrid start", Logger.LogMessageLevel.Info);
            Dispatcher.BeginInvoke(new Action(() => { closeCAMGrid.Visibility = Visibility.Hidden; }));
            Logger.Log("HideCloseCAMGrid end", Logger.LogMessageLevel.Info);
        }

        /// <summary>
        /// Reuses the uninstall grid with the starting text and hides the feedback link.
        /// </summary>
        private void ShowStartCAMGrid()
        {
            if (App.SilentMode) return;
            App.MainAppWindow.HideErrorInForm();
            Logger.Log("ShowStartCAMGrid start", Logger.LogMessageLevel.Info);
            Dispatcher.BeginInvoke(new Action(() =>
            {
                closeCAMGrid.Visibility = Visibility.Hidden;
                App.MainAppWindow.feedbackLink.Visibility = Visibility.Hidden;
                longProcessLabel.Text 
                    = DistNameConverter.ConvertReservedName(Localizer.Properties.Strings.TbStartingCAM);
                UninsGrid.Visibility = Visibility.Visible;
                InstallGrid.Visibility = Visibility.Hidden;
                InstallCompletedGrid.Visibility = Visibility.Hidden;
                DiscardCreatingDistrGrid.Visibility = Visibility.Hidden;
            }));
            Logger.Log("ShowStartCAMGrid end", Logger.LogMessageLevel.Info);
        }

        /// <summary>
        /// Switches to the install grid with both progress bars.
        /// </summary>
        private void ShowInstallGrid()
        {
            if (App.SilentMode) return;
            App.MainAppWindow.HideErrorInForm();
            Logger.Log("ShowInstallGrid start", Logger.LogMessageLevel.Info);
            Dispatcher.BeginInvoke(new Action(() =>
            {
                closeCAMGrid.Visibility = Visibility.Hidden;
                UninsGrid.Visibility = Visibility.Hidden;
                InstallGrid.Visibility = Visibility.Visible;
                DiscardCreatingDistrGrid.Visibility = Visibility.Hidden;
            }));
            Logger.Log("ShowInstallGrid end", Logger.LogMessageLevel.Info);
        }

        #endregion

        #region external event functions

        /// <summary>
        /// In creation mode opens the finished folder in Explorer. Otherwise shows the starting
        /// view and, on a background task after 3 seconds, starts the program through explorer.exe
        /// if its path exists and the run is not silent, then shuts down with code 0 a second later
        /// even if the start failed.
        /// </summary>
        private void RunCam_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (App.CreationModeEnabled)
                {
                    Process.Start(PublicConstants.InstallationFolder);
                }
                else
                {
                    ShowStartCAMGrid();
                        Task.Factory.StartNew(delegate
                        {
                            Thread.Sleep(3000);
                            if (!App.SilentMode && PublicConstants.DornezoCAMExeFn != null
                                && PublicConstants.DornezoCAMExeFn.Length > 0
                                && File.Exists(PublicConstants.DornezoCAMExeFn))
                            {
                                try
                                {
                                    Process.Start("explorer.exe", PublicConstants.DornezoCAMExeFn);
                                    Logger.Log(PublicConstants.DornezoCAMExeFn, Logger.LogMessageLevel.Info);
                                }
                                catch (Exception ex)
                                {
                                    Logger.Log("Failed to start" + ex.Message, Logger.LogMessageLevel.Info);
                                }
                            }

                            Logger.Log(PublicConstants.DistribName + " successfully installed",
                                Logger.LogMessageLevel.Info);
                            Thread.Sleep(1000);
                            Logger.Log("Shutdown installator", Logger.LogMessageLevel.Info);
                            App.MainAppWindow.AppShutdown(0);
                        });
                }
            }
            catch (Exception ex)
            {
                App.ExceptErrorDebug(ex);
            }
        }

        /// <summary>
        /// Opens the current slide's link; any failure, such as no slide, is reported through
        /// ExceptErrorDebug.
        /// </summary>
        private void ReadMoreHyperLink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start(customSlider.GetCurrentSlide().Link);
            }
            catch (Exception ex)
            {
                App.ExceptErrorDebug(ex);
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            App.MainAppWindow.AppShutdown(0);
        }

        /// <summary>
        /// Uses the blocking Invoke, unlike the other helpers, so the worker waits until the bar is
        /// updated; smooth animates through ProgressbarHelper, otherwise the value is set directly,
        /// clamped either way.
        /// </summary>
        private void ChangeDownloadProgress(double value, bool smooth = true)
        {
            if (App.SilentMode) return;
            Dispatcher.Invoke(new Action(() =>
            {
                if (smooth)
                    ProgressbarHelper.SetPercent(downloadingPBar, GetCorrectDownloadValue(value));
                else
                    downloadingPBar.Value = GetCorrectDownloadValue(value);
            }));
        }

        private void ChangeDownloadProgressLabel(string text)
        {
            if (App.SilentMode) return;
            Dispatcher.BeginInvoke(new Action(() => { downloadingStateLabel.Text = text; }));
        }

        /// <summary>
        /// value is in the same units as installingPBar.Maximum set by InstallProcess.
        /// </summary>
        private void ChangeInstallProgress(double value)
        {
            if (App.SilentMode) return;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                ProgressbarHelper.SetPercent(installingPBar, value);
                InvalidateVisual();
            }));
        }

        private void ChangeInstallProgressLabel(string text)
        {
            if (App.SilentMode) return;
                Dispatcher.BeginInvoke(new Action(() => { installingStateLabel.Text = text; }));
        }

        /// <summary>
        /// Clamps to 0..100, e.g. double.MaxValue gives 100, -5 gives 0 and 42.5 stays 42.5.
        /// </summary>
        private double GetCorrectDownloadValue(double value)
        {
            double result;
            if (value >= 100)
                result = 100;
            else if (value <= 0)
                result = 0;
            else result = value;

            return result;
        }

        /// <summary>
        /// Marking Tab as handled in the preview stage stops focus from moving on Tab while in the
        /// slide selector.
        /// </summary>
        private void SliderSelector_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                if (e.Key == System.Windows.Input.Key.Tab)
                    e.Handled = true;
            }
            catch
            {
                //ignore
            }
        }

        #endregion

        /// <summary>
        /// A null template gives an empty string; otherwise num replaces the number placeholders
        /// defined by ReservedNameConverter.NumPatterns.
        /// </summary>
        public static String ConvertNumberPercentReservedName(String s, String num)
        {
            if (s == null) return "";
            return ReservedNameConverter.ConvertReservedName(s, num, ReservedNameConverter.NumPatterns);
        }

        /// <summary>
        /// Fills the page's labels and buttons with localized text once it is loaded.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            LinkReadMore.Text = Localizer.Properties.Strings.LinkReadMore;
            TbInstallingSuccessfullyCanceled.Text = Localizer.Properties.Strings.TbInstallingSuccessfullyCanceled;
            completedLabel.Text = Localizer.Properties.Strings.TbCreatingOfflineInstallerCanceled;
            installCompletedLabel.Text = Localizer.Properties.Strings.TbInstallCompletedSuccessfully;
            installingStateLabel.Text = Localizer.Properties.Strings.LabelWaiting;
            closeCAMLabel.Text = Localizer.Properties.Strings.closeCAMLabel;
            btnClose.Content = Localizer.Properties.Strings.BtnClose;
            btnCloseAfterCancel.Content = Localizer.Properties.Strings.BtnClose;
        }
    }
}
