using System;
using System.Windows;

namespace CalneVio.DataSync.Organizer.Controls
{
    /// <summary>
    /// Delegate for the DateTimeSelectedChanged event
    /// </summary>
    /// <param name="sender">Source of the event</param>
    /// <param name="e">Additional event data</param>
    public delegate void DateTimeSelectedChangedEventHandler
    (
        object sender,
        DateTimeSelectedChangedRoutedEventArgs e
    );


    /// <summary>
    /// Delegate for the TimeSelectedChanged event.
    /// </summary>
    /// <param name="sender">Source of the event</param>
    /// <param name="e">Additional event data</param>
    public delegate void TimeSelectedChangedEventHandler
    (
        object sender,
        TimeSelectedChangedRoutedEventArgs e
    );
}
