/*
 * Draws a rubber-band rectangle over the associated element and reports the dragged area to a
 * RubberBandHandler. A left-button press, even one already handled, places SelectionVisual on a
 * canvas inside a ContentAdorner and captures the mouse on that adorner. Moves then resize the
 * visual and push the area to the handler; the release sends the final area and removes the
 * adorner, and Escape sends an empty area. An AutoScroller gives positions relative to the
 * scrolled extent and raises ScrollChanged while it scrolls, so the rectangle and the selection
 * follow the content.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interactivity;
using CalneVio.Common.Adorners;
using CalneVio.Common.Handlers;
using CalneVio.Common.Utils;

namespace CalneVio.Common.Behaviors
{
    public class RubberBandBehavior : Behavior<FrameworkElement>
    {
        public static readonly DependencyProperty RubberBandHandlerProperty =
            DependencyProperty.Register("RubberBandHandler", typeof(RubberBandHandler), typeof(RubberBandBehavior));

        public static readonly DependencyProperty SelectionVisualProperty =
            DependencyProperty.Register("SelectionVisual", typeof(FrameworkElement), typeof(DragSourceBehavior));

        /// <summary>
        /// This start point is in extent coordinates, taken from GetMousePositionWithinExtent, so
        /// it stays anchored to the content while scrolling. It is constrained to the viewport only
        /// when drawn.
        /// </summary>
        private Point _startDrag;
        /// <summary>
        /// The handler was last updated at this point; a move shorter than the system drag
        /// distances from it does not update the selection.
        /// </summary>
        private Point _lastSelectionUpdate;
        private ContentAdorner _dragIllustrationAdorner;
        private RubberBandUpdateMode _selectionMode;
        private AutoScroller _autoScroller;

        public RubberBandHandler RubberBandHandler
        {
            get { return (RubberBandHandler) GetValue(RubberBandHandlerProperty); }
            set { SetValue(RubberBandHandlerProperty, value); }
        }

        public FrameworkElement SelectionVisual
        {
            get { return (FrameworkElement) GetValue(SelectionVisualProperty); }
            set { SetValue(SelectionVisualProperty, value); }
        }

        /// <summary>
        /// Called once from OnAttached. Subclasses override it to return a scroller suited to their
        /// control.
        /// </summary>
        protected virtual AutoScroller CreateAutoScroller()
        {
            return new AutoScroller(AssociatedObject, -40);
        }

        protected override void OnAttached()
        {
            base.OnAttached();

            _autoScroller = CreateAutoScroller();
            _autoScroller.ScrollChanged += OnAutoScrollChanged;

            // handledEventsToo is true, so the drag still starts when a child element has already
            // marked the press handled.
            AssociatedObject.AddHandler(UIElement.MouseLeftButtonDownEvent,
                new RoutedEventHandler(OnMouseLeftButtonDown), true);
            AssociatedObject.PreviewKeyDown += OnPreviewKeyDown;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            _autoScroller.ScrollChanged -= OnAutoScrollChanged;

            AssociatedObject.RemoveHandler(UIElement.MouseLeftButtonDownEvent,
                new RoutedEventHandler(OnMouseLeftButtonDown));
            AssociatedObject.PreviewKeyDown -= OnPreviewKeyDown;
        }

        private void OnMouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            // The scroller is reset before SetupAdorner reads positions from it.
            _autoScroller.Initialize();

            // The cast holds because the handler is registered only for MouseLeftButtonDownEvent.
            var mouseArgs = (MouseButtonEventArgs) e;
            SetupAdorner(mouseArgs);
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            // Only the adorner's PreviewMouseMove reaches this handler. The adorner holds mouse
            // capture, so moves outside the element still arrive.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (_dragIllustrationAdorner == null)
                {
                    return;
                }

                // This call may start auto-scrolling. In that case the rectangle is redrawn by
                // OnAutoScrollChanged rather than here.
                UpdateAdornerPosition();

                var endPoint = e.GetPosition(AssociatedObject);
                if (IsMinimumMoveDistance(endPoint))
                {
                    var upperBoundary = _autoScroller.GetMousePositionWithinExtent();
                    // The area sent runs from the start point to the current point in extent
                    // coordinates, not the viewport-constrained rectangle that is drawn.
                    RubberBandHandler.UpdateSelection(GetSelectionArea(upperBoundary), _selectionMode, false);
                }
            }
        }

        private bool IsMinimumMoveDistance(Point current)
        {
            var dist = current - _lastSelectionUpdate;
            // Example: with a minimum horizontal drag distance of 4 and the last update at x=100,
            // moving to 103 returns false. Moving to 105 returns true and moves the reference
            // point to 105.
            if (Math.Abs(dist.X) > SystemParameters.MinimumHorizontalDragDistance ||
                Math.Abs(dist.Y) > SystemParameters.MinimumVerticalDragDistance)
            {
                _lastSelectionUpdate = current;
                return true;
            }

            return false;
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The area is computed before ClearAdorner, which cancels the scroller.
            var upperBoundary = _autoScroller.GetMousePositionWithinExtent();
            var selectionArea = GetSelectionArea(upperBoundary);

            ClearAdorner();

            RubberBandHandler.UpdateSelection(selectionArea, _selectionMode, false);
            // Marking the release handled stops it from routing further past the adorner.
            e.Handled = true;
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape))
            {
                ClearAdorner();
                // This runs for every Escape, with or without a drag in progress, and it uses the
                // mode of the last drag.
                RubberBandHandler.UpdateSelection(Rect.Empty, _selectionMode, false);
            }
        }

        private void SetupAdorner(MouseButtonEventArgs args)
        {
            // RubberBandHandler is used without a null check here, so it must be set before the
            // first press.
            if (RubberBandHandler.IsRubberBandEnabled && args.LeftButton == MouseButtonState.Pressed)
            {
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(AssociatedObject);
                if (layer == null || SelectionVisual == null)
                {
                    return;
                }

                // A leftover adorner from a drag that never saw its release is removed first.
                if (_dragIllustrationAdorner != null)
                {
                    ClearAdorner();
                }

                // The zero size keeps the previous rectangle from flashing before the first
                // position update.
                SelectionVisual.Width = 0;
                SelectionVisual.Height = 0;

                var canvas = new Canvas();
                _dragIllustrationAdorner = new ContentAdorner(AssociatedObject, canvas);
                _dragIllustrationAdorner.IsHitTestVisible = false;
                // SelectionVisual is reparented into each new canvas. ClearAdorner empties the old
                // canvas so the visual can be added again.
                canvas.Children.Add(SelectionVisual);
                _dragIllustrationAdorner.PreviewMouseMove += OnMouseMove;
                layer.Add(_dragIllustrationAdorner);

                _startDrag = _autoScroller.GetMousePositionWithinExtent();
                _lastSelectionUpdate = _startDrag;
                // The true flag is passed only here, with an empty area, at the start of a drag.
                RubberBandHandler.UpdateSelection(Rect.Empty, _selectionMode, true);

                if (!_dragIllustrationAdorner.IsMouseCaptured)
                {
                    _dragIllustrationAdorner.CaptureMouse();
                    _dragIllustrationAdorner.MouseLeftButtonUp += OnMouseLeftButtonUp;
                }

                // Modifier keys are read once per press, so pressing or releasing them mid-drag
                // leaves the mode unchanged.
                SetUpdateMode();
                UpdateAdornerPosition();
            }
        }

        private void UpdateAdornerPosition()
        {
            if (_dragIllustrationAdorner == null)
            {
                return;
            }

            // When this returns true the rectangle is not redrawn here; OnAutoScrollChanged
            // redraws it as the content scrolls.
            if (!_autoScroller.StartOrContinueScrolling())
            {
                SetAdornerPosition(_autoScroller.GetContstrainedMousePosition());
            }
        }

        private void SetAdornerPosition(Point endPoint)
        {
            // The start is constrained to the viewport, so a start point scrolled out of view is
            // drawn at the edge. Example: start (50,80) and end (20,120) give left 20, top 80,
            // width 30 and height 40.
            var constrainedStartPoint = _autoScroller.GetPositionConstrainedToViewport(_startDrag);
            var left = Math.Min(constrainedStartPoint.X, endPoint.X);
            var top = Math.Min(constrainedStartPoint.Y, endPoint.Y);
            var width = Math.Abs(constrainedStartPoint.X - endPoint.X);
            var height = Math.Abs(constrainedStartPoint.Y - endPoint.Y);

            SelectionVisual.Width = width;
            SelectionVisual.Height = height;

            Canvas.SetLeft(SelectionVisual, left);
            Canvas.SetTop(SelectionVisual, top);
        }

        private void OnAutoScrollChanged(object sender, EventArgs e)
        {
            var args = ((AutoScroller.AutoScrollEventArgs) e);

            var change = args.OriginalArgs.VerticalChange;
            // Only scroll events with a vertical change are acted on, and a purely horizontal
            // scroll is ignored.
            if (args.OriginalArgs.VerticalChange != 0)
            {
                // Shifting the reference point by the scroll counts scrolling as movement.
                // Example: after scrolling down 30, a Y of 200 becomes 170, so a still mouse at
                // 200 counts as a 30-pixel move and updates the selection.
                _lastSelectionUpdate.Y -= change;
                _lastSelectionUpdate.X -= args.OriginalArgs.HorizontalChange;

                SetAdornerPosition(args.ConstrainedMousePosition);

                if (IsMinimumMoveDistance(args.ConstrainedMousePosition))
                {
                    RubberBandHandler.UpdateSelection(
                        GetSelectionArea(args.MousePositionWithinExtent), _selectionMode, false);
                }
            }
        }

        private void ClearAdorner()
        {
            // Cancel runs even when there is no adorner, so Escape also stops any scrolling.
            _autoScroller.Cancel();

            if (_dragIllustrationAdorner == null)
            {
                return;
            }

            _dragIllustrationAdorner.PreviewMouseMove -= OnMouseMove;
            // The release handler is attached only when capture was taken, so it is detached under
            // the same condition.
            if (_dragIllustrationAdorner.IsMouseCaptured)
            {
                _dragIllustrationAdorner.ReleaseMouseCapture();
                _dragIllustrationAdorner.MouseLeftButtonUp -= OnMouseLeftButtonUp;
            }

            var contentCanvas = _dragIllustrationAdorner.ContentControl.Content as Canvas;
            if (contentCanvas != null)
            {
                contentCanvas.Children.Clear();
            }

            AdornerLayer layer = AdornerLayer.GetAdornerLayer(AssociatedObject);
            if (layer != null)
            {
                Adorner[] adorners = layer.GetAdorners(AssociatedObject);
                // The adorner is removed only if the layer still lists it for this element.
                if (adorners != null && adorners.Contains(_dragIllustrationAdorner))
                {
                    layer.Remove(_dragIllustrationAdorner);
                }
            }

            _dragIllustrationAdorner = null;
        }

        private Rect GetSelectionArea(Point endDragPoint)
        {
            // Rect built from two points normalises them, so dragging up or to the left still
            // gives a non-negative width and height.
            return new Rect(_startDrag, endDragPoint);
        }

        private void SetUpdateMode()
        {
            // This is an exact match on the whole modifier set. Shift alone gives Additive and
            // Control alone gives Flip; any other combination, Shift plus Control included, gives
            // Normal.
            switch (Keyboard.Modifiers)
            {
                case ModifierKeys.Shift:
                    _selectionMode = RubberBandUpdateMode.Additive;
                    break;
                case ModifierKeys.Control:
                    _selectionMode = RubberBandUpdateMode.Flip;
                    break;
                case ModifierKeys.Control | ModifierKeys.Alt:
                default:
                    _selectionMode = RubberBandUpdateMode.Normal;
                    break;
            }
        }
    }
}
