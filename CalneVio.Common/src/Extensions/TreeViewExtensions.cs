using System.Windows;
using System.Windows.Controls;

namespace CalneVio.Common.Extensions
{
    /// <summary>
    /// Class TreeViewExtensions.
    /// </summary>
    public static class TreeViewExtensions
    {
        /// <summary>
        /// The bring item into view property
        /// </summary>
        public static readonly DependencyProperty BringItemIntoViewProperty =
            DependencyProperty.RegisterAttached("BringItemIntoView", typeof(bool), typeof(TreeViewExtensions), new UIPropertyMetadata(false, OnBringItemIntoViewChanged));

        /// <summary>
        /// Gets the bring item into view.
        /// </summary>
        /// <param name="treeViewItem">The tree view item.</param>
        /// <returns><c>true</c> if the item is brought into view, <c>false</c> otherwise.</returns>
        public static bool GetBringItemIntoView(TreeViewItem treeViewItem)
        {
            return (bool)treeViewItem.GetValue(BringItemIntoViewProperty);
        }

        /// <summary>
        /// Sets the bring item into view.
        /// </summary>
        /// <param name="treeViewItem">The tree view item.</param>
        /// <param name="isBringIntoView">if set to <c>true</c> [is bring into view].</param>
        public static void SetBringItemIntoView(TreeViewItem treeViewItem, bool isBringIntoView)
        {
            treeViewItem.SetValue(BringItemIntoViewProperty, isBringIntoView);
        }

        /// <summary>
        /// Called when [bring item into view changed].
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs" /> instance containing the event data.</param>
        private static void OnBringItemIntoViewChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The accessors take a TreeViewItem, so the property is meant for items, and on
            // anything else the callback does nothing.
            var treeViewItem = d as TreeViewItem;

            if (treeViewItem == null)
            {
                return;
            }

            var isBringIntoView = (bool)e.NewValue;

            // Only the change from false to true scrolls. The callback fires only on a real
            // change, so scrolling to the same item again needs the value set back to false first.
            if (isBringIntoView)
            {
                // BringIntoView asks the enclosing ScrollViewer to scroll the item into sight.
                treeViewItem.BringIntoView();
            }
        }
    }
}
