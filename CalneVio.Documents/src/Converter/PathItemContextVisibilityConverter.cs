using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using CalneVio.Documents.Utility;

namespace CalneVio.Documents.Converter
{
    /// <summary>
    /// Hides the context menu for drive roots so that file actions are not offered on a drive.
    /// </summary>
    public class PathItemContextVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// This method converts input value based on the Path type.
        /// </summary>
        /// <param name="value">Input parameter</param>
        /// <param name="targetType">Target Parameter</param>
        /// <param name="parameter">Parameter</param>
        /// <param name="culture">Culture</param>
        /// <returns>The visibility of the context menu provider</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var item = value as UIPathItem;
            if (item != null)
            {
                switch (item.PathTypeSortDescription)
                {
                    case UIPathType.ExternalDrive:
                    case UIPathType.InternalDrive:
                        return Visibility.Collapsed;
                    default:
                        return Visibility.Visible;
                }
            }
            // A value that is not a UIPathItem yields null, not a Visibility value.
            return null;
        }

        /// <summary>
        /// Because the convert() method is not returning an array, this method cannot be called.
        /// </summary>
        /// <param name="value">Value</param>
        /// <param name="targetType">Target Parameter</param>
        /// <param name="parameter">Parameter</param>
        /// <param name="culture">Culture</param>
        /// <returns>Return Value</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
