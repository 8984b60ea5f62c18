/*
 * Hides status output for AbleToActivate and NotInitialized and shows it for every other status.
 */
using System;
using System.Windows;
using System.Windows.Data;
using CalneVio.Services.Interfaces.BesIntegration;

namespace CalneVio.Services.BesIntegration.ViewModel
{
    public class SessionStatusVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, 
                              System.Globalization.CultureInfo culture)
        {
            // hide the icon or message for the NOT_INITIALIZED/ABLE_TO_ACTIVATE
            var status = (IntegrationSessionStatus) value;
            // The same unboxing cast as the message converter, so a null or non-enum value throws
            // here too.
            if(status == IntegrationSessionStatus.AbleToActivate || 
               status == IntegrationSessionStatus.NotInitialized)
                return Visibility.Collapsed;
            
            // Every other status stays visible, including ERROR and DeviceConflict.
            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetTypes, object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            // One-way only; converting a Visibility back to a status throws.
            throw new NotSupportedException();
        }
    }
}
