using System.Windows.Input;

namespace CalneVio.Media.ViewModel
{
	public interface IToolbarContentProvider
	{
        /// <summary>
        /// Provide the MessageViewModel used when all items are gone after filtering.
        /// </summary>
        MessageViewModel FilterEmptyMessage { get; }

		/// <summary>
		/// Settable from the toolbar; ResetFilterStringCommand clears it.
		/// </summary>
		string FilterString { get; set; }

		bool IsToolbarVisible { get; }

		ICommand ResetFilterStringCommand { get; set; }
	}
}
