using System;
using System.Globalization;
using System.Windows.Data;
using CalneVio.Services.Device;

namespace CalneVio.Shell.ViewModel.DeviceSwitchWizard
{
    /// <summary>
    /// Converts a device form factor to whether the bound control is enabled.
    /// Only the Convert method is supported.
    /// </summary>
    public class DeviceFormFactorToEnableConverter : IValueConverter
    {
        /// <summary>
        /// Returns false for the default form factor or a value that is not a form factor, otherwise true.
        /// </summary>
        public object Convert( object value, Type targetType, object parameter, CultureInfo culture )
        {
            // A null or boxed value of any other type disables the control.
            if ( value is DeviceFormFactor )
            {
                var formFactor = ( DeviceFormFactor ) value;
                // default(DeviceFormFactor) is the enum's zero value, treated as "no form factor
                // known".
                if ( formFactor == default( DeviceFormFactor ) )
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Not supported; always returns null.
        /// </summary>
        public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture )
        {
            // Returns null instead of throwing, so a write-back from the binding is silently
            // ignored.
            return null;
        }
    }
}
