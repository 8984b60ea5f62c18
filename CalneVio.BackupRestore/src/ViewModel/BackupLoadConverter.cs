/*
 * Maps a BackupLoadState to a visibility: Visible while the state is LOADING, and Collapsed for
 * any other state. A null value, or a value that is not a BackupLoadState, also gives Visible. The
 * conversion is one-way, and ConvertBack throws NotSupportedException.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using CalneVio.Services.Device;

namespace CalneVio.BackupRestore.ViewModel
{
    public class BackupLoadConverter : IValueConverter
    {
        #region IValueConverter Members
        public object Convert(object o, Type type, object parameter, CultureInfo culture)
        {
            if (o != null && o is BackupLoadState)
            {
                BackupLoadState state = (BackupLoadState) o;
                if (state != BackupLoadState.LOADING)
                {
                    return Visibility.Collapsed;
                }
            }
            return Visibility.Visible;
        }

        public object ConvertBack(object o, Type type, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion IValueConverter Members
    }
}
