/*
 * Carries the inclusive first and last item indices that a VirtualizingWrapPanel measure pass
 * realized, for PanelScrolled or Command.
 */
using System.Windows;

namespace CalneVio.Common.Controls
{
  public class NewItemsInViewEventArgs : RoutedEventArgs
  {
    public int FirstIndex { get; private set; }
    public int LastIndex { get; private set; }

    internal NewItemsInViewEventArgs(int firstIndex, int lastIndex)
    {
      FirstIndex = firstIndex;
      LastIndex = lastIndex;
    }
  }
}
