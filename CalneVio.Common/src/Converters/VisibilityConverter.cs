/*
 * Converts a boolean, or several Visibility values, into a Visibility. The parameter chooses
 * between Hidden and Collapsed for a single value, or between all and any for several.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Linq;

namespace CalneVio.Common.Converters
{
   public class VisibilityConverter : IValueConverter, IMultiValueConverter
   {

      #region IValueConverter Members

      public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
      {
        // Unboxing throws for null or a non-bool value; true is always Visible.
        var boolValue = (bool)value;
        if (boolValue)
          return Visibility.Visible;

        // Without an InvisibleMode parameter, false collapses the element.
        var mode = (parameter != null && parameter is InvisibleMode) ? (InvisibleMode)parameter : InvisibleMode.Collapsed;

        return mode == InvisibleMode.Hidden ? Visibility.Hidden : Visibility.Collapsed;
      }

      public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
      {
        var mode = MultiInvisibleMode.All;

        if (parameter != null && parameter is MultiInvisibleMode)
        {
          mode = (MultiInvisibleMode)parameter;
        }

        bool visible;

        switch (mode)
        {
          case MultiInvisibleMode.Any:
            // UnsetValue never counts as visible; with an empty array All gives true and Any
            // false.
            visible = values.Any(value => (value != DependencyProperty.UnsetValue && ((Visibility)value) == Visibility.Visible));
            break;

          default:
            visible = values.All(value => (value != DependencyProperty.UnsetValue && ((Visibility)value) == Visibility.Visible));
            break;
        }

        if (visible)
          return Visibility.Visible;

        // Example: {Visible, Hidden} in All mode is not visible and holds nothing collapsed or
        // unset, so the result is Hidden; {Visible, Collapsed} gives Collapsed.
        var containsHiddenOrNotSet = values.Any(value => value == DependencyProperty.UnsetValue || ((Visibility)value) == Visibility.Collapsed);

        return containsHiddenOrNotSet ? Visibility.Collapsed : Visibility.Hidden;
      }

      public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
      {
        var visibility = (Visibility) value;
        // Hidden and Collapsed both map back to false.
        return (visibility == Visibility.Visible);
      }

      public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
      {
        throw new NotSupportedException();
      }

      #endregion
   }
}
