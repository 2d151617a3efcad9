using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace EvreRix
{
    /// <summary>
    /// Логика взаимодействия для InstallatorLoading.xaml
    /// </summary>
    public partial class InstallatorLoading : Window
    {
        public InstallatorLoading()
        {
            InitializeComponent();
        }

        public async Task<bool> PrepareInstallator()
        {
            try
            {
                var installerFn = await DownloadInstaller();
                await TaskEx.Run(() => System.Threading.Thread.Sleep(1500));
                if (File.Exists(installerFn))
                {
                    var startInfo = new ProcessStartInfo
                    {
                        FileName = installerFn,
                        UseShellExecute = false,
                        Arguments = "StartInstallator \"/ExeDir=" + SharedSources.PublicConstants.ExeDir + "\"",
                    };
                    new Process() { StartInfo = startInfo }.Start();
                    return true;
                }

            }
            catch (Exception ex)
            {
                App.ExceptErrorDebug(ex);
            }
            return false;

        }

        private async Task<string> DownloadInstaller()
        {
            var installerFn = "";
            await TaskEx.Run(() =>
            {
                WebClient webClient = new WebClient();
                string fn = Path.GetTempPath() + "\\" + SharedSources.PublicConstants.Updated_ExeName + ".exe";
                webClient.DownloadFile(SharedSources.PublicConstants.UpdateUrl, fn);
                if (File.Exists(fn))
                {
                    installerFn = fn;
                }
            });
            return installerFn;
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

        private void BtnExit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                App.Current.Shutdown();
            }
            catch (Exception ex)
            {
                App.ExceptErrorDebug(ex);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            anyIdeasLabel.Text = Localizer.Properties.Strings.TbPreparingInstallator;
        }

    }
}
