using CalneVio.Common.ViewModel;
using CalneVio.Common;

namespace CalneVio.Media.ViewModel.Settings
{
    /// <summary>
    /// VM class for the desktop actions settings tab.
    /// </summary>
    public class DesktopActionsViewModel : ViewModelBase
    {
        /// <summary>
        /// Reset sync relationships command.
        /// </summary>
        public CommandBase ResetSyncRelationshipsCommand { get; set; }

        /// <summary>
        /// Initialize a new instance of type DesktopActionsViewModel.
        /// </summary>
        /// <param name="resetSyncRelationshipsCommand">Reset sync relationships command.</param>
        public DesktopActionsViewModel(CommandBase resetSyncRelationshipsCommand)
        {
            // The command is stored as given, with no null check, so a null argument leaves the
            // tab with no reset action to bind to. The setter is public, so callers may replace it
            // after construction.
            ResetSyncRelationshipsCommand = resetSyncRelationshipsCommand;
        }
    }
}
