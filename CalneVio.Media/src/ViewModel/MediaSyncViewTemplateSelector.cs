namespace CalneVio.Media.ViewModel
{
    using System.Windows;
    using System.Windows.Controls;
    
    using Torrora.Common.Utilities;
    using CalneVio.Common.Resources;
    using Torrora.Media.Sync.SyncEngine;

    /// <summary>
    /// Chooses the row template by whether ItemType is set.
    /// </summary>
    public class MediaSyncViewTemplateSelector : DataTemplateSelector
    {
        
        /// <summary>
        /// This method will make a decision based on the data we are using for the ListBox items, in this case the
        /// <see cref="SyncDisplayWrapper"/> class.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var element = container as FrameworkElement;
            var wrapper = item as SyncDisplayWrapper;
            if (element != null && wrapper != null)
            {
                // Any non-null ItemType, including an empty string, uses the music template.
                if (wrapper.ItemType != null)
                {
                    return element.FindResource("MusicListTemplate") as DataTemplate;
                }

                return element.FindResource("FolderSyncListTemplate") as DataTemplate;
            }

            // Returning null leaves WPF's default item presentation in place.
            return null;
        }
    }
}
