/*
 * Holds cached state for one grid column: the set of child elements in it, a default column index
 * and a collapsed flag.
 */
using System.Collections.Generic;
using System.Windows;

namespace CalneVio.Media.Controls
{
    internal class ColumnDefinitionCache
    {
        internal ColumnDefinitionCache()
        {
            Children = new HashSet<UIElement>();
            // -1 marks that no default column index has been assigned yet.
            DefaultColumnIndex = -1;
            IsCollapsed = false;
        }

        internal HashSet<UIElement> Children { get; private set; }
        internal int DefaultColumnIndex { get; set; }
        internal bool IsCollapsed { get; set; }
    }
}
