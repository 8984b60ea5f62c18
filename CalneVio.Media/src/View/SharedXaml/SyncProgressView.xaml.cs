using System.Windows.Controls;

namespace CalneVio.Media.View.SharedXaml
{
    /// <summary>
    /// Interaction logic for SyncProgressView.xaml
    /// </summary>
    public partial class SyncProgressView : UserControl
    {
        public SyncProgressView()
        {
            // Has no code-behind logic. The DataContext comes from whoever hosts this control.
            InitializeComponent();
        }
    }
}
