/*
 * Internal contract for views that copy, sync or delete selected items, exposing the target list
 * and a drag source helper.
 */
using System.Windows.Input;
using CalneVio.Media.DragAndDrop;

namespace CalneVio.Media.ViewModel
{
    internal interface ISyncableItemsViewModel
    {
        TargetListViewModel TargetListViewModel { get; }
        ICommand CopySelectedItemsCommand { get; }
        ICommand SyncSelectedItemsCommand { get; }
        ICommand DeleteSelectedItemsCommand { get; }
        DragSourceHelper DragSourceHelper { get; }
    }
}
