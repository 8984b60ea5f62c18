/*
 * Holds the data a confirmation dialog lists: each category item has a header and its record
 * items, and each record has a title and details text.
 */
using System.Collections.Generic;
using CalneVio.Common.ViewModel;

namespace CalneVio.DataSync.Organizer.ViewModel
{
    public class ConfirmationDialogCategoryItem : ViewModelBase
    {
        public string Header { get; set; }
        public List<ConfirmationDialogRecordItem> Records { get; set; }
    }

    public class ConfirmationDialogRecordItem : ViewModelBase
    {
        public string Title { get; set; }
        public string Details { get; set; }
    }
}
