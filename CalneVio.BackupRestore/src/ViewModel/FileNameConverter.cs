/*
 * Shortens file names for display by cutting a trailing ".ipd" or ".bbb", four characters, so
 * "data.ipd" becomes "data". Any other string, including "data.IPD", is returned unchanged.
 * ConvertBack returns its input as given and does not add the extension back.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;

namespace CalneVio.BackupRestore.ViewModel {
  [ValueConversion(typeof(String), typeof(String))]
  class FileNameConverter : IValueConverter {
    public object Convert( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture ) {

      string input = (string)value;

      if(input.EndsWith( ".ipd" ) || input.EndsWith( ".bbb" ))
      {
        return input.Remove( input.Length - 4 );
      }
      else
      {
        return input;
      }
    }

    public object ConvertBack( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture ) {

      string input = (string)value;

      return input;
    }
  }
}
