using CalneVio.Common.ViewModel;
using CalneVio.DataSync.PiSynchFacade;

namespace CalneVio.DataSync.Organizer.ViewModel
{
    /// <summary>The records the last sync skipped, per category, for the sync result summary.</summary>
    internal class SyncResultsPageViewModel : ViewModelBase
    {
        internal SyncResultsPageViewModel(SynchResultsSummary results)
        {
            Results = results;
        }

        public SynchResultsSummary Results { get; private set; }
    }
}
