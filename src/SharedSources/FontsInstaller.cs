using System;
using System.Drawing.Text;
using System.IO;
using Microsoft.Win32;

namespace SharedSources
{
    public class FontsInstaller
    {
        [System.Runtime.InteropServices.DllImport("gdi32", EntryPoint = "AddFontResource")]
        public static extern int AddFontResourceA(string lpFileName);

        [System.Runtime.InteropServices.DllImport("gdi32.dll", EntryPoint = "AddFontResource")]
        private static extern int AddFontResource(string lpszFilename);

        [System.Runtime.InteropServices.DllImport("gdi32.dll", EntryPoint = "CreateScalableFontResource")]
        private static extern int CreateScalableFontResource(
            uint fdwHidden, // Font resource flags for default font
            string lpszFontRes, // Output file name
            string lpszFontFile, // Font definition files
            string lpszCurrentPath // Current path
            );

        /// <summary>
        /// Copies the font into the Windows Fonts folder, loads it into the session and registers
        /// it under HKLM so it survives a reboot. This needs admin rights. Errors are logged, not
        /// rethrown.
        /// </summary>
        public static void InstallFont(string fontName, byte[] fontBinary)
        {
            try
            {
                Logger.Log("Install font: " + fontName, Logger.LogMessageLevel.Info);

                string fontFileFromtempDir = System.IO.Path.GetTempPath() + fontName;

                // Store font file, over any copy an earlier run left
                File.WriteAllBytes(fontFileFromtempDir, fontBinary);
                Logger.Log("Font file unpacked to: " + fontFileFromtempDir, Logger.LogMessageLevel.Info);
                string fontFilePath = System.IO.Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.Fonts), fontName);
                File.Copy(fontFileFromtempDir, fontFilePath, true);

                // Read font metadata
                var fontsCollection = new PrivateFontCollection();
                fontsCollection.AddFontFile(fontFilePath);
                // Get font name.
                // This may appear as gibberish if the font metadata names the 
                // font in a language other than the OS default
                string actualFontName = fontsCollection.Families[0].Name;
                fontsCollection.Dispose();

                // Install font
                AddFontResource(fontFilePath);

                // The value name is the family name read from the file. The data is the bare file
                // name, which Windows looks up in the Fonts folder.
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion\Fonts", actualFontName,
                    fontName, RegistryValueKind.String);


                Logger.Log(fontName + " installed", Logger.LogMessageLevel.Info);

                // The temp copy is removed only when every earlier step succeeded.
                File.Delete(fontFileFromtempDir);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

    }
}
