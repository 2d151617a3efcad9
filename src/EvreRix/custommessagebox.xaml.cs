/*
 * Shows a modal yes/no message window that the user can drag with the left mouse button; ShowModal
 * builds it and returns true only when Yes was pressed, and false for No or the exit button.
 */
using MahApps.Metro.Controls;
using System.Windows;
using System.Windows.Input;

namespace EvreRix
{
    /// <summary>
    /// Логика взаимодействия для CustomMessageBox.xaml
    /// </summary>
    public partial class CustomMessageBox : Window
    {
        public CustomMessageBox(string message)
        {
            InitializeComponent();
            messageLabel.Text = message;
            // Widens the window by however much the measured text exceeds 160 units, so a message
            // 220 wide adds 60 to the default Width, while shorter text leaves it unchanged.
            var realWidth = Helpers.View.ElementSize.GetTextBlockRealWidth(messageLabel);
            if (realWidth > 160)
                Width += realWidth - 160;

        }

        public static bool? ShowModal(string message)
        {
            var messagebox = new CustomMessageBox(message);
            return messagebox.ShowDialog();
        }

        private void BtnExit_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void BtnYes_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void BtnNo_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }
    }
}
