/*
 * A WPF value converter that ignores the bound value and returns the converter parameter's text
 * with reserved names replaced by ReservedNameConverter using the distribution name; a null
 * parameter or any exception gives an empty string.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace SharedSources
{
    public class DistNameConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter == null)
            {
                return "";
            }
            try
            {
                return ConvertReservedName(parameter.ToString());
            }
            catch (Exception)
            {
            }
            return "";
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only: converting back always yields an empty string.
            return "";
        }

        public static string ConvertReservedName(string s)
        {
            return ReservedNameConverter.ConvertReservedName(s, PublicConstants.DistribName, ReservedNameConverter.DistNamePatterns);        
        }
    }
}
