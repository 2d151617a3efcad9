// Stand-in for MahApps.Metro's MetroProgressBar, which NuGet does not serve here: a plain WPF
// ProgressBar under the MahApps.Metro controls XML namespace.
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    public class MetroProgressBar : ProgressBar
    {
    }
}
