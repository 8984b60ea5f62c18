/*
 * Keeps the auto-scroll Y position of a list view below its GridView column header, and defers to
 * the base rule otherwise.
 */
using System.Windows;
using System.Windows.Controls;
using CalneVio.Common.Extensions;

namespace CalneVio.Common.Utils
{
  class ListViewAutoScroller : ItemsControlAutoScroller
  {
    public ListViewAutoScroller(ItemsControl associatedControl) : base(associatedControl) {}

    public ListViewAutoScroller(ItemsControl associatedControl, double autoScrollMargin) : base(associatedControl, autoScrollMargin) {}

    protected override double GetConstrainedYPosition(double mouseY)
    {
      var gridViewColumnHeader = _associatedControl.GetChild<GridViewColumnHeader>();
      // Example: with a 25-pixel header, a mouse Y of 10 is clamped to 25.
      if (gridViewColumnHeader != null && mouseY <= gridViewColumnHeader.ActualHeight)
      {
        return gridViewColumnHeader.ActualHeight;
      }
      return base.GetConstrainedYPosition(mouseY);
    }
  }
}
