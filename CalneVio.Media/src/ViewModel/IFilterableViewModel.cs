/*
 * What a filter reads and sets on an item: name, text, flags.
 */
namespace CalneVio.Media.ViewModel
{
	public interface IFilterableViewModel
	{
        string Name { get; }

		string FilterText { get; }

		bool IsFilteredOut { get; set; }

        bool IsItemEnabled { get; set; }
	}
}
