/*
 * Rubber-band selection for a ListView. Only the auto-scroller differs: it is a
 * ListViewAutoScroller created with -40.
 */
using System.Windows.Controls;
using CalneVio.Common.Utils;

namespace CalneVio.Common.Behaviors
{
    public class ListViewRubberBandBehavior : RubberBandBehavior
    {
        protected override AutoScroller CreateAutoScroller()
        {
            return new ListViewAutoScroller(AssociatedObject as ListView, -40);
        }
    }
}
