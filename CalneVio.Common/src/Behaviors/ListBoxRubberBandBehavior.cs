/*
 * Rubber-band selection for a ListBox. Only the auto-scroller differs: it is a ListBoxAutoScroller
 * created with -60.
 */
using System.Windows.Controls;
using CalneVio.Common.Utils;

namespace CalneVio.Common.Behaviors
{
    public class ListBoxRubberBandBehavior : RubberBandBehavior
    {
        protected override AutoScroller CreateAutoScroller()
        {
            return new ListBoxAutoScroller(AssociatedObject as ListBox, -60);
        }
    }
}
