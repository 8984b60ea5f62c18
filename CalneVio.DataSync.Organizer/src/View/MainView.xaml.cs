/*
 * Code-behind for a user control that only loads its XAML content and has no logic of its own.
 */
using System.Windows.Controls;

namespace CalneVio.DataSync.Organizer.View
{
    /// <summary>
    /// Interaction logic for MainView.xaml
    /// </summary>
    public partial class MainView : UserControl
    {
        #region Constructors
        public MainView()
        {
            this.InitializeComponent();
        }
        #endregion
    }
}
