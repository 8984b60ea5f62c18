/*
 * Selection state where zero is Selected, so an unset value reads as selected.
 */
namespace Torrora.Common.Filesystem
{
	public enum SelectedState
	{
		Selected = 0,
		Unselected = 1
	}
}
