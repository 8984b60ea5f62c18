/*
 * Code-behind for the secondary navigation tree, where items can be dragged from and dropped onto
 * the collection list view model. Mouse-down over a visual media or music track list item turns on
 * a drag flag that the drag source reads through a delegate; mouse-up turns it off. Right-click
 * and the Apps key record the tree node that the context menu acts on. A template selector gives
 * every item the same hierarchical template.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CalneVio.Common.View;
using CalneVio.Media.Commands;
using CalneVio.Media.ViewModel;
using CalneVio.Media.ViewModel.Music;
using CalneVio.Media.ViewModel.Sharing;
using CalneVio.Media.ViewModel.VisualMedia;
using Torrora.Media;
using Torrora.Media.Music;

namespace CalneVio.Media.View
{
    public class SecondaryNavigationDataTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Returns the "basicTemplate" resource for every item; the item is not inspected, and a
        /// resource that is not a HierarchicalDataTemplate yields null.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var element = container as FrameworkElement;
            if (element != null)
            {
                return element.FindResource("basicTemplate") as HierarchicalDataTemplate;
            }
            return null;
        } 
    }

    /// <summary>
    /// Interaction logic for SecondaryNavigationView.xaml
    /// </summary>
    public partial class SecondaryNavigationView : ViewBase
    {
        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="navigationViewModel"></param>
        public SecondaryNavigationView(SecondaryNavigationViewModel navigationViewModel)
        {
            DataContext = navigationViewModel;

            // Called before InitializeComponent, so the drag and drop handlers exist before the
            // tree is built.
            InitializeDragAndDrop(DataContext as SecondaryNavigationViewModel);

            InitializeComponent();
        }

        // flag for tracking whether mouse has clicked item that is dragable
        private bool IsDragEnabled { get; set; }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Passed to the drag source helper as a delegate, so the flag is read at the moment a drag
        /// starts.
        /// </summary>
        private bool GetIsDragEnabled()
        {
            return IsDragEnabled;
        }

        private void InitializeDragAndDrop(SecondaryNavigationViewModel newModel)
        {
            var listViewModel = newModel.CollectionListViewModel;

            // The lambda reads SupportsDrop each time drop effects are asked for: Copy when drops
            // are supported, None otherwise.
            listViewModel.DropEffects = () => listViewModel.SupportsDrop ? DragDropEffects.Copy : DragDropEffects.None;
            listViewModel.DragSourceHelper.IsDragEnabled = GetIsDragEnabled;
            // The handlers are created only after DropEffects and IsDragEnabled are assigned.
            listViewModel.CreateDragDropHandlers();
            listViewModel.DragSourceHelper.CreateDragSourceHandler();
        }

        private void OnPreviewMouseUp(object sender, MouseEventArgs args)
        {
            IsDragEnabled = false;
        }

        /// <summary>
        /// Preview events tunnel before the tree handles the click, so the flag is set before any
        /// drag begins. Only clicks whose source's DataContext is a visual media or music track
        /// list item allow dragging.
        /// </summary>
        private void OnPreviewMouseDown(object sender, MouseEventArgs args)
        {
            var element = args.OriginalSource as FrameworkElement;

            var visualMediaItemViewModel = element != null ? element.DataContext as MediaListItemViewModel<IVisualMediaItem, 
                VisualMediaItemViewModel> : null;

            var musicTrackViewModel = element != null ? element.DataContext as MediaListItemViewModel<IMusicTrack,
                MusicTrackViewModel> : null;

            //if a visualmediaitemviewmodel or musictrackviewmodel is clicked on set the drag enabled flag
            IsDragEnabled = visualMediaItemViewModel != null ||
                            musicTrackViewModel != null;
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs args)
        {
        }

        /// <summary>
        /// Right-clicking, or the Apps key below, records the item's DataContext as the node for
        /// the context menu.
        /// </summary>
        private void OnTreeViewItemPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            SetNodeAssociatedWithContextMenu(sender);
        }

        private void OnTreeViewItemKeyUp(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Apps)
            {
                SetNodeAssociatedWithContextMenu(sender);
            }
        }

        /// <summary>
        /// Scrolls an item into view only when it becomes selected, not when it is deselected.
        /// </summary>
        private void OnTreeViewSelectedItemChanged(object sender, RoutedEventArgs e)
        {
            //when an item becomes selected ensure it is visible to the user
            var treeViewItem = sender as TreeViewItem;
            if (treeViewItem != null && treeViewItem.IsSelected)
            {
                treeViewItem.BringIntoView();
            }
        }

        private void SetNodeAssociatedWithContextMenu(object sender)
        {
            var viewModel = DataContext as SecondaryNavigationViewModel;
            if(viewModel != null)
            {
                var listViewModel = viewModel.CollectionListViewModel;
                listViewModel.LastRightClickedNode = ((TreeViewItem) sender).DataContext;
            }
        }
        #endregion
    }
}
