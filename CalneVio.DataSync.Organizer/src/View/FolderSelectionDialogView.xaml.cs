using System.Windows.Controls;
using CalneVio.DataSync.Organizer.ViewModel;

namespace CalneVio.DataSync.Organizer.View
{
    public partial class FolderSelectionDialogView
        : UserControl
    {
        public FolderSelectionDialogView()
        {
            InitializeComponent();
        }

        // Synchs the ViewModel's SelectedFolder with TreeView's current selection
        private void TreeView_SelectedItemChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<object> e)
        {
            // Currently, this is the method to hook onto the Selection Changed event on a Treeview
            // Cast DataContext into a FolderSelectionDialogViewModel
            FolderSelectionDialogViewModel vm = DataContext as FolderSelectionDialogViewModel;
            // The handler can fire before a DataContext is set or with another view model
            // attached, so a failed cast is ignored rather than thrown.
            if (vm == null)
                return;

            // Synch SelectedFolder with TreeView's current selection
            vm.SelectedFolder = (GenericSyncFolderViewModel)treeView.SelectedItem;
        }
    }
}
