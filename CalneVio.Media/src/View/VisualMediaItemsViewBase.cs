using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Torrora.Application.Logging;

using Torrora.Application.Utilities.Constants;

using CalneVio.Common.Controls;
using CalneVio.Common.Extensions;
using CalneVio.Common.View;
using CalneVio.Media.ViewModel;
using CalneVio.Media.ViewModel.FileSystem;
using CalneVio.Media.ViewModel.VisualMedia;

using Torrora.Media;
using CalneVio.Common;


namespace CalneVio.Media.View
{
    /// <summary>
    /// Base class for visual media items like pictures, albums and video.
    /// This class will take care of optimizing to only load the items that
    /// are currently in view.
    /// </summary>
    public abstract class VisualMediaItemsViewBase : MediaViewBase
    {
        /// <summary>
        /// Filled from DataContext on first read and refreshed when DataContext changes; see the
        /// ViewModel property.
        /// </summary>
        private ItemsFilterableViewModel _viewModel;

        /// <summary>
        /// Create the view base.
        /// </summary>
        protected VisualMediaItemsViewBase()
        {
            // The argument must be the ListBox, because the cast throws for any other type; the
            // key binding set up in OnListBoxLoaded passes it as the command parameter.
            DeleteItemCommand = new CommandBase(delegate(object arg)
                {
                    var vm = ViewModel;
                    var listBox = (ListBox)arg;

                    // Deletion runs only when something is selected; the view model's command then
                    // acts on its own selection, not on the list box's.
                    if (listBox.SelectedItems != null && listBox.SelectedItems.Count > 0 && vm != null)
                    {
                        ICommand deleteItemsCommand = vm.DeleteSelectedItemsCommand;
                        if (deleteItemsCommand != null && deleteItemsCommand.CanExecute(null))
                        {
                            vm.DeleteSelectedItemsCommand.Execute(null);
                        }
                    }
                });
            
            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var oldVm = e.OldValue as ItemsFilterableViewModel;
            var newVm = e.NewValue as ItemsFilterableViewModel;
            _viewModel = newVm;

            if (oldVm != null)
            {
                // The handler is unhooked from the old view model so that it cannot keep raising
                // events into this view.
                oldVm.DragSourceHelper.DragSourceHandler.Attached -= OnDragSourceAttached;
            }

            if (newVm != null)
            {
                newVm.DragSourceHelper.IsDragEnabled = GetIsDragEnabled;
                // The drag source handler is created before Attached is subscribed, because the
                // subscription reads the handler that this call produces.
                newVm.DragSourceHelper.CreateDragSourceHandler();
                
                newVm.DragSourceHelper.DragSourceHandler.Attached += OnDragSourceAttached;
            }
        }        

        /// <summary>
        /// Handle items loading. Load items that are close to the index of either
        /// the FirstIndex or LastIndex.
        /// </summary>
        /// <param name="sender">The object sending this event.</param>
        /// <param name="routedEventArgs">The event.</param>
        protected void OnPanelScrolled(object sender, RoutedEventArgs routedEventArgs)
        {
            var value = DataContext as ItemsFilterableViewModel;
            var eventArgs = routedEventArgs as NewItemsInViewEventArgs;
            var tracksCollection = FindResource("defaultItemsCollection") as CollectionViewSourcePlus;

            if (value != null && eventArgs != null && tracksCollection != null)
            {
                var listCollection = tracksCollection.View as ListCollectionView;
                if (listCollection != null)
                {
                    // An empty list or an inverted or negative range is logged and ignored, so no
                    // items are loaded for that scroll.
                    if (listCollection.Count == 0 || eventArgs.FirstIndex < 0 || eventArgs.LastIndex < 0 || eventArgs.LastIndex < eventArgs.FirstIndex)
                    {
                        LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_ALWAYS_LOG, "[VisualMediaItemsViewBase] OnPanelScrolled - ArgumentOutOfRange");
                        return;
                    }
                    // Add the items that are currently out and should be loaded.
                    var items = new System.Collections.Generic.List<IMediaItem>();
                    // The margin is half the visible span, e.g. FirstIndex 10 and LastIndex 30
                    // give 10.
                    int offSetIndex = (eventArgs.LastIndex - eventArgs.FirstIndex) / 2;
                    
                    // Start the loading around where the user scrolled into view
                    AddToItemsForLoad(listCollection, items, eventArgs.FirstIndex, Math.Min(eventArgs.LastIndex + offSetIndex, listCollection.Count - 1));                 
                    // The visible range plus the margin after it is queued first, clamped to the
                    // last index, so e.g. 10..40 loads before anything above it.
                    if (eventArgs.FirstIndex > 0)
                    {
                        // Walks backwards from just above the view, e.g. 9 down to 0, so the items
                        // nearest the view are queued first.
                        AddToItemsForLoad(listCollection, items, eventArgs.FirstIndex - 1, Math.Max(eventArgs.FirstIndex - offSetIndex, 0));                       
                    }

                    value.Data.LoadItemsInView(items);
                }
            }
        }

        private void AddToItemsForLoad(ListCollectionView listCollection, System.Collections.Generic.IList<IMediaItem> items, int firstIndex, int lastIndex)
        {
            // A descending range is walked downwards, so the order of the items reflects the
            // distance from the view.
            bool incrementInd = lastIndex >= firstIndex;
            
            for (int index = firstIndex; incrementInd ? index <= lastIndex : index >= lastIndex; index = (incrementInd ? index + 1 : index - 1))
            {
                VisualMediaItemViewModel item;
                try
                {
                    // An index that is no longer valid, for instance after the list has shrunk, is
                    // logged and skipped rather than ending the whole load.
                    item = listCollection.GetItemAt(index) as VisualMediaItemViewModel;
                }
                catch ( ArgumentOutOfRangeException )
                {
                    LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_ALWAYS_LOG, string.Format("[VisualMediaItemsViewBase] AddToItemsForLoad - Invalid Index: {0}", index));
                    continue;
                }
                
                // Entries that are not VisualMediaItemViewModel, such as group headers, are
                // skipped.
                if (item != null)
                {
                    items.Add(item.MediaItem);
                }
            }
        }

        /// <summary>
        /// Get the items view model.
        /// </summary>
        protected ItemsFilterableViewModel ViewModel
        {
            get
            {
                // Cached after the first non-null read; a later DataContext change replaces the
                // cached value.
                if (_viewModel == null)
                {
                    _viewModel = DataContext as ItemsFilterableViewModel;
                }
                return _viewModel;
            }
        }

        /// <summary>
        /// a command to delete this item from its parent
        /// </summary>
        public ICommand DeleteItemCommand { get; private set; }
        
        
        /// <summary>
        /// Filter the items of a collection view source with the filter attached to it.
        /// </summary>
        /// <param name="sender">The collection view source.</param>
        /// <param name="e">The filter event.</param>
        protected void CollectionViewSourceFilter(object sender, FilterEventArgs e)
        {
            CollectionViewSource cvs = (CollectionViewSource)sender;
            VisualMediaItemViewModel item = e.Item as VisualMediaItemViewModel;
            IFilter<VisualMediaItemViewModel> filter = cvs.GetValue(CollectionViewSourceExtensions.Refresh) as IFilter<VisualMediaItemViewModel>;

            // With no filter attached to the source, every item is accepted.
            if (filter == null)
            {
                e.Accepted = true;
                return;
            }

            // Items of other types are left at WPF's default acceptance and are not tagged as
            // filtered.
            if (item != null)
            {
                e.Accepted = filter.Apply(item);
                // The result is also stored on the item so that other code can see which items are
                // hidden.
                item.IsFilteredOut = !e.Accepted;
            }
        }

        /// <summary>
        /// Bind the Delete key to the delete command for sources that allow deleting items.
        /// </summary>
        /// <param name="sender">The list box.</param>
        /// <param name="e">The event.</param>
        protected void OnListBoxLoaded(object sender, RoutedEventArgs e)
        {
            // The cast throws if DataContext is not an ItemsFilterableViewModel.
            var vm = (ItemsFilterableViewModel)DataContext;
            // Only removable or device sources bind the Delete key; other sources get no delete
            // shortcut.
            if (vm.Data.MediaSource == MediaSource.USBDrive || vm.Data.MediaSource == MediaSource.DeviceLibrary || vm.Data.MediaSource == MediaSource.DAP)
            {
                var listBox = (ListBox)sender;
                var binding = new KeyBinding(DeleteItemCommand, Key.Delete, ModifierKeys.None);
                binding.CommandParameter = listBox;
                // The binding is added on every Loaded event, so a list box that is loaded again
                // gains another binding.
                listBox.InputBindings.Add(binding);
            }
        }

        /// <summary>
        /// Default implementation for key down on list view.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Toggle selection of the focused item with the SPACE key.
            var listView = sender as ListBox;
            // Space toggles selection only while the keyboard focus is inside the list.
            if (listView != null && listView.IsKeyboardFocusWithin && e.Key == Key.Space)
            {
                var lbi = listView.GetChildren<ListBoxItem>().Where(item => item.IsKeyboardFocused).FirstOrDefault();

                if (lbi != null)
                {
                    // Disabled items never change their selection.
                    if (lbi.IsEnabled)
                    {
                        // Toggle item selection
                        lbi.IsSelected = !lbi.IsSelected;
                    }
                }
            }
        }
    }
}
