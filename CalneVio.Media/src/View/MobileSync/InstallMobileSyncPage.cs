/*
 * A WPF page with no behaviour of its own: its content and layout come from its XAML markup, which
 * is loaded when it is constructed.
 */
namespace CalneVio.Media.View.MobileSync {
    using System.Windows.Controls;
    
    
    /// <summary>
    /// InstallMobileSyncPage
    /// </summary>
    public partial class InstallMobileSyncPage : Page {
        /// <summary>
        /// InstallMobileSyncPage Constructor
        /// </summary>
        public InstallMobileSyncPage() {
            this.InitializeComponent();
        }
    }
}
