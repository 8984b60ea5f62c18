/*
 * Extends the collection-list base with drag-and-drop members: a drop-effect callback, a
 * drop-support flag, a drag source helper and handler creation.
 */
using System;
using System.Windows;
using CalneVio.Media.DragAndDrop;
using Torrora.Media;

namespace CalneVio.Media.ViewModel
{
    public interface ICollectionListViewModel : ICollectionListProviderViewModelBase
    {
        Func<DragDropEffects> DropEffects { get; set; }
        bool SupportsDrop { get; }

        DragSourceHelper DragSourceHelper { get; }

        object LastRightClickedNode { get; set; }

        void CreateDragDropHandlers();
    }

}
