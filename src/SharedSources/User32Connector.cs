/*
 * Asks Windows to bring the current process's main window to the foreground through user32; a
 * process without a main window passes a zero handle, and exceptions are logged.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace SharedSources
{
    public class User32Connector
    {
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        public static void SetForegroundWindow()
        {
            try
            {
                SetForegroundWindow(Process.GetCurrentProcess().MainWindowHandle);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
    }
}
