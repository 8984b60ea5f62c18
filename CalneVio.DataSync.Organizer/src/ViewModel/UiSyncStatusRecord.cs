/*
 * Pairs a sync status record with its row number, counted from 1 within its category by the
 * confirmation dialog's Summary getter; both values can be replaced through setters.
 */
using CalneVio.Common.ViewModel;
using CalneVio.DataSync.PiSynchFacade;


namespace CalneVio.DataSync.Organizer.ViewModel
{
    public class UiSyncStatusRecord 
    {
        SyncStatusRecord _record;
        int _rowNumber;
        public UiSyncStatusRecord(SyncStatusRecord record, int rowNumber)
        {
            this._record = record;
            this._rowNumber = rowNumber;
        }
        public SyncStatusRecord Record
        {
            get { return _record; }
            set { _record = value; }
        }

        public int RowNumber
        {
            get { return _rowNumber; }
            set { _rowNumber = value; }
        }
    }
}
