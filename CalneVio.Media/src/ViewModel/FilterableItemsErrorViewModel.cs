/*
 * Error message view-model that can stand where filterable content is expected; any filter
 * assigned to it is ignored.
 */
namespace CalneVio.Media.ViewModel
{
	public class FilterableItemsErrorViewModel<T> : MessageViewModel, IFilterableContent<T>
	{
		public FilterableItemsErrorViewModel ( string title, string message ) : base ( title, message ) { }

		#region IFilterableContent<T> Members

		/// <summary>
		/// Set filter.
		/// </summary>
		public IFilter<T> Filter { set { } }

		#endregion
	}
}
