/*
 * Lets the user pick the folder to install into, or the folder for the offline build in creation
 * mode. It also shows the modules that will be counted with their total size, and warns when the
 * chosen drive lacks room. The folder lives in PublicConstants.InstallationFolder, which both the
 * text box and the folder dialog write to. Checkbox handlers and module clicks go through
 * GetCountedModules and RecalculateRequiredSize to refresh App.RequiredSize before CheckFreeSpace
 * compares the drive's free space to it. The Preparing page calls CheckFreeSpace and
 * RecalculateRequiredSize directly, so these read shared App and PublicConstants state rather than
 * page fields.
 */
using SharedSources;
using EvreRix.Helpers.FileSystem;
using EvreRix.Helpers.Modules;
using EvreRix.Helpers.View;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

namespace EvreRix.Pages
{
    public partial class InstallFolderSelector : Page
    {
        public string RequiredSizeString { get; set; } = "0 Mb";

        public InstallFolderSelector()
        {
            InitializeComponent();
            // Runs here with the XAML text and again in Page_Loaded after the localized caption is
            // set, because the offset depends on the caption's rendered width.
            ResizeLocalizedElements();
            DataContext = this;
        }

        /// <summary>
        /// Initializes the page
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The release-candidate option is shown only inside the office and only when RC
                // modules were loaded; in creation mode the desktop shortcut option is hidden.
                SelectReleaseCand.Visibility = App.InsideDornezoTechOffice && App.RCModules.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
                SelectCreateShortcut.Visibility = App.CreationModeEnabled ? Visibility.Collapsed : Visibility.Visible;

                DeleteOldsprutCAM.Visibility = Visibility.Collapsed;
                installFolderLabel.Text = App.CreationModeEnabled ? Localizer.Properties.Strings.TbOfflineVersionBuildFolder : Localizer.Properties.Strings.TbInstallfolder;
                requiredSize.Text = FilesDirectoryHelper.GetSizeString(App.RequiredSize);
                installFolder.Text = PublicConstants.InstallationFolder;
                // The list shown is the same one the required size is computed from, chosen by
                // GetCountedModules.
                modulesList.ItemsSource = GetCountedModules();

                TbInstallRC.Text = Localizer.Properties.Strings.TbInstallRC;
                LabelCreateShortcut.Text = Localizer.Properties.Strings.LabelCreateShortcut;
                TbDeletePreviousInstall.Text = Localizer.Properties.Strings.TbDeletePreviousInstall;
                requiredSizeCaption.Text = Localizer.Properties.Strings.TbRequiredSize;

                TbSelectInstallFolder.Text = Localizer.Properties.Strings.TbSelectInstallFolder;
                // The warning appears when the folder's drive has no more free space than
                // App.RequiredSize, or when that check throws.
                SetWarningRequireSizeVisibility(!CheckFreeSpace());
                // Re-run now that requiredSizeCaption holds localized text, whose width may differ
                // from the XAML default.
                ResizeLocalizedElements();

                // If the build is already release candidate (Preparing forces this when no release
                // modules exist), the checkbox reflects it; setting IsChecked raises
                // SelectReleaseCand_Checked, which switches the list and recomputes the size.
                if (PublicConstants.Build == Builds.Types.Release_Cadidat)
                {
                    SelectReleaseCand.IsChecked = true;
                }
            }
            catch (Exception fe)
            {
                App.ExceptErrorDebug(fe);
            }
        }


        private void ResizeLocalizedElements()
        {
            try
            {
                // Places requiredSize 20 px past the caption's end: a caption at Left 10 with a
                // text width of 90 gives requiredSize a left margin of 120. The other margin sides
                // keep their values.
                requiredSize.Margin = new Thickness(requiredSizeCaption.Margin.Left + ElementSize.GetTextBlockRealWidth(requiredSizeCaption) + 20, requiredSize.Margin.Top, requiredSize.Margin.Right, requiredSize.Margin.Bottom);
            }
            catch (Exception e)
            {
                App.ExceptErrorDebug(e);
            }
          
        }
        /// <summary>
        /// Open folder selection window, set install folder variable
        /// </summary>
        private void BtnChangeInstallFolder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (var folderBrowser = new FolderBrowserDialog())
                {
                    // The dialog starts at the typed folder if it exists, and falls back to the
                    // stored folder only when the box is empty; a non-empty path that does not
                    // exist leaves the dialog at its default.
                    if (installFolder.Text.Length != 0)
                    {
                        if (Directory.Exists(installFolder.Text))
                        {
                            folderBrowser.SelectedPath = installFolder.Text;
                        }
                    }
                    else
                    {
                        if (Directory.Exists(PublicConstants.InstallationFolder))
                        {
                            folderBrowser.SelectedPath = PublicConstants.InstallationFolder;
                        }
                    }

                    var result = folderBrowser.ShowDialog();
                    if (result == System.Windows.Forms.DialogResult.OK)
                    {
                        // Assigning installFolder.Text raises InstallFolder_TextChanged, which
                        // also stores the path. The warning is then re-evaluated for the new
                        // drive.
                        if (System.IO.Directory.Exists(folderBrowser.SelectedPath))
                        {
                            installFolder.Text = folderBrowser.SelectedPath;
                            PublicConstants.InstallationFolder = installFolder.Text;

                            SetWarningRequireSizeVisibility(!CheckFreeSpace());
                            // Clears any earlier error, such as the not-enough-space message
                            // Preparing shows before navigating here.
                            App.MainAppWindow.HideErrorInForm();
                        }
                    }
                }
            }
            catch (Exception fe)
            {
                App.ExceptErrorDebug(fe);
            }
           
        }


        /// <summary>
        /// Check if install drive exists
        /// </summary>
        public bool CheckDriveExists()
        {
            bool result;

            try
            {
                // Path.GetPathRoot turns "D:\Apps\Cam" into "D:\", so only the drive is tested. A
                // relative path has an empty root and gives false, and any exception is logged and
                // also gives false.
                result = Directory.Exists(Path.GetPathRoot(PublicConstants.InstallationFolder));
            }
            catch (Exception fe)
            {
                result = false;
                Logger.Error(fe);
            }

            return result;
        }
        /// <summary>
        /// Check if install drive has enough free space
        /// </summary>
        public bool CheckFreeSpace()
        {
            bool result;

            try
            {
                // Strictly greater, so free space exactly equal to the requirement fails. Any
                // error, such as an unreadable drive, counts as not enough space.
                result = FilesDirectoryHelper.GetSelectedDiskSizeByPath(PublicConstants.InstallationFolder) > App.RequiredSize;
            }
            catch (Exception fe)
            {
                result = false;
                Logger.Error(fe);
            }

            return result;
        }

        /// <summary>
        /// Check if install folder exists, else - create this folder
        /// </summary>
        public bool CheckInstallFolder()
        {
            bool result;

            try
            {
                // CreateDirectory also creates missing parent folders. A failure is logged and
                // returned as false instead of propagating.
                if (!Directory.Exists(PublicConstants.InstallationFolder))
                {
                    Directory.CreateDirectory(PublicConstants.InstallationFolder);
                }
                result = true;
            }
            catch (Exception fe)
            {
                result = false;
                Logger.Error(fe);
            }

            return result;
        }


        /// <summary>
        /// The modules that the required size counts and the modules list shows.
        /// </summary>
        private List<RemoteModule> GetCountedModules()
        {
            List<RemoteModule> tModulesList = new List<RemoteModule>();
            // Priority goes to RC modules when the RC option is on, then to the offline package's
            // modules for an offline install, then to the remote release list. The App list itself
            // is returned, not a copy.
            if (MainWindow.InstallPage.InstallRCModules)
            {
                tModulesList = App.RCModules;
            }
            else
            {
                if (App.OfflineInstall)
                {
                    tModulesList = App.OfflineModules;
                }
                else
                {
                    tModulesList = App.RemoteModules;
                }
            }
            return tModulesList;
        }

        public void RecalculateRequiredSize()
        {
            try
            {
                List<RemoteModule> tModulesList = GetCountedModules();

                // In creation mode the size is the download total for all modules. Otherwise it
                // sums Size over modules marked NeedInstall: two marked modules of 300 and 200
                // bytes plus an unmarked one give 500.
                if (App.CreationModeEnabled)
                {
                    App.RequiredSize = RemoteModulesManager.GetTotalBytesToDownload(tModulesList);
                }
                else
                {
                    // Reset first so that repeated recalculations do not accumulate onto the
                    // previous total.
                    App.RequiredSize = 0;
                    foreach (RemoteModule tModule in tModulesList)
                    {
                        if (tModule.NeedInstall)
                        {
                            App.RequiredSize += tModule.Size;
                        }
                    }
                }
            }
            catch (Exception)
            { }
        }


        private void RecalculateRequiredSizeUI()
        {
            try
            {
                // Order matters: the size must be recomputed before CheckFreeSpace compares
                // against it and before the label displays it.
                RecalculateRequiredSize();
                SetWarningRequireSizeVisibility(!CheckFreeSpace());
                requiredSize.Text = FilesDirectoryHelper.GetSizeString(App.RequiredSize);
            }
            catch (Exception)
            { }
        }

        private void InstallFolder_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Each edit, including partially typed paths, updates the shared folder at once,
                // so later checks use whatever is currently in the box.
                PublicConstants.InstallationFolder = installFolder.Text;
            }
            catch (Exception fe)
            {
                App.ExceptErrorDebug(fe);
            }
        }
        /// <summary>
        /// Set warning is visible
        /// </summary>
        public void SetWarningRequireSizeVisibility(bool flag)
        {
            try
            {
                // Hidden rather than Collapsed keeps the icon's layout space, so nearby elements
                // do not shift when the warning toggles.
                if (flag)
                {
                    imgWarningRequireSize.Visibility = Visibility.Visible;
                }
                else
                {
                    imgWarningRequireSize.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception fe)
            {
                App.ExceptErrorDebug(fe);
            }
        }

        private void DeleteOldsprutCAM_Checked(object sender, RoutedEventArgs e)
        {
            // Both handlers copy the checkbox state into the install page's uninstall flag.
            MainWindow.InstallPage.NeedUninstall = DeleteOldsprutCAM.IsChecked.Value;
        }

        private void DeleteOldsprutCAM_Unchecked(object sender, RoutedEventArgs e)
        {
            MainWindow.InstallPage.NeedUninstall = DeleteOldsprutCAM.IsChecked.Value;
        }

        private void SelectReleaseCand_Unchecked(object sender, RoutedEventArgs e)
        {
            // Switching back also resets the shared build type to release, which later module
            // loads read.
            MainWindow.InstallPage.InstallRCModules = false;
            PublicConstants.Build = Builds.Types.Release;
            modulesList.ItemsSource = GetCountedModules();

            RecalculateRequiredSizeUI();
        }

        private void SelectReleaseCand_Checked(object sender, RoutedEventArgs e)
        {
            MainWindow.InstallPage.InstallRCModules = true;
            PublicConstants.Build = Builds.Types.Release_Cadidat;
            // Re-shows the stored folder in the box; this assignment also triggers
            // InstallFolder_TextChanged.
            installFolder.Text = PublicConstants.InstallationFolder;
            modulesList.ItemsSource = GetCountedModules();

            RecalculateRequiredSizeUI();
        }

        private void Module_Click(object sender, RoutedEventArgs e)
        {
            // Each module item click refreshes the total and the warning, picking up any changed
            // NeedInstall flags.
            RecalculateRequiredSizeUI();
        }

        private void SelectCreateShortcut_Unchecked(object sender, RoutedEventArgs e)
        {
            App.CreateShortcutOnDesktop = false;
        }

        private void SelectCreateShortcut_Checked(object sender, RoutedEventArgs e)
        {
            App.CreateShortcutOnDesktop = true;
        }
    }
}
