/*
 * Code-behind for a user control that only loads its XAML content and has no logic of its own.
 */
namespace CalneVio.DataSync.Organizer.View
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for FilterSettingView.xaml
    /// </summary>
    public partial class FilterSettingView : UserControl
    {
        #region Constructors
        public FilterSettingView()
        {
            InitializeComponent();
        }
        #endregion
    }
}
