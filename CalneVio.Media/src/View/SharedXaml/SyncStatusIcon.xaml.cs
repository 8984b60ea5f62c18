using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using CalneVio.Common.View;
using CalneVio.Common.Extensions;
using CalneVio.Media.ViewModel;

namespace CalneVio.Media.View.SharedXaml
{
    /// <summary>
    /// An icon that represents the status of a syncing relationship.
    /// </summary>
    public partial class SyncStatusIcon : ViewBase
    {
        /// <summary>
        /// Create a new SyncStatusIcon.
        /// </summary>
        /// <param name="syncRelationshipViewModel">The sync relationship the icon represents.</param>
        public SyncStatusIcon(SyncRelationshipViewModel syncRelationshipViewModel)
        {
            // The data context is set before InitializeComponent so that bindings in the XAML
            // resolve against the sync relationship as soon as they are created.
            DataContext = syncRelationshipViewModel;
            InitializeComponent();
        }

        /// <summary>
        /// Gets the bitmap image to use for the icon.
        /// </summary>
        public BitmapImage StatusIcon { get { return GetIcon("SyncIcon"); } }
        /// <summary>
        /// Gets the bitmap image to use for the icon when the user's mouse is over the icon.
        /// </summary>
        public BitmapImage StatusIconMouseOver { get { return GetIcon("SyncIconMouseOver"); } }
        /// <summary>
        /// Gets the bitmap image to use for the icon when the icon is disabled.
        /// </summary>
        public BitmapImage StatusIconDisabled { get { return GetIcon("SyncIconDisabled"); } }

        /// <summary>
        /// Get the correct bitmap image for the icon.
        /// </summary>
        /// <param name="resourcePrefix">The prefix for the image we want.  Valid values are SyncIcon, SyncIconMouseOver, SyncIconDisabled.</param>
        private BitmapImage GetIcon(string resourcePrefix)
        {
            // Our icons are different sized depending on where they are displayed. Inside a tree item or an
            // album track item the 16px icon is used; inside an album list item the 22px icon is used.
            // Anywhere else the default 16px icon is used.
            var trvitm = (TreeViewItem)VisualTreeHelperExtensions.GetAncestor(this, typeof(TreeViewItem));
            // The ancestor checks run in order and the first match wins, so a tree item takes the
            // 16px icon even when an album list item sits further up.
            if (trvitm != null) return GetStatusIconResource(resourcePrefix, "16");
            
            // An album track item is checked before an album list item, so a track nested inside
            // an album list still gets 16px rather than 22px.
            var ali_track = (Controls.AlbumTracksListViewItem)VisualTreeHelperExtensions.GetAncestor(this, typeof(Controls.AlbumTracksListViewItem));
            if (ali_track != null) return GetStatusIconResource(resourcePrefix, "16");
            
            var ali = (Controls.AlbumListViewItem)VisualTreeHelperExtensions.GetAncestor(this, typeof(Controls.AlbumListViewItem));
            if (ali != null) return GetStatusIconResource(resourcePrefix, "22");

            // With no known container the 16px icon is used, which also covers an icon not yet
            // placed in a visual tree.
            return GetStatusIconResource(resourcePrefix, "16");
        }

        private BitmapImage GetStatusIconResource(string resourcePrefix, string sizeSuffix)
        {
            // The resource key is the prefix followed by the size, e.g. "SyncIconMouseOver" and
            // "22" give "SyncIconMouseOver22".
            var resource = string.Format("{0}{1}", resourcePrefix, sizeSuffix);
            // FindResource throws when the key is absent, so each prefix must have a resource in
            // both the 16 and 22 sizes.
            return (BitmapImage) Application.Current.FindResource(resource);
        }
    }
}
