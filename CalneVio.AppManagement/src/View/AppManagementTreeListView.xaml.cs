/*
 * Code-behind for the tree list control, which passes width changes on to its view model so the
 * columns can be stretched. The last known width and the vertical scroll bar's width and
 * visibility are kept in fields. A resize and the scroll bar's first appearance both call
 * StretchColumns with the current combination of those values.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using CalneVio.AppManagement.ViewModel;

namespace CalneVio.AppManagement.View
{
    public partial class AppManagementTreeListView : UserControl
    {
        /// <summary>
        /// Latest width from SizeChanged, reused when the scroll bar appears between resizes.
        /// </summary>
        private double _currentWidth = 0;
        private bool _isScrollBarVisible = false;
        /// <summary>
        /// Stays zero until the scroll bar is first shown.
        /// </summary>
        private double _scrollBarWidth;

        public AppManagementTreeListViewModel ViewModel { get; set; }

        public AppManagementTreeListView(AppManagementTreeListViewModel viewModel)
        {
            ViewModel = viewModel;
            InitializeComponent();
            DataContext = ViewModel;

            SizeChanged += OnSizeChanged;
            _isScrollBarVisible = false;
        }

        internal void OnSizeChanged(object sender, SizeChangedEventArgs args)
        {
            AppManagementTreeListView treeListView = sender as AppManagementTreeListView;

            if (treeListView != null)
            {
                _currentWidth = args.NewSize.Width;
                // Columns are only re-stretched when the width actually changed; height-only
                // resizes are ignored.
                if (args.PreviousSize.Width != args.NewSize.Width && args.NewSize.Width != args.PreviousSize.Width)
                    ViewModel.StretchColumns(args.NewSize.Width, _scrollBarWidth, _isScrollBarVisible);
            }
        }

        private void PART_VerticalScrollBar_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ScrollBar scrollBar = sender as ScrollBar;

            // Only the first time the scroll bar becomes visible is handled. The flag is only ever
            // set to true, so later resizes keep passing true.
            if (scrollBar != null && (bool)e.NewValue && !_isScrollBarVisible)
            {
                _isScrollBarVisible = true;
                _scrollBarWidth = scrollBar.Width;
                ViewModel.StretchColumns(_currentWidth, _scrollBarWidth, (bool)e.NewValue);
            }
        }
    }
}
