/*
 * Converts a boolean to Visible or Hidden, and back.
 */
namespace CalneVio.AddinSync.ViewModel
{
   using System;
   using System.Windows;
   using System.Windows.Data;
   using System.Globalization;

   public class VisibilityConverter : IValueConverter
   {
      public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
      {
         var isVisible = (bool)value;
         // Hidden rather than Collapsed, so the element still takes up its layout space when
         // false. The cast throws if the value is not a bool.
         return isVisible ? Visibility.Visible : Visibility.Hidden;
      }

      public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
      {
         var visib = (Visibility)value;
         // Both Hidden and Collapsed convert back to false.
         return (visib == Visibility.Visible);
      }
   }  
}
