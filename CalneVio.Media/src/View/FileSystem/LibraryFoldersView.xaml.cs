/*
 * Code-behind for a library folders view that lets the Space key toggle the check state of the
 * selected folder entries.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

using Torrora.Media;

using CalneVio.Media.ViewModel;
using CalneVio.Common;
using CalneVio.Media.ViewModel.FileSystem;

using Torrora.Application.Logging;

namespace CalneVio.Media.View.FileSystem
{
    /// <summary>
    /// Interaction logic for LibraryFoldersView.xaml
    /// </summary>
    public partial class LibraryFoldersView : UserControl
    {
        #region CTOR

        public LibraryFoldersView()
        {
            InitializeComponent();
        }

		#endregion

        /// <summary>
        /// Only the Space key on a ListBox is handled. Any other key or sender returns early, so
        /// normal key handling goes ahead.
        /// </summary>
        private void OnPreviewKeyDown(object sender, KeyEventArgs args)
        {
            var listMultiselectKeyup = sender as ListBox;
            if (listMultiselectKeyup == null || args.Key != Key.Space)
            {
                return;
            }

            // Each selected item must be an FsdsListViewModel or the cast throws. Disabled entries
            // are skipped, and each enabled one flips Checked before its ListCheckChangedCommand
            // runs.
            foreach (FsdsListViewModel listViewModel in listMultiselectKeyup.SelectedItems)
            {
                if (listViewModel.IsEnabled)
                {
                    listViewModel.Checked = !listViewModel.Checked;
                    listViewModel.ListCheckChangedCommand.Execute(listViewModel);
                }
            }
        }
    }
}
