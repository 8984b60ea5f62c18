/*
 * One-way WPF converter that renders a bool as bold or normal font weight.
 */
namespace CalneVio.DataSync.Organizer.ViewModel
{
    using System;
    using System.Globalization;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;

    public class BoolToFontWeightConverter : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a FontWeight target is accepted; binding to any other property type throws.
            if (targetType != typeof(System.Windows.FontWeight))
            {
                throw new NotSupportedException();
            }

            FontWeight retVal = FontWeights.Normal;

            // Null or non-bool values fall back to Normal instead of throwing.
            if (value is bool)
            {
                // if true, return bold else return normal.
                retVal = (bool)value ? FontWeights.Bold : FontWeights.Normal;
            }

            return retVal;
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way: converting back always throws.
            throw new NotSupportedException();
        }
    }
}
