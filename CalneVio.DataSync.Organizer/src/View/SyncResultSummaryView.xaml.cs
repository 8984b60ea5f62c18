/*
 * Code-behind for a user control that only initializes the content defined in its XAML.
 */
namespace CalneVio.DataSync.Organizer.View
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for SyncResultSummaryUserControl.xaml
    /// </summary>
    public partial class SyncResultSummaryUserControl : UserControl
    {
        #region Constructors
        public SyncResultSummaryUserControl( )
        {
            this.InitializeComponent();
        }
        #endregion
    }
}
