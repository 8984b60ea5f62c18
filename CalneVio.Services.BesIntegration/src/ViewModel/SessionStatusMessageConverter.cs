/*
 * Maps an IntegrationSessionStatus to a localized message from the Language resources. Only
 * statuses that need explaining get text; the rest get an empty string. Only the forward direction
 * is supported.
 */
using System;
using System.Windows;
using System.Windows.Data;
using CalneVio.Services.BesIntegration.Resources;
using CalneVio.Services.Interfaces.BesIntegration;

namespace CalneVio.Services.BesIntegration.ViewModel
{
    public class SessionStatusMessageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, 
                              System.Globalization.CultureInfo culture)
        {
            // An unboxing cast, so value must be a boxed IntegrationSessionStatus. A null value or
            // any other type throws instead of returning text.
            var status = (IntegrationSessionStatus)value;

            switch (status)
            {
                case IntegrationSessionStatus.NONFUNCTIONAL:
                    return Language.StatusNonFunctional;
                case IntegrationSessionStatus.NotABesUser:
                    return Language.StatusNotABesUser;
                case IntegrationSessionStatus.NotAuthenticating:
                // The two statuses share one message, so the view cannot tell them apart.
                case IntegrationSessionStatus.NotLoggedIn:
                    return Language.StatusNotLoggedIn;
                case IntegrationSessionStatus.Offline:
                    return Language.StatusOffline;
                case IntegrationSessionStatus.SessionUnavailable:
                    return Language.StatusSessionUnavailable;
                case IntegrationSessionStatus.NoEmailSoftware:
                    return Language.StatusNoEnterpriseEmailSoftware;
                case IntegrationSessionStatus.NoProfile:
                    return Language.StatusNoProfile;
                case IntegrationSessionStatus.NoMSEMSProfile:
                    return Language.StatusNoMSEMSProfile;
                case IntegrationSessionStatus.NoOutlook64BitSupport:
                    return Language.No64BitOutlookSupport;
                case IntegrationSessionStatus.DeniedByPolicy:
                    // This status shows the switch-device policy text rather than a message of its
                    // own.
                    return Language.SwitchDeviceDeniedByPolicy;
                case IntegrationSessionStatus.ERROR:
                case IntegrationSessionStatus.NotInitialized:
                case IntegrationSessionStatus.AlreadyActivated:
                case IntegrationSessionStatus.DeviceConflict:
                case IntegrationSessionStatus.AbleToActivate:
                // The listed statuses and any value not named above all give an empty string. For
                // example, DeviceConflict gives "".
                default:
                    // no message
                    return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetTypes, object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            // One-way only; converting a message back to a status throws.
            throw new NotSupportedException();
        }
    }
}
