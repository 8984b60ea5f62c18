/*
 * Shows the object assigned to OverlayVisual over the associated element, inside a ContentAdorner
 * on its adorner layer, and removes that adorner when OverlayVisual becomes null.
 * OnPropertyChanged sends each OverlayVisual change to enable or disable. Both paths first remove
 * any adorner already held, so at most one overlay is present at a time. IsHitTestVisible is
 * copied onto the adorner only when the adorner is created, so changing it later has no effect
 * until OverlayVisual changes again.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Interactivity;
using CalneVio.Common.Adorners;
using DependencyPropertyChangedEventArgs = System.Windows.DependencyPropertyChangedEventArgs;

namespace CalneVio.Common.Behaviors
{
    public class OverlayBehavior : Behavior<FrameworkElement>
    {
        public static readonly DependencyProperty OverlayVisualProperty =
            DependencyProperty.Register("OverlayVisual", typeof (object), typeof (OverlayBehavior));        

        public static readonly DependencyProperty IsHitTestVisibleProperty =
            DependencyProperty.Register("IsHitTestVisible", typeof(bool), typeof(OverlayBehavior));

        public object OverlayVisual
        {
            get { return GetValue(OverlayVisualProperty); }
            set { SetValue(OverlayVisualProperty, value); }
        }

        public bool IsHitTestVisible
        {
            get { return (bool) GetValue(IsHitTestVisibleProperty); }
            set { SetValue(IsHitTestVisibleProperty, value); }
        }

        private ContentAdorner ContentAdorner { get; set; }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // This override runs for every dependency property on the behavior, and only
            // OverlayVisual changes are acted on here.
            if (e.Property.Equals(OverlayVisualProperty))
            {
                if (OverlayVisual == null)
                {
                    OnOverlayDisabled();
                }
                else
                {
                    OnOverlayEnabled(e);
                }
            }

            base.OnPropertyChanged(e);
        }

        private void OnOverlayEnabled(DependencyPropertyChangedEventArgs e)
        {
            var overlayVisual = e.NewValue;
            AdornerLayer adornerLayer;
            // Without an adorner layer, for example before the element sits under an
            // AdornerDecorator, nothing is shown. The value is not applied later unless
            // OverlayVisual changes again.
            if (!TryGetAdornerLayer(out adornerLayer) || overlayVisual == null)
            {
                return;
            }

            RemoveOldAdorner(adornerLayer);

            ContentAdorner = new ContentAdorner(AssociatedObject, overlayVisual);
            ContentAdorner.IsHitTestVisible = IsHitTestVisible;

            adornerLayer.Add(ContentAdorner);
        }

        private void OnOverlayDisabled()
        {
            AdornerLayer adornerLayer;
            if (!TryGetAdornerLayer(out adornerLayer))
            {
                return;
            }

            RemoveOldAdorner(adornerLayer);
        }

        private void RemoveOldAdorner(AdornerLayer adornerLayer)
        {
            if (ContentAdorner == null)
            {
                return;
            }

            adornerLayer.Remove(ContentAdorner);
            // Clearing Content detaches the overlay object from the adorner's ContentControl. A
            // visual can have only one parent, so this lets it be placed elsewhere later.
            ContentAdorner.ContentControl.Content = null;
            ContentAdorner = null;
        }

        private bool TryGetAdornerLayer(out AdornerLayer adornerLayer)
        {
            adornerLayer = AdornerLayer.GetAdornerLayer(this.AssociatedObject);
            if (adornerLayer == null)
            {
                return false;
            }
            return true;
        }
    }
}
