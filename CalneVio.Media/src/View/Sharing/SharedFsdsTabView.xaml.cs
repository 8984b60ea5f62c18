/*
 * A user control with two constructors. The parameterless one only loads the XAML, and the other
 * chains to it first, then sets the given view model as DataContext so bindings resolve against
 * it.
 */
using System.Windows;
using System.Windows.Controls;

using CalneVio.Common.Diagnostics;
using CalneVio.Media.Controls;
using CalneVio.Media.ViewModel;
using CalneVio.Common.ViewModel;

namespace CalneVio.Media.View.Sharing
{
    /// <summary>
    /// Interaction logic for SharedFsdsTabView.xaml
    /// </summary>
    public partial class SharedFsdsTabView : UserControl
    {
        #region Public Constructors

        public SharedFsdsTabView()
        {
            this.InitializeComponent();
        }

        public SharedFsdsTabView(ViewModelBase viewModel)
            : this()
        {
            this.DataContext = viewModel;
        }

        #endregion
    }
}
