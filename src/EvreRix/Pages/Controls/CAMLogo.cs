/*
 * Shows the program logo from the static ImageCamLogoUri when the control loads, choosing between
 * an SVG element and a bitmap element by file extension. With no URI the logo element is hidden.
 * It also exposes a visibility that is Visible only in creation mode. The control is its own
 * DataContext so XAML can bind that property.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;

using SharpVectors.Converters;

using Path = System.IO.Path;

namespace EvreRix.Pages.Controls
{
    /// <summary>
    /// Логотип программы
    /// </summary>
    public partial class CAMLogo
    {

        /// <summary>
        /// Static and read only in the Loaded handler, so it must be set before the control loads;
        /// later changes are not picked up.
        /// </summary>
        public static Uri ImageCamLogoUri;
        public Visibility CreateOfflineInstallerVisibility => App.CreationModeEnabled ? Visibility.Visible : Visibility.Hidden;



        public CAMLogo()
        {
            InitializeComponent();
            DataContext = this;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ImageCamLogoUri == null)
                {
                    LogoWithImage.Visibility = Visibility.Hidden;
                }
                else
                {
                    LogoWithImage.Visibility = Visibility.Visible;
                    // The extension is compared after lowercasing, so logo.SVG takes the SVG path.
                    // Anything else, including a file with no extension, goes to the bitmap path.
                    if (Path.GetExtension(Path.GetFileName(ImageCamLogoUri.LocalPath)).ToLower().Equals(".svg"))
                    {
                        ImageLogoSvg.Visibility = Visibility.Visible;
                        ImageLogoPng.Visibility = Visibility.Collapsed;
                        ImageLogoSvg.Source = new Uri(ImageCamLogoUri.AbsoluteUri);
                    }
                    else
                    {
                        ImageLogoSvg.Visibility = Visibility.Collapsed;
                        ImageLogoPng.Visibility = Visibility.Visible;
                        ImageLogoPng.Source = new BitmapImage(ImageCamLogoUri);
                    }
                }
            }
            catch (Exception)
            {
                //ignore
            }
            // Redraw is requested even if loading failed, after the error was silently ignored.
            InvalidateVisual();
        }

    }
}
