/*
 * One-way WPF converter from a record's pending action to its localized label.
 */
using System;
using System.Windows.Data;

namespace CalneVio.DataSync.Organizer.ViewModel
{
    using PiSynch = CalneVio.DataSync.PiSynchFacade;
    using Resources = CalneVio.DataSync.Organizer.Resources;

    public class RecordPendingActionConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value is unboxed directly: null throws NullReferenceException and a value of
            // another type throws InvalidCastException.
            var record = (PiSynch.SyncStatusRecord.RecordPendingAction)value;

            if (record == PiSynch.SyncStatusRecord.RecordPendingAction.Add)
            {
                return Resources.Language.PendingActionAdd;
            }
            else if (record == PiSynch.SyncStatusRecord.RecordPendingAction.Delete)
            {
                return Resources.Language.PendingActionDelete;
            }
            else if (record == PiSynch.SyncStatusRecord.RecordPendingAction.Modify)
            {
                return Resources.Language.PendingActionModify;
            }
            else if (record == PiSynch.SyncStatusRecord.RecordPendingAction.Unknown)
            {
                // Unknown has its own label, distinct from the empty fallback below.
                return Resources.Language.PendingActionUnknown;
            }

            // Values matching none of the four checked members return an empty string instead of
            // throwing.
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Converting back is not supported.
            throw new NotSupportedException();
        }

        #endregion
    }
}
