/*
 * Maps module names to localized captions for display. The converter lowercases string values and
 * passes them to GetModuleCaption, which looks each known name up in the Strings resources.
 * Unknown names come back lowercased, non-string values pass through unchanged, and converting
 * back returns the value as given.
 */
using Localizer.Properties;
using System;
using System.Globalization;
using System.Windows.Data;

namespace EvreRix.Helpers.View
{
    class ModulesLocalizationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                // A null value yields the boolean true rather than a caption string.
                return true;
            }

            try
            {
                if (value is string)
                {
                    return GetModuleCaption(value.ToString().ToLower());
                }
            }
            catch (Exception)
            {
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        public static string GetModuleCaption(string moduleName)
        {
            if (moduleName == null)
            {
                return "";
            }

            moduleName = moduleName.ToLower();
            // Cases are lowercase and the input is lowercased first, so "Kernel" and "KERNEL" both
            // give Strings.LabelModuleKernel; a new module needs a lowercase case here and a
            // matching resource entry.
            switch (moduleName)
            {
                case "kernel":
                    return Strings.LabelModuleKernel;
                case "author":
                    return Strings.LabelModuleAuthor;
                case "projects":
                    return Strings.LabelModuleProjects;
                case "postprocessors":
                    return Strings.LabelModulePostprocessors;
                case "addins":
                    return Strings.LabelModuleAddins;
                case "models":
                    return Strings.LabelModuleModels;
                case "help":
                    return Strings.LabelModuleHelp;
                case "localization":
                    return Strings.LabelModuleLocalization;
                case "oemdrivers":
                    return Strings.LabelModuleOEMDrivers;
                case "machines":
                    return Strings.LabelModuleMachines;
                case "kerneldeps":
                    return Strings.LabelModuleKernelDeps;
                default:
                    // An unmatched name such as "Foo" is returned as "foo", already lowercased.
                    return moduleName;
            }
        }
    }
}
