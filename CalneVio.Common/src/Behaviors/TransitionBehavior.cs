/*
 * Animates between the old and new content of a ContentControl, using an ITransition chosen by
 * TransitionSelector. When Content changes, the control gets an empty Grid, and a ContentAdorner
 * placed on top runs the transition from the previous content to the new one. When the transition
 * completes, the adorner is removed and the new content is put back. Content changes are watched
 * through a PropertyMonitor created once the control is loaded. Its ReenterentLock wraps the
 * behavior's own Content writes so they do not re-enter the handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using CalneVio.Common.Adorners;
using CalneVio.Common.Framework;
using CalneVio.Common.Transitions;

namespace CalneVio.Common.Behaviors
{
    public class TransitionBehavior : Behavior<ContentControl>
    {
        private PropertyMonitor _contentPropertyMonitor;
        private object _oldContent;

        public ContentAdorner ContentAdorner { get; private set; }

        public ITransitionSelector TransitionSelector { get; set; }

        protected override void OnAttached()
        {
            base.OnAttached();

            if (AssociatedObject.IsLoaded)
            {
                MonitorContentChanges();
            }
            else
            {
                AssociatedObject.Loaded += OnAssociatedObjectLoaded;
            }

            // One adorner is created here and reused for every transition. Its content takes no
            // hit tests, so input during a transition is not caught by it.
            ContentAdorner = new ContentAdorner(AssociatedObject, null);
            ContentAdorner.ContentControl.IsHitTestVisible = false;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.Loaded -= OnAssociatedObjectLoaded;
            if (_contentPropertyMonitor != null)
            {
                _contentPropertyMonitor.PropertyChanged -= OnContentChanged;
            }
        }

        private void MonitorContentChanges()
        {
            _contentPropertyMonitor = new PropertyMonitor(AssociatedObject,
                ContentControl.ContentProperty);
            _contentPropertyMonitor.PropertyChanged += OnContentChanged;
            // This content is the "from" side of the first transition.
            _oldContent = AssociatedObject.Content;
        }

        private void OnAssociatedObjectLoaded(object source, RoutedEventArgs args)
        {
            MonitorContentChanges();
            AssociatedObject.Loaded -= OnAssociatedObjectLoaded;
        }

        private void OnContentChanged(object source, EventArgs args)
        {            
            var newContent = AssociatedObject.Content;

            ITransition transition;
            // A missing selector, or a selector that returns null, leaves the change as it is.
            // _oldContent is not updated in that case.
            if (TransitionSelector == null ||
                    (transition = TransitionSelector.SelectTransition(_oldContent, newContent)) == null)
            {
                return;
            }

            using (_contentPropertyMonitor.ReenterentLock)
            {
                // The Grid placeholder frees both the old and the new content from the control, so
                // the adorner can host them during the transition.
                AssociatedObject.Content = new Grid();
            }
            AssociatedObject.AddAdorner(ContentAdorner);           

            transition.TransitionCompleted +=
                () =>
                    {
                        using (_contentPropertyMonitor.ReenterentLock)
                        {
                            AssociatedObject.RemoveAdorner(ContentAdorner);
                            AssociatedObject.Content = newContent;

                            // this must be set here in case a transition is interrupted
                            _oldContent = newContent; 
                        }
                    };

            // The transition runs on the shared adorner, and on completion it triggers the handler
            // above, which restores the real content.
            transition.Transition(ContentAdorner, _oldContent, newContent);
        }
    }
}
