/*
 * Shows an element only when the load found no data. A BackupLoadState of NO_DATA gives Visible,
 * and any other state gives Collapsed. A null value also gives Visible. Unlike
 * BackupLoadConverter, a non-null value is cast without first checking its type. The conversion is
 * one-way.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using CalneVio.Services.Device;

namespace CalneVio.BackupRestore.ViewModel
{
    public class BackupNoDataLoadConverter : IValueConverter
    {
        #region IValueConverter Members
        public object Convert(object o, Type type, object parameter, CultureInfo culture)
        {
            if (o != null)
            {
                BackupLoadState state = (BackupLoadState)o;
                if (state != BackupLoadState.NO_DATA)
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
