using System;
using System.Linq;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;

using CalneVio.Services.Device;

namespace CalneVio.Common.Converters
{
    /// <summary>
    /// Converter to get corresponding WPF image from the form factor of a device.
    /// The form factor is an enum type in the CalneVio.Services.Device namespace.
    /// </summary>
    public class DeviceFormFactorToImageSourceConverter : IValueConverter, IMultiValueConverter
    {
        #region IValueConverter interface methods
        /// <summary>
        /// Gets WPF image from the form factor of a device
        /// </summary>
        /// <param name="value">An input parameter of object type passed from Binding.</param>
        /// <param name="targetType">Target type.</param>
        /// <param name="parameter">An input parameter of object type passed from Binding.</param>
        /// <param name="culture">The CultureInfo object that represent current culture settings.</param>
        /// <returns>The WPF image from the form factor of a device.</returns>
        public object Convert(
            object value, 
            Type targetType, 
            object parameter, 
            CultureInfo culture)
        {
            // A single bound value is wrapped in a one-element array, so it takes the multi-value
            // path and always gets the light image.
            return this.Convert(new object[] { value }, targetType, parameter, culture);
        }

        /// <summary>
        /// Gets WPF image from the form factor of a device
        /// </summary>
        /// <param name="values">Input parameters of type object array passed from Binding.</param>
        /// <param name="targetType">Target type.</param>
        /// <param name="parameter">An input parameter of object type passed from Binding.</param>
        /// <param name="culture">The CultureInfo object that represent current culture settings.</param>
        /// <returns>The WPF image from the form factor of a device.</returns>
        public object Convert(
            object[] values, 
            Type targetType, 
            object parameter, 
            CultureInfo culture)
        {
            // GallaVia is the fallback when no value is a DeviceFormFactor, including a null or
            // empty array, so the converter always returns an image.
            DeviceFormFactor formFactor = DeviceFormFactor.GallaVia;
            bool isHostScreenThemeDark = false;
            if(values != null && values.Length > 0)
            {
                // The form factor is the first DeviceFormFactor found at any position, not
                // necessarily values[0], so a multi-binding may list it in any slot.
                object foundFormFactor = values.FirstOrDefault(value => value != null && value is DeviceFormFactor);
                if(foundFormFactor != null)
                {
                    formFactor = (DeviceFormFactor)foundFormFactor;
                }
            }

            // Only a binding with exactly three values applies the dark variant; a single value or
            // any other count always gets the light image, whatever the extra values hold.
            if(values != null && values.Length == 3)
            {
                bool isSimulatorScreenThemeDark = false;
                // Slot 1 is the theme flag and slot 2 the simulator flag; a null or non-bool value
                // in either slot counts as false instead of throwing.
                if(values[1] != null && values[1] is bool)
                {
                    isSimulatorScreenThemeDark = (bool)values[1];
                }

                bool isSimulator = false;
                if(values[2] != null && values[2] is bool)
                {
                    isSimulator = (bool)values[2];
                }

                // Either flag alone selects the dark image: a simulator is always dark, and a real
                // device is dark only when the theme flag is set.
                if(isSimulator)
                {
                    isHostScreenThemeDark = true;
                }
                else if(isSimulatorScreenThemeDark)
                {
                    isHostScreenThemeDark = true;
                }
            }
            
            string imageUrl;
            switch(formFactor)
            {
            case DeviceFormFactor.GallaVia:
                imageUrl = isHostScreenThemeDark ? @"/CalneVio.Common;Component/Resources/cs_bb_generic_162_dk.png": @"/CalneVio.Common;Component/Resources/cs_bb_generic_162.png";
                break;
            case DeviceFormFactor.Playbook:
                imageUrl = isHostScreenThemeDark ? @"/CalneVio.Common;Component/Resources/cs_pb_generic_162_dk.png": @"/CalneVio.Common;Component/Resources/cs_pb_generic_162.png";
                break;
            // Any other form factor reuses the GallaVia images, so a new enum member shows the
            // generic phone picture until it gets its own case.
            default:
                imageUrl = isHostScreenThemeDark ? @"/CalneVio.Common;Component/Resources/cs_bb_generic_162_dk.png" : @"/CalneVio.Common;Component/Resources/cs_bb_generic_162.png";
                break;
            }

            // The URI is relative to the application, and the pack-style path names the
            // CalneVio.Common assembly, so the images must stay embedded as resources
            // there. A new BitmapImage is created on every call.
            return new BitmapImage(new Uri(@imageUrl, UriKind.Relative));
        }

        /// <summary>
        /// Not supported method.
        /// </summary>
        /// <param name="value">An input parameter of object type passed from Binding.</param>
        /// <param name="targetType">Target type.</param>
        /// <param name="parameter">An input parameter of object type passed from Binding.</param>
        /// <param name="culture">The CultureInfo object that represent current culture settings.</param>
        /// <returns>Nothing.</returns>
        public object ConvertBack(
            object value, 
            Type targetType,
            object parameter, 
            CultureInfo culture)
        {
            // Images are one-way, so converting back always throws.
            throw new NotSupportedException("ConvertBack() method of DeviceFormFactorToImageSourceConverter is not supported.");
        }

        /// <summary>
        /// Not supported method.
        /// </summary>
        /// <param name="value">An input parameter of object type passed from Binding.</param>
        /// <param name="targetTypes">Target types.</param>
        /// <param name="parameter">An input parameter of object type passed from Binding.</param>
        /// <param name="culture">The CultureInfo object that represent current culture settings.</param>
        /// <returns>Nothing.</returns>
        public object[] ConvertBack(
            object value,
            Type[] targetTypes,
            object parameter,
            CultureInfo culture)
        {
            // Always throws, as the single-value ConvertBack does.
            throw new NotSupportedException("ConvertBack() method of DeviceFormFactorToImageSourceConverter is not supported.");
        }
        #endregion
    }
}
