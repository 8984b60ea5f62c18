/*
 * Code-behind for the memory bar control, which only binds the given MemoryBarViewModel as its
 * data context.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using CalneVio.AppManagement.ViewModel;

namespace CalneVio.AppManagement.View
{
    public partial class MemoryBarView : UserControl
    {
        public MemoryBarView(MemoryBarViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
