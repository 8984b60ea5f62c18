/*
 * Code-behind for a user control that only initializes the content defined in its XAML.
 */
namespace CalneVio.DataSync.Organizer.View
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for LotusMemoPadTasksSettingsView.xaml
    /// </summary>
    public partial class LotusMemoPadTasksSettingsView : UserControl
    {
        #region Constructors
        public LotusMemoPadTasksSettingsView( )
        {
            this.InitializeComponent();
        }
        #endregion
    }
}
