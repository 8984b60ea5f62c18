/*
 * Code-behind for a user control that only initializes its XAML-defined content.
 */
namespace CalneVio.DataSync.Organizer.View
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for LotusNotesSettingView.xaml
    /// </summary>
    public partial class LotusNotesSettingView : UserControl
    {
        #region Constructors
        public LotusNotesSettingView( )
        {
            this.InitializeComponent();
        }
        #endregion
    }
}
