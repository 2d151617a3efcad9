using System.Globalization;

namespace Localizer
{
    public class Localizer
    {
        /// <summary>
        /// Every Properties.Strings lookup after this call uses the given culture.
        /// </summary>
        public static void SetLocalizationCulture(CultureInfo culture)
        {
            Properties.Strings.Culture = culture;
        }
    }
}
