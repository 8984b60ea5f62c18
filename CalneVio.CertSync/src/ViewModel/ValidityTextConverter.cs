using System;
using System.Globalization;
using System.Windows.Data;
using CalneVio.CertSync.Model;
using CalneVio.CertSync.Resources;
using CalneVio.Common;
using System.Windows;

namespace CalneVio.CertSync.ViewModel
{
    /// <summary>
    /// Converts from certificate status values to customized status strings
    /// </summary>
    public class ValidityTextConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Converts certificate status input value to customized status text
        /// </summary>
        /// <param name="value">Input value, which should be a <see cref="CertificateOverallStatus"/> enum value</param>
        /// <param name="targetType">Target type conversion (ignored)</param>
        /// <param name="parameter">Additional binding parameters (ignored)</param>
        /// <param name="culture">The culture being used (ignored)</param>
        /// <returns>Customized text: Good, Bad, Unknown or empty for certificate validity</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast throws InvalidCastException for null or any value that is not a boxed
            // CertificateOverallStatus, so the binding source must always supply the enum.
            CertificateOverallStatus enumValue = (CertificateOverallStatus)value;
            switch (enumValue)
            {
                // Each status maps to its own localized string; NO_STATUS yields an empty string
                // so the cell shows nothing rather than a word.
                case CertificateOverallStatus.STATUS_BAD:
                    return Language.Bad;
                case CertificateOverallStatus.STATUS_GOOD:
                    return Language.Good;
                case CertificateOverallStatus.STATUS_UNKNOWN:
                    return Language.Unknown;
                case CertificateOverallStatus.NO_STATUS:
                    return string.Empty;


            }
            // Reached only for enum values with no case above, including undefined integers cast
            // to the enum; these read as Unknown rather than blank.
            return Language.Unknown;
        }

        /// <summary>
        /// Not implemented. Used for 2-way bindings only
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way binding only; a TwoWay or OneWayToSource binding on this converter throws
            // here.
            throw new NotImplementedException();
        }

        #endregion
    }


    /// <summary>
    /// Converts from certificate status values to appropriate icons for certificates
    /// </summary>
    public class ValidityImageConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Converts input value to appropriate certificate icon
        /// </summary>
        /// <param name="value">Input value, which should be a <see cref="CertificateOverallStatus"/> enum value</param>
        /// <param name="targetType">Target type conversion (ignored)</param>
        /// <param name="parameter">Additional binding parameters (ignored)</param>
        /// <param name="culture">The culture being used (ignored)</param>
        /// <returns> An approprate icon URI (expired icon unless the status is good) </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string relativePackPath = string.Empty;
            // Same cast rule as the text converter: a null or non-enum value throws before any
            // icon is chosen.
            CertificateOverallStatus enumValue = (CertificateOverallStatus)value;
            switch (enumValue)
            {
                // Only STATUS_GOOD gets the valid icon; bad, unknown, NO_STATUS and undefined
                // values all share the expired icon.
                case CertificateOverallStatus.STATUS_BAD:
                    relativePackPath = "/CalneVio.CertSync;component/Resources/CertificateExpired_16x16.png";
                    break;
                case CertificateOverallStatus.STATUS_UNKNOWN:
                    relativePackPath = "/CalneVio.CertSync;component/Resources/CertificateExpired_16x16.png";
                    break;
                case CertificateOverallStatus.STATUS_GOOD:
                    relativePackPath = "/CalneVio.CertSync;component/Resources/CertificateValid_16x16.png";
                    break;
                default:
                    relativePackPath = "/CalneVio.CertSync;component/Resources/CertificateExpired_16x16.png";
                    break;
            }



            try
            {

                // A relative pack path, resolved by WPF against the application, so the assembly
                // name in the path must match the resource assembly.
                return new Uri(relativePackPath, UriKind.Relative);

            }
            catch (Exception ex)
            {

                LogService.Logger.Error("RelativePackPathToURI: Could not convert relative pack path to URI ", ex);
            }
            // UnsetValue makes the binding fall back to the target's default or FallbackValue
            // instead of receiving null.
            return DependencyProperty.UnsetValue;
        }

        /// <summary>
        /// Not implemented. 
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
