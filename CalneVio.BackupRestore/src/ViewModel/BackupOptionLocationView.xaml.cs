/*
 * Code-behind for the backup location control. The constructor builds the XAML content, hands the
 * control to its view model through View, and makes that view model the binding source.
 */
using System.Windows;
using System.Windows.Controls;

using CalneVio.BackupRestore.ViewModel;
using CalneVio.Common;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Device;

namespace CalneVio.BackupRestore.ViewModel
{
    /// <summary>
    /// BackupOptionLocationView.xaml 的交互逻辑
    /// </summary>
    public partial class BackupOptionLocationView : UserControl
    {
        public BackupOptionLocationView(BackupLocationViewModel viewModel)
        {
            InitializeComponent();
            viewModel.View = this;
            this.DataContext = viewModel;
        }
    }
}
