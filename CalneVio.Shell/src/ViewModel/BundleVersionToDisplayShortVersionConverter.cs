/*
 * Converts a bundle version string from a WPF binding into its short display form through
 * Utilities.GetDisplayShortVersion; conversion only goes one way.
 */
using System;
using System.Windows.Data;

using CalneVio.Services.Device;

namespace CalneVio.Shell.ViewModel
{
    public class BundleVersionToDisplayShortVersionConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string bundleVersion = value as String;
            // A null value or one that is not a string yields an empty string, and the formatter
            // is not called.
            if (bundleVersion == null) return "";

            return Utilities.GetDisplayShortVersion(bundleVersion, "");
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
