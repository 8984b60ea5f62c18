/*
 * Joins the filtering and selection contracts with a settable media list whose item type must
 * implement IMediaItem.
 */
using CalneVio.Media.DragAndDrop;
using Torrora.Media;
using CalneVio.Common.Utils;
using System.Windows;

namespace CalneVio.Media.ViewModel
{
    public interface IMediaListViewModel<T> : IFilterableViewModel, ISelectableMediaViewModel
        where T : IMediaItem
    {
        IMediaItemList<T> MediaList { get; set; }
    }
}
