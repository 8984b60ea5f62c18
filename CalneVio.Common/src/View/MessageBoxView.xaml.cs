/*
 * Inherits its button click and load handlers from MessageBoxViewBase, so its own code only loads
 * the XAML.
 */
using System.Windows;
using System.Windows.Controls;
using CalneVio.Common.ViewModel;

namespace CalneVio.Common.View
{
    /// <summary>
    /// Interaction logic for MessageBoxView.xaml
    /// </summary>
    public partial class MessageBoxView : MessageBoxViewBase
    {
        public MessageBoxView()
        {
            InitializeComponent();
        }
    }
}
