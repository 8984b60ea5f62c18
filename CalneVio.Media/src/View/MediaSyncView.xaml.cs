namespace CalneVio.Media.View
{
    using System.Windows.Controls;

    using Common;
    using Torrora.Media;
    using ViewModel;
    
    /// <summary>
    /// <see cref="MediaSyncView"/> is the view that is the Sync Screen, previously the ListViewer for Sync 
    /// </summary>
    public partial class MediaSyncView : UserControl
    {
        /// <summary>
        /// The DataContext is set before InitializeComponent, so bindings resolve against the view
        /// model while the XAML loads.
        /// </summary>
        public MediaSyncView(MediaSyncViewModel mediaSyncViewModel)
        {
            DataContext = mediaSyncViewModel;
            InitializeComponent();
        }
    }
}
