using System.Runtime.CompilerServices;
using CalneVio.Common;

namespace CalneVio.AddinSync.ViewModel
{
    /// <summary>
    /// PluginViewModel encapsulates an IPlugin intended for use in MainViewModel.
    /// </summary>
    internal class PluginViewModel
    {
        #region Delegates
        public delegate void SelectionChangedNotify();
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="plugin"></param>
        public PluginViewModel(IPlugin plugin)
        {
            Plugin = plugin;
        }

        /// <summary>
        /// Event triggered on selection changed
        /// </summary>
        public event SelectionChangedNotify SelectionChangedEvent;

        /// <summary>
        /// Gets the plugin.
        /// </summary>
        public IPlugin Plugin { get; private set; }

        /// <summary>
        /// Reads and writes the plugin's enabled flag directly, so checking a row enables the
        /// add-in itself.
        /// </summary>
        public bool IsChecked
        {
            get
            {
                return Plugin.IsEnabled;
            }
            set
            {
                Plugin.IsEnabled = value;
                // Throws if no handler is attached; MainViewModel always subscribes right after
                // creating each instance.
                this.SelectionChangedEvent();
            }
        }

        /// <summary>
        /// Bound as the row's enabled state, so add-ins that cannot be saved are shown but cannot
        /// be toggled.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return Plugin.IsSavable;
            }
        }

        public CommandBase ConfigureCommand { get; set; }

        public CommandBase ShowDetailsCommand { get; set; }
    }
}
