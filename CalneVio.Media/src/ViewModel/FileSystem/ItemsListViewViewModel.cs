/*
 * Filterable items view-model for the list view, adding a fixed comparer for sorting items by
 * status.
 */
using System.ComponentModel;
using CalneVio.Common.Extensions;

namespace CalneVio.Media.ViewModel.FileSystem
{
	/// <summary>
	/// Items list-view view-model.
	/// </summary>
	public class ItemsListViewViewModel : ItemsFilterableViewModel
	{
		public ItemsListViewViewModel ( FsdsListViewModel listViewModel, IFilter<MediaItemViewModel> defaultFilter )
			:
			base ( listViewModel, defaultFilter )
		{
			// Built once, in ascending order; only the constructor sets this comparer.
			StatusComparer = new MediaItemStatusComparer ( ListSortDirection.Ascending );
		}

		public ColumnComparer StatusComparer { get; private set; }
	}
}
