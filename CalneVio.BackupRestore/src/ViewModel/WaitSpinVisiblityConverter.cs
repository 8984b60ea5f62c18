/*
 * Maps a bool to Visibility in reverse: false gives Visible, and true, null or any value that is
 * not a bool gives Collapsed. ConvertBack always throws NotSupportedException, so the converter
 * only works on bindings that never write back.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace CalneVio.BackupRestore.ViewModel
{
  public class WaitSpinVisiblityConverter : IValueConverter
  {
    public object Convert( object o, Type type, object parameter, System.Globalization.CultureInfo culture )
    {
      Visibility returnValue = Visibility.Collapsed;
      if ( o != null && o is bool )
      {
        bool enable = (bool)o;
        if( !enable )
        {
          returnValue = Visibility.Visible;
        }
      }
      return returnValue;
    }

    public object ConvertBack( object o, Type type, object parameter, System.Globalization.CultureInfo culture )
    {
      throw new NotSupportedException();
    }
  }
}
