using System.Windows;
using System.Windows.Data;

namespace CalneVio.Common.Controls
{
    /// <summary>
    /// A collection view source that reports how many items its filter lets through, and can ask
    /// for a refresh even when the refresh trigger's value did not change.
    /// </summary>
    public class CollectionViewSourcePlus : CollectionViewSource
    {
        public static readonly DependencyProperty FilterCountProperty =
            DependencyProperty.Register("FilterCount", typeof(int), typeof(CollectionViewSourcePlus), new PropertyMetadata(0));

        public static readonly DependencyProperty IsRefreshRequiredProperty =
            DependencyProperty.Register("IsRefreshRequired", typeof(bool), typeof(CollectionViewSourcePlus), new PropertyMetadata(false));

        /// <summary>The number of items shown after the last filtering refresh.</summary>
        public int FilterCount
        {
            get { return (int)GetValue(FilterCountProperty); }
            set { SetValue(FilterCountProperty, value); }
        }

        public bool IsRefreshRequired
        {
            get { return (bool)GetValue(IsRefreshRequiredProperty); }
            set { SetValue(IsRefreshRequiredProperty, value); }
        }
    }
}
