/*
 * Binds a checked state to an enum value. Convert compares the ToString text of the value and the
 * parameter without regard to case, and returns false when either is null. ConvertBack parses the
 * parameter into targetType only when the box is checked. An unchecked box gives false instead of
 * an enum value.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace CalneVio.BackupRestore.ViewModel
{
    public class EnumMatchToBooleanConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || parameter == null)
            {
                return false;
            }

            var checkValue = value.ToString();
            var targetValue = parameter.ToString();
            return checkValue.Equals(targetValue, StringComparison.InvariantCultureIgnoreCase);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || parameter == null)
            {
                return null;
            }

            var useValue = (bool)value;
            var targetValue = parameter.ToString();
            if (useValue)
            {
                // Enum.Parse is called here without ignoreCase, so the parameter must match a
                // member name in exact case, unlike the case-insensitive comparison in Convert.
                return Enum.Parse(targetType, targetValue);
            }

            return false;
        }

        #endregion
    }
}
