/*
 * Content view-model adding no behaviour; it passes the list view-model and default filter
 * straight to its filterable base.
 */
namespace CalneVio.Media.ViewModel.FileSystem
{
	/// <summary>
	/// Items content view-model.
	/// </summary>
	public sealed class ItemsContentViewModel : ItemsFilterableViewModel
	{
		public ItemsContentViewModel ( FsdsListViewModel fsdsListViewModel, IFilter<MediaItemViewModel> defaultFilter )
			:
			base ( fsdsListViewModel, defaultFilter )
		{
		}
	}
}
