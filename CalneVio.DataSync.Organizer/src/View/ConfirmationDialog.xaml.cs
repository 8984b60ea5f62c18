/*
 * A confirmation dialog that reports OK or Cancel to subscribers through CloseEvent and then
 * closes itself. It also passes a list row's UiSyncStatusRecord to DoubleClickedEvent, either when
 * a ListViewItem is double-clicked or when a button inside a row is pressed. For the button case
 * it finds the row by walking up the visual tree. Whenever a tab's visibility changes, it selects
 * the first visible tab.
 */
namespace CalneVio.DataSync.Organizer.View
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    using CalneVio.Common.View;
    using Desktop = CalneVio;
    using CalneVio.DataSync.Organizer.Model;
    using CalneVio.DataSync.Organizer.ViewModel;

    /// <summary>
    /// Interaction logic for ConfirmationDialog.xaml
    /// </summary>
    public partial class ConfirmationDialog : Window
    {
        /// <summary>
        /// Subscribers get the row's content as UiSyncStatusRecord, which is null when the item's
        /// content is some other type.
        /// </summary>
        public delegate void RowDoubleClickedEventHandler(UiSyncStatusRecord row);
        public event RowDoubleClickedEventHandler DoubleClickedEvent;

        #region Members

        /// <summary>
        /// The flag is true when OK is clicked and false when Cancel is clicked.
        /// </summary>
        public delegate void CloseEventHandler(bool ok);
        public event CloseEventHandler CloseEvent;
        #endregion

        #region Constructors
        public ConfirmationDialog( )
        {
            InitializeComponent();

            this.OkayButton.Click += this.CloseButton_Click;
            this.CancelButton.Click += this.CancelButton_Click;
        }
        #endregion

        #region Private Methods
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // The handler runs synchronously on the UI thread, before the window closes.
            if (CloseEvent != null) CloseEvent(true);
            this.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            if (CloseEvent != null) CloseEvent(false);
            this.Close();
        }

        /// <summary>
        /// The native window handle exists once this runs, so the dialog window style is applied
        /// after the base call.
        /// </summary>
        protected override void OnSourceInitialized(System.EventArgs e)
        {
            base.OnSourceInitialized(e);

            WindowHelper.ResetWindow(this, Desktop.Common.View.WinStyle.Dialog);
        }

        /// <summary>
        /// The sender must be a ListViewItem, because the direct cast throws for any other element;
        /// the row is then taken from its Content.
        /// </summary>
        protected void HandleDoubleClick(object sender, MouseButtonEventArgs e)
        {
            UiSyncStatusRecord row = ((ListViewItem)sender).Content as UiSyncStatusRecord;
            if (DoubleClickedEvent != null) DoubleClickedEvent(row);
        }

        /// <summary>
        /// This handles the tunnelling preview event, so the row is passed on before the button
        /// processes the press. The button is expected to sit inside a ListViewItem in the visual
        /// tree.
        /// </summary>
        private void Button_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            ListViewItem listviewItem = null;
            FindParentListItem((sender as Button), ref listviewItem);
            var row = listviewItem.Content as UiSyncStatusRecord;
            if (DoubleClickedEvent != null) DoubleClickedEvent(row);
        }

        /// <summary>
        /// Walks up the tree recursively until it reaches an element whose exact type is
        /// ListViewItem; subclasses don't match. If it reaches the root, where the parent is null,
        /// listviewItem is left unchanged.
        /// </summary>
        private void FindParentListItem(DependencyObject dependencyObj, ref ListViewItem listviewItem)
        {
            if (dependencyObj == null)
            {
                return;
            }

            if (dependencyObj.GetType() == typeof(ListViewItem))
            {
                listviewItem = dependencyObj as ListViewItem;
            }
            else
            {
                DependencyObject parent = VisualTreeHelper.GetParent(dependencyObj);
                FindParentListItem(parent, ref listviewItem);
            }
        }

        /// <summary>
        /// Scans the tab items in order and selects the first visible one, so hiding the selected
        /// tab moves the selection to the earliest visible tab. Items that are not TabItem are
        /// skipped.
        /// </summary>
        private void TabItem_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (ConfirmationTabControl != null && ConfirmationTabControl.Items.Count > 0)
            {
                for (int i = 0; i < ConfirmationTabControl.Items.Count; i++)
                {
                    var item = ConfirmationTabControl.Items[i];
                    var tabItem = item as TabItem;
                    if (tabItem != null)
                    {
                        if (tabItem.Visibility == Visibility.Visible)
                        {
                            ConfirmationTabControl.SelectedItem = tabItem;
                            break;
                        }
                    }
                }
            }
        }
        #endregion
    }
}
