/*
 * Runs the installer's startup, shutdown and shared state as the WPF application class. OnStartup
 * loads the embedded manifest, settles the culture and parses command-line arguments before any
 * window exists. Application_Startup then requires administrator rights, stops other installer
 * processes and looks for offline module packages. If no arguments were given, the machine is
 * online and there is no offline package, it first tries to prepare a downloaded installer and
 * exits if that succeeds. Otherwise it loads manifest-driven resources, builds the main window and
 * runs either silently or interactively. Folders registered in FoldersToDeletion are removed on
 * exit.
 */
using Localizer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SharedSources;
using static SharedSources.Builds;
using EvreRix.Helpers;
using EvreRix.Helpers.Modules;
using EvreRix.Helpers.Web;
using EvreRix.Models;
using EvreRix.Models.DornezoServerApi;
using EvreRix.Models.Slider;
using EvreRix.Models.TaskBar;
using static EvreRix.Pages.Install;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Threading;
using System.Windows;

namespace EvreRix
{
    /// <summary>
    /// Логика взаимодействия для App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Set by the "/s" argument in CheckArgs; when true the main window is hidden and
        /// StartSilentInstall runs instead of the interactive flow.
        /// </summary>
        public static bool SilentMode { get; set; } = false;
        public static TaskBarInfo TaskBarInfo { get; set; }

        public static MainWindow MainAppWindow { get; set; }
        public static FeedbackWindow FeedbackWindow { get; set; }

        /// <summary>
        /// Created once when the type is initialised and never replaced, so the same loading window
        /// is shown, hidden and reused throughout startup.
        /// </summary>
        public static InstallatorLoading InstallatorLoadingWindow { get; } = new InstallatorLoading();

        /// <summary>
        /// Module lists start empty rather than null, so Find and foreach calls on them work before
        /// anything is loaded.
        /// </summary>
        public static List<LocalModule> LocalModules { get; set; } = new List<LocalModule>();
        public static List<RemoteModule> RemoteModules { get; set; } = new List<RemoteModule>();
        public static List<RemoteModule> RCModules { get; set; } = new List<RemoteModule>();
        public static List<RemoteModule> OfflineModules { get; set; } = new List<RemoteModule>();
        /// <summary>
        /// Folders created during startup that Application_Exit deletes, in reverse order of
        /// registration.
        /// </summary>
        public static List<String> FoldersToDeletion { get; set; } = new List<string>();
        public static PersonSignResponse SignResponse { get; set; } = null;
        public static String CustomManifestFile { get; set; } = null;
        public static bool InsideDornezoTechOffice { get; set; } = false;
        public static bool CreationModeEnabled { get; set; } = false;
        public static bool CreateShortcutOnDesktop { get; set; } = true;
        /// <summary>
        /// Running total of bytes needed; LoadOfflineModules adds the Size of every offline module
        /// found.
        /// </summary>
        public static long RequiredSize { get; set; } = 0;
        public static bool DornezoCAMInstalled { get; set; } = false;
        /// <summary>
        /// True only when an offline module list exists and holds at least one module, which is
        /// what LoadOfflineModules produces when it finds a main manifest under the modules folder.
        /// </summary>
        public static bool OfflineInstall
        {
            get { return OfflineModules is List<RemoteModule> && OfflineModules.Count > 0; }
        }
        /// <summary>
        /// Evaluated anew on every read, so each use performs a fresh connectivity check rather
        /// than reusing an earlier result.
        /// </summary>
        public static bool HaveInternetConnection
        {
            get { return SignInHelper.HaveInternetConnection(); }
        }

        /// <summary>
        /// Culture chosen by ForceDealerCulture or a "/lng=" argument; stays null otherwise, and
        /// LocalizeStrings then falls back to the current culture.
        /// </summary>
        private static CultureInfo CurCultureInfo;

        /// <summary>
        /// For one specific dealer id only, picks a Swiss culture from the language of the current
        /// culture and stores it for LocalizeStrings to apply; nothing is changed on the thread
        /// here.
        /// </summary>
        private void ForceDealerCulture()
        {
            if (PublicConstants.Duid.Equals("CH_LanlaDex"))
            {
                CultureInfo curCultureInfo = Thread.CurrentThread.CurrentCulture;
                string newCultureString = "de-CH";
                if (curCultureInfo is CultureInfo)
                {
                    // Matches on the culture's English name, e.g. "Italian (Italy)" gives "it-CH"
                    // and "French (France)" gives "fr-CH"; any other language keeps the "de-CH"
                    // default.
                    if (curCultureInfo.EnglishName.ToLower().StartsWith("it")) newCultureString = "it-CH";
                    else if (curCultureInfo.EnglishName.ToLower().StartsWith("fr")) newCultureString = "fr-CH";
                }
                CultureInfo newCulture = new CultureInfo(newCultureString);
                Logger.Log("Changed culture from " + curCultureInfo.EnglishName +
                           " to " + newCulture.EnglishName, Logger.LogMessageLevel.Info);
                CurCultureInfo = newCulture;
            }
        }

        /// <summary>
        /// Order matters: the manifest is loaded first so that manifest values are set before the
        /// dealer check, and CheckArgs runs after ForceDealerCulture so a "/lng=" argument replaces
        /// the dealer culture. LocalizeStrings comes last so it applies whichever culture won.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            Logger.MsgSource = Logger.MessageSource.Inst;
            Logger.Clear();
            Logger.Log("Load configuration from InstallerManifest", Logger.LogMessageLevel.Info);
            PublicConstants.LoadManifestParams(EvreRix.Properties.Resources.InstallerManifest);
            Logger.Log("My Version " + PublicConstants.VersionTimeStamp, Logger.LogMessageLevel.Info);
            ForceDealerCulture();
            Logger.Log("Check args", Logger.LogMessageLevel.Info);
            CheckArgs(e.Args);
            Logger.Log("Localize strings", Logger.LogMessageLevel.Info);
            LocalizeStrings();
            // Makes relative paths resolve against the executable's folder rather than whatever
            // directory the process was launched from.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            base.OnStartup(e);
        }

        /// <summary>
        /// Main startup flow after OnStartup. It is async because preparing the downloaded
        /// installer is awaited; the rest runs on the UI thread in order.
        /// </summary>
        private async void Application_Startup(object sender, StartupEventArgs e)
        {
            Logger.Log("Check admin", Logger.LogMessageLevel.Info);
            if (IsAdministrator())
            {
                Logger.Log("Check admin: true", Logger.LogMessageLevel.Info);

                Logger.Log("Check for unsupported installation modules", Logger.LogMessageLevel.Info);
                // Installer versions above 14 are refused on a 32-bit operating system: the user
                // is told why and the application shuts down with exit code 0.
                if (PublicConstants.InstallerVers > 14 && PublicConstants.Is64BitOperatingSystem == false)
                {
                    MessageBox.Show(Localizer.Properties.Strings.MsgUnsupportedOSBitVesrion, Localizer.Properties.Strings.MsgIncompatiblePackage, MessageBoxButton.OK, MessageBoxImage.Error);
                    Application.Current.Shutdown(0);
                    return;
                }

                Logger.Log("Kill other installer copies", Logger.LogMessageLevel.Info);
                // Runs before anything else is loaded so that a previous installer instance, or a
                // process with the updated executable name, cannot hold the files this run is
                // about to recreate.
                KillOtherCopies();

                Logger.Log("Load offline modules", Logger.LogMessageLevel.Info);
                // Must run after CheckArgs (done in OnStartup) because "dist" and "/ExeDir="
                // arguments change whether and where offline modules are searched.
                LoadOfflineModules();

                Logger.Log("OfflineInstall=" + OfflineInstall, Logger.LogMessageLevel.Info);
                Logger.Log("HaveInternetConnection=" + HaveInternetConnection, Logger.LogMessageLevel.Info);

                // Only a launch with no arguments may hand over to a downloaded installer; a
                // launch with any argument, such as "/s", always continues with the local
                // installer.
                bool startInstToPrepare = (e.Args.Length == 0),
                     retVal;

                Logger.Log("e.Args.Length=" + e.Args.Length, Logger.LogMessageLevel.Info);

                if (!OfflineInstall && HaveInternetConnection && startInstToPrepare)
                {
                    Logger.Log("Download installer", Logger.LogMessageLevel.Info);
                    InstallatorLoadingWindow.Show();
                    // A true result shuts this process down; false hides the loading window and
                    // falls through to the normal local install.
                    retVal = await InstallatorLoadingWindow.PrepareInstallator();
                    if (retVal)
                    {
                        Application.Current.Shutdown();
                        return;
                    }
                    else InstallatorLoadingWindow.Hide();
                }
                
                Logger.Log("Load resources", Logger.LogMessageLevel.Info);
                // Resources are loaded before MainWindow is built, since the logo URI and slider
                // slides are set here on statics the window's pages use.
                LoadResources();
                MainAppWindow = new MainWindow();
                TaskBarInfo = new TaskBarInfo(MainAppWindow.TaskBarInstallProgress);
                FeedbackWindow = new FeedbackWindow();

                // The office check and the custom manifest display are skipped for offline
                // installs; the office check additionally needs a connection.
                if (!OfflineInstall)
                {
                    if (HaveInternetConnection)
                        InsideDornezoTechOffice = CheckIsInsideDornezoOffice();
                    EvreRix.MainWindow.SignInPage.ShowCustomManifest();
                }

                if (SilentMode)
                {
                    MainAppWindow.Hide();
                    MainAppWindow.StartSilentInstall();
                }
                else
                {
                    InstallatorLoadingWindow.Hide();
                    MainAppWindow.Show();
                    // Setting Topmost to true and then false brings the window in front of others
                    // without leaving it permanently on top.
                    MainAppWindow.Topmost = true;
                    MainAppWindow.Topmost = false;
                    User32Connector.SetForegroundWindow();

                    // A custom manifest given on the command line opens the settings page
                    // directly.
                    if (CustomManifestFile is String)
                        MainAppWindow.GoToSettings();
                }
            }
            else
            {
                // Without administrator rights nothing is prepared: an error message is shown and
                // the application exits with code 0.
                MessageBox.Show(Localizer.Properties.Strings.MsgCantStartInstall + "\n" +
                    Localizer.Properties.Strings.MsgYouMustHaveAdministratorPrivilidges, Localizer.Properties.Strings.MsgInstallError, MessageBoxButton.OK, MessageBoxImage.Error);
                Application.Current.Shutdown(0);
            }
        }

        /// <summary>
        /// Applies CurCultureInfo, or the current culture when none was chosen, to the localizer
        /// and to both culture settings of the current thread. Any failure is logged and the
        /// existing cultures are kept.
        /// </summary>
        private static void LocalizeStrings()
        {
            try
            {
                CultureInfo curCult = CurCultureInfo ?? CultureInfo.CurrentCulture;
                Logger.Log("Language: " + curCult, Logger.LogMessageLevel.Info);
                Localizer.Localizer.SetLocalizationCulture(curCult);
                Thread.CurrentThread.CurrentCulture = curCult;
                Thread.CurrentThread.CurrentUICulture = curCult;
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }

        /// <summary>
        /// Builds the manifest section suffix for the current culture name, e.g. "de-CH" gives
        /// "_de-CH"; only the exact name "en" gives an empty suffix, so "en-US" still gives
        /// "_en-US".
        /// </summary>
        private string GetLangCodeIniParam()
        {
            string langCode = Thread.CurrentThread.CurrentCulture.Name;
            if (!langCode.Equals("en"))
                return "_" + langCode;
            return "";
        }
        
        /// <summary>
        /// Recreates the temporary and external library folders, initialises the SC modifier and
        /// fills the installer logo and slider from the manifest. Any failure outside the
        /// temp-folder and per-slide blocks is logged and skips the remaining steps.
        /// </summary>
        public void LoadResources()
        {
            try
            {
                // Clearing and recreating the temp folder has its own catch, so failure there only
                // skips this folder and does not stop the rest of the loading.
                try
                {
                    if (Directory.Exists(PublicConstants.TempFolder))
                        Directory.Delete(PublicConstants.TempFolder, true);
                    Directory.CreateDirectory(PublicConstants.TempFolder);
                    // Registered for deletion only when recreation succeeded, so Application_Exit
                    // removes it again.
                    FoldersToDeletion.Add(PublicConstants.TempFolder);
                }
                catch (Exception) { }
                if (Directory.Exists(PublicConstants.ExternalLibsPath))
                    Directory.Delete(PublicConstants.ExternalLibsPath, true);
                Directory.CreateDirectory(PublicConstants.ExternalLibsPath);
                FoldersToDeletion.Add(PublicConstants.ExternalLibsPath);

                Logger.Log("Init SCModifier ini task", Logger.LogMessageLevel.Info);
                SCModifierHelper.InitSCModifier(EvreRix.Properties.Resources.SCModifier_DornezoCAM16);

                Logger.Log("Load slides and logo images", Logger.LogMessageLevel.Info);

                // Загружаем картинки слайдера и логотип из манифеста
                if (!InstallerManifestHelper.ManifestInitialized())
                    InstallerManifestHelper.SetManifestContent(EvreRix.Properties.Resources.InstallerManifest);

                // Despite its name, this flag ends up false when a language-specific images
                // section exists, and that is what tells the slide loop to look for
                // language-specific slide sections.
                bool isInstallerSlidesLoadedFromManifest = true;

                string slidersManifestParameterSection = InstallerManifestHelper.InstallerImagesSection;
                if (InstallerManifestHelper.SectionExists(slidersManifestParameterSection + GetLangCodeIniParam()))
                {
                    // Example: with culture "de-CH" and a section named like the images section
                    // plus "_de-CH" present, logo, slide count and interval are read from that
                    // localised section instead.
                    slidersManifestParameterSection += GetLangCodeIniParam();
                    isInstallerSlidesLoadedFromManifest = false;
                }

                // Загружаем логотип
                string logoImage = InstallerManifestHelper.LoadParamFromManifest(slidersManifestParameterSection, InstallerManifestHelper.LogoImageKey, "logo.svg");
                // An empty logo value keeps whatever logo the control already uses; otherwise the
                // name is resolved as an embedded resource under Images.
                if (logoImage.Length > 0)
                    Pages.Controls.CAMLogo.ImageCamLogoUri = new Uri("pack://application:,,,/Images/" + logoImage);

                int slidesCount;
                // A missing or unparsable count leaves slidesCount at 0, so no slides are loaded.
                int.TryParse(InstallerManifestHelper.LoadParamFromManifest(slidersManifestParameterSection, InstallerManifestHelper.SlidesCountKey, "0"), out slidesCount);

                int slideChangeInterval;
                // The interval is applied only when it parses; the default text "20" is used when
                // the key is absent.
                if (int.TryParse(InstallerManifestHelper.LoadParamFromManifest(slidersManifestParameterSection, InstallerManifestHelper.ChangeIntervalKey, "20"), out slideChangeInterval))
                {
                    customSlider.SetChangeInterval(slideChangeInterval);
                }

                // Slides are numbered from 1 up to and including slidesCount.
                for (int i = 1; i <= slidesCount; i++)
                {
                    try
                    {
                        // Each slide falls back to its unlocalised section when its localised
                        // section is missing, e.g. slide 2 uses the slide section name plus
                        // "2_de-CH" only if it exists, otherwise plus "2".
                        string slideSection = !isInstallerSlidesLoadedFromManifest && InstallerManifestHelper.SectionExists(InstallerManifestHelper.SlideSection + i.ToString() + GetLangCodeIniParam()) 
                            ? InstallerManifestHelper.SlideSection + i.ToString() + GetLangCodeIniParam()
                            : InstallerManifestHelper.SlideSection + i.ToString();

                        Uri slideImageUri = new Uri("pack://application:,,,/Images/Slides/" + InstallerManifestHelper.LoadParamFromManifest(slideSection, InstallerManifestHelper.SlideImageKey, ""));
                        string slideHeader = InstallerManifestHelper.LoadParamFromManifest(slideSection, InstallerManifestHelper.SlideHeaderKey, "");
                        string slideDescription = InstallerManifestHelper.LoadParamFromManifest(slideSection, InstallerManifestHelper.SlideDescriptionKey, "");
                        string slideMoreBtnLink = InstallerManifestHelper.LoadParamFromManifest(slideSection, InstallerManifestHelper.SlideLinkKey, "");
                        // Format is taken from the image file extension, case-insensitively:
                        // ".svg" selects svg and every other extension, including none, selects
                        // png.
                        Slide.ImageFormat imgFormat = Path.GetExtension(Path.GetFileName(slideImageUri.LocalPath)).ToLower().Equals(".svg") ? Slide.ImageFormat.svg : Slide.ImageFormat.png;

                        // A slide is added only when header, description and link are all
                        // non-empty; incomplete slides are silently skipped.
                        if (slideHeader.Length > 0 && slideDescription.Length > 0 && slideMoreBtnLink.Length > 0)
                        {
                            Pages.Install.customSlider.Slides.Add(new Slide(slideImageUri, slideHeader, slideDescription, slideMoreBtnLink, imgFormat));
                            Logger.Log("[InstallerManifest] Loaded slide = " + slideImageUri.LocalPath, Logger.LogMessageLevel.Info);
                        }
                    }
                    catch (Exception e)
                    {
                        // A failure on one slide is logged and the loop continues with the next.
                        ExceptErrorDebug(e);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptErrorDebug(e);
            }
        }
        
        /// <summary>
        /// Finds the main manifest in the modules folder next to the executable and, when one
        /// exists, reads the offline module list for the current build from it. Does nothing in
        /// offline creation mode, and any exception is logged.
        /// </summary>
        public static void LoadOfflineModules()
        {
            try
            {
                if (CreationModeEnabled)
                    return;

                string modulesPath = PublicConstants.ExeDir + "\\modules";

                // Returns the first file with the main manifest extension in the given subfolder,
                // or an empty string if the folder is missing or holds none; errors are logged,
                // not thrown.
                string FindMainManifestFile(string duid)
                {
                    string result = "";
                    try
                    {
                        string[] filePaths = Directory.GetFiles(modulesPath + "\\" + duid, "*." + PublicConstants.MAIN_MANIFEST_EXTENSION);
                        if (filePaths.Length > 0) result = filePaths[0];
                    }
                    catch (Exception e)
                    {
                        Logger.Error(e);
                    }
                    return result;
                }

                if (!Directory.Exists(modulesPath))
                    return;

                string mainManifestFile = FindMainManifestFile(PublicConstants.Duid);

                //Костыль для обратной совместимоти с выпущенной версией инсталлера X.
                if (mainManifestFile.Length == 0 && PublicConstants.Duid.Equals("X", StringComparison.CurrentCultureIgnoreCase))
                    mainManifestFile = FindMainManifestFile("En");
                
                if (mainManifestFile.Length == 0)
                    return;

                OfflineModules = RemoteModulesManager.GetOfflineModulesListByManifest(mainManifestFile, PublicConstants.Build);

                // Sizes are added to RequiredSize rather than assigned, so the total reflects
                // everything counted so far.
                foreach (var offlineModule in OfflineModules)
                    RequiredSize += offlineModule.Size;

                Logger.Log((OfflineInstall ? "Found offline modules" : "Offline modules not found"), Logger.LogMessageLevel.Info);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Returns true unconditionally; no condition is evaluated.
        /// </summary>
        public static bool CheckIfNeedHideAuthorizeBox()
        {
            return true;
        }
        
        /// <summary>
        /// Downloads the office check URL with a one-second timeout and returns true only when the
        /// response contains the control value. Timeouts, network errors and any other exception
        /// are logged and give false.
        /// </summary>
        public static bool CheckIsInsideDornezoOffice()
        {
            using (CustomWebClient client = new CustomWebClient())
            {
                try
                {
                    client.Timeout = new TimeSpan(0, 0, 0, 1);
                    Logger.Log("Check is inside office", Logger.LogMessageLevel.Info);
                    var response = client.DownloadString(PublicConstants.IsInsideDornezoOfficeURL);
                    if (response is String && response.Contains(PublicConstants.IsInsideDornezoOfficeURLControlValue))
                    {
                        Logger.Log("Check is inside office: true", Logger.LogMessageLevel.Info);
                        return true;
                    }
                }
                catch (Exception ex) { Logger.Error(ex); }
            }
            Logger.Log("Check is inside office: false", Logger.LogMessageLevel.Info);
            return false;
        }

        /// <summary>
        /// Checks the current Windows identity for membership in the built-in Administrators role;
        /// the identity is disposed after the check.
        /// </summary>
        public static bool IsAdministrator()
        {
            using (var identity = WindowsIdentity.GetCurrent())
            {
                return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
            }
        }

        /// <summary>
        /// Kills every other process sharing this process's name, then every process named after
        /// the updated executable, skipping this process's own id in both passes. Each kill is
        /// followed by a three-second pause.
        /// </summary>
        private static void KillOtherCopies()
        {
            Process currentProcess = Process.GetCurrentProcess();

            Logger.Log("Kill other copies of " + currentProcess.ProcessName, Logger.LogMessageLevel.Info);
            foreach (var process in Process.GetProcessesByName(currentProcess.ProcessName))
            {
                if (process.Id != currentProcess.Id)
                {
                    Logger.Log("Killed " + process.Id, Logger.LogMessageLevel.Info);
                    process.Kill();
                    Thread.Sleep(3000);
                }
            }

            Logger.Log("Kill other copies of " + PublicConstants.Updated_ExeName, Logger.LogMessageLevel.Info);
            foreach (var process in Process.GetProcessesByName(PublicConstants.Updated_ExeName))
            {
                if (process.Id != currentProcess.Id)
                {
                    Logger.Log("Killed " + process.Id, Logger.LogMessageLevel.Info);
                    process.Kill();
                    Thread.Sleep(3000);
                }
            }
        }

        /// <summary>
        /// Parses the command-line arguments in order, so a later argument of the same kind
        /// overrides an earlier one. Each argument has its own catch, so one bad value is logged
        /// and the rest are still processed.
        /// </summary>
        private static void CheckArgs(string[] args)
        {
            string sArgs = "";
            // Arguments carrying credentials are masked as "/user=***" before logging.
            foreach (var arg in args)
                sArgs += (arg.Contains("/user=") ? "/user=***" : arg) + ",";

            Logger.Log("Loaded args: " + sArgs, Logger.LogMessageLevel.Info);

            foreach (var arg in args)
            {
                try
                {
                    // Quotes are stripped everywhere in the argument; whitespace is trimmed only
                    // for the file check.
                    string trimedArg = arg.Replace("\"", "");
                    Logger.Log("Analyze arg: " + (trimedArg.Contains("/user=") ? "/user=***" : trimedArg), Logger.LogMessageLevel.Info);
                    // An argument naming an existing file is treated only as a possible manifest
                    // and is never matched against the switches below, even if its extension does
                    // not match.
                    if (File.Exists(trimedArg.Trim()))
                    {
                        trimedArg = trimedArg.Trim();
                        Logger.Log("File exists: " + trimedArg, Logger.LogMessageLevel.Info);
                        Logger.Log("Check is " + PublicConstants.MAIN_MANIFEST_EXTENSION.ToLower() + " file", Logger.LogMessageLevel.Info);
                        // Extension comparison is case-insensitive, e.g. a file ending in an
                        // upper-case extension still matches.
                        if (Path.GetExtension(trimedArg).ToLower().Equals("." + PublicConstants.MAIN_MANIFEST_EXTENSION.ToLower()))
                        {
                            CustomManifestFile = trimedArg;
                            Logger.Log("Found custom manifest: " + sArgs, Logger.LogMessageLevel.Info);
                        }
                    }
                    else
                    {
                        if (trimedArg.ToLower().Equals("/s"))
                        {
                            SilentMode = true;
                            Logger.Log("Check silent: true", Logger.LogMessageLevel.Info);
                        }
                        else if (trimedArg.ToLower().Equals("dist"))
                        {
                            CreationModeEnabled = true;
                            Logger.Log("Enabled offline installer creation mode", Logger.LogMessageLevel.Info);
                            // Creation mode writes the offline distribution to a folder on the
                            // desktop named after the distribution plus " offline"; an existing
                            // folder of that name is deleted first.
                            PublicConstants.InstallationFolder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\" + PublicConstants.DistribName + " offline";
                            Logger.Log("Offline version build folder: " + PublicConstants.InstallationFolder, Logger.LogMessageLevel.Info);
                            if (Directory.Exists(PublicConstants.InstallationFolder))
                                Directory.Delete(PublicConstants.InstallationFolder, true);
                        }
                        else if (trimedArg.Contains("/D="))
                        {
                            // Contains and Replace match the prefix anywhere in the argument, not
                            // only at its start.
                            PublicConstants.InstallationFolder = trimedArg.Replace("/D=", "");
                            Logger.Log("Installation Folder: " + PublicConstants.InstallationFolder, Logger.LogMessageLevel.Info);
                        }
                        else if (trimedArg.Contains("/user="))
                        {
                            var user = trimedArg.Replace("/user=", "");
                            var index = user.IndexOf(':');
                            // Splits at the first colon, so "/user=bob:pa:ss" gives login "bob"
                            // and password "pa:ss"; a value with no colon, or one starting with a
                            // colon, is ignored.
                            if (index > 0)
                            {
                                EvreRix.MainWindow.SignInPage.Login = user.Substring(0, index);
                                EvreRix.MainWindow.SignInPage.Password = user.Substring(index + 1);
                            }
                        }
                        else if (trimedArg.Contains("/build="))
                        {
                            string buildArg = trimedArg.Replace("/build=", "");
                            if (buildArg.Length > 0)
                            {
                                // Recognised values are "rl", "rc", "nb" and "old", in any case;
                                // any other non-empty value leaves the build unchanged but is
                                // still logged.
                                if (buildArg.ToLower().Equals("rl")) PublicConstants.Build = Types.Release;
                                else if (buildArg.ToLower().Equals("rc")) PublicConstants.Build = Types.Release_Cadidat;
                                else if (buildArg.ToLower().Equals("nb")) PublicConstants.Build = Types.Night;
                                else if (buildArg.ToLower().Equals("old")) PublicConstants.Build = Types.Old;

                                Logger.Log("Build is " + PublicConstants.GetBuildString(), Logger.LogMessageLevel.Info);
                            }
                        }
                        else if (trimedArg.Contains("/ExeDir="))
                        {
                            PublicConstants.ExeDir = trimedArg.Replace("/ExeDir=", "");
                            Logger.Log("ExeDir is " + PublicConstants.ExeDir, Logger.LogMessageLevel.Info);
                        }
                        else if (trimedArg.Contains("/lng="))
                        {
                            string argVal = trimedArg.Replace("/lng=", "");
                            Logger.Log("Selected lng is " + argVal, Logger.LogMessageLevel.Info);
                            // An unknown culture name throws here and is logged by the
                            // per-argument catch; a culture whose English name contains "Unknown"
                            // is also rejected and CurCultureInfo is kept.
                            CultureInfo lng = new CultureInfo(argVal);
                            if (lng is CultureInfo && !lng.EnglishName.Contains("Unknown"))
                            {
                                Logger.Log("Changed culture from " + Thread.CurrentThread.CurrentCulture.EnglishName + 
                                           " to " + lng.EnglishName, Logger.LogMessageLevel.Info);
                                CurCultureInfo = lng;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                }
            }
        }

        /// <summary>
        /// Case-insensitive lookup by module name; returns null when no offline module matches.
        /// </summary>
        public static RemoteModule GetOfflineModuleByName(string wantedModuleName)
        {
            return OfflineModules.Find(m => m.Name.ToLower().Equals(wantedModuleName.ToLower()));
        }

        /// <summary>
        /// Same case-insensitive lookup over RemoteModules; returns null when nothing matches.
        /// </summary>
        public static RemoteModule GetRemoteModuleByName(string wantedModuleName)
        {
            return RemoteModules.Find(m => m.Name.ToLower().Equals(wantedModuleName.ToLower()));
        }

        /// <summary>
        /// Counts the modules whose NeedInstall flag is set; a null list or any exception is logged
        /// and yields the count reached so far, which is 0 for a null list.
        /// </summary>
        public static int GetTotalModulesCountToInstall(List<RemoteModule> modules)
        {
            int retVal = 0;
            try
            {
                foreach (var module in modules)
                {
                    if (module.NeedInstall)
                        retVal++;
                }
            }
            catch (Exception e)
            {
                ExceptErrorDebug(e);
            }
            return retVal;
        }

        public static void ExceptErrorDebug(Exception e)
        {
            Logger.Error(e);
        }

        /// <summary>
        /// Kills every process named "uninstaller", waiting up to two seconds for each to exit; the
        /// first exception is logged and stops the remaining kills.
        /// </summary>
        public static void CheckForRunnedUninstaller()
        {
            try
            {
                foreach (var p in Process.GetProcessesByName("uninstaller"))
                {
                    p.Kill();
                    p.WaitForExit(2000);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            // Reverse works in place, so folders are deleted newest first; each deletion has its
            // own catch so one failure does not keep the others.
            FoldersToDeletion.Reverse();

            foreach (string folderTodelete in FoldersToDeletion)
            {
                try
                {
                    if (Directory.Exists(folderTodelete))
                        Directory.Delete(folderTodelete, true);
                }
                catch (Exception exc)
                {
                    Logger.Error(exc);
                }
            }

            try
            {
                // The license agreement file is removed last, independently of the folder cleanup.
                if (File.Exists(PublicConstants.LicenseAgreementFileName))
                    File.Delete(PublicConstants.LicenseAgreementFileName);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
    }
}
