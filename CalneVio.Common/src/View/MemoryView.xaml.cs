using System.Windows.Controls;

namespace CalneVio.Common.View
{
    /// <summary>
    /// Interaction logic for MemoryView.xaml
    /// </summary>
    public partial class MemoryView : UserControl
    {
        /// <summary>
        /// Layout, including the memory range bar, is defined in XAML.
        /// </summary>
        public MemoryView()
        {
            InitializeComponent();
        }
    }
}
