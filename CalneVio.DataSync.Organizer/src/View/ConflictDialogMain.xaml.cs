/*
 * A conflict dialog bound to a ConflictsDialogMainViewModel. When OK or Cancel is clicked, it
 * raises CloseEvent with true or false and then closes itself.
 */
namespace CalneVio.DataSync.Organizer.View
{
    using System.Windows;
    using CalneVio.Common.View;
    using Desktop = CalneVio;
    using CalneVio.DataSync.Organizer.ViewModel;

    /// <summary>
    /// Interaction logic for ConflictDialogMain.xaml
    /// </summary>
    public partial class ConflictDialogMain : Window
    {
        #region Members

        /// <summary>
        /// The flag is true for OK and false for Cancel.
        /// </summary>
        public delegate void CloseEventHandler(bool ok);
        public event CloseEventHandler CloseEvent;
        public delegate void RowDoubleClickedEventHandler(string rowId);
        #endregion

        #region Constructors
        public ConflictDialogMain(ConflictsDialogMainViewModel context)
        {
            InitializeComponent();
            this.DataContext = context;
            this.OkayButton.Click += this.CloseButton_Click;
            this.CancelButton.Click += this.CancelButton_Click;
        }
        #endregion

        #region Private Methods

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // The event is raised without a null check, so a handler must be attached to
            // CloseEvent before either button can be clicked.
            CloseEvent(true);
            this.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            CloseEvent(false);
            this.Close();
        }

        /// <summary>
        /// The dialog window style is applied once the window handle exists, after the base call.
        /// </summary>
        protected override void OnSourceInitialized(System.EventArgs e)
        {
            base.OnSourceInitialized(e);

            WindowHelper.ResetWindow(this, Desktop.Common.View.WinStyle.Dialog);
        }
        #endregion
    }
}
