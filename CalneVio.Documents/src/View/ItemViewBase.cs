/*
 * Shared behaviour for views that list folder items. A derived class supplies its ListBox and its
 * selected paths. This base pushes the view model's selection onto the list, sets the drag and
 * drop state on the owning DocumentsView, and allows renaming only when a single item is selected.
 * SetViewModelDelegates must run before InitializeSelections or either drag-enter handler, because
 * they dereference the stored view model. The mouse-down handler decides whether a drag may start.
 * The drag-enter handlers set DropFolderPath and CurrentDropEffects, and dropping is suspended
 * while a thread-modal loop runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using Microsoft.Practices.Composite.Presentation.Commands;
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.Shell;
using Torrora.Common.Utilities;
using CalneVio.Common;
using CalneVio.Common.Commands;
using CalneVio.Common.Controls;
using CalneVio.Common.Extensions;
using CalneVio.Common.Models;
using CalneVio.Common.View;
using CalneVio.Documents.Utility;
using CalneVio.Documents.ViewModel;
using CommandBase = CalneVio.Common.CommandBase;

namespace CalneVio.Documents.View
{
    /// <summary>
    /// Base class for the views that list the items of a folder
    /// </summary>
    public abstract class ItemViewBase : RubberBandView
    {
        #region Member Variables

        /// <summary>
        /// The owning view whose IsDragEnabled and CurrentDropEffects the handlers below write.
        /// </summary>
        private readonly DocumentsView _documentsView;
        /// <summary>
        /// Assigned only in SetViewModelDelegates and null until that call.
        /// </summary>
        protected DocumentsViewModel _documentsViewModel;
        /// <summary>
        /// False while the UI thread runs a modal loop, which turns file-data drags into no effect.
        /// </summary>
        private bool _isDropEnabled;

        #endregion

        /// <summary>
        /// Constructor of ItemViewBase attaches a couple of relevant events
        /// members.
        /// </summary>
        /// <param name="name">Name of the ItemViewBase</param>
        /// <param name="documentsView">Document View</param>
        protected ItemViewBase( string name, DocumentsView documentsView )
        {
            _documentsView = documentsView;
            Name = name;
            _isDropEnabled = true;
            // These fire for any modal loop on this thread, such as a modal dialog, not only loops
            // this view starts.
            ComponentDispatcher.EnterThreadModal += delegate { _isDropEnabled = false; };
            ComponentDispatcher.LeaveThreadModal += delegate { _isDropEnabled = true; };

            // The command parameter must be the ListBoxItem to rename.
            RenameFolderItemCommand = new CommandBase( RenameFolderItem );
        }

        internal void InitializeSelections()
        {
            var fileSystemContent = GetListBox();
            ListBoxItem firstSelectedItem = null;
            // Items whose containers are not generated yet, for example virtualized rows off
            // screen, are skipped and keep their visual state.
            foreach( UIPathItem item in fileSystemContent.Items )
            {
                var listBoxItem = (ListBoxItem)fileSystemContent.ItemContainerGenerator.ContainerFromItem( item );
                if( listBoxItem != null )
                {
                    var itemSelected = _documentsViewModel.SelectedItems.Contains( item );
                    listBoxItem.IsSelected = itemSelected;
                    if( itemSelected )
                    {
                        // This is overwritten on each match, so focus goes to the last selected
                        // container in list order.
                        firstSelectedItem = listBoxItem;
                    } 
                }
            }

            if( firstSelectedItem != null )
            {
                Keyboard.Focus( firstSelectedItem );
            }
        }

        #region Commands

        public ICommand RenameFolderItemCommand { get; private set; }

        private void RenameFolderItem( object item )
        {
            Validate.AssertIsTrue<ArgumentException>( item is ListBoxItem );
            var listBoxItem = (ListBoxItem)item;
            // Starts inline editing through the item's own edit command. The item template needs
            // an element named editableTextBlock.
            var editableTextBlock = listBoxItem.GetChild<EditableTextBlock>( "editableTextBlock" );
            editableTextBlock.EditCommand.Execute( editableTextBlock.CommandParameter );
        }

        public void SetViewModelDelegates( DocumentsViewModel viewModel )
        {
            if( viewModel != null )
            {
                _documentsViewModel = viewModel;
                // The view model pulls the selection through this delegate when it needs it, so it
                // always sees the list box's selection at that moment. A null argument keeps the
                // earlier view model.
                viewModel.SelectedContent = () => GetSelectedContent();
            }
        }

        #endregion

        #region Events

        protected override void OnItemPreviewMouseDown( object sender, MouseButtonEventArgs e )
        {
            var listView = GetListBox();

            var isKeyboardForUpDownCommandAction = false;
            var keyboardFocus = Keyboard.FocusedElement as FrameworkElement;
            if( keyboardFocus != null )
            {
                var item = keyboardFocus.DataContext as INavigationItem;
                // Keyboard focus on a navigation item marks this press, and that blocks dragging
                // for it below.
                isKeyboardForUpDownCommandAction = item != null;
            }

            // get the item where the click originated
            var element = sender as FrameworkElement;
            var uiPathItem = element != null ? element.DataContext as UIPathItem : null;

            var listBoxItemUnderMouse = (ListBoxItem)listView.ItemContainerGenerator.ContainerFromItem( uiPathItem );
            if( listBoxItemUnderMouse != null )
            {
                // Focus moves only when it is not already inside the item, so a focused child such
                // as an open editor keeps it.
                if( listBoxItemUnderMouse.IsKeyboardFocusWithin == false )
                {
                    listBoxItemUnderMouse.Focus();
                }
            }

            //Prevents dragging an item from the Internal memory and on elements that are double clicked to navigate
            if( uiPathItem != null )
            {
                // Internal-drive and ThisPC entries can never be dragged. Other items can be
                // dragged unless the flag above is set. A press that is not on a UIPathItem
                // disables dragging.
                if( uiPathItem.PathTypeSortDescription == UIPathType.InternalDrive || uiPathItem.PathTypeSortDescription == UIPathType.ThisPC )
                {
                    _documentsView.IsDragEnabled = false;
                }
                else
                {
                    _documentsView.IsDragEnabled = !isKeyboardForUpDownCommandAction;
                }
            }
            else
            {
                _documentsView.IsDragEnabled = false;
            }

            base.OnItemPreviewMouseDown( sender, e );
        }

        protected override void OnItemPreviewMouseUp( object sender, MouseButtonEventArgs e )
        {
            // Every button release clears drag permission, so a later mouse move cannot start a
            // drag without a new press.
            _documentsView.IsDragEnabled = false;

            base.OnItemPreviewMouseUp( sender, e );
        }

        public void OnItemPreviewDragEnter( object sender, DragEventArgs e )
        {
            var element = sender as FrameworkElement;
            var uiPathItem = element != null ? element.DataContext as UIPathItem : null;

            if( uiPathItem != null )
            {
                // we are dragging something over a UIPathItem
                var itemUnderMouse = (sender as DependencyObject).GetAncestor<ListBox>();
                // This is null when the target is not a folder. Device data then gets None below,
                // while other file data can still get Copy.
                var itemUnderMouseFolderPath = uiPathItem.FullPath as IFolderPath;
                // The drop target is stored even when null, so it always reflects the last item
                // entered.
                _documentsViewModel.DropFolderPath = itemUnderMouseFolderPath;

                var clipboardDataObject = new ClipboardDataObject( e.Data as System.Runtime.InteropServices.ComTypes.IDataObject );
                var clipboardContainsFileData = clipboardDataObject.ClipboardContainsFileData();

                bool isItemOverSelf;
                // Worked cases: device file data over another folder gives Move. Device file data
                // over a folder that is among the selected items gives None. Other file data gives
                // Copy. Non-file data gives None. While a modal loop runs, every case gives None.
                if( clipboardContainsFileData && DragDataIsFromDevice( itemUnderMouse, itemUnderMouseFolderPath, clipboardDataObject, out isItemOverSelf ) )
                {
                    _documentsView.CurrentDropEffects = itemUnderMouseFolderPath != null && _isDropEnabled && !isItemOverSelf
                        ? DragDropEffects.Move
                        : DragDropEffects.None;
                }
                else
                {
                    _documentsView.CurrentDropEffects = _isDropEnabled && clipboardContainsFileData
                        ? DragDropEffects.Copy
                        : DragDropEffects.None;
                }

                e.Effects = _documentsView.CurrentDropEffects;
                // Marking the event handled stops it from routing further.
                e.Handled = true;
            }
        }

        public void OnListBoxPreviewDragEnter( object sender, DragEventArgs e )
        {
            // Works whether the handler is attached to the ListBox itself or to an element inside
            // it.
            var itemUnderMouse = sender as ListBox ?? (sender as DependencyObject).GetAncestor<ListBox>();

            var clipboardDataObject = new ClipboardDataObject( e.Data as System.Runtime.InteropServices.ComTypes.IDataObject );
            var clipboardContainsFileData = clipboardDataObject.ClipboardContainsFileData();

            bool isItemOverSelf;
            // Because && binds before ||, the result is None for device file data, or for file
            // data during a modal loop. Everything else gets Copy, non-file data included.
            _documentsView.CurrentDropEffects =
                clipboardContainsFileData && DragDataIsFromDevice( itemUnderMouse, null, clipboardDataObject, out isItemOverSelf ) ||
                !_isDropEnabled && clipboardDataObject.ClipboardContainsFileData()
                    ? DragDropEffects.None
                    : DragDropEffects.Copy;

            if( _documentsView.CurrentDropEffects != DragDropEffects.None )
            {
                // A drop on the list's empty space targets the folder currently shown.
                _documentsViewModel.DropFolderPath = _documentsViewModel.SelectedPath;
            }
        }

        protected override void OnListBoxMouseEnter( object sender, MouseEventArgs e )
        {
            // Entering the list clears drag permission, so a drag needs a new press on an item.
            _documentsView.IsDragEnabled = false;
            // Do nothing else
            base.OnListBoxMouseEnter( sender, e );
        }

        #endregion

        #region Methods

        /// <summary>
        /// Determines if the drag operation occurs from a device.
        /// </summary>
        /// <param name="listBox">ListBox that the item is hoveing over.</param>
        /// <param name="itemFolderPath">Folder Item the dragger is over.</param>
        /// <param name="clipboardDataObject">Clipboard data object</param>
        /// <param name="isItemOverSelf">Whether dropping bundle is from itself or another device</param>
        /// <returns>True if the drag is from a device, otherwise false.</returns>
        private bool DragDataIsFromDevice( ListBox listBox, IFolderPath itemFolderPath, ClipboardDataObject clipboardDataObject, out bool isItemOverSelf )
        {
            isItemOverSelf = false;

            FileContentWrapper fileContentWrapper;
            // With no wrapper returned, the device flag comes back as is and isItemOverSelf stays
            // false.
            var isDataFromDevice = ClipboardDataObject.IsClipboardDataFromDevice( clipboardDataObject, out fileContentWrapper );

            if( fileContentWrapper == null )
            {
                return isDataFromDevice;
            }

            // The wrapper is disposed at once; only the device flag is used from here on.
            fileContentWrapper.Dispose();

            if( isDataFromDevice )
            {
                // The target counts as self when it equals the path of any selected item, meaning
                // a selection dragged onto one of its own folders.
                foreach( UIPathItem item in listBox.SelectedItems )
                {
                    if( item.FullPath.Equals( itemFolderPath ) )
                    {
                        isItemOverSelf = true;
                        return true;
                    }
                }

                // Device data returns true whether or not the target is self. Only the out flag
                // differs.
                return true;
            }

            return false;
        }

        protected void CollectionViewSourceFilter( object sender, FilterEventArgs e )
        {
            var cvs = (CollectionViewSource)sender;
            var item = e.Item as UIPathItem;

            var refresh = cvs.GetValue( CollectionViewSourceExtensions.Refresh ) as IList<Predicate<UIPathItem>>;

            // An item is accepted when no predicate list is attached through the Refresh property,
            // or when every predicate accepts it. An empty list accepts everything.
            e.Accepted = refresh == null || refresh.All( p => p( item ) );
        }

        protected abstract IEnumerable<IFullPath> GetSelectedContent();

        protected void OnSelectionChanged( ListBox fileSystemContent, SelectionChangedEventArgs e )
        {
            //Get a copy of the changed items
            var selectedItems = new System.Collections.ArrayList( fileSystemContent.SelectedItems );

            //Disable the Rename option if more than 1 item is selected.
            var canChangeName = true;
            // Example: with three items selected, all three get false. When the selection shrinks
            // to one, that item gets true, and the removed items are reset by the loop below.
            if( selectedItems.Count > 1 )
            {
                canChangeName = false;
            }
            foreach( UIPathItem item in selectedItems.Cast<UIPathItem>() )
            {
                item.CanChangeName = canChangeName;
            }

            //Allow rename on all removed elements.
            foreach( UIPathItem item in e.RemovedItems )
            {
                // Deselected items are reset so they can be renamed again when later selected on
                // their own.
                item.CanChangeName = true;
            }
        }

        #endregion
    }
}
