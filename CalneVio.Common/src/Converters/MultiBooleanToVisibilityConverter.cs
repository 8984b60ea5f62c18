using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace CalneVio.Common.Converters
{
    [ContentProperty("Converters")]
    public class MultiBooleanToVisibilityConverter : IMultiValueConverter
    {
        /// <summary>
        /// Recieves a boolean array which only contains true or false vars, and checks if
        /// at least one var returns true or false. A parameter in form of an InvisibleMode value
        /// sould be passed, which sets the Visibility on false.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter,
                System.Globalization.CultureInfo culture)
        {
            // Relies on BooleanMultiValueConverter for how the booleans combine; true means
            // visible.
            bool invert = (bool)_booleanMultiValueConverter.Convert(values, targetType, parameter, culture);
            if (invert == true)
            {
                return Visibility.Visible;
            }

            // Collapsed unless the parameter is InvisibleMode.Hidden.
            InvisibleMode mode = parameter != null && parameter is InvisibleMode ? (InvisibleMode)parameter : InvisibleMode.Collapsed;
            return mode == InvisibleMode.Hidden ? Visibility.Hidden : Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, 
            System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        readonly BooleanMultiValueConverter _booleanMultiValueConverter = new BooleanMultiValueConverter();

    }
}
