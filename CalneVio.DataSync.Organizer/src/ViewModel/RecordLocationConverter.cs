/*
 * One-way WPF converter that labels a record's location as computer or device.
 */
using System;
using System.Windows.Data;

namespace CalneVio.DataSync.Organizer.ViewModel
{
    using PiSynch = CalneVio.DataSync.PiSynchFacade;
    using Resources = CalneVio.DataSync.Organizer.Resources;

    public class RecordLocationConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value is unboxed directly: null throws NullReferenceException and a value of
            // another type throws InvalidCastException.
            var record = (PiSynch.SyncStatusRecord.RecordLocation)value;

            if (record == PiSynch.SyncStatusRecord.RecordLocation.Desktop)
            {
                // The Desktop location uses the RecordLocationComputer label.
                return Resources.Language.RecordLocationComputer;
            }
            else if (record == PiSynch.SyncStatusRecord.RecordLocation.Device)
            {
                return Resources.Language.RecordLocationDevice;
            }

            // Any other location value yields an empty string rather than an exception.
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
