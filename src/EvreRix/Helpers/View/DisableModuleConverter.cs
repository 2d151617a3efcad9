/*
 * Decides in a WPF binding whether a module may be disabled. A RemoteModule is checked against the
 * creation-mode flag and the fixed list of protected module names; null yields true, and any other
 * value or failure yields false.
 */
using SharedSources;
using System;
using System.Globalization;
using System.Windows.Data;

namespace EvreRix.Helpers.View
{
    public class DisableModuleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return true;
            }

            try
            {
                if (value is RemoteModule)
                {
                    return CheckCanDisableModule(value as RemoteModule);
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return false;
        }

        public static bool CheckCanDisableModule(RemoteModule module)
        {
            if (App.CreationModeEnabled)
            {
                return false;
            }

            foreach (string module_name in PublicConstants.UNDISABABLE_MODULES)
            {
                // Names are lowercased before comparison, so "Kernel" matches "kernel" and returns
                // false; the list entries must therefore stay lowercase.
                if (module.Name.ToLower().Equals(module_name))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
