/*
 * Collects a free-text feedback message and sends it in the background, pre-filled with a greeting
 * built from the signed-in user's name and company. LoadFeedBackText stores that greeting in
 * Message, and the text-changed handler keeps Send disabled until the user has typed something the
 * greeting does not already contain. Sending swaps the form for a thank-you view, then after three
 * seconds hides the window rather than closing it, so the same instance can be shown again and is
 * reset when loaded. IsShowing tracks whether the window is on screen.
 */
using EvreRix.Helpers.Web;
using MahApps.Metro.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace EvreRix
{
    /// <summary>
    /// Логика взаимодействия для FeedbackWindow.xaml
    /// </summary>
    /// 

    public partial class FeedbackWindow : Window
    {

        public bool IsShowing { get; private set; }


        public FeedbackWindow()
        {
            InitializeComponent();

            LoadFeedBackText();


        }


        private void BtnSend_Click(object sender, RoutedEventArgs e)
        {

            anyIdeasLabel.Visibility = Visibility.Hidden;
            feedbackTextBox.Visibility = Visibility.Hidden;
            btnSend.Visibility = Visibility.Hidden;
            thankYouLabel.Visibility = Visibility.Visible;
            userLabel.Visibility = Visibility.Visible;
            progressbar.Visibility = Visibility.Visible;
            // The reply address is the signed-in user's email, falling back to a fixed support
            // address when there is no sign-in response.
            string replyTo;
            if (App.SignResponse != null)
                replyTo = App.SignResponse.email;
            else
                replyTo = "support@installer.example";
            var message = feedbackTextBox.Text;
            message = "Installer Version:" + SharedSources.PublicConstants.VersionTimeStamp + " " + message;
            // Fire-and-forget: the send result is not observed, and the window is hidden on a
            // fixed timer whether or not sending has finished.
            System.Threading.Tasks.Task.Factory.StartNew(() => { FeedbackHelper.Send(replyTo, message); });
            System.Threading.Tasks.Task.Factory.StartNew(
                () =>
                {
                    System.Threading.Thread.Sleep(3000);
                    // The delayed task runs on a pool thread, so hiding the window has to be
                    // marshalled back to the UI thread through the Dispatcher.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        BtnExit_Click(sender, e);
                    }));
                });
        }

        private void BtnExit_Click(object sender, RoutedEventArgs e)
        {
            IsShowing = false;
            Hide();

        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.ChangedButton == MouseButton.Left)
                    this.DragMove();
            }
            catch (Exception ex)
            {
                App.ExceptErrorDebug(ex);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadFeedBackText();
            IsShowing = true;
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            IsShowing = true;
        }

        public void LoadFeedBackText()
        {
            if (App.SignResponse != null)
            {
                Message = Localizer.Properties.Strings.MsgHelloIam + " " + App.SignResponse.name + " " +
                    Localizer.Properties.Strings.MsgFrom + " " + App.SignResponse.company;
            }
            else
                Message = Localizer.Properties.Strings.MsgHello;

            Message = Message + "." + Environment.NewLine + Localizer.Properties.Strings.MsgHaveGreatIdea + " "
                + Localizer.Properties.Strings.MsgInstaller + " " + SharedSources.PublicConstants.DistribName + ":" + Environment.NewLine;

            feedbackTextBox.Text = Message;
            // Focus and caret placement are deferred to Render priority, so they run after the
            // visibility changes below have taken effect.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                feedbackTextBox.Focus();
                feedbackTextBox.CaretIndex = feedbackTextBox.Text.Length - 1;
            }), DispatcherPriority.Render);

            anyIdeasLabel.Visibility = Visibility.Visible;
            feedbackTextBox.Visibility = Visibility.Visible;
            btnSend.Visibility = Visibility.Visible;
            thankYouLabel.Visibility = Visibility.Hidden;
            userLabel.Visibility = Visibility.Hidden;
            progressbar.Visibility = Visibility.Hidden;
            userLabel.Text = App.SignResponse != null ? App.SignResponse.name : "";

        }

        string Message = "";
        private void FeedbackTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {

            // Newlines are stripped from both sides before comparing, so if the box still holds
            // the greeting or only part of it, its text is a substring of Message and Send stays
            // disabled.
            if (feedbackTextBox.Text.Length == 0
                ||
                Message.Replace("\n", "").Replace("\r", "").Contains(feedbackTextBox.Text.Replace("\n", "").Replace("\r", "")))
            {
                btnSend.IsEnabled = false;
            }
            else
            {
                btnSend.IsEnabled = true;
            }
        }
    }
}
