using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using CalneVio.Common.Extensions;

namespace CalneVio.Common.Utils
{
    /// <summary>
    /// Scrolls an element's scroll viewer while the mouse is held near (within the margin of) or
    /// beyond its top or bottom edge, and maps the mouse position into the scrolled content.
    /// </summary>
    public class AutoScroller
    {
        /// <summary>Raised for each scroll step: the scroll change and the mouse position.</summary>
        public class AutoScrollEventArgs : EventArgs
        {
            public AutoScrollEventArgs(ScrollChangedEventArgs originalArgs, Point constrainedMousePosition, Point mousePositionWithinExtent)
            {
                OriginalArgs = originalArgs;
                ConstrainedMousePosition = constrainedMousePosition;
                MousePositionWithinExtent = mousePositionWithinExtent;
            }

            public ScrollChangedEventArgs OriginalArgs { get; private set; }

            /// <summary>The mouse position kept inside the viewport.</summary>
            public Point ConstrainedMousePosition { get; private set; }

            /// <summary>The mouse position in scrolled content coordinates.</summary>
            public Point MousePositionWithinExtent { get; private set; }
        }

        private const double ScrollStep = 16;
        private readonly FrameworkElement _element;
        private readonly double _autoScrollMargin;
        private readonly DispatcherTimer _timer;
        private ScrollViewer _scrollViewer;

        public AutoScroller(FrameworkElement element, double autoScrollMargin)
        {
            _element = element;
            _autoScrollMargin = autoScrollMargin;
            _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(50) };
            _timer.Tick += OnTimerTick;
        }

        public event EventHandler ScrollChanged;

        protected FrameworkElement Element
        {
            get { return _element; }
        }

        protected ScrollViewer ScrollViewer
        {
            get { return _scrollViewer; }
        }

        /// <summary>Finds the scroll viewer; called when a rubber band starts.</summary>
        public void Initialize()
        {
            if (_scrollViewer != null)
            {
                _scrollViewer.ScrollChanged -= OnScrollViewerScrollChanged;
            }
            _scrollViewer = _element as ScrollViewer ?? _element.GetFirstChild<ScrollViewer>();
            if (_scrollViewer != null)
            {
                _scrollViewer.ScrollChanged += OnScrollViewerScrollChanged;
            }
        }

        /// <summary>
        /// Starts (or keeps) scrolling when the mouse is in the scroll zone; returns whether it
        /// scrolls.
        /// </summary>
        public bool StartOrContinueScrolling()
        {
            if (GetScrollDirection() == 0)
            {
                _timer.Stop();
                return false;
            }
            if (!_timer.IsEnabled)
            {
                _timer.Start();
            }
            return true;
        }

        public void Cancel()
        {
            _timer.Stop();
        }

        /// <summary>The mouse position in scrolled content coordinates, constrained to the viewport.</summary>
        public Point GetMousePositionWithinExtent()
        {
            Point position = GetContstrainedMousePosition();
            if (_scrollViewer != null)
            {
                position.X += _scrollViewer.HorizontalOffset;
                position.Y += _scrollViewer.GetVerticalOffSetInPixels();
            }
            return position;
        }

        /// <summary>The mouse position over the element, kept inside it.</summary>
        public Point GetContstrainedMousePosition()
        {
            return GetPositionConstrainedToViewport(System.Windows.Input.Mouse.GetPosition(_element));
        }

        public Point GetPositionConstrainedToViewport(Point position)
        {
            return new Point(Math.Max(0, Math.Min(position.X, GetViewportWidth())),
                             GetConstrainedYPosition(position.Y));
        }

        protected virtual double GetConstrainedYPosition(double mouseY)
        {
            return Math.Max(0, Math.Min(mouseY, GetViewportHeight()));
        }

        protected double GetViewportWidth()
        {
            return _element.ActualWidth;
        }

        protected double GetViewportHeight()
        {
            var presenter = _scrollViewer != null ? _scrollViewer.GetFirstChild<ScrollContentPresenter>() : null;
            return presenter != null ? Math.Min(presenter.ActualHeight, _element.ActualHeight) : _element.ActualHeight;
        }

        /// <summary>-1 up, 1 down, 0 none: the mouse within the margin of an edge, or beyond it.</summary>
        private int GetScrollDirection()
        {
            if (_scrollViewer == null)
            {
                return 0;
            }
            double y = System.Windows.Input.Mouse.GetPosition(_element).Y;
            double margin = Math.Abs(_autoScrollMargin);
            if (y < margin && _scrollViewer.VerticalOffset > 0)
            {
                return -1;
            }
            if (y > GetViewportHeight() - margin && _scrollViewer.VerticalOffset < _scrollViewer.ScrollableHeight)
            {
                return 1;
            }
            return 0;
        }

        private void OnTimerTick(object sender, EventArgs e)
        {
            int direction = GetScrollDirection();
            if (direction == 0 || System.Windows.Input.Mouse.LeftButton != MouseButtonState.Pressed)
            {
                _timer.Stop();
                return;
            }
            double step = _scrollViewer.CanContentScroll ? 1 : ScrollStep;
            _scrollViewer.ScrollToVerticalOffset(_scrollViewer.VerticalOffset + direction * step);
        }

        private void OnScrollViewerScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (!_timer.IsEnabled)
            {
                return;
            }
            EventHandler handler = ScrollChanged;
            if (handler != null)
            {
                handler(this, new AutoScrollEventArgs(e, GetContstrainedMousePosition(), GetMousePositionWithinExtent()));
            }
        }
    }

    /// <summary>An auto scroller over an items control.</summary>
    public class ItemsControlAutoScroller : AutoScroller
    {
        protected readonly ItemsControl _associatedControl;

        public ItemsControlAutoScroller(ItemsControl associatedControl)
            : this(associatedControl, 0)
        {
        }

        public ItemsControlAutoScroller(ItemsControl associatedControl, double autoScrollMargin)
            : base(associatedControl, autoScrollMargin)
        {
            _associatedControl = associatedControl;
        }
    }

    /// <summary>An auto scroller over a list box.</summary>
    public class ListBoxAutoScroller : ItemsControlAutoScroller
    {
        public ListBoxAutoScroller(ListBox associatedControl)
            : base(associatedControl)
        {
        }

        public ListBoxAutoScroller(ListBox associatedControl, double autoScrollMargin)
            : base(associatedControl, autoScrollMargin)
        {
        }
    }
}
