/*
 * Converts an IDevice into a summary header. An attached device gives its friendly name; otherwise
 * the name is placed into the Language.Connect format. Conversion only goes one way.
 */
using System;
using System.Windows.Data;

using CalneVio.Services.Device;

using CalneVio.Shell.Resources;

namespace CalneVio.Shell.ViewModel
{
    public class SummaryHeaderConverter : IValueConverter
    {

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            IDevice device = value as IDevice;
            // Anything that is not a device, including null, gives an empty header.
            if (device == null)
            {
                return "";
            }
            return device.IsAttached ? device.FriendlyName : string.Format(Language.Connect, device.FriendlyName);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
