/*
 * Cross-fades from old to new content inside a ContentAdorner. Both contents are wrapped in
 * ContentControls stacked in one Grid, and that Grid becomes the adorner's content for the
 * duration. A storyboard takes the old layer's opacity from 1 to 0 and the new layer's from 0 to 1
 * over Duration. Its Completed handler then takes the arrangement apart and raises
 * TransitionCompleted.
 */
using CalneVio.Common.Adorners;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace CalneVio.Common.Transitions
{
    public class FadeTransition : TransitionBase
    {
        #region Public constructors
        public FadeTransition()
        {
            // Default length of both fades; derived classes can change it through the protected
            // setter on TransitionBase.
            Duration = new Duration(TimeSpan.FromMilliseconds(500));
        }
        #endregion

        #region Public methods
        public override void Transition(ContentAdorner adorner, object oldContent, object newContent)
        {
            // Null content is replaced with an empty Grid so both layers always exist and both
            // animations always have a target.
            var oldUIContent = oldContent ?? new Grid();
            var newUIContent = newContent ?? new Grid();

            var oldContentControl = new ContentControl();
            oldContentControl.Content = oldUIContent;

            var newContentControl = new ContentControl();
            newContentControl.Content = newUIContent;
            // Starting at zero keeps the new content hidden until the storyboard runs; it is added
            // second, so it draws above the old content in the same cell.
            newContentControl.Opacity = 0;

            var adornerContentGrid = new Grid();
            adornerContentGrid.Children.Add(oldContentControl);
            adornerContentGrid.Children.Add(newContentControl);

            adorner.ContentControl.Content = adornerContentGrid;

            var duration = Duration;
            var storyboard = new Storyboard();

            var oldContentFadeOutAnimation = new DoubleAnimation()
            {
                From = 1,
                To = 0,
                Duration = duration
            };
            Storyboard.SetTarget(oldContentFadeOutAnimation, oldContentControl);
            Storyboard.SetTargetProperty(oldContentFadeOutAnimation, new PropertyPath("Opacity"));
            storyboard.Children.Add(oldContentFadeOutAnimation);

            var newContentFadeInAnimation = new DoubleAnimation()
            {
                From = 0,
                To = 1,
                Duration = duration
            };
            Storyboard.SetTarget(newContentFadeInAnimation, newContentControl);
            Storyboard.SetTargetProperty(newContentFadeInAnimation, new PropertyPath("Opacity"));
            storyboard.Children.Add(newContentFadeInAnimation);

            // Set to null first so the lambda can refer to itself and unsubscribe once it has run.
            EventHandler storyboardCompletedHandler = null;
            storyboardCompletedHandler = (a, b) =>
            {
                // Stopping removes the animated opacity values, and clearing each Content and
                // child detaches both contents from this temporary tree so they can be given
                // another parent afterwards; completion is raised only after the adorner has been
                // emptied.
                storyboard.Stop();
                storyboard.Completed -= storyboardCompletedHandler;

                oldContentControl.Content = null;
                newContentControl.Content = null;
                adornerContentGrid.Children.Clear();
				adorner.ContentControl.Content = null;

                RaiseTransitionCompleted();
            };
            storyboard.Completed += storyboardCompletedHandler;
            storyboard.Begin();
        }
        #endregion
    }
}
