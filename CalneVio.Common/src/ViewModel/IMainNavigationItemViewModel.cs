/*
 * Describes a main navigation entry: its text, ordering, group, selection state, an optional
 * secondary pane and whether it is a command.
 */
using CalneVio.Common.Constants;

namespace CalneVio.Common.ViewModel
{
    public interface IMainNavigationItemViewModel
    {
        bool IsNavigationCommand { get; }
        string ItemText { get; }
        int Order { get; }
        MainNavigationGroup Group { get; }
        bool IsSelected { get; set; }
        object SecondaryNavigationPane { get; set; }
    }
}
