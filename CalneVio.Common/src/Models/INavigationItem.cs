/*
 * A navigation tree node that links to its Parent and Children, exposes the PathToItem, and offers
 * a command and a content converter.
 */
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows.Input;

namespace CalneVio.Common.Models
{
    public interface INavigationItem
    {
        IValueConverter ContentConverter { get; }
        ICommand NavigationCommand { get; }

        INavigationItem Parent { get; }
        IEnumerable<INavigationItem> Children { get; }
        IEnumerable<INavigationItem> PathToItem { get; }
    }
}
