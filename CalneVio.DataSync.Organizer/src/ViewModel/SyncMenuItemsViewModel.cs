using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CalneVio.DataSync.Organizer.ViewModel
{
    /// <summary>
    /// This is the view model for sync console view.
    /// </summary>
    internal class SyncMenuItemsViewModel
    {
        #region Properties
        /// <summary>
        /// Gets or sets the sync type command
        /// </summary>
        public ICommand SyncByTypeCommand { get; internal set; }

        /// <summary>
        /// Gets the organizer sync log command.
        /// </summary>
        public ICommand OrganizerSyncLogCommand { get; internal set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new SyncMenuItemsViewModel object.
        /// </summary>
        public SyncMenuItemsViewModel()
        {
        }
        #endregion
    }
}
