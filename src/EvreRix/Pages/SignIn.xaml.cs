/*
 * Keeps the dealer's login and password in two properties that mirror the input boxes in both
 * directions. Page_Loaded copies the properties into the boxes, and the change handlers copy edits
 * back. DoSignIn sends the pair through SignInHelper, then either stores a successful response on
 * App or passes the failure message to the main window's error line. The page also shows the
 * custom manifest's file name and writes the licence text to a file so it can be opened.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using SharedSources;
using EvreRix.Helpers.Web;
using EvreRix.Models.DornezoServerApi;

namespace EvreRix.Pages
{
    /// <summary>
    /// The first page: the dealer's login (also set by /user=login:pass), the custom manifest
    /// given on the command line and the licence agreement.
    /// </summary>
    public partial class SignIn : Page
    {
        /// <summary>
        /// Both properties start empty, so DoSignIn sends nothing unless a login was typed or set
        /// earlier.
        /// </summary>
        public string Login { get; set; } = "";
        public string Password { get; set; } = "";

        public SignIn()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            authorizeBox.Visibility = App.CheckIfNeedHideAuthorizeBox() ? Visibility.Collapsed : Visibility.Visible;
            // Setting the boxes fires their change handlers, which write the same values back into
            // the properties.
            loginBox.Text = Login;
            passwordBox.Password = Password;
        }

        /// <summary>
        /// Without a login nothing is sent. A successful response is kept in App.SignResponse; an
        /// unsuccessful one shows its message.
        /// </summary>
        public void DoSignIn()
        {
            if (string.IsNullOrEmpty(Login))
            {
                return;
            }
            Logger.Log("Sign in as " + Login, Logger.LogMessageLevel.Info);
            var response = SignInHelper.DoDealerSignIn(new PersonSignInRequest { login = Login, pass = Password });
            // A null response ends the call silently: no error is shown and App.SignResponse keeps
            // its earlier value.
            if (response == null)
            {
                return;
            }
            if (response.success)
            {
                App.SignResponse = response;
            }
            else
            {
                App.MainAppWindow.ShowErrorInForm(response.errorMessage);
            }
        }

        public void ShowCustomManifest()
        {
            if (App.CustomManifestFile != null)
            {
                customManifestLabel.Text = Path.GetFileName(App.CustomManifestFile);
                customManifestLabel.Visibility = Visibility.Visible;
            }
        }

        private void LoginBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            Login = loginBox.Text;
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            Password = passwordBox.Password;
        }

        private void LicenceAgreementLink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The embedded licence text overwrites any file at LicenseAgreementFileName and is
                // then opened through the shell. Failures are only reported.
                File.WriteAllText(PublicConstants.LicenseAgreementFileName, Properties.Resources.LicenceAgreement);
                Process.Start(PublicConstants.LicenseAgreementFileName);
            }
            catch (Exception ex)
            {
                App.ExceptErrorDebug(ex);
            }
        }
    }
}
