/*
 * Downloads an updated installer to the temp folder and launches it only if it carries a valid
 * Authenticode signature whose signer subject matches that of the running executable, passing the
 * executable directory as an argument. PrepareInstallator drives this: it awaits
 * DownloadInstaller, pauses briefly, runs IsSignedLikeThisInstaller, and reports true once the
 * process has been started. Any exception along the way is logged and turned into false. The
 * window itself only shows a preparing message and lets the user drag it or shut the application
 * down.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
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
                // A failed download throws out of the awaited task into the catch below; if no
                // file was found afterwards, the returned name is empty and File.Exists rejects
                // it.
                var installerFn = await DownloadInstaller();
                await TaskEx.Run(() => System.Threading.Thread.Sleep(1500));
                if (File.Exists(installerFn) && IsSignedLikeThisInstaller(installerFn))
                {
                    var startInfo = new ProcessStartInfo
                    {
                        FileName = installerFn,
                        UseShellExecute = false,
                        Arguments = "StartInstallator \"/ExeDir=" + SharedSources.PublicConstants.ExeDir + "\"",
                    };
                    // The process is started directly rather than through the shell, and true is
                    // returned without waiting for it to exit.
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
                string fn = Path.GetTempPath() + "\\" + SharedSources.PublicConstants.Updated_ExeName + ".exe";
                using (WebClient webClient = new WebClient())
                {
                    webClient.DownloadFile(SharedSources.PublicConstants.UpdateUrl, fn);
                }
                if (File.Exists(fn))
                {
                    installerFn = fn;
                }
            });
            return installerFn;
        }

        /// <summary>
        /// Managed mirror of the native WINTRUST_FILE_INFO; sequential layout with Unicode
        /// marshalling makes pcwszFilePath a wide-string pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WinTrustFileInfo
        {
            public int cbStruct;
            public string pcwszFilePath;
            public IntPtr hFile, pgKnownSubject;
        }

        /// <summary>
        /// Mirror of the native WINTRUST_DATA; the field order must match the native layout because
        /// the struct is passed by reference to WinVerifyTrust.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WinTrustData
        {
            public int cbStruct;
            public IntPtr pPolicyCallbackData, pSIPClientData;
            public int dwUIChoice, fdwRevocationChecks, dwUnionChoice;
            public IntPtr pFile;
            public int dwStateAction;
            public IntPtr hWVTStateData, pwszURLReference;
            public int dwProvFlags, dwUIContext;
            public IntPtr pSignatureSettings;
        }

        [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
        private static extern int WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, ref WinTrustData pWVTData);

        /// <summary>
        /// True when the downloaded file has a valid Authenticode signature (WinVerifyTrust, no UI)
        /// from the same publisher that signed this installer. Anything else is not started.
        /// </summary>
        private static bool IsSignedLikeThisInstaller(string fn)
        {
            var fileInfo = new WinTrustFileInfo { cbStruct = Marshal.SizeOf(typeof(WinTrustFileInfo)), pcwszFilePath = fn };
            IntPtr pFile = Marshal.AllocHGlobal(fileInfo.cbStruct);
            Marshal.StructureToPtr(fileInfo, pFile, false);
            try
            {
                // dwUnionChoice 1 tells WinVerifyTrust that pFile points at the file-info block
                // above; any nonzero return means verification failed.
                var data = new WinTrustData { cbStruct = Marshal.SizeOf(typeof(WinTrustData)), dwUIChoice = 2, dwUnionChoice = 1, pFile = pFile };
                // WINTRUST_ACTION_GENERIC_VERIFY_V2
                if (WinVerifyTrust(IntPtr.Zero, new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE"), ref data) != 0)
                {
                    return false;
                }
            }
            finally
            {
                // DestroyStructure frees the path string that StructureToPtr marshalled before the
                // block itself is freed, and the finally also runs on the early return.
                Marshal.DestroyStructure(pFile, typeof(WinTrustFileInfo));
                Marshal.FreeHGlobal(pFile);
            }
            // Only the certificate subject strings are compared; if the running executable has no
            // signature, CreateFromSignedFile throws, and the catch in PrepareInstallator turns
            // that into false.
            return X509Certificate.CreateFromSignedFile(fn).Subject == X509Certificate.CreateFromSignedFile(Assembly.GetEntryAssembly().Location).Subject;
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
