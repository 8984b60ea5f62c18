/*
 * List view for an album's tracks. Its item containers are AlbumTracksListViewItem instances,
 * PageUp and PageDown are not handled here, and the anchor item can be set from outside through
 * reflection.
 */
using System.Windows.Input;
using CalneVio.Common.Controls;

namespace CalneVio.Media.Controls
{
    internal class AlbumTracksListView : CustomListView
    {
        internal void SetAnchorItem(AlbumTracksListViewItem item)
        {
            // AnchorItem is looked up by name through reflection, including non-public instance
            // properties.
            System.Reflection.PropertyInfo property = typeof(AlbumTracksListView).GetProperty("AnchorItem",
                                                                                              System.Reflection.
                                                                                                  BindingFlags.Instance |
                                                                                              System.Reflection.
                                                                                                  BindingFlags.Public |
                                                                                              System.Reflection.
                                                                                                  BindingFlags.NonPublic);
            // The anchor is set to the container's DataContext, that is the data item rather than
            // the container.
            property.SetValue(this, item.DataContext, null);
        }

        protected override System.Windows.DependencyObject GetContainerForItemOverride()
        {
            return new AlbumTracksListViewItem();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Key.Next and Key.Prior are PageDown and PageUp. They return without calling the base
            // handler and are not marked handled here.
            if (e.Key == Key.Next || e.Key == Key.Prior)
            {
                return;
            }

            base.OnKeyDown(e);
        }
    }
}
