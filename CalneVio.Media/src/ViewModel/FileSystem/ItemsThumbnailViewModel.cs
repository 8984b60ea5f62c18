/*
 * Thumbnail variant of the filterable items view-model; it only hands its list view-model and
 * default filter to the base.
 */
namespace CalneVio.Media.ViewModel.FileSystem
{
	/// <summary>
	/// Items thumbnail view-model.
	/// </summary>
	public sealed class ItemsThumbnailViewModel : ItemsFilterableViewModel
	{
		public ItemsThumbnailViewModel ( FsdsListViewModel fsdsListViewModel, IFilter<MediaItemViewModel> defaultFilter ) : base ( fsdsListViewModel, defaultFilter ) {}
	}
}
