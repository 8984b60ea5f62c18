using System.Windows.Controls;

namespace CalneVio.CertSync.View
{
    /// <summary>
    /// Interaction logic for SyncOptionsView.xaml
    /// </summary>
    public partial class SyncOptionsView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SyncOptionsView"/> class.
        /// </summary>
        public SyncOptionsView()
        {
            // Both labels are named in markup and have no binding or code here, so their text must
            // be set from outside.
            InitializeComponent();
        }

    }
}
