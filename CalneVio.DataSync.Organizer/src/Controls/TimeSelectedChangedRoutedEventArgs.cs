using System.Windows;

namespace CalneVio.DataSync.Organizer.Controls
{
    /// <summary>Event data of the TimeSelectedChanged event (the time counterpart of DateTimeSelectedChangedRoutedEventArgs).</summary>
    public class TimeSelectedChangedRoutedEventArgs : RoutedEventArgs
    {
        public TimeSelectedChangedRoutedEventArgs(RoutedEvent routedEvent) : base(routedEvent) { }
    }
}
