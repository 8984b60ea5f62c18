using System;
using System.Globalization;
using System.Windows.Data;
using Torrora.Common.Utilities;

namespace CalneVio.Documents.Converter
{
    /// <summary>
    /// A converter that returns Navigation button direction
    /// </summary>
    public class NavigationButtonDirectionConverter : IValueConverter
    {
        /// <summary>
        /// This method converts input value based on the parameter's enum value.
        /// </summary>
        /// <param name="value">Input parameter</param>
        /// <param name="targetType">Target Parameter</param>
        /// <param name="parameter">Parameter</param>
        /// <param name="culture">Culture</param>
        /// <returns>The direction of navigation buttons</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A binding with no ConverterParameter yields an empty string instead of an image
            // path.
            if (parameter == null)
            {
                return string.Empty;
            }

            // Any parameter other than BackButton is treated as the forward button.
            var type = (NavigationButtons)parameter;

            if (type == NavigationButtons.BackButton)
            {
                // In right-to-left cultures the arrows are swapped, so the back button points
                // right.
                if (CultureInfo.CurrentCulture.TextInfo.IsRightToLeft)
                {
                    return "../Resources/ArrowRight_24x24.png";
                }

                return "../Resources/ArrowLeft_24x24.png";
            }
            else
            {
                if (CultureInfo.CurrentCulture.TextInfo.IsRightToLeft)
                {
                    return "../Resources/ArrowLeft_24x24.png";
                }

                return "../Resources/ArrowRight_24x24.png";
            }
        }

        /// <summary>
        /// Because the convert() method is not returning an array, this method cannot be called.
        /// </summary>
        /// <param name="value">Value</param>
        /// <param name="targetType">Target Parameter</param>
        /// <param name="parameter">Parameter</param>
        /// <param name="culture">Culture</param>
        /// <returns>Return Value type description</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
