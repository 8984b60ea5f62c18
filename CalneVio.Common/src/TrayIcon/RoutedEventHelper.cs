/*
 * Raises routed events, and adds or removes routed event handlers, on a DependencyObject that may
 * be either a UIElement or a ContentElement. The two classes each expose these methods, but no
 * shared base declares them. Each helper therefore casts to whichever type applies.
 */
using System;
using System.Windows;

namespace CalneVio.Common.TrayIcon
{
    // Helper class for dealing with routed events in either type of windows.
    // Handles both UIElement and ContentElement cases.
    // Very helpful article on this subject: http://msdn.microsoft.com/en-us/library/ms742806.aspx
    internal static class RoutedEventHelper
    {
        internal static void RaiseEvent(DependencyObject target, RoutedEventArgs args)
        {
            // Any other kind of DependencyObject is silently ignored, and no event is raised; the
            // two handler helpers behave the same way.
            if (target is UIElement)
            {
                ((UIElement)target).RaiseEvent(args);
            }
            else if (target is ContentElement)
            {
                ((ContentElement)target).RaiseEvent(args);
            }
        }

        internal static void AddHandler(DependencyObject element, RoutedEvent routedEvent, Delegate handler)
        {
            UIElement uiElement = element as UIElement;
            if (uiElement != null)
            {
                // Returning here skips the second cast; an object cannot be both types, because
                // they are separate branches under DependencyObject.
                uiElement.AddHandler(routedEvent, handler);
                return;
            }
            ContentElement contentElement = element as ContentElement;
            if (contentElement != null)
            {
                contentElement.AddHandler(routedEvent, handler);
            }
        }

        internal static void RemoveHandler(DependencyObject element, RoutedEvent routedEvent, Delegate handler)
        {
            UIElement uiElement = element as UIElement;
            if (uiElement != null)
            {
                uiElement.RemoveHandler(routedEvent, handler);
                return;
            }
            ContentElement contentElement = element as ContentElement;
            if (contentElement != null)
            {
                // Needs the same event and the same delegate instance that were passed to
                // AddHandler, otherwise nothing is removed.
                contentElement.RemoveHandler(routedEvent, handler);
            }
        }
    }
}
