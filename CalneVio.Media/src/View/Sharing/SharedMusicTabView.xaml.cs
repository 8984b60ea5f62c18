/*
 * A music sharing tab. The overload chains to the parameterless constructor to load the XAML, then
 * sets the SharedMusicTabViewModel as DataContext; the parameterless constructor leaves
 * DataContext to be inherited or set later.
 */
using System.Windows;
using System.Windows.Controls;

using CalneVio.Media.ViewModel.Sharing;

namespace CalneVio.Media.View.Sharing
{
    /// <summary>
    /// Interaction logic for SharedMusicTabView.xaml
    /// </summary>
    public partial class SharedMusicTabView : UserControl
    {
        #region Public Constructors

        public SharedMusicTabView()
        {                       
            InitializeComponent();          
        }
       
        public SharedMusicTabView(SharedMusicTabViewModel viewModel)
            : this()
        {                        
            this.DataContext = viewModel;
        }
        #endregion
    }
}
