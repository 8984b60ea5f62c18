/*
 * Turns notifications from an EventNotifier into a WPF routed event on this control and lets a
 * handler resume work through a bound command. Setting Notifier to a non-null value registers a
 * handler on it. Each notification then reuses its own arguments as the OnEventRaised event args,
 * attaches a Continue callback and raises the event. Calling Continue later executes
 * ContinueCommand with ContinueCommandParameter.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using CalneVio.Common.Events;

namespace CalneVio.Common.Controls
{
    public class EventNotifierControl : UserControl
    {
        public EventNotifierControl() : base()
        {
        }

        public static RoutedEvent OnEventRaisedEvent;
        public static readonly DependencyProperty NotifierProperty;
        public static readonly DependencyProperty ContinueCommandProperty;
        public static readonly DependencyProperty ContinueCommandParameterProperty;

        public EventNotifier Notifier
        {
            get
            {
                return (EventNotifier)this.GetValue(NotifierProperty);
            }
            set
            {
                this.SetValue(NotifierProperty, value);
            }
        }

        public ICommand ContinueCommand
        {
            get
            {
                return (ICommand)GetValue(ContinueCommandProperty);
            }
            set
            {
                SetValue(ContinueCommandProperty, value);
            }
        }

        public object ContinueCommandParameter
        {
            get
            {
                return GetValue(ContinueCommandParameterProperty);
            }
            set
            {
                SetValue(ContinueCommandParameterProperty, value);
            }
        }

        public event RoutedEventHandler OnEventRaised
        {
            add
            {
                AddHandler(OnEventRaisedEvent, value);
            }
            remove
            {
                RemoveHandler(OnEventRaisedEvent, value);
            }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Only a non-null new notifier is hooked up; clearing the property registers nothing.
            if (e.Property.Equals(NotifierProperty) && e.NewValue != null)
            {
                Notifier.RegisterEventHandler(new EventHandler<EventNotifierArgs>(RaiseEventByProxy));
            }
            base.OnPropertyChanged(e);
        }

        void RaiseEventByProxy(object sender, EventNotifierArgs e)
        {
            // The notifier's arguments are raised directly as routed event args, and WPF refuses
            // to raise args whose RoutedEvent is unset, so it is assigned first.
            e.RoutedEvent = OnEventRaisedEvent;
            e.Continue = OnContinueCommand;
            // Null data leaves the earlier parameter in place, so a Continue after a data-less
            // event passes the last value set.
            if (e.Data != null)
            {
                ContinueCommandParameter = e.Data;
            }
            RaiseEvent(e);
        }

        void OnContinueCommand()
        {
            // The parameter is read when Continue is called, not when the event was raised; with
            // no command bound, Continue does nothing.
            this.ContinueCommand?.Execute(ContinueCommandParameter);
        }

        static EventNotifierControl()
        {
            NotifierProperty = DependencyProperty.RegisterAttached("Notifier", typeof(EventNotifier), typeof(EventNotifierControl), new FrameworkPropertyMetadata());
            ContinueCommandProperty = DependencyProperty.RegisterAttached("ContinueCommand",typeof(ICommand), typeof(EventNotifierControl), new FrameworkPropertyMetadata());
            ContinueCommandParameterProperty = DependencyProperty.RegisterAttached("ContinueCommandParameter", typeof(object), typeof(EventNotifierControl), new FrameworkPropertyMetadata());
            // Direct routing: only handlers attached to this control instance receive the event;
            // it neither bubbles nor tunnels.
            OnEventRaisedEvent = EventManager.RegisterRoutedEvent("OnEventRaised", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(EventNotifierControl));
        }
    }
}
