/*
 * Runs the installer's page flow in one window. The five pages are static singletons, and
 * NavigateToPage swaps the frame content and sets which buttons show on the new page. Install on
 * the sign-in page and Settings both sign in and move to the usage statistics page; they differ
 * only in QuickInstall. Install on the folder page checks the drive, the folder and the free space
 * before it moves to the install page, and reaching that page starts PrepareInstall. UI changes go
 * through the Dispatcher: NavigateToPage waits for the UI thread, while the error, button and
 * shutdown helpers only queue their work.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SharedSources;
using EvreRix.Pages;

namespace EvreRix
{
    /// <summary>
    /// The installer's window: the pages in a frame, an error line and the Install, Settings and
    /// Cancel buttons. Its members may be called from worker threads.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Each page is built once, when MainWindow's static members are first used, and reused on
        /// every navigation. A page's state, such as SignIn's Login, therefore persists between
        /// visits.
        /// </summary>
        public static SignIn SignInPage { get; } = new SignIn();
        public static Install InstallPage { get; } = new Install();
        public static InstallFolderSelector InstallFolderSelectorPage { get; } = new InstallFolderSelector();
        public static Preparing PreparingPage { get; } = new Preparing();
        public static UsageStatistics UsageStatisticsPage { get; } = new UsageStatistics();

        /// <summary>
        /// Install on the sign-in page skips the settings page; Settings shows it.
        /// </summary>
        public static bool QuickInstall { get; set; }

        /// <summary>
        /// Holds the page last passed to NavigateToPage. BtnInstall_Click reads it to tell the
        /// folder page from the sign-in page.
        /// </summary>
        private Page currentPage;

        public MainWindow()
        {
            InitializeComponent();
            // The constructor runs on the UI thread, so the Dispatcher.Invoke inside
            // NavigateToPage runs the navigation at once.
            NavigateToPage(SignInPage);
        }

        /// <summary>
        /// Navigating to the install page starts the installation.
        /// </summary>
        public void NavigateToPage(Page page)
        {
            // Invoke, unlike BeginInvoke, blocks the caller until the frame has changed and
            // PrepareInstall has been called. Code after NavigateToPage therefore already sees
            // currentPage set.
            Dispatcher.Invoke(new Action(() =>
            {
                currentPage = page;
                pagesFrame.Navigate(page);
                // Install shows on sign-in and folder selection, and Settings only on sign-in.
                // Cancel is hidden on every page; only SetButtonCancelVisible brings it back.
                btnInstall.Visibility = page == SignInPage || page == InstallFolderSelectorPage ? Visibility.Visible : Visibility.Collapsed;
                btnSettings.Visibility = page == SignInPage ? Visibility.Visible : Visibility.Collapsed;
                btnCancel.Visibility = Visibility.Collapsed;
                // PrepareInstall runs here, inside the delegate, on the UI thread.
                if (page == InstallPage)
                {
                    InstallPage.PrepareInstall();
                }
            }));
        }

        public void GoToSettings()
        {
            // This is the same path as Install on the sign-in page, but with QuickInstall false
            // instead of true.
            QuickInstall = false;
            SignInAndContinue();
        }

        /// <summary>
        /// Signs in, loads the modules and installs them without showing a page. Install ends the
        /// process itself; with no modules found the exit code is 1.
        /// </summary>
        public async void StartSilentInstall()
        {
            // The method is async void and nothing awaits it, so failures in the awaited module
            // loading must be caught here.
            try
            {
                SignInPage.DoSignIn();
                await PreparingPage.LoadRemoteModules();
                // An offline install goes ahead even with both module lists empty. Online, at
                // least one remote or RC module is needed.
                if (App.OfflineInstall || App.RemoteModules.Count > 0 || App.RCModules.Count > 0)
                {
                    // The uninstall step is requested exactly when App.DornezoCAMInstalled is
                    // true.
                    InstallPage.NeedUninstall = App.DornezoCAMInstalled;
                    InstallPage.PrepareInstall();
                }
                else
                {
                    Logger.Log("Silent install: no modules to install", Logger.LogMessageLevel.Info);
                    AppShutdown(1);
                }
            }
            catch (Exception e)
            {
                App.ExceptErrorDebug(e);
                // A failure in sign-in, loading or preparing is reported first, and then the
                // process ends with exit code 1.
                AppShutdown(1);
            }
        }

        public void ShowErrorInForm(string message)
        {
            // BeginInvoke only queues the change, so the label may still show the old text when
            // this method returns.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                errorLabel.Text = message;
                errorLabel.Visibility = Visibility.Visible;
            }));
        }

        public void HideErrorInForm()
        {
            Dispatcher.BeginInvoke(new Action(() => { errorLabel.Visibility = Visibility.Collapsed; }));
        }

        public void HideAllButtons()
        {
            // Like the other helpers below, this queues the change on the UI thread and returns at
            // once.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                btnInstall.Visibility = btnSettings.Visibility = btnCancel.Visibility = Visibility.Collapsed;
            }));
        }

        public void SetButtonCancelVisible()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                btnInstall.Visibility = btnSettings.Visibility = Visibility.Collapsed;
                btnCancel.Visibility = Visibility.Visible;
            }));
        }

        public void SetEnabledCancelButton(bool enabled)
        {
            Dispatcher.BeginInvoke(new Action(() => { btnCancel.IsEnabled = enabled; }));
        }

        public void AppShutdown(int exitCode)
        {
            // The shutdown is queued, so a caller on a worker thread keeps running until the
            // dispatcher reaches it.
            Dispatcher.BeginInvoke(new Action(() => { Application.Current.Shutdown(exitCode); }));
        }

        private void SignInAndContinue()
        {
            // A failed sign-in does not stop the flow. DoSignIn shows the error and returns
            // normally, and the usage statistics page is still shown.
            SignInPage.DoSignIn();
            NavigateToPage(UsageStatisticsPage);
        }

        private void BtnInstall_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (currentPage == InstallFolderSelectorPage)
                {
                    // The check short-circuits: CheckInstallFolder is skipped when the drive is
                    // missing. The free-space check runs only after both pass, and navigation
                    // happens only after all three pass.
                    if (!InstallFolderSelectorPage.CheckDriveExists() || !InstallFolderSelectorPage.CheckInstallFolder())
                    {
                        ShowErrorInForm(Localizer.Properties.Strings.MsgInstallError);
                    }
                    else if (!InstallFolderSelectorPage.CheckFreeSpace())
                    {
                        ShowErrorInForm(Localizer.Properties.Strings.MsgNotHaveEnoughDiskSpace);
                    }
                    else
                    {
                        NavigateToPage(InstallPage);
                    }
                }
                else
                {
                    // Any page other than the folder page gets here. In practice that is the
                    // sign-in page, since Install is visible only on these two pages.
                    QuickInstall = true;
                    SignInAndContinue();
                }
            }
            catch (Exception ex)
            {
                App.ExceptErrorDebug(ex);
            }
        }

        private void BtnSettings_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                GoToSettings();
            }
            catch (Exception ex)
            {
                App.ExceptErrorDebug(ex);
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Only an explicit Yes (true) starts discarding; a false or null dialog result does
            // nothing.
            if (CustomMessageBox.ShowModal(Localizer.Properties.Strings.MsgCancelInstallation) == true)
            {
                InstallPage.StartDiscardChangesProcess();
            }
        }

        private void FeedbackLink_Click(object sender, RoutedEventArgs e)
        {
            // The feedback text is reloaded before each showing of the window.
            App.FeedbackWindow.LoadFeedBackText();
            App.FeedbackWindow.Show();
        }

        /// <summary>
        /// The hidden loading and feedback windows would keep the process alive.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            AppShutdown(0);
        }
    }
}
