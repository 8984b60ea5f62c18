/*
 * Code-behind for a list-style media items view that gives its base class the first ListBox inside
 * MediaItemsContent and works out item areas from the grid columns.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using CalneVio.Media.ViewModel;
using CalneVio.Media.ViewModel.FileSystem;

using Microsoft.Practices.Composite.Presentation.Commands;

using Torrora.Application.Logging;

using CalneVio.Common.Controls;
using CalneVio.Common.ViewModel;
using CalneVio.Common.Extensions;

namespace CalneVio.Media.View.FileSystem
{
    public partial class ItemsListViewView : MediaItemsViewBase
    {
        #region CTOR

        public ItemsListViewView()
        {
            InitializeComponent();
        }

        #endregion

        #region GetListBox

        protected override ListBox GetListBox()
        {
            var mediaContentControl = MediaItemsContent;
            var listBox = mediaContentControl.GetFirstChild<ListBox>();

            return listBox;
        }

        protected override Rect GetItemArea(Rect itemRect)
        {
            var mediaContentControl = MediaItemsContent;
            var listViewMediaItems = mediaContentControl.GetFirstChild<ListView>(); // only containing list view, if you have only one then create a control
            var gridView = listViewMediaItems.View as GridView;

            if (gridView != null)
            {
                // Item width becomes the sum of the column widths as rendered, so the area covers
                // every column. A view that is not a GridView returns the rectangle unchanged.
                itemRect.Width = gridView.Columns.Sum(d => d.ActualWidth);
            }

            return itemRect;
        }

        #endregion
    }
}
